// Stand-in for UnityEngine.GameObject (Unity engine), written for this project: components,
// activation with the engine messages it triggers, scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only three shapes exist in this stub, and here Cylinder is 1 and Cube is 2; Unity's enum
    /// also has Capsule, Plane and Quad, and numbers Cylinder 2 and Cube 3.
    /// </summary>
    public enum PrimitiveType
    {
        Sphere,
        Cylinder,
        Cube
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        /// <summary>An asset (a prefab): lives in no scene, gets no messages, is not found.</summary>
        internal bool m_IsAsset;
        internal readonly int m_Order = Engine.NextOrder();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_IsAsset = Engine.BuildingAsset;
            m_Scene = m_IsAsset ? default(Scene) : SceneManager.CreationScene;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored here, while Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag being set is not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene { get { return m_Scene; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.HierarchyActivationChanged(this, was);
        }

        internal void MoveToScene(Scene target, bool asset = false)
        {
            m_Scene = target;
            m_IsAsset = asset;
            foreach (Transform child in m_Transform.m_Children)
            {
                child.gameObject.MoveToScene(target, asset);
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type componentType)
        {
            if (m_Destroyed) return null;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type a RequireComponent names is added here, while Unity also
                // adds the types held in m_Type1 and m_Type2.
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                if (!(m_Transform is RectTransform)) ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return m_Transform;
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.m_GameObject = this;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children.AddRange(old.m_Children);
            foreach (Transform child in old.m_Children) child.m_Parent = replacement;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = replacement;
            }
            m_Components[m_Components.IndexOf(old)] = replacement;
            m_Transform = replacement;
            old.m_Destroyed = true;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        internal T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        internal Component[] GetComponents(Type type)
        {
            return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        internal Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(GetComponents(type));
            foreach (Transform child in m_Transform.m_Children.ToList())
            {
                child.gameObject.CollectInChildren(type, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        internal T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        internal Component GetComponentInParent(Type type, bool includeInactive)
        {
            return GetComponentsInParent(type, includeInactive).FirstOrDefault();
        }

        internal T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        internal T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        internal Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            List<Component> result = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents(type));
            }
            return result.ToArray();
        }

        // ---- static lookups ----

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Engine.LiveGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMeshes.Create(type);
            // the engine's default material, as a new primitive has
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                // A Cylinder gets a BoxCollider here, while Unity gives its cylinder primitive a
                // CapsuleCollider.
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Engine.DestroyGameObject(this);
        }
    }
}

// Part of the stand-in for the Unity engine, written for this project: Instantiate's deep copy.
// Serialized fields (public, or [SerializeField]) are copied as the engine's serializer does:
// references to objects inside the copied hierarchy point at their copies, other engine objects
// are shared, [Serializable] values, arrays and lists are copied deeply; everything else keeps
// the value the new object's constructor gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject)
            {
                ScriptableObject so = ScriptableObject.CreateInstance(original.GetType());
                CopyFields(original, so, null, 0);
                so.name = original.name + "(Clone)";
                return so;
            }
            GameObject sourceRoot = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
            if (sourceRoot == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject rootCopy = null;
            Engine.Defer(() =>
            {
                bool wasAsset = Engine.BuildingAsset;
                Engine.BuildingAsset = false;
                try
                {
                    rootCopy = CopyTree(sourceRoot, map);
                }
                finally
                {
                    Engine.BuildingAsset = wasAsset;
                }
                rootCopy.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Transform || pair.Key is GameObject) continue;
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
                Transform t = rootCopy.transform;
                if (parent != null)
                {
                    t.SetParent(parent, worldSpace && position == null);
                }
                if (position != null)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
            });
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            Transform st = source.transform;
            if (st is RectTransform)
            {
                copy.ReplaceTransform((Transform)Activator.CreateInstance(st.GetType(), true));
                CopyFields(st, copy.transform, null, 0);
            }
            Transform ct = copy.transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            map[st] = ct;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour) ((Behaviour)cc).m_Enabled = ((Behaviour)c).m_Enabled;
                copy.AttachComponent(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_Parent = ct;
                ct.m_Children.Add(childCopy.transform);
            }
            // components get their engine messages once the whole copy is made
            foreach (Component c in copy.m_Components)
            {
                if (!(c is Transform)) Engine.ComponentAdded(c);
            }
            return copy;
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            // A field marked [field: SerializeField] on an auto-property is a compiler-generated
            // backing field, so this check drops it and the copy keeps the constructor's value;
            // Unity serializes such a field and copies it.
            if (f.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) yield return f;
                }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (!IsSerializable(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth + 1));
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // A jagged array, or a list of arrays or lists, passes here and is copied deeply,
            // unlike Unity, whose serializer skips a field whose element type is itself an array
            // or a list.
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsInterface) return false;
            bool system = t.Namespace != null && t.Namespace.StartsWith("System");
            return !system && t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (value is Object)
            {
                Object o = (Object)value;
                Object mapped;
                if (map != null && map.TryGetValue(o, out mapped)) return mapped;
                return o;
            }
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (depth > MaxDepth) return null;
            if (t.IsArray)
            {
                Array a = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (!IsSerializable(t)) return t.IsValueType ? value : null;
            // The copy is built from the value's runtime type, so a field declared as a
            // [Serializable] base class keeps a derived instance with its extra fields. Without
            // [SerializeReference], Unity serializes such a field as its declared type, and the
            // derived part is lost.
            object result = t.IsValueType ? value : CreateInstance(t);
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && !t.IsDefined(typeof(SerializableAttribute), false)) return value;
            foreach (FieldInfo f in SerializedFields(t))
            {
                if (!IsSerializable(f.FieldType)) continue;
                f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return result;
        }

        /// <summary>Gives null serialized strings, arrays, lists and [Serializable] objects the
        /// empty value the engine's serializer would read for them.</summary>
        internal static void FillNulls(object target, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t) || !IsSerializable(t)) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsAbstract) continue;
                    else if (!t.IsValueType) value = CreateInstance(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (value is IList)
                {
                    // the elements of a list or array of serialized classes are filled too
                    foreach (object element in (IList)value)
                    {
                        if (element != null && !(element is Object) && !(element is string) && !element.GetType().IsValueType) FillNulls(element, depth + 1);
                    }
                }
                else if (!t.IsValueType && !(value is string)) FillNulls(value, depth + 1);
            }
        }

        private static object CreateInstance(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}

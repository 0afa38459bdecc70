/*
 * Base for components that own one procedurally built mesh, drawn by a child GameObject.
 * Subclasses fill the shared vertex, UV and triangle lists, call Create to make the child
 * renderer, filter and mesh on first use, and then push the lists into _mesh. OnDestroy releases
 * the material copy, the mesh and the child object that Create made.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ribbon : JMonoBehaviour
{
    public Material material;
    protected Mesh              _mesh;
    protected MeshRenderer      _renderer;
    /// <summary>
    /// Reads false until Create has made a renderer. A value set before that is dropped.
    /// </summary>
    public bool                 Show {
        get {
            return _renderer != null && _renderer.enabled;
        }
        set {
            if (_renderer != null ) {
                _renderer.enabled = value;
            }
        }
    }

    protected List<Vector3>     _vertices = new List<Vector3>();
    protected List<Vector2>     _uvs = new List<Vector2>();
    protected List<Vector2>     _uv2 = new List<Vector2>();
    protected List<int>         _triangles = new List<int>();

    /// <summary>
    /// Returns true only on the first call. Later calls return false and keep the existing mesh and
    /// material. The material is instantiated, so the renderer gets its own copy and changes to it
    /// leave the assigned asset untouched. The child's local transform is reset to identity, so
    /// mesh vertices are effectively in this component's local space.
    /// </summary>
    protected bool Create(string goName) {
        if (_renderer == null) {
            _mesh = new Mesh();
            _renderer= new GameObject(goName).AddComponent<MeshRenderer>();
            _renderer.gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;
            _renderer.sharedMaterial = Instantiate(material);
            _renderer.transform.SetParent(transform);
            _renderer.transform.localPosition = Vector3.zero;
            _renderer.transform.localRotation = Quaternion.identity;
            _renderer.transform.localScale = Vector3.one;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroys the material copy and the mesh made in Create as well as the child object, because
    /// destroying the GameObject alone would not free them.
    /// </summary>
    protected void OnDestroy() {
        if (_renderer) {
            Destroy(_renderer.sharedMaterial);
            Destroy(_renderer.GetComponent<MeshFilter>().sharedMesh);
            Destroy(_renderer.gameObject);
        }
        _renderer = null;
    }
}

/*
 * Keeps a reusable set of clones of one template GameObject, grouped under a per-pool root that
 * sits under one shared static root. The constructor builds the requested clones up front and
 * parks them far in front of the camera. Get hands out the first inactive clone, growing the pool
 * when none is free. HideAll deactivates every clone so all become available again, and Dispose
 * destroys the pool root together with the clones under it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pool
{
    public SceneDetails.Level levelDetail;

    public Pool( int count, GameObject template, bool deactivate = false )
    {
        // The shared root is created once for all pools; Unity's overloaded null check also treats
        // a destroyed root as null, so it is rebuilt then.
        if ( _mainRoot == null )
        {
            _mainRoot = new GameObject( "_poolRoot" ).transform;
        }

        _root = new GameObject( "_pool_" + template.name ).transform;
        _root.SetParent( _mainRoot );

        _template = template;

        // Clones copy the template's active state, so with deactivate true every clone starts
        // inactive and is at once free for Get.
        _template.SetActive( !deactivate );

        for ( int i = 0; i < count; i++ )
        {
            _items.Add( Object.Instantiate( template, _root ) );
            _items[ i ].name = template.name + "_" + i;
        }

        // One point 1000 units ahead of Globals.Camera, computed once for all clones, so a camera
        // must exist when a pool is built.
        Vector3 position = Globals.Camera.transform.TransformPoint( 1000f * Vector3.forward );

        foreach ( GameObject go in _items )
        {
            go.transform.position = position;
        }
    }

    public List<GameObject>         Items   { get { return _items; } }
    public Transform                Root    { get { return _root; } }

    private GameObject              _template;
    private List<GameObject>        _items  = new List<GameObject>();
    private Transform               _root;

    private static Transform        _mainRoot;

    public GameObject Get()
    {
        for ( int i = 0; i < _items.Count; i++ )
        {
            if ( _items[ i ] == null )
            {
                // Entries whose objects were destroyed elsewhere are dropped; stepping i back
                // keeps the entry shifted into this slot from being skipped.
                _items.RemoveAt( i );
                i--;
            }
            else if ( !_items[ i ].activeSelf )
            {
                // The reused clone is reset in position and scale but returned still inactive, so
                // until something activates it the next Get returns the same clone.
                _items[ i ].transform.position = Vector3.zero;
                _items[ i ].transform.localScale = Vector3.one;

                return _items[ i ];
            }
        }
        
        GameObject go = Object.Instantiate( _template, _root );
        // Named by its index before the add, e.g. with five clones of Spark the new one becomes
        // Spark_5.
        go.name = _template.name +"_"+ _items.Count;
        
        _items.Add( go );

        return go;
    }

    public void HideAll()
    {
        for ( int i = 0; i < _items.Count; i++ )
        {
            if ( _items[ i ] == null )
            {
                // Null entries are only logged here; Get is what removes them.
                Debug.LogError( "Error empty object in pool " + _root.name );
                continue;
            }

            _items[ i ].SetActive( false );
        }
    }

    public void Dispose()
    {
        Object.Destroy( _root.gameObject );
    }
}

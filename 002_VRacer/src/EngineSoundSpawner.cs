/*
 * Clones one sound controller template as a child at its origin; index wraps first, so index 5
 * with 3 templates picks 2.
 */
using UnityEngine;

public class EngineSoundSpawner : MonoBehaviour
{
    public EngineSoundController[] templates;
    public int index;


    public EngineSoundController Spawn()
    {
        index %= templates.Length;
        EngineSoundController go = GameObject.Instantiate(templates[index], transform);
        if (go)
        {
            go.transform.localPosition = Vector3.zero;
        }

        return go;
    }
}

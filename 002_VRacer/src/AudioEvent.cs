/*
 * Abstract ScriptableObject base for sound assets that play themselves at a given transform.
 */
using UnityEngine;


public abstract class AudioEvent : ScriptableObject
{
    public abstract void Play(Transform source);
}

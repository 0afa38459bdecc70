/*
 * Destroys its game object after waiting frameCount end-of-frame yields; with frameCount 0 the
 * object stays.
 */
using UnityEngine;
using System.Collections;

public class WarmupFx : MonoBehaviour
{
    public int frameCount = 10;
    private IEnumerator Start()
    {
        if (frameCount == 0)
            yield break;
        for (int i = 0; i < frameCount; i++)
        {
            yield return new WaitForEndOfFrame();
        }
        Destroy(gameObject);
    }
}

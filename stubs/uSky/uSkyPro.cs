// Stand-in for uSkyPro (uSky Pro sky package), written for this project: plain, holds the values.
using UnityEngine;

public class uSkyPro : MonoBehaviour
{
    private static uSkyPro s_Instance;

    /// <summary>The enabled uSkyPro, if any.</summary>
    public static uSkyPro instance { get { return s_Instance; } }

    public float Exposure = 1f;
    public bool DisableSkyboxOcean;

    private void OnEnable()
    {
        s_Instance = this;
    }

    private void OnDisable()
    {
        if (s_Instance == this) s_Instance = null;
    }
}

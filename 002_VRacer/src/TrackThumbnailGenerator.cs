/*
 * Renders thumbnail images for a list of track scenes and writes them as JPG files under the
 * project's data folder. Start pauses audio and handles the scenes one at a time. Each scene is
 * loaded additively and initialised, cameras outside a PubRenderer are turned off, and its
 * TrackThumbnailView objects are collected. Four shots are taken per scene, covering mode values 0
 * and 1 each with forward and reverse, with a delay before each render so the scene can settle.
 * The scene is then unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TrackThumbnailGenerator : MonoBehaviour
{
    public List<string>    scenes;
    private List<TrackThumbnailView> trackViewList = new List<TrackThumbnailView>();
    /// <summary>
    /// The * is replaced with the file name, and the result is appended to Application.dataPath.
    /// </summary>
    public string          path = "/_Engine/Resources/TrackThumbnails/*.jpg";
    public int width =  1000;
    public int height = 500;

    public float delayBetweenRenders = 2;

    public GameObject neonAdditionalPostFx;
    IEnumerator         Start()
    {
        AudioListener.pause = true;
        foreach (string s in scenes)
        {
            yield return StartCoroutine(ProcessScene(s));
        }
    }

    IEnumerator ProcessScene(string scene)
    {
        // Additive loading keeps the generator's own scene and coroutine alive.
        yield return SceneManager.LoadSceneAsync(scene,LoadSceneMode.Additive);
        
        
        TrackGameObjectsToEnable gameObjectsToEnable = FindObjectOfType<TrackGameObjectsToEnable>();
        if ( gameObjectsToEnable != null )
        {
            gameObjectsToEnable.Init();    
        }
        
        Globals.Track.Init();

        // Making the loaded scene active makes its render settings, such as the skybox, apply.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
        
        uSkyPro usp = GameObject.FindObjectOfType<uSkyPro>();
        if( usp ) usp.DisableSkyboxOcean = true;
        

        Camera[] cameras = GameObject.FindObjectsOfType<Camera>();

        foreach (var c in cameras)
        {
            // Only cameras under a PubRenderer stay on, so other scene cameras do not render
            // during capture.
            if (c.gameObject.GetComponentInParent<PubRenderer>() == null)
            {
                c.gameObject.SetActive(false);
            }
        }
        yield return Globals.waitForEndOfFrame;

        trackViewList.Clear();

        // Searches from root objects and includes inactive children, because the views may start
        // inactive.
        foreach (var t in FindObjectsOfType<Transform>())
        {
            if (t.parent == null)
            {
                var views = t.GetComponentsInChildren<TrackThumbnailView>(true);
                foreach (var v in views)
                {
                    trackViewList.Add(v);
                }
            }
        }
        
        Debug.Log("processing scene="+scene+" thumbviews count="+trackViewList.Count);

        TrackMaterialSwitch tSwitch = FindObjectOfType<TrackMaterialSwitch>();

        foreach (var tView in trackViewList)
        {
            Component c = tView;
            // Unparenting lets the view activate even when its former parent is inactive.
            c.transform.SetParent(null);

            c.gameObject.SetActive(true);   // To execute awake (otherwie, it is found by Find)
            c.gameObject.SetActive(false);
        }
        
        yield return Globals.waitForEndOfFrame;
        
        for (int i = 0; i < 4; i++)
        {
            // i = 0..3 gives mode 0, 0, 1, 1 and reverse false, true, false, true.
            TrackThumbnailView.Mode mode = (TrackThumbnailView.Mode)(i / 2);
            TrackThumbnailView v   = GetView( i % 2 == 1, mode);
            v.gameObject.SetActive(true);
            neonAdditionalPostFx.SetActive(mode == TrackThumbnailView.Mode.Neon);
            if (tSwitch != null)
            {
                tSwitch.SetNeonMode(mode== TrackThumbnailView.Mode.Neon);
            }
            yield return new WaitForSeconds(delayBetweenRenders);
            // The neon suffix comes from the requested mode, while RenderAndSave adds _reverse
            // from the view actually returned, which after a fallback can differ from the request.
            RenderAndSave(v, scene + (mode == TrackThumbnailView.Mode.Neon ? "_neon" : ""));
            yield return Globals.waitForEndOfFrame;
            v.gameObject.SetActive(false);
        }
        
        yield return Globals.waitForEndOfFrame;
        yield return SceneManager.UnloadSceneAsync(scene);
        yield return Globals.waitForEndOfFrame;
    }

    void RenderAndSave(TrackThumbnailView v,string filename)
    {
        // Renders the view camera once into an off-screen target with a 24-bit depth buffer, then
        // reads it back through RenderTexture.active.
        RenderTexture rt = new RenderTexture(width, height, 24,RenderTextureFormat.ARGB32);
        
        var cam     = v.GetComponent<Camera>();
        cam.targetTexture = rt;
        cam.Render();

        cam.targetTexture = null;
        RenderTexture.active = rt;
        Texture2D image = new Texture2D(width, height);
        image.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        image.Apply();
        RenderTexture.active = null;
        File.WriteAllBytes(Application.dataPath + path.Replace("*",filename + (v.reverse ? "_reverse" : ""))  , image.EncodeToJPG());
        
        Destroy(image);
        Destroy(rt);
    }
    

    /// <summary>
    /// Picks the best match in order: same reverse and mode, then same reverse, then same mode,
    /// then the first view.
    /// </summary>
    TrackThumbnailView  GetView(bool reverse, TrackThumbnailView.Mode mode)
    {
        foreach (var v in trackViewList)
        {
            if( v.reverse == reverse && v.mode == mode ) return v;
        }
        foreach (var v in trackViewList)
        {
            if( v.reverse == reverse ) return v;
        }
        foreach (var v in trackViewList)
        {
            if( v.mode == mode ) return v;
        }

        return trackViewList[0];
    }

    
    
}

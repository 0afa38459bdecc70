/*
 * Renders a Camera or a UI Canvas offscreen into a RenderTexture, reads it back into a Texture2D
 * and can save it as PNG or JPG. Camera rendering goes through RenderToTexture and Render, and
 * RenderCanvas builds a throwaway camera in RenderToCanvasRT. BlitBack is the shared read-back
 * step. The depth and alpha-fill materials are created on first use and kept in static fields.
 */
using UnityEngine;
using System.IO;

public class TextureTools {

    static Material _depthMaterial;
    static Material _fillAlpha;

    /// <summary>
    /// Reads the whole texture through RenderTexture.active, which is set to null afterwards. The
    /// caller owns the returned texture, which has no alpha channel unless includeAlpha is set.
    /// </summary>
    public static Texture2D BlitBack(RenderTexture rt, bool includeAlpha = false) {

        Texture2D backTex = new Texture2D(rt.width, rt.height, includeAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24, false);
        RenderTexture.active = rt;
        backTex.ReadPixels(new Rect(0f, 0f, rt.width, rt.height), 0, 0);
        backTex.Apply();
        backTex.name = "TextureTools";
        RenderTexture.active = null;
        return backTex;
    }


    public static void RenderToFile(string path, Camera renderView, int h, bool fillAlpha = true) {

        RenderTexture rt = RenderToTexture(renderView, h, fillAlpha);
        Texture2D tex = BlitBack (rt, !fillAlpha);
        byte[] bytes = null;
        // Any other ending, including an upper-case .PNG, is encoded as JPG.
        if (path.EndsWith(".png")) {
            bytes = tex.EncodeToPNG();
        } else {
            bytes = tex.EncodeToJPG();
        }

        string p = path;
        // Every # is replaced by the first number from 1 upward that names a file not yet on disk;
        // shot#.png with shot1.png and shot2.png present writes shot3.png.
        if (p.Contains("#")) {
            int i = 1;
            while (File.Exists (p.Replace ("#", i.ToString ()))) {
                i++;
            }
            p = p.Replace ("#", i.ToString ());
        }

        File.WriteAllBytes(p, bytes);

        GameObject.Destroy(rt);
        GameObject.Destroy(tex);
    }

    public static Texture2D RenderToTexture2D(Camera renderView, int h, bool fillAlpha = true) {

        RenderTexture rt = RenderToTexture(renderView, h, fillAlpha);
        Texture2D tex = BlitBack (rt, !fillAlpha);
        GameObject.Destroy(rt);

        return tex;

    }

    public static RenderTexture RenderToTexture(Camera renderView, int h, bool fillAlpha = false, RenderTexture rt = null, RenderTexture depthRt = null) {

        // Width follows the camera aspect: h 1080 at aspect 1.7778 gives round(1920.02) = 1920.
        int w = Mathf.RoundToInt (renderView.aspect * h);

        Debug.Log (string.Format ("Rendering w={0}, h={1}, ratio=r{2}", w, h, renderView.aspect));

        // A caller-supplied rt is used at its own size, not w by h; only a new one gets a 24-bit
        // depth buffer and 4x antialiasing.
        if (rt == null) {
            rt = new RenderTexture (w, h, 24, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 4;
        }

        rt.name = "TextureToolsRT";

        Render (renderView, rt, fillAlpha, depthRt);

        return rt;

    }

    static void Render(Camera renderView, RenderTexture rt, bool fillAlpha = true, RenderTexture depthRt = null) {

        // The camera's own target is saved and restored after rendering. The Depth flag added to
        // depthTextureMode stays set.
        RenderTexture pTex = renderView.targetTexture;
        renderView.targetTexture = rt;
        renderView.depthTextureMode |= DepthTextureMode.Depth;
        renderView.Render();

        if (depthRt != null) {

            if (_depthMaterial == null) {
                _depthMaterial = new Material (Shader.Find ("Meltetor/DepthShader"));
            }

            Graphics.Blit (rt, depthRt, _depthMaterial);
        }

        renderView.targetTexture = pTex;

        if (fillAlpha) {

            JLogBase.LogError("warning, blit may not work", typeof(RenderTexture));


            if (_fillAlpha == null) {
                _fillAlpha = new Material (Shader.Find ("Meltetor/FillAlpha"));
            }

            Graphics.Blit (rt, rt, _fillAlpha);

        }
    }

    public static Texture2D RenderCanvas(Canvas canvas) {

        RenderTexture rt = RenderToCanvasRT(canvas);

        Texture2D texOut = BlitBack(rt);

        GameObject.Destroy(rt);

        return texOut;

    }

    /// <summary>
    /// Size comes from the canvas rect. The camera sits one unit behind the canvas along its
    /// forward axis with clip planes at 0.9 and 1.1, so it draws only a thin slab around the canvas
    /// plane and only the canvas's layer.
    /// </summary>
    public static RenderTexture RenderToCanvasRT(Canvas canvas) {
        RectTransform crt = canvas.GetComponent<RectTransform> ();

        int h = Mathf.RoundToInt (crt.rect.height);
        int w = Mathf.RoundToInt (crt.rect.width);

        RenderTexture rt = new RenderTexture(w, h, 0);

        //create camera
        var cameraGo = new GameObject("tmp");
        var cam = cameraGo.AddComponent<Camera>();
        cam.enabled = false;
        cam.stereoTargetEye = StereoTargetEyeMask.None;


        //calculate and assign new camera position
        cam.transform.position = canvas.transform.position - canvas.transform.forward;
        cam.transform.rotation = canvas.transform.rotation;

        //set fov and clipping planes
        cam.fieldOfView = 45f;
        cam.nearClipPlane = 0.9f;
        cam.farClipPlane = 1.1f;

        //set cullingmask to object layer only - make sure you use single layer for each "printed" item that it does't render others
        cam.cullingMask = 1 << canvas.gameObject.layer;

        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.black;

        cam.targetTexture = rt;
        cam.aspect = w * 1f / h;

        Vector3 pScale = canvas.transform.localScale;
        // Scales the canvas so its height fills the 45-degree view at distance 1: the half-height
        // seen there is tan(22.5°) ≈ 0.414, so for h 800 the scale is 0.414 / 400 ≈ 0.00104. h / 2
        // is integer division, so an odd h is halved downward.
        canvas.transform.localScale = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / (h / 2) * Vector3.one;

        cam.Render();

        canvas.transform.localScale = pScale;

        GameObject.Destroy (cam.gameObject);

        return rt;
    }
}

/*
 * Renders a camera offscreen into a RenderTexture, with optional supersampling, a depth blit, a
 * logo-canvas overlay pass, and an alpha-fill pass. Share renders without supersampling, reads the
 * result back into a Texture2D and saves it to the screenshot library. Render sizes the logo from
 * the _w/_h fields, which RenderSuperSize must set first.
 */
using UnityEngine;
using UnityEngine.UI;
using usky;

public class PhotoRenderer
{
    /// <summary>
    /// Static, so all instances share one material, created on first depth request.
    /// </summary>
    private static Material _depthMaterial;
    private Material _fillAlpha;
    private int _w;
    private int _h;

    public PhotoRenderer(Material fillAlpha)
    {
        _fillAlpha = fillAlpha;
    }

    public RenderTexture RenderSuperSize(Camera renderView, int w, int h, RenderTexture rt, Canvas logo,
        int superScaling = 4, RenderTexture depthRt = null)
    {
        _w = w;
        _h = h;

        if (rt == null)
        {
            rt = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32);
        }

        rt.name = "RenderSuperSize";

        // Renders larger and lets Blit downsample into rt. For example, 1920×1080 at ×4 renders
        // 7680×4320. The mip-mapped temporary texture is destroyed before returning.
        if (superScaling > 1)
        {
            var tempRt = new RenderTexture(w * superScaling, h * superScaling, 24, RenderTextureFormat.ARGB32);
            tempRt.useMipMap = true;
            Render(renderView, tempRt, logo, depthRt);
            Graphics.Blit(tempRt, rt);
            Object.Destroy(tempRt);
            return rt;
        }

        Render(renderView, rt, logo, depthRt);
        return rt;
    }

    public void Share(Camera view, int WIDTH, int HEIGHT, Canvas logo)
    {
        // Publishes the far clip distance to shaders as the global _MaxDepth before rendering.
        Shader.SetGlobalFloat("_MaxDepth", view.farClipPlane);
        var rt = RenderSuperSize(view, WIDTH, HEIGHT, null, logo, 1);
        var tex = BlitBack(rt);
        Object.Destroy(rt);
        Globals.Profile.lastSessionAchievements.photosShared++;
        Globals.Profile.Save();
        JMonoSingleton<ServerManager>.Instance.SaveToScreenshotLibrary(tex);
    }

    private void Render(Camera renderView, RenderTexture rt, Canvas logo, RenderTexture depthRt = null)
    {
        // The camera's own target is restored after both passes.
        var originalRt = renderView.targetTexture;
        renderView.targetTexture = rt;
        renderView.depthTextureMode |= DepthTextureMode.Depth;
        
        if (logo)
        {
            logo.transform.SetParent(renderView.transform);
            logo.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _w);
            logo.transform.localPosition = Vector3.forward;
            logo.transform.localRotation = Quaternion.identity;
            // Puts the canvas 1 unit ahead and scales it so _h canvas units span the visible
            // height. _h/2 is integer division, and at fov 60 with h 1080 the scale is about
            // 0.577/540 ≈ 0.00107.
            logo.transform.localScale = Mathf.Tan(renderView.fieldOfView * .5f * Mathf.Deg2Rad) / (_h / 2) * Vector3.one;
        }

        // Calls Update on the first uSkyClouds2D found before rendering.
        var clouds = Object.FindObjectOfType<uSkyClouds2D>();
        if (clouds != null)
        {
            clouds.Update();
        }
        
        renderView.Render();

        if (depthRt != null)
        {
            if (_depthMaterial == null)
            {
                _depthMaterial = new Material(Shader.Find("VRacer/DepthShader"));
            }
            
            // Writes into depthRt through the DepthShader material, using rt as the source.
            Graphics.Blit(rt, depthRt, _depthMaterial);
        }
        
        if (logo)
        {
            logo.gameObject.SetActive(true);
            var rawImage = logo.GetComponentInChildren<RawImage>();
            if (rawImage)
            {
                rawImage.texture = rt;
            }

            var originalCullingMask = renderView.cullingMask;
            // The second pass culls everything but layer 5 (UI) and draws the canvas, which shows rt
            // through its RawImage, back into rt.
            renderView.cullingMask = 1 << 5;
            renderView.Render();
            renderView.clearFlags = CameraClearFlags.Skybox;
            renderView.cullingMask = originalCullingMask;
            
            logo.gameObject.SetActive(false);
        }
        
        renderView.targetTexture = originalRt;
        
        // Runs after the target is restored; it blits rt through the fill-alpha material into a
        // temporary buffer and copies the result back into rt.
        if (_fillAlpha)
        {
            var fillRt = RenderTexture.GetTemporary(rt.width, rt.height, 0, rt.format);
            Graphics.Blit(rt, fillRt, _fillAlpha);
            Graphics.Blit(fillRt, rt);
            RenderTexture.ReleaseTemporary(fillRt);
        }
    }

    private Texture2D BlitBack(RenderTexture rt)
    {
        // RGB24 drops the alpha channel. ReadPixels copies from the active texture, which is reset
        // to null afterwards.
        var tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
        RenderTexture.active = rt;
        tex.ReadPixels(new UnityEngine.Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.name = "InGamePhotoPreview";
        tex.Apply();
        RenderTexture.active = null;
        return tex;
    }
}

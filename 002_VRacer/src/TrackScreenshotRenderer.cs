/*
 * Renders a still image of the active scene from this object's camera pose and saves it as a JPEG.
 * CaptureScreenshot calls RenderSuperSize, which borrows renderView (falling back to
 * Globals.Camera) and copies this camera's position, rotation, field of view and clip planes onto
 * it. It renders at four times the requested size, downsamples into a target of the requested
 * size, reads that back into a new texture and restores the borrowed camera's settings. The
 * returned texture belongs to the caller, and CaptureScreenshot destroys it after encoding.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Camera))]
public class TrackScreenshotRenderer : MonoBehaviour
{
    public int width = 400, height = 200;
    public Camera renderView;

    [ContextMenu("Capture Screenshot")]
    public void CaptureScreenshot()
    {
        var tex = RenderSuperSize(width, height);
        var b = tex.EncodeToJPG(100);
        DestroyImmediate(tex);

        // The output path is Resources/Tracks under the asset folder, with "$" replaced by the
        // active scene's name, so a scene named Canyon gives Tracks/Canyon.jpg.
        File.WriteAllBytes(
            (Application.dataPath + "/Resources/Tracks/$.jpg").Replace("$", SceneManager.GetActiveScene().name),
b);
    }

    public Texture2D RenderSuperSize(int w, int h)
    {
        if (!renderView) renderView = Globals.Camera;
        var used = GetComponent<Camera>();

        // save config
        var pos     = renderView.transform.position;
        var rot     = renderView.transform.rotation;
        var fov     = renderView.fieldOfView;
        var near    = renderView.nearClipPlane;
        var far     = renderView.farClipPlane;

        // set new config
        renderView.transform.position = used.transform.position;
        renderView.transform.rotation = used.transform.rotation;
        renderView.fieldOfView        = used.fieldOfView;
        renderView.nearClipPlane      = used.nearClipPlane;
        renderView.farClipPlane       = used.farClipPlane;

        // target texture
        var rt = new RenderTexture(w * 4, h * 4, 24);
        var rtf = new RenderTexture(w, h, 24);
        rt.useMipMap = true;
        renderView.targetTexture = rt;
        renderView.Render();

        // Softening
        Graphics.Blit(rt, rtf);

        var screenShot = new Texture2D(rtf.width, rtf.height, TextureFormat.ARGB32, false);

        // ReadPixels copies from whichever render texture is active, so rtf must be made active
        // before the read.
        RenderTexture.active = rtf;
        screenShot.ReadPixels(new Rect(0, 0, rtf.width, rtf.height), 0, 0);
        screenShot.Apply();

        // release camera
        RenderTexture.active = null;
        renderView.targetTexture = null;
        DestroyImmediate(rtf);
        DestroyImmediate(rt);

        // restoring capacities
        renderView.transform.position = pos;
        renderView.transform.rotation = rot;
        renderView.fieldOfView        = fov;
        renderView.nearClipPlane      = near;
        renderView.farClipPlane       = far;
        screenShot.name = nameof(TrackScreenshotRenderer);

        return screenShot;
    }
}

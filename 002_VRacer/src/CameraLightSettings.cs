/*
 * Lets one camera render with its own skybox and ambient lighting while the scene keeps the shared
 * RenderSettings. Start records the settings present at that moment as this camera's set. Before
 * each render of this camera, the current scene settings are snapshotted and the camera's set is
 * applied; after the render, the snapshot is put back. The skybox reference alone decides whether
 * a swap is needed.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CameraLightSettings : MonoBehaviour
{
    private RecordRenderSettings _ui;
    private RecordRenderSettings _previous;

    void Start()
    {
        _ui = new RecordRenderSettings();
    }

    private void OnPreRender()
    {
        if (enabled)
        {
            // When the scene already uses this camera's skybox, no swap happens and nothing is
            // restored after the render.
            if (RenderSettings.skybox != _ui.skybox)
            {
                // The scene settings are captured before each swap, so the scene's latest values are
                // restored.
                _previous = new RecordRenderSettings();
                _ui.Apply();
            }
        }
    }

    private void OnPostRender()
    {
        // Restores only after a render that swapped.
        if (_previous != null)
        {
            _previous.Apply();
            _previous = null;
        }
    }

    private void OnDisable()
    {
        // Clears any pending snapshot so a later OnPostRender does not reapply stale scene
        // settings.
        _previous = null;
    }

    /// <summary>
    /// Snapshot of the RenderSettings fields this component swaps; the constructor reads them and
    /// Apply writes them back.
    /// </summary>
    private class RecordRenderSettings
    {
        public Material skybox;
        private Light _sun = null;
        private Color ambientEquatorColor;
        private Color ambientGroundColor;
        private Color ambientLight;
        private Color ambientSkyColor;
        private float ambientIntensity;
        private AmbientMode ambientMode;

        public RecordRenderSettings()
        {
            skybox = RenderSettings.skybox;
            _sun = RenderSettings.sun;
            ambientEquatorColor = RenderSettings.ambientEquatorColor;
            ambientGroundColor = RenderSettings.ambientGroundColor;
            ambientIntensity = RenderSettings.ambientIntensity;
            ambientLight = RenderSettings.ambientLight;
            ambientMode = RenderSettings.ambientMode;
            ambientSkyColor = RenderSettings.ambientSkyColor;
        }

        public void Apply()
        {
            RenderSettings.skybox = skybox;
            RenderSettings.sun = _sun;
            RenderSettings.ambientEquatorColor = ambientEquatorColor;
            RenderSettings.ambientGroundColor = ambientGroundColor;
            RenderSettings.ambientIntensity = ambientIntensity;
            RenderSettings.ambientLight = ambientLight;
            RenderSettings.ambientMode = ambientMode;
            RenderSettings.ambientSkyColor = ambientSkyColor;
        }
    }
}

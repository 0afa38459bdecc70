/*
 * Binds the graphics option sliders to the graphics section of the local settings. The
 * super-sampling slider works on an index into the settings' list of values and shows the matching
 * display strings. The shadows slider shows localized labels.
 */
using Meltetor.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace VRacer.UI.View {

    public class OptionsGraphicsController : OptionsPropertyController {

        public ComboSliderController ss;
	    public ComboSliderController shadows;

	    void Start()
        {
	        LocalSettings.GraphicSettings graphicSettings = JMonoSingleton<LocalSettingsManager>.Instance.Settings.graphics;
            // The range runs from 0 to Count - 1 of SuperSamplingValues. With four values, for
            // example, the slider covers indexes 0..3.
            ss.Bind(graphicSettings.renderScale, new Vector2Int(0, graphicSettings.SuperSamplingValues.Count - 1), graphicSettings.SuperSamplingValuesForDisplay);
            shadows.Bind(graphicSettings.shadows, new Vector2Int(0, 5),
                LocalizationManager.Instance.Get("options.graphicsshadows0"),
	            LocalizationManager.Instance.Get("options.graphicsshadows1"),
                LocalizationManager.Instance.Get("options.graphicsshadows2"),
		        LocalizationManager.Instance.Get("options.graphicsshadows3"),
		        LocalizationManager.Instance.Get("options.graphicsshadows4")
	        );
	    }
    }
}

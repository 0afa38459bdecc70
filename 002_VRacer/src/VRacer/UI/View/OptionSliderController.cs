/*
 * Binds this object's slider to the local settings field named by fieldName when the component
 * starts.
 */
using UnityEngine;

namespace VRacer.UI.View
{
    public class OptionSliderController : MonoBehaviour {
        public string fieldName;
	    private void Start()
	    {
		    Meltetor.UI.SliderBinder.Bind(gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings, fieldName);
	    }
    }
}

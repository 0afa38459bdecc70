using Meltetor;
using Meltetor.UI;
using UnityEngine;

namespace VRacer.UI.View
{
    /// <summary>
    /// Binds this radio button to the settings field named `fieldName`. It is selected when the
    /// field equals `value`.
    /// </summary>
    public class OptionRadioController : MonoBehaviour
    {
        public string fieldName;
        public int value;
        // Start is called before the first frame update
        void Start()
        {
            RadioBinder.Bind(gameObject, JMonoSingleton<LocalSettingsManager>.Instance.Settings, fieldName, value);
        }
    }
}

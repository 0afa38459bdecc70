/*
 * Builds five stat rows from one bike's settings using a single template. The template itself
 * becomes the Engine row, and four clones become Speed, Handling, Brakes and Shield. Each row
 * scales its multiplier through its own serialized min/max range.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor
{
    public class UIBikeStats : JMonoBehaviour
    {
        [SerializeField]
        private UIBikeStat _template;

        [SerializeField]
        private Vector2 _engineRange;
        [SerializeField]
        private Vector2 _speedRange;
        [SerializeField]
        private Vector2 _brakeRange;
        [SerializeField]
        private Vector2 _handlingRange;
        [SerializeField]
        private Vector2 _shieldRange;

        [SerializeField, Header("BorderSettings")]
        private Vector2 _borders;

        public void Init(BikeSettingsData settings)
        {
            // Null settings leave the panel unchanged.
            if (settings == null)
            {
                return;
            }

            // The template is activated before cloning so the clones start active too.
            _template.gameObject.SetActive(true);

            // Clones are added as the last children of the template's parent in this order, which
            // sets their sibling order after the template.
            UIBikeStat speed = Instantiate(_template, _template.transform.parent);
            UIBikeStat handling = Instantiate(_template, _template.transform.parent);
            UIBikeStat brake = Instantiate(_template, _template.transform.parent);
            UIBikeStat shield = Instantiate(_template, _template.transform.parent);

            _template.Init(settings.enginePowerMultiplier, _engineRange.x, _engineRange.y, "Engine");
            speed.Init(settings.speedMultiplier, _speedRange.x, _speedRange.y, "Speed");
            brake.Init(settings.brakePowerMultiplier , _brakeRange.x, _brakeRange.y, "Brakes");
            handling.Init(settings.handlingMultiplier, _handlingRange.x, _handlingRange.y, "Handling");
            shield.Init(settings.shieldMultiplier, _shieldRange.x, _shieldRange.y, "Shield");
        }
    }
}

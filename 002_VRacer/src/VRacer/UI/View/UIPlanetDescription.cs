/*
 * Shows a planet's name, description and game-mode instructions. Init stores the name and
 * activates the object. OnEnable sets the title at once and, after a 0.2 second DOTween delay,
 * assigns localization keys built from the planet name and the current game mode. Dispose hides
 * the panel, through UIEnterFx's exit animation when that component is present.
 */
using Meltetor.UI;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Meltetor;

namespace VRacer.UI.View
{
    public class UIPlanetDescription : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI desc;
        public TextMeshProUGUI instructions;

        UIEnterFx      _enterFx;
        string         _planetName;

        void Awake()
        {
            _enterFx    = GetComponent<UIEnterFx>();
            title.text  = "";
            desc.text   = "";
        }

        void OnEnable()
        {
            // Init stores the name before activating, so it is set by the time this runs.
            title.text = _planetName;
            desc.text = "";
            instructions.text = "";

            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(0.2f);
            seq.AppendCallback(() => ShowInstructions(Globals.GameMode));
        }

        void Start()
        {
            // Later game mode changes update the instructions while shown; the handler is removed
            // on destroy.
            Globals.OnGameModeSet += ShowInstructions;
        }

        void OnDestroy()
        {
            Globals.OnGameModeSet -= ShowInstructions;
        }

        public void Init(string planetName)
        {
            _planetName = planetName;
            gameObject.SetActive(true);
        }

        void ShowInstructions(GameMode gameMode)
        {
            // For a planet named X in mode TimeTrial the keys are planetDesc_X and
            // instructions_TimeTrial; the enum contributes its member name.
            LocalizedText.SetTextKey(desc.gameObject, "planetDesc_" + _planetName, null);
            LocalizedText.SetTextKey(instructions.gameObject, "instructions_" + gameMode, null);
        }

        public void Dispose()
        {
            // An already hidden panel returns at once, so no exit animation runs for it.
            if (!gameObject.activeInHierarchy) return;

            if (_enterFx)
            {
                _enterFx.Show(false, () => { gameObject.SetActive(false); });
                return;
            }
            gameObject.SetActive(false);
        }
    }
}

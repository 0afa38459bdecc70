/*
 * Runs the in-app store screen. Start fills either the primary choice (full game or options) or
 * the options list, and turns off every other GraphicRaycaster so that only this view takes input.
 * A purchase goes through a confirm popup, the checker's Purchase and a result popup;
 * multi-purchase items then animate a counter and write the new total into the profile. Disabling
 * the component, through Close or after a full-game purchase, restores the other raycasters and
 * destroys the view. Init must run before Start, as OpenStore does right after instantiating.
 */
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.UI.Interface;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

namespace Meltetor
{
    public class IAPViewController : JMonoBehaviour
    {
        [SerializeField] private Transform _primaryContainer;
        [SerializeField] private Transform _optionsContainer;
        [SerializeField] private Transform _optionsRoot;
        [SerializeField] private Transform _primaryRoot;
        [SerializeField] private UI_IAPEntry _template;
        [SerializeField] private Texture2D _options;
        [SerializeField] private TextMeshProUGUI _purchaseCounter;

        private StateMachine _ui;
        private IIAPChecker _iap;
        /// <summary>
        /// Entry of the last successful purchase; Counter reads it after the result popup closes.
        /// </summary>
        private IAPEntry _justPurchased;
        /// <summary>
        /// When true, Start skips the primary choice and the list shows only ids that contain
        /// "credit".
        /// </summary>
        private bool _creditsOnly = false;

        private void Start()
        {
            _iap = JServices.Get<IIAPChecker>();
            _purchaseCounter.gameObject.SetActive(false);
            if (!_creditsOnly)
                PopulatePrimaryOptions();
            else
                PopulateOptions();

            _ui = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");
            EnableOtherUI(false);
        }

        /// <summary>
        /// Runs when Close or a full-game purchase sets enabled to false; the raycasters are turned
        /// back on before the object is destroyed.
        /// </summary>
        private void OnDisable()
        {
            EnableOtherUI(true);
            Destroy(gameObject);
        }

        public void Init(bool creditsOnly)
        {
            _creditsOnly = creditsOnly;
        }

        public void Close()
        {
            enabled = false;
        }

        void Buy(IAPEntry entry)
        {
            // The outer delegate runs only on Yes. Input stays blocked during the store call and
            // is turned back on in both the success and the cancel callback.
            LobbyManager.Instance.DisplayPopup(new PopupContext("titlePurchase", "confirmPurchase", PopupContext.Mode.YesNo, true, null, delegate ()
            {
                UICoreController.Instance.EnableInteraction(false);
                _iap.Purchase(entry.id, delegate () {

                    UICoreController.Instance.EnableInteraction(true);
                    _justPurchased = entry;
                    LobbyManager.Instance.DisplayPopup(new PopupContext("titlePurchase", "purchased", PopupContext.Mode.ConfirmOnly, true, null, delegate ()
                    {
                        // The full game closes the store at once; any other item goes through
                        // Counter, which rebuilds the list and then notifies.
                        if (entry.id == IAPId.FullGame)
                        {
                            enabled = false;
                            _iap.NotifyPurchaseComplete();
                        }
                        else
                            StartCoroutine(Counter());
                    }));
                },
                delegate () {
                    UICoreController.Instance.EnableInteraction(true);
                });

            }));
        }

        void PopulatePrimaryOptions()
        {
            _optionsRoot.gameObject.SetActive(false);
            _primaryRoot.gameObject.SetActive(true);
            // Owners of the full game skip the primary choice and go straight to the options list.
            if (_iap.FullGame)
            {
                PopulateOptions();
                return;
            }

            // This tile is filled only while FullGame is still in Available.
            var entryTemplate = Instantiate(_template, _primaryContainer);
            foreach (var e in _iap.Available)
            {
                if (e.id == IAPId.FullGame)
                    entryTemplate.PrimaryOptions(e, e.image, Buy);
            }

            entryTemplate = Instantiate(_template, _primaryContainer);
            // The second tile carries no entry; its callback ignores the null it receives and
            // switches to the options list.
            entryTemplate.PrimaryOptions(null, _options, x => PopulateOptions());
        }

        void PopulateOptions()
        {
            _optionsRoot.gameObject.SetActive(true);
            _primaryRoot.gameObject.SetActive(false);

            // Destroy takes effect only at the end of the frame, so each child is detached first;
            // that makes childCount drop and ends the loop.
            while (_optionsContainer.childCount > 0)
            {
                var c = _optionsContainer.GetChild(0);
                c.parent = null;
                Destroy(c.gameObject);
            }
            foreach (var e in _iap.Available)
            {
                if (e.id == IAPId.FullGame) continue;
                // Matching ignores case: e.g. Credits_1000 stays and Collectable_10 is skipped.
                if (_creditsOnly)
                {
                    if (!e.id.ToString().ToLower().Contains("credit"))
                        continue;
                }

                var entryTemplate = Instantiate(_template, _optionsContainer);
                entryTemplate.Init(e, Buy);
            }
        }

        IEnumerator Counter()
        {
            // Single-purchase items skip the animation and only rebuild the list and notify.
            if (_justPurchased.multiplePurchase)
            {
                _optionsRoot.gameObject.SetActive(false);
                _purchaseCounter.gameObject.SetActive(true);
                JServices.Get<ISoundManager>().Play(SoundEvent.UI_Buy, gameObject);
                var t = 1f;
                // Stays 0 for any multi-purchase id not named in the switch.
                var startValue = 0;
                switch (_justPurchased.id)
                {
                    case IAPId.Collectable_10:
                    case IAPId.Collectable_50:
                        startValue = Globals.Profile.remainingCustomSkins;
                        break;
                    case IAPId.Credits_1000:
                    case IAPId.Credits_10000:
                        startValue = Globals.Profile.CreditsDisplay;
                        break;
                }
                var endValue = startValue + _justPurchased.amount;
                var texttmp = LocalizationManager.Instance.Get(_justPurchased.textKey);
                // t counts down from 1 over about one second, and the Lerp from endValue to
                // startValue by t shows the start value first and the end value last. For example,
                // 500 credits plus an amount of 1000 rolls from 500 up to 1500.
                while (t > 0f)
                {
                    t -= Time.deltaTime;
                    var val = Mathf.RoundToInt(Mathf.Lerp(endValue, startValue, Mathf.Clamp01(t)));
                    _purchaseCounter.text = texttmp.Replace("*", Globals.FormatCredit(val));
                    yield return Globals.waitForEndOfFrame;
                }

                // The new total is written to the profile only after the roll ends, then saved.
                switch (_justPurchased.id)
                {
                    case IAPId.Collectable_10:
                    case IAPId.Collectable_50:
                        Globals.Profile.remainingCustomSkins = endValue;
                        break;
                    case IAPId.Credits_1000:
                    case IAPId.Credits_10000:
                        Globals.Profile.raceHistory.credits = endValue;
                        break;
                }
                Globals.Profile.Save();

                yield return new WaitForSeconds(1);

                _purchaseCounter.gameObject.SetActive(false);
            }
            // Rebuilt because Available can change after a purchase.
            PopulateOptions();
            _iap.NotifyPurchaseComplete();
        }

        /// <summary>
        /// Raycasters this view turned off, kept so that the same set can be turned back on;
        /// cleared afterwards.
        /// </summary>
        List<UnityEngine.UI.GraphicRaycaster> _tmp;

        void EnableOtherUI(bool state)
        {
            if (!state)
            {
                // Collects every raycaster outside this view, except those on objects named
                // Panel_Back and Panel_MR, which stay usable.
                var rays = FindObjectsOfType<GraphicRaycaster>();
                _tmp = new List<GraphicRaycaster>();
                foreach (var raycaster in rays)
                {
                    if (!raycaster.gameObject.transform.IsChildOf(transform) && raycaster.gameObject.name != "Panel_Back" && raycaster.gameObject.name != "Panel_MR")
                        _tmp.Add(raycaster);
                }
            }

            foreach (var raycaster in _tmp)
                if (raycaster != null)
                {
                    raycaster.enabled = state;
                }

            if (state)
                _tmp = null;
        }
    }
}

/*
 * Runs the garage: it keeps one instantiated decal model per item type (0 bike, 1 suit, 2 helmet),
 * rebuilds a model when its selection changes and reapplies the selected livery. OnEnable
 * subscribes to the settings' selection and livery events and schedules a delayed first build. The
 * back-button callback OnTryLeaveGarage removes those subscriptions, destroys the models and
 * regenerates the main bike. SelectLiveryType picks the item to edit, MoveToRotater and
 * ReleaseFromRotater move it onto and off the turntable, and SwitchToLogoEditing and
 * QuitLogoEditing swap the edited composition for a logo and back.
 */
using Meltetor.StateMachines;
using Meltetor.UI.Interface;
using Livery;
using System.Collections;
using UnityEngine;

namespace VRacer.GameLogic
{
    [RequireComponent(typeof(StateActivated))]
    public class GarageState : MonoBehaviour
    {
        /// <summary>
        /// UI state ids pushed by SelectLiveryType, indexed by item type.
        /// </summary>
        public string[] liveryStates = new string[3] { "bike", "suit", "helmet" };

        /// <summary>
        /// Models created by ProcessChanges under the matching modelRoot parent; empty until the
        /// first refresh.
        /// </summary>
        DecalModelRoot[] _modelRoot = new DecalModelRoot[3];
        public Transform[] modelRoot = new Transform[3];
        public float[] rotaterAngle = new float[3];
        public float[] rotaterScale = new float[3];
        public float moveToRotaterTime = 1.0f;
        public DecalGarageRotate rotater;

        bool _customSkinsOnly;
        Transform _itemToEdit;

        /// <summary>
        /// -1 means no item is being edited; SelectedLivery and SelectedVariation then return null
        /// and -1, while SelectedModel needs an index of 0 or more.
        /// </summary>
        [SerializeField] private int _liveryEditorIndex = -1;

        DecalModelRoot _logoToEdit;
        string _logoId;
        DecalComposition _compositionWithEdits;
        ILiveryService _liveryService;

        public bool CustomSkinsOnly { get { return _customSkinsOnly; } }

        public int LiveryEditorIndex { get { return _liveryEditorIndex; } }
        /// <summary>
        /// The livery id stored in settings for the edited type is resolved through the livery
        /// service.
        /// </summary>
        public DecalComposition SelectedLivery
        {
            get
            {
                if(_liveryEditorIndex < 0) return null;
                return _liveryService.GetLivery(JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSelectedLivery(_liveryEditorIndex));
            }
        }
        public int SelectedVariation { get { return (_liveryEditorIndex >= 0) ? JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSelectedVariation(_liveryEditorIndex) : -1; } }

        StoredTransform _itemToEditStored;

        /// <summary>
        /// Stores the index and flag before anything else; for a non-negative index, an unowned
        /// variation shows a popup and stops before any state change.
        /// </summary>
        public void SelectLiveryType(int index, bool customSkinsOnly)
        {
            _customSkinsOnly = customSkinsOnly;
            _liveryEditorIndex = index;
            if(index >= 0)
            {
                if(!JMonoSingleton<LocalSettingsManager>.Instance.Settings.IsVariationOwned(index))
                {
                    JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext(
                        "liveryForbiddenTitle",
                        "liveryForbidden",
                        PopupContext.Mode.Accept, true
                        ));
                    return;
                }

                // From a state other than "garage", the current state is popped and the livery
                // state is pushed after a delay; from "garage" it is pushed at once.
                var sm = JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui");
				if (sm.CurrentStateId != "garage")
				{
					sm.PopState();
					StartCoroutine(Wait(() => { sm.PushState(liveryStates[index]); }));
				}
				else sm.PushState(liveryStates[index]);
            }

        }

        /// <summary>
        /// UI interaction stays off for the half-second, so no input lands between the pop and the
        /// push.
        /// </summary>
        IEnumerator Wait(System.Action callback)
        {
            JMonoSingleton<UI.View.UICoreController>.Instance.EnableInteraction(false);
            yield return new WaitForSeconds(0.5f);
            callback();
            JMonoSingleton<UI.View.UICoreController>.Instance.EnableInteraction(true);
        }

        public DecalModelRoot SelectedModel { get { return _modelRoot[_liveryEditorIndex]; } }

        /// <summary>
        /// Hiding destroys the textures of the items not being edited: index 0 drops suit and
        /// helmet, 1 drops only the bike (the helmet goes with the suit), 2 drops bike and suit,
        /// and -1 drops none. Showing rebuilds any missing texture.
        /// </summary>
        public void DisplaySelectedLivery(bool state)
        {
            if(!state)
            {
                for(int i=0;i<3;++i)
                {
                    if(_liveryEditorIndex == 0 && i > 0 || (_liveryEditorIndex == 1 && i == 0) || (_liveryEditorIndex == 2 && i != 2))
                    {
                        Destroy(_modelRoot[i].LiveryTexture);
                    }
                }
            }
            else
            {
                for(int i=0;i<3;++i)
                {
                    if(_modelRoot[i].LiveryTexture == null)
                    {
                        RefreshBikeLivery(i);
                    }
                }
            }
        }

        private void Start()
        {
            _liveryService = JServices.Get<ILiveryService>();
            // Subscribed once in Start; when decal editing stops, the edited item's livery is
            // rendered again.
            JMonoSingleton<DecalManager>.Instance.OnStopEditing += () => 
            { 
                if(LiveryEditorIndex >= 0) 
                {
                    RefreshBikeLivery(LiveryEditorIndex);
                } 
            };
        }

        void OnEnable()
        {
            LocalSettings settings = JMonoSingleton<LocalSettingsManager>.Instance.Settings;

            _customSkinsOnly = false;


            // Added on every enable and removed in OnTryLeaveGarage, not in OnDisable.
            settings.bikeSelectionProp[0].OnValueChanged += OnBikeChanged;
            settings.bikeSelectionProp[1].OnValueChanged += OnSuitChanged;
            settings.bikeSelectionProp[2].OnValueChanged += OnHelmetChanged;
            settings.OnLiveryChanged += OnLiverySelectionChanged;
            settings.SaveCurrentSelection();

            StartCoroutine(DelayedRefresh());
            // The back button goes through OnTryLeaveGarage, which calls the callback once leaving
            // may go ahead.
            JMonoSingleton<UI.View.UICoreController>.Instance.backButtonCallback = OnTryLeaveGarage;
        }
        
        /// <summary>
        /// Waits nine frames, then builds the three models two frames apart, so the work is spread
        /// over several frames.
        /// </summary>
        IEnumerator DelayedRefresh( )
        {
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state
            yield return new WaitForEndOfFrame();//Wait for proper sync state

            OnBikeChanged(JMonoSingleton<LocalSettingsManager>.Instance.Settings.bikeSelectionProp[0].Value);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            OnSuitChanged(JMonoSingleton<LocalSettingsManager>.Instance.Settings.bikeSelectionProp[1].Value);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            OnHelmetChanged(JMonoSingleton<LocalSettingsManager>.Instance.Settings.bikeSelectionProp[2].Value);
        }

        void OnBikeChanged(int i) { ProcessChanges(0, i); }

        void OnSuitChanged(int i) { ProcessChanges(1, i); }

        void OnHelmetChanged(int i) { ProcessChanges(2, i); }

        void OnLiverySelectionChanged(int type, int variation, int value)
        {
            RefreshBikeLivery(type);
        }

        /// <summary>
        /// The old model of the type is always destroyed; a new one is created and coloured only
        /// while this object is active in the hierarchy.
        /// </summary>
        void ProcessChanges(int type, int variation)
        {
            if(_modelRoot[type])
            {
                Destroy(_modelRoot[type].gameObject);
            }
            if(gameObject.activeInHierarchy) 
            {

                _modelRoot[type] = Instantiate(JMonoSingleton<DecalRendering>.Instance.DecalModels.GetModel(type, (int)variation), modelRoot[type]);

                _modelRoot[type].InitVariations((int)type, (int)variation);
                RefreshBikeLivery(type);
            }
        }

        void RefreshBikeLivery(int type)
        {
            int livery = JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSelectedLivery(type);
            // The helmet is composited with a size of 2048, the bike and suit with 4096.
            _modelRoot[type].ApplyCompositing(_liveryService.GetLivery(livery), type == 2 ? 2048 : 4096);
        }

        void OnTryLeaveGarage(System.Action callback)
        {
            // Outside "garage", e.g. in a livery sub-state, back proceeds at once with no cleanup.
            if(JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentStateId != "garage")
            {
                callback();
                return;
            }

            JMonoSingleton<UI.View.UICoreController>.Instance.backButtonCallback = null;
            _liveryEditorIndex = -1;
            
            for (int i = 0; i < 3; i++)//Destroy livery render 
            {
                if (_modelRoot[i] != null) Destroy(_modelRoot[i].gameObject);
            }

            // If the settings manager is gone, cleanup stops here and the callback is not called.
            if (!JMonoSingleton<LocalSettingsManager>.Exists) return;//in case the app is quitting

            JMonoSingleton<LocalSettingsManager>.Instance.Settings.bikeSelectionProp[0].OnValueChanged -= OnBikeChanged;
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.bikeSelectionProp[1].OnValueChanged -= OnSuitChanged;
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.bikeSelectionProp[2].OnValueChanged -= OnHelmetChanged;
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.OnLiveryChanged -= OnLiverySelectionChanged;

            // Checked before the main bike is regenerated; any unowned selection shows a preview
            // warning, and the callback runs when the popup is accepted.
            bool outsideItems = JMonoSingleton<LocalSettingsManager>.Instance.Settings.CheckIfSomeSelectedItemsArentOwned();
            
            Globals.MainBike.GetComponent<BikeFade>().GenerateMainBike();
            if(outsideItems)
            {
                JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("preview mode title", "preview mode warning", PopupContext.Mode.Accept, true, null, () => { callback(); }));
            }
            else
            {
                callback();
            }
        }

        void OnDisable()
        {
        }

        /// <summary>
        /// The rotater stays disabled during the tween and returns early when no item is selected.
        /// </summary>
        public void MoveToRotater()
        {
            rotater.enabled = false;

            int index = LiveryEditorIndex;
            if(index < 0) return;

            rotater.gameObject.SetActive(true);
            rotater.transform.localRotation = Quaternion.Euler(0.0f, rotaterAngle[index], 0.0f);
            rotater.transform.localScale = 1400 * rotaterScale[index] * Vector3.one;
            rotater.SetDefault();

            _itemToEdit = modelRoot[index];
            // The transform is stored before reparenting so ReleaseFromRotater can tween it back.
            _itemToEditStored = new StoredTransform(_itemToEdit);
            for (int i=0; i<modelRoot.Length; ++ i)
            {
                // Other items are hidden; editing the suit also keeps the helmet shown.
                modelRoot[i].gameObject.SetActive(i == index || (index == 1 && i == 2));
            }
            if(index == 1)
            {
                modelRoot[2].transform.SetParent(modelRoot[1].transform);//helmet is linked to our skin for a better collider
            }

            _itemToEdit.SetParent(rotater.transform);

            // The item tweens to an identity local transform under the rotater, and the rotater is
            // re-enabled once the tween finishes.
            _itemToEditStored.TweenToIdentity(moveToRotaterTime, () => { rotater.enabled = true; });
        }
        /// <summary>
        /// The rotater is disabled at once; after the tween back, all items are shown again and the
        /// helmet goes back under the suit's former parent.
        /// </summary>
        public void ReleaseFromRotater()
        {
            if(_itemToEditStored != null)
            {
                _itemToEditStored.TweenRestore(moveToRotaterTime, () => 
                { 
                    rotater.gameObject.SetActive(false);
                    for(int i=0; i<modelRoot.Length; ++i)
                    {
                        modelRoot[i].gameObject.SetActive(true);
                    }
                    if(modelRoot[2].transform.parent != modelRoot[1].transform.parent)
                    {
                        modelRoot[2].transform.SetParent(modelRoot[1].transform.parent);//revert helmet parent
                    }
                    _itemToEditStored = null;
                });
            }

            rotater.enabled = false;
        }

        /// <summary>
        /// Needs MoveToRotater first, for _itemToEdit; the decal manager's current composition is
        /// kept so that the item's edits come back after logo editing.
        /// </summary>
        public void SwitchToLogoEditing(string id)
        {
            _itemToEdit.gameObject.SetActive(false);

            _logoToEdit = Instantiate(JMonoSingleton<DecalRendering>.Instance.DecalModels.GetModel(3, 0), rotater.transform);
            
            _logoToEdit.ApplyCompositing(_liveryService.GetLogoComposition(id), 2048);

            _logoId = id;

            _compositionWithEdits = JMonoSingleton<DecalManager>.Instance.composition;
            _liveryService.StopEditing();
            _liveryService.EditComposition(_logoToEdit, _liveryService.GetLogoComposition(id));
        }
        
        /// <summary>
        /// Reverses SwitchToLogoEditing: it removes the logo model, resumes editing the selected
        /// item with its saved edits and opens the library on that logo.
        /// </summary>
        public void QuitLogoEditing()
        {
            Destroy(_logoToEdit.gameObject);
            _itemToEdit.gameObject.SetActive(true);

            _liveryService.ClearLogo(_logoId);
            _liveryService.StopEditing();
            _liveryService.EditComposition(SelectedModel, SelectedLivery, _compositionWithEdits);
            
            JMonoSingleton<DecalEditorController>.Instance.mode.Value = DecalEditorController.MenusMode.Library;
            JMonoSingleton<DecalEditorController>.Instance.decalLibrary.SelectMyLogo(_logoId); 
        }
    }

}

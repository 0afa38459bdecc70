/*
 * Runs the multiplayer lobby options panel. Local PropertyController values are bound to toggles
 * and sliders, and they are synced with the shared Globals.GameContext. Only the room master
 * writes to the context, in RefreshGameContext. Every client reads it back in ReadGameContext
 * whenever MultiGameStateController raises OnGameContextChanged. OnEnable and OnDisable subscribe
 * and unsubscribe in pairs. A coroutine waits for room entry, publishes the local player's skin,
 * then refreshes the other players' skins in turn. Update reapplies the master/non-master
 * visibility of the buttons every frame, and it also mirrors the room's open state into the lock
 * toggle.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Livery;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class OptionsMultiplayerController : OptionsPropertyController {

	    public TextMeshProUGUI title;
	    public TextMeshProUGUI pwdDisplay;

	    public GameObject filterBeforeJoin;
	    public GameObject multiplayerOptions;
	    public GameObject multiplayerOptionsFilterMaster;
	    public GameObject multiplayerOptionsFilterNonMaster;
	    public GameObject optionsButton;
	    public GameObject optionsBackButton;
	    public Button startButton;
	    public ComboSliderController lapCount;
	    public ComboSliderController league;
	    public Transform bots;
	    public Transform weapons;
	    public Transform collisions;
	    public Transform turbo;
	    public Transform neon;
	    public Transform lockRoom;
	    public UICustomTrackToggle trackSelectorDisplay;
	    public GameObject[] menuPartsToHideForOptions;

	    #region Properties and Data

	    /// <summary>
	    /// These are the local copies of the room settings. Their initial values serve as defaults
	    /// until ReadGameContext overwrites them from the room's context.
	    /// </summary>
	    public PropertyController<bool> botsProp = new PropertyController<bool>(true);
	    public PropertyController<bool> weaponsProp = new PropertyController<bool>(true);
	    public PropertyController<bool> collisionsProp = new PropertyController<bool>(true);
	    public PropertyController<bool> turboProp = new PropertyController<bool>(true);
	    public PropertyController<bool> neonProp = new PropertyController<bool>(false);
	    public PropertyController<int> lapCountProp = new PropertyController<int>(3);
	    public PropertyController<int> leagueProp = new PropertyController<int>(0);
	    public PropertyController<bool> lockRoomProp = new PropertyController<bool>(false);

        #endregion

        /// <summary>
        /// Holds the localized prefix shown before the invite code. It is set in OnEnable before
        /// the coroutine that uses it starts.
        /// </summary>
        private string _roomPwdTxt;

        #region Unity Methods

	    void OnEnable ()
        {
	        title.text = "";
            filterBeforeJoin.SetActive(true);
            _roomPwdTxt = $"{LocalizationManager.Instance.Get("multiplayercreateroom.invite code")}";
            // Hiding the options panel here also reactivates the menu parts it replaces.
            ShowOptions(false);

		    JMonoSingleton<UICoreController>.Instance.selectedTrack.OnValueChanged += NotifyChange;
	        JMonoSingleton<MultiGameStateController>.Instance.OnGameContextChanged += ReadGameContext;
	        // Pulls the current context right away, so a client joining an existing room sees its
	        // settings without waiting for the next change event.
	        ReadGameContext();

            StartCoroutine(UpdatePwdDisplay());

	        JServices.Get<IMusicManager>().FadeSFX(false);
        }

        void OnDisable()
        {
            foreach(GameObject o in menuPartsToHideForOptions) o.SetActive(true);
            StopAllCoroutines();
		    // Flushes the current option values to the context once more when the panel closes.
		    // This has effect only for the master in a room.
		    RefreshGameContext();
		    JMonoSingleton<UICoreController>.Instance.selectedTrack.OnValueChanged -= NotifyChange;
		    JMonoSingleton<MultiGameStateController>.Instance.OnGameContextChanged -= ReadGameContext;
		    trackSelectorDisplay.Show = true;
        }

	    void Start ()
        {
            startButton.onClick.AddListener(
                delegate {
                    // The race load is triggered only if TryPlayMulti succeeds.
                    if(JMonoSingleton<UICoreController>.Instance.TryPlayMulti())
                        JMonoSingleton<MultiGameStateController>.Instance.TriggerLoadRaceCommand();
                }
            );


            botsProp.OnValueChanged += NotifyChange;
            weaponsProp.OnValueChanged += NotifyChange;
            collisionsProp.OnValueChanged += NotifyChange;
            turboProp.OnValueChanged += NotifyChange;
            neonProp.OnValueChanged += NotifyChange;
            lapCountProp.OnValueChanged += NotifyChange;
            leagueProp.OnValueChanged += NotifyChange;

            ShowOptions(false);

		    ToggleBinder.Bind(bots.gameObject, botsProp);
		    ToggleBinder.Bind(weapons.gameObject, weaponsProp);
		    ToggleBinder.Bind(collisions.gameObject, collisionsProp);
		    ToggleBinder.Bind(turbo.gameObject, turboProp);
		    ToggleBinder.Bind(neon.gameObject, neonProp);
		    ToggleBinder.Bind(lockRoom.gameObject, lockRoomProp);

            
		    lapCount.Bind(lapCountProp, new List<int> { 1, 2, 3, 5, 7 });
            // The league index 0..2 is stored as gearSettingsIndex in RefreshGameContext.
            league.Bind(leagueProp, new Vector2Int(0, 2), "250cc", "450cc", "600cc");

        // Create room management
		    lockRoomProp.OnValueChanged += delegate (bool x) {
			    // Only the master in a room changes the room's state. Locking hides the room from
			    // listings and closes it to new joins. Update reads IsOpen back into lockRoomProp
			    // each frame.
			    if(Globals.photon.IsInGameRoom && Globals.photon.IsMaster) {
				    PhotonNetwork.CurrentRoom.IsVisible = !x;
				    PhotonNetwork.CurrentRoom.IsOpen = !x;
			    }
		    };
	    }

	    /// <summary>
	    /// These overloads let the bool, int and object change events all share one handler.
	    /// </summary>
	    private void NotifyChange(bool b) => RefreshGameContext();
	    private void NotifyChange(object b) => RefreshGameContext();
        private void NotifyChange(int b) => RefreshGameContext();

	    private void RefreshGameContext()
        {
            // On non-masters this does nothing, so their UI edits never reach the shared context.
            if(Globals.photon.IsInGameRoom && Globals.photon.IsMaster) {

                // With bots on, the AI count fills the room up to six riders. For example, 4
                // players gives 2 bots, and 7 players gives max(0, -1) = 0.
                Globals.GameContext.aiCount = botsProp.Value ? Mathf.Max(0, 6 - Globals.photon.Players.Count) : 0;
                Globals.GameContext.weapons = weaponsProp.Value;
                Globals.GameContext.collisions = collisionsProp.Value;
                Globals.GameContext.turbo = turboProp.Value;
                // The neon flag is compared before it is overwritten, so skins are rebuilt only
                // when it actually changes.
                bool neonChanged = Globals.GameContext.neon != neonProp.Value;
                Globals.GameContext.neon = neonProp.Value;
                Globals.GameContext.lapCount = lapCountProp.Value;
                Globals.GameContext.gearSettingsIndex = leagueProp.Value;
                // The energy bar is always enabled together with weapons.
                Globals.GameContext.energyBar = Globals.GameContext.weapons;

                // Called after all fields are written, so the full context is applied at once.
                JMonoSingleton<MultiGameStateController>.Instance.SetGameContext();

                if(neonChanged) RefreshAllSkins();
            }
        }

        [ContextMenu("ReadGameContext")]
	    private void ReadGameContext()
        {
            // Bots show as on whenever the context holds any AI, since only a count is stored.
            if(Globals.photon.IsInGameRoom) {
                botsProp.Value = Globals.GameContext.aiCount > 0;
                weaponsProp.Value = Globals.GameContext.weapons;
                collisionsProp.Value = Globals.GameContext.collisions;
                turboProp.Value = Globals.GameContext.turbo;
                if(neonProp.Value != Globals.GameContext.neon) {
                    neonProp.Value = Globals.GameContext.neon;
                    RefreshAllSkins();
                }

                lapCountProp.Value = Globals.GameContext.lapCount;
                leagueProp.Value = Globals.GameContext.gearSettingsIndex;
                // A track id above 1000 marks a custom track. For example, "1005" sets
                // customTracks to true, and "12" sets it to false. A null, empty or non-string
                // value also gives false.
                JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = Globals.GameContext.trackId;
		        JMonoSingleton<Globals>.Instance.customTracks.Value =
			        !string.IsNullOrEmpty(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string) &&
			        int.Parse(JMonoSingleton<UICoreController>.Instance.selectedTrack.Value as string) > 1000;
            }
	    }

        [ContextMenu("RefreshAllSkins")]
        void RefreshAllSkins() {
            // 3D representation update
            Globals.MainBike.GetComponent<BikeFade>().GenerateMainBike();

            // Update pilots
            foreach(PlayerObserver po in Globals.photon.Players) {
                po.RefreshSkin(true);
            }
        }

	    void Update ()
        {
            // The options and back buttons swap depending on whether the panel is open, and only
            // the master sees them.
            optionsButton.SetActive(Globals.photon.IsMaster && !multiplayerOptions.activeInHierarchy);
		    optionsBackButton.SetActive(Globals.photon.IsMaster && multiplayerOptions.activeInHierarchy);

	        startButton.gameObject.SetActive(Globals.photon.IsMaster);

            multiplayerOptionsFilterNonMaster.SetActive(!Globals.photon.IsMaster);
            multiplayerOptionsFilterMaster.SetActive(Globals.photon.IsMaster);

            // A master always gets the track selector back, with custom tracks reset to off.
            if(Globals.photon.IsMaster && !trackSelectorDisplay.Show)
            {
	            JMonoSingleton<Globals>.Instance.customTracks.Value = false;
                trackSelectorDisplay.Show = true;
            }

            // A non-master in a room loses the track selector and the options panel, so it cannot
            // edit room settings.
            if(Globals.photon.IsInGameRoom && !Globals.photon.IsMaster && trackSelectorDisplay.Show)
            {
                trackSelectorDisplay.Show = false;
		        ShowOptions(false);

            }

		    if(Globals.photon.IsInGameRoom)
		    {
			    // Overwrites the toggle every frame from the live room state, so the toggle
			    // follows the room's open state.
			    lockRoomProp.Value = !PhotonNetwork.CurrentRoom.IsOpen;
            }

            pwdDisplay.gameObject.SetActive(Globals.photon.IsMaster);
        }

	    public void ToggleOptions() => ShowOptions(!multiplayerOptions.activeInHierarchy);

	    /// <summary>
	    /// The options panel and menuPartsToHideForOptions are always shown in opposite states.
	    /// </summary>
	    private void ShowOptions(bool state)
        {
            foreach(GameObject o in menuPartsToHideForOptions)
                o.SetActive(!state);

            multiplayerOptions.SetActive(state);
        }

	    #endregion

	    public void ClearLeaderboard() => JMonoSingleton<MultiGameStateController>.Instance.TriggerClearLeaderboard();

	    private IEnumerator UpdatePwdDisplay()
        {
            pwdDisplay.text = "";

            while (!Globals.photon.IsInGameRoom) yield return Globals.waitForEndOfFrame;

            filterBeforeJoin.SetActive(false);

            if (Globals.photon.IsMaster)
            {
                pwdDisplay.text = $"{_roomPwdTxt}{JServices.Get<IPhotonRoomManager>().InviteCode}";
            }

            // The local skin is posted as a player property once per room join.
            PhotonLauncher.SetCustomMeProp("skin", JServices.Get<ILiveryService>().GetPlayerCurrentLiveryCompressed());
		    Debug.Log("Posting my player skin: "+JServices.Get<ILiveryService>().GetPlayerCurrentLiveryCompressed());

            int i = 0;
            while (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
            {
                // Non-masters see a localized notice in which "*" is replaced by the master's
                // nickname.
                title.text = Globals.photon.IsMaster ? "" : $"{LocalizationManager.Instance.Get("multiplayer.master preparing race")}".Replace("*", Globals.photon.Master.NickName);

	            // When the player list is empty, the loop waits one second and retries, which also
	            // avoids a modulo by zero below.
	            if(Globals.photon.Players.Count == 0) {
		            yield return new WaitForSeconds(1.0f);
		            continue;
	            }

                // Steps round-robin through the players. With 3 players and i starting at 0, the
                // indexes run 1, 2, 0, 1 and so on. The local player is skipped, and one skin is
                // refreshed about every 0.1 seconds.
                i = (i + 1) % Globals.photon.Players.Count;
                PlayerObserver po = Globals.photon.Players[i];
                if (po.PhotonPlayer != PhotonNetwork.LocalPlayer)
                {
                    po.RefreshSkin();
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}

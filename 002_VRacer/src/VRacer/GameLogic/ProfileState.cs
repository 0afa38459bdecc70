/*
 * Runs the profile screen. It has three tabs that switch panels, and OnEnable fills in the
 * profile's name, flag, badge, rank progress and achievement lines. It also shows a stats
 * leaderboard that hides itself after ten seconds, clears the profile behind a confirmation and a
 * hold-both-buttons check, and captures a shareable profile image. Clearing chains popups:
 * confirm, then hold to proceed, then a restart popup whose callback quits the application. The
 * capture renders a camera to a texture, puts it into a copy of the capture canvas filled from
 * this UI's data, renders that canvas and offers to save the result.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.UI;
using Meltetor;
using Meltetor.UI;
using Meltetor.UI.Interface;
using Meltetor.StateMachines;
using VRacer.Server;
using VRacer.UI.View;

namespace VRacer.GameLogic
{
	[RequireComponent(typeof(StateActivated))]
    public class ProfileState : MonoBehaviour 
	{
        public Transform tabs;
        public Toggle tabTemplate;
        public Transform detail;
        public TextMeshProUGUI[] profileName;
        public RawImage[] flag;
        public RawImage[] badge;
        public GameObject[] panels;
        public Image xpBar;
        public ScoreDisplay totalXp;
        public ScoreDisplay nextRankXp;
        public RankDisplay nextRankDisplay;

        [SerializeField] GameObject _leaderboardPanel;
        [SerializeField] UISimpleLeaderboardController _leaderboard;
        [SerializeField] TextMeshProUGUI _leaderboardTitle;

        [Header("Capture")]
        [SerializeField] private Camera _captureView;
        [SerializeField] private Canvas _captureCanvas;

        [SerializeField] GameObject _nextSkinButton;

        /// <summary>
        /// The pending auto-hide of the leaderboard, kept so a new request can cancel it; Wait10
        /// resets it to null before hiding.
        /// </summary>
        Coroutine _hideLeaderboard;

        /// <summary>
        /// Refreshed every frame while the clear-profile hold popup is open.
        /// </summary>
        public bool firePressed;
        public bool energyPressed;

        void Start()
        {
            var toggles = new List<Toggle>();

            toggles.Add(AddTab("Overview", SwitchType));
            toggles.Add(AddTab("Achievements", SwitchType));
            toggles.Add(AddTab("Leaderboards", SwitchType));

            // Turning the first toggle on fires its listener, which shows that tab's panel.
            toggles[0].isOn = true;
        }

        void OnEnable()
		{
            // don't show if single skin / local
            _nextSkinButton.SetActive(JServices.Get<IProfileRoom>().MultipleSkins);

            _leaderboardPanel.SetActive(false);

            var filter = new RaceEntryFilter();
            filter.engine = -1;

            // Each child of detail must carry a TextMeshProUGUI; child i shows achievement line i.
            for (int i = 0; i < detail.childCount; i++)
            {
                TextMeshProUGUI label = detail.GetChild(i).GetComponent<TextMeshProUGUI>();
                label.text = Globals.Profile.AchievementsToDisplay.Display(i);
            }

            foreach (var n in profileName)
                n.text = Globals.Profile.name;

            var flagTexture = FlagManager.GetFlag(Globals.Profile.countryCode);
            // Flag images are hidden when no texture exists for the country code.
            foreach (RawImage f in flag)
                if (flagTexture)
                    f.texture = flagTexture;
                else
                    f.gameObject.SetActive(false);

            int xp = Globals.Profile.raceHistory.xp;

            // Gives the current rank, the 0 to 1 fill toward the next rank and the XP needed for
            // the next rank.
            Ranking.GetRank(xp, out int rank, out float currentTimeFill01, out int nextXp);

            Texture2D b = Ranking.GetMyBadge();
            foreach (RawImage i in badge)
			{
                i.texture = b;
                // Badge images are hidden when there is no badge texture.
                i.gameObject.SetActive(b != null);
            }
            totalXp.SetTimeOrScore(xp);
            // Shows the rank that comes after the current one.
            nextRankDisplay.ForceValue(rank + 1);
            nextRankXp.SetTimeOrScore(nextXp);
            xpBar.fillAmount = currentTimeFill01;
        }

        public Toggle AddTab(string label, System.Action<int> callback)
        {
            tabs.gameObject.SetActive(true);
            // The tab index is the child count before instantiation, so with an empty container
            // the tabs get 0, 1 and 2, matching the panels array.
            var i = tabs.childCount;
            var t = Instantiate(tabTemplate, tabs);
            Meltetor.UI.LocalizedText localizedText = t.GetComponentInChildren<Meltetor.UI.LocalizedText>();
            localizedText.key = label;
            // The callback fires only when a toggle turns on, not when it turns off.
            t.onValueChanged.AddListener(x => { if (x) callback(i); });
            return t;
        }

        public void SelectNext()
		{
            JServices.Get<IProfileRoom>().SelectNext();
        }

        void SwitchType(int type)
		{
            for (int i = 0; i < panels.Length; i++)
                panels[i].gameObject.SetActive(i == type);
        }

        void DoClear(bool all)
		{
            // Only the Yes answer starts the hold step; all comes from Clear (true) or
            // ClearNoTutorial (false).
            JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("titleClearProfile", "confirmClearProfile", PopupContext.Mode.YesNo, true, null, () =>
            {
                StartCoroutine(DoClearProfile(all));
            }));
        }

        /// <summary>
        /// Display the short leaderboard for the stat speed (mileage) / energy (pickups) / airtime
        /// </summary>
        /// <param name="type"></param>
        public void ShowLeaderboard(string type)
		{
            _leaderboardTitle.text = JMonoSingleton<LocalizationManager>.Instance.Get("stats." + type);

            // Stops the earlier hide timer so it cannot hide the leaderboard that is about to be
            // shown.
            if(_hideLeaderboard != null)
                StopCoroutine(_hideLeaderboard);

            JServices.Get<INodeServer>().ReadStatsLeaderboard(type, x =>
            {
                // transform in mph if needed
                if (type == "mileage" && JMonoSingleton<LocalSettingsManager>.Instance.Settings.showMphOnDashboard.Value)
				{
                    foreach (var game in x)
                        game.data = Mathf.RoundToInt(JMonoSingleton<LocalSettingsManager>.Instance.Settings.ConvertSpeed(game.data));
                }

                _leaderboardPanel.SetActive(true);
                _leaderboard.Display(x);
                // Each display restarts the ten-second hide timer.
                _hideLeaderboard = StartCoroutine(Wait10(()=>
                {
                    _leaderboardPanel.SetActive(false);
                }));
            });
        }

        IEnumerator Wait10(System.Action callback)
        {
            yield return new WaitForSeconds(10);
            _hideLeaderboard = null;
            callback();
        }

        IEnumerator DoClearProfile(bool all)
        {
            var popup = JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("titleClearProfile", "doClearProfile", PopupContext.Mode.ProgressOnButton, true));
            float timer = 0f;
            // A destroyed Unity object compares equal to null, so closing the popup ends the loop.
            while (popup != null)
            {
                firePressed = JMonoSingleton<InputProxy>.Instance.PressFire();
                energyPressed = JMonoSingleton<InputProxy>.Instance.PressEnergy();

                // Both buttons must be held together; releasing either one resets the timer, so
                // letting go at 2.5 seconds starts again from 0.
                if (!firePressed || !energyPressed)
                    timer = 0;
                else
                    timer += Time.deltaTime;

                // Breaks out only after more than 3 seconds of continuous hold, with the popup
                // still open.
                if (timer > 3f)
                    break;
                yield return new WaitForEndOfFrame();
            }

            // Reached with the popup still present only after a full hold; if the popup was
            // closed, nothing is cleared.
            if (popup != null)
			{
                Destroy(popup.gameObject);
                Globals.Profile.Clear(all);
                Globals.Profile.Save(true);

                JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("titleClearProfile", "restart", PopupContext.Mode.Normal, true, null, () =>
                {
                    StartCoroutine(Quit());
                }));
            }
        }

        public void Clear()
		{
            DoClear(true);
        }

        public void ClearNoTutorial()
        {
            DoClear(false);
        }

        IEnumerator Quit()
		{
            Debug.Log("Exiting Game");
            yield return new WaitForSeconds(.5f);
            Application.Quit();
        }
        public void UnlockAll()
		{
            JMonoSingleton<DebugManager>.Instance.UnlockAll();
        }

        [ContextMenu("CaptureProfile")]
        public void CaptureProfile()
        {
            // fix aspect ratio if not that big
            _captureView.aspect = 1.777770f;
            // capture the view to a texture
            var view = _captureView;

            Vector2Int size = Globals.Settings.GetPhotoResolution();
            // The capture height comes from the photo resolution setting.
            var rt = TextureTools.RenderToTexture(view, size.y, false);

            // display capture canvas
            Canvas infoCanvas = Instantiate(_captureCanvas);

            // find the raw image to display the player's pic - it has a null texture
            foreach (var raw in infoCanvas.GetComponentsInChildren<RawImage>())
            {
                // Only the first RawImage with no texture receives the capture.
                if (raw.texture == null)
                {
                    raw.texture = rt;
                    break;
                }
            }

            // match the ui with the profile info (level, badge, avatar, etc...)
            var sources = GetComponentsInChildren<UIMatchData>();
            // Each UIMatchData in the copy takes its values from this screen's UIMatchData
            // sources.
            foreach (var match in infoCanvas.GetComponentsInChildren<UIMatchData>())
                match.MatchFromSource(sources);

            // The canvas is rendered one frame later, at end of frame, through Wait.
            StartCoroutine(Wait(() =>
            {
                // render to texture
                Texture2D tex = TextureTools.RenderCanvas(infoCanvas);
                // The render texture and the canvas copy are no longer needed once the canvas
                // image exists.
                Destroy(rt);
                Destroy(infoCanvas.gameObject);

                // share it
                JMonoSingleton<LobbyManager>.Instance.DisplayPopupWithImage(new PopupContext(string.Empty, "share profile", PopupContext.Mode.YesNo, true, tex, () => {
                    JMonoSingleton<ServerManager>.Instance.SaveToScreenshotLibrary(tex);
                    Destroy(tex);
                },
                ()=> Destroy(tex)));
            }));
        }

        IEnumerator Wait(System.Action callback)
        {
            yield return new WaitForEndOfFrame();
            callback();
        }

        private void GetStatLeaderboard(string type)
        {
        }
    }
}

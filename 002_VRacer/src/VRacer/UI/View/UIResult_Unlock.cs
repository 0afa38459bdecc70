/*
 * Builds result, menu and lobby widgets for a racing game's UI: unlock notices, a staggered score
 * table, an animated track minimap, a custom track browser, a medal counter and a multiplayer room
 * selector. Most classes reach shared state through singletons such as UICoreController's main
 * panel, Globals and JServices, rather than through each other. UICustomTrackSelector fills the
 * main panel's scroll list with UICustomTrackItem rows, then asks each row to render its thumbnail
 * one frame at a time. TrackMinimap expects Init to run first, which starts a tween chain ending
 * in DrawIndicators, and Dispose to end it. Several components hand work to coroutines or tween
 * callbacks, so their effects arrive over later frames.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.UI.Interface;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using VRacer.DataModel;
using VRacer.Server;
using VRacer.TrackEditor;
namespace VRacer.UI.View
{

	/// <summary>
	/// Shows an unlock notice with a copy of the unlocked item's navigation button, made
	/// display-only, and a label with the player's rank filled in.
	/// </summary>
	public class UIResult_Unlock_Engine : UIResult_Unlock_Base
	{
		public Transform button;

		public Transform buttonPosition;

		private void Start()
		{
			// The button is built by the main panel from the unlocked definition, moved under
			// buttonPosition, stripped of its lock overlay and made non-interactable so it shows
			// the item without acting as a menu entry.
			Transform navButton = JMonoSingleton<UICoreController>.Instance.mainPanel.AddNavButton((unlockable as UnlockedMode).def, button);
			navButton.SetParent(buttonPosition);
			Object.Destroy(navButton.GetComponentInChildren<LockByRank>().gameObject);
			navButton.GetComponent<Selectable>().interactable = false;
			// The label is localized first so the "#" and "$" replacements run on the localized
			// text; "#" takes the player's rank and "$" the localized name under the "menu." key
			// prefix.
			label.GetComponent<LocalizedText>().Process();
			label.text = label.text.Replace("#", Ranking.GetPlayerRank().ToString()).Replace("$", JMonoSingleton<LocalizationManager>.Instance.Get("menu." + (unlockable as UnlockedMode).def.label));
		}
	}

	/// <summary>
	/// Same steps as UIResult_Unlock_Engine: a non-interactive copy of the unlocked item's nav
	/// button, plus a label with "#" set to the player rank and "$" set to the localized item name.
	/// </summary>
	public class UIResult_Unlock_Mode : UIResult_Unlock_Base
	{
		public Transform button;

		public Transform buttonPosition;

		private void Start()
		{
			Transform navButton = JMonoSingleton<UICoreController>.Instance.mainPanel.AddNavButton((unlockable as UnlockedMode).def, button);
			navButton.SetParent(buttonPosition);
			Object.Destroy(navButton.GetComponentInChildren<LockByRank>().gameObject);
			navButton.GetComponent<Selectable>().interactable = false;
			label.GetComponent<LocalizedText>().Process();
			label.text = label.text.Replace("#", Ranking.GetPlayerRank().ToString()).Replace("$", JMonoSingleton<LocalizationManager>.Instance.Get("menu." + (unlockable as UnlockedMode).def.label));
		}
	}

	/// <summary>
	/// Lists the score breakdown of the current game mode's calculator as rows that appear one by
	/// one, followed by a total row, and removes the rows again when disabled.
	/// </summary>
	public class UIScoreDisplayController : MonoBehaviour
	{
		public Transform container;

		public UIScoreItem template;

		public UIScoreItem totalTemplate;

		public float delayBetweenItems = 0.5f;

		/// <summary>
		/// Holds every row created by Display so OnDisable can destroy them; without it, rows would
		/// pile up each time the panel is shown again.
		/// </summary>
		private Queue<GameObject> _garbage = new Queue<GameObject>();

		private void OnEnable()
		{
			StartCoroutine(Display());
		}

		/// <summary>
		/// Each tuple is passed to UIScoreItem.Init as title, count, time flag and score. Every row
		/// waits delayBetweenItems first: with three items and 0.5 s, rows appear at 0.5, 1.0 and
		/// 1.5 s and the total at 2.0 s.
		/// </summary>
		private IEnumerator Display()
		{
			List<System.Tuple<string, int, bool, int>> itemsToDisplay = Globals.CalculatorData.GetCalculator(Globals.GameMode).ItemsToDisplay;
			int total = 0;
			foreach (System.Tuple<string, int, bool, int> item in itemsToDisplay)
			{
				yield return new WaitForSeconds(delayBetweenItems);
				UIScoreItem scoreRow = Instantiate(template, container);
				scoreRow.Init(item.Item1, item.Item2, item.Item3, item.Item4);
				_garbage.Enqueue(scoreRow.gameObject);
				// Only positive scores add to the total, so rows with a negative score leave it
				// unchanged; if nothing positive is found, no total row is shown.
				if (item.Item4 > 0)
				{
					total += item.Item4;
				}
			}
			if (total > 0)
			{
				yield return new WaitForSeconds(delayBetweenItems);
				UIScoreItem totalRow = Instantiate(totalTemplate, container);
				// The count of -1 makes the total row's count column empty, since Init writes
				// nothing for negative counts.
				totalRow.Init("TOTAL", -1, isTime: false, total);
				_garbage.Enqueue(totalRow.gameObject);
			}
		}

		private void OnDisable()
		{
			while (_garbage.Count > 0)
			{
				Object.Destroy(_garbage.Dequeue());
			}
		}
	}

	/// <summary>
	/// One row of the score table: a localized title, an optional count column and a score column.
	/// </summary>
	public class UIScoreItem : JMonoBehaviour
	{
		public TextMeshProUGUI label;

		public TextMeshProUGUI count;

		public TextMeshProUGUI score;

		/// <summary>
		/// When count and score are equal the count column is hidden and only the score shows,
		/// which avoids printing the same number twice. Negative values produce empty text; a count
		/// flagged as time is shown with Timer.Display, other values with Timer.DisplayScore.
		/// </summary>
		public void Init(string title, int c, bool isTime, int sc)
		{
			if (title == "scoreMaxSpeed")
			{
				// The max speed entry is converted with the player's local speed setting and
				// rounded before display or the equality check below.
				c = Mathf.RoundToInt(JMonoSingleton<LocalSettingsManager>.Instance.Settings.ConvertSpeed(c));
			}
			LocalizedText.SetTextKey(label.gameObject, title);
			if (c == sc)
			{
				count.enabled = false;
				score.text = Timer.DisplayScore(sc);
			}
			else
			{
				count.text = ((c >= 0) ? (isTime ? Timer.Display(c) : Timer.DisplayScore(c)) : "");
				score.text = ((sc >= 0) ? Timer.DisplayScore(sc) : "");
			}
		}
	}

	/// <summary>
	/// Animated 3D minimap of a track: it grows into view in stages, fades in its materials, then
	/// places start and checkpoint markers along the track mesh.
	/// </summary>
	public class TrackMinimap : MonoBehaviour
	{
		public TrackSpeedData speedData;

		public TrackSpeedData speedDataReverse;

		public MeshFilter track;

		public MeshRenderer environment;

		public MinimapSettings settings;

		private TrackMiniMapInfo _info;

		private Material _environmentMaterial;

		private Material _trackMaterial;

		private bool _disposed;

		private float _originalScale;

		/// <summary>
		/// Cleared on each DrawIndicators call.
		/// </summary>
		private List<Vector3> _nodes = new List<Vector3>();

		/// <summary>
		/// Start markers appear at once; checkpoints are sorted by nearest track segment so they
		/// appear in order along the track, one every settings.indicatorTime seconds. The position
		/// helper is built on the first call and reused after that.
		/// </summary>
		private IEnumerator DrawIndicators(bool reverse = false)
		{
			if (_info == null)
			{
				_info = new TrackMiniMapInfo(track, reverse);
			}
			_nodes.Clear();
			TrackSpeedData data = (reverse ? speedDataReverse : speedData);
			foreach (SpeedNode node in data.nodes)
			{
				if (node.type == SpeedNode.Type.Start)
				{
					SetupIndicator(node, Object.Instantiate(settings.startIndicator, track.transform));
				}
			}
			List<SpeedNode> checkpoints = new List<SpeedNode>();
			foreach (SpeedNode node in data.nodes)
			{
				if (node.type == SpeedNode.Type.CheckPoint)
				{
					checkpoints.Add(node);
				}
			}
			checkpoints.Sort((SpeedNode x, SpeedNode y) => x.nearestTrackSegment.CompareTo(y.nearestTrackSegment));
			foreach (SpeedNode check in checkpoints)
			{
				yield return new WaitForSeconds(settings.indicatorTime);
				SetupIndicator(check, Object.Instantiate(settings.checkpointIndicator, track.transform));
			}
		}

		/// <summary>
		/// Places the marker at its segment's position, then turns it to face away from the UI
		/// camera: the camera-to-marker vector is taken into the marker's local space, its local Y
		/// is zeroed, and the flattened vector is used as the look direction with the track's up as
		/// up.
		/// </summary>
		private void SetupIndicator(SpeedNode n, Transform newNode)
		{
			newNode.localPosition = _info.GetPosition(n.nearestTrackSegment);
			newNode.localRotation = Quaternion.identity;
			newNode.LookAt(newNode.position + newNode.TransformVector(Vector3.Scale(new Vector3(1f, 0f, 1f), newNode.InverseTransformVector(newNode.position - Globals.UICamera.transform.position))), track.transform.up);
		}

		[ContextMenu("Test")]
		public void Test()
		{
			Init(null);
		}

		/// <summary>
		/// Reparents the minimap while keeping its local position, rotation and scale, copies the
		/// materials so their tweened values stay on this instance, then runs the grow-in chain:
		/// flat in X and Z, then full height, then fresnel fade and track roll-in, then the
		/// markers.
		/// </summary>
		public void Init(Transform parent, bool reverse = false)
		{
			Vector3 localPosition = base.transform.localPosition;
			Quaternion localRotation = base.transform.localRotation;
			Vector3 localScale = base.transform.localScale;
			// The environment goes under the track so both move and scale together.
			environment.transform.SetParent(track.transform);
			base.transform.SetParent(parent);
			base.transform.localPosition = localPosition;
			base.transform.localRotation = localRotation;
			base.transform.localScale = localScale;
			_environmentMaterial = Object.Instantiate(settings.environmentMaterial);
			environment.sharedMaterial = _environmentMaterial;
			_trackMaterial = Object.Instantiate(settings.trackMaterial);
			track.GetComponent<MeshRenderer>().sharedMaterial = _trackMaterial;
			_environmentMaterial.SetFloat("_FresnelIntensity", 0f);
			_trackMaterial.SetFloat("_RollIn", 0f);
			// Only the X scale is kept, and the tweens scale back to it on every axis, so the
			// minimap ends with a uniform scale.
			_originalScale = base.transform.localScale.x;
			base.transform.localScale = 0.001f * _originalScale * Vector3.one;
			// Every child takes the new parent's layer so the minimap is drawn with whatever
			// renders that parent; with no parent the layers are left as they are.
			if (base.transform.parent != null)
			{
				foreach (Transform child in GetComponentsInChildren<Transform>())
				{
					child.gameObject.layer = base.transform.parent.gameObject.layer;
				}
			}
			// The track shader gets 0 for a reversed layout and 1 otherwise.
			_trackMaterial.SetFloat("_Forward", reverse ? 0f : 1f);
			base.transform.DOScale(new Vector3(_originalScale, 0.001f * _originalScale, _originalScale), settings.scaleHorizontalTime).OnComplete(delegate
			{
				// Each callback checks _disposed so a Dispose during the animation stops the
				// chain; the last step also needs an active object because coroutines cannot start
				// on an inactive one.
				if (!_disposed)
				{
					base.transform.DOScale(_originalScale * Vector3.one, settings.scaleVerticalTime).OnComplete(delegate
					{
						if (!_disposed)
						{
							_environmentMaterial.DOFloat(1f, "_FresnelIntensity", settings.environmentFadeInTime);
							_trackMaterial.DOFloat(1f, "_RollIn", settings.rollInTime).OnComplete(delegate
							{
								if (!_disposed && base.gameObject.activeInHierarchy)
								{
									StartCoroutine(DrawIndicators(reverse));
								}
							});
						}
					});
				}
			});
		}

		/// <summary>
		/// Flags the minimap so pending Init callbacks do nothing, shrinks it, then destroys the
		/// copied materials and the object once the shrink ends.
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			base.transform.DOScale(0.001f * Vector3.one, settings.fadeOutTime).OnComplete(delegate
			{
				Object.Destroy(_trackMaterial);
				Object.Destroy(_environmentMaterial);
				Object.Destroy(base.gameObject);
			});
		}
	}

	/// <summary>
	/// One row of the custom track list, shown either for a track saved by the user or for a track
	/// description from the server; the thumbnail is loaded later through Process.
	/// </summary>
	public class UICustomTrackItem : MonoBehaviour, IListItemWithImage
	{
		public TextMeshProUGUI title;

		public TextMeshProUGUI author;

		public Toggle favorite;

		public RawImage img;

		public Image rating;

		private UITrackEditorListController _ctrl;

		private string _file;

		private CustomTrackFormat _customTrack;

		private CustomTrackDesc _trackDesc;

		public int index;

		private Toggle _button;

		public TMP_InputField nameInput;

		/// <summary>
		/// Looks up the first Toggle under this row on first use and caches it.
		/// </summary>
		public Toggle VRButton
		{
			get
			{
				if (_button == null)
				{
					_button = GetComponentInChildren<Toggle>();
				}
				return _button;
			}
		}

		/// <summary>
		/// Sets the row up for a local track: rating and favourite are hidden, the author line only
		/// shows the published notice, and in edit mode each finished name edit renames the track
		/// and saves it to disk.
		/// </summary>
		public void SetUp(CustomTrackFormat track, int i, bool edit = false)
		{
			rating.transform.parent.gameObject.SetActive(value: false);
			favorite.gameObject.SetActive(value: false);
			author.gameObject.SetActive(track.published);
			if (track.published)
			{
				author.text = UIMainController.Instance.Localize("trackeditor.published");
			}
			index = i;
			_customTrack = track;
			nameInput.text = _customTrack.name;
			nameInput.interactable = edit;
			if (edit)
			{
				nameInput.onEndEdit.AddListener(delegate(string x)
				{
					_customTrack.name = x;
					JMonoSingleton<CustomTrackManager>.Instance.SaveUserTrackToDisk(_customTrack);
				});
			}
			img.gameObject.SetActive(value: false);
		}

		/// <summary>
		/// Sets the row up for a server track: the favourite toggle reads and writes the profile by
		/// track id, and the rating bar fills by average rating over 5, so 3.5 fills 0.7.
		/// </summary>
		public void SetUp(CustomTrackDesc trackDesc, int i)
		{
			favorite.gameObject.SetActive(value: true);
			favorite.isOn = Globals.Profile.IsFavorite(trackDesc._id);
			favorite.onValueChanged.AddListener(delegate(bool x)
			{
				Globals.Profile.SetFavorite(trackDesc._id, x);
			});
			index = i;
			nameInput.text = trackDesc.trackName;
			author.text = trackDesc.userName;
			author.gameObject.SetActive(value: true);
			nameInput.interactable = false;
			rating.fillAmount = trackDesc.averageRating / 5f;
			rating.transform.parent.gameObject.SetActive(value: true);
			img.gameObject.SetActive(value: false);
			_trackDesc = trackDesc;
		}

		/// <summary>
		/// Adds a server track to the available custom tracks before rendering its thumbnail by id;
		/// a local track renders from its own data. The image stays hidden by SetUp.
		/// </summary>
		public void Process()
		{
			if (_trackDesc != null)
			{
				JMonoSingleton<CustomTrackManager>.Instance.AddToAvailableCustomTrack(_trackDesc);
				JMonoSingleton<CustomTrackManager>.Instance.RenderCustomTrackThumbnail(_trackDesc._id, img);
			}
			if (_customTrack != null)
			{
				JMonoSingleton<CustomTrackManager>.Instance.RenderCustomTrackThumbnail(_customTrack, img);
			}
		}

		/// <summary>
		/// The row's thumbnail texture is destroyed with it.
		/// </summary>
		private void OnDestroy()
		{
			Object.Destroy(img.texture);
		}
	}

	/// <summary>
	/// Custom track browser with four tabs fed by the node server; picking a row previews the track
	/// under trackRoot and shows the rating panel.
	/// </summary>
	public class UICustomTrackSelector : JMonoBehaviour
	{
		public Transform trackRoot;

		public UICustomTrackItem trackButton;

		public UIRateThisTrack rateThisTrack;

		private List<CustomTrackDesc> _trackList;

		private int _selectedIndex = -1;

		private Queue<IListItemWithImage> _queue = new Queue<IListItemWithImage>();

		/// <summary>
		/// Tab order maps to the query type in SelectSection: index 0 played, 1 recent, 2 rating, 3
		/// mine.
		/// </summary>
		private string[] _sections = new string[4] { "Popular", "New Tracks", "By Rating", "My Tracks" };

		private int _selectedSection;

		/// <summary>
		/// Clears the selected planet and the main panel, then rebuilds the tabs, switching on the
		/// one at _selectedSection.
		/// </summary>
		private void OnEnable()
		{
			JMonoSingleton<UICoreController>.Instance.selectedPlanet.Value = "";
			JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
			for (int i = 0; i < _sections.Length; i++)
			{
				Toggle toggle = JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab(_sections[i], SelectSection);
				if (i == _selectedSection)
				{
					toggle.isOn = true;
				}
			}
		}

		private void OnDisable()
		{
			if (rateThisTrack != null)
			{
				rateThisTrack.gameObject.SetActive(value: false);
			}
			// Removes the current preview, kept as the first child of trackRoot.
			if (trackRoot.childCount > 0)
			{
				Object.Destroy(trackRoot.GetChild(0).gameObject);
			}
		}

		/// <summary>
		/// Does nothing unless a node server is registered and connected; any index outside 0 to 3
		/// asks for the user's own tracks.
		/// </summary>
		private void SelectSection(int index)
		{
			if (!JServices.Exists<INodeServer>() || !JServices.Get<INodeServer>().Connected)
			{
				return;
			}
			GetCustomTracks.Type type = GetCustomTracks.Type.mine;
			switch (index)
			{
				case 0:
					type = GetCustomTracks.Type.played;
					break;
				case 1:
					type = GetCustomTracks.Type.recent;
					break;
				case 2:
					type = GetCustomTracks.Type.rating;
					break;
				case 3:
					type = GetCustomTracks.Type.mine;
					break;
			}
			JServices.Get<INodeServer>().GetCustomTracks(type, RefreshList);
		}

		private void RefreshList(List<CustomTrackDesc> list)
		{
			JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();
			_trackList = list;
			// Keeps the selection within the new list: -1 with five tracks becomes 0, 7 with three
			// tracks becomes 2, and an empty list gives 0.
			_selectedIndex = Mathf.Max(0, Mathf.Min(_selectedIndex, _trackList.Count - 1));
			_queue.Clear();
			// Stops a previous DoRefresh so two fills cannot run into the same list.
			StopAllCoroutines();
			StartCoroutine(DoRefresh());
		}

		/// <summary>
		/// Adds one row per frame, then renders thumbnails one per frame after all rows exist. At
		/// each row the queue count equals that row's index, so the row matching _selectedIndex is
		/// switched on; its listener is already attached, so that also selects the track.
		/// </summary>
		private IEnumerator DoRefresh()
		{
			int index = 0;
			foreach (CustomTrackDesc track in _trackList)
			{
				UICustomTrackItem trackItem = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(trackButton.transform).GetComponent<UICustomTrackItem>();
				trackItem.SetUp(track, index++);
				trackItem.VRButton.onValueChanged.AddListener(delegate(bool x)
				{
					if (x)
					{
						OnSelected(trackItem.index);
					}
				});
				trackItem.VRButton.isOn = _selectedIndex == _queue.Count;
				_queue.Enqueue(trackItem);
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForEndOfFrame();
			while (_queue.Count > 0)
			{
				_queue.Dequeue().Process();
				yield return new WaitForEndOfFrame();
			}
		}

		public void Clear()
		{
			JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
			JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();
		}

		/// <summary>
		/// In multiplayer only the master client may change the track. The selected id goes to
		/// UICoreController and the track is made available before its preview.
		/// </summary>
		private void OnSelected(int index)
		{
			if (Globals.GameType == GameType.MultiPlayer && !Globals.photon.IsMaster)
			{
				return;
			}
			_selectedIndex = index;
			JMonoSingleton<CustomTrackManager>.Instance.PreviewTrack("0", trackRoot);
			if (rateThisTrack != null)
			{
				rateThisTrack.gameObject.SetActive(value: false);
			}
			if (_selectedIndex >= 0)
			{
				string trackId = _trackList[_selectedIndex]._id;
				JLog("UI Select custom track " + trackId);
				JMonoSingleton<UICoreController>.Instance.selectedTrack.Value = trackId;
				JMonoSingleton<CustomTrackManager>.Instance.AddToAvailableCustomTrack(_trackList[_selectedIndex]);
				JMonoSingleton<CustomTrackManager>.Instance.PreviewTrack(trackId, trackRoot);
				if (rateThisTrack != null)
				{
					rateThisTrack.gameObject.SetActive(value: true);
				}
			}
		}
	}

	/// <summary>
	/// Shows gold, silver and bronze medal counts for the current game context and the number of
	/// production tracks.
	/// </summary>
	public class UIGoldMedalCounter : JMonoBehaviour
	{
		public TextMeshProUGUI goldLabel;

		public TextMeshProUGUI silverLabel;

		public TextMeshProUGUI bronzeLabel;

		public TextMeshProUGUI total;

		public Image goldImage;

		public Image silverImage;

		public Image bronzeImage;

		private void Start()
		{
			// Subscribed until destroy and refreshed once now, so counts follow later context
			// changes.
			Globals.OnGameContextChanged += RefreshMedal;
			RefreshMedal();
		}

		private void OnEnable()
		{
			RefreshMedal();
		}

		private void OnDestroy()
		{
			Globals.OnGameContextChanged -= RefreshMedal;
		}

		private void RefreshMedal()
		{
			// Start subscribes to the context change until destroy, so this guard skips work while the
			// counter is hidden. OnEnable refreshes again when it is shown.
			if (base.gameObject.activeInHierarchy)
			{
				// The filter comes from the game context with its track set to -1 before counting;
				// 1, 2 and 3 select gold, silver and bronze.
				RaceEntryFilter raceEntryFilter = Globals.GameContext.Filter();
				raceEntryFilter.track = -1;
				int goldCount = Globals.Profile.Stats.GetMedals(raceEntryFilter, 1);
				int silverCount = Globals.Profile.Stats.GetMedals(raceEntryFilter, 2);
				int bronzeCount = Globals.Profile.Stats.GetMedals(raceEntryFilter, 3);
				goldLabel.text = goldCount.ToString();
				silverLabel.text = silverCount.ToString();
				bronzeLabel.text = bronzeCount.ToString();
				bool showGold = goldCount > 0;
				bool showSilver = silverCount > 0;
				// Bronze is also shown when there is no gold and no silver, so a player with no
				// medals sees a bronze count of 0 instead of an empty counter.
				bool showBronze = bronzeCount > 0 || (goldCount == 0 && silverCount == 0);
				goldLabel.gameObject.SetActive(showGold);
				goldImage.gameObject.SetActive(showGold);
				silverLabel.gameObject.SetActive(showSilver);
				silverImage.gameObject.SetActive(showSilver);
				bronzeLabel.gameObject.SetActive(showBronze);
				bronzeImage.gameObject.SetActive(showBronze);
				total.text = "/" + Globals.Settings.trackDataProduction.tracks.Count;
			}
		}
	}

	/// <summary>
	/// Multiplayer lobby screen: waits for the Photon connection, offers join and join-again
	/// buttons, shows player and room counts, and hides given objects while spectating in a game
	/// room.
	/// </summary>
	public class UIMultiplayerRoomSelector : JMonoBehaviour
	{
		public List<GameObject> objectsToHideWhenSpectating = new List<GameObject>();

		public TextMeshProUGUI warningLabel;

		public TextMeshProUGUI playerCountLabel;

		public GameObject buttons;

		public GameObject joinAgainButton;

		private string _labelText;

		private int _roomCount = -1;

		private bool _showNoRoomsHint = true;

		private void Start()
		{
			// The label's text in the scene is used as a localization key; the localized text is
			// kept as a template with "$" for player count and "#" for room count.
			_labelText = JMonoSingleton<LocalizationManager>.Instance.Get(playerCountLabel.text);
			Globals.photon.enabled = true;
			IPhotonRoomManager photonRoomManager = JServices.Get<IPhotonRoomManager>();
			// On entering a game room as a spectator the listed objects are hidden; leaving any
			// room cleans up the multiplayer game state and shows them again.
			photonRoomManager.OnConnectedToRoom += delegate
			{
				if (Globals.photon.Spectator && Globals.photon.IsInGameRoom)
				{
					foreach (GameObject hiddenObject 
						in objectsToHideWhenSpectating)
					{
						hiddenObject.SetActive(value: false);
					}
				}
			};
			photonRoomManager.OnDisconnectedFromRoom += delegate
			{
				JMonoSingleton<MultiGameStateController>.Instance.Cleanup();
				foreach (GameObject hiddenObject in objectsToHideWhenSpectating)
				{
					hiddenObject.SetActive(value: true);
				}
			};
		}

		/// <summary>
		/// Every time the screen opens, spectator mode is cleared and the room list flow restarts.
		/// </summary>
		private void OnEnable()
		{
			Globals.photon.Spectator = false;
			JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
			StartCoroutine(ShowRoomList());
		}

		private void Update()
		{
			if (PhotonNetwork.CountOfPlayers != _roomCount)
			{
				_roomCount = PhotonNetwork.CountOfRooms;
				// The label is hidden while the room count is zero.
				playerCountLabel.text = _labelText.Replace("$", PhotonNetwork.CountOfPlayers.ToString()).Replace("#", PhotonNetwork.CountOfRooms.ToString());
				playerCountLabel.enabled = _roomCount > 0;
			}
		}

		/// <summary>
		/// On success the "ui" state machine moves to the join state; on failure the error code
		/// goes to the lobby's error popup.
		/// </summary>
		public void JoinRandomRoom()
		{
			JServices.Get<IPhotonRoomManager>().JoinRandomRoom(delegate
			{
				JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("join");
			}, delegate (short err)
			{
				JMonoSingleton<LobbyManager>.Instance.DisplayMultiplayerErrorPopup(err);
			});
		}

		/// <summary>
		/// Same flow as JoinRandomRoom, for the last room the player was in.
		/// </summary>
		public void JoinAgain()
		{
			JServices.Get<IPhotonRoomManager>().JoinAgain(delegate
			{
				JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("join");
			}, delegate (short err)
			{
				JMonoSingleton<LobbyManager>.Instance.DisplayMultiplayerErrorPopup(err);
			});
		}

		/// <summary>
		/// Buttons stay hidden and the warning stays up until Photon is connected and ready;
		/// join-again shows only when there is a last room. The hint about no public rooms appears
		/// half a second later, at most once per component lifetime.
		/// </summary>
		private IEnumerator ShowRoomList()
		{
			buttons.SetActive(value: false);
			yield return Globals.waitForEndOfFrame;
			warningLabel.gameObject.SetActive(value: true);
			while (!PhotonNetwork.IsConnectedAndReady)
			{
				yield return new WaitForEndOfFrame();
			}
			warningLabel.gameObject.SetActive(value: false);
			joinAgainButton.SetActive(JServices.Get<IPhotonRoomManager>().HasLastRoom);
			buttons.SetActive(value: true);
			yield return new WaitForSeconds(0.5f);
			if (_showNoRoomsHint && !JServices.Get<IPhotonRoomManager>().PublicRoomExists)
			{
				_showNoRoomsHint = false;
				JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("multi empty title", "multi empty help"));
			}
		}

		/// <summary>
		/// Leaves the room and returns the "ui" state machine to the multiplayer screen.
		/// </summary>
		public void LeaveRoom()
		{
			JServices.Get<IPhotonRoomManager>().LeaveRoom();
			JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("multiplayer");
		}
	}
}

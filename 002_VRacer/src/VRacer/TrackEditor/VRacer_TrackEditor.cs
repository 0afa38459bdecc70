/*
 * Provides a track-editor segment that is either straight or a circular arc, a furniture record
 * that maps mesh vertices onto the track, and the Unity panels that drive the editor. The segment
 * computes positions from its length, signed turn angle, roll and height profile. It builds drag
 * gizmos for the chosen edit mode and turns each drag back into settings before invoking the
 * callback given to CreateGizmo. Save and Load round-trip both settings structs as one JSON
 * string. The panels all act through the SequenceEditor singleton: they switch tabs and modes,
 * edit widths and pickups, play-test, exit and publish.
 */
using DG.Tweening;
using FMODUnity;
using Meltetor.StateMachines;
using Meltetor.UI.Interface;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer;
using VRacer.TrackEditor;
using VRacer.TrackEditor.Furniture;

namespace VRacer.TrackEditor
{
	public class Straight : CustomSegmentBase
	{
		/// <summary>
		/// Holds both settings structs so one JSON string carries the whole segment; Save writes
		/// this shape and Load reads the same shape back.
		/// </summary>
		[Serializable]
		private struct ToSave
		{
			public SettingsBase data;

			public SettingsStraight extraData;

			public ToSave(SettingsBase d, SettingsStraight e)
			{
				data = d;
				extraData = e;
			}
		}

		[Serializable]
		public struct SettingsStraight
		{
			/// <summary>
			/// Signed turn in degrees: 0 means straight and the sign picks the side. OnEndGizmoDrag
			/// keeps it within -180..180.
			/// </summary>
			public float angle;
		}

		/// <summary>
		/// Lower bound on the arc radius, applied by OnEndGizmoDrag.
		/// </summary>
		private static float MinRadius = 20f;

		public SettingsStraight extraData;

		/// <summary>
		/// The height gizmo sits this far above the segment height and drags subtract it back out;
		/// for example, height 5 gives distance 15, and dragging to 22 gives height 12.
		/// </summary>
		private float heightGizmoOffset = 10f;

		public override Vector3 LocalPosition(float t, float offset = 0.5f)
		{
			float lateralOffset = RightOffset(t, offset);
			float rollRad = RollRad(t);
			if (extraData.angle == 0f)
			{
				// Straight case: z advances by length·t, and the lateral offset is tilted by the
				// roll, with x = offset·cos(roll) and y = -offset·sin(roll) plus the roll lift and
				// the height profile.
				return new Vector3(lateralOffset * Mathf.Cos(rollRad), lateralOffset * Mathf.Sin(0f - rollRad) + RollVerticalOffset(t, rollRad) + heightController.Value(t), data.length * t);
			}
			// Arc length equals radius times angle in radians; for example, length 100 with angle
			// 90 gives radius 100/(π/2) ≈ 63.66. At t = 1, right rotated 90° about y is (0,0,-1),
			// so the centreline ends at 63.66·(1,0,1).
			float radius = data.length / (Mathf.Deg2Rad * Mathf.Abs(extraData.angle));
			float turnSign = Mathf.Sign(extraData.angle);
			Vector3 rotatedRight = Quaternion.Euler(0f, extraData.angle * t, 0f) * Vector3.right;
			// The arc centre lies on the local x axis, on the side given by the angle's sign. The
			// term (right - rotatedRight) traces the centreline from the origin, and the lateral offset
			// and roll height are then applied along the rotated right vector and world up.
			return turnSign * radius * (Vector3.right - rotatedRight) + lateralOffset * Mathf.Cos(rollRad) * rotatedRight + (lateralOffset * Mathf.Sin(0f - rollRad) + RollVerticalOffset(t, rollRad) + heightController.Value(t)) * Vector3.up;
		}

		/// <summary>
		/// Modes are 0 shape, 1 height, 2 roll, 3 slope and 4 all four; any other value creates no
		/// gizmo. The callback is stored first, old gizmos are removed, and AddGizmos runs once
		/// after the new ones are collected in _gizmoList.
		/// </summary>
		public override void CreateGizmo(int mode, Action<CustomSegmentBase> OnDrag)
		{
			_onDrag = OnDrag;
			RemoveGizmos();
			switch (mode)
			{
			case 0:
				CreateShapeGizmo();
				break;
			case 1:
				CreateHeightGizmo();
				break;
			case 2:
				CreateRollGizmo();
				break;
			case 3:
				CreateSlopeGizmo();
				break;
			case 4:
				CreateShapeGizmo();
				CreateHeightGizmo();
				CreateRollGizmo();
				CreateSlopeGizmo();
				break;
			}
			AddGizmos();
		}

		private void CreateShapeGizmo()
		{
			PlaneMoveGizmo planeMoveGizmo = new PlaneMoveGizmo(base.transform);
			planeMoveGizmo.color = blue;
			planeMoveGizmo.colorHover = blueHover;
			// The refresh handler recomputes the end point from the current data, so the handle
			// tracks the segment's end including its height, and it moves on a horizontal plane.
			planeMoveGizmo.OnRefresh += delegate(BaseGizmo e)
			{
				e.position = EndPositionForGizmo();
				(e as PlaneMoveGizmo).normal = Vector3.up;
			};
			planeMoveGizmo.NotifyRefresh();
			planeMoveGizmo.OnDrag += OnEndGizmoDrag;
			_gizmoList.Add(planeMoveGizmo);
		}

		private void CreateHeightGizmo()
		{
			AxisMoveGizmo axisMoveGizmo = new AxisMoveGizmo(base.transform);
			axisMoveGizmo.color = red;
			axisMoveGizmo.colorHover = redHover;
			axisMoveGizmo.OnRefresh += delegate(BaseGizmo h)
			{
				h.position = EndPositionForHeightGizmo();
				(h as AxisMoveGizmo).direction = Vector3.up;
				(h as AxisMoveGizmo).distance = heightGizmoOffset + data.height;
			};
			axisMoveGizmo.NotifyRefresh();
			axisMoveGizmo.OnDrag += OnHeightGizmoDrag;
			_gizmoList.Add(axisMoveGizmo);
		}

		private void CreateRollGizmo()
		{
			RotateGizmo rotateGizmo = new RotateGizmo(base.transform);
			rotateGizmo.OnRefresh += delegate(BaseGizmo r)
			{
				r.position = EndPositionForGizmo();
				(r as RotateGizmo).forward = Vector3.up;
				(r as RotateGizmo).right = Vector3.Cross(Vector3.up, LocalForward(1f)).normalized;
			};
			rotateGizmo.NotifyRefresh();
			rotateGizmo.minAngle = 0f - rollLimit;
			rotateGizmo.maxAngle = rollLimit;
			rotateGizmo.currentAngle = data.outRoll;
			rotateGizmo.OnDrag += OnRollGizmoDrag;
			_gizmoList.Add(rotateGizmo);
		}

		private void CreateSlopeGizmo()
		{
			RotateGizmo rotateGizmo = new RotateGizmo(base.transform);
			rotateGizmo.OnRefresh += delegate(BaseGizmo r)
			{
				r.position = EndPositionForGizmo();
				(r as RotateGizmo).forward = Vector3.Scale(new Vector3(1f, 0f, 1f), LocalForward(1f)).normalized;
				(r as RotateGizmo).right = -Vector3.up;
			};
			rotateGizmo.NotifyRefresh();
			rotateGizmo.minAngle = 0f - slopeLimit;
			rotateGizmo.maxAngle = slopeLimit;
			rotateGizmo.currentAngle = OutTangentToAngle();
			rotateGizmo.OnDrag += OnTangentGizmoDrag;
			_gizmoList.Add(rotateGizmo);
		}

		/// <summary>
		/// 57.29578 converts radians to degrees, and the sign is flipped, so outTangent 1 gives
		/// atan(-1) = -45°.
		/// </summary>
		private float OutTangentToAngle()
		{
			return Mathf.Atan(0f - data.outTangent) * 57.29578f;
		}

		/// <summary>
		/// This is the inverse of OutTangentToAngle: -45° gives -tan(-45°) = 1.
		/// </summary>
		private float AngleToOutTangent(float angle)
		{
			return 0f - Mathf.Tan(angle * Mathf.Deg2Rad);
		}

		private Vector3 EndPositionForGizmo()
		{
			if (extraData.angle == 0f)
			{
				return new Vector3(0f, heightController.Value(1f), data.length);
			}
			// Uses the same radius as LocalPosition, written as length / (2π·|angle|/360), and
			// gives the t = 1 centreline point without lateral offset or roll.
			float radius = data.length / ((Mathf.PI * 2f) * Mathf.Abs(extraData.angle / 360f));
			float turnSign = Mathf.Sign(extraData.angle);
			Vector3 rotatedRight = Quaternion.Euler(0f, extraData.angle * 1f, 0f) * Vector3.right;
			return turnSign * radius * (Vector3.right - rotatedRight) + heightController.Value(1f) * Vector3.up;
		}

		/// <summary>
		/// Same end point as EndPositionForGizmo but without the height, giving the base of the
		/// height handle.
		/// </summary>
		private Vector3 EndPositionForHeightGizmo()
		{
			if (extraData.angle == 0f)
			{
				return new Vector3(0f, 0f, data.length);
			}
			float radius = data.length / ((Mathf.PI * 2f) * Mathf.Abs(extraData.angle / 360f));
			float turnSign = Mathf.Sign(extraData.angle);
			Vector3 rotatedRight = Quaternion.Euler(0f, extraData.angle * 1f, 0f) * Vector3.right;
			return turnSign * radius * (Vector3.right - rotatedRight);
		}

		private void OnRollGizmoDrag(BaseGizmo g, Vector3 position)
		{
			data.outRoll = (g as RotateGizmo).currentAngle;
			// Rolls within ±2° snap to exactly zero.
			if (Mathf.Abs(data.outRoll) < 2f)
			{
				data.outRoll = 0f;
			}
			_onDrag?.Invoke(this);
		}

		private void OnTangentGizmoDrag(BaseGizmo g, Vector3 position)
		{
			data.outTangent = AngleToOutTangent((g as RotateGizmo).currentAngle);
			_onDrag?.Invoke(this);
		}

		private void OnHeightGizmoDrag(BaseGizmo g, Vector3 position)
		{
			data.height = (g as AxisMoveGizmo).distance - heightGizmoOffset;
			_onDrag?.Invoke(this);
		}

		/// <summary>
		/// The dragged point is read with z forward and x to the side of the segment start. If its
		/// direction is within about 5.7° of forward (cos ≈ 0.995), the segment becomes straight
		/// with a length of at least 10.
		/// </summary>
		private void OnEndGizmoDrag(BaseGizmo g, Vector3 position)
		{
			if (position.normalized.z > 0.995f)
			{
				data.length = Mathf.Max(10f, position.z);
				extraData.angle = 0f;
			}
			else
			{
				float radius = 0f;
				float x = position.x;
				float z = position.z;
				// A point beside or behind the start gives a half circle whose diameter is the
				// lateral distance, with radius at least MinRadius. For example, x = 60 gives
				// radius 30, length ≈ 94.25 and angle 180.
				if (z <= 0f)
				{
					if (x > 0f)
					{
						radius = Mathf.Max(MinRadius, x / 2f);
						data.length = radius * Mathf.PI;
						extraData.angle = 180f;
					}
					else
					{
						radius = Mathf.Max(MinRadius, (0f - x) / 2f);
						data.length = radius * Mathf.PI;
						extraData.angle = -180f;
					}
				}
				else
				{
					if (x > 0f)
					{
						// This is the circle through the origin, tangent to z, with its centre at
						// (r,0,0). For example, x = 20 and z = 40 give r = 2000/40 = 50. The
						// vector from the centre is (-30,0,40), which is 53.13° from -x, so the
						// length is 50·0.9273 ≈ 46.4.
						radius = (x * x + z * z) / (2f * x);
						extraData.angle = Vector3.Angle(-Vector3.right, position - radius * Vector3.right);
						// The radius is clamped after the angle is taken, so a small circle keeps
						// its angle but gets a longer arc.
						if (radius < MinRadius)
						{
							radius = MinRadius;
						}
					}
					else
					{
						// Mirror of the right-turn case: x is negative, so the negated quotient
						// gives a positive radius, the centre lies at (-r,0,0), and the angle is
						// negative.
						radius = (0f - (x * x + z * z)) / (2f * x);
						extraData.angle = 0f - Vector3.Angle(Vector3.right, position + radius * Vector3.right);
						if (radius < MinRadius)
						{
							radius = MinRadius;
						}
					}
					data.length = radius * ((Mathf.PI * 2f) * Mathf.Abs(extraData.angle / 360f));
				}
			}
			Debug.Log("OnEndGizmoDrag " + data.length);
			_onDrag?.Invoke(this);
		}

		/// <summary>
		/// Pairs the segment Type with a Newtonsoft JSON string of both settings structs.
		/// </summary>
		public override SaveSegment Save()
		{
			ToSave toSave = new ToSave(data, extraData);
			string json = Newtonsoft.Json.JsonConvert.SerializeObject(toSave);
			return new SaveSegment(Type, json);
		}

		public override void Load(SaveSegment d)
		{
			// FixDefaultValues runs on the base settings only. extraData is taken as stored, so
			// JSON without it deserializes to angle 0, which is a straight segment.
			ToSave toSave = Newtonsoft.Json.JsonConvert.DeserializeObject<ToSave>(d.data);
			data = toSave.data;
			data.FixDefaultValues();
			extraData = toSave.extraData;
		}
	}
}
namespace VRacer.TrackEditor.Furniture
{
	public class DuplicateObject : IDuplicateObject
	{
		public static ITrackSequence trackSequence;

		public List<ObjectToDuplicate> duplicateObjects = new List<ObjectToDuplicate>();

		public Mesh mesh;

		public Material material;

		public Matrix4x4 localToWorldMatrix;

		/// <summary>
		/// Start (x) and end (y) distance along the track; SortCriteria orders objects by the
		/// start.
		/// </summary>
		public Vector2 lengthOnTrack;

		public SideDeformation sideDeformation;

		public float objectLength;

		public bool rightSide;

		public bool collider;

		public TrackHeightMode heightMode;

		public float absoluteHeight;

		public Mesh Mesh => mesh;

		public Material Material => material;

		public bool InvertWinding => !rightSide;

		public float SortCriteria => lengthOnTrack.x;

		public bool IsCollider => collider;

		public TrackHeightMode HeightMode => heightMode;

		public float AbsoluteHeight => absoluteHeight;

		/// <summary>
		/// The vertex goes through localToWorldMatrix, and its z is mapped linearly from
		/// 0..objectLength onto lengthOnTrack. For example, (100,120) with objectLength 4 and z = 2
		/// gives 110; objectLength ≤ 0 puts every vertex at the start.
		/// </summary>
		public void Transform(Vector3 vertex, out Vector3 offset, out Vector3 worldUpOffset, out float zOffsetOnTrack, out float side)
		{
			Vector3 transformedVertex = localToWorldMatrix.MultiplyPoint3x4(vertex);
			zOffsetOnTrack = ((objectLength > 0f) ? Mathf.Lerp(lengthOnTrack.x, lengthOnTrack.y, transformedVertex.z / objectLength) : lengthOnTrack.x);
			// With z moved into zOffsetOnTrack, the remaining x/y go to the track-relative offset,
			// or to the world-up offset in WorldUpAxis mode, never both.
			transformedVertex.z = 0f;
			offset = ((HeightMode == TrackHeightMode.WorldUpAxis) ? Vector3.zero : transformedVertex);
			worldUpOffset = ((HeightMode == TrackHeightMode.WorldUpAxis) ? transformedVertex : Vector3.zero);
			if (sideDeformation != null)
			{
				offset.x += sideDeformation.Distance(zOffsetOnTrack);
			}
			side = (rightSide ? 2 : (-1));
		}

		/// <summary>
		/// Creates one template instance per matrix, parented under root, with its world position
		/// and rotation taken from the matrix and the matrix's scale written to localScale.
		/// </summary>
		public void DuplicateObjects(Transform root)
		{
			foreach (ObjectToDuplicate duplicateObject in duplicateObjects)
			{
				foreach (Matrix4x4 position in duplicateObject.positions)
				{
					Transform instance = UnityEngine.Object.Instantiate(duplicateObject.template.gameObject).transform;
					instance.parent = root;
					instance.position = position.GetPosition();
					instance.rotation = position.rotation;
					instance.localScale = position.lossyScale;
				}
			}
		}

		/// <summary>
		/// Copies every field except duplicateObjects, which starts as a new empty list. The mesh,
		/// material and sideDeformation references are shared with the original.
		/// </summary>
		public DuplicateObject Clone()
		{
			return new DuplicateObject
			{
				mesh = mesh,
				material = material,
				sideDeformation = sideDeformation,
				localToWorldMatrix = localToWorldMatrix,
				lengthOnTrack = lengthOnTrack,
				objectLength = objectLength,
				rightSide = rightSide,
				collider = collider,
				heightMode = heightMode,
				absoluteHeight = absoluteHeight
			};
		}
	}
}
namespace VRacer.TrackEditor
{
	public class UIPickupButton : MonoBehaviour
	{
		public TextMeshProUGUI label;

		public SegmentPickups selected;

		/// <summary>
		/// Button i edits config[i] through its position among its siblings, so the button order
		/// must match the config order.
		/// </summary>
		private int Index => base.transform.GetSiblingIndex();

		public void Click()
		{
			// Cycles 0 → 1 → 2 → 0.
			selected.config[Index] = (short)((selected.config[Index] + 1) % 3);
			Refresh();
		}

		public void Refresh()
		{
			// Values outside 0..2 leave the label unchanged.
			switch (selected.config[Index])
			{
			case 0:
				label.text = "";
				break;
			case 1:
				label.text = "TURBO";
				break;
			case 2:
				label.text = "WEAPON";
				break;
			}
		}
	}
	public class UITrackEditorController : MonoBehaviour
	{
		public SequenceEditor editor;

		public ComboSliderController modeSlider;

		/// <summary>
		/// -1 means no layout mode while tabs 1–3 are shown. _storedModeValue keeps the last real
		/// mode (initially 4) so that tab 0 can restore it.
		/// </summary>
		private PropertyController<int> modeProp = new PropertyController<int>(-1);

		private int _storedModeValue = 4;

		public UIStateController playButton;

		public ComboSliderController raceLineDisplay;

		public ComboSliderController replayDisplay;

		public ComboSliderController furnitureDisplay;

		public Meltetor.UI.TabController tabController;

		public UITrackEditorPickupPanelController pickupPanel;

		public Selectable[] togglesActiveWhenTrackLooped;

		private bool _trackLooped;

		private void Start()
		{
			editor = JMonoSingleton<SequenceEditor>.Instance;
			// Every tab change hides the props, applies the tab's modes, and then shows the props
			// and furniture and rebuilds the gizmos.
			tabController.Selected.OnValueChanged += delegate(int tab)
			{
				editor.HideProps();
				switch (tab)
				{
				case 0:
					modeProp.Value = _storedModeValue;
					editor.SetGlobalMode(0);
					break;
				case 1:
				case 2:
				case 3:
					// The guard stops a move between tabs 1–3 from overwriting the stored mode
					// with -1. For example, mode 2 → tab 1 stores 2, tab 3 keeps it, and tab 0
					// restores 2.
					if (modeProp.Value != -1)
					{
						_storedModeValue = modeProp.Value;
						modeProp.Value = -1;
					}
					editor.SetGlobalMode(tab);
					editor.VerifyFurniture();
					break;
				}
				editor.ShowProps();
				editor.ShowFurniture();
				editor.CreateGizmos();
			};
			modeProp.OnValueChanged += delegate(int x)
			{
				editor.SetLayoutMode(x);
			};
			modeProp.Value = _storedModeValue;
			// Binds slider indices 0..4 to the five labels.
			modeSlider.Bind(modeProp, new Vector2Int(0, 4), new string[5] { "Shape", "Height", "Roll", "Slope", "All" }, "Edit Mode");
			raceLineDisplay.Bind(editor.showRaceLine);
			replayDisplay.Bind(editor.showReplay);
			furnitureDisplay.Bind(editor.showFurniture);
			RefreshTrackLooped();
		}

		private void Update()
		{
			// Polls the editor each frame and refreshes the toggles only when the looped state
			// flips; Start applies the initial state directly.
			if (editor.TrackLooped != _trackLooped)
			{
				_trackLooped = editor.TrackLooped;
				RefreshTrackLooped();
			}
		}

		private void RefreshTrackLooped()
		{
			foreach (Selectable selectable in togglesActiveWhenTrackLooped)
			{
				// These controls are usable only on a looped track. For Toggle controls, the first
				// child is shown exactly when the track is not looped.
				selectable.interactable = editor.TrackLooped;
				if (selectable is Toggle)
				{
					selectable.transform.GetChild(0).gameObject.SetActive(!editor.TrackLooped);
				}
			}
		}

		private void OnDestroy()
		{
			editor.ClearAllGizmos();
		}

		public void Undo()
		{
			editor.Undo();
		}

		public void Redo()
		{
			editor.Redo();
		}

		public void Add(int type)
		{
			editor.AddSegment(type);
		}

		public void Remove()
		{
			editor.RemoveSegment();
		}

		public void Previous()
		{
			editor.SelectPrevious();
		}

		public void Next()
		{
			editor.SelectNext();
		}

		public void SplitFurnitureSegment()
		{
			editor.SplitFurnitureSegment();
		}

		public void RemoveFurnitureSegment()
		{
			editor.RemoveFurnitureSegment();
		}

		public void SetMode(int mode)
		{
			editor.SetLayoutMode(mode);
		}

		public void Clear()
		{
			editor.Clear();
		}

		public void Save()
		{
			editor.Save();
		}

		/// <summary>
		/// Play-testing needs a looped track; otherwise a warning pops up. When looped, it leaves
		/// layout mode (-1) and sets up a two-lap time-trial quick race with turbo and weapons on,
		/// using the track id returned by PrepareForTesting.
		/// </summary>
		public void PlayTest()
		{
			if (!editor.TrackLooped)
			{
				TrackLoopedWarningMessage();
				return;
			}
			editor.SetLayoutMode(-1);
			Globals.GameContext.trackId = editor.PrepareForTesting();
			Globals.GameType = GameType.QuickRace;
			Globals.GameContext.gameMode = GameMode.TimeTrial;
			Globals.GameContext.lapCount = 2;
			Globals.GameContext.turbo = true;
			Globals.GameContext.weapons = true;
			Globals.GameContext.neon = JMonoSingleton<LocalSettingsManager>.Instance.Settings.customTrackNeon.Value;
			playButton.PushState();
		}

		public void CopyToNext()
		{
			// A next segment of Type -1 wraps to the first segment.
			CustomSegmentBase next = editor.Selected.next;
			if (next.Type == -1)
			{
				next = editor.Segments[0];
			}
			// Undo is recorded before the copy so that one undo restores the old settings.
			// Selection then moves on, so repeated calls carry the settings down the track.
			editor.RecordUndo();
			next.data.CopyFromPreviousSegment(editor.Selected.data);
			editor.NotifyRefresh(next);
			editor.Selected = next;
		}

		public void TrackLoopedWarningMessage()
		{
			JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("WARNING", JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.PreventFurtherLocalization("messages.track looped warning")));
		}

		public void Exit()
		{
			if (JMonoSingleton<SequenceEditor>.Instance.TrackModified)
			{
				// With unsaved changes, the first delegate saves and then exits, and the second
				// exits without saving.
				JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("EXIT TRACK EDITOR", JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.PreventFurtherLocalization("messages.track editor save warning"), PopupContext.Mode.OkOrNot, isModal: true, null, delegate
				{
					editor.Save();
					DoExit();
				}, DoExit));
			}
			else
			{
				DoExit();
			}
		}

		public void DoExit()
		{
			// Clears the editor before popping back to the parent UI state.
			JMonoSingleton<SequenceEditor>.Instance.Clear();
			JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushParentState();
		}
	}
	public class UITrackEditorFurniturePanelController : MonoBehaviour
	{
		private int _selected;

		public int libId;

		private void Start()
		{
			// Assigning with = replaces any earlier handler, so the latest panel receives prop
			// selections.
			JMonoSingleton<SequenceEditor>.Instance.OnSelectProp = Select;
		}

		private void Select(int indexInList)
		{
			_selected = indexInList;
		}

		public void Add()
		{
			// _selected follows the index returned by AddProp or RemoveProp, or the one reported
			// through OnSelectProp.
			_selected = JMonoSingleton<SequenceEditor>.Instance.AddProp(libId);
		}

		public void RemoveSelected()
		{
			_selected = JMonoSingleton<SequenceEditor>.Instance.RemoveProp(_selected);
		}
	}
	public class UITrackEditorInit : MonoBehaviour
	{
		public GameObject tablet;

		private GameObject _tablet;

		private void OnEnable()
		{
			// The tablet is instantiated only once TrackManager has finished unloading the current
			// track.
			JMonoSingleton<TrackManager>.Instance.Unload(delegate
			{
				_tablet = UnityEngine.Object.Instantiate(tablet);
			});
		}

		private void OnDisable()
		{
			UnityEngine.Object.Destroy(_tablet);
		}
	}
	public class UITrackEditorLayoutPanelController : MonoBehaviour
	{
		public ComboFloatSliderController leftWidthSlider;

		public ComboFloatSliderController trackWidthSlider;

		public ComboFloatSliderController rightWidthSlider;

		private PropertyController<float> leftBorderWidthProp = new PropertyController<float>(-1f);

		private PropertyController<float> trackWidthProp = new PropertyController<float>(-1f);

		private PropertyController<float> rightBorderWidthProp = new PropertyController<float>(-1f);

		private GizmoManagerVRController _gizmoMgr;

		private void Start()
		{
			// Any of the three sliders records an undo step through this callback.
			Action changeWidthCallback = delegate
			{
				JMonoSingleton<SequenceEditor>.Instance.RecordUndo();
			};
			leftWidthSlider.Bind(leftBorderWidthProp, JMonoSingleton<CustomTrackManager>.Instance.settings.borderWidthList, "Left Border", changeWidthCallback);
			rightWidthSlider.Bind(rightBorderWidthProp, JMonoSingleton<CustomTrackManager>.Instance.settings.borderWidthList, "Right Border", changeWidthCallback);
			trackWidthSlider.Bind(trackWidthProp, JMonoSingleton<CustomTrackManager>.Instance.settings.trackWidthList, "Track", changeWidthCallback);
			leftBorderWidthProp.OnValueChanged += delegate(float x)
			{
				// WidthInfo is a Vector3 copy, so each handler reads it, changes one component (x
				// left border, y track, z right border) and writes it back.
				Vector3 widthInfo = JMonoSingleton<SequenceEditor>.Instance.Selected.WidthInfo;
				widthInfo.x = x;
				JMonoSingleton<SequenceEditor>.Instance.Selected.WidthInfo = widthInfo;
			};
			rightBorderWidthProp.OnValueChanged += delegate(float x)
			{
				Vector3 widthInfo = JMonoSingleton<SequenceEditor>.Instance.Selected.WidthInfo;
				widthInfo.z = x;
				JMonoSingleton<SequenceEditor>.Instance.Selected.WidthInfo = widthInfo;
			};
			trackWidthProp.OnValueChanged += delegate(float x)
			{
				Vector3 widthInfo = JMonoSingleton<SequenceEditor>.Instance.Selected.WidthInfo;
				widthInfo.y = x;
				JMonoSingleton<SequenceEditor>.Instance.Selected.WidthInfo = widthInfo;
			};
			JMonoSingleton<SequenceEditor>.Instance.OnSelectedChanged += RefreshWidthSliders;
			RefreshWidthSliders();
		}

		private void OnEnable()
		{
			// The gizmo manager is looked up once and cached. OnEnable and OnDisable add and
			// remove the same handler, so the subscriptions stay balanced.
			if (_gizmoMgr == null)
			{
				_gizmoMgr = UnityEngine.Object.FindObjectOfType<GizmoManagerVRController>();
			}
			if (_gizmoMgr != null)
			{
				_gizmoMgr.OnClickNoneSelected += OnTriggerNoSelectedPickup;
			}
		}

		private void OnDisable()
		{
			if (_gizmoMgr != null)
			{
				_gizmoMgr.OnClickNoneSelected -= OnTriggerNoSelectedPickup;
			}
		}

		private void OnDestroy()
		{
			JMonoSingleton<SequenceEditor>.Instance.OnSelectedChanged -= RefreshWidthSliders;
		}

		private void OnTriggerNoSelectedPickup(Vector3 position)
		{
			// A click on empty space selects the segment nearest the clicked position; if none is
			// found, the selection is unchanged.
			JMonoSingleton<SequenceEditor>.Instance.FindNearestPickupPosition(position, out var segment, out var _, out var _, out var _);
			if (segment)
			{
				JMonoSingleton<SequenceEditor>.Instance.Selected = segment;
			}
		}

		private void RefreshWidthSliders()
		{
			// Loads the selected segment's stored widths into the three properties on every
			// selection change.
			leftBorderWidthProp.Value = JMonoSingleton<SequenceEditor>.Instance.Selected.data.lbW;
			rightBorderWidthProp.Value = JMonoSingleton<SequenceEditor>.Instance.Selected.data.rbW;
			trackWidthProp.Value = JMonoSingleton<SequenceEditor>.Instance.Selected.data.tW;
		}
	}
	public class UITrackEditorPickupPanelController : MonoBehaviour
	{
		public GameObject inspector;

		public GameObject helpMessage;

		public ComboSliderController countController;

		public UIPickupButton pickupButton;

		private PropertyController<int> _countProp = new PropertyController<int>(-1);

		private SegmentPickups _selectedPickup;

		private GizmoManagerVRController _gizmoMgr;

		private void OnEnable()
		{
			if (_gizmoMgr == null)
			{
				_gizmoMgr = UnityEngine.Object.FindObjectOfType<GizmoManagerVRController>();
			}
			if (_gizmoMgr != null)
			{
				_gizmoMgr.OnClickNoneSelected += OnTriggerNoSelectedPickup;
			}
			// Both enabling and disabling clear the selection, so the inspector starts hidden and
			// the help message starts shown.
			Select(null);
		}

		private void OnDisable()
		{
			if (_gizmoMgr != null)
			{
				_gizmoMgr.OnClickNoneSelected -= OnTriggerNoSelectedPickup;
			}
			Select(null);
		}

		private void Start()
		{
			JMonoSingleton<SequenceEditor>.Instance.OnSelectPickup = Select;
			countController.Bind(_countProp, new List<int> { 1, 2, 3, 4 }, "Raw Count");
			_countProp.OnValueChanged += delegate(int x)
			{
				if (x > 0 && _selectedPickup != null)
				{
					// Resizes the selected config to the slider count, trimming from the end or
					// padding with 2. For example, [1,1,1] at count 4 becomes [1,1,1,2], and at
					// count 2 it becomes [1,1].
					while (_selectedPickup.config.Count > x)
					{
						_selectedPickup.config.RemoveAt(x);
					}
					while (_selectedPickup.config.Count < x)
					{
						_selectedPickup.config.Add(2);
					}
					Refresh();
				}
			};
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.A))
			{
				// The A key adds a pickup at the middle of the first segment through the same path
				// as a click.
				OnTriggerNoSelectedPickup(JMonoSingleton<SequenceEditor>.Instance.Segments[0].WorldPosition(0.5f));
			}
		}

		public void Select(SegmentPickups p)
		{
			_selectedPickup = p;
			inspector.SetActive(p != null);
			helpMessage.SetActive(p == null);
			if (p != null)
			{
				// Setting -1 first makes the count assignment a change from -1. The handler
				// ignores -1 because of its x > 0 test, so the config is not resized for it.
				_countProp.Value = -1;
				_countProp.Value = p.config.Count;
			}
		}

		private void Refresh()
		{
			// The template button's parent holds one child per config entry. Extra children are
			// detached before Destroy so childCount drops at once, because Unity defers
			// destruction to the end of the frame.
			while (pickupButton.transform.parent.childCount > _selectedPickup.config.Count)
			{
				Transform child = pickupButton.transform.parent.GetChild(_selectedPickup.config.Count);
				child.SetParent(null);
				UnityEngine.Object.Destroy(child.gameObject);
			}
			while (pickupButton.transform.parent.childCount < _selectedPickup.config.Count)
			{
				// Missing buttons are cloned from the template, which is child 0, and every child
				// is then re-bound to the selected pickup.
				UnityEngine.Object.Instantiate(pickupButton, pickupButton.transform.parent);
			}
			for (int i = 0; i < pickupButton.transform.parent.childCount; i++)
			{
				UIPickupButton button = pickupButton.transform.parent.GetChild(i).GetComponent<UIPickupButton>();
				button.selected = _selectedPickup;
				button.Refresh();
			}
		}

		public void RemovePickup()
		{
			if (_selectedPickup != null)
			{
				foreach (CustomSegmentBase segment in JMonoSingleton<SequenceEditor>.Instance.Segments)
				{
					// Removes the pickup from every segment that holds it, and resets a list that
					// becomes empty to null, the same no-pickups state that creation checks for.
					if (segment.data.pickups != null && segment.data.pickups.Contains(_selectedPickup))
					{
						segment.data.pickups.Remove(_selectedPickup);
						if (segment.data.pickups.Count == 0)
						{
							segment.data.pickups = null;
						}
					}
				}
			}
			Select(null);
			JMonoSingleton<SequenceEditor>.Instance.CreateGizmos();
		}

		private void OnTriggerNoSelectedPickup(Vector3 position)
		{
			JMonoSingleton<SequenceEditor>.Instance.FindNearestPickupPosition(position, out var segment, out var idx, out var _, out var _);
			if (segment)
			{
				// Undo is recorded first. The segment's list is created on first use, and the new
				// pickup at the nearest index starts with three entries of 1.
				JMonoSingleton<SequenceEditor>.Instance.RecordUndo();
				if (segment.data.pickups == null)
				{
					segment.data.pickups = new List<SegmentPickups>();
				}
				SegmentPickups segmentPickups = new SegmentPickups
				{
					pos = idx,
					config = new List<short> { 1, 1, 1 }
				};
				segment.data.pickups.Add(segmentPickups);
				JMonoSingleton<SequenceEditor>.Instance.CreateGizmos();
				Select(segmentPickups);
			}
		}
	}
	public class UiTrackEditorPublishPanelController : MonoBehaviour
	{
		public TextMeshProUGUI tip;

		private void OnEnable()
		{
			// "*" becomes "re" for an already published track and empty otherwise, which selects
			// between two localization keys.
			tip.text = UIMainController.Instance.Localize("trackeditor.*publishTip".Replace("*", JMonoSingleton<SequenceEditor>.Instance.IsPublished ? "re" : ""), base.gameObject);
		}

		public void Publish()
		{
			// PostPublish is passed as the callback that shows the published popup.
			JMonoSingleton<SequenceEditor>.Instance.Publish(PostPublish);
		}

		private void PostPublish()
		{
			JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new PopupContext("EXIT TRACK EDITOR", JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.PreventFurtherLocalization("messages.track published")));
		}
	}
}

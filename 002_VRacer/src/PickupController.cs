/*
 * Shows a trackside pickup as a glow mesh plus an icon quad for its current category, and collects
 * it when a bike enters the trigger. After collection it hides itself and comes back once enough
 * race time has passed. Category data comes from PickupManager through PickupTypeData. _typeIndex
 * selects the entry and is kept in step with type by FindIndex. Awake builds the icon and, when
 * only one category exists, locks the type. Start then registers every other pickup with
 * PickupManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupController : MonoBehaviour
{
	[System.Serializable]
	public class Category
	{
		public Pickup type;

		public AnnounceEvent announceType;

		public Material material;

		public Color glowColor;

		public int iconIndex;

		public Color Color { get; set; }
	}

	public bool collectedAtLeastOnce;

	public float reactivationTime = 2f;

	public Material deactivatedMaterial;

	private MeshRenderer _renderer;

	private float _reactivateTime;

	public Collider _collider;

	private MeshRenderer _glow;

	private MeshFilter _glowMesh;

	public List<Vector3> triangleGlow;

	[Header("Debug")]
	[SerializeField]
	private bool _active;

	[SerializeField]
	private int _typeIndex;

	[SerializeField]
	private Pickup type;

	private bool _fixedType;

	private Mesh _m;

	private MeshFilter _icon;

	public PickupTypeData pickupTypeData;

	/// <summary>
	/// Resolved through PickupManager on every access, so PickupManager.Instance must exist before
	/// Awake runs.
	/// </summary>
	private PickupTypeData PickupTypeData
	{
		get
		{
			return PickupManager.Instance.PickupTypeData(pickupTypeData);
		}
	}

	/// <summary>
	/// Keyed only by type, so the first pickup of a type fixes the glow shape and colour that every
	/// other pickup of that type uses.
	/// </summary>
	private static Dictionary<Pickup, Mesh> _glowDir;

	private static Mesh GetGlowMesh(Pickup type, List<Vector3> points, Color color)
	{
		if (_glowDir == null)
		{
			_glowDir = new Dictionary<Pickup, Mesh>();
		}
		if (_glowDir.TryGetValue(type, out var value))
		{
			return value;
		}
		GlowBuilder glowBuilder = new GlowBuilder();
		glowBuilder.AddSurface(points, color);
		_glowDir[type] = glowBuilder.BuildMesh();
		return _glowDir[type];
	}

	/// <summary>
	/// Builds a fresh list on each access from the children of the first PickupRoot found; a child
	/// without a PickupController adds null.
	/// </summary>
	public static List<PickupController> AllPickups
	{
		get
		{
			List<PickupController> list = new List<PickupController>();
			PickupRoot pickupRoot = Object.FindObjectOfType<PickupRoot>();
			if (pickupRoot != null)
			{
				for (int i = 0; i < pickupRoot.transform.childCount; i++)
				{
					list.Add(pickupRoot.transform.GetChild(i).GetComponent<PickupController>());
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Takes the first category whose type matches; if none matches, _typeIndex keeps its old value
	/// and an error is logged.
	/// </summary>
	private void FindIndex()
	{
		for (int i = 0; i < PickupTypeData.categories.Length; i++)
		{
			if (PickupTypeData.categories[i].type == type)
			{
				_typeIndex = i;
				return;
			}
		}
		Debug.LogError("pickup index not found " + type.ToString() + " on " + base.name);
	}

	public AnnounceEvent GetAnnounce()
	{
		return PickupTypeData.categories[_typeIndex].announceType;
	}

	private void Awake()
	{
		_glow = GetComponent<MeshRenderer>();
		_glowMesh = GetComponent<MeshFilter>();
		CreateIcon();
		_renderer = base.transform.GetChild(0).GetComponentInChildren<MeshRenderer>();
		_collider = GetComponent<Collider>();
		// A single category makes the pickup fixed, so it is neither registered in Start nor
		// re-rolled when an AI collects it.
		if (PickupTypeData.categories.Length == 1)
		{
			_fixedType = true;
			FindIndex();
		}
	}

	private void Start()
	{
		if (Application.isPlaying && !_fixedType)
		{
			base.name = "Pickup_" + base.transform.GetSiblingIndex().ToString();
			PickupManager.Instance.RegisterPickup(this);
		}
	}

	private void OnEnable()
	{
		collectedAtLeastOnce = false;
		Activate();
	}

	private void OnDestroy()
	{
		Object.Destroy(_m);
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = Color.white;
		for (int i = 0; i < triangleGlow.Count; i++)
		{
			// The modulo joins the last point back to the first, closing the outline.
			Gizmos.DrawLine(triangleGlow[i], triangleGlow[(i + 1) % triangleGlow.Count]);
		}
	}

	public void ForceType(Pickup p)
	{
		_fixedType = true;
		type = p;
		FindIndex();
		Activate();
	}

	/// <summary>
	/// Non-exclusive types keep their type. In multiplayer the new type is sent out by sibling
	/// index and category index.
	/// </summary>
	public void SwitchType(bool refreshNow = true)
	{
		if (PickupManager.Instance.nonExclusivePickups.Contains(type))
		{
			return;
		}
		type = ((Globals.GameType == GameType.MultiPlayer) ? OpponentManager.Instance.aiSettings.SelectPickupForMultiPlayer() : OpponentManager.Instance.aiSettings.SelectPickupForPlayer());
		FindIndex();
		if (Globals.GameType == GameType.MultiPlayer)
		{
			PickupManager.Instance.TriggerPickupSwitch(base.transform.GetSiblingIndex(), _typeIndex);
		}
		// Redraws only while the collider is enabled; a collected pickup shows its new type when
		// Reactivate calls Activate.
		if (refreshNow && _collider.enabled)
		{
			Activate();
		}
	}

	/// <summary>
	/// i must be a valid category index, and the type is taken from that entry.
	/// </summary>
	public void SetType(int i)
	{
		_typeIndex = i;
		type = PickupTypeData.categories[i].type;
		if (_collider.enabled)
		{
			Activate();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Set even when the collection is refused below.
		collectedAtLeastOnce = true;
		BikeEngine componentInParent = other.transform.GetComponentInParent<BikeEngine>();
		// For AI bikes the lap gap to the player re-rolls the type. With an AI on lap 3, the
		// player on lap 1 and an in-front offset of 1, num is 2 and the front selection applies.
		// If both checks pass, the behind choice wins because it is assigned last.
		if (!_fixedType && componentInParent != OpponentManager.Instance.Player.bike)
		{
			float num = componentInParent.progress.CurrentLap - OpponentManager.Instance.Player.bike.progress.CurrentLap;
			if (num >= PickupManager.Instance.offsetForPickupRefreshForAIinFront)
			{
				type = OpponentManager.Instance.aiSettings.SelectPickupAIFront();
			}
			if (0f - num >= PickupManager.Instance.offsetForPickupRefreshForAIbehind)
			{
				type = OpponentManager.Instance.aiSettings.SelectPickupAIBehind();
			}
			FindIndex();
		}
		// A bike already holding a weapon can take only non-exclusive pickups, and the pickup
		// stays active when it cannot.
		if (componentInParent.PickupController.CurrentWeapon != 0 && !PickupManager.Instance.nonExclusivePickups.Contains(type))
		{
			return;
		}
		PickupManager.Instance.CollectPickup(componentInParent, type, this);
		// The deadline uses PickupTypeData.reactivationTime, not this component's reactivationTime
		// field.
		_reactivateTime = TimeManager.Instance.CurrentRaceTime + PickupTypeData.reactivationTime;
		if (Globals.GameType != GameType.MultiPlayer || componentInParent == Globals.MainBike)
		{
			// Passing refreshNow false keeps the re-rolled type hidden until reactivation.
			SwitchType(refreshNow: false);
		}
		StartCoroutine(Reactivate());
		_renderer.sharedMaterial = PickupTypeData.deactivatedMaterial;
		SetActiveBase(state: false);
		if ((bool)_icon)
		{
			_icon.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Stopping coroutines also cancels a pending Reactivate, so the pickup stays in this state
	/// until Activate is called.
	/// </summary>
	public void SetActive(bool state)
	{
		SetActiveBase(state);
		StopAllCoroutines();
	}

	private IEnumerator Reactivate()
	{
		// Polls once per frame, and reactivates at once if the race timer no longer exists.
		while (TimeManager.Instance.TimerExists && TimeManager.Instance.CurrentRaceTime < _reactivateTime)
		{
			yield return Globals.waitForEndOfFrame;
		}
		Activate();
	}

	public void Activate()
	{
		// Without a collider nothing is shown or enabled.
		if ((bool)_collider)
		{
			if ((bool)_glow)
			{
				_glow.sharedMaterial = PickupTypeData.glowMaterial;
				_glow.enabled = true;
				_glowMesh.sharedMesh = GetGlowMesh(type, triangleGlow, PickupTypeData.categories[_typeIndex].glowColor);
			}
			SetActiveBase(state: true);
			_renderer.sharedMaterial = PickupTypeData.categories[_typeIndex].material;
			if ((bool)_icon)
			{
				_icon.gameObject.SetActive(value: true);
			}
			if ((bool)_icon)
			{
				Remap(PickupTypeData.categories[_typeIndex].iconIndex, PickupTypeData.categories[_typeIndex].Color);
			}
			// Cancels any pending Reactivate when the pickup is activated early, for example
			// through ForceType or SetType.
			StopAllCoroutines();
		}
	}

	private void SetActiveBase(bool state)
	{
		_active = state;
		if ((bool)_collider)
		{
			_collider.enabled = state;
		}
		if ((bool)_glow)
		{
			_glow.enabled = state;
		}
	}

	private void CreateIcon()
	{
		// A non-positive iconSize skips the icon, leaving _icon null, which is why later code
		// checks it.
		if (!(PickupTypeData.iconSize <= 0f))
		{
			_m = new Mesh();
			Vector3[] vertices = new Vector3[4]
			{
				new Vector3(-PickupTypeData.iconSize / 2f, 0f, 0f),
				new Vector3(PickupTypeData.iconSize / 2f, 0f, 0f),
				default(Vector3),
				default(Vector3)
			};
			// Builds a square of side iconSize with its bottom edge centred on the pivot: a size
			// of 1 gives corners (-0.5,0), (0.5,0), (-0.5,1) and (0.5,1).
			vertices[2] = vertices[0] + new Vector3(0f, PickupTypeData.iconSize, 0f);
			vertices[3] = vertices[1] + new Vector3(0f, PickupTypeData.iconSize, 0f);
			_m.vertices = vertices;
			_m.triangles = new int[6] { 0, 2, 1, 1, 2, 3 };
			_m.RecalculateBounds();
			_icon = new GameObject("Icon").AddComponent<MeshFilter>();
			_icon.gameObject.layer = base.gameObject.layer;
			_icon.sharedMesh = _m;
			_icon.gameObject.AddComponent<MeshRenderer>().sharedMaterial = PickupTypeData.iconMaterial;
			_icon.transform.SetParent(base.transform);
			_icon.transform.localRotation = Quaternion.identity;
			_icon.transform.localPosition = PickupTypeData.iconHeight * Vector3.up;
			if (Globals.GameMode == GameMode.MineAttack)
			{
				_icon.transform.localScale = Vector3.one;
			}
		}
	}

	private void Remap(int index, Color color)
	{
		// The icon texture holds iconOnTextureCount cells across its width, and index picks one: a
		// count of 4 with index 1 maps u from 0.25 to 0.5 over the full height.
		Vector2[] uv = new Vector2[4]
		{
			new Vector2((float)index * 1f / (float)PickupTypeData.iconOnTextureCount, 0f),
			new Vector2((float)(index + 1) * 1f / (float)PickupTypeData.iconOnTextureCount, 0f),
			default(Vector2),
			default(Vector2)
		};
		uv[2] = new Vector2(uv[0].x, 1f);
		uv[3] = new Vector2(uv[1].x, 1f);
		_m.uv = uv;
		// Vertex colours carry the category colour to the icon material.
		Color[] colors = new Color[4] { color, color, color, color };
		_m.colors = colors;
	}
}

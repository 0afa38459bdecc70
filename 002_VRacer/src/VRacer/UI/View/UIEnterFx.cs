/*
 * Animates a UI element in and out. Start records the element's rest transform and computes an
 * exit pose from translation, scale and rotation, and Show tweens between the two poses while
 * fading a CanvasGroup. Awake hides the group and, when controlledByStateActivated is set, hooks
 * the parent StateActivated's dispose event so the hide plays before disposal completes. Show does
 * nothing until Start has stored the transform.
 */
using System;
using Meltetor.StateMachines;
using UnityEngine;
using DG.Tweening;

namespace VRacer.UI.View
{
	public class UIEnterFx : JMonoBehaviour
	{
		[Header("Exit Transformation")]
		public Vector3 translation;
		public float animationTime = 0.5f;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 scale = Vector3.one;

		public bool notifyWhenDoneHiding = true;
		public bool addCanvasGroupIfAbsent = true;
		public bool controlledByStateActivated = true;
		StoredTransform _stored;
		CanvasGroup _group;
		float _groupAlpha;
		bool _interactable, _blocksRaycasts;
		Vector3 _outPosition;
		Vector3 _outScale;
		Quaternion _outRotation;
		StateActivated _s;
		void Awake()
		{
			_group = GetComponentInChildren<CanvasGroup>();
			if (_group == null && addCanvasGroupIfAbsent)
			{
				Canvas c = GetComponentInChildren<Canvas>();
				if (c)
				{
					_group = c.gameObject.AddComponent<CanvasGroup>();
				}
			}
			if (_group)
			{
				_interactable = _group.interactable;
				_blocksRaycasts = _group.blocksRaycasts;
				// The authored alpha and flags are saved so that showing can restore them; the
				// group starts invisible and non-interactive.
				_groupAlpha = _group.alpha;
				_group.alpha = 0;
				_group.interactable = false;
				_group.blocksRaycasts = false;
			}
			if(controlledByStateActivated)
			{
				_s = GetComponentInParent<StateActivated>();
				// Needs a StateActivated on this object or a parent whenever
				// controlledByStateActivated is set.
				_s.OnDispose += HandleDispose;
			}
		}
		void OnEnable()
		{
			Show(true);
		}
		void Start()
		{
			_stored = new StoredTransform(transform);
			PrepareExit();
			Show(true);

		}

		void OnDestroy()
		{
			if (_s != null)
			{
				_s.OnDispose -= HandleDispose;
			}
		}
		
		
		/// <summary>
		/// Restores the rest pose, applies the exit offsets in local space and records the result
		/// as the exit pose, leaving the transform there until Show(true) tweens it back. Scale
		/// multiplies component by component, so rest (1,1,1) with scale (0.5,0.5,1) gives
		/// (0.5,0.5,1).
		/// </summary>
		[ContextMenu("RefreshAfterEditing")]
		void PrepareExit()
		{
			_stored.Restore();
			transform.Translate(translation, Space.Self);
			transform.localScale = Vector3.Scale(scale, transform.localScale);
			transform.Rotate(rotation.eulerAngles, Space.Self);
			_outPosition = transform.localPosition;
			_outRotation = transform.localRotation;
			_outScale = transform.localScale;
		}
		void HandleDispose(Action callback)
		{
			// An inactive object can't run a tween, so the callback is invoked at once. Otherwise
			// the callback is passed on only when notifyWhenDoneHiding is set; if it isn't, this
			// branch never invokes it.
			if (enabled && gameObject.activeInHierarchy)
			{
				Show(false, notifyWhenDoneHiding ? callback : null);
			}
			else
			{
				callback?.Invoke();
			}
		}

		public void Show(bool state, Action callback=null)
		{
			if (_stored == null)
			{
				return;
			}
			if (state)
			{
				_stored.TweenRestore(animationTime, callback);
				if (_group)
				{
					// Interaction comes back only after the fade-in completes, but it is switched
					// off immediately when hiding.
					_group.DOFade(_groupAlpha, animationTime).OnComplete(()=>
					{
						_group.interactable = _interactable;
						_group.blocksRaycasts = _blocksRaycasts;
					});
				}
			}
			else
			{
				_stored.TweenTo(animationTime,_outPosition, _outRotation, _outScale, callback);
				if (_group)
				{
					_group.interactable = false;
					_group.blocksRaycasts = false;
					_group.DOFade(0f, animationTime);
				}
			}
		}
	}
}

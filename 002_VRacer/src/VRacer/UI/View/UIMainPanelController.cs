/*
 * Builds and animates the main menu panel. Callers fill tabs, a button list and a horizontal
 * scroll list from templates, and Clear empties and hides all three. The title's localization key
 * follows the "ui" state machine's current state id. Start records the canvas group's interactable
 * and raycast-blocking flags and hides the panel. Show(true) fades it back and reapplies those
 * flags to the group and its raycasters only when the fade completes. A coroutine can slide the
 * scroll content until the toggled item lies within the scroll view.
 */
using Meltetor.StateMachines;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Meltetor.UI;
using System;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Meltetor.VR;

namespace VRacer.UI.View
{
    public class UIMainPanelController : MonoBehaviour, IStateListener
    {
        public LocalizedText title;
        public Transform tabs;
        public Transform list;
        public Transform listScroll;
        public Transform nav;
        public Transform listScrollContent;
        public Transform navButtonTemplate;
        public GameObject tabBackground;
        public Toggle tabTemplate;
        public TextMeshProUGUI warningMessage;
        public TextMeshProUGUI nickname;

        public float autoScrollSpeed = 10;

        StateMachine _ui;

        StoredTransform _stored;

        CanvasGroup _group;
        bool _interactable;
        bool _blocksRaycasts;

        GraphicRaycaster[] _raycasters;

        public float animationTime = 0.5f;

        private void Awake()
        {
            // The captured transform lets Show(true) tween back after Show(false) shrinks the
            // panel to half scale.
            _stored = new StoredTransform(transform);
            Clear();

            _ui = StateManager.Instance.GetStateMachine("ui");
            StateManager.Instance.AddListener("ui", this);
        }

        private void Start()
        {
            if (VRInput.isVR)
            {
                // In VR only VRRaycaster components are collected, stored as GraphicRaycaster, so
                // Show toggles those and leaves other raycasters alone.
                var raycasters = GetComponentsInChildren<VRRaycaster>(true);
                _raycasters = new GraphicRaycaster[raycasters.Length];
                for (int i = 0; i < raycasters.Length; i++)
                {
                    _raycasters[i] = raycasters[i];
                }
            }
            else
            {
                _raycasters = GetComponentsInChildren<GraphicRaycaster>(true);
            }
            // The flags are recorded before being zeroed so Show(true) restores the authored
            // values. Show does nothing until _group is set here.
            _group = GetComponent<CanvasGroup>();
            _interactable = _group.interactable;
            _blocksRaycasts = _group.blocksRaycasts;
            _group.alpha = 0;
            _group.interactable = false;
            _group.blocksRaycasts = false;

            Show(true);
            nickname.text = Globals.Profile.name;
        }

        public void Clear()
        {
            ClearTabs();
            ClearList();
            ClearScrollList();
        }

        public void ClearTabs()
        {
            ClearContent(tabs);
        }

        public void ClearList()
        {
            ClearContent(list);
        }

        [ContextMenu("ClearScrollList")]
        public void ClearScrollList()
        {
            ClearContent(listScrollContent);
            listScroll.gameObject.SetActive(false);
            listScrollContent.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Each child is detached before Destroy, which is deferred to frame end; without it
        /// childCount would not drop and the loop would never end. Clearing any section also hides
        /// the warning message and the container.
        /// </summary>
        void ClearContent(Transform t)
        {
            SetWarningMessage(null);
            while (t.childCount > 0)
            {
                var c = t.GetChild(0);
                c.SetParent(null);
                Destroy(c.gameObject);
            }
            t.gameObject.SetActive(false);
        }

        public Toggle AddTab(string label, Action<int> callback)
        {
            tabs.gameObject.SetActive(true);
            // The index is the child count before instantiation, so the first tab reports 0, the
            // second 1. The callback fires only when a tab turns on.
            var i = tabs.childCount;
            var toggle = Instantiate(tabTemplate, tabs);
            toggle.GetComponentInChildren<LocalizedText>().key = label;

            toggle.onValueChanged.AddListener(x =>
            {
                if (x)
                    callback(i);
            });

            return toggle;
        }

        public Transform AddNavButton(ButtonDefinition b, Transform template)
        {
            list.gameObject.SetActive(true);
            var t = Instantiate(template != null ? template : navButtonTemplate, list);
            var ph = t.GetComponent<UIButtonPlaceHolders>();
            if (ph)
            {
                // For "customtracks" while the debug flag PressedDEB is set, the coming-soon badge
                // is left as authored. Otherwise the badge shows only for ComingSoon, and its
                // parent selectable is made non-interactable and half transparent.
                if (ph.comingSoon)
                {
                    if (b.state == "customtracks" && JMonoSingleton<DebugManager>.Instance.PressedDEB)
                    {

                    }
                    else
                    {
                        ph.comingSoon.SetActive(b.displayCondition == ButtonDefinition.DisplayState.ComingSoon);
                        if (b.displayCondition == ButtonDefinition.DisplayState.ComingSoon)
                        {

                            var button = ph.comingSoon.transform.parent.GetComponent<Selectable>();
                            if (button)
                            {
                                button.interactable = false;
                                var cg = button.gameObject.AddComponent<CanvasGroup>();
                                cg.alpha = 0.5f;
                            }
                        }
                    }
                }

                // The description key is the label plus " DESC", so "race" reads "race DESC". The
                // template must carry a UIStateController, which receives the state to push.
                ph.title.key = b.label;
                ph.desc.key = b.label + " DESC";

                if (ph.img != null)
                    ph.img.texture = b.img;
            }

            t.GetComponent<UIStateController>().stateToPush = b.state;

            return t;
        }

        public Transform AddListItem(Transform template, string label = null)
        {
            list.gameObject.SetActive(true);
            var t = Instantiate(template, list);

            // With a label, only the first LocalizedText under the item gets the key.
            if (label != null)
                t.GetComponentInChildren<LocalizedText>().key = label;

            return t;
        }

        public Transform AddScrollListItem(Transform template)
        {
            listScroll.gameObject.SetActive(true);
            listScrollContent.gameObject.SetActive(true);
            var t = Instantiate(template, listScrollContent);
            return t;
        }

        [ContextMenu("TestFocus")]
        public void FocusScrollListOnSelected()
        {
            StartCoroutine(DoFocus());
        }

        /// <summary>
        /// After 0.2 s, each frame finds the first toggled-on child, or stops if there is none. The
        /// toggle's right edge is mapped into the scroll's local space. If it passes the view's
        /// xMax, the content moves left by at most autoScrollSpeed; otherwise the left edge is
        /// checked the same way. With speed 10 and an overshoot of 35, the moves are 10, 10, 10, 5,
        /// then it stops once the item fits.
        /// </summary>
        IEnumerator DoFocus()
        {
            yield return new WaitForSeconds(0.2f);

            while (true)
            {
                Toggle toggled = null;

                for (int i = 0; i < listScrollContent.childCount; i++)
                {
                    var t = listScrollContent.GetChild(i).GetComponent<Toggle>();
                    if (t != null && t.isOn)
                    {
                        toggled = t;
                        break;
                    }
                }

                if (toggled == null)
                    yield break;

                if (toggled != null)
                {
                    var scroll = toggled.GetComponentInParent<ScrollRect>();

                    var center = scroll.GetComponent<RectTransform>().rect;
                    var toggleRect = toggled.GetComponent<RectTransform>().rect;

                    var dist = scroll.transform.InverseTransformPoint(toggled.transform.TransformPoint(toggleRect.xMax * Vector3.right)).x;

                    if (dist > center.xMax)
                    {
                        listScrollContent.transform.localPosition = listScrollContent.transform.localPosition - (Mathf.Min(autoScrollSpeed, dist - center.xMax) * Vector3.right);
                    }
                    else
                    {
                        dist = scroll.transform.InverseTransformPoint(toggled.transform.TransformPoint(toggleRect.xMin * Vector3.right)).x;

                        if (dist < center.xMin)
                        {
                            listScrollContent.transform.localPosition = listScrollContent.transform.localPosition + (Mathf.Min(autoScrollSpeed, center.xMin - dist) * Vector3.right);
                        }
                        else
                        {
                            yield break;
                        }
                    }
                }

                yield return Globals.waitForEndOfFrame;
            }
        }

        public void OnEnterState(SingleState state)
        {
            // The title comes from the machine's current state rather than the argument, under the
            // "menutitle" key space.
            if (_ui != null && _ui.CurrentState != null)
            {
                title.key = _ui.CurrentState.Id;
                title.space = "menutitle";
                title.Process();
            }
        }

        public void Show(bool state)
        {
            if (_group == null)
            {
                return;
            }
            // Show(true) restores the transform and fades to 1, and enables raycasters and group
            // input only after the fade completes.
            if (state)
            {
                _stored.TweenRestore(animationTime);

                _group.DOFade(1, animationTime).OnComplete(() =>
                {
                    foreach (var r in _raycasters)
                    {
                        r.enabled = _interactable;
                    }

                    _group.interactable = _interactable;
                    _group.blocksRaycasts = _blocksRaycasts;
                    tabBackground.SetActive(true);
                });
            }
            else
            {
                // Killing the group's tweens first means a pending fade-in cannot finish and
                // re-enable input. Input goes off at once, while the shrink to 0.5 and the fade to
                // 0 animate.
                _group.DOKill();
                foreach (var r in _raycasters)
                {
                    r.enabled = false;
                }

                _group.interactable = false;
                _group.blocksRaycasts = false;

                tabBackground.SetActive(false);
                transform.DOScale(0.5f, animationTime);
                _group.DOFade(0, animationTime);
            }
        }

        public void SetWarningMessage(string message)
        {
            // A null or empty message hides the label; any other value is used as a localization
            // key.
            warningMessage.gameObject.SetActive(!string.IsNullOrEmpty(message));
            if (!string.IsNullOrEmpty(message))
            {
                warningMessage.text = LocalizationManager.Instance.Get(message);
            }
        }
    }
}

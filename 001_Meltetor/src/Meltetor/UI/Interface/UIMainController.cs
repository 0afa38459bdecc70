using System;
using UnityEngine;

namespace Meltetor.UI.Interface
{
    /// <summary>
    /// The UI's entry point: the root canvas, the localization delegate, the popup and loading
    /// wheel controllers, the UI toggles and screen placement helpers.
    /// </summary>
    public class UIMainController : JMonoSingleton<UIMainController>
    {
        private Func<string, GameObject, string> _localize;
        private ILoadingWheelController _loadingWheelController;
        private IPopupController _popupController;

        /// <summary>
        /// Raised by TriggerToggle with the toggle and its new state.
        /// </summary>
        public event Action<ToggleName, bool> OnToggleChanged;

        /// <summary>
        /// While false, the UI's raycasters are off, so no UI element takes the pointer.
        /// </summary>
        public PropertyController<bool> uiRaycastEnabled = new PropertyController<bool>(true);

        /// <summary>
        /// The UI root, set by RootCanvas.
        /// </summary>
        public Transform Root { get; set; }

        public Canvas MainCanvas
        {
            get { return Root != null ? Root.GetComponentInParent<Canvas>() : null; }
        }

        protected override void Awake()
        {
            base.Awake();
            uiRaycastEnabled.OnValueChanged += enabled =>
            {
                foreach (UnityEngine.UI.GraphicRaycaster raycaster in FindObjectsOfType<UnityEngine.UI.GraphicRaycaster>())
                {
                    raycaster.enabled = enabled;
                }
            };
        }

        public void RegisterLocalizeDelegate(Func<string, GameObject, string> localize)
        {
            _localize = localize;
        }

        public void RegisterLoadingWheelController(ILoadingWheelController controller)
        {
            _loadingWheelController = controller;
        }

        public void RegisterPopupController(IPopupController controller)
        {
            _popupController = controller;
        }

        /// <summary>
        /// The key itself when no localization is registered.
        /// </summary>
        public string Localize(string key, GameObject requester = null)
        {
            return _localize != null ? _localize(key, requester) : key;
        }

        public void TriggerToggle(ToggleName toggle, bool state)
        {
            if (OnToggleChanged != null) OnToggleChanged(toggle, state);
        }

        public static void LocalizeAllTextFields(GameObject root)
        {
            foreach (LocalizedText text in root.GetComponentsInChildren<LocalizedText>(true))
            {
                text.Process();
            }
        }

        /// <summary>
        /// Moves a screen-space UI element back inside the screen when it sticks out.
        /// </summary>
        public static void ForceInsideScreen(Transform t)
        {
            RectTransform rect = t as RectTransform;
            if (rect == null) return;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector3 offset = Vector3.zero;
            if (corners[0].x < 0) offset.x = -corners[0].x;
            else if (corners[2].x > Screen.width) offset.x = Screen.width - corners[2].x;
            if (corners[0].y < 0) offset.y = -corners[0].y;
            else if (corners[2].y > Screen.height) offset.y = Screen.height - corners[2].y;
            t.position += offset;
        }

        /// <summary>
        /// Places a screen-space UI element over a point of the 3D scene, as the main camera sees it.
        /// </summary>
        public static void PositionSpriteOnScreen(Transform t, Vector3 worldPosition)
        {
            Camera camera = Camera.main;
            if (camera == null) return;
            Vector3 screen = camera.WorldToScreenPoint(worldPosition);
            t.position = new Vector3(screen.x, screen.y, 0);
        }
    }
}

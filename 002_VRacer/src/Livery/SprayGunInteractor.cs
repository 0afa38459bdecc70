/*
 * Drives the spray gun object used while painting liveries. In VR it waits for a hand to grab it
 * and then shows the tool UI, mirrored for the left hand. Without VR it shows the UI, moves aside
 * and starts the pointer after half a second. While the gun is held, it watches a set of sphere
 * colliders: inside any of them the gun and its pointer are hidden and the hand's own finger
 * pointer takes over. Leaving all of them restores the gun. The visible tool model follows
 * DecalManager's current tool.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meltetor.VR;
using UnityEngine;

namespace Livery
{
    public class SprayGunInteractor : MonoBehaviour
    {
        public HandHandle handle;

        public SprayGunPointer pointer;
        public Transform gunRendererRoot;

        public GameObject[] toolsRenderer;
        public GameObject[] toHide;
        
        public Transform ui;
        public Transform uiScaler;

        /// <summary>
        /// Value written into the UI's alphaWhenPointing.x when the gun enters a free zone.
        /// </summary>
        public float canvasFadeOut = .02f;
        
        private Canvas _toolsCanvas;
        
        private bool _gunInHand;
        /// <summary>
        /// Spheres where the hand drops the gun grip and points with its finger instead.
        /// </summary>
        public List<SphereCollider> freeZone;
        private bool _inside;
        private HandAnimationController _handController;
        private Transform _parent;

        private void OnEnable()
        {
            DecalManager.Instance.OnToolChanged += SelectToolRenderer;
            SelectToolRenderer(DecalManager.Instance.CurrentTool);
            var p = transform.position;
            // Places the gun 0.2 below the camera's height, keeping its x and z.
            p.y = Globals.Camera.transform.position.y - .2f;
            transform.position = p;
            
            handle.SetOverrideTrigger(null);
            
            // The parent is remembered so that Update can destroy this object once that parent is
            // gone.
            _parent = transform.parent;
            
            ui.gameObject.SetActive(false);

            _toolsCanvas = ui.GetComponent<Canvas>();

            if (!VRInput.isVR)
            {
                ui.gameObject.SetActive(true);
                // Without VR the gun is moved 0.35 along world x. After 0.5 s the gun model is
                // hidden and the pointer is started, and the grab handler is never attached.
                transform.Translate(-.35f,0,0,Space.World);
                var prova = DOTween.Sequence();
                prova.AppendInterval(.5f);
                prova.AppendCallback(() =>
                {
                    gunRendererRoot.gameObject.SetActive(false);
                    pointer.Init(handle.Hand==null || handle.Hand.handType == HandType.RIGHT);
                });
                return;
            }
            
            handle.OnGrab += OnGrab;
        }

        

        void OnGrab()
        {
            _gunInHand = true;
            _handController = handle.Hand;
            _handController.AutoGrab = true;
            ui.gameObject.SetActive(true);
            if (_handController.handType == HandType.LEFT)
            {
                // Negating local x mirrors the tool UI and its scaler to the other side for a left
                // hand.
                ui.localPosition = Vector3.Scale(new Vector3(-1,1,1),ui.localPosition);
                uiScaler.localPosition = Vector3.Scale(new Vector3(-1,1,1),uiScaler.localPosition);
            }

            // The handler detaches itself, so it runs once for each OnEnable.
            handle.OnGrab -= OnGrab;

            if (pointer)
            {
                pointer.Init(handle.Hand.handType == HandType.RIGHT);
            }

        }

        private void Update()
        {
            if (!_parent)
                Destroy(gameObject);
            // Free zones are checked only while the gun is held and at least one sphere is listed.
            if (!_gunInHand || freeZone.Count==0)
                return;

            bool inside = false;
            bool outside = true;
            foreach (var col in freeZone)
            {
                if (col == null)
                    continue;
                // Distance is measured in each collider's local space and compared to its radius.
                // Spheres with a radius of .01 or less never count as inside.
                float dist = col.transform.InverseTransformPoint(transform.position).magnitude;
                inside = inside || (col.radius > .01f && dist<col.radius);
                // Leaving requires being more than 0.02 beyond every radius. The gap between the
                // inside and outside tests keeps the state from flickering at a sphere's edge.
                outside = outside && dist>col.radius+.02f;
            }

            if (!_inside && inside)
            {
                // Entering a zone releases the grab pose, shows the hand's finger pointer, stops
                // auto-grab, and hides the gun and pointer.
                _handController.StopInteract(handle.tryGrabPose);
                _handController.GetComponent<HandStateController>().pointer.gameObject.SetActive(true);
                _handController.AutoGrab = false;
                _inside = true;
                Show(false);
                ui.GetComponent<VRFingerCanvas>().alphaWhenPointing.x = canvasFadeOut;
                return;
            }

            if (_inside && outside)
            {
                _inside = false;
                // Leaving a zone restores the grab poses, hides the finger pointer and shows the
                // gun again.
                _handController.StartInteract(handle.tryGrabPose, handle.grabPose, handle.actionPose);
                _handController.GetComponent<HandStateController>().pointer.gameObject.SetActive(false);
                _handController.AutoGrab = true;
                Show(true);
            }
        }

        private void OnDisable()
        {
            DecalManager.Instance.OnToolChanged -= SelectToolRenderer;
            // If the gun was held, the hand's state controller is re-enabled and the gun's parts
            // are shown, so the next enable starts from a clean state.
            if (_gunInHand)
            {
                handle.Hand.GetComponent<HandStateController>().enabled = true;
                Show(true);
                _handController.AutoGrab = false;
                _handController = null;
                _gunInHand = false;
                _inside = false;    
            }
            
        }

        private void Show(bool state)
        {
            foreach (var o in toHide)
            {
                o.SetActive(state);
            }
            gunRendererRoot.gameObject.SetActive(state);
            pointer.enabled = state;
        }

        void SelectToolRenderer(Tool tool)
        {
            for (int i = 0; i < toolsRenderer.Length; i++)
            {
                // Renderer i is shown for Tool value i+1, so index 0 pairs with Tool 1 and Tool 0
                // hides all of them.
                toolsRenderer[i].SetActive(tool == (Tool)(i+1));
            }
        }
    }
}

/*
 * Gives a UI element hover and press feedback through haptics and sound, but only while its
 * Selectable is interactable or when it has none. Hover feedback is skipped in VR when finger
 * interaction is active. Both handlers pass the negation of RightHandInteraction to the haptic
 * OneShot call, with 30 for hover and 60 for press.
 */
using Meltetor;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class VRUIEvents : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerClickHandler
{
    public SoundEvent onEnterEvt;
    public SoundEvent onPressEvt = SoundEvent.UI_Click;

    private Selectable _selectable;

    private void Awake()
    {
        // May stay null; the handlers then treat the element as always interactable.
        _selectable = GetComponent<Selectable>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_selectable == null || _selectable.interactable)
        {
            // Outside VR the finger check is skipped, so hover sound and haptic events still play.
            if (!VRInput.isVR || !JMonoSingleton<VRHandedInputSelector>.Instance.IsFingerInteraction)
            {
                if (VRInput.isVR)
                {
                    JMonoSingleton<Meltetor.VR.Haptics>.Instance.OneShot(!JMonoSingleton<VRHandedInputSelector>.Instance.RightHandInteraction, 30, 0);
                }
                
                // Picks the hover event from RightHandInteraction, and it is played in and out of
                // VR.
                JMonoSingleton<Meltetor.VR.Haptics>.Instance.PlayOneShot(JMonoSingleton<VRHandedInputSelector>.Instance.RightHandInteraction ? Meltetor.VR.Haptics.Event.HoverR : Meltetor.VR.Haptics.Event.HoverL, 1f, 0f);
                JServices.Get<ISoundManager>().Play(onEnterEvt, gameObject);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_selectable == null || _selectable.interactable)
        {
            if (VRInput.isVR)
            {
                JMonoSingleton<Meltetor.VR.Haptics>.Instance.OneShot(!JMonoSingleton<VRHandedInputSelector>.Instance.RightHandInteraction, 60, 0);
            }
            // Press sound plays whether or not VR is active; only the OneShot pulse is VR-only.
            JServices.Get<ISoundManager>().Play(onPressEvt, gameObject);
        }
    }

    public void OnPointerClick(PointerEventData eventData) { }
}

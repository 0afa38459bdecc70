/*
 * Shows a popup described by a PopupContext. Init fills the texts and button labels and wires both
 * buttons to Dispose and the optional callbacks. Start waits until a message anchor exists, moves
 * the popup under it and, for modal popups, turns off the other raycasters. Dispose fades the
 * anchor, turns those raycasters back on and destroys the popup. Start reads _ctx, so Init is
 * expected to run first, e.g. right after instantiation.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor.UI;
using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UIPopupController : MonoBehaviour
    {
        PopupContext                _ctx;
        public LocalizedText        title;
        public LocalizedText        content;
        public Button               okButton;
        public Button               cancelButton;

        UIMessageAnchor _anchor;
        public virtual void Init(PopupContext ctx)
        {
            _ctx = ctx;
            // The image is set only when data is a Texture and a RawImage child exists. Other
            // data, such as a tooltip, is left to subclasses.
            if (ctx.data != null && ctx.data is Texture && GetComponentInChildren<RawImage>() != null)
                GetComponentInChildren<RawImage>().texture = (Texture)ctx.data;

            if (string.IsNullOrEmpty(ctx.title))
                title.gameObject.SetActive(false);
            else
                LocalizedText.SetTextKey(title.gameObject, ctx.title);

            // With skipLocalization set, the text is shown as it is instead of being used as a
            // localization key.
            if (ctx.skipLocalization)
                content.ForceText(ctx.text);
            else
                LocalizedText.SetTextKey(content.gameObject, ctx.text);

            TMPro.TextMeshProUGUI okLabel = okButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            TMPro.TextMeshProUGUI cancelLabel = cancelButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();

            // OK hides the cancel button and Cancel hides the OK button. OKCancel and YesNo keep
            // both buttons and only relabel them.
            switch (ctx.mode)
            {
                case PopupContext.Mode.OK:
                    cancelButton.gameObject.SetActive(false);
                    LocalizedText.SetTextKey(okLabel.gameObject, "ok");
                    break;

                case PopupContext.Mode.OKCancel:
                    LocalizedText.SetTextKey(okLabel.gameObject, "ok");
                    LocalizedText.SetTextKey(cancelLabel.gameObject, "cancel");
                    break;

                case PopupContext.Mode.YesNo:
                    LocalizedText.SetTextKey(okLabel.gameObject, "yes");
                    LocalizedText.SetTextKey(cancelLabel.gameObject, "no");
                    break;

                case PopupContext.Mode.Cancel:
                    okButton.gameObject.SetActive(false);
                    LocalizedText.SetTextKey(cancelLabel.gameObject, "cancel");
                    break;
            }

            // Listeners run in the order they were added, so Dispose runs before the callback.
            // Destroy is deferred to the end of the frame, so the callback still runs.
            okButton.onClick.AddListener(()     =>     Dispose());
            cancelButton.onClick.AddListener(() =>     Dispose());

            if (ctx.okCallback != null)
                okButton.onClick.AddListener(() => ctx.okCallback());

            if (ctx.cancelCallback != null)
                cancelButton.onClick.AddListener(() => ctx.cancelCallback());
        }

        /// <summary>
        /// Holds only the raycasters this popup disabled, so Dispose restores those and no others.
        /// </summary>
        List<GraphicRaycaster> _activeCanvas             = new List<GraphicRaycaster>();

        IEnumerator Start()
        {
            _anchor     = null;

            // Polls once per frame until an anchor is found.
            while( _anchor == null )
            {
                _anchor = UIMessageAnchor.Find( true );

                yield return Globals.waitForEndOfFrame;
            }

            // Resetting the local transform places the popup exactly at the anchor.
            transform.SetParent( _anchor.transform );
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale    = Vector3.one;


            // if modal, we need to disable parent canvas raycasters
            if (_ctx.isModal)
            {
                var all = FindObjectsOfType<GraphicRaycaster>();
                foreach (var a in all)
                {
                    // Raycasters on the popup's own ancestors stay enabled so that its buttons
                    // still receive clicks.
                    if (a.enabled && !transform.IsChildOf(a.transform))
                    {
                        _activeCanvas.Add(a);
                        a.enabled = false;
                    }
                }

                _anchor.Fade(true);
            }
        }

        public void     Dispose()
        {
            _anchor.Fade( false );

            // restore the canvases
            foreach (var a in _activeCanvas)
                a.enabled = true;
            _activeCanvas.Clear();

            Destroy(gameObject);
        }
    }
}

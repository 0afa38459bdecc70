/*
 * Shows one photo at a time from the roll kept by the IPhotoPanelManager service, with buttons to
 * step forward or back, share or delete. Enabling looks up the parent PhotoCameraController and
 * the service, then shows the next photo; disabling closes the roll on the service. Every change
 * of texture is followed by Refresh, which matches the image shape and the position label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

namespace Meltetor
{
    public class PhotoRoll : JMonoBehaviour
    {
        [SerializeField] private RawImage img;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private AspectRatioFitter aspect;

        private IPhotoPanelManager _photoPanel;
        PhotoCameraController _controller;
        private void OnEnable()
        {
            _controller = GetComponentInParent<PhotoCameraController>();
            _photoPanel = JServices.Get<IPhotoPanelManager>();
            Next();
        }

        private void OnDisable()
        {
            _photoPanel.CloseRoll();
        }

        public void Next()
        {
            
            img.texture = _photoPanel.NextPhotoRoll(true);
            Refresh();
        }

        public void Previous()
        {
            
            img.texture = _photoPanel.NextPhotoRoll(false);
            Refresh();
        }

        public void Share()
        {
            _controller.ShareFromRoll(img.texture as Texture2D);
        }

        public void Delete()
        {
            _photoPanel.DeleteFromRoll();
            // Deleting the last photo leaves the roll and sends the camera controller back to live
            // mode instead of refreshing.
            if (_photoPanel.RollCount == 0)
            {
                _controller.SetMode(PhotoCameraController.PanelMode.Live);
            }
            else
            {
                Refresh();
            }
        }

        void Refresh()
        {
            // Width over height as a float, e.g. a 1920×1080 photo gives about 1.78, so the fitter
            // keeps the photo's proportions.
            aspect.aspectRatio = img.texture.width * 1f / (img.texture.height);
            label.text = _photoPanel.RollIndex;
        }
    }
}

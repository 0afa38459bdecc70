/*
 * List item that shows a livery thumbnail. Init builds a gray decal composition from type and
 * variation, and Process renders it into a new RenderTexture sized to the image's rect and
 * displays it.
 */
using UnityEngine;
using UnityEngine.UI;
using Meltetor.UI;
using VRacer.UI.View;

namespace Meltetor
{
    public class UINewLivery : JMonoBehaviour, IListItemWithImage
    {
        public RawImage img;
        protected Livery.DecalComposition _livery;
        protected RenderTexture _rt;

        public void Init(int type, int variation)
        {
            _livery = new Livery.DecalComposition(type, variation, Color.gray);
        }

        public void Process()
        {
            // Does nothing until Init has been called and an image is assigned.
            if (img && _livery != null)
            {
                RectTransform t = img.GetComponent<RectTransform>();
                // Size is taken from the rect at call time, rounded to whole pixels, with a 1-bit
                // depth value and 4x antialiasing.
                _rt = new RenderTexture(Mathf.RoundToInt(t.rect.width), Mathf.RoundToInt(t.rect.height), 1, RenderTextureFormat.ARGB32);
                _rt.name = "UILiveryItem";
                _rt.antiAliasing = 4;
                _rt.useMipMap = true;

                JMonoSingleton<Livery.DecalScreenshoter>.Instance.RenderLiveryThumbnail(_livery, _rt);

                img.texture = _rt;
                img.enabled = true;
            }
        }

        private void OnDestroy()
        {
            // Frees the thumbnail texture together with the item.
            Destroy(_rt);            
        }
    }
}

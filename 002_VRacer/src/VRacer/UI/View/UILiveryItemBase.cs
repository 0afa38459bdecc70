/*
 * Base for list tiles that show a livery thumbnail. Process renders the stored livery into a new
 * RenderTexture and shows it, but only when both the image and the livery are set. The texture is
 * destroyed with the component.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VRacer.UI.View
{
    public class UILiveryItemBase : JMonoBehaviour, IListItemWithImage {
        public TextMeshProUGUI title;
        public RawImage img;

        protected Livery.DecalComposition _livery;
        protected RenderTexture _rt;

        public void Process()
        {
            if (img && _livery!=null)
            {
                RectTransform r = img.GetComponent<RectTransform>();
                // The texture matches the image rect rounded to whole pixels, so 127.6 by 80.2
                // gives 128 by 80.
                _rt = new RenderTexture(Mathf.RoundToInt(r.rect.width), Mathf.RoundToInt(r.rect.height), 1, RenderTextureFormat.ARGB32);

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
            Destroy(_rt);
        }
    }
}

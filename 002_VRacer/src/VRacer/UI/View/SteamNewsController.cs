/*
 * Downloads the latest news for an app from the Steam news web API, turns its bracket markup into
 * TextMeshPro rich text, and builds the news as copies of title, text, image and spacer templates
 * inside a hidden container. Start fetches the JSON and calls DrawNews, which fills _queue with
 * image slots that hold transparent placeholders. PerformLoading then downloads those images one
 * at a time and shows the container once the queue is empty. OnEnable restarts that coroutine if
 * images are still pending, because Unity stops coroutines when the object is deactivated. A
 * failed fetch deactivates the whole object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
namespace VRacer.UI.View
{
    public class SteamNewsController : JMonoBehaviour
    {
        public class ImageToLoad
        {
            public RawImage img;
            public string url;
            public ImageToLoad(RawImage ri, string u)
            {
                img = ri;
                url = u;
            }
        }
        [Serializable]
        public class SteamNewsDataModel
        {
            public SteamAppNews appnews;
        }
        [Serializable]
        public class SteamAppNews
        {
            public int appid;
            public List<SteamNewsItem> newsitems;
        }
        [Serializable]
        public class SteamNewsItem
        {
            public string gid;
            public string title;
            public string url;
            public bool is_external_url;
            public string author;
            public string contents;
            public string feedlabel;
            public long date;
            public string feedname;
            public int feed_type;
            public int appid;
        }
        /// <summary>
        /// Number of news items requested; it is appended to the end of url.
        /// </summary>
        public int count = 3;
        private string url = "https://api.steampowered.com/ISteamNews/GetNewsForApp/v2?appid=YOUR_STEAM_APP_ID&count=";
        public int headerSize = 16;
        public int width = 400;
        public Dictionary<string, string> richText = new Dictionary<string, string>();
        private bool _ready = false;
        public SteamNewsDataModel dataModel;
        public Transform container;
        public TextMeshProUGUI titleTemplate;
        public TextMeshProUGUI contentTemplate;
        public RawImage imageTemplate;
        public Transform endSpaceTemplate;
        private List<Texture2D> _garbage = new List<Texture2D>();

        /// <summary>
        /// Image slots still waiting for download. An entry is only dequeued after its request
        /// finishes, so a download cut off by deactivation is retried by OnEnable.
        /// </summary>
        public Queue<ImageToLoad> _queue = new Queue<ImageToLoad>();

        /// <summary>
        /// Tag-to-rich-text map, applied by ProcessRichText through plain string replacement.
        /// headerSize is read here, so with the default 16, "[h1]" becomes
        /// "&lt;b&gt;&lt;size=16&gt;", and later changes to headerSize have no effect.
        /// </summary>
        private void Awake()
        {
            // RichText formatting
            richText["[b]"] = "<b>";
            richText["[/b]"] = "</b>";
            richText["[i]"] = "<i>";
            richText["[/i]"] = "</i>";
            richText["[h1]"] = "<b><size=" + headerSize + ">";
            richText["[/h1]"] = "</size></b>";

            // Links
            richText["{STEAM_CLAN_IMAGE}"] = "https://steamcdn-a.akamaihd.net/steamcommunity/public/images/clans";

        }

        IEnumerator Start()
        {
            // Waits until the end of the current frame before sending the request.
            yield return Globals.waitForEndOfFrame;

            // The random timestamp gives each request a different query string, so a cached
            // earlier response is not reused.
            WWW www = new WWW(url + count + "&timestamp=" + UnityEngine.Random.value);
            yield return www;
            if (www.error == null)
            {
                dataModel = JsonConvert.DeserializeObject<SteamNewsDataModel>(www.text);
                DrawNews();
                _ready = true;
                StartCoroutine(PerformLoading());
            }
            else
            {
                gameObject.SetActive(false);
            }

        }
        private void OnEnable()
        {
            if (_queue.Count > 0)
            {
                StartCoroutine(PerformLoading());
            }
        }

        /// <summary>
        /// For each item it adds a spacer (except before the first), then a title, then the
        /// contents split around at most 20 image tags. Example: "Intro [img]x.png[/img] More"
        /// gives startIndex 6 and endIndex 17+5=22. That yields a text label "Intro ", a queued
        /// image "x.png", and a final label "More".
        /// </summary>
        private void DrawNews()
        {
            // The container stays hidden until PerformLoading has worked through every queued
            // image.
            container.gameObject.SetActive(false);
            for (int j = 0; j < dataModel.appnews.newsitems.Count; j++)
            {
                var newsItem = dataModel.appnews.newsitems[j];
                if (j > 0)
                {
                    Instantiate(endSpaceTemplate, container);
                }
                var titleLabel = Instantiate(titleTemplate, container);
                titleLabel.text = ProcessRichText(newsItem.title);
                SetWidth(titleLabel.gameObject, width);
                var contents = ProcessRichText(newsItem.contents);
                for (int i = 20; i > 0 && contents.IndexOf("[img") >= 0; i--)
                {
                    var startIndex = contents.IndexOf("[img");
                    var endIndex = contents.IndexOf("/img]", startIndex) + 5;

                    // A tag at index 0 has no preceding text, so no empty label is created.
                    if (startIndex > 0 && endIndex > startIndex)
                    {

                        var currentLabel = Instantiate(contentTemplate, container);
                        currentLabel.text = ReplaceUrls(contents.Substring(0, startIndex));
                        SetWidth(currentLabel.gameObject, width);
                    }
                    // If "/img]" is missing, IndexOf returns -1 and endIndex becomes 4. The loop
                    // stops whenever the tag starts at index 4 or later.
                    if (endIndex <= startIndex)
                    {
                        break;
                    }
                    {
                        var imagePath = contents.Substring(startIndex, endIndex - startIndex)
                            .Replace("[img]", "").Replace("[/img]", "").Trim();
                        // Only paths ending in jpg or png get an image slot. Other tags are still
                        // cut out of the text below.
                        if (imagePath.ToLower().EndsWith("jpg") || imagePath.ToLower().EndsWith("png"))
                        {
                            var rawImage = Instantiate(imageTemplate, container);
                            // A transparent 1×1 placeholder keeps the layout in place until the
                            // real image is loaded into this same texture by PerformLoading.
                            Texture2D placeHolder = new Texture2D(1, 1);
                            placeHolder.wrapMode = TextureWrapMode.Repeat;
                            placeHolder.SetPixel(0, 0, new Color(0, 0, 0, 0));
                            placeHolder.Apply();
                            rawImage.texture = placeHolder;
                            _garbage.Add(placeHolder);
                            SetWidth(rawImage.gameObject, width);
                            _queue.Enqueue(new ImageToLoad(rawImage, imagePath));
                        }
                    }
                    contents = contents.Substring(endIndex, contents.Length - endIndex).Trim();
                }
                var currentContent = Instantiate(contentTemplate, container);
                currentContent.text = ReplaceUrls(contents);
                SetWidth(currentContent.GetComponent<RectTransform>().gameObject, width);
            }
        }

        /// <summary>
        /// LoadImageIntoTexture resizes the placeholder to the downloaded image. A failed download
        /// leaves it transparent, but the slot is still dequeued.
        /// </summary>
        private IEnumerator PerformLoading()
        {
            while (_queue.Count > 0)
            {
                var image = _queue.Peek();
                JLog("News image: " + image.url);
                WWW www = new WWW(image.url);
                yield return www;
                if (www.error == null)
                {
                    var t = image.img.texture as Texture2D;
                    www.LoadImageIntoTexture(t);
                    // Example: an 800×400 image gives aspect 2 and a width of min(400, 800) = 400.
                    // A 200×100 image keeps its own width of 200.
                    image.img.GetComponent<AspectRatioFitter>().aspectRatio = t.width / (float)t.height;
                    SetWidth(image.img.gameObject, Mathf.Min(width, t.width));
                }
                _queue.Dequeue();
                yield return new WaitForSeconds(0.2f);
            }
            // With no images queued, this runs at once, so text-only news appears right after
            // DrawNews.
            container.transform.gameObject.SetActive(true);
        }
        private IEnumerator LoadImage(string url)
        {
            var imagePath = url.Replace("[img]", "").Replace("[/img]", "").Trim();
            if (imagePath.ToLower().EndsWith("jpg") || imagePath.ToLower().EndsWith("png"))
            {
                var rawImage = Instantiate(imageTemplate, container);
                SetWidth(rawImage.gameObject, width);
                WWW www = new WWW(imagePath);
                yield return www;
                if (www.error == null)
                {
                    Texture2D t = new Texture2D(1, 1);
                    t.wrapMode = TextureWrapMode.Repeat;
                    www.LoadImageIntoTexture(t);
                    rawImage.texture = t;
                    rawImage.GetComponent<AspectRatioFitter>().aspectRatio = t.width / (float)t.height;
                    SetWidth(rawImage.gameObject, Mathf.Min(width, t.width));
                    _garbage.Add(t);
                }
                else
                {
                    Destroy(rawImage.gameObject);
                }
            }
        }
        /// <summary>
        /// Replaces each [url…]…/url] span, including its link text, with a fixed notice. A newline
        /// is prepended so every text segment starts on its own line.
        /// </summary>
        private string ReplaceUrls(string str)
        {
            var contents = "\n" + str;
            while (contents.IndexOf("[url") >= 0)
            {
                var startIndex = contents.IndexOf("[url");
                var endIndex = contents.IndexOf("/url]", startIndex) + 5;
                if (endIndex <= startIndex) { break; }
                contents = ((startIndex > 0) ? contents.Substring(0, startIndex) : "") + "<VISIT STEAM COMMUNITY HUB FOR WEB LINK>" + contents.Substring(endIndex, contents.Length - endIndex);
            }
            return contents;
        }
        private string ProcessRichText(string str)
        {

            var contents = str;
            foreach (var rich in richText)
            {
                contents = contents.Replace(rich.Key, rich.Value);
            }

            return contents;
        }
        /// <summary>
        /// Sets only the horizontal size, relative to the current anchors; the height is left to
        /// the template's layout.
        /// </summary>
        private void SetWidth(GameObject go, float w)
        {
            go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
        }
    }
}

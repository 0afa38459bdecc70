/*
 * Shows subtitles for a video. Load builds a language-specific .srt path under StreamingAssets, a
 * coroutine fetches and parses it, and Update shows the entry covering the VideoPlayer's current
 * time.
 */
using System;
using System.Collections;
using Meltetor;
using UnityEngine.Video;
using TMPro;
using UnityEngine.Networking;

namespace Meltetor
{
    public class SubtitleManager : JMonoBehaviour
    {
        public VideoPlayer videoPlayer;
        public TextMeshProUGUI subtitleText;
        public string subtitleFileName = "mySubtitles.srt";
        System.Collections.Generic.List<SubtitleEntry> subtitles;
        [UnityEngine.SerializeField] private int currentIndex = 0;
        [UnityEngine.SerializeField] private double currentTime;

        public void Load(string video)
        {
            // For video "intro" with language "en" the file is "intro_EN.srt".
            string primaryPath = video + "_" + Manager<Meltetor.UI.LocalizationManager>.Instance.currentLanguage.ToUpper() + ".srt";
            string subtitlePath = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, primaryPath);
            StartCoroutine(LoadSubtitles(subtitlePath));
        }

        IEnumerator LoadSubtitles(string path)
        {
            UnityWebRequest www = UnityWebRequest.Get(path);
            yield return www.SendWebRequest();
            // On failure only a log entry is written, and any subtitles loaded earlier stay in
            // use.
            if (www.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.Log("Failed to load subtitle file: " + www.error);
                yield break;
            }
            string srtContent = www.downloadHandler.text;
            subtitles = SRTParser.Parse(srtContent);
            
            currentIndex = 0;
        }

        void Update()
        {
            // Text is cleared whenever nothing is loaded or the video isn't playing.
            if (subtitles == null || subtitles.Count == 0 || !videoPlayer.isPlaying)
            {
                subtitleText.text = "";
                return;
            }

            currentTime = videoPlayer.time;

            // The index only moves forward past entries that have ended, so after seeking
            // backwards earlier entries are not shown again until Load resets it.
            while (currentIndex < subtitles.Count && currentTime > subtitles[currentIndex].endTime)
            {
                currentIndex++;
            }

            // Between entries, or before the first one starts, the text is blank.
            if (currentIndex < subtitles.Count && currentTime >= subtitles[currentIndex].startTime && currentTime <= subtitles[currentIndex].endTime)
            {
                subtitleText.text = subtitles[currentIndex].text;
            }
            else
            {
                subtitleText.text = "";
            }
        }
    }
}

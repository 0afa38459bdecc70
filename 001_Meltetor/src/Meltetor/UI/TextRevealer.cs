/*
 * Shows a string one growing prefix at a time. Reveal stops any running reveal and starts a
 * coroutine that writes the first N characters to every Text and TMP_Text under this object. N
 * grows by frame time times the rate, and the coroutine ends by writing the full string.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    /// <summary>
    /// Writes a text into its label a few characters at a time.
    /// </summary>
    public class TextRevealer : MonoBehaviour
    {
        public float charactersPerSecond = 60f;

        private Coroutine _reveal;

        public void Reveal(string text)
        {
            if (_reveal != null)
            {
                StopCoroutine(_reveal);
            }
            _reveal = StartCoroutine(RevealText(text ?? ""));
        }

        private IEnumerator RevealText(string text)
        {
            float shown = 0f;
            while (shown < text.Length)
            {
                // The cast truncates, so the first frame always shows the empty prefix.
                SetText(text.Substring(0, (int)shown));
                yield return null;
                // Unscaled time keeps the reveal moving while the time scale is 0. At 60
                // characters a second and a 1/60 s frame, one more character shows each frame.
                shown += Time.unscaledDeltaTime * charactersPerSecond;
            }
            SetText(text);
            _reveal = null;
        }

        private void SetText(string text)
        {
            var label = GetComponentInChildren<Text>(true);
            if (label)
            {
                label.text = text;
            }
            var tmp = GetComponentInChildren<TMP_Text>(true);
            if (tmp)
            {
                tmp.text = text;
            }
        }
    }
}

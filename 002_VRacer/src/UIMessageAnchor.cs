/*
 * Keeps a static list of enabled message anchors so that Find can pick the one with the highest or
 * lowest priority.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMessageAnchor : MonoBehaviour {
    public int priority;
    public List<CanvasGroup> canvasToFade;
    private static List<UIMessageAnchor> _list;

    private void OnEnable() {
        if (_list == null) {
            _list = new List<UIMessageAnchor>();
        }
        _list.Add(this);
    }

    private void OnDisable() {
        _list.Remove(this);
    }

    public void Fade(bool state) {
        foreach (var c in canvasToFade) {
            // Faded canvases drop to 0.05 alpha rather than being hidden.
            c.alpha = state ? 0.05f : 1f;
        }
    }

    public static UIMessageAnchor Find(bool highPriority = true) {
        UIMessageAnchor anchor = null;
        // With no enabled anchors, Find returns null.
        if(_list != null && _list.Count > 0) {
            int p = highPriority ? -1 : 1000;
            for (int i = 0; i < _list.Count; i++) {
                // Comparisons are strict, so among equal priorities the earliest-enabled anchor
                // wins. Priorities of -1 or below are never found when searching high, and 1000 or
                // above never when searching low.
                if((highPriority && _list[i].priority > p) || (!highPriority && _list[i].priority < p)) {
                    anchor = _list[i];
                    p = anchor.priority;
                }
            }
        }
        return anchor;
    }
}

/*
 * Writes an integer to a label, formatted as a time or as a score, inserting it for each "$" in
 * the optional format string; ForceDisplay writes raw text instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreDisplay : MonoBehaviour
{
    public int timeOrScore = 0;
    public bool isTime;
    public string formating;

    public TextMeshProUGUI valueLabel;
    public TextMeshProUGUI titleLabel;
    public Image icon;

    bool _ready;

    private void Start()
    {
        // Start formats only if nothing has been displayed yet, so text set earlier by
        // SetTimeOrScore or ForceDisplay is not overwritten.
        if(!_ready)
            Refresh();
    }

    public void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
        // A null sprite hides the icon.
        icon.gameObject.SetActive(sprite != null);
    }

    public void SetTimeOrScore(int value)
    {
        timeOrScore = value;
        Refresh();
    }

    public void ForceDisplay(string txt)
    {
        _ready = true;
        valueLabel.text = txt;
    }

    [ContextMenu("Refresh")]
    void Refresh()
    {
        var txt = isTime ? Timer.Display(timeOrScore) : Timer.DisplayScore(timeOrScore);
        if (!string.IsNullOrEmpty(formating))
        {
            txt = formating.Replace("$", txt);
        }
        valueLabel.text = txt;

        _ready = true;
    }
}

/*
 * Looks up button skins by type from a shared skin asset and can re-skin every VRButtonBase in
 * loaded scenes. When _forceRefreshBugFix is set, the next LateUpdate turns each enabled canvas
 * off and back on once, then clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkin : JMonoSingleton<UISkin>
{
    public UISkinData skinData;
    public bool _forceRefreshBugFix;

    public ButtonSkin GetSkin(ButtonSkinType type)
    {
        foreach (var skin in skinData.skin)
        {
            if (skin.type == type)
            {
                return skin;
            }
        }

        // Falls back to the first skin in the list, or null if the list is empty.
        foreach (var skin in skinData.skin)
        {
            return skin;
        }

        return null;
    }

    [ContextMenu("InitAllButtons")]
    public void InitAllButtons()
    {
        var vrb = FindObjectsOfType<VRButtonBase>();
        foreach (var b in vrb)
        {
            b.InitSkin();
        }
    }

    public void LateUpdate()
    {
        if (_forceRefreshBugFix)
        {
            _forceRefreshBugFix = false;
            var canvases = FindObjectsOfType<Canvas>();
            foreach (var c in canvases)
            {
                if (c.enabled)
                {
                    c.enabled = false;
                    c.enabled = true;
                }
            }
        }
    }
}

/*
 * Defines per-type button styling and the asset that lists it. Each ButtonSkin method writes
 * colors, optional sprites and fonts for one visual state. It applies them to a button's base
 * graphic, hover graphic, fill graphic and label, skipping any part passed as null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ButtonSkin
{
    public ButtonSkinType type;

    public bool useExistingColorAsDefault = false;

    public Color defaultColor = Color.white;
    public Color hoverColor = Color.grey;
    public Color selectedColor = Color.red;

    public Sprite defaultSprite;
    public Sprite hoverSprite;
    public Sprite selectedSprite;

    public Color fontDefaultColor = Color.white;
    public Color fontHoverColor = Color.grey;
    public Color fontSelectedColor = Color.red;

    public Color hoverFillColor = Color.blue;

    public Font font;
    public FontStyle fontStyle;
    public int fontSize;

    /// <summary>
    /// The fill gets hoverFillColor here but is hidden, so it already has its color when hover
    /// shows it; the hover graphic is hidden too.
    /// </summary>
    public void SetDefaultState(Graphic baseImage, Graphic hoverImage, Graphic fillImage, Text label)
    {
        if (baseImage)
        {
            baseImage.color = defaultColor;
            if (defaultSprite != null && baseImage is Image)
            {
                (baseImage as Image).sprite = defaultSprite;
            }
        }
        
        if (fillImage)
        {
            fillImage.color = hoverFillColor;
        }

        if (fillImage)
        {
            fillImage.gameObject.SetActive(false);
        }

        if (hoverImage)
        {
            hoverImage.gameObject.SetActive(false);
        }

        if (label)
        {
            label.color = fontDefaultColor;
            // Font and style change only when a font is assigned; a fontSize of 0 or less keeps
            // the label's own size.
            if (font)
            {
                label.font = font;
                label.fontStyle = fontStyle;
            }

            if (fontSize > 0)
            {
                label.fontSize = fontSize;
            }
        }
    }

    /// <summary>
    /// Uses the selected colors when state is true and the default colors otherwise. The sprite
    /// swap runs only if defaultSprite is assigned, and the hover graphic is left as it is.
    /// </summary>
    public void LockSelected(bool state, Graphic baseImage, Graphic hoverImage, Graphic fillImage, Text label)
    {
        if (baseImage)
        {
            baseImage.color = state ? selectedColor : defaultColor;
            if (defaultSprite != null && baseImage is Image)
            {
                (baseImage as Image).sprite = state ? selectedSprite : defaultSprite;
            }
        }

        if (label)
        {
            label.color = state ? fontSelectedColor : fontDefaultColor;
        }

        if (fillImage)
        {
            fillImage.gameObject.SetActive(false);
        }
    }


    public void SetHoverState(Graphic baseImage, Graphic hoverImage, Graphic fillImage, Text label)
    {
        if (baseImage)
        {
            baseImage.color = hoverColor;
            if (hoverSprite != null && baseImage is Image)
            {
                (baseImage as Image).sprite = hoverSprite;
            }
        }

        // The fill is shown only when the global button mode is not Default.
        if (fillImage && VRButtonBase.globalMode != VRButtonBase.Mode.Default)
        {
            fillImage.gameObject.SetActive(true);
        }

        if (hoverImage)
        {
            hoverImage.gameObject.SetActive(true);
        }

        if (label)
        {
            label.color = fontHoverColor;
        }
    }
}

/// <summary>
/// CreateAssetMenu lets this skin list be created as an asset from the Assets menu.
/// </summary>
[CreateAssetMenu(fileName = "UISkinData", menuName = "VRacer/UISkinData", order = 1)]
public class UISkinData : ScriptableObject
{
    public List<ButtonSkin> skin = new List<ButtonSkin>();
}

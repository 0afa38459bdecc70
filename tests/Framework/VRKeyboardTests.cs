/*
 * Tests the on-screen VR keyboard. VRKeyBoardManager opens it for a selected input field; typed
 * letters are added to the bound text up to maxLength; Backspace, Validate and Cancel change or
 * end the edit; and the keys are built from the layout lines. The constructor builds a menu canvas
 * holding the field and an inactive keyboard hierarchy. Tests either go through the manager or
 * activate the keyboard and call Init with a PropertyController.
 */
using System.Collections.Generic;
using System.Linq;
using Meltetor.UI;
using Meltetor.UI.Interface;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class VRKeyboardTests : GameTest
{
    readonly VRKeyboardController _keyboard;
    readonly TMP_InputField _field;
    readonly GraphicRaycaster _menuRaycaster;

    /// <summary>
    /// A menu canvas with a name field, and a keyboard canvas: title, display, three rows (the key
    /// template in the first, shift and delete in the last), switched off until a field is edited.
    /// </summary>
    public VRKeyboardTests()
    {
        Make<AssetLocator>("locator");
        Make<UIMainController>("ui");
        Make<LocalizationManager>("localization");
        Transform menu = new GameObject("menu").AddComponent<Canvas>().transform;
        _menuRaycaster = menu.gameObject.AddComponent<GraphicRaycaster>();
        _field = BinderTests.Ui<TMP_InputField>("name", menu);
        // Starting text, so typed letters are appended after it.
        _field.text = "Al";

        _keyboard = Make<VRKeyboardController>("keyboard", k =>
        {
            k.gameObject.AddComponent<Canvas>();
            k.gameObject.AddComponent<GraphicRaycaster>();
            // With two letters already in the field, a limit of five leaves room for three more.
            k.maxLength = 5;
            k.titleLabel = BinderTests.Ui<TextMeshProUGUI>("title", k.transform);
            k.display = BinderTests.Ui<Text>("display", k.transform);
            k.abc123 = BinderTests.Ui<Text>("abc123", k.transform);
            k.enterKey = new GameObject("enter").transform;
            k.rows = Enumerable.Range(0, 3).Select(i => BinderTests.Ui<HorizontalLayoutGroup>("row" + i, k.transform).transform).ToList();
            // Key buttons are copied from this template in the first row, and its Text child
            // carries each key's letter.
            k.buttonTemplate = BinderTests.Ui<Button>("key", k.rows[0]);
            BinderTests.Ui<Text>("label", k.buttonTemplate.transform);
            BinderTests.Ui<Button>("shift", k.rows[2]);
            // Shift and delete sit in the last row; the key test checks that delete is still the
            // last child once keys have been added.
            BinderTests.Ui<Button>("delete", k.rows[2]);
            // no keys: making them fails (see KeysAreMadeFromTheLayoutAndTypeTheirLetters)
            k.layouts = new[] { new VRKeyboardController.KeyboardLayout { lines = new List<string>() } };
            k.numerical = new VRKeyboardController.KeyboardLayout { lines = new List<string>() };
            k.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Types each character as its own key press through AppendLetter.
    /// </summary>
    void Type(string letters)
    {
        foreach (char c in letters) _keyboard.AppendLetter(c.ToString());
    }

    [Fact]
    public void TypingEditsTheSelectedFieldAndValidatingEndsTheEdit()
    {
        VRKeyBoardManager manager = Make<VRKeyBoardManager>("keyboards", m => m.keyboard = _keyboard);
        string ended = null;
        _field.onEndEdit.AddListener(t => ended = t);

        // The text after the '|' becomes the keyboard's title.
        manager.OnInputFieldSelected(_field, "|Your name");
        Assert.Equal("Your name", _keyboard.titleLabel.text);
        Assert.False(_menuRaycaster.enabled); // only the keyboard takes the pointer

        // "Al" plus "bcd" reaches the five-letter limit.
        Type("bcd");
        Assert.Equal("Albcd", _field.text);
        Type("e"); // past maxLength
        // The "e" was refused at the limit, so Backspace takes off the "d", leaving "Albc".
        _keyboard.Backspace();
        Assert.Equal("Albc", _field.text);
        // onEndEdit fires only when the edit is validated, not while typing.
        Assert.Null(ended);

        _keyboard.Validate();
        Assert.Equal("Albc", ended);
        EngineHost.Frame();
        // Unity's == null is true for a destroyed object, so by the next frame the keyboard has
        // been destroyed and the menu takes pointer input again.
        Assert.True(_keyboard == null);
        Assert.True(_menuRaycaster.enabled);
    }

    [Fact]
    public void CancelRestoresTheText()
    {
        PropertyController text = new PropertyController("42");
        _keyboard.gameObject.SetActive(true);
        // An empty title hides the title label.
        _keyboard.Init(text, "", true, null, null);
        Assert.False(_keyboard.titleLabel.gameObject.activeSelf);
        Assert.False(_keyboard.enterKey.gameObject.activeSelf); // nothing to validate to

        Type("7");
        Assert.Equal("427", text.Value);
        _keyboard.Cancel();
        // Cancel puts back the value the text had when Init was called.
        Assert.Equal("42", text.Value);
    }

    [Fact]
    public void KeysAreMadeFromTheLayoutAndTypeTheirLetters()
    {
        PropertyController text = new PropertyController("");
        // Three lines give three rows of keys; the last line holds h.
        _keyboard.layouts[0].lines = new List<string> { "abc", "def", "gh" };
        _keyboard.gameObject.SetActive(true);
        _keyboard.Init(text, "", true, null, null);

        // Caps makes the key labels upper case, so the h key now reads "H".
        _keyboard.SwitchCaps();
        Button key = _keyboard.GetComponentsInChildren<Text>().First(t => t.text == "H").GetComponentInParent<Button>();
        // Clicking the key sends its upper-case letter to the bound text.
        key.onClick.Invoke();

        Assert.Equal("H", text.Value);
        Assert.Equal("delete", _keyboard.rows[2].GetChild(_keyboard.rows[2].childCount - 1).name);
    }
}

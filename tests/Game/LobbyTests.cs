/*
 * Tests the lobby's popups and its messages to self inside a hand-built UI scene. The constructor
 * sets up a localizer that wraps keys in angle brackets, an event system for clicks, a menu canvas
 * with a fade group, the message anchor, and the lobby with a popup template. Popups are clones of
 * the template placed under the anchor. A modal popup disables the menu's raycaster and fades the
 * group to 0.05, and closing it restores both.
 */
using System.Collections.Generic;
using Meltetor.UI;
using Meltetor.UI.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;
using Xunit;

public class LobbyTests : GameTest
{
    readonly LobbyManager _lobby;
    /// <summary>
    /// The menu raycaster's enabled flag shows whether a modal popup is blocking the menu, and
    /// _faded's alpha shows whether the menu is dimmed.
    /// </summary>
    readonly GraphicRaycaster _menu;
    readonly CanvasGroup _faded;

    /// <summary>The UI scene's parts a popup meets: localization, a menu canvas, the message anchor, the lobby with its template.</summary>
    public LobbyTests()
    {
        // Every localized string comes out as "<key>", so an asserted text shows whether it passed
        // through localization.
        Make<UIMainController>("ui").RegisterLocalizeDelegate((key, requester) => "<" + key + ">");
        Make<UnityEngine.EventSystems.EventSystem>("events"); // it delivers the clicks
        _menu = Make<GraphicRaycaster>("menu", r => r.gameObject.AddComponent<Canvas>());
        _faded = _menu.gameObject.AddComponent<CanvasGroup>();
        Make<UIMessageAnchor>("anchor", a =>
        {
            a.gameObject.AddComponent<Canvas>();
            a.gameObject.AddComponent<GraphicRaycaster>();
            // The anchor fades only this group, which sits on the menu canvas.
            a.canvasToFade = new List<CanvasGroup> { _faded };
        });
        // The template comes from EngineHost.Asset rather than from the scene. Displayed popups
        // are clones, which is why click paths use "Popup(Clone)".
        UIPopupController template = EngineHost.Asset(() =>
        {
            GameObject root = new GameObject("Popup");
            UIPopupController p = root.AddComponent<UIPopupController>();
            p.title = Child(root, "Title").AddComponent<LocalizedText>();
            p.content = Child(root, "Text").AddComponent<LocalizedText>();
            // The buttons carry images rather than text. The mode fills each button's "Label"
            // child.
            p.okButton = Child(root, "Ok", false).AddComponent<Button>();
            p.cancelButton = Child(root, "Cancel", false).AddComponent<Button>();
            Child(p.okButton.gameObject, "Label");
            Child(p.cancelButton.gameObject, "Label");
            return root;
        }).GetComponent<UIPopupController>();
        _lobby = Make<LobbyManager>("lobby", l => l.popupTemplate = template);
    }

    static GameObject Child(GameObject parent, string name, bool text = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        if (text) go.AddComponent<TextMeshProUGUI>();
        else go.AddComponent<Image>();
        return go;
    }

    static string Text(UIPopupController popup, string path) => popup.transform.Find(path).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void AModalPopupShowsItsContextUnderTheAnchorAndItsButtonsCallBack()
    {
        int ok = 0, cancel = 0;
        UIPopupController popup = _lobby.DisplayPopup(new PopupContext("quit title", "quit text", PopupContext.Mode.YesNo, true, null, () => ok++, () => cancel++));
        EngineHost.RunFrames(2);

        Assert.Equal("anchor", popup.transform.parent.name);
        Assert.Equal("<quit title>", Text(popup, "Title"));
        Assert.Equal("<quit text>", Text(popup, "Text"));
        Assert.Equal("yes", Text(popup, "Ok/Label"));
        Assert.Equal("no", Text(popup, "Cancel/Label"));
        Assert.False(_menu.enabled);
        Assert.Equal(0.05f, _faded.alpha);

        // The click runs only the cancel callback and destroys the popup, which Unity's overloaded
        // == then reports as null. The menu is enabled and unfaded again.
        Assert.True(EngineHost.Click("anchor/Popup(Clone)/Cancel"));
        EngineHost.Frame();
        Assert.Equal((0, 1), (ok, cancel));
        Assert.True(popup == null);
        Assert.True(_menu.enabled);
        Assert.Equal(1f, _faded.alpha);
    }

    [Fact]
    public void AnOkPopupHidesCancelAndMultiplayerErrorsAreExplained()
    {
        // skipLocalization leaves the text unwrapped. The empty title hides the title object.
        UIPopupController plain = _lobby.DisplayPopup(new PopupContext("", "raw text", PopupContext.Mode.OK) { skipLocalization = true });
        EngineHost.RunFrames(2);
        Assert.Equal("raw text", Text(plain, "Text"));
        Assert.False(plain.title.gameObject.activeSelf);
        Assert.False(plain.cancelButton.gameObject.activeSelf);
        Assert.Equal("ok", Text(plain, "Ok/Label"));
        Assert.True(_menu.enabled); // not modal: the menu stays usable
        Assert.True(EngineHost.Click("anchor/Popup(Clone)/Ok"));
        EngineHost.Frame();
        Assert.True(plain == null);

        // Error code 32765 maps to the room-full text key and the error title key. Unlike the OK
        // popup, this popup is modal.
        UIPopupController error = _lobby.DisplayMultiplayerErrorPopup(32765);
        EngineHost.RunFrames(2);
        Assert.Equal("<multiplayer room full>", Text(error, "Text"));
        Assert.Equal("<multiplayer error title>", Text(error, "Title"));
        Assert.False(_menu.enabled);

        // Without a template, DisplayTooltip returns null and logs an error naming the text.
        _lobby.popupTemplate = null;
        Assert.Null(_lobby.DisplayTooltip("tip"));
        Assert.Contains(EngineHost.Errors, e => e.Contains("No popup template for: tip"));
    }

    [Fact]
    public void EachOtherNameOfAModeShowsThatModesButtons()
    {
        // Each pair is a mode and whether it shows Cancel. Every mode shows "ok", and the ones
        // without Cancel leave its label empty.
        var modes = new[] { (PopupContext.Mode.Ok, false), (PopupContext.Mode.Okay, false), (PopupContext.Mode.okOnly, false), (PopupContext.Mode.AutoClose, false), (PopupContext.Mode.OkCancel, true), (PopupContext.Mode.Warning, true) };
        foreach ((PopupContext.Mode mode, bool cancel) in modes)
        {
            UIPopupController popup = _lobby.DisplayPopup(new PopupContext("title", "text", mode));
            Assert.Equal("ok", Text(popup, "Ok/Label"));
            Assert.Equal(cancel, popup.cancelButton.gameObject.activeSelf);
            Assert.Equal(cancel ? "cancel" : "", Text(popup, "Cancel/Label"));
        }
    }

    [Fact]
    public void MessagesToSelfAreQueuedOnceWhenDuplicatesAreRefused()
    {
        int heard = 0;
        _lobby.OnMessageReceived += () => heard++;
        _lobby.SendMessageToSelf("lap record");
        // With allowDuplicate false, a message already in the queue is refused: the listener is
        // not called and no copy is queued. The default allows duplicates, so the third call is
        // queued.
        _lobby.SendMessageToSelf("lap record", allowDuplicate: false);
        _lobby.SendMessageToSelf("lap record");
        Assert.Equal(2, heard);
        Assert.Equal(new[] { "lap record", "lap record" }, System.Array.ConvertAll(_lobby.Queue.ToArray(), m => m.content));
    }
}

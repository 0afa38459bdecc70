using System;
using System.Collections.Generic;
using Meltetor;
using Meltetor.UI.Interface;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using VRacer.UI.View;

/// <summary>
/// Shows the game's popups and tooltips, each a new instance of a serialized popup template set up
/// from a PopupContext (it places itself under the message anchor); queues the short messages that
/// UIMessageDisplay shows; and lets the room's master kick a player.
/// </summary>
public class LobbyManager : JMonoSingleton<LobbyManager>
{
    /// <summary>
    /// A queued message: the text shown, already localized.
    /// </summary>
    public class Message
    {
        public string content;
    }

    // Photon's error codes for a failed join or create.
    private const short GameIdAlreadyExists = 32766;
    private const short GameFull = 32765;
    private const short GameClosed = 32764;
    private const short GameDoesNotExist = 32758;

    [Tooltip("Popup with a title, a text and two buttons.")]
    public UIPopupController popupTemplate;
    [Tooltip("Popup with a RawImage showing the context's texture; the plain popup when unset.")]
    public UIPopupController popupWithImageTemplate;
    [Tooltip("Popup of the demo version (store offers); the plain popup when unset.")]
    public UIPopupController demoPopupTemplate;
    [Tooltip("Small non-modal text panel; the plain popup when unset.")]
    public UIPopupController tooltipTemplate;

    private readonly Queue<Message> _queue = new Queue<Message>();

    /// <summary>
    /// Raised after a message is queued; the listener empties the queue.
    /// </summary>
    public event Action OnMessageReceived;

    public Queue<Message> Queue
    {
        get { return _queue; }
    }

    /// <summary>
    /// Returns the new popup (null when there is no template); the caller may Dispose it.
    /// </summary>
    public UIPopupController DisplayPopup(PopupContext ctx)
    {
        return Display(popupTemplate, ctx);
    }

    public UIPopupController DisplayPopupWithImage(PopupContext ctx)
    {
        return Display(popupWithImageTemplate != null ? popupWithImageTemplate : popupTemplate, ctx);
    }

    public UIPopupController DisplayDemoPopup(PopupContext ctx)
    {
        return Display(demoPopupTemplate != null ? demoPopupTemplate : popupTemplate, ctx);
    }

    /// <summary>
    /// text is a localization key. One tooltip shows at a time: a new one replaces the last. The
    /// caller destroys the tooltip when it is no longer needed.
    /// </summary>
    public UIPopupController DisplayTooltip(string text)
    {
        if (_tooltip != null)
        {
            Destroy(_tooltip.gameObject);
        }
        _tooltip = Display(tooltipTemplate != null ? tooltipTemplate : popupTemplate, new PopupContext(string.Empty, text));
        return _tooltip;
    }

    private UIPopupController _tooltip;

    /// <summary>
    /// Tells the player why joining or creating a room failed.
    /// </summary>
    public UIPopupController DisplayMultiplayerErrorPopup(short errorCode)
    {
        JLogWarning("Multiplayer error " + errorCode);
        string text;
        switch (errorCode)
        {
            case GameFull:
                text = "multiplayer room full";
                break;
            case GameClosed:
                text = "multiplayer room closed";
                break;
            case GameDoesNotExist:
                text = "multiplayer room not found";
                break;
            case GameIdAlreadyExists:
                text = "multiplayer room exists";
                break;
            default:
                text = "multiplayer error";
                break;
        }
        return DisplayPopup(new PopupContext("multiplayer error title", text, PopupContext.Mode.OK, true));
    }

    /// <summary>
    /// Queues a message for this player only. With allowDuplicate false, a message equal to one
    /// still waiting in the queue is dropped.
    /// </summary>
    public void SendMessageToSelf(string content, bool allowDuplicate = true)
    {
        if (!allowDuplicate)
        {
            foreach (Message pending in _queue)
            {
                if (pending.content == content)
                {
                    return;
                }
            }
        }
        _queue.Enqueue(new Message { content = content });
        OnMessageReceived?.Invoke();
    }

    /// <summary>
    /// Only the room's master can kick; the kicked player leaves the room on its side (see
    /// IPhotonRoomManager.KickedFromRoom).
    /// </summary>
    public void Kick(Player player)
    {
        if (player == null || !PhotonNetwork.IsMasterClient)
        {
            return;
        }
        PhotonView view = GetComponent<PhotonView>();
        if (view == null)
        {
            JLogError("No PhotonView to kick " + player.NickName);
            return;
        }
        JLog("Kick " + player.NickName);
        view.RPC(nameof(KickedByMaster), RpcTarget.Others, player.ActorNumber);
    }

    /// <summary>
    /// Every other client hears the kick; the one kicked leaves.
    /// </summary>
    [PunRPC]
    private void KickedByMaster(int actorNumber, PhotonMessageInfo info)
    {
        // Only the master may kick.
        if (info.Sender == null || !info.Sender.IsMasterClient || PhotonNetwork.LocalPlayer == null || PhotonNetwork.LocalPlayer.ActorNumber != actorNumber)
        {
            return;
        }
        if (JServices.Exists<IPhotonRoomManager>())
        {
            JServices.Get<IPhotonRoomManager>().KickedFromRoom();
        }
    }

    private UIPopupController Display(UIPopupController template, PopupContext ctx)
    {
        if (template == null)
        {
            JLogError("No popup template for: " + ctx.text);
            return null;
        }
        UIPopupController popup = Instantiate(template);
        // Active first, so Init finds the button labels; Start, which reads the context, runs later.
        popup.gameObject.SetActive(true);
        popup.Init(ctx);
        return popup;
    }
}

/*
 * Posts short notices to Discord webhooks as JSON with a single embed. Each notify method picks a
 * channel. DoSend then finds that channel's link among the inspector-set mappings, serializes the
 * message and POSTs it from a coroutine, so callers neither wait for nor see the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class Discord : JMonoSingleton<Discord>
{
    public List<Mapping> channels;

    public enum Channel
    {
        CustomTracks,
        Weekly
    }

    [Serializable]
    public class Mapping
    {
        public Channel channel;
        public string link;
    }

    /// <summary>
    /// Default embed description, used only by the Test context-menu action; it is sent as plain
    /// text.
    /// </summary>
    public string message = "[{\"title\": \"Hello!\",\"description\": \"Hi! :grinning:\"}]";
    public string title;

    public void NotifyPublishTrack(string trackname, bool updating)
    {
        // Double asterisks render as bold in Discord, so the player name and track name appear
        // bold.
        var message = "**" + Globals.Profile.name + "** " + (updating ? "updated" : "published a new") + " track: **" + trackname + "**";

        Send(Channel.CustomTracks, "Custom track news", message);
    }

    public void NotifyWeekly(string title, string data)
    {
        Send(Channel.Weekly, title, data);
    }

    [ContextMenu("TEst")]
    void Test()
    {
        StartCoroutine(DoSend(Channel.CustomTracks, title, message));
    }

    [Serializable]
    public class DiscordEmbed
    {
        public string title;
        [TextArea]
        public string description;
    }

    [Serializable]
    public class DiscordMessage
    {
        public List<DiscordEmbed> embeds = new List<DiscordEmbed>();
    }

    void Send(Channel channel, string title, string message)
    {
        StartCoroutine(DoSend(channel, title, message));
    }

    IEnumerator DoSend(Channel channel, string t, string msg)
    {
        DiscordMessage discordMessage = new DiscordMessage();
        discordMessage.embeds.Add(new DiscordEmbed()
        {
            title = t,
            description = msg
        });

        string link = null;
        // There is no break, so if several mappings share a channel the last one's link is used.
        foreach (var v in channels)
        {
            if (v.channel == channel)
            {
                link = v.link;
            }
        }

        var json = JsonConvert.SerializeObject(discordMessage, Formatting.Indented);
        Debug.Log("json: "+json);
        var bytes = System.Text.Encoding.UTF8.GetBytes(json);

        // UnityWebRequest.Put attaches the raw byte body; the method is then switched to POST.
        var request = UnityWebRequest.Put(link, bytes);

        request.method = "POST";
        request.SetRequestHeader("accept", "application/json; charset=UTF-8");
        request.SetRequestHeader("content-type", "application/json; charset=UTF-8");
        yield return request.SendWebRequest();
        Debug.Log(request.downloadHandler.text);
    }
}

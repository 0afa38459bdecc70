/*
 * Tests OldStateManager and its listeners. States are pushed from the initial list, where the
 * "Menu" entry is reported as "menu". A listener bound to a state gets enter and exit calls for
 * that state and for its child states, and Recorder writes each call to its log. The manager
 * enters its first state at the end of the first frame, so each test runs a frame before pushing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class OldStateManagerTests : GameTest
{
    class Recorder : OldStateListener
    {
        public readonly List<string> log = new List<string>();
        /// <summary>
        /// Lets a test push a state from inside an enter notification.
        /// </summary>
        public Action<string> onEnter;

        public override void OnEnterState(string id)
        {
            log.Add("enter " + id);
            if (onEnter != null) onEnter(id);
        }

        public override void OnExitState(string id) { log.Add("exit " + id); }

        public override void OnEnterChildState(string id, string child) { log.Add("enter " + id + "/" + child); }

        public override void OnExitChildState(string id, string child) { log.Add("exit " + id + "/" + child); }
    }

    readonly OldStateManager _states;

    public OldStateManagerTests()
    {
        // menu.options makes options a child of menu, as the "menu/options" log entries show.
        _states = Make<OldStateManager>("states", m => m.initialStates = new[] { "Menu", "menu.options", "game" });
    }

    [Fact]
    public void ListenersFollowTheStatesTheyListenTo()
    {
        Recorder menu = Make<Recorder>("menu listener", l => l.state = "menu");
        EngineHost.Frame(); // the first state is entered at the end of the first frame

        // Pushing options enters menu's child. Pushing game then exits that child, then menu
        // itself.
        _states.PushState("options");
        _states.PushState("game");

        Assert.Equal("game", _states.CurrentStateFullId);
        Assert.Equal(new[] { "enter menu", "enter menu/options", "exit menu/options", "exit menu" }, menu.log);
    }

    [Fact]
    public void APushFromAListenerWaitsForTheCurrentPushToEnd()
    {
        // The pusher pushes menu from inside game's enter. The log shows that push waits until the
        // enter calls for game are done. Skip(5) drops the five entries logged before this push.
        Recorder pusher = Make<Recorder>("pusher", l => l.onEnter = id => { if (id == "game") _states.PushState("menu"); });
        Recorder all = Make<Recorder>("all");
        EngineHost.Frame();

        _states.PushState("game");

        Assert.Equal("menu", _states.CurrentStateFullId);
        Assert.Equal(new[] { "enter game", "exit game", "exit root/game", "enter root/menu", "enter menu" }, all.log.Skip(5));
    }

    [Fact]
    public void PopAndSilentPushesDoNotEnter()
    {
        Recorder all = Make<Recorder>("all");
        EngineHost.Frame();
        // A silent push logs no enter, and popping exits options without entering menu again.
        // Lobby is not among the known states, so pushing it changes nothing.
        _states.PushStateSilently("options");
        _states.PopState();
        _states.PushState("lobby");

        Assert.Equal(new[] { "enter root/menu", "enter menu", "exit menu.options", "exit menu/options" }, all.log);
        Assert.Equal("menu", _states.CurrentStateFullId);
    }

    [Fact]
    public void TheThirtiethNotificationOfAFrameIsDropped()
    {
        Recorder all = Make<Recorder>("all");
        EngineHost.RunFrames(2);
        for (int frame = 0; frame < 2; frame++)
        {
            all.log.Clear();
            // six guarded calls a round: push, enter, then push, exit, exit, enter
            for (int i = 0; i < 8; i++)
            {
                _states.PushState("options");
                _states.PushState("menu");
            }
            // Eight rounds make 48 guarded calls. The fifth round's enter menu is call 30 and the
            // only one dropped, so 7 of 8 are logged.
            Assert.Equal(7, all.log.Count(l => l == "enter menu"));
            // The second pass shows the count starts again in a new frame.
            EngineHost.Frame();
        }
    }
}

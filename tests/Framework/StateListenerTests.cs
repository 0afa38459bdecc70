/*
 * Tests components that follow a StateMachine's current state. StateListener toggles a list of
 * objects, and StateListenerActivator switches its StateActivated panels. Both use
 * ListeningToStates patterns, whose names are matched by a search mode. Each test builds the "ui"
 * machine through the StateMachineTests helpers, with states nesting as main.menu.settings beside
 * options, and registers it with a manager before pushing.
 */
using System;
using System.Collections.Generic;
using Meltetor.StateMachines;
using UnityEngine;
using Xunit;

public class StateListenerTests : GameTest
{
    readonly StateMachine _ui;

    public StateListenerTests()
    {
        _ui = StateMachineTests.Machine("ui", "main.menu.settings", "options");
    }

    /// <summary>
    /// The states text may list several comma-separated names.
    /// </summary>
    static ListeningToStates Pattern(string states, StateSearchPattern search)
    {
        return new ListeningToStates { states = states, searchPattern = search };
    }

    static StateActivated Panel(Transform parent, string name, ListeningToStates pattern)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        StateActivated panel = go.AddComponent<StateActivated>();
        panel.statePattern = pattern;
        return panel;
    }

    [Fact]
    public void AStateListenerShowsItsObjectsOnlyInItsStates()
    {
        StateMachineTests.Manager(_ui);
        GameObject panel = new GameObject("panel");
        Make<StateListener>("listener", l =>
        {
            l.stateMachine = "ui";
            // StateAndChildren on menu matches settings, its child, but not options.
            l.statePattern = Pattern("menu", StateSearchPattern.StateAndChildren);
            l.objectsToActivate = new List<GameObject> { panel };
        });
        Assert.False(panel.activeSelf);

        _ui.PushState("settings");
        Assert.True(panel.activeSelf);
        _ui.PushState("options");
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void AnActivatorSwitchesItsPanelsByStateWaitingForDisposeHandlers()
    {
        StateMachineTests.Manager(_ui);
        StateActivated menu = null, late = null;
        EngineHost.Build(() =>
        {
            Transform root = new GameObject("activator").AddComponent<StateListenerActivator>().transform;
            menu = Panel(root, "menu", Pattern("menu", StateSearchPattern.StateAndChildren));
            // The exclude pattern hides the menu panel in settings even though settings is a child
            // of menu.
            menu.excludePattern = Pattern("settings", StateSearchPattern.OnlyThisState);
            late = Panel(root, "late", Pattern("options", StateSearchPattern.OnlyThisState));
            // This panel shows only after a frame has run, not at the push.
            late.activateOnLateUpdate = true;
        });
        Assert.False(menu.gameObject.activeSelf);

        _ui.PushState("menu");
        Assert.True(menu.gameObject.activeSelf);

        Action closed = null;
        // The handler receives a callback, and the panel stays active until that callback is
        // called.
        menu.OnDispose += done => closed = done;
        _ui.PushState("settings");
        Assert.True(menu.gameObject.activeSelf); // until the exit animation calls back
        closed();
        Assert.False(menu.gameObject.activeSelf);

        _ui.PushState("options");
        Assert.False(late.gameObject.activeSelf);
        EngineHost.Frame();
        Assert.True(late.gameObject.activeSelf);
    }

    [Fact]
    public void PatternsMatchStatesByTheirSearchMode()
    {
        StateMachineTests.Manager(_ui);
        _ui.PushState("settings");
        SingleState settings = _ui.CurrentState;

        // With main.menu.settings current, these patterns match as follows. All matches any listed
        // name, with case ignored. OnlyThisState needs the state itself, by a full id or the name
        // all. StateAndChildren matches an ancestor. DirectChildrenAndDown matches only states
        // below the named one, so not settings itself. DirectChildrenOnly matches only the named
        // state's direct children, so menu matches but main does not. AllButThisState matches
        // everything except the named state.
        Assert.True(Pattern("x, Menu.Settings", StateSearchPattern.All).IsValid(settings));
        Assert.False(Pattern("menu", StateSearchPattern.OnlyThisState).IsValid(settings));
        Assert.True(Pattern("main.menu.settings", StateSearchPattern.OnlyThisState).IsValid(settings));
        Assert.True(Pattern("main", StateSearchPattern.StateAndChildren).IsValid(settings));
        Assert.False(Pattern("settings", StateSearchPattern.DirectChildrenAndDown).IsValid(settings));
        Assert.True(Pattern("main", StateSearchPattern.DirectChildrenAndDown).IsValid(settings));
        Assert.False(Pattern("main", StateSearchPattern.DirectChildrenOnly).IsValid(settings));
        Assert.True(Pattern("menu", StateSearchPattern.DirectChildrenOnly).IsValid(settings));
        Assert.False(Pattern("settings", StateSearchPattern.AllButThisState).IsValid(settings));
        Assert.True(Pattern("menu", StateSearchPattern.AllButThisState).IsValid(settings));
        Assert.True(Pattern("all", StateSearchPattern.OnlyThisState).IsValid(settings));

        // Every name in the first list exists. The unknown name lobby makes the second false.
        Assert.True(Pattern("menu.settings, options", StateSearchPattern.All).CheckStateExistence(_ui));
        Assert.False(Pattern("menu, lobby", StateSearchPattern.All).CheckStateExistence(_ui));
    }

    [Fact]
    public void TheEndOfAFullIdNamesAStateInEveryMode()
    {
        StateMachineTests.Manager(_ui);
        _ui.PushState("settings");

        // The trailing part of a full id, menu.settings, is enough to name settings, both alone
        // and with its children.
        Assert.True(Pattern("menu.settings", StateSearchPattern.OnlyThisState).IsValid(_ui.CurrentState));
        Assert.True(Pattern("menu.settings", StateSearchPattern.StateAndChildren).IsValid(_ui.CurrentState));
    }
}

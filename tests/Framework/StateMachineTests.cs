/*
 * Drives a state machine asset through a StateManager and checks which states are entered, the
 * back stack, pinning, scene cross-fades and the guard against runaway pushes. Each test builds
 * its machine with Machine, registers it with Manager, then calls push and pop methods and reads
 * CurrentStateFullId, RequestedState, PinnedState or a Recorder's log. xUnit makes a new class
 * instance for every Fact, so the constructor gives each test a fresh _ui machine and no state
 * carries over from another test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meltetor.StateMachines;
using UnityEngine;
using Xunit;

public class StateMachineTests : GameTest
{
    /// <summary>
    /// Logs the full id of every entered state in order, so a test can compare the whole path a
    /// single push walked through.
    /// </summary>
    public class Recorder : IStateListener
    {
        public readonly List<string> seen = new List<string>();

        public void OnEnterState(SingleState state) { seen.Add(state.FullId); }
    }

    /// <summary>A state machine asset as the editor saves it (the stand-in's CreateInstance leaves its list null).</summary>
    public static StateMachine Machine(string id, params string[] states)
    {
        StateMachine sm = ScriptableObject.CreateInstance<StateMachine>();
        sm.id = id;
        // The dotted ids form a tree, so "main.menu.settings" also yields the states main and
        // main.menu, which the tests push and expect to enter.
        sm.initialStates = states;
        // Starts empty so that no state belongs to a scene; the cross-fade test replaces this
        // list.
        sm.sceneStates = new List<string>();
        return sm;
    }

    public static StateManager Manager(params StateMachine[] machines)
    {
        // The lambda gives the new manager its machines; the tests expect the first child state to
        // be entered as soon as this returns.
        return Make<StateManager>("states", m => m.initialStateMachines = machines.ToList());
    }

    readonly StateMachine _ui;

    public StateMachineTests()
    {
        // Tree: main with children menu (holding settings) and game (holding pause), plus a
        // top-level options state.
        _ui = Machine("ui", "main.menu.settings", "main.game.pause", "options");
    }

    [Fact]
    public void StatesArePushedAndPoppedAndListenersAreTold()
    {
        StateManager manager = Manager(_ui);
        Recorder listener = new Recorder();
        manager.AddListener("ui", listener);
        Assert.Equal(new[] { "main" }, listener.seen); // the first child is entered on start

        // "Menu" differs in case from the stored id "main.menu" and still resolves, so a short
        // name is matched without regard to case.
        _ui.PushState("Menu");
        _ui.PushState("pause"); // found in another branch: climbs to main, then goes down
        // Trace: main on start, then main.menu, then the climb back up to main, followed by
        // main.game and main.game.pause.
        Assert.Equal(new[] { "main", "main.menu", "main", "main.game", "main.game.pause" }, listener.seen);

        _ui.PopState();
        Assert.Equal("main.menu", _ui.CurrentStateFullId);
        // Popping enters main.menu again, so the listener is told about states that are returned
        // to as well.
        Assert.Equal("main.menu", listener.seen.Last());
    }

    [Fact]
    public void PushingTheCurrentStateAgainIsSkipped()
    {
        Manager(_ui);
        _ui.PushState("menu");
        Recorder listener = new Recorder();
        _ui.AddListener(listener);

        _ui.PushState("MENU");

        // RequestedState keeps the name exactly as passed, but because main.menu is already
        // current nothing is entered.
        Assert.Equal("MENU", _ui.RequestedState);
        Assert.Empty(listener.seen);
        _ui.PopState(); // nothing was put on the back stack
        // Only the earlier push of menu from main is on the back stack, so the pop lands on main.
        Assert.Equal("main", _ui.CurrentStateFullId);
    }

    [Fact]
    public void SiblingMovesAreNotOnTheBackStackButSetNextStateIsEvenWithoutANextOne()
    {
        StateMachine sm = Machine("ui", "main.a", "main.b", "main.c");
        Manager(sm);
        sm.PushFirstChildState();

        // The first child is main.a, so this moves to main.b and puts main.a on the back stack.
        sm.SetNextState();
        Assert.Equal("main.b", sm.CurrentStateFullId);
        sm.PushNextSiblingState();
        Assert.Equal("main.c", sm.CurrentStateFullId);
        // There is no sibling after main.c, so RequestedState becomes null, yet main.c is still
        // pushed onto the back stack.
        sm.SetNextState();
        Assert.Null(sm.RequestedState);
        sm.PushPreviousSiblingState();
        Assert.Equal("main.b", sm.CurrentStateFullId);

        // Back stack after the moves: main, main.a, main.c; the two sibling pushes added nothing,
        // so the pops return main.c and then main.a.
        sm.PopState();
        Assert.Equal("main.c", sm.CurrentStateFullId);
        sm.PopState();
        Assert.Equal("main.a", sm.CurrentStateFullId);
    }

    [Fact]
    public void PinnedStatesComeBackWithTheirBackStack()
    {
        Manager(_ui);
        _ui.PushState("menu");
        _ui.PinAndPushState("options");
        _ui.PushState("main.game");
        Assert.Equal("(1) main.menu", _ui.PinnedState);

        // Returns to the pinned state, restores the back stack saved with it and clears the pin.
        _ui.PushPinnedState();

        Assert.Equal("main.menu", _ui.CurrentStateFullId);
        Assert.Equal("", _ui.PinnedState);
        _ui.PopState(); // the back stack is the one from before the pin
        Assert.Equal("main", _ui.CurrentStateFullId);
    }

    [Fact]
    public void TheParentOfATopStateIsThePinnedState()
    {
        Manager(_ui);
        _ui.PushState("menu");

        _ui.PushParentState();
        Assert.Equal("main", _ui.CurrentStateFullId);

        // main is top-level and nothing is pinned, so the push logs an error and the current state
        // does not change.
        _ui.PushParentState();
        Assert.Equal("main", _ui.CurrentStateFullId);
        Assert.Contains(EngineHost.Errors, e => e.Contains("No pinned state on ui"));

        _ui.PushState("menu");
        _ui.PinAndPushState("options");
        // options is top-level, so its parent resolves to the pinned main.menu.
        _ui.PushParentState();
        Assert.Equal("main.menu", _ui.CurrentStateFullId);
    }

    [Fact]
    public void AStateInAnotherSceneWaitsForTheCrossFade()
    {
        StateMachine sm = Machine("ui", "main.menu", "race.grid");
        // Marks main and race as scene states, so moving from main into race needs a scene change.
        sm.sceneStates = new List<string> { "main", "race" };
        StateManager manager = Manager(sm);
        Action finish = null;
        // The handler keeps the completion callback instead of calling it, which lets the test
        // inspect the machine in the middle of the fade.
        manager.OnCrossFade = done => finish = done;

        sm.PushState("race.grid");

        // Until the fade finishes, the current state stays main while CurrentScene already names
        // the target scene.
        Assert.Equal("main", sm.CurrentStateFullId);
        Assert.Equal("race", sm.CurrentScene);
        finish();
        Assert.Equal("race.grid", sm.CurrentStateFullId);
    }

    [Fact]
    public void AHundredPushStepsInOneFrameStopTheMachine()
    {
        Manager(_ui);
        for (int frame = 0; frame < 3; frame++)
        {
            // Each push alternates between options and main.menu, which crosses branches and
            // counts several steps; 30 pushes per frame across three frames never throw, so the
            // count restarts with each frame.
            for (int i = 0; i < 30; i++) _ui.PushState(i % 2 == 0 ? "options" : "menu");
            EngineHost.Frame();
        }

        Exception loop = Record.Exception(() =>
        {
            for (int i = 0; i < 40; i++) _ui.PushState(i % 2 == 0 ? "options" : "menu");
        });

        // Forty such pushes in one frame go past the limit, so the push throws and the same
        // message is also logged as an error.
        Assert.Equal("StateMachine Infinite Loop", loop?.Message);
        Assert.Contains(EngineHost.Errors, e => e.StartsWith("StateMachine Infinite Loop"));
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

namespace VRacerStart
{
    /// <summary>
    /// The start: plays the engine's part. It boots the game (Boot.Start), then reads the player's
    /// input from standard input, one event a line, and runs the frame loop as the events ask.
    /// Debug.Log lines (state machine changes among them) go to standard output.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed for --help, after an unknown option, and after every input line that is not
        /// understood.
        /// </summary>
        private const string Usage =
            "usage: dotnet run --project start [-- --data DIR] [--vr] [--target T] [--node N]\n" +
            "  --data DIR   the persistent data folder (default ~/.vracer)\n" +
            "  --vr         run as in VR: a headset and two controllers are present\n" +
            "  --target T   the build's server type (e.g. QuestPC: the PC build with its second screen)\n" +
            "  --node N     an online server type's node server: cloudcode (default) or socketio\n" +
            "input, one event a line:\n" +
            "  frames N     run N frames (1/60 s each)\n" +
            "  seconds S    run S seconds of game time\n" +
            "  key K        press and release the key K (a KeyCode name, e.g. Escape, A, Alpha1)\n" +
            "  press B      press and release the VR button B (a VRInput.Button name, e.g. One, Start)\n" +
            "  down X       hold down X: a key, a VR button, or mouse (the left mouse button)\n" +
            "  up X         let go X\n" +
            "  mouse X Y    put the pointer at X, Y: fractions of the screen from its lower left corner\n" +
            "  click PATH   click the active UI object at PATH (the full path, or its unique end)\n" +
            "  slide PATH V drag the slider at PATH to the value V\n" +
            "  type TEXT    type TEXT in the selected text field, then the return key\n" +
            "  language L   the player's language (the profile's, as the platform sets it), e.g. french\n" +
            "  focus off|on the game's window loses / gets back the focus\n" +
            "  sound        print what FMOD holds: the buses' volumes, the events playing\n" +
            "  spray X Y    aim the livery editor's spray gun at screen point X Y (pixels) and pull its trigger\n" +
            "  screen       print what is on screen: the texts and controls of the active canvases\n" +
            "  head X Y Z   (VR) the headset's position: metres from where it was centred, x right, y up, z forward\n" +
            "  hand L|R X Y Z [ROLL]  (VR) a controller's position, and its roll in degrees\n" +
            "  stick L|R X Y  (VR) a controller's thumbstick, -1..1\n" +
            "  axis NAME V  a gamepad axis (Horizontal, Vertical, HorizontalRight, VerticalRight, Axis3), -1..1\n" +
            "  gizmos       print the track editor's gizmos: kind, segment, screen position (as mouse takes it)\n" +
            "  quit         quit (also at the end of input)";

        public static int Main(string[] args)
        {
            string data = Boot.DefaultDataPath;
            bool vr = false;
            ServerType? target = null;
            bool socketIO = false;
            // An option that takes a value consumes the next argument only when that value is
            // valid. Otherwise it falls to the unknown-option branch and exits with 2, so
            // "--target Foo" prints "unknown option: --target".
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else if (args[i] == "--vr")
                {
                    vr = true;
                }
                else if (args[i] == "--target" && i + 1 < args.Length && Enum.TryParse(args[i + 1], true, out ServerType type))
                {
                    target = type;
                    i++;
                }
                else if (args[i] == "--node" && i + 1 < args.Length && (args[i + 1] == "cloudcode" || args[i + 1] == "socketio"))
                {
                    // Only these two node values are accepted; cloudcode leaves socketIO false.
                    socketIO = args[++i] == "socketio";
                }
                else if (args[i] == "--help" || args[i] == "-h")
                {
                    Console.WriteLine(Usage);
                    return 0;
                }
                else
                {
                    Console.Error.WriteLine("unknown option: " + args[i]);
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            Console.WriteLine("Persistent data: " + Path.GetFullPath(data));
            Boot.Start(data, vr, target, socketIO);
            // the socket.io server's stand-in, on this machine at the build settings' port
            SocketIOStandIn server = null;
            try
            {
                server = socketIO ? new SocketIOStandIn(Globals.Settings.socketIOPort, Application.persistentDataPath) : null;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                Console.WriteLine("The socket.io stand-in is not running: " + e.Message);
            }

            string line;
            // QuitRequested is checked after each read, so a quit the game asks for during one
            // event's frames ends the loop before the next line runs.
            while ((line = Console.In.ReadLine()) != null && !EngineHost.QuitRequested)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (!Run(line))
                {
                    break;
                }
            }
            EngineHost.Quit();
            server?.Dispose();
            Console.WriteLine("Quit (" + EngineHost.Errors.Count + " errors logged)");
            return 0;
        }

        /// <summary>Runs one input event; false on quit.</summary>
        public static bool Run(string line)
        {
            // The command is everything before the first space and the argument is the trimmed
            // rest. For "slide Options/Music Volume 0.25", the command is "slide" and the argument
            // is "Options/Music Volume 0.25".
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            // Echoing each event puts it in the output just before the log lines it causes.
            Console.WriteLine("> " + line);
            switch (command)
            {
                case "frames":
                    {
                        int n;
                        // InvariantCulture makes "0.5" parse the same on any system locale.
                        // Negative counts are refused as not understood.
                        if (!int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) || n < 0)
                        {
                            return Bad(line);
                        }
                        Frames(n);
                        return true;
                    }
                case "seconds":
                    {
                        float s;
                        if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out s) || s < 0)
                        {
                            return Bad(line);
                        }
                        Seconds(s);
                        return true;
                    }
                case "key":
                    {
                        KeyCode key;
                        if (!Enum.TryParse(arg, true, out key))
                        {
                            return Bad(line);
                        }
                        EngineHost.TapKey(key);
                        // Two frames follow the tap so the game's update sees it before the next
                        // event is read.
                        Frames(2);
                        return true;
                    }
                case "press":
                    {
                        VRInput.Button button;
                        if (!Enum.TryParse(arg, true, out button))
                        {
                            return Bad(line);
                        }
                        Scenes.PressVRButton(button);
                        Frames(2);
                        return true;
                    }
                case "down":
                case "up":
                    {
                        bool down = command == "down";
                        KeyCode key;
                        VRInput.Button button;
                        // "mouse" is tried first, then KeyCode names, then VR button names, so a
                        // name valid as both a key and a button goes to the key.
                        if (arg == "mouse")
                        {
                            EngineHost.SetKey(KeyCode.Mouse0, down);
                        }
                        else if (Enum.TryParse(arg, true, out key))
                        {
                            EngineHost.SetKey(key, down);
                        }
                        else if (Enum.TryParse(arg, true, out button))
                        {
                            Scenes.SetVRButton(button, down);
                        }
                        else
                        {
                            return Bad(line);
                        }
                        Frames(1);
                        return true;
                    }
                case "mouse":
                    {
                        // The two numbers are fractions of the screen. On a 1920×1080 screen,
                        // "mouse 0.5 0.5" puts the pointer at pixel (960, 540). No frame runs, so
                        // the move takes effect with the next event that runs frames.
                        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        float x, y;
                        if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        {
                            return Bad(line);
                        }
                        EngineHost.SetMousePosition(new Vector3(x * UnityEngine.Screen.width, y * UnityEngine.Screen.height, 0f));
                        return true;
                    }
                case "click":
                    // A frame runs even when nothing was clicked, so every click line advances the
                    // game the same amount.
                    if (!EngineHost.ClickInFrame(arg))
                    {
                        Console.WriteLine("nothing to click at " + arg);
                    }
                    Frames(1);
                    return true;
                case "slide":
                    {
                        // The value is taken after the last space, so a path may itself contain
                        // spaces.
                        int last = arg.LastIndexOf(' ');
                        float value;
                        if (last < 0 || !float.TryParse(arg.Substring(last + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            return Bad(line);
                        }
                        if (!EngineHost.Slide(arg.Substring(0, last).Trim(), value))
                        {
                            Console.WriteLine("no slider at " + arg.Substring(0, last).Trim());
                        }
                        Frames(1);
                        return true;
                    }
                case "type":
                    // the selected text field takes it, and the return key ends the edit
                    EngineHost.Type(arg + "\n");
                    Frames(2);
                    return true;
                case "language":
                    if (arg.Length == 0)
                    {
                        return Bad(line);
                    }
                    // a second for the profile to be written, as a player reads the menu
                    Scenes.ChooseLanguage(arg);
                    Seconds(1);
                    return true;
                case "focus":
                    if (arg != "on" && arg != "off")
                    {
                        return Bad(line);
                    }
                    // Only "on" and "off" are accepted; one frame lets the game react to the
                    // change.
                    EngineHost.Focused = arg == "on";
                    Frames(1);
                    return true;
                case "sound":
                    // Prints without running a frame, so reading the sound state does not advance
                    // the game.
                    Console.Write("--- sound ---\n" + EngineHost.Sound() + "---\n");
                    return true;
                case "spray":
                    {
                        // outside VR the spray gun's pointer follows the mouse; its trigger is a VR
                        // controller's, which the host pulls here
                        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        float x, y;
                        if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        {
                            return Bad(line);
                        }
                        // Unlike "mouse", these are pixel coordinates. The two frames let the
                        // spray gun's pointer follow the new mouse position before the trigger.
                        EngineHost.SetMousePosition(new Vector2(x, y));
                        Frames(2);
                        if (!Livery.DecalEditorController.Exists)
                        {
                            Console.WriteLine("no spray gun: the livery editor is not open");
                            return true;
                        }
                        // Reached only while the livery editor is open; two more frames let the
                        // spray's result show.
                        Livery.DecalEditorController.Instance.DoAction();
                        Frames(2);
                        return true;
                    }
                case "screen":
                    Console.Write(Screen());
                    return true;
                case "gizmos":
                    Console.Write("--- gizmos ---\n" + Scenes.Gizmos() + "---\n");
                    return true;
                case "quit":
                    return false;
                default:
                    // Any other command is offered to Scenes.DeviceEvent. If it takes it, one
                    // frame runs; otherwise the line is reported as not understood.
                    if (Scenes.DeviceEvent(command, arg))
                    {
                        Frames(1);
                        return true;
                    }
                    return Bad(line);
            }
        }

        /// <summary>The ui state, then what the active canvases show.</summary>
        public static string Screen()
        {
            // Before the state manager exists, the state shows as "-".
            string state = StateManager.Exists ? StateManager.Instance.GetStateMachine("ui").CurrentStateFullId : "-";
            return "--- screen (ui state " + state + ") ---\n" + EngineHost.Screen() + "---\n";
        }

        /// <summary>
        /// Runs frames; a moment between them lets work on other threads (the game's job workers,
        /// file and network tasks) go on as it would while the engine renders.
        /// </summary>
        private static readonly FieldInfo JobRequests = typeof(JobManager).GetField("_requests", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo JobsRunning = typeof(JobManager).GetField("_jobsInProgressAsync", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Waits (a second at most) for the jobs the game's job workers hold, so that a job ends on
        /// the frame after it was asked for, as on an unloaded machine, whatever this one's load.
        /// </summary>
        private static void SettleJobs()
        {
            // With no JobManager there is nothing to wait for.
            JobManager jobs = JobManager.Instance;
            if (jobs == null)
            {
                return;
            }
            System.Collections.IList requests = (System.Collections.IList)JobRequests.GetValue(jobs);
            // A thousand passes with a 1 ms sleep each give the wait limit of about a second or
            // more. After that the frame runs even if jobs remain.
            for (int waited = 0; waited < 1000; waited++)
            {
                // the workers' order: the requests, then the count
                lock (requests)
                lock (JobManager.lockObject)
                {
                    // Both counts are read under both locks, so a job moving from the queue to the
                    // running count cannot be missed in between.
                    if (requests.Count == 0 && (int)JobsRunning.GetValue(jobs) == 0)
                    {
                        return;
                    }
                }
                Thread.Sleep(1);
            }
        }

        private static void Frames(int count)
        {
            // Stops early once the game requests quit, so the remaining frames of an event are
            // skipped.
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
            {
                SettleJobs();
                EngineHost.Frame();
                // A short sleep after the frame gives other threads time, as rendering would.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs frames until S seconds of game time have passed (at least one frame); while the
        /// game's time is stopped (time scale 0), as many frames as S seconds would take.
        /// </summary>
        private static void Seconds(float seconds)
        {
            float end = Time.time + seconds;
            // The frame cap used while time is stopped. For 1 second at a FrameTime of 1/60, the
            // quotient can come out slightly above 60; subtracting 1e-3 before rounding up keeps
            // it 60, not 61.
            int frames = Mathf.CeilToInt(seconds / EngineHost.FrameTime - 1e-3f);
            int guard = 0;
            // The do-while runs at least one frame, even for "seconds 0".
            do
            {
                Frames(1);
            }
            while (!EngineHost.QuitRequested && Time.time < end - 1e-4f && (Time.timeScale > 0f || ++guard < frames));
        }

        private static bool Bad(string line)
        {
            Console.WriteLine("not understood: " + line + "\n" + Usage);
            // Returns true so that a line that is not understood does not end the input loop.
            return true;
        }
    }
}

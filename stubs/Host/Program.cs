// Stand-in for the game engine's executable (not the engine): starts the game and hands typed input on.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using ScriptingSystem;

namespace Host
{
    public static class Program
    {
        // Frames run after each input line.
        const int FramesPerLine = 3;

        static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static double nextFrameTime;

        public static int Main(string[] args)
        {
            Thread reader = new Thread(ReadInput);
            reader.IsBackground = true;
            reader.Start();

            Assembly game = Assembly.Load("Game");
            Engine.Start(game, args);
            RunFrames(FramesPerLine);

            while (true)
            {
                if (Engine.RestartRequested)
                {
                    Engine.Shutdown();
                    Engine.Start(game, args);
                    RunFrames(FramesPerLine);
                    continue;
                }
                if (Engine.ShutdownRequested)
                {
                    break;
                }
                string line = NextLine();
                if (line == null || !Run(line.Trim()))
                {
                    break;
                }
                RunFrames(FramesPerLine);
            }
            Engine.Shutdown();
            return 0;
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Lines.Add(line);
            }
            Lines.CompleteAdding();
        }

        // The next typed line (null at the end of input). While a server listens or a client is
        // connected, frames go on in real time until it comes.
        static string NextLine()
        {
            string line;
            while (Engine.IsNetworked && !Engine.ShutdownRequested)
            {
                if (Lines.TryTake(out line))
                {
                    return line;
                }
                if (Lines.IsCompleted)
                {
                    return null;
                }
                RunFrames(1);
            }
            if (Engine.ShutdownRequested)
            {
                return "";
            }
            try
            {
                return Lines.Take();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        // Runs frames, one each fixed step of real time while networked.
        static void RunFrames(int count)
        {
            for (int i = 0; i < count && Engine.IsRunning && !Engine.ShutdownRequested; i++)
            {
                if (Engine.IsNetworked)
                {
                    nextFrameTime = Math.Max(nextFrameTime + Engine.FixedStep, Clock.Elapsed.TotalSeconds);
                    int wait = (int)((nextFrameTime - Clock.Elapsed.TotalSeconds) * 1000);
                    if (wait > 0)
                    {
                        Thread.Sleep(wait);
                    }
                }
                Engine.Frame();
            }
        }

        // The editor window's own input (with -editor): open MAP, select CLASS, tool [BAR/]TEXT (a toolbar
        // button), set NAME VALUE (the property grid), point X Y Z (the mouse over a world point).
        static void Editor(string line)
        {
            string[] words = line.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            string verb = words.Length > 0 ? words[0] : "";
            bool done = false;
            if (verb == "open")
            {
                done = Engine.LoadMap(arg, true) != null;
            }
            else if (verb == "select")
            {
                MEditor.UnSelectAll();
                done = MEditor.SelectActorOfClass(arg) != null;
            }
            else if (verb == "tool")
            {
                done = MEditor.ClickToolButton(arg);
            }
            else if (verb == "set")
            {
                string[] pair = arg.Split(new char[] { ' ' }, 2);
                done = pair.Length == 2 && MEditor.SetGridProperty(pair[0], pair[1]);
            }
            else if (verb == "point")
            {
                MVector screen = MEditor.Project(MVector.FromString(arg));
                MHelpers.HostSetMousePosition((int)screen.x, (int)screen.y);
                done = screen.z > 0 && screen.z < 1;
            }
            if (!done)
            {
                Console.WriteLine("editor " + line + ": not done");
            }
        }

        // One input line; false to stop.
        static bool Run(string line)
        {
            if (line.Length == 0)
            {
                return true;
            }
            string word = line;
            string rest = "";
            int space = line.IndexOf(' ');
            if (space > 0)
            {
                word = line.Substring(0, space);
                rest = line.Substring(space + 1).Trim();
            }
            switch (word)
            {
                case "quit":
                    return false;
                case "editor":
                    Editor(rest);
                    return true;
                case "wait":
                    int frames;
                    if (int.TryParse(rest, out frames))
                    {
                        RunFrames(frames);
                    }
                    else
                    {
                        Console.WriteLine("wait needs a number of frames");
                    }
                    return true;
                case "chat":
                    if (MGUIConsole.IsChatLineOn())
                    {
                        MGUIConsole.HostSubmitChat(rest, MGUIConsole.IsTeamChat());
                    }
                    else
                    {
                        MClient.Say(rest);
                    }
                    return true;
                case "press":
                    MInput.HostPress(rest);
                    return true;
                case "release":
                    MInput.HostRelease(rest);
                    return true;
                case "click":
                    string[] parts = rest.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                    {
                        Console.WriteLine("click needs a dialog and a control");
                        return true;
                    }
                    string error = MGUIDialog.HostClick(parts[0], parts[1].Trim());
                    if (error != null)
                    {
                        Console.WriteLine(error);
                    }
                    return true;
                case "set":
                    string[] values = rest.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length < 3)
                    {
                        Console.WriteLine("set needs a dialog, a control and a value");
                        return true;
                    }
                    string refused = MGUIDialog.HostSet(values[0], values[1], values[2].Trim());
                    if (refused != null)
                    {
                        Console.WriteLine(refused);
                    }
                    return true;
                default:
                    if (Engine.Core != null)
                    {
                        Engine.Core.ProcessLocalConsoleCommand(line);
                    }
                    return true;
            }
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): console, chat line, cursor and GUID pairs.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    public class MHistoryLine
    {
        public int Type;
        public int Team;
        public string Text = "";
        public uint Color;
    }

    /// <summary>
    /// The engine console and chat line. Nothing is drawn; history lines go to standard output.
    /// </summary>
    public static class MGUIConsole
    {
        private static readonly List<MHistoryLine> history = new List<MHistoryLine>();
        private static bool consoleOn;
        private static bool chatLineOn;
        private static bool teamChat;
        private static string waitingTeamChat;

        static MGUIConsole()
        {
            AllowConsoleToggling = true;
            EditingLine = "";
        }

        public static bool AllowConsoleToggling { get; set; }
        public static bool DrawChatLines { get; set; }
        public static int RecentLines { get; set; }
        public static float FadeLineOpacityFactor { get; set; }
        public static int CursorPosition { get; set; }
        public static string EditingLine { get; set; }

        public static void Show()
        {
            consoleOn = true;
        }

        public static void Hide()
        {
            consoleOn = false;
        }

        public static bool IsConsoleOn()
        {
            return consoleOn;
        }

        public static bool IsChatLineOn()
        {
            return chatLineOn;
        }

        public static bool IsTeamChat()
        {
            return teamChat;
        }

        public static bool IsTeamChatWaiting()
        {
            return waitingTeamChat != null;
        }

        public static string GetWaitingTeamChat()
        {
            return waitingTeamChat ?? "";
        }

        public static void ClearWaitingTeamChat()
        {
            waitingTeamChat = null;
        }

        public static List<MHistoryLine> GetChatHistory()
        {
            return history;
        }

        /// <summary>
        /// Adds a line to the history (shown as a recent line) and prints it.
        /// </summary>
        public static void AddHistoryLine(int type, int team, string text, uint color)
        {
            MHistoryLine line = new MHistoryLine();
            line.Type = type;
            line.Team = team;
            line.Text = text ?? "";
            line.Color = color;
            history.Add(line);
            RecentLines = Math.Min(RecentLines + 1, history.Count);
            Console.WriteLine(type == 3 ? "(Team) " + line.Text : line.Text);
        }

        /// <summary>
        /// An engine console command, echoed; stopphysx and startphysx stop and restart the physics
        /// simulation, the stand-in carries out no other.
        /// </summary>
        public static void ExecuteCommand(string command)
        {
            Console.WriteLine("> " + command);
            if (command == "stopphysx" || command == "startphysx")
            {
                MNxPhysics.SimulationStopped = command == "stopphysx";
            }
        }

        /// <summary>
        /// Submits a typed chat line as the engine does: a team line waits for the game to send it
        /// (IsTeamChatWaiting), any other line is said through MClient.Say. Closes the chat line.
        /// </summary>
        public static void HostSubmitChat(string text, bool team)
        {
            chatLineOn = false;
            EditingLine = "";
            CursorPosition = 0;
            if (team)
            {
                waitingTeamChat = text ?? "";
            }
            else
            {
                MClient.Say(text ?? "");
            }
        }

        /// <summary>
        /// Forgets history, chat state and console state (for a fresh start in one process).
        /// </summary>
        public static void HostReset()
        {
            ClearHistory();
            consoleOn = false;
            CloseChatLine();
            waitingTeamChat = null;
        }

        internal static void OpenChatLine(bool team)
        {
            chatLineOn = true;
            teamChat = team;
            EditingLine = "";
            CursorPosition = 0;
        }

        internal static void CloseChatLine()
        {
            chatLineOn = false;
            teamChat = false;
        }

        internal static void ClearHistory()
        {
            history.Clear();
            RecentLines = 0;
            FadeLineOpacityFactor = 0;
        }
    }

    /// <summary>
    /// One actor GUID changed by the editor: Data1-3 numbers and Data4 text.
    /// </summary>
    public class MGUIDPair
    {
        public class MGuidData
        {
            public int Data1;
            public int Data2;
            public int Data3;
            public string Data4 = "";
        }

        public MGuidData Old = new MGuidData();
        public MGuidData New = new MGuidData();
    }

    // Engine helper calls that belong to the console, chat line, GUI focus and cursor.
    public static partial class MHelpers
    {
        private static bool cursorVisible;
        private static int mouseX;
        private static int mouseY;

        public static bool CursorVisible
        {
            get { return cursorVisible; }
        }

        public static bool CursorDrawn { get; private set; }

        public static void SetCursorVisible(bool visible)
        {
            cursorVisible = visible;
        }

        public static void SetCursorDrawn(bool drawn)
        {
            CursorDrawn = drawn;
        }

        public static void GetMousePosition(ref int x, ref int y)
        {
            x = mouseX;
            y = mouseY;
        }

        /// <summary>
        /// Where the host puts the mouse (GetMousePosition reads it back).
        /// </summary>
        public static void HostSetMousePosition(int x, int y)
        {
            mouseX = x;
            mouseY = y;
        }

        public static void ShowChat()
        {
            MGUIConsole.OpenChatLine(false);
        }

        public static void ShowTeamChatNoSend()
        {
            MGUIConsole.OpenChatLine(true);
        }

        public static void HideChat()
        {
            MGUIConsole.CloseChatLine();
        }

        public static bool IsChatLineVisible()
        {
            return MGUIConsole.IsChatLineOn();
        }

        public static void HideConsole()
        {
            MGUIConsole.Hide();
        }

        public static void ClearConsole()
        {
            MGUIConsole.ClearHistory();
        }

        public static void RenderConsole()
        {
        }

        /// <summary>
        /// True while the engine's own GUI takes input: the console, the chat line or the message box.
        /// </summary>
        public static bool HasAnyGUIopen()
        {
            MGUIDialog box = MGUISystem.MessageBoxWindow;
            return MGUIConsole.IsConsoleOn() || MGUIConsole.IsChatLineOn() || (box != null && box.Visible);
        }
    }
}

/*
 * Gives each test its own temporary folder holding copies of the host's config files and Media
 * tree plus any maps the test passes in. It points the process working directory and
 * Engine.ConfigDirectory at that folder and sends Console output into a buffer. Start, Frames and
 * Until then drive the in-process engine. Dispose shuts the engine down, restores the console and
 * deletes the folder. Because the working directory, the console and the engine are shared by the
 * whole process, the assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using ScriptingSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game in-process the way stubs/Host does, on a copy of the host's settings files
    /// in a folder of its own, and records what it prints.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        /// <summary>
        /// The folder is unique for each run because it includes a GUID formatted without dashes.
        /// </summary>
        public readonly string Folder;
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Captured by the field initializer before the constructor redirects the console, so
        /// Dispose can restore the writer that was there before.
        /// </summary>
        readonly TextWriter oldOut = Console.Out;

        public GameRun(params string[] maps)
        {
            Folder = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            string host = Path.Combine(RepoRoot(), "stubs", "Host");
            Directory.CreateDirectory(Path.Combine(Folder, "Media", "Maps"));
            File.Copy(Path.Combine(host, "MainConfig.ini"), Path.Combine(Folder, "MainConfig.ini"));
            File.Copy(Path.Combine(host, "ModuleConfig.ini"), Path.Combine(Folder, "ModuleConfig.ini"));
            CopyFolder(Path.Combine(host, "Media"), Path.Combine(Folder, "Media"));
            // Reads the maps as name and content pairs. ("Scene.xml", text) writes one file, while
            // a trailing name with no content is ignored.
            for (int i = 0; i + 1 < maps.Length; i += 2)
                File.WriteAllText(Path.Combine(Folder, "Media", "Maps", maps[i]), maps[i + 1]);
            Directory.SetCurrentDirectory(Folder);
            Engine.ConfigDirectory = Folder;
            Console.SetOut(output);
        }

        /// <summary>A scene with a spawn point for each team and the given actor elements.</summary>
        public static string Map(string actors = "")
        {
            return "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" />"
                + "<Actor Class=\"PlayerSpawnPoint\" Location=\"40 0 10\" Team=\"2\" />" + actors + "</World>";
        }

        public void SetModule(string key, string value)
        {
            string file = Path.Combine(Folder, "ModuleConfig.ini");
            // Always appends a new line, even when the key is already in the file.
            File.AppendAllText(file, key + "=" + value + "\n");
        }

        public void SetMain(string key, string value)
        {
            File.AppendAllText(Path.Combine(Folder, "MainConfig.ini"), key + "=" + value + "\n");
        }

        public void Start(params string[] args)
        {
            Engine.Start(typeof(GameCore).Assembly, args);
            Engine.Frames(3);
        }

        public void Frames(int n)
        {
            Engine.Frames(n);
        }

        /// <summary>
        /// Runs frames in real time (as the host does while networked) until done, for up to
        /// the given seconds; gives done's last answer.
        /// </summary>
        public bool Until(Func<bool> done, double seconds = 10)
        {
            // Checks done before each frame. Each frame is followed by a sleep of one fixed step
            // in milliseconds, for example 20 ms when FixedStep is 0.02.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Engine.Frames(1);
                System.Threading.Thread.Sleep((int)(Engine.FixedStep * 1000));
            }
            // Evaluates done once more, so a condition met during the last frame still counts as
            // success.
            return done();
        }

        public string Output
        {
            get { return output.ToString(); }
        }

        public void Dispose()
        {
            try
            {
                if (Engine.IsRunning)
                    Engine.Shutdown();
            }
            finally
            {
                // Runs in finally, so the console and working directory are restored even if
                // Shutdown throws.
                Console.SetOut(oldOut);
                // Moves the working directory out of Folder before the folder is deleted.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                try { Directory.Delete(Folder, true); } catch (IOException) { }
            }
        }

        internal static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent directories from the test binaries until one holds Game.sln. TrimEnd
            // removes a trailing separator so that GetDirectoryName really goes up one level.
            while (!File.Exists(Path.Combine(dir, "Game.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            return dir;
        }

        internal static void CopyFolder(string from, string to)
        {
            // A missing source folder is skipped without error. File.Copy without overwrite throws
            // if a target file already exists.
            if (!Directory.Exists(from))
                return;
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}

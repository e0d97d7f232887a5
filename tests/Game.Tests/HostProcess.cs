using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Game.Tests
{
    /// <summary>
    /// A second host process on this machine, started as a user does (mono Host.exe ARGS) from a
    /// copy of the host's build folder with its own settings and map, and fed typed lines.
    /// </summary>
    public sealed class HostProcess : IDisposable
    {
        readonly string folder;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        /// <summary>A free port of the loopback address for a test's server.</summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// settings: "Main:KEY=VALUE" or "Module:KEY=VALUE" lines added to the config files.
        /// </summary>
        public HostProcess(string map, string[] settings, params string[] args)
        {
            folder = Path.Combine(Path.GetTempPath(), "gamehost-" + Guid.NewGuid().ToString("N"));
            GameRun.CopyFolder(Path.Combine(GameRun.RepoRoot(), "stubs", "Host", "bin", "Debug", "net48"), folder);
            Directory.CreateDirectory(Path.Combine(folder, "Media", "Maps", "Arena"));
            File.WriteAllText(Path.Combine(folder, "Media", "Maps", "Arena", "Arena.xml"), map);
            foreach (string setting in settings)
            {
                string[] parts = setting.Split(new char[] { ':' }, 2);
                File.AppendAllText(Path.Combine(folder, parts[0] + "Config.ini"), parts[1] + "\n");
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", "Host.exe " + string.Join(" ", args));
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Waits until the process has printed text.</summary>
        public bool WaitFor(string text, double seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Output.Contains(text) && DateTime.Now < end && !process.HasExited)
                System.Threading.Thread.Sleep(50);
            return Output.Contains(text);
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                if (!process.WaitForExit(5000))
                    process.Kill();
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException)
            {
            }
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}

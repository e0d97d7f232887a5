// Stand-in for the game engine's scripting API (not the engine): config files, precacher, profiler.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace ScriptingSystem
{
    // A key=value text file. A missing key reads as "", 0 or false; every Set writes the file.
    public class MConfigFile
    {
        public static MConfigFile MainConfig = new MConfigFile();
        public static MConfigFile ModuleConfig = new MConfigFile();

        readonly List<string> lines = new List<string>();
        readonly Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public MConfigFile()
        {
            FileName = "";
        }

        public string FileName { get; private set; }

        // Reads the file (a missing file gives an empty config that Set creates).
        public bool Load(string fileName)
        {
            FileName = MHelpers.NormalizePath(fileName);
            lines.Clear();
            index.Clear();
            string path = MHelpers.ResolveCase(FileName);
            if (!File.Exists(path))
            {
                return false;
            }
            FileName = path;
            foreach (string line in File.ReadAllLines(path))
            {
                lines.Add(line);
                string key = KeyOf(line);
                if (key != null)
                {
                    index[key] = lines.Count - 1;
                }
            }
            return true;
        }

        static string KeyOf(string line)
        {
            string t = line.Trim();
            if (t.Length == 0 || t.StartsWith("#") || t.StartsWith(";") || t.StartsWith("//") || t.StartsWith("["))
            {
                return null;
            }
            int eq = t.IndexOf('=');
            if (eq <= 0)
            {
                return null;
            }
            return t.Substring(0, eq).Trim();
        }

        public bool KeyExists(string key)
        {
            return index.ContainsKey(key);
        }

        public string GetString(string key)
        {
            int i;
            if (!index.TryGetValue(key, out i))
            {
                return "";
            }
            string line = lines[i];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public int GetInt(string key)
        {
            string s = GetString(key);
            int v;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
            {
                return v;
            }
            float f;
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
            {
                return (int)f;
            }
            return 0;
        }

        public float GetFloat(string key)
        {
            float f;
            if (float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
            {
                return f;
            }
            return 0;
        }

        public bool GetBool(string key)
        {
            string s = GetString(key).ToLowerInvariant();
            if (s == "true" || s == "yes" || s == "on")
            {
                return true;
            }
            int v;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) && v != 0;
        }

        public void SetString(string key, string value)
        {
            string line = key + "=" + (value ?? "");
            int i;
            if (index.TryGetValue(key, out i))
            {
                lines[i] = line;
            }
            else
            {
                lines.Add(line);
                index[key] = lines.Count - 1;
            }
            Save();
        }

        public void SetInt(string key, int value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetFloat(string key, float value)
        {
            SetString(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetBool(string key, bool value)
        {
            SetString(key, value ? "1" : "0");
        }

        public void Save()
        {
            if (FileName.Length == 0)
            {
                return;
            }
            try
            {
                File.WriteAllLines(FileName, lines.ToArray());
            }
            catch (IOException e)
            {
                Console.WriteLine("Can't write " + FileName + ": " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("Can't write " + FileName + ": " + e.Message);
            }
        }

        internal static void ResetStatics()
        {
            MainConfig = new MConfigFile();
            ModuleConfig = new MConfigFile();
        }
    }

    // Resources by class: made once and handed back; nothing is loaded (no art in the stand-in;
    // a model takes the frames of its placeholder, if any).
    public static class MPrecacher
    {
        static readonly Dictionary<string, object> Cache = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> CachedClasses = new HashSet<string>();
        static readonly Dictionary<string, int> ActorPointers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static MWorld LoadingWorld { get; private set; }

        static T Get<T>(string kind, string fileName, Func<T> make) where T : class
        {
            string key = kind + ":" + fileName;
            object o;
            if (Cache.TryGetValue(key, out o) && o is T)
            {
                return (T)o;
            }
            T made = make();
            Cache[key] = made;
            return made;
        }

        public static MTexture PrecacheTexture(string className, string fileName)
        {
            return Get("texture", fileName, () => new MTexture());
        }

        public static MSound PrecacheSound(string className, string fileName)
        {
            return PrecacheSound(className, fileName, true);
        }

        public static MSound PrecacheSound(string className, string fileName, bool is3D)
        {
            return Get("sound" + is3D, fileName, () => new MSound());
        }

        public static MModel PrecacheModel(string className, string fileName)
        {
            return PrecacheModel(className, fileName, false);
        }

        public static MModel PrecacheModel(string className, string fileName, bool _editOnly)
        {
            return Get("model", fileName, () => new MModel(fileName));
        }

        public static MMaterial PrecacheMaterial(string className, string fileName)
        {
            return Get("material", fileName, () => new MMaterial(fileName));
        }

        public static MMaterial PrecacheMaterial(string className, string fileName, int renderOrder)
        {
            return Get("material" + renderOrder, fileName, () => new MMaterial(fileName));
        }

        // Loads an actor file outside of any world; the handle goes to MActor.GetFromPointer and
        // CloneFromPointer (0 when the file can't be read).
        public static int PrecacheActorPointer(string className, string fileName)
        {
            int pointer;
            if (ActorPointers.TryGetValue(fileName, out pointer))
            {
                return pointer;
            }
            pointer = MActor.AddPointer(MActor.ImportFromFile(fileName, null));
            ActorPointers[fileName] = pointer;
            return pointer;
        }

        // Marks the class's resources as cached; returns the new HasCached value.
        public static bool Precache(string className, bool hasCached)
        {
            CachedClasses.Add(className);
            return true;
        }

        public static bool IsCached(string className)
        {
            return CachedClasses.Contains(className);
        }

        public static void SetLoadingWorld(MWorld world)
        {
            LoadingWorld = world;
        }

        public static void PurgeTotalCache()
        {
            Cache.Clear();
            CachedClasses.Clear();
        }

        internal static void ResetStatics()
        {
            Cache.Clear();
            CachedClasses.Clear();
            ActorPointers.Clear();
            LoadingWorld = null;
        }
    }

    // Frame timing with a wall clock.
    public static class MProfiler
    {
        public static float GameMS;
        public static float FXMS;

        static readonly Stopwatch MiniTimer = new Stopwatch();
        static readonly Stopwatch FrameClock = Stopwatch.StartNew();
        static int frames;

        public static void startMiniTimer()
        {
            MiniTimer.Reset();
            MiniTimer.Start();
        }

        public static float stopMiniTimer()
        {
            MiniTimer.Stop();
            return (float)MiniTimer.Elapsed.TotalMilliseconds;
        }

        internal static void CountFrame()
        {
            frames++;
        }

        // Milliseconds since the last Update.
        public static float GetTotalMS()
        {
            return (float)FrameClock.Elapsed.TotalMilliseconds;
        }

        // Frames since the last Update (at least 1).
        public static int GetNumFrames()
        {
            return Math.Max(1, frames);
        }

        public static void Update()
        {
            frames = 0;
            GameMS = 0;
            FXMS = 0;
            FrameClock.Reset();
            FrameClock.Start();
        }

        internal static void ResetStatics()
        {
            Update();
        }
    }
}

namespace ScriptingSystem.DataStructures
{
    // The namespace the game imports; the types it uses live in ScriptingSystem.
    internal static class DataStructuresNamespace
    {
    }
}

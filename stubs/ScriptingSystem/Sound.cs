// Stand-in for the game engine's scripting API (not the engine): sounds, sound emitters and the music player.
using System;

namespace ScriptingSystem
{
    [Flags]
    public enum MSoundFlags
    {
        NONE = 0,
        FLAG_NONE = 0,
        FLAGS_NONE = 0,
        Normal = 0,
        Default = 0,
        DEFAULT = 0,
        SF_DEFAULT = 0,
        MSF_Normal = 0,
        S3D_NORMAL = 0,
        LOOP_OFF = 0,

        Loop = 1,
        LOOP = 1,
        Looping = 1,
        LOOPING = 1,
        LOOPSOUND = 1,
        SOUND_LOOP = 1,
        FLAG_LOOPED = 1,
        S3D_LOOPED = 1,

        SF_Play2d = 2,

        MSF_AllowMixing = 4,
    }

    // Where a 3D sound plays from; the game moves it with Update3DParameters.
    public class MSoundEmitter
    {
        public MSoundEmitter()
        {
            Location = new MVector();
            Velocity = new MVector();
            Range = 1000f;
        }

        public MVector Location { get; private set; }

        public MVector Velocity { get; private set; }

        public float Range { get; private set; }

        public void Update3DParameters(MVector location, MVector velocity, float range)
        {
            if (location != null)
                Location.Set(location);
            if (velocity != null)
                Velocity.Set(velocity);
            Range = range;
        }
    }

    // A sound. Nothing is heard: a sound has no length, so a one-shot ends as it starts and a
    // looping one plays until stopped. What the code sets is kept.
    public class MSound
    {
        public MSound()
        {
            FileName = "";
            Volume = 1f;
        }

        public string FileName { get; private set; }

        public bool Is2D { get; private set; }

        public bool IsDisposed { get; private set; }

        public float Volume { get; private set; }

        public long Frequency { get; private set; }

        public MSoundFlags LastFlags { get; private set; }

        public MVector LastLocation { get; private set; }

        public MSoundEmitter LastEmitter { get; private set; }

        public float LastRange { get; private set; }

        public int PlayCount { get; private set; }

        public bool Looping { get; private set; }

        bool playing;

        public void Load(string fileName)
        {
            FileName = MModel.NormalizeName(fileName);
            Is2D = false;
            IsDisposed = false;
        }

        public void Load2D(string fileName)
        {
            Load(fileName);
            Is2D = true;
        }

        public bool IsLoaded()
        {
            return FileName.Length > 0 && !IsDisposed;
        }

        // Takes the file and settings of source.
        public void Clone(MSound source)
        {
            if (source == null)
                return;
            FileName = source.FileName;
            Is2D = source.Is2D;
            Volume = source.Volume;
            Frequency = source.Frequency;
            IsDisposed = false;
        }

        void Start(MSoundFlags flags, float volume)
        {
            LastFlags = flags;
            Volume = volume;
            Looping = (flags & MSoundFlags.Loop) != 0;
            playing = Looping;
            PlayCount++;
        }

        public void Play(MSoundEmitter emitter)
        {
            Play(emitter, MSoundFlags.NONE, Volume);
        }

        public void Play(MSoundEmitter emitter, MSoundFlags flags)
        {
            Play(emitter, flags, Volume);
        }

        public void Play(MSoundEmitter emitter, MSoundFlags flags, float volume)
        {
            LastEmitter = emitter;
            if (emitter != null)
            {
                LastLocation = emitter.Location.Clone();
                LastRange = emitter.Range;
            }
            Start(flags, volume);
        }

        public void Play(MVector location, MVector velocity)
        {
            Play(location, velocity, LastRange > 0 ? LastRange : 1000f, MSoundFlags.NONE, Volume);
        }

        public void Play(MVector location, MVector velocity, float range)
        {
            Play(location, velocity, range, MSoundFlags.NONE, Volume);
        }

        public void Play(MVector location, MVector velocity, float range, MSoundFlags flags)
        {
            Play(location, velocity, range, flags, Volume);
        }

        public void Play(MVector location, MVector velocity, float range, MSoundFlags flags, float volume)
        {
            LastEmitter = null;
            LastLocation = location != null ? location.Clone() : null;
            LastRange = range;
            Start(flags, volume);
        }

        public void Play2D(MSoundFlags flags)
        {
            Play2D(flags, Volume);
        }

        public void Play2D(MSoundFlags flags, float volume)
        {
            LastEmitter = null;
            LastLocation = null;
            Start(flags | MSoundFlags.SF_Play2d, volume);
        }

        public void Stop()
        {
            playing = false;
        }

        // Back to the start.
        public void Reset()
        {
            playing = false;
        }

        public bool IsPlaying()
        {
            return playing;
        }

        public void SetVolume(float volume)
        {
            Volume = volume;
        }

        public void SetFrequency(long frequency)
        {
            Frequency = frequency;
        }

        // Sizes and positions in bytes of sound data; there is none.
        public ulong GetSize()
        {
            return 0;
        }

        public ulong GetCurrentPos()
        {
            return 0;
        }

        // Where sounds are heard from; the engine updates this from the camera.
        public static MVector ListenerLocation = new MVector();

        internal static void ResetStatics()
        {
            ListenerLocation = new MVector();
        }

        public static void ForceAudioUpdate(MCamera camera)
        {
            if (camera != null)
                ListenerLocation = camera.Location.Clone();
        }

        public void Free()
        {
            playing = false;
            FileName = "";
        }

        public void Dispose()
        {
            playing = false;
            IsDisposed = true;
        }
    }

    // A 3D sound and its 2D twin: the 2D one plays for the local first-person view.
    public class MSoundPair
    {
        MSound sound3D;
        MSound sound2D;
        MSoundFlags flags;
        float volume = 1f;
        MSound current;

        public void SetSounds(MSound sound3D, MSound sound2D, MSoundFlags flags, float volume)
        {
            this.sound3D = sound3D;
            this.sound2D = sound2D;
            this.flags = flags;
            this.volume = volume;
        }

        MSound Pick(bool firstPerson)
        {
            MSound s = firstPerson && sound2D != null ? sound2D : sound3D;
            return s ?? sound2D;
        }

        public void PlaySoundPair(bool firstPerson, MSoundEmitter emitter, float volumeScale)
        {
            Stop();
            current = Pick(firstPerson);
            if (current == null)
                return;
            if (firstPerson && current == sound2D)
                current.Play2D(flags, volume * volumeScale);
            else
                current.Play(emitter, flags, volume * volumeScale);
        }

        public void PlaySoundPair(bool firstPerson, MVector location, MVector velocity, float range, float volumeScale)
        {
            Stop();
            current = Pick(firstPerson);
            if (current == null)
                return;
            if (firstPerson && current == sound2D)
                current.Play2D(flags, volume * volumeScale);
            else
                current.Play(location, velocity, range, flags, volume * volumeScale);
        }

        // Keeps a playing sound on the side (2D or 3D) that fits the present view.
        public void UpdatePlayingSound(bool firstPerson, MSoundEmitter emitter)
        {
            if (current == null || !current.IsPlaying())
                return;
            MSound wanted = Pick(firstPerson);
            if (wanted != current)
                PlaySoundPair(firstPerson, emitter, current.Volume / (volume != 0 ? volume : 1f));
        }

        public void UpdatePlayingSound(bool firstPerson, MVector location, MVector velocity, float range)
        {
            if (current == null || !current.IsPlaying())
                return;
            MSound wanted = Pick(firstPerson);
            if (wanted != current)
                PlaySoundPair(firstPerson, location, velocity, range, current.Volume / (volume != 0 ? volume : 1f));
        }

        public void Stop()
        {
            if (sound3D != null)
                sound3D.Stop();
            if (sound2D != null)
                sound2D.Stop();
        }

        public void SetVolume(float volume)
        {
            if (current != null)
                current.SetVolume(volume);
        }

        public MSound GetCurrentSound()
        {
            return current ?? sound3D ?? sound2D ?? new MSound();
        }
    }

    // Streams one music file. Nothing is heard: a looping track plays until stopped, a one-shot
    // track ends as it starts.
    public static class MOggPlayer
    {
        static string fileName = "";
        static bool playing;

        public static string FileName
        {
            get { return fileName; }
        }

        public static int BufferSize { get; private set; }

        public static bool Looping { get; private set; }

        public static float Volume { get; private set; }

        internal static void ResetStatics()
        {
            fileName = "";
            playing = false;
            Looping = false;
            Volume = 1f;
            BufferSize = 0;
        }

        public static void Open(string file)
        {
            Open(file, 0);
        }

        public static void Open(string file, int bufferSize)
        {
            playing = false;
            fileName = file != null ? file.Replace('\\', '/') : "";
            BufferSize = bufferSize;
        }

        public static void Play(bool loop)
        {
            Looping = loop;
            playing = loop && fileName.Length > 0;
        }

        public static void Stop()
        {
            playing = false;
        }

        public static bool IsPlaying()
        {
            return playing;
        }

        public static void SetVolume(float volume)
        {
            Volume = volume;
        }
    }
}

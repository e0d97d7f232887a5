// Stand-in for the game engine's scripting API (not the engine): lights and the sky.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    public enum MLightType
    {
        Point = 0,
        Spot = 1,
        Spotlight = 1,
        Directional = 2,
    }

    public class MLightState
    {
        public MLightState()
        {
            Position = new MVector();
            Direction = new MVector(0, 0, 1);
            Diffuse = new MFloatColor(1, 1, 1, 1);
            Range = 10f;
            Intensity = 1f;
        }

        public MVector Position { get; set; }

        public MVector Direction { get; set; }

        public MFloatColor Diffuse { get; set; }

        public float Range { get; set; }

        public float Intensity { get; set; }
    }

    // A light actor. Key frames move Range, Diffuse and Intensity with time since the light was made.
    public class MLight : MActor
    {
        static readonly List<MLight> lights = new List<MLight>();

        class KeyFrame
        {
            public float Time;
            public float Range;
            public MFloatColor Diffuse;
            public float Intensity;
        }

        readonly List<KeyFrame> keyFrames = new List<KeyFrame>();
        readonly List<MActor> inclusionList = new List<MActor>();
        readonly List<MActor> exclusionList = new List<MActor>();
        readonly MFloatColor diffuse = new MFloatColor(1, 1, 1, 1);
        readonly MLightState currentState = new MLightState();
        KeyFrame baseFrame;
        readonly float createdSeconds;
        float range = 10f;
        bool isShadowProjector;
        int shadowMapSize = 512;
        float spotFalloff = 45f;
        float spotSize = 30f;
        bool onlyDynamic;
        bool onlyStatic;

        public MLight(MWorld world)
            : base(world)
        {
            createdSeconds = MHelpers.Seconds;
            Intensity = 1f;
            LightType = MLightType.Point;
            ProjectionMap = new MTexture();
            lights.Add(this);
        }

        internal static void ResetStatics()
        {
            lights.Clear();
        }

        // Every light that has not been disposed.
        public static IList<MLight> Lights
        {
            get { return lights.AsReadOnly(); }
        }

        public MLightType LightType { get; set; }

        // Live object.
        public MFloatColor Diffuse
        {
            get { return diffuse; }
            set
            {
                if (value != null)
                {
                    diffuse.r = value.r;
                    diffuse.g = value.g;
                    diffuse.b = value.b;
                    diffuse.a = value.a;
                }
            }
        }

        // The light colour as packed ARGB.
        public uint LightColor
        {
            get { return diffuse.ToARGB(); }
            set { Diffuse = new MFloatColor(value); }
        }

        public float Intensity { get; set; }

        public virtual float Range
        {
            get { return range; }
            set { range = value; }
        }

        public virtual bool IsShadowProjector
        {
            get { return isShadowProjector; }
            set { isShadowProjector = value; }
        }

        public virtual int ShadowMapSize
        {
            get { return shadowMapSize; }
            set { shadowMapSize = value; }
        }

        public virtual float Spot_Falloff
        {
            get { return spotFalloff; }
            set { spotFalloff = value; }
        }

        public virtual float Spot_Size
        {
            get { return spotSize; }
            set { spotSize = value; }
        }

        public virtual bool OnlyIncludeDynamicActors
        {
            get { return onlyDynamic; }
            set { onlyDynamic = value; }
        }

        public virtual bool OnlyIncludeStaticActors
        {
            get { return onlyStatic; }
            set { onlyStatic = value; }
        }

        public MTexture ProjectionMap { get; set; }

        // The state the renderer would use; Tick copies the light into it.
        public new MLightState CurrentState
        {
            get { return currentState; }
        }

        public List<MActor> InclusionList
        {
            get { return inclusionList; }
        }

        public List<MActor> ExclusionList
        {
            get { return exclusionList; }
        }

        public void CopyInclusionExclusionList(MLight source)
        {
            if (source == null || source == this)
                return;
            inclusionList.Clear();
            inclusionList.AddRange(source.inclusionList);
            exclusionList.Clear();
            exclusionList.AddRange(source.exclusionList);
        }

        // At time seconds after the light was made it reaches these values (linear in between).
        public void AddKeyFrame(float range, MFloatColor diffuse, float intensity, float time)
        {
            if (baseFrame == null)
            {
                baseFrame = new KeyFrame();
                baseFrame.Time = 0f;
                baseFrame.Range = Range;
                baseFrame.Diffuse = new MFloatColor(this.diffuse);
                baseFrame.Intensity = Intensity;
            }
            KeyFrame frame = new KeyFrame();
            frame.Time = time;
            frame.Range = range;
            frame.Diffuse = diffuse != null ? new MFloatColor(diffuse) : new MFloatColor(this.diffuse);
            frame.Intensity = intensity;
            int index = keyFrames.Count;
            while (index > 0 && keyFrames[index - 1].Time > time)
                index--;
            keyFrames.Insert(index, frame);
        }

        public int NumKeyFrames
        {
            get { return keyFrames.Count; }
        }

        // Applies the key frames for the present time.
        public void UpdateKeyFrames()
        {
            if (baseFrame == null || keyFrames.Count == 0)
                return;
            float t = MHelpers.Seconds - createdSeconds;
            KeyFrame from = baseFrame;
            KeyFrame to = null;
            foreach (KeyFrame frame in keyFrames)
            {
                if (frame.Time <= t)
                {
                    from = frame;
                }
                else
                {
                    to = frame;
                    break;
                }
            }
            if (to == null)
            {
                Apply(from, from, 0f);
                return;
            }
            float span = to.Time - from.Time;
            float f = span > 0 ? (t - from.Time) / span : 1f;
            Apply(from, to, Math.Max(0f, Math.Min(1f, f)));
        }

        void Apply(KeyFrame a, KeyFrame b, float f)
        {
            Range = a.Range + (b.Range - a.Range) * f;
            Intensity = a.Intensity + (b.Intensity - a.Intensity) * f;
            diffuse.r = a.Diffuse.r + (b.Diffuse.r - a.Diffuse.r) * f;
            diffuse.g = a.Diffuse.g + (b.Diffuse.g - a.Diffuse.g) * f;
            diffuse.b = a.Diffuse.b + (b.Diffuse.b - a.Diffuse.b) * f;
            diffuse.a = a.Diffuse.a + (b.Diffuse.a - a.Diffuse.a) * f;
        }

        void UpdateState()
        {
            currentState.Position = Location.Clone();
            currentState.Direction = Rotation.GetDir();
            currentState.Diffuse = new MFloatColor(diffuse);
            currentState.Range = Range;
            currentState.Intensity = IsHidden ? 0f : Intensity;
        }

        public override void Tick()
        {
            UpdateKeyFrames();
            UpdateState();
            base.Tick();
        }

        protected override void DisposeResources()
        {
            lights.Remove(this);
            base.DisposeResources();
        }
    }

    // The world's sky: the time of day in minutes (0..1440) and how fast it runs.
    public static class MSkyController
    {
        static float dayTime = 720f;
        static float speed;
        static float lastSeconds;
        static readonly MLightState ambient = new MLightState();

        // Whether loaded worlds have a sky (host or test may turn it off).
        public static bool SkyEnabled = true;

        internal static void ResetStatics()
        {
            dayTime = 720f;
            speed = 0f;
            lastSeconds = 0f;
            ambient.Diffuse = new MFloatColor(1, 1, 1, 1);
            SkyEnabled = true;
        }

        public static bool HasSky(MWorld world)
        {
            return SkyEnabled && world != null;
        }

        // Game minutes per real second.
        public static void SetSpeed(float minutesPerSecond)
        {
            Advance();
            speed = minutesPerSecond;
        }

        public static float GetSpeed()
        {
            return speed;
        }

        public static void SetDayTime(float minutes)
        {
            lastSeconds = MHelpers.Seconds;
            dayTime = Wrap(minutes);
        }

        public static float GetDayTime()
        {
            Advance();
            return dayTime;
        }

        static void Advance()
        {
            float now = MHelpers.Seconds;
            float elapsed = now - lastSeconds;
            lastSeconds = now;
            if (speed != 0f && elapsed > 0f)
                dayTime = Wrap(dayTime + elapsed * speed);
        }

        static float Wrap(float minutes)
        {
            minutes %= 1440f;
            if (minutes < 0f)
                minutes += 1440f;
            return minutes;
        }

        public static MLightState GetAmbientLight()
        {
            return ambient;
        }

        // On the horizon at 6:00 and 18:00, overhead at 12:00.
        public static MVector GetSunPosition()
        {
            double angle = (GetDayTime() / 1440.0 * 2.0 - 0.5) * Math.PI;
            MVector direction = new MVector((float)Math.Cos(angle + Math.PI), (float)Math.Sin(angle), 0.25f);
            return direction.Normalized() * 1000f;
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): the effects manager (particles, lasers, decals, light beams, billboards).
using System;
using System.Collections;
using System.Collections.Generic;

namespace ScriptingSystem
{
    public enum FXSystemKind
    {
        ParticleSystem,
        ParticleSystemEx,
        MultiTextureParticleSystem,
        MultiTextureParticleSystemEx,
        PhysicsParticleSystem,
        LaserParticleSystem,
        BouncyParticleSystem,
        ParticleTrail,
        Laser,
        LightBeam,
        SurfaceDecal,
    }

    // Handle of an effect made by MFXManager. It stays valid (IsAlive) until DestroyEffect or,
    // for effects given a lifetime, until that time has passed.
    public class FXSystemHash
    {
        internal FXSystemHash(FXSystemKind kind, MWorld world, float lifeSeconds)
        {
            Kind = kind;
            World = world;
            StartSeconds = MHelpers.Seconds;
            LifeSeconds = lifeSeconds;
            IsAlive = true;
            Spawning = true;
            FrustumCulling = true;
            Location = new MVector();
            Direction = new MVector(0, 0, 1);
            EndPoint = new MVector(0, 0, 1);
            Nodes = new List<MVector>();
            Materials = new List<MMaterial>();
            Textures = new List<MTexture>();
        }

        public FXSystemKind Kind { get; private set; }

        public bool IsAlive { get; internal set; }

        public MWorld World { get; internal set; }

        public float StartSeconds { get; private set; }

        // Seconds the effect lives; negative lives until destroyed.
        public float LifeSeconds { get; private set; }

        public bool IsHidden { get; internal set; }

        public bool Sorting { get; internal set; }

        public bool FrustumCulling { get; internal set; }

        public bool Spawning { get; internal set; }

        public bool StartAllParticlesSpawned { get; internal set; }

        public uint Color { get; internal set; }

        public MBlendMode BlendMode { get; internal set; }

        public MVector Location { get; internal set; }

        public MVector Direction { get; internal set; }

        // A laser's second point.
        public MVector EndPoint { get; internal set; }

        public float Size { get; internal set; }

        public float Width { get; internal set; }

        public int NumUnits { get; internal set; }

        public float SpawnInterval { get; internal set; }

        public List<MMaterial> Materials { get; private set; }

        public List<MTexture> Textures { get; private set; }

        // Particle trail nodes, oldest first.
        public List<MVector> Nodes { get; private set; }

        public int Breaks { get; internal set; }

        public int Flushes { get; internal set; }

        public MVector LastForceOrigin { get; internal set; }

        public float LastForceMagnitude { get; internal set; }

        public int Renders { get; internal set; }

        internal void SetMaterial(MMaterial material)
        {
            Materials.Clear();
            if (material != null)
                Materials.Add(material);
        }

        internal void SetTexture(MTexture texture)
        {
            Textures.Clear();
            if (texture != null)
                Textures.Add(texture);
        }

        internal void SetList(IEnumerable items)
        {
            Materials.Clear();
            Textures.Clear();
            if (items == null)
                return;
            foreach (object item in items)
            {
                if (item is MMaterial)
                    Materials.Add((MMaterial)item);
                else if (item is MTexture)
                    Textures.Add((MTexture)item);
            }
        }

        internal bool Expired(float now)
        {
            return LifeSeconds >= 0f && now - StartSeconds >= LifeSeconds;
        }
    }

    public static class MFXManager
    {
        // Particle trails keep at most this many nodes.
        public const int MaxTrailNodes = 256;

        static readonly List<FXSystemHash> effects = new List<FXSystemHash>();
        static int queuedBillboards;

        // Billboards queued since the last PostRender, and billboards drawn by PostRender so far.
        public static int QueuedBillboards
        {
            get { return queuedBillboards; }
        }

        public static int BillboardsDrawn { get; private set; }

        // Live effects.
        public static IList<FXSystemHash> Effects
        {
            get { return effects.AsReadOnly(); }
        }

        internal static void ResetStatics()
        {
            foreach (FXSystemHash e in effects)
                e.IsAlive = false;
            effects.Clear();
            queuedBillboards = 0;
            BillboardsDrawn = 0;
        }

        static FXSystemHash Add(FXSystemKind kind, MWorld world, float lifeSeconds, MVector location, MVector direction, uint color)
        {
            FXSystemHash e = new FXSystemHash(kind, world, lifeSeconds);
            if (location != null)
                e.Location = location.Clone();
            if (direction != null)
                e.Direction = direction.Clone();
            e.Color = color;
            effects.Add(e);
            return e;
        }

        static bool Live(FXSystemHash e)
        {
            return e != null && e.IsAlive;
        }

        // Ends the effects whose lifetime has passed.
        public static void Tick(MWorld world)
        {
            float now = MHelpers.Seconds;
            for (int i = effects.Count - 1; i >= 0; i--)
            {
                if (effects[i].Expired(now))
                {
                    effects[i].IsAlive = false;
                    effects.RemoveAt(i);
                }
            }
        }

        public static void DestroyEffect(FXSystemHash effect)
        {
            if (effect == null)
                return;
            effect.IsAlive = false;
            effects.Remove(effect);
        }

        /// <summary>
        /// This stub draws nothing. It only adds one to Renders for a live effect that is not
        /// hidden, and it ignores the camera, whereas the engine renders the effect.
        /// </summary>
        public static void RenderEffect(FXSystemHash effect, MCamera camera)
        {
            if (Live(effect) && !effect.IsHidden)
                effect.Renders++;
        }

        // Draws (and empties) the billboard queue.
        public static void PostRender(MCamera camera, bool flush)
        {
            // The camera and flush arguments are ignored and no billboard is drawn. The queued
            // count just moves into BillboardsDrawn: 3 queued billboards make BillboardsDrawn go
            // up by 3 and QueuedBillboards go back to 0.
            BillboardsDrawn += queuedBillboards;
            queuedBillboards = 0;
        }

        public static void QueueShadedBillBoard(MCamera camera, MVector location, float size, uint color, MMaterial material, MBlendMode sourceBlend, MBlendMode destBlend)
        {
            // The stub keeps none of the billboard's camera, location, size, colour, material or
            // blend modes. Only the queue count goes up, which PostRender later moves into
            // BillboardsDrawn.
            queuedBillboards++;
        }

        public static void QueueShadedBillBoardRotated(MCamera camera, MVector location, MVector lightLocation, float size, float rotation, uint color, MMaterial material, MBlendMode sourceBlend, MBlendMode destBlend)
        {
            queuedBillboards++;
        }

        // Fire-and-forget particle systems: the last float is the system's lifetime in milliseconds.

        public static FXSystemHash AddParticleSystem(MWorld world, MMaterial material, uint color, float spawnInterval, int numUnits, int maxUnits,
            MVector location, MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance,
            float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance, float systemLifeTime, bool flag)
        {
            // The stub stores only the material, colour, location, direction, spawn interval, unit
            // count and size. It ignores maxUnits, acceleration, speed, all variances, lifetimes,
            // fade-out and the flag, and never spawns or moves particles. A systemLifeTime of 2500
            // becomes a handle that Tick ends 2.5 seconds later.
            FXSystemHash e = Add(FXSystemKind.ParticleSystem, world, systemLifeTime / 1000f, location, direction, color);
            e.SetMaterial(material);
            e.NumUnits = numUnits;
            e.SpawnInterval = spawnInterval;
            e.Size = size;
            return e;
        }

        public static FXSystemHash AddBouncyParticleSystem(MWorld world, MMaterial material, uint color, float spawnInterval, int numUnits, int maxUnits,
            MVector location, MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance,
            float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance, float systemLifeTime, bool flag)
        {
            FXSystemHash e = Add(FXSystemKind.BouncyParticleSystem, world, systemLifeTime / 1000f, location, direction, color);
            e.SetMaterial(material);
            e.NumUnits = numUnits;
            e.SpawnInterval = spawnInterval;
            e.Size = size;
            return e;
        }

        public static FXSystemHash AddLaserParticleSystem(MWorld world, MMaterial material, bool flag, float width, float spawnInterval, int numUnits, int maxUnits,
            MVector location, MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance,
            float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance, float systemLifeTime, bool flag2)
        {
            FXSystemHash e = Add(FXSystemKind.LaserParticleSystem, world, systemLifeTime / 1000f, location, direction, MHelpers.FullBrightColor);
            e.SetMaterial(material);
            e.Width = width;
            e.NumUnits = numUnits;
            e.SpawnInterval = spawnInterval;
            e.Size = size;
            return e;
        }

        // Surface decals: lifeTime in seconds, negative lives until destroyed.

        public static FXSystemHash AddSurfaceDecal(MWorld world, MTexture texture, uint color, MBlendMode blendMode, MVector location, MVector normal,
            float size, float lifeTime, float fadeTime)
        {
            FXSystemHash e = Add(FXSystemKind.SurfaceDecal, world, lifeTime, location, normal, color);
            e.SetTexture(texture);
            e.BlendMode = blendMode;
            e.Size = size;
            return e;
        }

        public static FXSystemHash AddSurfaceDecal(MWorld world, MMaterial material, uint color, MVector location, MVector normal,
            float size, float lifeTime, float fadeTime)
        {
            FXSystemHash e = Add(FXSystemKind.SurfaceDecal, world, lifeTime, location, normal, color);
            e.SetMaterial(material);
            e.Size = size;
            return e;
        }

        public static FXSystemHash AddSurfaceDecalHash(MWorld world, MMaterial material, uint color, MVector location, MVector normal,
            float size, float lifeTime, float fadeTime)
        {
            return AddSurfaceDecal(world, material, color, location, normal, size, lifeTime, fadeTime);
        }

        public static void SetSurfaceDecalColor(FXSystemHash effect, uint color)
        {
            if (Live(effect))
                effect.Color = color;
        }

        public static void SetSurfaceDecalSize(FXSystemHash effect, float size)
        {
            if (Live(effect))
                effect.Size = size;
        }

        public static void SetSurfaceDecalTransformation(FXSystemHash effect, MVector location, MVector normal)
        {
            if (!Live(effect))
                return;
            if (location != null)
                effect.Location = location.Clone();
            if (normal != null)
                effect.Direction = normal.Clone();
        }

        // Lasers (beams between two points), until destroyed.

        public static FXSystemHash AddLaser(MWorld world, MMaterial material, uint color, float width, MVector start, MVector end)
        {
            FXSystemHash e = Add(FXSystemKind.Laser, world, -1f, start, null, color);
            e.SetMaterial(material);
            e.Width = width;
            if (end != null)
                e.EndPoint = end.Clone();
            return e;
        }

        public static void SetLaserColor(FXSystemHash effect, uint color)
        {
            if (Live(effect))
                effect.Color = color;
        }

        public static void SetLaserEndPoints(FXSystemHash effect, MVector start, MVector end)
        {
            if (!Live(effect))
                return;
            if (start != null)
                effect.Location = start.Clone();
            if (end != null)
                effect.EndPoint = end.Clone();
        }

        public static void SetLaserMaterial(FXSystemHash effect, MMaterial material)
        {
            if (Live(effect))
                effect.SetMaterial(material);
        }

        public static void SetLaserWidth(FXSystemHash effect, float width)
        {
            if (Live(effect))
                effect.Width = width;
        }

        // Light beams, until destroyed.

        public static FXSystemHash AddLightBeam(MWorld world, MTexture texture, uint color, int numUnits, float distanceMultiplier, float startSize,
            float sizeMultiplier, float totalScalingFactor)
        {
            FXSystemHash e = Add(FXSystemKind.LightBeam, world, -1f, null, null, color);
            e.SetTexture(texture);
            e.NumUnits = numUnits;
            e.Size = startSize;
            return e;
        }

        public static void SetLightBeamColor(FXSystemHash effect, uint color)
        {
            if (Live(effect))
                effect.Color = color;
        }

        public static void SetLightBeamProperties(FXSystemHash effect, uint color, int numUnits, float distanceMultiplier, float startSize,
            float sizeMultiplier, float totalScalingFactor)
        {
            if (!Live(effect))
                return;
            effect.Color = color;
            effect.NumUnits = numUnits;
            effect.Size = startSize;
        }

        public static void SetLightBeamTransformation(FXSystemHash effect, MVector location, MVector direction)
        {
            SetTransformation(effect, location, direction);
        }

        // Managed particle systems, until destroyed.

        public static FXSystemHash AddParticleSystemHash(MWorld world, MTexture texture, uint color, MBlendMode blendMode, float spawnInterval, int numUnits,
            int maxUnits, MVector location, MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance,
            float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            FXSystemHash e = NewSystem(FXSystemKind.ParticleSystem, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetTexture(texture);
            return e;
        }

        public static FXSystemHash AddParticleSystemHash(MWorld world, MMaterial material, uint color, MBlendMode blendMode, float spawnInterval, int numUnits,
            int maxUnits, MVector location, MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance,
            float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            FXSystemHash e = NewSystem(FXSystemKind.ParticleSystem, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetMaterial(material);
            return e;
        }

        public static FXSystemHash AddParticleSystemExHash(MWorld world, MTexture texture, uint color, MBlendMode blendMode, float spawnInterval, int numUnits,
            int maxUnits, MVector location, float rotationSpeed, float scale, MVector direction, MVector acceleration, float speed,
            float rotationSpeedVariance, float directionVariance, float speedVariance, float lifeTime, float lifeTimeVariance, float timeFadeOut,
            float size, float sizeVariance, bool fadeIn, float fadeInSpeed)
        {
            FXSystemHash e = NewSystem(FXSystemKind.ParticleSystemEx, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetTexture(texture);
            return e;
        }

        public static FXSystemHash AddMultiTextureParticleSystemHash(MWorld world, ArrayList textures, uint color, MBlendMode blendMode, float spawnInterval,
            int numUnits, int maxUnits, MVector location, MVector direction, MVector acceleration, float speed, float directionVariance,
            float speedVariance, float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            FXSystemHash e = NewSystem(FXSystemKind.MultiTextureParticleSystem, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetList(textures);
            return e;
        }

        public static FXSystemHash AddMultiTextureParticleSystemHash(MWorld world, ArrayList textures, uint color, float spawnInterval,
            int numUnits, int maxUnits, MVector location, MVector direction, MVector acceleration, float speed, float directionVariance,
            float speedVariance, float lifeTime, float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            return AddMultiTextureParticleSystemHash(world, textures, color, MBlendMode.Additive, spawnInterval, numUnits, maxUnits, location,
                direction, acceleration, speed, directionVariance, speedVariance, lifeTime, lifeTimeVariance, timeFadeOut, size, sizeVariance);
        }

        public static FXSystemHash AddMultiTextureParticleSystemExHash(MWorld world, ArrayList textures, uint color, MBlendMode blendMode,
            float spawnInterval, int numUnits, int maxUnits, MVector location, float rotationSpeed, float scale, MVector direction,
            MVector acceleration, float speed, float directionVariance, float speedVariance, float rotationSpeedVariance, float lifeTime,
            float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            FXSystemHash e = NewSystem(FXSystemKind.MultiTextureParticleSystemEx, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetList(textures);
            return e;
        }

        public static FXSystemHash AddPhysicsParticleSystemHash(bool fxOnly, float mass, float sphereRadius, int materialIndex, MWorld world,
            MTexture texture, uint color, MBlendMode blendMode, float spawnInterval, int numUnits, int maxUnits, MVector location,
            MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance, float lifeTime,
            float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            FXSystemHash e = NewSystem(FXSystemKind.PhysicsParticleSystem, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetTexture(texture);
            return e;
        }

        public static FXSystemHash AddMultiTexturePhysicsParticleSystemHash(bool fxOnly, float mass, float sphereRadius, int materialIndex, MWorld world,
            ArrayList textures, uint color, MBlendMode blendMode, float spawnInterval, int numUnits, int maxUnits, MVector location,
            MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance, float lifeTime,
            float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance)
        {
            FXSystemHash e = NewSystem(FXSystemKind.PhysicsParticleSystem, world, color, blendMode, spawnInterval, numUnits, location, direction, size);
            e.SetList(textures);
            return e;
        }

        static FXSystemHash NewSystem(FXSystemKind kind, MWorld world, uint color, MBlendMode blendMode, float spawnInterval, int numUnits,
            MVector location, MVector direction, float size)
        {
            FXSystemHash e = Add(kind, world, -1f, location, direction, color);
            e.BlendMode = blendMode;
            e.SpawnInterval = spawnInterval;
            e.NumUnits = numUnits;
            e.Size = size;
            return e;
        }

        static void SetSystem(FXSystemHash effect, uint color, MBlendMode blendMode, float spawnInterval, int numUnits, MVector location,
            MVector direction, float size)
        {
            if (!Live(effect))
                return;
            effect.Color = color;
            effect.BlendMode = blendMode;
            effect.SpawnInterval = spawnInterval;
            effect.NumUnits = numUnits;
            effect.Size = size;
            SetTransformation(effect, location, direction);
        }

        static void SetTransformation(FXSystemHash effect, MVector location, MVector direction)
        {
            if (!Live(effect))
                return;
            if (location != null)
                effect.Location = location.Clone();
            if (direction != null)
                effect.Direction = direction.Clone();
        }

        public static void SetParticleSystemProperties(FXSystemHash effect, uint color, MBlendMode blendMode, float spawnInterval, int numUnits,
            MVector location, MVector direction, MVector acceleration, float speed, float directionVariance, float speedVariance, float lifeTime,
            float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance, MVector positionVariance, bool preventIndoors,
            float yAxisConstraint, int spawnTogetherAmount)
        {
            // Of this long argument list the stub applies only colour, blend mode, spawn interval,
            // unit count, location and direction (each when not null) and size. The motion,
            // variance, indoor, axis-constraint and spawn-together settings are dropped.
            SetSystem(effect, color, blendMode, spawnInterval, numUnits, location, direction, size);
        }

        public static void SetParticleSystemExProperties(FXSystemHash effect, uint color, MBlendMode blendMode, float spawnInterval, int numUnits,
            MVector location, float rotationSpeed, float scale, MVector direction, MVector acceleration, float speed, float directionVariance,
            float speedVariance, float rotationSpeedVariance, bool rotationVarianceSigned, float lifeTime, float lifeTimeVariance,
            float timeFadeOut, float size, float sizeVariance, MVector positionVariance, bool preventIndoors, float yAxisConstraint,
            int spawnTogetherAmount, bool fadeIn, float fadeInSpeed)
        {
            SetSystem(effect, color, blendMode, spawnInterval, numUnits, location, direction, size);
        }

        public static void SetMultiTextureParticleSystemExProperties(FXSystemHash effect, uint color, MBlendMode blendMode, float spawnInterval,
            int numUnits, MVector location, float rotationSpeed, float scale, MVector direction, MVector acceleration, float speed,
            float directionVariance, float speedVariance, float rotationSpeedVariance, bool rotationVarianceSigned, float lifeTime,
            float lifeTimeVariance, float timeFadeOut, float size, float sizeVariance, MVector positionVariance, bool preventIndoors,
            float yAxisConstraint, int spawnTogetherAmount)
        {
            SetSystem(effect, color, blendMode, spawnInterval, numUnits, location, direction, size);
        }

        public static void SetPhysicsParticleSystemProperties(FXSystemHash effect, int numUnits, bool fxOnly, float mass, float sphereRadius,
            int materialIndex, int shapeGroup, int actorGroup, float forceMultiplier)
        {
            // Only the unit count is stored. The mass, sphere radius, material index, groups and
            // force multiplier given here have no effect in this stub.
            if (Live(effect))
                effect.NumUnits = numUnits;
        }

        public static void ApplyForceToPhysicsParticleSystem(FXSystemHash effect, MVector origin, float magnitude, bool pushAway, bool isImpulse)
        {
            if (!Live(effect))
                return;
            // The stub moves no particles. It only records the origin and a signed magnitude, so
            // pushAway false with magnitude 5 stores -5. The isImpulse flag is ignored.
            effect.LastForceOrigin = origin != null ? origin.Clone() : null;
            effect.LastForceMagnitude = pushAway ? magnitude : -magnitude;
        }

        public static void SetParticleSystemColor(FXSystemHash effect, uint color)
        {
            if (Live(effect))
                effect.Color = color;
        }

        public static void SetParticleSystemTransformationAndHidden(FXSystemHash effect, MVector location, MVector direction, bool hidden)
        {
            if (!Live(effect))
                return;
            SetTransformation(effect, location, direction);
            effect.IsHidden = hidden;
        }

        public static void SetParticleSystemTransformationAndHidden(FXSystemHash effect, MVector location, MMatrix rotation, bool hidden)
        {
            SetParticleSystemTransformationAndHidden(effect, location, rotation != null ? rotation.GetDir() : null, hidden);
        }

        public static void SetParticleSystem_StartAllParticlesSpawned(FXSystemHash effect, bool startAllSpawned)
        {
            if (Live(effect))
                effect.StartAllParticlesSpawned = startAllSpawned;
        }

        public static void StartSpawningParticles(FXSystemHash effect)
        {
            if (Live(effect))
                effect.Spawning = true;
        }

        public static void StopSpawningParticles(FXSystemHash effect)
        {
            if (Live(effect))
                effect.Spawning = false;
        }

        public static void FlushParticleSystem(FXSystemHash effect)
        {
            if (Live(effect))
                effect.Flushes++;
        }

        public static void SetEffectHidden(FXSystemHash effect, bool hidden)
        {
            if (Live(effect))
                effect.IsHidden = hidden;
        }

        public static void SetEffectSorting(FXSystemHash effect, bool sorting)
        {
            if (Live(effect))
                effect.Sorting = sorting;
        }

        public static void SetEffectFrustumCulling(FXSystemHash effect, bool culling)
        {
            if (Live(effect))
                effect.FrustumCulling = culling;
        }

        public static void SetEffectWorld(FXSystemHash effect, MWorld world)
        {
            if (Live(effect))
                effect.World = world;
        }

        // Particle trails, until destroyed.

        public static FXSystemHash ParticleTrail_AddSystemHash(MWorld world)
        {
            return Add(FXSystemKind.ParticleTrail, world, -1f, null, null, MHelpers.FullBrightColor);
        }

        public static void ParticleTrail_IsAlive(FXSystemHash effect, bool alive)
        {
            if (Live(effect))
                effect.Spawning = alive;
        }

        public static void ParticleTrail_SetMaterials(FXSystemHash effect, MMaterial[] materials)
        {
            if (Live(effect))
                effect.SetList(materials);
        }

        public static void ParticleTrail_SetTextures(FXSystemHash effect, MTexture[] textures)
        {
            if (Live(effect))
                effect.SetList(textures);
        }

        public static void ParticleTrail_AddMaterial(FXSystemHash effect, MMaterial material)
        {
            if (Live(effect) && material != null)
                effect.Materials.Add(material);
        }

        public static void ParticleTrail_AddTexture(FXSystemHash effect, MTexture texture)
        {
            if (Live(effect) && texture != null)
                effect.Textures.Add(texture);
        }

        public static void ParticleTrail_SetParticleColor(FXSystemHash effect, uint color)
        {
            if (Live(effect))
                effect.Color = color;
        }

        /// <summary>
        /// This body is empty, so a trail's billboard texture settings are ignored by this stub.
        /// </summary>
        public static void ParticleTrail_SetBillboardTexture(FXSystemHash effect, MTexture texture, MBlendMode blendMode, float startSize,
            float endSize, float distance, uint color)
        {
        }

        /// <summary>
        /// This body is empty, so a trail's billboard material settings are ignored by this stub.
        /// </summary>
        public static void ParticleTrail_SetBillboardMaterial(FXSystemHash effect, MMaterial material, MBlendMode blendMode, float startSize,
            float endSize, float distance, uint color)
        {
        }

        public static void ParticleTrail_AddNode(FXSystemHash effect, MVector location)
        {
            if (!Live(effect) || location == null)
                return;
            effect.Nodes.Add(location.Clone());
            if (effect.Nodes.Count > MaxTrailNodes)
                effect.Nodes.RemoveAt(0);
            effect.Location = location.Clone();
        }

        public static void ParticleTrail_AddNode(FXSystemHash effect, MVector location, uint color)
        {
            // This overload drops the colour and only appends the node. The direction and speed
            // overloads below likewise keep only the location.
            ParticleTrail_AddNode(effect, location);
        }

        public static void ParticleTrail_AddNode(FXSystemHash effect, MVector location, MVector direction, float speed)
        {
            ParticleTrail_AddNode(effect, location);
        }

        public static void ParticleTrail_AddNode(FXSystemHash effect, MVector location, MVector direction, float speed, uint color)
        {
            ParticleTrail_AddNode(effect, location);
        }

        public static void ParticleTrail_AddBreak(FXSystemHash effect)
        {
            if (Live(effect))
                effect.Breaks++;
        }

        public static void ParticleTrail_SetProperties(FXSystemHash effect, float initialTimeFadeIn, float textureAnimateDelay, bool animateTextures,
            MBlendMode blendMode, float startSize, float startSizeVariance, float endSize, MVector direction, MVector acceleration, float speed,
            float speedVariance, float lifeTime, float lifeTimeVariance, float timeFadeIn, float timeFadeOut, uint color, float alphaMultiplier)
        {
            if (!Live(effect))
                return;
            // The stub keeps only the blend mode, start size and colour. Every fade, animation,
            // motion and size-variance argument is ignored.
            effect.BlendMode = blendMode;
            effect.Size = startSize;
            effect.Color = color;
        }

        /// <summary>
        /// The empty bodies from here to the end of the class do nothing in this stub, so these
        /// trail placement, rotation and link-rendering switches leave the handle unchanged.
        /// </summary>
        public static void ParticleTrail_ActivateVariableBillboardPlacement(FXSystemHash effect, bool active)
        {
        }

        public static void ParticleTrail_SetVariableBillboardPlacementParams(FXSystemHash effect, float minDistance, float maxDistance)
        {
        }

        public static void ParticleTrail_ActivateBillboardRotation(FXSystemHash effect, bool active)
        {
        }

        public static void ParticleTrail_SetBillboardRotationParams(FXSystemHash effect, float rotationSpeed, float rotationSpeedVariance)
        {
        }

        public static void ParticleTrail_ActivateAdvancedRenderParticleLinkRendering(FXSystemHash effect, bool active)
        {
        }
    }
}

/*
 * Animates electric bolts as MFXManager lasers. SmallElectricBolt makes one short flickering laser
 * around a point: it cycles its texture every 0.06 s, redraws width and endpoints every 0.03 s,
 * and randomizes alpha each tick, fading over its last 0.1 s. LightningBoltFX stretches a laser
 * between two points, picks a random texture and width each tick and fades over its last 0.2 s;
 * both can follow a network actor. BlackLightningBoltFX has the same texture and width flicker,
 * with no tracking or fade. Each class owns its laser hash and releases it in Destroy.
 */
using ScriptingSystem;
using CellFactor;

public class SmallElectricBolt : FXSystem
{
    public static string ClassName = "SmallElectricBolt";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    /// <summary>
    /// EffectTextures and EffectTexturesRed share curTextureIndex, whose wrap is checked against
    /// EffectTextures.Length only, so both arrays must keep the same length.
    /// </summary>
    private static MMaterial[] EffectTextures =
    {
        MPrecacher.PrecacheMaterial(ClassName,"lightning01.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"lightning02.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"lightning03.xml")        
    };

    private static MMaterial[] EffectTexturesRed =
    {
        MPrecacher.PrecacheMaterial(ClassName,"lightning01_red.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"lightning02_red.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"lightning03_red.xml")        
    };

    protected FXSystemHash laserSystemHash;
    /// <summary>
    /// Random starting frame in 0..2, chosen when the object is created.
    /// </summary>
    protected int curTextureIndex = MHelpers.random.Next(EffectTextures.Length);
    protected float TextureSwitchTimer;    
    protected float LengthSwitchTimer;
    protected MVector Direction;
    /// <summary>
    /// -1 marks a bolt with no actor to follow; Tick skips tracking then. A real NetworkID is
    /// stored as int and cast back to ushort for lookup.
    /// </summary>
    private int RelativeActorID = -1;
    /// <summary>
    /// Offset in the actor's own rotated frame, from which Tick rebuilds the world position after
    /// the actor moves or turns.
    /// </summary>
    private MVector RelativeLocation;
    private bool IsRed = false;

    public SmallElectricBolt(MWorld world, MVector location, MVector dir) :
        base(world)
    {
        Precache();
        Location = location;
        // Endpoints lie at -0.5 to -0.7 and +0.5 to +0.7 times Direction from Location, so with a
        // unit dir the bolt spans 0.35 to 0.49 units.
        Direction = 0.35f * dir;

        // Initial width is random in [0.25, 0.55).
        laserSystemHash = MFXManager.AddLaser(world, EffectTextures[curTextureIndex], MHelpers.FullBrightColor,
            0.25f + 0.3f * (float)MHelpers.random.NextDouble(),
            Location + (-0.5f - 0.2f * (float)MHelpers.random.NextDouble()) * Direction,
             Location + (0.5f + 0.2f * (float)MHelpers.random.NextDouble()) * Direction
             );
        // Both timers count down in Tick and are reset to these same periods when they drop below
        // 0.
        TextureSwitchTimer = 0.06f;
        LengthSwitchTimer = 0.03f;
        LifeTime = 0.2f;
    }

    public SmallElectricBolt(MWorld world, MVector location, MVector dir, MNetworkActor relative, bool isRed) :
        base(world)
    {
        Precache();
        Location = location;
        Direction = 0.35f * dir;
        TextureSwitchTimer = 0.06f;
        LengthSwitchTimer = 0.03f;
        LifeTime = 0.2f;

        // Subtracting the actor position and applying the inverse rotation gives actor-local
        // coordinates; Tick applies the rotation back. The relative argument must not be null,
        // because its members are read here.
        RelativeLocation = relative.Rotation.GetRotationMatrix().Inverse() * (location - relative.Location);
        RelativeActorID = relative.NetworkID;
        IsRed = isRed;
                
        if (IsRed)
        {
            laserSystemHash = MFXManager.AddLaser(world, EffectTexturesRed[curTextureIndex], MHelpers.FullBrightColor,
            0.25f + 0.3f * (float)MHelpers.random.NextDouble(),
            Location + (-0.5f - 0.2f * (float)MHelpers.random.NextDouble()) * Direction,
             Location + (0.5f + 0.2f * (float)MHelpers.random.NextDouble()) * Direction
             );
        }
        else
        {
            laserSystemHash = MFXManager.AddLaser(world, EffectTextures[curTextureIndex], MHelpers.FullBrightColor,
            0.25f + 0.3f * (float)MHelpers.random.NextDouble(),
            Location + (-0.5f - 0.2f * (float)MHelpers.random.NextDouble()) * Direction,
             Location + (0.5f + 0.2f * (float)MHelpers.random.NextDouble()) * Direction
             );
        }
    }

    public override void Tick()
    {
        if (RelativeActorID != -1)
        {
            MNetworkActor relative = MNetworkActor.FindFromID((ushort)RelativeActorID);
            // If the actor is not found, the bolt keeps its last Location and endpoints.
            if (relative != null)
            {
                Location = relative.Location + relative.Rotation * RelativeLocation;

                MFXManager.SetLaserEndPoints(laserSystemHash,
                Location + (-0.5f - 0.2f * (float)MHelpers.random.NextDouble()) * Direction,
                 Location + (0.5f + 0.2f * (float)MHelpers.random.NextDouble()) * Direction
                 );
            }
        }

        TextureSwitchTimer -= MHelpers.DeltaTime;
        if (TextureSwitchTimer < 0)
        {
            TextureSwitchTimer = 0.06f;
            // The frame advances every 0.06 s and wraps from 2 back to 0.
            curTextureIndex++;
            if (curTextureIndex >= EffectTextures.Length)
                curTextureIndex = 0;

            if (IsRed)
            {
                MFXManager.SetLaserMaterial(laserSystemHash, EffectTexturesRed[curTextureIndex]);
            }
            else
            {
                MFXManager.SetLaserMaterial(laserSystemHash, EffectTextures[curTextureIndex]);
            }            
        }

        LengthSwitchTimer -= MHelpers.DeltaTime;
        if (LengthSwitchTimer < 0)
        {
            LengthSwitchTimer = 0.03f;
            // Later widths are 0.35 times the initial range, about 0.0875 to 0.1925.
            MFXManager.SetLaserWidth(laserSystemHash, 0.35f *
                (0.25f + 0.3f * (float)MHelpers.random.NextDouble()));

            // New endpoints every 0.03 s make the length jitter between 1.0 and 1.4 times
            // Direction.
            MFXManager.SetLaserEndPoints(laserSystemHash,
                Location + (-0.5f - 0.2f * (float)MHelpers.random.NextDouble()) * Direction,
                 Location + (0.5f + 0.2f * (float)MHelpers.random.NextDouble()) * Direction
                 );
        }

        // Alpha is random from 80 to 255 on every tick; in the last 0.1 s it is scaled down, so
        // LifeTime 0.05 gives 40 to 127.
        float lifeFactor = 1.0f;
        if (LifeTime < 0.1f)
            lifeFactor = LifeTime / 0.1f;

        MFXManager.SetLaserColor(laserSystemHash, MHelpers.ColorFromRGBA(255, 255, 255,
            (int)(lifeFactor * (80f + 175f * (float)MHelpers.random.NextDouble()))));
    }

    public override void Destroy()
    {
        // Releases the laser that MFXManager holds for this bolt.
        MFXManager.DestroyEffect(laserSystemHash);
    }

}

public class LightningBoltFX : FXSystem
{
        public static string ClassName = "LightningBoltFX";
        private static bool HasCached = false;

        public static void Precache()
        {
            // Once the precacher has reported success, later calls skip it.
            if (!HasCached)
                HasCached = MPrecacher.Precache(ClassName, HasCached);
        }

        private static MMaterial[] EffectTextures =
        {
        MPrecacher.PrecacheMaterial(ClassName,"lightningtileB_01.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"lightningtileB_02.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"lightningtileB_03.xml")        
        };

        MVector startPoint = new MVector();
        MVector endPoint = new MVector();
        private MVector RelativeStartLocation;
        private MVector RelativeEndLocation;

        /// <summary>
        /// -1 means no actor to follow; the second constructor sets it from relative.NetworkID.
        /// </summary>
        private int RelativeActorID = -1;

        private FXSystemHash laserSystemHash;
        private float SizeFactor = 1.0f;

        public LightningBoltFX(MWorld world, MVector start, MVector end, float lifeTime, float sizeFactor) :
            base(world, lifeTime)
        {
            Precache();
            this.SizeFactor = sizeFactor;
            // There is only an upper clamp, so the width at creation is at most 1.2 × 0.25 = 0.3.
            if (this.SizeFactor > 1.2f)
                this.SizeFactor = 1.2f;

            // startPoint and endPoint are filled from the given vectors through Copy, the same way
            // SetEndPoints does.
            start.Copy(startPoint);
            end.Copy(endPoint);

            laserSystemHash = MFXManager.AddLaser(world, EffectTextures[0], MHelpers.FullBrightColor,
            this.SizeFactor * 0.25f,
            start,
             end
             );
        }

        public LightningBoltFX(MWorld world, MVector start, MVector end, float lifeTime, float sizeFactor, MNetworkActor relative) :
            base(world, lifeTime)
        {
            Precache();
            this.SizeFactor = sizeFactor;
            if (this.SizeFactor > 1.2f)
                this.SizeFactor = 1.2f;

            start.Copy(startPoint);
            end.Copy(endPoint);

            // Both endpoints are stored in the actor's local frame, as in SmallElectricBolt, and
            // rebuilt in Tick through SetEndPoints.
            RelativeStartLocation = relative.Rotation.GetRotationMatrix().Inverse() * (start - relative.Location);
            RelativeEndLocation = relative.Rotation.GetRotationMatrix().Inverse() * (end - relative.Location);

            RelativeActorID = relative.NetworkID;

            laserSystemHash = MFXManager.AddLaser(world, EffectTextures[0], MHelpers.FullBrightColor,
            this.SizeFactor * 0.25f,
            start,
             end
             );
        }

        public override void Tick()
        {
            if (RelativeActorID != -1)
            {
                MNetworkActor relative = MNetworkActor.FindFromID((ushort)RelativeActorID);
                if (relative != null)
                {
                    SetEndPoints(relative.Location + relative.Rotation * RelativeStartLocation,
                        relative.Location + relative.Rotation * RelativeEndLocation);
                }
            }
            
            // A texture is drawn at random on every tick, so the same tile can repeat on
            // consecutive frames.
            MMaterial mytex = EffectTextures[MHelpers.random.Next(EffectTextures.Length)];
            
            // Width is SizeFactor × [0.18, 0.28), so it shifts every tick.
            MFXManager.SetLaserWidth(laserSystemHash, SizeFactor * (0.18f + 0.1f * (float)MHelpers.random.NextDouble()));

            MFXManager.SetLaserMaterial(laserSystemHash, mytex);

            float lifeFactor = 1.0f;
            // Fades over the last 0.2 s; LifeTime 0.1 gives alpha 127.
            if (LifeTime < 0.2f)
                lifeFactor = LifeTime / 0.2f;

            MFXManager.SetLaserColor(laserSystemHash, MHelpers.ColorFromRGBA(255, 255, 255, (int)(lifeFactor * 255)));

            base.Tick();
        }

        /// <summary>
        /// Moves the stored points and the laser together; Tick calls it for actor tracking, and
        /// owners can call it to move the bolt.
        /// </summary>
        public void SetEndPoints(MVector start, MVector end)
        {
            start.Copy(startPoint);
            end.Copy(endPoint);
            MFXManager.SetLaserEndPoints(laserSystemHash, start, end);
        }

        public override void Destroy()
        {
            MFXManager.DestroyEffect(laserSystemHash);
            laserSystemHash = null;
            base.Destroy();
        }
    
}


/// <summary>
/// Same laser setup as LightningBoltFX with dark tiles, but with no actor tracking and no alpha
/// fade; its color keeps the value it got at creation.
/// </summary>
public class BlackLightningBoltFX : FXSystem
{
        public static string ClassName = "LightningBoltFX";
        private static bool HasCached = false;

        public static void Precache()
        {
            if (!HasCached)
                HasCached = MPrecacher.Precache(ClassName, HasCached);
        }

        private static MMaterial[] EffectTextures =
        {
        MPrecacher.PrecacheMaterial(ClassName,"blacklightningtile_01.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"blacklightningtile_02.xml"),
        MPrecacher.PrecacheMaterial(ClassName,"blacklightningtile_03.xml")        
        };

        MVector startPoint = new MVector();
        MVector endPoint = new MVector();

        private FXSystemHash laserSystemHash;
        private float SizeFactor = 1.0f;

        public BlackLightningBoltFX(MWorld world, MVector start, MVector end, float lifeTime, float sizeFactor) :
            base(world, lifeTime)
        {
            Precache();
            this.SizeFactor = sizeFactor;
            if (this.SizeFactor > 1.2f)
                this.SizeFactor = 1.2f;

            start.Copy(startPoint);
            end.Copy(endPoint);

            laserSystemHash = MFXManager.AddLaser(world, EffectTextures[0], MHelpers.FullBrightColor,
            this.SizeFactor * 0.25f,
            start,
             end
             );
        }
               

        /// <summary>
        /// Only texture and width change here; no color is set after creation.
        /// </summary>
        public override void Tick()
        {
            MMaterial mytex = EffectTextures[MHelpers.random.Next(EffectTextures.Length)];

            MFXManager.SetLaserWidth(laserSystemHash, SizeFactor * (0.18f + 0.1f * (float)MHelpers.random.NextDouble()));

            MFXManager.SetLaserMaterial(laserSystemHash, mytex);

            base.Tick();
        }

        public void SetEndPoints(MVector start, MVector end)
        {
            start.Copy(startPoint);
            end.Copy(endPoint);
            MFXManager.SetLaserEndPoints(laserSystemHash, start, end);
        }

        public override void Destroy()
        {
            MFXManager.DestroyEffect(laserSystemHash);
            laserSystemHash = null;
            base.Destroy();
        }

    
}

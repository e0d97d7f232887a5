/*
 * Runs a helicopter gunner seat's rapid-fire turret gun. The server watches the seat's fire input
 * and, only when it changes, sends a reliable message carrying 1 or 0, which
 * Client_HandleTickMessage turns into IsFiring. PostTick on both sides then calls Fire whenever
 * more than ShootInterval has passed since lastTimeFire, so clients replay shots locally while
 * damage is applied only on the server. HDRRender shows the muzzle laser, flash billboards and
 * smoke for 0.06 seconds after each shot and hides the laser otherwise.
 */
using System;
using ScriptingSystem;
using CellFactor;

public class HelicopterTurretWeapon : Vehicle.SeatWeaponSystem
{

    /// <summary>
    /// Length of each shot's ray; a miss ends at this distance.
    /// </summary>
    const float ShootRange = 200f;

    // Message IDs
    protected const byte MSGID_MACHINGUNFIRING = 212;

    /// <summary>
    /// Key used by every MPrecacher call in this class.
    /// </summary>
    public static string ClassName = "HelicopterTurretWeapon";
    private static bool HasCached = false; 
    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    // Precache
    static MSound[] StaticShootSounds = new MSound[] { MPrecacher.PrecacheSound(ClassName, "Turret6a.wav", false),
                                                       MPrecacher.PrecacheSound(ClassName, "Turret6b.wav", false) };
    static MMaterial MuzzleTexturesTPV = MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflash_tpv.xml");
    static MMaterial StaticGlowTexture = MPrecacher.PrecacheMaterial(ClassName, "corona.xml");
    static MSound OverheatSound = MPrecacher.PrecacheSound(ClassName, "GatlingGunOverheat.wav", false);
    static MMaterial[] MuzzleFlashTex = new MMaterial[] { MPrecacher.PrecacheMaterial(ClassName, "r5_flash1.xml"),
                                                          MPrecacher.PrecacheMaterial(ClassName, "r5_flash2.xml"),
                                                          MPrecacher.PrecacheMaterial(ClassName, "r5_flash3.xml") };

    static MMaterial[] MuzzleFlameTexTPV = new MMaterial[] { MPrecacher.PrecacheMaterial(ClassName, "R5_Flame01.xml"),
                                                             MPrecacher.PrecacheMaterial(ClassName, "R5_Flame02.xml"),
                                                             MPrecacher.PrecacheMaterial(ClassName, "R5_Flame03.xml") };

    static MVector SmokeUpVelocity = new MVector(0.0f, 1.65f, 0.0f);
    static MVector TPVbulletShellOffset = new MVector(0.016f, -0.035f, 0.225f);

    /// <summary>
    /// Per-instance copies of the two shared shoot sounds, cloned in the constructor and disposed
    /// in DisposeResources.
    /// </summary>
    private MSound[] SndShootSounds = new MSound[] { new MSound(), new MSound() };

    FXSystemHash MuzzleLaserSystem;

    /// <summary>
    /// Static, so every instance shares it; each constructor sets it to 2, the bound for Fire's
    /// random sound pick.
    /// </summary>
    static int nNumShootSounds;

    /// <summary>
    /// Time of the last shot, used both for pacing in PostTick and for the flash window in
    /// HDRRender.
    /// </summary>
    private float lastTimeFire = 0.0f;


    /// <summary>
    /// Minimum seconds between shots; HDRRender also uses this value as the flash's forward offset.
    /// </summary>
    const float ShootInterval = 0.1f;
    const float MuzzleFlashTime = 0.05f;
    private float LastMuzzleFlashAlpha = 1.0f;

    MVector TPVmuzzleFlashOffset = new MVector(0, 0, 1);

    float LastSmokeSpawnTime = 0.0f;

    public bool postRenderCalled = false;

    bool ShootSoundIndex = false;

    /// <summary>
    /// Length of the muzzle beam, rerolled per shot in [0.25, 0.5) by Fire and read by HDRRender.
    /// </summary>
    float LastShotFlashSize = 0.5f;

    public HelicopterTurretWeapon(Vehicle.Seat ownerSeat)
        : base(ownerSeat)
    {
        // Precache Static Variables
        HelicopterTurretWeapon.Precache();

        // Laser handle built from the single muzzle texture at width 0.115; Fire and HDRRender
        // place and show it, and DisposeResources destroys it.
        MuzzleLaserSystem = MFXManager.AddLaser(OwnerSeat.Owner.MyWorld, MuzzleTexturesTPV, ScriptingSystem.MHelpers.FullBrightColor, 0.115f, MHelpers.NullVector, MHelpers.VectorForward);

        // Clone static sound cache
        SndShootSounds[0].Clone(StaticShootSounds[0]);
        SndShootSounds[1].Clone(StaticShootSounds[1]);

        nNumShootSounds = SndShootSounds.GetLength(0);
    }

    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        int i;

        switch (message)
        {
            case MSGID_MACHINGUNFIRING:

                // The payload is one int written by the server after the message ID; 1 means
                // firing and any other value means stopped.
                i = OwnerSeat.Owner.ReadInt(packetBuffer);

                IsFiring = i == 1 ? true : false;

                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);

                break;
        }
    }

    public override void DisposeResources()
    {
        MFXManager.DestroyEffect(MuzzleLaserSystem);
        MuzzleLaserSystem = null;

        foreach (MSound snd in SndShootSounds)
            snd.Dispose();

        base.DisposeResources();
    }
    
    public override void PostTick()
    {
        

        // Only the server reads inputs; it compares against the old IsFiring before updating it,
        // so each press and each release sends one reliable message with 1 or 0.
        if (this.IsServer())
        {
            
            
            if (this.OwnerSeat.m_Server_SeatInputs.Fire)
            {
                if (!this.IsFiring)
                {
                    this.OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(this.OwnerSeat, MSGID_MACHINGUNFIRING, MNetworkActor.PACKET_RELIABLE);
                    this.OwnerSeat.Owner.WriteInt(1, MNetworkActor.PACKET_RELIABLE);
                }

                IsFiring = true;
            }
            else
            {
                if (this.IsFiring)
                {
                    this.OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(this.OwnerSeat, MSGID_MACHINGUNFIRING, MNetworkActor.PACKET_RELIABLE);
                    this.OwnerSeat.Owner.WriteInt(0, MNetworkActor.PACKET_RELIABLE);
                }

                IsFiring = false;
            }



        }
        // Runs on server and client alike. The check is strictly greater than 0.1, so each shot
        // comes on the first tick after 0.1 seconds have passed, and the real rate depends on tick
        // length.
        if (MHelpers.Seconds - lastTimeFire > ShootInterval && IsFiring)
        {
            Fire();
            lastTimeFire = MHelpers.Seconds;
        }
    }

    public override void RenderHUD()
    {

    }

    public override void OnRender(MCamera camera)
    {

    }

    public override void HDRRender(MCamera camera)
    {
        base.HDRRender(camera);

        // Effects draw for 0.06 seconds after a shot. Positions use the unnegated direction: flame
        // and blue glow at 0.1, orange glow at 0.05, flash at 0.12; the laser runs from 0.177 back
        // toward the shoot location by LastShotFlashSize, matching the endpoints Fire set.
        if (MHelpers.Seconds - lastTimeFire < 0.06f)
        {
            MVector pos = OwnerSeat.GetShootLocation();
            MVector m = OwnerSeat.GetShootRotation().GetDir();

            MVector muzzlePos = pos + m * ShootInterval;
            
            MVector forw = pos + m * 0.177f;
            MFXManager.SetLaserEndPoints(MuzzleLaserSystem, forw, forw + m * -LastShotFlashSize);
            MFXManager.SetEffectHidden(MuzzleLaserSystem, false);

            MFXManager.QueueShadedBillBoardRotated(camera, muzzlePos, muzzlePos, 0.17f, MHelpers.random.Next(360), MHelpers.ColorFromRGBA(255, 255, 255, 220), MuzzleFlameTexTPV[MHelpers.random.Next(MuzzleFlameTexTPV.Length)], MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);
            MFXManager.QueueShadedBillBoard(camera, muzzlePos, 0.17f, MHelpers.ColorFromRGBA(50, 150, 255, 220), StaticGlowTexture, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

            muzzlePos += m * -0.05f;

            MFXManager.QueueShadedBillBoard(camera, muzzlePos, 0.17f, MHelpers.ColorFromRGBA(250, 190, 50, 220), StaticGlowTexture, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

            muzzlePos += m * (0.07f);

            MFXManager.QueueShadedBillBoardRotated(camera, muzzlePos, muzzlePos, 0.3f, MHelpers.random.Next(360), MHelpers.ColorFromRGBA(255, 255, 255, 150), MuzzleFlashTex[MHelpers.random.Next(MuzzleFlashTex.Length)], MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

            // Spawns smoke at most every 0.04 seconds, rising at one unit per second from the
            // flash position.
            if (MHelpers.Seconds - LastSmokeSpawnTime >= 0.04f)
            {
                LastSmokeSpawnTime = MHelpers.Seconds;
                TinySmoke smoke = new TinySmoke(OwnerSeat.Owner.MyWorld, muzzlePos, 0.6f);
                smoke.Velocity.Set(0.0f, 1.0f, 0.0f);
            }
        }
        else
            MFXManager.SetEffectHidden(MuzzleLaserSystem, true);
    }

    // Fire Logic
    public override void Fire()
    {
        // Without a passenger there is no shot, no turret spin and no effects.
        if (OwnerSeat.Passenger == null)
            return;
        LastShotFlashSize = 0.25f + 0.25f * (float)MHelpers.random.NextDouble();

        ((HelicopterTurretGunnerSeat)this.OwnerSeat).TurretRotation += 20.0f;

        // Each shot spins the seat's turret 20 degrees, and the cast requires a
        // HelicopterTurretGunnerSeat. The reset happens only once the value passes 360, so it runs
        // 0, 20, ..., 360, then 0 again.
        if (((HelicopterTurretGunnerSeat)this.OwnerSeat).TurretRotation > 360.0f)
            ((HelicopterTurretGunnerSeat)this.OwnerSeat).TurretRotation = 0.0f;

        MVector pos = OwnerSeat.GetShootLocation();
        // The turret frame faces backward, so m, its negated direction, is the shot direction (as
        // the seat's GetShootDir gives it); the beam starts just behind the muzzle.
        MVector m = -OwnerSeat.GetShootRotation().GetDir();

        // Gives the beam a random alpha from 90 to 149 per shot.
        MFXManager.SetLaserColor(this.MuzzleLaserSystem, MHelpers.ColorFromRGBA(255, 255, 255, MHelpers.random.Next(60) + 90));
        MFXManager.SetEffectHidden(this.MuzzleLaserSystem, false);

        MVector forw = pos + m * -0.177f;
        MFXManager.SetLaserEndPoints(MuzzleLaserSystem, forw, forw + m * LastShotFlashSize);

        MVector shotDir = new MVector(m);

        // A muzzle light one unit along the shot that fades over 0.125 seconds.
        MLight muzzleLight = new MLight(OwnerSeat.Owner.MyWorld);
        muzzleLight.Location = pos + m;
        muzzleLight.Diffuse.Set(1.0f, 0.65f, 0.3f, 1.0f);
        muzzleLight.Intensity = 2.5f;
        muzzleLight.Range = 10.0f;
        muzzleLight.AddKeyFrame(10.0f, muzzleLight.Diffuse, 0.0f, 0.125f);
        muzzleLight.LifeTime = 0.125f;

        ShootSoundIndex = !ShootSoundIndex;

        SndShootSounds[MHelpers.random.Next(nNumShootSounds)].Play(OwnerSeat.Location, MHelpers.NullVector, 950, MSoundFlags.NONE, 1.0f);

        MCollisionInfo info = new MCollisionInfo();

        MVector endPoint = pos + m * ShootRange;

        // On a miss, the ray's end point is used as the hit point. On a hit, impact effects play,
        // and on the server only a Destroyable takes 85 bullet damage with a push of 15 along the
        // shot.
        if (!OwnerSeat.Owner.MyWorld.CollisionCheckRay(OwnerSeat.Owner, pos, endPoint, MCheckType.STATICGEOMETRY | MCheckType.ENTITIES, info))
            info.point = endPoint;
        else
        {
            MaterialHelper.Instance.DoImpactFX(OwnerSeat.Owner.MyWorld, MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_TINYSLUG,
                                               info.mat, info.point, info.normal, 15.0f, 0.75f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_TINYSLUG, info.touched);

            if (OwnerSeat.Owner.MyWorld.IsServer && info.touched != null && info.touched is Destroyable)
                ((Destroyable)info.touched).Server_TakeDamage(DamageType.BULLET, 85, OwnerSeat.Passenger,
                                                              info.point, m * 15.0f, 0.0f);
        }

        // Dedicated servers stop after damage, skipping the whiz, shell and tracer.
        if (MHelpers.IsDedicated())
            return;

        if (!OwnerSeat.Passenger.IsLocalPlayer)
            AssaultRifle.DoBulletWhizStatic(pos, info.point);

        // The shell velocity is built in the seat's local frame, with x in [-3.4, -1.2), y in
        // [3.35, 5.25) and z in [1.5, 2.9), then rotated into world space by the seat rotation.
        MMatrix tmpRot = OwnerSeat.Rotation;
        MVector localVelocity = new MVector((float)-3.4f + 2.2f * (float)MHelpers.random.NextDouble(), (float)(3.35f + 1.9f * (float)MHelpers.random.NextDouble()), (float)(1.5f + 1.4f * (float)MHelpers.random.NextDouble()));
        MVector globalBulletShellOffset = tmpRot * localVelocity;

        new BulletShell(OwnerSeat.Owner.MyWorld, pos, tmpRot, globalBulletShellOffset);

        // The tracer starts one unit along the shot, moves at 70 and ends at the hit point or
        // range end.
        new BulletTracer(OwnerSeat.Owner.MyWorld, pos + shotDir, shotDir * 70.0f, info.point, .14f);
    }
}

/*
 * Runs a vehicle gunner seat's two weapons: a hitscan machine gun on the primary fire input and
 * paired rockets on the alternate input. On the server, PostTick reads the seat inputs, paces
 * shots with timers, and sends reliable seat messages when the gun starts or stops and when
 * rockets begin or finish reloading. Client_HandleTickMessage applies those messages, and the
 * client's PostTick then replays gun shots on its own 0.10 second clock. Fire raises doPostEffect,
 * which OnRender and HDRRender read to draw the muzzle laser, smoke and flash billboards.
 * HDRRender clears the flag, and PostTick hides the laser every tick, so the laser shows only on
 * shot frames.
 */
using System;
using ScriptingSystem;
using CellFactor;

public class BuggyGunnerRocketWeapon : Vehicle.SeatWeaponSystem
{

    /// <summary>
    /// Length in world units of the ray each machine gun shot casts; a shot that hits nothing ends
    /// at this distance.
    /// </summary>
    const float ShootRange = 200f;

    // Message IDs
    protected const byte MSGID_MACHINGUNSTARTSHOOTING = 54;
    protected const byte MSGID_MACHINGUNSTOPSHOOTING = 67;
    protected const byte MSGID_ROCKETSRELOADING = 33;
    protected const byte MSGID_ROCKETSDONERELOADING = 44;

    /// <summary>
    /// Key passed to every MPrecacher call in this class, grouping this weapon's cached sounds and
    /// materials.
    /// </summary>
    public static string ClassName = "BuggyRocketWeaponBuggyGunnerRocketWeapon";
    private static bool HasCached = false;
    /// <summary>
    /// Chooses the side the next rocket leaves from: FireRockets forces RocketOffset.x negative
    /// when true and positive when false, then flips this flag after each rocket, so rockets
    /// alternate between the two sides.
    /// </summary>
    public bool WhichSide = true;
    public static void Precache()
    {
        // MPrecacher.Precache receives the current flag and returns the new one, so each
        // constructor's call passes on what the previous call returned.
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    // Precache
    static MMaterial StaticGlowTexture = MPrecacher.PrecacheMaterial(ClassName, "corona.xml");
    static MSound[] StaticShootSounds = new MSound[] { MPrecacher.PrecacheSound(ClassName, "Turret6a.wav", false),
                                                       MPrecacher.PrecacheSound(ClassName, "Turret6b.wav", false) };

    static MMaterial[] MuzzleTexturesTPV = new MMaterial[] { MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflash_tpv.xml"),
                                                             MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflash01_tpv.xml") };

    static MMaterial[] MuzzleFlashTex = new MMaterial[] { MPrecacher.PrecacheMaterial(ClassName, "r5_flash1.xml"),
                                                          MPrecacher.PrecacheMaterial(ClassName, "r5_flash2.xml"),
                                                          MPrecacher.PrecacheMaterial(ClassName, "r5_flash3.xml") };

    static MMaterial[] MuzzleFlameTexTPV = new MMaterial[] { MPrecacher.PrecacheMaterial(ClassName, "R5_Flame01.xml"),
                                                             MPrecacher.PrecacheMaterial(ClassName, "R5_Flame02.xml"),
                                                             MPrecacher.PrecacheMaterial(ClassName, "R5_Flame03.xml") };

    static MVector GlowOffset = new MVector(0.0f, 0.1f, 0.3f);                       
    static MVector TPVbulletShellOffset = new MVector(0.016f, -0.035f, 0.225f);
    static MVector SmokeSpawnOffset = new MVector(0, 0.075f, 0.5f);

    /// <summary>
    /// Per-instance copies of the two static shoot sounds, filled by Clone in the constructor and
    /// disposed in DisposeResources, which leaves the static originals alone.
    /// </summary>
    private MSound[] SndShootSounds = new MSound[] { new MSound(), new MSound() };

    private int nNumShootSounds;

    /// <summary>
    /// Handle of the muzzle laser effect created in the constructor; PostTick hides it every tick,
    /// OnRender shows it again on frames after a shot, and DisposeResources destroys it.
    /// </summary>
    FXSystemHash MuzzleLaserSystem;
    /// <summary>
    /// Server-side record of IsFiring from the previous tick, compared against the current value so
    /// the start and stop messages go out only on a change.
    /// </summary>
    public bool WasFiring = false;

    public float LastRocketFireTime = 0.0f;
    /// <summary>
    /// Counts down by DeltaTime while the gun fires; each time it drops below zero a shot goes out
    /// and it is reset to 0.10, giving about ten shots a second. Starting at zero makes the first
    /// shot immediate.
    /// </summary>
    public float MachinGunFireTimer = 0.0f;

    /// <summary>
    /// Shots left in the current pair; when it reaches zero it is reset from RocketCycleStart and
    /// the one second cycle wait begins.
    /// </summary>
    public int RocketCycleCount = 2;//Rockets are fired two at a time
    public int RocketCycleStart = 2;

    /// <summary>
    /// Set when a pair is finished and cleared only when the alternate input is released, so each
    /// pair needs a fresh press.
    /// </summary>
    public bool RocketHeldFiring = false;
    /// <summary>
    /// Grows by DeltaTime in PostTick while ReloadingRockets is set, measuring seconds since the
    /// reload was started or announced.
    /// </summary>
    public float RocketReloadTimeLeft = 0.0f;
    /// <summary>
    /// Grows by DeltaTime in PostTick while RocketHeldFiring is set, measuring seconds since the
    /// last pair finished.
    /// </summary>
    public float RocketCycleTimeLeft = 0.0f;
    public bool ReloadingRockets = false;

    /// <summary>
    /// Pairs left before a reload; FireRockets decrements it after each finished pair and starts a
    /// reload on zero, restoring it from RocketNumCyclesStart.
    /// </summary>
    public int RocketNumCycles = 2;
    public int RocketNumCyclesStart = 2;

    /// <summary>
    /// Timestamps in MHelpers.Seconds that are compared against RocketReloadTimeWait and
    /// RocketCycleTimeWait.
    /// </summary>
    public float RocketReloadTimeBegin = 0.0f;
    public float RocketCycleTimeBegin = 0.0f;

    /// <summary>
    /// Minimum gap PostTick keeps between rocket attempts while the alternate input is held.
    /// </summary>
    public float RocketInternalFireTime = 0.2f;

    /// <summary>
    /// Decremented per rocket and reset to 4 when a reload begins; with the defaults, two pairs of
    /// two use all four.
    /// </summary>
    public int RocketsLeft = 4;

    public float RocketReloadTimeWait = 2.0f;
    public float RocketCycleTimeWait = 1.0f;

    /// <summary>
    /// Rocket spawn offset in the shoot rotation's frame; only the sign of x changes, set through
    /// WhichSide.
    /// </summary>
    MVector RocketOffset = new MVector(.59f, -0.30f, -.5f);

    float LastShotFlashSize = 0.5f;

    /// <summary>
    /// Set by Fire and cleared at the end of HDRRender; while set, OnRender and HDRRender draw the
    /// muzzle effects.
    /// </summary>
    public bool doPostEffect = false;

    /// <summary>
    /// Time of the last smoke puff from OnRender, limiting puffs to one every 0.05 seconds.
    /// </summary>
    float LastSmokeSpawnTime = 0.0f;

    bool ShootSoundIndex = false;


    public BuggyGunnerRocketWeapon(Vehicle.Seat ownerSeat)
        : base(ownerSeat)
    {
        // Creates the laser that OnRender later repositions, using the first third-person muzzle
        // texture at width 0.12 and pointing forward from the origin until endpoints are set.
        MuzzleLaserSystem = MFXManager.AddLaser(this.OwnerSeat.Owner.MyWorld, BuggyGunnerRocketWeapon.MuzzleTexturesTPV[0], ScriptingSystem.MHelpers.FullBrightColor, 0.12f, MHelpers.NullVector, MHelpers.VectorForward);

        IsFiring = false;

        // Precache Static Variables
        BuggyGunnerRocketWeapon.Precache();

        // Clone static sound cache
        SndShootSounds[0].Clone(StaticShootSounds[0]);
        SndShootSounds[1].Clone(StaticShootSounds[1]);

        // Two, the size of SndShootSounds; Fire uses it as the bound for its random sound pick.
        nNumShootSounds = SndShootSounds.GetLength(0);
    }

    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {

        // Applies the server's reliable seat messages; any ID not handled here goes to the base
        // class.
        switch (message)
        {

            case MSGID_MACHINGUNSTARTSHOOTING:

                IsFiring = true;

                break;

            case MSGID_MACHINGUNSTOPSHOOTING:

                IsFiring = false;

                break;

            case MSGID_ROCKETSRELOADING:

                // Starting a reload zeroes the elapsed-time counter so PostTick counts up from
                // now.
                RocketReloadTimeLeft = 0.0f;
                ReloadingRockets = true;

                break;

            case MSGID_ROCKETSDONERELOADING:

                ReloadingRockets = false;
                RocketReloadTimeLeft = 0.0f;

                break;

            default:

                base.Client_HandleTickMessage(message, packetBuffer);

                break;
        }
    }

    public override void DisposeResources()
    {
        // Destroys the laser and disposes the per-instance sounds before the base class releases
        // its own resources.
        MFXManager.DestroyEffect(MuzzleLaserSystem);
        MuzzleLaserSystem = null;

        foreach (MSound snd in SndShootSounds)
            snd.Dispose();

        base.DisposeResources();
    }

    public override void PostTick()
    {
        MFXManager.SetEffectHidden(MuzzleLaserSystem, true);

        // Both counters advance on server and client alike, before the server branch can return
        // early.
        if (ReloadingRockets)
            RocketReloadTimeLeft += MHelpers.DeltaTime;

        if (RocketHeldFiring)
            RocketCycleTimeLeft += MHelpers.DeltaTime;

        if (IsServer())
        {

            // For 1.5 seconds after the seat was last activated, the server skips the reload check
            // and all input handling.
            if (MHelpers.Seconds - this.OwnerSeat.LastActivateTime < 1.5f)
                return;

            //Check if we are done reloading then

            if (MHelpers.Seconds - RocketReloadTimeBegin > RocketReloadTimeWait)
            {
                // The done message goes out only once, on the tick the reload flag is still set;
                // later ticks that pass the time test just keep it false.
                if (this.ReloadingRockets)
                {
                    //since we are reloading and times up, we should tell the client that we are not reloading anymore
                    this.OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(this.OwnerSeat, MSGID_ROCKETSDONERELOADING, MNetworkActor.PACKET_RELIABLE);
                }
                ReloadingRockets = false;
            }

            // Rockets fire only while alternate fire is held, no finished pair is waiting for
            // release, and RocketInternalFireTime has passed since the last attempt. The timestamp
            // is updated after every call, including calls FireRockets rejects during a cycle wait
            // or reload.
            if (this.OwnerSeat.m_Server_SeatInputs.AltFire)
            {
                if (!RocketHeldFiring)
                    if (MHelpers.Seconds - LastRocketFireTime > RocketInternalFireTime)
                    {
                        this.FireRockets();
                        LastRocketFireTime = MHelpers.Seconds;
                    }
            }
            else
                RocketHeldFiring = false;

            // While primary fire is held the timer counts down, and a shot goes out each time it
            // dips below zero; IsFiring becomes true on that first shot, not on the press itself.
            if (this.OwnerSeat.m_Server_SeatInputs.Fire)
            {
                this.MachinGunFireTimer -= MHelpers.DeltaTime;
                if (this.MachinGunFireTimer < 0.0f)
                {
                    this.IsFiring = true;
                    this.Fire();
                    this.MachinGunFireTimer = 0.10f;
                }
            }
            else
                this.IsFiring = false;

            // Reliable start and stop messages are sent only when IsFiring changed since the last
            // server tick, letting clients mirror it without per-shot traffic.
            if (WasFiring != IsFiring)
                if (IsFiring)
                    this.OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(this.OwnerSeat, MSGID_MACHINGUNSTARTSHOOTING, MNetworkActor.PACKET_RELIABLE);
                else
                    this.OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(this.OwnerSeat, MSGID_MACHINGUNSTOPSHOOTING, MNetworkActor.PACKET_RELIABLE);

            WasFiring = IsFiring;
        }
        else
        {
            // Clients fire on their own copy of the timer while the server's last message says the
            // gun is on; Fire applies damage only where the world is the server.
            if (this.IsFiring)
            {
                this.MachinGunFireTimer -= MHelpers.DeltaTime;
                if (this.MachinGunFireTimer < 0.0f)
                {
                    this.Fire();
                    this.MachinGunFireTimer = 0.10f;
                }
            }
        }
        
    }

    public override void HDRRender(MCamera camera)
    {
        base.HDRRender(camera);

        // Draws a flame sprite and a blue glow 0.37 ahead of the shoot location, an orange glow
        // moved back to 0.32, then the flash sprite at 0.39, because subtracting the negated
        // direction moves forward by 0.07.
        if (doPostEffect)
        {
            MVector origin = OwnerSeat.GetShootLocation() + OwnerSeat.GetShootRotation().GetDir() * 0.37f;

            // Each frame picks a random flame texture and rotation, so successive frames vary.
            MFXManager.QueueShadedBillBoardRotated(camera, origin, origin, 0.15f, MHelpers.random.Next(360), MHelpers.ColorFromRGBA(255, 255, 255, 200), BuggyGunnerRocketWeapon.MuzzleFlameTexTPV[MHelpers.random.Next(BuggyGunnerRocketWeapon.MuzzleFlameTexTPV.Length)], MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);
            MFXManager.QueueShadedBillBoard(camera, origin, 0.15f, MHelpers.ColorFromRGBA(50, 150, 255, 200), StaticGlowTexture, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

            origin += -OwnerSeat.GetShootRotation().GetDir() * 0.05f;

            MFXManager.QueueShadedBillBoard(camera, origin, 0.15f, MHelpers.ColorFromRGBA(250, 190, 50, 200), StaticGlowTexture, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

            origin -= -OwnerSeat.GetShootRotation().GetDir() * 0.07f;

            MFXManager.QueueShadedBillBoardRotated(camera, origin, origin, 0.3f, MHelpers.random.Next(360), MHelpers.ColorFromRGBA(255, 255, 255, 100), MuzzleFlashTex[MHelpers.random.Next(MuzzleFlashTex.Length)], MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);
        }

        // Clearing here ends the shot's effects after this frame's draw; the next Fire sets the
        // flag again.
        doPostEffect = false;
    }

    public override void PostRender(MCamera camera)
    {

    }

    public override void RenderHUD()
    {


    }

    public override void OnRender(MCamera camera)
    {
        
        if (doPostEffect)
        {
            MVector pos = OwnerSeat.GetShootLocation();
            MMatrix m = OwnerSeat.GetShootRotation();

            MVector muzzlePos = pos;
            MVector muzzleDir = m.GetDir();

            MFXManager.SetEffectHidden(MuzzleLaserSystem, false);

            // Picks a random muzzle texture each frame; the beam then spans from 0.5 to between
            // 1.2 and 1.3 along the shoot direction.
            MFXManager.SetLaserMaterial(MuzzleLaserSystem, BuggyGunnerRocketWeapon.MuzzleTexturesTPV[MHelpers.random.Next(BuggyGunnerRocketWeapon.MuzzleTexturesTPV.Length)]);

            LastShotFlashSize = 0.35f + 0.35f * (float)MHelpers.random.NextDouble();

            float decrementSize = (float)MHelpers.random.NextDouble() * 0.1f + 1.2f;


            MFXManager.SetLaserEndPoints(MuzzleLaserSystem, muzzlePos + muzzleDir * .5f, muzzlePos + muzzleDir * decrementSize);


            #region smokestuff
            // Limits smoke to one puff per 0.05 seconds; the offset is rotated by the shoot
            // rotation before being added, and the puff drifts upward at one unit per second.
            if (MHelpers.Seconds - LastSmokeSpawnTime >= 0.05f)
            {
                LastSmokeSpawnTime = MHelpers.Seconds;
                TinySmoke smoke = new TinySmoke(OwnerSeat.Owner.MyWorld, pos + m * SmokeSpawnOffset, 0.6f);
                smoke.Velocity.Set(0.0f, 1.0f, 0.0f);
            }
            #endregion
        }
    }

    /// <summary>
    /// Spawns one rocket and advances the pair and reload counters; PostTick calls it in its server
    /// branch. With the defaults, rockets 1 and 2 form a pair, then a one second wait and a fresh
    /// alternate press are needed. Rockets 3 and 4 form the second pair, after which a two second
    /// reload starts and RocketsLeft returns to 4.
    /// </summary>
    public void FireRockets()
    {
        // Nothing happens during the second after a pair finishes, while reloading, or without a
        // passenger to credit the rocket to.
        if (MHelpers.Seconds - RocketCycleTimeBegin < RocketCycleTimeWait || ReloadingRockets)
            return;

        if (OwnerSeat.Passenger == null)
            return;

        // Forces the sign of x instead of flipping it, so the side depends only on WhichSide: true
        // gives -0.59, false gives +0.59.
        if (WhichSide)
        {
            if (RocketOffset.x > 0.0f)
                RocketOffset.x *= -1.0f;
        }
        else
        {
            if (RocketOffset.x < 0.0f)
                RocketOffset.x *= -1.0f;
        }

        MMatrix m = OwnerSeat.GetShootRotation();
        // The offset is rotated into world space by the shoot rotation; the rocket starts one more
        // unit forward and moves at 40 along the aim plus the vehicle's own velocity.
        MVector origin = OwnerSeat.GetShootLocation() + m * RocketOffset;

        TruckRocket rocket = new TruckRocket(OwnerSeat.Owner.MyWorld);
        rocket.Server_Init(origin + m.GetDir(), m.GetDir(), this.OwnerSeat.Owner.Velocity + m.GetDir() * 40.0f, this.OwnerSeat.Passenger);

        // Cosmetic effects run only when not dedicated: recoil for the local passenger, three
        // smoke puffs at 0.5, 0.85 and 1.0 units ahead, a camera shake, a 0.4 second light and a
        // rocket sound.
        if (!MHelpers.IsDedicated())
        {
            if (this.OwnerSeat.Passenger.IsLocalPlayer)
                this.OwnerSeat.Passenger.AddRecoil(new MVector(0.0f, 18.0f, 0.0f));

            MVector dir = m.GetDir();

            TinySmoke dust1 = new TinySmoke(OwnerSeat.Owner.MyWorld, origin + dir * 0.5f, 3.5f);
            TinySmoke dust2 = new TinySmoke(OwnerSeat.Owner.MyWorld, origin + dir * 0.85f, 2.8f);
            TinySmoke dust3 = new TinySmoke(OwnerSeat.Owner.MyWorld, origin + dir * 1.0f, 2.0f);

            CameraEffects.AddCameraEffect(CameraEffectType.Explosion, CameraEffects.ScaleEffectPower(origin, 5.0f, 0.6f), 0.4f);

            MLight des = new MLight(OwnerSeat.Owner.MyWorld);
            des.Diffuse.Set(1.5f, 1.05f, 0.2f, 1.0f);
            des.Range = 10.0f;
            des.Location = origin + dir;
            des.LifeTime = 0.4f;
            des.Intensity = 2.0f;

            des.AddKeyFrame(2.0f, new MFloatColor(1.5f, 1.05f, 0.2f, 1.0f), 0.0f, 0.4f);

            ((CFTruck)OwnerSeat.Owner).SndShootRocketSounds[MHelpers.random.Next(((CFTruck)OwnerSeat.Owner).nNumShootRocketSounds)].Play(origin + m.GetDir() * 4.0f, OwnerSeat.Owner.Velocity, 1000, MSoundFlags.NONE, 0.8f);
        }

        // Counters move after the rocket spawns: a finished pair resets RocketCycleCount and
        // starts the cycle wait, and the last pair also starts the reload and tells clients
        // reliably.
        RocketsLeft--;
        RocketCycleCount--;


        if (RocketCycleCount == 0)
        {
            RocketCycleCount = RocketCycleStart;
            RocketHeldFiring = true;
            RocketCycleTimeBegin = MHelpers.Seconds;
            RocketCycleTimeLeft = 0.0f;


            RocketNumCycles--;


            if (RocketNumCycles == 0)
            {
                RocketNumCycles = RocketNumCyclesStart;
                this.ReloadingRockets = true;
                this.RocketReloadTimeLeft = 0.0f;
                this.RocketReloadTimeBegin = MHelpers.Seconds;
                this.RocketsLeft = 4;

                this.OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(this.OwnerSeat, MSGID_ROCKETSRELOADING, MNetworkActor.PACKET_RELIABLE);
            }
        }
        
        // Flipped last, so the next rocket leaves from the opposite side, even across pairs and
        // reloads.
        WhichSide = !WhichSide;
    }

    // Fire Logic
    public override void Fire()
    {
        // A shot needs a passenger, who plays the fire animation and is credited with any damage.
        if (OwnerSeat.Passenger == null)
            return;

        OwnerSeat.Passenger.PlayAnimation(OwnerSeat.Passenger.AnimTurretGunnerFire, 0.05f, 2.0f, true, false);

        // Lets the render passes that follow draw the muzzle flash for this shot.
        doPostEffect = true;

        MVector pos = OwnerSeat.GetShootLocation();
        MMatrix m = OwnerSeat.GetShootRotation();

        // The muzzle sits 0.07 above the shoot location along the rotation's up axis; the light
        // goes one unit in front of it and fades over 0.125 seconds.
        MVector muzzlePos = pos + OwnerSeat.GetShootRotation().GetUp() * .07f;
        MVector muzzleDir = m.GetDir();

        MLight muzzleLight = new MLight(OwnerSeat.Owner.MyWorld);
        muzzleLight.Location = muzzlePos + muzzleDir;
        muzzleLight.Diffuse.Set(1.0f, 0.65f, 0.3f, 1.0f);
        muzzleLight.Intensity = 2.5f;
        muzzleLight.Range = 10.0f;
        muzzleLight.AddKeyFrame(10.0f, muzzleLight.Diffuse, 0.0f, 0.125f);
        muzzleLight.LifeTime = 0.125f;

        ShootSoundIndex = !ShootSoundIndex;

        // The sound is picked at random from the two per-instance copies.
        SndShootSounds[MHelpers.random.Next(nNumShootSounds)].Play(OwnerSeat.Location, MHelpers.NullVector, 950, MSoundFlags.NONE, 1.0f);

        MCollisionInfo info = new MCollisionInfo();

        MVector endPoint = muzzlePos + muzzleDir * ShootRange;

        // On a miss, the ray's end point is used as the hit point, so the whiz and tracer still
        // have a target. On a hit, the impact effect plays, and on the server only a Destroyable
        // takes 40 bullet damage with a push of 12 along the aim.
        if (!OwnerSeat.Owner.MyWorld.CollisionCheckRay(OwnerSeat.Owner, muzzlePos, endPoint, MCheckType.STATICGEOMETRY | MCheckType.ENTITIES, info))
            info.point = endPoint;
        else
        {
            MaterialHelper.Instance.DoImpactFX(OwnerSeat.Owner.MyWorld, MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_TINYSLUG,
                                               info.mat, info.point, info.normal, 15.0f, 0.75f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_TINYSLUG, info.touched);

            if (OwnerSeat.Owner.MyWorld.IsServer && info.touched != null && info.touched is Destroyable)
                ((Destroyable)info.touched).Server_TakeDamage(DamageType.BULLET, 40, OwnerSeat.Passenger,
                                                              info.point, muzzleDir * 12.0f, 0.0f);
        }

        // A dedicated server stops here, after damage, skipping the cosmetic rest.
        if (MHelpers.IsDedicated())
            return;

        // Passengers other than the local player produce a whiz along the shot line.
        if (!OwnerSeat.Passenger.IsLocalPlayer)
            AssaultRifle.DoBulletWhizStatic(muzzlePos, info.point);

        MVector bulletShellDir = OwnerSeat.GetShootRotation().GetRight();

        // The shell is ejected to the right of the aim at a speed between 2 and 4, starting 0.3 to
        // the side.
        MVector bulletShellVelocity = bulletShellDir * ((float)MHelpers.random.NextDouble() * 2.0f + 2.0f);

        BulletShell bulletShell = new BulletShell(OwnerSeat.Owner.MyWorld, muzzlePos + bulletShellDir * .3f,
                                                  OwnerSeat.GetShootRotation(), bulletShellVelocity);

        // The tracer starts 0.4 ahead of the muzzle, travels at 70 and stops at the hit point or
        // range end.
        BulletTracer tracer = new BulletTracer(OwnerSeat.Owner.MyWorld, muzzlePos + muzzleDir * 0.4f, muzzleDir * 70.0f, info.point, 0.15f);

        // Local recoil is random: sideways in [-9, 9) and upward in [0, 7).
        if (OwnerSeat.Passenger.IsLocalPlayer)
            OwnerSeat.Passenger.AddRecoil(new MVector((float)MHelpers.random.NextDouble() * 18.0f - 9.0f, (float)MHelpers.random.NextDouble() * 7.0f, 0.0f));
    }
}

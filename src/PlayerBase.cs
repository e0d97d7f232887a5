/*
 * Player pawn logic shared by the server and its clients. The server turns each client's key and
 * mouse input into server_PlayerInputs and psi flags, and it runs damage, death scoring, delayed
 * grenade and mine throws, regeneration and psi drain. It writes numbered messages that clients
 * decode in Client_HandleTickMessage and Client_HandleSpawnMessage to mirror the same state. A
 * death flows from Server_TakeDamage through Server_Die, which scores it, into Die, which sends
 * MSGID_PLAYER_DIE so every client runs Die with the same impact data and picks ragdoll, gore or
 * giblets. Tick runs the per-frame work in a fixed order: server timers, flight braking, animation
 * choice, crouch box blending, footsteps, breathing fade, psi toggles, then base.Tick. The static
 * Players list holds the players added in Initialize, is sorted by descending Score for ranks, and
 * loses each player in FreeResources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ScriptingSystem;
using Scripting;
using CellFactor;

[Browsable(true)]
public partial class PlayerBase : Pawn, IComparable
{
    /// <summary>
    /// Seconds a psi thrower stays credited. Server_UpdateTimers clears m_PsiAttacker once this
    /// much time has passed since SetPsiAttacker, so only a death within 4 s of being thrown is
    /// scored as thrown to death.
    /// </summary>
    protected const float PsiAttackerDuration = 4f;

    /// <summary>
    /// These ids share the client switch statements with the inherited MSGID_ACTOR_ and MSGID_PAWN_
    /// ids, so their values must stay distinct from those. For each id, the order in which the
    /// writing side puts its payload must match the order in which the client handler reads it.
    /// </summary>
    protected const byte MSGID_PLAYER_SET_AS_MY_PLAYER = 70;
    protected const byte MSGID_PLAYER_NAME = 71;
    protected const byte MSGID_PLAYER_DIE = 72;
    protected const byte MSGID_PLAYER_RESPAWN = 73;
    protected const byte MSGID_PLAYER_ADDRECOIL = 74;
    protected const byte MSGID_PLAYER_KILLS = 75;
    protected const byte MSGID_PLAYER_DEATHS = 76;
    protected const byte MSGID_PLAYER_SCORE = 77;
    protected const byte MSGID_PLAYER_RANK = 78;
    protected const byte MSGID_PLAYER_DAMAGE_LOCATION = 79;
    protected const byte MSGID_PLAYER_DAMAGE_BLOODSPURT = 80;
    protected const byte MSGID_PLAYER_CLEAR_AVATAR = 81;
    protected const byte MSGID_PLAYER_START_FLYING = 82;
    protected const byte MSGID_PLAYER_STOP_FLYING = 83;
    protected const byte MSGID_PLAYER_BULLETBLOCK = 84;
    protected const byte MSGID_ELEVATOR_STATUS = 85;
    protected const byte MSGID_PSI_GRABBED_STATUS = 86;
    protected const byte MSGID_PLAYER_STARTINFINITEPSI = 87;
    protected const byte MSGID_PLAYER_ANNOUNCE = 88;
    protected const byte MSGID_PLAYER_SET_TEAM = 89;

    /// <summary>
    /// Respawn permission read by ReadyForRespawn; Initialize sets it to true.
    /// </summary>
    protected bool m_bRespawn;

    //** Clientside stuff
    public MModelFrame spineBone;

    #region UI variables

    /// <summary>
    /// On the server these stats change only through Server_AddToKills, Server_AddToDeaths and
    /// Server_AddToScore, each of which broadcasts the new total; clients overwrite their copies
    /// with the received values.
    /// </summary>
    public int Kills = 0;
    public int Deaths = 0;
    public int Score = 0;
    /// <summary>
    /// One-based position in Players after Server_UpdateRanks sorts by descending Score. A client
    /// re-sorts its own Players list whenever a rank arrives.
    /// </summary>
    public int Rank = 0;

    /// <summary>
    /// First-person flag for the local camera, copied from the on-foot preference in
    /// SetAsLocalPlayer. It drives IsInFirstPerson, model hiding in UpdateCamera and camera
    /// placement in GetCameraTransform.
    /// </summary>
    protected bool isInFPV;

    /// <summary>
    /// Created at the end of the first Tick and kept at Location while alive. ActivateRagdoll parks
    /// it at KinematicBoxHideLocation, and DisposeResources destroys it.
    /// </summary>
    public NxKinematicBox KinematicFXBox;

    /// <summary>
    /// Breathing-fade state used in Tick. bFade marks a fade in progress, m_fFadeStartTime is when
    /// it began and m_fFadeTime is its length in seconds. bLastRunningState holds the fast-running
    /// value last seen, so a change starts a new fade.
    /// </summary>
    private bool bFade = false;
    private float m_fFadeStartTime = 0;
    private float m_fFadeTime = 2.5f;
    private bool bLastRunningState = false;

    #region Remote Sounds
    /// <summary>
    /// Blood fluid left on the body by DoGore. DoGore ends the previous one by zeroing its
    /// LifeTime, and Respawn releases its first emitter before dropping the reference.
    /// </summary>
    public GoreBloodSource goreBloodSource;
    #endregion

    #endregion
    #region Networking Stuff

    /// <summary>
    /// AI entity handle, removed from MKynapseAI and nulled in FreeResources.
    /// </summary>
    public MKynapseEntity m_Entity;
    /// <summary>
    /// Time of the last Die call; ReadyForRespawn measures respawnTimeInterval from it.
    /// </summary>
    protected float lastDeathTime;

    /// <summary>
    /// Set by Die when no giblets are spawned. It is consumed on the next Tick while dead, which
    /// calls ActivateRagdoll once. SpawnGiblets clears it, so a gibbed body never ragdolls.
    /// </summary>
    private bool bActivateRagDoll = false;
    /// <summary>
    /// Chosen on the server in Server_Die (explosive damage leaving Health below -48) or received
    /// in MSGID_PLAYER_DIE. Die reads it to choose giblets over ragdoll and gore, and SpawnGiblets
    /// resets it.
    /// </summary>
    private bool bSpawnGiblets = false;

    /// <summary>
    /// Articulated body used for the ragdoll. SetupModel destroys the old one before building a new
    /// model, and DisposeResources destroys the last one.
    /// </summary>
    public RigidActorAnimated MyRigidActor;

    /// <summary>
    /// Time of the last packet sent by Client_SendTransformationUpdate; it throttles sends to
    /// ClientSendInterval.
    /// </summary>
    private float LastClientSendTime = 0f;

    /// <summary>
    /// Set while the collision box is being blended for crouching, so Tick restores the exact
    /// standing box once after the crouch fully ends.
    /// </summary>
    private bool bResetCollisionBox = false;

    /// <summary>
    /// Death impulse data: the world point and strength recorded by Server_TakeDamage, or rebuilt
    /// from MSGID_PLAYER_DIE on clients. ActivateRagdoll uses them to push the nearest ragdoll
    /// body.
    /// </summary>
    protected MVector deathImpactPoint;
    protected float deathImpulseAmount = 0f;

    /// <summary>
    /// Owning connection. It is set by Server_SetMyNetworkClient, and FreeResources and ClearAvatar
    /// clear its avatar link.
    /// </summary>
    public MNetworkClient MyNetworkClient;
    public string PlayerName = "Player";
    public int m_LastPlayerSpawnPointIndex = -1;

    /// <summary>
    /// Network object id of the last attacker seen by Server_TakeDamage. SpawnBulletBlockFX looks
    /// it up to credit deflected bullet damage.
    /// </summary>
    private ushort LastAttackerActorID = 0;

    private float BotDeathTimer = 2f;
    #endregion

    /// <summary>
    /// Recoil state; StopRecoil zeroes both curRecoilSpeed and recoilDeltaPitch.
    /// </summary>
    protected float recoilDeltaPitch = 0f;
    protected float lastNonRecoilPitch = 0f;
    /// <summary>
    /// Board and unboard blending state. LastVehicleTransform stores the model root at the moment
    /// of boarding or leaving, and LastVehicleTransformRelativeLocation stores its position in the
    /// vehicle's local frame. UpdatePlayerAnimationsTransform blends from it over
    /// VehicleTransformTime seconds unless IgnoreBoardInterpolations is set.
    /// </summary>
    protected float LastVehicleTransformTime = 0f;
    protected MMatrix LastVehicleTransform = new MMatrix();
    protected MVector LastVehicleTransformRelativeLocation = new MVector();
    protected bool IgnoreBoardInterpolations = false;
    /// <summary>
    /// Network id of the vehicle the blend is anchored to, or -1 once GetVehicleLastTransform can
    /// no longer find it.
    /// </summary>
    private int LastVehicleID = -1;
    private float VehicleTransformTime = 0.5f;

    /// <summary>
    /// Time of the last footstep sound. Tick compares it with GetFootstepInterval divided by
    /// MHelpers.SpeedScale.
    /// </summary>
    protected float LastFootstepsTime = 0f;

    #region Status

    #region bullet block effect

    /// <summary>
    /// Shared count of bullet-block sounds. Each constructor sets it to the per-instance array
    /// length, which is 4, and SpawnBulletBlockFX uses it as the random index bound.
    /// </summary>
    private static int nNumBulletBlockingSounds = 0;

    #endregion

    /// <summary>
    /// Physics actor returned by GetNxActor.
    /// </summary>
    public MNxActor BodyFrame;

    protected bool PreviousDidMovement = false;

    #region Flight mode

    /// <summary>
    /// Flight flag. EnableFlight and DisableFlight set it and swap PhysicsFlags along with it.
    /// </summary>
    public bool IsFlying = false;

    #endregion

    #region Psi attacker

    /// <summary>
    /// Player whose psi throw last hit this one, and when that happened. Server_Die credits the
    /// death to them while the record is younger than PsiAttackerDuration.
    /// </summary>
    protected PlayerBase m_PsiAttacker = null;
    protected float m_PsiAttackerTime = 0f;

    #endregion

    #region Psi grabbed

    /// <summary>
    /// True while another player's psi power holds this one. GetCurrentMovementAnimation then
    /// forces the big-fall animations, and Die clears the flag.
    /// </summary>
    public bool IsPsiGrabbed = false;

    #endregion

    #region Infinite Psi

    /// <summary>
    /// Pickup in progress. StartInfinitePsi sets it, and Server_UpdateTimers completes the pickup
    /// 2.5 s after InfinitePsiStartTime. PickedUpInfinitePsi, DropInfinitePsi and Die clear it, and
    /// OnRender shows the syringe meanwhile.
    /// </summary>
    private bool IsTakingInfinitePsi = false;
    private float InfinitePsiStartTime = 0f;

    #endregion

    #region UI vars

    /// <summary>
    /// True while this player has started the shared static breathing sound, so only that player
    /// stops it.
    /// </summary>
    bool bBreathingPlaying = false;
    /// <summary>
    /// Next footstep sound slot for the local player. Tick plays slots 0 to 3 in order and picks a
    /// random new start after passing 3.
    /// </summary>
    int FootStepIndex = 0;

    #endregion

    #region Announcements

    /// <summary>
    /// Kill-streak counters kept on the killer. For each kill, Server_Die adds 1 to
    /// CurrentKillCount and to KillTimeDuration (in seconds), adds 1 to CurrentPhyXKillCount for
    /// crushing kills, and stamps LastKillTime. Server_UpdateAnimations is not involved;
    /// Server_UpdateAnnouncements announces once KillTimeDuration seconds pass without a kill.
    /// KillWithoutDieCount feeds the rampage check.
    /// </summary>
    private float KillTimeDuration = 0f;
    private float LastKillTime = 0f;
    private int KillWithoutDieCount = 0;
    private int CurrentPhyXKillCount = 0;
    private int CurrentKillCount = 0;

    #endregion

    #region Health and psi timers

    protected float NoArmorFlashTime;
    /// <summary>
    /// Time of the most recent damage, set in DoDamageFX. Regeneration in Server_UpdateTimers waits
    /// DecreaseHealthRegenerationInterval seconds after it.
    /// </summary>
    protected float LastTakingDamageTime;
    /// <summary>
    /// Time of the last 4-point regeneration step; steps are spaced by HealthRegenerationInterval.
    /// </summary>
    private float LastHealthRegenerationTime;
    /// <summary>
    /// Countdown to the next psi drain. It resets to PsiPowerDepletionInterval (1 s) after each
    /// drain of PsiPowerDepletionAmount (1), so psi falls by 1 per second while above zero.
    /// </summary>
    private float PsiPowerDepletionTimer;
    private float PsiPowerDepletionInterval = 1f;
    private int PsiPowerDepletionAmount = 1;

    #endregion

    /// <summary>
    /// Pending server-side throws. ThrowGrenade and ThrowProxMine set these flags, and
    /// Server_UpdateTimers spawns the projectile after the animation delay. Die, StartInfinitePsi
    /// and AbortAllActions cancel them.
    /// </summary>
    private bool Server_DoThrowGrenade;
    private bool Server_DoThrowProxMine;
    /// <summary>
    /// Elevator flag. While it is set, Server_ProcessTransformationUpdate and Client_ReadLocation
    /// keep the current height instead of the received one.
    /// </summary>
    private bool bInElevator;

    #endregion


    /// <summary>
    /// Precache runs first. Team is assigned before Initialize because Initialize builds the team's
    /// model on the server. The crouched and standing boxes are recorded afterwards for Tick's
    /// crouch blending.
    /// </summary>
    public PlayerBase( MWorld world, int team )
        : base( world )
    {            
        Precache();

        Team = team;

        Initialize();

        // The standing box spans y -1 to 1 around Location. The crouched box keeps the bottom at
        // -1 and lowers the top to 0.3, so Tick's lerp shrinks the player from the top down.
        UncrouchedBBoxMin = new MVector( -0.4f, -1f, -0.4f );
        UncrouchedBBoxMax = new MVector( BoxWidth, 1f, BoxWidth );
        CrouchedBBoxMax = new MVector(BoxWidth, 0.3f, BoxWidth);
        CrouchedBBoxMin = new MVector(-0.4f, -1f, -0.4f);

        // Each player plays per-instance clones of the shared static throw and block sounds;
        // DisposeResources disposes the block clones.
        SndThrowGravGrenade.Clone(ThrowGravityGrenadeSound);
        SndThrowProxMine.Clone(ThrowProximityMineSound);

        //** Static Sounds
        #region Bullet block effect
        SndBulletBlockingSounds[0].Clone(StaticBulletBlockingSounds[0]);
        SndBulletBlockingSounds[1].Clone(StaticBulletBlockingSounds[1]);
        SndBulletBlockingSounds[2].Clone(StaticBulletBlockingSounds[2]);
        SndBulletBlockingSounds[3].Clone(StaticBulletBlockingSounds[3]);
        // The field is static but refreshed by every constructor; with four clones it is 4.
        nNumBulletBlockingSounds = SndBulletBlockingSounds.GetLength(0);
        #endregion

        // Pairs each 3D clone with its 2D variant. PlaySoundPair later picks one based on
        // IsInFirstPerson, and UpdatePlayingSound in Tick keeps the pair positioned.
        SndThrowGravGrenadePair.SetSounds(SndThrowGravGrenade, ThrowGravityGrenadeSound2D, MSoundFlags.MSF_Normal, 1f);
        SndThrowProxMinePair.SetSounds(SndThrowProxMine, ThrowProximityMineSound2D, MSoundFlags.MSF_Normal, 1f);

        // Initialize has already placed a server player, so the constructor picks a spawn point
        // again. It also stamps LastSpawnTime, which JustRespawened checks for 3 s.
        if (MyWorld.IsServer)
        {
            MMatrix transform = PlayerSpawnPoint.GetSpawnPoint(this);
            Location = transform.m3;
            Rotation = transform.GetRotationMatrix();
            LastSpawnTime = MHelpers.Seconds;
        }
    }

    /// <summary>
    /// Precache key under which every static sound and model below is registered.
    /// </summary>
    private static string ClassName = "PlayerBase";
    private static bool HasCached = false;

    /// <summary>
    /// Death cries. Die picks one at random unless the body is gibbed or shows gore 0.
    /// </summary>
    private static MSound[] DieSounds = new MSound[]
    {
        MPrecacher.PrecacheSound( ClassName, "Player_death1.wav", false ),
        MPrecacher.PrecacheSound( ClassName, "Player_death2.wav", false ),
        MPrecacher.PrecacheSound( ClassName, "Player_death3.wav", false ),
        MPrecacher.PrecacheSound( ClassName, "Player_death4.wav", false ),
        MPrecacher.PrecacheSound( ClassName, "Player_death5.wav", false ),
    };
    /// <summary>
    /// Random index bound for DieSounds, which is 5.
    /// </summary>
    private int nNumDieSounds = DieSounds.Length;

    /// <summary>
    /// Hand props drawn by OnRender in third person, after a throw or during the psi pickup.
    /// </summary>
    private static MModel SyringeModel = MPrecacher.PrecacheModel(ClassName, "Syringe.reb", false);

    private static MModel GrenadeModel = MPrecacher.PrecacheModel(ClassName, "GravityGrenade_HandTPV.reb", false);
    private static MModel ProxMineModel = MPrecacher.PrecacheModel(ClassName, "ProximityMine_HandTPV.reb", false);

    private static MSound ThrowGravityGrenadeSound = MPrecacher.PrecacheSound(ClassName, "GravityGrenade_throw.wav", false);
    private static MSound ThrowGravityGrenadeSound2D = MPrecacher.PrecacheSound(ClassName, "GravityGrenade_throw_2D.wav", true);

    private static MSound ThrowProximityMineSound = MPrecacher.PrecacheSound(ClassName, "Mine_throw.wav", false);
    private static MSound ThrowProximityMineSound2D = MPrecacher.PrecacheSound(ClassName, "Mine_throw_2D.wav", true);

    #region Bullet block effect

    /// <summary>
    /// Gore sounds: SpawnGiblets plays the explode sound and DoGore plays the spray.
    /// </summary>
    private static MSound StaticGoreExplode = MPrecacher.PrecacheSound(ClassName, "Gore_explode2.wav", false);
    private static MSound StaticGoreSpray = MPrecacher.PrecacheSound(ClassName, "Gore_spray1.wav", false);

    /// <summary>
    /// Shared 2D breathing loop for the local player while running fast in first person; Tick fades
    /// its volume.
    /// </summary>
    private static MSound StaticBreathSound2D = MPrecacher.PrecacheSound(ClassName, "Player_runbreath_2D.wav", true);

    /// <summary>
    /// The health pool runs up to TrueHealth + MaxArmor = 140, and everything above the first 40
    /// points counts as armor. For Health 90, GetArmor gives 50, GetArmorPercent gives 0.5 and
    /// GetTrueHealth gives 40.
    /// </summary>
    protected static int MaxArmor = 100;
    protected static int TrueHealth = 40;

    /// <summary>
    /// Templates that each constructor clones into SndBulletBlockingSounds.
    /// </summary>
    private static MSound[] StaticBulletBlockingSounds = new MSound[]
    {
        MPrecacher.PrecacheSound(ClassName, "PSI_block1.wav", false),
        MPrecacher.PrecacheSound(ClassName, "PSI_block2.wav", false),
        MPrecacher.PrecacheSound(ClassName, "PSI_block3.wav", false),
        MPrecacher.PrecacheSound(ClassName, "PSI_block4.wav", false)
    };

    /// <summary>
    /// Footstep sounds played in 2D for the local player; remote players use the ground-material
    /// footsteps instead.
    /// </summary>
    private static MSound[] StaticFootStepSounds2D = new MSound[]
    {
        MPrecacher.PrecacheSound(ClassName, "metal0.wav", true),
        MPrecacher.PrecacheSound(ClassName, "metal1.wav", true),
        MPrecacher.PrecacheSound(ClassName, "metal2.wav", true),
        MPrecacher.PrecacheSound(ClassName, "metal3.wav", true)
    };
    #endregion


    /// <summary>
    /// array of all the player currently in the game
    /// </summary>
    public static List<PlayerBase> Players = new List<PlayerBase>();

    public static MCollisionInfo CollisionCheckInfo = new MCollisionInfo();

    /// <summary>
    /// Movement tuning. GetMaximumMovementSpeed picks among FlightSpeed, CrouchSpeed, RunFastSpeed,
    /// RunSpeed and WalkSpeed, and Jump sets Velocity.y to JumpVelocity.
    /// </summary>
    protected float JumpVelocity = 9f;
    protected float FlightSpeed = 10f;
    protected float RunSpeed = 5f;
    protected float RunFastSpeed = 20f;
    protected float WalkSpeed = 2.5f;
    protected float CrouchSpeed = 1.8f;
    protected float BobFactor = 0.2f;
    protected float rollAmount = 3.5f;
    protected float rollSpeed = 10f;
    /// <summary>
    /// Seconds a dead player must wait before fire respawns them; Initialize raises it to 7 in CTF
    /// games.
    /// </summary>
    protected float respawnTimeInterval = 3.5f;
    /// <summary>
    /// Minimum speed for Tick to play footsteps.
    /// </summary>
    protected float WALK_SOUND_VELOCITY_THRESHOLD = 1.25f;
    /// <summary>
    /// Half-height of the headshot band. A bullet whose impact y lies within this distance of
    /// GetHeadShotLocation().y counts as a headshot.
    /// </summary>
    protected float HeadShotRadius = 0.13f;

    protected MVector CharacterOffset = new MVector(0f, -1f, 0f);
    /// <summary>
    /// Extra rotation put on spineBone at each animation update: identity on foot, or the seat's
    /// spin in a vehicle. GetShootingRotation folds it into the aim.
    /// </summary>
    protected MMatrix spineBoneInfluence = new MMatrix();

    /// <summary>
    /// Park position for KinematicFXBox once the ragdoll takes over, 400 units below the origin.
    /// </summary>
    private static MVector KinematicBoxHideLocation = new MVector(0f, -400f, 0f);

    /// <summary>
    /// Smoothed aim pitch in radians. It drives the aim-up and aim-down blend weights in
    /// UpdatePlayerAnimationsTransform.
    /// </summary>
    private float LastPitchAngle;

    /// <summary>
    /// Index into MyRigidActor.m_GoreList of the gore piece to show on death, or -1 for none.
    /// Server_Die sets it to 0 for a headshot that leaves Health below -15, and Die skips the death
    /// cry for that value.
    /// </summary>
    protected int deathDisplayGoreID = -1;
    /// <summary>
    /// Momentum of the killing hit. Server_TakeDamage copies it here and Die sends it in
    /// MSGID_PLAYER_DIE; DoGore throws chunks along it.
    /// </summary>
    private MVector deathImpactMomentum = new MVector();

    protected MVector curRecoilSpeed = new MVector();

    /// <summary>
    /// Latest key state received from this player's client. The bool argument only selects the
    /// struct's initializing constructor.
    /// </summary>
    public Server_PlayerInputs server_PlayerInputs = new Server_PlayerInputs(true);
    public int MouseOverNetworkActorID = -1;

    /// <summary>
    /// Receives a copy of Velocity after each networked velocity read. Animation, footsteps and the
    /// ragdoll read it instead of Velocity on machines that do not simulate this player.
    /// </summary>
    public MVector Client_NetworkVelocity = new MVector();

    /// <summary>
    /// Seconds between client transformation packets, taken from the ClientSendPacketsPerSecond
    /// setting; a setting of 20 gives 0.05 s. The division is done in float, so a setting of 0
    /// gives an infinite interval.
    /// </summary>
    public static float ClientSendInterval = 1f / MConfigFile.MainConfig.GetInt( "ClientSendPacketsPerSecond" );

    /// <summary>
    /// Rotation in degrees and local offset that OnRender applies to the left hand bone when
    /// drawing the grenade, mine and syringe models.
    /// </summary>
    private static MVector TPVGrenadeRotOffset = new MVector(-90f, 0f, 0f);
    private static MVector TPVGrenadeLocOffset = new MVector(0.1f, 0.02f, -0.04f);

    private static MVector TPVProxMineRotOffset = new MVector(-180f, 0f, 0f);
    private static MVector TPVProxMineLocOffset = new MVector(0.12f, -0.05f, -0.06f);

    private static MVector TPVSyringeRotOffset = new MVector(-180f, 0f, 0f);
    private static MVector TPVSyringeLocOffset = new MVector(0.08f, -0.03f, 0f);

    private MSound SndThrowGravGrenade = new MSound();
    private MSound SndThrowProxMine = new MSound();
    private MSoundPair SndThrowGravGrenadePair = new MSoundPair();
    private MSoundPair SndThrowProxMinePair = new MSoundPair();

    /// <summary>
    /// Per-instance clones of StaticBulletBlockingSounds; the constructor fills them and
    /// DisposeResources disposes them.
    /// </summary>
    private MSound[] SndBulletBlockingSounds = new MSound[] { new MSound(), new MSound(), new MSound(), new MSound() };

    /// <summary>
    /// The head point starts 0.5 above Location when standing or 0.2 below it when crouched.
    /// GetHeadShotLocation then adds 0.41 along the body's up vector, so an upright standing head
    /// sits 0.91 above Location.
    /// </summary>
    private static MVector spineUpOffset = new MVector(0, 0.5f, 0);
    private static MVector crouchUpOffset = new MVector(0f, -0.2f, 0f);

    #region push, pull and cache stuff
    public static MVector ScreenCenterVec = new MVector(512, 384, 0);
    public static MCollisionInfo MouseOverCollisionCheck = new MCollisionInfo();

    /// <summary>
    /// Server-side psi key state: which of pull and push is held, and when each was last pressed. A
    /// second press within PsiPullPushKeyPressedDeltaTime (0.3 s) of the first selects the cache; a
    /// later second press replaces the first power instead.
    /// </summary>
    private bool m_bPsiPullKeyPressed = false;
    private bool m_bPsiPushKeyPressed = false;

    private float m_fPsiPullKeyPressedTime = -1f;
    private float m_fPsiPushKeyPressedTime = -1f;
    private const float PsiPullPushKeyPressedDeltaTime = 0.3f;

    #endregion

    //** Score stuff        
    protected static int[] StaticDeathScores = new int[9] { 1, 1, 3, 2, 2, 2, 2, 2, 3 };
    /// <summary>
    /// Indices into StaticDeathScores for detailed scoring. A bullet kill scores
    /// StaticDeathScores[0] = 1, a headshot StaticDeathScores[6] = 2 and a throw to death
    /// StaticDeathScores[8] = 3.
    /// </summary>
    private const int BulletScore = 0;
    private const int ExplosiveScore = 1;
    private const int DestroyedVehicleScore = 2;
    private const int ShotVehicleRiderScore = 3;
    private const int RunOverByVehicleScore = 4;
    private const int PistolWhipScore = 5;
    private const int HeadShotScore = 6;
    private const int CrushedByObjectScore = 7;
    private const int ThrownToDeathScore = 8;

    #region Infinite Psi

    /// <summary>
    /// Psi spent for each bullet blocked by the infinite-psi push in Server_TakeDamage.
    /// </summary>
    private const int BulletStopPsiDrainAmount = 3;

    #endregion

    #region Health stuff

    /// <summary>
    /// Regeneration starts 8 s after the last damage and adds 4 points every 0.1 s. A player at 40
    /// therefore refills to 140 in 25 steps, about 2.5 s.
    /// </summary>
    private const float DecreaseHealthRegenerationInterval = 8f;
    private const float HealthRegenerationInterval = 0.1f;
    private const int HealthRegenerationAmount = 4;        

    #endregion

    #region Grenade throwing stuff

    /// <summary>
    /// Each player starts with GetMaxGrenades() grenades. The setter of NumGrenades clamps to this
    /// value.
    /// </summary>
    public const int MaxGrenades = 3;
    private int m_NumGrenades = GetMaxGrenades();
    /// <summary>
    /// Starts at -1000, so RecentlyThrewGrenade is false and OnRender draws no hand grenade before
    /// the first throw.
    /// </summary>
    protected float LastThrowGrenadeTime = -1000.0f;

    /// <summary>
    /// Upward boost added to the grenade's launch velocity in Server_UpdateTimers.
    /// </summary>
    private static MVector grenadeUpVec = new MVector(0.0f, 4.5f, 0.0f);

    /// <summary>
    /// Minimum seconds between grenades. It also blocks mines for that long after a grenade,
    /// through CanThrowProxMine.
    /// </summary>
    protected static float ThrowGrenadeInterval = 3f;

    #endregion

    #region Proximity mine throwing stuff

    /// <summary>
    /// GetMaxProxMines returns 0 in CTF games, so players there start with no mines.
    /// </summary>
    private int m_NumProxMines = GetMaxProxMines();
    protected float LastThrowProxMineTime = -1000.0f;

    private static MVector proxMineUpVec = new MVector(0.0f, 4.5f, 0.0f);

    /// <summary>
    /// Minimum seconds between mines; it also blocks grenades for that long after a mine.
    /// </summary>
    protected static float ThrowProxMineInterval = 2.8f;

    /// <summary>
    /// Upper clamp used by the NumProxMines setter.
    /// </summary>
    public static int MaxProxMines = 5;

    /// <summary>
    /// Mine spawn offset and launch velocity, both in the eye's local frame. The mine starts at the
    /// offset rotated to the view and leaves at (0, 5, 40) rotated, added to the player's own
    /// Velocity.
    /// </summary>
    private static MVector ProxMineSpawnOffset = new MVector(-0.12f, -0.2f, 1.25f);
    private static MVector ProxMineSpawnVelocity = new MVector(0f, 5f, 40f);

    #endregion

    #region Gravity grenade throwing stuff
    /// <summary>
    /// Grenade spawn offset, rotated into the eye's frame in Server_UpdateTimers.
    /// </summary>
    private static MVector GrenadeSpawnOffset = new MVector(-0.44f, 0.47f, 1.25f);
    #endregion

    /// <summary>
    /// First person counts only while the model is hidden and the camera is not moving. It applies
    /// either on foot with isInFPV or in a vehicle with the vehicle first-person preference.
    /// </summary>
    public override bool IsInFirstPerson()
    {
        return (isInFPV || (IsInVehicle() && GamePrefs.Instance.vehicleFirstPerson)) && IsHidden && !MCameraHandler.IsMoving();
    }

    /// <summary>
    /// Adds velocity along wishdir only, stepping by accel * DeltaTime toward wishspeed. For
    /// example, with current speed 4.9, wishspeed 5, accel 10 and DeltaTime 0.016, the step of 0.16
    /// is cut to 0.1. Components across wishdir are untouched.
    /// </summary>
    protected virtual void Accelerate( MVector wishdir, float wishspeed, float accel )
    {
        float currentspeed = Velocity.Dot( wishdir );
        if ( wishspeed == currentspeed )
        {
            return;
        }

        float addspeed;
        if ( wishspeed > currentspeed )
        {
            addspeed = accel * MHelpers.DeltaTime;
        }
        else
        {
            addspeed = -accel * MHelpers.DeltaTime;
        }

        // Clamp for both directions: it applies whenever the step would carry currentspeed past
        // wishspeed.
        if ((( currentspeed + addspeed ) > wishspeed && wishspeed > currentspeed ) ||
            (( currentspeed + addspeed ) < wishspeed && wishspeed < currentspeed ))
        {
            addspeed = wishspeed - currentspeed;
        }

        Velocity += addspeed * wishdir;
    }

    /// <summary>
    /// MPrecacher.Precache receives and returns HasCached for this class, so the flag records
    /// whether caching already happened.
    /// </summary>
    public static void Precache()
    {
        HasCached = MPrecacher.Precache( ClassName, HasCached );
    }

    /// <summary>
    /// FreeResources first unlinks the player from avatars, AI and Players. The base teardown
    /// follows, then the physics objects and per-instance sound clones are released. The shared
    /// breathing sound is stopped only if this player started it.
    /// </summary>
    protected override void DisposeResources()
    {
        FreeResources();

        base.DisposeResources();

        MyModel = null;

        if ( MyRigidActor != null )
        {
            MyRigidActor.Destroy();
            MyRigidActor = null;
        }

        if ( KinematicFXBox != null )
        {
            KinematicFXBox.Destroy();
            KinematicFXBox = null;
        }

        SndBulletBlockingSounds[0].Dispose();
        SndBulletBlockingSounds[1].Dispose();
        SndBulletBlockingSounds[2].Dispose();
        SndBulletBlockingSounds[3].Dispose();

        if ( bBreathingPlaying )
        {
            StaticBreathSound2D.Stop();
            bBreathingPlaying = false;
        }
    }

    /// <summary>
    /// Sets the defaults every player needs: the standing collision box, falling root-motion
    /// physics, the network tick rate and a full 140 health. On the server it also places the pawn
    /// at a spawn point, builds the model for Team and gives the starting rifle. Every instance
    /// joins Players.
    /// </summary>
    protected virtual void Initialize()
    {

        Name = "Player";

        m_bRespawn = true;

        SetCollisionBox( new MVector( -0.4f, -1f, -0.4f ), new MVector( BoxWidth, 1f, BoxWidth ) );
        SetNetworkTickRate( 3.5f );
        ForceDropShadowRedraw = true;
        ShadowType = Shadows.SHADOW_SIMPLE;
        CollisionFlags = COLLISION_FLAGS.IC_ENABLED | COLLISION_FLAGS.IC_CHARACTER;
        PhysicsFlags = PHYSICS_FLAGS.ASPF_USEANIMROOTMOTION | PHYSICS_FLAGS.ASPF_FALLING;
        UpdateIndoorOutdoorState = true;
        AutoUpdateModelTransformation = false;
        Client_DoesNetworkPrediction = true;
        Server_UseAdaptiveDegradation = false;

        Health = TrueHealth + MaxArmor;
        MaxHealth = TrueHealth + MaxArmor;
        // ORs a fixed bit mask into IgnoreUserCollisionFlags, so collisions with those user groups
        // are ignored.
        IgnoreUserCollisionFlags |= (uint)(1 << 3 | 1 << 7 | 1 << 8 | 1 << 9 | 1 << 12);
        DropShadowHighRez = true;
        mass = 1f;

        // GameState.Instance must exist before a player is constructed.
        if ( GameState.Instance.GameType == GameTypes.CTF )
        {
            respawnTimeInterval = 7f;
        }

        if ( MyWorld.IsServer )
        {
            MMatrix transform = PlayerSpawnPoint.GetSpawnPoint( this );
            Location = transform.m3;
            Rotation = transform.GetRotationMatrix();
        }
                    
        // Added on server and clients alike, so each machine sorts its own copy for ranks.
        Players.Add( this );            

        if ( MyWorld.IsServer )
        {
            SetupModel();
            Server_GiveStartingInventory();
        }
    }

    /// <summary>
    /// Armor is the part of Health above TrueHealth; at or below that it is 0.
    /// </summary>
    public int GetArmor()
    {
        if ( Health < TrueHealth )
        {
            return 0;
        }

        return Health - TrueHealth;
    }

    /// <summary>
    /// Armor as a fraction of MaxArmor; Health 115 gives (115 - 40) / 100 = 0.75.
    /// </summary>
    public float GetArmorPercent()
    {
        if ( Health < TrueHealth )
        {
            return 0.0f;
        }

        return (float)( Health - TrueHealth ) / (float)MaxArmor;
    }

    /// <summary>
    /// Caps Health at TrueHealth; a negative Health is returned as is.
    /// </summary>
    public int GetTrueHealth()
    {
        if ( Health > TrueHealth )
        {
            return TrueHealth;
        }

        return Health;
    }

    /// <summary>
    /// Fraction of the first 40 points, clamped to 0..1. Health 30 gives 0.75, any armor gives 1
    /// and a negative Health gives 0.
    /// </summary>
    public float GetTrueHealthPercent()
    {
        if ( Health > TrueHealth )
        {
            return 1f;
        }

        if ( Health < 0 )
        {
            return 0f;
        }

        return (float)Health / (float)TrueHealth;
    }

    public override MNxActor GetNxActor()
    {
        return BodyFrame;
    }

    /// <summary>
    /// Hands the body to the rigid actor, but only on rendering machines with ragdolls enabled.
    /// </summary>
    protected void ActivateRagdoll()
    {
        //** No ragdoll death on server
        if ( MHelpers.IsDedicated() )
        {
            return;
        }

        if ( !GamePrefs.Instance.EnableRagDolls )
        {
            return;
        }

        // Clears the aim or seat twist from spineBone, so the ragdoll starts from the plain pose.
        MyModel.SetFrameInfluence( spineBone, MHelpers.IdentityMatrix );

        MyRigidActor.Location = Location;

        // Only the horizontal facing is used; the resulting rotation is then turned 180° about the
        // vertical axis.
        MVector dir = Rotation.GetDir();
        dir.y = 0;
        MMatrix rot = MMatrix.LookTowards( dir.Normalized() );
        rot.Rotate( 0f, 180f, 0f );
        MyRigidActor.Rotation = rot;

        MyRigidActor.StartPhysicsControl();

        if ( KinematicFXBox != null )
        {
            KinematicFXBox.rigidBody.Position = KinematicBoxHideLocation;
        }

        // The server reads its simulated Velocity; clients use the last networked velocity.
        MVector vel = null;
        if ( MyWorld.IsServer )
        {
            vel = Velocity;
        }
        else
        {
            vel = Client_NetworkVelocity;
        }

        float FinalMass = MyRigidActor.TotalMass;

        // Bodies moving at 8 or faster get no inherited impulse.
        if ( vel.Length() < 8f )
        {
            MyRigidActor.ApplyImpulseToFrame( "Bip01", vel * FinalMass, Location );
        }

        // The impulse is deathImpulseAmount / 26 times the ragdoll mass. A kill momentum of 52 on
        // a ragdoll of mass 10 pushes with 20.
        if ( deathImpulseAmount > 0f )
        {
            ApplyRagdollImpulseToClosestFrame( deathImpulseAmount / 26f * FinalMass, deathImpactPoint );
        }
    }

    /// <summary>
    /// Finds the ragdoll body nearest impulsePosition, ignoring every frame under both upper arms,
    /// and pushes it straight away from that point. Nothing happens if no linked body qualifies or
    /// the nearest one is kinematic.
    /// </summary>
    public void ApplyRagdollImpulseToClosestFrame( float impulse, MVector impulsePosition )
    {
        // The arm subtrees are collected by frame name and excluded from the search.
        List<string> IgnoreList = new List<string>();

        MModelFrame LeftArm = MyModel.GetModelFrame( "Bip01_L_UpperArm" );
        foreach ( MModelFrame frame in LeftArm.EnumerateFrames() )
        {
            IgnoreList.Add( frame.Name );
        }

        MModelFrame RightArm = MyModel.GetModelFrame( "Bip01_R_UpperArm" );
        foreach ( MModelFrame frame in RightArm.EnumerateFrames() )
        {
            IgnoreList.Add( frame.Name );
        }

        // Linear search over all frames. Starting at Single.MaxValue makes the first eligible body
        // the initial candidate.
        MNxActor Closest = null;
        float Distance = Single.MaxValue;

        float Checkdistance;
        foreach ( FrameItem fi in MyRigidActor.m_Frames )
        {
            if ( !IgnoreList.Contains( fi.m_Frame.Name ) && fi.m_LinkedRBody != null && fi.m_LinkedRBody.m_NxActor != null )
            {
                Checkdistance = ( impulsePosition - fi.m_LinkedRBody.m_NxActor.Position ).Length();
                if ( Checkdistance < Distance )
                {
                    Closest = fi.m_LinkedRBody.m_NxActor;
                    Distance = Checkdistance;
                }
            }
        }

        if ( Closest != null && !Closest.ReadBodyFlag( MNxBodyFlag.BF_KINEMATIC ) )
        {
            Closest.AddForceAtPos( impulse * ( Closest.Position - impulsePosition ).Normalized(), Closest.Position, MNxForceMode.FM_IMPULSE );
        }
    }

    /// <summary>
    /// Ends ragdoll control and clears the displayed gore, so the next life shows an intact model.
    /// Like ActivateRagdoll, it is skipped on a dedicated server.
    /// </summary>
    protected void DeactivateRagdoll()
    {
        if ( MHelpers.IsDedicated() )
        {
            return;
        }

        MyRigidActor.m_DisplayGoreID = -1;
        MyRigidActor.StopPhysicsControl();
    }

    /// <summary>
    /// Infinite psi ends as soon as psi power runs out, before the base class handles the event.
    /// </summary>
    protected override void Server_OutOfPsiPower()
    {
        DropInfinitePsi();

        base.Server_OutOfPsiPower();
    }

    /// <summary>
    /// Sets the grabbed flag locally and queues MSGID_PSI_GRABBED_STATUS, so clients switch to the
    /// big-fall animations too.
    /// </summary>
    public virtual void Server_UpdatePsiGrabbedStatus( bool status )
    {
        IsPsiGrabbed = status;
        WriteMessageType( MSGID_PSI_GRABBED_STATUS );
        WriteBool( status );
    }

    /// <summary>
    /// Returns early if already flying, so repeated calls queue no duplicate messages. Crouch is
    /// released first, since Crouch itself refuses while IsFlying is set. PhysicsFlags drop falling
    /// and root motion, and UpdateFlight takes over the speed.
    /// </summary>
    public void EnableFlight()
    {
        if ( IsFlying )
        {
            return;
        }

        UnCrouch();
        IsFlying = true;
        PhysicsFlags = PHYSICS_FLAGS.ASPF_MOVEABLE;

        // Only the server broadcasts; clients reach this method through MSGID_PLAYER_START_FLYING.
        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PLAYER_START_FLYING );
        }
    }

    /// <summary>
    /// Mirror of EnableFlight; it restores the root-motion and falling flags set in Initialize.
    /// </summary>
    public void DisableFlight()
    {
        if ( !IsFlying )
        {
            return;
        }

        IsFlying = false;
        PhysicsFlags = PHYSICS_FLAGS.ASPF_USEANIMROOTMOTION | PHYSICS_FLAGS.ASPF_FALLING;

        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PLAYER_STOP_FLYING );
        }
    }

    /// <summary>
    /// Starts the infinite-psi pickup. Pending throws are cancelled and their times reset to 0,
    /// which ends the cooldown checks and hand models. The power-up animation is forced and a held
    /// rifle is told to start. The server broadcasts MSGID_PLAYER_STARTINFINITEPSI, and
    /// Server_UpdateTimers finishes the pickup 2.5 s later.
    /// </summary>
    public virtual void StartInfinitePsi()
    {
        if ( MyWorld.IsServer )
        {
            if (Server_DoThrowGrenade)
            {
                Server_DoThrowGrenade = false;
                LastThrowGrenadeTime = 0.0f;
            }
            if (Server_DoThrowProxMine)
            {
                Server_DoThrowProxMine = false;
                LastThrowProxMineTime = 0.0f;
            }

            WriteMessageType(MSGID_PLAYER_STARTINFINITEPSI);
        }

        InfinitePsiStartTime = MHelpers.Seconds;
        IsTakingInfinitePsi = true;
        PlayAnimation(AnimPsyPowerUp, 0.2f, 1f, false, false, true);

        if (CurrentWeapon is AssaultRifle)
        {
            ((AssaultRifle)CurrentWeapon).StartInfinitePsiPower();
        }
    }

    /// <summary>
    /// Completes the pickup: psi fills to 100, the drain countdown restarts at a full interval and
    /// flight turns on. The local player's field of view also widens to 110 over 1 s. Clients run
    /// this from MSGID_PAWN_INFINITEPSI_ON.
    /// </summary>
    public virtual void PickedUpInfinitePsi()
    {
        IsTakingInfinitePsi = false;
        m_bInfinitePsi = true;
        PsiPower = 100;
        PsiPowerDepletionTimer = PsiPowerDepletionInterval;
        EnableFlight();

        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PAWN_INFINITEPSI_ON );
        }

        if ( IsLocalPlayer )
        {
            MCameraHandler.moveToFOV( 1f, 110f );
        }
    }

    /// <summary>
    /// Ends infinite psi whether it ran out, the player died or a message arrived. It drops the
    /// rifle's held object, disables flight, restores a 90 field of view for the local player and
    /// cancels any pickup in progress. The server writes the off message each time this runs.
    /// </summary>
    public void DropInfinitePsi()
    {
        m_bInfinitePsi = false;
        if ( CurrentWeapon is AssaultRifle )
        {
            ((AssaultRifle)CurrentWeapon).HeldObjectID = -1;
        }

        DisableFlight();

        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PAWN_INFINITEPSI_OFF );
        }

        if ( IsLocalPlayer )
        {
            MCameraHandler.moveToFOV( 1f, 90f );
        }

        IsTakingInfinitePsi = false;
    }

    /// <summary>
    /// Unlinks the player from the local avatar slot, its network client, the AI system and
    /// Players. DisposeResources calls it before the base teardown.
    /// </summary>
    protected virtual void FreeResources()
    {
        if ( IsLocalPlayer )
        {
            GameCore.Game.LocalAvatar = null;
        }

        if ( MyNetworkClient != null )
        {
            MyNetworkClient.ActorAvatar = null;
        }

        if ( m_Entity != null )
        {
            MKynapseAI.RemoveEntity( m_Entity, false );
            m_Entity = null;
        }

        PlayerBase.Players.Remove( this );
    }

    /// <summary>
    /// Rebuilds the visual model for Team. Any existing rigid actor is destroyed and MyModel
    /// cleared first, GuardModelLoader builds the new model, and the spine and gun bones are looked
    /// up on it again.
    /// </summary>
    protected virtual void SetupModel()
    {
        if ( MyRigidActor != null )
        {
            MyModel = null;
            MyRigidActor.Destroy();
            MyRigidActor = null;
        }

        GuardModelLoader.SetupPlayer( this, Team );
        spineBone = GuardModelLoader.GetSpinBone( MyModel );
        gunBone = GuardModelLoader.GetGunBone(MyModel);
    }

    /// <summary>
    /// Brakes flight at 12 units per second squared along the current direction. At speed 10 with
    /// DeltaTime 0.05 the speed drops to 9.4. Once the speed is below one step it is zeroed rather
    /// than reversed.
    /// </summary>
    protected virtual void UpdateFlight()
    {
        PhysicsFlags = PHYSICS_FLAGS.ASPF_MOVEABLE;

        float fFlightDeaccel = 12f * MHelpers.DeltaTime;

        if (Velocity.Length() > fFlightDeaccel)
        {
            Velocity = Velocity - fFlightDeaccel * Velocity.Normalized();
        }
        else
        {
            Velocity.Set(0.0f, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Per-frame update on server and clients. The order matters: UpdateFlight changes velocity
    /// before UpdateAnimations reads it, and base.Tick runs after this class's input and state
    /// work.
    /// </summary>
    public override void Tick()
    {
        if ( MyWorld.IsServer )
        {
            Server_UpdateTimers();
            Server_UpdateAnnouncements();

            // Fast running needs the run key allowed by CanRunFast and the walk-forward key held.
            CanRunFast(server_PlayerInputs.Run);

            if (m_bCanRunFast && IsWalkingForward)
            {
                IsRunningFast(true);
            }
            else
            {
                IsRunningFast(false);
            }
        }

        if (IsFlying)
        {
            UpdateFlight();
        }
        
        UpdateAnimations();

        if ( MyWorld.IsServer )
        {
            // A pending m_bShouldUncrouch is completed on the server here; clients uncrouch on
            // MSGID_PAWN_CROUCH_OFF.
            if ( m_bShouldUncrouch )
            {
                DoUnCrouch();
            }
        }

        // While crouched or just uncrouched, the box is blended each frame by GetCrouchFactor; a
        // factor of 0.5 puts the top at 0.65 instead of 1. bResetCollisionBox makes the first
        // fully standing frame restore the exact standing box once.
        if ( !IsCrouched && !RecentlyUncrouched())
        {
            if ( bResetCollisionBox )
            {
                bResetCollisionBox = false;
                SetCollisionBox( UncrouchedBBoxMin, UncrouchedBBoxMax );
            }
        }
        else
        {
            bResetCollisionBox = true;
            SetCollisionBox( MHelpers.Lerp( UncrouchedBBoxMin, CrouchedBBoxMin, GetCrouchFactor() ), MHelpers.Lerp( UncrouchedBBoxMax, CrouchedBBoxMax, GetCrouchFactor() ) );
        }

        if ( !IsDead() )
        {
            MVector vel = null;

            // The machine that simulates the player reads Velocity; other clients use the
            // networked velocity.
            if ( MyWorld.IsServer || IsControllable() )
            {
                vel = Velocity;
            }
            else
            {
                vel = Client_NetworkVelocity;
            }

            // Footsteps need the player on foot, on the ground, faster than
            // WALK_SOUND_VELOCITY_THRESHOLD, and past the interval divided by SpeedScale. Running
            // (0.375 s) at SpeedScale 0.5 spaces steps 0.75 s apart.
            if ( !IsInVehicle() && vel.Length() > WALK_SOUND_VELOCITY_THRESHOLD && CurrentState == STATE_ONGROUND && MHelpers.Seconds - LastFootstepsTime > GetFootstepInterval() / MHelpers.SpeedScale )
            {
                LastFootstepsTime = MHelpers.Seconds;

                if (IsLocalPlayer)
                {
                    // After slot 3, a random slot from 0 to 3 starts the next run. A sequence can
                    // go 0,1,2,3, then 2,3, then another random start.
                    if (FootStepIndex > 3)
                        FootStepIndex = MHelpers.random.Next(4);

                    StaticFootStepSounds2D[FootStepIndex].Play2D(MSoundFlags.MSF_Normal, 0.25f);
                    FootStepIndex++;
                }
                else
                {
                    // Remote players sound the ground material one unit below Location.
                    MaterialHelper.Instance.PlayFootsteps(MyWorld, GroundMat, Location + new MVector(0, -1, 0));
                }
            }
        }
        else
        {
            // The ragdoll starts on the first Tick after Die set the flag, and clearing the flag
            // makes this run once per death.
            if ( bActivateRagDoll )
            {
                bActivateRagDoll = false;
                ActivateRagdoll();
            }
        }

        // this tick is only for draw communication
        if ( MHelpers.IsDedicated() )
        {
            // Rendering machines pose the model in PreRender; on a dedicated server Tick calls the
            // same pose update.
            UpdatePlayerAnimationsTransform();
        }

        // Leaving first person stops the breathing and stores the opposite of the current running
        // state. On returning to first person, the mismatch starts a fresh fade.
        if (IsLocalPlayer && !IsInFirstPerson() && bBreathingPlaying)
        {
            StaticBreathSound2D.Stop();
            bBreathingPlaying = false;
            bLastRunningState = !m_bIsRunningFast;
            StaticBreathSound2D.SetVolume(0f);
        }
        else if (IsLocalPlayer && !IsInFirstPerson())
        {
            bLastRunningState = !m_bIsRunningFast;
        }

        if ( IsLocalPlayer && IsInFirstPerson())
        {
            // A change in fast running starts a 2.5 s fade from now.
            if (bLastRunningState != m_bIsRunningFast)
            {
                bFade = true;
                m_fFadeStartTime = MHelpers.Seconds;

                bLastRunningState = m_bIsRunningFast;
            }

            // Breathing starts silent (volume 0) and the fade raises it. It stops outright only
            // when not running and no fade is active.
            if ( m_bIsRunningFast && !bBreathingPlaying )
            {
     
                StaticBreathSound2D.Play2D( MSoundFlags.MSF_AllowMixing, 0 );
                bBreathingPlaying = true;
            }
            else if ( !m_bIsRunningFast && !bFade && bBreathingPlaying )
            {
                StaticBreathSound2D.Stop();
                bBreathingPlaying = false;
            }

            // The fade level is elapsed / m_fFadeTime, so 1.25 s in gives 0.5. Running fades up to
            // 1 and the fade ends there. Stopping fades 1 - level down to 0, and the next frame's
            // check then stops the sound.
            if ( bFade && bBreathingPlaying )
            {
                float fFadeLevel = (MHelpers.Seconds - m_fFadeStartTime) / m_fFadeTime;

                if (m_bIsRunningFast)
                {
                    if (fFadeLevel > 1f)
                    {
                        bFade = false;
                        fFadeLevel = 1f;
                    }
                }
                else if (!m_bIsRunningFast)
                {
                    if ((1f - fFadeLevel) < 0f)
                    {
                        bFade = false;
                        fFadeLevel = 0f;
                    }
                    else
                    {
                        fFadeLevel = 1f - fFadeLevel;
                    }
                }

                StaticBreathSound2D.SetVolume(fFadeLevel);
            }
        }

        // Keeps any playing throw sound's 2D or 3D choice and its position in step with the camera
        // mode and movement.
        if ( IsLocalPlayer )
        {
            SndThrowGravGrenadePair.UpdatePlayingSound( IsInFirstPerson(), Location, Velocity, 900f );
            SndThrowProxMinePair.UpdatePlayingSound(IsInFirstPerson(), Location, Velocity, 900f);
        }

        #region push, pull and cache
        // While the keys stay held, the matching power is toggled each Tick once its
        // bUpdateUsingPsi flag allows it and the reactivation delay since its last stop has
        // passed. Holding both keys toggles the cache instead of push or pull.
        if (m_bPsiPullKeyPressed && m_bPsiPushKeyPressed)
        {
            if (bUpdateUsingPsiCache && MHelpers.Seconds - m_fPsiCacheStopTime > m_fPsiCacheReactivationDelay)
            {
                UsingPsiCache = !UsingPsiCache;
            }
        }
        else if (m_bPsiPushKeyPressed)
        {
            if (bUpdateUsingPsiPush && MHelpers.Seconds - m_fPsiPushStopTime > m_fPsiPushReactivationDelay)
            {
                UsingPsiPush = !UsingPsiPush;
            }
        }
        else if (m_bPsiPullKeyPressed)
        {
            if (bUpdateUsingPsiPull && MHelpers.Seconds - m_fPsiPullStopTime > m_fPsiPullReactivationDelay)
            {
                UsingPsiPull = !UsingPsiPull;
            }
        }
        #endregion

        base.Tick();

        //** Create Kinematic Box if not created
        if ( KinematicFXBox == null )
        {
            // The box matches the standing width and height of the player.
            KinematicFXBox = new NxKinematicBox();
            KinematicFXBox.Create( this, new MVector( BoxWidth, 1f, BoxWidth ), 1, 10 );
        }

        //** Keep Kinematic Box with Pawn
        if ( !IsDead() )
        {
            // The box stops following once the player is dead; ActivateRagdoll moves it away.
            KinematicFXBox.Location = Location;
        }
    }

    /// <summary>
    /// While boarded, the vehicle owns the camera. Otherwise the camera uses GetCameraTransform and
    /// the weapon's field of view. A living player's model is hidden in still first person or
    /// whenever a zoomed weapon (field of view other than 90) is up.
    /// </summary>
    public override void UpdateCamera()
    {
        if ( IsInVehicle() )
        {
            InVehicle.UpdateCamera( this );
            return;
        }

        MMatrix transform = GetCameraTransform();
        float fFov = 90f;

        if ( HasCurrentWeapon() )
        {
            fFov = CurrentWeapon.GetFov();
        }

        if ( !IsDead() )
        {
            IsHidden = ( isInFPV && !MCameraHandler.IsMoving()) || fFov != 90f;
        }

        MCameraHandler.UpdateDestView( transform.m3, transform, 0f, fFov );
    }

    /// <summary>
    /// Server-side dispatch of one key change from this player's client. Every key goes to the
    /// vehicle while boarded. A dead player reacts only to fire, which respawns once
    /// ReadyForRespawn passes. The five KEY_SWITCH_WEAPONS handles map to inventory slots 0 to 4.
    /// </summary>
    public override void Server_HandleNetworkKeyInput( bool isDown, int NetworkKeyHandle )
    {
        if ( IsInVehicle() )
        {
            InVehicle.Server_HandleNetworkKeyInput( this, isDown, NetworkKeyHandle );
            return;
        }

        if ( IsDead() )
        {
            if ( NetworkKeyHandle == GameInput.KEY_FIRE.NetworkHandleID )
            {
                if ( isDown && ReadyForRespawn() )
                {
                    Respawn();
                }
            }

            return;
        }

        // Walking forward also starts or stops fast running when running is allowed; Tick
        // re-checks the same rule every frame.
        if ( NetworkKeyHandle == GameInput.KEY_WALK_FORWARD.NetworkHandleID )
        {
            server_PlayerInputs.WalkForward = isDown;
            IsWalkingForward = isDown;

            if (IsWalkingForward)
            {
                if (m_bCanRunFast)
                {
                    IsRunningFast(true);
                }
            }
            else
            {
                if (m_bCanRunFast)
                {
                    IsRunningFast(false);
                }
            }

            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_WALK_BACKWARD.NetworkHandleID )
        {
            server_PlayerInputs.WalkBackward = isDown;
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_STRAFE_LEFT.NetworkHandleID )
        {
            server_PlayerInputs.StrafeLeft = isDown;
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_STRAFE_RIGHT.NetworkHandleID )
        {
            server_PlayerInputs.StrafeRight = isDown;
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_FIRE.NetworkHandleID )
        {
            server_PlayerInputs.Fire = isDown;
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_ALTFIRE.NetworkHandleID )
        {
            server_PlayerInputs.AltFire = isDown;
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_THIRDFIRE.NetworkHandleID )
        {
            server_PlayerInputs.ThirdFire = isDown;
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_RUN.NetworkHandleID )
        {
            server_PlayerInputs.Run = isDown;
            return;
        }

        // Pressing pull within 0.3 s of a held push selects the cache; a later press replaces push
        // with pull. Releasing pull ends pull and the cache, drops the rifle's held object, and
        // falls back to push if push is still held. For example, push at 10.0 and pull at 10.2
        // gives the cache, while pull at 10.5 gives pull.
        if ( NetworkKeyHandle == GameInput.KEY_PSI_PULL.NetworkHandleID )
        {
            m_bPsiPullKeyPressed = isDown;

            if (IsDead())
            {
                return;
            }

            m_fPsiPullKeyPressedTime = MHelpers.Seconds;

            if (isDown)
            {
                if (m_bPsiPushKeyPressed )
                {
                    if ((m_fPsiPullKeyPressedTime - m_fPsiPushKeyPressedTime) < PsiPullPushKeyPressedDeltaTime)
                    {
                        UsingPsiPush = false;
                        UsingPsiCache = true;
                    }
                    else
                    {
                        UsingPsiPush = false;
                        UsingPsiPull = true;
                    }
                }
                else
                {
                    UsingPsiPull = true;
                }
            }
            else
            {
                if ( CurrentWeapon is AssaultRifle )
                {
                    ((AssaultRifle)CurrentWeapon).HeldObjectID = -1;
                }

                UsingPsiCache = false;
                UsingPsiPull = false;

                if (m_bPsiPushKeyPressed)
                {
                    UsingPsiPush = true;
                }
            }

            return;
        }

        // Mirror of the pull handler with the roles swapped; releasing push leaves the held object
        // alone.
        if ( NetworkKeyHandle == GameInput.KEY_PSI_PUSH.NetworkHandleID )
        {
            m_bPsiPushKeyPressed = isDown;

            if (IsDead())
            {
                return;
            }
            
            m_fPsiPushKeyPressedTime = MHelpers.Seconds;
                            
            if (isDown)
            {
                if (m_bPsiPullKeyPressed)
                {
                    if ((m_fPsiPushKeyPressedTime - m_fPsiPullKeyPressedTime) < PsiPullPushKeyPressedDeltaTime)
                    {
                        UsingPsiPull  = false;
                        UsingPsiCache = true;
                    }
                    else
                    {
                        UsingPsiPull = false;
                        UsingPsiPush = true;
                    }
                }
                else
                {
                    UsingPsiPush = true;
                }
            }
            else
            {                    
                UsingPsiCache = false;
                UsingPsiPush = false;

                if (m_bPsiPullKeyPressed)
                {
                    UsingPsiPull = true;
                }
            }
                            
            return;
        }

        // Crouch is refused while running fast, but releasing the key always uncrouches.
        if ( NetworkKeyHandle == GameInput.KEY_CROUCH.NetworkHandleID )
        {
            server_PlayerInputs.Crouch = isDown;

            if ( server_PlayerInputs.Crouch )
            {
                if ( !m_bIsRunningFast )
                {
                    Crouch();
                }
            }
            else
            {
                UnCrouch();
            }

            return;
        }

        // Jump fires only on the key-down edge, after the key was up; the local player's own jump
        // is not triggered here.
        if ( NetworkKeyHandle == GameInput.KEY_JUMP.NetworkHandleID )
        {
            if ( isDown && !server_PlayerInputs.Jump && !IsLocalPlayer )
            {
                Jump();
            }
            server_PlayerInputs.Jump = isDown;
            return;
        }

        // The rifle's pull distance factor changes by 1 per key event.
        if ( NetworkKeyHandle == GameInput.KEY_PSI_PULL_DISTANCE_UP.NetworkHandleID )
        {
            if ( CurrentWeapon is AssaultRifle )
            {
                ((AssaultRifle)CurrentWeapon).SetPsiPullDistanceFactor(((AssaultRifle)CurrentWeapon).GetPsiPullDistanceFactor() + 1.0f);
            }

            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_PSI_PULL_DISTANCE_DOWN.NetworkHandleID )
        {
            if ( CurrentWeapon is AssaultRifle )
            {
                ((AssaultRifle)CurrentWeapon).SetPsiPullDistanceFactor(((AssaultRifle)CurrentWeapon).GetPsiPullDistanceFactor() - 1.0f);
            }

            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_SUICIDE.NetworkHandleID )
        {
            GameConsole.Instance.killme( MyNetworkClient, "" );
        }

        if ( NetworkKeyHandle == GameInput.KEY_ACTIVATE.NetworkHandleID )
        {
            Server_TryActivation();
            return;
        }

        if (NetworkKeyHandle == GameInput.KEY_THROW_GRENADE.NetworkHandleID)
        {
            ThrowGrenade();
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_ZOOM_IN.NetworkHandleID )
        {
            if ( HasCurrentWeapon() )
            {
                CurrentWeapon.Server_ZoomIn();
            }
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_ZOOM_OUT.NetworkHandleID )
        {
            if ( HasCurrentWeapon() )
            {
                CurrentWeapon.Server_ZoomOut();
            }
            return;
        }

        if ( NetworkKeyHandle == GameInput.KEY_RELOAD.NetworkHandleID )
        {
            if ( HasCurrentWeapon() )
            {
                CurrentWeapon.Reload();
            }
            return;
        }

        if (NetworkKeyHandle == GameInput.KEY_THROW_PROXMINE.NetworkHandleID)
        {
            ThrowProxMine();
            return;
        }

        if (NetworkKeyHandle == GameInput.KEY_DROP_FLAG.NetworkHandleID)
        {
            if (CurrentWeapon is CTF_Flag)
            {
                ((CTF_Flag)CurrentWeapon).DropFlag();
            }
            return;
        }

        for ( int i = 0; i < 5; i++ )
        {
            if ( NetworkKeyHandle == GameInput.KEY_SWITCH_WEAPONS[i].NetworkHandleID )
            {
                Server_SwitchInventorySlot( i, false );
                return;
            }
        }
    }

    /// <summary>
    /// Crouching is blocked while flying; EnableFlight uncrouches when flight begins.
    /// </summary>
    public override void Crouch()
    {
        if (IsFlying)
        {
            return;
        }

        base.Crouch();
    }

    /// <summary>
    /// The mouse angles are stored for the server's movement code; while boarded they go to the
    /// vehicle instead.
    /// </summary>
    public override void Server_HandleNetworkMouseUpdate( float mouseYaw, float mousePitch )
    {
        if ( IsInVehicle() )
        {
            InVehicle.Server_HandleNetworkMouseUpdate( this, mouseYaw, mousePitch );
            return;
        }

        server_PlayerInputs.MouseYaw = mouseYaw;
        server_PlayerInputs.MousePitch = mousePitch;
    }

    /// <summary>
    /// Makes this pawn the one the local machine controls, except during playback. The previous
    /// local avatar is demoted first, so only one PlayerBase has IsLocalPlayer set. The model is
    /// hidden when the on-foot first-person preference is on.
    /// </summary>
    public virtual void SetAsLocalPlayer()
    {
        if (MHelpers.IsPlayback())
            return;

        isInFPV = GamePrefs.Instance.footFirstPerson;
        IsHidden = isInFPV;

        CollisionFlags = COLLISION_FLAGS.IC_ENABLED | COLLISION_FLAGS.IC_CHARACTER;

        if ( GameCore.Game.LocalAvatar != null && GameCore.Game.LocalAvatar is PlayerBase )
        {
            ( (PlayerBase)GameCore.Game.LocalAvatar ).IsLocalPlayer = false;
        }

        GameCore.Game.LocalAvatar = this;
        IsLocalPlayer = true;

        IsSpecatorView = false;
    }

    public virtual void ToggleView()
    {
    }

    /// <summary>
    /// Spectator follow: forces both first-person preferences on and makes this pawn the local
    /// avatar in spectator view. The camera then moves to the pawn's eye over 0.7 × SpeedScale
    /// seconds.
    /// </summary>
    public virtual void SpectatorViewPlayer()
    {
        GamePrefs.Instance.footFirstPerson = true;
        GamePrefs.Instance.vehicleFirstPerson = true;
        isInFPV = GamePrefs.Instance.footFirstPerson;
        IsHidden = isInFPV;

        GameCore.Game.LocalAvatar = this;
        IsLocalPlayer = true;
        IsSpecatorView = true;

        MMatrix camMatrix = GetCameraTransform();

        MCameraHandler.moveToView( 0.7f * MHelpers.SpeedScale, camMatrix.m3, camMatrix.GetRotationMatrix(), 0f, 90f );
    }

    /// <summary>
    /// Stops spectating this player. The camera snaps to the player's eye, then glides to a point 2
    /// units back along the horizontal facing, which becomes GameState's free spectator position.
    /// The avatar and view flags are cleared last.
    /// </summary>
    public virtual void SpectatorUnviewPlayer()
    {
        MMatrix camMatrix = GetCameraTransform();

        MCameraHandler.setToView( camMatrix.m3, camMatrix.GetRotationMatrix() );
        MCameraHandler.ApplyCameraValues();

        MVector camDir = Rotation.GetDir();
        camDir.y = 0f;

        camMatrix.m3 -= camDir.Normalized() * 2f;

        GameState.Instance.Location = camMatrix.m3;
        GameState.Instance.Rotation = camMatrix.GetRotationMatrix();

        MCameraHandler.moveToView( 0.7f * MHelpers.SpeedScale, GameState.Instance.Location, GameState.Instance.Rotation, 0f, 90f );

        GameState.Instance.SpectatorUniewPlayer();

        GameCore.Game.LocalAvatar = null;
        isInFPV = false;
        IsLocalPlayer = false;
        IsSpecatorView = false;
        IsHidden = false;
    }

    /// <summary>
    /// Stamps LastTakingDamageTime, which delays health regeneration, and plays a hurt animation.
    /// When boarded it uses the vehicle's passenger hurt animation, where -1 means none.
    /// PlayAnimation drops hurt animations while a non-looping upper-body animation runs.
    /// </summary>
    protected override void DoDamageFX( int DamageAmount )
    {
        LastTakingDamageTime = MHelpers.Seconds;
        bool DidSpecialThing = false;

        if (IsInVehicle())
        {
            int hurtAnim = InVehicle.GetPassengerHurtAnimation(this);

            if (hurtAnim != -1)
            {
                PlayAnimation(hurtAnim, 0.2f, 1f, true, false);
            }
        }

        if ( !DidSpecialThing )
        {
            // The psi hurt set is used while pull or push is on, or within 5 s of the last psi
            // animation.
            if (UsingPsiPull || UsingPsiPush || MHelpers.Seconds - LastPsyAnimTime < 5f)
            {
                PlayAnimation( AnimPsyPowerHurt[MHelpers.random.Next( AnimPsyPowerHurt.Length )], 0.2f, 1f, false ,false);
            }
            else
            {
                PlayAnimation( AnimHurt[MHelpers.random.Next( AnimHurt.Length )], 0.2f, 1f, false, false);
            }
        }

    }

    /// <summary>
    /// Decodes one tick message. Each case must read exactly what the server wrote, in the same
    /// order, or the following reads go out of step.
    /// </summary>
    public override void Client_HandleTickMessage( byte message, MReadPacketBuffer packetBuffer )
    {
        switch ( message )
        {
            case MSGID_PLAYER_SET_TEAM:
                // A team change rebuilds the model, so the Nx and Fx updates are ended before
                // SetupModel and restarted after it.
                Team = ReadInt( packetBuffer );

                //** end nx and fx simulation because character is changing
                MNxPhysics.EndNxUpdate();
                MNxPhysics.EndFxUpdate();
                SetupModel();
                MNxPhysics.BeginNxUpdate();
                MNxPhysics.BeginFxUpdate();
                break;
            case MSGID_ACTOR_LOCATION:
                // Playback uses a shorter interpolation time, 0.13 s instead of 0.155 s.
                if ( !MHelpers.IsPlayback() )
                {
                    Client_ReadLocation( packetBuffer, true, 0.155f );
                }
                else
                {
                    Client_ReadLocation( packetBuffer, true, 0.13f );
                }
                break;
            case MSGID_ACTOR_ROTATION:
                Client_ReadRotation( packetBuffer, true, 0.155f );
                break;
            // The Client_ReadVelocity override sets Velocity unless this pawn is controlled here.
            // The copy then mirrors Velocity into Client_NetworkVelocity.
            case MSGID_ACTOR_VELOCITY:
                Client_ReadVelocity( packetBuffer );
                Velocity.Copy( Client_NetworkVelocity );
                break;
            case MSGID_PLAYER_NAME:
                PlayerName = ReadString( packetBuffer );
                break;
            // The server forced a facing. A pawn controlled here also resets the local mouse
            // angles to it, so the next input starts from the new direction.
            case MSGID_PAWN_SERVER_SET_ROTATION:
                Rotation = MMatrix.LookTowards( ReadVector( packetBuffer ) );
                if ( IsControllable() )
                {
                    SetLocalMouseToRotation();
                }
                break;
            // Payload order as written by Die: impulse amount, impact offset from Location, gore
            // id, giblets flag, momentum. The offset is turned back into a world point using the
            // client's own Location.
            case MSGID_PLAYER_DIE:

                // deaths are now forced by the server
                deathImpulseAmount = ReadFloat( packetBuffer );
                deathImpactPoint = Location + ReadVector( packetBuffer );
                deathDisplayGoreID = ReadInt( packetBuffer );
                bSpawnGiblets = ReadBool( packetBuffer );
                deathImpactMomentum = ReadVector( packetBuffer );
                Die();

                break;
            case MSGID_PLAYER_RESPAWN:

                // spawns are now forced by the server
                Respawn();

                break;
            case MSGID_PLAYER_ADDRECOIL:
                AddRecoil( ReadVector( packetBuffer ) );
                break;
            case MSGID_PLAYER_KILLS:
                Kills = ReadInt( packetBuffer );
                break;
            case MSGID_PLAYER_DEATHS:
                Deaths = ReadInt( packetBuffer );
                break;
            case MSGID_PLAYER_SCORE:
                Score = ReadInt( packetBuffer );
                break;
            // A rank change re-sorts the client's Players list.
            case MSGID_PLAYER_RANK:
                Rank = ReadInt( packetBuffer );
                Players.Sort();
                break;
            case MSGID_PLAYER_DAMAGE_BLOODSPURT:
                // The read order follows DoBloodSpurt's writes: the damage type as an int, then
                // the offset from Location.
                DamageType dType = (DamageType)ReadInt( packetBuffer );
                DoBloodSpurt( Location + ReadVector( packetBuffer ), dType );
                break;
            case MSGID_PLAYER_CLEAR_AVATAR:
                ClearAvatar();
                break;
            case MSGID_PLAYER_START_FLYING:
                EnableFlight();
                break;
            case MSGID_PLAYER_STOP_FLYING:
                DisableFlight();
                break;
            case MSGID_PAWN_NUM_GRENADES:
                NumGrenades = ReadInt( packetBuffer );
                break;
            case MSGID_PAWN_NUM_PROXMINES:
                NumProxMines = ReadInt(packetBuffer);
                break;
            case MSGID_PAWN_THROW_PROXMINE:
                ThrowProxMine();
                break;
            case MSGID_PAWN_CROUCH_ON:
                Crouch();
                break;
            case MSGID_PAWN_CROUCH_OFF:
                DoUnCrouch();
                break;
            case MSGID_PAWN_CAN_RUN_FAST:
                m_bCanRunFast = ReadBool(packetBuffer);
                break;
            case MSGID_PAWN_RUNNING_FAST:
                m_bIsRunningFast = ReadBool(packetBuffer);
                break;
            // Reaching zero run energy records when it ran out.
            case MSGID_PAWN_RUNNING_FAST_ENERGY:
                m_fRunningFastEnergy = ReadFloat( packetBuffer );

                if (m_fRunningFastEnergy == 0.0f)
                {
                    RunningFastLastDepletionTime = MHelpers.Seconds;
                }
                
                break;
            case MSGID_PAWN_FORCE_AFFECTING_RUNNING_FAST:
                m_fForceAffectingRunningFastTime = ReadFloat( packetBuffer );
                break;
            case MSGID_PAWN_PSIPUSH_ON:
                UsingPsiPush = true;
                break;
            case MSGID_PAWN_PSIPUSH_OFF:
                UsingPsiPush = false;
                break;
            case MSGID_PAWN_PSIPULL_ON:
                UsingPsiPull = true;
                break;
            case MSGID_PAWN_PSIPULL_OFF:
                UsingPsiPull = false;
                break;
            case MSGID_PAWN_PSICACHE_ON:
                UsingPsiCache = true;
                m_PsiCacheState = PsiCacheState.Start;
                break;
            // Cache off also moves the cache state to Release and zeroes its timer.
            case MSGID_PAWN_PSICACHE_OFF:
                UsingPsiCache = false;
                m_PsiCacheState = PsiCacheState.Release;
                m_fPsiCacheTime = 0.0f;
                break;
            // State, time, push-applied flag and release time, in the order
            // Server_MakeOnJoinSynchMessages writes them.
            case MSGID_PAWN_PSICACHESTATE:

                m_PsiCacheState = (PsiCacheState)ReadInt(packetBuffer);
                m_fPsiCacheTime = ReadFloat(packetBuffer);
                m_bPsiCacheAppliedPush = ReadBool(packetBuffer);
                m_fPsiCacheReleaseTime = ReadFloat(packetBuffer);

                break;
            case MSGID_PAWN_INFINITEPSI_ON:
                PickedUpInfinitePsi();
                break;
            case MSGID_PAWN_INFINITEPSI_OFF:
                DropInfinitePsi();
                break;
            case MSGID_PAWN_INFINITEPSI_LEVEL:
                m_fInfinitePsiTime = ReadFloat( packetBuffer );
                break;
            case MSGID_PLAYER_BULLETBLOCK:
                SpawnBulletBlockFX( ReadVector( packetBuffer ), ReadVector( packetBuffer ) );
                break;
            case MSGID_ELEVATOR_STATUS:
                bInElevator = ReadBool( packetBuffer );
                break;
            case MSGID_PSI_GRABBED_STATUS:
                IsPsiGrabbed = ReadBool(packetBuffer);
                break;
            case MSGID_PLAYER_STARTINFINITEPSI:
                StartInfinitePsi();
                break;
            // On a client, Server_Announce writes nothing; it only adds the HUD entry for the
            // local player.
            case MSGID_PLAYER_ANNOUNCE:
                Server_Announce(this as Player, (AnnounceType) ReadChar(packetBuffer));
                break;
            default:
                base.Client_HandleTickMessage( message, packetBuffer );
                break;
        }
    }

    /// <summary>
    /// Decodes the spawn and join-sync messages for a newly created player. It handles the ids
    /// those writers emit, and anything else goes to the base class.
    /// </summary>
    public override void Client_HandleSpawnMessage( byte message, MReadPacketBuffer packetBuffer )
    {
        switch ( message )
        {
            case MSGID_PLAYER_SET_TEAM:
                Team = ReadInt( packetBuffer );
                //** Creating model at time of spawn allows access before display cached
                SetupModel();
                break;
            case MSGID_PLAYER_SET_AS_MY_PLAYER:
                // Only the client whose server id matches takes control of this pawn.
                uint myServerID = ReadDWORD( packetBuffer );
                if ( myServerID == MClient.WhatIsMyServerID() )
                {
                    SetAsLocalPlayer();
                }
                break;
            case MSGID_PLAYER_NAME:
                PlayerName = ReadString( packetBuffer );
                break;
            case MSGID_PLAYER_KILLS:
                Kills = ReadInt( packetBuffer );
                break;
            case MSGID_PLAYER_DEATHS:
                Deaths = ReadInt( packetBuffer );
                break;
            case MSGID_PLAYER_SCORE:
                Score = ReadInt( packetBuffer );
                break;
            case MSGID_PLAYER_RANK:
                Rank = ReadInt( packetBuffer );
                Players.Sort();
                break;
            case MSGID_PAWN_PSIPOWER:
                PsiPower = ReadInt( packetBuffer );
                break;
            case MSGID_PLAYER_START_FLYING:
                EnableFlight();
                break;
            case MSGID_PAWN_NUM_GRENADES:
                NumGrenades = ReadInt( packetBuffer );
                break;
            case MSGID_PAWN_NUM_PROXMINES:
                NumProxMines = ReadInt(packetBuffer);
                break;
            case MSGID_PAWN_CROUCH_ON:
                Crouch();
                break;
            case MSGID_PAWN_CROUCH_OFF:
                DoUnCrouch();
                break;
            case MSGID_PAWN_CAN_RUN_FAST:
                m_bCanRunFast = ReadBool(packetBuffer);
                break;
            case MSGID_PAWN_RUNNING_FAST:
                m_bIsRunningFast = ReadBool(packetBuffer);
                break;
            case MSGID_PAWN_RUNNING_FAST_ENERGY:
                m_fRunningFastEnergy = ReadFloat( packetBuffer );

                if (m_fRunningFastEnergy == 0.0f)
                {
                    RunningFastLastDepletionTime = MHelpers.Seconds;
                }

                break;
            case MSGID_PAWN_FORCE_AFFECTING_RUNNING_FAST:
                m_fForceAffectingRunningFastTime = ReadFloat( packetBuffer );
                break;
            case MSGID_PAWN_PSIPUSH_ON:
                UsingPsiPush = true;
                break;
            case MSGID_PAWN_PSIPULL_ON:
                UsingPsiPull = true;
                break;
            case MSGID_PAWN_PSICACHE_ON:
                UsingPsiCache = true;
                m_PsiCacheState = PsiCacheState.Start ;
                break;
            case MSGID_PAWN_PSICACHESTATE:

                m_PsiCacheState = (PsiCacheState)ReadInt(packetBuffer);
                m_fPsiCacheTime = ReadFloat(packetBuffer);
                m_bPsiCacheAppliedPush = ReadBool(packetBuffer);
                m_fPsiCacheReleaseTime = ReadFloat(packetBuffer);

                break;
            case MSGID_PAWN_INFINITEPSI_ON:
                PickedUpInfinitePsi();
                break;
            case MSGID_PAWN_INFINITEPSI_OFF:
                DropInfinitePsi();
                break;
            default:
                base.Client_HandleSpawnMessage( message, packetBuffer );
                break;
        }
    }

    /// <summary>
    /// Each tick, a living, unboarded player sends its facing (as a direction) and its location on
    /// the unreliable channel and its velocity on the reliable one. It also records each value in
    /// the packet's last-sent fields. The did-send flags are always set, so all three go out every
    /// time.
    /// </summary>
    public override void Server_MakeTickMessages( MNetworkActorPackets packet )
    {
        if ( !IsDead() && !IsInVehicle() )
        {
            bool didSendAngle = false;
            MVector Aim = Rotation.GetDir();
            packet.m_LastSentRotation = Aim;
            didSendAngle = true;

            bool didSendVelocity = false;
            packet.m_LastSentVelocity = Velocity;
            didSendVelocity = true;

            bool didSendLocation = false;
            packet.m_LastSentLocation = Location;
            didSendLocation = true;

            if ( didSendAngle )
            {
                WriteRotation( packet.GetMessagePacket( MNetworkActor.PACKET_UNRELIABLE ) );
            }

            if ( didSendVelocity )
            {
                WriteVelocity( packet.GetMessagePacket( MNetworkActor.PACKET_RELIABLE ) );
            }

            if ( didSendLocation )
            {
                WriteLocation( packet.GetMessagePacket( MNetworkActor.PACKET_UNRELIABLE ) );
            }
        }
    }

    /// <summary>
    /// Spawn messages carry facing, name, team, and grenade and mine counts. For a remote client's
    /// own pawn they also carry the owner's network id, so that client can recognise it. The host's
    /// own pawn is made local by Server_SetMyNetworkClient instead.
    /// </summary>
    public override void Server_MakeSpawnMessages()
    {
        base.Server_MakeSpawnMessages();

        WriteMessageType( MSGID_ACTOR_ROTATION, MNetworkActor.PACKET_SPAWN );
        WriteVector( Rotation.GetDir(), MNetworkActor.PACKET_SPAWN );

        WriteMessageType( MSGID_PLAYER_NAME, MNetworkActor.PACKET_SPAWN );
        WriteString( PlayerName, MNetworkActor.PACKET_SPAWN );

        WriteMessageType( MSGID_PLAYER_SET_TEAM, MNetworkActor.PACKET_SPAWN );
        WriteInt( Team, MNetworkActor.PACKET_SPAWN );

        WriteMessageType( MSGID_PAWN_NUM_GRENADES, MNetworkActor.PACKET_SPAWN );
        WriteInt( NumGrenades, MNetworkActor.PACKET_SPAWN );

        WriteMessageType(MSGID_PAWN_NUM_PROXMINES, MNetworkActor.PACKET_SPAWN);
        WriteInt(NumProxMines, MNetworkActor.PACKET_SPAWN);

        if ( MyNetworkClient != null && !MyNetworkClient.IsServer )
        {
            WriteMessageType( MSGID_PLAYER_SET_AS_MY_PLAYER, MNetworkActor.PACKET_SPAWN );
            WriteDWORD( MyNetworkClient.NetworkID, MNetworkActor.PACKET_SPAWN );
        }

    }

    /// <summary>
    /// Join sync for a client connecting after this player exists. It adds owner, team, name, stats
    /// and psi power, and sends the flight, crouch, running, energy, psi-mode, cache and
    /// infinite-psi state only when active or non-default.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages( MNetworkClient client )
    {
        MNetworkActorPackets packet = base.Server_MakeOnJoinSynchMessages( client );

        if ( MyNetworkClient != null && !MyNetworkClient.IsServer )
        {
            WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_SET_AS_MY_PLAYER );
            WriteDWORD( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MyNetworkClient.NetworkID );
        }

        WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_SET_TEAM );
        WriteInt( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), Team );

        WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_NAME );
        WriteString( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), PlayerName );

        WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_KILLS );
        WriteInt( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), Kills );

        WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_DEATHS );
        WriteInt( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), Deaths );

        WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_SCORE );
        WriteInt( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), Score );

        WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_RANK );
        WriteInt( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), Rank );

        WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_PSIPOWER);
        WriteInt(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), PsiPower);

        if ( IsFlying )
        {
            WriteMessageType( packet.GetMessagePacket( MNetworkActor.PACKET_SPAWN ), MSGID_PLAYER_START_FLYING );
        }

        if (IsCrouched)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_CROUCH_ON);
        }
       
        if (m_bCanRunFast)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_CAN_RUN_FAST);
            WriteBool(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_bCanRunFast);
        }

        if (m_bIsRunningFast)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_RUNNING_FAST);
            WriteBool(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_bIsRunningFast);
        }

        if (m_fRunningFastEnergy < 100.0f)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_RUNNING_FAST_ENERGY);
            WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_fRunningFastEnergy);
        }

        if (m_fForceAffectingRunningFastTime > 0.0f)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_FORCE_AFFECTING_RUNNING_FAST);
            WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_fForceAffectingRunningFastTime);
        }

        if (UsingPsiPull)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_PSIPULL_ON);
        }
        if (UsingPsiPush)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_PSIPUSH_ON);
        }
        if (UsingPsiCache)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_PSICACHE_ON);
        }
        // The field order must match the MSGID_PAWN_PSICACHESTATE readers: int, float, bool,
        // float.
        if (m_PsiCacheState != PsiCacheState.None)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_PSICACHESTATE);

            WriteInt(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (int)m_PsiCacheState);
            WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_fPsiCacheTime);
            WriteBool(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_bPsiCacheAppliedPush);
            WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_fPsiCacheReleaseTime);
        }
        if (m_bInfinitePsi)
        {
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PAWN_INFINITEPSI_ON);
        }                        

        return packet;
    }

    /// <summary>
    /// Links a connection and this pawn both ways and takes the connection's name. The host's own
    /// connection makes this the local player at once.
    /// </summary>
    public void Server_SetMyNetworkClient( MNetworkClient client )
    {
        MyNetworkClient = client;
        client.ActorAvatar = this;
        PlayerName = client.m_Name;

        if ( client.IsServer )
        {
            SetAsLocalPlayer();
        }
    }

    /// <summary>
    /// Works only on the ground and sets the upward speed rather than adding to it. It picks the
    /// flag, psi-ready (within 5 s of a psi animation) or plain jump as a full-body animation
    /// synced to clients.
    /// </summary>
    public virtual void Jump()
    {
        if (( CurrentState & STATE_ONGROUND ) > 0)
        {
            Velocity.y = JumpVelocity;

            if ( IsHoldingFlag() )
            {
                PlayAnimation( AnimFlagJump, 0.15f, 2.2f, true, true );
            }
            else
            {
                if (MHelpers.Seconds - LastPsyAnimTime < 5f)
                {
                    PlayAnimation(AnimJumpPsyReady, 0.15f, 2.2f, true, true);
                }
                else
                {
                    PlayAnimation(AnimJump, 0.15f, 2.2f, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Poses the model each frame while alive. The aim pitch is the angle between the look
    /// direction and straight down, minus π/2. Looking level gives 0, looking up is positive and
    /// capped at 1.1, and looking down is negative and capped at -1.3.
    /// </summary>
    public virtual void UpdatePlayerAnimationsTransform()
    {
        if ( MHelpers.DeltaTime > 0f && !IsDead() )
        {
            MVector dir = Rotation.GetDir();
            MVector lookDir = new MVector();
            dir.Copy( lookDir );
            lookDir.y = 0f;

            float angle;

            if ( !IsInVehicle() )
            {
                angle = dir.RadAngle( MHelpers.VectorDown ) - MHelpers.HALFPI;
            }
            else
            {
                // In a vehicle, pitch is measured against the passenger's down direction.
                angle = dir.RadAngle( -InVehicle.UpVecForPassenger( this ) ) - MHelpers.HALFPI;
            }

            if ( angle > 1.1f )
            {
                angle = 1.1f;
            }
            else if ( angle < -1.3f )
            {
                angle = -1.3f;
            }

            // The smoothed pitch tracks the aim only while the upper body loops or fires,
            // otherwise it eases back to 0. It moves at 3.2 rad/s and clamps at the target, so
            // with DeltaTime 0.1 it moves 0.32 per frame.
            if (MyModel.IsLooping(CurrentUpperBodyAnim) || CurrentUpperBodyAnim == AnimShoot ||
                CurrentUpperBodyAnim == AnimShootSniper || CurrentUpperBodyAnim == AnimPsyPowerAttractFire ||
                CurrentUpperBodyAnim == AnimPsyPowerPushFire || CurrentUpperBodyAnim == AnimPsyPowerReadyFire ||
                CurrentUpperBodyAnim == AnimPsyPowerHyperChargeFire)
            {
                if ( LastPitchAngle < angle )
                {
                    LastPitchAngle += MHelpers.DeltaTime * 3.2f;
                    if ( LastPitchAngle > angle )
                    {
                        LastPitchAngle = angle;
                    }
                }
                else if ( LastPitchAngle > angle )
                {
                    LastPitchAngle -= MHelpers.DeltaTime * 3.2f;
                    if ( LastPitchAngle < angle )
                    {
                        LastPitchAngle = angle;
                    }
                }
            }
            else
            {
                if ( LastPitchAngle > 0f )
                {
                    LastPitchAngle -= MHelpers.DeltaTime * 3.2f;
                    if ( LastPitchAngle < 0f )
                    {
                        LastPitchAngle = 0f;
                    }
                }
                else if ( LastPitchAngle < 0f )
                {
                    LastPitchAngle += MHelpers.DeltaTime * 3.2f;
                    if ( LastPitchAngle > 0f )
                    {
                        LastPitchAngle = 0f;
                    }
                }
            }

            // One aim blend gets the magnitude clamped to 0..1 and the other is zeroed.
            // LastPitchAngle -0.6 gives AimDown 0.6 and AimUp 0.
            if ( LastPitchAngle < 0f )
            {
                float factor = -LastPitchAngle;
                if ( factor < 0.0f )
                {
                    factor = 0.0f;
                }
                else if ( factor > 1.0f )
                {
                    factor = 1.0f;
                }
                MyModel.TransitionToAnimation( AnimAimDown, 0.01f, factor, 1f );
                MyModel.TransitionToAnimation( AnimAimUp, 0.01f, 0f, 1f );
            }
            else
            {
                float factor = LastPitchAngle;
                if ( factor < 0.0f )
                {
                    factor = 0.0f;
                }
                else if ( factor > 1.0f )
                {
                    factor = 1.0f;
                }
                MyModel.TransitionToAnimation( AnimAimUp, 0.01f, factor, 1f );
                MyModel.TransitionToAnimation( AnimAimDown, 0.01f, 0f, 1f );
            }

            spineBoneInfluence.SetRotations( 0f, 0f, 0f );

            if ( !IsInVehicle() )
            {
                ShadowType = Shadows.SHADOW_SIMPLE;
                MyModel.RootTransform = MMatrix.LookTowards( lookDir.Normalized() );
                MyModel.RootTransform.m3 = Location; 
            }
            else
            {
                // Once the blend time, scaled by SpeedScale, has passed, a boarded model drops its
                // shadow.
                if ((MHelpers.Seconds - LastVehicleTransformTime) > (VehicleTransformTime / MHelpers.SpeedScale))
                {
                    ShadowType = Shadows.SHADOW_NONE;
                }

                Vehicle.Seat seat = InVehicle.GetSeatOfPawn(this);
                float spinRot = seat.GetSpinRotation();

                // A seat spin in degrees becomes a rotation on the spine bone.
                if (spinRot != 0f)
                {
                    spineBoneInfluence.SetRotations(MHelpers.Deg2Rad(spinRot), 0f, 0f);
                }

                MyModel.RootTransform = m_VehicleNoPitchRotation;
                MyModel.RootTransform.m3 = Location;
            }

            // Board and unboard blend: a linear mix of the stored and current root matrices by
            // elapsed / VehicleTransformTime, re-orthonormalized. At 0.25 s into a 0.5 s blend it
            // gives the halfway matrix. The blend is skipped in first person or when board
            // interpolations are ignored.
            if ( ( MHelpers.Seconds - LastVehicleTransformTime ) < VehicleTransformTime && !IsInFirstPerson() && !IgnoreBoardInterpolations )
            {
                GetVehicleLastTransform();
                MMatrix rottrans = LastVehicleTransform +
                    ( ( MyModel.RootTransform - LastVehicleTransform ) * ( ( MHelpers.Seconds - LastVehicleTransformTime ) / VehicleTransformTime ) );
                rottrans.Orthonormalize();
                MyModel.RootTransform = rottrans;
            }

            MyModel.SetFrameInfluence( spineBone, spineBoneInfluence );
            MyModel.Update();
        }
    }

    /// <summary>
    /// Aim used for shots. With no spine twist (the influence still faces +z) it is a copy of
    /// Rotation. Otherwise the twist's angles are read and passed back to SetRotations with the
    /// first two swapped, and the result is applied after Rotation.
    /// </summary>
    public override MMatrix GetShootingRotation()
    {
        MVector boneDir = spineBoneInfluence.GetDir();
        if ( boneDir.x == 0f && boneDir.y == 0f && boneDir.z == 1f )
        {
            return new MMatrix( Rotation );
        }

        float yaw = 0f;
        float pitch = 0f;
        float roll = 0f;
        spineBoneInfluence.GetRotations( ref yaw, ref pitch, ref roll );
        MMatrix spinBoneMat = new MMatrix();
        spinBoneMat.SetRotations( pitch, yaw, roll );

        return Rotation * spinBoneMat;
    }

    /// <summary>
    /// Ally names float 1.75 units above the player, tinted by health colour; they are never drawn
    /// over the local player.
    /// </summary>
    public override void PostRender( MCamera camera)
    {
            if (GamePrefs.Instance.DrawFloatingCharacterNames && !IsLocalPlayer && IsAlly(GameCore.Game.LocalAvatar))
            {
                MVector screenPos = camera.GetCoords_ScreenFromWorld(Location + MHelpers.VectorUp * 1.75f, false);
                MCanvas.TextCenteredf(GameFonts.HUDFont7, GetHealthColor(), (int)screenPos.x, (int)screenPos.y, PlayerName);
            }

        // if dead set location to ragdoll location
        if (IsDead())
        {
            Location = spineBone.CombinedTransformationMatrix.m3;
        }
    }

    public override void PreRender( MCamera camera )
    {          
        UpdatePlayerAnimationsTransform();
    }

    /// <summary>
    /// Server death bookkeeping: picks gore, builds the kill message, credits kills, score and team
    /// points, and feeds the killer's streak counters. It then adds a death, broadcasts a message,
    /// re-ranks everyone, resets this player's streaks and calls Die.
    /// </summary>
    protected override void Server_Die( MActor Attacker, DamageType damageType )
    {
        if ( GameState.Instance == null )
        {
            //** Really dieing at end of game?
            return;
        }

        deathDisplayGoreID = -1;

        // A headshot that drives Health below -15 shows gore 0.
        if ( damageType == DamageType.HEAD_SHOT )
        {
            if ( Health < -15 )
            {
                deathDisplayGoreID = 0;
            }
        }

        //** Update Score
        string message;
        int addscore = 0;
        string scoreMessage = null;
        bool detailed = GamePrefs.Instance.DetailedScoringSystem;

        bool bThrown = false;
        string sThrownOptions = "";

        // A live psi throw record counts as thrown to death: a detailed score of 3 for the thrower
        // and a message naming them, unless a later branch replaces it.
        if ( m_PsiAttacker != null  )
        {
            sThrownOptions = " was thrown to his death by ";
            scoreMessage = PlayerName + sThrownOptions + m_PsiAttacker.PlayerName + ".";
            addscore = StaticDeathScores[ThrownToDeathScore];
            bThrown = true;
        }

        // When killed by another player, the damage type picks the message and the detailed score.
        // For a fall after a throw, the thrower's score of 3 is kept.
        if ( Attacker != null  && Attacker is PlayerBase )
        {
            if ( Attacker != this )
            {
                switch ( damageType )
                {
                    case DamageType.BULLET:
                        sThrownOptions = " was shot up by ";
                        addscore = StaticDeathScores[BulletScore];
                        scoreMessage = null;
                        break;
                    case DamageType.EXPLOSIVE:
                        sThrownOptions = " was blown up by ";
                        addscore = StaticDeathScores[ExplosiveScore];
                        scoreMessage = null;
                        break;
                    case DamageType.IN_VEHICLE:
                        sThrownOptions = "'s ride was destroyed by ";
                        addscore = StaticDeathScores[DestroyedVehicleScore];
                        scoreMessage = "Vehicle Kill";
                        scoreMessage = null;
                        break;
                    case DamageType.IN_VEHICLE_HIT:
                        sThrownOptions = " was shot while riding by ";
                        addscore = StaticDeathScores[ShotVehicleRiderScore];
                        scoreMessage = null;
                        break;
                    case DamageType.HIT_BY_VEHICLE:
                        sThrownOptions = " was run over by ";
                        addscore = StaticDeathScores[RunOverByVehicleScore];
                        scoreMessage = null;
                        break;
                    case DamageType.PISTOL_WHIP:
                        sThrownOptions = " took a beatdown from ";
                        addscore = StaticDeathScores[PistolWhipScore];
                        scoreMessage = null;
                        break;
                    case DamageType.HEAD_SHOT:
                        sThrownOptions = " took a bullet to the head from ";
                        addscore = StaticDeathScores[HeadShotScore];
                        scoreMessage = null;
                        break;
                    case DamageType.CRUSHED_BY_OBJECT:
                        sThrownOptions = " was crushed by ";
                        addscore = StaticDeathScores[CrushedByObjectScore];
                        scoreMessage = null;
                        break;
                    case DamageType.PAINFULL_FALL:
                        sThrownOptions = " was thrown to his death by ";
                        if ( !bThrown )
                        {
                            addscore = StaticDeathScores[ThrownToDeathScore];
                        }
                        break;
                    default:
                        sThrownOptions = " was killed by ";
                        break;
                }

                message = PlayerName + sThrownOptions + ( (PlayerBase)Attacker ).PlayerName + ".";

                // Against enemies, or anyone outside team games, the killer gets +1 kill, 2 team
                // points outside CTF, and a flat +2 score when detailed scoring is off. With
                // detailed scoring, a headshot kill instead adds StaticDeathScores[6] = 2 further
                // down.
                if ( !GameState.Instance.IsTeamGame() || Attacker.Team != Team )
                {
                    if ( GameState.Instance.IsTeamGame() && !GameState.Instance.IsCTFGame() )
                    {
                        GameState.Instance.Server_AddTeamPoints( ( (PlayerBase)Attacker ).Team, 2 );
                    }
                    if ( !detailed )
                    {
                        ( (PlayerBase)Attacker ).Server_AddToScore( 2 );
                    }

                    ( (PlayerBase)Attacker ).Server_AddToKills( 1 );

                    // Each kill extends the announcement window by 1 s. Crushing kills count
                    // toward the CurrentPhyXKillCount announcements, while beatdowns and road
                    // kills announce at once.
                    if ( Attacker is Player )
                    {
                        ( (Player)Attacker ).CurrentKillCount += 1;
                        ( (Player)Attacker ).KillTimeDuration += 1;
                        ( (Player)Attacker ).LastKillTime = MHelpers.Seconds;

                        if ( damageType == DamageType.CRUSHED_BY_OBJECT )
                        {
                            ( (Player)Attacker ).CurrentPhyXKillCount += 1;
                        }
                        else if (damageType == DamageType.PISTOL_WHIP)
                        {
                            Server_Announce(Attacker as Player, AnnounceType.BEATDOWN);
                        }
                        else if (damageType == DamageType.HIT_BY_VEHICLE)
                        {
                            Server_Announce(Attacker as Player, AnnounceType.ROAD_KILL);
                        }

                        ( (Player)Attacker ).KillWithoutDieCount += 1;
                    }
                }
                else
                {
                    // A team kill still adds a kill but costs the killer 1 score.
                    message = PlayerName + " was team-killed by " + ( (PlayerBase)Attacker ).PlayerName + ".";

                    if ( detailed )
                    {
                        scoreMessage = null;
                        addscore = -1;
                    }
                    else
                    {
                        ( (PlayerBase)Attacker ).Server_AddToScore( -1 );
                    }
                    ( (PlayerBase)Attacker ).Server_AddToKills( 1 );
                }
            }
            else
            {
                // self kills
                if ( bThrown )
                {
                    // A self-inflicted death after a psi throw goes to the thrower. An enemy
                    // thrower, or any thrower outside team games, gets the kill, plus 2 team
                    // points in team games other than CTF. A teammate thrower is scored as a team
                    // kill at -1.
                    sThrownOptions = " was thrown to his death by ";
                    message = PlayerName + sThrownOptions + m_PsiAttacker.PlayerName + ".";

                    if ( GameState.Instance.IsTeamGame() )
                    {
                        if ( m_PsiAttacker.Team != Team )
                        {
                            if ( !GameState.Instance.IsCTFGame() )
                            {
                                GameState.Instance.Server_AddTeamPoints( m_PsiAttacker.Team, 2 );
                            }

                            m_PsiAttacker.Server_AddToKills( 1 );
                        }
                        else
                        {
                            message = PlayerName + " was team-killed by " + m_PsiAttacker.PlayerName + ".";

                            if ( detailed )
                            {
                                scoreMessage = null;
                                addscore = -1;
                            }

                            m_PsiAttacker.Server_AddToScore( -1 );
                            m_PsiAttacker.Server_AddToKills( 1 );
                        }
                    }
                    else
                    {
                        m_PsiAttacker.Server_AddToKills( 1 );
                    }
                }
                else
                {
                    // A plain suicide costs the team 1 point outside CTF and costs the player 1
                    // score.
                    message = PlayerName + " committed seppuku.";
                    if ( GameState.Instance.IsTeamGame() && !GameState.Instance.IsCTFGame() )
                    {
                        GameState.Instance.Server_AddTeamPoints( Team, -1 );
                    }

                    if ( !bThrown )
                    {
                        Server_AddToScore( -1 );
                    }
                }
            }
        }
        else
        {
            // For a non-player attacker or none, the death message is plain. The detailed score
            // StaticDeathScores[0] reaches only a psi thrower.
            message = PlayerName + " died.";
            addscore = StaticDeathScores[0];
        }

        // Detailed scoring pays addscore to the psi thrower when thrown, otherwise to a player
        // attacker.
        if ( detailed )
        {
            if ( addscore != 0 )
            {
                if ( bThrown )
                {
                    m_PsiAttacker.Server_AddToScore( addscore );
                }
                else if ( Attacker is PlayerBase)
                {
                    ( (PlayerBase)Attacker ).Server_AddToScore( addscore );
                }
            }
        }

        // A death with no attacker at all also costs the victim 1 score.
        if ( Attacker == null )
        {
            Server_AddToScore( -1 );
        }

        Server_AddToDeaths( 1 );

        // scoreMessage survives only from the thrown case; otherwise the built message goes to all
        // clients.
        if ( scoreMessage != null )
        {
            MServer.SendGameMessage( null, scoreMessage );
        }
        else
        {
            MServer.SendGameMessage( null, message );
        }

        Server_UpdateRanks();
        ResetAnnouncements();

        // Explosive overkill below -48 Health gibs the body.
        if ( Health < -48 && damageType == DamageType.EXPLOSIVE )
        {
            bSpawnGiblets = true;
        }

        UnCrouch();
        Die();
    }

    /// <summary>
    /// Server-side streak announcements, made once KillTimeDuration seconds have passed since the
    /// last kill. If crushing kills make up at least the whole kill count, it announces a single,
    /// double or triple physics kill. Otherwise 2 or 3 kills announce a double or triple kill and
    /// other counts announce nothing. For example, two kills 0.5 s apart set the window to 2 s, so
    /// DOUBLE_KILL fires 2 s after the second. Every 5 kills without dying announce a rampage.
    /// </summary>
    private void Server_UpdateAnnouncements()
    {
        if (MyWorld.IsServer)
        {
            if (CurrentPhyXKillCount > 0 && CurrentPhyXKillCount >= CurrentKillCount)
            {
                if (MHelpers.Seconds - LastKillTime > KillTimeDuration)
                {
                    if (CurrentPhyXKillCount == 1)
                    {
                        Server_Announce(this as Player, AnnounceType.PHYSX_KILL);
                    }
                    else if (CurrentPhyXKillCount == 2)
                    {
                        Server_Announce(this as Player, AnnounceType.DOUBLE_PHYSX_KILL);
                    }
                    else //> 2
                    {
                        Server_Announce(this as Player, AnnounceType.TRIPLE_PHYSX_KILL);
                    }

                    CurrentKillCount = 0;
                    CurrentPhyXKillCount = 0;
                    KillTimeDuration = 0;
                }
            }
            else if (CurrentKillCount > 0 && MHelpers.Seconds - LastKillTime > KillTimeDuration)
            {
                if (CurrentKillCount == 2)
                {
                    Server_Announce(this as Player, AnnounceType.DOUBLE_KILL);
                }
                if (CurrentKillCount == 3)
                {
                    Server_Announce(this as Player, AnnounceType.TRIPLE_KILL);
                }

                CurrentKillCount = 0;
                CurrentPhyXKillCount = 0;
                KillTimeDuration = 0;
            }

            if (KillWithoutDieCount >= 5)
            {
                Server_Announce(this as Player, AnnounceType.RAMPAGE);
                KillWithoutDieCount = 0;
            }
        }
    }

    /// <summary>
    /// Called from Server_Die for the victim, so dying ends the victim's own streaks.
    /// </summary>
    private void ResetAnnouncements()
    {
        CurrentPhyXKillCount = 0;
        KillTimeDuration = 0;
        KillWithoutDieCount = 0;
        CurrentKillCount = 0;
    }

    /// <summary>
    /// Sorts Players by descending Score (see CompareTo), gives rank 1 to the highest and
    /// broadcasts every rank. List.Sort is not stable, so equal scores can trade ranks between
    /// calls.
    /// </summary>
    public static void Server_UpdateRanks()
    {
        Players.Sort();

        for ( int i = 0; i < Players.Count; i++ )
        {
            PlayerBase player = Players[i];
            player.Rank = i + 1;

            player.WriteMessageType( MSGID_PLAYER_RANK );
            player.WriteInt( player.Rank );
        }
    }

    /// <summary>
    /// Shows the chosen gore piece on the ragdoll. With a gore id set, the piece's physics is
    /// enabled and a blood burst starts at its attach frame. Thirty chunks of the GoreActor type
    /// and 5 head chunks fly along the death momentum, each at 5 times a random 0.2 to 1.2 plus
    /// jitter. A fluid blood source starts only if a 3-unit box around the body is in view.
    /// </summary>
    public void DoGore()
    {
        if ( goreBloodSource != null )
        {
            goreBloodSource.LifeTime = 0.0f;
            goreBloodSource = null;
        }

        MyRigidActor.m_DisplayGoreID = deathDisplayGoreID;

        if ( deathDisplayGoreID != -1 )
        {
            Gore mainGore = MyRigidActor.m_GoreList[deathDisplayGoreID] as Gore;
            mainGore.PhysicsDisabled = false;

            MVector bloodlocation = new MVector( mainGore.AttachFrame.CombinedTransformationMatrix.m3 );
            TinyBloodExplosion thebloodexplosion = new TinyBloodExplosion( MyWorld, bloodlocation );
            MVector impulsevector = 5f * deathImpactMomentum.Normalized();
            for ( int i = 0; i < 30; i++ )
            {
                // Activator builds the chunk type from its name, so that type needs a constructor
                // taking (world, Inside, Outside, position, velocity).
                Activator.CreateInstance( Type.GetType( mainGore.GoreActor ), new object[] { MyWorld, Inside, Outside, bloodlocation + MHelpers.GetRandomVector( 0.15f, 0.15f, 0.15f ), impulsevector * ( 0.2f + (float)MHelpers.random.NextDouble() ) + MHelpers.GetRandomVector( 1f, 1f, 1f ) } );

            }
            for ( int i = 0; i < 5; i++ )
            {
                new HeadChunk( MyWorld, Inside, Outside, bloodlocation + MHelpers.GetRandomVector( 0.15f, 0.15f, 0.15f ), impulsevector * ( 0.2f + (float)MHelpers.random.NextDouble() ) + MHelpers.GetRandomVector( 1f, 1f, 1f ) );
            }

            StaticGoreSpray.Play( Location, Velocity, 900f, MSoundFlags.MSF_Normal, 1.0f );

            MBBox BB = new MBBox();
            BB.Max = Location + new MVector(1.5f, 1.5f, 1.5f);
            BB.Min = Location - new MVector(1.5f, 1.5f, 1.5f);

            if (MCameraHandler.GetCamera().IsInFrustum(BB))
            {
                goreBloodSource = new GoreBloodSource(MyWorld, mainGore.HidingFrame, mainGore.AttachFrame);
                goreBloodSource.FileName = "bloodspray.fef";
            }
        }
    }

    /// <summary>
    /// Replaces the ragdoll with an explosion. The pawn is hidden and the ragdoll cancelled. Off a
    /// dedicated server, it then spawns body parts, a blood burst, 55 brain and 55 head chunks, and
    /// a 15 s blood fountain when a 10-unit box around the spot is in view.
    /// </summary>
    private void SpawnGiblets()
    {
        bSpawnGiblets = false;
        IsHidden = true;
        bActivateRagDoll = false;

        // no visual effects on a dedicated server
        if ( MHelpers.IsDedicated() )
        {
            return;
        }

        StaticGoreExplode.Play( Location, Velocity, 900f, MSoundFlags.MSF_Normal, 1.0f );

        for ( int i = 0; i < PlayerBodyPart.NumOfBodyParts; i++ )
        {
            MVector velocity = MHelpers.GetRandomVector( 4.5f, 0f, 4.5f );
            velocity.y = 1.5f + ( 4.75f * (float)MHelpers.random.NextDouble() );
            // Body-part values start at 1, hence i + 1.
            new PlayerBodyPart( MyWorld, Location, Rotation, velocity, (PlayerBodyPart.BodyPart)( i + 1 ) );
        }

        {
            new LargeBloodExplosion( MyWorld, Location );
        }

        // CHUNKS
        for ( int i = 0; i < 55; i++ )
        {
            new BrainChunk( MyWorld, Inside, Outside, Location + MHelpers.GetRandomVector( 0.35f, 1f, 0.35f ), MHelpers.GetRandomVector( 4f, 5f, 4f ) );
            new HeadChunk( MyWorld, Inside, Outside, Location + MHelpers.GetRandomVector( 0.35f, 1f, 0.35f ), MHelpers.GetRandomVector( 2f, 4f, 2f ) );
        }

        MBBox BB = new MBBox();
        BB.Max = Location + new MVector( 5f, 5f, 5f );
        BB.Min = Location - new MVector( 5f, 5f, 5f );

        if ( MCameraHandler.GetCamera().IsInFrustum( BB ) )
        {
            FluidSource BloodFountain = new FluidSource( MyWorld );
            BloodFountain.LifeTime = 15f;
            BloodFountain.Location = Location + 0.5f * MHelpers.VectorUp;
            BloodFountain.FileName = "bloodexp.fef";
            BloodFountain.AllowFluidFrustumCulling = false;
            if ( BloodFountain.m_Fluid != null )
            {
                BloodFountain.m_Fluid.PhysicsLifeTime = 6f;
            }
        }
    }

    /// <summary>
    /// Death on server and clients. The guard makes the server's own call and a repeated message
    /// run only once. It ends the psi modes (releasing an active cache) and leaves any vehicle; on
    /// the server it also sends the death payload, drops the inventory and clears keys. The body
    /// then becomes a ghost object and either ragdolls on the next Tick with gore or bursts into
    /// giblets.
    /// </summary>
    protected virtual void Die()
    {
        if ( IsDead() )
        {
            return;
        }

        DisableFlight();
        isDead = true;

        if ( m_PsiCacheState != PsiCacheState.None &&
             m_PsiCacheState != PsiCacheState.Release &&
             CurrentWeapon is AssaultRifle )
        {
            ((AssaultRifle)CurrentWeapon).ReleasePsiCache(true);
        }

        IsHidden = false;
        IsTakingInfinitePsi = false;
        UsingPsiPush = false;
        UsingPsiPull = false;
        UsingPsiCache = false;
        DropInfinitePsi();
        lastDeathTime = MHelpers.Seconds;

        if ( IsInVehicle() )
        {
            if ( MyWorld.IsServer )
            {
                InVehicle.Server_UnBoardPawn( this );
            }
            InVehicle.RemovePawn( this );
        }

        if ( MyWorld.IsServer )
        {
            // The write order must match the MSGID_PLAYER_DIE reader; the impact point goes as an
            // offset from Location.
            WriteMessageType( MSGID_PLAYER_DIE );
            WriteFloat( deathImpulseAmount );
            WriteVector( deathImpactPoint - Location );
            WriteInt( deathDisplayGoreID );
            WriteBool( bSpawnGiblets );
            WriteVector( deathImpactMomentum );
            Server_DropAllInventoryItems();
            Server_ResetKeys();
        }

        GhostObject = true;

        if ( !bSpawnGiblets )
        {
            //** ragdoll is flagged here, not in Tick(), so that clients receive it as well
            bActivateRagDoll = true;
            DoGore();
        }
        else
        {
            SpawnGiblets();
        }

        Velocity.Set( 0f, 0f, 0f );

        // play death sound (play only once)
        if ( !bSpawnGiblets && deathDisplayGoreID != 0 )
        {
            // The cry is skipped for giblets and for gore 0, and it plays after velocity has been
            // zeroed.
            DieSounds[MHelpers.random.Next( nNumDieSounds )].Play( Location, Velocity, 600f, MSoundFlags.MSF_Normal, 1.0f );
        }

        // Pending server throws are cancelled with the death.
        Server_DoThrowGrenade = false;
        Server_DoThrowProxMine = false;

        IsPsiGrabbed = false;

        // Board animation weights are zeroed at once.
        MyModel.SetAnimationWeight(AnimBoardDHDriverR, 0f, 0f);
        MyModel.SetAnimationWeight(AnimBoardDHGunnerR, 0f, 0f);
        MyModel.SetAnimationWeight(AnimBoardDHDriverL, 0f, 0f);
        MyModel.SetAnimationWeight(AnimBoardDHGunnerL, 0f, 0f);
    }

    /// <summary>
    /// Runs on the server and, through MSGID_PLAYER_RESPAWN, on clients, but only for a dead
    /// player. It restores flags and stops the ragdoll. On the server it also moves the pawn to a
    /// spawn point, broadcasts, refills health to 140 and grenades to 3, sets mines (0 in CTF) and
    /// psi to 0, and gives the starting rifle. Any blood fluid left on the body is released.
    /// </summary>
    protected virtual void Respawn()
    {
        if ( !IsDead() )
        {
            return;
        }

        ResetRunningFast();

        m_PsiCacheState = PsiCacheState.None;
        isDead = false;
        GhostObject = false;
        IsHidden = false;

        LastSpawnTime = MHelpers.Seconds;
        SpawnCount++;
        DeactivateRagdoll();

        // server sets players stats
        if ( MyWorld.IsServer )
        {
            MMatrix transform = PlayerSpawnPoint.GetSpawnPoint( this );
            Server_SetLocation( transform.m3 );
            Server_SetRotation( transform );

            WriteMessageType( MSGID_PLAYER_RESPAWN, MNetworkActor.PACKET_RELIABLE );

            SetHealth( MaxHealth );
            NumGrenades = GetMaxGrenades();
            NumProxMines = GetMaxProxMines();
            PsiPower = 0;
            Server_GiveStartingInventory();
            Server_ResetKeys();
        }

        if ( goreBloodSource != null )
        {
            if ( goreBloodSource.m_Fluid != null )
            {
                goreBloodSource.m_Fluid.ReleaseEmitter( goreBloodSource.m_Fluid.Emitters[0] );
            }
            goreBloodSource = null;
        }
    }

    /// <summary>
    /// Server only: gives the starting rifle and selects slot 1.
    /// </summary>
    protected virtual void Server_GiveStartingInventory()
    {

        if ( !MyWorld.IsServer )
        {
            return;
        }

        this.PickupItem( new AssaultRifle( MyWorld ) );
        Server_SwitchInventorySlot( 1, true );
    }

    /// <summary>
    /// Camera placement. Alive in first person or zoomed, it uses the eye position with the pawn's
    /// rotation. In third person it sits 1.3 behind and 0.1 above the eye along the aim, with the
    /// upward pitch capped at 1.292 rad. When dead it sits 3 units out along a fixed steep
    /// direction and 0.3 up. Both outer views aim at a point 500 units along the look from the eye,
    /// so the view centre matches the aim despite the offset.
    /// </summary>
    protected virtual MMatrix GetCameraTransform()
    {
        MMatrix newTransform = new MMatrix();

        if ( !IsDead() )
        {

            #region first person update
            if ( isInFPV || ( HasCurrentWeapon() && CurrentWeapon.GetFov() != 90f ) )
            {
                Rotation.Copy( newTransform );
                newTransform.m3 = GetEyePos();
            }
            #endregion
            #region third-person update
            else
            {
                MVector origin = GetEyePos();

                MVector angDir = Rotation.GetDir();
                float rotX = angDir.RadAngle( MHelpers.VectorDown ) - MHelpers.HALFPI;

                if ( rotX > 1.292f )
                {
                    rotX = 1.292f;
                }

                float rotY = MHelpers.Rad2Deg( (float)Math.Atan2( angDir.z, -angDir.x ) ) - 90f;

                MMatrix angMat = MMatrix.LookTowards( MVector.MakeDirection( rotY, MHelpers.Rad2Deg( -rotX ), 0f ) );

                MVector dest = origin + new MVector( 0f, 0.1f, 0f ) + angMat.GetDir() * -1.3f;

                MCollisionInfo ci = new MCollisionInfo();
                // The ray runs 0.38 past the camera spot. On a hit, the camera sits 0.38 back
                // toward the eye from the hit point.
                if ( MyWorld.CollisionCheckRay( this, origin, dest - 0.38f * ( origin - dest ).Normalized(), MCheckType.CHECK_DEFAULT, ci ) )
                {
                    dest = ci.point + 0.38f * ( origin - dest ).Normalized();
                }

                newTransform = MMatrix.LookTowards( ( origin + angDir * 500f - dest ).Normalized() );
                newTransform.m3 = dest;
            }

            #endregion
        }
        else
        {
            #region Death camera update
            MVector origin = GetEyePos();

            MVector angDir = new MVector( 0.15f, -1f, 0.37f ).Normalized();
            float rotX = angDir.RadAngle( MHelpers.VectorDown ) - MHelpers.HALFPI;

            float rotY = MHelpers.Rad2Deg( (float)Math.Atan2( angDir.z, -angDir.x ) ) - 90f;

            MMatrix angMat = MMatrix.LookTowards( MVector.MakeDirection( rotY, MHelpers.Rad2Deg( -rotX ), 0f ) );

            MVector dest = origin + new MVector( 0f, 0.3f, 0f ) + angMat.GetDir() * -3f;

            MCollisionInfo ci = new MCollisionInfo();
            if ( MyWorld.CollisionCheckRay( this, origin, dest - 0.38f * ( origin - dest ).Normalized(), MCheckType.CHECK_DEFAULT, ci ) )
            {
                dest = ci.point + 0.38f * ( origin - dest ).Normalized();
            }

            newTransform = MMatrix.LookTowards( ( origin + angDir * 500f - dest ).Normalized() );
            newTransform.m3 = dest;
            #endregion
        }

        return newTransform;
    }

    /// <summary>
    /// Also tells the owning client what it picked up.
    /// </summary>
    public override bool PickupItem( InventoryItem item )
    {
        bool foundItem = base.PickupItem( item );
        if ( foundItem )
        {
            //** Tell player he got a new drop
            if ( MyWorld.IsServer && MyNetworkClient != null )
            {
                MServer.SendGameMessage( MyNetworkClient, "Got " + item.ItemName() + "." );
            }
        }

        return foundItem;
    }

    /// <summary>
    /// Also tells the owning client how much ammo was taken.
    /// </summary>
    protected override bool CanAddWeaponAmmo( InventoryItem item )
    {
        bool foundItem = base.CanAddWeaponAmmo( item );
        if ( foundItem )
        {
            //** Tell player he got a new drop
            if ( MyWorld.IsServer && MyNetworkClient != null )
            {
                MServer.SendGameMessage( MyNetworkClient, "Got " + ( (Weapon)item ).GetTotalAmmo() + " " + item.ItemName() + " ammo." );
            }
        }

        return foundItem;
    }

    /// <summary>
    /// Example: a player who died at 100 s, with the 3.5 s interval, respawns from fire only after
    /// 103.5 s.
    /// </summary>
    protected virtual bool ReadyForRespawn()
    {
        return ( IsDead() && m_bRespawn && ( MHelpers.Seconds - lastDeathTime > respawnTimeInterval ) );
    }

    /// <summary>
    /// Server only: casts a ray 20 units along the eye direction and activates the first thing it
    /// hits, at the hit point.
    /// </summary>
    private void Server_TryActivation()
    {
        if ( !MyWorld.IsServer )
        {
            return;
        }

        MMatrix transform = GetEyeTransform();
        MCollisionInfo ci = new MCollisionInfo();

        if ( MyWorld.CollisionCheckRay( this, transform.m3, transform.m3 + transform.GetDir() * 20f, MCheckType.CHECK_ALL, ci ) )
        {
            if ( ci.touched != null )
            {
                ci.touched.Server_Activate( this, ci.point );
            }
        }
    }

    /// <summary>
    /// Accepts a location reported by the client; in an elevator the server keeps its own height.
    /// </summary>
    public void Server_ProcessTransformationUpdate( MVector location )
    {
        if ( bInElevator )
        {
            location.y = Location.y;
        }

        Location = location;
    }

    /// <summary>
    /// Sends the local location to the server at most once per ClientSendInterval, on the
    /// unreliable channel.
    /// </summary>
    protected void Client_SendTransformationUpdate()
    {
        if ( ( MHelpers.Seconds - LastClientSendTime ) > ClientSendInterval )
        {
            LastClientSendTime = MHelpers.Seconds;
            MClient.WriteMessageTypeClientData_UNRELIABLE( GameCore.MSGID_CLIENTPLAYER_TRANSFORMATION );
            MClient.WriteVectorClientData_UNRELIABLE( Location );
        }
    }

    /// <summary>
    /// Applies a networked location to a remote player. Controlled, boarded and dead players still
    /// read the vector, to keep the buffer aligned, but ignore it. In an elevator the height is
    /// kept; otherwise the predicted location is interpolated over the given time scaled by
    /// GetInterpolationFactor.
    /// </summary>
    public override void Client_ReadLocation( MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpolationTime )
    {
        if ( IsInVehicle() || IsControllable() || IsDead() )
        {
            ReadVector( packetBuffer );
            return;
        }

        if ( bInElevator )
        {
            MVector location = ReadVector( packetBuffer );
            location.y = Location.y;
            Location = location;
            return;
        }

        if ( DoInterpolation )
        {
            Client_InterpolateLocation( Client_GetPredictedLocation( ReadVector( packetBuffer ) ), InterpolationTime * GetInterpolationFactor() );
        }
        else
        {
            Location = ReadVector( packetBuffer );
        }
    }

    /// <summary>
    /// A controlled player keeps its own velocity, but the vector is still consumed.
    /// </summary>
    public override void Client_ReadVelocity( MReadPacketBuffer packetBuffer )
    {
        if ( IsControllable() )
        {
            ReadVector( packetBuffer );
            return;
        }

        Velocity = ReadVector( packetBuffer );
    }

    /// <summary>
    /// Facing follows the same rules as Client_ReadLocation and is rebuilt from the direction with
    /// LookTowards.
    /// </summary>
    public override void Client_ReadRotation( MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpolationTime )
    {
        if ( IsInVehicle() || IsControllable() || IsDead() )
        {
            ReadVector( packetBuffer );
            return;
        }

        MVector dir = ReadVector( packetBuffer );

        if ( DoInterpolation )
        {
            Client_InterpolateRotation( MMatrix.LookTowards( dir.Normalized() ), InterpolationTime * GetInterpolationFactor() );
        }
        else
        {
            Rotation = MMatrix.LookTowards( dir.Normalized() );
        }
    }

    /// <summary>
    /// A pawn controlled on the host also re-aligns the mouse angles.
    /// </summary>
    public override void Server_SetRotation( MMatrix rotation )
    {
        base.Server_SetRotation( rotation );

        if ( IsControllable() )
        {
            SetLocalMouseToRotation();
        }
    }

    /// <summary>
    /// Converts the facing into the input system's yaw and pitch.
    /// </summary>
    protected void SetLocalMouseToRotation()
    {
        MVector dir = Rotation.GetDir();
        MInput.mouseYaw = MHelpers.GetYawFromDir( dir );
        MInput.mousePitch = MHelpers.GetPitchFromDir( dir );
    }

    /// <summary>
    /// Psi bullet-block effect on server and clients. The server broadcasts the offset and
    /// orientation. Every machine then casts a 186-unit ray along the player's facing from the
    /// impact spot, plays a random block sound and impact effect at the hit, and deals 10 bullet
    /// damage, credited to the last attacker, to a hit Destroyable that can take local damage. Only
    /// rendering machines draw the tracer and distortion.
    /// </summary>
    protected void SpawnBulletBlockFX( MVector locationOffset, MVector bulletOrientation )
    {
        #region sync and EFfects

        // send this to all clients
        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PLAYER_BULLETBLOCK );
            WriteVector( locationOffset );
            WriteVector( bulletOrientation );
        }

        // get my attacker to ignore him when resolving the collision
        MNetworkActor attacker = MNetworkActor.FindFromID( LastAttackerActorID );

        // locate the hit pos

        MVector start = Location + locationOffset;
        MCollisionInfo hitinfo = new MCollisionInfo();
        MVector direction = Rotation.GetDir();
        MVector end = start + ( direction * 186f );

        if ( MyWorld.CollisionCheckRay( this.GetOwnerToIgnore(), start, end, MCheckType.CHECK_DEFAULT, hitinfo ) )
        {
            SndBulletBlockingSounds[MHelpers.random.Next( nNumBulletBlockingSounds )].Play( start, MHelpers.NullVector, 2000f, MSoundFlags.MSF_Normal, 1.0f );
            MaterialHelper.Instance.DoImpactFX( MyWorld, MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_NONE, hitinfo.mat, hitinfo.point, hitinfo.normal, 15f, 0.75f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_TINYSLUG, hitinfo.touched );
            if ( hitinfo.touched is Destroyable )
            {
                if ( ( (Destroyable)hitinfo.touched ).CanTakeLocalDamage() )
                {
                    ( (Destroyable)hitinfo.touched ).Server_TakeDamage( DamageType.BULLET, 10, attacker, hitinfo.point, direction * 10f, 115f );
                }
            }
        }
        else
        {
            hitinfo.point = end;
        }

        if ( MHelpers.IsDedicated() )
        {
            return;
        }


        #region visual effects

        BulletTracer tracer = new BulletTracer( MyWorld, start, 100f * direction, hitinfo.point );
        SmallDistortionBlob psiBlock = new SmallDistortionBlob( this, locationOffset );
        #endregion

        #endregion
    }

    /// <summary>
    /// Server damage pipeline, in order. Dead players and clients ignore it, and boarded players
    /// take only vehicle damage. Non-bullet momentum is applied even when friendly fire blocks the
    /// damage. Bullets may be blocked by the infinite-psi push or upgraded to headshots. Health
    /// then drops, and at 0 or below the impulse data is recorded and Server_Die runs. Blood
    /// follows unless the body was gibbed.
    /// </summary>
    public override void Server_TakeDamage( DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount )
    {
        //** zero Health length players ignore damage
        if ( IsDead() )
        {
            return;
        }

        if ( !MyWorld.IsServer )
        {
            return;
        }

        //** ignore damage if player is in vehicle except if damage type has to do with vehicles
        if ( IsInVehicle() && damageType != DamageType.IN_VEHICLE && damageType != DamageType.IN_VEHICLE_HIT )
        {
            return;
        }

        if ( momentumImpact != null && damageType != DamageType.BULLET )
        {
            Server_SetVelocity( Velocity + momentumImpact );
        }

        if ( !FriendlyFireAcceptable( Attacker ) )
        {
            return;
        }

        // remember last attacker to use him when drawing bullet blocking
        if ( Attacker is MNetworkActor )
        {
            LastAttackerActorID = ( (MNetworkActor)Attacker ).objectID;
        }

        if ( damageType == DamageType.BULLET )
        {
            // use psi power to block damage
            if ( m_bInfinitePsi && UsingPsiPush && PsiPower >= BulletStopPsiDrainAmount )
            {
                // only blocking from the front
                MVector direction = new MVector( impactPoint );
                // The impact's height is replaced with the player's, so only the horizontal angle
                // counts. An angle over 180 is mirrored, so 300 becomes 60 and is blocked, which
                // costs 3 psi.
                direction.y = Location.y;
                float yaw = Location.CalcAngle( Rotation.GetDir(), direction );
                if ( yaw > 180f )
                {
                    yaw = -yaw + 360f;
                }

                // activate block only within 100° of the facing direction
                if ( yaw < 100 )
                {
                    // use up psi and block
                    PsiPower -= BulletStopPsiDrainAmount;
                    SpawnBulletBlockFX( impactPoint - Location, momentumImpact.Normalized() );
                    return;
                }
            }

            // check for headshot
            if ( Math.Abs( GetHeadShotLocation().y - impactPoint.y ) < HeadShotRadius )
            {
                // A headshot multiplies damage by 6 and kill momentum by 1.25, so a 20-point hit
                // becomes 120.
                damageType = DamageType.HEAD_SHOT;

                DamageAmount *= 6;
                KillMomentumAmount *= 1.25f;
            }
        }

        // take the damage
        SetHealth( Health - DamageAmount );

        if ( Health <= 0 )
        {
            // Local god mode protects the local player from everything except falls.
            if ( damageType == DamageType.PAINFULL_FALL || !GamePrefs.Instance.LocalGodMode || !IsLocalPlayer)
            {
                if ( impactPoint != null )
                {
                    deathImpulseAmount = KillMomentumAmount;
                    deathImpactPoint = new MVector( impactPoint );
                }
                else
                {
                    deathImpulseAmount = 0f;
                    deathImpactPoint = new MVector( MHelpers.NullVector );
                }

                if ( momentumImpact != null )
                {
                    momentumImpact.Copy( deathImpactMomentum );
                }

                Server_Die( Attacker, damageType );
            }
        }

        // A gibbed body is dead and hidden, so it gets no spurt.
        if ( !IsDead() || !IsHidden )
        {
            if ( impactPoint != null )
            {
                DoBloodSpurt( impactPoint, damageType );
            }
            else
            {
                DoBloodSpurt( Location, damageType );
            }
        }
    }

    public override string ToString()
    {
        return PlayerName;
    }

    /// <summary>
    /// Records the model root at boarding and its offset in the vehicle's local frame (via the
    /// inverse rotation), then blends over 0.5 s. Held keys are cleared.
    /// </summary>
    public override void BoardVehicle( Vehicle vehicle )
    {
        base.BoardVehicle( vehicle );
        Server_ResetKeys();
        MyModel.RootTransform.Copy( LastVehicleTransform );
        LastVehicleTransformRelativeLocation = MyModel.RootTransform.m3 - vehicle.Location;
        LastVehicleTransformRelativeLocation = vehicle.Rotation.Inverse() * LastVehicleTransformRelativeLocation;
        LastVehicleID = vehicle.NetworkID;
        LastVehicleTransformTime = MHelpers.Seconds;
        SetVehicleAnimationTransformTime( 0.5f );
    }

    public void IgnoreVehicleBoardInterpolations( bool set )
    {
        IgnoreBoardInterpolations = set;
    }

    /// <summary>
    /// Records the same data on leaving; the blend time keeps its last set value.
    /// </summary>
    public override void UnBoardVehicle( Vehicle vehicle )
    {
        base.UnBoardVehicle( vehicle );
        MyModel.RootTransform.Copy( LastVehicleTransform );
        LastVehicleTransformRelativeLocation = MyModel.RootTransform.m3 - vehicle.Location;
        LastVehicleTransformRelativeLocation = vehicle.Rotation.Inverse() * LastVehicleTransformRelativeLocation;
        LastVehicleID = vehicle.NetworkID;

        LastVehicleTransformTime = MHelpers.Seconds;
    }

    /// <summary>
    /// Moves the stored translation with the vehicle, so the blend starts from where the pawn sat;
    /// the rotation stays as recorded. If the vehicle no longer exists, tracking stops and the last
    /// value is used.
    /// </summary>
    protected MMatrix GetVehicleLastTransform()
    {
        if ( LastVehicleID != -1 )
        {
            Vehicle vehicle = MNetworkActor.FindFromID( (ushort)LastVehicleID ) as Vehicle;
            if ( vehicle != null )
            {
                LastVehicleTransform.m3 = vehicle.Location + vehicle.Rotation * LastVehicleTransformRelativeLocation;
            }
            else
            {
                LastVehicleID = -1;
            }
        }
        return LastVehicleTransform;
    }

    public void SetVehicleAnimationTransformTime( float time )
    {
        VehicleTransformTime = time;
    }

    /// <summary>
    /// Landing plays the ground-material sound. On the server, a landing faster than 27 downward
    /// deals 3 damage per unit of speed, so landing at -30 deals 90. The damage is credited to the
    /// actor in m_LastHeldActorID when set, otherwise to this player, and Server_Die handles it as
    /// thrown or self-inflicted.
    /// </summary>
    public override void Landed( MVector hitVelocity )
    {
        MaterialHelper.Instance.PlayLandSound( MyWorld, GroundMat, Location + new MVector( 0, -1, 0 ) );

        if ( MyWorld.IsServer && hitVelocity.y < -27.0f && !IsDead())
        {
            // falling damage
            if ( m_LastHeldActorID == -1 )
            {
                Server_TakeDamage( DamageType.PAINFULL_FALL, (int)( -hitVelocity.y * 3f ), this, Location + MHelpers.VectorDown, MHelpers.NullVector, 4f );
            }
            else
            {
                Server_TakeDamage( DamageType.PAINFULL_FALL, (int)( -hitVelocity.y * 3f ), MNetworkActor.FindFromID( (ushort)m_LastHeldActorID ), Location + MHelpers.VectorDown, MHelpers.NullVector, 4f );
            }
        }
    }

    /// <summary>
    /// Third-person hand props: a grenade or mine for 2 s after a throw, and the syringe during the
    /// first 5 s of an infinite-psi pickup. Each is placed at the left hand with its rotation and
    /// offset.
    /// </summary>
    public override void OnRender( MCamera camera )
    {
        if ( !IsDead() && !IsInFirstPerson() )
        {
            if ( MHelpers.Seconds - LastThrowGrenadeTime < 2f )
            {
                MMatrix mat = leftHandBone.CombinedTransformationMatrix.GetRotationMatrix();
                mat.Rotate( TPVGrenadeRotOffset );
                GrenadeModel.SetTransform( mat, leftHandBone.CombinedTransformationMatrix.m3 + mat * TPVGrenadeLocOffset );
                GrenadeModel.Draw( MyWorld );
            }

            if (MHelpers.Seconds - LastThrowProxMineTime < 2f)
            {
                MMatrix mat = leftHandBone.CombinedTransformationMatrix.GetRotationMatrix();
                mat.Rotate(TPVProxMineRotOffset);
                ProxMineModel.SetTransform(mat, leftHandBone.CombinedTransformationMatrix.m3 + mat * TPVProxMineLocOffset);
                ProxMineModel.Draw(MyWorld);
            }

            #region Infinite Psi

            if ( IsTakingInfinitePsi && MHelpers.Seconds - InfinitePsiStartTime < 5f )
            {
                MMatrix mat = leftHandBone.CombinedTransformationMatrix.GetRotationMatrix();
                mat.Rotate( TPVSyringeRotOffset );
                SyringeModel.SetTransform( mat, leftHandBone.CombinedTransformationMatrix.m3 + mat * TPVSyringeLocOffset );
                SyringeModel.Draw( MyWorld );
            }

            #endregion

        }
    }

    #region movement animation stuff

    /// <summary>
    /// True only while running fast and moving faster than 0.55 within about 62° of the horizontal
    /// facing (a dot product above 0.46). On foot, a speed above 18 or a vertical speed above 3
    /// returns false.
    /// </summary>
    public bool IsRunningForward()
    {
        MVector vel = null;

        if ( MyWorld.IsServer || IsControllable())
        {
            vel = Velocity;
        }
        else
        {
            vel = Client_NetworkVelocity;
        }

        if ( !IsFlying )
        {
            if ( vel.Length() > 18f )
            {
                return false;
            }

            float verticalVelocity = Math.Abs( vel.y );

            if ( verticalVelocity > 3f )
            {
                return false;
            }
        }

        if ( vel.Length() > 0.55f )
        {
            MVector dir1 = vel.Normalized();

            MVector dir2 = Rotation.GetDir();
            dir2.y = 0;

            float angle = dir1.Dot( dir2.Normalized() );

            if ( angle > 0.46f && m_bIsRunningFast )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Chooses lower-body and upper-body animations by priority: vehicle passenger animations,
    /// psi-grabbed fall, then a baseline idle. Fast falls, airborne states or movement direction
    /// override the baseline. A dot product with the facing above 0.46 (about 62°) counts as
    /// forward, below -0.46 as backward, and otherwise it is a strafe chosen by the sign along the
    /// right vector. Active psi modes finally replace the upper body and refresh LastPsyAnimTime.
    /// </summary>
    public virtual void GetCurrentMovementAnimation( ref int LowerBodyAnim, ref int UpperBodyAnim, ref float AnimSpeed )
    {
        AnimSpeed = 1f;

        #region Vehicle stuff
        if ( IsInVehicle() )
        {
            InVehicle.GetPassengerAnimations( this, ref LowerBodyAnim, ref UpperBodyAnim );
            return;
        }
        #endregion

        if (IsPsiGrabbed)
        {
            UpperBodyAnim = AnimBigFallUpper;
            LowerBodyAnim = AnimBigFall;
            return;
        }

        #region Resolve jumping or falling mid air
        if ( IsFlying )
        {
            LowerBodyAnim = AnimFlyIdle;
            UpperBodyAnim = AnimFlyIdleUpper;
        }
        else if ( !IsCrouched )
        {
            // A weapon field of view other than 90 means zoomed, which selects the sniper idle.
            if ( CurrentWeapon == null || CurrentWeapon.GetFov() == 90f )
            {
                if ( IsHoldingFlag() )
                {
                    LowerBodyAnim = AnimIdle;
                    UpperBodyAnim = AnimFlagIdle;
                }
                else
                {
                    LowerBodyAnim = AnimIdle;
                    UpperBodyAnim = AnimIdleUpper;
                }
            }
            else
            {
                LowerBodyAnim = AnimIdleSniper;
                UpperBodyAnim = AnimIdleSniperUpper;
            }
        }
        else
        {
            if ( IsHoldingFlag() )
            {
                LowerBodyAnim = AnimCrouchIdle;
                UpperBodyAnim = AnimFlagCrouchIdle;
            }
            else
            {
                LowerBodyAnim = AnimCrouchIdle;
                UpperBodyAnim = AnimCrouchIdleUpper;
            }
        }
        #endregion

        MVector vel;
        if ( MyWorld.IsServer|| IsControllable() )
        {
            vel = Velocity;
        }
        else
        {
            vel = Client_NetworkVelocity;
        }

        if ( !IsFlying )
        {
            // falling at a high speed uses special animation
            if ( vel.Length() > 18f )
            {
                UpperBodyAnim = AnimBigFallUpper;
                LowerBodyAnim = AnimBigFall;
                return;
            }

            /* get current falling speed if applicable */
            float verticalVelocity = Math.Abs( vel.y );

            if ( verticalVelocity > 3f )
            {
                if ( IsHoldingFlag() )
                {
                    UpperBodyAnim = AnimFlagIdle;
                }
                else
                {
                    UpperBodyAnim = AnimIdleUpper;
                }
                LowerBodyAnim = AnimFall;

                return;
            }
        }

        if ( vel.Length() > 0.55f )
        {
            MVector dir1 = vel.Normalized();

            MVector dir2 = Rotation.GetDir();
            dir2.y = 0;

            float angle = dir1.Dot( dir2.Normalized() );

            if ( angle > 0.46f )
            {
                if ( IsFlying )
                {
                    LowerBodyAnim = AnimFlyForward;
                    UpperBodyAnim = AnimFlyForwardUpper;
                }
                else if ( IsCrouched )
                {
                    if ( IsHoldingFlag() )
                    {
                        LowerBodyAnim = AnimCrouchForward;
                        UpperBodyAnim = AnimFlagCrouchForward;
                    }
                    else
                    {
                        LowerBodyAnim = AnimCrouchForward;
                        UpperBodyAnim = AnimCrouchForwardUpper;
                    }
                }
                else if (m_bIsRunningFast)
                {                       
                    if (IsHoldingFlag())
                    {
                        LowerBodyAnim = AnimRunFastForward;
                        UpperBodyAnim = AnimFlagRunForward;
                    }
                    else
                    {
                        LowerBodyAnim = AnimRunFastForward;
                        UpperBodyAnim = AnimRunForwardUpper;
                    }
                }
                else
                {
                    if ( IsHoldingFlag() )
                    {
                        LowerBodyAnim = AnimRunForward;
                        UpperBodyAnim = AnimFlagForward;
                    }
                    else
                    {
                        LowerBodyAnim = AnimRunForward;
                        UpperBodyAnim = AnimRunForwardUpper;
                    }
                }
            }
            else if ( angle < -0.46f )
            {
                if ( IsFlying )
                {
                    LowerBodyAnim = AnimFlyBackward;
                    UpperBodyAnim = AnimFlyBackwardUpper;
                }
                else if ( !IsCrouched )
                {
                    if ( IsHoldingFlag() )
                    {
                        LowerBodyAnim = AnimRunBackward;
                        UpperBodyAnim = AnimFlagBackward;
                    }
                    else
                    {
                        LowerBodyAnim = AnimRunBackward;
                        UpperBodyAnim = AnimRunBackwardUpper;
                    }
                }
                else
                {
                    if ( IsHoldingFlag() )
                    {
                        LowerBodyAnim = AnimCrouchBackward;
                        UpperBodyAnim = AnimFlagCrouchBackward;
                    }
                    else
                    {
                        LowerBodyAnim = AnimCrouchBackward;
                        UpperBodyAnim = AnimCrouchBackwardUpper;
                    }
                }
            }
            else
            {
                float angle2 = dir1.Dot( Rotation.GetRight() );

                if ( angle2 > 0f )
                {
                    if ( IsFlying )
                    {
                        LowerBodyAnim = AnimFlyRight;
                        UpperBodyAnim = AnimFlyRightUpper;
                    }
                    else if ( !IsCrouched )
                    {
                        if ( IsHoldingFlag() )
                        {
                            LowerBodyAnim = AnimStrafeRight;
                            UpperBodyAnim = AnimFlagRight;
                        }
                        else
                        {
                            LowerBodyAnim = AnimStrafeRight;
                            UpperBodyAnim = AnimStrafeRightUpper;
                        }
                    }
                    else
                    {
                        if ( IsHoldingFlag() )
                        {
                            LowerBodyAnim = AnimCrouchRight;
                            UpperBodyAnim = AnimFlagCrouchRight;
                        }
                        else
                        {
                            LowerBodyAnim = AnimCrouchRight;
                            UpperBodyAnim = AnimCrouchRightUpper;
                        }
                    }
                }
                else if ( IsFlying )
                {
                    LowerBodyAnim = AnimFlyLeft;
                    UpperBodyAnim = AnimFlyLeftUpper;
                }
                else if ( !IsCrouched )
                {
                    if ( IsHoldingFlag() )
                    {
                        LowerBodyAnim = AnimStrafeLeft;
                        UpperBodyAnim = AnimFlagLeft;
                    }
                    else
                    {
                        LowerBodyAnim = AnimStrafeLeft;
                        UpperBodyAnim = AnimStrafeLeftUpper;
                    }
                }
                else
                {
                    if ( IsHoldingFlag() )
                    {
                        LowerBodyAnim = AnimCrouchLeft;
                        UpperBodyAnim = AnimFlagCrouchLeft;
                    }
                    else
                    {
                        LowerBodyAnim = AnimCrouchLeft;
                        UpperBodyAnim = AnimCrouchLeftUpper;
                    }
                }
            }

            #region walk and run animations

            // Walking plays at half speed and fast running at 0.9.
            if ( GetMovementState() == Pawn.MovementState.WALKING )
            {
                AnimSpeed = 0.5f;
            }
            else if ( GetMovementState() == Pawn.MovementState.RUNNING_FAST )
            {
                AnimSpeed = 0.9f;
            }

            #endregion

        }

        #region PSI FIRSTPERSON UPPERBODY ANIM SELECTION

        if ( UsingPsiCache )
        {
            LastPsyAnimTime = MHelpers.Seconds;
            UpperBodyAnim = AnimPsyPowerHyperCharge;
        }
        else if ( UsingPsiPush )
        {
            LastPsyAnimTime = MHelpers.Seconds;
            UpperBodyAnim = AnimPsyPowerPush;
        }
        else if ( UsingPsiPull )
        {
            LastPsyAnimTime = MHelpers.Seconds;
            UpperBodyAnim = AnimPsyPowerAttract;
        }
        else if ( HasInfinitePsi() || ( MHelpers.Seconds - LastPsyAnimTime < 5f && ( CurrentWeapon == null || CurrentWeapon.GetFov() == 90f ) ) )
        {
            UpperBodyAnim = AnimPsyPowerReady;
        }
        #endregion
    }

    /// <summary>
    /// Applies the choice from GetCurrentMovementAnimation. A layer switches only when its current
    /// animation loops or has finished, so one-shots such as jumps and throws play out. Both layers
    /// cross-fade over 0.275 s.
    /// </summary>
    protected virtual void UpdateAnimations()
    {
        if ( !IsDead() )
        {
            int newUpperBodyAnimation = 0;
            int newLowerBodyAnimation = 0;
            float newAnimationSpeed = 1.0f;

            GetCurrentMovementAnimation( ref newLowerBodyAnimation, ref newUpperBodyAnimation, ref newAnimationSpeed );

            if ( newLowerBodyAnimation != -1 )
            {
                if ( CurrentLowerBodyAnim != newLowerBodyAnimation )
                {
                    if ((MyModel.IsLooping(CurrentLowerBodyAnim) || !MyModel.IsPlaying(CurrentLowerBodyAnim)))
                    {
                        MyModel.TransitionToAnimation( newLowerBodyAnimation, 0.275f, 0.5f, newAnimationSpeed );
                        MyModel.SetAnimationWeight( CurrentLowerBodyAnim, 0f, 0.275f );
                        CurrentLowerBodyAnim = newLowerBodyAnimation;
                    }
                }
            }

            if ( newUpperBodyAnimation != -1 )
            {
                if ( CurrentUpperBodyAnim != newUpperBodyAnimation )
                {
                    if (MyModel.IsLooping(CurrentUpperBodyAnim) || !MyModel.IsPlaying(CurrentUpperBodyAnim))
                    {
                        // The upper body starts at the lower body's elapsed time (duration minus
                        // remaining), so the two stay in step.
                        MyModel.TransitionToAnimation( newUpperBodyAnimation, 0.275f, 0.5f, MyModel.GetDuration( CurrentLowerBodyAnim ) - MyModel.GetRemaining( CurrentLowerBodyAnim ), 1.0f );
                        MyModel.SetAnimationWeight( CurrentUpperBodyAnim, 0f, 0.275f );
                        CurrentUpperBodyAnim = newUpperBodyAnimation;
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Server-side stat change plus a broadcast of the new total. Negative amounts are allowed;
    /// Server_SwitchTeam uses them to zero the stats.
    /// </summary>
    public void Server_AddToKills( int Amount )
    {
        Kills += Amount;
        WriteMessageType( MSGID_PLAYER_KILLS );
        WriteInt( Kills );
    }

    public void Server_AddToDeaths( int Amount )
    {
        Deaths += Amount;
        WriteMessageType( MSGID_PLAYER_DEATHS );
        WriteInt( Deaths );
    }

    public void Server_AddToScore( int Amount )
    {
        Score += Amount;
        WriteMessageType( MSGID_PLAYER_SCORE );
        WriteInt( Score );
    }

    /// <summary>
    /// Plays an upper-body or full-body animation, with early returns: no model, the same upper
    /// animation already playing without forcePlay, or a hurt animation while a non-looping upper
    /// animation runs. Any index between the first and last entries of AnimHurt or AnimPsyPowerHurt
    /// counts as a hurt animation. With serverSynch, the server also broadcasts the index as a
    /// byte, so indices must fit in 0 to 255.
    /// </summary>
    public override void PlayAnimation(int AnimationIndex, float transitionTime, float Speed, bool fullBodyAnimation, bool serverSynch, bool forcePlay)
    {
        if ( MyModel == null )
        {
            return;
        }
        
        if ((!forcePlay &&
             MyModel.IsPlaying(AnimationIndex) && 
             AnimationIndex == CurrentUpperBodyAnim) ||
            (!MyModel.IsLooping(CurrentUpperBodyAnim) &&
             (
                (AnimationIndex >= AnimHurt[0] && AnimationIndex <= AnimHurt[AnimHurt.Length - 1]) ||
                (AnimationIndex >= AnimPsyPowerHurt[0] && AnimationIndex <= AnimPsyPowerHurt[AnimPsyPowerHurt.Length - 1]))))
        {
            return;
        }
        
        if ( MyWorld.IsServer )
        {
            if ( serverSynch )
            {
                if ( !fullBodyAnimation )
                {
                    WriteMessageType( MSGID_PAWN_PLAY_ANIMATION );
                }
                else
                {
                    WriteMessageType( MSGID_PAWN_PLAY_ANIMATION_FULLBODY );
                }

                WriteChar( (byte)AnimationIndex );
                WriteFloat( transitionTime );
                WriteFloat( Speed );
                WriteBool(forcePlay);
            }
        }

        if ( CurrentUpperBodyAnim != AnimationIndex || !MyModel.IsPlaying( CurrentUpperBodyAnim ) )
        {
            // Upper-body-only playback starts only if forced, if the layers differ, or if the
            // current upper animation loops or has ended. The old upper animation fades out over
            // transitionTime.
            if (!fullBodyAnimation)
            {
                if ( forcePlay || CurrentUpperBodyAnim != CurrentLowerBodyAnim || MyModel.IsLooping( CurrentUpperBodyAnim ) || !MyModel.IsPlaying( CurrentUpperBodyAnim ) )
                {
                    MyModel.TransitionToAnimation(AnimationIndex, transitionTime, 0.5f, Speed );
                    if ( CurrentUpperBodyAnim != -1 && CurrentUpperBodyAnim != AnimationIndex )
                    {
                        MyModel.SetAnimationWeight( CurrentUpperBodyAnim, 0.0f, transitionTime );
                    }
                    CurrentUpperBodyAnim = AnimationIndex;
                    return;
                }
            }
            else
            {
                // Full-body playback fades out both layers and puts the same animation on both at
                // full weight.
                if (CurrentUpperBodyAnim != -1)
                {
                    MyModel.SetAnimationWeight(CurrentUpperBodyAnim, 0.0f, transitionTime);
                }

                CurrentUpperBodyAnim = AnimationIndex;

                if (CurrentLowerBodyAnim != -1)
                {
                    MyModel.SetAnimationWeight(CurrentLowerBodyAnim, 0.0f, transitionTime);
                }

                CurrentLowerBodyAnim = AnimationIndex;

                MyModel.TransitionToAnimation(AnimationIndex, transitionTime, 1.0f, Speed);
            }
        }
    }

    /// <summary>
    /// Head point for headshot tests, built from spineUpOffset or crouchUpOffset.
    /// </summary>
    private MVector GetHeadShotLocation()
    {
        MVector headShotLoc;

        if ( !IsCrouched )
        {
            headShotLoc = Location + spineUpOffset;
        }
        else
        {
            headShotLoc = Location + crouchUpOffset;
        }

        headShotLoc += 0.41f * Rotation.GetUp();

        return headShotLoc;
    }

    /// <summary>
    /// Server only, in team games, when not boarded. It applies 200 generic damage with no
    /// attacker, which is more than the 140 pool. It then zeroes kills, deaths and score by
    /// subtracting them, re-ranks, swaps between teams 1 and 2, and announces the switch with the
    /// new team's name.
    /// </summary>
    public void Server_SwitchTeam()
    {
        if ( IsInVehicle()  || !MyWorld.IsServer || !GameState.Instance.IsTeamGame() )
        {
            //** Can't do here
            return;
        }

        Server_TakeDamage( DamageType.GENERIC, 200, null, null, null, 0f );
        Server_AddToKills( -Kills );
        Server_AddToDeaths( -Deaths );
        Server_AddToScore( -Score );
        Server_UpdateRanks();

        if ( Team == 1 )
        {
            Team = 2;
        }
        else
        {
            Team = 1;
        }

        WriteMessageType( MSGID_PLAYER_SET_TEAM );
        WriteInt( Team );

        MServer.SendGameMessage( null, PlayerName + " switched to " + GameState.TeamNames[Team - 1] );
    }

    /// <summary>
    /// Spawns a blood spurt no further than 1.35 from Location; a hit 3 units out is pulled in
    /// along the same direction. A dead player without gore also gets a tiny blood pool when in
    /// view. The server sends the damage type and the offset to clients.
    /// </summary>
    private void DoBloodSpurt( MVector spurtLocation, DamageType damageType )
    {
        if ( ( spurtLocation - Location ).Length() > 1.35f )
        {
            spurtLocation = Location + ( spurtLocation - Location ).Normalized() * 1.35f;
        }

        if ( !MHelpers.IsDedicated() )
        {
            new BloodSpurt( MyWorld, spurtLocation );

            if ( Health <= 0 )
            {
                if ( deathDisplayGoreID == -1 )
                {
                    MBBox bb = new MBBox();
                    bb.Max = Location + new MVector( 1.5f, 1.5f, 1.5f );
                    bb.Min = Location - new MVector( 1.5f, 1.5f, 1.5f );

                    if ( MCameraHandler.GetCamera().IsInFrustum( bb ) )
                    {
                        BloodSource tinyblood = new BloodSource( MyWorld, this, spurtLocation );
                        tinyblood.FileName = "tinyblood.fef";
                        if ( tinyblood.m_Fluid != null )
                        {
                            tinyblood.m_Fluid.PhysicsLifeTime = 3f;
                        }
                    }
                }
            }
        }

        // sync out to clients
        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PLAYER_DAMAGE_BLOODSPURT );
            WriteInt( (int)damageType );
            WriteVector( spurtLocation - Location );
        }
    }

    /// <summary>
    /// Speed cap by state priority: flying 10, crouched 1.8, fast running 20 on the ground or 9 (20
    /// × 0.45) in the air, then 5 unzoomed or 2.5 zoomed.
    /// </summary>
    public virtual float GetMaximumMovementSpeed()
    {
        if ( IsFlying )
        {
            return FlightSpeed;
        }

        if ( IsCrouched )
        {
            return CrouchSpeed;
        }

        if (m_bIsRunningFast)
        {
            if (CurrentState == STATE_ONGROUND)
                return RunFastSpeed;
            else
                return RunFastSpeed * 0.45f;
        }

        // normal speed is for sniper (90° fov weapon)
        if ( CurrentWeapon == null || CurrentWeapon.GetFov() == 90f )
        {
            return RunSpeed;
        }

        return WalkSpeed;
    }

    /// <summary>
    /// Seconds between footsteps: 0.23 when running fast, 0.375 when running, 0.65 otherwise.
    /// </summary>
    protected virtual float GetFootstepInterval()
    {
        Pawn.MovementState moveState = GetMovementState();

        if (moveState == Pawn.MovementState.RUNNING_FAST)
        {
            return 0.23f;
        }

        if ( moveState == Pawn.MovementState.RUNNING )
        {
            return 0.375f;
        }
        else
        {
            return 0.65f;
        }
    }

    /// <summary>
    /// Movement state by priority: vehicle, airborne (when not flying), crouching, fast running,
    /// then standing below 0.55, running unzoomed or walking zoomed. The server reads Velocity and
    /// clients read the networked velocity.
    /// </summary>
    public override Pawn.MovementState GetMovementState()
    {
        if ( IsInVehicle() )
        {
            return Pawn.MovementState.INVEHICLE;
        }

        if ( CurrentState != STATE_ONGROUND && !IsFlying )
        {
            return Pawn.MovementState.JUMPING;
        }

        if ( IsCrouched )
        {
            return Pawn.MovementState.CROUCHING;
        }

        if (m_bIsRunningFast)
        {
            return Pawn.MovementState.RUNNING_FAST;
        }

        MVector vel;
        if ( MyWorld.IsServer )
        {
            vel = Velocity;
        }
        else
        {
            vel = Client_NetworkVelocity;
        }

        if ( vel.Length() < 0.55 )
        {
            return Pawn.MovementState.STANDING;
        }

        if ( CurrentWeapon == null || CurrentWeapon.GetFov() == 90f )
        {
            return Pawn.MovementState.RUNNING;
        }

        return Pawn.MovementState.WALKING;
    }

    public bool IsOnGround()
    {
        if ( CurrentState != STATE_ONGROUND )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the highest Score on a team, where 0 means any team. Ties keep the earlier player in
    /// Players. It returns null when nobody on the team scores above -1000000.
    /// </summary>
    public static PlayerBase GetTopRankedPlayer( int OnTeam )
    {
        int highscore = -1000000;
        PlayerBase rankPlayer = null;
        foreach ( PlayerBase player in PlayerBase.Players )
        {
            if ( player.Score > highscore )
            {
                if ( player.Team == OnTeam || OnTeam == 0 )
                {
                    highscore = player.Score;
                    rankPlayer = player;
                }
            }
        }

        return rankPlayer;
    }

    #region IComparable Members

    /// <summary>
    /// The comparison is reversed so sorting puts higher scores first; any other object compares
    /// equal.
    /// </summary>
    public int CompareTo( object obj )
    {
        if ( obj is PlayerBase )
        {
            return ( (PlayerBase)obj ).Score.CompareTo( Score );
        }
        return 0;
    }

    #endregion

    /// <summary>
    /// Detaches the pawn from the local machine and from its connection, and resets the view flags.
    /// The server also tells clients and clears held keys.
    /// </summary>
    public void ClearAvatar()
    {
        if ( IsLocalPlayer )
        {
            GameCore.Game.LocalAvatar = null;
            IsLocalPlayer = false;
        }

        if ( MyNetworkClient != null )
        {
            MyNetworkClient.ActorAvatar = null;
        }

        IsHidden = false;
        isInFPV = false;
        IsSpecatorView = false;

        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_PLAYER_CLEAR_AVATAR );
            Server_ResetKeys();
        }
    }

    /// <summary>
    /// Clears held keys and the pull and push flags; the mouse angles are kept.
    /// </summary>
    public void Server_ResetKeys()
    {
        server_PlayerInputs.ResetKeys();
        UsingPsiPull = false;
        UsingPsiPush = false;
    }

    /// <summary>
    /// The cursor shows only while video is recording. The GUI is hidden, and spectators get their
    /// controls.
    /// </summary>
    public override void ProcessInput()
    {
        MHelpers.SetCursorVisible( MHelpers.VideoActivelyRecording() );
        MGUISystem.DisplayGUI = false;

        // handle simple and basic spectator controls
        if ( IsSpecatorView )
        {
            GameState.Instance.CheckSpectatorControlPresses();
        }
    }

    public void StopRecoil()
    {
        curRecoilSpeed.Set( 0f, 0f, 0f );
        recoilDeltaPitch = 0f;
    }

    /// <summary>
    /// Server timers, run each Tick: delayed throws, regeneration, psi drain, psi-attacker expiry
    /// and the infinite-psi pickup. Throws are handled before the dead check.
    /// </summary>
    protected virtual void Server_UpdateTimers()
    {
        // update server grag grenade throw
        if (Server_DoThrowGrenade)
        {
            // The grenade leaves 1.88 s after the throw starts, at the eye plus GrenadeSpawnOffset
            // rotated to the view. It launches at 24.75 along the view plus 4.5 up, and the count
            // drops after it spawns.
            if (MHelpers.Seconds - LastThrowGrenadeTime > 1.88f)
            {
                Server_DoThrowGrenade = false;
                MMatrix transform = GetEyeTransform();
                new Grenade(MyWorld).Server_Init(transform.m3 + (transform.GetRotationMatrix() * GrenadeSpawnOffset), (transform.GetDir() * 24.75f) + grenadeUpVec, GetOwnerToIgnore());
                NumGrenades -= 1;
            }
        }

        if (Server_DoThrowProxMine)
        {
            // The mine leaves after 1.95 s, with the player's own velocity added to its launch
            // velocity.
            if (MHelpers.Seconds - LastThrowProxMineTime > 1.95f)
            {
                Server_DoThrowProxMine = false;
                MMatrix transform = GetEyeTransform();
                MMatrix rotMatrix = transform.GetRotationMatrix();
                new ProximityMine(MyWorld).Server_Init(transform.m3 + (rotMatrix * ProxMineSpawnOffset), Velocity + (rotMatrix * ProxMineSpawnVelocity), this);
                NumProxMines -= 1;
            }
        }

        if (IsDead())
        {
            return;
        }

        // After 8 s without damage, a Health below 40 jumps straight to 40, then gains 4 every 0.1
        // s. For example, 20 becomes 40, then 44, 48 and so on.
        if ( Health < MaxHealth && (MHelpers.Seconds - LastTakingDamageTime) > DecreaseHealthRegenerationInterval )
        {
            if (Health < TrueHealth)
            {
                SetHealth(TrueHealth);
            }

            if ( MHelpers.Seconds - LastHealthRegenerationTime > HealthRegenerationInterval )
            {
                LastHealthRegenerationTime = MHelpers.Seconds;
                SetHealth( Health + HealthRegenerationAmount );
            }
        }

        // Psi drains by 1 per second while positive.
        if ( PsiPower > 0 )
        {
            PsiPowerDepletionTimer -= MHelpers.DeltaTime;
            if ( PsiPowerDepletionTimer < 0 )
            {
                PsiPowerDepletionTimer = PsiPowerDepletionInterval;
                PsiPower -= PsiPowerDepletionAmount;
            }
        }

        if ( m_PsiAttacker != null && ( MHelpers.Seconds - m_PsiAttackerTime >= PsiAttackerDuration ) )
        {
            m_PsiAttacker = null;
            m_PsiAttackerTime = 0f;
        }

        // The pickup completes 2.5 s after StartInfinitePsi. Only the server runs it, and clients
        // follow through MSGID_PAWN_INFINITEPSI_ON.
        if ( ( MyWorld.IsServer && IsTakingInfinitePsi && MHelpers.Seconds - InfinitePsiStartTime > 2.5f ) )
        {
            PickedUpInfinitePsi();
        }
    }

    public void SetPsiAttacker( PlayerBase PsiAttacker )
    {
        m_PsiAttacker = PsiAttacker;
        m_PsiAttackerTime = MHelpers.Seconds;
    }

    #region getter, setter and randomization tools
    public static int GetMaxGrenades()
    {
        return MaxGrenades;
    }

    public int NumGrenades
    {
        get
        {
            return m_NumGrenades;
        }
        // Clamps to 0..MaxGrenades and acts only on a change, after which the server broadcasts
        // the count. Setting 5 stores 3, and setting the current value sends nothing.
        set
        {
            if ( value > MaxGrenades )
            {
                // clamp max value
                value = MaxGrenades;
            }

            if ( value < 0 )
            {
                value = 0;
            }

            if ( value != m_NumGrenades )
            {
                m_NumGrenades = value;

                if ( MyWorld.IsServer )
                {
                    WriteMessageType( MSGID_PAWN_NUM_GRENADES );
                    WriteInt( m_NumGrenades );
                }
            }
        }
    }

    public int GetNumGrenades()
    {
        return NumGrenades;
    }

    /// <summary>
    /// Grenades are blocked while any psi mode is on, when none are left, within 3 s of a grenade
    /// or 2.8 s of a mine, or when the weapon vetoes it.
    /// </summary>
    public bool CanThrowGrenade()
    {
        if (UsingPsiPull || UsingPsiPush || UsingPsiCache)
            return false;

        if ( NumGrenades <= 0 || RecentlyThrewGrenade() )
        {
            return false;
        }

        if (RecentlyThrewProxMine())
        {
            return false;
        }

        if ( CurrentWeapon != null && !CurrentWeapon.PlayerCanThrowGrenade() )
        {
            return false;
        }

        return true;
    }

    public override bool RecentlyThrewGrenade()
    {
        return ( MHelpers.Seconds - LastThrowGrenadeTime < ThrowGrenadeInterval );
    }

    /// <summary>
    /// On the server it validates, schedules the spawn for Server_UpdateTimers and broadcasts. On
    /// every machine it stamps the throw time (which drives the hand model and cooldown) and plays
    /// the sound (the 2D pair for the local player) and the throw animation. It then informs the
    /// weapon and cancels pull and push.
    /// </summary>
    public override void ThrowGrenade()
    {
        if ( MyWorld.IsServer )
        {
            if ( !CanThrowGrenade() )
            {
                return;
            }

            Server_DoThrowGrenade = true;

            WriteMessageType( MSGID_PAWN_THROW_GRENADE );

        }

        LastThrowGrenadeTime = MHelpers.Seconds;

        if ( IsLocalPlayer )
        {
            SndThrowGravGrenadePair.PlaySoundPair( IsInFirstPerson(), Location, Velocity, 900f, 1.0f );
        }
        else
        {
            SndThrowGravGrenade.Play( Location, Velocity, 900f, MSoundFlags.MSF_Normal, 1.0f );
        }

        PlayAnimation( AnimThrowGrenade, 0.175f, 1f, false, false);

        if ( CurrentWeapon != null ) CurrentWeapon.PlayerThrowingGrenade();
        UsingPsiPull = false;
        UsingPsiPush = false;
    }

    /// <summary>
    /// CTF games get no mines; before a GameState exists, the full count applies.
    /// </summary>
    public static int GetMaxProxMines()
    {
        if (GameState.Instance != null && GameState.Instance.GameType == GameTypes.CTF)
            return 0;

        return MaxProxMines;
    }

    public int NumProxMines
    {
        get
        {
            return m_NumProxMines;
        }
        // Same clamp and change-only broadcast as NumGrenades, capped by MaxProxMines.
        set
        {
            if (value > MaxProxMines)
            {
                // clamp max value
                value = MaxProxMines;
            }

            if (value < 0)
            {
                value = 0;
            }

            if (value != m_NumProxMines)
            {
                m_NumProxMines = value;

                if (MyWorld.IsServer)
                {
                    WriteMessageType(MSGID_PAWN_NUM_PROXMINES);
                    WriteInt(m_NumProxMines);
                }
            }
        }
    }

    public int GetNumProxMines()
    {
        return NumProxMines;
    }

    /// <summary>
    /// Mines are blocked when none are left, within 2.8 s of a mine or 3 s of a grenade, or by the
    /// weapon.
    /// </summary>
    public bool CanThrowProxMine()
    {
        if (NumProxMines <= 0 || RecentlyThrewProxMine())
        {
            return false;
        }

        if (RecentlyThrewGrenade())
        {
            return false;
        }

        if (CurrentWeapon != null && !CurrentWeapon.PlayerCanThrowGrenade())
        {
            return false;
        }

        return true;
    }

    public override bool RecentlyThrewProxMine()
    {
        return (MHelpers.Seconds - LastThrowProxMineTime < ThrowProxMineInterval);
    }

    #endregion

    /// <summary>
    /// Same flow as ThrowGrenade. Clients run it on MSGID_PAWN_THROW_PROXMINE, where only the local
    /// effects apply.
    /// </summary>
    public override void ThrowProxMine()
    {
        if (MyWorld.IsServer)
        {
            if (!CanThrowProxMine())
            {
                return;
            }

            Server_DoThrowProxMine = true;
            WriteMessageType(MSGID_PAWN_THROW_PROXMINE);
        }

        LastThrowProxMineTime = MHelpers.Seconds;

        if (IsLocalPlayer)
        {
            SndThrowProxMinePair.PlaySoundPair(IsInFirstPerson(), Location, Velocity, 900f, 1.0f);
        }
        else
        {
            SndThrowProxMine.Play(Location, Velocity, 900f, MSoundFlags.MSF_Normal, 1.0f);
        }

        PlayAnimation(AnimThrowProxMine, 0.175f, 1f, false, false);

        if (CurrentWeapon != null)
            CurrentWeapon.PlayerThrowingProxMine();

        UsingPsiPull = false;
        UsingPsiPush = false;
    }

    /// <summary>
    /// Acts only on a change. The server broadcasts the flag, and the local client reports it to
    /// the server, so both sides keep the height.
    /// </summary>
    public void SetElevatorWorking( bool value )
    {
        if ( value == bInElevator )
        {
            return;
        }

        bInElevator = value;

        if ( MyWorld.IsServer )
        {
            WriteMessageType( MSGID_ELEVATOR_STATUS );
            WriteBool( bInElevator );
        }
        else if ( IsLocalPlayer )
        {
            MClient.WriteMessageTypeClientData(GameCore.MSGID_CLIENTPLAYER_ELEVATOR);
            MClient.WriteBoolClientData( bInElevator );
        }
    }

    public bool CanUsePsiPowers()
    {
        return (CurrentWeapon is AssaultRifle && ((AssaultRifle)CurrentWeapon).CanUsePsiPower());
    }

    public bool IsHoldingFlag()
    {
        return ( CurrentWeapon is CTF_Flag );
    }

    /// <summary>
    /// Server only: cancels pending throws and resets their times to 0, disables the rifle's zoom,
    /// and turns off active psi modes with reliable off messages.
    /// </summary>
    public void AbortAllActions()
    {
        if ( MyWorld.IsServer )
        {
            if (Server_DoThrowGrenade)
            {
                Server_DoThrowGrenade = false;
                LastThrowGrenadeTime = 0.0f;
            }
            if (Server_DoThrowProxMine)
            {
                Server_DoThrowProxMine = false;
                LastThrowProxMineTime = 0.0f;
            }
            if ( CurrentWeapon is AssaultRifle )
            {
                ((AssaultRifle)CurrentWeapon).Server_DisableZoom();
            }

            if ( UsingPsiPull )
            {
                UsingPsiPull = false;
                WriteMessageType( MSGID_PAWN_PSIPULL_OFF, MNetworkActor.PACKET_RELIABLE );
            }

            if ( UsingPsiPush )
            {
                UsingPsiPush = false;
                WriteMessageType( MSGID_PAWN_PSIPUSH_OFF, MNetworkActor.PACKET_RELIABLE );
            }

            if (UsingPsiCache)
            {
                UsingPsiCache = false;
                WriteMessageType(MSGID_PAWN_PSICACHE_OFF, MNetworkActor.PACKET_RELIABLE);
            }
        }
    }

    /// <summary>
    /// Renames only on a change and broadcasts the new name.
    /// </summary>
    public void Server_SetName(string name)
    {
        if (name == PlayerName)
            return;

        PlayerName = name;
        WriteMessageType(MSGID_PLAYER_NAME);
        WriteString(PlayerName);
    }

    /// <summary>
    /// True for 3 s after LastSpawnTime.
    /// </summary>
    public bool JustRespawened()
    {
        return ( MHelpers.Seconds - LastSpawnTime < 3f );
    }

    /// <summary>
    /// Server-side copy of one client's held keys and mouse angles.
    /// </summary>
    public struct Server_PlayerInputs
    {
        public bool Fire;
        public bool AltFire;
        public bool ThirdFire;
        public bool WalkForward;
        public bool WalkBackward;
        public bool StrafeLeft;
        public bool StrafeRight;
        public bool Crouch;
        public bool Jump;
        public bool Run;
        public float MouseYaw;
        public float MousePitch;

        /// <summary>
        /// The bool only gives the struct a constructor that sets every field; its value is unused.
        /// </summary>
        public Server_PlayerInputs( bool init )
        {
            Fire = false;
            AltFire = false;
            ThirdFire = false;
            WalkForward = false;
            WalkBackward = false;
            StrafeLeft = false;
            StrafeRight = false;
            Crouch = false;
            Jump = false;
            Run = false;
            MouseYaw = 0f;
            MousePitch = 0f;
        }

        /// <summary>
        /// Resets the keys only; the mouse angles survive.
        /// </summary>
        public void ResetKeys()
        {
            Fire = false;
            AltFire = false;
            ThirdFire = false;
            WalkForward = false;
            WalkBackward = false;
            StrafeLeft = false;
            StrafeRight = false;
            Crouch = false;
            Jump = false;
            Run = false;
        }
    }

    /// <summary>
    /// Sends the announcement to the player's clients and shows it on the local player's HUD.
    /// </summary>
    public static void Server_Announce(Player player, AnnounceType type)
    {
        // Returns when given null, which happens when a caller's "as Player" cast does not match.
        if (player == null) return;
        if (player.MyWorld.IsServer)
        {
            player.WriteMessageType(MSGID_PLAYER_ANNOUNCE);
            player.WriteChar((byte)type);
        }
        if (player.IsLocalPlayer)
            player.m_Announcements.Add(new Player.HUDAnnouncement(type, 0f, 2f, 1.5f));
    }

    /// <summary>
    /// Sent as a single byte through WriteChar and read back with ReadChar, so the values must fit
    /// in a byte.
    /// </summary>
    public enum AnnounceType : int
    {
        BEATDOWN = 0,
        PHYSX_KILL = 1,
        DOUBLE_PHYSX_KILL = 2,
        TRIPLE_PHYSX_KILL = 3,
        DOUBLE_KILL = 4,
        TRIPLE_KILL = 5,
        RAMPAGE = 6,
        ROAD_KILL = 7,
        CAPTURE_FLAG = 8,
    }
}

/*
 * Defines a drivable armed truck actor. On the server it simulates its own suspension and traction
 * on a physics rigid body, while clients follow replicated state and drive the visuals and sound.
 * Each server Tick creates or rebuilds the gravity-disabled body when needed, copies its pose into
 * the actor and calls UpdatePhysics. UpdatePhysics raycasts beneath four spring points and sums
 * spring, drive, friction, gravity and drag forces; UpdateInput then reads the driver seat's
 * inputs and eases the steering angle that the next pass uses. Wheel heights computed on the
 * server are sent to clients, and GetWheelTransform eases the drawn wheels toward them. On
 * disposal the body is replaced by explosions and a set of nested debris rigid bodies placed from
 * the wheel and turret frames.
 */
using System;
using System.Collections;
using System.ComponentModel;
using ScriptingSystem;

[Browsable(true)]
public class CFTruck : Vehicle
{
	/// <summary>
	/// Message ids for per-tick and spawn messages from server to clients. Client_HandleTickMessage
	/// switches on these values and passes any other id to the base class, so an id equal to one
	/// the base Vehicle uses would be intercepted here.
	/// </summary>
	protected internal const byte MSGID_TRUCK_TIRESQUEAL = 90;

	/// <summary>
	/// Header for the four wheel-height floats. Server_WriteWheelOffsets writes the literal 91,
	/// which equals this 0x5B, so changing either value alone breaks the pairing with
	/// Client_ReadWheelOffsets.
	/// </summary>
	protected internal const byte MSGID_TRUCK_WHEEL_OFFSETS = 0x5B;

	/// <summary>
	/// Sets TireSquealLoop on clients, which IsSliding returns there in place of the server's
	/// sliding flag.
	/// </summary>
	protected internal const byte MSGID_TRUCK_TIRESQUEAL_LOOPON = 92;

	protected internal const byte MSGID_TRUCK_TIRESQUEAL_LOOPOFF = 93;

	/// <summary>
	/// Sets TireGravelLoop on clients, which IsSpinOut returns there in place of the server's
	/// spin-out flag.
	/// </summary>
	protected internal const byte MSGID_TRUCK_TIREGRAVEL_LOOPON = 94;

	protected internal const byte MSGID_TRUCK_TIREGRAVEL_LOOPOFF = 95;

	public static string ClassName = "CFTruck";

	private static bool HasCached = false;

	/// <summary>
	/// Makes Precache do its class-wide work only on the first call, although every constructor
	/// calls it.
	/// </summary>
	private static bool initStatics = false;

	private static ushort MatID;

	private static MModel StaticBaseModel = MPrecacher.PrecacheModel(ClassName, "DeathStalker.reb");

	/// <summary>
	/// Used in this class as the convex mesh for both the server body and the client kinematic body
	/// built in Tick.
	/// </summary>
	private static MModel StaticConvexHullModel = MPrecacher.PrecacheModel(ClassName, "StalkerConvexHull.reb", _editOnly: true);

	/// <summary>
	/// Shared sound templates. The constructor clones most of them into the per-instance Snd
	/// fields, and the truck plays and adjusts those copies. The board, unboard and engine-end
	/// sounds are played from these statics directly.
	/// </summary>
	private static MSound StaticHonkSound = MPrecacher.PrecacheSound(ClassName, "Buggy_honkloop.wav");

	private static MSound StaticEngineStartSound = MPrecacher.PrecacheSound(ClassName, "Buggy_enginestart.wav");

	private static MSound StaticEngineEndSound = MPrecacher.PrecacheSound(ClassName, "Buggy_engineend.wav");

	private static MSound StaticEngineLoopSound = MPrecacher.PrecacheSound(ClassName, "Buggy_engineidle.wav");

	private static MSound StaticPassengerBoardSound = MPrecacher.PrecacheSound(ClassName, "Buggy_passengeron.wav");

	private static MSound StaticPassengerUnboardSound = MPrecacher.PrecacheSound(ClassName, "Buggy_passengeroff.wav");

	private static MSound StaticGunnerBoardSound = MPrecacher.PrecacheSound(ClassName, "Buggy_gunneron.wav");

	private static MSound StaticGunnerUnboardSound = MPrecacher.PrecacheSound(ClassName, "Buggy_gunneroff.wav");

	private static MSound[] StaticShootRocketSounds = new MSound[2]
	{
		MPrecacher.PrecacheSound(ClassName, "Rocket1.wav"),
		MPrecacher.PrecacheSound(ClassName, "Rocket2.wav")
	};

	private static MSound StaticTireSquealLoopSound = MPrecacher.PrecacheSound(ClassName, "Buggy_TireScreach_loop.wav");

	private static MSound[] StaticTireSquealSounds = new MSound[3]
	{
		MPrecacher.PrecacheSound(ClassName, "Buggy_TireScreach1.wav"),
		MPrecacher.PrecacheSound(ClassName, "Buggy_TireScreach2.wav"),
		MPrecacher.PrecacheSound(ClassName, "Buggy_TireScreach3.wav")
	};

	private static MSound[] StaticTireOnDirtSounds = new MSound[2]
	{
		MPrecacher.PrecacheSound(ClassName, "Buggy_DriveOnDirt1.wav"),
		MPrecacher.PrecacheSound(ClassName, "Buggy_DriveOnDirt2.wav")
	};

	public static MMaterial StaticSeatTexture = MPrecacher.PrecacheMaterial(ClassName, "SeatIndicator.xml");

	public static MTexture CrosshairMGun = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun.dds");

	public static MTexture[] CrosshairMGunB = new MTexture[8]
	{
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_01.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_08.dds")
	};

	public static MTexture[] CrosshairMGunBRockets = new MTexture[4]
	{
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGunMissile1.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGunMissile2.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGunMissile3.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGunMissile4.dds")
	};

	private static MTexture HUD_BuggyName = MPrecacher.PrecacheTexture(ClassName, "hud_deathstalker.dds");

	/// <summary>
	/// Ten health-bar frames picked by RenderHUD from the health percent. The outline array below
	/// is read with the same index, so the two arrays must stay the same length.
	/// </summary>
	private static MTexture[] HUD_VehicleBar = new MTexture[10]
	{
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar00.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar01.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar09.dds")
	};

	private static MTexture[] HUD_VehicleBarOutline = new MTexture[10]
	{
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar00_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar01_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar02_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar03_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar04_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar05_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar06_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar07_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar08_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar09_outline.dds")
	};

	private static MTexture HUDmiddle = MPrecacher.PrecacheTexture(ClassName, "HUDmid.png");

	/// <summary>
	/// Offset from the actor's Location to the rigid body's position, in the truck's rotated frame.
	/// Tick adds it when it places the body and subtracts it when it copies the body's pose back,
	/// so both directions must use this same vector.
	/// </summary>
	private static MVector LocationOffset = new MVector(0f, 1f, 0f);

	private static MVector BoxShapeOffset = new MVector(0f, 0.4f, 0f);

	private static MVector SmokeUpVelocity = new MVector(0f, 0.5f, 0f);

	/// <summary>
	/// Screen-pixel anchor for the HUD boxes drawn in RenderHUD; each box is placed a few pixels up
	/// and left of it.
	/// </summary>
	private static int HUD_StartX = 20;

	private static int HUD_StartY = 577;

	private static uint HUD_ShadowColor = MHelpers.ColorFromRGBA(0, 0, 0, byte.MaxValue);

	/// <summary>
	/// PlayImpactSound subtracts this from Location, so impact effects appear 0.5 above the actor's
	/// origin.
	/// </summary>
	private static MVector impactLocOffset = new MVector(0f, -0.5f, 0f);

	public MModel truckHull;

	private MVector previousLocation = new MVector();

	/// <summary>
	/// Spring attachment points in body space. UpdatePhysics rewrites all four from the
	/// SpringPosition offsets on every pass that gets past its early return, so these initial
	/// values only matter before that. PostRender also reads them.
	/// </summary>
	public MVector TirePositionFrontRight = new MVector(1f, -1.4f, 1f);

	public MVector TirePositionFrontLeft = new MVector(-1f, -1.4f, 1f);

	public MVector TirePositionBackRight = new MVector(1f, -1.4f, -1f);

	public MVector TirePositionBackLeft = new MVector(-1f, -1.4f, -1f);

	private float m_MatFrictionScalar = 0.1f;

	/// <summary>
	/// Upper limit on a wheel's height offset after a ground hit on the server; it keeps a heavily
	/// compressed wheel from being drawn up into the body.
	/// </summary>
	private float m_MinSpringCompression = 0.7f;

	private float m_SpringPositionLeftXOffset = -1.1f;

	private float m_SpringPositionRightXOffset = 1.1f;

	private float m_SpringPositionFrontZOffset = 1.9f;

	private float m_SpringPositionBackZOffset = -2f;

	private float m_SpringPositionYOffset = 0f;

	/// <summary>
	/// Rest length of each spring. It sets the ray reach, the compression baseline and how far a
	/// wheel drops when no ground is found.
	/// </summary>
	private float m_SpringLength = 0.8f;

	private float m_TireRadius = 0.3f;

	/// <summary>
	/// Spring stiffness, in force per unit of compression. UpdatePhysics replaces it with 1000
	/// whenever MNxPhysics.PhysXEnabled is false.
	/// </summary>
	private float m_SpringForce = 1600f;

	private float m_ShockResistance = 100f;

	private float m_MinSpringForce = 50f;

	private float m_MaxSpringForce = 10000f;

	private float m_ForceGasForward = 225f;

	private float m_ForceGasBackward = 175f;

	/// <summary>
	/// Contact speed below which friction switches from the kinetic model to velocity damping.
	/// </summary>
	private float m_StaticVelocitySkin = 1f;

	private float m_KineticFrictionCoefficient = 0.7f;

	private float m_StaticFrictionForce = 100f;

	private float m_BreakStaticForce = 75f;

	/// <summary>
	/// Extra ray reach beyond spring and tire. It is subtracted from the hit distance again, so
	/// ground just below the tire still counts as contact.
	/// </summary>
	private float m_TireSkin = 0.2f;

	private float m_WindResistance = 40f;

	private MVector BBoxScale = new MVector(1f, 0.2f, 1f);

	private float m_Mass = 100f;

	private float m_TireLeftXOffset = -1f;

	private float m_TireRightXOffset = 1f;

	private float m_TireFrontZOffset = 1.975f;

	private float m_TireBackZOffset = -2f;

	private float m_TireYOffset = 1.1f;

	/// <summary>
	/// Vertical impulse used by Flip to right an overturned truck.
	/// </summary>
	private float m_ForceToFlip = 800f;

	/// <summary>
	/// Steering slew rate in degrees per second, used by UpdateInput.
	/// </summary>
	private float m_TireAngleChangePerSecond = 90f;

	private bool m_VisualizeRaysInEditor = false;

	private bool m_DrawWheelsInEditor = true;

	/// <summary>
	/// Scratch matrices rewritten on every GetWheelTransform call. Only the translation row of
	/// RotationCenter is set there.
	/// </summary>
	private MMatrix RotationCenter = new MMatrix();

	private MMatrix TireDirection = new MMatrix();

	private MMatrix TireSpin = new MMatrix();

	/// <summary>
	/// Spacing of the extra ground rays: UpdatePhysics starts them 0.3 to the right and 0.3 forward
	/// or back of each spring point.
	/// </summary>
	private float WheelLength = 0.3f;

	private MSound SndHonkSound = new MSound();

	public MSound SndEngineStartSound = new MSound();

	private MSound SndEngineLoopSound = new MSound();

	public MSound[] SndShootRocketSounds = new MSound[2]
	{
		new MSound(),
		new MSound()
	};

	private MSound SndTireSquealLoopSound = new MSound();

	private MSound[] SndTireSquealSounds = new MSound[3]
	{
		new MSound(),
		new MSound(),
		new MSound()
	};

	private MSound[] SndTireOnDirtSounds = new MSound[2]
	{
		new MSound(),
		new MSound()
	};

	/// <summary>
	/// Positional emitter moved to Location on each Tick with a range of 1500. Boarding and engine
	/// start and stop sounds play on it, while the engine loop, squeal and honk use
	/// EngineSoundEmitter, which this class does not declare.
	/// </summary>
	public MSoundEmitter TruckSoundEmitter = new MSoundEmitter();

	/// <summary>
	/// Dynamic body that carries the server simulation. It is null on clients and before the first
	/// server Tick, so UpdatePhysics, Server_WriteWheelOffsets and PlayImpactSound check it first.
	/// </summary>
	private MNxActor truckRigidBody;

	/// <summary>
	/// Kinematic body created on the first client Tick and moved to the replicated pose on each
	/// Tick. GetNxActor returns it on clients.
	/// </summary>
	private MNxActor truckRigidBodyFx;

	public int nNumShootRocketSounds;

	/// <summary>
	/// Wheel index order matches the spring points in UpdatePhysics: front right, front left, back
	/// right, back left. Indexes 0 and 1 are the steered wheels everywhere in this class.
	/// </summary>
	private MModelFrame[] WheelModelFrames = new MModelFrame[4];

	/// <summary>
	/// Wheel height actually drawn. GetWheelTransform eases it toward m_NewTireOffsets on each
	/// call.
	/// </summary>
	private float[] RenderedWheelOffset = new float[4];

	/// <summary>
	/// Client copy of the four wheel heights last received from the server, in the same order as
	/// they were written.
	/// </summary>
	private float[] InterpWheelsTotalStep = new float[4];

	private MMatrix[] WheelTransforms = new MMatrix[4];

	/// <summary>
	/// Per-wheel centre in body space. While the truck is selected or has not ticked, x and z
	/// follow the Tire offset properties, and on the server y is reset to TireYOffset.
	/// </summary>
	private MVector[] WheelOffsets = new MVector[4]
	{
		new MVector(1f, 0f, 1f),
		new MVector(-1f, 0f, 1f),
		new MVector(1f, 0f, -1f),
		new MVector(-1f, 0f, -1f)
	};

	/// <summary>
	/// Target wheel centres. The server's UpdatePhysics sets y from the suspension, the client's
	/// UpdateWheels sets it from replicated values, and GetWheelTransform draws toward them.
	/// </summary>
	public MVector[] m_NewTireOffsets = new MVector[4]
	{
		new MVector(1f, 0f, 1f),
		new MVector(-1f, 0f, 1f),
		new MVector(1f, 0f, -1f),
		new MVector(-1f, 0f, -1f)
	};

	private MModelFrame TurretSeatFrame;

	public MModelFrame TurretBaseFrame;

	public MModelFrame RocketBaseFrame;

	public MModelFrame TurretBarrelFrame;

	/// <summary>
	/// Kept apart from the seat list because Tick reads its weapon's firing state and its turret
	/// transforms every frame.
	/// </summary>
	private TurretGunnerSeat turretGunnerSeat;

	/// <summary>
	/// Stays false until the first Tick has placed the wheels, so the first GetWheelTransform call
	/// snaps each drawn height instead of easing it up from zero.
	/// </summary>
	private bool firstFrameCalculated = false;

	private float TireDirectionRadian;

	private float TireRotationRadian;

	private MMatrix CamIn = new MMatrix();

	/// <summary>
	/// Set by the BBox and Mass setters; the next server Tick destroys and rebuilds the body, then
	/// clears it.
	/// </summary>
	private bool RecreateRigidBody = false;

	private bool InterpWheels = false;

	private float InterpWheelsTotalTime;

	private float InterpWheelsCurrentTime;

	/// <summary>
	/// Server steering angle in radians, converted from m_BuggycurRotYaw in UpdatePhysics. It
	/// rotates the front-wheel drive force and is the drawn steering angle on the server.
	/// </summary>
	public float m_TireDirectionRadian;

	private bool m_movingForward;

	private bool m_movingBackward;

	private bool m_TurnLeft;

	private bool m_TurnRight;

	private bool m_UsingKeyboard = false;

	/// <summary>
	/// Whether the driver seat is occupied, as of the last UpdateInput. Both the drive force and
	/// the rolling-grip rule in UpdatePhysics require it.
	/// </summary>
	private bool m_driver;

	private bool m_flipped;

	/// <summary>
	/// Time of the last flip impulse. Flip uses it for a 1.5 s cooldown, and Touched uses it to
	/// skip ram damage for 3 s after a flip.
	/// </summary>
	private float m_LastFlipTime;

	private bool m_brakes;

	private bool m_IsGas;

	/// <summary>
	/// Current steering angle in degrees, limited to ±45 and eased toward its target. On the
	/// server, Tick copies it into the driver seat's clientWheelYaw, which clients draw from.
	/// </summary>
	public float m_BuggycurRotYaw = 0f;

	/// <summary>
	/// Heading in degrees, read from the body orientation in UpdatePhysics and wrapped in
	/// UpdateInput before it is compared with the seat's desired heading.
	/// </summary>
	private float VehicleDirectionYaw;
    
	private float VehicleShouldBeDirectionYaw = 0f;

	private bool m_ServerSliding = false;

	private bool m_ServerSpinningOut = false;

	/// <summary>
	/// Magnitude of the total force applied by the last UpdatePhysics pass.
	/// </summary>
	private float fSquealForce = 0f;

	public MODSTATES CurrentModState = MODSTATES.NONACTIVE;

	private float BarrelRotation = 0f;

	private float LastTireSquealTime = -1000f;

	/// <summary>
	/// Engine sound phase: 0 while the start sound plays or crossfades, 1 once the loop has taken
	/// over. It returns to 0 when the driver leaves.
	/// </summary>
	private int EngineSoundState = 0;

	public bool bPlayLoop = false;

	private float fFadeInVolume = 0f;

	private float fFadeOutVolume = 1f;

	private float fElapsedFadeTime = 0f;

	private bool bSqealLoop = false;

	private bool bPlaySquealSound = false;

	/// <summary>
	/// Time of the last engine pitch update. With the 0.1 s delay below, pitch changes at most ten
	/// times a second.
	/// </summary>
	private float fSoundFrequencyTime = 0f;

	private float fSoundFrequencyDelay = 0.1f;

	private bool bIsHonking = false;

	private bool TireSquealLoop = false;

	private bool PrevTireSquealLoop = false;

	private bool TireGravelLoop = false;

	private bool PrevTireGravelLoop = false;

	/// <summary>
	/// Last actor rammed and when it was rammed. Touched uses these to stop one actor from taking
	/// repeated ram damage within 2 s.
	/// </summary>
	private float lastTouchedTime = 0f;

	private MActor lastTouchedActor;

	private float SpawnSmokeInterval = 0.02f;

	/// <summary>
	/// Starts far in the past so that smoke can spawn on the first eligible Tick.
	/// </summary>
	private float LastSpawnSmokeTime = -1000f;

	/// <summary>
	/// Throttling state for PlayImpactSound, which keeps separate cooldowns for linear and
	/// rotational collisions.
	/// </summary>
	protected float Server_LastImpactSoundTime;

	protected bool Server_LastCollisionWasLinear;

	public enum MODSTATES : int
	{
		NONACTIVE = 0,
		SELECTMOUNTPOSITION = 1,
		SELECTMOUNTTYPE = 2
	}

	/// <summary>
	/// Debris body for the wrecked hull, spawned by DisposeResources at the dying body's pose. Only
	/// the server activates its physics and gives it a 60 s lifetime, and every Tick it emits smoke
	/// along its length.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckHull : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckHull";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_a.reb");

		private float SpawnSmokeInterval = 0.02f;

		private float LastSpawnSmokeTime = -1000f;

		private static MVector SmokeUpVelocity = new MVector(0f, 0.4f, 0f);

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckHull(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 17.2f;
			base.Friction = 0.55f;
			base.Restitution = 0.58f;
			base.BoundingBoxScale = 0.81f;
			// Clients skip both physics activation and LifeTime, so on a client the debris only
			// builds its model here.
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
			base.PhysicsFlags = PHYSICS_FLAGS.COLLIDE_EACH_FRAME;
			base.CollisionFlags = COLLISION_FLAGS.ENABLE_CONTACT_NOTIFY;
		}

		public override void Tick()
		{
			// With SpeedScale 1 this spawns at most one puff per 0.02 s; a SpeedScale of 2 halves
			// the wait to 0.01 s. Each puff sits 0.58 below the centre along the up axis, at a
			// random point between 3 forward and 3 back.
			if (MHelpers.Seconds - LastSpawnSmokeTime > SpawnSmokeInterval / MHelpers.SpeedScale)
			{
				LastSpawnSmokeTime = MHelpers.Seconds;
				BigSmoke bigSmoke = new BigSmoke(base.MyWorld, base.Location + base.Rotation.GetUp() * -0.58f + base.Rotation.GetDir() * (3f - 6f * (float)MHelpers.random.NextDouble()), 10f, 0.4f);
				bigSmoke.Velocity = SmokeUpVelocity;
			}
			base.Tick();
		}
	}

	/// <summary>
	/// Front wheel debris, set up like the hull but lighter and with the bouncy impact sound set.
	/// DisposeResources spawns two of them, at the wheel 0 and 1 transforms.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckWheelFront : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckWheelFront";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_h.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckWheelFront(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 3.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Rear wheel debris; DisposeResources spawns two of them, at the wheel 2 and 3 transforms.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckWheelRear : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckWheelRear";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_j.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckWheelRear(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 3.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Damper debris; DisposeResources spawns one at each of the four wheel transforms.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckDamper : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckDamper";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_d.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckDamper(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 2.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Headlight debris; DisposeResources spawns two, 0.5 forward of each front wheel.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckBigFrontLight : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckBigFrontLight";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_g.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckBigFrontLight(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 2.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Gunner seat debris, spawned once at the turret seat frame.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckGunChair : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckGunChair";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_c.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckGunChair(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 4.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Gun debris, spawned once at the barrel frame's combined transform.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckMachineGun : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckMachineGun";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_f.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckMachineGun(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 3f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Turret mount debris, spawned once at the turret base frame.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckTurretMount : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckTurretMount";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_e.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckTurretMount(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 3.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Rocket mount debris; DisposeResources spawns two, 0.6 to either side along the turret base
	/// frame's right axis.
	/// </summary>
	[Browsable(false)]
	public class DestroyedTruckRocketMount : NetRigidBody
	{
		public static string ClassName = "DestroyedTruckRocketMount";

		private static bool HasCached = false;

		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "deathstalker_b.reb");

		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public DestroyedTruckRocketMount(MWorld world)
			: base(world)
		{
			Precache();
			base.AllowLightIncludeExclude = false;
			EnablePhysicsInEditor = true;
			base.SpawnByName = false;
			base.MyModel = new MModel();
			StaticModel.CreateNewInstance(base.MyModel);
			base.ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BOUNCYBALL;
			base.RigidBodyType = NetRigidBody.RBType.BOX;
			base.Mass = 3.5f;
			base.Friction = 0.56f;
			base.Restitution = 0.71f;
			base.BoundingBoxScale = 0.95f;
			if (base.MyWorld.IsServer)
			{
				ActivatePhysics();
				base.LifeTime = 60f;
			}
		}
	}

	/// <summary>
	/// Runs the class-wide precache, resets the shared base model's transform and creates a physics
	/// material, all guarded by initStatics so they happen only once.
	/// </summary>
	public static void Precache()
	{
		if (!initStatics)
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
			StaticBaseModel.SetTransform(MHelpers.IdentityMatrix);
			MatID = MNxPhysics.CreateMaterial(0.9999f, 0.31f);
			initStatics = true;
		}
	}

	[Description("Scalar Change to Mat Friction")]
	[Category("Force Properties")]
	public float MatFrictionScalar
	{
		get
		{
			return m_MatFrictionScalar;
		}
		set
		{
			m_MatFrictionScalar = value;
		}
	}

	/// <summary>
	/// On the server, each grounded wheel's height is capped at this value after its ground offset
	/// is applied.
	/// </summary>
	[Description("Minimal Compression to visual show trucks tires.")]
	[Category("Spring Properties")]
	public float MinSpringCompression
	{
		get
		{
			return m_MinSpringCompression;
		}
		set
		{
			m_MinSpringCompression = value;
		}
	}

	[Category("Spring Properties")]
	[Description("Spring Left X Offset")]
	public float SpringPositionLeftXOffset
	{
		get
		{
			return m_SpringPositionLeftXOffset;
		}
		set
		{
			m_SpringPositionLeftXOffset = value;
		}
	}

	[Description("Spring Right X Offset.")]
	[Category("Spring Properties")]
	public float SpringPositionRightXOffset
	{
		get
		{
			return m_SpringPositionRightXOffset;
		}
		set
		{
			m_SpringPositionRightXOffset = value;
		}
	}

	[Category("Spring Properties")]
	[Description("Spring Front Z Offset.")]
	public float SpringPositionFrontZOffset
	{
		get
		{
			return m_SpringPositionFrontZOffset;
		}
		set
		{
			m_SpringPositionFrontZOffset = value;
		}
	}

	[Description("Spring Back Z Offset")]
	[Category("Spring Properties")]
	public float SpringPositionBackZOffset
	{
		get
		{
			return m_SpringPositionBackZOffset;
		}
		set
		{
			m_SpringPositionBackZOffset = value;
		}
	}

	[Description("Spring Position Y Offset")]
	[Category("Spring Properties")]
	public float SpringPositionYOffset
	{
		get
		{
			return m_SpringPositionYOffset;
		}
		set
		{
			m_SpringPositionYOffset = value;
		}
	}

	/// <summary>
	/// The ray reach is SpringLength + TireRadius + TireSkin, which is 1.3 with the defaults.
	/// </summary>
	[Category("Spring Properties")]
	[Description("Length of the springs.")]
	public float SpringLength
	{
		get
		{
			return m_SpringLength;
		}
		set
		{
			m_SpringLength = value;
		}
	}

	[Category("Tire Properties")]
	[Description("Tired Radius.")]
	public float TireRadius
	{
		get
		{
			return m_TireRadius;
		}
		set
		{
			m_TireRadius = value;
		}
	}

	[Category("Spring Properties")]
	[Description("Force exerted by the springs.")]
	public float SpringForce
	{
		get
		{
			return m_SpringForce;
		}
		set
		{
			m_SpringForce = value;
		}
	}

	/// <summary>
	/// Subtracted from the spring push once per unit of contact speed along the ground normal, when
	/// that motion points the same way as the push.
	/// </summary>
	[Description("Upward Resistance of Springs")]
	[Category("Spring Properties")]
	public float ShockResistance
	{
		get
		{
			return m_ShockResistance;
		}
		set
		{
			m_ShockResistance = value;
		}
	}

	[Category("Spring Properties")]
	[Description("Min Spring Force")]
	public float MinSpringForce
	{
		get
		{
			return m_MinSpringForce;
		}
		set
		{
			m_MinSpringForce = value;
		}
	}

	[Category("Spring Properties")]
	[Description("Max Spring Force")]
	public float MaxSpringForce
	{
		get
		{
			return m_MaxSpringForce;
		}
		set
		{
			m_MaxSpringForce = value;
		}
	}

	[Description("Force Foward")]
	[Category("Force Properties")]
	public float ForceGasForward
	{
		get
		{
			return m_ForceGasForward;
		}
		set
		{
			m_ForceGasForward = value;
		}
	}

	[Category("Force Properties")]
	[Description("Force Backward")]
	public float ForceGasBackward
	{
		get
		{
			return m_ForceGasBackward;
		}
		set
		{
			m_ForceGasBackward = value;
		}
	}

	/// <summary>
	/// Contact speed threshold between the damping branches and the kinetic friction branch in
	/// UpdatePhysics.
	/// </summary>
	[Description("Speed Less than this will use a velocity based friction(prevents start up slide gitters).")]
	[Category("Force Properties")]
	public float StaticVelocitySkin
	{
		get
		{
			return m_StaticVelocitySkin;
		}
		set
		{
			m_StaticVelocitySkin = value;
		}
	}

	[Category("Force Properties")]
	[Description("Kinetic friction applied to moving vehicle.")]
	public float KineticFrictionCoefficient
	{
		get
		{
			return m_KineticFrictionCoefficient;
		}
		set
		{
			m_KineticFrictionCoefficient = value;
		}
	}

	/// <summary>
	/// Multiplier for the velocity-damping friction used at low contact speeds.
	/// </summary>
	[Description("Bit of a game hack. Used inside inside the static friction area as a dampener.")]
	[Category("Force Properties")]
	public float StaticFrictionForce
	{
		get
		{
			return m_StaticFrictionForce;
		}
		set
		{
			m_StaticFrictionForce = value;
		}
	}

	/// <summary>
	/// Horizontal applied force below which, at low contact speed, the wheel's horizontal force is
	/// cancelled outright.
	/// </summary>
	[Category("Force Properties")]
	[Description("Force at which kinetic force is broken.")]
	public float BreakStaticForce
	{
		get
		{
			return m_BreakStaticForce;
		}
		set
		{
			m_BreakStaticForce = value;
		}
	}

	[Description("How much extra onto ray cast so friction still applies")]
	[Category("Tire Properties")]
	public float TireSkin
	{
		get
		{
			return m_TireSkin;
		}
		set
		{
			m_TireSkin = value;
		}
	}

	[Description("Linear Air Resistance against vehicle.")]
	[Category("Force Properties")]
	public float WindResistance
	{
		get
		{
			return m_WindResistance;
		}
		set
		{
			m_WindResistance = value;
		}
	}

	/// <summary>
	/// All three BBox setters flag a body rebuild for the next server Tick.
	/// </summary>
	[Category("Bounding")]
	[Description("BBox X Scale.")]
	public float BBoxScaleX
	{
		get
		{
			return BBoxScale.x;
		}
		set
		{
			RecreateRigidBody = true;
			BBoxScale.x = value;
		}
	}

	[Category("Bounding")]
	[Description("BBox Y Scale.")]
	public float BBoxScaleY
	{
		get
		{
			return BBoxScale.y;
		}
		set
		{
			RecreateRigidBody = true;
			BBoxScale.y = value;
		}
	}

	[Category("Bounding")]
	[Description("BBox Z Scale.")]
	public float BBoxScaleZ
	{
		get
		{
			return BBoxScale.z;
		}
		set
		{
			RecreateRigidBody = true;
			BBoxScale.z = value;
		}
	}

	/// <summary>
	/// Body mass, applied when Tick rebuilds the body. Gravity in UpdatePhysics scales with the
	/// body's mass, so this also changes how much the springs sag.
	/// </summary>
	[Description("Mass.")]
	[Category("Bounding")]
	public float Mass
	{
		get
		{
			return m_Mass;
		}
		set
		{
			RecreateRigidBody = true;
			m_Mass = value;
		}
	}

	[Description("Tire Left X Offset")]
	[Category("Tire Properties")]
	public float TireLeftXOffset
	{
		get
		{
			return m_TireLeftXOffset;
		}
		set
		{
			m_TireLeftXOffset = value;
		}
	}

	[Description("Tire Right X Offset")]
	[Category("Tire Properties")]
	public float TireRightXOffset
	{
		get
		{
			return m_TireRightXOffset;
		}
		set
		{
			m_TireRightXOffset = value;
		}
	}

	[Description("Tire Front Z Offset")]
	[Category("Tire Properties")]
	public float TireFrontZOffset
	{
		get
		{
			return m_TireFrontZOffset;
		}
		set
		{
			m_TireFrontZOffset = value;
		}
	}

	[Category("Tire Properties")]
	[Description("Tire Back Z Offset")]
	public float TireBackZOffset
	{
		get
		{
			return m_TireBackZOffset;
		}
		set
		{
			m_TireBackZOffset = value;
		}
	}

	[Category("Tire Properties")]
	[Description("Tire Up Y Offset")]
	public float TireYOffset
	{
		get
		{
			return m_TireYOffset;
		}
		set
		{
			m_TireYOffset = value;
		}
	}

	[Category("Force Properties")]
	[Description("Once truck is upside down, force requied to flip it over.")]
	public float ForceToFlip
	{
		get
		{
			return m_ForceToFlip;
		}
		set
		{
			m_ForceToFlip = value;
		}
	}

	[Description("Speed at which the tire can change tire direction.")]
	[Category("Tire Properties")]
	public float TireAngleChangePerSecond
	{
		get
		{
			return m_TireAngleChangePerSecond;
		}
		set
		{
			m_TireAngleChangePerSecond = value;
		}
	}

	[Description("Draw lines to represent the springs' raycasts when in the Editor.")]
	[Category("Visualization")]
	public bool VisualizeRaysInEditor
	{
		get
		{
			return m_VisualizeRaysInEditor;
		}
		set
		{
			m_VisualizeRaysInEditor = value;
		}
	}

	[Description("Draw lines to represent the springs' raycasts when in the Editor.")]
	[Category("Visualization")]
	public bool DrawWheelsInEditor
	{
		get
		{
			return m_DrawWheelsInEditor;
		}
		set
		{
			m_DrawWheelsInEditor = value;
		}
	}

	/// <summary>
	/// Builds the seats, the per-instance model and its named frames, physics and shadow flags,
	/// health and the cloned sounds. The rigid bodies are created later, on the first Tick.
	/// </summary>
	public CFTruck(MWorld world)
		: base(world)
	{
		Precache();
		// Elsewhere the class casts Seats[0] to DriverSeat; the driver seat is the first seat
		// constructed here.
		DriverSeat driverSeat = new DriverSeat(this);
		PassengerShooterSeat passengerSeat = new PassengerShooterSeat(this);
		turretGunnerSeat = new TurretGunnerSeat(this);
		driverSeat.SetDecalTexture(StaticSeatTexture);
		passengerSeat.SetDecalTexture(StaticSeatTexture);
		turretGunnerSeat.SetDecalTexture(StaticSeatTexture);
		base.MyModel = new MModel();
		StaticBaseModel.CreateNewInstance(base.MyModel);
		base.MyModel.OnlyRootFrameCulling = true;
		// The frame order sets the wheel indexes used by GetWheelTransform and UpdatePhysics;
		// indexes 0 and 1 are steered.
		WheelModelFrames[0] = base.MyModel.GetModelFrame("front_wheel_01");
		WheelModelFrames[1] = base.MyModel.GetModelFrame("front_wheel_02");
		WheelModelFrames[2] = base.MyModel.GetModelFrame("rear_wheel_01");
		WheelModelFrames[3] = base.MyModel.GetModelFrame("rear_wheel_02");
		TurretSeatFrame = base.MyModel.GetModelFrame("gunner_seat");
		TurretBaseFrame = base.MyModel.GetModelFrame("machinegun");
		TurretBarrelFrame = base.MyModel.GetModelFrame("cannon");
		RocketBaseFrame = base.MyModel.GetModelFrame("rocketlauncher");
		base.UpdateIndoorOutdoorState = true;
		// The gunner seat gets the barrel frame so that it can use the barrel's pose.
		turretGunnerSeat.SetCanonModelFrame(TurretBarrelFrame);
		if (base.MyWorld.IsServer)
		{
			base.CollisionFlags = COLLISION_FLAGS.BLOCK_DYNAMIC_GROUP | COLLISION_FLAGS.ENABLE_CONTACT_NOTIFY;
			base.PhysicsFlags = PHYSICS_FLAGS.COLLIDE_EACH_FRAME;
		}
		else
		{
			base.CollisionFlags = COLLISION_FLAGS.BLOCK_DYNAMIC_GROUP | COLLISION_FLAGS.ENABLE_CONTACT_NOTIFY;
			base.PhysicsFlags = PHYSICS_FLAGS.COLLIDE_EACH_FRAME;
		}
		base.ForceDropShadowRedraw = true;
		base.ShadowType = Shadows.DYNAMIC_CHARACTER;
		base.DropShadowHighRez = true;
		// Tick starts trailing smoke once health falls to 35% of this, which is 1225.
		Health = 3500;
		MaxHealth = 3500;
		// Each clone gives this truck its own sound instance, so volume and frequency changes in
		// UpdateSounds do not touch the shared templates.
		SndHonkSound.Clone(StaticHonkSound);
		SndEngineStartSound.Clone(StaticEngineStartSound);
		SndEngineLoopSound.Clone(StaticEngineLoopSound);
		SndShootRocketSounds[0].Clone(StaticShootRocketSounds[0]);
		SndShootRocketSounds[1].Clone(StaticShootRocketSounds[1]);
		SndTireSquealLoopSound.Clone(StaticTireSquealLoopSound);
		SndTireSquealSounds[0].Clone(StaticTireSquealSounds[0]);
		SndTireSquealSounds[1].Clone(StaticTireSquealSounds[1]);
		SndTireSquealSounds[2].Clone(StaticTireSquealSounds[2]);
		SndTireOnDirtSounds[0].Clone(StaticTireOnDirtSounds[0]);
		SndTireOnDirtSounds[1].Clone(StaticTireOnDirtSounds[1]);
		nNumShootRocketSounds = SndShootRocketSounds.GetLength(0);
		base.Inside = false;
		base.Outside = true;
		// Tick sets the model transform itself each frame from Rotation and Location.
		base.AutoUpdateModelTransformation = false;
		base.MyModel.UpdateBBoxMeshOnly = true;
		base.MyModel.OnlyRootFrameCulling = true;
		// A fixed user bounding box (3 wide, 3.5 tall, 6 long) replaces the computed one, so the
		// bounds do not change as wheel frames move.
		base.MyModel.SetUserBBox(new MVector(-1.5f, -0.5f, -3f), new MVector(1.5f, 3f, 3f));
	}

	/// <summary>
	/// An occupied truck is pushed less by gravity grenades (1.5) than an empty one (2.85).
	/// </summary>
	public override float GravityGrenadeForceMultiplier
	{
		get
		{
			if (HasAnyPassengers())
			{
				return 1.5f;
			}
			return 2.85f;
		}
	}

	/// <summary>
	/// Advances the wheel spin and chooses the drawn steering angle. On clients it also loads the
	/// replicated wheel heights as render targets.
	/// </summary>
	private void UpdateWheels()
	{
		float forwardSpeed = base.Velocity.Dot(base.Rotation.GetDir());
		// Forward speed is added straight into radians per second: at 10 forward and a DeltaTime
		// of 0.02 the spin grows by 0.2. Float % keeps the sign, so reversing gives a negative
		// angle within (−2π, 2π).
		TireRotationRadian += forwardSpeed * MHelpers.DeltaTime;
		TireRotationRadian %= (float)Math.PI * 2f;
		if (!base.MyWorld.IsServer)
		{
			// Clients take steering from the driver seat's replicated yaw and fold it into (−180,
			// 180]: −30 becomes 330 and then −30 again, while 200 becomes −160.
			Seat seat = Seats[0];
			float wheelYaw = ((DriverSeat)seat).clientWheelYaw;
			if (wheelYaw < 0f)
			{
				wheelYaw += 360f;
			}
			if (wheelYaw > 180f)
			{
				wheelYaw -= 360f;
			}
			TireDirectionRadian = MHelpers.Deg2Rad(wheelYaw);
			// Keeps x and z from WheelOffsets and takes y from the last server packet, so client
			// wheels follow the server suspension.
			for (int i = 0; i < 4; i++)
			{
				m_NewTireOffsets[i] = new MVector(WheelOffsets[i]);
				m_NewTireOffsets[i].y = InterpWheelsTotalStep[i];
			}
		}
		else
		{
			TireDirectionRadian = m_TireDirectionRadian;
		}
	}

	/// <summary>
	/// Builds one wheel's world matrix: spin about X, then steering (front wheels only), then the
	/// body rotation, then a move to the wheel centre. It also eases that wheel's drawn height.
	/// </summary>
	private MMatrix GetWheelTransform(int wheelIndex)
	{
		if (wheelIndex == 0 || wheelIndex == 1)
		{
			TireDirection.SetRotations(0f, TireDirectionRadian, 0f);
		}
		else
		{
			TireDirection.SetRotations(0f, 0f, 0f);
		}
		TireSpin.SetRotations(TireRotationRadian, 0f, 0f);
		// Easing halves the gap on each call. With a target of 0.4 and a drawn height of 0.7,
		// calls give 0.55, then 0.475, then 0.4375.
		if (!firstFrameCalculated)
		{
			RenderedWheelOffset[wheelIndex] = m_NewTireOffsets[wheelIndex].y;
		}
		else
		{
			RenderedWheelOffset[wheelIndex] += (m_NewTireOffsets[wheelIndex].y - RenderedWheelOffset[wheelIndex]) * 0.5f;
		}
		MVector translationVector = new MVector(m_NewTireOffsets[wheelIndex].x, RenderedWheelOffset[wheelIndex], m_NewTireOffsets[wheelIndex].z);
		// The wheel centre is turned from body space into world space using the actor's rotation
		// and location.
		MVector wheelCenter = base.Location + base.Rotation.TransformVector3Matrix3(translationVector);
		RotationCenter.m3.Set(wheelCenter.x, wheelCenter.y, wheelCenter.z);
		return TireSpin * TireDirection * base.Rotation * RotationCenter;
	}

	/// <summary>
	/// Stores the driver's inputs and moves the steering angle toward the heading the seat asks
	/// for. Tick calls it on the server after base.Tick, so the new steering takes effect in the
	/// next UpdatePhysics.
	/// </summary>
	public void UpdateInput(bool moveForward, bool moveBackWard, bool turnLeft, bool turnRight, bool braking, MMatrix camView, bool hasDriver, bool KeyboardDrivenControl)
	{
		m_driver = hasDriver;
		camView.Copy(CamIn);
		m_movingForward = moveForward;
		m_movingBackward = moveBackWard;
		m_TurnLeft = turnLeft;
		m_TurnRight = turnRight;
		m_UsingKeyboard = KeyboardDrivenControl;
		// When forward and backward are both pressed, backward wins.
		if (m_movingBackward)
		{
			m_movingForward = false;
		}
		m_IsGas = moveForward || m_movingBackward;
		m_brakes = braking;
		// The desired heading is the driver seat's curRotX, in degrees.
		VehicleShouldBeDirectionYaw = Seats[0].curRotX;
		if (Seats[0].Occupied())
		{
			// Wraps the current heading into [−180, 180] so that the difference below stays in
			// range.
			VehicleDirectionYaw %= 360f;
			if (VehicleDirectionYaw < -180f)
			{
				VehicleDirectionYaw += 360f;
			}
			if (VehicleDirectionYaw > 180f)
			{
				VehicleDirectionYaw -= 360f;
			}
			// Takes the shortest signed turn. A target of 170 and a heading of −170 give 340,
			// which becomes −20 rather than a near-full turn the other way.
			float steerYaw = VehicleShouldBeDirectionYaw - VehicleDirectionYaw;
			steerYaw %= 360f;
			if (steerYaw > 180f)
			{
				steerYaw -= 360f;
			}
			if (steerYaw < -180f)
			{
				steerYaw += 360f;
			}
			// Steering is limited to 45 degrees either way.
			if (steerYaw > 45f)
			{
				steerYaw = 45f;
			}
			if (steerYaw < -45f)
			{
				steerYaw = -45f;
			}
			if (m_movingBackward)
			{
				if (steerYaw > 120f)
				{
					steerYaw = 0f;
				}
				if (steerYaw < -120f)
				{
					steerYaw = 0f;
				}
				// When reversing, the steering is mirrored so the truck still turns toward the
				// desired heading while moving backward.
				steerYaw = -steerYaw;
			}
			// Moves at most TireAngleChangePerSecond × DeltaTime toward the target without
			// overshooting. At 90 deg/s and a DeltaTime of 0.02 that is 1.8 degrees per Tick, so a
			// full 45-degree turn takes 0.5 s.
			if (m_BuggycurRotYaw > steerYaw)
			{
				m_BuggycurRotYaw -= TireAngleChangePerSecond * MHelpers.DeltaTime;
				if (m_BuggycurRotYaw < steerYaw)
				{
					m_BuggycurRotYaw = steerYaw;
				}
			}
			if (m_BuggycurRotYaw < steerYaw)
			{
				m_BuggycurRotYaw += TireAngleChangePerSecond * MHelpers.DeltaTime;
				if (m_BuggycurRotYaw > steerYaw)
				{
					m_BuggycurRotYaw = steerYaw;
				}
			}
		}
		else
		{
			// With no driver the wheels straighten at once rather than easing.
			m_BuggycurRotYaw = 0f;
		}
	}

	/// <summary>
	/// Server suspension and traction step. For each of the four spring points it casts three
	/// downward rays, takes the nearest non-zero hit, and adds spring, drive and friction force and
	/// torque. It then adds gravity and air drag and applies the total to the body.
	/// </summary>
	public void UpdatePhysics()
	{
		// While the truck is selected in the editor, or before its first Tick, the wheel centres
		// follow the Tire offset properties. Clients keep their replicated y values.
		if (base.IsSelected || !base.HasTicked)
		{
			if (base.MyWorld.IsServer)
			{
				WheelOffsets[0].Set(TireRightXOffset, TireYOffset, TireFrontZOffset);
				WheelOffsets[1].Set(TireLeftXOffset, TireYOffset, TireFrontZOffset);
				WheelOffsets[2].Set(TireRightXOffset, TireYOffset, TireBackZOffset);
				WheelOffsets[3].Set(TireLeftXOffset, TireYOffset, TireBackZOffset);
			}
			else
			{
				WheelOffsets[0].Set(TireRightXOffset, WheelOffsets[0].y, TireFrontZOffset);
				WheelOffsets[1].Set(TireLeftXOffset, WheelOffsets[1].y, TireFrontZOffset);
				WheelOffsets[2].Set(TireRightXOffset, WheelOffsets[2].y, TireBackZOffset);
				WheelOffsets[3].Set(TireLeftXOffset, WheelOffsets[3].y, TireBackZOffset);
			}
		}
		// Without a body, or with the simulation stopped, nothing is computed and the last wheel
		// heights stay as they were.
		if (truckRigidBody == null || MNxPhysics.SimulationStopped)
		{
			return;
		}
		if (!MNxPhysics.PhysXEnabled)
		{
			m_SpringForce = 1000f;
		}
		// Both flags are cleared each pass and only set again by this pass's results.
		m_ServerSpinningOut = false;
		m_ServerSliding = false;
		TirePositionFrontRight.Set(SpringPositionRightXOffset, SpringPositionYOffset, SpringPositionFrontZOffset);
		TirePositionFrontLeft.Set(SpringPositionLeftXOffset, SpringPositionYOffset, SpringPositionFrontZOffset);
		TirePositionBackRight.Set(SpringPositionRightXOffset, SpringPositionYOffset, SpringPositionBackZOffset);
		TirePositionBackLeft.Set(SpringPositionLeftXOffset, SpringPositionYOffset, SpringPositionBackZOffset);
		// The truck counts as flipped when its up axis has a world y component below 0.2, which is
		// tilted past about 78 degrees.
		m_flipped = (truckRigidBody.Orientation * new MVector(0f, 1f, 0f)).y < 0.2f;
		m_TireDirectionRadian = m_BuggycurRotYaw * (float)Math.PI / 180f;
		float pitch = 0f;
		truckRigidBody.Orientation.GetDir().GetAngles(ref VehicleDirectionYaw, ref pitch);
		// Gravity is added by hand because Tick disables the engine's gravity on this body. With a
		// mass of 100 it is −981.
		MVector gravity = new MVector(0f, -9.81f * truckRigidBody.Mass, 0f);
		ArrayList springPoints = new ArrayList();
		// Order of the spring points: front right, front left, back right, back left. It matches
		// the wheel indexes, so index 0 and 1 are the steered wheels.
		springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionFrontRight);
		springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionFrontLeft);
		springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionBackRight);
		springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionBackLeft);
		IEnumerator enumerator = springPoints.GetEnumerator();
		MVector up = truckRigidBody.Orientation.GetUp();
		MVector totalForce = new MVector(gravity);
		MVector totalTorque = new MVector();
		int wheel = -1;
		while (enumerator.MoveNext())
		{
			MVector wheelForce = new MVector(0f, 0f, 0f);
			MVector wheelTorque = new MVector(0f, 0f, 0f);
			MCollisionInfo groundHit = new MCollisionInfo();
			MVector springPoint = (MVector)enumerator.Current;
			wheel++;
			// Reloads the wheel's offset from WheelOffsets before this pass adjusts its y, so the
			// height changes below do not pile up across passes.
			WheelOffsets[wheel].Copy(m_NewTireOffsets[wheel]);
			// Two extra rays start 0.3 to the right and 0.3 forward or back of the spring point,
			// so the wheel can find ground when the centre ray slips past an edge.
			MVector frontRayStart = springPoint + base.Rotation.GetRight() * WheelLength + base.Rotation.GetDir() * WheelLength;
			MVector backRayStart = springPoint + base.Rotation.GetRight() * WheelLength + base.Rotation.GetDir() * -WheelLength;
			bool grounded = false;
			MCollisionInfo frontHit = new MCollisionInfo();
			// With the defaults each ray reaches 0.8 + 0.3 + 0.2 = 1.3 along the body's down axis.
			bool frontHitFound = base.MyWorld.CollisionCheckRay(this, frontRayStart, frontRayStart + -up * (SpringLength + TireRadius + TireSkin), MCheckType.SLAB_AND_ACTOR_COLLISION, frontHit);
			MCollisionInfo backHit = new MCollisionInfo();
			bool backHitFound = base.MyWorld.CollisionCheckRay(this, backRayStart, backRayStart + -up * (SpringLength + TireRadius + TireSkin), MCheckType.SLAB_AND_ACTOR_COLLISION, backHit);
			MCollisionInfo centerHit = new MCollisionInfo();
			bool centerHitFound = base.MyWorld.CollisionCheckRay(this, springPoint, springPoint + -up * (SpringLength + TireRadius + TireSkin), MCheckType.SLAB_AND_ACTOR_COLLISION, centerHit);
			if (frontHitFound)
			{
				// A hit at distance exactly zero is never chosen, because it gives no usable
				// compression. If every ray reports zero, grounded stays false and the wheel is
				// treated as airborne.
				if (!grounded && frontHit.actualDistance != 0.0)
				{
					grounded = true;
					groundHit = frontHit;
				}
				else if (frontHit.actualDistance < groundHit.actualDistance && frontHit.actualDistance != 0.0)
				{
					groundHit = frontHit;
				}
			}
			if (backHitFound)
			{
				if (!grounded && backHit.actualDistance != 0.0)
				{
					grounded = true;
					groundHit = backHit;
				}
				else if (backHit.actualDistance < groundHit.actualDistance && backHit.actualDistance != 0.0)
				{
					groundHit = backHit;
				}
			}
			if (centerHitFound)
			{
				if (!grounded && centerHit.actualDistance != 0.0)
				{
					grounded = true;
					groundHit = centerHit;
				}
				else if (centerHit.actualDistance < groundHit.actualDistance && centerHit.actualDistance != 0.0)
				{
					groundHit = centerHit;
				}
			}
			if (grounded)
			{
				// This check never passes once grounded is set, since only non-zero distances are
				// chosen. It guards the continue, which skips adding this wheel's force.
				if (groundHit.actualDistance == 0.0)
				{
					continue;
				}
				// Removes the skin again, clamping at zero: a raw hit at 0.9 becomes 0.7.
				groundHit.actualDistance -= TireSkin;
				if (groundHit.actualDistance < 0.0)
				{
					groundHit.actualDistance = 0.0;
				}
				// Clients use the replicated wheel heights instead of computing forces.
				if (base.MyWorld.IsServer)
				{
					MVector leverArm = springPoint - truckRigidBody.Position;
					// Compression is measured from SpringLength + TireRadius (1.1). A distance of
					// 0.7 gives 0.4 of compression, and any distance at or beyond 1.1 gives none.
					float compression = SpringLength + TireRadius - (float)groundHit.actualDistance;
					if (compression < 0f)
					{
						compression = 0f;
					}
					// Lowers the drawn wheel by how far the ground lies beyond the tire radius: a
					// distance of 1.0 lowers it by 0.7.
					m_NewTireOffsets[wheel].y -= (float)groundHit.actualDistance - TireRadius;
					if (m_NewTireOffsets[wheel].y > m_MinSpringCompression)
					{
						m_NewTireOffsets[wheel].y = m_MinSpringCompression;
					}
					// Push = normal × stiffness × compression, so 0.4 of compression with 1600
					// stiffness gives 640, capped at MaxSpringForce.
					MVector springPush = groundHit.normal * SpringForce * compression;
					if (springPush.Length() > MaxSpringForce)
					{
						springPush.Normalize();
						springPush *= MaxSpringForce;
					}
					float springPushLength = springPush.Length();
					MVector pointVelocity = truckRigidBody.GetPointVelocity(springPoint);
					MVector normalVelocity = pointVelocity.Project(groundHit.normal);
					MVector normalVelocityDir = normalVelocity.Normalized();
					MVector springPushDir = springPush.Normalized();
					// Two unit vectors sum to more than 1.5 only when they are less than about 83
					// degrees apart. So damping applies when the contact point moves the way the
					// spring pushes: moving at 2 cuts 640 to 640 − 200 = 440.
					if ((normalVelocityDir + springPushDir).Length() > 1.5f)
					{
						float normalSpeed = normalVelocity.Length();
						float dampedLength = springPushLength - normalSpeed * ShockResistance;
						if (dampedLength < 0f)
						{
							dampedLength = 0f;
						}
						springPush.Normalize();
						springPush *= ((dampedLength > springPushLength) ? springPushLength : dampedLength);
					}
					// A floor of MinSpringForce keeps even a barely compressed spring pushing, so
					// a grounded wheel always supports the truck somewhat.
					if (springPush.Length() < MinSpringForce)
					{
						springPush.Normalize();
						springPush *= MinSpringForce;
					}
					wheelForce += springPush;
					// Torque comes from the lever arm between the body's centre and the spring
					// point.
					wheelTorque += leverArm.cross(springPush);
					MMatrix bodyRotation = new MMatrix(truckRigidBody.Orientation);
					bodyRotation.Orthonormalize();
					MMatrix steerRotation = new MMatrix();
					steerRotation.SetRotations(0f, m_TireDirectionRadian, 0f);
					steerRotation.Orthonormalize();
					MMatrix wheelRotation = steerRotation * bodyRotation;
					MVector driveForce = new MVector(0f, 0f, 0f);
					// Throttle needs both gas and an occupied driver seat. It gives 225 forward or
					// 175 backward along the wheel's local Z.
					if (m_IsGas && m_driver)
					{
						if (m_movingForward)
						{
							driveForce.Set(0f, 0f, ForceGasForward);
						}
						else
						{
							driveForce.Set(0f, 0f, -ForceGasBackward);
						}
					}
					// Front wheels push along their steered direction and rear wheels along the
					// body's forward axis; this is what turns the truck.
					if (wheel == 0 || wheel == 1)
					{
						driveForce = wheelRotation * driveForce;
					}
					else
					{
						driveForce = truckRigidBody.Orientation * driveForce;
					}
					wheelForce += driveForce;
					// The rolling direction is flattened to the horizontal so that grip is judged
					// in the ground plane.
					MVector wheelDir = wheelRotation.GetDir();
					wheelDir.y = 0f;
					wheelDir.Normalize();
					MVector dir = truckRigidBody.Orientation.GetDir();
					MVector contactVelocity = truckRigidBody.GetPointVelocity(groundHit.point);
					// Keeps only the contact point's motion along the ground, dropping motion into
					// or away from it.
					contactVelocity.RemoveComponent(groundHit.normal);
					float forwardSpeed = base.Rotation.GetDir().Dot(truckRigidBody.LinearVelocity);
					bool braking = ((DriverSeat)Seats[0]).Braking;
					// While the driver rolls the way the throttle pushes, or coasts, and is not
					// braking, the rolling component is removed so that friction only fights
					// sideways slip. Braking, or throttling against the motion, lets friction
					// resist all motion.
					if (m_driver && ((m_movingForward && forwardSpeed > 0.1f) || (m_movingBackward && forwardSpeed < -0.1f) || (!m_movingForward && !m_movingBackward)) && !braking)
					{
						if (wheel == 0 || wheel == 1)
						{
							contactVelocity.RemoveComponent(wheelDir);
						}
						else
						{
							contactVelocity.RemoveComponent(dir);
						}
					}
					contactVelocity.y = 0f;
					MVector slideDir = contactVelocity.Normalized();
					MVector frictionForce = null;
					MVector horizontalForce = new MVector(wheelForce);
					horizontalForce.RemoveComponent(new MVector(0f, 1f, 0f));
					// The load is the whole truck's gravity projected onto the normal (981 on flat
					// ground with mass 100), applied at each grounded wheel.
					float normalLoad = gravity.Dot(groundHit.normal);
					if (normalLoad < 0f)
					{
						normalLoad = -normalLoad;
					}
					// At low force and low speed the wheel's horizontal force is cancelled
					// outright and residual motion is damped, so a parked truck does not creep or
					// jitter.
					if (horizontalForce.Length() < BreakStaticForce && contactVelocity.Length() < m_StaticVelocitySkin)
					{
						wheelForce -= horizontalForce;
						wheelTorque -= leverArm.cross(horizontalForce);
						frictionForce = -contactVelocity * StaticFrictionForce;
					}
					else if (contactVelocity.Length() > m_StaticVelocitySkin)
					{
						float friction = KineticFrictionCoefficient;
						if (groundHit.mat != null)
						{
							friction = (friction + groundHit.mat.Friction * MatFrictionScalar) / 2f;
						}
						frictionForce = -slideDir * normalLoad * friction;
						// Sliding is reported for fast slides (above 5) with real friction;
						// IsSliding returns it on the server.
						if (frictionForce.Length() > 0.5f && contactVelocity.Length() > 5f)
						{
							m_ServerSliding = true;
						}
					}
					else
					{
						frictionForce = -contactVelocity * StaticFrictionForce;
					}
					wheelTorque += leverArm.cross(frictionForce);
					wheelForce += frictionForce;
				}
			}
			else
			{
				// A wheel with no ground hangs a full spring length lower.
				m_NewTireOffsets[wheel].y -= SpringLength;
			}
			// When flipped, all wheel forces are dropped and only gravity and drag act.
			if (!isFlipped())
			{
				totalForce += wheelForce;
				totalTorque += wheelTorque;
			}
		}
		// Linear drag of 40 per unit of speed: at 10 it gives a 400 force against the motion.
		totalForce += -base.Velocity * m_WindResistance;
		fSquealForce = totalForce.Length();
		truckRigidBody.AngularDamping = 0.26f;
		truckRigidBody.LinearDamping = 0f;
		// Force and torque pass through the game-wide ForceMultiplier before they reach the body.
		truckRigidBody.AddForce(totalForce * GameCore.ForceMultiplier);
		truckRigidBody.AddTorque(totalTorque * GameCore.ForceMultiplier);
	}

	/// <summary>
	/// Editor-only debug drawing on a server world. For each spring point it casts the centre ray
	/// and two rear-offset rays, and where a ray hits, it draws the ray in yellow and a unit-length
	/// surface normal in green.
	/// </summary>
	public override void PostRender(MCamera cameraIn)
	{
		base.PostRender(cameraIn);
		if (!MHelpers.IsGameApp() && m_VisualizeRaysInEditor && base.MyWorld.IsServer)
		{
			ArrayList springPoints = new ArrayList();
			springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionFrontRight);
			springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionFrontLeft);
			springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionBackRight);
			springPoints.Add(truckRigidBody.Position + truckRigidBody.Orientation * TirePositionBackLeft);
			IEnumerator enumerator = springPoints.GetEnumerator();
			MVector up = truckRigidBody.Orientation.GetUp();
			int wheel = -1;
			while (enumerator.MoveNext())
			{
				MCollisionInfo groundHit = new MCollisionInfo();
				MVector springPoint = (MVector)enumerator.Current;
				MVector backLeftRayStart = springPoint + base.Rotation.GetRight() * -WheelLength + base.Rotation.GetDir() * -WheelLength;
				MVector backRightRayStart = springPoint + base.Rotation.GetRight() * WheelLength + base.Rotation.GetDir() * -WheelLength;
				MVector rayEnd = springPoint + -up * (SpringLength + TireRadius + TireSkin);
				wheel++;
				WheelOffsets[wheel].Copy(m_NewTireOffsets[wheel]);
				if (base.MyWorld.CollisionCheckRay(this, springPoint, rayEnd, MCheckType.SLAB_AND_ACTOR_COLLISION, groundHit))
				{
					MCanvas.InitLine3D();
					MCanvas.SetTransform(MHelpers.IdentityMatrix);
					MCanvas.Line3D(springPoint, rayEnd, MHelpers.ColorFromRGBA(byte.MaxValue, byte.MaxValue, 0, 205));
					MCanvas.EndLine3D();
					MCanvas.InitLine3D();
					MCanvas.SetTransform(MHelpers.IdentityMatrix);
					MCanvas.Line3D(groundHit.point, groundHit.point + groundHit.normal, MHelpers.ColorFromRGBA(0, byte.MaxValue, 0, 205));
					MCanvas.EndLine3D();
				}
				rayEnd = backLeftRayStart + -up * (SpringLength + TireRadius + TireSkin);
				if (base.MyWorld.CollisionCheckRay(this, backLeftRayStart, rayEnd, MCheckType.SLAB_AND_ACTOR_COLLISION, groundHit))
				{
					MCanvas.InitLine3D();
					MCanvas.SetTransform(MHelpers.IdentityMatrix);
					MCanvas.Line3D(backLeftRayStart, rayEnd, MHelpers.ColorFromRGBA(byte.MaxValue, byte.MaxValue, 0, 205));
					MCanvas.EndLine3D();
					MCanvas.InitLine3D();
					MCanvas.SetTransform(MHelpers.IdentityMatrix);
					MCanvas.Line3D(groundHit.point, groundHit.point + groundHit.normal, MHelpers.ColorFromRGBA(0, byte.MaxValue, 0, 205));
					MCanvas.EndLine3D();
				}
				rayEnd = backRightRayStart + -up * (SpringLength + TireRadius + TireSkin);
				if (base.MyWorld.CollisionCheckRay(this, backRightRayStart, rayEnd, MCheckType.SLAB_AND_ACTOR_COLLISION, groundHit))
				{
					MCanvas.InitLine3D();
					MCanvas.SetTransform(MHelpers.IdentityMatrix);
					MCanvas.Line3D(backRightRayStart, rayEnd, MHelpers.ColorFromRGBA(byte.MaxValue, byte.MaxValue, 0, 205));
					MCanvas.EndLine3D();
					MCanvas.InitLine3D();
					MCanvas.SetTransform(MHelpers.IdentityMatrix);
					MCanvas.Line3D(groundHit.point, groundHit.point + groundHit.normal, MHelpers.ColorFromRGBA(0, byte.MaxValue, 0, 205));
					MCanvas.EndLine3D();
				}
			}
		}
	}

	/// <summary>
	/// Per-frame update. It syncs the actor with its physics body, runs UpdatePhysics, reads inputs
	/// on the server, then updates sounds and places the wheel and turret frames.
	/// </summary>
	public override void Tick()
	{
		if (base.MyWorld.IsServer)
		{
			// The body is built on the first Tick or after a BBox or Mass change. Any old body is
			// destroyed first, so only one exists at a time.
			if (!base.HasTicked || RecreateRigidBody)
			{
				if (truckRigidBody != null)
				{
					MNxPhysics.DestroyNxActor(truckRigidBody);
					truckRigidBody = null;
				}
				MNxBodyDesc mNxBodyDesc = new MNxBodyDesc();
				mNxBodyDesc.AngularDamping = 0.05f;
				mNxBodyDesc.LinearDamping = 0f;
				mNxBodyDesc.Mass = m_Mass;
				MNxConvexMeshShapeDesc mNxConvexMeshShapeDesc = new MNxConvexMeshShapeDesc();
				mNxConvexMeshShapeDesc.SetMesh(StaticConvexHullModel);
				// The hull mesh sits 1 below the body origin, which cancels the 1-up
				// LocationOffset, so the hull lines up with the model.
				mNxConvexMeshShapeDesc.LocalPose = new MMatrix(MHelpers.IdentityMatrix, new MVector(0f, -1f, 0f));
				// Collision group numbers passed to the physics engine for the shape and the
				// actor.
				mNxConvexMeshShapeDesc.Group = 6;
				MNxActorDesc mNxActorDesc = new MNxActorDesc();
				mNxActorDesc.Body = mNxBodyDesc;
				mNxActorDesc.GlobalPose = new MMatrix(base.Rotation, base.Location);
				mNxActorDesc.Group = 4u;
				mNxActorDesc.AddShapeDesc(mNxConvexMeshShapeDesc);
				truckRigidBody = MNxPhysics.CreateNxActor(mNxActorDesc, this);
				truckRigidBody.OnCollision += rigidBody_OnCollision;
				truckRigidBody.UserObject = this;
				// Engine gravity is off because UpdatePhysics adds gravity itself, scaled with the
				// rest of the forces.
				truckRigidBody.RaiseBodyFlag(MNxBodyFlag.DISABLE_GRAVITY);
				truckRigidBody.AngularDamping = 0.26f;
				truckRigidBody.Position = new MVector(base.Location + base.Rotation * LocationOffset);
				truckRigidBody.LinearVelocity = base.Velocity;
				StaticBaseModel.SetTransform(MHelpers.IdentityMatrix);
				RecreateRigidBody = false;
			}
			if (truckRigidBody == null)
			{
				return;
			}
			// While the simulation is stopped (as in the editor), the body is pinned to the actor
			// with no velocity, so editing the actor moves the body.
			if (MNxPhysics.SimulationStopped)
			{
				truckRigidBody.Position = base.Location + base.Rotation * LocationOffset;
				truckRigidBody.Orientation = base.Rotation;
				truckRigidBody.LinearVelocity.Set(0f, 0f, 0f);
				truckRigidBody.AngularVelocity.Set(0f, 0f, 0f);
			}
			else
			{
				// Otherwise the body drives the actor: velocity and rotation are copied over, and
				// Location is the body position minus the rotated offset.
				base.Velocity = truckRigidBody.LinearVelocity;
				base.Rotation = truckRigidBody.Orientation;
				base.Location = truckRigidBody.Position - base.Rotation * LocationOffset;
			}
			// A flipped truck ejects every seated pawn on the server.
			if (isFlipped())
			{
				Seat[] seats = Seats.ToArray();
				for (int i = 0; i < seats.Length; i++)
				{
					Seat seat = seats[i];
					if (seat.Occupied())
					{
						Server_UnBoardPawn(seat.Passenger);
					}
				}
			}
		}
		else if (truckRigidBodyFx == null)
		{
			// Clients get a kinematic body for the truck's shape. It is moved by hand each Tick
			// and is not simulated. Its hull offset (0.2 up) differs from the server body's.
			MNxBodyDesc mNxBodyDesc2 = new MNxBodyDesc();
			mNxBodyDesc2.AngularDamping = 0.05f;
			mNxBodyDesc2.LinearDamping = 0f;
			mNxBodyDesc2.Mass = m_Mass;
			MNxConvexMeshShapeDesc mNxConvexMeshShapeDesc2 = new MNxConvexMeshShapeDesc();
			mNxConvexMeshShapeDesc2.SetMesh(StaticConvexHullModel);
			mNxConvexMeshShapeDesc2.LocalPose = new MMatrix(MHelpers.IdentityMatrix, new MVector(0f, 0.2f, 0f));
			mNxConvexMeshShapeDesc2.Group = 6;
			MNxActorDesc mNxActorDesc2 = new MNxActorDesc();
			mNxActorDesc2.Body = mNxBodyDesc2;
			mNxActorDesc2.GlobalPose = new MMatrix(base.Rotation, base.Location);
			mNxActorDesc2.AddShapeDesc(mNxConvexMeshShapeDesc2);
			truckRigidBodyFx = MNxPhysics.CreateNxActor(mNxActorDesc2, this);
			truckRigidBodyFx.UserObject = this;
			truckRigidBodyFx.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
			truckRigidBodyFx.Position = new MVector(base.Location + base.Rotation * LocationOffset);
		}
		// The barrel spins at 24 rotation units per second while the gunner's weapon fires.
		if (turretGunnerSeat.MyWeaponSystem.IsFiring)
		{
			BarrelRotation += 24f * MHelpers.DeltaTime;
		}
		// Physics runs before base.Tick and UpdateInput, so each step uses the inputs read in the
		// previous Tick.
		UpdatePhysics();
		// Damaged-smoke puffs at or below 35% health (1225 of 3500), skipped on dedicated servers
		// and throttled like the hull debris smoke.
		if (!MHelpers.IsDedicated() && (float)Health <= (float)MaxHealth * 0.35f && MHelpers.Seconds - LastSpawnSmokeTime > SpawnSmokeInterval / MHelpers.SpeedScale)
		{
			LastSpawnSmokeTime = MHelpers.Seconds;
			BigSmoke obj = new BigSmoke(base.MyWorld, base.Location + base.Rotation.GetUp() * -0.58f + base.Rotation.GetDir() * (3f - 6f * (float)MHelpers.random.NextDouble()), 6f, 0.4f, 80f)
			{
				Velocity = SmokeUpVelocity
			};
		}
		base.Tick();
		if (base.MyWorld.IsServer)
		{
			// The server feeds the driver seat's inputs to UpdateInput and hands the eased
			// steering back to the seat for clients to draw.
			UpdateInput(((DriverSeat)Seats[0]).m_Server_SeatInputs.WalkForward, ((DriverSeat)Seats[0]).m_Server_SeatInputs.WalkBackward, ((DriverSeat)Seats[0]).m_Server_SeatInputs.TurnLeft, ((DriverSeat)Seats[0]).m_Server_SeatInputs.TurnRight, ((DriverSeat)Seats[0]).m_Server_SeatInputs.Brake, ((DriverSeat)Seats[0]).turretRotation, ((DriverSeat)Seats[0]).Occupied(), ((DriverSeat)Seats[0]).Server_UsesKeyboardControl());
			((DriverSeat)Seats[0]).clientWheelYaw = m_BuggycurRotYaw;
		}
		TruckSoundEmitter.Update3DParameters(base.Location, MHelpers.NullVector, 1500f);
		UpdateWheels();
		UpdateSounds();
		// The client proxy body follows the replicated pose, offset the same way as the server
		// body.
		if (truckRigidBodyFx != null)
		{
			truckRigidBodyFx.Transformation = new MMatrix(base.Rotation, base.Location + base.Rotation * LocationOffset);
		}
		base.MyModel.SetTransform(base.Rotation, base.Location);
		// Runs after UpdateWheels, so each wheel uses this Tick's steering, spin and target
		// heights.
		for (int j = 0; j < 4; j++)
		{
			WheelModelFrames[j].CombinedTransformationMatrix = GetWheelTransform(j);
		}
		// From here on GetWheelTransform eases wheel heights instead of snapping them.
		firstFrameCalculated = true;
		MMatrix turnAround = new MMatrix();
		turnAround.RotateY(180f);
		// The seat frame is turned 180 degrees about Y on top of the gunner's turret transform.
		TurretSeatFrame.CombinedTransformationMatrix = turnAround * turretGunnerSeat.GetTurretFrameTransformation();
		TurretSeatFrame.UpdateChildrenMatrices();
		float rotX = 0f;
		float rotY = 0f;
		float rotZ = 0f;
		// The gun and rocket bases keep their yaw and roll and take the negated gun pitch,
		// converted from degrees to radians.
		TurretBaseFrame.TransformationMatrix.GetRotations(ref rotX, ref rotY, ref rotZ);
		rotX = -turretGunnerSeat.GetMachineGunPitchRotation();
		rotX = MHelpers.Deg2Rad(rotX);
		TurretBaseFrame.TransformationMatrix.SetRotations(rotX, rotY, rotZ);
		TurretBaseFrame.UpdateChildrenMatrices();
		RocketBaseFrame.TransformationMatrix.GetRotations(ref rotX, ref rotY, ref rotZ);
		rotX = -turretGunnerSeat.GetMachineGunPitchRotation();
		rotX = MHelpers.Deg2Rad(rotX);
		RocketBaseFrame.TransformationMatrix.SetRotations(rotX, rotY, rotZ);
		RocketBaseFrame.UpdateChildrenMatrices();
		TurretBarrelFrame.TransformationMatrix.SetRotations(0f, 0f, BarrelRotation);
	}

	/// <summary>
	/// Returns the server's simulated body or the client's kinematic proxy; either may be null
	/// before the first Tick.
	/// </summary>
	public override MNxActor GetNxActor()
	{
		if (base.MyWorld.IsServer)
		{
			return truckRigidBody;
		}
		return truckRigidBodyFx;
	}

	/// <summary>
	/// Forwards body contacts to Touched unless the actor has already left its world.
	/// </summary>
	public override void RigidBodyContact(MCollisionInfo info)
	{
		if (base.MyWorld == null)
		{
			return;
		}
		Touched(info.touched, info);
	}

	/// <summary>
	/// Tears down the truck. When the server body exists and the world is not unloading, it spawns
	/// explosions and debris from the body's last state. It then destroys both physics bodies and
	/// this truck's cloned sounds.
	/// </summary>
	protected override void DisposeResources()
	{
		if (base.MyWorld != null)
		{
			if (truckRigidBody != null)
			{
				// Debris inherits 77% of the truck's linear velocity, and the hull also gets
				// angular momentum of 14 times the angular velocity.
				MVector localVelocity = new MVector(truckRigidBody.LinearVelocity) * 0.77f;
				MVector localVelocity2 = new MVector(truckRigidBody.AngularVelocity);
				// During world unload, no explosions or debris are made, only cleanup.
				if (!base.MyWorld.IsUnloading)
				{
					if (base.MyWorld.IsServer)
					{
						// The explosions are credited to the held actor; Server_Die records the
						// attacker with SetHeldActor before this runs.
						MNetworkActor mNetworkActor = MNetworkActor.FindFromID((ushort)m_LastHeldActorID);
						// One explosion is 3 behind Location and one is 1 ahead.
						new Explosion(base.MyWorld, base.Location + base.Rotation.GetDir() * -3f, mNetworkActor);
						new Explosion(base.MyWorld, base.Location + base.Rotation.GetDir(), mNetworkActor);
					}
					else
					{
						Explosion explosion = new Explosion(base.MyWorld, base.Location + base.Rotation.GetDir() * -3f, null);
						new Explosion(base.MyWorld, base.Location + base.Rotation.GetDir(), null);
					}
					// Each piece is given its pose and velocity and then ticked once at once, so
					// it starts in place instead of waiting for the next frame.
					DestroyedTruckHull destroyedTruckHull = new DestroyedTruckHull(base.MyWorld);
					destroyedTruckHull.rigidBody.Location = truckRigidBody.Position;
					destroyedTruckHull.rigidBody.Rotation = truckRigidBody.Orientation;
					destroyedTruckHull.rigidBody.Velocity = localVelocity;
					destroyedTruckHull.rigidBody.rigidBody.AngularMomentum = localVelocity2 * 14f;
					((MActor)destroyedTruckHull).Tick();
					// Wheel transforms are computed again here to place the wheel, damper and
					// headlight debris. Each call also moves the eased wheel height one step.
					for (int i = 0; i < 4; i++)
					{
						WheelTransforms[i] = GetWheelTransform(i);
					}
					DestroyedTruckWheelFront destroyedTruckWheelFront = new DestroyedTruckWheelFront(base.MyWorld);
					destroyedTruckWheelFront.rigidBody.Location = WheelTransforms[0].m3;
					destroyedTruckWheelFront.rigidBody.Rotation = WheelTransforms[0].GetRotationMatrix();
					destroyedTruckWheelFront.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckWheelFront).Tick();
					DestroyedTruckDamper destroyedTruckDamper = new DestroyedTruckDamper(base.MyWorld);
					destroyedTruckDamper.rigidBody.Location = WheelTransforms[0].m3;
					destroyedTruckDamper.rigidBody.Rotation = WheelTransforms[0].GetRotationMatrix();
					destroyedTruckDamper.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckDamper).Tick();
					destroyedTruckWheelFront = new DestroyedTruckWheelFront(base.MyWorld);
					destroyedTruckWheelFront.rigidBody.Location = WheelTransforms[1].m3;
					destroyedTruckWheelFront.rigidBody.Rotation = WheelTransforms[1].GetRotationMatrix();
					destroyedTruckWheelFront.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckWheelFront).Tick();
					destroyedTruckDamper = new DestroyedTruckDamper(base.MyWorld);
					destroyedTruckDamper.rigidBody.Location = WheelTransforms[1].m3;
					destroyedTruckDamper.rigidBody.Rotation = WheelTransforms[1].GetRotationMatrix();
					destroyedTruckDamper.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckDamper).Tick();
					DestroyedTruckWheelRear destroyedTruckWheelRear = new DestroyedTruckWheelRear(base.MyWorld);
					destroyedTruckWheelRear.rigidBody.Location = WheelTransforms[2].m3;
					destroyedTruckWheelRear.rigidBody.Rotation = WheelTransforms[2].GetRotationMatrix();
					destroyedTruckWheelRear.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckWheelRear).Tick();
					destroyedTruckDamper = new DestroyedTruckDamper(base.MyWorld);
					destroyedTruckDamper.rigidBody.Location = WheelTransforms[2].m3;
					destroyedTruckDamper.rigidBody.Rotation = WheelTransforms[2].GetRotationMatrix();
					destroyedTruckDamper.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckDamper).Tick();
					destroyedTruckWheelRear = new DestroyedTruckWheelRear(base.MyWorld);
					destroyedTruckWheelRear.rigidBody.Location = WheelTransforms[3].m3;
					destroyedTruckWheelRear.rigidBody.Rotation = WheelTransforms[3].GetRotationMatrix();
					destroyedTruckWheelRear.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckWheelRear).Tick();
					destroyedTruckDamper = new DestroyedTruckDamper(base.MyWorld);
					destroyedTruckDamper.rigidBody.Location = WheelTransforms[3].m3;
					destroyedTruckDamper.rigidBody.Rotation = WheelTransforms[3].GetRotationMatrix();
					destroyedTruckDamper.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckDamper).Tick();
					DestroyedTruckBigFrontLight destroyedTruckBigFrontLight = new DestroyedTruckBigFrontLight(base.MyWorld);
					destroyedTruckBigFrontLight.rigidBody.Location = WheelTransforms[0].m3 + base.Rotation * MHelpers.VectorForward * 0.5f;
					destroyedTruckBigFrontLight.rigidBody.Rotation = base.Rotation;
					destroyedTruckBigFrontLight.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckBigFrontLight).Tick();
					destroyedTruckBigFrontLight = new DestroyedTruckBigFrontLight(base.MyWorld);
					destroyedTruckBigFrontLight.rigidBody.Location = WheelTransforms[1].m3 + base.Rotation * MHelpers.VectorForward * 0.5f;
					destroyedTruckBigFrontLight.rigidBody.Rotation = base.Rotation;
					destroyedTruckBigFrontLight.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckBigFrontLight).Tick();
					DestroyedTruckGunChair destroyedTruckGunChair = new DestroyedTruckGunChair(base.MyWorld);
					destroyedTruckGunChair.rigidBody.Location = TurretSeatFrame.CombinedTransformationMatrix.m3;
					destroyedTruckGunChair.rigidBody.Rotation = TurretSeatFrame.CombinedTransformationMatrix.GetRotationMatrix();
					destroyedTruckGunChair.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckGunChair).Tick();
					DestroyedTruckMachineGun destroyedTruckMachineGun = new DestroyedTruckMachineGun(base.MyWorld);
					destroyedTruckMachineGun.rigidBody.Location = TurretBarrelFrame.CombinedTransformationMatrix.m3;
					destroyedTruckMachineGun.rigidBody.Rotation = TurretBarrelFrame.CombinedTransformationMatrix.GetRotationMatrix();
					destroyedTruckMachineGun.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckMachineGun).Tick();
					DestroyedTruckTurretMount destroyedTruckTurretMount = new DestroyedTruckTurretMount(base.MyWorld);
					destroyedTruckTurretMount.rigidBody.Location = TurretBaseFrame.CombinedTransformationMatrix.m3;
					destroyedTruckTurretMount.rigidBody.Rotation = TurretBaseFrame.CombinedTransformationMatrix.GetRotationMatrix();
					destroyedTruckTurretMount.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckTurretMount).Tick();
					DestroyedTruckRocketMount destroyedTruckRocketMount = new DestroyedTruckRocketMount(base.MyWorld);
					// The two rocket mounts sit 0.6 to either side of the turret base along its
					// right axis.
					destroyedTruckRocketMount.rigidBody.Location = TurretBaseFrame.CombinedTransformationMatrix.m3 + TurretBaseFrame.CombinedTransformationMatrix.GetRight() * 0.6f;
					destroyedTruckRocketMount.rigidBody.Rotation = TurretBaseFrame.CombinedTransformationMatrix.GetRotationMatrix();
					destroyedTruckRocketMount.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckRocketMount).Tick();
					destroyedTruckRocketMount = new DestroyedTruckRocketMount(base.MyWorld);
					destroyedTruckRocketMount.rigidBody.Location = TurretBaseFrame.CombinedTransformationMatrix.m3 - TurretBaseFrame.CombinedTransformationMatrix.GetRight() * 0.6f;
					destroyedTruckRocketMount.rigidBody.Rotation = TurretBaseFrame.CombinedTransformationMatrix.GetRotationMatrix();
					destroyedTruckRocketMount.rigidBody.Velocity = localVelocity;
					((MActor)destroyedTruckRocketMount).Tick();
				}
				// The body is destroyed even during unload, so it does not outlive the actor.
				MNxPhysics.DestroyNxActor(truckRigidBody);
				truckRigidBody = null;
			}
			else if (!base.MyWorld.IsUnloading)
			{
				// Without a server body (on clients, or before the first server Tick), only the
				// two explosions are made, with no attacker.
				Explosion explosion2 = new Explosion(base.MyWorld, base.Location + base.Rotation.GetDir() * -3f, null);
				new Explosion(base.MyWorld, base.Location + base.Rotation.GetDir(), null);
			}
		}
		if (truckRigidBodyFx != null)
		{
			MNxPhysics.DestroyNxActor(truckRigidBodyFx);
			truckRigidBodyFx = null;
		}
		// Only the per-instance clones are disposed; the shared static templates stay loaded for
		// other trucks.
		SndHonkSound.Dispose();
		SndEngineLoopSound.Dispose();
		SndTireSquealLoopSound.Dispose();
		MSound[] sndShootRocketSounds = SndShootRocketSounds;
		for (int j = 0; j < sndShootRocketSounds.Length; j++)
		{
			sndShootRocketSounds[j].Dispose();
		}
		MSound[] sndTireSquealSounds = SndTireSquealSounds;
		for (int j = 0; j < sndTireSquealSounds.Length; j++)
		{
			sndTireSquealSounds[j].Dispose();
		}
		MSound[] sndTireOnDirtSounds = SndTireOnDirtSounds;
		for (int j = 0; j < sndTireOnDirtSounds.Length; j++)
		{
			sndTireOnDirtSounds[j].Dispose();
		}
		base.DisposeResources();
	}

	/// <summary>
	/// Returns the flag set by the last UpdatePhysics; it is false until a pass gets past that
	/// method's early return.
	/// </summary>
	public bool isFlipped()
	{
		return m_flipped;
	}

	/// <summary>
	/// An upright truck activates normally. A flipped one is pushed back over instead, but only
	/// when the activation point is within 3.5 of the activator.
	/// </summary>
	public override void Server_Activate(MActor activator, MVector activationPoint)
	{
		if (!isFlipped())
		{
			base.Server_Activate(activator, activationPoint);
		}
		else if ((activator.Location - activationPoint).Length() < 3.5f)
		{
			Flip(activator.Location);
		}
	}

	/// <summary>
	/// Applies an upward impulse at the activator's position, at most once every 1.5 s and only
	/// while flipped. The base force is halved on dedicated servers and raised by 1.3 when the
	/// truck is nearly upside down (up.y below −0.8). With the default 800 on a listen host that is
	/// 800, or 1040.
	/// </summary>
	public void Flip(MVector ActorPosition)
	{
		if (isFlipped() && MHelpers.Seconds - m_LastFlipTime > 1.5f)
		{
			m_LastFlipTime = MHelpers.Seconds;
			float flipForce = ForceToFlip;
			if (MHelpers.IsDedicated())
			{
				flipForce /= 2f;
			}
			MVector impulse = new MVector(0f, flipForce, 0f);
			if (base.Rotation.GetUp().y < -0.8f)
			{
				truckRigidBody.AddForceAtPos(impulse * 1.3f, ActorPosition, MNxForceMode.NX_FM_IMPULSE);
				return;
			}
			truckRigidBody.AddForceAtPos(impulse, ActorPosition, MNxForceMode.NX_FM_IMPULSE);
		}
	}

	/// <summary>
	/// LifeTime 0 ends the actor. A network attacker is stored as the held actor, which
	/// DisposeResources reads to credit the explosions.
	/// </summary>
	protected override void Server_Die(MActor Attacker, DamageType damageType)
	{
		base.LifeTime = 0f;
		if (Attacker is MNetworkActor)
		{
			SetHeldActor(((MNetworkActor)Attacker).objectID);
		}
		base.Server_Die(Attacker, damageType);
	}

	/// <summary>
	/// Scales incoming damage before the base class applies it. Explosives do ten times the damage
	/// with 2.25 times the push, so 50 becomes 500 and about seven hits destroy a full truck;
	/// bullets do double damage with 0.18 of the push.
	/// </summary>
	public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
	{
		if (base.MyWorld.IsServer && Health > 0)
		{
			if (damageType == DamageType.EXPLOSIVE)
			{
				DamageAmount *= 10;
				momentumImpact *= 2.25f;
			}
			if (damageType == DamageType.BULLET)
			{
				momentumImpact *= 0.18f;
				DamageAmount *= 2;
			}
			base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);
			// The extra impulse is 16 times the scaled momentum, applied at the impact point.
			// Vehicle hits and bullets add no impulse.
			if (momentumImpact != null && impactPoint != null && damageType != DamageType.HIT_BY_VEHICLE && damageType != DamageType.BULLET)
			{
				truckRigidBody.AddForceAtPos(momentumImpact * 16f, impactPoint, MNxForceMode.NX_FM_IMPULSE);
			}
		}
	}

	public override string ToString()
	{
		return "DeathStalker";
	}

	/// <summary>
	/// Handles the truck's own tick messages and passes every other id to the base class.
	/// </summary>
	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch (message)
		{
		case MSGID_TRUCK_TIRESQUEAL:
			TireSqueal();
			break;
		case MSGID_TRUCK_WHEEL_OFFSETS:
			Client_ReadWheelOffsets(packetBuffer);
			break;
		case MSGID_TRUCK_TIRESQUEAL_LOOPON:
			TireSquealLoop = true;
			break;
		case MSGID_TRUCK_TIRESQUEAL_LOOPOFF:
			TireSquealLoop = false;
			break;
		case MSGID_TRUCK_TIREGRAVEL_LOOPON:
			TireGravelLoop = true;
			break;
		case MSGID_TRUCK_TIREGRAVEL_LOOPOFF:
			TireGravelLoop = false;
			break;
		default:
			base.Client_HandleTickMessage(message, packetBuffer);
			break;
		}
	}

	/// <summary>
	/// The spawn packet may carry wheel heights written by Server_MakeOnJoinSynchMessages, so a
	/// joining client starts with the correct suspension.
	/// </summary>
	public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		if (message == MSGID_TRUCK_WHEEL_OFFSETS)
		{
			Client_ReadWheelOffsets(packetBuffer);
		}
		else
		{
			base.Client_HandleSpawnMessage(message, packetBuffer);
		}
	}

	/// <summary>
	/// Sends seat messages, then velocity and location. An occupied truck sends both every tick; an
	/// empty one sends each only when it has moved past the redundancy threshold since the last
	/// send. Wheel heights ride along with each location update.
	/// </summary>
	public override void Server_MakeTickMessages(MNetworkActorPackets packet)
	{
		Seat[] seats = Seats.ToArray();
		foreach (Seat seat in seats)
		{
			seat.Server_MakeTickMessages(packet);
		}
		// With passengers the last-sent values are not updated, so once the truck empties the
		// thresholds compare against an older baseline.
		bool sendVelocity = HasAnyPassengers();
		if (!sendVelocity && base.Velocity != packet.m_LastSentVelocity && (base.Velocity - packet.m_LastSentVelocity).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_VELOCITY_THRESHOLD)
		{
			packet.m_LastSentVelocity = base.Velocity;
			sendVelocity = true;
		}
		bool sendLocation = HasAnyPassengers();
		if (!sendLocation && base.Location != packet.m_LastSentLocation && (base.Location - packet.m_LastSentLocation).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_LOCATION_THRESHOLD)
		{
			packet.m_LastSentLocation = base.Location;
			sendLocation = true;
		}
		if (sendVelocity)
		{
			WriteVelocity(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
		}
		if (sendLocation)
		{
			WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
			Server_WriteWheelOffsets(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
		}
	}

	public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
	{
		MNetworkActorPackets mNetworkActorPackets = base.Server_MakeOnJoinSynchMessages(client);
		Server_WriteWheelOffsets(mNetworkActorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN));
		return mNetworkActorPackets;
	}

	/// <summary>
	/// Writes the header and four wheel heights in wheel-index order; Client_ReadWheelOffsets reads
	/// them in the same order.
	/// </summary>
	private void Server_WriteWheelOffsets(MMessagePacket packet)
	{
		// With no body nothing is written, not even the header, so a client is never left waiting
		// for floats that were not sent.
		if (truckRigidBody == null)
		{
			return;
		}
		WriteMessageType(packet, 91);
		for (int i = 0; i < 4; i++)
		{
			WriteFloat(packet, m_NewTireOffsets[i].y);
		}
	}

	/// <summary>
	/// Stores the heights as targets only; UpdateWheels copies them into m_NewTireOffsets, and
	/// GetWheelTransform eases the drawn wheels toward them.
	/// </summary>
	private void Client_ReadWheelOffsets(MReadPacketBuffer packetBuffer)
	{
		for (int i = 0; i < 4; i++)
		{
			InterpWheelsTotalStep[i] = ReadFloat(packetBuffer);
		}
	}

	/// <summary>
	/// On the server it plays at most once every 0.75 s and only with a driver aboard, and it
	/// broadcasts the squeal message; clients play whenever that message arrives. The sound is one
	/// of three, chosen at random, at volume 0.6.
	/// </summary>
	protected internal void TireSqueal()
	{
		if (base.MyWorld.IsServer)
		{
			if (MHelpers.Seconds - LastTireSquealTime < 0.75f || !((DriverSeat)Seats[0]).Occupied())
			{
				return;
			}
			LastTireSquealTime = MHelpers.Seconds;
			WriteMessageType(MSGID_TRUCK_TIRESQUEAL);
		}
		SndTireSquealSounds[MHelpers.random.Next(3)].Play(EngineSoundEmitter, MSoundFlags.NONE, 0.6f);
	}

	public void PlayPassengerBoardSound()
	{
		StaticPassengerBoardSound.Play(TruckSoundEmitter);
	}

	public void PlayPassengerUnboardSound()
	{
		StaticPassengerUnboardSound.Play(TruckSoundEmitter);
	}

	public void PlayGunnerBoardSound()
	{
		StaticGunnerBoardSound.Play(TruckSoundEmitter);
	}

	public void PlayGunnerUnboardSound()
	{
		StaticGunnerUnboardSound.Play(TruckSoundEmitter);
	}

	public void PlayEngineStartSound()
	{
		SndEngineStartSound.Play(TruckSoundEmitter);
	}

	public void PlayEngineStopSound()
	{
		StaticEngineEndSound.Play(TruckSoundEmitter);
	}

	/// <summary>
	/// Client-side engine audio. It stops everything when the driver leaves, crossfades from the
	/// start sound into the looping idle, and retunes the engine pitch to the truck's speed.
	/// </summary>
	private void UpdateSounds()
	{
		if (MHelpers.IsDedicated())
		{
			return;
		}
		if (!((DriverSeat)Seats[0]).Occupied())
		{
			EngineSoundState = 0;
			SndEngineLoopSound.Stop();
			UnHonk();
		}
		else if (EngineSoundState == 0)
		{
			// The loop starts once 70500 or fewer units of the start sound remain, and only if the
			// loop is not already playing; it starts silent so that it can fade in.
			if (!bPlayLoop && SndEngineStartSound.GetSize() - SndEngineStartSound.GetCurrentPos() <= 70500 && !SndEngineLoopSound.IsPlaying())
			{
				fFadeOutVolume = 1f;
				fFadeInVolume = 0f;
				fElapsedFadeTime = MHelpers.Seconds;
				bPlayLoop = true;
				SndEngineLoopSound.Reset();
				SndEngineLoopSound.Play(EngineSoundEmitter, MSoundFlags.LOOPING, 0f);
			}
			if (bPlayLoop && fFadeInVolume <= 1f)
			{
				// The crossfade runs 25 per second: 0.02 s after the loop starts, the start sound
				// is at 0.5 and the loop is at 0.5, and the swap is complete after 0.04 s.
				float fade = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
				fFadeOutVolume = 1f - fade;
				fFadeInVolume = fade;
				if (fFadeInVolume > 1f)
				{
					fFadeInVolume = 1f;
				}
				if (fFadeOutVolume < 0f)
				{
					fFadeOutVolume = 0f;
				}
				SndEngineStartSound.SetVolume(fFadeOutVolume);
				SndEngineLoopSound.SetVolume(fFadeInVolume);
			}
			else if (bPlayLoop)
			{
				EngineSoundState = 1;
			}
		}
		if (MHelpers.Seconds - fSoundFrequencyTime > fSoundFrequencyDelay)
		{
			// Pitch is 44100 plus 1000 per unit of speed, rounded to the nearest whole unit: a
			// speed of 12.4 gives 56100. The end sound is retuned as well, so it matches when
			// played.
			long engineFrequency = 44100 + Convert.ToInt64(base.Velocity.Length()) * 1000;
			SndEngineLoopSound.SetFrequency(engineFrequency);
			SndEngineStartSound.SetFrequency(engineFrequency);
			StaticEngineEndSound.SetFrequency(engineFrequency);
			fSoundFrequencyTime = MHelpers.Seconds;
		}
	}

	/// <summary>
	/// Picks one of the ten bar frames by truncating health percent × 9: 0.55 gives 4.95, so frame
	/// 4, and full health gives frame 9. A percent below 0 or above 1 skips the vehicle panel.
	/// </summary>
	public override void RenderHUD(Pawn passenger)
	{
		int barIndex = (int)(GetHealthPercent() * (float)(HUD_VehicleBar.Length - 1));
		if (barIndex >= 0 && barIndex < HUD_VehicleBar.Length)
		{
			MTexture texture = HUD_VehicleBar[barIndex];
			MCanvas.Box(GameFonts.HUD_Color1, HUD_StartX - 8, HUD_StartY - 2, 230, 141, texture, MBlendMode.SRC_ALPHA, MBlendMode.INVSRC_ALPHA);
			texture = HUD_VehicleBarOutline[barIndex];
			MCanvas.Box(GameFonts.OutlineColor, HUD_StartX - 8, HUD_StartY - 2, 230, 141, texture, MBlendMode.SRC_ALPHA, MBlendMode.INVSRC_ALPHA);
			MCanvas.Box(MHelpers.FullBrightColor, HUD_StartX - 12, HUD_StartY - 3, 148, 16, HUD_BuggyName, MBlendMode.SRC_ALPHA, MBlendMode.INVSRC_ALPHA);
		}
		base.RenderHUD(passenger);
	}

	/// <summary>
	/// Starts the looping honk once and ignores repeat calls while it plays. The server also
	/// broadcasts the honk.
	/// </summary>
	protected internal override void Honk()
	{
		if (!bIsHonking)
		{
			bIsHonking = true;
			SndHonkSound.Play(EngineSoundEmitter, MSoundFlags.LOOPING);
			if (base.MyWorld.IsServer)
			{
				WriteMessageType(MSGID_VEHICLE_HONK);
			}
		}
	}

	/// <summary>
	/// Stops the honk only if it is playing. The server broadcasts the stop, and UpdateSounds calls
	/// this when the driver seat empties.
	/// </summary>
	protected internal override void UnHonk()
	{
		if (bIsHonking)
		{
			bIsHonking = false;
			SndHonkSound.Stop();
			if (base.MyWorld.IsServer)
			{
				WriteMessageType(MSGID_VEHICLE_UNHONK);
			}
		}
	}

	/// <summary>
	/// The server reports its own physics result; clients report the last flag the server sent.
	/// </summary>
	private bool IsSliding()
	{
		if (base.MyWorld.IsServer)
		{
			return m_ServerSliding;
		}
		return TireSquealLoop;
	}

	private bool IsSpinOut()
	{
		if (base.MyWorld.IsServer)
		{
			return m_ServerSpinningOut;
		}
		return TireGravelLoop;
	}

	/// <summary>
	/// Server-only collision response. An occupied truck plays an impact and rams Destroyable
	/// actors for damage credited to the driver. An empty moving truck crushes Destroyable actors
	/// for damage credited to whoever last held it.
	/// </summary>
	public override void Touched(MActor other, MCollisionInfo info)
	{
		if (!base.MyWorld.IsServer)
		{
			return;
		}
		if (HasAnyPassengers())
		{
			PlayImpactSound();
			if (other != null && other is Destroyable)
			{
				// No ram damage for 3 s after a flip, so righting the truck next to someone does
				// not hurt them.
				if (MHelpers.Seconds - m_LastFlipTime < 3f)
				{
					return;
				}
				// Ram damage needs speed above 4 and either a new target or 2 s since the same one
				// was hit. At 10 it deals 180, with a push of 5.7 times the velocity.
				if (base.Velocity.Length() > 4f && (lastTouchedActor != other || MHelpers.Seconds - lastTouchedTime > 2f))
				{
					lastTouchedActor = other;
					lastTouchedTime = MHelpers.Seconds;
					((Destroyable)other).Server_TakeDamage(DamageType.HIT_BY_VEHICLE, (int)(base.Velocity.Length() * 18f), Seats[0].Passenger, base.Location, base.Velocity * 5.7f, 300f);
				}
				// An occupied truck that hits a Destroyable returns here even when no damage was
				// dealt, so the crush path below applies only to empty trucks.
				return;
			}
		}
		// Crush damage is speed × 3 × the actor's mass.
		if (other is Destroyable && base.Velocity.Length() > 4f)
		{
			MNetworkActor attackerNetActor = MNetworkActor.FindFromID((ushort)m_LastHeldActorID);
			// The last holder is credited only within 4 s of holding; after that the damage has no
			// attacker.
			if (MHelpers.Seconds - m_LastHeldTime > 4f)
			{
				attackerNetActor = null;
			}
			((Destroyable)other).Server_TakeDamage(DamageType.CRUSHED_BY_OBJECT, (int)(base.Velocity.Length() * 3f * base.mass), attackerNetActor, base.Location, base.Velocity * 2f, 300f);
		}
	}

	/// <summary>
	/// On the server it filters impacts and then broadcasts a touched message; on both sides it
	/// plays the vehicle impact effect with a random volume between 0.6 and 1.0.
	/// </summary>
	protected override void PlayImpactSound()
	{
		if (base.MyWorld.IsServer)
		{
			// Impacts are ignored for 20 s after a world loads, so settling on spawn makes no
			// noise.
			if (truckRigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20f)
			{
				return;
			}
			float linearSpeed = truckRigidBody.LinearVelocity.Length();
			float angularSpeed = truckRigidBody.AngularVelocity.Length();
			// Nearly still bodies (linear speed below 0.475 and angular speed below 0.25) make no
			// sound.
			if (!(linearSpeed < 0.475f) || !(angularSpeed < 0.25f))
			{
				// Collisions count as linear when linear speed is more than twice angular speed.
				// Back-to-back linear hits wait 1.15 s, while rotational hits wait only 0.35 s.
				if (linearSpeed > angularSpeed * 2f)
				{
					if (Server_LastCollisionWasLinear && MHelpers.Seconds - Server_LastImpactSoundTime < 1.15f)
					{
						return;
					}
					Server_LastCollisionWasLinear = true;
				}
				else
				{
					Server_LastCollisionWasLinear = false;
					if (MHelpers.Seconds - Server_LastImpactSoundTime < 0.35f)
					{
						return;
					}
				}
				Server_LastImpactSoundTime = MHelpers.Seconds;
				WriteMessageType(MSGID_VEHICLE_TOUCHED);
			}
		}
		MaterialHelper.Instance.DoImpactFX(base.MyWorld, MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE, null, base.Location - impactLocOffset, MHelpers.VectorUp, 15.2f, 0.6f + (float)MHelpers.random.NextDouble() * 0.4f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
	}
}

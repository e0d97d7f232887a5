/*
 * Flies a two-seat gunship. The server instance pushes a gravity-free rigid body with forces taken
 * from the driver seat's inputs, and each client instance copies the result onto a kinematic body
 * using replicated state. Each frame Tick builds or refreshes the physics body, fires rocket
 * salvos, advances the occupancy timer and landing-gear animation, then calls UpdatePhysics for
 * forces and UpdateSounds for the engine audio state machine. OnRender and HDRRender turn shared
 * fields such as ThrusterStrength, the strafe light levels and the window angles into flames,
 * lights and glows. Server changes reach clients through the message IDs declared first and are
 * applied in Client_HandleTickMessage. When the vehicle is disposed, it spawns explosions plus the
 * nested hull and piece debris types.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using ScriptingSystem;

 

namespace CellFactor
{
/// <summary>
/// Seats[0] is always cast to HelicopterDriverSeat and Seats[1] to HelicopterTurretGunnerSeat, so
/// every method here expects the seats to be in that order.
/// </summary>
[Browsable(true)]
    public class CFHelicopter : Vehicle
    {
        //-------------------------
        // Message IDs

        protected internal const byte MSGID_SEND_HELI_THRUSTERS = 90;
        protected internal const byte MSGID_SEND_STRAFE_MODE = 91;
        protected internal const byte MSGID_SEND_WHICHROCKET = 92;
        protected internal const byte MSGID_SEND_STABILIZEACTIVE = 93;
        protected internal const byte MSGID_CL_BOARDPAWN = 94;
        // Body
        //-----------------------------------------------------------------
        public static string ClassName = "CFHelicopter";
        //-----------------------------------------------------------------
        private static bool HasCached = false;
        /// <summary>
        /// Do not use, use Precache()
        /// </summary>
        private static bool initStatics = false;

        /// <summary>
        /// These assets are registered with MPrecacher under ClassName when the type initializes,
        /// and all instances share them. Precache then finishes loading and reads the animations
        /// from StaticBaseModel.
        /// </summary>
        private static MModel StaticBaseModel = MPrecacher.PrecacheModel(ClassName, "DuskHawker.reb", false);
        private static MModel StaticConvexHullModel = MPrecacher.PrecacheModel(ClassName, "DuskHawkerConvexHullSimple.reb", true);
        public static MMaterial StaticSeatTexture = MPrecacher.PrecacheMaterial(ClassName, "SeatIndicator.xml");
        public static MMaterial StaticGlowTexture = MPrecacher.PrecacheMaterial(ClassName, "Corona.xml");
        public MVector TirePositionFrontRight = new MVector(1f, -1.4f, 1f);
        public MVector TirePositionFrontLeft = new MVector(-1f, -1.4f, 1f);
        public MVector TirePositionBackRight = new MVector(1f, -1.4f, -1f);
        public MVector TirePositionBackLeft = new MVector(-1f, -1.4f, -1f);
        private MMatrix RotationCenter = new MMatrix();
        private MMatrix TireDirection = new MMatrix();
        private MMatrix TireSpin = new MMatrix();
        /// <summary>
        /// Animation handles that Precache fills from StaticBaseModel. They stay at the int default
        /// of 0 until Precache runs, which is why the constructor calls Precache before anything
        /// else.
        /// </summary>
        public static int StaticAnimWindowOpen;
        public static int StaticAnimWindowClose;
        public static int StaticAnimLandingGearUp;
        public static int StaticAnimLandingGearDown;
        public static int StaticAnimLandingExitVehicle;
        public static int StaticAnimStaticVehicle;
        /// <summary>
        /// Created on the first Tick from StaticExhaustEffect, not in the constructor. OnRender
        /// places them at the four turbine frames, and DisposeResources stops their particles and
        /// gives them 2 seconds to fade.
        /// </summary>
        private Effect_ShadedParticles RightExhaust1;
        private Effect_ShadedParticles RightExhaust2;
        private Effect_ShadedParticles LeftExhaust1;
        private Effect_ShadedParticles LeftExhaust2;
        /// <summary>
        /// Four lights with LifeTime -1 so they persist. They start hidden, OnRender shows, moves
        /// and dims them every frame, and DisposeResources ends them by setting LifeTime to 0.
        /// </summary>
        private MLight LightThrusterBack1;
        private MLight LightThrusterBack2;
        private MLight LightStrafeLeft;
        private MLight LightStrafeRight;
        //-----------------------------------------------------------------
        // Sound
        //-----------------------------------------------------------------
        private static MSound StaticEngineStartSound = MPrecacher.PrecacheSound(ClassName, "Duskhawker_enginestart.wav", false);
        private static MSound StaticEngineEndSound = MPrecacher.PrecacheSound(ClassName, "Duskhawker_enginestop.wav", false);
        private static MSound StaticEngineLoopSound = MPrecacher.PrecacheSound(ClassName, "Duskhawker_engineidle.wav", false);
        private static MSound StaticDoorSound = MPrecacher.PrecacheSound(ClassName, "Duskhawker_door.wav", false);
        /// <summary>
        /// Each rocket salvo plays one of these, picked at random. nNumShootRocketSounds holds the
        /// array length used as the bound for MHelpers.random.Next.
        /// </summary>
        private static MSound[] StaticShootRocketSounds = {MPrecacher.PrecacheSound(ClassName, "Duskhawker_rocketshoot1.wav", false),
                                                           MPrecacher.PrecacheSound(ClassName, "Duskhawker_rocketshoot2.wav", false),};

        //-----------------------------------------------------------------
        // FX
        //-----------------------------------------------------------------
        private static int StaticExhaustEffect = MPrecacher.PrecacheActorPointer(ClassName, "CFHelicopter_ExhaustSmoke.xml");
        /// <summary>
        /// Crosshair textures, kept public and static so other classes can draw them. No method in
        /// this class reads them.
        /// </summary>
        public static MTexture CrosshairMGun = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun.dds");
        public static MTexture[] CrosshairMGunB = {MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_01.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_02.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_03.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_04.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_05.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_06.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_07.dds"),
                                                   MPrecacher.PrecacheTexture(ClassName, "hud_crosshairMGun_08.dds")};
        public static MTexture CrosshairLeft = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairLeft.dds");
        public static MTexture CrosshairRight = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairRight.dds");
        public static MTexture CrosshairPieceLeft = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairPieceLeft.dds");
        public static MTexture CrosshairPieceRight = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairPieceRight.dds");

        /// <summary>
        /// Templates for the two strafe-thruster loops. The constructor clones them into the
        /// per-instance Thrusters array, and UpdateSounds starts and stops those copies.
        /// </summary>
        private static MSound[] StaticThrusters = {MPrecacher.PrecacheSound(ClassName, "Duskhawker_thruster1.wav", false),
                                                     MPrecacher.PrecacheSound(ClassName, "Duskhawker_thruster2.wav", false)};

        /// <summary>
        /// initStatics makes the body run only once per process. It finishes MPrecacher's load,
        /// resets the shared model transform, creates the physics material whose ID goes into
        /// MatID, and loads the six animations into the static handles. Every constructor calls
        /// this, so later calls do nothing.
        /// </summary>
        public static void Precache()
        {
            if (!initStatics)
            {
                // MPrecacher receives the current HasCached value and its result is stored back,
                // so later calls can tell the class is already cached.
                HasCached = MPrecacher.Precache(ClassName, HasCached);
                StaticBaseModel.SetTransform(MHelpers.IdentityMatrix);
                MatID = MNxPhysics.CreateMaterial(0.9999f, 0.31f);
                initStatics = true;
                StaticAnimLandingGearUp = StaticBaseModel.LoadAnimation("duskhawker_wheelsretracting.X", false);
                StaticAnimLandingGearDown = StaticBaseModel.LoadAnimation("duskhawker_wheelsexpanding.X", false);
                StaticAnimWindowOpen = StaticBaseModel.LoadAnimation("duskhawker_windowsopen.X", false);
                StaticAnimWindowClose = StaticBaseModel.LoadAnimation("duskhawker_windowsclose.X", false);
                StaticAnimLandingExitVehicle = StaticBaseModel.LoadAnimation("duskhawker_expanding.X", false);
                StaticAnimStaticVehicle = StaticBaseModel.LoadAnimation("duskhawker_static.X", false);
            }
        }
        //-------
        public void DriverJustEntered()
        {
            // Records when the driver entered and raises the flag that starts the driver window
            // swing in OnRender. The angle grows past 90 degrees, the flag clears, and the window
            // eases back to 0.
            driverEnteredTime = MHelpers.Seconds;
            driverJustEntered = true;
        }

        public void PassengerJustEntered()
        {
            // Same as DriverJustEntered, but for the gunner window, which OnRender swings toward
            // -90 degrees and then back up to 0.
            passengerEnteredTime = MHelpers.Seconds;
            passengerJustEntered = true;
        }
        //-------------------------
        // Glow points
        //-------------------------
        private static MTexture ThrusterTexture = MPrecacher.PrecacheTexture(ClassName, "ARmuzzleflash_tpv.bmp");
        //-------------------------
        // Used to make RigidBody
        //-------------------------
        private static ushort MatID;

        /// <summary>
        /// Browsable editor properties that read and write the backing fields declared further
        /// down. Only the bounding-box scale setters and Mass do anything extra.
        /// </summary>
        [Category("Force Properties"), Description("Scalar Change to Mat Friction")]
        public float MatFrictionScalar
        {
            get { return m_MatFrictionScalar; }
            set { m_MatFrictionScalar = value; }
        }

        [Category("Spring Properties"), Description("Spring Left X Offset")]
        public float SpringPositionLeftXOffset
        {
            get { return m_SpringPositionLeftXOffset; }
            set { m_SpringPositionLeftXOffset = value; }
        }

        [Category("Spring Properties"), Description("Spring Right X Offset.")]
        public float SpringPositionRightXOffset
        {
            get { return m_SpringPositionRightXOffset; }
            set { m_SpringPositionRightXOffset = value; }
        }

        [Category("Spring Properties"), Description("Spring Front Z Offset.")]
        public float SpringPositionFrontZOffset
        {
            get { return m_SpringPositionFrontZOffset; }
            set { m_SpringPositionFrontZOffset = value; }
        }

        [Category("Spring Properties"), Description("Spring Back Z Offset")]
        public float SpringPositionBackZOffset
        {
            get { return m_SpringPositionBackZOffset; }
            set { m_SpringPositionBackZOffset = value; }
        }

        /// <summary>
        /// This is the only spring setting whose backing field sits beside its property. The other
        /// spring fields are in the scaling-factor block.
        /// </summary>
        private float m_SpringPositionYOffset = 0f;
        [Category("Spring Properties"), Description("Spring Position Y Offset")]
        public float SpringPositionYOffset
        {
            get { return m_SpringPositionYOffset; }
            set { m_SpringPositionYOffset = value; }
        }

        [Category("Spring Properties"), Description("Length of the springs.")]
        public float SpringLength
        {
            get { return m_SpringLength; }
            set { m_SpringLength = value; }
        }

        [Category("Tire Properties"), Description("Tired Radius.")]
        public float TireRadius
        {
            get { return m_TireRadius; }
            set { m_TireRadius = value; }
        }

        [Category("Spring Properties"), Description("Force exerted by the springs.")]
        public float SpringForce
        {
            get { return m_SpringForce; }
            set { m_SpringForce = value; }
        }

        [Category("Spring Properties"), Description("Upward Resistance of Springs")]
        public float ShockResistance
        {
            get { return m_ShockResistance; }
            set { m_ShockResistance = value; }
        }

        [Category("Spring Properties"), Description("Min Spring Force")]
        public float MinSpringForce
        {
            get { return m_MinSpringForce; }
            set { m_MinSpringForce = value; }
        }

        [Category("Spring Properties"), Description("Max Spring Force")]
        public float MaxSpringForce
        {
            get { return m_MaxSpringForce; }
            set { m_MaxSpringForce = value; }
        }

        [Category("Force Properties"), Description("Force Foward")]
        public float ForceGasForward
        {
            get { return m_ForceGasForward; }
            set { m_ForceGasForward = value; }
        }

        [Category("Force Properties"), Description("Force Backward")]
        public float ForceGasBackward
        {
            get { return m_ForceGasBackward; }
            set { m_ForceGasBackward = value; }
        }

        [Category("Force Properties"), Description("Speed Less than this will use a velocity based friction(prevents start up slide gitters).")]
        public float StaticVelocitySkin
        {
            get { return m_StaticVelocitySkin; }
            set { m_StaticVelocitySkin = value; }
        }

        [Category("Force Properties"), Description("Kinetic friction applied to moving vehicle.")]
        public float KineticFrictionCoefficient
        {
            get { return m_KineticFrictionCoefficient; }
            set { m_KineticFrictionCoefficient = value; }
        }

        [Category("Force Properties"), Description("Bit of a game hack. Used inside inside the static friction area as a dampener.")]
        public float StaticFrictionForce
        {
            get { return m_StaticFrictionForce; }
            set { m_StaticFrictionForce = value; }
        }

        [Category("Force Properties"), Description("Force at which kinetic force is broken.")]
        public float BreakStaticForce
        {
            get { return m_BreakStaticForce; }
            set { m_BreakStaticForce = value; }
        }

        [Category("Tire Properties"), Description("How much extra onto ray cast so friction still applies")]
        public float TireSkin
        {
            get { return m_TireSkin; }
            set { m_TireSkin = value; }
        }

        [Category("Force Properties"), Description("Linear Air Resistance against vehicle.")]
        public float WindResistance
        {
            get { return m_WindResistance; }
            set { m_WindResistance = value; }
        }

        /// <summary>
        /// Changing any box-scale axis or Mass sets RecreateRigidBody. On the server, the next Tick
        /// then destroys helicopterRigidBody and builds a new one with the current m_Mass.
        /// </summary>
        [Category("Bounding"), Description("BBox X Scale.")]
        public float BBoxScaleX
        {
            get { return BBoxScale.x; }
            set { RecreateRigidBody = true; BBoxScale.x = value; }
        }

        [Category("Bounding"), Description("BBox Y Scale.")]
        public float BBoxScaleY
        {
            get { return BBoxScale.y; }
            set { RecreateRigidBody = true; BBoxScale.y = value; }
        }

        [Category("Bounding"), Description("BBox Z Scale.")]
        public float BBoxScaleZ
        {
            get { return BBoxScale.z; }
            set { RecreateRigidBody = true; BBoxScale.z = value; }
        }

        [Category("Bounding"), Description("Mass.")]
        public float Mass
        {
            get { return m_Mass; }
            set { RecreateRigidBody = true; m_Mass = value; }
        }

        [Category("Tire Properties"), Description("Tire Left X Offset")]
        public float TireLeftXOffset
        {
            get { return m_TireLeftXOffset; }
            set { m_TireLeftXOffset = value; }
        }

        [Category("Tire Properties"), Description("Tire Right X Offset")]
        public float TireRightXOffset
        {
            get { return m_TireRightXOffset; }
            set { m_TireRightXOffset = value; }
        }

        [Category("Tire Properties"), Description("Tire Front Z Offset")]
        public float TireFrontZOffset
        {
            get { return m_TireFrontZOffset; }
            set { m_TireFrontZOffset = value; }
        }

        [Category("Tire Properties"), Description("Tire Back Z Offset")]
        public float TireBackZOffset
        {
            get { return m_TireBackZOffset; }
            set { m_TireBackZOffset = value; }
        }

        [Category("Tire Properties"), Description("Tire Up Y Offset")]
        public float TireYOffset
        {
            get { return m_TireYOffset; }
            set { m_TireYOffset = value; }
        }

        [Category("Force Properties"), Description("Once truck is upside down, force requied to flip it over.")]
        public float ForceToFlip
        {
            get { return m_ForceToFlip; }
            set { m_ForceToFlip = value; }
        }

        [Category("Tire Properties"), Description("Speed at which the tire can change tire direction.")]
        public float TireAngleChangePerSecond
        {
            get { return m_TireAngleChangePerSecond; }
            set { m_TireAngleChangePerSecond = value; }
        }

        /// <summary>
        /// Editor visualization switches that are only stored here. Both default so that rays are
        /// hidden and wheels are drawn.
        /// </summary>
        private bool m_VisualizeRaysInEditor = false;
        [Category("Visualization"), Description("Draw lines to represent the springs' raycasts when in the Editor.")]
        public bool VisualizeRaysInEditor
        {
            get { return m_VisualizeRaysInEditor; }
            set { m_VisualizeRaysInEditor = value; }
        }

        private bool m_DrawWheelsInEditor = true;
        [Category("Visualization"), Description("Draw lines to represent the springs' raycasts when in the Editor.")]
        public bool DrawWheelsInEditor
        {
            get { return m_DrawWheelsInEditor; }
            set { m_DrawWheelsInEditor = value; }
        }

        /// <summary>
        /// Per-instance sounds, filled by Clone from the static templates in the constructor.
        /// UpdateSounds resets, fades, pitches and stops these objects, while the door and
        /// engine-stop sounds play directly from the statics.
        /// </summary>
        public MSound EngineStartSound = new MSound();

        public MSound EngineLoopSound = new MSound();

        public MSound[] Thrusters = {new MSound(), new MSound()};
        public MSoundEmitter DuskhawkerSoundEmitter = new MSoundEmitter();

        /// <summary>
        /// Set by the BBox and Mass setters and cleared by the server Tick once the body has been
        /// rebuilt.
        /// </summary>
        private bool RecreateRigidBody = false;

        /// <summary>
        /// The server owns helicopterRigidBody, a dynamic body driven by forces. A client owns
        /// helicopterRigidBodyFx, a kinematic body moved to the replicated pose each Tick.
        /// GetNxActor returns whichever one matches the world's role.
        /// </summary>
        private MNxActor helicopterRigidBody;
        private MNxActor helicopterRigidBodyFx;
        /// <summary>
        /// Model frames looked up by name in the constructor. Their CombinedTransformationMatrix
        /// supplies world-space positions for lights, glows and exhaust, and Tick tilts all four by
        /// BackThrusterAngle.
        /// </summary>
        private MModelFrame FLeftThrusterFront;
        private MModelFrame FLeftThrusterBack;
        private MModelFrame FRightThrusterFront;
        private MModelFrame FRightThrusterBack;
        public MModelFrame FLeftMissle;
        public MModelFrame FRightMissle;
        /// <summary>
        /// Engine output from 0 to 255. Physics ramps, light intensity and range, glow alpha,
        /// exhaust alpha and engine pitch all read it. With no movement key held it eases back to
        /// its resting value of 40.
        /// </summary>
        private float ThrusterStrength = 40f;

        private HelicopterTurretGunnerSeat TurretGunnerSeat;

        static int nNumShootRocketSounds;
        /// <summary>
        /// True while the driver holds the brake. The server sends each change as
        /// MSGID_SEND_STABILIZEACTIVE, clients then show both strafe flames, and Tick pins
        /// ThrusterStrength at 255 while it stays set.
        /// </summary>
        public bool StablizingActive = false;

        /// <summary>
        /// Window swing speeds in degrees per second. Entering swings at 100, and if the seat is
        /// empty again during the swing the faster 450 is used.
        /// </summary>
        float WindowSpeedIn = 100f;
        float WindowSpeedExit = 450f;
        MVector previousLocation = new MVector();
        //-------------------------
        MMatrix CamIn = new MMatrix();
        //---------------------
        // Fire Rate Vars
        //---------------------
        private FixedFlameSprays m_RightFlame1;
        private FixedFlameSprays m_RightFlame2;
        private FixedFlameSprays m_LeftFlame1;
        private FixedFlameSprays m_LeftFlame2;
        private MModelFrame FDriverWindow;
        private MModelFrame FShooterWindow;
        bool driverJustEntered = false;
        float driverEnteredTime = 0f;
        bool passengerJustEntered = false;
        float passengerEnteredTime = 0f;
        /// <summary>
        /// Scales clamped mouse deltas into pitch and yaw torque in UpdatePhysics, and the value is
        /// multiplied by 7 while braking.
        /// </summary>
        float MouseTurnForce = 2.4f;
        //---------------------
        // Strafe Lights
        //---------------------
        float StrafeLeftInterpolate = 0f;
        /// <summary>
        /// Strafe light levels from 0 to 255 that OnRender ramps at 700 per second. UpdateSounds
        /// reads them to start and stop the two thruster loops, so the sounds follow the light
        /// fade.
        /// </summary>
        float StrafeRightInterpolate = 0f;
        /// <summary>
        /// Gain on the torque that rights the body toward world up. UpdatePhysics multiplies it by
        /// 10 when the craft is flipped and the brake is held.
        /// </summary>
        float StabilizePower = 20f;
        //---------------------
        // FX for spraying
        //---------------------
        float timeOfLastFlameSpray = 0f;
        /// <summary>
        /// 0 means no strafe, 1 left, 2 right, 3 both. The server's Tick derives it from seat input
        /// and sends it on change, and clients use it in OnRender instead of the seat flags they
        /// lack.
        /// </summary>
        int StrafeMode = 0;
        /// <summary>
        /// Declared but not read by any code in this class.
        /// </summary>
        private bool ClientRocketFireRightSide;
        float driverwindowPosition = 0f;
        float passengerwindowPosition = 0f;
        //-------------------------
        // Driver Input
        //-------------------------
        private bool m_movingForward = false;
        private bool m_movingBackward = false;
        private bool m_TurnLeft = false;
        private bool m_TurnRight = false;
        private bool m_UsingKeyboard = false;
        private bool m_driver = false;
        /// <summary>
        /// Set in UpdatePhysics when the body's up axis has a world Y below 0.2. It gates
        /// Server_Activate between boarding and flipping.
        /// </summary>
        private bool m_flipped = false;
        private float m_LastFlipTime = 0f;
        /// <summary>
        /// Seconds the driver seat has been occupied, reset to 0 while it is empty. Controls only
        /// apply, and the landing gear only retracts, once it exceeds 2.
        /// </summary>
        public float m_TimeDriverInVehicle = 0f;
        /// <summary>
        /// The server copies this into the driver seat's clientWheelYaw every Tick. Nothing in this
        /// class changes it from 0.
        /// </summary>
        public float m_BuggycurRotYaw = 0f;
        //---------------------
        // Brakes
        //---------------------
        private bool m_brakes = false;

        //---------------------
        // Scaling Factors
        //---------------------
        private float m_MatFrictionScalar = 0.1f;
        private float m_SpringPositionLeftXOffset = -1.1f;
        private float m_SpringPositionRightXOffset = 1.1f;
        private float m_SpringPositionFrontZOffset = 1.2f;
        private float m_SpringPositionBackZOffset = -1.5f;
        private float m_SpringLength = 0.8f;
        private float m_TireRadius = 0.3f;
        private float m_SpringForce = 1600f;
        private float m_ShockResistance = 100f;
        private float m_MinSpringForce = 50f;
        private float m_MaxSpringForce = 10000f;
        private float m_ForceGasForward = 150f;
        private float m_ForceGasBackward = 100f;
        private float m_StaticVelocitySkin = 1f;
        private float m_KineticFrictionCoefficient = 0.7f;
        private float m_StaticFrictionForce = 100f;
        private float m_BreakStaticForce = 75f;
        private float m_TireSkin = 0.2f;
        private float m_WindResistance = 20f;
        private MVector BBoxScale = new MVector(1f, 0.2f, 1f);
        private float m_Mass = 100f;
        private float m_TireLeftXOffset = -1f;
        private float m_TireRightXOffset = 1f;
        private float m_TireFrontZOffset = 1.4f;
        private float m_TireBackZOffset = -2f;
        private float m_TireYOffset = 1f;
        private float m_ForceToFlip = 800f;
        private float m_TireAngleChangePerSecond = 64f;

        //---------------------
        // Sounds
        //---------------------
        bool bEngineLoop = true;
        /// <summary>
        /// Current engine-loop frequency. UpdateSounds slews it toward a target built from
        /// ThrusterStrength, starting from 28000 so the pitch rises audibly after start-up.
        /// </summary>
        float curFrequency = 28000f;
        bool bDriverEntering = false;
        bool bDriverExiting = false;
        /// <summary>
        /// State of the engine-sound machine stepped by UpdateSounds. Only DisposeResources and
        /// UpdateSounds itself assign it in this class.
        /// </summary>
        public eCFHelicopterSoundStates DuskHawkerSoundState = eCFHelicopterSoundStates.UNOCCUPIED;
        bool bIdling = false;
        float FrequencySoundDelay = 0.5f;
        float LastFrameThrusterStrength = 0f;
        bool bAccelerating = false;
        float fElapsedTime = 0f;
        float fFadeInVolume = 0f;
        float fFadeOutVolume = 0f;
        float fElapsedFadeTime = 0f;
        bool bUnoccupied = false;
        bool bLeftThruster = false;
        bool bRightThruster = false;

        //------------
        float FrequencyTime = 0f;

        /// <summary>
        /// Angle limits in degrees, applied at the end of Tick: both side thruster angles and
        /// BackThrusterAngle are held between -50 and 0.
        /// </summary>
        float ThrustersAngleCapUp = 0;
        float ThrustersAngleCapDown = -50;
        float ThrustersAngleLeft = 0f;
        float ThrustersAngleRight = 0f;

        float BackThrusterAngle = 0;
        float BackThrusterAngleCapUp = 0f;
        float BackThrusterAngleCapDown = -50f;

        /// <summary>
        /// Local X force per strafe direction. Holding both strafe keys adds -250 and +250, which
        /// cancel.
        /// </summary>
        float StrafeForce = 250f;
        float StrafeTurning = 0f;
        /// <summary>
        /// Starting far in the past lets the first salvo fire at once, since Seconds minus -1000 is
        /// above the 1.25 second cooldown.
        /// </summary>
        float lastRocketFired = -1000;
        /// <summary>
        /// Which launcher the next salvo uses. It flips after each shot and is replicated both in
        /// tick messages and in on-join spawn data.
        /// </summary>
        public bool WhichMissleSide = false;
        bool StrafeModeServerChange = false;
        float timer = 15f;

        //-------------------------
        // Misc
        //-------------------------
        public int LastAnimation = -1;
        public bool PlayedLandingGearDown = false;
        float SpawnSmokeInterval = 0.02f;
        /// <summary>
        /// Starting at -1000 makes the first low-health smoke puff spawn on the first eligible
        /// Tick.
        /// </summary>
        float LastSpawnSmokeTime = -1000f;
        /// <summary>
        /// Counts down for 5 seconds before Tick starts recolouring the exhaust particle systems.
        /// </summary>
        float SpawnSmokeTimer = 5f;
        /// <summary>
        /// Target that client Ticks ease ThrusterStrength toward. It keeps its initial 40 in this
        /// class.
        /// </summary>
        float LastThrusterStrength = 40f;
        float BackThrusterAngleLast = 0f;
        float StrafeTurningLast = 0f;
        /// <summary>
        /// False until the first client Tick, which snaps BackThrusterAngle and StrafeTurning to
        /// their received targets instead of easing them.
        /// </summary>
        bool RecievedFirstInterp = false;
        float SendThrusterUpdate;
        /// <summary>
        /// Together with lastTouchedActor, this keeps Touched from damaging the same actor again
        /// within 2 seconds.
        /// </summary>
        float lastTouchedTime = 0f;
        MActor lastTouchedActor;


        //-------------------------
        // Impact Sounds
        //-------------------------
        protected bool Server_LastCollisionWasLinear = false;
        protected float Server_LastImpactSoundTime = 0f;
        /// <summary>
        /// Subtracted from Location, so impact effects appear 0.5 units above the origin.
        /// </summary>
        static MVector impactLocOffset = new MVector(0, -0.5f, 0);
        /// <summary>
        ///  Must be called immediately after creation of this actor.
        /// </summary>
        public CFHelicopter(MWorld world) : base(world)
        {
            // Must run first: the animation handles, MatID and the finished asset load all come
            // from Precache.
            Precache();

            // Driver seat first, then the gunner seat. The rest of the class indexes them as
            // Seats[0] and Seats[1].
            HelicopterDriverSeat seat0 = new HelicopterDriverSeat(this);
            this.TurretGunnerSeat = new HelicopterTurretGunnerSeat(this);
          
            seat0.SetDecalTexture(StaticSeatTexture);
            this.TurretGunnerSeat.SetDecalTexture(StaticSeatTexture);

            MyModel = new MModel();

            // Gives this helicopter its own instance of the shared model so its frames can be
            // moved independently.
            StaticBaseModel.CreateNewInstance(MyModel);
            MyModel.OnlyRootFrameCulling = true;

            FLeftThrusterFront = MyModel.GetModelFrame("dh_frontlef_turbine");
            FLeftThrusterBack = MyModel.GetModelFrame("dh_backleft_turbine");

            FRightThrusterFront = MyModel.GetModelFrame("dh_frontright_turbine");
            FRightThrusterBack = MyModel.GetModelFrame("dh_backright_turbine");
            FLeftMissle = MyModel.GetModelFrame("dh_missil_bone_01");
            FRightMissle = MyModel.GetModelFrame("dh_missil_bone_06");

            this.TurretGunnerSeat.FBase = MyModel.GetModelFrame("dh_turret_base");
            this.TurretGunnerSeat.FBody = MyModel.GetModelFrame("dh_turret_body");
            this.TurretGunnerSeat.FTurret = MyModel.GetModelFrame("dh_turret_cannon");

            

            FDriverWindow = MyModel.GetModelFrame("dh_window1");
            FShooterWindow = MyModel.GetModelFrame("dh_window2");

            //ADD SOUND
            EngineStartSound.Clone(StaticEngineStartSound);
            EngineLoopSound.Clone(StaticEngineLoopSound);
            Thrusters[0].Clone(StaticThrusters[0]);
            Thrusters[1].Clone(StaticThrusters[1]);

            // Static and overwritten by every constructor, always with the same array length.
            nNumShootRocketSounds = StaticShootRocketSounds.Length;

            //-------------------------
            // We have changing lights
            // on our vehicle all the
            // time
            //-------------------------
            UpdateIndoorOutdoorState = true;
            LightThrusterBack1 = new MLight(MyWorld);
            LightThrusterBack1.IsHidden = true;
            LightThrusterBack2 = new MLight(MyWorld);
            LightThrusterBack2.IsHidden = true;
            LightStrafeLeft = new MLight(MyWorld);
            LightStrafeLeft.IsHidden = true;
            LightStrafeRight = new MLight(MyWorld);
            LightStrafeRight.IsHidden = true;
            LightThrusterBack1.LifeTime = -1;
            LightThrusterBack2.LifeTime = -1;
            LightStrafeLeft.LifeTime = -1;
            LightStrafeRight.LifeTime = -1;

            if (MyWorld.IsServer)
            {
                CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_PLAYER | COLLISION_FLAGS.COLLISION_FLAG_RBMOVINGOBJECT;
                PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FORCE_SERVER_CONTROLLED;
            }
            else
            {
                CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_PLAYER | COLLISION_FLAGS.COLLISION_FLAG_RBMOVINGOBJECT;
                PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FORCE_SERVER_CONTROLLED;
            }
            
            ForceDropShadowRedraw = true;
            ShadowType = Shadows.Stencil;
            DropShadowHighRez = true;
            Health = 2000;
            MaxHealth = 2000;
            Inside = false;

            Outside = true;

            // Tick sets the model transform itself, then calls MyModel.Update, after reading the
            // pose back from physics.
            AutoUpdateModelTransformation = false;
            MyModel.UpdateBBoxMeshOnly = true;
            MyModel.OnlyRootFrameCulling = true;
            // Fixed user bounding box in model space, 3 wide, 4 tall and 8 long, used with
            // OnlyRootFrameCulling for visibility.
            MyModel.SetUserBBox(new MVector(-1.5f,-2.0f,-4.5f),new MVector(1.5f,2.0f,3.5f));

            // Four flame sprays, two per side, all with the same settings. OnRender moves them and
            // DisposeResources disposes them.
            m_RightFlame1 = new FixedFlameSprays(world, 0.75f, 0.1f, 0.35f, 8f);
            m_RightFlame2 = new FixedFlameSprays(world, 0.75f, 0.1f, 0.35f, 8f);
            m_LeftFlame1 = new FixedFlameSprays(world, 0.75f, 0.1f, 0.35f, 8f);
            m_LeftFlame2 = new FixedFlameSprays(world, 0.75f, 0.1f, 0.35f, 8f);
        }

        /// <summary>
        /// Makes gravity grenades push this vehicle 3.25 times as hard as the base multiplier.
        /// </summary>
        public override float GravityGrenadeForceMultiplier { get { return 3.25f; } }

        public override void PostRender(MCamera camera)
        {
            base.PostRender(camera);

        }

        /// <summary>
        /// White with zero alpha. Tick applies it to the exhaust systems while the driver seat is
        /// empty so the smoke is invisible.
        /// </summary>
        private static uint NullColor = MHelpers.ColorFromRGBA(255, 255, 255, 0);
        ///
        public override void OnRender(MCamera camera)
        {
            base.OnRender(camera);

            // Skips all effect updates while the world is tearing down, because the frames and
            // lights may already be going away.
            if (MyWorld.IsUnloading)
                return;

            bool Side1 = false;
            bool Side2 = false;

            HelicopterDriverSeat Driverseat = (HelicopterDriverSeat)Seats[0];

            //Left/Right Strafe Thruster Sprays
            if (MyWorld.IsServer)
            {
                Side1 = Driverseat.StrafeLeft;
                Side2 = Driverseat.StrafeRight;

                if (StablizingActive)
                {
                    Side1 = true;
                    Side2 = true;
                }
            }
            else
            {

                // Clients rebuild the same two flags from the replicated StrafeMode: mode 3, or
                // stabilizing, lights both sides.
                if (StrafeMode == 1)
                    Side1 = true;

                if (StrafeMode == 2)
                    Side2 = true;

                if (StrafeMode == 3 || StablizingActive)
                {
                    Side1 = true;
                    Side2 = true;
                }
            }

            //left thruster
            MVector offset = this.Location + (this.Rotation) * rightflameLocOffset1;
            // flameRotOffset is a shared static, so its rotation is set again before each use. It
            // tilts the spray -20 degrees about X, and the result is aimed along the body's right
            // axis.
            flameRotOffset.SetRotations(MHelpers.Deg2Rad(-20f), 0f, 0f);
            MMatrix mat = flameRotOffset * MMatrix.LookTowards(Rotation.GetRight());

            // Both sprays at positive X offsets use Side1 (strafe left). UpdatePhysics pushes the
            // body toward -X for that input, so the flames exhaust on the opposite side. The light
            // sits one unit past the second spray.
            m_RightFlame1.Update(Side1, offset, mat.GetDir());
            offset = this.Location + (this.Rotation) * rightflameLocOffset2;
            m_RightFlame2.Update(Side1, offset, mat.GetDir());
            LightStrafeLeft.IsHidden = false;
            LightStrafeLeft.Location = offset + mat.GetDir();
            LightStrafeLeft.CurrentState.Position = LightStrafeLeft.Location;
            LightStrafeLeft.Diffuse.Set(1.0f, 0.65f, 0.3f, 1);
            // Light strength follows the ramped level, not the raw flag. At a level of 127.5 the
            // intensity is 127.5/255*1.5 = 0.75, and it reaches 1.5 at full.
            LightStrafeLeft.Intensity = (StrafeLeftInterpolate / 255f * 1.5f);
            LightStrafeLeft.Range = 3;


            //right thruster
            offset = this.Location + (this.Rotation) * leftflameLocOffset1;
            flameRotOffset.SetRotations(MHelpers.Deg2Rad(-20f), 0f, 0f);
            // The mirrored sprays on the negative X side face along the body's left and use Side2
            // (strafe right).
            mat = flameRotOffset * MMatrix.LookTowards(-Rotation.GetRight());

            m_LeftFlame1.Update(Side2, offset, mat.GetDir());
            offset = this.Location + (this.Rotation) * leftflameLocOffset2;
            m_LeftFlame2.Update(Side2, offset, mat.GetDir());
            if (Side1)
            {
                // Ramp of 700 per second, so a level goes from 0 to the 255 cap in about 0.36
                // seconds and falls back just as fast.
                StrafeLeftInterpolate += MHelpers.DeltaTime * 700;
                if (StrafeLeftInterpolate > 255)
                    StrafeLeftInterpolate = 255;
            }
            else
            {
                StrafeLeftInterpolate -= MHelpers.DeltaTime * 700;
                if (StrafeLeftInterpolate < 0)
                    StrafeLeftInterpolate = 0;
                // The light is hidden only once the level reaches exactly 0, so it keeps glowing
                // while it fades.
                if (StrafeLeftInterpolate == 0)
                    LightStrafeLeft.IsHidden = true;
            }

            LightStrafeRight.IsHidden = false;
            LightStrafeRight.Location = offset + mat.GetDir();
            LightStrafeRight.CurrentState.Position = LightStrafeRight.Location;
            LightStrafeRight.Diffuse.Set(1.0f, 0.65f, 0.3f, 1);
            LightStrafeRight.Intensity = (StrafeRightInterpolate / 255f * 1.5f);
            LightStrafeRight.Range = 3;

            if (Side2)
            {
                StrafeRightInterpolate += MHelpers.DeltaTime * 700;
                if (StrafeRightInterpolate > 255)
                    StrafeRightInterpolate = 255;
            }
            else
            {
                StrafeRightInterpolate -= MHelpers.DeltaTime * 700;
                if (StrafeRightInterpolate < 0)
                    StrafeRightInterpolate = 0;
                if (StrafeRightInterpolate == 0)
                    LightStrafeRight.IsHidden = true;
            }
            //back right and left
            if (Seats[0].Occupied())
            {
                // Each light sits one unit along its back turbine frame's direction. Brightness
                // and reach follow ThrusterStrength: at the resting 40, intensity is 40/255*3 ≈
                // 0.47 and range 40/255*2+3 ≈ 3.31; at 255 they are 3 and 5.
                offset = FLeftThrusterBack.CombinedTransformationMatrix.m3 + FLeftThrusterBack.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * (1.0f);
                LightThrusterBack1.IsHidden = false;
                LightThrusterBack1.Location = offset;
                LightThrusterBack1.CurrentState.Position = LightThrusterBack1.Location;
                LightThrusterBack1.Diffuse.Set(1.0f, 0.65f, 0.3f, 1);
                LightThrusterBack1.Intensity = (((ThrusterStrength) / 255f) * 3f);
                LightThrusterBack1.Range = (((ThrusterStrength) / 255f) * 2f) + 3;


                //Back Right Turbine
                offset = FRightThrusterBack.CombinedTransformationMatrix.m3 + FRightThrusterBack.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * (1.0f);
                LightThrusterBack2.IsHidden = false;
                LightThrusterBack2.Location = offset;
                LightThrusterBack2.CurrentState.Position = LightThrusterBack2.Location;
                LightThrusterBack2.Diffuse.Set(1.0f, 0.65f, 0.3f, 1);
                LightThrusterBack2.Intensity = (((ThrusterStrength) / 255f) * 3f);
                LightThrusterBack2.Range = (((ThrusterStrength) / 255f) * 2f) + 3;
            }
            else
            {
                // With the driver seat empty both back lights go out immediately; they are not
                // faded.
                LightThrusterBack1.IsHidden = true;
                LightThrusterBack2.IsHidden = true;
            }


            ////////////////////////////////////////////////////
            //-------------------------
            // Exhaust placement
            mat = FLeftThrusterBack.CombinedTransformationMatrix.GetRotationMatrix();
            // Each exhaust emitter is placed one unit along its turbine frame's direction and
            // rotated by the extra -20 degree offset, so the smoke follows the turbines as Tick
            // tilts them.
            LeftExhaust1.Location = FLeftThrusterBack.CombinedTransformationMatrix.m3 + mat * ThrusterLocationOffset;
            mat.Rotate(ThrusterRotationOffset);
            LeftExhaust1.Rotation = mat;

            mat = FLeftThrusterFront.CombinedTransformationMatrix.GetRotationMatrix();
            LeftExhaust2.Location = FLeftThrusterFront.CombinedTransformationMatrix.m3 + mat * ThrusterLocationOffset;
            mat.Rotate(ThrusterRotationOffset);
            LeftExhaust2.Rotation = mat;

            mat = FRightThrusterBack.CombinedTransformationMatrix.GetRotationMatrix();
            RightExhaust1.Location = FRightThrusterBack.CombinedTransformationMatrix.m3 + mat * ThrusterLocationOffset;
            mat.Rotate(ThrusterRotationOffset);
            RightExhaust1.Rotation = mat;

            mat = FRightThrusterFront.CombinedTransformationMatrix.GetRotationMatrix();
            RightExhaust2.Location = FRightThrusterFront.CombinedTransformationMatrix.m3 + mat * ThrusterLocationOffset;
            mat.Rotate(ThrusterRotationOffset);
            RightExhaust2.Rotation = mat;
            

            if (driverJustEntered)
            {
                // The rotation uses the angle from the previous frame before the angle is
                // advanced. The window therefore lags one frame behind the value computed here.
                FDriverWindow.CombinedTransformationMatrix.RotateX(driverwindowPosition);
                if (Seats[0].Occupied())
                    driverwindowPosition += MHelpers.DeltaTime * WindowSpeedIn;
                else
                    driverwindowPosition += MHelpers.DeltaTime * WindowSpeedExit;
                // Once the window opens past 90 degrees the swing ends, and the else branch closes
                // it at 100 degrees per second, clamped at 0.
                if (driverwindowPosition > 90f)
                {
                    driverJustEntered = false;
                }
            }
            else
            {
                FDriverWindow.CombinedTransformationMatrix.RotateX(driverwindowPosition);
                driverwindowPosition -= MHelpers.DeltaTime * WindowSpeedIn;
                if (driverwindowPosition < 0f)
                    driverwindowPosition = 0f;
            }
            // The gunner window mirrors the driver's with negative angles. It opens toward -90,
            // then eases back up to 0, clamped there.
            if (passengerJustEntered)
            {
                FShooterWindow.CombinedTransformationMatrix.RotateX(passengerwindowPosition);
                if (Seats[1].Occupied())
                    passengerwindowPosition -= MHelpers.DeltaTime * WindowSpeedIn;
                else
                    passengerwindowPosition -= MHelpers.DeltaTime * WindowSpeedExit;
                if (passengerwindowPosition < -90f)
                    passengerJustEntered = false;
            }
            else
            {
                FShooterWindow.CombinedTransformationMatrix.RotateX(passengerwindowPosition);
                passengerwindowPosition += MHelpers.DeltaTime * WindowSpeedIn;
                if (passengerwindowPosition > 0f)
                    passengerwindowPosition = 0f;
            }
        }


        /// <summary>
        /// Stores the driver's raw inputs for the frame, and on the server Tick calls it with the
        /// seat's received inputs. If both forward and backward are held, backward wins.
        /// </summary>
        public void UpdateInput(bool moveForward, bool moveBackWard, bool turnLeft, bool turnRight, bool braking, MMatrix camView, bool hasDriver, bool KeyboardDrivenControl)
        {
            m_driver = hasDriver;
            camView.Copy(CamIn);
            m_movingForward = moveForward;
            m_movingBackward = moveBackWard;
            m_TurnLeft = turnLeft;
            m_TurnRight = turnRight;
            m_brakes = braking;
            m_UsingKeyboard = KeyboardDrivenControl;

            if (m_movingBackward)
                m_movingForward = false;
        }


        //Yeah, yeah us audio people love our state machines
        public void UpdateSounds()
        {
            // A state machine advanced once per Tick: ENTER plays the door and moves to START once
            // the driver is seated; START plays engine start and moves to IDLE; IDLE cross-fades
            // into the loop; EXIT stops the engine and moves to UNOCCUPIED. DESTROY only silences
            // everything.
            switch (DuskHawkerSoundState)
            {
                case eCFHelicopterSoundStates.ENTER:
                    {
                        // bDriverEntering makes the door play only once per entry, and is cleared
                        // after the switch once the state has left ENTER and UNOCCUPIED.
                        if (!bDriverEntering)
                        {
                            bDriverEntering = true;
                            StaticDoorSound.Play(DuskhawkerSoundEmitter, 0, 0.8f);
                        }
                        // Moves on only while the door sound is still playing. If the door
                        // finishes before the driver is seated, the state stays in ENTER.
                        if (Seats[0].Occupied() && StaticDoorSound.IsPlaying())
                            DuskHawkerSoundState = eCFHelicopterSoundStates.START;
                        LastFrameThrusterStrength = ThrusterStrength;
                        break;
                    }
                case eCFHelicopterSoundStates.EXIT:
                    {
                        if (!bDriverExiting)
                        {
                            bDriverExiting = true;
                            StaticDoorSound.Play(DuskhawkerSoundEmitter, 0, 0.8f);
                        }
                        if (!Seats[0].Occupied())
                        {
                            // The stop sequence and the move to UNOCCUPIED happen only if an
                            // engine sound is playing. Otherwise EXIT waits, and the unoccupied
                            // check after the switch leaves EXIT alone.
                            if (EngineLoopSound.IsPlaying() || EngineStartSound.IsPlaying())
                            {
                                EngineLoopSound.Stop();
                                EngineStartSound.Stop();
                                Thrusters[0].Stop();
                                Thrusters[1].Stop();
                                StaticEngineEndSound.Reset();
                                StaticEngineEndSound.Play(DuskhawkerSoundEmitter, 0, 1f);
                                bUnoccupied = false;
                                DuskHawkerSoundState = eCFHelicopterSoundStates.UNOCCUPIED;
                            }
                        }
                        break;
                    }
                case eCFHelicopterSoundStates.START:
                    {
                        EngineStartSound.Reset();
                        EngineStartSound.Play(DuskhawkerSoundEmitter, 0, 1f);
                        DuskHawkerSoundState = eCFHelicopterSoundStates.IDLE;
                        LastFrameThrusterStrength = ThrusterStrength;
                        break;
                    }
                case eCFHelicopterSoundStates.IDLE:
                    {
                        if (!bIdling)
                        {
                            ulong EngineStartSize = EngineStartSound.GetSize();
                            ulong EngineStartCurPos = EngineStartSound.GetCurrentPos();
                            // The loop starts silently once 70500 or fewer bytes of the start
                            // sound remain, so the two overlap for the cross-fade instead of
                            // leaving a gap.
                            if (EngineStartSize - EngineStartCurPos <= 70500 && !EngineLoopSound.IsPlaying())
                            {
                                fFadeOutVolume = 1f;
                                fFadeInVolume = 0f;
                                fElapsedFadeTime = MHelpers.Seconds;
                                bIdling = true;
                                EngineLoopSound.Reset();
                                EngineLoopSound.Play(DuskhawkerSoundEmitter, MSoundFlags.SOUND_LOOP, 0.0f);
                                bEngineLoop = true;
                            }
                        }
                        else
                        {
                            if (fFadeInVolume <= 1f)
                            {
                                // A local copy that hides the field of the same name. Elapsed
                                // seconds times 25 gives a 0.04 second cross-fade: after 0.02
                                // seconds each volume is 0.5, and from 0.04 onward the start sound
                                // is at 0 and the loop at 1.
                                float fElapsedTime = (MHelpers.Seconds - fElapsedFadeTime) * 25.0f;
                                fFadeOutVolume = 1f - fElapsedTime;
                                fFadeInVolume = fElapsedTime;
                                if (fFadeInVolume > 1f)
                                    fFadeInVolume = 1f;
                                if (fFadeOutVolume < 0)
                                    fFadeOutVolume = 0;
                                EngineStartSound.SetVolume(fFadeOutVolume);
                                EngineLoopSound.SetVolume(fFadeInVolume);
                            }
                        }
                        break;
                    }
                case eCFHelicopterSoundStates.DESTROY:
                    {
                        EngineStartSound.Stop();
                        StaticEngineEndSound.Stop();
                        EngineLoopSound.Stop();
                        StaticDoorSound.Stop();
                        Thrusters[0].Stop();
                        Thrusters[1].Stop();
                        break;
                    }
                case eCFHelicopterSoundStates.NONE:
                    break;
            }//End Switch
            // Clears the one-shot guards of states that are no longer active, so re-entering
            // ENTER, EXIT or IDLE later plays their sounds again.
            if (DuskHawkerSoundState != eCFHelicopterSoundStates.ENTER && DuskHawkerSoundState != eCFHelicopterSoundStates.UNOCCUPIED)
                bDriverEntering = false;
            if (DuskHawkerSoundState != eCFHelicopterSoundStates.EXIT)
                bDriverExiting = false;
            if (DuskHawkerSoundState != eCFHelicopterSoundStates.IDLE)
            {
                bIdling = false;
                bAccelerating = false;
            }
            // If the driver leaves without passing through EXIT, any running-engine state falls
            // back to UNOCCUPIED and the loop stops, with no engine-stop sound.
            if (!Seats[0].Occupied())
            {
                if (DuskHawkerSoundState != eCFHelicopterSoundStates.ENTER && DuskHawkerSoundState != eCFHelicopterSoundStates.UNOCCUPIED && DuskHawkerSoundState != eCFHelicopterSoundStates.EXIT)
                {
                    if (bEngineLoop)
                    {
                        if (EngineLoopSound.IsPlaying())
                        {
                            bEngineLoop = false;
                            EngineLoopSound.Stop();
                        }
                    }
                    bUnoccupied = false;
                    DuskHawkerSoundState = eCFHelicopterSoundStates.UNOCCUPIED;
                }
            }

            

            
            // Update thrusters sound volume
            if (Seats[0].Occupied())
            {
                // Thrusters[0] follows the left strafe level and Thrusters[1] the right. Each
                // starts looping when its level rises above 0 and stops when the level is back at
                // 0, tracked by the b*Thruster flags.
                if (!bRightThruster && StrafeLeftInterpolate > 0f)
                {
                    bRightThruster = true;
                    Thrusters[0].Play(DuskhawkerSoundEmitter, MSoundFlags.SOUND_LOOP, 0.8f);
                }
                else if (bRightThruster && StrafeLeftInterpolate <= 0f)
                {
                    bRightThruster = false;
                    Thrusters[0].Stop();
                }
                if (!bLeftThruster && StrafeRightInterpolate > 0f)
                {
                    bLeftThruster = true;
                    Thrusters[1].Play(DuskhawkerSoundEmitter, MSoundFlags.SOUND_LOOP, 0.8f);
                }
                else if (bLeftThruster && StrafeRightInterpolate <= 0f)
                {
                    bLeftThruster = false;
                    Thrusters[1].Stop();
                }

                // Update engine loop's pitch
                long newFrequency = 36000+Convert.ToInt64(ThrusterStrength-40f)*100;
                // The pitch moves toward the target by at most 5000 per second without
                // overshooting, so going from 36000 to 57500 takes about 4.3 seconds.
                if (curFrequency < newFrequency)
                {
                    curFrequency += 5000f * MHelpers.DeltaTime;
                    if (curFrequency > newFrequency)
                        curFrequency = newFrequency;
                }
                else if (curFrequency > newFrequency)
                {
                    curFrequency -= 5000f * MHelpers.DeltaTime;
                    if (curFrequency < newFrequency)
                        curFrequency = newFrequency;
                }
                EngineLoopSound.SetFrequency((long)curFrequency);
            }
        }

        /// <summary>
        /// Server-only force step called from Tick after the body exists. It sums world-space force
        /// and torque plus a local-space strafe force, all scaled by GameCore.ForceMultiplier.
        /// Clients return after the null check because they only ever set helicopterRigidBodyFx.
        /// </summary>
        public void UpdatePhysics()
        {
            if (helicopterRigidBody == null || MNxPhysics.SimulationStopped)
                return;

            if (MyWorld.IsServer)
            {
                if (MNxPhysics.PhysXEnabled == false)
                {
                    // Without PhysX the spring force is replaced permanently with 1000,
                    // overwriting any editor value.
                    m_SpringForce = 1000f;
                }

                MVector accel = new MVector(0, 0, 0);
                MVector torque = new MVector(0, 0, 0);

                MVector tempAccelStrafe = new MVector(0, 0, 0);
                // Next, m_flipped is set when the body's up axis has a world Y below 0.2, meaning
                // it is tilted about 78 degrees or more from level.
                MVector tempTorqueTurn = new MVector(0, 0, 0);
                //----------------------------
                // Determine if we have flipped
                m_flipped = (helicopterRigidBody.Orientation * (new MVector(0, 1, 0))).y < 0.2f;

                // The body is created with gravity disabled, so this is the only gravity. It is
                // applied only with no driver; an occupied helicopter hovers unless it is steered
                // down.
                MVector gravity = new MVector(0.0f, -6f * helicopterRigidBody.Mass, 0.0f);

                if (Seats[0].Occupied() == false)
                {
                    accel = accel + gravity;
                }

                // For the first 2 seconds after boarding no control forces apply. That covers the
                // landing-gear retraction Tick starts at the same threshold.
                if (m_TimeDriverInVehicle > 2f)
                {
                    MVector UpDir = helicopterRigidBody.Orientation.GetUp();
                    MVector ForwardDir = helicopterRigidBody.Orientation.GetDir();
                    float inputX = Seats[0].m_Server_SeatInputs.mouseDeltaX;
                    float inputY = Seats[0].m_Server_SeatInputs.mouseDeltaY;

                    // Mouse deltas are clamped to ±10, which caps the torque. At inputX 10, yaw
                    // torque is 2.4*10 = 24, or 168 with the brake held, since the brake branch
                    // multiplies by 7.
                    if (inputX > 10)
                    {
                        inputX = 10;
                    }
                    if (inputX < -10)
                        inputX = -10;
                    if (inputY > 10)
                        inputY = 10;
                    if (inputY < -10)
                        inputY = -10;

                    // Moving the mouse right pushes the left thruster angle further negative each
                    // frame (from 0 with input 10 it becomes -0.075, then about -0.16). Otherwise
                    // it rises at 90 degrees per second. Tick clamps it to the -50..0 range.
                    if (inputX > 0.1f)
                        ThrustersAngleLeft -= (0.05f * inputX - ThrustersAngleLeft) * 0.15f;
                    else
                        ThrustersAngleLeft += MHelpers.DeltaTime * 90f;

                    if (inputX < -0.1f)
                        ThrustersAngleRight -= (0.05f * -inputX - ThrustersAngleLeft) * 0.15f;
                    else
                        ThrustersAngleRight += MHelpers.DeltaTime * 90f;

                    //---------------------
                    // Torque for Yaw &
                    // Pitching
                    if (((HelicopterDriverSeat)Seats[0]).Brakes == true)
                        torque += new MVector(inputY * MouseTurnForce * 7, MouseTurnForce * inputX * 7, 0);
                    else
                        torque += new MVector(inputY * MouseTurnForce, MouseTurnForce * inputX, 0);

                    //---------------------
                    // Strafing Left & Right
                    MVector accelLeft = new MVector();
                    // Strafe force is local, along body X: left adds -250 and right adds +250.
                    // StrafeTurning tilts 40 degrees per second toward the held side.
                    if (((HelicopterDriverSeat)Seats[0]).StrafeLeft)
                    {
                        StrafeTurning += MHelpers.DeltaTime * 40f;
                        tempAccelStrafe += new MVector(-StrafeForce, 0, 0);
                    }

                    if (((HelicopterDriverSeat)Seats[0]).StrafeRight)
                    {
                        StrafeTurning -= MHelpers.DeltaTime * 40f;
                        tempAccelStrafe += new MVector(StrafeForce, 0, 0);
                    }

                    // StrafeTurning is the visual bank angle, kept within ±20 degrees and
                    // replicated to clients with the location.
                    if (StrafeTurning > 20f)
                    {
                        StrafeTurning = 20f;
                    }
                    else if (StrafeTurning < -20f)
                    {
                        StrafeTurning = -20f;
                    }

                    // With neither strafe key held, the bank returns to 0 without overshooting: at
                    // 20 degrees per second from positive values and 40 from negative ones.
                    if (!((HelicopterDriverSeat)Seats[0]).StrafeLeft && !((HelicopterDriverSeat)Seats[0]).StrafeRight)
                    {
                        if (StrafeTurning > 0f)
                        {
                            StrafeTurning -= MHelpers.DeltaTime * 20f;
                            if (StrafeTurning < 0f)
                            {
                                StrafeTurning = 0f;
                            }
                        }
                        else
                        {
                            StrafeTurning += MHelpers.DeltaTime * 40f;
                            if (StrafeTurning > 0f)
                            {
                                StrafeTurning = 0f;
                            }
                        }
                    }
                    //---------------------
                    // Ascending
                    if (((HelicopterDriverSeat)Seats[0]).ElevationUp)
                    {
                        // Climbing pushes 300 along the body's own up axis and tilts the back
                        // thrusters 40 degrees per second toward the -50 cap. Releasing it swings
                        // them back toward 0.
                        accel += UpDir * 300;
                        BackThrusterAngle -= MHelpers.DeltaTime * 40f;
                    }
                    else
                    {
                        BackThrusterAngle += MHelpers.DeltaTime * 40f;
                    }

                    //---------------------
                    // Descending
                    if (((HelicopterDriverSeat)Seats[0]).ElevationDown)
                    {
                        // Descending uses world down rather than the body axis, so it pulls
                        // straight down even when the craft is tilted.
                        accel = accel + new MVector(0, -300, 0);
                    }

                    //---------------------
                    // Forward & Backward
                    if (((HelicopterDriverSeat)Seats[0]).MoveFoward)
                    {
                        // Forward and backward are local Z forces added with the strafe force:
                        // +500 forward and -200 back, so reversing is weaker.
                        tempAccelStrafe += new MVector(0, 0, 500);
                    }

                    if (((HelicopterDriverSeat)Seats[0]).MoveBackward)
                    {
                        tempAccelStrafe += new MVector(0, 0, -200);
                    }

                    // Climb or forward raises ThrusterStrength by 150 per second, and back or
                    // descend lowers it, all clamped to 0..255. Climb or forward takes priority
                    // when both groups are held.
                    if (((HelicopterDriverSeat)Seats[0]).ElevationUp || ((HelicopterDriverSeat)Seats[0]).MoveFoward)
                    {
                        ThrusterStrength += MHelpers.DeltaTime * 150f;
                    }
                    else if (((HelicopterDriverSeat)Seats[0]).MoveBackward || ((HelicopterDriverSeat)Seats[0]).ElevationDown)
                    {
                        ThrusterStrength -= MHelpers.DeltaTime * 150f;
                    }

                    if (ThrusterStrength > 255f)
                        ThrusterStrength = 255f;
                    if (ThrusterStrength < 0f)
                        ThrusterStrength = 0f;

                    if (!((HelicopterDriverSeat)Seats[0]).MoveFoward && !((HelicopterDriverSeat)Seats[0]).MoveBackward && !((HelicopterDriverSeat)Seats[0]).ElevationUp && !((HelicopterDriverSeat)Seats[0]).ElevationDown)
                    {
                        // With no movement key held, strength approaches 40 at 5 times the gap per
                        // second. At 60 frames per second, 255 becomes 255+(40-255)*5/60 ≈ 237
                        // after one frame.
                        ThrusterStrength += (40f - ThrusterStrength)*MHelpers.DeltaTime*5f;
                    }
                    //---------------------
                    // Corrections for 
                    // stability
                    MVector up2 = new MVector(0.0f, 1.0f, 0.0f);
                    // Braking applies linear drag of -60 times velocity instead of -10, plus
                    // angular drag of -275 times angular velocity, which quickly brings the craft
                    // to a hover.
                    if (((HelicopterDriverSeat)Seats[0]).Brakes == true)
                    {
                        accel += helicopterRigidBody.LinearVelocity * -60;
                        // Crossing the current up axis with its difference from world up gives a
                        // torque that rotates the body back toward level. With the brake held and
                        // the craft flipped it uses ten times StabilizePower.
                        if (isFlipped() == true)
                        {
                            //-----------------------------------------------------------
                            // Takes the opposite direction needed to correct and 
                            // applys a cross product in order to get a torque force
                            //-----------------------------------------------------------
                            torque += UpDir.cross(up2 - UpDir) * StabilizePower * 10;
                        }

                        //-------------------------
                        // Final Stopping forces
                        torque += helicopterRigidBody.AngularVelocity * -275;
                        // Sent only when the flag changes, so clients receive one message per
                        // brake press and one per release.
                        if (StablizingActive == false)
                        {
                            StablizingActive = true;
                            this.WriteMessageType(MSGID_SEND_STABILIZEACTIVE);
                            this.WriteBool(StablizingActive);
                        }
                    }
                    else
                    {
                        accel += helicopterRigidBody.LinearVelocity * -10;
                        if (StablizingActive == true)
                        {
                            StablizingActive = false;
                            this.WriteMessageType(MSGID_SEND_STABILIZEACTIVE);
                            this.WriteBool(StablizingActive);
                        }
                    }

                    // The levelling torque always applies while the driver is in, which keeps the
                    // craft upright against the mouse torques.
                    if (Seats[0].Occupied())
                    {
                        torque += UpDir.cross(up2 - UpDir) * StabilizePower;
                    }
                }
                else if (Seats[0].Occupied() == false)
                {
                    // With no driver, thrust decays at 150 per second to 0, and a stabilizing
                    // state left over from the last driver is cleared and broadcast.
                    ThrusterStrength -= MHelpers.DeltaTime * 150f;
                    if (ThrusterStrength < 0f)
                        ThrusterStrength = 0f;

                    if (StablizingActive == true)
                    {
                        StablizingActive = false;
                        this.WriteMessageType(MSGID_SEND_STABILIZEACTIVE);
                        this.WriteBool(StablizingActive);
                    }
                }

                // World-space forces and torques go through AddForce/AddTorque, while the strafe
                // and forward pushes use AddLocalForce so they follow the body's heading.
                helicopterRigidBody.AddForce(accel * GameCore.ForceMultiplier, MNxForceMode.Force);
                helicopterRigidBody.AddTorque(torque * GameCore.ForceMultiplier, MNxForceMode.Force);
                helicopterRigidBody.AddLocalForce(tempAccelStrafe * GameCore.ForceMultiplier, MNxForceMode.Force);
                helicopterRigidBody.AddLocalTorque(tempTorqueTurn * GameCore.ForceMultiplier, MNxForceMode.Force);
            }
        }

        /// <summary>
        /// Draws a glow billboard at each of the four turbines, one unit along each frame's
        /// direction, but only while the driver seat is occupied.
        /// </summary>
        public override void HDRRender(MCamera camera)
        {
            base.HDRRender(camera);
            if (Seats[0].Occupied())
            {
                byte brightness = 255;
                byte green = 165;
                byte btmColor = 76;
                //Push glow
                MVector pos = FLeftThrusterFront.CombinedTransformationMatrix.m3 + FLeftThrusterFront.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * (1.0f);
                // The glow alpha is ThrusterStrength truncated to an int, so it is about 40 at
                // rest and fully opaque at 255.
                MFXManager.QueueShadedBillBoard(camera, pos, 0.5f,
                  MHelpers.ColorFromRGBA(brightness, green, btmColor, (int)ThrusterStrength), StaticGlowTexture, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_ONE);
                pos = FRightThrusterFront.CombinedTransformationMatrix.m3 + FRightThrusterFront.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * (1.0f);
                MFXManager.QueueShadedBillBoard(camera, pos, 0.5f, MHelpers.ColorFromRGBA(brightness, green, btmColor, (int)ThrusterStrength), StaticGlowTexture, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_ONE);
                //Back Thrusters
                pos = FLeftThrusterBack.CombinedTransformationMatrix.m3 + FLeftThrusterBack.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * (1.0f);
                MFXManager.QueueShadedBillBoard(camera, pos, 0.5f,
                    MHelpers.ColorFromRGBA(brightness, green, btmColor, (int)ThrusterStrength), StaticGlowTexture, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_ONE);
                pos = FRightThrusterBack.CombinedTransformationMatrix.m3 + FRightThrusterBack.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * (1.0f);
                MFXManager.QueueShadedBillBoard(camera, pos, 0.5f, MHelpers.ColorFromRGBA(brightness, green, btmColor, (int)ThrusterStrength), StaticGlowTexture, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_ONE);
            }
        }
        ////////////////////////////////////////////////////////////////////////////////////////////////////////////
        
        
        public override void Tick()
        {
            // Runs on server and client alike, so both show full thrust while stabilizing,
            // whatever the ramps in UpdatePhysics computed.
            if(StablizingActive)
                ThrusterStrength = 255f;

            // The four exhaust emitters are cloned on the first Tick. OnRender and the exhaust
            // colouring below depend on them being present.
            if (RightExhaust1 == null)
            {
                RightExhaust1 = (Effect_ShadedParticles)MActor.CloneFromPointer(MyWorld, StaticExhaustEffect);
                LeftExhaust1 = (Effect_ShadedParticles)MActor.CloneFromPointer(MyWorld, StaticExhaustEffect);
                RightExhaust2 = (Effect_ShadedParticles)MActor.CloneFromPointer(MyWorld, StaticExhaustEffect);
                LeftExhaust2 = (Effect_ShadedParticles)MActor.CloneFromPointer(MyWorld, StaticExhaustEffect);
            }

            if (MyWorld.IsServer)
            {
                // The four checks run in order, so holding both keys passes through 1 and 2 and
                // ends at 3. StrafeModeServerChange makes the server write a single message with
                // the final mode.
                if (((HelicopterDriverSeat)Seats[0]).StrafeLeft && StrafeMode != 1)
                {
                    StrafeModeServerChange = true;
                    StrafeMode = 1;
                }

                if (((HelicopterDriverSeat)Seats[0]).StrafeRight && StrafeMode != 2)
                {
                    StrafeModeServerChange = true;
                    StrafeMode = 2;
                }

                if (((HelicopterDriverSeat)Seats[0]).StrafeRight && ((HelicopterDriverSeat)Seats[0]).StrafeLeft && StrafeMode != 3)
                {
                    StrafeModeServerChange = true;
                    StrafeMode = 3;
                }

                if (!((HelicopterDriverSeat)Seats[0]).StrafeRight && !((HelicopterDriverSeat)Seats[0]).StrafeLeft && StrafeMode != 0)
                {
                    StrafeModeServerChange = true;
                    StrafeMode = 0;
                }

                if (StrafeModeServerChange)
                {
                    this.WriteMessageType(MSGID_SEND_STRAFE_MODE);
                    this.WriteInt(StrafeMode);
                }

                StrafeModeServerChange = false;
            }

            if (!MyWorld.IsServer)
            {
                // Clients build a kinematic copy of the hull once, with the convex mesh raised
                // 0.2. It only gives collisions a shape; Tick moves it to the replicated pose
                // instead of simulating it.
                if (helicopterRigidBodyFx == null)
                {
                    MNxBodyDesc body = new MNxBodyDesc();
                    body.AngularDamping = 0.05f;
                    body.LinearDamping = 0;
                    body.Mass = m_Mass;

                    MNxConvexMeshShapeDesc shapeDesc = new MNxConvexMeshShapeDesc();
                    shapeDesc.SetMesh(StaticConvexHullModel);
                    shapeDesc.LocalPose = new MMatrix(MHelpers.IdentityMatrix, new MVector(0f, 0.2f, 0));

                    shapeDesc.Group = (ushort)ShapeGroups.VEHICLE;

                    MNxActorDesc actorDesc = new MNxActorDesc();
                    actorDesc.Body = body;
                    actorDesc.GlobalPose = new MMatrix(Rotation, Location);
                    actorDesc.AddShapeDesc(shapeDesc);

                    helicopterRigidBodyFx = MNxPhysics.CreateNxActor(actorDesc, this);
                    helicopterRigidBodyFx.UserObject = this;
                    helicopterRigidBodyFx.RaiseBodyFlag(MNxBodyFlag.Kinematic);
                    helicopterRigidBodyFx.Position = new MVector(Location + Rotation * LocationOffset);
                }
            }

            if (MyWorld.IsServer)
            {
                // On the first server Tick, or after a BBox or Mass property changed, any old body
                // is destroyed and a new gravity-free dynamic body is created at the current pose
                // and velocity.
                if (HasTicked == false || RecreateRigidBody)
                {
                    if (helicopterRigidBody != null)
                    {
                        MNxPhysics.DestroyNxActor(helicopterRigidBody);
                        helicopterRigidBody = null;
                    }

                    MNxBodyDesc body = new MNxBodyDesc();
                    body.AngularDamping = 0.15f;
                    body.LinearDamping = 0;
                    body.Mass = m_Mass;

                    MNxConvexMeshShapeDesc shapeDesc = new MNxConvexMeshShapeDesc();
                    shapeDesc.SetMesh(StaticConvexHullModel);
                    // The server's convex shape sits 0.7 below and 0.7 behind the actor origin,
                    // unlike the client's 0.2-up offset.
                    shapeDesc.LocalPose = new MMatrix(MHelpers.IdentityMatrix, new MVector(0f, -0.7f, -0.7f));

                    shapeDesc.Group = (ushort)ShapeGroups.VEHICLE;

                    MNxActorDesc actorDesc = new MNxActorDesc();
                    actorDesc.Body = body;
                    actorDesc.GlobalPose = new MMatrix(Rotation, Location);
                    actorDesc.Group = (ushort)ActorGroups.VEHICLES;
                    actorDesc.AddShapeDesc(shapeDesc);

                    helicopterRigidBody = MNxPhysics.CreateNxActor(actorDesc, this);
                    // Contacts on the body are routed to rigidBody_OnCollision, which lives
                    // outside this class.
                    helicopterRigidBody.OnCollision += new CollisionNotify(rigidBody_OnCollision);
                    helicopterRigidBody.UserObject = this;

                    helicopterRigidBody.RaiseBodyFlag(MNxBodyFlag.DisableGravity);
                    helicopterRigidBody.AngularDamping = 0.26f;

                    // The body's centre is one unit above the actor origin (LocationOffset), so
                    // the read-back below subtracts the same rotated offset to recover Location.
                    helicopterRigidBody.Position = new MVector(Location + Rotation * LocationOffset);
                    helicopterRigidBody.LinearVelocity = Velocity;

                    StaticBaseModel.SetTransform(MHelpers.IdentityMatrix);
                    RecreateRigidBody = false;
                }

                if (helicopterRigidBody == null)
                    return;

                // While simulation is paused, the body is pinned to the actor's pose with its
                // velocities zeroed. While running, the actor takes its velocity, rotation and
                // location from the body.
                if (MNxPhysics.SimulationStopped)
                {
                    helicopterRigidBody.Position = Location + Rotation * LocationOffset;
                    helicopterRigidBody.Orientation = Rotation;
                    helicopterRigidBody.LinearVelocity.Set(0, 0, 0);
                    helicopterRigidBody.AngularVelocity.Set(0, 0, 0);
                }
                else
                {
                    Velocity = helicopterRigidBody.LinearVelocity;
                    Rotation = helicopterRigidBody.Orientation;
                    Location = helicopterRigidBody.Position - Rotation * LocationOffset;
                }

                // A salvo fires at most every 1.25 seconds while the seat's FiringRockets flag is
                // set. Each salvo alternates launchers and sends the new side so clients can play
                // matching effects.
                if (Seats[0].Occupied())
                {
                    //Am I Firing Rockets?
                    if (((HelicopterDriverSeat)Seats[0]).FiringRockets && MHelpers.Seconds - lastRocketFired > 1.25f)
                    {
                        MVector rPosition = null;
                        // The position is taken from the side flag before it flips. True uses the
                        // left launcher, and the flipped value sent to clients is then false.
                        if (WhichMissleSide == true)
                            rPosition = new MVector(FLeftMissle.CombinedTransformationMatrix.m3);
                        else
                            rPosition = new MVector(FRightMissle.CombinedTransformationMatrix.m3);
                        WhichMissleSide = !WhichMissleSide;

                        this.WriteMessageType(MSGID_SEND_WHICHROCKET);
                        this.WriteBool(WhichMissleSide);
                        this.WriteBool(true);

                        StaticShootRocketSounds[MHelpers.random.Next(nNumShootRocketSounds)].Play(DuskhawkerSoundEmitter, 0, 1f);

                        MVector rDirection = Rotation.GetDir();
                        MVector rVelocity = helicopterRigidBody.LinearVelocity + rDirection * 10;

                        // Four rockets share one start point, direction and velocity (body
                        // velocity plus 10 along the heading), differing only in their index 0 to
                        // 3. Their owner is the driver seat's passenger.
                        new HeliRocket(MyWorld).Server_Init(rPosition, rDirection, rVelocity, 0, Seats[0].Passenger);
                        new HeliRocket(MyWorld).Server_Init(rPosition, rDirection, rVelocity, 1, Seats[0].Passenger);
                        new HeliRocket(MyWorld).Server_Init(rPosition, rDirection, rVelocity, 2, Seats[0].Passenger);
                        new HeliRocket(MyWorld).Server_Init(rPosition, rDirection, rVelocity, 3, Seats[0].Passenger);

                        SpawnRocketFX(rPosition);
                        lastRocketFired = MHelpers.Seconds;
                    }
                }
            }
            else
            {
                // Clients ease ThrusterStrength toward LastThrusterStrength at 5 times the gap per
                // second, clamped to 0..255. Values received in MSGID_SEND_HELI_THRUSTERS
                // overwrite it between Ticks.
                ThrusterStrength += (LastThrusterStrength - ThrusterStrength)*MHelpers.DeltaTime*5f;
                if (ThrusterStrength > 255f)
                    ThrusterStrength = 255f;
                if (ThrusterStrength < 0f)
                    ThrusterStrength = 0f;
            }

            // Runs on both sides, so clients also wait the 2 seconds before retracting the gear.
            if (Seats[0].Occupied())
                m_TimeDriverInVehicle += MHelpers.DeltaTime;
            else
                m_TimeDriverInVehicle = 0f;


            // The gear-retract animation starts once per boarding, 2 seconds after entry. Until
            // then the model stays paused.
            if (m_TimeDriverInVehicle > 2f && !PlayedLandingGearDown)
            {
                MyModel.Unpause();
                PlayedLandingGearDown = true;
                MyModel.TransitionToAnimation(StaticAnimLandingGearUp, 0f);
            }

            if (!PlayedLandingGearDown)
                MyModel.Pause();

            // When the seat empties, the counter reads exactly 0, so the flag clears and the gear
            // animation is rewound for the next boarding.
            if (m_TimeDriverInVehicle == 0f)
            {

                PlayedLandingGearDown = false;
                MyModel.SetAnimPosition(StaticAnimLandingGearUp, 0f);
            }

            // Called after the server body has been built or rebuilt above, so forces always go to
            // the current body.
            UpdatePhysics();


            //---------------------
            // Smoke when low health
            if (!MHelpers.IsDedicated())
            {
                // At or below 35% health (700 of the default 2000) a smoke puff spawns every 0.02
                // seconds, divided by SpeedScale. This is skipped on dedicated servers.
                if (Health <= MaxHealth * 0.35f)
                {

                    if (MHelpers.Seconds - LastSpawnSmokeTime > SpawnSmokeInterval / MHelpers.SpeedScale)
                    {
                        LastSpawnSmokeTime = MHelpers.Seconds;
                        // Each puff sits 0.58 below the origin and at a random point up to 3 units
                        // forward or back along the heading.
                        BigSmoke LeftSmoke = new BigSmoke(MyWorld, Location + Rotation.GetUp() * -0.58f + Rotation.GetDir() * (3 - 6 * (float)MHelpers.random.NextDouble()), 6, 0.4f, 80f);
                        LeftSmoke.Velocity = SmokeUpVelocity;
                    }
                }
            }

            base.Tick();
            //
            // Sound
            //
            DuskhawkerSoundEmitter.Update3DParameters(Location + MHelpers.VectorRight + MHelpers.VectorUp, MHelpers.NullVector, 1800f);

            // The driver's view angles are taken from the hull heading, so the driver camera looks
            // where the craft points.
            Seats[0].useViewDirection = true;
            float animTurretRotX = 0f;
            float animTurretRotY = 0f;
            Rotation.GetDir().GetAngles(ref animTurretRotX, ref animTurretRotY);
            Seats[0].curRotY = animTurretRotY;
            Seats[0].curRotX = animTurretRotX;
            if (MyWorld.IsServer == true)
            {
                // On the server the seat's received inputs flow through UpdateInput each Tick,
                // after UpdatePhysics has already used the seat flags directly.
                UpdateInput(((HelicopterDriverSeat)Seats[0]).m_Server_SeatInputs.WalkForward, ((HelicopterDriverSeat)Seats[0]).m_Server_SeatInputs.WalkBackward, ((HelicopterDriverSeat)Seats[0]).m_Server_SeatInputs.TurnLeft, ((HelicopterDriverSeat)Seats[0]).m_Server_SeatInputs.TurnRight, ((HelicopterDriverSeat)Seats[0]).m_Server_SeatInputs.Brake, ((HelicopterDriverSeat)Seats[0]).turretRotation, ((HelicopterDriverSeat)Seats[0]).Occupied(), ((HelicopterDriverSeat)Seats[0]).Server_UsesKeyboardControl());
                ((HelicopterDriverSeat)Seats[0]).clientWheelYaw = m_BuggycurRotYaw;
            }

            if (helicopterRigidBodyFx != null)
            {
                // The client's kinematic body follows the actor pose, offset by LocationOffset as
                // on the server.
                helicopterRigidBodyFx.Transformation = new MMatrix(Rotation, Location+Rotation*LocationOffset);
            }

            // Once the 5 second start-up timer has run out, the exhaust systems are recoloured
            // every Tick.
            if (SpawnSmokeTimer < 0)
            {   
                Rotation.GetDir();
                if (Seats[0].Occupied())
                {
                    // Exhaust alpha is thrust scaled to at most 20. At 255 it is 20, and at 40 it
                    // is (40/255)*20 ≈ 3 after truncation.
                    int thrusterStr = (int)((ThrusterStrength / 255) * 20f);
                    if (thrusterStr > 255) thrusterStr = 255;
                    uint color = MHelpers.FullBrightColor;

                    // With a sky present, the full-bright colour is 35% itself plus 65% modulated
                    // by the clamped ambient light. The smoke therefore darkens in dim scenes but
                    // never below 35%.
                    if (MSkyController.HasSky(MyWorld))
                    {
                        MFloatColor skyColor = new MFloatColor(color);
                        MFloatColor lightColor = MSkyController.GetAmbientLight().Diffuse;
                        lightColor.Clamp();
                        MFloatColor c = (0.35f * skyColor) + (0.65f * (skyColor * lightColor));
                        c.Clamp();
                        color = MHelpers.ColorFromFloatColor(c);
                    }


                    color = MHelpers.ColorSetAlpha(color, thrusterStr);
                    ///
                    /////Main 
                    ///
                    MFXManager.SetParticleSystemColor(RightExhaust1.psHash, color);
                    MFXManager.SetParticleSystemColor(LeftExhaust1.psHash, color);
                    ///
                    /////Rear
                    ///
                    MFXManager.SetParticleSystemColor(LeftExhaust2.psHash, color);
                    MFXManager.SetParticleSystemColor(RightExhaust2.psHash, color);
                    }
                    else
                    {
                    MFXManager.SetParticleSystemColor(RightExhaust1.psHash, NullColor);
                    MFXManager.SetParticleSystemColor(LeftExhaust1.psHash, NullColor);
                    MFXManager.SetParticleSystemColor(LeftExhaust2.psHash, NullColor);
                    MFXManager.SetParticleSystemColor(RightExhaust2.psHash, NullColor);
                    }
            }
            else

                SpawnSmokeTimer -= MHelpers.DeltaTime;


            UpdateSounds();

            // The model is positioned only after physics has updated Location and Rotation, since
            // automatic model transforms are turned off.
            MyModel.SetTransform(Rotation, Location);
            MyModel.Update();


            // Clients snap to the received bank and thruster angles on their first Tick, then ease
            // toward them at 1.5 times the gap per second.
            if (MyWorld.IsServer == false)
            {
                if (RecievedFirstInterp == false)
                {
                    BackThrusterAngle = BackThrusterAngleLast;
                    StrafeTurning = StrafeTurningLast;
                }
                else
                {
                    BackThrusterAngle += (BackThrusterAngleLast - BackThrusterAngle) * 1.5f * MHelpers.DeltaTime;
                    StrafeTurning += (StrafeTurningLast - StrafeTurning) * 1.5f * MHelpers.DeltaTime;
                }

                RecievedFirstInterp = true;
            }

            // Enforces the -50..0 degree range on both sides, whether the values came from
            // UpdatePhysics or from the network.
            if (ThrustersAngleLeft < ThrustersAngleCapDown)
                ThrustersAngleLeft = ThrustersAngleCapDown;
            if (ThrustersAngleLeft > ThrustersAngleCapUp)
                ThrustersAngleLeft = ThrustersAngleCapUp;
            if (ThrustersAngleRight < ThrustersAngleCapDown)
                ThrustersAngleRight = ThrustersAngleCapDown;
            if (ThrustersAngleRight > ThrustersAngleCapUp)
                ThrustersAngleRight = ThrustersAngleCapUp;

            if (BackThrusterAngle > BackThrusterAngleCapUp)
                BackThrusterAngle = BackThrusterAngleCapUp;
            if (BackThrusterAngle < BackThrusterAngleCapDown)
                BackThrusterAngle = BackThrusterAngleCapDown;

            // All four turbines tilt by the same back-thruster angle after MyModel.Update, so the
            // tilt is applied on top of the fresh frame matrices.
            FLeftThrusterFront.CombinedTransformationMatrix.RotateX(BackThrusterAngle);
            FRightThrusterFront.CombinedTransformationMatrix.RotateX(BackThrusterAngle);
            FLeftThrusterBack.CombinedTransformationMatrix.RotateX(BackThrusterAngle);
            FRightThrusterBack.CombinedTransformationMatrix.RotateX(BackThrusterAngle);
            //---------------------
            // Turret
            //---------------------
            this.TurretGunnerSeat.FBase.CombinedTransformationMatrix.RotateY(-Seats[1].curRotX);
            // The base yaw has to reach child frames before the body pitch is applied, and the
            // body pitch before the cannon spin. That is why UpdateChildrenMatrices follows each
            // step.
            this.TurretGunnerSeat.FBase.UpdateChildrenMatrices();
            // The gunner's vertical angle is offset by -20 degrees before pitching the turret
            // body.
            this.TurretGunnerSeat.FBody.CombinedTransformationMatrix.RotateX(Seats[1].curRotY - 20f);
            this.TurretGunnerSeat.FBody.UpdateChildrenMatrices();
            this.TurretGunnerSeat.FTurret.CombinedTransformationMatrix.RotateZ(((HelicopterTurretGunnerSeat)Seats[1]).TurretRotation);
        }

        /// <summary>
        /// Physics queries on a client see the kinematic copy, because the dynamic body exists only
        /// on the server.
        /// </summary>
        public override MNxActor GetNxActor()
        {
            if (MyWorld.IsServer == true)
                return helicopterRigidBody;
            else
                return helicopterRigidBodyFx;
        }

        /// <summary>
        /// Forwards rigid-body contacts to Touched unless the actor has already left its world.
        /// </summary>
        public override void RigidBodyContact(MCollisionInfo info)
        {
            if (MyWorld == null)
                return;

            Touched(info.touched, info);
        }

        /// <summary>
        /// Tear-down: exhausts stop and fade, lights end, and on the server the hull breaks into
        /// debris carrying its last velocities before its body is destroyed. The client's kinematic
        /// body is freed, the sound machine runs once in DESTROY, and the owned sounds and flame
        /// sprays are disposed.
        /// </summary>
        protected override void DisposeResources()
        {
            //---------------------
            // Destroy Effect
            if (MyWorld != null)
            {
                // Instead of being removed at once, each exhaust stops emitting and lives 2 more
                // seconds so the existing smoke can fade.
                if (LeftExhaust1 != null)
                {
                    LeftExhaust1.StopSpawningParticles();
                    LeftExhaust1.LifeTime = 2f;
                }
                if (RightExhaust1 != null)
                {
                    RightExhaust1.StopSpawningParticles();
                    RightExhaust1.LifeTime = 2f;
                }
                if (LeftExhaust2 != null)
                {
                    LeftExhaust2.StopSpawningParticles();
                    LeftExhaust2.LifeTime = 2f;
                }
                if (RightExhaust2 != null)
                {
                    RightExhaust2.StopSpawningParticles();
                    RightExhaust2.LifeTime = 2f;
                }

                LightThrusterBack1.LifeTime = 0;
                LightThrusterBack2.LifeTime = 0;
                LightStrafeLeft.LifeTime = 0;
                LightStrafeRight.LifeTime = 0;

                if (helicopterRigidBody != null)
                {
                    // Debris inherits 77% of the hull's linear velocity and its full angular
                    // velocity, captured before the body is destroyed below.
                    MVector linear = new MVector(helicopterRigidBody.LinearVelocity) * 0.77f;
                    MVector angular = new MVector(helicopterRigidBody.AngularVelocity);
                    if (!MyWorld.IsUnloading)
                    {
                        MNetworkActor LastHeldActor;
                        // Server explosions are credited to the actor recorded by SetHeldActor,
                        // which Server_Die sets to the attacker. They go off 3 units behind and 1
                        // unit ahead of the origin.
                        if (MyWorld.IsServer)
                        {
                            LastHeldActor = MNetworkActor.FindFromID((ushort)m_LastHeldActorID);
                            new Explosion(MyWorld, Location + Rotation.GetDir() * -3f, LastHeldActor);
                            new Explosion(MyWorld, Location + Rotation.GetDir(), LastHeldActor);
                        }
                        else
                        {
                            new Explosion(MyWorld, Location + Rotation.GetDir() * -3f, null);
                            new Explosion(MyWorld, Location + Rotation.GetDir(), null);
                        }

                        

                        DestroyedHeliHull rb = new DestroyedHeliHull(MyWorld);
                        rb.rigidBody.Location = Location;
                        rb.rigidBody.Rotation = Rotation;
                        rb.rigidBody.Velocity = linear;
                        // The hull's angular momentum is 14 times the captured angular velocity,
                        // which sets the wreck spinning. Its Tick is called once so the new body
                        // takes its pose now.
                        rb.rigidBody.rigidBody.AngularMomentum = angular * 14;
                        rb.Tick();

                        // Each piece gets the hull's scaled velocity plus a 2-unit push directly
                        // away from the helicopter origin, so the pieces scatter outward.
                        float kickAmount = 2.0f;

                        // Piece numbers are 1-based and refer to entries in DestroyedHeliPiece's
                        // arrays. Number 1 is spawned twice, and numbers 2 and 7 are not spawned
                        // here.
                        DestroyedHeliPiece piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 1);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();


                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 1);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 3);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 4);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 5);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 6);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 8);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 9);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();

                        piece1 = new DestroyedHeliPiece(MyWorld, MyModel, 10);
                        piece1.rigidBody.Velocity = linear + ((piece1.Location - this.Location).Normalized() * kickAmount);
                        piece1.Tick();
                    }

                    if (helicopterRigidBody != null)
                    {
                        MNxPhysics.DestroyNxActor(helicopterRigidBody);
                        helicopterRigidBody = null;
                    }
                }
                else
                {
                    // Reached when no server body exists, as on a client. The same two explosions
                    // are created without any credited actor.
                    if (!MyWorld.IsUnloading)
                    {
                        new Explosion(MyWorld, Location + Rotation.GetDir() * -3f, null);
                        new Explosion(MyWorld, Location + Rotation.GetDir(), null);
                    }
                }
            }

            if (helicopterRigidBodyFx != null)
            {
                MNxPhysics.DestroyNxActor(helicopterRigidBodyFx);
                helicopterRigidBodyFx = null;
            }

            // Running the DESTROY state stops every engine, door and thruster sound before the
            // owned sounds are disposed and the emitter released.
            DuskHawkerSoundState = eCFHelicopterSoundStates.DESTROY;
            UpdateSounds();
            EngineLoopSound.Dispose();
            foreach (MSound sound in Thrusters)
                sound.Dispose();
            
            DuskhawkerSoundEmitter = null;

            m_LeftFlame1.Dispose();
            m_LeftFlame2.Dispose();
            m_RightFlame1.Dispose();
            m_RightFlame2.Dispose();
            base.DisposeResources();
        }

        public bool isFlipped()
        {
            return m_flipped;
        }

        /// <summary>
        /// Returns the first seat whose entry points accept the pawn's location, or null. Side is
        /// set to true for any entry point index other than 0.
        /// </summary>
        private Vehicle.Seat FindSeat(Pawn checkPawn, ref bool Side)
        {
            Vehicle.Seat foundSeat = null;

            for (int s = 0; s < Seats.Count && foundSeat == null; ++s)
            {
                int side = Seats[s].CheckEntryPoints(checkPawn.Location);
                if (side != -1)
                {
                    foundSeat = Seats[s];
                    Side = side == 0 ? false : true;
                }
            }

            return foundSeat;
        }


        /// <summary>
        /// Tests to see if an actor can activate this object.  If they are close enough
        /// 
        /// </summary>
        /// <param name="activator"></param>
        /// <param name="activationPoint"></param>
        public override void Server_Activate(MActor activator, MVector activationPoint)
        {
            // An upright helicopter boards a pawn, while a flipped one can be flipped back by any
            // activator within 3.5 units of the activation point.
            if (isFlipped() == false)
            {
                if (typeof(Pawn).IsInstanceOfType(activator) && (activator.Location - activationPoint).Length() < 3.5f)
                {
                    Pawn p = (Pawn)activator;

                    // A pawn already in a vehicle cannot board. Team 0 admits any team; otherwise
                    // only the helicopter's own team can board.
                    if (p.IsInVehicle() || (Team != 0 && p.Team != Team))
                        return;

                    bool right = false;

                    Vehicle.Seat s = FindSeat(p, ref right);

                    if (s == null)
                        return;
                    
                    // The chosen side is stored on the seat before boarding, so the seat can play
                    // its animation from the matching side.
                    if (s is HelicopterDriverSeat)
                        ((HelicopterDriverSeat)s).PlayRight = right;
                    else if (s is HelicopterTurretGunnerSeat)
                        ((HelicopterTurretGunnerSeat)s).PlayRight = right;

                    // After a successful board the seat index, pawn ID and side go out reliably,
                    // and clients repeat the boarding in the MSGID_CL_BOARDPAWN case.
                    if (s.BoardPawn(p))
                    {
                        this.WriteMessageType(MSGID_CL_BOARDPAWN, MNetworkActor.PACKET_RELIABLE);
                        this.WriteChar(s.Index(), MNetworkActor.PACKET_RELIABLE);
                        this.WriteNetworkActorID(p.objectID, MNetworkActor.PACKET_RELIABLE);
                        this.WriteBool(right, MNetworkActor.PACKET_RELIABLE);
                    }
                }
            }
            else
            {
                if ((activator.Location - activationPoint).Length() < 3.5f)
                {
                    Flip(activator.Location);
                }
            }
        }

        /// <summary>
        /// Allowed once per 1.5 seconds while flipped. It applies an upward impulse of 0.7 times
        /// ForceToFlip (560 at the default 800) at the activator's position, so the off-centre push
        /// also rolls the hull.
        /// </summary>
        public void Flip(MVector ActorPosition)
        {
            if (isFlipped() == true && MHelpers.Seconds - m_LastFlipTime > 1.5f)
            {
                m_LastFlipTime = MHelpers.Seconds;
                float hitStr = ForceToFlip;
                MVector forceDir = new MVector(0, hitStr * 0.7f, 0);
                helicopterRigidBody.AddForceAtPos(forceDir, ActorPosition, MNxForceMode.Impulse);
            }
        }

        protected override void Server_Die(MActor Attacker, DamageType damageType)
        {
            // LifeTime 0 ends the actor, which leads to DisposeResources and the debris above.
            LifeTime = 0;


            if (Attacker is MNetworkActor)
            {
                // Stores the attacker as the held actor so the explosions in DisposeResources are
                // credited to it.
                SetHeldActor(((MNetworkActor)Attacker).objectID);
            }
            base.Server_Die(Attacker, damageType);
        }

        public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
        {
            if (!MyWorld.IsServer)
                return;

            if (Health <= 0)
                return;

                // Explosives deal ten times damage and 2.25 times momentum, so a 50-point blast
                // removes 500 of the 2000 health.
                if (damageType == DamageType.EXPLOSIVE)
                {
                    DamageAmount *= 10;
                    momentumImpact *= 2.25f;
                }

            // Bullets deal 2.7 times damage, truncated, so a 50-point bullet deals 135. Their
            // momentum is cut to 18%.
            if (damageType == DamageType.BULLET)
            {
                momentumImpact *= 0.18f;
                DamageAmount = (int)(DamageAmount * 2.7f);
            }

                base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);

            // Momentum is turned into a 15 times impulse at the hit point for every damage type
            // except vehicle hits and bullets.
            if (momentumImpact != null && impactPoint != null)
            {
                if (damageType != DamageType.HIT_BY_VEHICLE && damageType != DamageType.BULLET)
                {
                    helicopterRigidBody.AddForceAtPos(momentumImpact * 15, impactPoint, MNxForceMode.Impulse);
                }
            }
        }

        //////////////////////////−
        //
        //////////////////////////−
        public override string ToString()
        {
            // Display name used wherever the actor is converted to a string.
            return "DuskHawker";
        }

        /// <summary>
        /// Client side of the server messages. Each case reads fields in exactly the order the
        /// server wrote them, and unknown IDs go to the base class.
        /// </summary>
        public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                case MSGID_SEND_STABILIZEACTIVE:
                    StablizingActive = ReadBool(packetBuffer);
                    break;

                case MSGID_CL_BOARDPAWN:
                    {
                        // Reads the seat index, pawn ID and side in the order Server_Activate
                        // wrote them. Boarding is skipped if the pawn is not known on this client.
                        byte seatIndex = ReadChar(packetBuffer);
                        Pawn p = (Pawn)MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer));
                        bool right = ReadBool(packetBuffer);
                        if (p != null)
                        {
                            Vehicle.Seat seat = Seats[seatIndex];
                            if (seat != null)
                            {
                                if (seat is HelicopterDriverSeat)
                                    ((HelicopterDriverSeat)seat).PlayRight = right;
                                if (seat is HelicopterTurretGunnerSeat)
                                    ((HelicopterTurretGunnerSeat)seat).PlayRight = right;
                                Seats[seatIndex].BoardPawn(p);
                            }
                        }
                        break;
                    }

                case MSGID_SEND_STRAFE_MODE:
                    StrafeMode = ReadInt(packetBuffer);
                    break;

                case MSGID_SEND_WHICHROCKET:
                    {
                        WhichMissleSide = ReadBool(packetBuffer);
                        bool fired = ReadBool(packetBuffer);
                        if (fired)
                        {
                            MVector rPosition = null;
                            // The received value has already been flipped after the shot. False
                            // means the left launcher fired, which matches the server's choice
                            // before it flipped the flag.
                            if (!WhichMissleSide)
                                rPosition = new MVector(FLeftMissle.CombinedTransformationMatrix.m3);
                            else
                                rPosition = new MVector(FRightMissle.CombinedTransformationMatrix.m3);
                            SpawnRocketFX(rPosition);
                        }
                        break;
                    }

                case MSGID_ACTOR_LOCATION:
                    // Location updates are applied through Client_ReadLocation with the given
                    // smoothing value, instead of by the base handler.
                    Client_ReadLocation(packetBuffer, true, 0.1f);
                    break;

                case MSGID_SEND_HELI_THRUSTERS:
                    // Reads four floats: the bank target, the right thruster angle, the
                    // back-thruster target and the strength. The server writes these as the vector
                    // (StrafeTurning, ThrustersAngleRight, BackThrusterAngle) followed by
                    // ThrusterStrength.
                    StrafeTurningLast = ReadFloat(packetBuffer);
                    ThrustersAngleRight = ReadFloat(packetBuffer);
                    BackThrusterAngleLast = ReadFloat(packetBuffer);
                    ThrusterStrength = ReadFloat(packetBuffer);
                    break;

                default:
                    base.Client_HandleTickMessage(message, packetBuffer);
                    break;
            }
        }

        public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                // On join, this only restores which launcher fires next. No rocket effects are
                // spawned.
                case MSGID_SEND_WHICHROCKET:
                    WhichMissleSide = ReadBool(packetBuffer);
                    break;

                default:
                    base.Client_HandleSpawnMessage(message, packetBuffer);
                    break;
            }
        }

        /// <summary>
        /// Muzzle effects for one salvo: five shrinking smoke puffs spaced up to 2 units ahead of
        /// the launcher along the heading, a distance-scaled camera shake, and a short yellow flash
        /// light living 0.5 seconds.
        /// </summary>
        private void SpawnRocketFX(MVector Position)
        {
            MVector dir = Rotation.GetDir();
            new TinySmoke(MyWorld, Position, 5f, 255);
            new TinySmoke(MyWorld, Position + dir * 1f, 4.5f, 255);
            new TinySmoke(MyWorld, Position + dir * 1.4f, 4f, 255);
            new TinySmoke(MyWorld, Position + dir * 1.7f, 3f, 255);
            new TinySmoke(MyWorld, Position + dir * 2f, 2.5f, 255);
            CameraEffects.AddCameraEffect(CameraEffectType.Explosion, CameraEffects.ScaleEffectPower(Position, 5f, 0.75f), 0.4f);

            MLight flash = new MLight(MyWorld);
            flash.Diffuse.Set(1.5f, 1.05f, 0.2f, 1f);
            flash.Range = 10f;
            flash.Location = Position + dir;
            flash.LifeTime = 0.5f;
            flash.Intensity = 2.25f;
            flash.AddKeyFrame(10f, flash.Diffuse, 0f, 0.5f);
        }

        /// <summary>
        /// Seats write their messages first. Velocity and location are then sent unreliably, every
        /// Tick while anyone is aboard, and otherwise only after moving past the redundancy
        /// thresholds since the last send.
        /// </summary>
        public override void Server_MakeTickMessages(MNetworkActorPackets packet)
        {
            foreach (Vehicle.Seat seat in Seats)
                seat.Server_MakeTickMessages(packet);

            bool hasPassengers = HasAnyPassengers();

            bool sendVelocity = hasPassengers;
            // Only in the no-passenger case is the last-sent value stored, so the threshold
            // compares against the last value actually sent.
            if (!sendVelocity && Velocity != packet.m_LastSentVelocity && (Velocity - packet.m_LastSentVelocity).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_VELOCITY_THRESHOLD)
            {
                packet.m_LastSentVelocity = Velocity;
                sendVelocity = true;
            }

            bool sendLocation = hasPassengers;
            if (!sendLocation && Location != packet.m_LastSentLocation && (Location - packet.m_LastSentLocation).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_LOCATION_THRESHOLD)
            {
                packet.m_LastSentLocation = Location;
                sendLocation = true;
            }

            if (sendVelocity)
                WriteVelocity(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));

            // Thruster angles and strength travel only with a location update, so an empty,
            // resting helicopter stops sending them.
            if (sendLocation)
            {
                WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
                WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), MSGID_SEND_HELI_THRUSTERS);
                WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), new MVector(StrafeTurning, ThrustersAngleRight, BackThrusterAngle));
                WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), ThrusterStrength);
            }
        }

        public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
        {
            MNetworkActorPackets packet = base.Server_MakeOnJoinSynchMessages(client);
            // A joining client receives which launcher fires next, read in
            // Client_HandleSpawnMessage.
            WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_SEND_WHICHROCKET);
            WriteBool(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), WhichMissleSide);
            return packet;
        }

        public override void RenderHUD(Pawn passenger)
        {
            // The health fraction selects one of the ten bar textures. With a percent of 0.55, the
            // index is (int)(0.55*9) = 4, and the range check skips drawing for any index outside
            // 0..9.
            int barIndex = (int)(GetHealthPercent() * (HUD_VehicleBar.Length - 1));
            if (barIndex >= 0 && barIndex < HUD_VehicleBar.Length)
            {
                MTexture bar = HUD_VehicleBar[barIndex];
                MCanvas.Box(GameFonts.HUD_Color1, HUD_StartX - 8, HUD_StartY - 2, 230, 141, bar, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_INV_SOURCE_ALPHA);
                bar = HUD_VehicleBarOutline[barIndex];
                MCanvas.Box(GameFonts.OutlineColor, HUD_StartX - 8, HUD_StartY - 2, 230, 141, bar, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_INV_SOURCE_ALPHA);
                MCanvas.Box(MHelpers.FullBrightColor, HUD_StartX - 8, HUD_StartY - 1, 117, 20, HUD_DuskHawkerName, MBlendMode.MBLEND_SOURCE_ALPHA, MBlendMode.MBLEND_INV_SOURCE_ALPHA);
            }
            base.RenderHUD(passenger);
        }


        //////////////////////////−
        //
        //////////////////////////−
        private static MTexture HUDmiddle = MPrecacher.PrecacheTexture(ClassName, "HUDmid.png");




        //--------------------
        // Offsets
        //--------------------
        static MVector rightflameLocOffset1 = new MVector(0.71f, 1f, -2.57f);
        /// <summary>
        /// Flame spray anchor points in model space, 2.3 to 2.57 units behind the origin and one
        /// unit up, rotated by the hull orientation in OnRender.
        /// </summary>
        static MVector rightflameLocOffset2 = new MVector(0.71f, 1f, -2.3f);
        static MVector leftflameLocOffset1 = new MVector(-0.7f, 1f, -2.57f);
        static MVector leftflameLocOffset2 = new MVector(-0.7f, 1f, -2.3f);
        /// <summary>
        /// Shared scratch rotation that OnRender overwrites before each use, so its contents never
        /// carry over between calls.
        /// </summary>
        static MMatrix flameRotOffset = new MMatrix();
        static MVector ThrusterLocationOffset = new MVector(0f, 0f, 1.0f);
        static MVector ThrusterRotationOffset = new MVector(-20f, 0f, 0f);
        //----------------------

        static MVector LocationOffset = new MVector(0f, 1f, 0);
        static MVector BoxShapeOffset = new MVector(0f, 0.4f, 0);

        /// <summary>
        /// Screen position of the vehicle HUD panel. RenderHUD draws from 8 pixels left and 2 above
        /// this point.
        /// </summary>
        static int HUD_StartX = 20;
        static int HUD_StartY = 577;

        /// <summary>
        /// Ten fill and ten outline bars, indexed together by RenderHUD, so both arrays must keep
        /// the same length.
        /// </summary>
        private static MTexture[] HUD_VehicleBar = {MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar00.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar01.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar02.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar03.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar04.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar05.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar06.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar07.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar08.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar09.dds")};

        private static MTexture[] HUD_VehicleBarOutline = {MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar00_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar01_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar02_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar03_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar04_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar05_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar06_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar07_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar08_outline.dds"),
                                                                MPrecacher.PrecacheTexture(ClassName, "hud_vehiclebar09_outline.dds")};

        private static MTexture HUD_DuskHawkerName = MPrecacher.PrecacheTexture(ClassName, "hud_duskhawker.dds");

        static uint HUD_ShadowColor = MHelpers.ColorFromRGBA(0, 0, 0, 255);

        //-------

        //--------------
        // --

        private static MVector SmokeUpVelocity = new MVector(0.0f, 0.5f, 0.0f);

        /// <summary>
        /// Overrides the base horn with an empty body, so this vehicle makes no horn sound.
        /// </summary>
        protected internal override void Honk()
        {
        }

        /// <summary>
        /// Server-only collision handling. An occupied helicopter plays an impact sound and rams
        /// destroyables, while an empty one crushes them, credited to whoever last held it.
        /// </summary>
        public override void Touched(MActor other, MCollisionInfo info)
        {
            if(MyWorld.IsServer)
            {
                if(HasAnyPassengers())
                {
                    //----------------------
                    // Limit the amount of
                    // sound effects trigger/
                    // effects
                    PlayImpactSound();
                    
                    if (other != null && other is Destroyable)
                    {
                        // Nothing takes damage for 3 seconds after a flip, so the righting impulse
                        // does not hurt nearby actors.
                        if (MHelpers.Seconds - m_LastFlipTime < 3.0f)
                            return;

                        // Ramming needs more than 4 units per second and hits one actor at most
                        // once every 2 seconds. Damage is 18 times the speed, so 10 units per
                        // second deal 180, credited to the driver.
                        if ((Velocity).Length() > 4f)
                        {
                            if (lastTouchedActor != other || MHelpers.Seconds - lastTouchedTime > 2f)
                            {
                                lastTouchedActor = other;
                                lastTouchedTime = MHelpers.Seconds;
                                ((Destroyable)other).Server_TakeDamage(DamageType.HIT_BY_VEHICLE, (int)((Velocity).Length() * 18), Seats[0].Passenger, Location, Velocity * 5.7f, 300.0f);
                            }
                        }
                    }
                }
                else
                {
                    // Crush damage is speed times 3 times mass. It is credited to the last holder
                    // only if the hold happened within the last 4 seconds.
                    if(other is Destroyable && (Velocity).Length() > 4f)
                    {
                        MNetworkActor LastHeldActor = MNetworkActor.FindFromID((ushort)m_LastHeldActorID);
                        if (MHelpers.Seconds - m_LastHeldTime > 4)
                            LastHeldActor = null;
                        ((Destroyable)other).Server_TakeDamage(DamageType.CRUSHED_BY_OBJECT, (int)((Velocity).Length() * 3 * mass), LastHeldActor, Location, Velocity * 2f, 300.0f);
                    }
                }
            }            
        }

        /// <summary>
        /// On the server it rate-limits collision sounds and sends MSGID_VEHICLE_TOUCHED. The
        /// impact effect then plays at 0.5 above the origin, at a random level between 0.6 and 1.0.
        /// </summary>
        protected override void PlayImpactSound()
        {
            if (MyWorld.IsServer)
            {
                // Silent for 20 seconds after a world loads, so settling bodies do not trigger a
                // burst of sounds.
                if (helicopterRigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20)
                    return;

                float linearVelocity = helicopterRigidBody.LinearVelocity.Length();
                float angularVelocity = helicopterRigidBody.AngularVelocity.Length();

                // Contacts slower than 0.475 linear and 0.25 angular play nothing.
                if (linearVelocity < 0.475f && angularVelocity < 0.25f)
                    return;

                // Mostly linear hits (linear speed above twice angular) repeat at most every 1.15
                // seconds. Spinning contacts use a 0.35 second cooldown.
                if (linearVelocity > angularVelocity * 2f)
                {
                    if (Server_LastCollisionWasLinear && MHelpers.Seconds - Server_LastImpactSoundTime < 1.15f)
                        return;
                    Server_LastCollisionWasLinear = true;
                }
                else
                {
                    Server_LastCollisionWasLinear = false;
                    if (MHelpers.Seconds - Server_LastImpactSoundTime < 0.35f)
                        return;
                }

                Server_LastImpactSoundTime = MHelpers.Seconds;

                this.WriteMessageType(MSGID_VEHICLE_TOUCHED);
            }

            MaterialHelper.Instance.DoImpactFX(MyWorld, MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE, null, Location - impactLocOffset, MHelpers.VectorUp, 15.2f, 0.6f + (float)MHelpers.random.NextDouble() * 0.4f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
        }








        /// <summary>
        /// Wrecked hull spawned by DisposeResources. A box-shaped net rigid body that smokes every
        /// Tick and, on the server, lives 60 seconds.
        /// </summary>
        [Browsable(false)]
        public class DestroyedHeliHull : NetRigidBody
        {
            public static string ClassName = "DestroyedHeliHull";

            static bool HasCached = false;
            public static void Precache()
            {
                HasCached = MPrecacher.Precache(ClassName, HasCached);
            }

            private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "DuskBody.reb", false);
            private static MVector SmokeUpVelocity = new MVector(0.0f, 0.4f, 0.0f);

            float SpawnSmokeInterval = 0.02f;
            float LastSpawnSmokeTime = -1000f;

            public DestroyedHeliHull(MWorld world)
                : base(world)
            {
                Precache();

                AllowLightIncludeExclude = false;

                EnablePhysicsInEditor = true;
                SpawnByName = false;

                MyModel = new MModel();
                StaticModel.CreateNewInstance(MyModel);

                ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE;

                RigidBodyType = RBType.BOX;
                Mass = 17.2f;
                Friction = 0.55f;
                Restitution = 0.58f;
                BoundingBoxScale = 0.85f;

                ShapeGroup = ShapeGroups.DESTROYEDVEHICLE_HULL;

                // Only the server simulates the wreck and sets its lifetime. Clients receive it as
                // a server-controlled actor.
                if (MyWorld.IsServer)
                {
                    ActivatePhysics();
                    LifeTime = 60f;
                }

                PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FORCE_SERVER_CONTROLLED;
                CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_ACTORS;
            }
             

            /// <summary>
            /// Puffs smoke every 0.02 seconds, divided by SpeedScale, scattered up to 3 units along
            /// its heading, for as long as it exists.
            /// </summary>
            public override void Tick()
            {
                if (MHelpers.Seconds - LastSpawnSmokeTime > SpawnSmokeInterval / MHelpers.SpeedScale)
                {
                    LastSpawnSmokeTime = MHelpers.Seconds;
                    BigSmoke LeftSmoke = new BigSmoke(MyWorld, Location + Rotation.GetUp() * -0.58f + Rotation.GetDir() * (3 - 6 * (float)MHelpers.random.NextDouble()), 10, 0.4f);
                    LeftSmoke.Velocity = SmokeUpVelocity;
                }

                base.Tick();
            }
        }

        /// <summary>
        /// One flying piece of the wreck, chosen by index into parallel model, frame and size
        /// arrays. The index is replicated so clients can build the matching model.
        /// </summary>
        [Browsable(false)]
        public class DestroyedHeliPiece : NetRigidBody
        {
            public static string ClassName = "DestroyedHeliPiece";

            static bool HasCached = false;
            public static void Precache()
            {
                HasCached = MPrecacher.Precache(ClassName, HasCached);
            }

            /// <summary>
            /// Entry i of Models, ModelFrames and BoxSizesAndMasses describe the same piece, so all
            /// three arrays need 10 entries in the same order.
            /// </summary>
            private static MModel[] Models = new MModel[]{MPrecacher.PrecacheModel(ClassName, "DuskAirInTake.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskBackrightTurbine.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskFrontLegs.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskRocketLauncher.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskTireArm.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskTurretBody.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskWindow1.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskWindow2.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskAirInTake.reb", false),
                                                          MPrecacher.PrecacheModel(ClassName, "DuskRocketLauncher.reb", false)};

            private static String[] ModelFrames = new String[]{"dh_backleft_turbine","DuskBackrightTurbine","dh_legs2","dh_missil_bone_04","dh_tirearm_2","dh_turret_body","DuskWindow1","dh_window2","dh_backright_turbine","dh_missil_bone_07"};
            //Right - Left Size - Mass.
            private static MVector[] BoxSizesAndMasses = new MVector[]{new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f),
                new MVector(0.5f, 3f, 0f)};
            
            private int MyPieceIndex = 0;
            protected const byte MSGID_DESTROYEDHELIPIECE_PIECEINDEX = 150;

            /// <summary>
            /// Spawns a piece from a 1-based number and starts it at the pose of the matching frame
            /// in the parent model, so it appears where that part was on the hull.
            /// </summary>
            public DestroyedHeliPiece(MWorld world, MModel parentModel, int pieceIndex)
                : base(world)
            {
                Precache();
                // Converts to a 0-based index, so pieces 1 to 10 map to array entries 0 to 9. A
                // number outside that range would index past the arrays.
                pieceIndex -= 1;
                AllowLightIncludeExclude = false;

                EnablePhysicsInEditor = true;
                SpawnByName = false;
                MyPieceIndex = pieceIndex;

                MyModel = new MModel();
                Models[MyPieceIndex].CreateNewInstance(MyModel);

                ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE;
                RigidBodyType = RBType.BOX;
                Mass = BoxSizesAndMasses[MyPieceIndex].y;
                Friction = 0.55f;
                Restitution = 0.58f;
                BoundingBoxScale = BoxSizesAndMasses[MyPieceIndex].x;

                ShapeGroup = ShapeGroups.DESTROYEDVEHICLE_PIECES;

                MModelFrame MyOffset = parentModel.GetModelFrame(ModelFrames[pieceIndex]);
                Location = MyOffset.CombinedTransformationMatrix.m3;
                Rotation = MyOffset.CombinedTransformationMatrix.GetRotationMatrix();

                if (MyWorld.IsServer)
                {
                    ActivatePhysics();
                    LifeTime = 60f;
                }

                PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FORCE_SERVER_CONTROLLED;
                CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_ACTORS;
            }

            /// <summary>
            /// Constructor used when the piece is spawned over the network. The model and physics
            /// settings are filled in later, when the piece-index spawn message arrives.
            /// </summary>
            public DestroyedHeliPiece(MWorld world)
                : base(world)
            {
                Precache();
                MyModel = new MModel();

                AllowLightIncludeExclude = false;

                EnablePhysicsInEditor = true;
                SpawnByName = false;

                PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FORCE_SERVER_CONTROLLED;
                CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_ACTORS;
            }

            public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
            {
                switch (message)
                {
                    case MSGID_DESTROYEDHELIPIECE_PIECEINDEX:
                        // Reads the byte index the server wrote and applies the same model, mass
                        // and box scale as the full constructor.
                        MyPieceIndex = ReadChar(packetBuffer);
                        Models[MyPieceIndex].CreateNewInstance(MyModel);

                        ImpactSoundSet = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_VEHICLE;
                        RigidBodyType = RBType.BOX;
                        Mass = BoxSizesAndMasses[MyPieceIndex].y;
                        Friction = 0.55f;
                        Restitution = 0.58f;
                        BoundingBoxScale = BoxSizesAndMasses[MyPieceIndex].x;
                        ShapeGroup = ShapeGroups.DESTROYEDVEHICLE_PIECES;
                        break;

                    default:
                        base.Client_HandleSpawnMessage(message, packetBuffer);
                        break;
                }
            }

            /// <summary>
            /// Sends the piece index as a single byte. This relies on indexes staying within 0..9.
            /// </summary>
            public override void Server_MakeSpawnMessages()
            {
                base.Server_MakeSpawnMessages();
                WriteMessageType(MSGID_DESTROYEDHELIPIECE_PIECEINDEX, PACKET_SPAWN);
                WriteChar((byte)MyPieceIndex, PACKET_SPAWN);
            }
            /// <summary>
            /// Clients that join later get the same piece index, so their copy shows the correct
            /// model.
            /// </summary>
            public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
            {
                MNetworkActorPackets packet = base.Server_MakeOnJoinSynchMessages(client);
                WriteMessageType(packet.GetMessagePacket(PACKET_SPAWN), MSGID_DESTROYEDHELIPIECE_PIECEINDEX);
                WriteChar(packet.GetMessagePacket(PACKET_SPAWN), (byte)MyPieceIndex);
                return packet;
            }
        }
    }
}

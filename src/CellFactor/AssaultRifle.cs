/*
 * Implements a hitscan rifle that also launches grenades, toggles a scope, and drives left-hand
 * psi powers (push, pull and a charged cache release) against nearby physics actors and players.
 * Tick is the per-frame driver: it runs automatic fire, the grenade reload cycle, server timers
 * for zoom and pistol whip, and psi mode transitions, then calls UpdateAnimations and
 * UpdatePsiSounds so they see this tick's state. The server is authoritative: it changes ammo,
 * field of view, reload and grab state and writes tick messages, which Client_HandleTickMessage
 * replays on clients. The first-person model, its frames and animation indices are static and
 * shared by every instance, and Precache must fill them before they are used. The render passes
 * only read the flash, glow and timer fields that Use and Tick set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using ScriptingSystem;
using System.Drawing;
using AI;

namespace CellFactor
{
	/// <summary>
    /// The standard assault rifle. Primary fire shoots bullets, alternate fire launches an impact grenade,
    /// third use toggles the scope and the left hand handles the psi powers.
	/// </summary>
	[Browsable(true)]
	public class AssaultRifle : Weapon
	{
        /// <summary>
        /// LED and mine materials are looked up on the shared first-person model in Precache, and
        /// only when the process is not dedicated. Only the local first-person branch of OnRender
        /// writes their shader parameters.
        /// </summary>
        static MMaterial LED1;
        static MMaterial LED2;
        static MMaterial LEDGrenade;
        static MMaterial ProxMineMat;

        /// <summary>
        /// Zoom blur post effect, created only off dedicated servers. OnRender activates it for one
        /// frame at a time while the local owner is scoped.
        /// </summary>
        static MPostProcessEffect ppEffectZoomBlur;

        /// <summary>
        /// Length of the hitscan ray cast from the eye in Use. When nothing is hit within it, the
        /// tracer and whiz use the ray's far end as the impact point.
        /// </summary>
        public const float ShootRange = 186f;

        #region Message Ids
        /// <summary>
        /// These ids are dispatched by Client_HandleTickMessage. SetFOV writes the literal 90,
        /// which equals the field-of-view id.
        /// </summary>
        protected const byte MSGID_ASSAULTRIFLE_FOV = 90;
		protected const byte MSGID_ASSAULTRIFLE_CANCEL_RELOADING = 91;
		protected const byte MSGID_ASSAULTRIFLE_RELOAD_STATE = 92;
		protected const byte MSGID_ASSAULTRIFLE_PSI_OVERCHARGE_START = 93;
        protected const byte MSGID_ASSAULTRIFLE_WRIST_ANGLE = 94;
        #endregion

        private const float PsiPushWaveTime = 0.4f;
		private const float PsiPushWaveOffset = 0.2f;
        private const float PsiPullWaveTime = 0.4f;
        /// <summary>
        /// Length of the window after the last psi animation. During it the left hand stays in the
        /// ready pose, third-person shots use the psi-ready fire animation, and the first-person
        /// left-hand fire animation is skipped.
        /// </summary>
        private const float PsyReadyTime = 5f;
		/// <summary>
		/// Cooldown after a grenade launch or the start of an alt reload. While it runs, CanUse and
		/// CanUsePsiPower are false, the grenade LED blinks red and the base HUD is hidden. When
		/// Tick sees it has passed, the alt reload finishes.
		/// </summary>
		private const float AltFireInterval = 4.3f;
		/// <summary>
		/// While scoped, CanUse requires this much time since LastFireTime. That caps scoped fire
		/// at five shots per second.
		/// </summary>
		private const float ScopedFireInterval = 0.2f;
		private const float MaxBodyGrabDistanceInfinitePsi = 26f;
		/// <summary>
		/// Ray length GetHeldPlayer uses to find a player in front of the eye.
		/// </summary>
		private const float MaxPlayerGrabDistance = 18f;
		private const float GrabbedPlayerChargeKillInterval = 2f;
        private const float PsiDistortionFadeOutSpeed = 5f;
		private const float PsiDistortionFadeInSpeed  = 2f;
        private const int PrimaryPsiDepletion_Small = 1;
        private const int PrimaryPsiDepletion_Player = 8;
        private const float PrimaryPsiDepletionInterval = 0.5f;
        /// <summary>
        /// Pull ray length and push sphere radius. Both are doubled while the owner has infinite
        /// psi: 21 becomes 42 and 16 becomes 32.
        /// </summary>
        private const float PsiPullRange = 21f;
        private const float PsiPushRange = 16f;
        /// <summary>
        /// Bounds CalculateForceFractionForActor uses to map view angle to a force factor.
        /// MaxPsiPower also scales the minimum hold distance of pulled players.
        /// </summary>
        private const float MinPsiPower = 0f;
        private const float MaxPsiPower = 1.5f;
        private const float MinPsiAngle = 30f;
        private const float MaxPsiAngle = 180f;

		/// <summary>
		/// Prop frames of the shared first-person model. They are hidden once in Precache; OnRender
		/// then shows them per frame depending on grenade or mine throws, the alt reload and the
		/// psi power-up animation.
		/// </summary>
		static MModelFrame fpvImpactGrenadeFrame;
		static MModelFrame fpvGravityGrenadeFrame;
		static MModelFrame fpvGravityGrenadeTriggerFrame;
		static MModelFrame fpvProximityMineFrame;
		static MModelFrame fpvProximityMineTriggerFrame;
        static MModelFrame fpvLeftHandBone;
        /// <summary>
        /// Filled in Precache in the same order as fpvLeftHandBoneNames. HDRRender draws one small
        /// glow billboard at each of these joints.
        /// </summary>
        static MModelFrame[] fpvLeftHandBones;
		static MModelFrame[] fpvSyringeFrames = new MModelFrame[3];
		
        #region Animation Indices
        /// <summary>
        /// Indices returned by LoadAnimation on the shared first-person model. The Left and Right
        /// variants load the same file restricted to one hand's frame list, so each hand can play a
        /// different clip at the same time.
        /// </summary>
        static int AnimIdleLeft;
        static int AnimIdleRight;
		static int AnimPrimaryFireLeft;
		static int AnimPrimaryFireRight;
		static int AnimPrimaryReload;
		static int AnimThrowGrenade;
		static int AnimThrowProxMine;
        static int AnimZoomIn;
        static int AnimZoomOut;
        static int AnimPistolWhip;
        static int AnimHolster;
        static int AnimSwitchTo;
        static int AnimSecondaryFireLeft;
		static int AnimSecondaryFireRight;
		static int AnimSecondaryReload;
        static int AnimPsyPowerAttractContact;
        static int AnimPsyPowerAttractHoldLoop;
		static int AnimPsyPowerAttractCloseLoop;
		static int AnimPsyPowerAttractLoop;
		static int AnimPsyPowerAttractFarLoop;
		static int AnimPsyPowerAttractStart;
		static int AnimPsyPowerHyperCharge;		
		static int AnimPsyPowerHyperChargeLoop;
		static int AnimPsyPowerPushLoopShield;
		static int AnimPsyPowerPushStart;
		static int AnimPsyPowerReady;
		static int AnimPsyPowerUp;
        static int TPV_AnimReloadSecondary;
        #endregion

        /// <summary>
        /// Clip currently assigned to each hand of the shared first-person model; -1 means none has
        /// been played yet. Every PlayFPVAnimation variant reads and updates these. OnRender shows
        /// the syringes only when both hold AnimPsyPowerUp.
        /// </summary>
        protected static int CurrentLeftHandAnim = -1;
        protected static int CurrentRightHandAnim = -1;

        static public string ClassName = "AssaultRifle";
        /// <summary>
        /// Passed into MPrecacher.Precache and replaced by its result the first time Precache runs.
        /// </summary>
        static bool HasCached = false;
		/// <summary>
		/// OnRender applies the first-person pair to the eye transform and the third-person pair to
		/// the owner's gun bone.
		/// </summary>
		static MVector FirstPersonRotationOffset = new MVector(0, 0, 0);
		static MVector FirstPersonLocationOffset = new MVector(-0.05f, 0.085f, 0);
		static MVector ThirdPersonRotationOffset = new MVector(90, 180, 0);
		static MVector ThirdPersonLocationOffset = new MVector(0, 0, 0);
		static MVector FPVmuzzleFlashOffset = new MVector(0, 0, 0);
        /// <summary>
        /// Muzzle frame of the shared first-person model. In first person its combined transform
        /// places tracers, shells, smoke and the flash billboard.
        /// </summary>
        protected internal static MModelFrame FPVMuzzleFlashBone = null;
        static MVector FPVMuzzleFlashLightOffset = new MVector(-0.25f, 1.5f, -0.5f);
        static MVector TPVMuzzleFlashLightOffset = new MVector(0.1f, 0.77f, 1.0f);
        static MVector TPVmuzzleFlashOffset = new MVector(0, 0.09f, 0.67f);
        static MVector PsiLightOffset = new MVector(-0.3f, 0.2f, 1.7f);
        /// <summary>
        /// Index 0 is the unzoomed view. ThirdUse reaches index 1 after the zoom delay,
        /// Server_ZoomIn steps 70 to 50 to 30, and Server_ZoomOut steps back but stops at 70; only
        /// ThirdUse or Server_DisableZoom returns to 90.
        /// </summary>
        static int[] ZoomFOV = new int[] { 90, 70, 50, 30 };
        static MVector FPVbulletShellOffset = new MVector(-0.220f, -0.750f, 0.1f);
        static MVector TPVbulletShellOffset = new MVector(0.014f, 0f, 0.23f); 
        static MVector Smoke1LocOffset = new MVector(0, 0.0647f, 0.37f);
        static MVector Smoke2LocOffset = new MVector(0, 0.09f, 0.67f);
        /// <summary>
        /// The flash is drawn while Seconds minus LastFireTime is under MuzzleFlashTime divided by
        /// SpeedScale. For example, at SpeedScale 0.5 it lasts 0.1 s.
        /// </summary>
        static float MuzzleFlashTime = 0.05f;

        static MVector smokeUpVelocity = new MVector(0, 0.3f, 0);
        static MVector locOffset = new MVector(0.05f, 0.24f, -0.03f);
        static MVector TPVpsiGlowBillboardOffset = new MVector(0.12f, 0.075f, 0);
        /// <summary>
        /// Precached when the type initializes. The first-person model is one shared object that
        /// HDRRender draws directly; the third-person model is instanced per rifle in the
        /// constructor.
        /// </summary>
        static MModel StaticFPVModel = MPrecacher.PrecacheModel(ClassName, "R5_Styx.reb", false);
        static MModel StaticTPVModel = MPrecacher.PrecacheModel(ClassName, "R5_Styx_TPV.reb", false);
        static MVector FPVhandBillboardOffset = new MVector(0.08f, 0, 0.015f);
        static MVector FPVDistortionOffset = new MVector(0.1f, 0.08f, 0.05f);
        /// <summary>
        /// Scratch matrix reused for every auxiliary muzzle laser in OnRender instead of allocating
        /// one per laser.
        /// </summary>
        static MMatrix AuxRot = new MMatrix();
        /// <summary>
        /// LED display colours: the first is used for empty or unavailable ammo, the second for
        /// normal readouts.
        /// </summary>
        static MVector OutAmmoColorVector = new MVector(1, 0, 0);
        static MVector NormalColorVector = new MVector(0.5f, 1, 1);
        /// <summary>
        /// Both are rotated by the eye rotation in AltUse. The velocity gives the grenade 7 units
        /// up and 28 forward, on top of the owner's velocity.
        /// </summary>
        static MVector ImpactGrenadeSpawnOffset = new MVector(0.285f, -0.2f, 1.6f);
        static MVector ImpactGrendeSpawnVelocity = new MVector(0, 7, 28);
        static MMaterial EffectMat = MPrecacher.PrecacheMaterial(ClassName, "PsiHandDistortion.xml", 10);
        static MMaterial EffectMatB = MPrecacher.PrecacheMaterial(ClassName, "PsiHandDistortionB.xml", 20);
        static MMaterial[] MuzzleFlashMatFPV = new MMaterial[] { 
			MPrecacher.PrecacheMaterial(ClassName, "R5_Flash1.xml"),
			MPrecacher.PrecacheMaterial(ClassName, "R5_Flash2.xml"),
			MPrecacher.PrecacheMaterial(ClassName, "R5_Flash3.xml")					
				};
        /// <summary>
        /// The glow billboards pick one of these at random every frame, which makes the glow
        /// flicker.
        /// </summary>
        static MMaterial[] GlowTexture = new MMaterial[] { 
                MPrecacher.PrecacheMaterial(ClassName, "PsiColor0.xml"),
                MPrecacher.PrecacheMaterial(ClassName, "PsiColor1.xml"),
                MPrecacher.PrecacheMaterial(ClassName, "PsiColor2.xml") 
        };
		
        static MMaterial MuzzleFlashTexTPV = MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflash_tpv.xml");
        static MMaterial[] MuzzleTexturesTPV = new MMaterial[] { MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflash_tpv.xml"),
																 MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflash01_tpv.xml") };
        static MMaterial MuzzleFlashBlueTexTPV = MPrecacher.PrecacheMaterial(ClassName, "ARmuzzleflashblue_tpv.xml");
		static MMaterial[] MuzzleFlameTexTPV = new MMaterial[] 
														{ MPrecacher.PrecacheMaterial(ClassName, "R5_Flame01.xml"),
														  MPrecacher.PrecacheMaterial(ClassName, "R5_Flame02.xml"),
														  MPrecacher.PrecacheMaterial(ClassName, "R5_Flame03.xml") };
        #region Icon Textures
        static MTexture ScopeOverlayTex = MPrecacher.PrecacheTexture(ClassName, "ARscope.dds");
		static MTexture ScopeOverlayFX1 = MPrecacher.PrecacheTexture(ClassName, "ScopeFX_01.dds");
		static MTexture ScopeOverlayFX2 = MPrecacher.PrecacheTexture(ClassName, "ScopeFX_02.dds");
		static MTexture ScopeOverlayFX3 = MPrecacher.PrecacheTexture(ClassName, "ScopeFX_03.dds");
        static MMaterial MuzzleFlareCoronaTex = MPrecacher.PrecacheMaterial(ClassName, "Corona.xml");
        static MTexture StaticIconTex = MPrecacher.PrecacheTexture(ClassName, "hud_weapon_styx.dds");
        static MTexture StaticIconTexOutline = MPrecacher.PrecacheTexture(ClassName, "hud_weapon_styx_outline.dds");
        /// <summary>
        /// Indexed by decimal digit. OnRender picks the tens and ones textures for the two ammo
        /// LEDs.
        /// </summary>
        static MTexture[] DisplayNumbers = new MTexture[] {
                MPrecacher.PrecacheTexture(ClassName, "Display_0.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_1.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_2.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_3.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_4.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_5.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_6.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_7.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_8.tga"),
                MPrecacher.PrecacheTexture(ClassName, "Display_9.tga")
        };
        #endregion

        #region Sounds
        /// <summary>
        /// Per-instance clones of ShootSounds, played on GunEmitter when the owner is not the local
        /// player. The local player hears the static 2D versions instead.
        /// </summary>
        MSound[] SndShootSounds = new MSound[] { new MSound(), new MSound(), new MSound() };
        static MSound[] ShootSounds = new MSound[] {
										MPrecacher.PrecacheSound(ClassName, "ARshoot1a.wav", false),
										MPrecacher.PrecacheSound(ClassName, "ARshoot1c.wav", false),
										MPrecacher.PrecacheSound(ClassName, "ARshoot1e.wav", false)
								 };
		static MSound[] ShootSounds2D = new MSound[] {
										MPrecacher.PrecacheSound(ClassName, "ARshoot1a_2D.wav", true),
										MPrecacher.PrecacheSound(ClassName, "ARshoot1c_2D.wav", true),
										MPrecacher.PrecacheSound(ClassName, "ARshoot1e_2D.wav", true)
								 };
        /// <summary>
        /// Per-instance sound clones made in the constructor and disposed in DisposeResources; the
        /// static precached originals are never disposed here.
        /// </summary>
        MSound SndPistolWhipSound = new MSound();
		static MSound PistolWhipSound = MPrecacher.PrecacheSound(ClassName, "ARwhip.wav", false);
        static MSound ReloadSound = MPrecacher.PrecacheSound(ClassName, "ARreload.wav", false);
		static MSound ReloadSound2D = MPrecacher.PrecacheSound(ClassName, "ARreload_2D.wav", true);
        MSound SndZoomSound = new MSound();
		static MSound ZoomSound = MPrecacher.PrecacheSound(ClassName, "ARzoom.wav", false);
		static MSound ZoomSound2D = MPrecacher.PrecacheSound(ClassName, "ARzoom_2D.wav", true);
		static MSound ReloadAltSound = MPrecacher.PrecacheSound(ClassName, "AltFire_reload.wav", false);
		static MSound ReloadAltSound2D = MPrecacher.PrecacheSound(ClassName, "AltFire_reload_2D.wav", true); 
        MSound SndAltFireSound = new MSound();
		static MSound AltFireSound = MPrecacher.PrecacheSound(ClassName, "AltFire_shoot.wav", false);
		static MSound AltFireSound2D = MPrecacher.PrecacheSound(ClassName, "AltFire_shoot_2D.wav", true);
        MSound SndPsiPushChargeUp = new MSound();
        MSound SndPsiPushChargeDown = new MSound();
        MSound SndPsiPushChargeLoop = new MSound();
        static MSound PsiPushChargeUp = MPrecacher.PrecacheSound(ClassName, "PSI_push_start.wav", false);
        static MSound PsiPushChargeDown = MPrecacher.PrecacheSound(ClassName, "PSI_push_end.wav", false);
        static MSound PsiPushLoop = MPrecacher.PrecacheSound(ClassName, "PSI_push_loop.wav", false);
        MSound SndPsiPullChargeUp = new MSound();
        MSound SndPsiPullChargeDown = new MSound();
        MSound SndPsiPullChargeLoop = new MSound();
        static MSound PsiPullChargeUp = MPrecacher.PrecacheSound(ClassName, "PSI_pull_start.wav", false);
        static MSound PsiPullChargeDown = MPrecacher.PrecacheSound(ClassName, "PSI_pull_end.wav", false);
        static MSound PsiPullLoop = MPrecacher.PrecacheSound(ClassName, "PSI_pull_loop.wav", false);
        MSound SndPsiCacheChargeUp = new MSound();
        MSound SndPsiCacheLoop = new MSound();
        MSound SndPsiCacheChargeDown = new MSound();
        static MSound PsiCacheChargeUp = MPrecacher.PrecacheSound(ClassName, "PSI_chargestart.wav", false);
        static MSound PsiCacheLoop = MPrecacher.PrecacheSound(ClassName, "PSI_chargeloop.wav", false);
        static MSound PsiCacheChargeDown = MPrecacher.PrecacheSound(ClassName, "PSI_chargepush.wav", false);
        static MSound PsiPushChargeUp2D = MPrecacher.PrecacheSound(ClassName, "PSI_push_start_2D.wav", true);
        static MSound PsiPushChargeDown2D = MPrecacher.PrecacheSound(ClassName, "PSI_push_end_2D.wav", true);
        static MSound PsiPushLoop2D = MPrecacher.PrecacheSound(ClassName, "PSI_push_loop_2D.wav", true);
        static MSound PsiPullChargeUp2D = MPrecacher.PrecacheSound(ClassName, "PSI_pull_start_2D.wav", true);
        static MSound PsiPullChargeDown2D = MPrecacher.PrecacheSound(ClassName, "PSI_pull_end_2D.wav", true);
        static MSound PsiPullLoop2D = MPrecacher.PrecacheSound(ClassName, "PSI_pull_loop_2D.wav", true);
        static MSound PsiCacheChargeUp2D = MPrecacher.PrecacheSound(ClassName, "PSI_chargestart_2D.wav", true);
        static MSound PsiCacheLoop2D = MPrecacher.PrecacheSound(ClassName, "PSI_chargeloop_2D.wav", true);
        static MSound PsiCacheChargeDown2D = MPrecacher.PrecacheSound(ClassName, "PSI_chargepush_2D.wav", true);
        static MSound StaticInfinitePsiCriticalSound = MPrecacher.PrecacheSound(ClassName, "PSI_lowindicator_loop_2D.wav", true);

        /// <summary>
        /// Each pair joins a per-instance 3D clone with its static 2D counterpart. Callers pass a
        /// flag (IsInFirstPerson, or IsLocalPlayer for zoom) to PlaySoundPair and
        /// UpdatePlayingSound.
        /// </summary>
        MSoundPair SndPsiPushChargeUpPair = new MSoundPair();
        MSoundPair SndPsiPushChargeDownPair = new MSoundPair();
        MSoundPair SndPsiPushChargeLoopPair = new MSoundPair();
        MSoundPair SndPsiPullChargeUpPair = new MSoundPair();
        MSoundPair SndPsiPullChargeDownPair = new MSoundPair();
        MSoundPair SndPsiPullChargeLoopPair = new MSoundPair();
        MSoundPair SndPsiCacheChargeUpPair = new MSoundPair();
        MSoundPair SndPsiCacheLoopPair = new MSoundPair();
        MSoundPair SndPsiCacheChargeDownPair = new MSoundPair();
        MSoundPair SndAltFireSoundPair = new MSoundPair();
        MSoundPair SndZoomSoundPair = new MSoundPair();
        #endregion

        /// <summary>
        /// Consecutive shots in the current burst. Tick increments it after each Use and resets it
        /// when not firing; it drives the recoil ramp and the every-other-shot tracer.
        /// </summary>
        int shotCounter = 0;
        /// <summary>
        /// Server countdown from pressing zoom at 90 until the FOV becomes 70. While it is nonzero,
        /// CanUse, CanUsePsiPower, Reload and grenade throws are blocked.
        /// </summary>
        public float zoomTimer = 0f;
        /// <summary>
        /// Third-person muzzle flash laser. OnRender hides it each frame and shows it again only
        /// inside the flash window.
        /// </summary>
        FXSystemHash MuzzleLaserSystem;

        protected MLight MyPsiLight = null;
        protected MModelFrame ClipModelFrame;
        protected    MSoundEmitter GunEmitter     = new MSoundEmitter();
        protected    MSoundEmitter PistolWhipEmitter = new MSoundEmitter();

        MVector BulletRichochetDirection = new MVector(0.2f, 0.2f, 0.2f);
        /// <summary>
        /// View-projection of the previous frame for motion blur. MotionBlurRender overwrites it
        /// after each draw.
        /// </summary>
        MMatrix lastVP = new MMatrix();

        /// <summary>
        /// Used for the psi parts of this weapon
        /// </summary>
        private float m_WristBoneRotation;
        /// <summary>
        /// Carries the pull distance factor, between -2 and 2, to clients. On the server the setter
        /// also sends it reliably with the wrist-angle id; on clients the received value goes
        /// through the same setter, but IsServer is false there, so nothing is resent.
        /// </summary>
        protected float WristBoneRotation
        {
            get { return m_WristBoneRotation; }
            set
            {
                m_WristBoneRotation = value;
                // Only the server broadcasts. Assigning the property on a client changes the local
                // value only.
                if (MyWorld.IsServer)
                {
                    WriteMessageType(MSGID_ASSAULTRIFLE_WRIST_ANGLE, MNetworkActor.PACKET_RELIABLE);
                    WriteFloat(m_WristBoneRotation, MNetworkActor.PACKET_RELIABLE);
                }
            }
        }

        /// <summary>
        /// Keep track of the object/player that is currently held by the psi pull
        /// </summary>
        public int HeldObjectID = -1;
        /// <summary>
        /// Server-side id of the player or object last grabbed, or -1. Tick and DisposeResources
        /// use it to clear a player's psi-grabbed status once the pull ends or the target changes.
        /// </summary>
        public int LastHeldObjectID = -1;
        /// <summary>
        /// A negative value means the mode was not active last tick. Tick then sets the START sound
        /// state and stores the current time; later ticks use LOOP.
        /// </summary>
        float LastPsiPushTime = -999;
		float LastPsiPullTime = -999;

        /// <summary>
        /// Once push or pull ends, its charge-up and loop sounds stop when this much time has
        /// passed since fChargeDownElapsed.
        /// </summary>
        float fPushTimeDelay = 0.2f;
		float fPullTimeDelay = 0.2f;
		/// <summary>
		/// A new pull wave starts only when the previous one has ended and more than 2 s have
		/// passed since this time.
		/// </summary>
		float LastPsiPullWaveTime = MHelpers.Seconds;
        /// <summary>
        /// Wave timers run from 1 down to 0 and drive the size and alpha of the second distortion
        /// decal. While any of them is above 0, Tick does not fade DistortionEffectOpacity.
        /// </summary>
        float PsiCacheWaverTimer = 0;
        float PsiPushWaverTimer = 0;
        float PsiPullWaverTimer = 0;
        /// <summary>
        /// Start of the left-hand psi-ready window. Reload and alt reload set it to -9999 so the
        /// window ends at once.
        /// </summary>
        float LastPsyAnimTime = -9999;
        /// <summary>
        /// Length of the cancel-reload window. It is also the blend time of the idle animations
        /// played on cancel.
        /// </summary>
        float CancelReloadTime = 0.5f;

        /// <summary>
        /// Sign of the scope overlay spin: +1 when the FOV widens, -1 when it narrows.
        /// </summary>
        int ZoomInOutFX = 1;
        float ScopeRotation;

        FXSystemHash PsiDistortionDecal;
        FXSystemHash PsiDistortionDecalB;

        /// <summary>
        /// Opacity of the overlays that burn over the Psi hand
        /// </summary>
        float DistortionEffectOpacity = 0;

        /// <summary>
        /// Five blue lasers fanned around the third-person muzzle during a flash.
        /// </summary>
        FXSystemHash[] AuxMuzzleLaserSystem = new FXSystemHash[5];
        /// <summary>
        /// Used for the muzzle flash billboards
        /// </summary>
        float LastMuzzleFlashRotation;
		/// <summary>
		/// Rolled once per shot in Use and reused by the renderers for the whole flash, so the
		/// flash keeps one look across frames. The alpha is already scaled to 0-255.
		/// </summary>
		float LastMuzzleFlashSize;
		float LastMuzzleFlashAlpha;
		int LastMuzzleFlashTextureIndex;

        /// <summary>
        /// 90 means unzoomed. Most zoom, fire and psi logic tests exact equality with 90.
        /// </summary>
        float currentFOV = 90;

        bool bIsZooming = false;
		/// <summary>
		/// Per-mode sound bookkeeping. The bWasUsing flags record which mode was active last tick
		/// so Tick can detect a switch. The PlayLoop flags mark that the loop has started, and the
		/// PlayEnd flags mark that the end was handled, which makes Tick stop the sounds.
		/// </summary>
		eCFPsiSoundStates PsiPushSoundState;
        bool bWasUsingPushPsi = false;
        bool bPushPlayLoop = false;
        bool bPushPlayEnd = false;
		eCFPsiSoundStates PsiPullSoundState;
        bool bWasUsingPullPsi = false;
        bool bPullPlayLoop = false;
        bool bPullPlayEnd = false;
		eCFPsiSoundStates PsiCacheSoundState;
        bool bWasUsingCachePsi = false;
        bool bCachePlayLoop = false;
        bool bCachePlayEnd = false;
        bool bStartCacheSound = false;
        /// <summary>
        /// Time the most recent psi mode ended. Push, pull and cache share it.
        /// </summary>
        float fChargeDownElapsed = 0;
		/// <summary>
		/// Set once UpdatePsiSounds has stopped every psi sound for an ownerless rifle, so the stop
		/// runs only once until an owner returns.
		/// </summary>
		bool bDead = false;
		/// <summary>
		/// Tell the first tick of push or pull, which plays the start clip, apart from later ticks,
		/// which play the loop. They are cleared when the ready window ends.
		/// </summary>
		bool WasPlayingPushLoop = false;
		bool WasPlayingHoldLoop = false;

		float fPsiStartTime = 0;
		/// <summary>
		/// Crossfade state shared by push, pull and cache when a charge-up sound hands over to its
		/// loop.
		/// </summary>
		float fFadeInVolume = 0.0f;
		float fFadeOutVolume = 1.0f;
		float fElapsedFadeTime = 0;

		/// <summary>
		/// True while the local low-psi warning loop is playing.
		/// </summary>
		bool bCriticalInfinitePsiLevel = false;

		/// <summary>
		/// Set by Reload. Tick spawns one DropClip once the reload animation passes 1.5 and clears
		/// it. OnRender hides the clip frame after the drop until the animation reaches 2.3.
		/// </summary>
		bool DoDropClip = false;
        float LastCancelReloadingTime = 0;
		bool doingCancelReloading = false;
		/// <summary>
		/// Latch so a held zoom input triggers ThirdUse only once. Server_NotThirdUsing and
		/// Server_DisableZoom clear it.
		/// </summary>
		bool HaveThirdUsed = false;
		/// <summary>
		/// Makes the next ThirdUse force the FOV back to 90 and skip most of its guards.
		/// </summary>
		bool DisableZoom = false;
		float LastAltFireTime = 0;
        /// <summary>
        /// Marks an alt reload whose animation and sound have not started yet. Tick starts them 0.5
        /// s after LastAltFireTime.
        /// </summary>
        bool ChargeAlt = false;
		/// <summary>
		/// Owned by the server. SetAltReloadState sends it, and clients read it from the
		/// reload-state message.
		/// </summary>
		bool IsAltLoaded = true;
		bool IsDoingAltReloading = false;
		float LastFOVChangeTime = 0;
		float LastPistolWhipTime = 0;
		/// <summary>
		/// Set by PistolWhip on the server. Tick applies the hit 0.43 s later.
		/// </summary>
		bool  Server_DoPistolWhipHit = false;
		float LastThrowProxMineTime = 0;
        float LastGrabbedPlayerTime = 0;
        float LastPrimaryPsiDepletionTime = 0;

		float	LastPsiPushWaveTime = 0;
        float PsiPullDistanceFactor = 0;
        float LastInfinitePsiPowerTime = 0;

        /// <summary>
        /// Pull targets must be lighter than this unless the owner has infinite psi, and push skips
        /// heavier actors under the same rule.
        /// </summary>
        public static int		MaximumHoldingMass = 40;
        /// <summary>
        /// Raises the point a pulled player is held at by 0.85 so the body is not dragged along the
        /// eye line.
        /// </summary>
        static MVector PlayerHoldLocOffset = new MVector(0.0f, 0.85f, 0.0f);
        static float force_vall = 75.0f;
        /// <summary>
        /// Air push adds 20 units per second of velocity, scaled by DeltaTime.
        /// </summary>
        static float ms_fMaxAirPsiPushSpeed = 45f;
        static float ms_fAirPsiPushSpeed = 20f;

		/// <summary>
		/// Used as the upper bound of Random.Next when picking a whiz sound, so it must not exceed
		/// the array length.
		/// </summary>
		static int NumBulletWhizSounds = 10;

		static MSound[] BulletWhizSounds = new MSound[] {
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz1.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz2.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz3.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz4.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz5.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz6.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz7.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz8.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz9.wav", false),
										MPrecacher.PrecacheSound(ClassName, "bullet_whiz10.wav", false)
								 };

        /// <summary>
        /// Frame name masks built in Precache. Animations loaded with a mask affect only those
        /// frames, which lets each hand play its own clip.
        /// </summary>
        static public ArrayList RightHandFrameNames = new ArrayList();
        static public ArrayList LeftHandFrameNames = new ArrayList();
        static public ArrayList BothHandFrameNames = new ArrayList();

        /// <summary>
        /// Same order as fpvLeftHandBones, which Precache builds from these names.
        /// </summary>
        static string[] fpvLeftHandBoneNames = new string[] {
               "Bip01_L_Finger0",
            "Bip01_L_Finger01",
            "Bip01_L_Finger02",
            "Bip01_L_Finger0Nub",
            "Bip01_L_Finger1",
            "Bip01_L_Finger11",
            "Bip01_L_Finger12",
            "Bip01_L_Finger1Nub",
            "Bip01_L_Finger2",
            "Bip01_L_Finger21",
            "Bip01_L_Finger22",
            "Bip01_L_Finger2Nub",
            "Bip01_L_Finger3",
            "Bip01_L_Finger31",
            "Bip01_L_Finger32",
            "Bip01_L_Finger3Nub",
            "Bip01_L_Finger4",
            "Bip01_L_Finger41",
            "Bip01_L_Finger42",
            "Bip01_L_Finger4Nub"
            
        };

        public AssaultRifle(MWorld world)
            : base(world)
		{
            // The static frames, animation indices and name lists must exist before this instance
            // uses them.
            Precache();
            // Ammo is the loaded magazine and ClipAmmo the reserve. Automatic reloading is off
            // because StartFiring and Tick call Reload themselves.
            Ammo = 60;
            MaxAmmo = 60;
            ClipAmmo = 180;
            MaxClipAmmo = 180;
            bAutoReloading = false;
            
            IconTexture = StaticIconTex;
            IconTextureOutline = StaticIconTexOutline;

            TotalReloadTime = 3.3f;

            MyModel = new MModel();
			// Each rifle gets its own instance of the third-person model, so its animation and
			// transform are independent of other rifles.
			StaticTPVModel.CreateNewInstance(MyModel);
            MyModel.OnlyRootFrameCulling = true;
            AutoUpdateModelTransformation = false;
            CollisionFlags = COLLISION_FLAGS.NO_PAWN_COLLISION;
			
            // Third-person magazine frame, hidden during part of the reload in OnRender.
            ClipModelFrame = MyModel.GetModelFrame("R5_Styx_ammo");

            // Effects are created hidden. OnRender hides them every frame and shows them only when
            // they apply.
            MuzzleLaserSystem = MFXManager.AddLaser(MyWorld, MuzzleFlashTexTPV, MHelpers.ColorFromRGBA(255, 255, 255, 255), 0.05f, MHelpers.NullVector, MHelpers.VectorForward);
			MFXManager.SetEffectHidden(MuzzleLaserSystem, true);
            for (int i = 0; i < AuxMuzzleLaserSystem.Length; i++)
            {
                AuxMuzzleLaserSystem[i] = MFXManager.AddLaser(MyWorld, MuzzleFlashBlueTexTPV, MHelpers.ColorFromRGBA(255, 255, 255, 255), 0.05f, MHelpers.NullVector, MHelpers.VectorForward);
                MFXManager.SetEffectHidden(AuxMuzzleLaserSystem[i], true);
            }
			
			PsiDistortionDecal = MFXManager.AddSurfaceDecalHash(MyWorld, EffectMat, MHelpers.FullBrightColor, MHelpers.NullVector, MHelpers.NullVector, 0.25f, -1, 0);
			MFXManager.SetEffectHidden(PsiDistortionDecal, true);
			PsiDistortionDecalB = MFXManager.AddSurfaceDecalHash(MyWorld, EffectMatB, MHelpers.FullBrightColor, MHelpers.NullVector, MHelpers.NullVector, 0.25f, -1, 0);
			MFXManager.SetEffectHidden(PsiDistortionDecalB, true);


            // Left-hand psi light. PreRender shows it only while DistortionEffectOpacity is above
            // 0.
            MyPsiLight = new MLight(MyWorld);
            MyPsiLight.Diffuse.Set(MHelpers.ColorFromRGBA(145, 200, 255, 255));
            MyPsiLight.Range = 10.0f;
            MyPsiLight.IsHidden = true;


            // Clone the static sounds so each rifle can play, stop and reset its own copies.
            SndShootSounds[0].Clone(ShootSounds[0]);
            SndShootSounds[1].Clone(ShootSounds[1]);
            SndShootSounds[2].Clone(ShootSounds[2]);
            SndPistolWhipSound.Clone(PistolWhipSound);
            SndZoomSound.Clone(ZoomSound);
            SndAltFireSound.Clone(AltFireSound);
            SndPsiPullChargeUp.Clone(PsiPullChargeUp);
            SndPsiPullChargeDown.Clone(PsiPullChargeDown);
            SndPsiPullChargeLoop.Clone(PsiPullLoop);
            SndPsiPushChargeUp.Clone(PsiPushChargeUp);
            SndPsiPushChargeDown.Clone(PsiPushChargeDown);
            SndPsiPushChargeLoop.Clone(PsiPushLoop);
            SndPsiCacheChargeUp.Clone(PsiCacheChargeUp);
            SndPsiCacheLoop.Clone(PsiCacheLoop);
            SndPsiCacheChargeDown.Clone(PsiCacheChargeDown);

            // The last argument is the base volume; the zoom pair plays at 0.7.
            SndPsiPushChargeUpPair.SetSounds(SndPsiPushChargeUp, PsiPushChargeUp2D, MSoundFlags.NONE, 1);
            SndPsiPushChargeLoopPair.SetSounds(SndPsiPushChargeLoop, PsiPushLoop2D, MSoundFlags.LOOP, 1);
            SndPsiPushChargeDownPair.SetSounds(SndPsiPushChargeDown, PsiPushChargeDown2D, MSoundFlags.NONE, 1);
            SndPsiPullChargeUpPair.SetSounds(SndPsiPullChargeUp, PsiPullChargeUp2D, MSoundFlags.NONE, 1);
            SndPsiPullChargeLoopPair.SetSounds(SndPsiPullChargeLoop, PsiPullLoop2D, MSoundFlags.LOOP, 1);
            SndPsiPullChargeDownPair.SetSounds(SndPsiPullChargeDown, PsiPullChargeDown2D, MSoundFlags.NONE, 1);
            SndPsiCacheChargeUpPair.SetSounds(SndPsiCacheChargeUp, PsiCacheChargeUp2D, MSoundFlags.NONE, 1);
            SndPsiCacheLoopPair.SetSounds(SndPsiCacheLoop, PsiCacheLoop2D, MSoundFlags.LOOP, 1);
            SndPsiCacheChargeDownPair.SetSounds(SndPsiCacheChargeDown, PsiCacheChargeDown2D, MSoundFlags.NONE, 1);
            SndAltFireSoundPair.SetSounds(SndAltFireSound, AltFireSound2D, MSoundFlags.NONE, 1);
            SndZoomSoundPair.SetSounds(SndZoomSound, ZoomSound2D, MSoundFlags.NONE, 0.7f);

            MyModel.UpdateMatricesOnlyInView = true;
            MyModel.UpdateBBoxMeshOnly = true;
            MyModel.OnlyRootFrameCulling = true;
            // Fixed local bounding box for culling, used with the root-frame-only and in-view
            // update settings.
            MyModel.SetUserBBox(new MVector(-0.05f, -0.1f, -0.2f), new MVector(0.05f, 0.1f, 0.6f));
		}

        private static bool initStatics = false;
		/// <summary>
		/// Runs its body only once per process, guarded by initStatics. It resolves shared frames,
		/// builds the per-hand frame masks and loads every first-person animation with the right
		/// mask.
		/// </summary>
		public static void Precache()
        {
            if (!initStatics)
            {
                initStatics = true;
                HasCached = MPrecacher.Precache(ClassName, HasCached);

                // Prop frames start hidden; OnRender decides their visibility each frame.
                fpvImpactGrenadeFrame = StaticFPVModel.GetModelFrame("polySurfaceShape11");
                fpvImpactGrenadeFrame.IsHidden = true;

                fpvGravityGrenadeFrame = StaticFPVModel.GetModelFrame("polySurfaceShape3");
                fpvGravityGrenadeFrame.IsHidden = true;
                fpvGravityGrenadeTriggerFrame = StaticFPVModel.GetModelFrame("polySurfaceShape4");
                fpvGravityGrenadeTriggerFrame.IsHidden = true;

                fpvProximityMineFrame = StaticFPVModel.GetModelFrame("polySurfaceShape5");
                fpvProximityMineFrame.IsHidden = true;
                fpvProximityMineTriggerFrame = StaticFPVModel.GetModelFrame("polySurfaceShape6");
                fpvProximityMineTriggerFrame.IsHidden = true;

                fpvSyringeFrames[0] = StaticFPVModel.GetModelFrame("polySurfaceShape12");
                fpvSyringeFrames[0].IsHidden = true;
                fpvSyringeFrames[1] = StaticFPVModel.GetModelFrame("polySurfaceShape13");
                fpvSyringeFrames[1].IsHidden = true;
                fpvSyringeFrames[2] = StaticFPVModel.GetModelFrame("polySurfaceShape14");
                fpvSyringeFrames[2].IsHidden = true;

                fpvLeftHandBone = StaticFPVModel.GetModelFrame("Bip01_L_Hand");
                fpvLeftHandBones = new MModelFrame[fpvLeftHandBoneNames.Length];
                for (int i = 0; i < fpvLeftHandBoneNames.Length; i++)
                    fpvLeftHandBones[i] = StaticFPVModel.GetModelFrame(fpvLeftHandBoneNames[i]);

                // EnumerateFrames on the clavicle's first child collects the arm's descendants;
                // the clavicle itself is then added by name.
                ArrayList list = StaticFPVModel.GetModelFrame("Bip01_R_Clavicle").FrameFirstChild.EnumerateFrames();
                foreach (MModelFrame mf in list) RightHandFrameNames.Add(mf.Name);
                RightHandFrameNames.Add("Bip01_R_Clavicle");

                list = StaticFPVModel.GetModelFrame("Bip01_L_Clavicle").FrameFirstChild.EnumerateFrames();
                foreach (MModelFrame mf in list) LeftHandFrameNames.Add(mf.Name);
                LeftHandFrameNames.Add("Bip01_L_Clavicle");

                // The two-hand mask is both arms plus the grenade, mine, impact grenade and
                // syringe subtrees, which two-hand clips also move.
                foreach (string name in LeftHandFrameNames) BothHandFrameNames.Add(name);
                foreach (string name in RightHandFrameNames) BothHandFrameNames.Add(name);

                list = StaticFPVModel.GetModelFrame("gravity_grenade").FrameFirstChild.EnumerateFrames();
                foreach (MModelFrame mf in list) BothHandFrameNames.Add(mf.Name);
                BothHandFrameNames.Add("gravity_grenade");

                list = StaticFPVModel.GetModelFrame("gravity_grenade_lock").FrameFirstChild.EnumerateFrames();
                foreach (MModelFrame mf in list) BothHandFrameNames.Add(mf.Name);
                BothHandFrameNames.Add("gravity_grenade_lock");

                list = StaticFPVModel.GetModelFrame("proximity_mine").FrameFirstChild.EnumerateFrames();
                foreach (MModelFrame mf in list) BothHandFrameNames.Add(mf.Name);
                BothHandFrameNames.Add("proximity_mine");

                list = StaticFPVModel.GetModelFrame("styx_impactgrenade").FrameFirstChild.EnumerateFrames();
                foreach (MModelFrame mf in list) BothHandFrameNames.Add(mf.Name);
                BothHandFrameNames.Add("styx_impactgrenade");

                list = StaticFPVModel.GetModelFrame("syringebody").FrameFirstChild.EnumerateFrames();
                // Syringe frames are taken out of the left-hand mask so left-hand clips do not
                // move them. The loop breaks right after Remove because changing an ArrayList
                // during foreach would throw on the next step.
                foreach (MModelFrame mf in list) 
				{
                    BothHandFrameNames.Add(mf.Name);
					foreach (string name in LeftHandFrameNames) 
					{
						if (name == mf.Name)
						{ 
							LeftHandFrameNames.Remove(name); 
							break; 
						}
					}
				}
                BothHandFrameNames.Add("syringebody");
                LeftHandFrameNames.Remove("syringebody");

                // Left-hand clips share files with the right-hand ones but use the left mask, so
                // both can run at once with different timing.
                AnimIdleLeft = StaticFPVModel.LoadAnimation("R5_Styx_idle.x", true, LeftHandFrameNames, true);
                AnimPrimaryFireLeft = StaticFPVModel.LoadAnimation("R5_Styx_primaryfire.X", false, LeftHandFrameNames, true);
                AnimSecondaryFireLeft = StaticFPVModel.LoadAnimation("R5_Styx_secondaryfire.X", false, LeftHandFrameNames, true);
                AnimPsyPowerAttractContact = StaticFPVModel.LoadAnimation("PsyPower_attractcontact.X", false, LeftHandFrameNames, true);
                AnimPsyPowerAttractHoldLoop = StaticFPVModel.LoadAnimation("PsyPower_attractholdloop.X", true, LeftHandFrameNames, true);
                AnimPsyPowerAttractLoop = StaticFPVModel.LoadAnimation("PsyPower_attractloop.X", true, LeftHandFrameNames, true);
                AnimPsyPowerAttractFarLoop = StaticFPVModel.LoadAnimation("PsyPower_attractloop_far.X", true, LeftHandFrameNames, true);
                AnimPsyPowerAttractCloseLoop = StaticFPVModel.LoadAnimation("PsyPower_attractloop_close.X", true, LeftHandFrameNames, true);
                AnimPsyPowerAttractStart = StaticFPVModel.LoadAnimation("PsyPower_attractstart.X", false, LeftHandFrameNames, true);
                AnimPsyPowerHyperCharge = StaticFPVModel.LoadAnimation("PsyPower_hypercharge.X", false, LeftHandFrameNames, true);
                AnimPsyPowerHyperChargeLoop = StaticFPVModel.LoadAnimation("PsyPower_hyperchargeloop.X", false, LeftHandFrameNames, true);
                AnimPsyPowerPushStart = StaticFPVModel.LoadAnimation("PsyPower_pushstart.X", false, LeftHandFrameNames, true);
                AnimPsyPowerPushLoopShield = StaticFPVModel.LoadAnimation("PsyPower_shield.X", true, LeftHandFrameNames, true);
                AnimPsyPowerReady = StaticFPVModel.LoadAnimation("PsyPower_psyready.X", true, LeftHandFrameNames, true);

                AnimIdleRight = StaticFPVModel.LoadAnimation("R5_Styx_idle.x", true, RightHandFrameNames, true);
                AnimPrimaryFireRight = StaticFPVModel.LoadAnimation("R5_Styx_primaryfire.X", false, RightHandFrameNames, true);
                AnimSecondaryFireRight = StaticFPVModel.LoadAnimation("R5_Styx_secondaryfire.X", false, RightHandFrameNames, true);
                // Reload, throws, zoom, whip, holster, switch and power-up animate both arms and
                // the props together.
                AnimPrimaryReload = StaticFPVModel.LoadAnimation("R5_Styx_primaryreload.X", false, BothHandFrameNames, true);
                AnimThrowGrenade = StaticFPVModel.LoadAnimation("R5_Styx_throwgrenade.x", false, BothHandFrameNames, true);
                AnimThrowProxMine = StaticFPVModel.LoadAnimation("R5_Styx_proximitymine.x", false, BothHandFrameNames, true);
                AnimZoomIn = StaticFPVModel.LoadAnimation("R5_Styx_zoomin.x", false, BothHandFrameNames, true);
                AnimZoomOut = StaticFPVModel.LoadAnimation("R5_Styx_zoomout.x", false, BothHandFrameNames, true);
                AnimPistolWhip = StaticFPVModel.LoadAnimation("R5_Styx_whip.x", false, BothHandFrameNames, true);
                AnimHolster = StaticFPVModel.LoadAnimation("R5_Styx_holster.x", false, BothHandFrameNames, true);
                AnimSwitchTo = StaticFPVModel.LoadAnimation("R5_Styx_switchto.x", false, BothHandFrameNames, true);
                AnimSecondaryReload = StaticFPVModel.LoadAnimation("R5_Styx_secondaryreload.X", false, BothHandFrameNames, true);            
                AnimPsyPowerUp = StaticFPVModel.LoadAnimation("R5_Styx_psipowerup.x", false, BothHandFrameNames, true);

                // Materials are only needed for drawing, so dedicated servers leave them null.
                if (!MHelpers.IsDedicated())
                {
                    LED1 = StaticFPVModel.FindMaterial("R5_LED_1");
                    LED2 = StaticFPVModel.FindMaterial("R5_LED_2");
                    LEDGrenade = StaticFPVModel.FindMaterial("R5_LED_Grenade");
                    ProxMineMat = StaticFPVModel.FindMaterial("ProxMineMatFPV");
                }

                TPV_AnimReloadSecondary = StaticTPVModel.LoadAnimation("r5_styx_tpv_secondaryreload.X", false);
			
			    // Muzzle frame used by every first-person muzzle effect.
			    FPVMuzzleFlashBone = StaticFPVModel.GetModelFrame("r5styx_fire_effect");
                StaticFPVModel.OnlyRootFrameCulling = true;
			
                if (!MHelpers.IsDedicated())
			        ppEffectZoomBlur = new MPostProcessEffect("PostProcess.fx", "ZoomRadialBlur");
            }

        }

        public override int GetInventorySlotIndex()
        {
            return 1;
        }
		
        /// <summary>
        /// Fires one shot. It picks the owner's body animation (psi fire variants first, then
        /// psi-ready, running, normal or sniper), lets the server spend ammo and notify clients,
        /// rolls the muzzle flash, adds recoil, casts the hitscan ray and applies damage, then
        /// spawns client-side tracer, shell, smoke and whiz. Clients reach the scoped branch only
        /// through the scoped-shot message.
        /// </summary>
        public override void Use()
        {
            if (!HasOwner())
                return;

            if (Owner.UsingPsiCache)
                Owner.PlayAnimation(Owner.AnimPsyPowerHyperChargeFire, 0.1f, 1, false, false);
            else if (Owner.UsingPsiPull)
                Owner.PlayAnimation(Owner.AnimPsyPowerAttractFire, 0.1f, 1, false, false);
            else if (Owner.UsingPsiPush)
                Owner.PlayAnimation(Owner.AnimPsyPowerPushFire, 0.1f, 1, false, false);
            else if (currentFOV == 90)
            {
                if (Owner.HasInfinitePsi() || MHelpers.Seconds - Owner.LastPsyAnimTime < PsyReadyTime)
                    Owner.PlayAnimation(Owner.AnimPsyPowerReadyFire, 0.1f, 1, false, false);
                else if (((PlayerBase)Owner).IsRunningForward())
                    Owner.PlayAnimation(Owner.AnimRunFastForwardShooting, 0.1f, 1, false, false);
                else Owner.PlayAnimation(Owner.AnimShoot, 0.1f, 1, false, false);
            }
			else Owner.PlayAnimation(Owner.AnimShootSniper, 0.1f, 1, false, false);

            if (MyWorld.IsServer)
            {
                // Only the server changes Ammo; clients get the new count as one byte in the
                // following message.
                Ammo -= UseAmmoAmount;

                WriteMessageType((byte)72);
                WriteChar((byte)Ammo);

                // Scoped shots are not fired by Tick on clients, so the server sends this message
                // to make clients run Use.
                if (currentFOV != 90)
                {
                    WriteMessageType((byte)58);
                }
            }

            LastMuzzleFlashAlpha = 1.0f;

            // Short-lived flash light, 0.15 s long with range 9, placed at the muzzle offset for
            // the current view mode.
            MLight LiteWeight = new MLight(MyWorld);
			LiteWeight.Diffuse.Set(1.0f, 0.96f, 0.77f, 1.0f);
            LiteWeight.Intensity = LastMuzzleFlashAlpha * 2.5f;
            LiteWeight.Range = 9;
            LiteWeight.AddKeyFrame(9, LiteWeight.Diffuse, 0, 0.15f);
            LiteWeight.LifeTime = 0.15f;

            // Converts the alpha to 0-255. The size is 0.17 to 0.23, the texture index 0 to 2 and
            // the rotation 0 to 359.
            LastMuzzleFlashAlpha *= 255;
            LastMuzzleFlashSize = .17f + .06f * (float)MHelpers.random.NextDouble();
            LastMuzzleFlashTextureIndex = MHelpers.random.Next(MuzzleFlashMatFPV.Length);
            LastMuzzleFlashRotation = MHelpers.random.Next(360);

            if (Owner.IsInFirstPerson())
                LiteWeight.Location = Owner.Location + Owner.GetShootingRotation() * FPVMuzzleFlashLightOffset;
            else
                LiteWeight.Location = Owner.Location + Owner.GetShootingRotation() * TPVMuzzleFlashLightOffset;

            // DO SOUNDS
            if (Owner.IsLocalPlayer)
                ShootSounds2D[MHelpers.random.Next(3)].Play2D(MSoundFlags.NONE, 0.67f);
            else SndShootSounds[MHelpers.random.Next(3)].Play(GunEmitter, MSoundFlags.NONE, 1);

            if (Owner.IsLocalPlayer)
            {
                // The left hand joins the fire clip only outside the psi-ready window and without
                // infinite psi, so a hand held in a psi pose is not interrupted.
                if (MHelpers.Seconds - LastPsyAnimTime > PsyReadyTime && !Owner.HasInfinitePsi()) 
					PlayFPVAnimation(AnimPrimaryFireLeft, 0.05f, 2f, -1);
				PlayFPVAnimation(AnimPrimaryFireRight, 0.05f, 2f, 1);
            }

            if (Owner.IsLocalPlayer)
			{
				// The first six shots (counter 0 to 5) ramp recoil deterministically: counter 0
				// gives (0, 6.11) and counter 5 gives (5.75, 15.51). Later shots get a random
				// horizontal kick in [-18, 18) and a fixed vertical 5.55.
				if (shotCounter > 5)
				{
					MVector shotOffset = new MVector((float)MHelpers.random.NextDouble() * 36 - 18, 5.55f, 0);
					Owner.AddRecoil(shotOffset);
				}
				else
				{
					Owner.AddRecoil(new MVector(shotCounter * 1.15f, 1.88f * (shotCounter + 3.25f), 0));
				}
			}

            MMatrix myMatrix = Owner.GetEyeTransform();
            MCollisionInfo info = new MCollisionInfo();

            // The ray runs from the eye position along the eye direction. The owner's ignore actor
            // is excluded so the shot cannot hit the shooter.
            MVector targetEndLocation = myMatrix.m3 + (myMatrix.GetDir() * ShootRange);
			
			if (MyWorld.CollisionCheckRay(Owner.GetOwnerToIgnore(), myMatrix.m3, targetEndLocation, MCheckType.VISUAL, info))
			{
				OnBulletImpact(info, myMatrix.m3);
				// Damage 7, impulse 10 along the shot direction, and a third value of 115, all
				// scaled by the damage multiplier, applied only when the target allows local
				// damage.
				if (info.touched is Destroyable && ((Destroyable)info.touched).CanTakeLocalDamage())
				{
					Destroyable d = info.touched as Destroyable;

					d.Server_TakeDamage(DamageType.BULLET, 7 * GetDamageMultiplier(),
						this.Owner, info.point, myMatrix.GetDir() * 10f * GetDamageMultiplier(), 115 * GetDamageMultiplier());
				}
			} else
				info.point = targetEndLocation;

			// Everything below is visual or audio only, so dedicated servers stop here.
			if (MHelpers.IsDedicated()) return;
			Cloth.StaticShoot(myMatrix.m3, myMatrix.GetDir());

            if (!MHelpers.IsDedicated())
            {
                if (HasOwner())
                {
                    DoBulletWhiz(myMatrix.m3, info.point);

                    // Tick increments shotCounter after Use, so the first shot, with counter 0,
                    // gets a tracer, then every second shot after it.
                    if (shotCounter % 2 == 0)  // only every other shot
                    {
                        MVector start = null;
                        if (Owner.IsInFirstPerson())
                        {
                            start = FPVMuzzleFlashBone.CombinedTransformationMatrix.m3;
                        }
                        else
                        {
                            start = Location + 0.5f * Rotation.GetDir();
                        }

                        // Tracer moves at 150 units per second from the muzzle toward the impact
                        // point and ends there.
                        new BulletTracer(MyWorld, start, (info.point - start).Normalized() * 150, info.point);
                    }

                    if (Owner.IsInFirstPerson())
                    {
                        // Randomized first-person ejection velocity, rotated by the muzzle frame
                        // and added to the owner's velocity so shells keep up with a moving
                        // player.
                        MVector speedoffset = new MVector(-3 + 2.55f * (float)MHelpers.random.NextDouble(), 3.5f + 1.8f * (float)MHelpers.random.NextDouble(), -2.8f + 1.4f * (float)MHelpers.random.NextDouble());
                        MMatrix shell = FPVMuzzleFlashBone.CombinedTransformationMatrix.GetRotationMatrix();
                        new BulletShell(MyWorld, FPVMuzzleFlashBone.CombinedTransformationMatrix.m3 + shell * FPVbulletShellOffset, shell, Owner.Velocity + shell * speedoffset);
                        // Muzzle smoke only when unzoomed, since the scope overlay covers the view
                        // otherwise.
                        if (currentFOV == 90)
                        { new TinySmoke(MyWorld, FPVMuzzleFlashBone.CombinedTransformationMatrix.m3 + FPVMuzzleFlashBone.CombinedTransformationMatrix.GetRotationMatrix() * locOffset, 0.25f, 165).Velocity = Owner.Velocity + smokeUpVelocity; }
                    }
                    else
                    {
                        MVector speedoffset = new MVector(3.4f + 2.2f * (float)MHelpers.random.NextDouble(), 3.35f + 1.9f * (float)MHelpers.random.NextDouble(), 1.5f + 1.4f * (float)MHelpers.random.NextDouble());
                        new BulletShell(MyWorld, Location + Rotation * TPVbulletShellOffset, Rotation, Owner.Velocity + Rotation * speedoffset);
                    }
                }
            }

            // When this shot used up the magazine, the server also sends the exact ammo count
            // reliably.
            if (MyWorld.IsServer && !HasEnoughAmmoToShoot()) 
            {
                WriteMessageType((byte)51, MNetworkActor.PACKET_RELIABLE);
                WriteInt(Ammo, MNetworkActor.PACKET_RELIABLE);
            }
        }

        /// <summary>
        /// Client-side impact effects: the material impact sound and FX, plus ricochet sparks only
        /// when the ray hit world geometry (touched is null), the graphics option is on, and a box
        /// of plus or minus 0.2 around the point is in the camera frustum.
        /// </summary>
        private void OnBulletImpact(MCollisionInfo result, MVector originPoint)
        {
            if (MHelpers.IsDedicated()) return;

            MaterialHelper.Instance.DoImpactFX(MyWorld, MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_BULLET,
                result.mat, result.point, result.normal, 15, 0.75f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_TINYSLUG,
                result.touched);

            //Ricochet particles only when enabled in the graphics options
            if (result.touched == null && GamePrefs.Instance.EnableBulletRicochetParticles)
            {
                MBBox box = new MBBox();
                box.Min.Set(result.point - BulletRichochetDirection);
                box.Max.Set(result.point + BulletRichochetDirection);
                if (MCameraHandler.GetCamera().IsInFrustum(box))
                {
                    MVector point = result.point + result.normal * 0.2f;
                    int i;
                    // Twenty particles ramp with i/20: speed 0 to 14.25, size 0.1 to 0.53,
                    // lifetime 0.75 to 1.18 and z 0 to -0.26. The direction is the normal nudged
                    // randomly.
                    for (i = 0; i < 20; i++)
                    {
                        MVector direction = (result.normal + MHelpers.GetRandomVector(-0.16f, -0.16f, -0.16f)).Normalized();
                        float z = -0.27f * i / (float)20;
                        float size = 0.1f + 0.45f * i / (float)20;
                        float timer = 0.75f + 0.45f * i / (float)20;

                        BulletRichochet richochet = new BulletRichochet(MyWorld, Inside, point, 15 * direction * i / (float)20,
                            1, 0.2f, size, timer, 0.2f, 0, z);
                    }
                }
            }
        }

		/// <summary>
		/// Draws the first-person model in a separate depth slice (viewport z 0 to 0.05) with its
		/// own near and far planes, so it is not clipped by world geometry. The hand distortion
		/// waves are drawn just before it, and the projection and viewport are restored afterwards.
		/// When the rifle is not the current weapon, wave timers and opacity are reset so no glow
		/// is left over.
		/// </summary>
		public override void HDRRender(MCamera camera)
        {
            if (HasOwner())
            {
                if (IsCurrentWeapon())
                {
                    if (Owner.IsInFirstPerson() && currentFOV == 90 && Owner.DisplaysPawnWeapon())
                    {
						if (DistortionEffectOpacity > 0)
						{
							if (PsiCacheWaverTimer > 0)
							{
								// Decal size is |sin((1 - t) * 1.4)| * 1.2, so it grows from 0 at
								// t = 1 to about 1.18 at t = 0. Alpha is full above t = 0.35 and
								// fades linearly to 0 below it.
								float f = (float)Math.Abs(Math.Sin((1 - PsiCacheWaverTimer) * 1.4f)) * 1.2f;
								MFXManager.SetSurfaceDecalSize(PsiDistortionDecalB, f);
								if (PsiCacheWaverTimer > 0.35f)
									MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.FullBrightColor);
								else MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * PsiCacheWaverTimer / 0.35f)));
								MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecalB, fpvLeftHandBone.CombinedTransformationMatrix.m3 + fpvLeftHandBone.CombinedTransformationMatrix.GetRotationMatrix() * FPVDistortionOffset, MHelpers.NullVector);
								MFXManager.RenderEffect(PsiDistortionDecalB, camera);
								// Cache and push waves lose 1.8 per second, so each lasts about
								// 0.56 s.
								PsiCacheWaverTimer -= MHelpers.DeltaTime * 1.8f;
								if (PsiCacheWaverTimer < 0) PsiCacheWaverTimer = 0;
							}
							if (PsiPushWaverTimer > 0)
							{
								float f = (float)Math.Abs(Math.Sin((1 - PsiPushWaverTimer) * 1.4f)) * 1.2f;
								MFXManager.SetSurfaceDecalSize(PsiDistortionDecalB, f);
								if (PsiPushWaverTimer > 0.35f)
									MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.FullBrightColor);
								else MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * PsiPushWaverTimer / 0.35f)));
								MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecalB, fpvLeftHandBone.CombinedTransformationMatrix.m3 + fpvLeftHandBone.CombinedTransformationMatrix.GetRotationMatrix() * FPVDistortionOffset, MHelpers.NullVector);
								MFXManager.RenderEffect(PsiDistortionDecalB, camera);
								PsiPushWaverTimer -= MHelpers.DeltaTime * 1.8f;
							}
							// The pull wave runs the other way: size shrinks from 0.7 at t = 1 to
							// nearly 0, and alpha fades in until t = 0.65, then stays full.
							if (PsiPullWaverTimer > 0)
							{
								float f = (1 - (float)Math.Abs(Math.Sin((1 - PsiPullWaverTimer) * 1.4f))) * 0.7f;
								MFXManager.SetSurfaceDecalSize(PsiDistortionDecalB, f);
								if (PsiPullWaverTimer > 0.65f)
									MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * (1 - (PsiPullWaverTimer - 0.65f) / 0.35f))));
								else MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.FullBrightColor);
								MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecalB, fpvLeftHandBone.CombinedTransformationMatrix.m3 + fpvLeftHandBone.CombinedTransformationMatrix.GetRotationMatrix() * FPVDistortionOffset, MHelpers.NullVector);
								MFXManager.RenderEffect(PsiDistortionDecalB, camera);
								// The pull wave loses 1 per second, so it lasts one second.
								PsiPullWaverTimer -= MHelpers.DeltaTime;
							}
							MFXManager.PostRender(camera, true);
						}
						MMatrix regularProjection = MCameraHandler.GetCamera().Projection;
						// Infinite psi draws the weapon with a 110 degree projection instead of
						// the current FOV.
						float FOV = currentFOV;
                        if (Owner.HasInfinitePsi())
                            FOV = 110;
						MRenderWrap.SetProjection(MRenderWrap.BuildProjection((float)FOV, 0.02f, 1f));
						MHelpers.SetViewportZ(0f, 0.05f);
                        MRenderWrap.SetShaderViewProjection();
						StaticFPVModel.DrawImmediate(MyWorld, this);
						MRenderWrap.SetProjection(regularProjection);
                        MHelpers.SetViewportZ(0.05f, 1f);
                        MRenderWrap.SetShaderViewProjection();
                    }
                }
                else {
                    // Clears the wave and glow state while another weapon is selected, so nothing
                    // shows when this one comes back.
                    PsiCacheWaverTimer = 0;
                    PsiPushWaverTimer = 0;
                    PsiPullWaverTimer = 0;
					DistortionEffectOpacity = 0;
                }
                // Glow billboards at the hand and every finger joint. A random rotation and
                // texture each frame make them flicker. Finger billboards use at most 100 alpha
                // against 255 for the palm.
                if (DistortionEffectOpacity > 0)
                {
					if (Owner.IsInFirstPerson())
					{
						MMatrix rot = fpvLeftHandBone.CombinedTransformationMatrix.GetRotationMatrix();
	                    uint color = MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * DistortionEffectOpacity));
	                    float size = 0.11f;
	                    MVector p = new MVector(fpvLeftHandBone.CombinedTransformationMatrix.m3 + rot * FPVhandBillboardOffset);
	                    MFXManager.QueueShadedBillBoardRotated(camera, p, p, size, MHelpers.random.Next(360), color, GlowTexture[MHelpers.random.Next(GlowTexture.Length)], MBlendMode.SRCALPHA, MBlendMode.ONE);

	                    color = MHelpers.ColorFromRGBA(255, 255, 255, (int)(100 * DistortionEffectOpacity));
	                    size = 0.03f;
						for (int i=0; i<fpvLeftHandBoneNames.Length; i++)
						{
		                    p = new MVector(fpvLeftHandBones[i].CombinedTransformationMatrix.m3);
		                    MFXManager.QueueShadedBillBoardRotated(camera, p, p, size, MHelpers.random.Next(360), 
							color, GlowTexture[MHelpers.random.Next(GlowTexture.Length)], MBlendMode.SRCALPHA, MBlendMode.ONE);
						}
					}
					else
					{
                        // In third person, one billboard on the owner's left hand pulses between
                        // 0.2 and 0.22 in size at 40 radians per second.
                        float a = (float)Math.Abs(Math.Sin(40*MHelpers.Seconds));
						float size = 0.2f + 0.02f * a;
                        uint color = MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * DistortionEffectOpacity));
                        MVector p = new MVector(Owner.leftHandBone.CombinedTransformationMatrix.m3 + Owner.leftHandBone.CombinedTransformationMatrix.GetRotationMatrix() * TPVpsiGlowBillboardOffset);
                        MFXManager.QueueShadedBillBoardRotated(camera, p, p, size, MHelpers.random.Next(360), color, GlowTexture[MHelpers.random.Next(GlowTexture.Length)], MBlendMode.SRCALPHA, MBlendMode.ONE);
					}
                }
				
				// Flash billboards use the size, rotation, texture and alpha rolled in Use. First
				// person draws them only when unzoomed.
				if( MHelpers.Seconds - LastFireTime < MuzzleFlashTime/MHelpers.SpeedScale )
				{
					if( Owner.IsInFirstPerson() )
					{
	                    if(currentFOV == 90)
	                    {
							MVector location = FPVMuzzleFlashBone.CombinedTransformationMatrix.m3 + FPVMuzzleFlashBone.CombinedTransformationMatrix.GetRotationMatrix() * FPVmuzzleFlashOffset;
							MFXManager.QueueShadedBillBoardRotated(camera, location, location, LastMuzzleFlashSize, LastMuzzleFlashRotation, 
								MHelpers.ColorFromRGBA(255, 255, 255, (int)LastMuzzleFlashAlpha), MuzzleFlashMatFPV[LastMuzzleFlashTextureIndex], MBlendMode.SRCALPHA, MBlendMode.ONE);
	                    }
	                }
	                else
	                {
	                    // Third-person flash: a random flame billboard, a faint blue corona, then
	                    // an orange corona 0.05 further along the barrel.
	                    MVector location = Location + Rotation * TPVmuzzleFlashOffset + Rotation.GetDir()*0.1f;
						MFXManager.QueueShadedBillBoardRotated(camera, location, location, 0.1f, LastMuzzleFlashRotation, 
																MHelpers.ColorFromRGBA(255, 255, 255, (int)LastMuzzleFlashAlpha), 
																MuzzleFlameTexTPV[MHelpers.random.Next(MuzzleFlameTexTPV.Length)], MBlendMode.SRCALPHA, MBlendMode.ONE); 
						
						MFXManager.QueueShadedBillBoard(camera, location, 0.3f, MHelpers.ColorFromRGBA(50, 150, 255, (int)(LastMuzzleFlashAlpha*0.5f)), 
														MuzzleFlareCoronaTex, MBlendMode.SRCALPHA, MBlendMode.ONE);
						location += Rotation.GetDir()*0.05f;
						MFXManager.QueueShadedBillBoard(camera, location, 0.2f, MHelpers.ColorFromRGBA(250, 190, 50, (int)LastMuzzleFlashAlpha),
														MuzzleFlareCoronaTex, MBlendMode.SRCALPHA, MBlendMode.ONE);
	                }
				}
			}
		}
		
		/// <summary>
		/// Draws the first-person model for motion blur with this frame's view-projection and the
		/// previous one in lastVP, then copies the new matrix into lastVP for the next frame.
		/// </summary>
		public override void MotionBlurRender( MCamera camera )
		{
            if (HasOwner() && Owner.IsInFirstPerson())
            {
                MMatrix viewProj_new = MCameraHandler.GetCamera().View * MRenderWrap.BuildProjection((float)currentFOV, 0.02f, 1f);
				MHelpers.SetViewportZ( 0, 0.05f );
                MRenderWrap.SetShaderViewProjection();
                StaticFPVModel.DrawForMotionBlur(MyWorld, viewProj_new, lastVP);
				MHelpers.SetViewportZ( 0.05f, 1f );
                viewProj_new.Copy(lastVP);
                MRenderWrap.SetShaderViewProjection();
            }
		}
		
		/// <summary>
		/// Shows the psi light only while DistortionEffectOpacity is nonzero. Intensity is opacity
		/// * 1.8 * (120 to 170) / 255, at most about 1.2. The offset is rotated by yaw only,
		/// because the y of the direction is zeroed, so the light stays level when the player looks
		/// up or down.
		/// </summary>
		public override void PreRender(MCamera camera)
		{
            if (HasOwner())
            {
                MyPsiLight.IsHidden = DistortionEffectOpacity == 0;
                if (!MyPsiLight.IsHidden)
                {
                    uint psiColor = (uint)(120 + 50 * Math.Abs(Math.Sin(MHelpers.Seconds * 25.0f)));

                    MyPsiLight.Intensity = DistortionEffectOpacity * 1.8f * psiColor / 255.0f;
                    
                    if (HasOwner())
                    {
                        MVector Direction = Owner.GetShootingRotation().GetDir();
                        Direction.y = 0;

                        MyPsiLight.Location = Owner.GetEyePos() + MMatrix.LookTowards(Direction.Normalized()) * PsiLightOffset;
                        MyPsiLight.CurrentState.Position = MyPsiLight.Location;
                    }
                }
            }
		}
		
        /// <summary>
        /// Hides every effect first and re-enables only what applies this frame. The third-person
        /// branch aims the crosshair, places the weapon on the gun bone and draws muzzle lasers.
        /// The local first-person branch places the shared model at the eye, sets prop visibility
        /// and writes the LED shaders. The instance model is updated at the end in every case.
        /// </summary>
        public override void OnRender(MCamera camera)
        {
            MFXManager.SetEffectHidden(PsiDistortionDecal, true);
            MFXManager.SetEffectHidden(PsiDistortionDecalB, true);
			MFXManager.SetEffectHidden(MuzzleLaserSystem, true);
            for (int i = 0; i < AuxMuzzleLaserSystem.Length; i++)
                MFXManager.SetEffectHidden(AuxMuzzleLaserSystem[i], true);
            if (HasOwner())
            {
                if (IsCurrentWeapon())
                {
                    // Keeps the zoom blur active only for frames in which the local owner is
                    // scoped.
                    if (Owner.IsLocalPlayer && currentFOV != 90)
                        ppEffectZoomBlur.ActivateOneFrame();
                    // During the owner's reload animation, after the clip has been dropped and
                    // before position 2.3, the magazine frame is hidden.
                    if (Owner.CurrentUpperBodyAnim == Owner.AnimReload && !DoDropClip && Owner.MyModel.GetAnimPosition(Owner.AnimReload) < 2.3f)
						ClipModelFrame.IsHidden = true;
                    else ClipModelFrame.IsHidden = false;

                    if (!Owner.IsInFirstPerson())
                    {
                        // PLAYER TARGET ON LOCAL ONLY
                        if (Owner.IsLocalPlayer)
                        {
                            MCollisionInfo pInfo = new MCollisionInfo();

                            // Local third-person crosshair: a 400-unit ray from the eye, converted
                            // to screen coordinates in PlayerShootAt.
                            float shootRange = 400f;
                            MVector characterImpactPoint = new MVector();

                            MMatrix myMatrix = Owner.GetEyeTransform();

                            MVector attachOrigin = myMatrix.m3;
                            MVector TargetEndLocation = myMatrix.m3 + myMatrix.GetDir() * shootRange;

                            if (Owner.MyWorld.CollisionCheckRay(Owner, attachOrigin, TargetEndLocation, MCheckType.VISUAL, pInfo))
                            {
                                characterImpactPoint = new MVector(pInfo.point);
                            }
                            else
                            {
                                characterImpactPoint = new MVector(TargetEndLocation);
                            }

                            PlayerShootAt = camera.GetCoords_ScreenFromWorld(characterImpactPoint, true);
                        }

                        #region Left hand psi glow
                        if (DistortionEffectOpacity > 0)
                        {
                            // The decal is moved 0.4 toward the camera from the hand so it sits in
                            // front of the body.
                            MVector position = Owner.leftHandBone.CombinedTransformationMatrix.m3 + Owner.leftHandBone.CombinedTransformationMatrix.GetRotationMatrix() * TPVpsiGlowBillboardOffset;
                            MFXManager.SetSurfaceDecalSize(PsiDistortionDecal, 0.2f);
                            MFXManager.SetSurfaceDecalColor(PsiDistortionDecal, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255*DistortionEffectOpacity)));  
                            MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecal, position + (MCameraHandler.GetCameraLocation()-position).Normalized()*0.4f, MHelpers.NullVector);
                            MFXManager.SetEffectHidden(PsiDistortionDecal, false);

                            if (PsiCacheWaverTimer > 0)
                            {
                                // Same wave curves as in first person, with a 1.35 scale and
                                // without the opacity-driven blending of the hand.
                                float f = (float)Math.Abs(Math.Sin((1 - PsiCacheWaverTimer) * 1.4f)) * 1.35f;
                                MFXManager.SetSurfaceDecalSize(PsiDistortionDecalB, f);
                                if (PsiCacheWaverTimer > 0.35f)
                                    MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.FullBrightColor);
                                else MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * PsiCacheWaverTimer / 0.35f)));
                                PsiCacheWaverTimer -= MHelpers.DeltaTime * 1.8f;
                                if (PsiCacheWaverTimer < 0) PsiCacheWaverTimer = 0;
                                MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecalB, position, MHelpers.NullVector);
                                MFXManager.SetEffectHidden(PsiDistortionDecalB, false);
                            }
                            if (PsiPushWaverTimer > 0)
                            {
                                float f = (float)Math.Abs(Math.Sin((1 - PsiPushWaverTimer) * 1.4f)) * 1.35f;
                                MFXManager.SetSurfaceDecalSize(PsiDistortionDecalB, f);
                                if (PsiPushWaverTimer > 0.35f)
                                    MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.FullBrightColor);
                                else MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * PsiPushWaverTimer / 0.35f)));
                                PsiPushWaverTimer -= MHelpers.DeltaTime * 1.8f;
                                MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecalB, position, MHelpers.NullVector);
                                MFXManager.SetEffectHidden(PsiDistortionDecalB, false);
                            }
                            if (PsiPullWaverTimer > 0)
                            {
                                float f = (1 - (float)Math.Abs(Math.Sin((1 - PsiPullWaverTimer) * 1.4f))) * 1;
                                MFXManager.SetSurfaceDecalSize(PsiDistortionDecalB, f);
                                if (PsiPullWaverTimer > 0.65f)
                                    MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.ColorFromRGBA(255, 255, 255, (int)(255 * (1 - (PsiPullWaverTimer - 0.65f) / 0.35f))));
                                else MFXManager.SetSurfaceDecalColor(PsiDistortionDecalB, MHelpers.FullBrightColor);
                                PsiPullWaverTimer -= MHelpers.DeltaTime;
                                MFXManager.SetSurfaceDecalTransformation(PsiDistortionDecalB, position, MHelpers.NullVector);
                                MFXManager.SetEffectHidden(PsiDistortionDecalB, false);
                            }
                        }
                        #endregion
                        
						// The weapon is hidden when the owner's pawn does not display its weapon.
						this.IsHidden = !Owner.DisplaysPawnWeapon();
                        if (Owner.gunBone != null)
                        {
                            MMatrix myRotMatrix = new MMatrix();

                            // Rotation is copied out of the bone and orthonormalized before the
                            // offsets are applied. Only the rotation part is kept; the location is
                            // computed separately from the bone.
                            Owner.gunBone.CombinedTransformationMatrix.GetRotationMatrix().Copy(myRotMatrix);
                            myRotMatrix.Orthonormalize();

                            Location = Owner.gunBone.CombinedTransformationMatrix.m3 + myRotMatrix * ThirdPersonLocationOffset;
                            myRotMatrix.Rotate(ThirdPersonRotationOffset);
                            myRotMatrix.m3.Set(0,0,0);
                            Rotation = myRotMatrix;
                        }

                        // The muzzle lasers show only when the weapon is visible and inside the
                        // flash window. Width 0.04 to 0.05 and length 0.5 to 0.6 are rerolled
                        // every frame.
                        if (!IsHidden && MHelpers.Seconds - LastFireTime < MuzzleFlashTime/MHelpers.SpeedScale)
                        {
                            MFXManager.SetEffectHidden(MuzzleLaserSystem, false);
                            
                            MVector origin = Location + Rotation * TPVmuzzleFlashOffset;
                            float width = 0.04f + 0.01f * (float)MHelpers.random.NextDouble();
                            float length = 0.5f + 0.1f * (float)MHelpers.random.NextDouble();
                            MFXManager.SetLaserMaterial(MuzzleLaserSystem, MuzzleTexturesTPV[MHelpers.random.Next(MuzzleTexturesTPV.Length)]);
                            MFXManager.SetLaserWidth(MuzzleLaserSystem,width);
                            MFXManager.SetLaserEndPoints(MuzzleLaserSystem, origin, origin + Rotation.GetDir() * length);
                            MFXManager.SetLaserColor(MuzzleLaserSystem, MHelpers.ColorFromRGBA(255, 255, 255, (int)(LastMuzzleFlashAlpha)));

                        	// Five auxiliary lasers spaced 2π/5 radians apart, starting at π/4
                        	// plus up to 0.2 radians. Each is 40 percent of the main length and
                        	// tilted back by 0.4.
                        	float anglespan = (float)Math.PI * 2/AuxMuzzleLaserSystem.Length;
                        	float startangle = (float)MHelpers.random.NextDouble()*0.2f+(float)Math.PI/4;
                        	length *= 0.4f;
                        	for (int i = 0; i < AuxMuzzleLaserSystem.Length; i++)
                        	{
	                            AuxRot.SetRotations(0, -0.4f, i * anglespan + startangle);
	                            AuxRot *= Rotation;
	                            MVector dir = AuxRot.GetRight();
	                            MFXManager.SetEffectHidden(AuxMuzzleLaserSystem[i], false);
                                MFXManager.SetLaserWidth(AuxMuzzleLaserSystem[i], width);
	                            MFXManager.SetLaserEndPoints(AuxMuzzleLaserSystem[i], origin, origin + length * dir);
	                            MFXManager.SetLaserColor(AuxMuzzleLaserSystem[i], MHelpers.ColorFromRGBA(255, 255, 255, (int)(LastMuzzleFlashAlpha*0.8f)));
                        	}
                        }

                        // The local owner in third person still advances the shared first-person
                        // model every frame.
                        if (Owner.IsLocalPlayer)
                            StaticFPVModel.Update();
                    }
                    else if (Owner.IsLocalPlayer)
                    {
                        this.IsHidden = true;

                        // Grenade and mine frames are visible only while the owner recently threw
                        // one.
                        bool bShow = !Owner.RecentlyThrewGrenade();
                        fpvGravityGrenadeFrame.IsHidden = bShow;
						fpvGravityGrenadeTriggerFrame.IsHidden = bShow;
						
						bShow = !Owner.RecentlyThrewProxMine();
						fpvProximityMineFrame.IsHidden = bShow;
						fpvProximityMineTriggerFrame.IsHidden = bShow;

						// The impact grenade is shown while an alt reload runs and no cancel is in
						// progress.
						fpvImpactGrenadeFrame.IsHidden = !IsDoingAltReloading || doingCancelReloading;
						
						// Syringes show only when both hands play the psi power-up clip.
						bool bHideSyringes = CurrentLeftHandAnim != CurrentRightHandAnim || CurrentLeftHandAnim != AnimPsyPowerUp;
						fpvSyringeFrames[0].IsHidden = bHideSyringes;
						fpvSyringeFrames[1].IsHidden = bHideSyringes;
						fpvSyringeFrames[2].IsHidden = bHideSyringes;

                        // Root of the shared model: the eye rotation with the rotation offset,
                        // placed at the eye plus the rotated location offset.
                        MMatrix myRotMatrix = Owner.GetEyeTransform();
                        MMatrix myInverseMatrix = Owner.GetEyeTransform();

                        MVector rootPos = myRotMatrix.m3 + myRotMatrix.GetRotationMatrix() * FirstPersonLocationOffset;

                        myInverseMatrix.Rotate(FirstPersonRotationOffset);
                        myInverseMatrix.m3.Set(0, 0, 0);
                        StaticFPVModel.RootTransform = myInverseMatrix;
                        StaticFPVModel.RootTransform.m3 = rootPos;
                        StaticFPVModel.Update();

                        //Update the text on the gun number display
                        if (Ammo == 0 || ((ClipAmmo == 0) && Ammo == 0))
                        {
                            LED1.SetShaderTexture("tDiffuse0", DisplayNumbers[0]);
                            LED1.SetShaderFloat("FadeSpeed", 4.5f);
                            LED1.SetShaderFloat("ConstantPart", -0.2f);
                            LED1.SetShaderFloat("FadingPart", 1.2f);
                            LED1.SetShaderVector("MatDiffuse", OutAmmoColorVector);
                            LED1.UpdateStates();

                            LED2.SetShaderTexture("tDiffuse0", DisplayNumbers[0]);
                            LED2.SetShaderFloat("FadeSpeed", 4.5f);
                            LED2.SetShaderFloat("ConstantPart", -0.2f);
                            LED2.SetShaderFloat("FadingPart", 1.2f);
                            LED2.SetShaderVector("MatDiffuse", OutAmmoColorVector);
                            LED2.UpdateStates();
                        }
                        else
                        {
                            int AmmoTens;
                            int AmmoOnes;

                            if (Ammo < 99)
                            {
                                AmmoTens = Ammo / 10;
                                AmmoOnes = Ammo % 10;
                            }
                            else
                            {
                                AmmoTens = 9;
                                AmmoOnes = 9;
                            }

                            LED1.SetShaderTexture("tDiffuse0", DisplayNumbers[AmmoTens]);
                            LED1.SetShaderFloat("FadeSpeed", 1000);
                            LED1.SetShaderFloat("ConstantPart", 0.9f);
                            LED1.SetShaderFloat("FadingPart", 0.25f);
                            LED1.SetShaderVector("MatDiffuse", NormalColorVector);
                            LED1.UpdateStates();

                            LED2.SetShaderTexture("tDiffuse0", DisplayNumbers[AmmoOnes]);
                            LED2.SetShaderFloat("FadeSpeed", 1000);
                            LED2.SetShaderFloat("ConstantPart", 0.9f);
                            LED2.SetShaderFloat("FadingPart", 0.25f);
                            LED2.SetShaderVector("MatDiffuse", NormalColorVector);
                            LED2.UpdateStates();
                        }
                        //Update the text on the grenade number display
						if (AltAmmo == 0 || !IsAltLoaded || MHelpers.Seconds - LastAltFireTime < AltFireInterval)
						{
                            LEDGrenade.SetShaderFloat("FadeSpeed", 4.5f);
                            LEDGrenade.SetShaderFloat("ConstantPart", -0.2f);
                            LEDGrenade.SetShaderFloat("FadingPart", 1.2f);
                            LEDGrenade.SetShaderVector("MatDiffuse", OutAmmoColorVector);
                            LEDGrenade.UpdateStates();
                        }
                        else
                        {
                            LEDGrenade.SetShaderFloat("FadeSpeed", 1000);
                            LEDGrenade.SetShaderFloat("ConstantPart", 0.9f);
                            LEDGrenade.SetShaderFloat("FadingPart", 0.25f);
                            LEDGrenade.SetShaderVector("MatDiffuse", NormalColorVector);
                            LEDGrenade.UpdateStates();
                        }
						
                        // The mine material brightens again 1.16 s after a mine throw.
                        if (MHelpers.Seconds - LastThrowProxMineTime > 1.16f)
                            ProxMineMat.SetShaderFloat("OverBright", 5.0f);
                        else ProxMineMat.SetShaderFloat("OverBright", 0.1f);
                        ProxMineMat.UpdateStates();
                    }
                }
                else
                {
                    IsHidden = true;
                }
            }
			
            // Updates the instance model with the current Rotation and Location, so ownerless and
            // dropped rifles are still placed.
            MyModel.RootTransform = new MMatrix(Rotation, Location);
            MyModel.Update();
        }

        /// <summary>
        /// Draws the scope overlays while zoomed, then the base HUD unless it is hidden by
        /// preference or blocked by reload, switching or the alt cooldown.
        /// </summary>
        public override void RenderHUD()
        {
			if (currentFOV != 90)
			{	
				//when FOV is changed, the scope overlay rotates for better effect
	            float zoomTime = MHelpers.Seconds - LastFOVChangeTime;

				// After a FOV change, the scope ring spins at 60 per second for 0.5 s, then back
				// at 20 per second until 0.7 s: a net 26 in the direction of ZoomInOutFX.
				if( zoomTime < 0.5f )
					ScopeRotation += MHelpers.DeltaTime * 60 * ZoomInOutFX;
				else if( zoomTime >= 0.5f && zoomTime < 0.7f )
					ScopeRotation += MHelpers.DeltaTime * -20 * ZoomInOutFX;
				
	            // Overlay rectangles are given in fixed canvas coordinates.
	            MCanvas.Box(MHelpers.FullBrightColor, -2, -2, 1028, 772, ScopeOverlayTex, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);
	            MCanvas.Box(MHelpers.FullBrightColor, 72, -56, 880, 880, ScopeOverlayFX1, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

                MCanvas.RotatedBox(MHelpers.FullBrightColor, 132, 4, 760, 760, ScopeRotation, ScopeOverlayFX2, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);

                MVector direction = Owner.GetShootingRotation().GetDir();
                direction.y = 0;
                direction.Normalize();
                // The innermost overlay is rotated by the horizontal yaw of the shooting
                // direction.
                float angle = (float)direction.Yaw();
				MCanvas.RotatedBox(MHelpers.FullBrightColor, 202, 74, 620, 620, angle, ScopeOverlayFX3, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);
			}

			// With the HUD disabled, the scope overlay is still drawn while zoomed; only the base
			// HUD is skipped.
			if( !GamePrefs.Instance.displayHUD && currentFOV == 90 )
				return;

			if (IsReloading() || IsSwitching() || MHelpers.Seconds - LastAltFireTime < AltFireInterval)
				return;
			
			base.RenderHUD();
		}

        /// <summary>
        /// On the server, releases the grabbed status of a held player first. It then destroys this
        /// rifle's effects, ends its light and disposes its sound clones before handing over to the
        /// base.
        /// </summary>
        protected override void DisposeResources()
        {
            if (MyWorld.IsServer)
            {
                MNetworkActor item = MNetworkActor.FindFromID((ushort)LastHeldObjectID);
                if (item != null && item is PlayerBase)
                    ((PlayerBase)item).Server_UpdatePsiGrabbedStatus(false);
                LastHeldObjectID = -1;
            }

			GunEmitter = null;
			MFXManager.DestroyEffect(MuzzleLaserSystem);
            MFXManager.DestroyEffect(PsiDistortionDecal);
            MFXManager.DestroyEffect(PsiDistortionDecalB);
            if (MyPsiLight != null)
            {
                MyPsiLight.LifeTime = 0.0f;
                MyPsiLight = null;
            }
            foreach (MSound e in SndShootSounds) e.Dispose();
            SndPistolWhipSound.Dispose();
            SndZoomSound.Dispose();
            SndAltFireSound.Dispose();
            SndPsiPushChargeUp.Dispose();
            SndPsiPushChargeDown.Dispose();
            SndPsiPushChargeLoop.Dispose();
            SndPsiPullChargeUp.Dispose();
            SndPsiPullChargeDown.Dispose();
            SndPsiPullChargeLoop.Dispose();
            SndPsiCacheChargeUp.Dispose();
            SndPsiCacheLoop.Dispose();
            SndPsiCacheChargeDown.Dispose();
            base.DisposeResources();
        }

        public override string ItemName()
        {
            return "Assault Rifle";
        }

        /// <summary>
        /// The server turns a fire press into a reload when the magazine is empty and no psi power
        /// is in use, or into a reload cancel when a reload is running and ammo is available. If
        /// the server has no ammo it stops; otherwise firing starts and the server announces it
        /// reliably.
        /// </summary>
        protected override void StartFiring()
        {
			if(IsFiring)
				return;

			if( CanUse() && !doingReloading && !IsDoingAnyReloading() && MyWorld.IsServer && !HasEnoughAmmoToShoot() && !IsCancelingReloading() )
			{
                if( !Owner.IsUsingPsiPowers() )
                    Reload();
			}
            else if (MyWorld.IsServer && IsDoingAnyReloading() && !IsCancelingReloading() && HasEnoughAmmoToShoot())
            {
                CancelReloading();
                return;
            }
            else if (MyWorld.IsServer && !HasEnoughAmmoToShoot())
            {
                return;
            }


            IsFiring = true;

            if (MyWorld.IsServer)
            {
                WriteMessageType((byte)54, MNetworkActor.PACKET_RELIABLE);
            }
        }

        /// <summary>
        /// Per-frame driver. The order is: emitters, reload cancel timeout, automatic fire, alt
        /// reload, server timers, psi mode transitions and cache state, fading, then animations and
        /// sounds.
        /// </summary>
        public override void Tick()
        {
            GunEmitter.Update3DParameters(Location, MHelpers.NullVector, 650);
            PistolWhipEmitter.Update3DParameters(Location, MHelpers.NullVector, 205);

			// The cancel state ends CancelReloadTime after it started.
			if( doingCancelReloading && MHelpers.Seconds - LastCancelReloadingTime >= CancelReloadTime )
				FinishCancellingReloading();

            // Each tick fires once while IsFiring and CanUse hold. Clients fire here only when
            // unzoomed; scoped shots arrive from the server as messages.
            if (IsFiring && CanUse())
            {
                if (HasEnoughAmmoToShoot())
                {
                    if (currentFOV == 90 || MyWorld.IsServer)
                    {
                        LastFireTime = MHelpers.Seconds;
                        Use();
                        shotCounter++;
                    }
                }
                else if (MyWorld.IsServer && !IsDoingAnyReloading() && !doingReloading && !IsCancelingReloading() &&
                    !Owner.IsUsingPsiPowers() && Reload())
                {
                    IsFiring = true;
                    if (MyWorld.IsServer)
                    {
                        WriteMessageType((byte)54, MNetworkActor.PACKET_RELIABLE);
                    }
                }
            }
            if (!IsFiring)
                shotCounter = 0;
			
			// Alt reload sequence: 0.5 s after the launch, the reload animation and sound start.
			// Once AltFireInterval (4.3 s) has passed, the reload ends and the server marks a
			// grenade as loaded.
			if (ChargeAlt && MHelpers.Seconds - LastAltFireTime >= 0.5f)
			{
				ChargeAlt = false;
				if (this.Owner != null)
				{
					this.Owner.PlayAnimation(this.Owner.AnimR5SecondaryReload, 0.25f, 1f, false, false);
					ReloadAltSound.Reset();
					ReloadAltSound.Play(PistolWhipEmitter, MSoundFlags.NONE, 0.85f);
					if( Owner.IsLocalPlayer )
					{
						PlayFPVAnimation(AnimSecondaryReload, 0.05f, 1, 0);
						LastPsyAnimTime = -9999;
					}
					MyModel.TransitionToAnimation( TPV_AnimReloadSecondary, 0.05f );
				}
			}
            else if (IsDoingAltReloading && MHelpers.Seconds - LastAltFireTime >= AltFireInterval)
            {
                IsDoingAltReloading = false;
                SetAltReloadState(true);
            }
			
			if (MyWorld.IsServer)
			{
				// if we have pulled a player or an object, we must make sure that we continuously update its ghost state
				if (LastHeldObjectID != -1)
				{
					// Clears the grabbed status of the last held player when the pull stopped, the
					// owner is gone, or a different object is now held.
					if (!HasOwner() || !Owner.UsingPsiPull || HeldObjectID == -1 || HeldObjectID != LastHeldObjectID)
					{
						MNetworkActor actor = MNetworkActor.FindFromID((ushort)LastHeldObjectID);
						if (actor != null && actor is PlayerBase)
							((PlayerBase)actor).Server_UpdatePsiGrabbedStatus(false);
						LastHeldObjectID = -1;
					}
				}
				// The server forces the scope off when the owner reloads, jumps, or is missing.
				if (currentFOV != 90)
				{
					if (HasOwner())
					{
						Pawn.MovementState mstate = Owner.GetMovementState();
						if (IsReloading()
							|| mstate == Pawn.MovementState.JUMPING)
						{
							Server_DisableZoom();
						}
					}
					else Server_DisableZoom();
				}
				
				// Zoom delay: 0.45 s after zoom was pressed at 90, the FOV goes to 70. The
				// countdown is dropped if the rifle loses its owner.
				if (zoomTimer > 0)
				{
					if (HasOwner())
					{
						zoomTimer -= MHelpers.DeltaTime;
						if (zoomTimer <= 0)
						{
							zoomTimer = 0;
							SetFOV(ZoomFOV[1]);
						}
					}
					else zoomTimer = 0;
				}
				
				// Applies the pistol whip hit 0.43 s after the whip started, unless the owner is
				// gone.
				if (Server_DoPistolWhipHit)
				{
					if (HasOwner())
					{
						if (MHelpers.Seconds - LastPistolWhipTime > 0.43f)
						{
                            Server_DoPistolWhipHit = false;
	                        PistolWhipHit();
						}
					}
					else Server_DoPistolWhipHit = false;
				}
			}

            // Set when a psi routine handled this tick. When it stays false and no wave is
            // running, the glow fades out at 5 per second, from full to zero in 0.2 s.
            bool bNoPsiTick = false;
            if (HasOwner())
            {
                // Spawns the dropped magazine once, when the reload animation passes 1.5. In first
                // person it falls from near the eye; in third person it drops below the weapon.
                if (!MHelpers.IsDedicated() && DoDropClip && IsCurrentWeapon() && Owner.CurrentUpperBodyAnim == Owner.AnimReload && Owner.MyModel.GetAnimPosition(Owner.AnimReload) > 1.5f)
                {
                    DoDropClip = false;

                    if (Owner.IsInFirstPerson())
                    {
                        MMatrix mat = Owner.GetEyeTransform();
                        MMatrix rot = mat.GetRotationMatrix(); 
                        new DropClip(MyWorld, Inside, Outside, mat.m3 + rot * new MVector(0.14f, -0.27f, 0.05f), rot.GetDir()*2);
                    }
                    else
                        new DropClip(MyWorld, Inside, Outside, Location + Rotation * new MVector(0.0f, 0.0f, 0.1f), Rotation.GetUp() * -3);
                }
                // Mode priority is cache, then push, then pull, then one tick each for cache, push
                // or pull having just ended, then idle. When a mode starts, the previously active
                // mode's charge-up and loop sounds stop and its end flag is set.
                if (Owner.UsingPsiCache)
                {
                    bWasUsingCachePsi = true;

                    if (bWasUsingPullPsi)
                    {
                        bWasUsingPullPsi = false;
                        if (!bPullPlayEnd)
                        {
                            fChargeDownElapsed = MHelpers.Seconds;
                            if (Owner.IsLocalPlayer)
                            {
                                SndPsiPullChargeUpPair.Stop();
                                SndPsiPullChargeLoopPair.Stop();
                            }
                            else
                            {
                                SndPsiPullChargeUp.Stop();
                                SndPsiPullChargeLoop.Stop();
                            }
                            bPullPlayEnd = true;
                        }

                        LastPsiPullTime = -999;
                    }
                    if (bWasUsingPushPsi)
                    {
                        bWasUsingPushPsi = false;

                        if (!bPushPlayEnd)
                        {
                            fChargeDownElapsed = MHelpers.Seconds;
                            if (Owner.IsLocalPlayer)
                            {
                                SndPsiPushChargeUpPair.Stop();
                                SndPsiPushChargeLoopPair.Stop();
                            }
                            else
                            {
                                SndPsiPushChargeUp.Stop();
                                SndPsiPushChargeLoop.Stop();
                            }
                            bPushPlayEnd = true;
                        }

                        LastPsiPushTime = -999;
                    }
                }
                else if (Owner.UsingPsiPush)
                {
                    bWasUsingPushPsi = true;

                    if (bWasUsingPullPsi)
                    {
                        bWasUsingPullPsi = false;

                        if (!bPullPlayEnd)
                        {
                            fChargeDownElapsed = MHelpers.Seconds;
                            if (Owner.IsLocalPlayer)
                            {
                                SndPsiPullChargeUpPair.Stop();
                                SndPsiPullChargeLoopPair.Stop();
                            }
                            else
                            {
                                SndPsiPullChargeUp.Stop();
                                SndPsiPullChargeLoop.Stop();
                            }
                            bPullPlayEnd = true;
                        }
	                }
                    if (bWasUsingCachePsi)
                    {
                        bWasUsingCachePsi = false;

                        if (!bCachePlayEnd)
                        {
                            fChargeDownElapsed = MHelpers.Seconds;
                            if (Owner.IsLocalPlayer)
                            {
                                // Leaving cache for push plays the cache release sound, as when
                                // cache ends on its own.
                                SndPsiCacheChargeDownPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                                SndPsiCacheChargeUpPair.Stop();
                                SndPsiCacheLoopPair.Stop();
                            }
                            else
                            {
                                SndPsiCacheChargeDown.Reset();
                                SndPsiCacheChargeDown.Play(GunEmitter, MSoundFlags.NONE, 1);
                                SndPsiCacheChargeUp.Stop();
                                SndPsiCacheLoop.Stop();
                            }
                            bCachePlayEnd = true;
                        }
                    }

                    // Push throws away any held object and also clears HeldObjectID afterwards, so
                    // the pull never carries over into a push.
                    bNoPsiTick = UpdatePsiPush();

                    HeldObjectID = -1;

                    // First push tick: START sound state and the timestamp; later ticks: LOOP.
                    if (LastPsiPushTime < 0)
                    {
                        PsiPushSoundState = eCFPsiSoundStates.START;
                        LastPsiPushTime = MHelpers.Seconds;
                    }
                    else PsiPushSoundState = eCFPsiSoundStates.LOOP;

                    LastPsiPullTime = -999;
                }
                else if (Owner.UsingPsiPull)
                {
                    bWasUsingPullPsi = true;

                    if (bWasUsingPushPsi)
                    {
                        bWasUsingPushPsi = false;

                        if (!bPushPlayEnd)
                        {
                            fChargeDownElapsed = MHelpers.Seconds;
                            if (Owner.IsLocalPlayer)
                            {
                                SndPsiPushChargeUpPair.Stop();
                                SndPsiPushChargeLoopPair.Stop();
                            }
                            else
                            {
                                SndPsiPushChargeUp.Stop();
                                SndPsiPushChargeLoop.Stop();
                            }
                            bPushPlayEnd = true;
                        }
                    }
                    if (bWasUsingCachePsi)
                    {
                        bWasUsingCachePsi = false;

                        if (!bCachePlayEnd)
                        {
                            fChargeDownElapsed = MHelpers.Seconds;
                            if (Owner.IsLocalPlayer)
                            {
                                SndPsiCacheChargeDownPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                                SndPsiCacheChargeUpPair.Stop();
                                SndPsiCacheLoopPair.Stop();
                            }
                            else
                            {
                                SndPsiCacheChargeDown.Reset();
                                SndPsiCacheChargeDown.Play(GunEmitter, MSoundFlags.NONE, 1);
                                SndPsiCacheChargeUp.Stop();
                                SndPsiCacheLoop.Stop();
                            }
                            bCachePlayEnd = true;
                        }
                    }
                    
                    // Pull returns true when it handled the tick, which stops the glow fading.
                    bNoPsiTick = UpdatePsiPull();

                    if (LastPsiPullTime < 0)
                    {
                        PsiPullSoundState = eCFPsiSoundStates.START;
                        LastPsiPullTime = MHelpers.Seconds;
                    }
                    else PsiPullSoundState = eCFPsiSoundStates.LOOP;

                    LastPsiPushTime = -999;
                }
                else if (bWasUsingCachePsi)
                {
                    bWasUsingCachePsi = false;
                    if (!bCachePlayEnd)
                    {
                        bCachePlayEnd = true;
                        fChargeDownElapsed = MHelpers.Seconds;
                        if (Owner.IsLocalPlayer)
                            SndPsiCacheChargeDownPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                        else
                        {
                            SndPsiCacheChargeDown.Reset();
                            SndPsiCacheChargeDown.Play(GunEmitter, MSoundFlags.NONE, 1);
                        }
                    }
                }
                else if (bWasUsingPushPsi)
                {
                    bWasUsingPushPsi = false;
                    if (!bPushPlayEnd)
                    {
                        bPushPlayEnd = true;
                        fChargeDownElapsed = MHelpers.Seconds;
                        if (Owner.IsLocalPlayer)
                            SndPsiPushChargeDownPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                        else
                        {
                            SndPsiPushChargeDown.Reset();
                            SndPsiPushChargeDown.Play(GunEmitter, MSoundFlags.NONE, 1);
                        }
                    }

                    // Resetting both timestamps makes the next push or pull start from the START
                    // sound state.
                    LastPsiPullTime = LastPsiPushTime = -999;
                }
                else if (bWasUsingPullPsi)
                {
                    bWasUsingPullPsi = false;
                    // When pull ends, the server frees the held player's grabbed status.
                    if (MyWorld.IsServer)
                    {
						MNetworkActor item = MNetworkActor.FindFromID((ushort)LastHeldObjectID);
						if (item != null && item is PlayerBase)
							((PlayerBase)item).Server_UpdatePsiGrabbedStatus(false);
						LastHeldObjectID = -1;
                    }

                    if (!bPullPlayEnd)
                    {
                        bPullPlayEnd = true;
                        fChargeDownElapsed = MHelpers.Seconds;
                        if (Owner.IsLocalPlayer)
                            SndPsiPullChargeDownPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                        else
                        {
                            SndPsiPullChargeDown.Reset();
                            SndPsiPullChargeDown.Play(GunEmitter, MSoundFlags.NONE, 1);
                        }
                    }

                    LastPsiPullTime = LastPsiPushTime = -999;
                }
                else
                {
                    // Idle: all sound states cleared and both timestamps reset.
                    PsiPushSoundState = eCFPsiSoundStates.NONE;
                    PsiPullSoundState = eCFPsiSoundStates.NONE;
                    PsiCacheSoundState = eCFPsiSoundStates.NONE;

                    bWasUsingPullPsi = bWasUsingPushPsi = bWasUsingCachePsi = false;
                    LastPsiPullTime = LastPsiPushTime = -999;

                    // Keeps the glow at full while the cache release wave is still playing.
                    if (PsiCacheWaverTimer > 0)
                        DistortionEffectOpacity = 1;
                }
                // The owner's cache state runs the cache: Start resets into BuildUp, Release runs
                // the release, and BuildUp or Ready advance the charge. Any active state counts as
                // a psi tick.
                if (Owner.m_PsiCacheState != Pawn.PsiCacheState.None)
                {
                    if (Owner.m_PsiCacheState == Pawn.PsiCacheState.Start)
                    {
                        StartPsiCache();
                    }
                    else if (Owner.m_PsiCacheState == Pawn.PsiCacheState.Release)
                    {
                        ReleasePsiCache();
                    }
                    else
                    {
                        UpdatePsiCache();
                    }
                    bNoPsiTick = true;
                }

                // For 0.2 s after push ended, the charge-up and loop volume is set from the time
                // since the end; after that they are stopped.
                if (bPushPlayEnd)
                {
                    if (MHelpers.Seconds - fChargeDownElapsed >= fPushTimeDelay)
                    {
                        if (Owner.IsLocalPlayer)
                        {
                            SndPsiPushChargeUpPair.Stop();
                            SndPsiPushChargeLoopPair.Stop();
                        }
                        else
                        {
                            SndPsiPushChargeUp.Stop();
                            SndPsiPushChargeLoop.Stop();
                        }
                    }
                    else
                    {
                        float fVolume = (fChargeDownElapsed - MHelpers.Seconds) * 5.0f;
                        if (Owner.IsLocalPlayer)
                        {
                            SndPsiPushChargeUpPair.SetVolume(fVolume);
                            SndPsiPushChargeLoopPair.SetVolume(fVolume);
                        }
                        else
                        {
                            SndPsiPushChargeUp.SetVolume(fVolume);
                            SndPsiPushChargeLoop.SetVolume(fVolume);
                        }
                    }
                }

                if (bPullPlayEnd)
                {
                    if (MHelpers.Seconds - fChargeDownElapsed >= fPullTimeDelay)
                    {
                        if (Owner.IsLocalPlayer)
                        {
                            SndPsiPullChargeUpPair.Stop();
                            SndPsiPullChargeLoopPair.Stop();
                        }
                        else
                        {
                            SndPsiPullChargeUp.Stop();
                            SndPsiPullChargeLoop.Stop();
                        }
                    }
                    else
                    {
                        float fVolume = (fChargeDownElapsed - MHelpers.Seconds) * 5.0f;
                        if (Owner.IsLocalPlayer)
                        {
                            SndPsiPullChargeUpPair.SetVolume(fVolume);
                            SndPsiPullChargeLoopPair.SetVolume(fVolume);
                        }
                        else
                        {
                            SndPsiPullChargeUp.SetVolume(fVolume);
                            SndPsiPullChargeLoop.SetVolume(fVolume);
                        }
                    }
                }

                // Infinite psi keeps the hand glow at full opacity.
                if (Owner.HasInfinitePsi())
                    DistortionEffectOpacity = 1;
            }
            else
                MyPsiLight.IsHidden = true;
			
            // With no psi activity and no running wave, the held id is cleared and the glow fades.
            if (!bNoPsiTick && PsiCacheWaverTimer <= 0 && PsiPushWaverTimer <= 0 && PsiPullWaverTimer <= 0)
            {
                HeldObjectID = -1;

                if (DistortionEffectOpacity > 0)
                {
                    DistortionEffectOpacity -= PsiDistortionFadeOutSpeed * MHelpers.DeltaTime;
                    if (DistortionEffectOpacity < 0)
                        DistortionEffectOpacity = 0;
                }
            }
			
			// The server resets the pull distance factor once nothing is held, and the setter
			// broadcasts the zero.
			if( MyWorld.IsServer && HeldObjectID == -1 && GetPsiPullDistanceFactor() != 0 )
				ResetPsiPullDistanceFactor();
			
            // Run after the state updates above so they react to this tick's modes.
            UpdateAnimations();
            UpdatePsiSounds();
            if (HasOwner() && Owner.IsLocalPlayer)
            {
                SndAltFireSoundPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndZoomSoundPair.UpdatePlayingSound(Owner.IsLocalPlayer, PistolWhipEmitter);
            }

            base.Tick();
        }

		public override void PickedUp( Pawn owner, bool DoPickupFX )
		{
			if( owner == null )
				return;
			
            base.PickedUp(owner, DoPickupFX);
            // Only the local owner's first-person model plays the draw animation.
            if (owner != null && owner.IsLocalPlayer) PlayFPVAnimation(AnimSwitchTo, 0, 1, 0);
		}

        /// <summary>
        /// Manages all animations for both hands of the weapon
        /// </summary>
        private void UpdateAnimations()
        {
            // Only the local owner animates the shared model. While scoped, the hands keep their
            // current clips.
            if (HasOwner() && Owner.IsLocalPlayer && !IsSwitching())
            {
				if( currentFOV != 90 )
					return;
					
				bool bCanUsePsiPower = CanUsePsiPower();

                // jurito is true when psi is allowed and push is active.
                bool jurito = bCanUsePsiPower && Owner.UsingPsiPush;
                if (jurito)
                {
                    LastPsyAnimTime = MHelpers.Seconds;

                    if (!WasPlayingPushLoop)
                    {
                        WasPlayingPushLoop = true;
                        PlayFPVAnimation(AnimPsyPowerPushStart, 0.325f, 1, -1);
                    }
                    else
                    {
                        PlayFPVAnimation(AnimPsyPowerPushLoopShield, 0.325f, 1, -1);
                    }
                }
                else if (bCanUsePsiPower && Owner.UsingPsiPull)
                {
                    LastPsyAnimTime = MHelpers.Seconds;
                    if (!WasPlayingHoldLoop)
					{
                        WasPlayingHoldLoop = true;
						PlayFPVAnimation(AnimPsyPowerAttractStart, 0.3f, 1, -1);
					}
                    else
                    {
						PlayPullAnimation ();						
                    }
                }
                else if ((WasPlayingPushLoop || WasPlayingHoldLoop) && MHelpers.Seconds - LastPsyAnimTime < PsyReadyTime)
                {
                    if (CurrentLeftHandAnim != AnimPsyPowerReady)
                    {
                        StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractLoop, 0, 0.2f);
                        StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractCloseLoop, 0, 0.2f);
                        StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractFarLoop, 0, 0.2f);
                        PlayFPVAnimation(AnimPsyPowerReady, 0.325f, 1, -1);
                    }
                }
                else
                {
                    WasPlayingPushLoop = false;
                    WasPlayingHoldLoop = false;

                    // With infinite psi the left hand stays in the ready pose; otherwise it
                    // returns to idle.
                    if (Owner.HasInfinitePsi())
					{
						PlayFPVAnimation(AnimPsyPowerReady, 0.325f, 1, -1);
					}
                    else if (CurrentLeftHandAnim == -1 || CurrentLeftHandAnim != AnimIdleLeft)
                        PlayFPVAnimation(AnimIdleLeft, 0.325f, 1, -1);
                }
                // The right hand falls back to idle whenever its clip has finished.
                if (CurrentRightHandAnim == -1 || !StaticFPVModel.IsPlaying(CurrentRightHandAnim))
                    PlayFPVAnimation(AnimIdleRight, 0.325f, 1, 1);
            }
        }

        public override bool Reload()
        {
			// A reload is refused right after a grenade throw, during the zoom delay, and while
			// any reload runs.
			if( Owner != null && Owner.RecentlyThrewGrenade() || zoomTimer != 0 || IsDoingAnyReloading())
				return false;

            bool reloaded = base.Reload();
			if ((reloaded) && HasOwner())
			{
				ReloadSound.Reset();
				ReloadSound.Play(PistolWhipEmitter, MSoundFlags.NONE, 1);
				Owner.PlayAnimation(Owner.AnimReload, 0.25f, 1, false, false);
				if (Owner.IsLocalPlayer)
				{
					PlayFPVAnimation(AnimPrimaryReload, 0.25f, 1, 0);
					// Ends the psi-ready window at once so the reload clip can take both hands.
					LastPsyAnimTime = -9999;
				}
				// Tick drops the empty magazine partway through the reload.
				DoDropClip = true;
			}

			return reloaded;
		}

		public bool IsCancelingReloading()
		{
			// True within CancelReloadTime of a cancel, and also until Tick calls
			// FinishCancellingReloading.
			return MHelpers.Seconds - LastCancelReloadingTime < CancelReloadTime || doingCancelReloading;
		}

		public bool	IsDoingAnyReloading()
		{
			return IsReloading() || IsDoingAltReloading;
		}

        /// <summary>
        /// Interrupts a primary or alt reload. The server keeps the reload's result if it was far
        /// enough along: more than 2.2 s for the primary, 2.15 s for the alt. Both sides then enter
        /// the cancel state and blend to idle over CancelReloadTime; the server also tells clients,
        /// which run the same method.
        /// </summary>
        public void CancelReloading()
        {
            if (IsCancelingReloading() || !IsDoingAnyReloading() || !HasOwner() || !IsCurrentWeapon())
                return;

            if (MyWorld.IsServer)
            {
                if (IsReloading())
                {
                    // A primary reload cancelled more than 2.2 s in (of 3.3 s) still calls
                    // Server_UseClipAmmo with MaxAmmo.
                    if (MHelpers.Seconds - LastReloadTime > 2.2f && HasOwner() && IsCurrentWeapon())
						Server_UseClipAmmo(MaxAmmo);
                }
                else if (IsDoingAltReloading && MHelpers.Seconds - LastAltFireTime > 2.15f
						 && HasOwner() && IsCurrentWeapon())
                    SetAltReloadState(true);
            }

            LastCancelReloadingTime = MHelpers.Seconds;
			doingCancelReloading = true;
			doingReloading = false;
            ChargeAlt = false;
            Owner.PlayAnimation(Owner.AnimIdle, CancelReloadTime, 1, false, false);

            ReloadAltSound.Stop();
            if (Owner.IsLocalPlayer)
            {
                PlayFPVAnimation(AnimIdleRight, CancelReloadTime, 1, 1, true);
                PlayFPVAnimation(AnimIdleLeft, CancelReloadTime, 1, -1, true);
                ReloadSound.Stop();
            }
            else if (MyModel.IsPlaying(MyModel.GetCurrentAnimation()) && !MyModel.IsLooping(MyModel.GetCurrentAnimation()))
            {
                // Remote rifles speed their current one-shot clip so it ends within the cancel
                // window. For example, 1.2 s remaining gives speed 2.4.
                MyModel.SetAnimationSpeed(MyModel.GetCurrentAnimation(), MyModel.GetRemaining(MyModel.GetCurrentAnimation()) / CancelReloadTime);
                ReloadSound.Stop();
            }

            if (MyWorld.IsServer)
            {
                WriteMessageType((byte)MSGID_ASSAULTRIFLE_CANCEL_RELOADING, MNetworkActor.PACKET_RELIABLE);
            }
        }

		/// <summary>
		/// Ends the cancel state. Zeroing LastAltFireTime lifts the alt cooldown and any pending
		/// alt reload is dropped, so CanUse can pass again.
		/// </summary>
		protected void	FinishCancellingReloading()
		{
			doingCancelReloading = false;

            LastCancelReloadingTime = 0;
            LastReloadTime = 0;
            doingReloading = false;
            LastAltFireTime = 0;
			ChargeAlt = false;
			IsDoingAltReloading = false;
		}

        /// <summary>
        /// Scope toggle. On the server, a running reload is cancelled instead. Otherwise, after the
        /// guards and the input latch, entering the scope starts the 0.45 s delay and leaving
        /// returns to 90, while DisableZoom forces 90. Clients only play the zoom effects. Push and
        /// pull are switched off in every path.
        /// </summary>
        public override void ThirdUse()
        {
            if (!HasOwner())
                return;
            //Zooming in
            if (MyWorld.IsServer)
            {
                if (IsDoingAnyReloading() && !IsCancelingReloading() && !DisableZoom)
                {
                    StopFiring();
                    CancelReloading();
                    return;
                }
                // && binds tighter than ||, so when DisableZoom is set only IsSwitching can stop
                // the forced return to 90.
                if ((zoomTimer > 0 && !DisableZoom) || IsReloading() && !DisableZoom || IsSwitching() || !CanUse() && !DisableZoom)
                    return;

                if (HaveThirdUsed)
                    return;

                if (!DisableZoom)
                    HaveThirdUsed = true;

                // The message is sent before the FOV changes. DoZoomInEffects checks for 90, so it
                // plays the zoom-in clip only when entering the scope.
                WriteMessageType((byte)71);
                DoZoomInEffects();

                zoomTimer = 0;
                if (DisableZoom)
                {
                    SetFOV(90f);
                    DisableZoom = false;
                }
                else if (currentFOV == 90)
                    zoomTimer = 0.45f;
                else
                    SetFOV(90);
            }
            else
                DoZoomInEffects();

            bIsZooming = true;

            Owner.UsingPsiPush = false;
            Owner.UsingPsiPull = false;
        }

        /// <summary>
        /// Steps 70 to 50 and 50 to 30. At 90 or 30 nothing happens.
        /// </summary>
        public override void Server_ZoomIn()
        {
            if (currentFOV == ZoomFOV[1] || currentFOV == ZoomFOV[2])
            {
                if (currentFOV == ZoomFOV[1])
                    SetFOV(ZoomFOV[2]);
                else
                    SetFOV(ZoomFOV[3]);

                WriteMessageType((byte)71);
                DoZoomInEffects();
            }
        }

        /// <summary>
        /// Steps 30 to 50 and 50 to 70; it never leaves the scope.
        /// </summary>
        public override void Server_ZoomOut()
        {
            if (currentFOV == ZoomFOV[2] || currentFOV == ZoomFOV[3])
            {
                if (currentFOV == ZoomFOV[3])
                    SetFOV(ZoomFOV[2]);
                else
                    SetFOV(ZoomFOV[1]);

                WriteMessageType((byte)71);
                DoZoomInEffects();
            }
        }

        /// <summary>
        /// Forces the scope off through ThirdUse. The latch is cleared first so ThirdUse is not
        /// stopped by it. If ThirdUse returns early while switching, DisableZoom stays set for the
        /// next call.
        /// </summary>
        public void Server_DisableZoom()
        {
            if (currentFOV == 90)
                return;

            HaveThirdUsed = false;
            DisableZoom = true;
            ThirdUse();
        }

        public override void Server_ThirdUsing()
        {
            ThirdUse();
        }

        /// <summary>
        /// Input released: the next zoom press can trigger ThirdUse again.
        /// </summary>
        public override void Server_NotThirdUsing()
        {
            HaveThirdUsed = false;
        }

        /// <summary>
        /// Only the server changes IsAltLoaded; clients receive it in the reload-state message.
        /// </summary>
        protected void SetAltReloadState(bool loaded)
        {
			if( MyWorld.IsServer )
			{
				IsAltLoaded = loaded;

				WriteMessageType((byte)MSGID_ASSAULTRIFLE_RELOAD_STATE);
				WriteBool(IsAltLoaded);
			}
        }

        protected override void StartAltFiring()
        {
			if(IsAltFiring)
				return;

            // Pressing alt fire with no grenades plays the whip sound as an empty click.
            if (AltAmmo < 1 && !SndPistolWhipSound.IsPlaying())
                SndPistolWhipSound.Play(PistolWhipEmitter, MSoundFlags.NONE, 0.64f);

            IsAltFiring = true;

            if (MyWorld.IsServer)
            {
                WriteMessageType((byte)56, MNetworkActor.PACKET_RELIABLE);
            }
        }

        /// <summary>
        /// Grenade launcher. On the server, pressing alt during a primary reload cancels that
        /// reload instead. An unloaded launcher starts its reload. Otherwise the server checks the
        /// cooldown and CanUse, spawns an ImpactGrenade and spends one grenade, and both sides
        /// start the reload cycle, play the animations and add recoil.
        /// </summary>
        public override void AltUse()
        {
            if (MyWorld.IsServer && !IsDoingAltReloading && IsDoingAnyReloading() && !IsCancelingReloading())
            {
                StopFiring();
                CancelReloading();
                return;
            }

            if (!IsAltLoaded && !IsDoingAltReloading)
            {
                // The reload cycle set here is advanced by Tick: the animation after 0.5 s, the
                // loaded flag after 4.3 s.
                if (!Owner.IsUsingPsiPowers() && CanUse())
                {
                    LastAltFireTime = MHelpers.Seconds;
                    IsDoingAltReloading = true;
                    ChargeAlt = true;
                    if (MyWorld.IsServer)
                    {
                        WriteMessageType((byte)59);
                    }
                }
                return;
            }
            else if (MyWorld.IsServer)
            {
                if (MHelpers.Seconds - LastAltFireTime < AltFireInterval || !CanUse())
					return;
            }

            if (AltAmmo < 1)
            {
                if (MyWorld.IsServer)
                {
                    WriteMessageType((byte)59);
                }
                return;
            }

            if (MyWorld.IsServer)
            {
            	Server_DisableZoom();
                Server_AddAltAmmo(-1);
                MMatrix eyeMat = Owner.GetEyeTransform();
                MMatrix m = eyeMat.GetRotationMatrix();
                MVector TargetEndLocation = new MVector(Owner.Velocity);
                // The owner's velocity contributes at most 0.5 units to the spawn point. For
                // example, velocity 10 forward moves it 0.5 forward.
                if (TargetEndLocation.Length() > 0.5f) TargetEndLocation = 0.5f*TargetEndLocation.Normalized();
                new ImpactGrenade(MyWorld).Server_Init(eyeMat.m3 + TargetEndLocation + m * ImpactGrenadeSpawnOffset, Owner.Velocity + m * ImpactGrendeSpawnVelocity, Owner);
            }

            if (MyWorld.IsServer)
            {
                WriteMessageType((byte)59);
            }

            // After a launch with grenades left, the reload cycle starts unless psi is in use, and
            // the server marks the launcher as unloaded.
            if (AltAmmo > 0)
            {
                if (!Owner.IsUsingPsiPowers())
                {
                    LastAltFireTime = MHelpers.Seconds;
                    ChargeAlt = true;
                    IsDoingAltReloading = true;
                }
                SetAltReloadState(false);
            }

            Owner.PlayAnimation(Owner.AnimR5SecondaryShoot, 0.1f, 1, false, false);
            if (Owner.IsLocalPlayer)
            {
                SndAltFireSoundPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                if (MHelpers.Seconds - LastPsyAnimTime > PsyReadyTime && !Owner.HasInfinitePsi()) 
					PlayFPVAnimation(AnimSecondaryFireLeft, 0.05f, 1, -1);
				PlayFPVAnimation(AnimSecondaryFireRight, 0.05f, 1, 1);
				
                // A fixed vertical kick of 27 for the local player.
                Owner.AddRecoil(new MVector(0, 27f, 0));
            }
        }

        public override void Server_AltUsing()
        {
            StartAltFiring();
            AltUse();
        }

        public override void Server_NotAltUsing()
        {
            StopAltFiring();
        }

        public override float GetFov()
        {
            return currentFOV;
        }

        /// <summary>
        /// Firing needs the base checks and, when scoped, the 0.2 s interval. It also needs the alt
        /// cooldown passed, no zoom delay, no reload, and the psi power-up clip finished since
        /// infinite psi started.
        /// </summary>
        public override bool CanUse()
        {
            if (base.CanUse() && (this.currentFOV == 90 || MHelpers.Seconds - LastFireTime > ScopedFireInterval) &&
                (MHelpers.Seconds - LastAltFireTime > AltFireInterval) && this.zoomTimer == 0f &&
				!IsDoingAnyReloading() && MHelpers.Seconds - LastInfinitePsiPowerTime > StaticFPVModel.GetDuration (AnimPsyPowerUp))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Psi needs an owner that is not sprinting, no reload, alt cooldown, zoom delay, grenade
        /// or mine throw or weapon switch, an unzoomed view, and the power-up clip to have
        /// finished.
        /// </summary>
        public bool CanUsePsiPower()
        {
            return HasOwner() && !Owner.m_bIsRunningFast && !IsDoingAnyReloading() && MHelpers.Seconds - LastAltFireTime > AltFireInterval && zoomTimer == 0f &&
                !Owner.RecentlyThrewGrenade() && !IsSwitching() && !Owner.RecentlyThrewProxMine() && GetFov() == 90 && MHelpers.Seconds - LastInfinitePsiPowerTime > StaticFPVModel.GetDuration (AnimPsyPowerUp);
        }

        public override bool Select()
        {
            bool flag = base.Select();
            // The whip sound plays on every Select, even when the base refuses.
            SndPistolWhipSound.Play(PistolWhipEmitter, MSoundFlags.NONE, 1);

			if( flag && Owner.IsLocalPlayer )
				PlayFPVAnimation(AnimSwitchTo, 0, 0.6f, 0);
			
            return flag;
        }

        /// <summary>
        /// Client side of the tick messages the server writes. Ids not handled here go to the base.
        /// </summary>
        public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                case MSGID_ASSAULTRIFLE_FOV:
                    {
                        SetFOV(ReadFloat(packetBuffer));
                        break;
                    }
                case MSGID_ASSAULTRIFLE_CANCEL_RELOADING:
                    {
						CancelReloading();
                        break;
                    }
				case MSGID_ASSAULTRIFLE_RELOAD_STATE:
					{
						IsAltLoaded = ReadBool(packetBuffer);
						break;
					}
                case MSGID_ASSAULTRIFLE_PSI_OVERCHARGE_START:
                    {
                        StartInfinitePsiPower();
                        break;
                    }
                case MSGID_ASSAULTRIFLE_WRIST_ANGLE:
                    {
                        // Assigning through the property stores the value. The server check inside
                        // it is false on clients, so nothing is resent.
                        WristBoneRotation = ReadFloat(packetBuffer);
                        break;
                    }
                // scoped shot
                case 58:
                    {
                        Use();
                        break;
                    }
                default:
                    {
                        base.Client_HandleTickMessage(message, packetBuffer);
                        break;
                    }
            }
        }

        /// <summary>
        /// Plays a whiz at the point of the bullet path closest to the camera when that point is
        /// within 5.5 units. Rifles within 5.5 of the camera are skipped, so players do not hear
        /// their own shots.
        /// </summary>
        private void DoBulletWhiz(MVector bulletPathStart, MVector bulletPathEnd)
        {
			if( MHelpers.IsDedicated() )
				return;
			
            MVector cameraPos = MCameraHandler.GetCameraLocation();
            if ((this.Location - cameraPos).Length() < 5.5f)
                return;
            MVector closestToCam = cameraPos.ClosestPointOnLine(bulletPathStart, bulletPathEnd);
            float distanceToBullet = (cameraPos - closestToCam).Length();
            if (distanceToBullet < 5.5f)
            {
                BulletWhizSounds[MHelpers.random.Next(NumBulletWhizSounds)].Play(closestToCam, MHelpers.NullVector, 
                    900, MSoundFlags.NONE, 1);
            }
        }
        /// <summary>
        /// Static form for callers without a rifle instance. It tests the path start against the
        /// camera instead of the weapon location, and uses DistanceToLine for the distance.
        /// </summary>
        public static void DoBulletWhizStatic(MVector bulletPathStart, MVector bulletPathEnd)
        {
			if( MHelpers.IsDedicated() )
				return;
			
            MVector cameraPos = MCameraHandler.GetCameraLocation();
            if ((bulletPathStart - cameraPos).Length() < 5.5f) // don't hear our own shots
                return;
            MVector closestToCam = cameraPos.ClosestPointOnLine(bulletPathStart, bulletPathEnd);
            float squaredDistanceToBullet = cameraPos.DistanceToLine(bulletPathStart, bulletPathEnd);
            if (squaredDistanceToBullet < 5.5f)
            {
                BulletWhizSounds[MHelpers.random.Next(NumBulletWhizSounds)].Play(closestToCam, MHelpers.NullVector, 900, MSoundFlags.NONE, 1);
            }
        }

        /// <summary>
        /// Changes the field of view. Setting the current value does nothing. For the local owner,
        /// entering or leaving the scope flashes the screen black, while steps between scope levels
        /// ease the camera FOV over 0.25 s. The server broadcasts the value, and the zoom sound
        /// and, when returning to 90, the zoom-out clip follow.
        /// </summary>
        private void SetFOV(float FOV)
        {
            if (currentFOV == FOV)
                return;

            if (Owner.IsLocalPlayer)
            {
                LastFOVChangeTime = MHelpers.Seconds;

				// Widening (a larger FOV) spins the scope overlay positively; narrowing spins it
				// negatively.
				if( FOV > currentFOV )
					ZoomInOutFX = 1;
				else
					ZoomInOutFX = -1;
				
				if( currentFOV == 90 || FOV == 90 )
		            Player.screenColorFlash.FlashScreenColor(0, 0, 0, 255, 0, 0.4f, false);
		        else
				{
		            Player.screenColorFlash.FlashScreenColor(0, 0, 0, 0, 13, 0.46f, false);
					MCameraHandler.moveToFOV(0.25f, FOV);
				}
            }
            currentFOV = FOV;

            if (MyWorld.IsServer)
            {
                WriteMessageType((byte)90);
                WriteFloat((float)currentFOV);
            }

			if (HasOwner())
			{
				SndZoomSoundPair.PlaySoundPair(Owner.IsLocalPlayer, PistolWhipEmitter, 0.7f);
				if (Owner.IsLocalPlayer && currentFOV == 90 && !IsReloading())
					PlayFPVAnimation(AnimZoomOut, 0.05f, 1, 0);
			}
		}

        /// <summary>
        /// Only plays while still at 90, so it marks entering the scope, not steps inside it.
        /// </summary>
        private void DoZoomInEffects()
        {
			if (Owner.IsLocalPlayer && currentFOV == 90)
			{
				PlayFPVAnimation(AnimZoomIn, 0.1f, 1, 0);
			}
		}

        /// <summary>
        /// Blocked while scoped or in a vehicle. The server also enforces a 0.75 s cooldown and no
        /// psi, then schedules the hit that Tick applies 0.43 s later and notifies clients.
        /// Everyone plays the sound and animations.
        /// </summary>
        protected override void PistolWhip()
        {
            if (currentFOV != 90 ||
                Owner.IsInVehicle())
                return;

            if (MyWorld.IsServer)
            {
                if (MHelpers.Seconds - LastPistolWhipTime < 0.75f)
                    return;

                if (Owner.IsUsingPsiPowers())
                    return;
                
                LastPistolWhipTime = MHelpers.Seconds;
				Server_DoPistolWhipHit = true;

                WriteMessageType((byte)63);
            }
			
            SndPistolWhipSound.Play(PistolWhipEmitter, MSoundFlags.NONE, 0.64f);
            Owner.PlayAnimation(Owner.AnimPistolWhip, 0.2f, 1, false, false);
			if (Owner.IsLocalPlayer)
				PlayFPVAnimation(AnimPistolWhip, 0.2f, 1, 0);
		}

        /// <summary>
        /// Melee hit: a 1.72-unit ray starting 0.18 right of the eye, with impact FX and 50 damage
        /// scaled by the multiplier when the target accepts local damage.
        /// </summary>
        protected override void PistolWhipHit()
        {
            if (MyWorld.IsServer)
            {
                WriteMessageType((byte)64);
            }

            MMatrix eyeMat = Owner.GetEyeTransform();
            MCollisionInfo info = new MCollisionInfo();

            if (MyWorld.CollisionCheckRay(Owner.GetOwnerToIgnore(), eyeMat.m3 + (eyeMat.GetRight() * 0.18f),
                eyeMat.m3 + (eyeMat.GetRight() * 0.18f) + (eyeMat.GetDir() * 1.72f), MCheckType.VISUAL, info))
            {
                MaterialHelper.Instance.DoImpactFX(MyWorld, 
                    MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_LIGHTSOFT,
                    info.mat, info.point, info.normal, 9, 0.7f,
                    MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_PISTOL_WHIP, info.touched);

                if (info.touched is Destroyable && ((Destroyable)info.touched).CanTakeLocalDamage())
                {
                    Destroyable d = info.touched as Destroyable;

                    d.Server_TakeDamage(DamageType.PISTOL_WHIP, (50 * GetDamageMultiplier()), this.Owner, info.point,
                        eyeMat.GetDir() * (17.5f * GetDamageMultiplier()), 95 * GetDamageMultiplier());
                }
            }
        }

        public override bool Holster()
        {
            bool slots = base.Holster();
            // The sound and holster clip play only when the base agreed to holster.
            if (slots && HasOwner())
            {
                SndPistolWhipSound.Play(PistolWhipEmitter, MSoundFlags.NONE, 1);
				if (Owner.IsLocalPlayer)
					PlayFPVAnimation(AnimHolster, 0.4f, 1, 0);
            }
            return slots;
        }

        public override bool PlayerCanThrowGrenade()
        {
            if (!base.PlayerCanThrowGrenade())
                return false;
			
			// Grenades cannot be thrown during the zoom delay, while scoped, or while CanUse is
			// false.
			if( zoomTimer != 0 || currentFOV != 90 || !CanUse() )
				return false;
			
			return true;
        }

        public override void PlayerThrowingGrenade()
        {
            if (HasOwner() && Owner.IsLocalPlayer)
                PlayFPVAnimation(AnimThrowGrenade, 0.075f, 1, -1);
        }
		
		public override void PlayerThrowingProxMine()
		{
			if (HasOwner() && Owner.IsLocalPlayer)
			{
			    PlayFPVAnimation(AnimThrowProxMine, 0.075f, 1, -1);
				// Start time for the mine material's dim period in OnRender.
				LastThrowProxMineTime = MHelpers.Seconds;
			}
		}

        /// <summary>
        /// Finds what the pull would grab: the first collider on the eye ray (range doubled with
        /// infinite psi) lighter than MaximumHoldingMass, unless infinite psi lifts the mass limit.
        /// Vehicles need infinite psi. A proximity mine yields the actor it is attached to.
        /// Attached bodies with a breakage threshold below 500 are detached first. Inventory items
        /// are told they were grabbed.
        /// </summary>
        public MActor GetHeldActor()
        {
			if( HasOwner() )
			{
				float maxdist = PsiPullRange;
				if( Owner.HasInfinitePsi() )
					maxdist *= 2;
	            MMatrix eyeMat = Owner.GetEyeTransform();
	            MCollisionInfo info = new MCollisionInfo();
	            MVector TargetEndLocation = eyeMat.m3 + (eyeMat.GetDir() * maxdist);
	            if (MyWorld.CollisionCheckRay(Owner.GetOwnerToIgnore(), eyeMat.m3, TargetEndLocation, MCheckType.COLLISION, info) && info.touched != null)
	            {
	                if (info.touched.mass < MaximumHoldingMass || Owner.HasInfinitePsi())
	                {
	                    if (!Owner.HasInfinitePsi() && info.touched is Vehicle)
	                        return null;
	                    if (info.touched is ProximityMine)
	                        return ((ProximityMine)info.touched).GetAttachedActor();
	                    if (info.touched is AttachedBody && !((AttachedBody)info.touched).IsDetached &&
	                        ((AttachedBody)info.touched).BreakageImpulseThreshold < 500)
	                    {
	                        ((AttachedBody)info.touched).ActivatePhysics();
	                        ((AttachedBody)info.touched).Detached();
	                    }
	                    if (info.touched is InventoryItem)
	                        ((InventoryItem)info.touched).Server_PsiGrabbed(Owner);
	                    return info.touched;
	                }
	            }
			}
            return null;
        }
        
        private PlayerBase GetHeldPlayer()
        {
			if( HasOwner() )
			{
	            // Without psi power no player can be grabbed.
	            if(Owner.PsiPower <= 0) return null;

	            MMatrix eyeMat = Owner.GetEyeTransform();
	            MCollisionInfo info = new MCollisionInfo();
	            MVector TargetEndLocation = eyeMat.m3 + (eyeMat.GetDir() * MaxPlayerGrabDistance);
	            if (MyWorld.CollisionCheckRay(Owner.GetOwnerToIgnore(), eyeMat.m3, TargetEndLocation, MCheckType.ALL, info)
	            	&& info.touched is PlayerBase)
	            {
	            	LastGrabbedPlayerTime = MHelpers.Seconds;
	            	return (info.touched as PlayerBase);
	            }
			}
        	
        	return null;
        }

		/// <summary>
		/// Pull tick. It returns false when a reload must be cancelled or psi is not allowed. It
		/// fades the glow in, starts waves, and draws nearby particles. Off dedicated, a dead
		/// player can be grabbed and moved by impulse, and clients stop after that. The server then
		/// grabs a new target or continues the current one, drains infinite psi, and moves a living
		/// player by velocity or a physics body by force toward the hold point.
		/// </summary>
		private bool UpdatePsiPull()
		{
            if (MyWorld.IsServer && IsDoingAnyReloading() && !IsCancelingReloading())
            {
                StopFiring();
                CancelReloading();
                return false;
            }

			if( !CanUsePsiPower() )
			{
				return false;
			}
			
			float maxdist = PsiPullRange;
			if( Owner.HasInfinitePsi() )
				maxdist *= 2;

			// The glow fades in at 2 per second: full after 0.5 s of pulling.
			if( DistortionEffectOpacity < 1 )
			{
				DistortionEffectOpacity += PsiDistortionFadeInSpeed * MHelpers.DeltaTime;
				if( DistortionEffectOpacity > 1 )
					DistortionEffectOpacity =  1;
			}

			// A pull wave starts when the last one has ended and more than 2 s have passed.
			if (PsiPullWaverTimer <= 0 && MHelpers.Seconds - LastPsiPullWaveTime > 2)
			{
			    LastPsiPullWaveTime = MHelpers.Seconds;

			    PsiPullWaverTimer = 1;
			}

			// Particle effects within range get ApplyForceFrom at a point 8 units in front of the
			// eye, with the third argument false; push passes true from the eye.
			List<MActor> list = MyWorld.EnumerateActorsInSphere(Location, maxdist);
			foreach (MActor actor in list)
            {
			    if (actor is Effect_PhysicsParticles)
			    {
			        MMatrix theMatrix = Owner.GetEyeTransform();
			        float multiplier = 8;
			        MVector p = theMatrix.m3 + theMatrix.GetDir() * multiplier;
			        ((Effect_PhysicsParticles)actor).ApplyForceFrom(p, 1, false, false);
			    }
                if (actor is Effect_MultiTexPhysicsParticles)
                {
                    MMatrix theMatrix = Owner.GetEyeTransform();
                    float multiplier = 8;
                    MVector p = theMatrix.m3 + theMatrix.GetDir() * multiplier;
                    ((Effect_MultiTexPhysicsParticles)actor).ApplyForceFrom(p, 1, false, false);
                }
            }

            MNetworkActor gonnaHold = null;
            PlayerBase gonnaPull = null;
            MNxActor gonnaHoldPhysics = null;
            bool bJustGrabbed = false;
			
			//Dead players can be pulled on the client as well
			if( !MHelpers.IsDedicated() )
			{
	            // With nothing held, look for a dead player on the ray;
	            // CheckDiedPlayerCollisionRay makes the dead hittable for that test.
	            if (HeldObjectID == -1)
	            {
	                gonnaHold = CheckDiedPlayerCollisionRay();
	                if (gonnaHold is PlayerBase && ((PlayerBase)gonnaHold).IsDead())
	                {
	                    HeldObjectID = gonnaHold.objectID;
	                    gonnaHoldPhysics = gonnaHold.GetNxActor();
	                    LastHeldObjectID = HeldObjectID;
	                    bJustGrabbed = true;
	                }
          	    }
          	
    	   		if (HeldObjectID != -1)
    	        {
    	            gonnaHold = MNetworkActor.FindFromID((ushort)HeldObjectID);
    	            // A held dead player is driven by impulse every tick, and this path returns
    	            // before the server logic below.
    	            if (gonnaHold is PlayerBase && ((PlayerBase)gonnaHold).IsDead())
    	            {
    	                gonnaPull = (PlayerBase)gonnaHold;

        	            MMatrix eyeMat = Owner.GetEyeTransform();
        	            // Base hold distance is the body's box extent * 1.185 + 5.75. An extent of
        	            // 1.0 gives 6.935, with a minimum of 1.0 * 0.8 * 1.5 = 1.2 when the
        	            // distance factor pulls closer.
        	            float holdDist = (((PlayerBase)gonnaHold).MyModel.GetWorldBBoxMax() - ((PlayerBase)gonnaHold).MyModel.RootTransform.m3).Length() * 1.185f + 5.75f;
							
						// Clients have no local factor, so they use the wrist angle the server
						// replicated.
						if( !MyWorld.IsServer )
							PsiPullDistanceFactor = WristBoneRotation;
							
						holdDist = GetAdjustedPsiPullDistance (holdDist, (((PlayerBase)gonnaHold).MyModel.GetWorldBBoxMax() - ((PlayerBase)gonnaHold).MyModel.RootTransform.m3).Length() * 0.8f * MaxPsiPower);
						
        	            MVector TargetEndLocation = eyeMat.m3 + eyeMat.GetDir() * holdDist + PlayerHoldLocOffset;
        	            // The target leads the body's velocity by 0.15 s. The offset is clamped to
        	            // 4.5 units and applied as an impulse of 80 * DeltaTime times the offset.
        	            MVector dir = TargetEndLocation - ((PlayerBase)gonnaHold).Location - ((PlayerBase)gonnaHold).GetNxActor().LinearVelocity * 0.15f;
        	            if (dir.Length() > 4.5f)
        	                dir = dir.Normalized()* 4.5f;
    	                MVector newVel = 80.0f * MHelpers.DeltaTime * dir;
						
        	            gonnaHold.GetNxActor().AddForce(GameCore.ForceMultiplier * newVel, MNxForceMode.IMPULSE);
    	                return true;
    	            }
    	            else if (gonnaHold == null || (gonnaHold is PlayerBase && ((PlayerBase)gonnaHold).JustRespawened()))
    	            {
						ResetPsiPullDistanceFactor();
    	                HeldObjectID = -1;
    	                gonnaHoldPhysics = null;
    	                gonnaHold = null;
    	                gonnaPull = null;
    	            }
    	        }
			}

			// Living targets and physics objects are grabbed and moved only on the server.
			if( !MyWorld.IsServer )
				return true;

			//Start to pull
			if (HeldObjectID == -1)
            {
				// New grab. A living player can be grabbed only with infinite psi; the player is
				// marked as grabbed and the owner is recorded as the psi attacker. bJustGrabbed is
				// set even when a player was refused, which skips the continuing-hold lookup below
				// for this tick.
				ResetPsiPullDistanceFactor();
                gonnaHold = (MNetworkActor)GetHeldActor();
                if (gonnaHold != null)
                {
                    if (Owner.HasInfinitePsi()
                         || !(gonnaHold is PlayerBase))
                    {
                        HeldObjectID = gonnaHold.objectID;
                        gonnaHoldPhysics = gonnaHold.GetNxActor();
						if (gonnaHold is PlayerBase)
						{
							((PlayerBase)gonnaHold).Server_UpdatePsiGrabbedStatus(true);
							((PlayerBase)gonnaHold).SetPsiAttacker((PlayerBase)Owner);
						}
                        LastHeldObjectID = HeldObjectID;
						
						// Starts the infinite psi drain clock when the grab happens.
						if( Owner.HasInfinitePsi() )
							Owner.m_fInfinitePsiLastDepletionTime = MHelpers.Seconds;
                    }
                    bJustGrabbed = true;
                }
            }
			else
			{
                // While the hold continues, a Destroyable target is told each tick which owner
                // holds it.
                MNetworkActor heldActor = MNetworkActor.FindFromID((ushort)HeldObjectID);
                if (heldActor is Destroyable)
                {
                    ((Destroyable)heldActor).SetHeldActor(Owner.objectID);
                }
			}
            //the player is holding an object continuously
            if (!bJustGrabbed && HeldObjectID != -1)
            {
                // Sorts the held actor into a player to move by velocity or a physics body to move
                // by force; a vanished actor ends the hold.
                gonnaHold = MNetworkActor.FindFromID((ushort)HeldObjectID);
                if (gonnaHold == null)
                    HeldObjectID = -1;
                else if (gonnaHold is PlayerBase)
                {
                    gonnaPull = (PlayerBase)gonnaHold;
                }
                else
                {
                    gonnaHoldPhysics = gonnaHold.GetNxActor();
                }
            }

            if (HeldObjectID == -1)
            {
				ResetPsiPullDistanceFactor();
                return true;
            }

            //Holding something with infinite psi depletes it
            if (Owner.HasInfinitePsi() && MHelpers.Seconds - Owner.m_fInfinitePsiLastDepletionTime > 1)
            {
                // Holding a player with infinite psi costs 2 psi each time more than 1 s has
                // passed. At 0 or below, the infinite psi is dropped.
                if (gonnaHold is PlayerBase)
                    Owner.PsiPower -= 2;
                Owner.m_fInfinitePsiLastDepletionTime = MHelpers.Seconds;

                if (Owner.PsiPower <= 0)
                    ((PlayerBase)Owner).DropInfinitePsi();
            }

            // A living player is moved by velocity: 25 * DeltaTime times the lead-corrected offset
            // to the hold point, clamped to 4.5, and the owner is recorded as attacker.
            if (gonnaPull != null)
            {
                //calc params
                MMatrix eyeMat = Owner.GetEyeTransform();
				float holdDist = (gonnaPull.MyModel.GetWorldBBoxMax() - gonnaPull.MyModel.RootTransform.m3).Length() * 1.185f + 5.75f;
				holdDist = GetAdjustedPsiPullDistance (holdDist, (gonnaPull.MyModel.GetWorldBBoxMax() - gonnaPull.MyModel.RootTransform.m3).Length() * 0.8f * MaxPsiPower);
				
                MVector TargetEndLocation = eyeMat.m3 + eyeMat.GetDir() * holdDist + PlayerHoldLocOffset;

                //calc direction and length
                MVector targetingDir = TargetEndLocation - gonnaPull.Location - gonnaPull.Velocity * 0.15f;
                float length = targetingDir.Length();
                if (length > 4.5f)
                    targetingDir = targetingDir.Normalized() * 4.5f;

                //calc velocity for the next frame
                MVector newVel = 25.0f * MHelpers.DeltaTime * targetingDir;
                gonnaPull.Server_SetVelocity(gonnaPull.Velocity + newVel);
                gonnaPull.SetPsiAttacker((PlayerBase)Owner);
            }
            if (gonnaHoldPhysics != null)
            {
                //calc params
                MMatrix eyeMat = Owner.GetEyeTransform();
                // Objects are held at their box extent + 5.5. Pickups the owner can take use
                // minimum distance 0, so factor -2 brings them right to the eye. Other objects
                // stop at 1.4 + extent * 0.8.
                float holdDist = (gonnaHold.MyModel.GetWorldBBoxMax() - gonnaHold.MyModel.RootTransform.m3).Length() + 5.5f;
				
				if( gonnaHoldPhysics.Parent is InventoryItem 
					|| gonnaHoldPhysics.Parent is PickupAmmoEx && HasOwner() && Owner.HasInfinitePsi()
					|| gonnaHoldPhysics.Parent is PickupAmmoEx && ((PickupAmmoEx)gonnaHoldPhysics.Parent).CanPickUp(Owner)
					|| gonnaHoldPhysics.Parent is PickupInfinitePsiPower && ((PickupInfinitePsiPower)gonnaHoldPhysics.Parent).CanPickUp(Owner) )
				{
					holdDist = GetAdjustedPsiPullDistance (holdDist, 0);
				}
				else
					holdDist = GetAdjustedPsiPullDistance (holdDist, (1.4f + (gonnaHold.MyModel.GetWorldBBoxMax() - gonnaHold.MyModel.RootTransform.m3).Length() * 0.8f));
				
                MVector TargetEndLocation = eyeMat.m3 + eyeMat.GetDir() * holdDist;

                //calc direction and length
                MVector targetingDir = TargetEndLocation - gonnaHoldPhysics.Position - gonnaHoldPhysics.LinearVelocity * 0.15f;
                float length = targetingDir.Length();
                if (length > 4.5f)
                    targetingDir = targetingDir.Normalized() * 4.5f;

				// Kinematic bodies get no force. Others get ForceMultiplier * offset * 25 * mass,
				// and their angular velocity is set to the unit offset direction.
				if (!gonnaHoldPhysics.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
				{
                	gonnaHoldPhysics.AddForce(GameCore.ForceMultiplier * targetingDir * 25 * (gonnaHoldPhysics.Mass), MNxForceMode.FORCE);
            	    gonnaHoldPhysics.AngularVelocity = targetingDir.Normalized();
				}
            }
			return true;
		}
		
		/// <summary>
		/// Dead players are normally ghost objects that rays ignore. They are made solid only for
		/// the GetHeldActor ray, then made ghost again. The result counts only if it is a dead
		/// player.
		/// </summary>
		private PlayerBase CheckDiedPlayerCollisionRay()
		{
            foreach (PlayerBase playerBase in PlayerBase.Players)
                if (playerBase.IsDead())
                    playerBase.GhostObject = false;

            MActor dead = GetHeldActor();
			
            foreach (PlayerBase playerBase in PlayerBase.Players)
                if (playerBase.IsDead())
                    playerBase.GhostObject = true;
			
            if (dead is PlayerBase && ((PlayerBase)dead).IsDead())
            	return (PlayerBase)dead;
			
        	return null;
		}
		
        public override void Drop()
        {
            base.Drop();
            // A dropped rifle hides its psi light.
            MyPsiLight.IsHidden = true;
        }

        /// <summary>
        /// Drives psi audio from the state Tick set. Without an owner, every psi sound is stopped
        /// once. For each mode that was active: START resets the loop and end flags and plays the
        /// charge-up; LOOP starts the loop at volume 0 near the end of the charge-up and
        /// crossfades; any other state stops them. Local owners use the 2D/3D pairs, others the 3D
        /// clones. Finally the low infinite-psi warning is handled.
        /// </summary>
        private void UpdatePsiSounds()
        {
            if (!bDead && !HasOwner())
            {
                bDead = true;

                SndPsiPushChargeUpPair.Stop();
                SndPsiPushChargeDownPair.Stop();
                SndPsiPushChargeLoopPair.Stop();

                SndPsiPullChargeUpPair.Stop();
                SndPsiPullChargeDownPair.Stop();
                SndPsiPullChargeLoopPair.Stop();

                SndPsiCacheChargeUpPair.Stop();
                SndPsiCacheChargeDownPair.Stop();
                SndPsiCacheLoopPair.Stop();

                StaticInfinitePsiCriticalSound.Stop();
                bCriticalInfinitePsiLevel = false;
                return;
            }
            else if (bDead && !HasOwner())
                return;
            bDead = false;

            #region Psi Push Sounds update

            if (bWasUsingPushPsi)
			{
				switch (PsiPushSoundState)
				{
					case eCFPsiSoundStates.START:
						bPushPlayLoop = false;
                        bPushPlayEnd = false;

                        if (Owner.IsLocalPlayer)
                            SndPsiPushChargeDownPair.Stop();
                        else
                            SndPsiPushChargeDown.Stop();

                        if (HasOwner())
                        {
                            if (Owner.IsLocalPlayer)
                                SndPsiPushChargeUpPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                            else // other players psing
                            {
                                SndPsiPushChargeUp.Reset();
                                SndPsiPushChargeUp.Play(GunEmitter, MSoundFlags.NONE, 1);
                            }
                        }
						fPsiStartTime = MHelpers.Seconds;
						break;
						
					case eCFPsiSoundStates.LOOP:
                        if (!HasOwner())
                            break;

                        if (Owner.IsLocalPlayer)
                        {
                            // The loop starts once GetSize minus GetCurrentPos of the charge-up is
                            // at most 70500, so it overlaps the charge-up's tail.
                            if (!bPushPlayLoop && (SndPsiPushChargeUpPair.GetCurrentSound().GetSize() - SndPsiPushChargeUpPair.GetCurrentSound().GetCurrentPos()) <= 70500)
                            {
                                fFadeOutVolume = 1.0f;
                                fFadeInVolume = 0.0f;

                                fElapsedFadeTime = MHelpers.Seconds;

                                bPushPlayLoop = true;
                                SndPsiPushChargeLoopPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 0.0f);
                            }
							
                            if (bPushPlayLoop && fFadeInVolume <= 1.0f)
                            {
                                // Crossfade at 25 per second: after 0.02 s both volumes are 0.5,
                                // and after 0.04 s the charge-up is stopped and the loop is at
                                // full.
                                float elapsed = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
                                fFadeOutVolume = 1.0f - elapsed;
                                fFadeInVolume = elapsed;

                                if (fFadeInVolume > 1.0f)
                                    fFadeInVolume = 1.0f;
                                if (fFadeOutVolume < 0.0f)
                                {
                                    SndPsiPushChargeUpPair.Stop();
                                    fFadeOutVolume = 0.0f;
                                }
                                SndPsiPushChargeUpPair.SetVolume(fFadeOutVolume);
                                SndPsiPushChargeLoopPair.SetVolume(fFadeInVolume);
                            }
                        }
                        else
                        {
                            if (!bPushPlayLoop && ((SndPsiPushChargeUp.GetSize() - SndPsiPushChargeUp.GetCurrentPos()) <= 70500))
                            {
                                fFadeOutVolume = 1.0f;
                                fFadeInVolume = 0.0f;

                                fElapsedFadeTime = MHelpers.Seconds;

                                bPushPlayLoop = true;
                                SndPsiPushChargeLoop.Reset();
                                SndPsiPushChargeLoop.Play(GunEmitter, MSoundFlags.LOOP, 0);
                            }

                            if (bPushPlayLoop && fFadeInVolume <= 1.0f)
                            {
                                float elapsed = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
                                fFadeOutVolume = 1.0f - elapsed;
                                fFadeInVolume = elapsed;
                                if (fFadeInVolume > 1.0f)
                                    fFadeInVolume = 1.0f;
                                if (fFadeOutVolume < 0.0f)
                                {
                                    SndPsiPushChargeUp.Stop();
                                    fFadeOutVolume = 0;
                                }
                                SndPsiPushChargeUp.SetVolume(fFadeOutVolume);
                                SndPsiPushChargeLoop.SetVolume(fFadeInVolume);
                            }
                        }
						break;

					default:
						{
							if (Owner.IsLocalPlayer)
							{
								SndPsiPushChargeUpPair.Stop();
								SndPsiPushChargeLoopPair.Stop();
							}
							else
							{
								SndPsiPushChargeUp.Stop();
								SndPsiPushChargeLoop.Stop();
							}
						}
						break;
				}
			}
			
			#endregion

            #region Psi Pull Sounds update

			if (bWasUsingPullPsi)
			{
				switch (PsiPullSoundState)
				{
					case eCFPsiSoundStates.START:
						bPullPlayLoop = false;
                        bPullPlayEnd = false;

						if (HasOwner())
						{
							if (Owner.IsLocalPlayer)
							{
								SndPsiPullChargeUpPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                                SndPsiPullChargeDownPair.Stop();
                            }
                            else // other players psing
                            {
                                SndPsiPullChargeUp.Reset();
                                SndPsiPullChargeUp.Play(GunEmitter, MSoundFlags.NONE, 1);
                                SndPsiPullChargeDown.Stop();
                            }
						}
						fPsiStartTime = MHelpers.Seconds;
						break;

					case eCFPsiSoundStates.LOOP:
						if (!HasOwner())
							break;

                        if (Owner.IsLocalPlayer)
                        {
                            if (!bPullPlayLoop && (SndPsiPullChargeUpPair.GetCurrentSound().GetSize() - SndPsiPullChargeUpPair.GetCurrentSound().GetCurrentPos()) <= 70500)
                            {
                                fFadeOutVolume = 1.0f;
                                fFadeInVolume = 0.0f;

                                fElapsedFadeTime = MHelpers.Seconds;

                                bPullPlayLoop = true;
                                SndPsiPullChargeLoopPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 0.0f);
                            }

                            if (bPullPlayLoop && fFadeInVolume <= 1.0f)
                            {
                                float elapsed = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
                                fFadeOutVolume = 1.0f - elapsed;
                                fFadeInVolume = elapsed;

                                if (fFadeInVolume > 1.0f)
                                    fFadeInVolume = 1.0f;
                                if (fFadeOutVolume < 0.0f)
                                {
                                    SndPsiPullChargeUpPair.Stop();
                                    fFadeOutVolume = 0;
                                }
                                SndPsiPullChargeUpPair.SetVolume(fFadeOutVolume);
                                SndPsiPullChargeLoopPair.SetVolume(fFadeInVolume);
                            }
                        }
                        else
                        {
                            if (!bPullPlayLoop && (SndPsiPullChargeUp.GetSize() - SndPsiPullChargeUp.GetCurrentPos()) <= 70500)
                            {
                                fFadeOutVolume = 1.0f;
                                fFadeInVolume = 0.0f;

                                fElapsedFadeTime = MHelpers.Seconds;

                                bPullPlayLoop = true;
                                SndPsiPullChargeLoop.Reset();
                                SndPsiPullChargeLoop.Play(GunEmitter, MSoundFlags.LOOP, 0);
                            }
							
                            if (bPullPlayLoop && fFadeInVolume <= 1.0f)
                            {
                                float elapsed = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
                                fFadeOutVolume = 1.0f - elapsed;
                                fFadeInVolume = elapsed;

                                if (fFadeInVolume > 1.0f)
                                    fFadeInVolume = 1.0f;
                                if (fFadeOutVolume < 0.0f)
                                {
                                    SndPsiPullChargeUp.Stop();
                                    fFadeOutVolume = 0.0f;
                                }
                                SndPsiPullChargeUp.SetVolume(fFadeOutVolume);
                                SndPsiPullChargeLoop.SetVolume(fFadeInVolume);
                            }
                        }
						break;

					default:
						{
							if (Owner.IsLocalPlayer)
							{
								SndPsiPullChargeUpPair.Stop();
								SndPsiPullChargeLoopPair.Stop();
							}
							else
							{
								SndPsiPullChargeUp.Stop();
								SndPsiPullChargeLoop.Stop();
							}
						}
						break;
				}
			}
			
			#endregion

            #region Psi Cache Sounds update

			if (bWasUsingCachePsi)
			{
				switch (PsiCacheSoundState)
				{
					case eCFPsiSoundStates.START:
                        bCachePlayLoop = false;
                        bCachePlayEnd = false;

						if (HasOwner())
						{
                            if (Owner.IsLocalPlayer)
                            {
                                SndPsiCacheChargeDownPair.Stop();
                                SndPsiCacheChargeUpPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 1f);
                            }
                            else // other players psing
                            {
                                SndPsiCacheChargeDown.Stop();
                                SndPsiCacheChargeUp.Reset();
                                SndPsiCacheChargeUp.Play(GunEmitter, MSoundFlags.NONE, 1);
                            }
						}
						fPsiStartTime = MHelpers.Seconds;
						break;

					case eCFPsiSoundStates.LOOP:
                        if (!HasOwner())
                            break;

                        if (Owner.IsLocalPlayer)
                        {
                            if (!bCachePlayLoop && (SndPsiCacheChargeUpPair.GetCurrentSound().GetSize() - SndPsiCacheChargeUpPair.GetCurrentSound().GetCurrentPos()) <= 70500)
                            {
                                fFadeOutVolume = 1.0f;
                                fFadeInVolume = 0.0f;

                                fElapsedFadeTime = MHelpers.Seconds;

                                bCachePlayLoop = true;
                                SndPsiCacheLoopPair.PlaySoundPair(Owner.IsInFirstPerson(), GunEmitter, 0.0f);
                            }
							
                            if (bCachePlayLoop && fFadeInVolume <= 1.0f)
                            {
                                float elapsed = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
                                fFadeOutVolume = 1.0f - elapsed;
                                fFadeInVolume = elapsed;

                                if (fFadeInVolume > 1.0f)
                                    fFadeInVolume = 1.0f;
                                if (fFadeOutVolume < 0.0f)
                                {
                                    SndPsiCacheChargeUpPair.Stop();
                                    fFadeOutVolume = 0;
                                }
                                SndPsiCacheChargeUpPair.SetVolume(fFadeOutVolume);
                                SndPsiCacheLoopPair.SetVolume(fFadeInVolume);
                            }
                        }
                        else
                        {
                            if (!bCachePlayLoop && (SndPsiCacheChargeUp.GetSize() - SndPsiCacheChargeUp.GetCurrentPos()) <= 70500)
                            {
                                fFadeOutVolume = 1.0f;
                                fFadeInVolume = 0.0f;

                                fElapsedFadeTime = MHelpers.Seconds;

                                bCachePlayLoop = true;
                                SndPsiCacheLoop.Reset();
                                SndPsiCacheLoop.Play(GunEmitter, MSoundFlags.LOOP, 0);
                            }

                            if (bCachePlayLoop && fFadeInVolume <= 1.0f)
                            {
                                float elapsed = (MHelpers.Seconds - fElapsedFadeTime) * 25f;
                                fFadeOutVolume = 1.0f - elapsed;
                                fFadeInVolume = elapsed;
                                if (fFadeInVolume > 1.0f)
                                    fFadeInVolume = 1.0f;
                                if (fFadeOutVolume < 0.0f)
                                {
                                    SndPsiCacheChargeUp.Stop();
                                    fFadeOutVolume = 0.0f;
                                }
                                SndPsiCacheChargeUp.SetVolume(fFadeOutVolume);
                                SndPsiCacheLoop.SetVolume(fFadeInVolume);
                            }
                        }
                        break;

					default:
						{
							if (Owner.IsLocalPlayer)
							{
								SndPsiCacheChargeUpPair.Stop();
								SndPsiCacheLoopPair.Stop();
							}
							else
							{
								SndPsiCacheChargeUp.Stop();
								SndPsiCacheLoop.Stop();
							}
						}
						break;
				}
			}
			
			#endregion

			// Lets each local pair switch between its 2D and 3D sound as the view mode changes.
			if (HasOwner() && Owner.IsLocalPlayer)
			{
			    SndPsiPushChargeUpPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndPsiPushChargeLoopPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndPsiPushChargeDownPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
				
				SndPsiPullChargeUpPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndPsiPullChargeLoopPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndPsiPullChargeDownPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
				
				SndPsiCacheChargeUpPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndPsiCacheLoopPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
                SndPsiCacheChargeDownPair.UpdatePlayingSound(Owner.IsInFirstPerson(), GunEmitter);
			}

			if (Owner.IsLocalPlayer)
			{
				if (Owner.HasInfinitePsi())
				{
				    // The warning loop starts when infinite psi drops to 20 or less. Its pitch
				    // rises as psi falls: 36000 at 20, 46000 at 0.
				    if (!bCriticalInfinitePsiLevel && Owner.PsiPower <= 20)
				    {
				        bCriticalInfinitePsiLevel = true;
				        StaticInfinitePsiCriticalSound.Reset();
				        StaticInfinitePsiCriticalSound.Play2D(MSoundFlags.LOOP, 0.8f);
				    }
				    StaticInfinitePsiCriticalSound.SetFrequency(36000 + (20 - Owner.PsiPower) * 500);
				}
				else if (bCriticalInfinitePsiLevel)
				{
				    bCriticalInfinitePsiLevel = false;
				    StaticInfinitePsiCriticalSound.Stop();
				}
			}
		}

        /// <summary>
        /// Push tick. It returns false when a reload must be cancelled or psi is not allowed. It
        /// slows a fall when looking down in the air, fades the glow in, starts waves, throws any
        /// held object away first, then pushes up to the explosion actor limit of nearby players,
        /// bodies and particles, scaled by distance and view angle.
        /// </summary>
        private bool UpdatePsiPush()
        {
            // Strength is minimum + multiplier * (1 - distance/range): 0.37 at the eye falling to
            // 0.22 at the edge, or 0.8 to 0.4 with infinite psi.
            float fPushMinimum = 0.22f;
            float fPushMultiplier = 0.15f;
            if (Owner.HasInfinitePsi())
            {
                fPushMinimum = 0.4f;
                fPushMultiplier = 0.4f;
            }

            if (MyWorld.IsServer && IsDoingAnyReloading() && !IsCancelingReloading())
            {
                StopFiring();
                CancelReloading();
                return false;
            }

            if (!CanUsePsiPower())
                return false;

            float range = PsiPushRange;
            if (Owner.HasInfinitePsi())
                range *= 2;

            //Pushing downwards while falling slows the fall
            if (!((PlayerBase)Owner).IsOnGround() && Owner.Velocity.y < 0)
            {
                // While falling and looking down, the owner gains velocity opposite the look
                // direction at 20 units per second.
                MMatrix eyeMat = Owner.GetEyeTransform();
                MMatrix eyeRot = eyeMat.GetRotationMatrix();
                MVector eyeDir = eyeRot.GetDir();
                if (eyeDir.y < 0)
                {
                    float currentSpeed = Owner.Velocity.Length();
                    MVector dir = -eyeDir;
                    float pushSpeed = ms_fAirPsiPushSpeed * MHelpers.DeltaTime;
                    if (currentSpeed < ms_fMaxAirPsiPushSpeed && pushSpeed > ms_fMaxAirPsiPushSpeed)
                        pushSpeed = ms_fMaxAirPsiPushSpeed;
                    Owner.Velocity += dir * pushSpeed;
                }
            }

            if (DistortionEffectOpacity < 1)
            {
                DistortionEffectOpacity += PsiDistortionFadeInSpeed * MHelpers.DeltaTime;
                if (DistortionEffectOpacity > 1)
                    DistortionEffectOpacity = 1;
            }

            // A push wave starts when the last one has ended and more than 1.8 s have passed.
            if (PsiPushWaverTimer <= 0 && MHelpers.Seconds - LastPsiPushWaveTime > 1.8f)
            {
                LastPsiPushWaveTime = MHelpers.Seconds;
                PsiPushWaverTimer = 1;
            }

            MVector pos = new MVector(Location);
            if (HasOwner())
                pos = new MVector(Owner.GetEyeTransform().m3);

            //Throw away whatever was held by the pull
            MNetworkActor held = null;
            MNxActor heldPhysics = null;
            // The server throws the held object away from the eye. The speed is the distance
            // strength * 20. A living player gets velocity, scaled further by 70 * DeltaTime; a
            // non-kinematic body gets force and torque scaled by its push multiplier (an
            // InventoryItem's value replaces a Destroyable's).
            if (MyWorld.IsServer && HeldObjectID != -1)
            {
                held = MNetworkActor.FindFromID((ushort)HeldObjectID);
                if (held != null)
                {
                    heldPhysics = held.GetNxActor();
                    if (heldPhysics != null)
                    {
                        float pushMultiplier = 1;
                        if (held is Destroyable)
                            pushMultiplier = ((Destroyable)held).PsiPushMultiplier;
                        if (held is InventoryItem)
                            pushMultiplier = ((InventoryItem)held).PsiPushMultiplier;

                        MVector relativePos = held.Location - pos;
                        float fDist = relativePos.Length();
                        float fSpeed = fPushMinimum + fPushMultiplier * (1 - fDist / range);
                        MVector dir = relativePos.Normalized();
                        fSpeed *= 20;

                        if (held is PlayerBase && !((PlayerBase)held).IsDead())
                        {
                            fSpeed *= 70 * MHelpers.DeltaTime;
                            ((PlayerBase)held).Server_SetVelocity(held.Velocity + dir * fSpeed);
                        }
                        else if (!heldPhysics.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                        {
                            heldPhysics.AddForce(GameCore.ForceMultiplier * pushMultiplier * 1.25f * dir * (60 * heldPhysics.Mass * fSpeed), MNxForceMode.FORCE);
                            heldPhysics.AddTorque(GameCore.ForceMultiplier * pushMultiplier * 1.25f * dir * (4.4f * ((float)Math.Pow(heldPhysics.Mass, 1.75) * fSpeed)), MNxForceMode.FORCE);
                        }
                    }
                }
                HeldObjectID = -1;
            }

            // Actors are sorted before the loop, so the count limit keeps the ones processed
            // first. Non-networked destroyables count as half.
            List<MActor> list = MyWorld.EnumerateActorsInSphere(pos, range);
            Destroyable.SortActors(list, Location, true, false);
            float count = 0;
            foreach (MActor TheActor in list)
            {
                // Skips the owner, its ignore actor, the object just thrown, and infinite psi
                // pickups.
                if (TheActor == Owner || TheActor == Owner.GetOwnerToIgnore() || TheActor == held || TheActor is PickupInfinitePsiPower)
                    continue;
                if (!Owner.HasInfinitePsi() && (TheActor.mass > MaximumHoldingMass || TheActor is Vehicle))
                    continue;

                //Limit the number of affected objects
                if (count >= GameCore.MaxNumberOfObjectsAffectedByExplosions)
                    break;

                MVector relativePos = TheActor.Location - pos;
                float fDist = relativePos.Length();
                if (fDist >= range)
                    continue;

                // Attached bodies with a breakage threshold below 500 are torn loose so physics
                // can move them.
                if (TheActor is AttachedBody && !((AttachedBody)TheActor).IsDetached && ((AttachedBody)TheActor).BreakageImpulseThreshold < 500)
                {
                    ((AttachedBody)TheActor).ActivatePhysics();
                    ((AttachedBody)TheActor).Detached();
                }

                if (TheActor is Effect_PhysicsParticles)
                {
                    ((Effect_PhysicsParticles)TheActor).ApplyForceFrom(pos, 1, true, false);
                    count++;
                    continue;
                }
                else if (TheActor is Effect_MultiTexPhysicsParticles)
                {
                    ((Effect_MultiTexPhysicsParticles)TheActor).ApplyForceFrom(pos, 1, true, false);
                    count++;
                    continue;
                }

                if (TheActor is Destroyable)
                    ((Destroyable)TheActor).SetHeldActor(Owner.objectID);

                MNxActor physics = TheActor.GetNxActor();
                // Without infinite psi, bodies heavier than 55 are skipped even below the holding
                // mass.
                if (physics == null || (physics.Mass > 55 && !Owner.HasInfinitePsi()))
                    continue;

                float fForce = fPushMinimum + fPushMultiplier * (1 - fDist / range);
                MVector dir2 = relativePos.Normalized();
                // The 0.9 dot threshold limits push to a cone of about 25.8 degrees around the
                // view direction.
                float fraction = CalculateForceFractionForActor(pos, TheActor, 0.9f);
                if (fraction == 0)
                    continue;

                if (TheActor is DestroyableNotNetworked)
                    count += 0.5f;
                else
                    count++;

                fForce *= fraction;

                if (TheActor is PlayerBase && !((PlayerBase)TheActor).IsDead())
                {
                    // Living players gain velocity of strength * 400 * DeltaTime along the
                    // direction away from the eye. A fifth of that affects their sprint stamina,
                    // and the owner is recorded as attacker.
                    fForce *= 400 * MHelpers.DeltaTime;
                    MVector velocity = dir2 * fForce;
                    ((PlayerBase)TheActor).Server_SetVelocity(TheActor.Velocity + velocity);
                    ((PlayerBase)TheActor).AffectRunningFastStamina(velocity / 5);
                    if (MyWorld.IsServer)
                        ((PlayerBase)TheActor).SetPsiAttacker((PlayerBase)Owner);
                }
                else
                {
                    float pushMultiplier = 1;
                    if (TheActor is Destroyable)
                        pushMultiplier = ((Destroyable)TheActor).PsiPushMultiplier;
                    if (TheActor is InventoryItem)
                        pushMultiplier = ((InventoryItem)TheActor).PsiPushMultiplier;

                    // With infinite psi, rockets are pushed 18.5 times (heli) or 23 times (truck)
                    // harder and spun around the eye's up axis 7 times in 10, otherwise its right
                    // axis.
                    if (Owner.HasInfinitePsi() && (TheActor is HeliRocket || TheActor is TruckRocket))
                    {
                        if (TheActor is HeliRocket)
                            fForce *= 18.5f;
                        else
                            fForce *= 23f;

                        MVector spinAxis;
                        if (MHelpers.random.Next(10) < 7)
                            spinAxis = Owner.GetEyeTransform().GetUp();
                        else
                            spinAxis = Owner.GetEyeTransform().GetRight();

                        if (!physics.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                        {
                            physics.AddTorque(GameCore.ForceMultiplier * pushMultiplier * spinAxis * 10 * physics.Mass * fForce, MNxForceMode.FORCE);
                            physics.AddForce(GameCore.ForceMultiplier * pushMultiplier * dir2 * (65 * physics.Mass * fForce), MNxForceMode.FORCE);
                        }
                    }
                    else if (!physics.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                    {
                        // Other bodies get force 90 * mass * strength and torque that grows with
                        // mass to the power 1.75, both scaled by the actor's push multiplier.
                        physics.AddForce(GameCore.ForceMultiplier * pushMultiplier * dir2 * (90 * physics.Mass * fForce), MNxForceMode.FORCE);
                        physics.AddTorque(GameCore.ForceMultiplier * pushMultiplier * dir2 * (4.4f * ((float)Math.Pow(physics.Mass, 1.75) * fForce)), MNxForceMode.FORCE);
                    }
                }
            }

            HeldObjectID = -1;
            return true;
        }

		/// <summary>
		/// Weights an actor by its angle from the view. The eyePos argument is replaced by the
		/// current eye. Actors whose direction has a dot product below fDotAngle give 0. Up to
		/// MinPsiAngle the factor is MaxPsiPower; beyond it falls linearly to MinPsiPower at
		/// MaxPsiAngle; the result is then multiplied by 0.4. For example, 30 or less gives 0.6,
		/// and an angle of 105 gives 0.5 * 1.5 * 0.4 = 0.3.
		/// </summary>
		private float CalculateForceFractionForActor(MVector eyePos, MActor TheActor, float fDotAngle)
		{
			// how relevant is this actor to this player view right now..
			
			eyePos = Owner.GetEyeTransform().m3;
			MVector eyeDir = Owner.GetEyeTransform().GetDir();
			
			MVector pos = TheActor.Location - eyePos;
			pos.Normalize();

			float fDot = pos.Dot(eyeDir);
			if(fDot < fDotAngle )
				return 0.0f;
			
			fDot = 1 - fDot;
			
			float fAngle = AIHelpers.GetAbsAngleBetweenTwoVectors(eyeDir, pos);
			float Force = MaxPsiPower;
			if( fAngle > MaxPsiAngle )
				return 0.0f;
			else if( fAngle > MinPsiAngle )
			{
				Force = 1 - (fAngle - MinPsiAngle) / (MaxPsiAngle - MinPsiAngle);
				Force *= MaxPsiPower - MinPsiPower;
				Force += MinPsiPower;
			}
			Force*=0.4f;
			
			return Force;
		}

		/// <summary>
		/// Starts the infinite psi power-up. The server cancels reloads, drops the scope and
		/// records the time, which blocks CanUse and CanUsePsiPower until the power-up clip's
		/// duration has passed. The local owner plays the clip at once. Clients run this from the
		/// overcharge message.
		/// </summary>
		public	void	StartInfinitePsiPower()
		{		
			if( MyWorld.IsServer )
			{
				if( IsDoingAnyReloading() )
					CancelReloading();
				
				Server_DisableZoom();
				LastInfinitePsiPowerTime = MHelpers.Seconds;
			}
			
			if( Owner.IsLocalPlayer )
			    PlayFPVAnimationNow(AnimPsyPowerUp, 0.2f, 1, 0);
		}

    /// <summary>
    /// Resets the owner's cache fields and moves it into BuildUp; UpdatePsiCache drives it from
    /// there.
    /// </summary>
    private void StartPsiCache()
    {
        Owner.m_PsiCacheState = Pawn.PsiCacheState.BuildUp;
        Owner.m_fPsiCacheTime = 0;
        Owner.m_fPsiCacheEnergy = 0;
        Owner.m_bPsiCacheAppliedPush = false;
        Owner.m_fPsiCacheReleaseTime = 0;
    }
    /// <summary>
    /// Cache charge tick. On the first BuildUp tick it starts the hypercharge clip and the START
    /// sound. Energy then grows as the charge time divided by half the clip duration (the clip
    /// plays at speed 2), with the LOOP sound. After ms_fPsiCacheEnergyBuildUpTime it becomes Ready
    /// with energy 1. Ready keeps the loop clip.
    /// </summary>
    private bool UpdatePsiCache()
    {
        DistortionEffectOpacity = 1;

        if (Owner.m_PsiCacheState == Pawn.PsiCacheState.BuildUp)
        {
            if (Owner.m_fPsiCacheTime == 0)
            {
                if (Owner.IsLocalPlayer)
                {
                    PlayFPVAnimationNow(AnimPsyPowerHyperCharge, 0.8f, 2, -1);
                }
                PsiCacheSoundState = eCFPsiSoundStates.START;
            }
            else if (Owner.m_fPsiCacheTime >= Pawn.ms_fPsiCacheEnergyBuildUpTime)
            {
                Owner.m_PsiCacheState = Pawn.PsiCacheState.Ready;
                Owner.m_fPsiCacheEnergy = 1;

                if (Owner.IsLocalPlayer)
                {
                    PlayFPVAnimationNow(AnimPsyPowerHyperChargeLoop, 0.05f, 2, -1);
                }
            }
            else
            {
                PsiCacheSoundState = eCFPsiSoundStates.LOOP;
                float fAnimLength = StaticFPVModel.GetDuration(AnimPsyPowerHyperCharge) / 2.0f;
                Owner.m_fPsiCacheEnergy = Owner.m_fPsiCacheTime / fAnimLength;
            }
        }
        else if (Owner.m_PsiCacheState == Pawn.PsiCacheState.Ready)
        {
            if (Owner.IsLocalPlayer)
            {
                PlayFPVAnimationNow(AnimPsyPowerHyperChargeLoop, 0.05f, 2, -1);
            }
        }

        // The charge time advances in every state this method handles.
        Owner.m_fPsiCacheTime += MHelpers.DeltaTime;
        return true;
    }
    private void ReleasePsiCache()
    {
        ReleasePsiCache(false);
    }
    /// <summary>
    /// Release. When the player died, sounds stop, the force is applied at once and the state ends.
    /// Otherwise the push clip plays at speed 0.8; the force is applied once when the cache time
    /// passes 25 percent of the slowed clip length, and the state ends after 90 percent. This
    /// method does not reset m_fPsiCacheTime, so it keeps counting from the build-up.
    /// </summary>
    public void ReleasePsiCache(bool bPlayerDead)
    {
        Owner.m_fLastPsiCacheReleaseTime = MHelpers.Seconds;
        if (bPlayerDead)
        {
            if (Owner.IsLocalPlayer)
            {
                SndPsiCacheChargeUpPair.Stop();
                SndPsiCacheLoopPair.Stop();
            }
            else
            {
                SndPsiCacheChargeUp.Stop();
                SndPsiCacheLoop.Stop();
            }

            ReleasePsiCacheForce();

            Owner.m_PsiCacheState = Pawn.PsiCacheState.None;
            return;
        }
        if (Owner.IsLocalPlayer)
        {
            SndPsiCacheChargeUpPair.Stop();
            SndPsiCacheLoopPair.Stop();
        }
        else
        {
            SndPsiCacheChargeUp.Stop();
            SndPsiCacheLoop.Stop();
        }
        if (Owner.IsLocalPlayer)
            PlayFPVAnimationNow(AnimPsyPowerPushStart, 0.05f, 0.8f, -1);

        // Dividing by the 0.8 playback speed gives the clip's real running time.
        float animLength = StaticFPVModel.GetDuration(AnimPsyPowerPushStart) / 0.8f;

        if (!Owner.m_bPsiCacheAppliedPush && Owner.m_fPsiCacheTime > animLength * 0.25f)
        {
            ReleasePsiCacheForce();
            PsiCacheWaverTimer = 1;
            DistortionEffectOpacity = 1;

            Owner.m_bPsiCacheAppliedPush = true;
        }

        Owner.m_fPsiCacheTime += MHelpers.DeltaTime;
        if (Owner.m_fPsiCacheTime > animLength * 0.9f)
        {
            Owner.m_PsiCacheState = Pawn.PsiCacheState.None;
        }
    }
    /*
     * Pushes all physical actors and players in front of the owner away
     */
    private void ReleasePsiCacheForce()
    {
        // Strength scales with the charged energy E: a base of 50E and a distance term of 70E over
        // a radius of 30. Both are quartered below to 12.5E and 17.5E.
        float psiPower = Owner.m_fPsiCacheEnergy * 50f;
        float fPsiForcePushSpeed = Owner.m_fPsiCacheEnergy * 70;
        float fPsiCacheForceRadius = 30f;

        //Released psi pushes the owner back when looking down while standing on the ground
        if (MyWorld.IsServer && ((PlayerBase)Owner).IsOnGround())
        {
            // On the ground and looking down more than 30 degrees (eye y below -0.5), the server
            // pushes the owner back up along the reverse look direction with speed (20E + 40E) *
            // 0.8 = 48E.
            float fPhysicalPushSpeed = Owner.m_fPsiCacheEnergy * 20f;
            float fMaxPhysicalPushSpeed = Owner.m_fPsiCacheEnergy * 40f;

            MMatrix theMatrix = Owner.GetEyeTransform();
            MMatrix eyeMatrix = theMatrix.GetRotationMatrix();
            MVector eyeDir = eyeMatrix.GetDir();
            if (eyeDir.y < -0.5f)
            {
                MVector dir = -eyeDir;
                float curTotalVelocity = (fPhysicalPushSpeed + fMaxPhysicalPushSpeed) * 0.8f;
                Owner.Server_SetVelocity(Owner.Velocity + dir * curTotalVelocity);
            }
        }

        psiPower *= 0.25f;
        fPsiForcePushSpeed *= 0.25f;

        MVector pos = new MVector(Location);
        if (HasOwner())
            pos = new MVector(Owner.GetEyeTransform().m3);

        List<MActor> list = MyWorld.EnumerateActorsInSphere(pos, fPsiCacheForceRadius);
        Destroyable.SortActors(list, Location, true, false);
        float count = 0;

        foreach (MActor TheActor in list)
        {
            // Clients skip networked actors, which the server moves; clients only move local-only
            // actors.
            if (TheActor == Owner || TheActor == Owner.GetOwnerToIgnore() || TheActor is PickupInfinitePsiPower || (!MyWorld.IsServer && (TheActor is MNetworkActor && ((MNetworkActor)TheActor).IsNetworked)))
                continue;

            //Limit the number of affected objects
            if (count >= GameCore.MaxNumberOfObjectsAffectedByExplosions)
                break;
            MVector relativePos = TheActor.Location - pos;
            float fDist = relativePos.Length();

            if (fDist < fPsiCacheForceRadius)
            {
                if (TheActor is AttachedBody && !((AttachedBody)TheActor).IsDetached && ((AttachedBody)TheActor).BreakageImpulseThreshold < 500)
                {
                    ((AttachedBody)TheActor).ActivatePhysics();
                    ((AttachedBody)TheActor).Detached();
                }

                if (TheActor is Effect_PhysicsParticles)
                {
                    ((Effect_PhysicsParticles)TheActor).ApplyForceFrom(pos, 1, true, false);
                    count++;
                    continue;
                }
				else if (TheActor is Effect_MultiTexPhysicsParticles)
				{
                    ((Effect_MultiTexPhysicsParticles)TheActor).ApplyForceFrom(pos, 1, true, false);
                    count++;
					continue;
				}

                MNxActor physics = TheActor.GetNxActor();
                // Bodies heavier than 150 are not affected.
                if (physics != null && !(physics.Mass > 150))
                {
                    // Speed is 12.5E + 17.5E * (1 - distance/30). For E = 1 at distance 15 that is
                    // 21.25, before the angle factor.
                    float fSpeed = psiPower + fPsiForcePushSpeed * (1 - fDist / fPsiCacheForceRadius);

                    //Normalise direction
                    MVector dir2 = relativePos.Normalized();

                    // A 0.01 dot threshold accepts nearly the whole front half-space.
                    float	angle_modifier = CalculateForceFractionForActor (pos, TheActor, 0.01f);
                    if(angle_modifier == 0 )
 						continue;

					if (TheActor is DestroyableNotNetworked)
						count+=0.5f;
					else
						count++;

					fSpeed *= angle_modifier;
					
					//Affect players
					if (TheActor is PlayerBase && !((PlayerBase)TheActor).IsDead())
					{
						// Living players get velocity of speed * 7.25 away from the eye; a quarter
						// of it affects sprint stamina.
						fSpeed*=7.25f;
						MVector dir = dir2*fSpeed;
						((PlayerBase)TheActor).AffectRunningFastStamina(dir / 4);
						((PlayerBase)TheActor).Server_SetVelocity(TheActor.Velocity + dir);
						if (MyWorld.IsServer)
							((PlayerBase)TheActor).SetPsiAttacker((PlayerBase)Owner);
					}
					else if(TheActor is HeliRocket || TheActor is TruckRocket)
					{
						// Rockets get 3 times (heli) or 5 times (truck) speed, a torque impulse
						// around a random mix of the eye's up and right axes, and a mass-power
						// impulse.
						if(TheActor is HeliRocket)
							fSpeed*=3;
						else
							fSpeed*=5;
						MVector tmpDir = Owner.GetEyeTransform().GetUp() * (float)MHelpers.random.NextDouble();
						MVector tmpDir2 = Owner.GetEyeTransform().GetRight() * (float)MHelpers.random.NextDouble();
						MVector dir3 = (tmpDir + tmpDir2).Normalized();
						if (!physics.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
						{
	                    	physics.AddTorque(GameCore.ForceMultiplier * dir3 * 30f / 40f * physics.Mass * fSpeed, MNxForceMode.IMPULSE);
	                    	physics.AddForce(GameCore.ForceMultiplier * dir2 * (0.11f * ((float)Math.Pow(physics.Mass,1.75) * fSpeed)), MNxForceMode.IMPULSE);
						}
					}
                    else if (!physics.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                    {
                    	// Other bodies get an impulse of 0.75 * mass * speed plus a torque impulse
                    	// that grows with mass to the power 1.75.
                    	physics.AddForce(GameCore.ForceMultiplier * dir2 * (0.75f * physics.Mass * fSpeed), MNxForceMode.IMPULSE);
                    	physics.AddTorque(GameCore.ForceMultiplier * dir2 * (0.11f * ((float)Math.Pow(physics.Mass,1.75) * fSpeed)), MNxForceMode.IMPULSE);
                    }
                }
            }
        }
    }
		
    /// <summary>
    /// Accepts a factor only while something is held and only within -2 to 2; values outside are
    /// ignored. With nothing held the wrist angle is set to 0, which the server broadcasts.
    /// </summary>
    public void SetPsiPullDistanceFactor(float factor)
    {
		if( HeldObjectID != -1 && factor <= 2 && factor >= -2 )
		{
        	PsiPullDistanceFactor = factor;
			WristBoneRotation = factor;
		}
		else if( HeldObjectID == -1 )
			WristBoneRotation = 0;
    }
	public void ResetPsiPullDistanceFactor()
	{
		// Goes through the WristBoneRotation setter, so on the server the zero also reaches
		// clients.
		PsiPullDistanceFactor = 0;
		WristBoneRotation = 0;
	}
    public float GetPsiPullDistanceFactor()
    {
        return PsiPullDistanceFactor;
    }
	
	/// <summary>
	/// Factor 0 keeps the base distance. Positive factors stretch it to distance * (1 + 0.75 *
	/// factor), 2.5 times at 2. Negative factors interpolate toward min_distance, reaching it at
	/// -2. For example, base 6.935 with minimum 1.2 gives 12.14 at factor 1 and 4.07 at -1.
	/// </summary>
	private float GetAdjustedPsiPullDistance(float distance, float min_distance)
	{
		if( PsiPullDistanceFactor >= 0 )
			return distance + (distance * 2.5f - distance) * PsiPullDistanceFactor / 2;
		else
			return min_distance + (distance - min_distance) * (1 + PsiPullDistanceFactor / 2);
	}
	
	/// <summary>
	/// Blends pull loops by wrist angle: the weight is |angle| / 4, at most 0.5 at plus or minus 2.
	/// A positive angle layers the far loop over the base loop, a negative one the close loop, and
	/// at 0 both layers fade out.
	/// </summary>
	private void	PlayPullAnimation()
	{
		if( WristBoneRotation > 0 )
		{
			float fCloseWeight = WristBoneRotation / 2 * 0.5f;
			
			StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractCloseLoop, 0, 0.2f);
	        PlayFPVAnimation(AnimPsyPowerAttractLoop, 0.2f, 1, -1);
	        PlayFPVAnimation(AnimPsyPowerAttractFarLoop, 0.2f, fCloseWeight, 1, -1, false);
		}
		else if( WristBoneRotation < 0 )
		{
			float fFarWeight = -WristBoneRotation / 2 * 0.5f;
			
			StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractFarLoop, 0, 0.2f);
	        PlayFPVAnimation(AnimPsyPowerAttractLoop, 0.2f, 1, -1);
	        PlayFPVAnimation(AnimPsyPowerAttractCloseLoop, 0.2f, fFarWeight, 1, -1, false);
		}
		else
		{
			StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractCloseLoop, 0, 0.2f);
			StaticFPVModel.SetAnimationWeight(AnimPsyPowerAttractFarLoop, 0, 0.2f);
	        PlayFPVAnimation(AnimPsyPowerAttractLoop, 0.2f, 1, -1);
		}
	}
		
		/// <summary>
		/// Draws the owner's cache state as text at the top left of the canvas.
		/// </summary>
		private void	PrintPsiCacheStateInfo()
		{
			uint color = MHelpers.ColorFromRGBA(255, 255, 255, 255);
			MCanvas.Textf(1, color, 10, 10, "PsiCacheState:  " + Owner.m_PsiCacheState.ToString());
		}

        /// <summary>
        /// Plays an animation on the first person model. hand: -1 left, 1 right, 0 both hands.
        /// </summary>
        private static void PlayFPVAnimation(int AnimationIndex, float transitionTime, float Speed, int hand)
        {
            // Plays without forcing, so a one-shot clip already running on that hand is not cut
            // off.
            PlayFPVAnimation(AnimationIndex, transitionTime, Speed, hand, false);
        }

        /// <summary>
        /// Guards against restarting a one-shot clip already running on either hand. For one hand,
        /// the new clip starts at weight 0.5 only if the hand's clip is looping or finished, or
        /// force is set, and the old clip fades to 0. For both hands the switch always happens,
        /// both old clips fade out, and the new one gets weight 1.
        /// </summary>
        private static void PlayFPVAnimation(int AnimationIndex, float transitionTime, float Speed, int hand, bool force)
        {
            //Don't restart a one shot animation that is already playing
            if (StaticFPVModel.IsPlaying(AnimationIndex) && !StaticFPVModel.IsLooping(AnimationIndex) &&
                (AnimationIndex == CurrentLeftHandAnim || AnimationIndex == CurrentRightHandAnim))
                return;

            if (hand == -1)
            {
                if (CurrentLeftHandAnim == -1 || StaticFPVModel.IsLooping(CurrentLeftHandAnim) || !StaticFPVModel.IsPlaying(CurrentLeftHandAnim) || force)
                {
                    StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, 0.5f, Speed);
                    if (CurrentLeftHandAnim != -1 && CurrentLeftHandAnim != AnimationIndex)
                        StaticFPVModel.SetAnimationWeight(CurrentLeftHandAnim, 0, transitionTime);
                    CurrentLeftHandAnim = AnimationIndex;
                }
            }
            else if (hand == 1)
            {
                if (CurrentLeftHandAnim == -1 || StaticFPVModel.IsLooping(CurrentRightHandAnim) || !StaticFPVModel.IsPlaying(CurrentRightHandAnim) || force)
                {
                    StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, 0.5f, Speed);
                    if (CurrentRightHandAnim != -1 && CurrentRightHandAnim != AnimationIndex)
                        StaticFPVModel.SetAnimationWeight(CurrentRightHandAnim, 0, transitionTime);
                    CurrentRightHandAnim = AnimationIndex;
                }
            }
            else
            {
                if (CurrentLeftHandAnim != -1)
                    StaticFPVModel.SetAnimationWeight(CurrentLeftHandAnim, 0, transitionTime);
                CurrentLeftHandAnim = AnimationIndex;
                if (CurrentRightHandAnim != -1)
                    StaticFPVModel.SetAnimationWeight(CurrentRightHandAnim, 0, transitionTime);
                CurrentRightHandAnim = AnimationIndex;
                StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, 1, Speed);
            }
        }

        /// <summary>
        /// Same as the unweighted form but with a chosen weight: the new clip gets weight, and the
        /// replaced clip fades to 0.5 - weight (0.5 - weight/2 for both hands). PlayPullAnimation
        /// uses this so that a layer of weight 0.25 leaves the base loop at 0.25.
        /// </summary>
        private static void PlayFPVAnimation(int AnimationIndex, float transitionTime, float weight, float Speed, int hand, bool force)
        {
            if (StaticFPVModel.IsPlaying(AnimationIndex) && !StaticFPVModel.IsLooping(AnimationIndex) &&
                (AnimationIndex == CurrentLeftHandAnim || AnimationIndex == CurrentRightHandAnim))
                return;

            if (hand == -1)
            {
                if (CurrentLeftHandAnim == -1 || StaticFPVModel.IsLooping(CurrentLeftHandAnim) || !StaticFPVModel.IsPlaying(CurrentLeftHandAnim) || force)
                {
                    StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, weight, Speed);
                    if (CurrentLeftHandAnim != -1 && CurrentLeftHandAnim != AnimationIndex)
                        StaticFPVModel.SetAnimationWeight(CurrentLeftHandAnim, 0.5f - weight, transitionTime);
                    CurrentLeftHandAnim = AnimationIndex;
                }
            }
            else if (hand == 1)
            {
                if (CurrentLeftHandAnim == -1 || StaticFPVModel.IsLooping(CurrentRightHandAnim) || !StaticFPVModel.IsPlaying(CurrentRightHandAnim) || force)
                {
                    StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, weight, Speed);
                    if (CurrentRightHandAnim != -1 && CurrentRightHandAnim != AnimationIndex)
                        StaticFPVModel.SetAnimationWeight(CurrentRightHandAnim, 0.5f - weight, transitionTime);
                    CurrentRightHandAnim = AnimationIndex;
                }
            }
            else
            {
                if (CurrentLeftHandAnim != -1)
                    StaticFPVModel.SetAnimationWeight(CurrentLeftHandAnim, 0.5f - weight / 2, transitionTime);
                CurrentLeftHandAnim = AnimationIndex;
                if (CurrentRightHandAnim != -1)
                    StaticFPVModel.SetAnimationWeight(CurrentRightHandAnim, 0.5f - weight / 2, transitionTime);
                CurrentRightHandAnim = AnimationIndex;
                StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, weight, Speed);
            }
        }

        /// <summary>
        /// Plays an animation without waiting for the current one of that hand to finish.
        /// </summary>
        private static void PlayFPVAnimationNow(int AnimationIndex, float transitionTime, float Speed, int hand)
        {
            // Only the duplicate one-shot guard applies; the hand's current clip is replaced even
            // while it is still playing.
            if (StaticFPVModel.IsPlaying(AnimationIndex) && !StaticFPVModel.IsLooping(AnimationIndex) &&
                (AnimationIndex == CurrentLeftHandAnim || AnimationIndex == CurrentRightHandAnim))
                return;

            if (hand == -1)
            {
                StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, 0.5f, Speed);
                if (CurrentLeftHandAnim != -1 && CurrentLeftHandAnim != AnimationIndex)
                    StaticFPVModel.SetAnimationWeight(CurrentLeftHandAnim, 0, transitionTime);
                CurrentLeftHandAnim = AnimationIndex;
            }
            else if (hand == 1)
            {
                StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, 0.5f, Speed);
                if (CurrentRightHandAnim != -1 && CurrentRightHandAnim != AnimationIndex)
                    StaticFPVModel.SetAnimationWeight(CurrentRightHandAnim, 0, transitionTime);
                CurrentRightHandAnim = AnimationIndex;
            }
            else
            {
                if (CurrentLeftHandAnim != -1)
                    StaticFPVModel.SetAnimationWeight(CurrentLeftHandAnim, 0, transitionTime);
                CurrentLeftHandAnim = AnimationIndex;
                if (CurrentRightHandAnim != -1)
                    StaticFPVModel.SetAnimationWeight(CurrentRightHandAnim, 0, transitionTime);
                CurrentRightHandAnim = AnimationIndex;
                StaticFPVModel.TransitionToAnimation(AnimationIndex, transitionTime, 1, Speed);
            }
        }
    }
}

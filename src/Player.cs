/*
 * Drives the on-foot player actor: shared HUD textures and sounds are registered once, and each
 * frame Tick applies networked movement, view bob, and the health and psi audio. ProcessInput (for
 * the local avatar) and Server_UpdateNetworkMovement (on the server, from networked inputs) turn
 * controls into rotation and acceleration. PreRender and RenderHUD then draw the psi screen
 * effect, meters, event announcements and the damage arrow. Static state is shared by every
 * instance: the precached assets, the Players list used for team chat, and the one
 * screenColorFlash. Initialize sets up per-instance sounds after calling Precache, and
 * FreeResources stops and disposes them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using ScriptingSystem;
using CellFactor;

[Browsable(true)]
public class Player : PlayerBase
{
	/// <summary>
	/// Key under which every texture and sound below is registered with MPrecacher, and passed
	/// again to MPrecacher.Precache in Precache.
	/// </summary>
	public static String ClassName = "Player";
	/// <summary>
	/// Fed into and replaced by the result of MPrecacher.Precache, so the precacher gets told
	/// whether this class's assets were already cached.
	/// </summary>
	private static bool HasCached = false;
	/// //////////////////////////////////////////////////////////////////////////////////
	// Variable Descriptions
	// ////////////////////////////////////////////////////////////////////////////////////
	//Textures
	private static MTexture DamageDirArrowTex = MPrecacher.PrecacheTexture(ClassName, "damageArrow.dds");
	private static MTexture HUDitemBox = MPrecacher.PrecacheTexture(ClassName, "itembox.dds");

	//HUD Textures
	private static MTexture HUD_Base = MPrecacher.PrecacheTexture(ClassName, "hud_base.dds");
	/// <summary>
	/// Outline textures are drawn over their fill textures in GameFonts.OutlineColor, at the same
	/// 210 by 143 box as the HUD base.
	/// </summary>
	private static MTexture HUD_BaseOutline = MPrecacher.PrecacheTexture(ClassName, "hud_base_outline.dds");
	private static MTexture HUD_Corona = MPrecacher.PrecacheTexture(ClassName, "corona.dds"); // HUD background light
	/// <summary>
	/// Fifteen fill levels, listed from file 15 down to 01; RenderHUD indexes this array and
	/// HUD_ArmorBarOutline with the same bar number, so both must keep the same length and order.
	/// </summary>
	private static MTexture[] HUD_ArmorBar = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar15.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar14.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar13.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar12.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar11.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar10.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar09.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar01.dds")
		}; // Armor meter
	private static MTexture[] HUD_ArmorBarOutline = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar15_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar14_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar13_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar12_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar11_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar10_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar09_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar08_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar07_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar06_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar05_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar04_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar03_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar02_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Armorbar01_outline.dds")
		}; // Armor meter outline
	/// <summary>
	/// Parallel to HUD_PsionicBarGlow: RenderHUD draws entry i here and then entry i of the glow
	/// array with a pulsing alpha, so the two must stay the same length.
	/// </summary>
	private static MTexture[] HUD_PsionicBar = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar15.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar14.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar13.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar12.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar11.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar10.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar09.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybar01.dds")
		}; // Infinite Psi meter
	private static MTexture[] HUD_PsionicBarGlow = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow15.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow14.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow13.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow12.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow11.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow10.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow09.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Psybarglow01.dds")
		}; // Infinite Psi meter glow
	/// <summary>
	/// Nineteen levels for the clip ammo, indexed together with HUD_PrimaryBarOutline; the bar
	/// count used by RenderHUD is read from this array's Length.
	/// </summary>
	private static MTexture[] HUD_PrimaryBar = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar19.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar18.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar17.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar16.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar15.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar14.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar13.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar12.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar11.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar10.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar09.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar01.dds")
		}; // Primary Weapon ammo meter
	private static MTexture[] HUD_PrimaryBarOutline = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar19_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar18_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar17_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar16_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar15_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar14_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar13_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar12_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar11_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar10_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar09_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar08_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar07_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar06_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar05_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar04_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar03_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar02_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Primarybar01_outline.dds")
		}; // Primary Weapon ammo meter outline
	/// <summary>
	/// Twenty levels for the alternate ammo, drawn without any outline array.
	/// </summary>
	private static MTexture[] HUD_SecondaryBar = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar20.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar19.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar18.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar17.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar16.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar15.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar14.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar13.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar12.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar11.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar10.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar09.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Secondarybar01.dds")
		}; // Secondary Weapon ammo meter
	private static MTexture HUD_RunFrame = MPrecacher.PrecacheTexture(ClassName, "hud_Runframe.dds");
	/// <summary>
	/// Ten stamina levels listed from 01 up to 10, unlike the meters above;
	/// RenderRunningFastStaminaMeter indexes this and the outline array with the same value.
	/// </summary>
	private static MTexture[] HUD_RunBar = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar01.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar09.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar10.dds")
		}; // Server stamina (run fast energy) meter
	private static MTexture[] HUD_RunBarOutline = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar01_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar02_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar03_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar04_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar05_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar06_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar07_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar08_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar09_outline.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_Runbar10_outline.dds")
		}; // Server stamina (run fast energy) meter outline
	/// <summary>
	/// Indexed by casting a PlayerBase.AnnounceType to int in HUDAnnouncement.Render, so the entry
	/// order must follow that enum; HUD_EventsGlow is indexed the same way.
	/// </summary>
	private static MTexture[] HUD_Events = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "Event_Beatdown.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_PhysXKill.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_DoublePhysXKill.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_TriplePhysXKill.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_DoubleKill.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_TripleKill.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_Unstoppable.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_RoadKill.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_CapturedFlag.dds")
		}; // HUD Event Announcements
	private static MTexture[] HUD_EventsGlow = new MTexture[] {
		MPrecacher.PrecacheTexture(ClassName, "Event_Beatdown_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_PhysXKill_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_DoublePhysXKill_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_TriplePhysXKill_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_DoubleKill_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_TripleKill_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_Unstoppable_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_RoadKill_Glow.dds"),
		MPrecacher.PrecacheTexture(ClassName, "Event_CapturedFlag_Glow.dds")
		}; // HUD Event Announcements glow

	/// <summary>
	/// The bool argument is false here and true in the _2D array; Initialize pairs entry i of both
	/// arrays into SndHurtSoundPairs[i], so only as many entries are paired as SndHurtSoundPairs
	/// holds.
	/// </summary>
	private static MSound[] StaticHurtSounds = new MSound[] {
		MPrecacher.PrecacheSound(ClassName, "Player_hurt1.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt2.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt3.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt4.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt5.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt6.wav", false)
	};
	private static MSound[] StaticHurtSounds2D = new MSound[] {
		MPrecacher.PrecacheSound(ClassName, "Player_hurt1_2D.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt2_2D.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt3_2D.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt4_2D.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt5_2D.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Player_hurt6_2D.wav", true)
	};
	/// <summary>
	/// One of these is chosen at random when movement starts in ProcessInput and when a grounded
	/// local player jumps.
	/// </summary>
	private static MSound[] StaticWalkSounds = new MSound[] {
		MPrecacher.PrecacheSound(ClassName, "Walk01_STEREO.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Walk02_STEREO.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Walk03_STEREO.wav", true),
		MPrecacher.PrecacheSound(ClassName, "Walk04_STEREO.wav", true)
	};
	private static MTexture PPeffectPsiPower_DistortionMap = MPrecacher.PrecacheTexture(ClassName, "BlurringScreen.dds");
	/// <summary>
	/// These two looped 2D sounds are shared statics, so one instance plays for whichever local
	/// player triggers them; Tick tracks their state with bCriticallyLowHealthSoundPlaying and
	/// bHealingPlaying.
	/// </summary>
	private static MSound StaticHealthCriticalSound = MPrecacher.PrecacheSound(Player.ClassName, "Lowhealth3_2D.wav", true);
	private static MSound StaticHealthRegenerateSound = MPrecacher.PrecacheSound(Player.ClassName, "Health_recharge2_2D.wav", true);
	private static MSound StaticInfinitePsiMeterReductionSound = MPrecacher.PrecacheSound(ClassName, "PSI_meterdecrease_2D.wav", true);
	/// <summary>
	/// The 3D psi sounds are not played directly: Initialize clones each into a per-player MSound,
	/// while the 2D versions are shared and used as the second half of each sound pair.
	/// </summary>
	private static MSound StaticInfinitePsiActivateSound = MPrecacher.PrecacheSound(ClassName, "PSI_activate.wav", false);
	private static MSound SndInfinitePsiActivateSound2D = MPrecacher.PrecacheSound(ClassName, "PSI_activate_2D.wav", true);
	private static MSound StaticInfinitePsiDeactivateSound = MPrecacher.PrecacheSound(ClassName, "PSI_deactivate.wav", false);
	private static MSound SndInfinitePsiDeactivateSound2D = MPrecacher.PrecacheSound(ClassName, "PSI_deactivate_2D.wav", true);
	private static MSound StaticInfinitePsiActiveSound = MPrecacher.PrecacheSound(ClassName, "PSI_active.wav", false);
	private static MSound SndInfinitePsiActiveSound2D = MPrecacher.PrecacheSound(ClassName, "PSI_active_2D.wav", true);
	/// <summary>
	/// Public so other code can play the announcer clips; they are precached with the 2D flag like
	/// the other screen-wide sounds.
	/// </summary>
	public static MSound StaticAnnounceBeatDownSound = MPrecacher.PrecacheSound(ClassName, "CTF_Beatdown.wav", true);
	public static MSound StaticAnnounceRampageSound = MPrecacher.PrecacheSound(ClassName, "CTF_Unstoppable.wav", true);
	public static MSound StaticAnnouncePhysXKillSound = MPrecacher.PrecacheSound(ClassName, "CTF_PhysxKill.wav", true);
	public static MSound StaticAnnounceDoublePhysXKillSound = MPrecacher.PrecacheSound(ClassName, "CTF_DoublePhysxKill.wav", true);
	public static MSound StaticAnnounceTriplePhysXKillSound = MPrecacher.PrecacheSound(ClassName, "CTF_TriplePhysxKill.wav", true);
	public static MSound StaticAnnounceDoubleKillSound = MPrecacher.PrecacheSound(ClassName, "CTF_DoubleKill.wav", true);
	public static MSound StaticAnnounceTripleKillSound = MPrecacher.PrecacheSound(ClassName, "CTF_TripleKill.wav", true);
	public static MSound StaticAnnounceRoadKill = MPrecacher.PrecacheSound(ClassName, "CTF_Roadkill.wav", true);
	/// //////////////////////////////////////////////////////////////////////////////////
	// End of Variable Descriptions
	// ////////////////////////////////////////////////////////////////////////////////////
	public static ArrayList Players = new ArrayList();

	/// <summary>
	/// Per-axis bob amplitudes; UpdateBobFactorMultiplier ramps BobFactorMultiplier toward one of
	/// these three at BobFactorMultiplierRamp units per second.
	/// </summary>
	private static MVector CrouchedBobFactorMultiplier = new MVector(0.025f, 0.03f, 0.01f);
	private static MVector RunningFastBobFactorMultiplier = new MVector(0.06f, 0.03f, 0.06f);
	private static MVector NormalBobFactorMultiplier = new MVector(0.025f, 0.05f, 0.01f);
	/// <summary>
	/// Set before loading in Precache so the static assets are loaded once, no matter how many
	/// players are initialized.
	/// </summary>
	private static bool initStatics = false;

	/// <summary>
	/// Rate in bob cycles per second per second used by RampValue; DoDamageFX also passes this
	/// value as the vertical recoil amount.
	/// </summary>
	private const float ViewBobFrequencyRamp = 20f;
	private const float BobFactorMultiplierRamp = 0.05f;
	/// <summary>
	/// Static but assigned in every Initialize from SndHurtSoundPairs.Length, which is five for
	/// each instance; DoDamageFX draws hurt indices from 0 to this count minus one.
	/// </summary>
	private static int nNumHurtSounds;
	/// <summary>
	/// Stays null on a dedicated server; PreRender only touches it for the local player.
	/// </summary>
	public static MPostProcessEffect ppEffectInfinitePsi;

	/// <summary>
	/// Phase of the bob sine waves; grows by DeltaTime times ViewBobFrequency each frame of bobbing
	/// and is not wrapped.
	/// </summary>
	private float curBobFactor;
	private float roll;
	/// <summary>
	/// Health seen on the previous local Tick; 0 is used as "no reading yet", so the regenerate
	/// sound cannot start on the first frame after a reset.
	/// </summary>
	private int nLastHealth;
	private bool bHealingPlaying;
	/// <summary>
	/// Crossfade volumes between the psi activate sound and the looped active sound;
	/// fElapsedFadeTime holds the Seconds value when the crossfade began.
	/// </summary>
	private float fFadeInVolume;
	private float fElapsedFadeTime;
	private bool bCriticallyLowHealthSoundPlaying;
	private bool bInfinitePsiActivatePlaying;
	private bool bInfinitePsiLoopPlaying;
	/// <summary>
	/// Incremented by Tick while the player is controllable and cleared by ProcessInput; a gap of
	/// more than three frames makes ProcessInput resync the mouse angles to Rotation.
	/// </summary>
	private int NumFramesWithoutInput;
	private bool DoneFirstInput;
	/// <summary>
	/// Strength of the infinite psi post effect in 0..1; PreRender raises it at 1 per second while
	/// psi is active and lowers it at 0.5 per second afterwards.
	/// </summary>
	private float EffectPsiOpacity;
	/// <summary>
	/// Bar index of the psi meter on the previous HUD frame; a change while infinite psi is on
	/// plays the meter reduction sound.
	/// </summary>
	private int nLastPsiState;

	private MSoundEmitter PlayerEmitter = new MSoundEmitter();
	/// <summary>
	/// Five per-instance pairs, each holding one 3D and one 2D hurt sound; PlaySoundPair chooses
	/// between them with IsInFirstPerson.
	/// </summary>
	private MSoundPair[] SndHurtSoundPairs = new MSoundPair[] { new MSoundPair(), new MSoundPair(), new MSoundPair(), new MSoundPair(), new MSoundPair() };
	private MSound SndInfinitePsiActivateSound = new MSound();
	private MSound SndInfinitePsiDeactivateSound = new MSound();
	private MSound SndInfinitePsiActiveSound = new MSound();
	private MSoundPair SndInfinitePsiActivateSoundPair = new MSoundPair();
	private MSoundPair SndInfinitePsiDeactivateSoundPair = new MSoundPair();
	private MSoundPair SndInfinitePsiActiveSoundPair = new MSoundPair();
	/// <summary>
	/// Queue of event announcements drawn and pruned by RenderEvents each HUD frame.
	/// </summary>
	public List<Player.HUDAnnouncement> m_Announcements = new List<Player.HUDAnnouncement>();
	private float ViewBobFrequency = 11f;
	private MVector BobFactorMultiplier = new MVector(0.05f, 0.025f, 0.01f);
	private MVector ViewBob = new MVector();
	private float fFadeOutVolume = 1f;
	/// <summary>
	/// Starts at -1 so the first hurt sound can be any index; afterwards DoDamageFX re-rolls until
	/// it gets a different index than this one.
	/// </summary>
	private int LastHurtSound = -1;
	private MVector LastDamageLocationOffset = new MVector();
	/// <summary>
	/// Starts far in the past so DrawDamageIndicator's 1.5 second window is closed until the first
	/// hit arrives.
	/// </summary>
	private float LastDamageIndicatorTime = -1000f;

	/// <summary>
	/// Loads the shared assets once per process; called from Initialize before base.Initialize, and
	/// safe to call again because of the initStatics guard.
	/// </summary>
	public static void Precache()
	{
		if (!initStatics)
		{
			initStatics = true;

			// A dedicated server does no rendering, so the psi blur effect is only created where a
			// screen exists.
			if (!MHelpers.IsDedicated())
			{
				ppEffectInfinitePsi = new MPostProcessEffect("PostProcess.fx", "BlueQuadDamageBlur");
			}

			HasCached = MPrecacher.Precache(ClassName, HasCached);
			// Guard models are precached alongside the player assets here, inside the same
			// one-time guard.
			GuardModelLoader.Precache();
		}
	}

	/// <summary>
	/// Asks GameState for the team that keeps sides balanced, then on the server recomputes player
	/// ranks now that a player has been added.
	/// </summary>
	public Player(MWorld world)
		: base(world, GameState.Instance.GetTeamForBalancing())
	{
		if (MyWorld.IsServer)
		{
			PlayerBase.Server_UpdateRanks();
		}
	}

	/// <summary>
	/// Same as the other constructor but with an explicit team, for callers that already chose one.
	/// </summary>
	public Player(MWorld world, int team)
		: base(world, team)
	{
		if (MyWorld.IsServer)
		{
			PlayerBase.Server_UpdateRanks();
		}
	}
	/// <summary>
	/// Order matters here: statics must be precached before the sound pairs below copy from them,
	/// and the player joins Players only after base.Initialize.
	/// </summary>
	protected override void Initialize()
	{
		Precache();

		base.Initialize();
		Players.Add(this);
		// screenColorFlash is static, so InitFX runs for every player but only creates the blur
		// effect the first time on a machine with a screen.
		screenColorFlash.InitFX();

		// Initialzie player local variables
		nNumHurtSounds = this.SndHurtSoundPairs.Length;
		// Pairs the first nNumHurtSounds entries of the 3D and 2D hurt arrays, one pair per slot.
		for (int i = 0; i < nNumHurtSounds; i++)
		{
			this.SndHurtSoundPairs[i].SetSounds(Player.StaticHurtSounds[i], Player.StaticHurtSounds2D[i], MSoundFlags.FLAG_NONE, 1f);
		}
		// Each player gets its own clone of the 3D psi sounds so several players can play them at
		// once from their own emitters; the 2D halves stay shared.
		this.SndInfinitePsiActivateSound.Clone(Player.StaticInfinitePsiActivateSound);
		this.SndInfinitePsiDeactivateSound.Clone(Player.StaticInfinitePsiDeactivateSound);
		this.SndInfinitePsiActiveSound.Clone(Player.StaticInfinitePsiActiveSound);
		this.SndInfinitePsiActivateSoundPair.SetSounds(this.SndInfinitePsiActivateSound, Player.SndInfinitePsiActivateSound2D, MSoundFlags.FLAG_NONE, 1f);
		this.SndInfinitePsiDeactivateSoundPair.SetSounds(this.SndInfinitePsiDeactivateSound, Player.SndInfinitePsiDeactivateSound2D, MSoundFlags.FLAG_NONE, 1f);
		// Only the active sound pair is looped; activate and deactivate play once.
		this.SndInfinitePsiActiveSoundPair.SetSounds(this.SndInfinitePsiActiveSound, Player.SndInfinitePsiActiveSound2D, MSoundFlags.FLAG_LOOPED, 1f);

		// AI navigation data is built on the server only, and only if a "PlayerEntity" definition
		// exists; otherwise m_Entity is left unset.
		if (MyWorld.IsServer)
		{
			MKynapseEntityDefinition e = MKynapseAI.GetEntityDefinition("PlayerEntity");
			if (e != null)
			{
				m_Entity = new PlayerEntity(e, this, MKynapseAI.GetDefaultMask());
				MKynapseAI.AddEntity(m_Entity);
			}
		}
	}

	/// <summary>
	/// Stops every psi sound this player may be playing, disposes the three per-player clones made
	/// in Initialize, and removes the player from Players before the base class releases the rest.
	/// </summary>
	protected override void FreeResources()
	{
		SndInfinitePsiDeactivateSound.Stop();
		SndInfinitePsiActivateSound.Stop();
		SndInfinitePsiActiveSoundPair.Stop();
		SndInfinitePsiActivateSound2D.Stop();
		SndInfinitePsiDeactivateSound2D.Stop();
		SndInfinitePsiActiveSound2D.Stop();
		SndInfinitePsiActivateSound.Dispose();
		SndInfinitePsiDeactivateSound.Dispose();
		SndInfinitePsiActiveSound.Dispose();

		Players.Remove(this);

		base.FreeResources();
	}

	/// <summary>
	/// Picks the target bob rate (8 crouched, 18 running fast, 11 otherwise, with crouch taking
	/// priority) and moves toward it gradually. For example, going from 11 to 18 at 20 per second
	/// takes 0.35 seconds.
	/// </summary>
	private void UpdateViewBobFrequency()
	{
		float goal_ViewBobFrequency = 11f;
		if (IsCrouched)
		{
			goal_ViewBobFrequency = 8f;
		}
		else if (m_bIsRunningFast)
		{
			goal_ViewBobFrequency = 18f;
		}

		ViewBobFrequency = RampValue(ViewBobFrequency, goal_ViewBobFrequency, ViewBobFrequencyRamp);
	}

	/// <summary>
	/// Unlike the frequency, running fast wins over crouching here because the second test is a
	/// plain if, so a crouched fast runner ramps toward RunningFastBobFactorMultiplier.
	/// </summary>
	private void UpdateBobFactorMultiplier()
	{
		MVector goal_BobFactorMultiplier = NormalBobFactorMultiplier;
		if (IsCrouched)
		{
			goal_BobFactorMultiplier = CrouchedBobFactorMultiplier;
		}
		if (m_bIsRunningFast)
		{
			goal_BobFactorMultiplier = RunningFastBobFactorMultiplier;
		}

		BobFactorMultiplier = RampVector(BobFactorMultiplier, goal_BobFactorMultiplier, BobFactorMultiplierRamp);
	}

	/// <summary>
	/// Moves fCurrentValue toward fDesiredValue by fRampFactor times DeltaTime without
	/// overshooting. Example: current 11, desired 18, factor 20, DeltaTime 0.016 gives 11.32; a
	/// step that would pass 18 is clamped to 18.
	/// </summary>
	private float RampValue(float fCurrentValue, float fDesiredValue, float fRampFactor)
	{
		if (fCurrentValue < fDesiredValue)
		{
			fCurrentValue += fRampFactor * MHelpers.DeltaTime;
			if (fCurrentValue > fDesiredValue)
			{
				fCurrentValue = fDesiredValue;
			}
		}
		else if (fCurrentValue > fDesiredValue)
		{
			fCurrentValue -= fRampFactor * MHelpers.DeltaTime;
			if (fCurrentValue < fDesiredValue)
			{
				fCurrentValue = fDesiredValue;
			}
		}
		return fCurrentValue;
	}

	/// <summary>
	/// Ramps each axis on its own, so axes with smaller gaps arrive sooner than the others.
	/// </summary>
	private MVector RampVector(MVector CurrentValue, MVector DesiredValue, float fRampFactor)
	{
		MVector result = new MVector(RampValue(CurrentValue.x, DesiredValue.x, fRampFactor), RampValue(CurrentValue.y, DesiredValue.y, fRampFactor), RampValue(CurrentValue.z, DesiredValue.z, fRampFactor));
		return result;
	}

	/// <summary>
	/// Runs once per frame on server and clients; the movement and audio work below happens before
	/// base.Tick.
	/// </summary>
	public override void Tick()
	{
		// The server applies networked inputs, while a client only reports its own transform, and
		// only while alive and on foot.
		if (MyWorld.IsServer)
		{
			Server_UpdateNetworkMovement();
		}
		else
		{
			if (IsLocalPlayer)
			{
				if (!IsDead() && !IsInVehicle())
				{
					Client_SendTransformationUpdate();
				}
			}
		}

		if (!IsDead())
		{
			if (MyWorld.IsServer)
			{
				// Standing on ground or holding infinite psi clears the remembered held actor ID
				// on the server.
				if(IsOnGround() || HasInfinitePsi())
				{
					m_LastHeldActorID = -1;
				}
			}

			// Keeps the emitter used by the 3D psi sounds at the player's position each frame.
			PlayerEmitter.Update3DParameters(this.Location, MHelpers.NullVector, 1000f);

			MVector v;
			// A remote player on a client has no authoritative velocity, so the networked velocity
			// is used for the walk test below.
			if (MyWorld.IsServer || IsControllable())
			{
				v = Velocity;
			}
			else
			{
				v = Client_NetworkVelocity;
			}

			// Recoil is advanced for the controllable player, and NumFramesWithoutInput counts
			// frames until ProcessInput next runs.
			if (IsControllable())
			{
				UpdateRecoil();
				UpdateRecoil();
				NumFramesWithoutInput++;
			}
			else if (IsLocalPlayer && !IsInVehicle() && v.Length() > WALK_SOUND_VELOCITY_THRESHOLD / 2.5f && CurrentState == MActor.STATE_ONGROUND)
			{
				// Bob while moving on the ground faster than WALK_SOUND_VELOCITY_THRESHOLD / 2.5
				// when the player is local but not controllable; ProcessInput does the same update
				// when keys are held.
				UpdateViewBobFrequency();
				UpdateBobFactorMultiplier();

				if (IsCrouched)
				{
					// Vertical bob follows sin of the phase, while the side and forward axes use
					// cos at 0.7 and 0.75 of that rate, so the three axes drift out of step.
					curBobFactor += MHelpers.DeltaTime * ViewBobFrequency;
					ViewBob.y = BobFactorMultiplier.y * (float)Math.Sin(curBobFactor) * BobFactor;
					ViewBob.x = BobFactorMultiplier.x * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
					ViewBob.z = BobFactorMultiplier.z * (float)Math.Cos(curBobFactor * .75f) * BobFactor;
				}
				else if (m_bIsRunningFast)
				{
					curBobFactor += MHelpers.DeltaTime * ViewBobFrequency;
					ViewBob.y = BobFactorMultiplier.y * (float)Math.Sin(curBobFactor) * BobFactor;
					ViewBob.x = BobFactorMultiplier.x * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
					// Running fast uses 0.7 on the forward axis too, so side and forward sway stay
					// in step.
					ViewBob.z = BobFactorMultiplier.z * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
				}
				else
				{
					curBobFactor += MHelpers.DeltaTime * ViewBobFrequency;
					ViewBob.y = BobFactorMultiplier.y * (float)Math.Sin(curBobFactor) * BobFactor;
					ViewBob.x = BobFactorMultiplier.x * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
					ViewBob.z = BobFactorMultiplier.z * (float)Math.Cos(curBobFactor * .75f) * BobFactor;
				}
			}

			if (IsLocalPlayer)
			{
				// The looped warning sound starts once, and NoArmorFlashTime is re-stamped each
				// time, so the red flash repeats at most once per CrouchTime seconds while Health
				// stays below TrueHealth.
				if ((Health < TrueHealth) && (MHelpers.Seconds - NoArmorFlashTime) > CrouchTime)
				{
					if (!bCriticallyLowHealthSoundPlaying)
					{
						bCriticallyLowHealthSoundPlaying = true;
						Player.StaticHealthCriticalSound.Reset();
						Player.StaticHealthCriticalSound.Play2D(MSoundFlags.FLAG_LOOPED, 0.8f);
					}
					NoArmorFlashTime = MHelpers.Seconds;
					// Call damage indicator
					if (GamePrefs.Instance.DamageFlash)
					{
						screenColorFlash.FlashScreenColor(200, 0, 0, 45, 3.0f, 0.25f, true);
					}
				}
				else if ((Health >= TrueHealth) && bCriticallyLowHealthSoundPlaying)
				{
					bCriticallyLowHealthSoundPlaying = false;
					Player.StaticHealthCriticalSound.Stop();
				}

				// The regenerate loop starts only when health rose since a real previous reading
				// (nLastHealth not 0) and is still below MaxHealth.
				if ((nLastHealth != 0) && (Health < MaxHealth) && (nLastHealth < Health) && !bHealingPlaying)
				{
					bHealingPlaying = true;
					Player.StaticHealthRegenerateSound.Reset();
					Player.StaticHealthRegenerateSound.Play2D(MSoundFlags.FLAG_LOOPED, 0.8f);
				}
				else if ((Health < MaxHealth) && bHealingPlaying && (nLastHealth < Health))
				{
					// While healing continues, the playback frequency rises with health: at Health
					// 40 it is 14000 + 40 × 75 = 17000.
					Player.StaticHealthRegenerateSound.SetFrequency((long)(14000 + Health * 75));
				}
				else if ((Health >= MaxHealth) || (nLastHealth > Health))
				{
					// Reaching full health or taking damage stops the loop, and nLastHealth is
					// cleared so the next rise needs a fresh reading first.
					Player.StaticHealthRegenerateSound.Stop();
					bHealingPlaying = false;
					nLastHealth = 0;
				}

				// Stored after the checks above, so the next frame compares against this frame's
				// health.
				nLastHealth = Health;
			}

			// Psi audio runs as a small state machine: StartInfinitePsi plays the one-shot
			// activate sound, then once it finishes the looped active sound starts at volume 0 and
			// crossfades in.
			if (HasInfinitePsi())
			{
				if (IsLocalPlayer)
				{
					// The local player goes through sound pairs, which pick the 3D or 2D version
					// by view mode; remote players use the per-player clones on PlayerEmitter.
					if (!bInfinitePsiLoopPlaying && bInfinitePsiActivatePlaying && !SndInfinitePsiActivateSoundPair.GetCurrentSound().IsPlaying())
					{
						bInfinitePsiActivatePlaying = false;
						fFadeOutVolume = CrouchShrinkSize;
						fFadeInVolume = 0.0f;
						fElapsedFadeTime = MHelpers.Seconds;
						bInfinitePsiLoopPlaying = true;
						this.SndInfinitePsiActiveSoundPair.PlaySoundPair(IsInFirstPerson(), PlayerEmitter, 0f);
					}

					if (bInfinitePsiLoopPlaying && fFadeInVolume <= 0.8f)
					{
						// Fade progress is elapsed seconds × 25 × 0.8, so the active loop reaches
						// 0.8 and the activate sound reaches 0 after 0.04 seconds; both are
						// clamped.
						float fVolumeFade = (MHelpers.Seconds - fElapsedFadeTime) * 25.0f * 0.8f;
						fFadeOutVolume = 0.8f - fVolumeFade;
						fFadeInVolume = fVolumeFade;
						if (fFadeInVolume > 0.8f)
						{
							fFadeInVolume = 0.8f;
						}
						if (fFadeOutVolume < 0.0f)
						{
							fFadeOutVolume = 0.0f;
						}

						this.SndInfinitePsiActivateSoundPair.SetVolume(fFadeOutVolume);
						this.SndInfinitePsiActiveSoundPair.SetVolume(fFadeInVolume);
					}
				}
				else
				{
					// Same handover as above for a remote player, with the cloned MSounds reset
					// and played on this player's emitter.
					if (!bInfinitePsiLoopPlaying && bInfinitePsiActivatePlaying && !SndInfinitePsiActivateSound.IsPlaying())
					{
						bInfinitePsiActivatePlaying = false;
						fFadeOutVolume = CrouchShrinkSize;
						fFadeInVolume = 0.0f;
						fElapsedFadeTime = MHelpers.Seconds;
						bInfinitePsiLoopPlaying = true;
						this.SndInfinitePsiActiveSound.Reset();
						this.SndInfinitePsiActiveSound.Play(PlayerEmitter, MSoundFlags.FLAG_LOOPED, 0f);
					}

					if (bInfinitePsiLoopPlaying && fFadeInVolume <= 0.8f)
					{
						float fVolumeFade = (MHelpers.Seconds - fElapsedFadeTime) * 25.0f * 0.8f;
						fFadeOutVolume = 0.8f - fVolumeFade;
						fFadeInVolume = fVolumeFade;
						if (fFadeInVolume > 0.8f)
						{
							fFadeInVolume = 0.8f;
						}
						if (fFadeOutVolume < 0.0f)
						{
							fFadeOutVolume = 0.0f;
						}

						this.SndInfinitePsiActivateSound.SetVolume(fFadeOutVolume);
						this.SndInfinitePsiActiveSound.SetVolume(fFadeInVolume);
					}
				}
			}
			else if (bInfinitePsiLoopPlaying)
			{
				// Psi ended while the loop was playing, so both flags clear and the deactivate
				// sound plays once at 0.8 volume.
				bInfinitePsiActivatePlaying = false;
				bInfinitePsiLoopPlaying = false;

				if (IsLocalPlayer)
				{
					this.SndInfinitePsiActivateSoundPair.Stop();
					this.SndInfinitePsiActiveSoundPair.Stop();
					this.SndInfinitePsiDeactivateSoundPair.PlaySoundPair(IsInFirstPerson(), this.PlayerEmitter, 0.8f);
				}
				else
				{
					this.SndInfinitePsiActivateSound.Stop();
					this.SndInfinitePsiActiveSound.Stop();
					this.SndInfinitePsiDeactivateSound.Play(PlayerEmitter, MSoundFlags.FLAG_NONE, 0.8f);
				}
			}
		}
		else
		{
			// On death, any health or psi sound still flagged as playing is stopped and the flags
			// are cleared, so nothing loops on after the player dies.
			if ( bCriticallyLowHealthSoundPlaying || bInfinitePsiActivatePlaying || bInfinitePsiLoopPlaying || bHealingPlaying )
			{
				bCriticallyLowHealthSoundPlaying = false;
				Player.StaticHealthCriticalSound.Stop();
				Player.StaticHealthRegenerateSound.Stop();
				bHealingPlaying = false;
				nLastHealth = 0;

				if (IsLocalPlayer)
				{
					this.SndInfinitePsiActivateSoundPair.Stop();
					this.SndInfinitePsiActiveSoundPair.Stop();
				}
				else
				{
					this.SndInfinitePsiActivateSound.Stop();
					this.SndInfinitePsiActiveSound.Stop();
				}

				// Psi was on at the moment of death, so the deactivate cue still plays.
				if (bInfinitePsiActivatePlaying || bInfinitePsiLoopPlaying)
				{
					bInfinitePsiActivatePlaying = false;
					bInfinitePsiLoopPlaying = false;

					if (IsLocalPlayer)
					{
						this.SndInfinitePsiDeactivateSoundPair.PlaySoundPair(IsInFirstPerson(), this.PlayerEmitter, 0.8f);
					}
					else
					{
						this.SndInfinitePsiDeactivateSound.Play(PlayerEmitter, MSoundFlags.FLAG_NONE, 0.8f);
					}
				}
			}
		}

		// Update Sound Attenuation based on Camera position and parameters

		if (IsLocalPlayer)
		{
			// Each frame the pairs are told the current view mode and emitter so playing sounds
			// follow the camera and the player.
			this.SndInfinitePsiActivateSoundPair.UpdatePlayingSound(IsInFirstPerson(), PlayerEmitter);
			this.SndInfinitePsiDeactivateSoundPair.UpdatePlayingSound(IsInFirstPerson(), PlayerEmitter);
			this.SndInfinitePsiActiveSoundPair.UpdatePlayingSound(IsInFirstPerson(), PlayerEmitter);

			// Hurt sounds are updated with a 600 unit range, the same range DoDamageFX plays them
			// with.
			foreach (MSoundPair sndPair in SndHurtSoundPairs)
			{
				sndPair.UpdatePlayingSound(IsInFirstPerson(), Location, Velocity, 600.0f);
			}
		}

		base.Tick();
	}

	/// <summary>
	/// The activate sound is played only if it isn't already flagged, so a second pickup during the
	/// activate phase does not restart it; Tick takes over from here.
	/// </summary>
	public override void StartInfinitePsi()
	{
		base.StartInfinitePsi();

		if (!bInfinitePsiActivatePlaying)
		{
			bInfinitePsiActivatePlaying = true;
			if (IsLocalPlayer)
			{
				// Local players hear the pair version at 0.8 volume; remote players get their
				// reset clone at full volume from the emitter.
				this.SndInfinitePsiActivateSoundPair.PlaySoundPair(IsInFirstPerson(), this.PlayerEmitter, 0.8f);
			}
			else
			{
				this.SndInfinitePsiActivateSound.Reset();
				this.SndInfinitePsiActivateSound.Play(PlayerEmitter, MSoundFlags.FLAG_NONE, 1.0f);
			}
		}
	}

	/// <summary>
	/// Turns the local avatar's keys into rotation, camera roll, view bob and acceleration, then
	/// forwards control states through CheckControlPresses; other actors and spectator views leave
	/// right after the base call.
	/// </summary>
	public override void ProcessInput()
	{
		base.ProcessInput();

		// First check for networked actor being controlled
		if (IsSpecatorView || GameCore.Game.LocalAvatar != this)
		{
			return;
		}

		// If we're in a vehicle, give control to that vehicle.
		if (IsInVehicle())
		{
			// A vehicle takes all input, so CheckControlPresses is skipped as well.
			InVehicle.ProcessInput(this);
			return;
		}

		if (!IsDead())
		{
			// Resyncs the mouse angles to Rotation on the first input and after more than three
			// frames without input, so the view does not jump to stale mouse values.
			if ((NumFramesWithoutInput > 3) || !DoneFirstInput)
			{
				this.SetLocalMouseToRotation();
			}
			DoneFirstInput = true;
			NumFramesWithoutInput = 0;

			// The view direction comes straight from the global mouse yaw and pitch, which
			// UpdateRecoil also shifts.
			Rotation = MMatrix.LookTowards(MVector.MakeDirection(MInput.mouseYaw, MInput.mousePitch, 0f));

			// Roll moves by rollSpeed per second toward ±rollAmount while strafing, and back
			// toward zero when neither strafe key is held.
			float deltaFrameRollAmount = MHelpers.DeltaTime * rollSpeed;

			bool DoingMovement = false;
			MVector InputDir = new MVector();

			if (Input.ControlDown(GameInput.KEY_STRAFE_LEFT))
			{
				DoingMovement = true;

				// Strafing counts half as much as walking before normalization: forward plus right
				// gives a direction about 26.6 degrees off forward, since atan(0.5) ≈ 26.6°.
				if (roll > -rollAmount)
				{
					roll -= deltaFrameRollAmount;
				}
				InputDir += .5f * -Rotation.GetRight();
			}
			else if (Input.ControlDown(GameInput.KEY_STRAFE_RIGHT))
			{
				DoingMovement = true;

				if (roll < rollAmount)
				{
					roll += deltaFrameRollAmount;
				}

				InputDir += .5f * Rotation.GetRight();
			}
			else if (roll != 0f)
			{
				// When the roll is within one frame's step of zero it snaps to zero instead of
				// stepping past and oscillating.
				if (roll < deltaFrameRollAmount && roll > 0f)
				{
					roll = 0f;
				}
				else if (roll > -deltaFrameRollAmount && roll < 0f)
				{
					roll = 0f;
				}
				else if (roll > 0f)
				{
					roll -= deltaFrameRollAmount;
				}
				else if (roll < 0f)
				{
					roll += deltaFrameRollAmount;
				}
			}

			if (Input.ControlDown(GameInput.KEY_WALK_FORWARD))
			{
				InputDir += Rotation.GetDir();
				DoingMovement = true;
			}
			else if (Input.ControlDown(GameInput.KEY_WALK_BACKWARD))
			{
				InputDir -= Rotation.GetDir();
				DoingMovement = true;
			}

			if (DoingMovement)
			{
				// A footstep sound plays only on the frame movement starts, using
				// PreviousDidMovement from the last call.
				if (!PreviousDidMovement)
				{
					StaticWalkSounds[MHelpers.random.Next(StaticWalkSounds.Length)].Play2D(MSoundFlags.FLAG_NONE, 0.5f);
				}

				// Bob only changes on the ground; in the air ViewBob keeps its last value.
				if (CurrentState == MActor.STATE_ONGROUND)
				{
					UpdateViewBobFrequency();
					UpdateBobFactorMultiplier();

					if (IsCrouched)
					{
						curBobFactor += MHelpers.DeltaTime * ViewBobFrequency;
						ViewBob.y = BobFactorMultiplier.y * (float)Math.Sin(curBobFactor) * BobFactor;
						ViewBob.x = BobFactorMultiplier.x * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
						ViewBob.z = BobFactorMultiplier.z * (float)Math.Cos(curBobFactor * .75f) * BobFactor;
					}
					else if (m_bIsRunningFast)
					{
						curBobFactor += MHelpers.DeltaTime * ViewBobFrequency;
						ViewBob.y = BobFactorMultiplier.y * (float)Math.Sin(curBobFactor) * BobFactor;
						ViewBob.x = BobFactorMultiplier.x * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
						ViewBob.z = BobFactorMultiplier.z * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
					}
					else
					{
						curBobFactor += MHelpers.DeltaTime * ViewBobFrequency;
						ViewBob.y = BobFactorMultiplier.y * (float)Math.Sin(curBobFactor) * BobFactor;
						ViewBob.x = BobFactorMultiplier.x * (float)Math.Cos(curBobFactor * .7f) * BobFactor;
						ViewBob.z = BobFactorMultiplier.z * (float)Math.Cos(curBobFactor * .75f) * BobFactor;
					}

				}
			}

			PreviousDidMovement = DoingMovement;

			// Walking and strafing stay horizontal unless flying, so looking up or down does not
			// change ground speed.
			if (!IsFlying)
			{
				InputDir.y = 0f;
			}

			if (IsFlying)
			{
				if (Input.ControlDown(GameInput.KEY_JUMP))
				{
					InputDir.y = 1f;
				}
				else if (Input.ControlDown(GameInput.KEY_CROUCH))
				{
					InputDir.y = -1f;
				}

				// Flying adds up or down from jump or crouch and accelerates with a rate of 50;
				// the ground or air call below also runs on the same frame.
				this.Accelerate(InputDir.Normalized(), this.GetMaximumMovementSpeed(), 50f);
			}

			// Ground control uses rate 46 and air control 18; the direction is normalized, so
			// speed is capped by GetMaximumMovementSpeed rather than by key combinations.
			if (CurrentState == MActor.STATE_ONGROUND)
			{
				this.Accelerate(InputDir.Normalized(), this.GetMaximumMovementSpeed(), 46f);
			}
			else
			{
				this.Accelerate(InputDir.Normalized(), this.GetMaximumMovementSpeed(), 18f);
			}
		}

		CheckControlPresses();
	}

	/// <summary>
	/// Flips first-person mode, saves it as the on-foot preference, and moves the camera over 0.35
	/// seconds to the new view.
	/// </summary>
	public override void ToggleView()
	{
		isInFPV = !isInFPV;
		GamePrefs.Instance.footFirstPerson = isInFPV;

		MMatrix cameraTransform = GetCameraTransform();

		MCameraHandler.moveToView(0.35f, cameraTransform.m3, cameraTransform, roll, 90f);
	}

	/// <summary>
	/// Sends the local control state to the game for this frame: held controls go through
	/// SendControlState every call, and one-shot keys go through SendControlPress only when just
	/// pressed.
	/// </summary>
	protected virtual void CheckControlPresses()
	{
		// Input is ignored for a quarter second after spawning.
		if (MHelpers.Seconds - LastSpawnTime < 0.25f)
		{
			return;
		}

		if (!IsDead())
		{
			if (!MyWorld.IsServer)
			{
				// A client sends its mouse angles every frame while alive.
				MInput.Client_SendMouseUpdate(null);
			}

			if (Input.ControlJustPressed(GameInput.KEY_VIEWTOGGLE))
			{
				isInFPV = !isInFPV;
				GamePrefs.Instance.footFirstPerson = isInFPV;

				MMatrix cameraTransform = GetCameraTransform();

				MCameraHandler.moveToView(0.35f, cameraTransform.m3, cameraTransform, roll, 90f);
			}

			// Jump is both sent as a state and run locally, so the jump and its footstep sound
			// happen without waiting for the server.
			Input.SendControlState(this, GameInput.KEY_JUMP);
			if (Input.ControlJustPressed(GameInput.KEY_JUMP))
			{
				this.Jump();
			}

			Input.SendControlState(this, GameInput.KEY_CROUCH);

			Input.SendControlState(this, GameInput.KEY_RUN);

			// Each of these one-shot actions is sent only on the frame its key goes down.
			if (Input.ControlJustPressed(GameInput.KEY_PSI_PULL_DISTANCE_DOWN))
			{
				Input.SendControlPress(this, GameInput.KEY_PSI_PULL_DISTANCE_DOWN, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_PSI_PULL_DISTANCE_UP))
			{
				Input.SendControlPress(this, GameInput.KEY_PSI_PULL_DISTANCE_UP, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_ACTIVATE))
			{
				Input.SendControlPress(this, GameInput.KEY_ACTIVATE, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_RELOAD))
			{
				Input.SendControlPress(this, GameInput.KEY_RELOAD, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_THROW_GRENADE))
			{
				Input.SendControlPress(this, GameInput.KEY_THROW_GRENADE, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_THROW_PROXMINE))
			{
				Input.SendControlPress(this, GameInput.KEY_THROW_PROXMINE, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_ZOOM_IN))
			{
				Input.SendControlPress(this, GameInput.KEY_ZOOM_IN, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_ZOOM_OUT))
			{
				Input.SendControlPress(this, GameInput.KEY_ZOOM_OUT, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_DROP_FLAG))
			{
				Input.SendControlPress(this, GameInput.KEY_DROP_FLAG, true);
			}
			if (Input.ControlJustPressed(GameInput.KEY_SUICIDE))
			{
				Input.SendControlPress(this, GameInput.KEY_SUICIDE, true);
			}

			// Five weapon slots, indexed 0 to 4 in GameInput.KEY_SWITCH_WEAPONS.
			for (int i = 0; i < 5; i++)
			{
				if (Input.ControlJustPressed(GameInput.KEY_SWITCH_WEAPONS[i]))
				{
					Input.SendControlPress(this, GameInput.KEY_SWITCH_WEAPONS[i], true);
				}
			}

			Input.SendControlState(this, GameInput.KEY_FIRE);
			Input.SendControlState(this, GameInput.KEY_ALTFIRE);
			Input.SendControlState(this, GameInput.KEY_THIRDFIRE);

			Input.SendControlState(this, GameInput.KEY_WALK_FORWARD);
			Input.SendControlState(this, GameInput.KEY_WALK_BACKWARD);
			Input.SendControlState(this, GameInput.KEY_STRAFE_LEFT);
			Input.SendControlState(this, GameInput.KEY_STRAFE_RIGHT);

			// Psi pull and push states are only sent while CanUsePsiPowers allows them.
			if (this.CanUsePsiPowers())
			{
				Input.SendControlState(this, GameInput.KEY_PSI_PULL);
				Input.SendControlState(this, GameInput.KEY_PSI_PUSH);
			}
		}
		else if (this.ReadyForRespawn())
		{
			// While dead, only the fire state is sent, once ReadyForRespawn allows it; the HUD
			// prompt tells the player to press fire to respawn.
			Input.SendControlState(this, GameInput.KEY_FIRE);
		}
	}

	/// <summary>
	/// Picks the camera transform and field of view for this frame; in a vehicle the vehicle sets
	/// the camera instead.
	/// </summary>
	public override void UpdateCamera()
	{
		// If we're in a vehicle, let the vehicle control the camera.
		if (IsInVehicle())
		{
			InVehicle.UpdateCamera(this);
			return;
		}

		MMatrix cameraTransform = GetCameraTransform();
		float fov = 90f;

		// A weapon whose GetFov is not 90 is treated as zoomed by the checks below and by
		// GetCameraTransform.
		if (HasCurrentWeapon())
		{
			fov = CurrentWeapon.GetFov();
		}

		if (!IsDead())
		{
			// The player's own model is hidden in first person once the camera has stopped moving,
			// and also whenever zoomed.
			IsHidden = isInFPV && !MCameraHandler.IsMoving() || fov != 90f;
		}

		// Infinite psi widens the normal 90 degree view to 110, but never overrides a zoomed
		// weapon's field of view.
		if (HasInfinitePsi() && fov == 90f)
		{
			fov = 110f;
		}

		MCameraHandler.UpdateDestView(cameraTransform.m3, cameraTransform, roll, fov);
	}

	/// <summary>
	/// Server side of movement: applies the fire buttons to the current weapon each tick, then
	/// turns the networked inputs into rotation and acceleration the same way ProcessInput does for
	/// a local player.
	/// </summary>
	protected virtual void Server_UpdateNetworkMovement()
	{
		if (IsInVehicle())
		{
			return;
		}

		if (!IsDead())
		{
			// Each of the three fire modes gets a using or not-using call every tick, so the
			// weapon sees both the press and the release.
			if (HasCurrentWeapon())
			{
				if (server_PlayerInputs.Fire)
				{
					CurrentWeapon.Server_Using();
				}
				else
				{
					CurrentWeapon.Server_NotUsing();
				}

				if (server_PlayerInputs.AltFire)
				{
					CurrentWeapon.Server_AltUsing();
				}
				else
				{
					CurrentWeapon.Server_NotAltUsing();
				}

				if (server_PlayerInputs.ThirdFire)
				{
					CurrentWeapon.Server_ThirdUsing();
				}
				else
				{
					CurrentWeapon.Server_NotThirdUsing();
				}
			}

			// A controllable player gets only the weapon updates above; rotation and movement from
			// the network inputs are applied only to the others.
			if (IsControllable())
			{
				return;
			}

			// Rotation is rebuilt from the yaw and pitch the client sent.
			Rotation = MMatrix.LookTowards(MVector.MakeDirection(server_PlayerInputs.MouseYaw, server_PlayerInputs.MousePitch, 0f));

			MVector dir = new MVector();

			// Strafing is half weight and flattened here, matching ProcessInput, where the forward
			// and backward parts are flattened further down unless flying.
			if (server_PlayerInputs.StrafeLeft)
			{
				dir += .5f * -Rotation.GetRight();
				dir.y = 0f;
			}
			else if (server_PlayerInputs.StrafeRight)
			{
				dir += .5f * Rotation.GetRight();
				dir.y = 0f;
			}

			if (server_PlayerInputs.WalkForward)
			{
				dir += Rotation.GetDir();
			}
			else if (server_PlayerInputs.WalkBackward)
			{
				dir -= Rotation.GetDir();
			}

			if (!IsFlying)
			{
				dir.y = 0f;
			}

			if (IsFlying)
			{
				if (server_PlayerInputs.Jump)
				{
					dir.y = 1f;
				}
				else if (server_PlayerInputs.Crouch)
				{
					dir.y = -1f;
				}

				// Same rates as ProcessInput: 50 for flying, then 46 on the ground or 18 in the
				// air.
				this.Accelerate(dir.Normalized(), this.GetMaximumMovementSpeed(), 50f);
			}

			if (CurrentState == MActor.STATE_ONGROUND)
			{
				this.Accelerate(dir.Normalized(), this.GetMaximumMovementSpeed(), 46f);
			}
			else
			{
				this.Accelerate(dir.Normalized(), this.GetMaximumMovementSpeed(), 18f);
			}
		}
	}

	/// <summary>
	/// During playback the player is not made local. Otherwise the mouse angles are synced to the
	/// current rotation so the view does not jump, and the team selection menu is hidden.
	/// </summary>
	public override void SetAsLocalPlayer()
	{
		if (MHelpers.IsPlayback())
		{
			return;
		}

		base.SetAsLocalPlayer();

		this.SetLocalMouseToRotation();

		GameState.Gui_SelectTeam.Visible = false;
	}

	/// <summary>
	/// Clears the bob offset so a stale ViewBob is not applied after the spectator stops viewing
	/// this player.
	/// </summary>
	public override void SpectatorUnviewPlayer()
	{
		base.SpectatorUnviewPlayer();

		ViewBob.Set(0f, 0f, 0f);
	}
	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch (message)
		{
			// The damage offset is written by ShowDamageIndicator on the server.
			case MSGID_PLAYER_DAMAGE_LOCATION:
				MVector dest = this.ReadVector(packetBuffer);
				this.ShowDamageIndicator(dest);
				break;
			// Team chat text relayed by the server's RecieveTeamChat under the same message
			// number.
			case 151:
				this.RecieveTeamChat(this.ReadString(packetBuffer));
				break;
			// Any other message is left to the base class.
			default:
				base.Client_HandleTickMessage(message, packetBuffer);
				break;
		}
	}

	/// <summary>
	/// After the base jump, a grounded local player hears a footstep; the state is tested as a bit
	/// flag here.
	/// </summary>
	public override void Jump()
	{
		base.Jump();

		if (IsLocalPlayer && (this.CurrentState & MActor.STATE_ONGROUND) > 0)
		{
			StaticWalkSounds[MHelpers.random.Next(StaticWalkSounds.Length)].Play2D(MSoundFlags.FLAG_NONE, 0.5f);
		}
	}

	/// <summary>
	/// Updates and applies the full-screen infinite psi effect for the local player, or keeps the
	/// death camera moving while dead.
	/// </summary>
	public override void PreRender(MCamera camera)
    {
		base.PreRender(camera);

		if (!IsDead())
		{
			// Opacity ramps up over 1 second and fades out over 2 seconds, clamped to 0..1.
			if (HasInfinitePsi())
			{
				EffectPsiOpacity += MHelpers.DeltaTime;
				if( EffectPsiOpacity > 1.0f )
				{
					EffectPsiOpacity = 1.0f;
				}
			}
			else
			{
				EffectPsiOpacity -= 0.5F * MHelpers.DeltaTime;
				if( EffectPsiOpacity < 0.0f)
				{
					EffectPsiOpacity = 0.0f;
				}
			}

			// Do drug warp effect
			if (IsLocalPlayer && EffectPsiOpacity > 0.0f)
			{
				// Runs for the local player while any opacity remains, including the fade after
				// psi ends.
				ppEffectInfinitePsi.SetTextureVar("tDirectionalBlurMap", PPeffectPsiPower_DistortionMap);

				// If psi power percent is at or below 15%...
				if ( (float)PsiPower / 100f <= 0.15f)
				{
					// At 15% psi or below the blur pulses slowly with sin(7t) around 0.03, instead
					// of the fast small flicker used above that level.
					float Scalar = (float)Math.Sin(MHelpers.Seconds * 7.0f);
					ppEffectInfinitePsi.SetFloatVar("DirectionalBlurAmount", (0.03f + 0.05f * Scalar) * EffectPsiOpacity);
					ppEffectInfinitePsi.SetFloatVar("DesaturationPercent", (BoxWidth + CrouchShrinkSize * Scalar) * EffectPsiOpacity);
				}
				else
				{
					// sin(60t) gives a fast shimmer: blur swings between 0.07 and 0.08 before
					// scaling by opacity.
					float Scalar = (float)Math.Sin(MHelpers.Seconds * 60.0f);
					ppEffectInfinitePsi.SetFloatVar("DirectionalBlurAmount", (0.075f + 0.005f * Scalar) * EffectPsiOpacity);
					ppEffectInfinitePsi.SetFloatVar("DesaturationPercent", (0.8f) * EffectPsiOpacity);
				}
				// The effect is activated for this frame only, so it disappears once PreRender
				// stops calling this.
				ppEffectInfinitePsi.ActivateOneFrame();
			}
		}
		else
		{
			// While dead, the camera is updated here each frame because the camera path used while
			// alive does not run.
			if (IsLocalPlayer)
			{
				UpdateCamera();
				MCameraHandler.ApplyCameraValues();
			}
		}
	}

	//HUD Stuffies
	protected static int HUD_StartX = 20;
	/// <summary>
	/// Top-left corner of the HUD panel on the 1024 by 768 canvas used by the centered texts and
	/// the full-screen flash.
	/// </summary>
	protected static int HUD_StartY = 600;
	/// <summary>
	/// Draws the local player's HUD. It saves the sampler states, draws the weapon HUD, then (if
	/// the HUD is enabled) the meters, counters, announcements, vehicle and flag HUD, then restores
	/// the sampler states before the damage arrow, mouse-over text and scores.
	/// </summary>
	public virtual void RenderHUD()
	{
		// Save current sampler states
		SSFilterType PrevMipFilter = MRenderWrap.GetSS(0, SamplerStateType.MIPFILTER);
		SSFilterType PrevMagFilter = MRenderWrap.GetSS(0, SamplerStateType.MAGFILTER);
		SSFilterType PrevMinFilter = MRenderWrap.GetSS(0, SamplerStateType.MINFILTER);
		SSFilterType PrevAddressU = MRenderWrap.GetSS(0, SamplerStateType.ADDRESSU);
		SSFilterType PrevAddressV = MRenderWrap.GetSS(0, SamplerStateType.ADDRESSV);

		// Set sampler states to produce cleaner sampling results
		MRenderWrap.SetSS(0, SamplerStateType.MIPFILTER, SSFilterType.NONE);
		MRenderWrap.SetSS(0, SamplerStateType.MAGFILTER, SSFilterType.ANISOTROPIC);
		MRenderWrap.SetSS(0, SamplerStateType.MINFILTER, SSFilterType.ANISOTROPIC);
		MRenderWrap.SetSS(0, SamplerStateType.ADDRESSU, SSFilterType.ANISOTROPIC);
		MRenderWrap.SetSS(0, SamplerStateType.ADDRESSV, SSFilterType.ANISOTROPIC);

		// The weapon's own HUD, such as a crosshair, is drawn even when displayHUD is off; in a
		// vehicle only if the seat allows it.
		if (HasCurrentWeapon())
		{
			if (IsInVehicle())
			{
				if (InVehicle.GetSeatOfPawn(this).CallPlayerWeaponRenderHUD)
				{
					CurrentWeapon.RenderHUD();
				}
			}
			else
			{
				CurrentWeapon.RenderHUD();
			}
		}

		// Both ways out of this method restore the saved sampler states and render the screen
		// flash, so an early return here must keep both steps.
		if (!GamePrefs.Instance.displayHUD)
		{
			// Restore sampler states to their original settings

			MRenderWrap.SetSS(0, SamplerStateType.MIPFILTER, PrevMipFilter);
			MRenderWrap.SetSS(0, SamplerStateType.MAGFILTER, PrevMagFilter);
			MRenderWrap.SetSS(0, SamplerStateType.MINFILTER, PrevMinFilter);
			MRenderWrap.SetSS(0, SamplerStateType.ADDRESSU, PrevAddressU);
			MRenderWrap.SetSS(0, SamplerStateType.ADDRESSV, PrevAddressV);

			screenColorFlash.RenderFlash();
			return;
		}

		uint HUD_SecColor = MHelpers.ColorFromRGBA(230, 230, 230, 220);
		uint HUD_Color1 = GameFonts.HUD_Color1;
		uint HUD_Color2 = MHelpers.ColorFromRGBA(160, 160, 160, 255);
		uint HUD_Color3 = MHelpers.ColorFromRGBA(160, 160, 160, 255);

		// Every meter texture is drawn at the same position and size and layered over this base.
		MCanvas.Box(GameFonts.OutlineColor, HUD_StartX, HUD_StartY, 210, 143, HUD_Base, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);

		MTexture HUDBar;
		// Armor Bar
		float armorRatio = (float)GetArmor() / (float)MaxArmor;
		int nNumBars = HUD_ArmorBar.Length;
		// Bar index for armor. With 15 bars and half armor, 0.5 × 15 − 1 = 6.5, so bar 5 is drawn
		// full and bar 6 at opacity (int)(255 × 0.5) = 127; at full armor the value is 14, the
		// last bar, drawn solid.
		float armorRatioWithBarNum = (armorRatio * nNumBars) - 1;
		int fullBarNum = (int)armorRatioWithBarNum;
		// The int cast truncates toward zero, so ratios below 1/15 give index 0 rather than a
		// negative one; only a ratio of exactly 0, giving −1, skips the meter.
		if (fullBarNum >= 0)
		{
			if (fullBarNum == (nNumBars - 1))
			{
				HUDBar = HUD_ArmorBar[fullBarNum];
				MCanvas.Box(HUD_Color1, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
				HUDBar = HUD_ArmorBarOutline[fullBarNum];
				MCanvas.Box(GameFonts.OutlineColor, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
			}
			else
			{
				// Only the bar just below the partial one is drawn solid, which assumes each
				// texture already shows every lower level.
				if (fullBarNum > 0)
				{
					// render completely full bars
					HUDBar = HUD_ArmorBar[fullBarNum - 1];
					MCanvas.Box(HUD_Color1, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
				}
				// render partially full bar
				int opacity = (int)(255f * (armorRatioWithBarNum - fullBarNum));
				HUDBar = HUD_ArmorBar[fullBarNum];
				MCanvas.Box(MHelpers.ColorSetAlpha(HUD_Color1, opacity), HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
				HUDBar = HUD_ArmorBarOutline[fullBarNum];
				MCanvas.Box(GameFonts.OutlineColor, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
			}
		}

		// While psi power is full, the last-state marker holds the last psi bar index. The psi bar
		// check below then compares against that value.
		if (100 == PsiPower)
		{
			// At 100 psi the marker is set to the top bar index, so that when the meter first
			// drops a bar the change is detected and the sound plays.
			nLastPsiState = HUD_PsionicBar.Length - 1;
		}

		// Infinite Psi Bar
		if (m_bInfinitePsi)
		{
			nNumBars = HUD_PsionicBar.Length;
			// Same mapping as armor: 50 psi gives 0.5 × 15 − 1 = 6.5, so bar 6; the glow layer
			// pulses with alpha 200 ± 55 at sin(8t).
			float psiRatioWithBarNum = (((float)PsiPower / 100f) * nNumBars) - 1;
			fullBarNum = (int)psiRatioWithBarNum;
			if (fullBarNum >= 0)
			{
				// render completely full bars
				HUDBar = HUD_PsionicBar[fullBarNum];
				MCanvas.Box(HUD_Color2, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);

				HUDBar = HUD_PsionicBarGlow[fullBarNum];
				MCanvas.Box(MHelpers.ColorSetAlpha(MHelpers.FullBrightColor, (int)(200 + 55 * Math.Sin(MHelpers.Seconds * 8))), HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
				// The reduction sound plays once per bar change, then the marker below records the
				// new bar.
				if (nLastPsiState != fullBarNum)
				{
					StaticInfinitePsiMeterReductionSound.Play2D(MSoundFlags.FLAG_NONE, 0.8f);
				}
			}
			nLastPsiState = fullBarNum;
		}


		// Weapon Bars
		int outlineOpacity;
		uint textColor;
		float fireFraction;
		int brightness;
		if (CurrentWeapon != null)
		{
			// Weapon Primary Ammo Bar
			fullBarNum = (int)(CurrentWeapon.GetClipAmmoPercent() * HUD_PrimaryBar.Length) - 1;
			// Here the cast happens before subtracting one, unlike armor: 50% of 19 bars gives
			// (int)9.5 − 1 = 8, and anything under 1/19 gives −1 and draws nothing.
			if (fullBarNum >= 0)
			{
				// While reloading, the current clip level is drawn, and the index then switches to
				// the level the clip will have after the reload.
				if (CurrentWeapon.IsReloading())
				{
					HUDBar = HUD_PrimaryBar[fullBarNum];
					MCanvas.Box(HUD_Color1, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
					fullBarNum = (int)(CurrentWeapon.GetNextClipAmmoPercent() * HUD_PrimaryBar.Length) - 1;
				}

				if( fullBarNum >= 0)
				{
					HUDBar = HUD_PrimaryBar[fullBarNum];
					MCanvas.Box(HUD_Color1, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);

					if (CurrentWeapon.IsReloading() && CurrentWeapon.GetReloadingFraction() > 0.72f)
					{
						// In the last 28% of the reload a white copy fades out: at fraction 0.72
						// alpha is 255, at 0.86 it is 127, at 1.0 it reaches 0.
						outlineOpacity = (int)(255 - (CurrentWeapon.GetReloadingFraction() - 0.72f) * 255f / 0.28f);

						MCanvas.Box(MHelpers.ColorFromRGBA(250, 250, 250, outlineOpacity), HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
					}

					HUDBar = HUD_PrimaryBarOutline[fullBarNum];
					MCanvas.Box(GameFonts.OutlineColor, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
				}
			}

			// Seconds since the last shot; the corona behind the ammo count flashes from alpha 180
			// down to 0 over 0.1 seconds, so 0.05 seconds after a shot it is 90.
			fireFraction = MHelpers.Seconds - CurrentWeapon.GetLastFireTime();
			if (fireFraction < 0.1f)
			{
				brightness = (int)(180f - 1800f * fireFraction);
				MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, brightness), HUD_StartX+10, HUD_StartY + 66, 60, 60, HUD_Corona, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_ONE);
				textColor = MHelpers.FullBrightColor;
			}
			else if (CurrentWeapon.IsReloading() && CurrentWeapon.GetReloadingFraction() > 0.72f)
			{
				brightness = (int)(255 - (CurrentWeapon.GetReloadingFraction() - 0.72f) * 255f / 0.28f);

				MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, brightness), HUD_StartX + 10, HUD_StartY + 66, 60, 60, HUD_Corona, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_ONE);

				textColor = MHelpers.FullBrightColor;
			}
			else
			{
				textColor = HUD_SecColor;
			}
			// Weapon Ammo Display
			MCanvas.TextCenteredf(GameFonts.HUDFont2, textColor, HUD_StartX + 44, HUD_StartY + 97, CurrentWeapon.GetAmmo().ToString() + " ");

			// Weapon Secondary Ammo Bar
			fullBarNum = (int)(CurrentWeapon.GetAltAmmoPercent() * HUD_SecondaryBar.Length) - 1;
			// The alternate ammo meter has 20 levels, mapped like the primary one, with no
			// outline.
			if (fullBarNum >= 0)
			{
				HUDBar = HUD_SecondaryBar[fullBarNum];
				MCanvas.Box(HUD_Color3, HUD_StartX, HUD_StartY, 210, 143, HUDBar, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
			}
		}

		// Weapon Grenade Ammo Display
		int numGrenades = GetNumGrenades();
		// Counts below 10 are shifted right by 10 pixels so single digits line up with the right
		// digit of two-digit counts: 102 instead of 92 for grenades and 170 instead of 160 for
		// mines.
		int xOffset = 10 + 82;
		if (numGrenades < 10)
		{
			xOffset += 10;
		}
		MCanvas.Textf(GameFonts.HUDFont2, HUD_SecColor, HUD_StartX + xOffset, HUD_StartY + 115, numGrenades.ToString() + " ");

		numGrenades = GetNumProxMines();
		xOffset = 10 + 150;
		if (numGrenades < 10)
		{
			xOffset += 10;
		}
		MCanvas.Textf(GameFonts.HUDFont2, HUD_SecColor, HUD_StartX + xOffset, HUD_StartY + 115, numGrenades.ToString() + " ");

		if (CurrentWeapon != null && CurrentWeapon.IconTexture != null)
		{
			MCanvas.Box(GameFonts.OutlineColor, HUD_StartX, HUD_StartY, 210, 143, CurrentWeapon.IconTexture, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
				
		}

		RenderRunningFastStaminaMeter();

		// Use linear mip filtering while rendering the event announcements
		MRenderWrap.SetSS(0, SamplerStateType.MIPFILTER, SSFilterType.LINEAR);
		// Event textures are drawn with linear mip filtering, then mip filtering goes back to NONE
		// for the rest of the HUD.
		RenderEvents();
		MRenderWrap.SetSS(0, SamplerStateType.MIPFILTER, SSFilterType.NONE);

		// If we're in a vehicle, give control to that vehicle.
		if (IsInVehicle())
		{
			InVehicle.RenderHUD(this);
		}

		if (GameState.Instance.IsCTFGame())
		{
			// In CTF the flag HUD is drawn for the local avatar, cast to Player.
			CTF_Flag.DrawHUD((Player)GameCore.Game.LocalAvatar);
		}

		// Restore sampler states to their original settings

		MRenderWrap.SetSS(0, SamplerStateType.MIPFILTER, PrevMipFilter);
		MRenderWrap.SetSS(0, SamplerStateType.MAGFILTER, PrevMagFilter);
		MRenderWrap.SetSS(0, SamplerStateType.MINFILTER, PrevMinFilter);
		MRenderWrap.SetSS(0, SamplerStateType.ADDRESSU, PrevAddressU);
		MRenderWrap.SetSS(0, SamplerStateType.ADDRESSV, PrevAddressV);

		// The damage arrow is drawn after the sampler states are restored.
		DrawDamageIndicator();

		MVector s = GetEyePos();
		// Mouse-over range is 60 units, or 200 while zoomed (weapon fov below 90).
		float range = 60;
		if (HasCurrentWeapon() && CurrentWeapon.GetFov() < 90)
		{
			range = 200;
		}

		// Reset every frame, so it stays −1 unless the ray below hits a networked actor.
		MouseOverNetworkActorID = -1;
		bool didntDrawObituaryNote = true;

		if (!IsDead())
		{
			MVector startPoint;
			MVector hitDir;
			if (IsInVehicle())
			{
				InVehicle.GetShootDirLoc(this, out startPoint, out hitDir);
			}
			else
			{
				startPoint = s;
				hitDir = Rotation.GetDir();
			}

			// In a vehicle the ray starts from the vehicle's shooting position and direction; on
			// foot it starts at the eye and follows the view.
			if (MyWorld.CollisionCheckRay(GetOwnerToIgnore(), startPoint, startPoint + hitDir * range, MCollisionInfo.CHECKTYPE_ONLY_NETWORKED, MouseOverCollisionCheck))
			{
				// Destroyable actors draw their own info; any other networked actor shows its
				// ToString text.
				if (MouseOverCollisionCheck.touched != null && MouseOverCollisionCheck.touched is MNetworkActor)
				{
					if (MouseOverCollisionCheck.touched is Destroyable)
					{
						MouseOverCollisionCheck.touched.DrawMouseOverInfo(this);
					}
					else
					{
						GameCore.DrawMouseOverText(MHelpers.ColorFromRGBA(245, 245, 245, 190), MouseOverCollisionCheck.touched.ToString());
					}
					didntDrawObituaryNote = false;
					MouseOverNetworkActorID = ((MNetworkActor)MouseOverCollisionCheck.touched).objectID;
				}
			}
		}

		// Tells GameCore whether any mouse-over text was drawn this frame.
		GameCore.DidntDrawMouseOverText = didntDrawObituaryNote;

		if (IsControllable())
		{
			if (IsDead())
			{
				if (this.ReadyForRespawn())
				{
					// The respawn prompt matches CheckControlPresses, which sends the fire state
					// once ReadyForRespawn allows it.
					MCanvas.TextCenteredf(GameFonts.HUDFont5, MHelpers.ColorFromRGBA(150, 174, 190, 255), 512, 700, "Press [FIRE] To Respawn");
				}
				GameState.Instance.DrawTeamScores(this);
			}
			else
			{
				if (Input.ControlDown(GameInput.KEY_SHOW_SCORES))
				{
					GameState.Instance.DrawTeamScores(this);
				}
			}
		}

		// Render player's screen color flash
		screenColorFlash.RenderFlash();
	}
	
	/// <summary>
	/// Draws the stamina meter next to the HUD base, tinting it while a force is slowing the fast
	/// run or while running fast, and sizing it from m_fRunningFastEnergy.
	/// </summary>
	private void RenderRunningFastStaminaMeter()
	{
		uint HUD_Color1 = GameFonts.HUD_Color1;

		MVector RunMeterRegularColor = new MVector(0.37f, 0.37f, 0.37f);
		MVector RunMeterResistedMaxColor = new MVector(1f, 1f, 1f);
		MVector RunMeterRunningColor = new MVector(BoxWidth, 0.5f, 1f);

		// Update the HUD force oscillating fraction
		UpdateHudForceOscillatingFraction();

		// With a force affecting the fast run, the color follows the triangle wave from
		// UpdateHudForceOscillatingFraction, mapped from −1..1 to 0..1 for the blend.
		if (m_fForceAffectingRunningFastTime > 0f)
		{
			float f = (m_fHudForceOscillatingFraction + 1f) / 2f;
			MVector color = MHelpers.Lerp(RunMeterRegularColor, RunMeterRunningColor, f);
			HUD_Color1 = MHelpers.ColorFromVector(color);
		}
		else if (m_bIsRunningFast)
		{
			// While running fast, the tint pulses between grey and white with sin(6t), about once
			// per second.
			float f = (((float)Math.Sin(6f * MHelpers.Seconds)) + 1f) / 2f;
			MVector color = MHelpers.Lerp(RunMeterRegularColor, RunMeterResistedMaxColor, f);
			HUD_Color1 = MHelpers.ColorFromVector(color);
		}

		// Energy on a 0 to 100 scale maps to ten levels: 55 gives (int)5.5 = 5 and draws texture
		// 4; 100 draws the last one; below 10 only the frame is drawn.
		int nEnergyBarNum = (int)((m_fRunningFastEnergy / 100f) * 10f);
		if( nEnergyBarNum > 0 )
		{
			MCanvas.Box(MHelpers.ColorSetAlpha(HUD_Color1, 100), HUD_StartX + 200, HUD_StartY + 132, 116, 12, HUD_RunBar[nEnergyBarNum - 1], MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
			MCanvas.Box(GameFonts.OutlineColor, HUD_StartX + 200, HUD_StartY + 132, 116, 12, HUD_RunBarOutline[nEnergyBarNum - 1], MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
		}
		MCanvas.Box(GameFonts.OutlineColor, HUD_StartX + 55, HUD_StartY + 113, 272, 36, HUD_RunFrame, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_INVSRCALPHA);
	}

	/// <summary>
	/// Advances a triangle wave between −1 and 1 at 8 units per second, reflecting at each end, so
	/// a full cycle takes 0.5 seconds; it only moves while m_fForceAffectingRunningFastTime is
	/// positive.
	/// </summary>
	private void UpdateHudForceOscillatingFraction()
	{
		if (m_fForceAffectingRunningFastTime > 0f)
		{
			float HUD_FORCE_RUNNING_OSCILLATION_FREQUENCY = 8f;

			if (m_bHudForceOscillatingPositiveDirection)
			{
				m_fHudForceOscillatingFraction += HUD_FORCE_RUNNING_OSCILLATION_FREQUENCY * MHelpers.DeltaTime;
				if (m_fHudForceOscillatingFraction > 1f)
				{
					// The overshoot is mirrored back: a value of 1.1 becomes 0.9 and the direction
					// flips.
					m_fHudForceOscillatingFraction = 1f - (m_fHudForceOscillatingFraction - 1f);
					m_bHudForceOscillatingPositiveDirection = false;
				}
			}
			else
			{
				m_fHudForceOscillatingFraction -= HUD_FORCE_RUNNING_OSCILLATION_FREQUENCY * MHelpers.DeltaTime;
				if (m_fHudForceOscillatingFraction < -1f)
				{
					m_fHudForceOscillatingFraction = -1f - (m_fHudForceOscillatingFraction + 1f);
					m_bHudForceOscillatingPositiveDirection = true;
				}
			}
		}
	}

	/// <summary>
	/// One event banner shown at the screen center: it waits StartTime seconds after creation, then
	/// grows and fades over its lifetime; RenderEvents drives it each HUD frame.
	/// </summary>
	public class HUDAnnouncement
	{
		PlayerBase.AnnounceType type;
		float LifeTime;
		float MaxLifeTime;
		float MaxSize;
		float StartTime;
		float CurrentTime;
		bool bEnabled;
	
		/// <summary>
		/// StartTime is a delay counted from now (CurrentTime), not a clock time; a delay of 0
		/// shows the banner right away.
		/// </summary>
		public HUDAnnouncement(PlayerBase.AnnounceType announce, float start_time, float life_time, float max_size)
		{
			type = announce;
			MaxLifeTime = life_time;
			LifeTime = MaxLifeTime;
			MaxSize = max_size;
			StartTime = start_time;
			CurrentTime = MHelpers.Seconds;
			if (StartTime == 0f)
			{
				bEnabled = true;
			}
		}
	
		/// <summary>
		/// Advances the banner's timing; RenderEvents calls this once per HUD frame before checking
		/// IsFinished.
		/// </summary>
		public void Update()
		{
			// After specified start delay elapsed, enable the announcement.
			if (!bEnabled)
			{
				// The delay runs against Seconds, while the lifetime below counts down with
				// UnscaledDeltaTime.
				if (LifeTime > 0f && MHelpers.Seconds - CurrentTime > StartTime)
				{
					bEnabled = true;
				}
			}
			else
			{
				// Once LifeTime reaches zero the banner is disabled, and IsFinished lets
				// RenderEvents remove it.
				LifeTime -= MHelpers.UnscaledDeltaTime;
				if (LifeTime <= 0f)
				{
					LifeTime = 0f;
					bEnabled = false;
				}
			}
		}
	
		public void Render()
		{		
			// Size grows linearly with elapsed time: with MaxSize 2, after 0.5 seconds the box is
			// 175 × 1.5 = 262 wide and 31 high.
			int sx = (int)(175f * (1f + ((MaxSize-1)* (MaxLifeTime - LifeTime))));
			int sy = (int)(21f * (1f + ((MaxSize-1)* (MaxLifeTime - LifeTime))));
			// The glow fades in over the first quarter of the lifetime and back out over the
			// second quarter; with a 2 second lifetime it is at 127 after 0.25 seconds, peaks at
			// 0.5, and is back at 127 at 0.75.
			if (MaxLifeTime - LifeTime < MaxLifeTime / 4)
			{
				MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int) (255 * ((MaxLifeTime - LifeTime) / (MaxLifeTime / 4)))), 512 - (sx/2), 300 - (sy/2), sx, sy, HUD_EventsGlow[(int)type]);
			}
			else if (MaxLifeTime - LifeTime < MaxLifeTime / 2)
			{
				MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int) (255 * (1f - ( (MaxLifeTime - (LifeTime + MaxLifeTime / 4) ) / (MaxLifeTime / 4)))) ), 512 - (sx/2), 300 - (sy/2), sx, sy, HUD_EventsGlow[(int)type]);
			}
			// The main texture's alpha is 255 times the remaining seconds, so it fades out over
			// the final second.
			MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int) (255 * (LifeTime))), 512 - (sx / 2), 300 - (sy / 2), sx , sy, HUD_Events[(int)type]);
		}
	
		public bool IsFinished()
		{
			return LifeTime <= 0f;
		}
	
		public bool IsEnabled()
		{
			return bEnabled;
		}
	};

	/// <summary>
	/// Updates every banner, removes finished ones, and renders enabled ones; the index is stepped
	/// back after RemoveAt so the next banner is not skipped.
	/// </summary>
	private void RenderEvents()
	{
		for (int i = 0; i < m_Announcements.Count; i++)
		{
			m_Announcements[i].Update();
	
			if (m_Announcements[i].IsFinished())
			{
				m_Announcements.RemoveAt(i);
				i--;
			}
			else if (m_Announcements[i].IsEnabled())
			{
				m_Announcements[i].Render();
			}
		}
	}
	
	// Wrapper function for this musty code. Don't touch this, there be dragons!
	///////////////
	public struct ScreenColorFlash
	{
		/// <summary>
		/// Full-screen colour flash with optional blur. It is held in the static screenColorFlash
		/// field, so every Player shares one flash and calls change that field in place; a new
		/// flash replaces the one in progress.
		/// </summary>
		private bool FlashActive;
		private bool FlashIsAdditive;
		private int FlashColorRed;
		private int FlashColorGreen;
		private int FlashColorBlue;
		private int FlashColorAlpha;
		private float FlashDuration;
		private float FlashStartTime;
		private float BlurAmount;
		private MPostProcessEffect ppEffectHitBlur;

		/// <summary>
		/// The argument is unused; it only exists because a struct constructor needs a parameter.
		/// </summary>
		public ScreenColorFlash(Boolean init)
		{
			FlashActive = false;
			FlashIsAdditive = false;
			FlashColorRed = 0;
			FlashColorGreen = 0;
			FlashColorBlue = 0;
			FlashColorAlpha = 0;
			FlashDuration = 0f;
			FlashStartTime = 0f;
			BlurAmount = 0f;
			ppEffectHitBlur = null;
		}

		/// <summary>
		/// Creates the blur effect once, and never on a dedicated server; RenderFlash uses it
		/// whenever BlurAmount is positive.
		/// </summary>
		public void InitFX()
		{
			if (ppEffectHitBlur == null && !MHelpers.IsDedicated())
			{
				ppEffectHitBlur = new MPostProcessEffect("PostProcess.fx", "Blur");
			}
		}
	
		/// <summary>
		/// Called once per HUD frame; the flash fades linearly and switches itself off once its
		/// time is up.
		/// </summary>
		public void RenderFlash()
		{
			if (FlashActive)
			{
				// Remaining fraction: for the damage flash (alpha 95, blur 7.5, 0.38 seconds), at
				// 0.19 seconds this is 0.5, so alpha 47 and blur 3.75.
				float duration = 1f - (MHelpers.Seconds - FlashStartTime) / FlashDuration;
				if (duration > 0f)
				{
					MBlendMode destMode;
					// Additive flashes brighten the screen, while non-additive ones blend over it
					// by alpha.
					if (FlashIsAdditive)
					{
						destMode = MBlendMode.BLEND_ONE;
					}
					else
					{
						destMode = MBlendMode.BLEND_INVSRCALPHA;
					}
					// The box extends a few pixels past the 1024 by 768 canvas so the edges are
					// covered.
					MCanvas.Box(MHelpers.ColorFromRGBA(FlashColorRed, FlashColorGreen, FlashColorBlue, (int)(duration * FlashColorAlpha)), -2, -2, 1024 + 6, 768 + 7, MBlendMode.BLEND_SRCALPHA, destMode);

					if (BlurAmount > 0f)
					{
						ppEffectHitBlur.SetFloatVar("BlurAmount", BlurAmount * duration);
						ppEffectHitBlur.ActivateOneFrame();
					}
				}
				else
				{
					FlashActive = false;
				}
			}
		}

		/// <summary>
		/// Starts a new flash from now, replacing any flash in progress; RenderFlash draws it.
		/// </summary>
		public void FlashScreenColor(int colorRed, int colorGreen, int colorBlue, int colorAlpha, float blurAmount, float flashDuration, Boolean isAdditive)
		{
			FlashActive = false;
			FlashIsAdditive = isAdditive;
			FlashColorRed = colorRed;
			FlashColorGreen = colorGreen;
			FlashColorBlue = colorBlue;
			FlashColorAlpha = colorAlpha;
			FlashDuration = flashDuration;
			FlashStartTime = MHelpers.Seconds;
			BlurAmount = blurAmount;
			FlashActive = true;
		}
	}
	///////////////
	public static ScreenColorFlash screenColorFlash = new ScreenColorFlash(true);

	/// <summary>
	/// For the local player, switches to third person, eases the camera to the body over 0.5
	/// seconds, flashes red for 2 seconds if damage flashes are on, and stops recoil. A second call
	/// on an already dead player does nothing.
	/// </summary>
	protected override void Die()
	{
		if (IsDead())
		{
			return;
		}

		if (IsLocalPlayer)
		{
			isInFPV = false;

			MCameraHandler.moveToView(0.5f, Location, Rotation, 0f, 90f);
			if (GamePrefs.Instance.DamageFlash)
			{
				screenColorFlash.FlashScreenColor(235, 0, 0, 255, 12.0f, 2.0f, true);
			}

			StopRecoil();
		}

		base.Die();
	}

	/// <summary>
	/// Returns early unless dead. After the base respawn, the local player gets the saved
	/// first-person preference back and a one second white flash.
	/// </summary>
	protected override void Respawn()
	{
		if (!IsDead())
		{
			return;
		}

		base.Respawn();

		// Call back stoppy
		if (IsLocalPlayer)
		{
			isInFPV = GamePrefs.Instance.footFirstPerson;
			if (GamePrefs.Instance.DamageFlash)
			{
				screenColorFlash.FlashScreenColor(255, 255, 255, 255, 10.0f, 1f, true);
			}
		}
	}
	/// <summary>
	/// A 0.7 second white flash marks the pickup for the local player.
	/// </summary>
	public override void PickedUpInfinitePsi()
	{
		base.PickedUpInfinitePsi();

		if (IsLocalPlayer)
		{
			screenColorFlash.FlashScreenColor(255, 255, 255, 200, 10.0f, 0.7f, true);
		}
	}
	/// <summary>
	/// Builds the camera matrix: in first person or zoomed it is the view rotation at the eye plus
	/// the rotated bob. Otherwise it is an over-the-shoulder camera pulled in from walls, and while
	/// dead an overhead view of the body.
	/// </summary>
	protected override MMatrix GetCameraTransform()
	{
		MMatrix mat = new MMatrix();
		if (!IsDead())
		{
			if (isInFPV || (HasCurrentWeapon() && CurrentWeapon.GetFov() != 90))
			{
				Rotation.Copy(mat);
				//Copy to keep from modifying it in the following line.
				mat.m3 = GetCameraEyePos() + Rotation * ViewBob;
			}
			else
			{
				MVector eye = GetCameraEyePos();
				MVector dir = Rotation.GetDir();
				// Pitch is the angle from straight down minus half pi: looking down gives −π/2,
				// level gives 0, up gives +π/2. It is capped at 1.292 radians (about 74°) so the
				// camera cannot swing over the top.
				float pitch = dir.RadAngle(MHelpers.VectorDown) - MHelpers.HALF_PI;
				if (pitch > 1.292f)
				{
					pitch = 1.292f;
				}
				// Yaw is rebuilt in degrees from the view direction, so the camera direction
				// matches the view's yaw with the capped pitch.
				float yaw = MHelpers.Rad2Deg((float)Math.Atan2(dir.z, -dir.x)) - 90f;
				MMatrix mtx = MMatrix.LookTowards(MVector.MakeDirection(yaw, MHelpers.Rad2Deg(-pitch), 0f));
				// The camera sits 1.5 units behind and 0.1 above the eye, shifted sideways by
				// CrouchShrinkSize along the right vector.
				MVector newhit = eye + new MVector(0, 0.1f, 0) + mtx.GetDir() * -(1.5f) + mtx.GetRight() * CrouchShrinkSize;
	
				MCollisionInfo ray2 = new MCollisionInfo();
				
				// The ray is cast 0.38 units past the camera spot; if it hits solid geometry, the
				// camera is placed 0.38 units in front of the hit, toward the eye, so it does not
				// clip into walls.
				if (MyWorld.CollisionCheckRay(this, eye, newhit - 0.38f * (eye - newhit).Normalized(), MCollisionInfo.CHECKTYPE_ONLY_SOLID, ray2))
				{
					newhit = ray2.point + 0.38f * (eye - newhit).Normalized();
				}
	
				// The camera looks at a point 500 units along the view from the eye, so a shoulder
				// camera still aims where the player is looking.
				mat = MMatrix.LookTowards( (eye + dir * 500 - newhit).Normalized());
				mat.m3 = newhit;
			}
		}
		else
		{
			MVector location;
	
			// When dead, the physics body's position is used if it exists and the player isn't
			// hidden, otherwise the actor location.
			if (this.IsHidden || (GetNxActor() == null))
			{
				location = new MVector(Location);
			}
			else
			{
				location = GetNxActor().Position;
			}
	
			MVector dir = Rotation.GetDir();
			dir.y = 0f;
			// The death camera sits 7 units above the body and up to one unit back along the
			// flattened view direction, looking at the body.
			MVector eye = location + new MVector(0,7,0) - dir;
			mat = MMatrix.LookTowards( (location - eye).Normalized());
			mat.m3 = eye;
		}
	
		return mat;
	}
	/// <summary>
	/// For the local first-person player the eye comes from the camera with the bob removed;
	/// otherwise it is Location plus a standing or crouch-blended offset.
	/// </summary>
	public override MVector GetEyePos()
    {
		if (IsLocalPlayer && IsInFirstPerson())
		{
			return MCameraHandler.GetCameraLocation() - ViewBob;
		}

		if (!IsCrouched && !RecentlyUncrouched())
		{
			// Standing eye height is 0.74 above Location; while crouched or just uncrouched it
			// blends from ViewHeight − 1 toward ViewHeight × CrouchShrinkSize − 1 as
			// GetCrouchFactor rises.
			ViewOffset.Set(0, .74f, 0);
		}
		else
		{
			ViewOffset.Set(0, -1f + ViewHeight * MHelpers.Lerp(1f, CrouchShrinkSize, GetCrouchFactor()), 0);
		}
		return Location + ViewOffset;
    }

	/// <summary>
	/// Adds hurt sounds for a living player, plus a red flash and an upward view kick for the local
	/// player, after the base effects.
	/// </summary>
	protected override void DoDamageFX(int DamageAmount)
	{
		base.DoDamageFX(DamageAmount);

		if (Health > 0)
		{
			// Picks a hurt sound different from the previous one, so the same cry is not played
			// twice in a row.
			int newRand = -1;

			while ((newRand = MHelpers.random.Next(nNumHurtSounds)) == LastHurtSound);

			LastHurtSound = newRand;
			if (IsLocalPlayer)
			{
				// The local player hears the pair version; others hear the shared 3D sound at
				// their location with a 600 unit range.
				this.SndHurtSoundPairs[newRand].PlaySoundPair(IsInFirstPerson(), Location, Velocity, 600.0f, 1f);
			}
			else
			{
				StaticHurtSounds[newRand].Play(Location, Velocity, 600.0f, MSoundFlags.FLAG_NONE, 1f);
			}
		}

		if (IsLocalPlayer)
		{
			if (GamePrefs.Instance.DamageFlash)
			{
				screenColorFlash.FlashScreenColor(200, 0, 0, 95, 7.5f, 0.38f, true);
			}
			// Damage kicks the view with a vertical recoil of ViewBobFrequencyRamp (20), scaled by
			// movement state in AddRecoil.
			AddRecoil(new MVector(0f, ViewBobFrequencyRamp, 0f));
		}
	}

	/// <summary>
	/// Healing has no extra effects here; the sound is handled in Tick.
	/// </summary>
	protected override void DoHealingFX(int HealAmount)
	{
	}

	/// <summary>
	/// Applies damage on the server only. Players in vehicles only take vehicle damage types, and
	/// friendly fire is filtered before the base class applies the hit; the hit point is then sent
	/// on for the damage arrow.
	/// </summary>
	public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
	{
		if (IsDead() || !MyWorld.IsServer || (IsInVehicle() && damageType != DamageType.IN_VEHICLE && damageType != DamageType.IN_VEHICLE_HIT))
		{
			return;
		}

		if (!this.FriendlyFireAcceptable(Attacker))
		{
			return;
		}

		base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);

		// A null impact point skips the indicator.
		if (impactPoint != null)
		{
			ShowDamageIndicator(impactPoint);
		}
	}

	/// <summary>
	/// For the controllable player, recoil is scaled by movement state (×0.65 standing, ×1.31
	/// jumping) and replaces any recoil still running. For a remote player, the server sends the
	/// raw amount reliably to that player's client.
	/// </summary>
	public override void AddRecoil(MVector recoilAmount)
	{
		if (IsControllable())
		{
			Pawn.MovementState movementState = GetMovementState();
			if (movementState == Pawn.MovementState.STANDING)
			{
				recoilAmount *= 0.65f;
			}
			else if (movementState == Pawn.MovementState.JUMPING)
			{
				recoilAmount *= 1.31f;
			}
			curRecoilSpeed = recoilAmount;
		}
		else if (MyWorld.IsServer && MyNetworkClient != null)
		{
			MNetworkActorPackets packets = MyNetworkClient.GetOrCreateNetworkActorPackets(this);
			this.WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_RELIABLE), (byte)74);
			this.WriteVector(packets.GetMessagePacket(MNetworkActor.PACKET_RELIABLE), recoilAmount);
		}
	}

	/// <summary>
	/// Applies recoil to the global mouse angles. The kick speed slows by 48.5 per second until it
	/// stops, and the pitch change is remembered so the view can drift back toward the pitch held
	/// before the kick.
	/// </summary>
	private void UpdateRecoil()
	{
		float recoilSpeed = curRecoilSpeed.Length();
		if (recoilSpeed > 0f)
		{
			// Yaw moves by the x speed; pitch moves up by the y speed while recoilDeltaPitch adds
			// up how far it moved.
			MInput.mouseYaw += curRecoilSpeed.x * MHelpers.DeltaTime;
			recoilDeltaPitch += curRecoilSpeed.y * MHelpers.DeltaTime;
			MInput.mousePitch -= curRecoilSpeed.y * MHelpers.DeltaTime;
			// Pitch is clamped to ±89 degrees, and the clamped amount is fed into
			// recoilDeltaPitch. For example, a pitch of 92 adds 3 and is set back to 89.
			if (MInput.mousePitch > 89f)
			{
				recoilDeltaPitch += MInput.mousePitch - 89f;
				MInput.mousePitch -= MInput.mousePitch - 89f;
			}
			if (MInput.mousePitch < -89f)
			{
				recoilDeltaPitch -= -89f - MInput.mousePitch;
				MInput.mousePitch += -89f - MInput.mousePitch;
			}

			// Slowing is a fixed 48.5 units per second along the kick's direction; when less than
			// one step remains, the speed is zeroed instead of reversing.
			MVector decel = 48.5f * MHelpers.DeltaTime * curRecoilSpeed.Normalized();
			if (recoilSpeed > decel.Length())
			{
				curRecoilSpeed -= decel;
			}
			else
			{
				curRecoilSpeed.Set(0f, 0f, 0f);
			}
		}
		else if (recoilDeltaPitch > 0f)
		{
			// Recovery closes 8 × DeltaTime of the remaining offset each frame, so it slows as it
			// nears the target. If the player has already moved the view back past the old pitch,
			// the remaining offset is dropped.
			if (MInput.mousePitch < lastNonRecoilPitch)
			{
				MInput.mousePitch += recoilDeltaPitch * 8f * MHelpers.DeltaTime;
				recoilDeltaPitch -= recoilDeltaPitch * 8f * MHelpers.DeltaTime;
				if (recoilDeltaPitch <= 0f)
				{
					MInput.mousePitch = lastNonRecoilPitch;
				}
			}
			else
			{
				recoilDeltaPitch = 0f;
			}
		}
		else
		{
			// With no recoil in progress, the current pitch is recorded as the pitch to return to
			// after the next kick.
			lastNonRecoilPitch = MInput.mousePitch;
		}
	}

	/// <summary>
	/// Draws the damage arrow for 1.5 seconds after a hit, fading linearly (alpha 127 at 0.75
	/// seconds) and rotated by the angle between the view and the stored hit offset.
	/// </summary>
	private void DrawDamageIndicator()
	{
		// If a damage indicator is activated... use it
		if (MHelpers.Seconds - LastDamageIndicatorTime < 1.5)
		{
			MCanvas.RotatedBox(MHelpers.ColorFromRGBA(255,255,255,(int)(255f * (1f - (MHelpers.Seconds - LastDamageIndicatorTime) / 1.5f))), 322, 40, 380, 46, Location.CalcAngle(Rotation.GetDir(), Location + LastDamageLocationOffset), ScreenCenterVec, DamageDirArrowTex, MBlendMode.BLEND_SRCALPHA, MBlendMode.BLEND_ONE); //Damage indicator
		}
	}

	/// <summary>
	/// On the server, turns the hit point into an offset from the player and sends it to the
	/// client, which then calls this with the offset. The local player stores the offset and time
	/// for DrawDamageIndicator.
	/// </summary>
	private void ShowDamageIndicator (MVector damageLocation)
	{
		if (damageLocation == null)
		{
			return;
		}
		// The offset from Location is what gets sent, and it is also what a listen server's local
		// player stores below; DrawDamageIndicator adds Location back.
		if(MyWorld.IsServer)
		{
			damageLocation -= Location;
			WriteMessageType((byte)79);
			WriteVector(damageLocation);
		}
		// A remote player on the server stops here after sending.
		if (!IsLocalPlayer)
		{
			return;
		}
		damageLocation.Copy(LastDamageLocationOffset);
		LastDamageIndicatorTime = MHelpers.Seconds;
	}

	protected override void Server_GiveStartingInventory()
	{
		if (!MyWorld.IsServer)
		{
			return;
		}

		// The new player gets an assault rifle, and slot 1 is made active.
		this.PickupItem(new AssaultRifle(MyWorld));
		this.Server_SwitchInventorySlot(1, true);
	}

	/// <summary>
	/// Prefixes the sender's name. The server delivers the text directly; a client sends it as
	/// message 151 with this actor's ID for the server to pass on.
	/// </summary>
	public void SendTeamChat(String text)
	{
		text = PlayerName + ": " + text;
		if (MyWorld.IsServer)
		{
			RecieveTeamChat(text);
		}
		else
		{
			MClient.WriteMessageTypeClientData((byte)151);
			MClient.WriteNetworkActorIDClientData(objectID);
			MClient.WriteStringClientData(text);
		}
	}

	/// <summary>
	/// On the server, sends the text to every player on this team: a local player sees it in the
	/// console, and a remote one gets message 151 over its reliable channel. On a client, the text
	/// is simply shown in the console.
	/// </summary>
	public void RecieveTeamChat(String text)
	{
		if (MyWorld.IsServer)
		{
			foreach (Player player in Players)
			{
				// Team is compared with this player's team, so the sender's teammates (and the
				// sender) receive it.
				if (player.Team == Team)
				{
					if (player.IsLocalPlayer)
					{
						MGUIConsole.AddHistoryLine(3, Team, text, MHelpers.FullBrightColor);
					}
					else if (player.MyNetworkClient != null)
					{
						// The message is written by this actor into the receiving player's
						// packets, so the receiving client handles it in Client_HandleTickMessage
						// under message 151.
						this.WriteMessageType(player.MyNetworkClient.GetOrCreateNetworkActorPackets(player).GetMessagePacket(MNetworkActor.PACKET_RELIABLE), (byte)151);
						this.WriteString(player.MyNetworkClient.GetOrCreateNetworkActorPackets(player).GetMessagePacket(MNetworkActor.PACKET_RELIABLE), text);
					}
				}
			}
		}
		else
		{
			MGUIConsole.AddHistoryLine(3, Team, text, MHelpers.FullBrightColor);
		}
	}
}

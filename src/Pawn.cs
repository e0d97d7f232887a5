/*
 * A networked player character that carries inventory, crouches, runs fast on a draining energy
 * bar, holds psi power, toggles psi abilities, and boards and leaves vehicles. Tick updates the
 * run-fast energy every frame, and on the server it also finishes a weapon switch once the held
 * weapon has holstered. Server-side setters change state and then queue a message id and payload
 * through WriteMessageType and the Write calls. Client_HandleTickMessage reads six of those ids
 * back and passes any other id to the base handler. Most timed rules compare a stored timestamp
 * with MHelpers.Seconds. Uncrouching takes two calls: UnCrouch only sets a flag, and DoUnCrouch
 * does the work.
 */
using System;
using System.Collections;
using ScriptingSystem;


public class Pawn : Destroyable
{
  /// <summary>
  /// Message ids 30 to 55 are sent with WriteMessageType and matched in Client_HandleTickMessage,
  /// so each value must be the same on both ends and distinct within this class.
  /// </summary>
  protected const byte MSGID_PAWN_PLAY_ANIMATION = (byte)30;
  protected const byte MSGID_PAWN_PLAY_ANIMATION_FULLBODY = (byte)31;
  protected const byte MSGID_PAWN_SERVER_SET_LOCATION = (byte)32;
  protected const byte MSGID_PAWN_SERVER_SET_ROTATION = (byte)33;
  protected const byte MSGID_PAWN_SERVER_SET_VELOCITY = (byte)34;
  protected const byte MSGID_PAWN_THROW_GRENADE = (byte)35;
  protected const byte MSGID_PAWN_PSIPOWER = (byte)36;
  protected const byte MSGID_PAWN_NUM_GRENADES = (byte)37;
  protected const byte MSGID_PAWN_CROUCH_ON = (byte)38;
  protected const byte MSGID_PAWN_CROUCH_OFF = (byte)39;
  protected const byte MSGID_PAWN_PSIPULL_ON = (byte)40;
  protected const byte MSGID_PAWN_PSIPULL_OFF = (byte)41;
  protected const byte MSGID_PAWN_PSIPUSH_ON = (byte)42;
  protected const byte MSGID_PAWN_PSIPUSH_OFF = (byte)43;
  protected const byte MSGID_PAWN_THROW_PROXMINE = (byte)44;
  protected const byte MSGID_PAWN_NUM_PROXMINES = (byte)45;
  protected const byte MSGID_PAWN_PSICACHE_ON = (byte)46;
  protected const byte MSGID_PAWN_PSICACHE_OFF = (byte)47;
  protected const byte MSGID_PAWN_PSICACHESTATE = (byte)48;
  protected const byte MSGID_PAWN_INFINITEPSI_ON = (byte)49;
  protected const byte MSGID_PAWN_INFINITEPSI_OFF = (byte)50;
  protected const byte MSGID_PAWN_INFINITEPSI_LEVEL = (byte)51;
  protected const byte MSGID_PAWN_CAN_RUN_FAST = (byte)52;
  protected const byte MSGID_PAWN_RUNNING_FAST = (byte)53;
  protected const byte MSGID_PAWN_RUNNING_FAST_ENERGY = (byte)54;
  protected const byte MSGID_PAWN_FORCE_AFFECTING_RUNNING_FAST = (byte)55;

  public const float BoxWidth = 0.4f;
  public const float BoxHeight = 2.0f;
  /// <summary>
  /// Eye height above the pawn's lowest point. The eye offset from Location is -1 + ViewHeight
  /// times a crouch scale.
  /// </summary>
  public const float ViewHeight = 1.74f;
  /// <summary>
  /// Eye height scale at full crouch. At 0.6 the eye offset becomes -1 + 1.74 * 0.6 = 0.044.
  /// </summary>
  public const float CrouchShrinkSize = 0.6f;
  public const float CrouchTime = 0.3f;
  /// <summary>
  /// Energy drains and refills at 10 per second. A full bar of 100 lasts 10 seconds of running
  /// fast, and an empty bar takes 10 seconds to fill.
  /// </summary>
  public const float MaxRunningFastEnergy = 100.0f;
  private const float RunningFastDepletionRate = 10.0f;
  private const float RunningFastReplenishmentRate = 10.0f;
  /// <summary>
  /// Each opposing force resets the force timer to this many seconds, and TickRunningFast counts it
  /// down to 0.
  /// </summary>
  public const float ForceAffectingRunningFastDuration = 3.0f;
  /// <summary>
  /// The server sends periodic energy updates no more than once per 0.2 seconds. An update sent
  /// when energy runs out is not held back.
  /// </summary>
  private const float RunningFastEnergySyncInterval = 0.2f;
  /// <summary>
  /// After energy runs out, running fast cannot restart until 5 seconds have passed.
  /// TickRunningFast and IsRunningFast both check this.
  /// </summary>
  public const float PsyReadyTime = 5.0f;

  public Weapon CurrentWeapon;
  public bool IsLocalPlayer;


  protected bool isDead;


  /// <summary>
  /// PsiPower is clamped to the range 0 to this value.
  /// </summary>
  public const int MaxPsiPower = 100;
	protected const float InfinitePsiDuration = 60.0f;
	protected const float InfinitePsiSynchInterval = 0.5f;
	public const float InfinitePsiDepletionRate = 1.0f;
	public const int InfinitePsiPlayerDepletionAmount = 2;
	public const int InfinitePsiVehicleDepletionAmount = 4;
  public float m_fLastPsiCacheReleaseTime;

  /// <summary>
  /// The setter passes the backing matrix to value.Copy and does not replace the reference, so the
  /// field keeps the same instance. The getter hands out that shared instance.
  /// </summary>
  public MMatrix VehicleNoPitchRotation
  {
    get { return m_VehicleNoPitchRotation; }
    set { value.Copy(m_VehicleNoPitchRotation); }
  }

  public Pawn( MWorld world ):base( world )
	{
    m_NetworkSynchOrder = 0;
		ShadowType = Shadows.SHADOW_CHARACTER;
	}
  public virtual bool IsInFirstPerson()
	{
		return false;
	}

  /// <summary>
  /// One vector shared by GetCameraEyePos and GetEyePos and overwritten on each call, so no new
  /// offset vector is allocated.
  /// </summary>
  protected MVector ViewOffset = new  MVector();
	public MVector GetCameraEyePos()
	{
    // The standing offset of 0.74 equals -1 + ViewHeight, which is what the crouch formula gives
    // when the lerp yields 1. The eye height therefore moves smoothly into and out of a crouch.
    if (IsCrouched || RecentlyUncrouched())
		  ViewOffset.Set(0, -1.0f + ViewHeight * MHelpers.Lerp(1.0f, CrouchShrinkSize, GetCrouchFactor()), 0);
    else
      ViewOffset.Set(0, 0.74f, 0);
		return Location + ViewOffset;
	}
	/// <summary>
	/// A local player in first person takes the camera position directly. Every other case uses the
	/// same crouch-aware offset as GetCameraEyePos.
	/// </summary>
	public virtual MVector GetEyePos()
	{
		if( IsLocalPlayer && IsInFirstPerson())
		{
			return MCameraHandler.GetCameraLocation();
		}


    if (IsCrouched || RecentlyUncrouched())
		  ViewOffset.Set(0, -1.0f + ViewHeight * MHelpers.Lerp(1.0f, CrouchShrinkSize, GetCrouchFactor()), 0);
    else
      ViewOffset.Set(0, 0.74f, 0);

		return Location +  ViewOffset;
	}
	
	/// <summary>
	/// Builds a new matrix from the shooting rotation and places the eye position in its m3 row.
	/// </summary>
	public virtual MMatrix GetEyeTransform()
	{
		MMatrix Transform = new MMatrix();
		GetShootingRotation().Copy(Transform);
		Transform.m3 = GetEyePos();
		return Transform;
	}


	/// <summary>
	/// Holds InventoryItem objects, which the code casts on access. The drop loops below end only
	/// once Drop takes the item out of this list.
	/// </summary>
	public ArrayList InventoryItems = new ArrayList();
	protected MMatrix m_VehicleNoPitchRotation = new MMatrix();

	/// <summary>
	/// Animation indices start at -1 until they are assigned. They are passed to PlayAnimation and
	/// SetAnimationWeight.
	/// </summary>
	public int AnimIdle = -1;
	public int AnimIdleSniper = -1;
	public int AnimIdlePassengerUpper = -1;
	public int AnimIdlePassengerLower = -1;
	public int AnimIdleGunner = -1;
	public int AnimIdleDriver = -1;
	public int AnimStrafeLeft = -1;
	public int AnimStrafeRight = -1;
	public int AnimRunForward = -1;
	public int AnimRunBackward = -1;
	public int AnimGrabbed = -1;
	public int AnimFall = -1;
	public int AnimRunFastForward = -1;
	public int AnimBigFall = -1;
  public int AnimRunFastForwardShooting = -1;
  
  public int AnimFlyIdle = -1;
  public int AnimFlyForward = -1;
  public int AnimFlyBackward = -1;
  public int AnimFlyLeft = -1;
  public int AnimFlyRight = -1;

  public int AnimFlyIdleUpper = -1;
  public int AnimFlyForwardUpper = -1;
  public int AnimFlyBackwardUpper = -1;
  public int AnimFlyLeftUpper = -1;
  public int AnimFlyRightUpper = -1;

	public int AnimIdleUpper = -1;
	public int AnimIdleSniperUpper = -1;
	public int AnimStrafeLeftUpper = -1;
	public int AnimStrafeRightUpper = -1;
	public int AnimRunForwardUpper = -1;
	public int AnimRunBackwardUpper = -1;
	public int AnimBigFallUpper = -1;


	public int AnimJump = -1;
	public int AnimJumpPsyReady = -1;
	public int AnimShoot = -1;
	public int AnimShootSniper = -1;
	public int[] AnimHurt = new int[3] { -1, -1, -1 };
	public int[] AnimPsyPowerHurt = new int[3] { -1, -1, -1 };
	public int AnimHurtDriver = -1;
	public int AnimHurtTurretGunner = -1;
	public int AnimTurretGunnerFire = -1;
	public int AnimReload = -1;
	public int AnimThrowGrenade = -1;
	public int AnimPistolWhip = -1;
	public int AnimBoardDriver = -1;
	public int AnimUnboardDriver = -1;
	public int AnimBoardPassenger = -1;
	public int AnimUnboardPassenger = -1;
	public int AnimBoardGunner = -1;
	public int AnimUnboardGunner = -1;

  public int AnimSwitchWeapon = -1;

  //Crouching
  public int AnimCrouchIdle = -1;
  public int AnimCrouchLeft = -1;
  public int AnimCrouchRight = -1;
  public int AnimCrouchForward = -1;
  public int AnimCrouchBackward = -1;
  public int AnimCrouchIdleUpper = -1;
  public int AnimCrouchLeftUpper = -1;
  public int AnimCrouchRightUpper = -1;
  public int AnimCrouchForwardUpper = -1;
  public int AnimCrouchBackwardUpper = -1;


  public int AnimR5SecondaryShoot = -1;
  public int AnimR5SecondaryReload = -1;

  public int AnimPsyPowerAttract = -1;
  public int AnimPsyPowerAttractFire = -1;
  public int AnimPsyPowerReady = -1;
  public int AnimPsyPowerReadyFire = -1;
  public int AnimPsyPowerPush = -1;
  public int AnimPsyPowerPushFire = -1;
  public int AnimPsyPowerHyperCharge = -1;
  public int AnimPsyPowerHyperChargeFire = -1;
  public int AnimPsyPowerUp = -1;

  public int AnimAimUp = -1;
  public int AnimAimDown = -1;

  public int AnimBoardDHDriverR = -1;
  public int AnimBoardDHDriverL = -1;
  public int AnimBoardDHGunnerR = -1;
  public int AnimBoardDHGunnerL = -1;
  public int AnimUnBoardDHGunner = -1;
  public int AnimUnboardDHDriver = -1;
  public int AnimThrowProxMine = -1;

  public int AnimFlagIdle = -1;
  public int AnimFlagForward = -1;
  public int AnimFlagBackward = -1;
  public int AnimFlagLeft = -1;
  public int AnimFlagRight = -1;
  public int AnimFlagJump = -1;

  public int AnimFlagCrouchIdle = -1;
  public int AnimFlagCrouchLeft = -1;
  public int AnimFlagCrouchRight = -1;
  public int AnimFlagCrouchForward = -1;
  public int AnimFlagCrouchBackward = -1;

  public int AnimFlagRunForward = -1;
  public int AnimFlagRunFastForward = -1;
  /// <summary>
  /// Unlike the other animation fields, this one stays null until assigned.
  /// </summary>
  public int[] AnimFlagAttack;

  public int CurrentUpperBodyAnim = -1;
	public int CurrentLowerBodyAnim = -1;

	/// <summary>
	/// A pending inventory slot, with -1 meaning none. Server_SwitchInventorySlot sets it while the
	/// current weapon holsters, and Tick retries the switch every frame until holstering ends.
	/// Death clears it.
	/// </summary>
	protected int WeaponSlotToSwitchTo = -1;

	public MModelFrame gunBone = null;
	public MModelFrame leftHandBone = null;

	public float LastSpawnTime = MHelpers.Seconds;
	public int SpawnCount = 1;

  /// <summary>
  /// The boarding and unboarding durations carry a 0.1 second margin added by the Set methods. The
  /// two Can methods compare them with the stored timestamps.
  /// </summary>
  protected float UnBoardVehicleDuration;
  protected float BoardVehicleDuration;
  protected float LastBoardVehicleTime;
  protected float LastUnBoardVehicleTime;
  public float LastServerVelocitySetTime;

  /// <summary>
  /// A non-null value means the pawn is inside this vehicle. IsInVehicle, GetOwnerToIgnore and
  /// DisposeResources all rely on this.
  /// </summary>
  public Vehicle InVehicle;

	protected bool IsSpecatorView;

  public bool IsCrouched;

  public bool IsWalkingForward;

  public bool m_bCanRunFast;
  public bool m_bIsRunningFast;
  /// <summary>
  /// The bar starts full. TickRunningFast and AffectRunningFastStamina keep it between 0 and
  /// MaxRunningFastEnergy.
  /// </summary>
  public float m_fRunningFastEnergy = Pawn.MaxRunningFastEnergy;
  /// <summary>
  /// Seconds left on the force timer. It is never below 0 after a tick, because TickRunningFast
  /// clamps it.
  /// </summary>
  public float m_fForceAffectingRunningFastTime;
  /// <summary>
  /// The last time the server sent an energy update. Setting it to 0 makes the next interval check
  /// pass.
  /// </summary>
  private float RunningFastEnergySyncTime;
  /// <summary>
  /// When energy last ran out. This starts the PsyReadyTime cooldown.
  /// </summary>
  protected float RunningFastLastDepletionTime;

  protected float m_fHudForceOscillatingFraction;
  protected bool m_bHudForceOscillatingPositiveDirection = true;

  /// <summary>
  /// CanUncrouch builds its headroom test box from the uncrouched bounds, offset by Location.
  /// </summary>
  protected MVector UncrouchedBBoxMin;
  protected MVector UncrouchedBBoxMax;
  protected MVector CrouchedBBoxMin;
  protected MVector CrouchedBBoxMax;
  /// <summary>
  /// Scratch objects for CanUncrouch. They are static, so every Pawn reuses the same instances.
  /// </summary>
  private static MBBox UncrouchCollisionBox = new MBBox();
  private static MCollisionInfo UncrouchCollisionInfo = new MCollisionInfo();
  private int m_PsiPower;
	protected bool m_bInfinitePsi;
	protected float m_fInfinitePsiTime;
	protected float m_fInfinitePsiLastSynchTime;
	public float m_fInfinitePsiLastDepletionTime;
	protected float LastIncreasePsiPowerTime;
	protected float LastDecreasePsiPowerTime;
	/// <summary>
	/// LastCrouchTime and LastUnCrouchTime drive GetCrouchFactor and RecentlyUncrouched over the
	/// CrouchTime window.
	/// </summary>
	private float LastCrouchTime;
	private float LastUnCrouchTime;
	/// <summary>
	/// Set on the server by UnCrouch and cleared once DoUnCrouch succeeds.
	/// </summary>
	protected bool m_bShouldUncrouch;

	public float LastPsyAnimTime = -9999.0f;

	/// <summary>
	/// After a stop, a pull toggle is refused until this many seconds have passed.
	/// bUpdateUsingPsiPull marks the refusal. The push and cache fields follow the same pattern.
	/// </summary>
	public float m_fPsiPullReactivationDelay = 0.5f;
	public float m_fPsiPullStopTime;
	public bool bUpdateUsingPsiPull;
	private bool m_UsingPsiPull;
	public float m_fPsiPushReactivationDelay = 0.5f;
	public float m_fPsiPushStopTime;
	public bool bUpdateUsingPsiPush;
	private bool m_UsingPsiPush;
  public float m_fPsiCacheReactivationDelay = 0.5f;


	/// <summary>
	/// GetMovementState picks one of these values in a fixed priority order.
	/// </summary>
	public enum MovementState
	{
    CROUCHING,
		STANDING,
		WALKING,
		RUNNING,
		JUMPING,
		INVEHICLE,
    RUNNING_FAST,
	}




	/// <summary>
	/// ArrayList.IndexOf compares with Equals and returns -1 when the item is absent.
	/// </summary>
	private bool IsCarryingItem(InventoryItem item)
	{
		int index = InventoryItems.IndexOf(item);
		if (index > -1)
			return true;

		return false;
	}

  /// <summary>
  /// Returns false on clients and for items that are not weapons. On the server, it finds the first
  /// carried weapon with the same ammo type, which may be a different weapon class. It moves the
  /// picked-up weapon's primary and alternate ammo into that weapon and sets the picked-up item's
  /// LifeTime to 0. A true result means the ammo was merged.
  /// </summary>
  protected virtual bool CanAddWeaponAmmo(InventoryItem item)
  {
    if (!MyWorld.IsServer)
      return false;

    if (!(item is Weapon))
      return false;

    foreach(InventoryItem invItem in InventoryItems)
    {
      if (invItem is Weapon)
      {
        if (((Weapon)invItem).GetAmmoType() == ((Weapon)item).GetAmmoType())
        {
          ((Weapon)invItem).Server_AddAmmo(((Weapon)item).GetTotalAmmo(), false);
          ((Weapon)invItem).Server_AddAltAmmo(((Weapon)item).GetTotalAltAmmo());
          ((Weapon)item).LifeTime = 0;
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// CurrentWeapon is cleared first so the pawn never keeps a selected weapon that is no longer in
  /// the list.
  /// </summary>
  public void RemoveItem( InventoryItem item )
  {
    if (CurrentWeapon == item)
      CurrentWeapon = null;

    InventoryItems.Remove(item);
  }
  


	/// <summary>
	/// Checks run in order: item permission, death, duplicate, then ammo merge. An ammo merge
	/// returns false even though ammo was added, because the item itself is not picked up.
	/// </summary>
	public virtual bool PickupItem(InventoryItem item)
	{
    if (!item.CanBePickedUp(this))
      return false;

    if (IsDead())
			return false;


		if (IsCarryingItem(item))
			return false;


    if (CanAddWeaponAmmo(item))
      return false;

		item.PickedUp( this, true);

		return true;
	}


	/// <summary>
	/// Every item is dropped before the vehicle link is removed and before base disposal runs.
	/// Outside the game app, each item's LifeTime is set to 0 before it is dropped.
	/// </summary>
	protected override void DisposeResources()
	{
		while (InventoryItems.Count > 0)
		{
      if (!MHelpers.IsGameApp())
        ((InventoryItem)InventoryItems[0]).LifeTime = 0.0f;

			((InventoryItem)InventoryItems[0]).Drop();
		}
		InventoryItems.Clear();
		CurrentWeapon = null;


		if (IsInVehicle())
			InVehicle.RemovePawn(this);


		base.DisposeResources();
	}

  /// <summary>
  /// The loop relies on each Drop removing the item from the list.
  /// </summary>
  public void Server_DropAllInventoryItems()
  {
    while (InventoryItems.Count > 0)
    {
      ((InventoryItem)InventoryItems[0]).Drop();
    }
  }

	/// <summary>
	/// Run-fast energy is updated before the pending weapon switch and before base.Tick. A pending
	/// switch waits for any holster in progress to finish, and Tick then completes it with
	/// ForceWeaponChange set to true.
	/// </summary>
	public override void Tick()
	{
    TickRunningFast();

    if (MyWorld.IsServer)
		{
			// Switch Inventory slot to server-specified one
			if (!IsDead())
			{
        if (WeaponSlotToSwitchTo != -1)
        {
          if (CurrentWeapon == null || !CurrentWeapon.IsHolstering())
            Server_SwitchInventorySlot(WeaponSlotToSwitchTo, true);
        }
			}
			else
			{
				WeaponSlotToSwitchTo = -1;
			}
		}


		base.Tick();
	}

  /// <summary>
  /// While running fast and not crouched, energy drains by 10 times DeltaTime. For example, a
  /// DeltaTime of 0.016 drains 0.16 per frame. At 0 the run stops, the depletion time is recorded,
  /// and the server sends the value at once. In every other case energy refills toward 100. If the
  /// flag is still set while crouched, energy refills instead of draining.
  /// </summary>
  private void TickRunningFast()
  {
    if (IsDead())
      return;

    // Is running fast                        Is crouching
    if ((m_bIsRunningFast  && !IsCrouched))
    {
      m_fRunningFastEnergy -= Pawn.RunningFastDepletionRate * MHelpers.DeltaTime;
      if (m_fRunningFastEnergy <= 0.0f)
      {
        m_fRunningFastEnergy = 0.0f;
        m_bIsRunningFast = false;
        RunningFastLastDepletionTime = MHelpers.Seconds;
        if (MyWorld.IsServer)
        {
          RunningFastEnergySyncTime = MHelpers.Seconds;
          WriteMessageType(Pawn.MSGID_PAWN_RUNNING_FAST_ENERGY);
          WriteFloat(m_fRunningFastEnergy);
        }
      }
      else
      {
        if (MyWorld.IsServer&&
            MHelpers.Seconds - RunningFastEnergySyncTime > Pawn.RunningFastEnergySyncInterval)
        {
          RunningFastEnergySyncTime = MHelpers.Seconds;
          WriteMessageType(Pawn.MSGID_PAWN_RUNNING_FAST_ENERGY);
          WriteFloat(m_fRunningFastEnergy);
        }
      }
    }
    else
    {
      bool bForceUpdate = false;
      if (m_fRunningFastEnergy < Pawn.MaxRunningFastEnergy)
      {
        m_fRunningFastEnergy += Pawn.RunningFastReplenishmentRate * MHelpers.DeltaTime;
        if (m_fRunningFastEnergy > Pawn.MaxRunningFastEnergy)
          m_fRunningFastEnergy = Pawn.MaxRunningFastEnergy;

        bForceUpdate = true;
      }
      // Running fast starts automatically when the pawn walks forward and is allowed to run, has
      // more than 10 energy, is not crouched and has no infinite psi, and the 5 second cooldown
      // has passed.
      if (IsWalkingForward  && m_bCanRunFast  && m_fRunningFastEnergy > Pawn.RunningFastDepletionRate &&
          !IsCrouched &&
          !HasInfinitePsi() &&
          MHelpers.Seconds - RunningFastLastDepletionTime > Pawn.PsyReadyTime)
      {
        // Try to start running fast
        m_bIsRunningFast = true;
        bForceUpdate = true;
        // Resetting the sync time to 0 makes the server's next energy check pass the interval
        // test, so the new state goes out at once.
        RunningFastEnergySyncTime= 0.0f;
        // Running message gets sent on client
        WriteMessageType(Pawn.MSGID_PAWN_RUNNING_FAST);
        WriteBool(m_bIsRunningFast);
      }

      if (MyWorld.IsServer)
      {
        // Energy updates while refilling or on start are throttled to one per
        // RunningFastEnergySyncInterval.
        if (bForceUpdate &&
            MHelpers.Seconds - RunningFastEnergySyncTime > Pawn.RunningFastEnergySyncInterval)
        {
          RunningFastEnergySyncTime = MHelpers.Seconds;
          WriteMessageType(Pawn.MSGID_PAWN_RUNNING_FAST_ENERGY);
          WriteFloat(m_fRunningFastEnergy);
        }
      }
    }

    // The force timer counts down each tick and is clamped at 0.
    if (m_fForceAffectingRunningFastTime > 0.0f)
    {
      m_fForceAffectingRunningFastTime -= MHelpers.DeltaTime;
      if (m_fForceAffectingRunningFastTime <= 0.0f)
        m_fForceAffectingRunningFastTime = 0.0f;
    }
  }

  /// <summary>
  /// Only forces that push against the facing direction count, meaning a negative dot product. The
  /// loss is the dot product times 4. For example, facing (0,0,1) against a force of (0,0,-5) gives
  /// a dot product of -5 and removes 20 energy. Reaching 0 stops the run and starts the cooldown.
  /// </summary>
  public void AffectRunningFastStamina(MVector Force)
  {
    if (!m_bIsRunningFast)
      return;

    MVector Direction = Rotation.GetDir();
    float fDirDotForce = Direction.Dot(Force);
    if (fDirDotForce >= 0.0f)
      return;

    float fStaminaLoss = fDirDotForce * 4.0f;
    m_fRunningFastEnergy += fStaminaLoss;

    if (m_fRunningFastEnergy <= 0.0f)
    {
      m_fRunningFastEnergy = 0.0f;
      m_bIsRunningFast = false;
      RunningFastLastDepletionTime = MHelpers.Seconds;
      if (MyWorld.IsServer)
      {
        RunningFastEnergySyncTime = MHelpers.Seconds;
        WriteMessageType(Pawn.MSGID_PAWN_RUNNING_FAST);
        WriteBool(m_bIsRunningFast);

        WriteMessageType(Pawn.MSGID_PAWN_RUNNING_FAST_ENERGY);
        WriteFloat(m_fRunningFastEnergy);
      }
    }

    // Resetting the timer always happens, but the server sends a message only if at least 0.2
    // seconds have passed since the last reset. For example, with 2.9 seconds left, 3 - 2.9 = 0.1
    // and no message is sent. With 2.7 seconds left, 0.3 has passed and a message goes out. An
    // expired timer at 0 gives 3, so a message is sent.
    bool bForceUpdate = false;
    if (m_fForceAffectingRunningFastTime >= 0.0f)
    {
      if (Pawn.ForceAffectingRunningFastDuration - m_fForceAffectingRunningFastTime  > Pawn.RunningFastEnergySyncInterval)
        bForceUpdate = true;
    }
    else
    {
      bForceUpdate = true;
    }

    m_fForceAffectingRunningFastTime = Pawn.ForceAffectingRunningFastDuration;

    if (MyWorld.IsServer)
    {
      if (bForceUpdate)
      {
        WriteMessageType(Pawn.MSGID_PAWN_FORCE_AFFECTING_RUNNING_FAST);
        WriteFloat(m_fForceAffectingRunningFastTime);
      }
    }
  }

  /// <summary>
  /// Restores the run-fast state to its starting values without sending any network message.
  /// </summary>
  protected void ResetRunningFast()
  {
    m_bCanRunFast = false;
    m_bIsRunningFast = false;
    m_fRunningFastEnergy = Pawn.MaxRunningFastEnergy;
    m_fForceAffectingRunningFastTime = 0.0f;
  }

  public virtual bool IsDead()
	{
		return isDead;
	}

	
	public bool IsInVehicle()
	{
		return InVehicle != null;
	}

  /// <summary>
  /// When the pawn is inside a vehicle, the vehicle is returned in place of the pawn.
  /// </summary>
  public MActor GetOwnerToIgnore()
  {
    if (IsInVehicle())
      return InVehicle;
    else
      return this;   
  }
	
	/// <summary>
	/// Boarding is allowed once more time has passed since the last unboard than the unboard
	/// duration. For example, SetUnBoardVehicleTime(1.0) stores 1.1, so after unboarding at second
	/// 10, boarding becomes possible after second 11.1.
	/// </summary>
	public bool CanBoardVehicle()
	{
		if (MHelpers.Seconds - LastUnBoardVehicleTime > UnBoardVehicleDuration)
			return true;

		return false;
	}

	public bool CanUnBoardVehicle()
	{
		if (MHelpers.Seconds - LastBoardVehicleTime > BoardVehicleDuration)
			return true;

		return false;
	}

	public void SetUnBoardVehicleTime(float duration)
	{
		UnBoardVehicleDuration = duration + 0.1f;
	}

	public void SetBoardVehicleTime(float duration)
	{
		BoardVehicleDuration = duration + 0.1f;
	}

	/// <summary>
	/// Records the boarding time used by CanUnBoardVehicle. This method does not check
	/// CanBoardVehicle itself.
	/// </summary>
	public virtual void BoardVehicle(Vehicle vehicle)
	{
		LastBoardVehicleTime = MHelpers.Seconds;
		InVehicle = vehicle;
	}
	
	/// <summary>
	/// Sets the driver and passenger boarding animation weights to 0 with a 0.5 argument and
	/// unpauses the model. It then clears the vehicle link, shows the pawn, turns off ghost mode
	/// and records the unboard time.
	/// </summary>
	public virtual void UnBoardVehicle(Vehicle vehicle)
	{
    if (MyModel != null)
    {
      MyModel.SetAnimationWeight(AnimBoardDriver, 0.0f, 0.5f);
      MyModel.SetAnimationWeight(AnimBoardPassenger, 0.0f, 0.5f);
      MyModel.Unpause();
    }

		InVehicle = null;
		IsHidden = false;
		GhostObject = false;
		LastUnBoardVehicleTime = MHelpers.Seconds;
	}

	/// <summary>
	/// Empty hooks that subclasses override.
	/// </summary>
	public virtual void AddRecoil(MVector recoilAmount)
	{
	}

	public virtual void PlayAnimation(int AnimationIndex, float transitionTime, float Speed, bool fullBodyAnimation, bool serverSynch, bool forcePlay)
	{
	}
  /// <summary>
  /// Forwards to the full overload with forcePlay set to false.
  /// </summary>
  public virtual void PlayAnimation(int AnimationIndex, float transitionTime, float Speed, bool fullBodyAnimation, bool serverSynch)
  {
    PlayAnimation(AnimationIndex, transitionTime, Speed, fullBodyAnimation, serverSynch, false);
  }


	/// <summary>
	/// Each case must read fields in the same order the sender wrote them. Animation messages read
	/// the index as a char, then the transition time, then the speed, then the serverSynch bool.
	/// </summary>
	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch (message)
		{
			case MSGID_PAWN_PLAY_ANIMATION:
				{
					int AnimationIndex = ReadChar(packetBuffer);
					float transitionTime = ReadFloat(packetBuffer);
					float Speed = ReadFloat(packetBuffer);
					PlayAnimation(AnimationIndex, transitionTime, Speed, false, ReadBool(packetBuffer));
				}
				break;
			case MSGID_PAWN_PLAY_ANIMATION_FULLBODY:
				{
					int AnimationIndex = ReadChar(packetBuffer);
					float transitionTime = ReadFloat(packetBuffer);
					float Speed = ReadFloat(packetBuffer);
					PlayAnimation(AnimationIndex, transitionTime, Speed, true, ReadBool(packetBuffer));
				}
				break;
			case MSGID_PAWN_SERVER_SET_LOCATION:
				{
          Location = ReadVector(packetBuffer);
				}
				break;
			case MSGID_PAWN_SERVER_SET_VELOCITY:
				{
          Velocity = ReadVector(packetBuffer);
				}
				break;
			

			case MSGID_PAWN_THROW_GRENADE:
				{
					ThrowGrenade();
				}
				break;
			case MSGID_PAWN_PSIPOWER:
				{
					// Assigning through the property clamps the value, and on a client it simply
					// stores it. A value of 0 also turns off infinite psi locally.
					PsiPower=ReadInt(packetBuffer);
					if(PsiPower==0)
					{
						m_bInfinitePsi=false;
					}
				}
				break;

		
			default:
				base.Client_HandleTickMessage(message, packetBuffer);
				break;
		}
	}

  /// <summary>
  /// These setters send their values as reliable packets. The rotation setter sends only the
  /// direction vector from Rotation.GetDir, not the full matrix.
  /// </summary>
  public virtual void Server_SetLocation(MVector location)
  {
    Location = location;
    WriteMessageType(MSGID_PAWN_SERVER_SET_LOCATION, MNetworkActor.PACKET_RELIABLE);
    WriteVector(Location, MNetworkActor.PACKET_RELIABLE);
  }

  public virtual void Server_SetRotation(MMatrix rotation)
  {
    Rotation = rotation;
    WriteMessageType(MSGID_PAWN_SERVER_SET_ROTATION, MNetworkActor.PACKET_RELIABLE);
    WriteVector(Rotation.GetDir(), MNetworkActor.PACKET_RELIABLE);
  }

  public virtual void Server_SetVelocity(MVector velocity)
  {
    Velocity = velocity;
    WriteMessageType(MSGID_PAWN_SERVER_SET_VELOCITY, MNetworkActor.PACKET_RELIABLE);
    WriteVector(Velocity, MNetworkActor.PACKET_RELIABLE);
    // Records when the server last forced the velocity.
    LastServerVelocitySetTime = MHelpers.Seconds;
  }

  /// <summary>
  /// Priority order is vehicle, airborne, crouching, running fast, then speed below 0.5 as
  /// standing. A pawn with no weapon, or a weapon whose FOV is 90, is RUNNING, and any other case
  /// is WALKING. For example, a crouched pawn in motion returns CROUCHING.
  /// </summary>
  public virtual MovementState GetMovementState()
	{
		if (IsInVehicle())
			return MovementState.INVEHICLE;
		if (CurrentState != STATE_ONGROUND)
			return MovementState.JUMPING;
    if (IsCrouched)
      return MovementState.CROUCHING;
    if (m_bIsRunningFast)
      return MovementState.RUNNING_FAST;
    if(Velocity.Length() < 0.5)
			return MovementState.STANDING;
    if (CurrentWeapon == null || CurrentWeapon.GetFov() == 90.0f)
      return MovementState.RUNNING;
		return MovementState.WALKING;
	}

	/// <summary>
	/// Returns false whenever the DrawFPVWeapons preference is off. Inside a vehicle, the pawn's
	/// seat must also allow the weapon, and a null seat counts as allowing it.
	/// </summary>
	public virtual bool DisplaysPawnWeapon()
	{
		if (!GamePrefs.Instance.DrawFPVWeapons)
			return false;

		if (IsInVehicle())
		{
			Vehicle.Seat seat = InVehicle.GetSeatOfPawn(this);

			return (seat == null || seat.DisplaysPawnWeapon())
        && (!IsHidden || IsInFirstPerson());
		}

    return !IsHidden || IsInFirstPerson();
	}

  public bool ViewingPlayer()
  {
    return IsSpecatorView;
  }

  public bool IsControllable()
  {
    return IsLocalPlayer && !IsSpecatorView;
  }

	/// <summary>
	/// Returns the first item in the given slot, or null if no item uses that slot.
	/// </summary>
	public InventoryItem GetInventoryInSlot(int InventorySlotIndex)
	{
		foreach (InventoryItem item in InventoryItems)
		{
			if (item.GetInventorySlotIndex() == InventorySlotIndex)
				return item;
		}

		return null;
	}

	/// <summary>
	/// On the server, a pawn holding the flag cannot switch. The method acts on the first item in
	/// the slot and does nothing if the slot is empty. Choosing the weapon already held cancels a
	/// holster in progress. A forced switch, or a switch with nothing held, selects the weapon at
	/// once. Any other switch records the slot and holsters the current weapon once, and Tick
	/// finishes the switch later. Items that are not weapons are selected immediately.
	/// </summary>
	public void Server_SwitchInventorySlot(int InventorySlotIndex, bool ForceWeaponChange)
	{
    if (MyWorld.IsServer && CurrentWeapon is CTF_Flag)
      return;

		foreach (InventoryItem item in InventoryItems)
		{
			if (item.GetInventorySlotIndex() == InventorySlotIndex)
			{
				if (item is Weapon)
				{
					if (CurrentWeapon == item)
					{	
						// If switching back to the item we are currently holding, cancel the delayed switch
						if (CurrentWeapon.IsHolstering())
            {
              CurrentWeapon.StopHolstering();
				      WeaponSlotToSwitchTo = -1;
            }
						
						return;
					}

					if (ForceWeaponChange || CurrentWeapon == null)
					{
						// If switching directly to new weapon, don't delay switch
						item.Select();

						WeaponSlotToSwitchTo = -1;
					}
					else
					{
						// If switching from current weapon and we are not already waiting to switch, set it up.
						WeaponSlotToSwitchTo = InventorySlotIndex;
						if (!CurrentWeapon.IsHolstering())
						{
							CurrentWeapon.Holster();
							if (!IsInVehicle())
								PlayAnimation(AnimSwitchWeapon, 0.2f, 0.94f, false, true, true);
						}
					}
				}
				else
				{
					item.Select();
				}
				break;
			}
		}

	}

	public bool HasCurrentWeapon()
	{
		return CurrentWeapon !=null;
	}


	public virtual void ThrowGrenade()
	{
	}

	public virtual bool RecentlyThrewGrenade()
	{
		return false;
	}
  public virtual void ThrowProxMine()
  {
  }

  public virtual bool RecentlyThrewProxMine()
  {
    return false;
  }
	/// <summary>
	/// The value is clamped to 0 to 100, so 130 is stored as 100 and -5 as 0. An unchanged value
	/// does nothing. The server records the time of the increase or decrease, stores the value,
	/// calls Server_OutOfPsiPower at 0, and then sends the new value. A client only stores it.
	/// </summary>
	public int PsiPower
	{
		get
		{
			return m_PsiPower;
		}

		set
		{
      if (value > Pawn.MaxPsiPower)
        value = Pawn.MaxPsiPower;

      if (value < 0)
				value = 0;

			if (value != m_PsiPower)
			{
        if (MyWorld.IsServer)
				{
					if (value > m_PsiPower)
						LastIncreasePsiPowerTime = MHelpers.Seconds;
					else
						LastDecreasePsiPowerTime = MHelpers.Seconds;

					m_PsiPower = value;
					
					if (m_PsiPower == 0)
						Server_OutOfPsiPower();
					
					WriteMessageType(MSGID_PAWN_PSIPOWER);
					WriteInt(m_PsiPower);
				}
				else
				{
					m_PsiPower = value;
				}
			}
		}
	}

	public	bool HasInfinitePsi()
	{
		return m_bInfinitePsi;
	}

	protected virtual void Server_OutOfPsiPower()
	{
	}

	/// <summary>
	/// The type must match exactly, so subclasses do not count. The method returns -1 when no item
	/// of that type is carried.
	/// </summary>
	public int GetInventorySlot(Type type)
	{
		foreach (InventoryItem item in InventoryItems)
		{
			if (item.GetType() == type)
				return item.GetInventorySlotIndex();
		}

		return -1;
	}
	
	public bool HasInventoryOfType(Type type)
	{
		foreach (InventoryItem item in InventoryItems)
		{
			if (item.GetType() == type)
				return true;
		}

		return false;
	}

	public InventoryItem GetInventoryOfType(Type type)
	{
		foreach (InventoryItem item in InventoryItems)
		{
			if (item.GetType() == type)
				return item;
		}

		return null;
	}

	/// <summary>
	/// Crouching is refused for 0.3 seconds after an uncrouch. The flag is set locally on every
	/// side, and only the server sends the crouch message.
	/// </summary>
	public virtual void Crouch()
	{
    if (IsCrouched || RecentlyUncrouched())
			return;
		
		
		// set crouching on local player
		IsCrouched = true;

    LastCrouchTime = MHelpers.Seconds;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_PAWN_CROUCH_ON);
		}
	}

  /// <summary>
  /// The test box spans the uncrouched bounds with its bottom raised by 1 unit. The pawn and its
  /// weapon are set as ghosts during the check and then set back to false, whatever they were
  /// before. The method returns true when the box collides with nothing.
  /// </summary>
  protected bool CanUncrouch()
  {
    if (!IsCrouched)
      return false;

    UncrouchCollisionBox.Min = Location + UncrouchedBBoxMin;
    UncrouchCollisionBox.Min+= MHelpers.VectorUp * 1.0f;
    UncrouchCollisionBox.Max = Location + UncrouchedBBoxMax;
    GhostObject = true;
    if (CurrentWeapon != null)
      CurrentWeapon.GhostObject = true;

    bool bCollided = MyWorld.CollisionCheckBox(MCheckType.INCLUDE_GHOSTS, 5000u,
                       UncrouchCollisionBox, UncrouchCollisionInfo);

    GhostObject = false;
    if (CurrentWeapon != null)
      CurrentWeapon.GhostObject = false;

    return !bCollided;
  }

  public bool IsCarryingFlag()
  {
    return CurrentWeapon is CTF_Flag;
  }

	/// <summary>
	/// This only records an uncrouch request on the server while crouched. DoUnCrouch acts on it
	/// later, and clients clear the flag.
	/// </summary>
	public virtual void UnCrouch()
	{
		
    if ((MyWorld.IsServer)&&IsCrouched)
    {
      m_bShouldUncrouch = true;
    }
		else
		{
      m_bShouldUncrouch = false;
		}
	}

  /// <summary>
  /// On the server, a failed headroom check leaves m_bShouldUncrouch set so that a later call can
  /// try again. Clients skip the collision test.
  /// </summary>
  protected void DoUnCrouch()
  {
    if (!IsCrouched)
      return;


    if (MyWorld.IsServer && !CanUncrouch())
      return;

    m_bShouldUncrouch = false;
    IsCrouched = false;
    LastUnCrouchTime = MHelpers.Seconds;

    if (MyWorld.IsServer)
    {
      WriteMessageType(MSGID_PAWN_CROUCH_OFF);
    }
  }

  /// <summary>
  /// Returns a crouch amount from 0 to 1. Right after an uncrouch it falls from 1, so 0.15 seconds
  /// after uncrouching gives 1 - 0.15/0.3 = 0.5. After a crouch it rises, so 0.1 seconds in gives
  /// 0.333. After that it stays at 1.
  /// </summary>
  public virtual float GetCrouchFactor()
  {
    if (RecentlyUncrouched())
      return 1.0f - (MHelpers.Seconds-LastUnCrouchTime) / CrouchTime;
    else
    {
      if(MHelpers.Seconds-LastCrouchTime < CrouchTime)
        return (MHelpers.Seconds-LastCrouchTime)/CrouchTime;

      return 1.0f;
    }
  }

  public virtual bool RecentlyUncrouched()
  {
    return MHelpers.Seconds - LastUnCrouchTime < CrouchTime;
  }
	/// <summary>
	/// The request is forced to false under infinite psi or while crouched. Any change is ignored
	/// while a psi cache, pull or push is active. The server sends the new value.
	/// </summary>
	public void CanRunFast(bool bCanRunFast)
	{
    // Prevent use of jets while using psi powers
		if(HasInfinitePsi())
		{
			bCanRunFast=false;
		}

		if(IsCrouched)
		{
			bCanRunFast=false;
		}

		if (m_bCanRunFast != bCanRunFast && !UsingPsiCache && !UsingPsiPull && !UsingPsiPush)
		{
			m_bCanRunFast = bCanRunFast;
			if (MyWorld.IsServer)
			{
        WriteMessageType(MSGID_PAWN_CAN_RUN_FAST);
        WriteBool(m_bCanRunFast);
			}
		}
	}

	/// <summary>
	/// Starting a run is refused while crouched, under infinite psi, or within 5 seconds of energy
	/// running out. Stopping is always allowed.
	/// </summary>
	public void IsRunningFast(bool bIsRunningFast)
	{
    if (m_bIsRunningFast != bIsRunningFast)
    {
      if (bIsRunningFast)
      {
        if (IsCrouched)
          return;
        if (HasInfinitePsi())
          return;

        if (MHelpers.Seconds - RunningFastLastDepletionTime < Pawn.PsyReadyTime)
          return;
      }

      m_bIsRunningFast = bIsRunningFast;
      if (MyWorld.IsServer)
      {
        WriteMessageType(MSGID_PAWN_RUNNING_FAST);
        WriteBool(m_bIsRunningFast);
      }
    }
	}

	/// <summary>
	/// On the server, a toggle within 0.5 seconds of the last accepted stop is undone, and
	/// bUpdateUsingPsiPull is set to true. For example, with a stop at second 10, turning pull on
	/// at second 10.3 leaves it off, while at second 10.6 the change is accepted. A refused stop
	/// keeps the ability on. Only an accepted stop records a new stop time.
	/// </summary>
	public bool UsingPsiPull
	{
    get
		{
			return m_UsingPsiPull;
		}

    set
    {
      if (value != m_UsingPsiPull)
      {
        m_UsingPsiPull = value;
        if (MyWorld.IsServer)
        {
          if (m_UsingPsiPull)
          {
			      if(MHelpers.Seconds - m_fPsiPullStopTime > m_fPsiPullReactivationDelay)
			      {
              WriteMessageType(MSGID_PAWN_PSIPULL_ON);
				      bUpdateUsingPsiPull = false;
			      }
			      else
			      {
				      bUpdateUsingPsiPull = true;
				      m_UsingPsiPull=false;
			      }
          }
          else
          {			  
			      if(MHelpers.Seconds - m_fPsiPullStopTime > m_fPsiPullReactivationDelay)
			      {
				      m_fPsiPullStopTime=MHelpers.Seconds;
              WriteMessageType(MSGID_PAWN_PSIPULL_OFF);
				      bUpdateUsingPsiPull = false;
			      }
			      else
			      {
				      bUpdateUsingPsiPull = true;
				      m_UsingPsiPull=true;
			      }
          }
        }
      }
    }
	}


	/// <summary>
	/// Push uses the same reactivation rule as pull, with its own stop time, delay and update flag.
	/// </summary>
	public	bool UsingPsiPush
	{
		get
		{
			return m_UsingPsiPush;
		}
    set
    {
      if (value != m_UsingPsiPush)
      {
        m_UsingPsiPush = value;
        if (MyWorld.IsServer)
        {
          if (m_UsingPsiPush)
          {
			      if(MHelpers.Seconds - m_fPsiPushStopTime > m_fPsiPushReactivationDelay)
			      {
              WriteMessageType(MSGID_PAWN_PSIPUSH_ON);
				      bUpdateUsingPsiPush = false;
			      }
			     else
			     {
				     bUpdateUsingPsiPush = true;
				     m_UsingPsiPush=false;
			     }
          }
          else
          {			  
			      if(MHelpers.Seconds - m_fPsiPushStopTime > m_fPsiPushReactivationDelay)
			      {
              bUpdateUsingPsiPush = false;
					    m_fPsiPushStopTime=MHelpers.Seconds;
              WriteMessageType(MSGID_PAWN_PSIPUSH_OFF);
			      }
			      else
			      {
				     bUpdateUsingPsiPush = true;
				     m_UsingPsiPush=true;
			      }
          }
        }
      }
    }
	}

  //This is used to determine whether to play the use psi cache sound.
  public PsiCacheState m_PsiCacheState;

  //This is used for the build-up of power in the psi cache.
  public float m_fPsiCacheTime;

	
  //This is used to determine whether to play the psi cache sound.
  public float m_fPsiCacheEnergy;
  
  //This is used to keep track of whether we pulled or pushed so we don't reapply it when we
  //switch from build up to ready.
  public bool m_bPsiCacheAppliedPush;

	public float m_fPsiCacheReleaseTime;

  //Only use these so that server can stop psi cache progressively when needed
	private bool m_UsingPsiCache;
	
	public float m_fPsiCacheStopTime;

	public bool bUpdateUsingPsiCache;



	/// <summary>
	/// Follows the same rule as pull and push. An accepted start sets the state to Start. Any stop,
	/// accepted or refused, sets the state to Release and resets the build-up time to 0, even when
	/// a refusal leaves the cache on.
	/// </summary>
	public bool UsingPsiCache
	{
		get
		{
			return m_UsingPsiCache;
		}
    set
    {
      if (value != m_UsingPsiCache)
      {
        m_UsingPsiCache = value;
        if (MyWorld.IsServer)
        {
          if (m_UsingPsiCache)
          {
            if(MHelpers.Seconds - m_fPsiCacheStopTime > m_fPsiCacheReactivationDelay)
            {
              m_PsiCacheState=Pawn.PsiCacheState.Start;

              WriteMessageType(MSGID_PAWN_PSICACHE_ON);
              bUpdateUsingPsiCache = false;
            }
            else
            {
              bUpdateUsingPsiCache = true;
              m_UsingPsiCache=false;
            }
          }
          else
          {			  
            if(MHelpers.Seconds - m_fPsiCacheStopTime > m_fPsiCacheReactivationDelay)
            {
              m_PsiCacheState=Pawn.PsiCacheState.Release;
              m_fPsiCacheTime=0.0f;
              m_fPsiCacheStopTime=MHelpers.Seconds;
              WriteMessageType(MSGID_PAWN_PSICACHE_OFF);
              bUpdateUsingPsiCache = false;
            }
            else
            {
              m_PsiCacheState=Pawn.PsiCacheState.Release;
              m_fPsiCacheTime=0.0f;
              bUpdateUsingPsiCache = true;
              m_UsingPsiCache=true;
            }
          }
        }
      }
    }
	}

  public bool IsUsingPsiPowers()
	{
		return UsingPsiCache || UsingPsiPull || UsingPsiPush;
	}

  /// <summary>
  /// The default is the body rotation. GetEyeTransform builds its transform from this.
  /// </summary>
  public virtual MMatrix GetShootingRotation()
  {
    return Rotation;
  }

  /// <summary>
  /// The UsingPsiCache setter assigns Start and Release.
  /// </summary>
  public enum PsiCacheState
	{
		None,
		Start,
		BuildUp,
		Ready,
		Release,
	}
  /// <summary>
  /// A static value, so all pawns share the same build-up time.
  /// </summary>
  public static float ms_fPsiCacheEnergyBuildUpTime = 2.0f;
}

/*
 * A networked weapon item that tracks loaded ammo (Ammo), a reserve pool (ClipAmmo), alt ammo,
 * three firing states and the reload, switch and holster timers, and draws a HUD crosshair. On the
 * server, state changes are written as a message ID, often followed by an int. The client handlers
 * switch on the same IDs and read the values back in the same order. A reload is timed: Reload
 * stamps LastReloadTime and sets doingReloading, and Tick notices when that window has passed and
 * moves reserve into Ammo through Server_UseClipAmmo. Timing checks compare MHelpers.Seconds minus
 * a stored stamp against an interval, and some of those intervals are divided by
 * MHelpers.SpeedScale.
 */
using System;

using ScriptingSystem;
using CellFactor;

public class Weapon : InventoryItem
{
	/// <summary>
	/// Passed as the first argument to every MPrecacher call below, so it must be declared before
	/// them: static field initializers run in textual order.
	/// </summary>
	public static string ClassName = "AssaultRifle";
	
	private static bool HasCached = false;
	private static MTexture CrosshairA = MPrecacher.PrecacheTexture(ClassName, "hud_crosshairA.dds");
	/// <summary>
	/// Ordered from _08 down to _01. RenderHUD always draws the last entry as the base crosshair
	/// and picks an overlay entry from the target's health.
	/// </summary>
	private static MTexture[] CrosshairB = new MTexture[]
	{
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_08.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_07.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_06.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_05.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_04.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_03.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_02.dds"),
		MPrecacher.PrecacheTexture(ClassName, "hud_crosshairB_01.dds")
	};

	private static bool initStatics = false;
	private static uint DefaultCrosshairColor = MHelpers.ColorFromRGBA( 200, 200, 200, 160 );

	/// <summary>
	/// The initStatics flag makes the MPrecacher.Precache call happen once per process, however
	/// many weapons are constructed; the returned value is stored back into HasCached.
	/// </summary>
	public static void Precache()
	{
		if (!initStatics)
		{
			initStatics = true;
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}
	}

	public bool IsFiring = false;

	/// <summary>
	/// Both client handlers switch on these values and pass unknown IDs to the base class, so each
	/// value must be unique here and must not clash with IDs used by the base.
	/// </summary>
	protected const byte MSGID_WEAPON_OWNER_SELECT_THIS = 50;
	protected const byte MSGID_WEAPON_AMMO = 51;
	protected const byte MSGID_WEAPON_CLIPAMMO = 52;
	protected const byte MSGID_WEAPON_ALTAMMO = 53;
	protected const byte MSGID_WEAPON_START_FIRING = 54;
	protected const byte MSGID_WEAPON_STOP_FIRING = 55;
	protected const byte MSGID_WEAPON_START_ALTFIRING = 56;
	protected const byte MSGID_WEAPON_STOP_ALTFIRING = 57;
	protected const byte MSGID_WEAPON_FIRE = 58;
	protected const byte MSGID_WEAPON_ALTFIRE = 59;
	protected const byte MSGID_WEAPON_RELOAD = 60;
	protected const byte MSGID_WEAPON_TOGGLE_LIGHT = 62;
	protected const byte MSGID_WEAPON_PISTOL_WHIP = 63;
	protected const byte MSGID_WEAPON_PISTOL_WHIP_HIT = 64;
	protected const byte MSGID_WEAPON_HOLSTER = 67;
	protected const byte MSGID_WEAPON_STOP_HOLSTER = 68;
	protected const byte MSGID_WEAPON_START_THIRDFIRING = 69;
	protected const byte MSGID_WEAPON_STOP_THIRDFIRING = 70;
	protected const byte MSGID_WEAPON_THIRDFIRE = 71;
	protected const byte MSGID_WEAPON_AMMO_BYTE = 72;

	/// <summary>
	/// Ammo is the loaded count checked by HasEnoughAmmoToShoot. ClipAmmo is the reserve that
	/// Server_UseClipAmmo draws from; with these defaults it holds three full refills of 30.
	/// </summary>
	protected int Ammo = 30;
	protected int MaxAmmo = 30;
	protected int UseAmmoAmount = 1;
	protected bool UsesClips = true;
	protected int ClipAmmo = 90;
	protected int MaxClipAmmo = 90;
	protected int AltAmmo = 6;
	protected int MaxAltAmmo = 6;
	protected int UseAltAmmoAmount = 1;
	protected float ShootInterval = 0.1f;
	/// <summary>
	/// These start far in the past so that the cooldown and reload checks (Seconds minus stamp less
	/// than interval) are false from the start.
	/// </summary>
	protected float LastFireTime = -1000f;
	protected int AmmoType = 0;
	protected bool bAutoReloading = true;
	protected float LastReloadTime = -10000.0f;
	protected float TotalReloadTime = 1.5f;

	protected bool IsAltFiring = false;
	protected bool IsThirdFiring = false;
	protected float WeaponSwitchInterval = 0.45f;
	protected float WeaponHolsterInterval = 0.30f;
	protected float LastWeaponSwitchTime;
	protected float LastWeaponHolsterTime;

	protected bool doingReloading = false;
	protected MVector PlayerShootAt = new MVector();

	private float angle;

	public Weapon(MWorld world)
		: base(world)
	{
		Precache();
	}

	public float GetLastFireTime()
	{
		return LastFireTime;
	}
	public virtual bool IsSwitching()
	{
		// Holstering counts as switching, so CanUse, Reload and PlayerCanThrowGrenade are all
		// blocked during either window.
		return IsHolstering() || (MHelpers.Seconds - LastWeaponSwitchTime < WeaponSwitchInterval);
	}
	public virtual bool IsHolstering()
	{
		return (MHelpers.Seconds - LastWeaponHolsterTime < WeaponHolsterInterval);
	}
	public virtual void StopHolstering()
	{
		// A stamp of 0 ends the holster window as soon as Seconds passes WeaponHolsterInterval.
		LastWeaponHolsterTime = 0f;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_STOP_HOLSTER);
		}
	}
	public override bool CanUse()
	{
		// HasOwner is tested first so that Owner is never dereferenced without an owner. The fire
		// cooldown shrinks with SpeedScale: with ShootInterval 0.1 and SpeedScale 2, shots may be
		// 0.05 s apart.
		return HasOwner() && !IsReloading() && (MHelpers.Seconds - LastFireTime > (ShootInterval / MHelpers.SpeedScale))
			&& !Owner.RecentlyThrewGrenade() && !IsSwitching();
	}
	public bool IsCurrentWeapon()
	{
		return (Owner.CurrentWeapon == (InventoryItem)this);
	}
	public override void Tick()
	{
		// Completes a reload. Example: Reload at Seconds 10 with TotalReloadTime 1.5 and
		// SpeedScale 1 keeps IsReloading true until 11.5, and the first Tick after that refills.
		// IsReloading also needs this to be the current weapon, so switching away ends the reload
		// at once, and the current-weapon check below then skips the refill.
		if (!IsReloading())
		{
			if (doingReloading)
			{
				doingReloading = false;
				LastReloadTime = 0.0f;

				if (MyWorld.IsServer && HasOwner() && IsCurrentWeapon())
				{
					Server_UseClipAmmo(MaxAmmo);
				}
			}
			else if (bAutoReloading && MyWorld.IsServer && !HasEnoughAmmoToShoot())
			{
				// Only reloads if we are server!
				Reload();
			}
		}

		base.Tick();
	}
	/// <summary>
	/// Refills Ammo up to MaxAmmo from the reserve, limited by what the reserve holds. Example:
	/// Ammo 12, ClipAmmo 10, MaxAmmo 30 gives ToMax 18, capped to 10, so ClipAmmo becomes 0 and
	/// Ammo 22. If the reserve is empty or Ammo is already full, nothing is sent.
	/// </summary>
	public virtual void Server_UseClipAmmo(int amount)
	{
		if (ClipAmmo == 0)
			return;

		if (Ammo == MaxAmmo)
			return;

		int ToMax = MaxAmmo - Ammo;

		if (ToMax > ClipAmmo)
			ToMax = ClipAmmo;

		ClipAmmo -= ToMax;

		WriteMessageType(MSGID_WEAPON_CLIPAMMO);
		WriteInt(ClipAmmo);
		// Server_AddAmmo with fromClip true adds to Ammo and writes the new count, after the
		// ClipAmmo message above.
		Server_AddAmmo(ToMax, true);
	}
	public override void Drop()
	{
		base.Drop();

		if (MyWorld.IsServer)
		{
			Server_NotUsing();
		}
	}
	public override void Server_NotUsing()
	{
		StopFiring();
	}
	public override void Server_Using()
	{
		if (HasAnyAmmo(false))
		{
			StartFiring();
		}
		else
		{
			PistolWhip();
		}
	}
	public virtual void Server_AltUsing()
	{
		StartAltFiring();
	}
	public virtual void Server_NotAltUsing()
	{
		StopAltFiring();
	}
	public virtual void Server_ThirdUsing()
	{
		StartThirdFiring();
	}
	public virtual void Server_NotThirdUsing()
	{
		StopThirdFiring();
	}
	/// <summary>
	/// Reload transfers (fromClip) and weapons without clips add to Ammo; other amounts, such as
	/// pickups, add to the reserve. Each result is clamped to 0..max, so a negative amount
	/// subtracts without going below 0.
	/// </summary>
	public virtual void Server_AddAmmo(int amount, bool fromClip)
	{
		if (fromClip || !UsesClips)
		{
			Ammo += amount;
			if (Ammo > MaxAmmo)
			{
				Ammo = MaxAmmo;
			}
			if (Ammo < 0)
			{
				Ammo = 0;
			}
			WriteMessageType(MSGID_WEAPON_AMMO);
			WriteInt(Ammo);
		}
		else
		{
			ClipAmmo += amount;
			if (ClipAmmo > MaxClipAmmo)
			{
				ClipAmmo = MaxClipAmmo;
			}
			if (ClipAmmo < 0)
			{
				ClipAmmo = 0;
			}
			WriteMessageType(MSGID_WEAPON_CLIPAMMO);
			WriteInt(ClipAmmo);
		}
	}
	public virtual void Server_AddAltAmmo(int amount)
	{
		AltAmmo += amount;
		if (AltAmmo > MaxAltAmmo)
		{
			AltAmmo = MaxAltAmmo;
		}
		if (AltAmmo < 0)
		{
			AltAmmo = 0;
		}
		WriteMessageType(MSGID_WEAPON_ALTAMMO);
		WriteInt(AltAmmo);
	}
	protected virtual void StartFiring()
	{
		// Repeated calls do nothing, so a client receiving START_FIRING again does not write
		// twice. Only the server refuses to start without ammo; clients follow the server's
		// message.
		if (IsFiring == true)
		{
			return;
		}

		if (MyWorld.IsServer && !HasEnoughAmmoToShoot())
			return;

		IsFiring = true;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_START_FIRING, MNetworkActor.PACKET_RELIABLE );
		}
	}
	protected virtual void StopFiring()
	{
		if (IsFiring == false)
		{
			return;
		}
		
		IsFiring = false;

		// Besides the stop message, the server sends the full Ammo count reliably so that clients
		// match the server once firing ends.
		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_STOP_FIRING, MNetworkActor.PACKET_RELIABLE);
			WriteMessageType(MSGID_WEAPON_AMMO, MNetworkActor.PACKET_RELIABLE);
			WriteInt(Ammo, MNetworkActor.PACKET_RELIABLE);	// whole!
		}
	}
	protected virtual void StartAltFiring()
	{
		if (IsAltFiring == true)
		{
			return;
		}

		IsAltFiring = true;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_START_ALTFIRING, MNetworkActor.PACKET_RELIABLE);
		}
	}
	protected virtual void StopAltFiring()
	{
		if (IsAltFiring == false)
		{
			return;
		}

		IsAltFiring = false;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_STOP_ALTFIRING, MNetworkActor.PACKET_RELIABLE);
			WriteMessageType(MSGID_WEAPON_ALTAMMO, MNetworkActor.PACKET_RELIABLE);
			WriteInt(AltAmmo, MNetworkActor.PACKET_RELIABLE);	// whole!
		}
	}
	protected virtual void StartThirdFiring()
	{
		if (IsThirdFiring == true)
		{
			return;
		}

		IsThirdFiring = true;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_START_THIRDFIRING, MNetworkActor.PACKET_RELIABLE);
		}
	}
	protected virtual void StopThirdFiring()
	{
		if (IsThirdFiring == false)
		{
			return;
		}

		IsThirdFiring = false;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_STOP_THIRDFIRING, MNetworkActor.PACKET_RELIABLE);
		}
	}
	/// <summary>
	/// Fills the spawn packet for a joining client: ammo counts, then any active firing states,
	/// then selection. Client_HandleSpawnMessage reads exactly these IDs. ClipAmmo is written only
	/// when clips are used.
	/// </summary>
	public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
	{
		MNetworkActorPackets packets = base.Server_MakeOnJoinSynchMessages(client);

		WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_AMMO);
		WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Ammo);

		if (UsesClips)
		{
			WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_CLIPAMMO);
			WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), ClipAmmo);
		}

		WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_ALTAMMO);
		WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), AltAmmo);

		if ( IsFiring )
			WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_START_FIRING);
		if ( IsAltFiring )
			WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_START_ALTFIRING);
		if (IsThirdFiring)
			WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_START_THIRDFIRING);

		if (HasOwner() && IsCurrentWeapon())
			WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_WEAPON_OWNER_SELECT_THIS);

		return packets;
	}
	/// <summary>
	/// Each case mirrors a server write. Handlers such as StartFiring and Select run here on the
	/// client, where MyWorld.IsServer is false, so they change local state without writing
	/// messages.
	/// </summary>
	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch (message)
		{
			case MSGID_WEAPON_OWNER_SELECT_THIS:
				Select();
				break;
			case MSGID_WEAPON_AMMO:
				Ammo = ReadInt(packetBuffer);
				break;
			case MSGID_WEAPON_CLIPAMMO:
				ClipAmmo = ReadInt(packetBuffer);
				break;
			case MSGID_WEAPON_START_FIRING:
				StartFiring();
				break;
			case MSGID_WEAPON_STOP_FIRING:
				StopFiring();
				break;
			case MSGID_WEAPON_START_ALTFIRING:
				StartAltFiring();
				break;
			case MSGID_WEAPON_STOP_ALTFIRING:
				StopAltFiring();
				break;
			case MSGID_WEAPON_ALTFIRE:
				AltUse();
				break;
			case MSGID_WEAPON_ALTAMMO:
				AltAmmo = ReadInt(packetBuffer);
				break;
			case MSGID_WEAPON_START_THIRDFIRING:
				StartThirdFiring();
				break;
			case MSGID_WEAPON_STOP_THIRDFIRING:
				StopThirdFiring();
				break;
			case MSGID_WEAPON_THIRDFIRE:
				ThirdUse();
				break;
			case MSGID_WEAPON_RELOAD:
				Reload();
				break;
			case MSGID_WEAPON_TOGGLE_LIGHT:
				ToggleLight();
				break;
			case MSGID_WEAPON_PISTOL_WHIP:
				PistolWhip();
				break;
			case MSGID_WEAPON_PISTOL_WHIP_HIT:
				PistolWhipHit();
				break;
			case MSGID_WEAPON_HOLSTER:
				Holster();
				break;
			case MSGID_WEAPON_STOP_HOLSTER:
				StopHolstering();
				break;
			case MSGID_WEAPON_AMMO_BYTE:
				// The byte form of the ammo update is read with ReadChar instead of ReadInt.
				Ammo = ReadChar(packetBuffer);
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
			case MSGID_WEAPON_OWNER_SELECT_THIS:
				Select();
				break;
			case MSGID_WEAPON_AMMO:
				Ammo = ReadInt(packetBuffer);
				break;
			case MSGID_WEAPON_CLIPAMMO:
				ClipAmmo = ReadInt(packetBuffer);
				break;
			case MSGID_WEAPON_ALTAMMO:
				AltAmmo = ReadInt(packetBuffer);
				break;
			case MSGID_WEAPON_START_FIRING:
				StartFiring();
				break;
			case MSGID_WEAPON_START_ALTFIRING:
				StartAltFiring();
				break;
			case MSGID_WEAPON_START_THIRDFIRING:
				StartThirdFiring();
				break;
			default:
				base.Client_HandleSpawnMessage(message, packetBuffer);
				break;
		}
	}
	public override void UnSelect()
	{
		// Clears only primary firing; the alt and third firing flags are left as they are, and
		// unlike StopFiring no ammo count is sent.
		if (IsFiring)
		{
			IsFiring = false;

			if (MyWorld.IsServer)
			{
				WriteMessageType(MSGID_WEAPON_STOP_FIRING, MNetworkActor.PACKET_RELIABLE);
			}
		}
	}
	public override bool Select()
	{
		// Returns false with no owner or when this weapon is already current. Otherwise the
		// previous weapon is unselected before being replaced, and the switch stamp opens the
		// WeaponSwitchInterval window of 0.45 s.
		if (!HasOwner())
			return false;

		if (IsCurrentWeapon())
			return false;

		if (Owner.HasCurrentWeapon())
		{
			Owner.CurrentWeapon.UnSelect();
		}

		Owner.CurrentWeapon = this;
		LastWeaponSwitchTime = MHelpers.Seconds;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_OWNER_SELECT_THIS, MNetworkActor.PACKET_RELIABLE);
		}

		return true;
	}
	public virtual void RenderHUD()
	{
		// Owner is cast to PlayerBase, and a value of -1 or lower means nothing is under the
		// mouse.
		int MouseOverIDRecentCached = ((PlayerBase)Owner).MouseOverNetworkActorID;
		MNetworkActor MouseOverCached = null;

		// This gets the Object that is being moused over by id
		if (MouseOverIDRecentCached > -1)
		{
			MouseOverCached = MNetworkActor.FindFromID((ushort)MouseOverIDRecentCached);
		}

		// CROSSHAIRS
		if ( Owner.IsInFirstPerson() == true )
		{
			// The base crosshair sits at a fixed screen position in first person and is centred on
			// PlayerShootAt (64x32 box, offset by half) otherwise.
			MCanvas.Box( MHelpers.ColorFromRGBA( 160, 160, 160, 120 ), 480, 368, 64, 32, CrosshairB[CrosshairB.Length-1], MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha );
		}
		else
		{
			MCanvas.Box( MHelpers.ColorFromRGBA( 160, 160, 160, 120 ), (int)PlayerShootAt.x-32, (int)PlayerShootAt.y-16, 64, 32, CrosshairB[ CrosshairB.Length-1 ], MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha );
		}

		// if we're aiming at a destroyable object
		if (MouseOverCached != null && MouseOverCached is Destroyable && ((Destroyable)MouseOverCached).GetMaxHealth() > 0 && MouseOverCached.ToString().Length > 0)
		{
			Destroyable d = ((MNetworkActor)MouseOverCached) as Destroyable;

			uint crosshColor = DefaultCrosshairColor;

			// Enemy target
			if (Owner.IsEnemy(d) == true)
			{
				crosshColor = MHelpers.ColorFromRGBA(200, 60, 60, 160);
			}
			else if (Owner.IsAlly(d) == true) // Ally target
			{
				crosshColor = MHelpers.ColorFromRGBA(60, 200, 60, 160);
			}

			// For a health percent between 0 and 1 this gives 0 to 7: 1.0 gives 8-1=7 (_01), 0.5
			// gives 3 (_05), and 0.1 gives 0-1, which is clamped to 0.
			int CrosshairIndex = (int)(d.GetHealthPercent() * CrosshairB.Length) - 1;

			if (CrosshairIndex < 0)
				CrosshairIndex = 0;

			if (Owner.IsInFirstPerson() == true)
			{
				MCanvas.Box(crosshColor, 480, 368, 64, 32, CrosshairB[CrosshairIndex], MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha);
			}
			else
			{
				MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, 120), (int)PlayerShootAt.x - 32, (int)PlayerShootAt.y - 16, 64, 32, CrosshairB[CrosshairIndex], MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha);
			}
		}
		else
		{
			// The spinning ring turns only when no target is shown, at 60 angle units per second
			// of DeltaTime, so it pauses while a target is aimed at.
			angle += (MHelpers.DeltaTime * 60f);
		}

		if ( Owner.IsInFirstPerson() == true )
		{
			// 480+32-16 centres the 32-pixel ring inside the 64-pixel base box drawn at x 480.
			MCanvas.RotatedBox(DefaultCrosshairColor, 480 + 32 - 16, 368, 32, 32, angle, CrosshairA, MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha);
		}
		else
		{
			MCanvas.RotatedBox(DefaultCrosshairColor, (int)PlayerShootAt.x - 16, (int)PlayerShootAt.y - 16, 32, 32, angle, CrosshairA, MBlendMode.SrcAlpha, MBlendMode.InvSrcAlpha);
		}
	}
	public int GetAmmoType()
	{
		return AmmoType;
	}
	public int GetTotalAmmo()
	{
		// With clips, the total is loaded plus reserve: 30 + 90 = 120 at the defaults.
		if (!UsesClips)
		{
			return Ammo;
		}
		else
		{
			return Ammo + ClipAmmo;
		}
	}
	public int GetTotalAltAmmo()
	{
		return AltAmmo;
	}
	public int GetAmmo()
	{
		return Ammo;
	}
	public float GetClipAmmoPercent()
	{
		if (MaxClipAmmo == 0)
		{
			return 0;
		}
		else
		{
			return ((float)ClipAmmo / (float)MaxClipAmmo);
		}
	}
	public float GetNextClipAmmoPercent()
	{
		// Gives the reserve fraction left after the next refill. Example: Ammo 12, ClipAmmo 90,
		// MaxClipAmmo 90 gives ToMax 18, NextClip 72, so 0.8.
		if (MaxClipAmmo == 0 || ClipAmmo == 0)
		{
			return 0;
		}
		else
		{
			int ToMax = (MaxAmmo - Ammo);

			if (ToMax > ClipAmmo)
				ToMax = ClipAmmo;

			int NextClip = ClipAmmo - ToMax;

			return ((float)NextClip / (float)MaxClipAmmo);
		}
	}
	public float GetAltAmmoPercent()
	{
		if (MaxAltAmmo == 0)
		{
			return 0;
		}
		else
		{
			return ((float)AltAmmo / (float)MaxAltAmmo);
		}
	}
	public bool IsReloading()
	{
		// False whenever the weapon has no owner or is not current, even if the time window is
		// still open.
		return ((MHelpers.Seconds - LastReloadTime) < (TotalReloadTime / MHelpers.SpeedScale) && HasOwner() && IsCurrentWeapon());
	}
	public float GetReloadingFraction()
	{
		if (!HasOwner())
		{
			return 0;
		}
		// Example at SpeedScale 1: 0.75 s after Reload with TotalReloadTime 1.5 gives 0.5.
		float fraction = (MHelpers.Seconds - LastReloadTime) / TotalReloadTime;
		// Don't clamp!
		return fraction;
	}
	public virtual bool HasEnoughAmmoToShoot()
	{
		return (Ammo >= UseAmmoAmount);
	}
	public virtual bool Holster()
	{
		// Returns false while a holster window is already open, so the stamp is not pushed forward
		// again.
		if (IsHolstering())
		{
			return false;
		}

		LastWeaponHolsterTime = MHelpers.Seconds;

		if (MyWorld.IsServer)
		{
			WriteMessageType(MSGID_WEAPON_HOLSTER);
		}

		return true;
	}
	public override void DrawSlotIcon(int CanvasX, int CanvasY)
	{
		// Nothing is drawn without an icon. The current weapon uses the selected colour; any other
		// weapon uses the unselected colour if it has primary ammo, and the no-ammo colour
		// otherwise.
		if (IconTexture != null)
		{
			if (IsCurrentWeapon())
			{
				MCanvas.Box(SelectedIconColor, CanvasX, CanvasY, 50, 50, IconTexture);
			}
			else
			{
				if (HasAnyAmmo(false))
				{
					MCanvas.Box(UnselectedIconColor, CanvasX, CanvasY, 50, 50, IconTexture);
				}
				else
				{
					MCanvas.Box(NoAmmoIconColor, CanvasX, CanvasY, 50, 50, IconTexture);
				}
			}
		}
	}
	public virtual bool Reload()
	{
		// && binds tighter than ||, so on a client the whole test is true: a client reloads
		// whenever the server's RELOAD message arrives. On the server every check must pass, which
		// includes a non-empty reserve and Ammo below MaxAmmo.
		if (HasOwner() && IsCurrentWeapon() && UsesClips && !IsReloading() && 
			(MHelpers.Seconds - LastFireTime > ShootInterval) && !IsSwitching() && 
			(Ammo < MaxAmmo) && (ClipAmmo > 0) || !MyWorld.IsServer)
		{
			// Stop Firing
			StopFiring();

			// Reloading Boolean
			doingReloading = true;

			// Makes The Weapon Reloading
			LastReloadTime = MHelpers.Seconds;

			if (MyWorld.IsServer)
			{
				WriteMessageType(MSGID_WEAPON_RELOAD);
			}

			return true;
		}
		return false;
	}
	public virtual void AltUse()
	{
	}
	public virtual void ThirdUse()
	{
	}
	public virtual float GetFov()
	{
		return 90f;
	}
	public virtual bool HasFullAmmo()
	{
		// With clips, only the reserve is compared, so a partly loaded Ammo still counts as full.
		// Alt ammo is checked only when MaxAltAmmo is positive.
		if (UsesClips)
		{
			if (ClipAmmo < MaxClipAmmo)
			{
				return false;
			}
		}
		else if (Ammo < MaxAmmo)
		{
			return false;
		}

		if (MaxAltAmmo > 0 && AltAmmo < MaxAltAmmo)
		{
			return false;
		}

		return true;
	}
	public virtual void ToggleLight()
	{
	}
	protected virtual void PistolWhip()
	{
	}
	public bool HasAnyAmmo(bool includeAlt)
	{
		bool high_ammo = (Ammo >= UseAmmoAmount);
		if (UsesClips)
		{
			// The reserve must be strictly greater than UseAmmoAmount: with Ammo 0, ClipAmmo 1 and
			// UseAmmoAmount 1, this is false.
			high_ammo = high_ammo || (ClipAmmo > UseAmmoAmount);
		}

		if (!includeAlt)
		{
			return high_ammo;
		}

		// When alt ammo is included, any alt ammo at all is enough, whatever the primary counts
		// are.
		if (AltAmmo > 0)
		{
			return true;
		}

		return high_ammo;
	}
	protected virtual void PistolWhipHit()
	{
	}
	public virtual void Server_ZoomIn()
	{
	}
	public virtual void Server_ZoomOut()
	{
	}
	public int GetDamageMultiplier()
	{
		return 1;
	}
	public virtual bool PlayerCanThrowGrenade()
	{
		// A grenade throw is refused while firing, reloading, switching or holstering.
		if (IsFiring == true || IsReloading() == true || IsSwitching() == true)
			return false;

		return true;
	}
	public virtual void PlayerThrowingGrenade()
	{
	}
	public virtual void PlayerThrowingProxMine()
	{
	}

}

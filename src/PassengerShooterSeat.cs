/*
 * Lets a rider aim and use their own weapon from a vehicle seat. On the aiming client,
 * ProcessInput clamps the mouse angles into curRotX and curRotY and builds turretRotation relative
 * to the vehicle, then sends the angles and key presses to the server.
 * Server_HandleNetworkMouseUpdate and Server_HandleNetworkKeyInput apply them there. Each PostTick
 * poses the passenger from those angles and, on the server, drives the weapon from the held fire
 * inputs. Tick, spawn and join messages all write the same layout: a type byte, the seat index,
 * then yaw and pitch.
 */
using ScriptingSystem;
using CellFactor;

public class PassengerShooterSeat : Vehicle.Seat
{
	/// <summary>
	/// Left at 0, this acts as the lower body-yaw bound and minBodyRotX as the upper one. Yaw
	/// between 0 and 28 turns the whole body; yaw beyond that range is handed to the spine through
	/// GetSpinRotation.
	/// </summary>
	private float maxBodyRotX;

	private float minBodyRotX = 28f;

	/// <summary>
	/// Static, so every instance shares it. It is in vehicle-local space and turned by Rotation in
	/// GetSeatOffset.
	/// </summary>
	private static MVector seatOffset = new MVector(0.52f, 1f, 0f);

	/// <summary>
	/// Used in place of seatOffset only for a local player in first-person view, 0.2 lower.
	/// </summary>
	private MVector FPVCharacterOffset = new MVector(0.52f, 0.8f, 0f);

	public PassengerShooterSeat(Vehicle owner)
		: base(owner)
	{
		// Yaw limits come first, then pitch limits. ProcessInput applies them to the mouse values.
		minRotX = -60f;
		maxRotX = 74f;
		maxRotY = 40f;
		minRotY = -30f;
		MyHitBox = new Vehicle.SeatHitBox(this, Vehicle.Seat.HitBoxSizeDefaultPassenger);
	}

	public override bool AllowFlagBoarding()
	{
		return true;
	}

	public override void GetPassengerAnimations(ref int UpperBodyAnimation, ref int LowerBodyAnimation)
	{
		UpperBodyAnimation = Passenger.AnimIdlePassengerUpper;
		LowerBodyAnimation = Passenger.AnimIdlePassengerLower;
	}

	public override void SetupEntryPoints()
	{
		AddEntryPoint(new Vehicle.SeatEntryPoint(this, new MVector(1.7f, 0f, 0.15f), new MVector(0.7f, 2f, 0.7f)));
	}

	public override bool BoardPawn(Pawn pawn)
	{
		if (base.BoardPawn(pawn))
		{
			// Copy writes the owner's rotation into the target, so the seat and aim start facing
			// the vehicle's forward with both angles zeroed.
			Owner.Rotation.Copy(Rotation);
			Owner.Rotation.Copy(turretRotation);
			curRotX = 0f;
			curRotY = 0f;
			Passenger.PlayAnimation(Passenger.AnimBoardPassenger, 0.15f, 0.75f, true, false);
			// The boarding time runs 1.34 times longer than the boarding animation.
			Passenger.SetBoardVehicleTime(Passenger.MyModel.GetDuration(Passenger.AnimBoardPassenger) * 1.34f);
			if (Passenger is PlayerBase)
			{
				((PlayerBase)Passenger).SetVehicleAnimationTransformTime(1f);
			}
			((CFTruck)Owner).PlayPassengerBoardSound();
			if (Passenger.IsLocalPlayer)
			{
				// Resets the local mouse to the zeroed angles, so the next ProcessInput does not
				// reapply the angles left from before boarding.
				MInput.mouseYaw = curRotX;
				MInput.mousePitch = curRotY;
				MCameraHandler.moveToView(0.65f, Owner.Location, Owner.Rotation);
			}
			return true;
		}
		return false;
	}

	public override bool UnBoardPawn(MVector ExitLocation)
	{
		if (base.UnBoardPawn(ExitLocation))
		{
			((CFTruck)Owner).PlayPassengerUnboardSound();
			return true;
		}
		return false;
	}

	public override void Tick()
	{
		base.Tick();
		// Keeps the seat's position and rotation locked to the vehicle each tick.
		Location = Owner.Location;
		Owner.Rotation.Copy(Rotation);
		if (!Owner.MyWorld.IsServer)
		{
			Client_UpdateInterpolations();
		}
	}

	public override void CheckControlPresses()
	{
		// Fire and alt-fire are sent as a held state on every call. The other keys below are sent
		// only on a fresh press.
		Input.SendControlState(Passenger, GameInput.KEY_FIRE);
		Input.SendControlState(Passenger, GameInput.KEY_ALTFIRE);
		if (Input.ControlJustPressed(GameInput.KEY_ACTIVATE))
		{
			Input.SendControlPress(Passenger, GameInput.KEY_ACTIVATE, true);
		}
		if (Input.ControlJustPressed(GameInput.KEY_SUICIDE))
		{
			Input.SendControlPress(Passenger, GameInput.KEY_SUICIDE, true);
		}
		if (Input.ControlJustPressed(GameInput.KEY_VIEWTOGGLE))
		{
			// The view toggle changes only a local preference, and nothing is sent to the server.
			GamePrefs.Instance.vehicleFirstPerson = !GamePrefs.Instance.vehicleFirstPerson;
			MCameraHandler.moveToView(0.5f, MHelpers.NullVector, MHelpers.IdentityMatrix);
		}
		if (Input.ControlJustPressed(GameInput.KEY_RELOAD))
		{
			Input.SendControlPress(Passenger, GameInput.KEY_RELOAD, true);
		}
		if (Input.ControlJustPressed(GameInput.KEY_THROW_GRENADE))
		{
			Input.SendControlPress(Passenger, GameInput.KEY_THROW_GRENADE, true);
		}
		if (Input.ControlJustPressed(GameInput.KEY_ZOOM_IN))
		{
			Input.SendControlPress(Passenger, GameInput.KEY_ZOOM_IN, true);
		}
		if (Input.ControlJustPressed(GameInput.KEY_ZOOM_OUT))
		{
			Input.SendControlPress(Passenger, GameInput.KEY_ZOOM_OUT, true);
		}
		// Covers five weapon slots, matching the five-slot loop in Server_HandleNetworkKeyInput.
		for (int i = 0; i < 5; i++)
		{
			if (Input.ControlJustPressed(GameInput.KEY_SWITCH_WEAPONS[i]))
			{
				Input.SendControlPress(Passenger, GameInput.KEY_SWITCH_WEAPONS[i], true);
			}
		}
		Input.SendControlState(Passenger, GameInput.KEY_PSI_PULL);
		Input.SendControlState(Passenger, GameInput.KEY_PSI_PUSH);
	}

	private MMatrix buildCurRelativeRotation()
	{
		// Builds the aim direction from yaw and pitch, then multiplies it by the vehicle rotation
		// so the aim turns with the vehicle.
		return MMatrix.LookTowards(MVector.MakeDirection(curRotX, curRotY, 0f)) * Owner.Rotation;
	}

	protected override bool GetUnboardOffset(int index, ref MVector returnPosVec, ref MVector returnRotVec)
	{
		// Index 0 gives the exit 2.75 to one side and index 1 the mirror on the other side, both
		// 1.5 up. Any other index returns false.
		switch (index)
		{
		case 1:
			returnPosVec.Set(-2.75f, 1.5f, 0f);
			returnRotVec.Set(0f, 0f, 1f);
			return true;
		case 0:
			returnPosVec.Set(2.75f, 1.5f, 0f);
			returnRotVec.Set(0f, 0f, 1f);
			return true;
		default:
			return false;
		}
	}

	public override void ProcessInput()
	{
		// The stored mouse values are clamped themselves, so pushing past a limit does not build
		// up. For example, a yaw of 80 becomes 74.
		if (MInput.mouseYaw > maxRotX)
		{
			MInput.mouseYaw = maxRotX;
		}
		if (MInput.mouseYaw < minRotX)
		{
			MInput.mouseYaw = minRotX;
		}
		if (MInput.mousePitch > maxRotY)
		{
			MInput.mousePitch = maxRotY;
		}
		if (MInput.mousePitch < minRotY)
		{
			MInput.mousePitch = minRotY;
		}
		curRotX = MInput.mouseYaw;
		curRotY = MInput.mousePitch;
		turretRotation = buildCurRelativeRotation();
		if (!Owner.MyWorld.IsServer)
		{
			// The server receives these angles in Server_HandleNetworkMouseUpdate.
			MInput.Client_SendMouseUpdate((MActor)null);
		}
		CheckControlPresses();
	}

	private MVector getThirdPersonCameraPos()
	{
		MVector seatOffset = GetSeatOffset();
		// The camera sits 4 units behind along the aim and 2 up. It looks at a point 20 units
		// ahead of the seat.
		return seatOffset + turretRotation.GetDir() * -4f + new MVector(0f, 2f, 0f);
	}

	private MVector getThirdPersonCameraLookAtPos()
	{
		MVector seatOffset = GetSeatOffset();
		return seatOffset + turretRotation.GetDir() * 20f;
	}

	public override void UpdateCamera()
	{
		Location = Owner.Location;
		Rotation = Owner.Rotation;
		turretRotation = buildCurRelativeRotation();
		float fov = 90f;
		if (Passenger.HasCurrentWeapon())
		{
			fov = Passenger.CurrentWeapon.GetFov();
		}
		// Any weapon FOV other than 90, such as while zoomed, forces the eye-level view even when
		// third person is chosen.
		if (GamePrefs.Instance.vehicleFirstPerson || fov != 90f)
		{
			MCameraHandler.UpdateDestView(Passenger.GetCameraEyePos(), turretRotation, 0f, fov);
			return;
		}
		MVector cameraPos = getThirdPersonCameraPos();
		MMatrix destRotation = MMatrix.LookAt(cameraPos, getThirdPersonCameraLookAtPos(), turretRotation.GetUp()).Inverse();
		MCameraHandler.UpdateDestView(cameraPos, destRotation, 0f, fov);
	}

	public override void SERVERclearKeys()
	{
		base.SERVERclearKeys();
	}

	public override void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch)
	{
		// The angles are used as received. The limits are applied only where ProcessInput reads
		// them from the mouse.
		curRotX = mouseYaw;
		curRotY = mousePitch;
		turretRotation = buildCurRelativeRotation();
	}

	public override MVector GetShootLocation()
	{
		// A local first-person player therefore shoots from the FPV offset, and everyone else
		// shoots from the seat offset.
		return GetCharacterOffset();
	}

	public override MVector GetShootDir()
	{
		return turretRotation.GetDir();
	}

	protected bool IsNeedSpinBone()
	{
		// True when yaw lies outside 0..28, the range that GetSpinRotation and
		// GetPassengerYawRotation handle.
		return curRotX < maxBodyRotX || curRotX > minBodyRotX;
	}

	public override float GetSpinRotation()
	{
		// For example, a yaw of 40 gives 12 of spin with the body held at 28, and a yaw of -20
		// gives -20 of spin with the body at 0.
		if (curRotX < maxBodyRotX)
		{
			return curRotX - maxBodyRotX;
		}
		if (curRotX > minBodyRotX)
		{
			return curRotX - minBodyRotX;
		}
		return 0f;
	}

	protected float GetPassengerYawRotation()
	{
		// Clamps yaw into 0..28 and returns the part the body takes.
		if (curRotX < maxBodyRotX)
		{
			return maxBodyRotX;
		}
		if (curRotX > minBodyRotX)
		{
			return minBodyRotX;
		}
		return curRotX;
	}

	public override void PostTick()
	{
		if (Occupied())
		{
			// Rebuilt after Tick has copied the vehicle rotation, so the passenger pose uses this
			// tick's vehicle orientation.
			turretRotation = buildCurRelativeRotation();
			Owner.Location.Copy(Location);
			// Inside the body range the passenger faces the full aim. Outside it, the body yaw is
			// clamped while pitch is kept.
			if (!IsNeedSpinBone())
			{
				Passenger.Rotation = turretRotation;
			}
			else
			{
				(MMatrix.LookTowards(MVector.MakeDirection(GetPassengerYawRotation(), curRotY, 0f)) * Owner.Rotation).Copy(Passenger.Rotation);
			}
			(MMatrix.LookTowards(MVector.MakeDirection(GetPassengerYawRotation(), 0f, 0f)) * Owner.Rotation).Copy(Passenger.VehicleNoPitchRotation);
			Passenger.Location = GetCharacterOffset();
			Passenger.IsHidden = false;
			Passenger.GhostObject = true;
			// The location is set directly each tick, so any leftover velocity is cleared.
			Passenger.Velocity.Set(0f, 0f, 0f);
			if (Passenger.MyModel != null)
			{
				Passenger.MyModel.SetTransform(Passenger.Rotation, Passenger.Location);
			}
			// Hides the local player's own model while zoomed, or in first person once the camera
			// transition has finished.
			if (Passenger.IsLocalPlayer && ((Passenger.HasCurrentWeapon() && Passenger.CurrentWeapon.GetFov() != 90f) || (GamePrefs.Instance.vehicleFirstPerson && !MCameraHandler.IsMoving())))
			{
				Passenger.IsHidden = true;
			}
			if (Owner.MyWorld.IsServer && Passenger.HasCurrentWeapon())
			{
				// NotUsing and NotAltUsing are called whenever the inputs are not held, so the
				// weapon sees each release.
				if (m_Server_SeatInputs.Fire)
				{
					Passenger.CurrentWeapon.Server_Using();
				}
				else
				{
					Passenger.CurrentWeapon.Server_NotUsing();
				}
				if (m_Server_SeatInputs.AltFire)
				{
					Passenger.CurrentWeapon.Server_AltUsing();
				}
				else
				{
					Passenger.CurrentWeapon.Server_NotAltUsing();
				}
			}
		}
	}

	public override void Server_MakeTickMessages(MNetworkActorPackets packet)
	{
		if (Occupied())
		{
			// Sent on the unreliable channel each tick, only while the seat is occupied.
			Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), (byte)53);
			Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
			Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), curRotX);
			Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), curRotY);
		}
	}

	public override void Server_MakeSpawnMessages()
	{
		// Uses the same layout as the tick message, written to the spawn channel.
		Owner.WriteMessageType((byte)53, MNetworkActor.PACKET_SPAWN);
		Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
		Owner.WriteFloat(curRotX, MNetworkActor.PACKET_SPAWN);
		Owner.WriteFloat(curRotY, MNetworkActor.PACKET_SPAWN);
	}

	public override void Server_MakeOnJoinSynchMessages(MNetworkClient client, MNetworkActorPackets packet)
	{
		// Uses the same layout again, written into the spawn packet of the joining client's packet
		// set.
		Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (byte)53);
		Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
		Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), curRotX);
		Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), curRotY);
	}

	public override MVector GetCharacterOffset()
	{
		// First-person placement applies only to a local player. Other machines always see this
		// passenger at the seat offset.
		if (Passenger.IsLocalPlayer && GamePrefs.Instance.vehicleFirstPerson)
		{
			return (Location + Rotation * FPVCharacterOffset);
		}
		return new MVector(GetSeatOffset());
	}

	public override MVector GetSeatOffset()
	{
		return Location + Rotation * seatOffset;
	}

	public override string GetSeatName()
	{
		return "Passenger Seat";
	}

	public override bool DisplaysPawnWeapon()
	{
		return true;
	}

	public override void Server_HandleNetworkKeyInput(bool isDown, int NetworkKeyHandle)
	{
		// The base class runs first, then nothing below acts on an empty seat.
		base.Server_HandleNetworkKeyInput(isDown, NetworkKeyHandle);
		if (!Occupied())
		{
			return;
		}
		// Grenade, reload and zoom each require a current weapon. They act on every message for
		// that key, whatever isDown is.
		if (NetworkKeyHandle == GameInput.KEY_THROW_GRENADE.NetworkHandleID)
		{
			if (Passenger.HasCurrentWeapon())
			{
				Passenger.ThrowGrenade();
			}
			return;
		}
		if (NetworkKeyHandle == GameInput.KEY_RELOAD.NetworkHandleID)
		{
			if (Passenger.HasCurrentWeapon())
			{
				Passenger.CurrentWeapon.Reload();
			}
			return;
		}
		if (NetworkKeyHandle == GameInput.KEY_ZOOM_IN.NetworkHandleID)
		{
			if (Passenger.HasCurrentWeapon())
			{
				Passenger.CurrentWeapon.Server_ZoomIn();
			}
			return;
		}
		if (NetworkKeyHandle == GameInput.KEY_ZOOM_OUT.NetworkHandleID)
		{
			if (Passenger.HasCurrentWeapon())
			{
				Passenger.CurrentWeapon.Server_ZoomOut();
			}
			return;
		}
		for (int i = 0; i < 5; i++)
		{
			if (NetworkKeyHandle == GameInput.KEY_SWITCH_WEAPONS[i].NetworkHandleID)
			{
				// Slot i follows the order of KEY_SWITCH_WEAPONS.
				Passenger.Server_SwitchInventorySlot(i, false);
				return;
			}
		}
		// Only psi pull and push follow isDown, so these two stay active while the key is held.
		if (NetworkKeyHandle == GameInput.KEY_PSI_PULL.NetworkHandleID)
		{
			Passenger.UsingPsiPull = isDown;
		}
		else if (NetworkKeyHandle == GameInput.KEY_PSI_PUSH.NetworkHandleID)
		{
			Passenger.UsingPsiPush = isDown;
		}
	}

	public override int GetPassengerUnboardAnimation()
	{
		return Passenger.AnimUnboardPassenger;
	}
}

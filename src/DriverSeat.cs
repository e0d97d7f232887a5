/*
 * Runs the driver's seat of a truck: it turns mouse yaw and pitch into a look direction, keeps the
 * vehicle and the seated pawn at the seat's position, and drives a third-person camera. On the
 * local client, ProcessInput clamps and wraps the mouse angles into curRotX and curRotY, rebuilds
 * turretRotation from them and sends the mouse state to the server. The server takes the same
 * angles in Server_HandleNetworkMouseUpdate and handles the fire key as the horn and the brake key
 * as Braking. The server writes the seat's rotation rows and clientWheelYaw into tick, spawn and
 * join packets. Clients read the yaw in Client_ReadYawPitch and blend it, and the seat rotation,
 * in Client_UpdateInterpolations during Tick.
 */
using System;

using ScriptingSystem;
using CellFactor;

public class DriverSeat : Vehicle.Seat
{
    // Camera
    public float CamerInterpolateDistance;
    /// <summary>
    /// Seat position in the seat's own frame; GetSeatOffset rotates it by Rotation before adding
    /// Location, so the pawn stays in place as the vehicle turns.
    /// </summary>
    static MVector seatOffset = new MVector(-0.53f, 1.0f, 0.098f);
    public bool Braking;

    /// <summary>
    /// Steering yaw added to the vehicle heading in Client_GetWheelDir; the server sends it each
    /// tick while the seat is occupied, and clients either snap to it or interpolate toward it.
    /// </summary>
    public float clientWheelYaw;

    /// <summary>
    /// Keyboard control is reported whenever the server-side AltFire input is not held.
    /// </summary>
    public bool Server_UsesKeyboardControl()
    {
        return !m_Server_SeatInputs.AltFire;
    }

    /// <summary>
    /// Look direction built from curRotX and curRotY; ProcessInput, UpdateCamera, PostTick and the
    /// server mouse handler all rebuild it, and the camera position and aim come from it.
    /// </summary>
    public MMatrix turretRotation = new MMatrix();
    private MVector FPVCharacterOffset = new MVector(-0.48f, 0.8f, -0.3f);

    public DriverSeat(Vehicle owner) : base(owner)
    {
        CallPlayerWeaponRenderHUD = false;
        // Max rotation playerhead values for Y (Pitch)
        maxRotY = 40.0f;
        minRotY = -30.0f;
        MyHitBox = new Vehicle.SeatHitBox(this, Vehicle.Seat.HitBoxSizeDefaultPassenger);
    }

    public override int GetHurtAnimation()
    {
        return Passenger.AnimHurtDriver;
    }

    public override void SetupEntryPoints()
    {
        AddEntryPoint(new Vehicle.SeatEntryPoint(this, new MVector(-1.7f, 0, 0.15f), new MVector(0.7f, 2.0f, 0.7f)));
    }

    public override MVector GetShootLocation()
    {
        return Location;
    }

    public override MVector GetShootDir()
    {
        return MVector.MakeDirection(curRotX, curRotY, 0);
    }

    public override bool BoardPawn(Pawn pawn)
    {
        // The truck-specific setup runs only when the base seat accepted the pawn; otherwise this
        // returns false.
        if (base.BoardPawn(pawn))
        {
            // Object direction is used for the server information
            Owner.Rotation.Copy(Rotation);
            // Make sure turret direction is the same as the truck direction
            Owner.Rotation.Copy(turretRotation);

            // Seeds the look angles from the seat's facing, so the view starts aligned with the
            // seat.
            Rotation.GetDir().GetAngles(ref curRotX, ref curRotY);

            Passenger.PlayAnimation(Passenger.AnimBoardDriver, 0.2f, 1.0f, true, false);
            Passenger.SetBoardVehicleTime(Passenger.MyModel.GetDuration(Passenger.AnimBoardDriver));

            if (Passenger is PlayerBase)
                ((PlayerBase) Passenger).SetVehicleAnimationTransformTime(1.0f);

            ((CFTruck) Owner).bPlayLoop = false;
            ((CFTruck) Owner).PlayEngineStartSound();

            // The local mouse angles are set to the same values so the next ProcessInput keeps
            // this view instead of jumping to stale mouse values.
            if (Passenger.IsLocalPlayer)
            {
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
            ((CFTruck) Owner).PlayEngineStopSound();

            return true;
        }
        else
            return false;
    }

    protected override bool GetUnboardOffset(int index, ref MVector returnPosVec, ref MVector returnRotVec)
    {
        // Index 0 exits 2.3 to one side and index 1 exits 2.3 to the other, both 1.5 up; any other
        // index returns false and leaves both vectors unchanged.
        switch (index)
        {
            case 1:
                returnPosVec.Set(+2.3f, 1.5f, 0);
                returnRotVec.Set(0, 0, 1);
                return true;

            case 0:
                returnPosVec.Set(-2.3f, 1.5f, 0);
                returnRotVec.Set(0, 0, 1);
                return true;

            default:
                return false;
        }
    }

    public override void Tick()
    {
        base.Tick();

        Owner.Location.Copy(Location);

        // The server copies the seat rotation to the vehicle; a client first advances its
        // interpolations, so the vehicle takes the blended rotation.
        if (Owner.MyWorld.IsServer)
            Owner.Rotation.Copy(Rotation);
        else
        {
            Client_UpdateInterpolations();

            Owner.Rotation = Rotation;
        }
    }

    private MMatrix buildCurRelativeRotation()
    {
        return MMatrix.LookTowards(MVector.MakeDirection(curRotX, curRotY, 0));
    }

    public override void ProcessInput()
    {
        // Pitch is clamped to the seat limits before the modulo, so the modulo never changes it.
        const float maxRotX = 360f;

        // Fanny turret clamp
        if (MInput.mousePitch > maxRotY)
            MInput.mousePitch = maxRotY;

        if (MInput.mousePitch < minRotY)
            MInput.mousePitch = minRotY;

        // Saftey precautions
        MInput.mouseYaw %= maxRotX;
        MInput.mousePitch %= maxRotX;

        // C# % keeps the sign, so -90 stays -90 after the modulo; adding 360 gives 270, then the
        // next check subtracts 360 back to -90. The result is in (-180, 180]; for example 200
        // becomes -160 and 370 becomes 10.
        if (MInput.mouseYaw < 0)
            MInput.mouseYaw += maxRotX;

        if (MInput.mouseYaw > 180)
            MInput.mouseYaw -= maxRotX;

        curRotX = MInput.mouseYaw;
        curRotY = MInput.mousePitch;

        turretRotation = buildCurRelativeRotation();

        // Only a client sends the new mouse state.
        if (!Owner.MyWorld.IsServer)
            MInput.Client_SendMouseUpdate((MActor) null);

        CheckControlPresses();
    }

    private MVector getThirdPersonCameraPos()
    {
        // Pivot is 2 units above the vehicle; the wanted camera spot is 10 behind along the look
        // direction and 3 up.
        MVector startPos = Owner.Location + turretRotation.GetUp() * 2f;
    	MVector newPos = Owner.Location + turretRotation.GetDir() * -10f + turretRotation.GetUp() * 3f;
    	float originalDistance = (newPos - startPos).Length();

        MCollisionInfo collision = new MCollisionInfo();

    	// The ray runs 0.38 past the wanted spot so a wall just behind it still counts; on a hit
    	// the camera spot moves to the hit point.
    	if(Owner.MyWorld.CollisionCheckRay(Owner, startPos, newPos - (0.38f * (startPos - newPos).Normalized()), MCheckType.NonPlayer, collision))
            newPos = collision.point;

        // Eases the stored distance toward the current pivot-to-camera distance by 10 times the
        // frame time; with a frame time of 0.016, that is 16% of the gap per frame. The result is
        // then clamped between zero and the unobstructed distance.
        CamerInterpolateDistance += (((startPos - newPos).Length() - CamerInterpolateDistance) * MHelpers.DeltaTime * 10f);
        if (CamerInterpolateDistance < 0)
            CamerInterpolateDistance = 0;

        if (CamerInterpolateDistance > originalDistance)
            CamerInterpolateDistance = originalDistance;

        // Places the camera on the pivot-to-spot line, 0.38 short of the smoothed distance, so it
        // stays off the surface that was hit.
        return (newPos - startPos).Normalized() * (CamerInterpolateDistance - 0.38f) + startPos;
    }
    
    private MVector getThirdPersonCameraLookAtPos()
    {
    	// The camera aims at a point 20 units ahead along the look direction.
    	return Owner.Location + turretRotation.GetDir() * 20f;
    }

    public override void UpdateCamera()
    {
        Location = Owner.Location;
        Rotation = Owner.Rotation;
        turretRotation = buildCurRelativeRotation();

        const float FOV2 = 90f;

        MVector position2 = getThirdPersonCameraPos();
        // The look-at matrix is inverted before it goes to the camera handler, with a 90 degree
        // field of view.
        MMatrix worldDir2 = MMatrix.LookAt(position2, getThirdPersonCameraLookAtPos(), turretRotation.GetUp());

        MCameraHandler.UpdateDestView(position2, worldDir2.Inverse(), 0, FOV2);
    }

    public override void SERVERclearKeys()
    {
        base.SERVERclearKeys();
        // Clearing the keys also releases the brake.
        Braking = false;
    }

    public override void Server_HandleNetworkKeyInput(bool isDown, int NetworkKeyHandle)
    {
        base.Server_HandleNetworkKeyInput(isDown, NetworkKeyHandle);

        // The base handler runs first even for an empty seat; horn and brake only react while the
        // seat is occupied.
        if (!Occupied())
            return;

        if ((NetworkKeyHandle == GameInput.KEY_FIRE.NetworkHandleID) && (isDown == true))
        {
            Owner.Honk();
        }
        else if ((NetworkKeyHandle == GameInput.KEY_FIRE.NetworkHandleID) && (isDown == false))
        {
            Owner.UnHonk();
        }

        if (NetworkKeyHandle == GameInput.KEY_TRUCK_BRAKE.NetworkHandleID)
            Braking = isDown;
    }

    public override void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch)
    {
        // The received angles are stored as they are, and turretRotation is rebuilt from them.
        curRotX = mouseYaw;
        curRotY = mousePitch;

        turretRotation = buildCurRelativeRotation();
    }

    public override MVector GetCharacterOffset()
    {
        return GetSeatOffset();
    }
    public override MVector GetSeatOffset()
    {
        return Location + (Rotation * seatOffset);
    }
    public override string GetSeatName()
    {
        return "Driver Seat";
    }

    public override void PostTick()
    {
        // turretRotation is rebuilt even for an empty seat; the rest runs only with a passenger.
        turretRotation = buildCurRelativeRotation();

        if (!Occupied())
            return;

        Owner.Location.Copy(Location);
        Owner.Rotation.Copy(Rotation);
        Passenger.Rotation = Rotation;
        Rotation.Copy(Passenger.VehicleNoPitchRotation);
        Passenger.Location = GetCharacterOffset();
        Passenger.IsHidden = false;
        // The passenger is placed at the seat offset, made a ghost object and given zero velocity,
        // so it rides with the vehicle each post-tick.
        Passenger.GhostObject = true;
        Passenger.Velocity.Set(0, 0, 0);

        if (Passenger.MyModel != null)
            Passenger.MyModel.SetTransform(Passenger.Rotation, Passenger.Location);
    }

    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        MVector owner_dir = Rotation.GetDir();
        bool hasPassenger = Owner.HasAnyPassengers();

        // && binds tighter than ||, so rotation is sent every tick while any passenger is aboard,
        // and otherwise only after the direction moves past the threshold. m_LastSentRotation
        // changes only when a message is sent.
        if (hasPassenger || owner_dir != packet.m_LastSentRotation && (owner_dir - packet.m_LastSentRotation).Length() > SERVER_REDUNDANT_SEAT_ROTATION_THRESHOLD)
        {
            packet.m_LastSentRotation = owner_dir;
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Vehicle.MSGID_VEHICLE_SEAT_ROTATION_MATRIX);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
            Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Rotation.m0);
            Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Rotation.m1);
        }

        // Wheel yaw is sent only while the seat is occupied.
        if (Occupied())
        {
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Vehicle.MSGID_VEHICLE_SEAT_YAWPITCH);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
            Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), clientWheelYaw);
        }
    }

    public override void Server_MakeSpawnMessages()
    {
        // The order here, rotation rows then wheel yaw, each tagged with SeatIndex, matches the
        // tick messages.
        Owner.WriteMessageType(Vehicle.MSGID_VEHICLE_SEAT_ROTATION_MATRIX, MNetworkActor.PACKET_SPAWN);
        Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
        Owner.WriteVector(Rotation.m0, MNetworkActor.PACKET_SPAWN);
        Owner.WriteVector(Rotation.m1, MNetworkActor.PACKET_SPAWN);

        Owner.WriteMessageType(Vehicle.MSGID_VEHICLE_SEAT_YAWPITCH, MNetworkActor.PACKET_SPAWN);
        Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
        Owner.WriteFloat(clientWheelYaw, MNetworkActor.PACKET_SPAWN);
    }

    public override void Server_MakeOnJoinSynchMessages(MNetworkClient client, MNetworkActorPackets packet)
    {
        // Joining clients get the same two messages in the same order, written into the packet's
        // spawn buffer.
        Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Vehicle.MSGID_VEHICLE_SEAT_ROTATION_MATRIX);
        Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
        Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Rotation.m0);
        Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Rotation.m1);

        Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Vehicle.MSGID_VEHICLE_SEAT_YAWPITCH);
        Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
        Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), clientWheelYaw);
    }

    public override void CheckControlPresses()
    {
        base.CheckControlPresses();

        // The brake key state is sent along with the base controls; the server sets Braking from
        // it in Server_HandleNetworkKeyInput.
        Input.SendControlState(Passenger, GameInput.KEY_TRUCK_BRAKE);
    }

    public MMatrix Client_GetWheelDir()
    {
        // The wheel heading is the vehicle's yaw plus clientWheelYaw, with zero pitch.
        return MMatrix.LookTowards(MVector.MakeDirection(MHelpers.GetYawFromDir(Owner.Rotation.GetDir()) + clientWheelYaw, 0, 0));
    }

    public override void Client_ReadYawPitch(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpTime)
    {
        float yaw = Owner.ReadFloat(packetBuffer);
        // The packet's time is scaled by the owner's interpolation factor; if interpolation is off
        // or the time is zero or less, the yaw is applied at once.
        float elapsedTime = InterpTime * Owner.GetInterpolationFactor();

        // instantly turn, no interpolation
        if (!DoInterpolation || (elapsedTime <= 0.0f))
        {
            m_InterpYawPitch = false;
            clientWheelYaw = yaw;
            return;
        }

        // start interpolation
        m_InterpYawPitch = true;
        m_InterpYawPitchCurrentTime = 0;
        m_InterpYawPitchTotalTime = elapsedTime;
        // Stores the whole change; for example, going from 0 to 10 over 0.1 s adds 5 for each 0.05
        // s frame.
        m_InterpYawTotalStep = yaw - clientWheelYaw;
    }

    public override void Client_UpdateInterpolations()
    {
        if (m_InterpYawPitch)
        {
            float update_delta = MHelpers.DeltaTime;
            m_InterpYawPitchCurrentTime += update_delta;
            if (m_InterpYawPitchCurrentTime >= m_InterpYawPitchTotalTime)
            {
                m_InterpYawPitch = false;
                // The last frame is shortened by the overshoot so the steps add up to the stored
                // total exactly. For a 0.1 s blend at 0.08 s, a 0.05 s frame overshoots by 0.03,
                // so only 0.02 s, or 20%, is applied.
                update_delta -= m_InterpYawPitchCurrentTime - m_InterpYawPitchTotalTime;
            }

            clientWheelYaw += m_InterpYawTotalStep * (update_delta / m_InterpYawPitchTotalTime);
        }

        if (m_InterpRotation)
        {
            float update_delta = MHelpers.DeltaTime;
            m_InterpRotationCurrentTime += update_delta;
            if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
            {
                m_InterpRotation = false;
                update_delta -= m_InterpRotationCurrentTime - m_InterpRotationTotalTime;
            }
            // The matrices are blended linearly, and Orthonormalize turns the result back into a
            // valid rotation.
            this.Rotation = this.Rotation + m_InterpRotationTotalStep * (update_delta / m_InterpRotationTotalTime);
            this.Rotation.Orthonormalize();
        }
    }
}

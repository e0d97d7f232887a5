/*
 * Implements the driver seat of a helicopter. On the driving client, ProcessInput clamps mouse
 * pitch, sends mouse deltas at a throttled rate and calls CheckControlPresses, which forwards held
 * keys and one-shot presses. On the server, Server_HandleNetworkKeyInput turns those key handles
 * into the public bool flags that the helicopter reads. Each frame, OnRender projects the two
 * missile aim points to screen space, and RenderHUD draws the crosshairs at those points. Rotation
 * and wheel yaw go out as messages 54 and 53, which the client eases in through
 * Client_UpdateInterpolations.
 */
using System;
using ScriptingSystem;
using CellFactor;
public class HelicopterDriverSeat : Vehicle.Seat
{
    /// <summary>
    /// Seat position in the vehicle's local frame. GetSeatOffset rotates it by Owner.Rotation and
    /// adds Owner.Location.
    /// </summary>
    private static MVector seatOffset = new MVector(0f, -0.8f, 1.16f);
    /// <summary>
    /// GetOriginalOffset mirrors this offset's x for the left side, so it describes a point on the
    /// right side of the vehicle.
    /// </summary>
    private static MVector originalOffset = new MVector(0.5f, -0.2f, 0.86f);
    public bool MoveFoward;
    public bool MoveBackward;
    public bool StrafeLeft;
    public bool StrafeRight;
    public bool ElevationUp;
    public bool ElevationDown;
    public bool Brakes;
    public bool FiringRockets;

    public bool RollRight;
    public bool RollLeft;
    public bool PlayRight;
    /// <summary>
    /// Smoothed distance of the third-person camera from its start point along the boom. It is
    /// clamped to [0, boom length] and reset to 0 when the driver gets out.
    /// </summary>
    public float CamerInterpolateDistance = 0.0f;

    /// <summary>
    /// OnRender first fills this with a world-space aim point and then overwrites it with screen
    /// coordinates. RenderHUD reads only the screen coordinates.
    /// </summary>
    private MVector MissileShootLeft;

    private MVector MissileShootRight;

    /// <summary>
    /// Time of the last unreliable mouse-delta send. ProcessInput uses it to limit clients to one
    /// send per 0.05 s.
    /// </summary>
    private float LastSendInput;

    public bool Server_UsesKeyboardControl()
    {
        // Returns true unless the AltFire input in the server-side seat inputs is set.
        return !this.m_Server_SeatInputs.AltFire;
    }

    public override void GetPassengerAnimations(ref int UpperBodyAnimation, ref int LowerBodyAnimation)
    {
        // Both animations are -1, so this seat supplies no passenger animation.
        UpperBodyAnimation = -1;
        LowerBodyAnimation = -1;
    }

    public MMatrix turretRotation = new MMatrix();
    private MVector characterOffset = new MVector(0f, -0.85f, 0.9f);

    public HelicopterDriverSeat(Vehicle owner)
        : base(owner)
    {
        this.CallPlayerWeaponRenderHUD = false;

        // These bounds clamp MInput.mousePitch in ProcessInput, so the driver can look from -30 up
        // to 90.
        this.maxRotY = 90;
        this.minRotY = -30;

        this.MissileShootLeft = new MVector();
        this.MissileShootRight = new MVector();
    }

    public override void SetupEntryPoints()
    {
        // The two entry points are mirror images across the vehicle's x axis (x = +1.5 and x =
        // -1.5), with the same extent.
        AddEntryPoint(new Vehicle.SeatEntryPoint(this, new MVector(1.5f, 0f, 1.4f), new MVector(0.7f, 2f, 0.7f)));
        AddEntryPoint(new Vehicle.SeatEntryPoint(this, new MVector(-1.5f, 0f, 1.4f), new MVector(0.7f, 2f, 0.7f)));
    }

    public override void SERVERclearKeys()
    {
        this.Brakes = false;
        this.MoveFoward = false;
        this.MoveBackward = false;
        this.StrafeLeft = false;
        this.StrafeRight = false;
        this.ElevationUp = false;
        this.ElevationDown = false;
        this.FiringRockets = false;
        // The base call comes after this seat's own flags are cleared, so both sets of inputs end
        // up released.
        base.SERVERclearKeys();
    }

    public override void OnRender(MCamera camera)
    {
        // Only the local driver's client computes aim points, because only it draws the HUD that
        // uses them.
        if (Occupied() && this.Passenger.IsLocalPlayer)
        {
            MModelFrame LeftMissle = ((CFHelicopter)this.Owner).FLeftMissle;
            MModelFrame RightMissle = ((CFHelicopter)this.Owner).FRightMissle;

            // A single collision info object and a 400-unit range serve both missile rays.
            MCollisionInfo info = new MCollisionInfo();
            float distance = 400;

            // left missle

            MVector start = LeftMissle.CombinedTransformationMatrix.m3 + LeftMissle.CombinedTransformationMatrix.GetRotationMatrix().GetDir()*-3;
            // The ray starts 3 units behind the missile frame (its position plus its direction
            // times -3). It travels along the seat's facing, not the missile's own direction.
            MVector dir = Rotation.GetDir();

            MVector target = start + dir * distance;

            // If the ray hits something under TESTVEHICLES, the aim point is the hit point.
            // Otherwise it is the ray's end, 400 units out.
            if (Owner.MyWorld.CollisionCheckRay(Owner, start, target, MCheckType.TESTVEHICLES, info))
            {
                this.MissileShootLeft = new MVector(info.point);
            }
            else
            {
                this.MissileShootLeft = new MVector(target);
            }

            // right missle

            start = RightMissle.CombinedTransformationMatrix.m3 + RightMissle.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * -3;
            dir = Rotation.GetDir();

            target = start + dir * distance;

            if (Owner.MyWorld.CollisionCheckRay(Owner, start, target, MCheckType.TESTVEHICLES, info))
            {
                this.MissileShootRight = new MVector(info.point);
            }
            else
            {
                this.MissileShootRight = new MVector(target);
            }

            // From here on, both fields hold screen positions for RenderHUD.
            this.MissileShootLeft = camera.GetCoords_ScreenFromWorld(this.MissileShootLeft, true);
            this.MissileShootRight = camera.GetCoords_ScreenFromWorld(this.MissileShootRight, true);
        }

        base.OnRender(camera);
    }

    public override void RenderHUD()
    {
        // Both crosshairs start at alpha 180. The side chosen by WhichMissleSide drops to alpha
        // 80, and one animated piece offset cycles.
        float alpha1 = 180;
        float alpha2 = 180;
        int leftpiece = 0;
        int rightpiece = 0;
        // sway = sin(3t)·6 truncated to an int, so it ranges from -6 to 6. The left crosshair adds
        // it and the right one subtracts it, so the two bob in opposite directions.
        int sway = (int)(Math.Sin(MHelpers.Seconds * 3) * 6);

        if (((CFHelicopter)this.Owner).WhichMissleSide)
        {
            // Steps 20 times a second through 0 to 13 and wraps every 0.7 s. For example, t = 2.0
            // gives 40 % 14 = 12. This value offsets the piece drawn at the left aim point.
            rightpiece = (int)(MHelpers.Seconds * 20) % 14;
            alpha2 -= 100;
        }
        else
        {
            // This value offsets the piece drawn at the right aim point.
            leftpiece = (int)(MHelpers.Seconds * 20) % 14;
            alpha1 -= 100;
        }

        // Each box is 9 by 32 pixels, placed at x-4 and y-16 so that it is centred on the
        // projected aim point.
        MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, (int)alpha1), (int)this.MissileShootLeft.x - 4, (int)this.MissileShootLeft.y - 16 + sway, 9, 32, CFHelicopter.CrosshairLeft, MBlendMode.MBLEND_SRCALPHA, MBlendMode.MBLEND_INVSRCALPHA);
        MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, (int)alpha1), (int)this.MissileShootLeft.x - 4, (int)this.MissileShootLeft.y - 20 + rightpiece, 9, 32, CFHelicopter.CrosshairPieceLeft, MBlendMode.MBLEND_SRCALPHA, MBlendMode.MBLEND_INVSRCALPHA);

        MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, (int)alpha2), (int)this.MissileShootRight.x - 4, (int)this.MissileShootRight.y - 16 - sway, 9, 32, CFHelicopter.CrosshairRight, MBlendMode.MBLEND_SRCALPHA, MBlendMode.MBLEND_INVSRCALPHA);
        MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, (int)alpha2), (int)this.MissileShootRight.x - 4, (int)this.MissileShootRight.y - 20 + leftpiece, 9, 32, CFHelicopter.CrosshairPieceRight, MBlendMode.MBLEND_SRCALPHA, MBlendMode.MBLEND_INVSRCALPHA);

        base.RenderHUD();
    }

    public override void CheckControlPresses()
    {
        // Holding down keys
        Input.SendControlState(this.Passenger, GameInput.KEY_FIRE);
        // Held controls send their state on every call. The roll, activate and suicide keys below
        // are sent only on the frame they are first pressed.
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_FORWARDTHRUST);
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_BACKWARDTHRUST);
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_STRAFELEFT);
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_STRAFERIGHT);
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_ELVUP);
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_ELVDOWN);
        Input.SendControlState(this.Passenger, GameInput.KEY_HELICOPTER_BRAKE);

        if (Input.ControlJustPressed(GameInput.KEY_HELICOPTER_ROLL_LEFT))
        {
            Input.SendControlPress(this.Passenger, GameInput.KEY_HELICOPTER_ROLL_LEFT, true);
        }

        if (Input.ControlJustPressed(GameInput.KEY_HELICOPTER_ROLL_RIGHT))
        {
            Input.SendControlPress(this.Passenger, GameInput.KEY_HELICOPTER_ROLL_RIGHT, true);
        }

        if (Input.ControlJustPressed(GameInput.KEY_ACTIVATE))
        {
            Input.SendControlPress(this.Passenger, GameInput.KEY_ACTIVATE, true);
        }

        if (Input.ControlJustPressed(GameInput.KEY_SUICIDE))
        {
            Input.SendControlPress(this.Passenger, GameInput.KEY_SUICIDE, true);
        }
    }

    private MVector getThirdPersonCameraPos()
    {
        // The camera boom runs from 2 units behind and 2 up to 10 units behind and 3 up, along
        // turretRotation. With an orthonormal turretRotation, lengthOrig = √(8² + 1²) ≈ 8.06.
        MVector s = this.Owner.Location + turretRotation.GetDir() * -2f + turretRotation.GetUp() * 2f;
        MVector e = this.Owner.Location + turretRotation.GetDir() * -10f + turretRotation.GetUp() * 3f;

        float lengthOrig = (e - s).Length();

        MCollisionInfo info = new MCollisionInfo();
        // The ray is stopped 0.38 short of the end point, toward s. A static hit pulls the end
        // point in to the hit point.
        if (this.Owner.MyWorld.CollisionCheckRay(this.Owner, s, e - 0.38f * (s - e).Normalized(), MCheckType.TESTSTATIC, info))
        {
            e = info.point;
        }

        // Exponential smoothing toward the current boom length. At DeltaTime = 0.016 it closes 16%
        // of the gap each frame.
        this.CamerInterpolateDistance += ((float)(e - s).Length() - this.CamerInterpolateDistance) * MHelpers.DeltaTime * 10.0f;

        if (this.CamerInterpolateDistance < 0.0f)
        {
            this.CamerInterpolateDistance = 0.0f;
        }
        if (this.CamerInterpolateDistance > lengthOrig)
        {
            this.CamerInterpolateDistance = lengthOrig;
        }
        // Subtracting 0.38 again keeps the camera this far short of the smoothed end point, along
        // the line from s to e.
        return (e - s).Normalized() * (CamerInterpolateDistance - 0.38f) + s;
    }

    public override void Server_HandleNetworkKeyInput(bool isDown, int NetworkKeyHandle)
    {
        // The base handler runs first, even when the seat is empty.
        base.Server_HandleNetworkKeyInput(isDown, NetworkKeyHandle);

        if (!this.Occupied())
            return;

        // Each held control sets its flag to the key state and returns, so only one handle is
        // processed per call.
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_FORWARDTHRUST.NetworkHandleID)
        {
            this.MoveFoward = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_BACKWARDTHRUST.NetworkHandleID)
        {
            this.MoveBackward = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_STRAFELEFT.NetworkHandleID)
        {
            this.StrafeLeft = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_STRAFERIGHT.NetworkHandleID)
        {
            this.StrafeRight = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_ELVUP.NetworkHandleID)
        {
            this.ElevationUp = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_ELVDOWN.NetworkHandleID)
        {
            this.ElevationDown = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_BRAKE.NetworkHandleID)
        {
            this.Brakes = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_FIRE.NetworkHandleID)
        {
            this.FiringRockets = isDown;
            return;
        }
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_ROLL_LEFT.NetworkHandleID)
        {
            // Roll arrives as a one-shot press, so the flag is set true whatever isDown says.
            this.RollLeft = true;
            return;
        }
        // Any handle that gets this far and is not roll-left clears RollLeft. Any that is not
        // roll-right also clears RollRight.
        this.RollLeft = false;
        if (NetworkKeyHandle == GameInput.KEY_HELICOPTER_ROLL_RIGHT.NetworkHandleID)
        {
            this.RollRight = true;
            return;
        }
        this.RollRight = false;
    }

    public override int GetPassengerUnboardAnimation()
    {
        return this.Passenger.AnimUnboardDHDriver;
    }

    public override bool UnBoardPawn(MVector ExitLocation)
    {
        // True only when a passenger actually left.
        bool flag = false;
        if (this.Occupied())
        {
            // A dead passenger returns false before the cleanup at the end of the method, so the
            // keys and sound state are left as they were.
            if (Passenger.IsDead())
                return false;

            if (this.Passenger is PlayerBase)
            {
                ((PlayerBase)this.Passenger).IgnoreVehicleBoardInterpolations(false);
            }

            // A nonzero ExitLocation is used as given. With a zero one, only the server looks for
            // a free exit transform, and a client skips placement.
            if (ExitLocation.Length() > 0)
            {
                this.Passenger.Location = ExitLocation;
            }
            else if (this.Owner.MyWorld.IsServer)
            {
                MMatrix m = null;
                // If no exit is free, a Player is told why and the passenger stays seated.
                if (!GetAvailableExitTransformation(ref m))
                {
                    if (Passenger is Player)
                        MServer.SendGameMessage(((Player)Passenger).MyNetworkClient, "No room to exit vehicle.");
                    return false;
                }

                Passenger.Server_SetLocation(m.m3);
                Passenger.Server_SetRotation(m.GetRotationMatrix());
            }

            if (Passenger.IsLocalPlayer)
            {
                MCameraHandler.moveToView(0.65f, MHelpers.NullVector, MHelpers.IdentityMatrix);
            }
            // The boarding animations are zeroed so that the unboard animation plays alone.
            this.Passenger.MyModel.SetAnimationWeight(this.Passenger.AnimBoardDHDriverR, 0f, 0.0f);
            this.Passenger.MyModel.SetAnimationWeight(this.Passenger.AnimBoardDHDriverL, 0f, 0.0f);
            this.Passenger.PlayAnimation(this.GetPassengerUnboardAnimation(), 0.1f, 1.0f, true, false);
            // Unboard time is set to the length of the unboard animation.
            this.Passenger.SetUnBoardVehicleTime(Passenger.MyModel.GetDuration(this.GetPassengerUnboardAnimation()));
            this.Passenger.UnBoardVehicle(this.Owner);
            if (this.Passenger is PlayerBase) ((PlayerBase)Passenger).SetVehicleAnimationTransformTime(Passenger.MyModel.GetDuration(this.GetPassengerUnboardAnimation()));
            // The passenger is cleared only after UnBoardVehicle and the animation calls, which
            // still use it.
            this.Passenger = null;
            flag = true;
        }
        // This runs even with no passenger, so the hitbox ends up ghosted.
        if (this.MyHitBox != null)
        {
            this.MyHitBox.GhostObject = true;
        }
        // This cleanup resets the camera smoothing and input flags, calls DriverJustEntered and
        // sets the EXIT sound state.
        this.CamerInterpolateDistance = 0.0f;
        this.SERVERclearKeys();
        ((CFHelicopter)this.Owner).DriverJustEntered();
        ((CFHelicopter)this.Owner).DuskHawkerSoundState = eCFHelicopterSoundStates.EXIT;
        return flag;
    }

    public override bool BoardPawn(Pawn pawn)
    {
        // Nothing below runs unless the base seat accepted the pawn.
        if (base.BoardPawn(pawn))
        {
            // These Copy calls line up the owner's rotation with the seat rotation and
            // turretRotation, and the seat location with the seat offset.
            this.Owner.Rotation.Copy(this.Rotation);
            this.Owner.Rotation.Copy(this.turretRotation);
            this.GetSeatOffset().Copy(this.Location);
            // curRotX and curRotY come from the seat's facing and are later loaded into MInput, so
            // mouse look starts from that facing.
            this.Rotation.GetDir().GetAngles(ref curRotX, ref curRotY);

            ((CFHelicopter)this.Owner).DriverJustEntered();
            ((CFHelicopter)this.Owner).DuskHawkerSoundState = eCFHelicopterSoundStates.ENTER;

            if (pawn is PlayerBase)
            {
                ((PlayerBase)this.Passenger).IgnoreVehicleBoardInterpolations(true);
            }

            // MMatrix is a reference type, so this makes the passenger share the seat's rotation
            // object.
            this.Passenger.Rotation = this.Rotation;
            this.Rotation.Copy(this.Passenger.VehicleNoPitchRotation);
            this.Passenger.Location = this.GetSeatOffset();
            this.Passenger.MyModel.SetTransform(this.Passenger.Rotation, this.Passenger.Location);

            // PlayRight picks the right or left boarding animation. The left one adds 0.2 s to the
            // boarding time.
            if (this.PlayRight)
            {
                this.Passenger.PlayAnimation(this.Passenger.AnimBoardDHDriverR, 0f, 1.0f, true, false);
                this.Passenger.SetBoardVehicleTime(this.Passenger.MyModel.GetDuration(this.Passenger.AnimBoardDHDriverR));
            }
            else
            {
                this.Passenger.PlayAnimation(this.Passenger.AnimBoardDHDriverL, 0f, 1.0f, true, false);
                this.Passenger.SetBoardVehicleTime(this.Passenger.MyModel.GetDuration(this.Passenger.AnimBoardDHDriverL) + 0.2f);
            }

            if (Passenger.IsLocalPlayer)
            {
                // MInput's yaw and pitch are seeded from the seat's angles so the local view does
                // not jump on entry.
                MInput.mouseYaw = curRotX;
                MInput.mousePitch = curRotY;
                MCameraHandler.moveToView(0.65f, Owner.Location, this.Owner.Rotation);
            }

            return true;
        }

        return false;
    }

    public override void Tick()
    {
        base.Tick();
        // Each tick, the seat location follows the moving vehicle.
        this.GetSeatOffset().Copy(Location);
        if (Owner.MyWorld.IsServer)
        {
            // Only the server will know the driver's mouse look status
            this.Owner.Rotation.Copy(Rotation);
        }
        else
        {
            // Client sided rotation interpolation
            Client_UpdateInterpolations();
            // The client assigns the reference, so the owner and the seat share a single rotation
            // object.
            this.Owner.Rotation = Rotation;
        }
    }

    MMatrix buildCurRelativeRotation()
    {
        // Returns the seat's own Rotation object, so turretRotation aliases Rotation rather than
        // holding a separate matrix.
        return this.Rotation;
    }

    public override void ProcessInput()
    {
        // Mouse look clamping
        if (MInput.mousePitch > maxRotY)
            MInput.mousePitch = maxRotY;

        if (MInput.mousePitch < minRotY)
            MInput.mousePitch = minRotY;

        // Sends at most once every 0.05 s. For example, with the last send at 10.00, a call at
        // 10.03 sends nothing and a call at 10.06 sends.
        bool sendUpdate = MHelpers.Seconds - LastSendInput > 0.05;

        if (sendUpdate)
        {
            LastSendInput = MHelpers.Seconds;
        }

        // The server writes on every call. Clients write only when the throttle allows.
        if (sendUpdate || Owner.MyWorld.IsServer)
        {
            // Message type 2 is followed by two floats: the mouse X and Y deltas.
            MClient.WriteMessageTypeClientData_UNRELIABLE(2);
            MClient.WriteFloatClientData_UNRELIABLE((float)MInput.MouseDeltaX);
            MClient.WriteFloatClientData_UNRELIABLE((float)MInput.MouseDeltaY);
        }

        // When the seat is not following a view direction, the current angles come straight from
        // the mouse.
        if (!useViewDirection)
        {
            this.curRotX = MInput.mouseYaw;
            this.curRotY = MInput.mousePitch;
        }

        this.turretRotation = buildCurRelativeRotation();
        this.CheckControlPresses();
    }

    private MVector getThirdPersonCameraLookAtPos()
    {
        // The camera looks at a point 2 units ahead of the vehicle along turretRotation.
        return this.Owner.Location + this.turretRotation.GetDir() * 2f;
    }

    public override void UpdateCamera()
    {
        // The seat is re-pinned to the vehicle before the camera position is built from
        // turretRotation.
        this.Location = this.GetSeatOffset();
        this.Rotation = this.Owner.Rotation;
        this.turretRotation = this.buildCurRelativeRotation();

        float fov = 90.0f;

        MVector camPos = this.getThirdPersonCameraPos();
        MMatrix b = MMatrix.LookAt(camPos, this.getThirdPersonCameraLookAtPos(), this.turretRotation.GetUp());
        // LookAt builds the camera's view matrix. Its inverse goes to the camera handler together
        // with a 90-degree field of view.
        MCameraHandler.UpdateDestView(camPos, b.Inverse(), 0.0f, fov);
    }

    public override void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch)
    {
        // This is the server-side mirror of ProcessInput, using the angles the client sent.
        if (!useViewDirection)
        {
            this.curRotX = mouseYaw;
            this.curRotY = mousePitch;
        }
        this.turretRotation = this.buildCurRelativeRotation();
    }

    public override MVector GetCharacterOffset()
    {
        // The character offset is converted from vehicle-local to world space.
        return this.Owner.Location + this.Owner.Rotation*this.characterOffset;
    }

    public override MVector GetSeatOffset()
    {
        return this.Owner.Location + this.Owner.Rotation * seatOffset;
    }

    public MVector GetOriginalOffset()
    {
        // The static offset is copied so the shared value is never changed. With PlayRight false,
        // the result is (-0.5, -0.2, 0.86).
        MVector offset = new MVector(originalOffset);
        if(!this.PlayRight)
            offset.x = -offset.x;

        return this.Owner.Location + this.Owner.Rotation * offset;
    }

    public override string GetSeatName()
    {
        return "Driver Seat";
    }

    public override void PreRender(MCamera camera)
    {
        base.PreRender(camera);
        this.turretRotation = this.buildCurRelativeRotation();
        // Every frame, the occupant is pinned to the seat: positioned, shown, ghosted and stopped.
        if (Occupied())
        {
            Owner.Rotation.Copy(Rotation);
            Passenger.Rotation = this.Rotation;
            this.Rotation.Copy(Passenger.VehicleNoPitchRotation);
            Passenger.Location = GetCharacterOffset();
            Passenger.IsHidden = false;
            Passenger.GhostObject = true;
            Passenger.Velocity.Set(0, 0, 0);
            if (Passenger.MyModel != null) Passenger.MyModel.SetTransform(Passenger.Rotation, Passenger.Location);
        }
    }

    public override void PostRender(MCamera camera)
    {
        base.PostRender(camera);
    }

    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        MVector dir = Rotation.GetDir();

        // && binds tighter than ||. Message 54 is therefore sent whenever any passenger is aboard,
        // or when the facing has moved more than the redundancy threshold since the last send.
        bool occupied = Owner.HasAnyPassengers();
        if (occupied || dir != packet.m_LastSentRotation && (dir - packet.m_LastSentRotation).Length() > SERVER_REDUNDANT_SEAT_ROTATION_THRESHOLD)
        {
            packet.m_LastSentRotation = dir;
            // Message 54 carries the seat index and rotation rows m0 and m1.
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), (byte)54);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
            Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Rotation.m0);
            Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Rotation.m1);
        }

        if (Occupied())
        {
            // Message 53 carries the seat index and clientWheelYaw, and is sent only while the
            // seat is occupied.
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), (byte)53);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
            Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), this.clientWheelYaw);
        }
    }

    public override void Server_MakeSpawnMessages()
    {
        // Spawn messages always include both the rotation message and the wheel-yaw message.
        Owner.WriteMessageType((byte)54, MNetworkActor.PACKET_SPAWN);
        Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
        Owner.WriteVector(Rotation.m0, MNetworkActor.PACKET_SPAWN);
        Owner.WriteVector(Rotation.m1, MNetworkActor.PACKET_SPAWN);
        Owner.WriteMessageType((byte)53, MNetworkActor.PACKET_SPAWN);
        Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
        Owner.WriteFloat(clientWheelYaw, MNetworkActor.PACKET_SPAWN);
    }

    public override void Server_MakeOnJoinSynchMessages(MNetworkClient client, MNetworkActorPackets packet)
    {
        // A joining client gets the same pair as a spawn, written into its own spawn packet.
        Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (byte)54);
        Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
        Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Rotation.m0);
        Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Rotation.m1);
        Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (byte)53);
        Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
        Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), clientWheelYaw);
    }

    // Client Turret Values
    public float clientWheelYaw = 0;

    public MMatrix Client_GetWheelDir()
    {
        // The wheel faces the vehicle's yaw plus clientWheelYaw, with pitch and roll set to zero.
        return MMatrix.LookTowards(MVector.MakeDirection(MHelpers.GetYawFromDir(Owner.Rotation.GetDir()) + clientWheelYaw, 0, 0));
    }

    // Interpolation stuff

    public override void Client_ReadYawPitch(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpTime)
    {
        // Only one float is read, and it becomes the target wheel yaw.
        float yaw = Owner.ReadFloat(packetBuffer);
        float timeToTake = InterpTime * Owner.GetInterpolationFactor();

        // Without interpolation, or with a non-positive duration, the yaw snaps straight to the
        // new value.
        if (!DoInterpolation || timeToTake <= 0)
        {
            this.m_InterpYawPitch = false;
            this.clientWheelYaw = yaw;
            return;
        }

        this.m_InterpYawPitch = true;
        this.m_InterpYawPitchCurrentTime = 0;
        this.m_InterpYawPitchTotalTime = timeToTake;
        // The whole change is stored as a step, which Client_UpdateInterpolations spreads over
        // timeToTake.
        this.m_InterpYawTotalStep = yaw - this.clientWheelYaw;
    }

    public override void Client_UpdateInterpolations()
    {
        if (m_InterpYawPitch)
        {
            float deltaT = MHelpers.DeltaTime;
            this.m_InterpYawPitchCurrentTime += deltaT;
            if (m_InterpYawPitchCurrentTime >= m_InterpYawPitchTotalTime)
            {
                m_InterpYawPitch = false;
                // On the last frame, deltaT is cut back by the overshoot so that the steps add up
                // to exactly the full change. For example, a total time of 0.1 with frames of 0.04
                // adds 40%, 40%, then 20%.
                deltaT -= (m_InterpYawPitchCurrentTime - m_InterpYawPitchTotalTime);
            }
            this.clientWheelYaw += m_InterpYawTotalStep * (deltaT / m_InterpYawPitchTotalTime);
        }

        if (m_InterpRotation)
        {
            float deltaT = MHelpers.DeltaTime;
            this.m_InterpRotationCurrentTime += deltaT;
            if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
            {
                m_InterpRotation = false;
                deltaT -= (m_InterpRotationCurrentTime - m_InterpRotationTotalTime);
            }
            this.Rotation += m_InterpRotationTotalStep * (deltaT / m_InterpRotationTotalTime);
            // Adding matrix steps breaks orthonormality, so it is restored after each step.
            this.Rotation.Orthonormalize();
        }
    }
}

/*
 * A mounted turret seat that turns mouse yaw and pitch, stored in curRotX and curRotY, into two
 * matrices: turretRotation, which is yaw only, and cameraRotation, which adds pitch. ProcessInput
 * on the client, Server_HandleNetworkMouseUpdate on the server and PostTick each rebuild both
 * matrices. cameraRotation is also the shoot rotation. OnRender casts a ray along it from the
 * cannon frame, and RenderHUD draws the crosshairs at the projected hit point. GetShootLocation
 * reads CanonModelFrame, which is set only through SetCanonModelFrame. The server sends the seat
 * index and both angles in its tick, spawn and join messages.
 */
using ScriptingSystem;
using CellFactor;

public class TurretGunnerSeat : Vehicle.Seat
{
    /// <summary>
    /// Tint for the target-health crosshair when the hovered actor is neither an enemy nor an ally.
    /// </summary>
    static uint DefaultCrosshairColor = MHelpers.ColorFromRGBA(200, 200, 200, 160);

    /// <summary>
    /// Offset from the vehicle origin, rotated by the owner's rotation, to the turret pivot;
    /// character, hitbox and turret frame positions all start from this point.
    /// </summary>
    static MVector TurretModelOffset = new MVector(0, 1.7f, -1.5f);
    static MVector CharacterModelOffset = new MVector(0, -0.68f, -0.48f);
    static MVector HitBoxOffset = new MVector(0, 0.23f, -0.30f);
    /// <summary>
    /// Distance along the shoot rotation from the cannon frame's origin to the muzzle.
    /// </summary>
    static MVector shootLocationOffset = new MVector(0, 0, 0.3f);
    /// <summary>
    /// Camera pivot in the owner's frame, used by GetShooterLocation; it is not the muzzle.
    /// </summary>
    static MVector shooterLocationOffset = new MVector(0, 2.7f, -1.7f);

    MVector FPVCharacterOffset = new MVector(0, 0.5f, -0.4f);

    /// <summary>
    /// Degrees of yaw or pitch per unit of mouse delta. UpdateCamera reuses it as the shake
    /// amplitude, so each axis moves by at most ±0.05 while firing.
    /// </summary>
    const float TurningSpeed = 0.1f;

    MModelFrame CanonModelFrame;
    /// <summary>
    /// Holds the world-space aim point during OnRender, then its screen coordinates, which
    /// RenderHUD uses to center every crosshair.
    /// </summary>
    MVector TurrentShootAt;
    /// <summary>
    /// Network mouse updates that arrive within 0.5 seconds after this time are ignored.
    /// </summary>
    float LastBoardTime;
    /// <summary>
    /// Smoothed distance from the camera pivot to the third-person camera, carried from one
    /// UpdateCamera call to the next.
    /// </summary>
    public float CamerInterpolateDistance;
    /// <summary>
    /// Yaw plus pitch; GetShootRotation returns this same instance.
    /// </summary>
    MMatrix cameraRotation = new MMatrix();

    public TurretGunnerSeat(Vehicle owner)
        : base(owner)
    {
        CallPlayerWeaponRenderHUD = false;
        // Pitch limits in degrees, enforced on mousePitch in ProcessInput.
        maxRotY = 40;
        minRotY = -40;
        TurrentShootAt = new MVector(0, 0, 0);
        this.MyHitBox = new Vehicle.SeatHitBox(this, HitBoxSizeDefaultPassenger);
        this.MyWeaponSystem = new BuggyGunnerRocketWeapon(this);
    }

    public override int GetHurtAnimation()
    {
        return Passenger.AnimHurtTurretGunner;
    }

    public override void SetupEntryPoints()
    {
        // Entry point 3 units behind the vehicle origin, with extent vector (0.5, 2, 0.5).
        base.AddEntryPoint(new Vehicle.SeatEntryPoint(this, new MVector(0, 0, -3), new MVector(1f / 2f, 4f / 2f, 1f / 2f)));
    }

    public override void OnRender(MCamera camera)
    {
        // Only the local gunner's client updates the aim point; otherwise TurrentShootAt keeps its
        // last value.
        if (Occupied() && Passenger.IsLocalPlayer)
        {
            MCollisionInfo CollInfo = new MCollisionInfo();
            float weaponRange = 100;

            MVector start = GetShootLocation();
            MMatrix rotation = GetShootRotation();
            MVector pos = start;
            MVector dir = rotation.GetDir();
            // The ray runs 100 units along the aim direction; the first hit, or else the ray's
            // end, becomes the aim point.
            MVector end = pos + dir * weaponRange;

            if (Owner.MyWorld.CollisionCheckRay(Owner, pos, end, MCheckType.CheckTypeVisibility, CollInfo))
            {
                TurrentShootAt = new MVector(CollInfo.point);
            }
            else
            {
                TurrentShootAt = new MVector(end);
            }

            TurrentShootAt = camera.GetCoords_ScreenFromWorld(TurrentShootAt, true);
        }

        base.OnRender(camera);
    }

    public override void RenderHUD()
    {
        // Outer 64x48 machine-gun crosshair, centered on the projected aim point.
        MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, 180), (int)TurrentShootAt.x - 32, (int)TurrentShootAt.y - 24, 64, 48, CFTruck.CrosshairMGun, MBlendMode.BLEND_SRC_ALPHA, MBlendMode.BLEND_DEST_ALPHA);
        BuggyGunnerRocketWeapon BWS = (BuggyGunnerRocketWeapon)MyWeaponSystem;

        if (BWS.ReloadingRockets)
        {
            // Remaining reload time as a share of the wait, scaled to 0–90 degrees and truncated.
            // With 1.5 s left of a 3 s wait, rotation is 45 and alpha is 90. The clamps cover
            // timers outside the wait.
            float rotation = (int)(BWS.RocketReloadTimeLeft / BWS.RocketReloadTimeWait * 90.0f);
            if (rotation > 90)
            {
                rotation = 90;
            }
            if (rotation < 0)
            {
                rotation = 0;
            }

            float alpha = rotation / 90.0f * 180.0f;

            MCanvas.RotatedBox(MHelpers.ColorFromRGBA(200, 200, 200, (int)alpha), (int)TurrentShootAt.x - 24, (int)TurrentShootAt.y - 24, 48, 48, rotation, CFTruck.CrosshairMGunBRockets[3], MBlendMode.BLEND_SRC_ALPHA, MBlendMode.BLEND_DEST_ALPHA);
        }
        else
        {
            // Periods of the wait elapsed since reload began. The rocket icon is fully opaque
            // (255) until 1.05 periods have passed, then 180. Frames are indexed by RocketsLeft -
            // 1, so one rocket left uses frame 0.
            float timeleft = (MHelpers.Seconds - BWS.RocketReloadTimeBegin) / BWS.RocketReloadTimeWait;
            int alpha;
            if (timeleft < 1.05f)
            {
                alpha = 255;
            }
            else
            {
                alpha = 180;
            }
            MCanvas.Box(MHelpers.ColorFromRGBA(200, 200, 200, alpha), (int)TurrentShootAt.x - 24, (int)TurrentShootAt.y - 24, 48, 48, CFTruck.CrosshairMGunBRockets[BWS.RocketsLeft - 1], MBlendMode.BLEND_SRC_ALPHA, MBlendMode.BLEND_DEST_ALPHA);
        }

        int MouseOverNetworkActorID = ((PlayerBase)Passenger).MouseOverNetworkActorID;
        MNetworkActor MouseOverNetworkActor = null;

        // Negative IDs mean nothing is hovered; other values are narrowed to ushort for the
        // lookup.
        if (MouseOverNetworkActorID > -1)
        {
            MouseOverNetworkActor = MNetworkActor.FindFromID((ushort)MouseOverNetworkActorID);
        }

        // The health overlay appears only for destroyable actors with positive max health and a
        // non-empty ToString.
        if (MouseOverNetworkActor != null && MouseOverNetworkActor is Destroyable && ((Destroyable)MouseOverNetworkActor).GetMaxHealth() > 0 && MouseOverNetworkActor.ToString().Length > 0)
        {
            Destroyable MouseOverDestroyable = (Destroyable)MouseOverNetworkActor;
            uint color = DefaultCrosshairColor;
            if (this.Passenger.IsEnemy(MouseOverDestroyable))
            {
                color = MHelpers.ColorFromRGBA(200, 60, 60, 160);
            }
            else if (this.Passenger.IsAlly(MouseOverDestroyable))
            {
                color = MHelpers.ColorFromRGBA(60, 200, 60, 160);
            }
            // The health fraction is scaled to a frame index and clamped at 0. With 10 frames,
            // 0.55 gives int(5.5) - 1 = 4, and a full 1.0 gives frame 9.
            int health = (int)(MouseOverDestroyable.GetHealthPercent() * CFTruck.CrosshairMGunB.Length) - 1;
            if (health < 0)
            {
                health = 0;
            }
            MCanvas.Box(color, (int)TurrentShootAt.x - 32, (int)TurrentShootAt.y - 24, 64, 48, CFTruck.CrosshairMGunB[health], MBlendMode.BLEND_SRC_ALPHA, MBlendMode.BLEND_DEST_ALPHA);
        }

        base.RenderHUD();
    }

    public override void GetPassengerAnimations(ref int UpperBodyAnimation, ref int LowerBodyAnimation)
    {
        UpperBodyAnimation = Passenger.AnimIdleGunner;
        LowerBodyAnimation = Passenger.AnimIdleGunner;
    }

    public void SetCanonModelFrame(MModelFrame model)
    {
        CanonModelFrame = model;
    }

    public override bool UnBoardPawn(MVector ExitLocation)
    {
        // After a successful unboard, curRotX is converted from the world-heading form used while
        // occupied to the vehicle-relative form that buildCurRelativeRotation uses for an empty
        // seat. This keeps the turret pointing where it was.
        if (base.UnBoardPawn(ExitLocation))
        {
            float yaw = 0;
            float pitch = 0;
            Owner.Rotation.GetDir().GetAngles(ref yaw, ref pitch);
            curRotX -= 180 + yaw;
            ((CFTruck)Owner).PlayGunnerUnboardSound();

            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool BoardPawn(Pawn pawn)
    {
        // Captured before base.BoardPawn while the seat is still empty, so it reflects the
        // vehicle-relative curRotX.
        turretRotation = buildCurRelativeRotation();

        if (base.BoardPawn(pawn))
        {
            LastBoardTime = MHelpers.Seconds;
            curRotY = 0;

            float pitch = 0;
            // Turns the turret's current heading into world yaw plus 180, the occupied form of
            // curRotX.
            turretRotation.GetDir().GetAngles(ref curRotX, ref pitch);
            curRotX += 180;
            Owner.Rotation.Copy(Rotation);
            // Rebuilt because curRotX has just changed form.
            turretRotation = buildCurRelativeRotation();
            Passenger.PlayAnimation(Passenger.AnimBoardGunner, 0.15f, 1.0f, true, false);
            Passenger.SetBoardVehicleTime(Passenger.MyModel.GetDuration(Passenger.AnimBoardGunner));

            if (Passenger is PlayerBase)
            {
                ((PlayerBase)Passenger).SetVehicleAnimationTransformTime(1.0f);
            }

            ((CFTruck)Owner).PlayGunnerBoardSound();

            if (Passenger.IsLocalPlayer)
            {
                // Seeds the local mouse state with level pitch and the new yaw, so the next
                // ProcessInput continues from the current heading without a jump.
                MInput.mousePitch = 0;
                MInput.mouseYaw = curRotX;
                
                MCameraHandler.moveToView(0.65f, Owner.Location, Owner.Rotation);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    public override void Tick()
    {
        base.Tick();

        // The seat follows the owner every tick; the server returns before the client-only
        // interpolation.
        Location = Owner.Location;
        Owner.Rotation.Copy(Rotation);

        if (Owner.MyWorld.IsServer)
        {
            return;
        }

        Client_UpdateInterpolations();
    }

    public override void CheckControlPresses()
    {
        // Fire states are forwarded on every call; activate and suicide are sent only when first
        // pressed.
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
    }

    public MMatrix GetTurretFrameTransformation()
    {
        MMatrix rotation = buildCurRelativeRotation();
        // m3 holds the translation, which puts the turret frame at the pivot.
        rotation.m3 = Owner.Location + Owner.Rotation * TurretModelOffset;
        return rotation;
    }

    private MMatrix buildCurRelativeRotation()
    {
        MMatrix rotation = null;

        // An empty seat treats curRotX as yaw relative to the vehicle.
        if (!Occupied())
        {
            rotation = MMatrix.LookTowards(MVector.MakeDirection(curRotX, 0, 0)) * Owner.Rotation;
        }
        else
        {
            // An occupied seat treats curRotX as world yaw. It rotates by the difference from the
            // vehicle heading plus 180. For example, with vehicle yaw 30 and curRotX 210, the turn
            // is 0 and the result equals the vehicle's rotation.
            rotation = new MMatrix(Owner.Rotation);
            float yaw = 0;
            float pitch = 0;
            rotation.GetDir().GetAngles(ref yaw, ref pitch);
            yaw += 180;
            rotation.RotateY(-(curRotX - yaw));
        }

        return rotation;
    }

    private MMatrix buildCurCameraRelativeRotation()
    {
        MMatrix rotation = buildCurRelativeRotation();
        // Pitch is applied after yaw and negated, so positive curRotY turns the aim the opposite
        // way to the matrix's X rotation.
        rotation.RotateX(-curRotY);
        return rotation;
    }

    public float GetMachineGunPitchRotation()
    {
        return curRotY;
    }

    public override MVector GetCharacterOffset()
    {
        return Owner.Location + Owner.Rotation * TurretModelOffset + turretRotation * CharacterModelOffset;
    }

    public override MVector GetHitBoxOffset()
    {
        return Owner.Location + Owner.Rotation * TurretModelOffset + turretRotation * HitBoxOffset;
    }

    public override MVector GetShootLocation()
    {
        // Muzzle position: the cannon frame's translation pushed forward along the aim.
        return CanonModelFrame.CombinedTransformationMatrix.m3 + GetShootRotation() * shootLocationOffset;
    }

    public MVector GetShooterLocation()
    {
        return Owner.Rotation * shooterLocationOffset + Owner.Location;
    }

    public override MMatrix GetShootRotation()
    {
        return cameraRotation;
    }

    protected override bool GetUnboardOffset(int index, ref MVector returnPosVec, ref MVector returnRotVec)
    {
        // Index 0 is the left exit and 1 the right exit. Any other index returns false and leaves
        // both vectors untouched.
        switch (index)
        {
            case 0:
                //Left
                returnPosVec.Set(-2.5f, 1.5f, -2.75f);
                returnRotVec.Set(-1, 0, 0);
                return true;

            case 1:
                //Right
                returnPosVec.Set(2.75f, 1.5f, 0);
                returnRotVec.Set(0, 0, 1);
                return true;
        }
        return false;
    }

    public override void ProcessInput()
    {
        // Yaw is unbounded; only pitch is clamped to the seat limits.
        MInput.mouseYaw += TurningSpeed * MInput.MouseDeltaX;
        MInput.mousePitch += TurningSpeed * MInput.MouseDeltaY;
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
        cameraRotation = buildCurCameraRelativeRotation();

        if (!Owner.MyWorld.IsServer)
        {
            // The client sends its mouse state to the server, which applies it through
            // Server_HandleNetworkMouseUpdate.
            MInput.Client_SendMouseUpdate(null);
        }

        CheckControlPresses();
    }

    private MVector getThirdPersonCameraPos()
    {
        // The pivot is 1 unit behind and 1 above the shooter location. The ideal camera spot is 4
        // behind and 2 above, so IdealLength is about √10 ≈ 3.16 when dir and up are orthonormal.
        MVector playerPosition = GetShooterLocation() + cameraRotation.GetDir() * -1 + cameraRotation.GetUp() * 1;

        MVector idealOffset = GetShooterLocation() + cameraRotation.GetDir() * -4 + cameraRotation.GetUp() * 2;

        float IdealLength = (idealOffset - playerPosition).Length();

        MCollisionInfo CollInfo = new MCollisionInfo();

        // The ray reaches 0.38 past the ideal spot. Together with the 0.38 subtracted at the end,
        // this keeps the camera that far from any surface it hits.
        if (Owner.MyWorld.CollisionCheckRay(Owner, playerPosition, idealOffset - 0.38f * (playerPosition - idealOffset).Normalized(), MCheckType.CheckTypeVisibility, CollInfo))
        {
            idealOffset = CollInfo.point;

        }
        // Exponential smoothing at a rate of 10 per second; at 60 fps about 17% of the gap closes
        // each frame. The result is clamped to 0..IdealLength.
        CamerInterpolateDistance += ((playerPosition - idealOffset).Length() - CamerInterpolateDistance) * MHelpers.DeltaTime * 10.0f;
        if (CamerInterpolateDistance < 0)
        {
            CamerInterpolateDistance = 0;
        }
        if (CamerInterpolateDistance > IdealLength)
        {
            CamerInterpolateDistance = IdealLength;
        }

        return (idealOffset - playerPosition).Normalized() * (CamerInterpolateDistance - 0.38f) + playerPosition;
    }

    private MVector getThirdPersonCameraLookAtPos()
    {
        // The camera looks at a point 20 units ahead along the aim.
        return GetShooterLocation() + cameraRotation.GetDir() * 20;
    }

    public override void UpdateCamera()
    {
        Location = Owner.Location;
        Rotation = Owner.Rotation;
        cameraRotation = buildCurCameraRelativeRotation();

        Passenger.Location = GetCharacterOffset();
        MVector cameraLoc = getThirdPersonCameraPos();
        MVector cameraLookAt = getThirdPersonCameraLookAtPos();

        float fovDegreesAngle = 90;

        // While the weapon fires, both the camera position and its target jitter randomly.
        if (MyWeaponSystem.IsFiring)
        {
            cameraLoc.x += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            cameraLoc.y += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            cameraLoc.z += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;

            cameraLookAt.x += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            cameraLookAt.y += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            cameraLookAt.z += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
        }
        MMatrix viewMatrix = MMatrix.LookAt(cameraLoc, cameraLookAt, cameraRotation.GetUp());

        // The inverse of the look-at matrix is passed as the camera transform.
        MCameraHandler.UpdateDestView(cameraLoc, viewMatrix.Inverse(), 0.0f, fovDegreesAngle);
    }

    public override void SERVERclearKeys()
    {
        base.SERVERclearKeys();
    }

    public override void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch)
    {
        // For half a second after boarding, stale client angles cannot overwrite those set in
        // BoardPawn.
        if (MHelpers.Seconds - LastBoardTime < 0.5f)
        {
            return;
        }

        curRotX = mouseYaw;
        curRotY = mousePitch;

        turretRotation = buildCurRelativeRotation();
        cameraRotation = buildCurCameraRelativeRotation();
    }

    public override void PostTick()
    {
        base.PostTick();

        // Rebuilt every post-tick so the turret follows the vehicle's movement even without input.
        turretRotation = buildCurRelativeRotation();
        cameraRotation = buildCurCameraRelativeRotation();


        if (Occupied())
        {
            Owner.Location.Copy(Location);
            // Gives the passenger the turret's yaw-only rotation. The passenger is pinned at the
            // character offset, kept visible and ghosted, given zero velocity, and its model
            // transform is set directly.
            turretRotation.Copy(Passenger.VehicleNoPitchRotation);

            Passenger.Rotation = Passenger.VehicleNoPitchRotation;
            Passenger.Location = GetCharacterOffset();

            Passenger.IsHidden = false;
            Passenger.GhostObject = true;
            Passenger.Velocity.Set(0, 0, 0);

            Passenger.MyModel.SetTransform(Passenger.Rotation, Passenger.Location);
        }
    }

    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        if (Occupied())
        {
            // All three message writers use this layout: type 53, seat index, curRotX, curRotY.
            // Tick messages are unreliable and sent only while occupied.
            byte messTPE = 53;
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), messTPE);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
            Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), curRotX);
            Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), curRotY);
        }
    }

    public override void Server_MakeSpawnMessages()
    {
        byte messTPE = 53;
        // Spawn and join messages are written whether or not the seat is occupied.
        Owner.WriteMessageType(messTPE, MNetworkActor.PACKET_SPAWN);
        Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
        Owner.WriteFloat(curRotX, MNetworkActor.PACKET_SPAWN);
        Owner.WriteFloat(curRotY, MNetworkActor.PACKET_SPAWN);
    }

    public override void Server_MakeOnJoinSynchMessages(MNetworkClient client, MNetworkActorPackets packet)
    {
        byte messTPE = 53;
        Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), messTPE);
        Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
        Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), curRotX);
        Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), curRotY);
    }

    /// <summary>
    /// The seat position is 2 units behind the vehicle origin, in the owner's frame.
    /// </summary>
    static MVector seatOffsetVec = new MVector(0, 0, -2);
    public override MVector GetSeatOffset()
    {
        return Owner.Location + Owner.Rotation * seatOffsetVec;
    }

    public override string GetSeatName()
    {
        return "Turret Gunner Seat";
    }

    public override bool DisplaysPawnWeapon()
    {
        return false;
    }

    public override int GetPassengerUnboardAnimation()
    {
        return Passenger.AnimUnboardGunner;
    }
}

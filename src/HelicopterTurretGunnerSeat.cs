/*
 * Runs a helicopter turret gunner seat: mouse movement becomes clamped yaw and pitch, which are
 * turned into turret and camera rotations relative to the helicopter's rotation. Clients send
 * those angles to the server, which rebuilds the same rotations and sends the angles back out in
 * tick, spawn and join messages. On the local player's client, OnRender casts a ray along the
 * turret frame and projects the hit to the screen, where RenderHUD draws the crosshair, tinted and
 * framed by the actor under the mouse. Boarding and unboarding place the passenger, pick
 * animations, move the camera view and set the helicopter's sound state, while UpdateCamera builds
 * a collision-aware third-person view.
 */
using ScriptingSystem;
using CellFactor;

using static Vehicle;

public class HelicopterTurretGunnerSeat : Seat {

    /// <summary>
    /// Scales mouse deltas into yaw and pitch; it is also reused as the camera shake amplitude
    /// while firing and as the unboard animation's second argument.
    /// </summary>
    private const float TurningSpeed = 0.1f;

    /// <summary>
    /// Only FTurret is read here: its combined transformation supplies the shot origin, direction
    /// and rotation and the HUD aim ray.
    /// </summary>
    public MModelFrame FBase, FBody, FTurret;
    public float TurretRotation;

    /// <summary>
    /// Chooses the right-side boarding animation when true, the left-side one otherwise.
    /// </summary>
    public bool PlayRight;

    /// <summary>
    /// Smoothed distance from the camera pivot, kept between zero and the full pivot-to-destination
    /// distance in getThirdPersonCameraPos.
    /// </summary>
    public float CamerInterpolateDistance = 0.0f;

    private static uint DefaultCrosshairColor = MHelpers.ColorFromRGBA(200, 200, 200, 160);

    private static MVector shootLocationOffset = new MVector(0.0f, 0.0f, 0.3f);
    /// <summary>
    /// Rotated by the helicopter's rotation and added to its location in GetSeatOffset; the
    /// passenger model uses characterOffset instead.
    /// </summary>
    private static MVector seatOffsetVec = new MVector(0,-0.7f, -0.2f);

    /// <summary>
    /// Both slots are reported as -1 rather than an animation index; BoardPawn and UnBoardPawn play
    /// the gunner animations directly.
    /// </summary>
    public override void GetPassengerAnimations(ref int UpperBodyAnimation, ref int LowerBodyAnimation) {
        UpperBodyAnimation = -1;
        LowerBodyAnimation = -1;
    }

    /// <summary>
    /// Holds a world point only briefly inside OnRender; after projection its x and y are screen
    /// coordinates, which RenderHUD uses as the crosshair centre.
    /// </summary>
    private MVector TurrentShootAt;

    private MMatrix cameraRotation = new MMatrix();

    private MVector characterOffset = new MVector(0.0f, -0.85f, -0.55f);

    public HelicopterTurretGunnerSeat(Vehicle owner)
        : base(owner) {
        TurrentShootAt = new MVector(0, 0, 0);

        // ProcessInput clamps mousePitch to minRotY..maxRotY (0 to 80) and mouseYaw to
        // minRotX..maxRotX (-60 to 60).
        maxRotY = 80;
        minRotY = 0;
        maxRotX = 60;
        minRotX = -60;

        // The crosshair is drawn by this seat's RenderHUD, not by the passenger's weapon.
        CallPlayerWeaponRenderHUD = false;
        MyWeaponSystem = new HelicopterTurretWeapon(this);
    }

    public override void SetupEntryPoints() {
        // Two entry points mirrored at plus and minus 1.7 on x, with the same extent.
        AddEntryPoint(new SeatEntryPoint(this, new MVector(1.7f, 0.0f, -0.5f), new MVector(0.7f, 2, 0.7f)));
        AddEntryPoint(new SeatEntryPoint(this, new MVector(-1.7f, 0.0f, -0.5f), new MVector(0.7f, 2, 0.7f)));
    }

    public override void OnRender(MCamera camera) {
        if(Occupied()) {

            // Only the local player's client updates the crosshair target; elsewhere
            // TurrentShootAt keeps its last value.
            if(Passenger.IsLocalPlayer) {
                MCollisionInfo rayResult = new MCollisionInfo();
                float maxsearch = 400f;

                MVector start, stop;

                // The ray starts one unit along the turret frame's negated direction axis, the
                // same point GetShootLocation returns, and reaches 400 units out.
                start = FTurret.CombinedTransformationMatrix.m3 + -FTurret.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * 1f;
                MVector dir = -FTurret.CombinedTransformationMatrix.GetRotationMatrix().GetDir();
                stop = start + dir * maxsearch;

                // On a miss the ray's end point is used, so the crosshair still marks the aim line
                // at maximum range.
                if(Owner.MyWorld.CollisionCheckRay(Owner, start, stop, MCheckType.CLOSEST, rayResult)) {
                    TurrentShootAt = new MVector(rayResult.point);
                }
                else {
                    TurrentShootAt = new MVector(stop);
                }

                TurrentShootAt = camera.GetCoords_ScreenFromWorld(TurrentShootAt, true);
            }
        }


        base.OnRender(camera);
    }

    public override void RenderHUD() {
        // The 48 by 36 box is offset by half its width and height (24 and 18) so it is centred on
        // the projected point.
        MCanvas.Box(MHelpers.ColorFromRGBA(160, 160, 160, 180), (int)TurrentShootAt.x-24, (int)TurrentShootAt.y-18, 48, 36, CFHelicopter.CrosshairMGun, MBlendMode.TRANSPARENT_ALPHA, MBlendMode.ONE);

        // The cast requires the passenger to be a PlayerBase; a negative ID means nothing is under
        // the mouse.
        int testnetactorid = ((PlayerBase)Passenger).MouseOverNetworkActorID;
        
        MNetworkActor netactor = null;
        if(testnetactorid > -1) {
            netactor = MNetworkActor.FindFromID((ushort)testnetactorid);
        }

        // The health overlay is drawn only for a Destroyable with positive max health and a
        // non-empty ToString.
        if(netactor != null && netactor is Destroyable && ((Destroyable)netactor).GetMaxHealth() > 0 && netactor.ToString().Length > 0) {
            Destroyable d = (Destroyable)netactor;
            uint col = DefaultCrosshairColor;

            //enemy or ally
            if(Passenger.IsEnemy(d)) {
                // Red for enemies, green for allies, and the default grey for anything that is
                // neither.
                col = MHelpers.ColorFromRGBA(200, 60, 60, 160);
            }
            else if(Passenger.IsAlly(d)) {
                col = MHelpers.ColorFromRGBA(60, 200, 60, 160);
            }

            // Maps health to a frame: with 10 frames, 55% gives 5.5, truncated to 5, minus 1 is 4;
            // full health gives 9, and under 10% gives -1, clamped to 0 below.
            int index = (int)(d.GetHealthPercent() * CFHelicopter.CrosshairMGunB.Length) - 1;

            if(index < 0) index = 0;

            MCanvas.Box(col, (int)TurrentShootAt.x - 24, (int)TurrentShootAt.y - 18, 48, 36, CFHelicopter.CrosshairMGunB[index], MBlendMode.TRANSPARENT_ALPHA, MBlendMode.ONE);
        }

        base.RenderHUD();
    }

    public override bool BoardPawn(Pawn pawn) {
        // Nothing is changed unless the base seat accepts the pawn.
        if(base.BoardPawn(pawn)) {

            ((CFHelicopter)Owner).PassengerJustEntered();
            ((CFHelicopter)Owner).DuskHawkerSoundState = eCFHelicopterSoundStates.ENTER;

            if(pawn is PlayerBase) {
                ((PlayerBase)pawn).IgnoreVehicleBoardInterpolations(true);
            }

            
            // Seat, turret and camera rotations start out matching the helicopter's rotation.
            Owner.Rotation.Copy(Rotation);
            Owner.Rotation.Copy(turretRotation);
            Owner.Rotation.Copy(cameraRotation);

            GetSeatOffset().Copy(Location);

            // Resets the local yaw, pitch and the global mouse accumulators so the turret starts
            // centred instead of at the last seat's angles.
            if(pawn.IsLocalPlayer) {
                curRotX = 0;
                curRotY = 0;
                MInput.mouseYaw = 0;
                MInput.mousePitch = 0;
            }

            // MMatrix is a reference type, so this makes the passenger share the seat's rotation
            // object; later copies into Rotation move the passenger as well.
            Passenger.Rotation = Rotation;
            Rotation.Copy(Passenger.VehicleNoPitchRotation);

            // The passenger starts at the seat offset for the boarding animation; PreRender later
            // moves it to the character offset.
            Passenger.Location = GetSeatOffset();
            Passenger.MyModel.SetTransform(Passenger.Rotation, Passenger.Location);

            if(PlayRight) {
                Passenger.PlayAnimation(Passenger.AnimBoardDHGunnerR, 0, 1.0f, true, false);
                // The boarding time is set to the length of the chosen animation.
                Passenger.SetBoardVehicleTime(Passenger.MyModel.GetDuration(Passenger.AnimBoardDHGunnerR));
            }
            else {
                Passenger.PlayAnimation(Passenger.AnimBoardDHGunnerL, 0, 1.0f, true, false);
                Passenger.SetBoardVehicleTime(Passenger.MyModel.GetDuration(Passenger.AnimBoardDHGunnerL));
            }


            if(Passenger.IsLocalPlayer) {
                // Moves the local player's view to the helicopter's frame over 0.65.
                MCameraHandler.moveToView(0.65f, Owner.Location, Owner.Rotation);
            }

            return true;

        }
        return false;
    }

    public override bool UnBoardPawn(MVector ExitLocation) {
        
        bool ret = false;
        if(Occupied()) {

                // A dead passenger cannot unboard; the return happens before the sound, hit-box
                // and key cleanup below.
                if(Passenger.IsDead()) {
                    return false;
                }

                if(Passenger is PlayerBase) {
                    ((PlayerBase)Passenger).IgnoreVehicleBoardInterpolations(false);
                }

                // A non-zero ExitLocation is used as given; a zero vector means the exit must be
                // chosen here.
                if(ExitLocation.Length() > 0) {
                    Passenger.Location = ExitLocation;
                } else {
                    
                    // Only the server picks an exit transformation; on a client with a zero
                    // ExitLocation the passenger's location is left as it is.
                    if(Owner.MyWorld.IsServer) {

                        MMatrix ExitTransformation = null;
                        // With no free exit the player is told and false is returned, leaving the
                        // passenger seated.
                        if(GetAvailableExitTransformation(ref ExitTransformation) == false) {
                            if(Passenger is Player) {
                                MServer.SendGameMessage(((Player)Passenger).MyNetworkClient, "No room to exit vehicle.");
                            }
                            return false;
                        }
                        Passenger.Server_SetLocation(ExitTransformation.m3);
                        Passenger.Server_SetRotation(ExitTransformation.GetRotationMatrix());
                    }
                }
                
                if(Passenger.IsLocalPlayer)
                    MCameraHandler.moveToView(0.65f, MHelpers.NullVector, MHelpers.IdentityMatrix);

                // Boarding animation weights are zeroed so they do not blend into the unboard
                // animation.
                Passenger.MyModel.SetAnimationWeight(Passenger.AnimBoardDHGunnerR, 0.0f, 0);
                Passenger.MyModel.SetAnimationWeight(Passenger.AnimBoardDHGunnerL, 0.0f, 0);
                // GetPassengerUnboardAnimation reads Passenger, so these calls must stay before
                // Passenger is set to null.
                Passenger.PlayAnimation(GetPassengerUnboardAnimation(),TurningSpeed*1.0f, 1.0f, true, false);
                Passenger.SetUnBoardVehicleTime(Passenger.MyModel.GetDuration(GetPassengerUnboardAnimation()));
                Passenger.UnBoardVehicle(Owner);

                if(Passenger is PlayerBase) {
                    ((PlayerBase)Passenger).SetVehicleAnimationTransformTime(Passenger.MyModel.GetDuration(GetPassengerUnboardAnimation()));
                }

                Passenger = null;
                ret = true;
        }


        // These steps run even when the seat was empty and ret stays false.
        if(MyHitBox != null) {
            MyHitBox.GhostObject = true;
        }

        SERVERclearKeys();

        ((CFHelicopter)Owner).PassengerJustEntered();
        ((CFHelicopter)Owner).DuskHawkerSoundState = eCFHelicopterSoundStates.EXIT;

        return ret;
    }

    public override int GetPassengerUnboardAnimation() {
        return Passenger.AnimUnBoardDHGunner;
    }

    public override void Tick() {
        base.Tick();
        // The seat's location follows the helicopter each tick.
        Location = new MVector(GetSeatOffset());
        Owner.Rotation.Copy(Rotation);

        if(Owner.MyWorld.IsServer) {

        } else {
            
            Client_UpdateInterpolations();
        }
    }

    public override void CheckControlPresses() {

        // Fire keys are sent as a held state every call; activate and suicide are sent only on the
        // frame they are first pressed.
        Input.SendControlState(Passenger, GameInput.KEY_FIRE);
        Input.SendControlState(Passenger, GameInput.KEY_ALTFIRE);

        if(Input.ControlJustPressed(GameInput.KEY_ACTIVATE)) {
            Input.SendControlPress(Passenger, GameInput.KEY_ACTIVATE,true);
        }

        if(Input.ControlJustPressed(GameInput.KEY_SUICIDE)) {
            Input.SendControlPress(Passenger, GameInput.KEY_SUICIDE, true);
        }
    }

    private MMatrix buildCurRelativeRotation() {
        // Only curRotX feeds the turret's local direction; the camera version below also uses
        // curRotY. Multiplying by the owner's rotation makes both follow the helicopter.
        MVector localRot = MVector.MakeDirection(curRotX, 0, 0);
        MMatrix localToWorld = MMatrix.LookTowards(localRot);
        MMatrix out_rotation = localToWorld * Owner.Rotation;
        return out_rotation;
    }

    private MMatrix buildCurCameraRelativeRotation() {
        MVector localRot = MVector.MakeDirection(curRotX, curRotY, 0);
        MMatrix localToWorld = MMatrix.LookTowards(localRot);
        MMatrix out_rotation = localToWorld * Owner.Rotation;
        return out_rotation;
    }

    public override MVector GetCharacterOffset() {
        return (Owner.Location + Owner.Rotation * characterOffset);
    }

    public override MVector GetShootLocation() {
        return FTurret.CombinedTransformationMatrix.m3 + -FTurret.CombinedTransformationMatrix.GetRotationMatrix().GetDir() * 1f;
    }

    public override MMatrix GetShootRotation() {
        return FTurret.CombinedTransformationMatrix.GetRotationMatrix();
    }

    public override MVector GetShootDir() {
        return -FTurret.CombinedTransformationMatrix.GetRotationMatrix().GetDir();
    }

    /// <summary>
    /// Index 0 exits on the negative-x side and index 1 on the positive-x side, each facing
    /// outward; any other index returns false.
    /// </summary>
    protected override bool GetUnboardOffset(int index, ref MVector returnPosVec, ref MVector returnRotVec) {
        switch(index) {
            default:
                return false;
            case 0:
                returnPosVec.Set(-2.75f, 0 + 0.5f, 0.0f);
                returnRotVec.Set(-1f, 0, 0);
                return true;

            case 1:
                returnPosVec.Set(2.75f, 0 + 0.5f, 0.0f);
                returnRotVec.Set(1f, 0, 0);
                return true;
        }
    }

    public override void ProcessInput() {

        // Example: with TurningSpeed 0.1, a mouse delta of 50 adds 5 to the yaw, which the clamps
        // below then hold within -60..60.
        MInput.mouseYaw += TurningSpeed * MInput.MouseDeltaX;
        MInput.mousePitch += TurningSpeed * MInput.MouseDeltaY;

        if(MInput.mousePitch > maxRotY)
            MInput.mousePitch = maxRotY;
        if(MInput.mousePitch < minRotY)
            MInput.mousePitch = minRotY;
        if(MInput.mouseYaw > maxRotX)
            MInput.mouseYaw = maxRotX;
        if(MInput.mouseYaw < minRotX)
            MInput.mouseYaw = minRotX;

        curRotX = MInput.mouseYaw;
        curRotY = MInput.mousePitch;




        turretRotation = buildCurRelativeRotation();
        cameraRotation = buildCurCameraRelativeRotation();

        // Clients forward the clamped angles; the server applies them in
        // Server_HandleNetworkMouseUpdate.
        if(!Owner.MyWorld.IsServer) {
            MInput.Client_SendMouseUpdate();
        }

        CheckControlPresses();
    }

    private MVector getThirdPersonCameraPos() {

        // The pivot sits 2 units along the helicopter's negated direction axis and 2 up; the
        // destination uses 5 and 5, so the full distance is about 4.24 when the axes are
        // orthonormal.
        MVector transCenter = Owner.Location + Owner.Rotation.GetDir() * -2.0f + Owner.Rotation.GetUp() * 2.0f;
        MVector dest = Owner.Location + Owner.Rotation.GetDir() * -5.0f + Owner.Rotation.GetUp() * 5.0f;

        float destCamDist = (dest - transCenter).Length();

        MCollisionInfo rayResult = new MCollisionInfo();

        // The ray runs 0.38 past the destination and only tests static geometry; a hit pulls the
        // destination in to the hit point.
        if(Owner.MyWorld.CollisionCheckRay(Owner, transCenter, dest - 0.38f * (transCenter - dest).Normalized(), MCheckType.STATIC, rayResult)) {
            dest = rayResult.point;
        }

        // Moves the distance toward its target at a rate of 10 per second, e.g. 16% of the gap at
        // a 0.016 delta, then clamps it.
        CamerInterpolateDistance += ((transCenter - dest).Length() - CamerInterpolateDistance) * MHelpers.DeltaTime * 10f;

        if(CamerInterpolateDistance < 0.0f)
            CamerInterpolateDistance = 0.0f;
        if(CamerInterpolateDistance > destCamDist)
            CamerInterpolateDistance = destCamDist;

        // The camera stays 0.38 short of the smoothed distance, e.g. 3.86 at the full 4.24,
        // keeping it off the surface that was hit.
        MVector ret = (dest - transCenter).Normalized() * (CamerInterpolateDistance - (0.38f)) + transCenter;
        return ret; 
    }

    private MVector getThirdPersonCameraLookAtPos() {

        // The look target is 5 units along the turret's aim line from the helicopter's origin.
        return Owner.Location + -GetShootRotation().GetDir() * 5f;

    }

    public override void UpdateCamera() {
        
        Location = GetSeatOffset();
        // This is a reference assignment, so the seat now shares the helicopter's rotation object.
        Rotation = Owner.Rotation;
        cameraRotation = buildCurCameraRelativeRotation();

        Passenger.Location = GetCharacterOffset();
        float fov = 90.0f;

        MVector transCenter;
        MVector dest;

        transCenter  = getThirdPersonCameraPos();

        dest = getThirdPersonCameraLookAtPos();

        MMatrix ownerMat = new MMatrix(Owner.Rotation);


        // While firing, each coordinate of both points is shifted by up to 0.05 either way.
        if(MyWeaponSystem.IsFiring) {
            transCenter.x += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            transCenter.y += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            transCenter.z += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;

            dest.x += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            dest.y += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
            dest.z += ((float)MHelpers.random.NextDouble() - 0.5f) * TurningSpeed;
        }

        MMatrix lookAt = MMatrix.LookAt(transCenter, dest, ownerMat.GetUp());		//get proper lookat matrix
        // The inverse of the look-at matrix is handed on with the position and a 90 degree field
        // of view.
        MCameraHandler.UpdateDestView(transCenter, lookAt.Inverse(), 0, fov);	//update camera
    }

    public override void SERVERclearKeys() {
        base.SERVERclearKeys();
    }

    /// <summary>
    /// Rebuilds both rotations from the received angles the same way ProcessInput does.
    /// </summary>
    public override void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch) {
        curRotX = mouseYaw;
        curRotY = mousePitch;
        turretRotation = buildCurRelativeRotation();
        cameraRotation = buildCurCameraRelativeRotation();
    }

    /// <summary>
    /// Each frame the passenger is re-placed at the character offset, made visible, ghosted and
    /// given zero velocity so it rides with the helicopter.
    /// </summary>
    public override void PreRender(MCamera camera) {
        base.PreRender(camera);

        if(Occupied()) {
            Owner.Rotation.Copy(Rotation);

            Passenger.Rotation = Rotation;
            Rotation.Copy(Passenger.VehicleNoPitchRotation);

            Passenger.Location = GetCharacterOffset();
            Passenger.IsHidden = false;
            Passenger.GhostObject = true;
            Passenger.Velocity.Set(0, 0, 0);
            Passenger.MyModel.SetTransform(Passenger.Rotation, Passenger.Location);
        }
    }

    /// <summary>
    /// Writes type, seat index, yaw, then pitch on the unreliable channel, only while occupied; the
    /// spawn and join messages use the same order.
    /// </summary>
    public override void Server_MakeTickMessages(MNetworkActorPackets packet) {
        if(Occupied()) {
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Vehicle.MSGID_VEHICLE_SEAT_YAWPITCH);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);

            Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), curRotX);
            Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), curRotY);

        }
        return;
    }

    /// <summary>
    /// Spawn data is written whether or not the seat is occupied.
    /// </summary>
    public override void Server_MakeSpawnMessages() {
        Owner.WriteMessageType(Vehicle.MSGID_VEHICLE_SEAT_YAWPITCH, MNetworkActor.PACKET_SPAWN);
        Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);

        Owner.WriteFloat(curRotX, MNetworkActor.PACKET_SPAWN);
        Owner.WriteFloat(curRotY, MNetworkActor.PACKET_SPAWN);
    }

    /// <summary>
    /// Sends the current angles to a joining client in the spawn packet with the same layout.
    /// </summary>
    public override void Server_MakeOnJoinSynchMessages(MNetworkClient client, MNetworkActorPackets packet) {
        Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Vehicle.MSGID_VEHICLE_SEAT_YAWPITCH);
        Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);

        Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), curRotX);
        Owner.WriteFloat(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), curRotY);
    }

    public override MVector GetSeatOffset() {
        return Owner.Location + Owner.Rotation * seatOffsetVec;
    }

    public override string GetSeatName() {
        return "Helicopter Gunner Seat";
    }

    public override bool DisplaysPawnWeapon() {
        return false;
    }

    public override void Server_HandleNetworkKeyInput(bool isDown, int NetworkKeyHandle) {
        // The base seat handles the key first; the switch below has no cases of its own.
        base.Server_HandleNetworkKeyInput(isDown, NetworkKeyHandle);

        if(!Occupied()) {
            return;
        }

        switch(NetworkKeyHandle) {
            default:
                break;
        }
    }
}

/*
 * Defines a networked, destroyable vehicle made of seats that pawns board and leave. Each seat
 * holds its own passenger, aim state, optional entry-point boxes with fading ground decals, an
 * optional hit box and a weapon-system hook. On the server, activation or a network key press goes
 * through Vehicle.Server_BoardPawn and Server_UnBoardPawn to the chosen Seat, and each change is
 * written as a reliable message tagged with the seat's index; clients replay those messages by
 * indexing Seats directly, so seats must be created in the same order everywhere. Seat rotation,
 * vehicle velocity and location are sent unreliably, and Tick drives every seat, takes the team
 * from the passengers and destroys an abandoned vehicle after 90 seconds.
 */
using System;
using System.Collections.Generic;
using ScriptingSystem;
using CellFactor;

public partial class Vehicle : Destroyable
{
    #region Networking Message Codes
    /// <summary>
    /// Message ids 50 to 58 are the vehicle's own tick and spawn message types, dispatched in
    /// Client_HandleTickMessage and Client_HandleSpawnMessage; any id not matched there falls
    /// through to the base class handler.
    /// </summary>
    protected internal const byte MSGID_VEHICLE_BOARD_PAWN = 50;
    protected internal const byte MSGID_VEHICLE_UNBOARD_PAWN = 51;
    protected internal const byte MSGID_VEHICLE_TOUCHED = 52;
    protected internal const byte MSGID_VEHICLE_SEAT_YAWPITCH = 53;
    protected internal const byte MSGID_VEHICLE_SEAT_ROTATION_MATRIX = 54;
    protected internal const byte MSGID_VEHICLE_HONK = 55;
    /// <summary>
    /// Heads a three-part envelope of seat index, inner message type and payload written by
    /// Server_BeginSeatWeaponSystemMessage, so the inner ids of SeatWeaponSystem can reuse the
    /// values 50 to 52 without clashing with the vehicle's own ids.
    /// </summary>
    public const byte MSGID_VEHICLE_SEATWEAPONSYSTEM_DATA = 56;
    protected internal const byte MSGID_VEHICLE_UNHONK = 57;
    protected internal const byte MSGID_VEHICLE_IMPACTSOUND = 58;
    #endregion

    #region Class
    public static String ClassName = "Vehicle";
    private static bool HasCached = false;
    /// <summary>
    /// Runs the precache once per process: HasCached latches true after the first successful
    /// MPrecacher.Precache call, and the Vehicle constructor calls this on every construction.
    /// </summary>
    public static void Precache()
    {
        if (!HasCached)
            HasCached = MPrecacher.Precache(ClassName, HasCached);
    }
    #endregion
    // Sounds
    private static MSound[] CollisionSounds = new MSound[] { 
        MPrecacher.PrecacheSound(ClassName, "impacts_large1.wav", false), 
        MPrecacher.PrecacheSound(ClassName, "impacts_large2.wav", false), 
        MPrecacher.PrecacheSound(ClassName, "impacts_large3.wav", false), 
        MPrecacher.PrecacheSound(ClassName, "impacts_large4.wav", false), 
        MPrecacher.PrecacheSound(ClassName, "impacts_large5.wav", false), 
        MPrecacher.PrecacheSound(ClassName, "impacts_large6.wav", false), 
        MPrecacher.PrecacheSound(ClassName, "impacts_large7.wav", false) };
    /// <summary>
    /// Count of the seven precached impact sounds, used by PlayImpactSound to pick one of
    /// CollisionSounds at random.
    /// </summary>
    private int nNumCollisionSounds = CollisionSounds.Length;
    /// <summary>
    /// Played at 0.7 volume through EngineSoundEmitter when Seat.BoardPawn succeeds, if a subclass
    /// has assigned it; left null, boarding is silent.
    /// </summary>
    protected MSound BoardSound;
    protected MSound UnboardSound;
    /// <summary>
    /// Vehicle sounds play through this emitter, whose 3D position is refreshed from Location at
    /// the end of every Tick; DisposeResources sets it to null.
    /// </summary>
    protected MSoundEmitter EngineSoundEmitter = new MSoundEmitter();

    /// <summary>
    /// On clients only, any velocity shorter than this is zeroed each Tick, so a vehicle moving at
    /// 0.4 units per second is treated as stopped while one at 0.6 keeps moving.
    /// </summary>
    private const float CLIENT_VEHICLE_VELOCITY_THRESHOLD = 0.5f;
    private const float ExplodOnUnOccupiedTime = 90.0f;       // Time in Seconds that the vehicle will stay on the field WITHOUT a driver before self destructing
    #region Seat System
    public partial class SeatEntryPoint
    {
        /// <summary>
        /// The seat that supplies DecalTexture; the decal is created lazily in OnRender, and only
        /// once that texture exists.
        /// </summary>
        private Seat ownerSeat;

        /// <summary>
        /// Centre of the entry box in vehicle space; CanEnter and OnRender turn it into world space
        /// as vehicle rotation times this vector plus vehicle location.
        /// </summary>
        public MVector PositionLocalToVehicle;
        /// <summary>
        /// Half-sizes of the entry box along the world axes; the x extent also sets the decal size.
        /// </summary>
        public MVector BoxExtents;

        public FXSystemHash EntryDecal;
        /// <summary>
        /// Fade level from 0 to 255, driven by Seat.OnRender and sent as the decal's alpha channel.
        /// </summary>
        public float alphaValue;
        public SeatEntryPoint(Seat OwnerSeat, MVector Postion, MVector Extents)
        {
            ownerSeat = OwnerSeat;
            PositionLocalToVehicle = Postion;
            BoxExtents = Extents;
        }
        public void SetDecal(FXSystemHash EntryDecalIn)
        {
            EntryDecal = EntryDecalIn;
        }
        public void HideDecal()
        {
            if (EntryDecal != null)
            {
                MFXManager.SetEffectHidden(EntryDecal, true);
            }
        }
        /// <summary>
        /// Creates the decal on first use, then places it at the entry point's world position,
        /// tints it white with the current alpha and unhides it; returns early while the seat has
        /// no texture.
        /// </summary>
        public virtual void OnRender(Vehicle owner)
        {
            if (EntryDecal == null && ownerSeat.DecalTexture != null)
                SetDecal(MFXManager.AddSurfaceDecalHash(owner.MyWorld, ownerSeat.DecalTexture, MHelpers.FullBrightColor, MHelpers.NullVector, MHelpers.NullVector, BoxExtents.x, -1, 0));
            if (EntryDecal == null) return;
            MFXManager.SetSurfaceDecalTransformation(EntryDecal, owner.Rotation * PositionLocalToVehicle + owner.Location, MHelpers.NullVector);
            MFXManager.SetSurfaceDecalColor(EntryDecal, MHelpers.ColorFromRGBA(255, 255, 255, (int)alphaValue));
            MFXManager.SetEffectHidden(EntryDecal, false);
        }

        /// <summary>
        /// The box stays aligned to the world axes: only its centre follows the vehicle's rotation,
        /// the extents do not. With an identity rotation, vehicle at (10,0,0), local centre (2,0,0)
        /// and extents (1,1,1), the box spans (11,-1,-1) to (13,1,1), so a pawn at (12,0,0.5) may
        /// enter and one at (14,0,0) may not.
        /// </summary>
        public virtual bool CanEnter(MVector PositionToEnter, MVector Position,MMatrix Rotation)
        {
            MBBox Aabox = new MBBox();
            MVector ActualBoxCenter = Rotation*PositionLocalToVehicle + Position;

            Aabox.Max = ActualBoxCenter + BoxExtents;
            Aabox.Min = ActualBoxCenter - BoxExtents;

            if (Aabox.IsPointInBox(PositionToEnter))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Destroys the decal and clears the reference, so a later OnRender builds a fresh one
        /// instead of using a destroyed effect.
        /// </summary>
        public virtual void DisposeResources()
        {
            if (EntryDecal != null)
            {
                MFXManager.DestroyEffect(EntryDecal);
                EntryDecal = null;
            }
        }
    }

    public partial class Seat
    {
        /// <summary>
        /// Server-side snapshot of a seat's held controls, set from network key messages in
        /// Server_HandleNetworkKeyInput and zeroed by SERVERclearKeys on every board and unboard.
        /// </summary>
        public struct Server_SeatInputs
        {
            public bool WalkForward;
            public bool WalkBackward;
            public bool TurnLeft;
            public bool TurnRight;
            public bool Fire;
            public bool AltFire;
            public bool Brake;

            public float mouseDeltaX; //from the pawns last tick
            public float mouseDeltaY;
        }

        protected internal Vehicle Owner;

        /// <summary>
        /// Position of this seat in Owner.Seats, fixed in the constructor; network messages carry
        /// it as a single byte to name the seat.
        /// </summary>
        public byte SeatIndex;
        public Pawn Passenger;

        // only used on the client
        public MMaterial DecalTexture;
        /// <summary>
        /// Set true by Vehicle.DrawMouseOverInfo while a player who is not an enemy hovers nearby,
        /// and reset to false in PostRender, so decals fade in only while it keeps being set each
        /// frame.
        /// </summary>
        public bool DrawEntryPoints = false;
        /// <summary>
        /// Latches after the first Tick runs SetupEntryPoints, so entry points are built once,
        /// lazily.
        /// </summary>
        public bool EntryPointsInitiated = false;

        /// <summary>
        /// Current yaw and pitch of the seat; clients set them directly or ease them in from
        /// MSGID_VEHICLE_SEAT_YAWPITCH messages.
        /// </summary>
        public float curRotX;
        public float curRotY;
        public float maxRotX;
        public float maxRotY;
        public float minRotX;
        public float minRotY;

        /// <summary>
        /// Returned by GetShootRotation; GetShootDir uses its forward direction as the default aim.
        /// </summary>
        public MMatrix turretRotation = new MMatrix();

        /// <summary>
        /// Yaw and pitch easing state: a total time, the elapsed time, and the full yaw and pitch
        /// change to spread over it, applied in Client_UpdateInterpolations.
        /// </summary>
        protected bool m_InterpYawPitch = false;
        protected float m_InterpYawPitchTotalTime;
        protected float m_InterpYawPitchCurrentTime;
        protected float m_InterpYawTotalStep;
        protected float m_InterpPitchTotalStep;
        /// <summary>
        /// Rotation-matrix easing state, using the same scheme as yaw and pitch but with a whole
        /// matrix difference as the step.
        /// </summary>
        protected bool m_InterpRotation = false;
        protected float m_InterpRotationTotalTime;
        protected float m_InterpRotationCurrentTime;
        protected MMatrix m_InterpRotationTotalStep;

        protected internal static float SERVER_REDUNDANT_SEAT_ROTATION_THRESHOLD = 0.005f; //bandwidth will always be considered more important in this case than precision

        /// <summary>
        /// Holds SeatEntryPoint objects in the order they were added; CheckEntryPoints returns the
        /// index of the first one that contains a point.
        /// </summary>
        public System.Collections.ArrayList seatEntryPoints = new System.Collections.ArrayList();
        
        public Server_SeatInputs m_Server_SeatInputs;
        protected SeatHitBox MyHitBox;

        public SeatWeaponSystem MyWeaponSystem;

        protected static MVector HitBoxSizeDefaultPassenger = new MVector(1.4f, 2.5f, 1.8f);

        /// <summary>
        /// Seat position and orientation. Tick copies Location onto the passenger, and the default
        /// seat, hit-box, character and shoot positions all return it.
        /// </summary>
        public MVector Location = new MVector();
        public MMatrix Rotation = new MMatrix();
        public bool CallPlayerWeaponRenderHUD = true;

        /// <summary>
        /// MHelpers.Seconds at the last successful boarding of this seat, compared with
        /// Owner.TimeBetweenActivates to rate-limit boarding.
        /// </summary>
        public float LastActivateTime;
        public bool useViewDirection = true;
        /// <summary>
        /// Registers the seat with its vehicle. The index is the list count before the add, so the
        /// first seat gets 0 and the second gets 1, matching its slot in Owner.Seats. Seats must
        /// therefore be constructed in the same order on server and clients for the byte indices in
        /// messages to line up, and a 257th seat would wrap to index 0 in the byte cast.
        /// </summary>
        public Seat(Vehicle owner)
        {
            Owner = owner;
            SeatIndex = (byte)Owner.Seats.Count;
            Owner.Seats.Add(this);

            MyWeaponSystem = new SeatWeaponSystem(this);
        }
        /// <summary>
        /// Gets the hit box offset. Override for custom hit boxes.
        /// </summary>
        public virtual MVector GetHitBoxOffset()
        {
            return GetCharacterOffset();
        }
        /// <summary>
        /// Spins the characters in the seat some amount. This is done at the vehicle level only for non-networked stuffs for the time being.
        /// </summary>
        public virtual float GetSpinRotation()
        {
            return 0;
        }
        public virtual void SetupEntryPoints()
        {
            // Do not do entry points by default
        }

        public void SetDecalTexture(MMaterial textIn)
        {
            DecalTexture = textIn;
        }

        public void AddEntryPoint(SeatEntryPoint entryPoint)
        {
            seatEntryPoints.Add(entryPoint);
        }

        /// <summary>
        /// Returns the index of the first entry point whose box contains LocationIn, or -1 when
        /// none does or the list is empty; the box test uses the vehicle's current location and
        /// rotation.
        /// </summary>
        public int CheckEntryPoints(MVector LocationIn)
        {
            for (int i = 0; i < seatEntryPoints.Count; i++)
            {
                if (((SeatEntryPoint)seatEntryPoints[i]).CanEnter(LocationIn,Owner.Location, Owner.Rotation))
                {
                    return i;
                }
            }
            return -1;
        }

        public virtual MVector GetCharacterOffset()
        {
            return GetSeatOffset();
        }

        /// <summary>
        /// Fades each entry-point decal by 200 alpha per second, up while DrawEntryPoints is set
        /// and down otherwise, so a full fade from 0 to 255 takes about 1.3 seconds. Every decal is
        /// hidden first and only shown again by SeatEntryPoint.OnRender, so a decal whose alpha has
        /// reached 0 stays hidden.
        /// </summary>
        public virtual void OnRender(MCamera camera)
        {
            MyWeaponSystem.OnRender(camera);
            for (int i = 0; i < seatEntryPoints.Count; i++)
            {
                ((SeatEntryPoint)seatEntryPoints[i]).HideDecal();

                if (DrawEntryPoints)
                {
                    ((SeatEntryPoint)seatEntryPoints[i]).alphaValue += MHelpers.DeltaTime * 200;
                    // Clamps at 255 because the value feeds an 8-bit alpha channel.
                    if (((SeatEntryPoint)seatEntryPoints[i]).alphaValue > 255)
                        ((SeatEntryPoint)seatEntryPoints[i]).alphaValue = 255;

                    ((SeatEntryPoint)seatEntryPoints[i]).OnRender(Owner);
                }
                else
                {
                    ((SeatEntryPoint)seatEntryPoints[i]).alphaValue -= MHelpers.DeltaTime * 200;
                    if (((SeatEntryPoint)seatEntryPoints[i]).alphaValue < 0)
                        ((SeatEntryPoint)seatEntryPoints[i]).alphaValue = 0;

                    if (((SeatEntryPoint)seatEntryPoints[i]).alphaValue != 0)
                        ((SeatEntryPoint)seatEntryPoints[i]).OnRender(Owner);
                }

            }
        }
        public virtual void HDRRender(MCamera camera)
        {
            MyWeaponSystem.HDRRender(camera);
        }

        public byte Index()
        {
            return SeatIndex;
        }
        /// <summary>
        /// Advances any active easing by one frame. Each frame adds the fraction FrameTime over
        /// total time of the full step; on the last frame FrameTime is cut back by the overshoot so
        /// the fractions add up to exactly one. With a total of 0.1 s and 0.04 s frames: 0.4, then
        /// 0.4, then elapsed time reaches 0.12, so FrameTime becomes 0.02 and adds 0.2, landing on
        /// the target.
        /// </summary>
        public virtual void Client_UpdateInterpolations()
        {
            if (m_InterpYawPitch == true)
            {
                float FrameTime = MHelpers.DeltaTime;

                m_InterpYawPitchCurrentTime += FrameTime;

                if (m_InterpYawPitchCurrentTime >= m_InterpYawPitchTotalTime)
                {
                    m_InterpYawPitch = false;
                    FrameTime -= (m_InterpYawPitchCurrentTime - m_InterpYawPitchTotalTime);
                }

                curRotX += m_InterpYawTotalStep * (FrameTime / m_InterpYawPitchTotalTime);
                curRotY += m_InterpPitchTotalStep * (FrameTime / m_InterpYawPitchTotalTime);
            }
            if (m_InterpRotation == true)
            {
                float FrameTime = MHelpers.DeltaTime;

                m_InterpRotationCurrentTime += FrameTime;

                if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
                {
                    m_InterpRotation = false;
                    FrameTime -= (m_InterpRotationCurrentTime - m_InterpRotationTotalTime);
                }
                // Adding a scaled matrix difference leaves the rows out of orthogonality partway
                // through, hence Orthonormalize after each step.
                Rotation += m_InterpRotationTotalStep * (FrameTime / m_InterpRotationTotalTime);
                Rotation.Orthonormalize();
            }
            
        }

        public virtual bool AllowFlagBoarding()
        {
            return false;
        }

        /// <summary>
        /// Boards only an empty seat. It refuses a flag carrier unless AllowFlagBoarding allows it,
        /// and refuses within Owner.TimeBetweenActivates seconds of this seat's last boarding: with
        /// the default 1.0, a boarding at 10.0 s blocks another until 11.0 s. On success it clears
        /// held inputs, tells the pawn it boarded, makes it a ghost object and hides it if HidePawn
        /// says so. Server_BoardPawn calls it on the server, and board messages call it on clients.
        /// </summary>
        public virtual bool BoardPawn(Pawn pawn)
        {
            if (!Occupied())
            {
                if (pawn.IsCarryingFlag() && !AllowFlagBoarding())
                {    //pawns carrying a flag cannot drive vehicles
                    return false;
                }
                //TimeBetweenActivates now handled per seat instead of per vehicle
                if (MHelpers.Seconds - LastActivateTime < Owner.TimeBetweenActivates)
                {
                    return false;
                }
                LastActivateTime = MHelpers.Seconds;
                SERVERclearKeys();
                Passenger = pawn;
                Passenger.BoardVehicle(Owner);
                Passenger.GhostObject = true;
                Passenger.IsHidden = this.HidePawn();
                // Play boarding sounds
                if (Owner.BoardSound != null)
                    Owner.BoardSound.Play(Owner.EngineSoundEmitter, MSoundFlags.Normal, 0.7f);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refuses on an empty seat or a dead passenger. A non-zero ExitLocation, as sent to
        /// clients, is used as is; a zero one on the server starts a search for a free spot, and if
        /// none is found the passenger stays seated and a Player is told there is no room. After
        /// moving the pawn it plays the seat's unboard animation, keeps the pawn unboarding for
        /// that animation's duration, clears the seat, ghosts the hit box and clears held inputs.
        /// </summary>
        public virtual bool UnBoardPawn(MVector ExitLocation)
        {
            if (!Occupied() || Passenger.IsDead())
                return false;
            if (Passenger is PlayerBase)
                ((PlayerBase)Passenger).IgnoreVehicleBoardInterpolations(false);
            // A zero exit location asks the server to find a free exit transform.
            if (ExitLocation.Length() > 0)
                Passenger.Location = ExitLocation;
            else if (Owner.MyWorld.IsServer)
            {
                MMatrix exitTransformation = null;
                if (!GetAvailableExitTransformation(ref exitTransformation))
                {
                    if (Passenger is Player)
                        MServer.SendGameMessage(((Player)Passenger).MyNetworkClient, "No room to exit vehicle.");
                    return false;
                }
                Passenger.Server_SetLocation(exitTransformation.m3);
                Passenger.Server_SetRotation(exitTransformation.GetRotationMatrix());
            }
            // Only the local player's camera is moved back to its own view, over 0.65 s.
            if (Passenger.IsLocalPlayer)
                MCameraHandler.moveToView(0.65f, MHelpers.NullVector, MHelpers.IdentityMatrix);
            Passenger.PlayAnimation(GetPassengerUnboardAnimation(), 0.1f, 1.0f, true, false);
            Passenger.SetUnBoardVehicleTime(Passenger.MyModel.GetDuration(GetPassengerUnboardAnimation()));
            Passenger.UnBoardVehicle(Owner);
            // Passenger must stay set until here because the animation calls above read it through
            // GetPassengerUnboardAnimation.
            Passenger = null;
            if (MyHitBox != null)
                MyHitBox.GhostObject = true;
            SERVERclearKeys();
            return true;
        }

        /// <summary>
        /// Takes the first exit offset (see GetUnboardOffset) whose spot is free and gives it in
        /// world space with the vehicle's rotation.
        /// </summary>
        public bool GetAvailableExitTransformation(ref MMatrix transformation)
        {
            MVector pos = new MVector();
            MVector dir = new MVector();
            MCollisionInfo info = new MCollisionInfo();
            // Walks GetUnboardOffset from index 0 until it returns false. Each offset is turned
            // into world space and tested with a ray from exit plus MHelpers.VectorUp down to
            // exit; a hit means the spot is blocked. With the default offsets and a vehicle at
            // (10,0,5) with identity rotation, (7.25,1.5,5) is tried first, then (12.75,1.5,5).
            for (int i = 0; GetUnboardOffset(i, ref pos, ref dir); i++)
            {
                MVector exit = Owner.Rotation * pos + Owner.Location;
                if (Owner.MyWorld.CollisionCheckRay(Owner, exit + MHelpers.VectorUp, exit, MCheckType.CHECK_DEFAULT, info))
                    continue;
                // The exit matrix keeps the vehicle's rotation, so the pawn leaves facing the same
                // way as the vehicle.
                transformation = new MMatrix(Owner.Rotation, exit);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs SetupEntryPoints on the first tick instead of in the constructor, then pins the
        /// passenger to the seat Location and ticks the weapon system.
        /// </summary>
        public virtual void Tick()
        {
            if (!EntryPointsInitiated) // server side seat entrypoints should have this checked out
            {
                SetupEntryPoints();
                EntryPointsInitiated = true;
            }
            

            if (Passenger != null)
                Passenger.Location = Location;

            MyWeaponSystem.Tick();
        }

        public virtual void PreRender(MCamera camera)
        {
            MyWeaponSystem.PreRender(camera);
        }

        public virtual void PostRender(MCamera camera)
        {
            MyWeaponSystem.PostRender(camera);
            // Because it is reset here, DrawEntryPoints lasts a single frame unless the mouse-over
            // code sets it again.
            this.DrawEntryPoints = false;
        }
        public virtual void UpdateCamera()
        {
            // Implement your specified function here. The specific vehicle should override and call this method when a pawn is boarding it
        }
        public virtual void ProcessInput()
        {
           // Handled by Vehicle base. Pass to Vehicle Seat and then take that data here      
        }
        /// <summary>
        /// Destroys the hit box and releases the weapon system and every entry-point decal;
        /// Vehicle.DisposeResources calls it for each seat after unseating its passenger.
        /// </summary>
        protected internal virtual void DisposeResources()
        {
            if (MyHitBox != null) MyHitBox.Destroy();
            MyHitBox = null;
            MyWeaponSystem.DisposeResources();
            for (int i = 0; i < seatEntryPoints.Count; i++)
            {
                ((SeatEntryPoint)seatEntryPoints[i]).DisposeResources();
            }
        }
        public virtual void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch)
        {
            
        }
        /// <summary>
        /// Called on every board and unboard, so a key held when the seat changes hands does not
        /// stay pressed for the next passenger.
        /// </summary>
        public virtual void SERVERclearKeys()  //cleared the inputs of the given player.  will not send update messages.
        {
            m_Server_SeatInputs.Brake = false;
            m_Server_SeatInputs.TurnLeft = false;
            m_Server_SeatInputs.TurnRight = false;
            m_Server_SeatInputs.WalkBackward = false;
            m_Server_SeatInputs.WalkForward = false;
            m_Server_SeatInputs.Fire = false;
            m_Server_SeatInputs.AltFire = false;

            m_Server_SeatInputs.mouseDeltaX = 0;
            m_Server_SeatInputs.mouseDeltaY = 0;
        }
        /// <summary>
        /// Client side: forwards the passenger's fire, movement and turn key states on each call;
        /// alt-fire is forwarded only when the vehicleFirstPerson preference is off.
        /// </summary>
        public virtual void CheckControlPresses()
        {
            Input.SendControlState(Passenger, GameInput.KEY_FIRE);
            if (!GamePrefs.Instance.vehicleFirstPerson)
                Input.SendControlState(Passenger, GameInput.KEY_ALTFIRE);
            Input.SendControlState(Passenger, GameInput.KEY_WALK_FORWARD);
            Input.SendControlState(Passenger, GameInput.KEY_WALK_BACKWARD);
            Input.SendControlState(Passenger, GameInput.KEY_STRAFE_LEFT);
            Input.SendControlState(Passenger, GameInput.KEY_STRAFE_RIGHT);

            //Because InControlJustPressed will return true for the activation of a different page that doesn't take input we added a special case to it to catch it here and send it off
            if (Input.ControlJustPressed(GameInput.KEY_ACTIVATE)) Input.SendControlPress(Passenger, GameInput.KEY_ACTIVATE, true);
            if (Input.ControlJustPressed(GameInput.KEY_SUICIDE)) Input.SendControlPress(Passenger, GameInput.KEY_SUICIDE, true);
        }

        /// <summary>
        /// Reads the seat's first two rows and rebuilds the third as their negated normalized cross
        /// product, so only two vectors cross the network. It snaps when interpolation is off or
        /// when InterpTime times GetInterpolationFactor is not positive; otherwise it stores the
        /// full matrix difference to ease in over that time.
        /// </summary>
        public virtual void Client_ReadRotationMatrix(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpTime)
       {
            MMatrix NewValuesRotation = new MMatrix();
            NewValuesRotation.m0 = Owner.ReadVector(packetBuffer);
            NewValuesRotation.m1 = Owner.ReadVector(packetBuffer);
            NewValuesRotation.m2 = -NewValuesRotation.m0.crossNormalized(NewValuesRotation.m1);
            float InterpAmt = InterpTime * Owner.GetInterpolationFactor();

            if (DoInterpolation == false || InterpAmt <= 0)
            {
                m_InterpRotation = false;
                Rotation = NewValuesRotation;
            }
            else
            {
                m_InterpRotation = true;
                m_InterpRotationCurrentTime = 0;
                m_InterpRotationTotalTime = InterpAmt;

                m_InterpRotationTotalStep = NewValuesRotation - Rotation;
            }
        }

        /// <summary>
        /// Reads both floats before the early return so the packet stays aligned for the next
        /// message. Then it snaps or eases exactly as Client_ReadRotationMatrix does, but on
        /// curRotX and curRotY; for example, going from yaw 10 to 30 stores a step of 20.
        /// </summary>
        public virtual void Client_ReadYawPitch(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpTime)
        {
            float NewYaw = Owner.ReadFloat(packetBuffer);
            float NewPitch = Owner.ReadFloat(packetBuffer);
            // Do not DoInterpolation if the passenger in the seat is controllable
            if (Occupied() && Passenger.IsControllable())
                return;
            
            float InterpAmt = InterpTime * Owner.GetInterpolationFactor();

            if (DoInterpolation == false || InterpAmt <= 0)
            {
                m_InterpYawPitch = false;
                curRotX = NewYaw;
                curRotY = NewPitch;
            }
            else
            {
                m_InterpYawPitch = true;                
                m_InterpYawPitchCurrentTime = 0;
                m_InterpYawPitchTotalTime = InterpAmt;

                m_InterpYawTotalStep = NewYaw - curRotX;
                m_InterpPitchTotalStep = NewPitch - curRotY;
            }
        }
        /// <summary>
        /// Sends the seat rotation's first two rows unreliably. While any seat on the vehicle is
        /// occupied it sends on every call; otherwise it sends only when the forward direction has
        /// moved more than SERVER_REDUNDANT_SEAT_ROTATION_THRESHOLD since the last send, so a
        /// change from (0,0,1) to (0,0.004,1) is skipped. The last sent direction is kept in the
        /// packet object.
        /// </summary>
        public virtual void Server_MakeTickMessages(MNetworkActorPackets packet)
        {
            MVector rotationVectorDirForward = this.Rotation.GetDir();
            bool alwaysSend = Owner.HasAnyPassengers();

            if (alwaysSend || ((rotationVectorDirForward != packet.m_LastSentRotation) && ((rotationVectorDirForward-packet.m_LastSentRotation).Length() > SERVER_REDUNDANT_SEAT_ROTATION_THRESHOLD)))
            {
                packet.m_LastSentRotation = rotationVectorDirForward;

                Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE),Vehicle.MSGID_VEHICLE_SEAT_ROTATION_MATRIX);
                Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), SeatIndex);
                Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Rotation.m0);
                Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE), Rotation.m1);
            }
            MyWeaponSystem.Server_MakeTickMessages(packet);
        }
        /// <summary>
        /// Writes the seat's id, index and two rotation rows into the spawn packet, so a new copy
        /// of the vehicle starts with the right seat orientation; the client reads it without
        /// interpolation.
        /// </summary>
        public virtual void Server_MakeSpawnMessages()
        {
            Owner.WriteMessageType(Vehicle.MSGID_VEHICLE_SEAT_ROTATION_MATRIX, MNetworkActor.PACKET_SPAWN);
            Owner.WriteChar(SeatIndex, MNetworkActor.PACKET_SPAWN);
            Owner.WriteVector(Rotation.m0, MNetworkActor.PACKET_SPAWN);
            Owner.WriteVector(Rotation.m1, MNetworkActor.PACKET_SPAWN);   

            MyWeaponSystem.Server_MakeSpawnMessages();
        }
        /// <summary>
        /// Writes the same content into the spawn packet of the given synch object for a joining
        /// client, before the weapon system adds its own state.
        /// </summary>
        public virtual void Server_MakeOnJoinSynchMessages(MNetworkClient client, MNetworkActorPackets packet)
        {
            Owner.WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Vehicle.MSGID_VEHICLE_SEAT_ROTATION_MATRIX);
            Owner.WriteChar(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), SeatIndex);
            Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Rotation.m0);
            Owner.WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Rotation.m1);   

            MyWeaponSystem.Server_MakeOnJoinSynchMessages(packet,client);
        }

        /// <summary>
        /// Supplies candidate exit offsets in vehicle space, one per index, and returns false once
        /// they run out. The default has two, at x of -2.75 and 2.75 with y of 1.5, and sets
        /// returnRotVec to (0,0,1).
        /// </summary>
        protected virtual bool GetUnboardOffset(int index, ref MVector returnPosVec, ref MVector returnRotVec)
        {
            switch (index)
            {
                case 0:
                    returnPosVec.Set(-2.75f, 1.5f, 0);
                    returnRotVec.Set(0, 0, 1);
                    break;
                case 1:
                    returnPosVec.Set(2.75f, 1.5f, 0);
                    returnRotVec.Set(0, 0, 1);
                    break;
                default:
                    return false;
            }
            return true;
        }
        public virtual void PostTick()
        {
            MyWeaponSystem.PostTick();
        }

        public virtual bool HidePawn()
        {
            return false;
        }

        public virtual MVector GetShootLocation()
        {
            return Location;
        }
        public virtual MMatrix GetShootRotation()
        {
            return turretRotation;
        }


        public virtual MVector GetShootDir()
        {
            return GetShootRotation().GetDir();
        }

        public bool Occupied()
        {
            return Passenger != null;
        }
        /// <summary>
        /// Maps a network key id onto the held-input flags; the first matching key in the chain
        /// wins. Activate is tested outside that chain and unboards the passenger only on press.
        /// Suicide kills the passenger through the console and requires the passenger to be a
        /// PlayerBase.
        /// </summary>
        public virtual void Server_HandleNetworkKeyInput(bool isDown, int NetworkKeyHandle)
        {
            if (!Occupied()) return;  // no one is driving.  
            if (NetworkKeyHandle == GameInput.KEY_WALK_FORWARD.NetworkHandleID)
            {
                m_Server_SeatInputs.WalkForward = isDown;
            }
            else
                if (NetworkKeyHandle == GameInput.KEY_WALK_BACKWARD.NetworkHandleID)
            {
                m_Server_SeatInputs.WalkBackward = isDown;
            }
            else
                if (NetworkKeyHandle == GameInput.KEY_STRAFE_LEFT.NetworkHandleID)
            {
                m_Server_SeatInputs.TurnLeft = isDown;
            }
            else
                if (NetworkKeyHandle == GameInput.KEY_STRAFE_RIGHT.NetworkHandleID)
            {
                m_Server_SeatInputs.TurnRight = isDown;
            }
            else
                if (NetworkKeyHandle == GameInput.KEY_FIRE.NetworkHandleID)
            {
                m_Server_SeatInputs.Fire = isDown;
            }
            else
                if (NetworkKeyHandle == GameInput.KEY_ALTFIRE.NetworkHandleID)
            {
                m_Server_SeatInputs.AltFire = isDown;
            }
            else
            if (NetworkKeyHandle == GameInput.KEY_SUICIDE.NetworkHandleID)
            {
                GameConsole.Instance.killme(((PlayerBase)Passenger).MyNetworkClient, "");
            }
            if (NetworkKeyHandle == GameInput.KEY_ACTIVATE.NetworkHandleID)
            {
                if (isDown == true)
                {
                    Owner.Server_UnBoardPawn(Passenger);
                }
            }
        }
        public virtual void RenderHUD()
        {
            MyWeaponSystem.RenderHUD();
        }
        ~Seat() { }

        //Abstractions

        public virtual MVector GetSeatOffset()
        {
            //this method is considered an abstraction of the seating arrangement.  
            //it's only role is to determine where a player will sit, relative to the position of the vehicle, in applications such as boarding.
            return Location;
        }

        public virtual string GetSeatName()
        {
            return "Seat";
        }
        public virtual MVector GetUpVec()
        {
            return Rotation.GetUp();
        }
        public virtual bool DisplaysPawnWeapon()
        {
            return false;
        }
        
        /// <summary>
        /// Reads Passenger, so call it only while the seat is occupied.
        /// </summary>
        public virtual int GetPassengerUnboardAnimation()
        {
            return Passenger.AnimUnboardDriver;  //default unboard animation
        }
        public virtual void GetPassengerAnimations(ref int UpperBodyAnimation, ref int LowerBodyAnimation)
        {
            UpperBodyAnimation = Passenger.AnimIdleDriver;
            LowerBodyAnimation = Passenger.AnimIdleDriver;
        }
        /// <summary>
        /// -1 means no seat-specific hurt animation; Vehicle.GetPassengerHurtAnimation returns the
        /// same value for pawns that are not seated.
        /// </summary>
        public virtual int GetHurtAnimation()
        {
            return -1;
        }
    }
    #endregion

    #region Seat HitBox

    /// <summary>
    /// Invisible collision box that stands in for a seated passenger: it is solid only while its
    /// seat is occupied, follows the seat, and passes part of any non-explosive damage on to the
    /// passenger.
    /// </summary>
    public class SeatHitBox : DestroyableNotNetworked
    {
        public static String ClassName = "SeatHitBox";
        private static bool HasCached = false;
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "SeatHitBox.reb", true);
        private Seat MySeat;
        public SeatHitBox(Seat seat, MVector size) : base(seat.Owner.MyWorld)
        {
            MySeat = seat;
            // Centres the box on the actor origin: a size of (1.4,2.5,1.8) gives corners at
            // (-0.7,-1.25,-0.9) and (0.7,1.25,0.9).
            SetCollisionBox(size * -0.5f, size * 0.5f);
            // Starts as a ghost, so an empty seat blocks nothing until Tick sees a passenger.
            GhostObject = true;
        }
        /// <summary>
        /// Each tick sets solidity from occupancy and, while the seat is occupied, moves the box to
        /// GetHitBoxOffset with the vehicle's rotation.
        /// </summary>
        public override void Tick()
        {
            if (MySeat.Occupied())
            {
                this.GhostObject = false;
                this.Location = MySeat.GetHitBoxOffset();
                this.Rotation = MySeat.Owner.Rotation;
            }
            else
            {
                this.GhostObject = true;
            }
            base.Tick();
        }
        /// <summary>
        /// Server only. Explosive damage is dropped; other damage reaches the passenger at 70
        /// percent as IN_VEHICLE_HIT, truncated to int, so 100 becomes 70 and 15 becomes 10.
        /// </summary>
        public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker,MVector impactPoint,MVector momentumImpact, float KillMomentumAmount)
        {
            
            if (!MyWorld.IsServer) return;  // this is called on the client.
            if (damageType == DamageType.EXPLOSIVE) return;   // this is a problem with scorch marks client side only... explosive damage seems not to hit all objects
            
            if (MySeat.Occupied())
            {
                MySeat.Passenger.Server_TakeDamage(DamageType.IN_VEHICLE_HIT,(int)(DamageAmount * 0.7f), Attacker, impactPoint, momentumImpact, KillMomentumAmount);
            }
            
        }

        protected override void DisposeResources()
        {
            MySeat = null;
            base.DisposeResources();
        }
    }
    #endregion
    
    public partial class SeatWeaponSystem
    {
        /// <summary>
        /// These ids only mean something inside a MSGID_VEHICLE_SEATWEAPONSYSTEM_DATA envelope,
        /// which is why they can equal the vehicle's own ids 50 to 52.
        /// </summary>
        protected const byte MSGID_SEATWEAPONSYSTEM_FIRE = 50;
        protected const byte MSGID_SEATWEAPONSYSTEM_FIRE_ON = 51;
        protected const byte MSGID_SEATWEAPONSYSTEM_FIRE_OFF = 52;
        
        protected Seat OwnerSeat;
        
        private bool m_IsFiring;
        /// <summary>
        /// Setting the same value does nothing. On the server a real change is broadcast reliably
        /// as FIRE_ON or FIRE_OFF; on a client it only updates the flag, which lets the client
        /// handlers apply server messages without sending anything back.
        /// </summary>
        public bool IsFiring 
        { 
            get
            {
                return m_IsFiring;
            }
            set
            {
                if (m_IsFiring == value) return;  // no change, abandon.
                m_IsFiring = value;
                if (IsServer())
                {
                    if (value)
                    {
                        OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(OwnerSeat,MSGID_SEATWEAPONSYSTEM_FIRE_ON, MNetworkActor.PACKET_RELIABLE);
                    }
                    else
                    {
                        OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(OwnerSeat, MSGID_SEATWEAPONSYSTEM_FIRE_OFF, MNetworkActor.PACKET_RELIABLE);
                    }
                }
            }
        }
            
        
        public SeatWeaponSystem(Seat ownerSeat)
        {
            OwnerSeat = ownerSeat;
        }

        public bool IsServer()
        {
            return OwnerSeat.Owner.MyWorld.IsServer;
        }

        public virtual void PreTick()
        {

        }

        public virtual void Tick()
        {
            
        }

        public virtual void PostTick()
        {
           
        }

        public virtual void HDRRender(MCamera camera)
        {

        }

        public virtual void OnRender(MCamera camera)
        {
            
        }

        public virtual void PreRender(MCamera camera)
        {

        }

        public virtual void PostRender(MCamera camera)
        {

        }
        
        public virtual void DisposeResources()
        {
           
        }

        /// <summary>
        /// Empty hook; on clients, each FIRE message from the server calls it once.
        /// </summary>
        public virtual void Fire()
        {

        }

        public virtual void RenderHUD()
        { }

        /// <summary>
        /// A joining client starts with IsFiring false, so only the on state needs sending; it goes
        /// into the spawn packet inside the vehicle's envelope.
        /// </summary>
        public virtual void Server_MakeOnJoinSynchMessages(MNetworkActorPackets packet, MNetworkClient client)
        {
            if (IsFiring == true)
            {
                OwnerSeat.Owner.Server_BeginSeatWeaponSystemMessage(OwnerSeat,MSGID_SEATWEAPONSYSTEM_FIRE_ON,packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN));
            }
        }
        
        public virtual void Server_MakeTickMessages(MNetworkActorPackets packet)
        {
        }
        public virtual void Server_MakeSpawnMessages()
        {
        }

        /// <summary>
        /// Handles the inner message type already read by Vehicle.Client_HandleTickMessage; unknown
        /// types are ignored.
        /// </summary>
        public virtual void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                case MSGID_SEATWEAPONSYSTEM_FIRE:
                    Fire();
                    return;
                case MSGID_SEATWEAPONSYSTEM_FIRE_ON:
                    IsFiring = true;
                        break;
                case MSGID_SEATWEAPONSYSTEM_FIRE_OFF:
                    IsFiring = false;
                        break;
            }
        }
        
        /// <summary>
        /// Spawn packets carry only the firing state, never a one-off FIRE event.
        /// </summary>
        public virtual void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {                
                case MSGID_SEATWEAPONSYSTEM_FIRE_ON:
                    IsFiring = true;
                        break;
                case MSGID_SEATWEAPONSYSTEM_FIRE_OFF:
                    IsFiring = false;
                        break;
            }
        }

    }

    #region Vehicle Configurations
    /// <summary>
    /// Largest distance from the vehicle at which a hovering player who is not an enemy makes empty
    /// seats show their entry points.
    /// </summary>
    protected float DistanceShowEntryPoints = 7f;

    /// <summary>
    /// The order here defines each seat's network index; every client seat message reads a byte and
    /// indexes this list directly.
    /// </summary>
    protected List<Seat> Seats = new List<Seat>();
    private int LastPawnSeatDrawingID = -1;
    /// <summary>
    /// Minimum seconds between boardings of the same seat, checked in Seat.BoardPawn.
    /// </summary>
    public float TimeBetweenActivates = 1.0f;
    protected float IdleSelfDestructTimer = 0;
    /// <summary>
    /// Chooses how GetClosestOpenSeat finds a seat: by entry-point boxes when true, by distance to
    /// seat offsets when false.
    /// </summary>
    protected bool UsingEntryPoints = false;
    
    #endregion
    
    #region Network Setup / Teardown Methods

    /// <summary>
    /// Sets network ordering and a tick rate of 3, turns off adaptive degradation so each send
    /// carries the full packet, and scales rigid-body impacts by 4.
    /// </summary>
    public Vehicle(MWorld world)
        : base(world)
    {
        Precache();
        ShadowType = Shadows.Normal;
        m_NetworkSynchOrder = 6;
        SetNetworkTickRate(3);   //tick static objects a little less often, but still often enough to be reasonably accurate.    
        Server_UseAdaptiveDegradation = false;  // always insist on sending the full packet.

        IdleSelfDestructTimer = MHelpers.Seconds;
        RigidBodyImpactMultiplier = 4;
    }
    public virtual void UseEntryPoints(bool setValue)
    {
        UsingEntryPoints = setValue;
    }
    
    /// <summary>
    /// Boards only pawns standing within 3.5 units of the point they activated; other activators
    /// are ignored, and the base activation is skipped for them.
    /// </summary>
    public override void Server_Activate(MActor activator, MVector activationPoint)
    {
        if (typeof(Pawn).IsInstanceOfType(activator) && ((activator.Location - activationPoint).Length() < 3.5f))
        {     //player boarding is handled by Server_BoardPawn
            base.Server_Activate(activator, activationPoint);
            Server_BoardPawn((Pawn)activator);
        }
    }

    /// <summary>
    /// This and the similar wrappers below look up the pawn's seat and forward the call, and do
    /// nothing when the pawn is not seated here.
    /// </summary>
    public void UpdateCamera(Pawn passenger)
    {   
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
            SeatOfInterest.UpdateCamera();
    }

    public void ProcessInput(Pawn passenger)
    {
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
            SeatOfInterest.ProcessInput();
    }

    public void Server_HandleNetworkMouseUpdate(Pawn passenger, float mouseYaw, float mousePitch)
    {
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
            SeatOfInterest.Server_HandleNetworkMouseUpdate(mouseYaw, mousePitch);
    }
    public bool IsPassenger(MActor actor)
    {
        foreach (Seat seat in Seats)
        {
            if (seat.Passenger == actor)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Used by the idle self-destruct check and by Seat.Server_MakeTickMessages to decide whether
    /// seat rotation is sent every tick.
    /// </summary>
    public bool HasAnyPassengers()
    {
        foreach (Seat seat in Seats)
        {
            if (seat.Occupied())
                return true;
        }
        return false;
    }
    /// <summary>
    /// Refuses a pawn already in a vehicle, a pawn from another team when the vehicle's Team is
    /// non-zero, or one that cannot board. Tick sets Team from GetTeam, which gives 0 for an empty
    /// vehicle, so anyone may take an empty one. On success it tells clients reliably which seat
    /// and which pawn, and starts the occupied clock used for self-destruct.
    /// </summary>
    public bool Server_BoardPawn(Pawn pawn)
    {
        if (pawn.IsInVehicle()|| ((Team != 0 && pawn.Team != Team) || !(pawn.CanBoardVehicle())))
            return false;  //pawn can't board this vehicle
        
        Seat seatToBoard = null;
        seatToBoard = GetClosestOpenSeat(pawn.Location);
        
        if (seatToBoard ==  null)
            return false;  //no open seat on this vehicle
        
        if (seatToBoard.BoardPawn(pawn))
        {
            WriteMessageType(Vehicle.MSGID_VEHICLE_BOARD_PAWN, MNetworkActor.PACKET_RELIABLE);
            WriteChar(seatToBoard.Index(), MNetworkActor.PACKET_RELIABLE);
            WriteNetworkActorID(pawn.objectID, MNetworkActor.PACKET_RELIABLE);
            m_bHasBeenOccupied = true;
            m_fOccupiedLastTime = MHelpers.Seconds;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passes a zero vector so the seat searches for a free exit on the server; clients then
    /// receive the pawn's Location after that move as an explicit exit point. When the last
    /// passenger leaves, m_fOccupiedLastTime restarts the 90-second idle countdown.
    /// </summary>
    public bool Server_UnBoardPawn(Pawn pawn)
    {
        if (!pawn.CanUnBoardVehicle()) return false;
        
        Seat seatToUnBoard = GetSeatOfPawn(pawn);

        if (seatToUnBoard != null)
        {            
            if (seatToUnBoard.UnBoardPawn(new MVector(0, 0, 0)))
            {
                WriteMessageType(Vehicle.MSGID_VEHICLE_UNBOARD_PAWN, MNetworkActor.PACKET_RELIABLE);
                WriteChar(seatToUnBoard.Index(), MNetworkActor.PACKET_RELIABLE);
                WriteVector(pawn.Location, MNetworkActor.PACKET_RELIABLE);
                if (!HasAnyPassengers())
                {
                    m_bHasBeenOccupied = true;
                    m_fOccupiedLastTime = MHelpers.Seconds;
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns the first seat whose passenger is this pawn, or null; a null pawn matches the first
    /// empty seat, since empty seats hold null.
    /// </summary>
    public Seat GetSeatOfPawn(Pawn pawn)
    {
        foreach (Seat seat in Seats)
        {
            if (seat.Passenger == pawn)
                return seat;
        }
        return null;
    }
    /// <summary>
    /// The vehicle's signature lists lower before upper, so the refs are swapped in the call to
    /// match Seat's upper-then-lower order.
    /// </summary>
    public void GetPassengerAnimations(Pawn pawn, ref int LowerBodyAnim, ref int UpperBodyAnim)
    {
        Seat MySeat = GetSeatOfPawn(pawn);
        if (MySeat != null)
            MySeat.GetPassengerAnimations(ref UpperBodyAnim, ref LowerBodyAnim);
    }

    public int GetPassengerHurtAnimation(Pawn pawn)
    {
        Seat MySeat = GetSeatOfPawn(pawn);
        if (MySeat != null)
            return MySeat.GetHurtAnimation();
        else
            return -1;
    }

    /// <summary>
    /// Impact sounds play at most once per m_fImpactDelay seconds, timed from m_fLastImpactTime.
    /// </summary>
    private float m_fLastImpactTime = 0.0f;
    private float m_fImpactDelay = 0.25f;
    /// <summary>
    /// Set on any board and on the last unboard; the idle self-destruct in Tick only arms once the
    /// vehicle has been occupied, counting from m_fOccupiedLastTime.
    /// </summary>
    private bool m_bHasBeenOccupied = false;
    private float m_fOccupiedLastTime = 0.0f;
    /// <summary>
    /// Object id of a container or barrel hit in a collision, or -1; the server applies damage for
    /// it on the next Tick and then resets it.
    /// </summary>
    private int DestroyableHitID = -1;
    /// <summary>
    /// Only the latest such hit is kept, so two hits before a server tick damage only the second. A
    /// sound plays when speed exceeds 3, with force taken as speed times 500.
    /// </summary>
    public virtual void rigidBody_OnCollision(int pairIndex, MNxActor other, MVector normalForce)
    {
        if (other != null)
        {
            if (other.Parent is PlutoniumContainer || other.Parent is OilBarrel)
            {
                DestroyableHitID = ((Destroyable)other.Parent).objectID;
            }
        }
        if (Velocity.Length() > 3.0f)
        {
            PlayImpactSound(Velocity.Length() * 500);
        }
    }

    /// <summary>
    /// Plays at most once per 0.25 s, and the server also sends the force so clients play the same
    /// sound. Volume is 1 at a force of 9000 or more, 0.4 at 2500 or less, and force divided by
    /// 9000 in between; a speed of 12 gives 6000 and a volume of about 0.67.
    /// </summary>
    protected virtual void PlayImpactSound(float impactForceMagnitude)
    {
        if (MHelpers.Seconds - m_fLastImpactTime > m_fImpactDelay)
        {
            if (MyWorld.IsServer)
            {
                this.WriteMessageType(MSGID_VEHICLE_IMPACTSOUND);
                this.WriteFloat(impactForceMagnitude);
            }

            float vol = 0.25f;

            if (impactForceMagnitude >= 9000)
            {
                vol = 1;
            }
            else if (impactForceMagnitude <= 2500)
            {
                vol = 0.4f;
            }
            else
            {
                vol = impactForceMagnitude / 9000f;
            }
            int soundIdx = MHelpers.random.Next(nNumCollisionSounds);
            CollisionSounds[soundIdx].Play(EngineSoundEmitter, MSoundFlags.Normal, vol);
            m_fLastImpactTime = MHelpers.Seconds;
        }
        
    }
    
    /// <summary>
    /// Unlike UnBoardPawn, it plays no animation, sends nothing and does not move the pawn; it only
    /// breaks the link both ways and clears held inputs.
    /// </summary>
    public void RemovePawn(Pawn pawn)   //Called by clients that are rendering and lost the passenger
    {
        pawn.InVehicle = null;
        Seat SeatToUnboard = GetSeatOfPawn(pawn);
        if (SeatToUnboard != null)
        {
            SeatToUnboard.SERVERclearKeys();
            SeatToUnboard.Passenger = null;
        }
    }

    /// <summary>
    /// Steps run in this order: an abandoned vehicle is destroyed before anything else, then seats
    /// tick, then client velocity or server collision damage is handled, the team is refreshed, the
    /// base tick runs and seats post-tick.
    /// </summary>
    public override void Tick()
    {
        // For example, if the last passenger left at 100 s, the vehicle is destroyed on the first
        // server tick after 190 s unless someone boards first.
        if (MyWorld.IsServer && m_bHasBeenOccupied && !HasAnyPassengers() && (MHelpers.Seconds - m_fOccupiedLastTime) > ExplodOnUnOccupiedTime)
        {
            LifeTime = 0;   //destroy the vehicle after a given amount of time w/o a passenger
            return;
        }

        foreach (Seat seat in Seats)
        {  
            seat.Tick();
        }
        
        if (!MyWorld.IsServer)  //use client side velocity cutoff on clients
        {
            if (this.Velocity.Length() < CLIENT_VEHICLE_VELOCITY_THRESHOLD)
                this.Velocity.Set(0, 0, 0);
        }
        else if (DestroyableHitID != -1)
        {
            // The id is narrowed to ushort for the lookup, and the type is checked again because
            // the lookup may return another kind of actor or nothing; the 200 damage is credited
            // to seat 0's passenger, who may be null.
            MNetworkActor hitActor = MNetworkActor.FindFromID((ushort)DestroyableHitID);
            if ((hitActor is PlutoniumContainer) || (hitActor is OilBarrel))
            {
                ((Destroyable)hitActor).Server_TakeDamage(DamageType.HIT_BY_VEHICLE, 200, Seats[0].Passenger, this.Location, this.Velocity, 0);
            }
            DestroyableHitID = -1;
        }
        
        Team = GetTeam();       //vehicles don't network team; it is taken from the passengers
        
        base.Tick();

        foreach (Seat seat in Seats)
        {
            seat.PostTick();
        }


        EngineSoundEmitter.Update3DParameters(Location,MHelpers.NullVector, 1500);
    }

    /// <summary>
    /// Draws the vehicle name in grey, in red for an enemy on a real team, or in green for an ally
    /// or a team-0 viewer. Next comes a boarding prompt when a viewer who is not an enemy points
    /// within 3.5 units at a seat they may take, then each passenger's name. Empty seats get
    /// DrawEntryPoints set when Allied is false and the viewer is within DistanceShowEntryPoints.
    /// </summary>
    public override void DrawMouseOverInfo(MActor activator)
    {
        uint Color = MHelpers.ColorFromRGBA(220, 220, 220, 255);

        if (activator is PlayerBase)
        {
            if (IsEnemy(activator) && (activator.Team != 0))
            {
                Color = MHelpers.ColorFromRGBA(220, 100, 100, 255);
            }
            else if (IsAlly(activator) || activator.Team == 0)
            { 
                Color = MHelpers.ColorFromRGBA(100, 220, 100, 255);
            }
            GameCore.DrawMouseOverText(Color, ToString());
            if (!IsEnemy(activator) || (activator.Team == 0))
            {
                if (((activator.Location - PlayerBase.MouseOverCollisionCheck.point).Length() < 3.5f))
                {  // Show some "Press E to Board Vehicle" text
                    Seat SeatToBoard = GetClosestOpenSeat(activator.Location);
                    if (SeatToBoard != null)
                    {
                        // Applies the same flag rule as Seat.BoardPawn, so the prompt is not shown
                        // for a boarding that would be refused.
                        if (!((PlayerBase)activator).IsCarryingFlag() || SeatToBoard.AllowFlagBoarding())
                        {
                            GameCore.DrawMouseOverText(MHelpers.FullBrightColor, "Enter " + SeatToBoard.GetSeatName(), 1);
                        }
                    }
                }
            }

            // Allied holds IsEnemy(activator); the entry points below are shown only when it is
            // false.
            bool Allied = IsEnemy(activator);
            LastPawnSeatDrawingID = ((PlayerBase)activator).objectID;
            int indentationAmount = 0;
            foreach (Seat seat in Seats)
            {
                if (seat.Occupied())
                {

                    if (IsEnemy(activator))
                        Color = MHelpers.ColorFromRGBA(255, 0, 0, 255);
                    else
                        Color = MHelpers.ColorFromRGBA(0, 255, 0, 255);
                    GameCore.DrawMouseOverText(Color, "" + seat.Passenger, 2);
                    indentationAmount++;
                }
                else
                {
                    if ((!Allied) && ((this.Location - activator.Location).Length() < DistanceShowEntryPoints))
                    {
                        seat.DrawEntryPoints = true;
                    }
                }
            }           
        }
    }

    /// <summary>
    /// Distance mode returns the nearest empty seat by GetSeatOffset, ignoring seats 1,000,000
    /// units or more away, and ties keep the earlier seat. Entry-point mode returns the first seat
    /// with an entry box containing FromLocation without checking occupancy, so an occupied seat
    /// picked that way makes Seat.BoardPawn return false. Returns null when no seat qualifies.
    /// </summary>
    public virtual Seat GetClosestOpenSeat(MVector FromLocation)
    {
        Seat returnSeat = null;
        if (!UsingEntryPoints)
        {
            float bestDistance = 1000000;
            foreach (Seat seat in Seats)
            {
                if (!seat.Occupied())
                {
                    float tmpDist = (seat.GetSeatOffset() - FromLocation).Length();
                    if (tmpDist < bestDistance)
                    {
                        returnSeat = seat;
                        bestDistance = tmpDist;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; (i < Seats.Count) && (returnSeat == null); i++)
            {
                if (Seats[i].CheckEntryPoints(FromLocation) != -1)
                {
                    returnSeat = Seats[i];
                }
            }
        }
        return returnSeat;
    }

    public virtual void RenderHUD(Pawn passenger)
    {
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
            SeatOfInterest.RenderHUD();
    }

    /// <summary>
    /// A seated pawn shoots from its seat's shoot location along the seat's shoot direction.
    /// </summary>
    public virtual void GetShootDirLoc(Pawn passenger, out MVector location, out MVector direction)
    {
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
        {
            location = SeatOfInterest.GetShootLocation();
            direction = SeatOfInterest.GetShootDir();
        }
        else
        {   // Default to the pawn's own eye position and facing
            location = passenger.GetEyePos();
            direction = passenger.Rotation.GetDir();
        }
    }

    public virtual void Server_HandleNetworkKeyInput(Pawn passenger, bool isDown, int NetworkKeyHandle)
    {  
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
            SeatOfInterest.Server_HandleNetworkKeyInput(isDown, NetworkKeyHandle);      
    }

    /// <summary>
    /// Every seat message reads its seat byte first and indexes Seats directly. A board message is
    /// dropped when the id finds no actor; unboard passes the server's exit location, so no search
    /// runs on the client; rotation and yaw/pitch updates ease in over 0.1 s.
    /// </summary>
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        byte index;
        Pawn P;

        switch (message)
        {
            case MSGID_VEHICLE_IMPACTSOUND:
                PlayImpactSound(ReadFloat(packetBuffer));
                break;
            case MSGID_VEHICLE_BOARD_PAWN:
                index = ReadChar(packetBuffer);
                if ((P = (Pawn)MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer))) != null)
                {
                    Seats[index].BoardPawn(P);
                }
                break;
            case MSGID_VEHICLE_UNBOARD_PAWN:
                byte indexNum = ReadChar(packetBuffer);
                Seats[indexNum].UnBoardPawn(ReadVector(packetBuffer));
                break;
            case MSGID_VEHICLE_SEAT_ROTATION_MATRIX:
                byte index1 = ReadChar(packetBuffer);
                Seats[index1].Client_ReadRotationMatrix(packetBuffer, true, 0.1f);
                break;
            case MSGID_VEHICLE_SEAT_YAWPITCH:
                byte index2 = ReadChar(packetBuffer);
                Seats[index2].Client_ReadYawPitch(packetBuffer, true, 0.1f);
                break;

            // Calls the parameterless PlayImpactSound, which does nothing here unless a subclass
            // overrides it.
            case MSGID_VEHICLE_TOUCHED:
                PlayImpactSound();
                break;
            // A location update is handled by this class; the interpolation time is 0.1 s.
            case MSGID_ACTOR_LOCATION:
                Client_ReadLocation(packetBuffer, true, 0.1f);
                break;
            case MSGID_VEHICLE_HONK:
                Honk();
                break;
            case MSGID_VEHICLE_UNHONK:
                UnHonk();
                break;
            // Unwraps the envelope written by Server_BeginSeatWeaponSystemMessage: the seat index,
            // then the inner message type, then the rest of the packet goes to that seat's weapon
            // system.
            case MSGID_VEHICLE_SEATWEAPONSYSTEM_DATA:
                byte seatIndex = ReadChar(packetBuffer);
                byte messageType = ReadChar(packetBuffer);
                Seats[seatIndex].MyWeaponSystem.Client_HandleTickMessage(messageType, packetBuffer);
                break;
            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Spawn messages snap rotation and yaw/pitch with no interpolation, so the first state is
    /// applied at once.
    /// </summary>
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        byte index;
        Pawn P;
        switch (message)
        {
            case MSGID_VEHICLE_BOARD_PAWN:
                index = ReadChar(packetBuffer);
                if ((P = (Pawn)MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer))) != null)
                {
                    Seats[index].BoardPawn(P);
                }
                break;
            case MSGID_VEHICLE_SEAT_ROTATION_MATRIX:
                byte index1 = ReadChar(packetBuffer);
                Seats[index1].Client_ReadRotationMatrix(packetBuffer, false, 0.1f);
                break;
            case MSGID_VEHICLE_SEAT_YAWPITCH:
                byte index2 = ReadChar(packetBuffer);
                Seats[index2].Client_ReadYawPitch(packetBuffer, false, 0.1f);
                break;
            case MSGID_VEHICLE_SEATWEAPONSYSTEM_DATA:
                byte seatIndex = ReadChar(packetBuffer);
                byte messageType = ReadChar(packetBuffer);
                Seats[seatIndex].MyWeaponSystem.Client_HandleSpawnMessage(messageType, packetBuffer);
                break;   
            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Writes only the three-part header, and the caller appends any payload to the same packet
    /// type. The overload below writes the same header into a given packet instead, as join synch
    /// does.
    /// </summary>
    public void Server_BeginSeatWeaponSystemMessage(Seat seat, byte SeatMessageType,int packetType)
    {
        WriteMessageType(MSGID_VEHICLE_SEATWEAPONSYSTEM_DATA, packetType);
        WriteChar(seat.SeatIndex,packetType);
        WriteChar(SeatMessageType, packetType);
    }
    public void Server_BeginSeatWeaponSystemMessage(Seat seat, byte SeatMessageType, MMessagePacket packet)
    {
        WriteMessageType(packet, MSGID_VEHICLE_SEATWEAPONSYSTEM_DATA);
        WriteChar(packet,seat.SeatIndex);
        WriteChar(packet,SeatMessageType);
    }

    /// <summary>
    /// Seats send first. Velocity and location are each sent only when they differ from the last
    /// sent value by more than 1.5 times the base redundancy thresholds, so small drift stays off
    /// the network.
    /// </summary>
    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        foreach (Seat seat in Seats)
        {
            seat.Server_MakeTickMessages(packet);  // send a vehicle tick message.
        }

        {
            //tweak value for redundant sends based on how far the vehicle has moved since the last send, and the network tick rate
            bool Fast = false;
            if ((Velocity != packet.m_LastSentVelocity) && ((Velocity - packet.m_LastSentVelocity).Length() > (SERVER_REDUNDANT_PHYSICS_SEND_VELOCITY_THRESHOLD * 1.5f)))
            {
                packet.m_LastSentVelocity = Velocity;
                Fast = true;
            }

            bool Slow = false;
            if ((Location != packet.m_LastSentLocation) && ((Location - packet.m_LastSentLocation).Length() >  (SERVER_REDUNDANT_PHYSICS_SEND_LOCATION_THRESHOLD * 1.5f)))
            {
                packet.m_LastSentLocation = Location;
                Slow = true;
            }
            if (Fast) WriteVelocity(packet.GetMessagePacket(PACKET_UNRELIABLE));  
            if (Slow) WriteLocation(packet.GetMessagePacket(PACKET_UNRELIABLE));  
            
        }
    }
    /// <summary>
    /// Base spawn data goes first, then each seat's rotation in seat order.
    /// </summary>
    public override void Server_MakeSpawnMessages()
    {
        base.Server_MakeSpawnMessages();
        foreach (Seat seat in Seats)
        {
            seat.Server_MakeSpawnMessages();
        }
    }

    /// <summary>
    /// For each occupied seat it writes a board message before that seat's own synch data, so the
    /// joining client boards the pawn and then applies the seat's rotation and firing state.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets synch = base.Server_MakeOnJoinSynchMessages(client);
        foreach (Seat seat in Seats)
        {
            if (seat.Occupied())
            {
                WriteMessageType(synch.GetMessagePacket(PACKET_SPAWN), Vehicle.MSGID_VEHICLE_BOARD_PAWN);
                WriteChar(synch.GetMessagePacket(PACKET_SPAWN), seat.Index());
                WriteNetworkActorID(synch.GetMessagePacket(PACKET_SPAWN), seat.Passenger.objectID);                
            }
            seat.Server_MakeOnJoinSynchMessages(client,synch);                        
        }
        return synch;
    }


    #endregion

    /// <summary>
    /// Passengers are detached without UnBoardPawn, so there is no exit search, animation or
    /// network message; the seat list is then cleared, so later Tick and render calls loop over
    /// nothing.
    /// </summary>
    protected override void DisposeResources()
    {
        // call this for when something wants to destroy a vehicle but wants to just remove the pawns
        EngineSoundEmitter = null;
        foreach (Seat seat in Seats)
        {
            if (seat.Occupied())
            {
                seat.Passenger.InVehicle = null;
                seat.Passenger = null;
            }
            seat.DisposeResources();
        }
        Seats.Clear();
        FXManager.Instance.RemoveAttachedSystems(this);

        base.DisposeResources();
    }

    /// <summary>
    /// Returns the zero vector for a pawn that is not seated here.
    /// </summary>
    public MVector UpVecForPassenger(Pawn passenger)
    {
        Seat SeatOfInterest = GetSeatOfPawn(passenger);
        if (SeatOfInterest != null)
            return SeatOfInterest.GetUpVec();

        return new MVector();
    }

    /// <summary>
    /// Each passenger takes 500 IN_VEHICLE damage, with no impact point or momentum, before the
    /// base death runs.
    /// </summary>
    protected override void Server_Die(MActor Attacker, DamageType damageType)
    {
        foreach (Seat seat in Seats)
        {
            if (seat.Occupied())
            {
                seat.Passenger.Server_TakeDamage(DamageType.IN_VEHICLE,500,Attacker,null,null,0f);
            }
        }
        base.Server_Die(Attacker, damageType);
    }

    // Return the team of any of the pasengers in the vehicle
    public int GetTeam()
    {
        // Returns the team of the passenger in the first occupied seat, in seat order, or 0 when
        // the vehicle is empty; Tick copies this into Team every tick.
        foreach (Seat seat in Seats)
        {
            if (seat.Occupied())
                return seat.Passenger.Team;
        }
        return 0;
    }

    #region Vehicle Sounds

    /// <summary>
    /// Overridable hooks; the base class does nothing for MSGID_VEHICLE_TOUCHED, honk or unhonk.
    /// </summary>
    protected virtual void PlayImpactSound()
    {
    }

    protected internal virtual void Honk()
    {
    }

    protected internal virtual void UnHonk()
    {
    }

    #endregion

    #region Render Methods

    /// <summary>
    /// Render passes are forwarded to each seat in seat order; PostRender is where each seat clears
    /// DrawEntryPoints.
    /// </summary>
    public override void OnRender(MCamera camera)
    {
        foreach (Seat seat in Seats)
        {
            seat.OnRender(camera);
        }
    }

    public override void HDRRender(MCamera camera)
    {
        foreach (Seat seat in Seats)
        {
            seat.HDRRender(camera);
        }
    }

    public override void PreRender(MCamera camera)
    {
        foreach (Seat seat in Seats)
        {
            seat.PreRender(camera);
        }
    }

    public override void PostRender(MCamera camera)
    {
        foreach (Seat seat in Seats)
        {
            seat.PostRender(camera);
        }
    }

    #endregion
}

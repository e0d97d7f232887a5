/*
 * A thrown proximity mine actor: it flies under doubled gravity, sticks to level geometry or to a
 * networked actor it hits, arms after a delay, then beeps and watches nearby players until one
 * moves fast enough to set it off. The server makes every state change in Tick, CheckForCollision
 * and CheckForPlayers and sends each as a typed message, which clients mirror in
 * Client_HandleTickMessage and Client_HandleSpawnMessage. The arming delay, beeping and glow run
 * on both sides. Attachment is kept as a host actor ID plus an offset and local rotation in the
 * host's own space (or its nearest model frame for players), from which
 * UpdateAttachmentTransformation rebuilds the world transform each tick. The server sets LifeTime
 * to 3 s in flight, 180 s once stuck, 0.1 s when set off and 0 when the host goes away, and
 * DisposeResources spawns the explosion.
 */
using System;
using System.Collections.Generic;

using ScriptingSystem;

[System.ComponentModel.Browsable(true)]
public class ProximityMine : Destroyable
{
    /// <summary>
    /// Key for every precache call below, so the model, both sounds and the glow material are
    /// registered under this class name.
    /// </summary>
    public static string ClassName = "ProximityMine";

    /// <summary>
    /// Overwritten with MPrecacher.Precache's result, so each constructor call passes in the state
    /// left by the previous one.
    /// </summary>
    private static bool HasCached = false;

    /// <summary>
    /// Shared by all mines; each instance gets its own MModel through CreateNewInstance in the
    /// constructor.
    /// </summary>
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ProximityMine.reb", false);
    private static MSound ProximityMineBeep = MPrecacher.PrecacheSound(ClassName, "Mine_beep.wav", false);
    private static MSound ProximityMineAttach = MPrecacher.PrecacheSound(ClassName, "Mine_stick.wav", false);
    private static MMaterial GlowBillboard = MPrecacher.PrecacheMaterial(ClassName, "Corona.xml");

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    /// <summary>
    /// Half-extent 0.2 box used while the mine is in flight.
    /// </summary>
    private static MVector BBoxMin = new MVector(-0.2f, -0.2f, -0.2f);
    private static MVector BBoxMax = new MVector(0.2f, 0.2f, 0.2f);

    /// <summary>
    /// Half-extent 0.3 box swapped in once the mine lands, by the server in Tick and by clients
    /// when the state message arrives.
    /// </summary>
    private static MVector BigBBoxMin = new MVector(-0.3f, -0.3f, -0.3f);
    private static MVector BigBBoxMax = new MVector(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// Consecutive ids 60 to 65. Each writer must be matched by a reader with the same id and field
    /// order in both client handlers.
    /// </summary>
    protected const byte MSGID_PROXIMITYMINE_STATE = 60;
    protected const byte MSGID_PROXIMITYMINE_ACTIVESTATE = MSGID_PROXIMITYMINE_STATE + 1;
    protected const byte MSGID_PROXIMITYMINE_ATTACHEDACTORID = MSGID_PROXIMITYMINE_ACTIVESTATE + 1;
    protected const byte MSGID_PROXIMITYMINE_ATTACHEDACTORMODELFRAME = MSGID_PROXIMITYMINE_ATTACHEDACTORID + 1;
    protected const byte MSGID_PROXIMITYMINE_ATTACHEDACTOROFFSET = MSGID_PROXIMITYMINE_ATTACHEDACTORMODELFRAME + 1;
    protected const byte MSGID_PROXIMITYMINE_LOCALROTATIONMATRIX = MSGID_PROXIMITYMINE_ATTACHEDACTOROFFSET + 1;

    /// <summary>
    /// Seconds between beeps for each active sub-state; RenderGlow pulses over the same period.
    /// </summary>
    private static float ms_fScanningBeepRate = 1.5f;
    private static float ms_fTriggeredBeepRate = 0.5f;
    private static float ms_fExplodingBeepRate = 0.1f;
    /// <summary>
    /// Becomes the remaining LifeTime once a player sets the mine off.
    /// </summary>
    private static float ms_fExplodingDuration = 0.1f;
    /// <summary>
    /// Seconds from m_fLastCheckTime (the landing time, or on clients the arrival of the state
    /// message) until the mine arms.
    /// </summary>
    private static float ms_fWaitingToActivateDelay = 3f;

    /// <summary>
    /// Players within 5 units are tracked. A player speed of 3.1 sets the mine off, and on a moving
    /// host so does a relative speed above 4 x 3.1 = 12.4 (see UpdateInList). Players are checked
    /// at most every 0.1 s.
    /// </summary>
    private static float ms_fTriggerRadius = 5f;
    private static float ms_fTriggerVelocity = 3.1f;
    private static float ms_fCheckInterval = 0.1f;

    public enum ProximityMineState
    {
        Traveling = 1,
        Waiting_To_Activate = 2,
        Active = 3
    }

    public enum ProximityMineActiveState
    {
        None = 0,       // When it's not in the Atcive State
        Scanning = 1,   // looking for players
        Triggered = 2,  // traking the player
        Exploding = 3,  // blowing up - not counting down
    }

    public ushort CreatorActorID = 0;    // so we don't blow up the creator who just shot us

    /// <summary>
    /// On the server this only moves forward: Traveling, then Waiting_To_Activate on impact, then
    /// Active after the delay. Clients take whatever value the messages carry.
    /// </summary>
    private ProximityMineState m_State = ProximityMineState.Traveling;
    /// <summary>
    /// Stays None until arming sets Scanning; PlayBeep is silent while it is None.
    /// </summary>
    private ProximityMineActiveState m_ActiveState;

    /// <summary>
    /// Zeroed on arming, so PlayBeep's first check measures from clock zero and normally beeps at
    /// once.
    /// </summary>
    private float m_fLastBeepTime = 0.0f;
    private float m_fCurrentBeepRate = 0.0f;
    /// <summary>
    /// Shared by two timers: the landing time for the arming delay, then the time of the last
    /// player scan.
    /// </summary>
    private float m_fLastCheckTime = 0.0f;
    /// <summary>
    /// Raised to 0.9 when triggered and 1.0 when exploding.
    /// </summary>
    private float fBeepVolume = 0.8f;

    /// <summary>
    /// -1 means not attached. Otherwise it holds the host's network object ID, cast to ushort for
    /// every lookup.
    /// </summary>
    private int m_AttachedActorID = -1;

    ///////////////////////////////////////
    private MModelFrame m_AttachedActorModelFrame = null;
    /// <summary>
    /// Together with m_AttachedActorModelFrame: the mine's position in the host frame's space
    /// (players) or the host actor's space (others); null until an offset has been computed or
    /// received.
    /// </summary>
    private MVector m_AttachedActorOffset = null;

    private static MVector Up = new MVector(0.0f, 1.0f, 0.0f);
    /// <summary>
    /// Slightly tilted directions used instead of an exactly vertical surface normal;
    /// CheckForCollision normalizes them in place before use.
    /// </summary>
    private static MVector FakeUp = new MVector(0.01f, 0.99f, 0.01f);
    private static MVector FakeDown = new MVector(0.01f, -0.99f, 0.01f);
    /// <summary>
    /// Glow position in the mine's local space, turned by Rotation in RenderGlow.
    /// </summary>
    private static MVector GlowOffset = new MVector(-0.08f, -0.012f, 0.07f);
    

    /// <summary>
    /// Orientation relative to the host (frame or actor); for a mine stuck to the level it is
    /// simply the world orientation.
    /// </summary>
    private MMatrix m_LocalRotationMatrix = new MMatrix();

    private MVector previousLocation = new MVector();
    /// <summary>
    /// Filled from Location near the end of each Tick, before the attachment moves the mine; used
    /// as the ray start in CheckForCollision and as the reference for the moving test in
    /// CheckForPlayers.
    /// </summary>
    private MVector m_PreviousLocation = new MVector();

    /// <summary>
    /// Added twice per server tick while the mine is in flight.
    /// </summary>
    MVector Gravity = new MVector(0, -9.8f, 0);
    public float LastFrameDeltaTime = 0.01f;

    public MVector LastLocation = new MVector();

    /// <summary>
    /// The server gives the mine 3 s of flight and a tick rate of 3, while clients predict its
    /// motion. Both sides start with the small box, projectile collision and Health 1.
    /// </summary>
    public ProximityMine(MWorld world)
        : base(world)
    {
        Precache();

        UserCollisionFlag = (uint)COLLISION_FLAG_LEVEL.Level28_ProximityMine;

        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);
        // The model transform is set by hand in UpdateAttachmentTransformation each tick instead.
        AutoUpdateModelTransformation = false;
        UpdateIndoorOutdoorState = true;

        if (MyWorld.IsServer)
        {
            LifeTime = 3.0f;
            SetNetworkTickRate(3);
        }
        else
        {
            Client_DoesNetworkPrediction = true;
            Client_NetworkPredictionFactor = 1.0f;
        }

        SetCollisionBox(BBoxMin, BBoxMax);
        CollisionFlags = COLLISION_FLAGS.Projectile;
        PhysicsFlags = PHYSICS_FLAGS.COLLIDES_WITH_LEVEL_GEOMETRY;

        GhostObject = false;

        Health = 1;
        m_NetworkSynchOrder = 10;
    }

    /// <summary>
    /// Returns null for the -1 sentinel, and may also return null when the ID no longer resolves, a
    /// case Tick checks for.
    /// </summary>
    public MNetworkActor GetAttachedActor()
    {
        if (m_AttachedActorID == -1)
        {
            return null;
        }

        MNetworkActor TheActor = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
        return TheActor;
    }

    public override String ToString()
    {
        return "";
    }

    public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
    {
        base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);
    }

    /// <summary>
    /// Position and velocity are streamed only in flight; after landing, the position comes from
    /// the attachment messages.
    /// </summary>
    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        if (m_State == ProximityMineState.Traveling)
        {
            WriteVelocity(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
            WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
        }
    }

    /// <summary>
    /// Per-player samples of position relative to the mine, used only while the mine rides a moving
    /// host; aged by CleanUpdateList.
    /// </summary>
    private List<PlayersPositionIDStruct> PlayersPositionList = new List<PlayersPositionIDStruct>();

  
      /// <summary>
      /// One player's last relative position and sample time. UpdateCounter is raised by each match
      /// in UpdateInList and lowered once per scan, and the entry is dropped at 0.
      /// </summary>
      private class PlayersPositionIDStruct
    {
        public MVector lastRelativePosition;
        public float lastSampleTime;
        public ushort PlayerID;
        public int UpdateCounter;
        public PlayersPositionIDStruct()
        {
            PlayerID = 0;
            UpdateCounter = 2;
        }
    }

    public override void Tick()
    {
        // Points the model opposite its travel direction; skipped at zero speed, where there is no
        // direction to normalize.
        if (m_State == ProximityMineState.Traveling && Velocity.Length() > 0)
        {
            Rotation = MMatrix.LookTowards(-Velocity.Normalized());
        }

        if (MyWorld.IsServer)
        {
            if (m_State == ProximityMineState.Traveling)
            {
                // On impact the mine grows its box, starts the 180 s life and sends the new state
                // with its location. CheckForCollision has already written the attachment messages
                // before this one.
                if (CheckForCollision())
                {
                    SetCollisionBox(BigBBoxMin, BigBBoxMax);

                    m_State = ProximityMineState.Waiting_To_Activate;
                    LifeTime = 180.0f;

                    WriteMessageType(MSGID_PROXIMITYMINE_STATE);
                    WriteChar((byte)m_State);
                    WriteVector(Location);

                    // Leaves flight physics; from here on the position comes from the attachment
                    // or the synched location.
                    PhysicsFlags = PHYSICS_FLAGS.NETWORK_SYNCH_PHYSICS;

                    GhostObject = false;

                    m_fLastCheckTime = MHelpers.Seconds;
                }
                else
                {
                    // Doubled gravity, e.g. with a delta of 0.01 s the vertical velocity drops by
                    // 0.196 per tick.
                    Velocity = ((Gravity * MHelpers.DeltaTime) * 2) + Velocity;
                }
            }
            else if (m_State == ProximityMineState.Active)
            {
                // Once set off, the mine stops scanning and just waits out ms_fExplodingDuration.
                if (m_ActiveState != ProximityMineActiveState.Exploding)
                {
                    if ((MHelpers.Seconds - m_fLastCheckTime) > ms_fCheckInterval)
                    {
                        m_fLastCheckTime = MHelpers.Seconds;
                        CheckForPlayers();
                    }
                }
            }
        }

        // Runs on server and clients alike, each from its own m_fLastCheckTime, so clients arm
        // without a message of their own.
        if (m_State == ProximityMineState.Waiting_To_Activate)
        {
            if ((MHelpers.Seconds - m_fLastCheckTime) > ms_fWaitingToActivateDelay)
            {
                m_State = ProximityMineState.Active;
                m_ActiveState = ProximityMineActiveState.Scanning;
                m_fCurrentBeepRate = GetBeepRate();
                m_fLastBeepTime = 0.0f;
            }
        }

        PlayBeep();

        // While waiting, a missing host or a dead player host ends the mine on the server.
        if (m_State == ProximityMineState.Waiting_To_Activate)
        {
            if (m_AttachedActorID != -1)
            {
                MNetworkActor at = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
                if (
                    (at == null) ||
                    ((at is PlayerBase) && (((PlayerBase)at).IsDead()))
                )
                {
                    if (MyWorld.IsServer)
                    {
                        LifeTime = 0;
                    }
                }
            }
        }
        else if (m_State == ProximityMineState.Active)
        {
            if (m_AttachedActorID != -1)
            {
                MNetworkActor at = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
                // The same host check once armed. A live host becomes IgnoreActor.
                if (
                    (at == null) ||
                    ((at is PlayerBase) && (((PlayerBase)at).IsDead()))
                )
                {
                    if (MyWorld.IsServer)
                    {
                        LifeTime = 0;
                    }
                }
                else
                {
                    IgnoreActor = at;
                }
            }
            else
            {
                // A mine stuck to the level keeps re-applying its stored orientation.
                Rotation = m_LocalRotationMatrix;
            }
        }

        // Do this last
        Location.Copy(m_PreviousLocation);
        // Reads the host transform after m_PreviousLocation was taken, so the next moving test in
        // CheckForPlayers sees how far the host carried the mine.
        UpdateAttachmentTransformation();

        // Saved as the previous frame's delta time.
        LastFrameDeltaTime = MHelpers.DeltaTime;

        base.Tick();
    }

    /// <summary>
    /// Casts a ray over the path since the last tick plus a lookahead. On a hit it places and
    /// orients the mine, records any host actor and writes the attachment, rotation and location
    /// messages. Returns true only on a hit.
    /// </summary>
    public bool CheckForCollision()
    {
        MCollisionInfo info = new MCollisionInfo();
        MVector Dir = Velocity.Normalized();
        // Lookahead of 2.3 units along the velocity, e.g. from (0,0,0) moving along +x the ray
        // ends at (2.3,0,0).
        MVector Target = Location + (Dir * 2.3f);

        // FakeUp are because the game engine randomly thinks the normal is some other
        // regular normal. Which at least not with my fake normals does. Yeah. Lame.
        FakeUp.Normalize();
        FakeDown.Normalize();

        // GhostObject is set only for the ray and cleared on both return paths.
        this.GhostObject = true;

        if (MyWorld.CollisionCheckRay(IgnoreActor, m_PreviousLocation, Target, MActor.CheckFlags, info))
        {
            this.GhostObject = false;

            Location = info.point;

            ProximityMineAttach.Play(Location, MHelpers.NullVector, 500.0f, MSoundFlags.NONE, 0.8f);

            // Exactly vertical normals are replaced by the tilted FakeUp or FakeDown before
            // building the rotation.
            if ((MHelpers.VectorUp - info.normal).IsNearlyZero())
            {
                m_LocalRotationMatrix = MMatrix.LookTowards(FakeUp);
            }
            else if ((MHelpers.VectorDown - info.normal).IsNearlyZero())
            {
                m_LocalRotationMatrix = MMatrix.LookTowards(FakeDown);
            }
            else
            {
                m_LocalRotationMatrix = MMatrix.LookTowards(info.normal);
            }

            // Hitting a network actor makes it the host, and its ID is sent before the frame and
            // offset messages that clients resolve against it.
            if (info.touched is MNetworkActor)
            {
                MNetworkActor at = (MNetworkActor)info.touched;

                m_AttachedActorID = at.objectID;
                WriteMessageType(MSGID_PROXIMITYMINE_ATTACHEDACTORID);
                WriteNetworkActorID((ushort)m_AttachedActorID);

                // The offset calculation needs to take place on the clients too, 
                // so signal the clients to do this

                // move out a little to orient from
                Location += info.normal * -0.1f;

                if (at is PlayerBase)
                {
                    m_AttachedActorModelFrame = at.MyModel.GetFrameNearestToPoint(info.point);

                    // Equals 0.6 x (hit point - frame origin), which pulls the mine 40% toward the
                    // frame. For a frame at (0,1,0) and a hit at (0,1,1) this gives (0,0,0.6).
                    m_AttachedActorOffset = (info.point + (0.4f * (m_AttachedActorModelFrame.CombinedTransformationMatrix.m3 - info.point))) - m_AttachedActorModelFrame.CombinedTransformationMatrix.m3;

                    // Both the offset and the local rotation move into the frame's own space, so
                    // UpdateAttachmentTransformation can turn them back with the frame's current
                    // rotation.
                    MMatrix inverseFramePartRotation = m_AttachedActorModelFrame.CombinedTransformationMatrix.GetRotationMatrix().Inverse();
                    m_LocalRotationMatrix *= inverseFramePartRotation;
                    m_AttachedActorOffset = inverseFramePartRotation * m_AttachedActorOffset;

                    WriteMessageType(MSGID_PROXIMITYMINE_ATTACHEDACTORMODELFRAME);
                    WriteString(m_AttachedActorModelFrame.Name);
                }
                else
                {
                    m_AttachedActorModelFrame = null;
                    // Offset from the actor's origin, pushed 0.06 further out along its own
                    // direction and then moved into the actor's local space.
                    m_AttachedActorOffset = info.point - at.Location;
                    MVector norm = m_AttachedActorOffset.Normalized();
                    m_AttachedActorOffset += norm * 0.06f;

                    MMatrix inverseRotation = at.Rotation.Inverse();
                    m_LocalRotationMatrix *= inverseRotation;
                    m_AttachedActorOffset = inverseRotation * m_AttachedActorOffset;
                }

                WriteMessageType(MSGID_PROXIMITYMINE_ATTACHEDACTOROFFSET);
                WriteVector(m_AttachedActorOffset);
            }
            else
            {
                // Stuck to the level: the orientation is fixed and the mine moves 0.1 off the
                // surface.
                Rotation = new MMatrix(m_LocalRotationMatrix);
                Location += info.normal * 0.1f;
            }

            // Rotation and final location are sent in every hit case.
            WriteMessageType(MSGID_PROXIMITYMINE_LOCALROTATIONMATRIX);
            WriteRotationMatrix(m_LocalRotationMatrix);

            WriteMessageType(MSGID_ACTOR_LOCATION);
            WriteVector(Location);
            return true;
        }

        this.GhostObject = false;
        return false;
    }

    /// <summary>
    /// Called on the server to launch the mine. It seeds m_PreviousLocation with the start point,
    /// so the first ray begins there, and records the creator for the explosion and as the actor
    /// the ray skips.
    /// </summary>
    public void Server_Init(MVector location, MVector velocity, MActor creator)
    {
        Location = location;
        Location.Copy(m_PreviousLocation);

        Velocity = velocity;
        Rotation = MMatrix.LookTowards(-Velocity.Normalized());

        if (creator is MNetworkActor)
        {
            CreatorActorID = ((MNetworkActor)creator).objectID;
        }

        // A Pawn creator names its owner as the actor to skip. Any other creator is skipped
        // itself.
        if (creator is Pawn)
        {
            // This check should be kept in here
            IgnoreActor = ((Pawn)creator).GetOwnerToIgnore();
        }
        else
        {
            IgnoreActor = creator;
        }
    }


    /// <summary>
    /// The glow is drawn only once the mine is armed.
    /// </summary>
    public override void OnRender(MCamera camera)
    {
        if (m_State == ProximityMineState.Active)
        {
            RenderGlow(camera);
        }
    }

    /// <summary>
    /// A found host with a known offset places the mine from the visible frame or from the actor
    /// origin. The model transform is set even when the host can't be found, using the last
    /// Rotation and Location.
    /// </summary>
    private void UpdateAttachmentTransformation()
    {
        if (m_AttachedActorID != -1)
        {
            MNetworkActor actor = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
            if ((actor != null) && (m_AttachedActorOffset != null))
            {
                // A hidden host falls back to the actor's own transform instead of its model
                // frame.
                if ((m_AttachedActorModelFrame != null) && (!actor.IsHidden))
                {
                    MMatrix rot = m_AttachedActorModelFrame.CombinedTransformationMatrix.GetRotationMatrix();
                    Location = m_AttachedActorModelFrame.CombinedTransformationMatrix.m3 + (rot * m_AttachedActorOffset);
                    Rotation = m_LocalRotationMatrix * rot;
                }
                else
                {
                    Location = actor.Location + (actor.Rotation * m_AttachedActorOffset);
                    Rotation = m_LocalRotationMatrix * actor.Rotation;
                }

            }

            MyModel.SetTransform(Rotation, Location);
        }
        else
        {
            // Unattached mines use the flight Rotation in the air and the stored local orientation
            // once landed.
            if (m_State == ProximityMineState.Traveling)
            {
                MyModel.SetTransform(Rotation, Location);
            }
            else
            {
                MyModel.SetTransform(m_LocalRotationMatrix, Location);
            }
        }

    }

    /// <summary>
    /// Alpha falls linearly from full at each beep to zero at half the period, then rises back.
    /// With a 1.5 s rate, 0.3 s after a beep gives 1 - 0.3/0.75 = 0.6, and 1.2 s gives
    /// (1.2-0.75)/0.75 = 0.6.
    /// </summary>
    private void RenderGlow(MCamera camera)
    {
        float Alpha = MHelpers.Seconds - m_fLastBeepTime;

        float halfRate = m_fCurrentBeepRate * 0.5f;

        float AlphaRatio;
        if (Alpha < (m_fCurrentBeepRate * 0.5f))
        {
            AlphaRatio = 1.0f - (Alpha / halfRate);
        }
        else 
        {
            AlphaRatio = (Alpha - halfRate) / halfRate;
        }

        MFXManager.QueueShadedBillBoard(camera, Location + (Rotation * GlowOffset), 0.07f, MHelpers.ColorFromRGBA(255, 0, 0, (int)(AlphaRatio * 255)), GlowBillboard,
            MBlendMode.ADDITIVEBLEND, MBlendMode.SRCALPHA);
    }

    /// <summary>
    /// Every disposal outside world unloading spawns an Explosion at the mine's location, credited
    /// to the actor found from CreatorActorID.
    /// </summary>
    protected override void DisposeResources()
    {
        if (!MyWorld.IsUnloading)
        {
            Explosion boom = new Explosion(MyWorld, Location, MNetworkActor.FindFromID(CreatorActorID)); 
        }

        base.DisposeResources();
    }

    /// <summary>
    /// Server scan of all living players not in vehicles. The first player who sets the mine off
    /// ends the scan at once, before the state message and the list cleanup. Otherwise any player
    /// in range leaves it Triggered, and a state change is sent only when the result differs.
    /// </summary>
    protected void CheckForPlayers()
    {
        ProximityMineActiveState newState = ProximityMineActiveState.Scanning;

        foreach (Player player in Player.Players)
        {
            if (!player.IsDead() && !player.IsInVehicle())
            {
                bool moving = false;
                // The mine counts as moving when its host carried it since m_PreviousLocation was
                // taken; only then is the relative-speed test used.
                if ((Location - m_PreviousLocation).Length() > 0.000001f)
                {
                    moving = true;
                }

                ProximityMineActiveState state = CheckPlayer(player, moving);
                // Fast beeps, full volume and a 0.1 s LifeTime.
                if (state == ProximityMineActiveState.Exploding)
                {
                    m_fCurrentBeepRate = ms_fExplodingBeepRate;
                    LifeTime = ms_fExplodingDuration;
                    fBeepVolume = 1.0f;
                    m_ActiveState = ProximityMineActiveState.Exploding; ;
                    return;
                }
                else if (state == ProximityMineActiveState.Triggered)
                {
                    m_fCurrentBeepRate = ms_fTriggeredBeepRate;
                    fBeepVolume = 0.9f;
                    newState = ProximityMineActiveState.Triggered;
                }
            }
        }

        if (newState == ProximityMineActiveState.Scanning)
        {
            m_fCurrentBeepRate = ms_fScanningBeepRate;
        }

        if (m_ActiveState != newState)
        {
            WriteMessageType(MSGID_PROXIMITYMINE_ACTIVESTATE);
            WriteChar((byte)newState);
        }

        CleanUpdateList();

        m_ActiveState = newState;
    }

    /// <summary>
    /// Maps the sub-state to its beep period; None yields 0.
    /// </summary>
    private float GetBeepRate()
    {
        float BeepRate = 0;
        if (m_ActiveState == ProximityMineActiveState.Exploding)
        {
            BeepRate = ms_fExplodingBeepRate;
        }
        else if (m_ActiveState == ProximityMineActiveState.Triggered)
        {
            BeepRate = ms_fTriggeredBeepRate;
        }
        else if (m_ActiveState == ProximityMineActiveState.Scanning)
        {
            BeepRate = ms_fScanningBeepRate;
        }

        return BeepRate;
    }

    /// <summary>
    /// Ages every entry by one per scan. A new entry starts at 2 and drops to 1 after its first
    /// scan; if the next scan doesn't update it, it reaches 0 and is removed.
    /// </summary>
    protected void CleanUpdateList()
    {
        for (int i = 0; i < PlayersPositionList.Count; i++)
         {
             PlayersPositionList[i].UpdateCounter -= 1;
             if (PlayersPositionList[i].UpdateCounter == 0)
             {
                 // Stepping i back keeps the element that moved into slot i from being skipped.
                 PlayersPositionList.Remove(PlayersPositionList[i]);
                 i--;
             }
         }
    }

    /// <summary>
    /// Finds the player's sample and returns true when their speed relative to the mine exceeds
    /// 12.4; otherwise it stores the new sample. An unknown ID gets a new entry and returns false.
    /// </summary>
    protected bool UpdateInList(ushort ID, MVector position)
    {
        int i;
        for (i = 0; i < PlayersPositionList.Count; i++)
        {
            if (PlayersPositionList[i].PlayerID == ID)
            {
                // Speed is the player's change in position relative to the mine, since that
                // player's last sample. Dividing by both the elapsed sample time and the current
                // delta time and keeping the smaller value stops a short frame from inflating the
                // speed. For example, 0.2 units moved over 0.1 s with a delta of 0.02 gives
                // min(2, 10) = 2.
                float ActualVelocity = (PlayersPositionList[i].lastRelativePosition - position).Length() / (MHelpers.Seconds - PlayersPositionList[i].lastSampleTime);
                float ImpliedVelocity = (PlayersPositionList[i].lastRelativePosition - position).Length() / MHelpers.DeltaTime;
                if (ActualVelocity > ImpliedVelocity)
                {
                    ActualVelocity = ImpliedVelocity;
                }
                // On a true return the sample isn't stored, because the mine is about to explode.
                if (ActualVelocity > (ms_fTriggerVelocity * 4))
                {
                    return true;
                }
                PlayersPositionList[i].lastRelativePosition = new MVector(position);
                PlayersPositionList[i].lastSampleTime = MHelpers.Seconds;
                PlayersPositionList[i].UpdateCounter += 1;
                return false;
            }
        }

        PlayersPositionIDStruct PlayerID = new PlayersPositionIDStruct();
        PlayerID.lastRelativePosition = new MVector(position);
        PlayerID.lastSampleTime = MHelpers.Seconds;
        PlayerID.PlayerID = ID;
        PlayerID.UpdateCounter = 2;

        PlayersPositionList.Add(PlayerID);

        return false;
    }

    /// <summary>
    /// Distance from the mine picks Scanning (beyond 5 units), Triggered, or Exploding when the
    /// player's own speed reaches 3.1 or, on a moving host, their relative speed is too high.
    /// </summary>
    protected ProximityMineActiveState CheckPlayer(Player ThePlayer, bool ImMoving)
    {
        float distance = ((ThePlayer.Location) - Location).Length();
        if (distance <= ms_fTriggerRadius)
        {
            float velocity = (ThePlayer.Velocity).Length();
            bool Faster = false;
            if (m_AttachedActorID != -1)
            {
                if (ImMoving)
                {
                    Faster = UpdateInList(ThePlayer.objectID, ThePlayer.Location - Location);
                }
            }

            if (velocity >= ms_fTriggerVelocity || Faster)
            {
                return ProximityMineActiveState.Exploding;
            }

            return ProximityMineActiveState.Triggered;
        }

        return ProximityMineActiveState.Scanning;
    }

    /// <summary>
    /// Beeps at most once per m_fCurrentBeepRate, audible to 25 units, and only while armed with a
    /// sub-state set.
    /// </summary>
    protected void PlayBeep()
    {
        if ((m_State == ProximityMineState.Active) && (m_ActiveState != ProximityMineActiveState.None))
        {
            if ((MHelpers.Seconds - m_fLastBeepTime) >= m_fCurrentBeepRate)
            {
                m_fLastBeepTime = MHelpers.Seconds;

                ProximityMineBeep.Play(Location, MHelpers.NullVector, 25.0f, MSoundFlags.NONE, fBeepVolume);
            }
        }
    }

    /// <summary>
    /// New clients receive only velocity and location at spawn; the rest of the state follows in
    /// the join synch.
    /// </summary>
    public override void Server_MakeSpawnMessages()
    {
        WriteMessageType(MSGID_ACTOR_VELOCITY, MNetworkActor.PACKET_SPAWN);
        WriteVector(Velocity, MNetworkActor.PACKET_SPAWN);
        WriteMessageType(MSGID_ACTOR_LOCATION, MNetworkActor.PACKET_SPAWN);
        WriteVector(Location, MNetworkActor.PACKET_SPAWN);
    }

    /// <summary>
    /// Sends state, sub-state, host ID, frame name, offset and local rotation. The host ID comes
    /// before the frame name, because the spawn handler resolves the frame against it.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets synchPackets = base.Server_MakeOnJoinSynchMessages(client);

        WriteMessageType(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PROXIMITYMINE_STATE);
        WriteChar(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (byte)m_State);

        WriteMessageType(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PROXIMITYMINE_ACTIVESTATE);
        WriteChar(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (byte)m_ActiveState);

        if (m_AttachedActorID != -1)
        {
            MNetworkActor actor = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
            
            if (actor != null)
            {
                WriteMessageType(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PROXIMITYMINE_ATTACHEDACTORID);
                // Written with WriteInt, which pairs with ReadInt in Client_HandleSpawnMessage;
                // the tick path pairs WriteNetworkActorID with ReadNetworkActorID instead.
                WriteInt(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_AttachedActorID);

                if (m_AttachedActorModelFrame != null)
                {
                    WriteMessageType(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PROXIMITYMINE_ATTACHEDACTORMODELFRAME);
                    WriteString(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_AttachedActorModelFrame.Name);
                }

                WriteMessageType(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PROXIMITYMINE_ATTACHEDACTOROFFSET);
                WriteVector(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_AttachedActorOffset);
            }
        }

        // The local rotation is always sent, even for a mine still in flight.
        WriteMessageType(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_PROXIMITYMINE_LOCALROTATIONMATRIX);
        WriteRotationMatrix(synchPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), m_LocalRotationMatrix);

        return synchPackets;
    }

    /// <summary>
    /// Reads the tick messages written by the server's Tick and CheckForCollision. Each case must
    /// consume exactly the fields its writer wrote, or the following messages are misread.
    /// </summary>
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            // Restarts the client's arming timer on arrival and snaps to the location sent with
            // the state.
            case MSGID_PROXIMITYMINE_STATE:
                m_State = (ProximityMineState)ReadChar(packetBuffer);
                m_fLastCheckTime = MHelpers.Seconds;
        
                m_ActiveState = ProximityMineActiveState.Scanning;

                if (m_State != ProximityMineState.Traveling)
                {
                    SetCollisionBox(BigBBoxMin, BigBBoxMax);
                }

                PhysicsFlags = 0;
                PhysicsFlags = PHYSICS_FLAGS.NETWORK_SYNCH_PHYSICS;

                // Do not interpolate, snap to server location, ice cap it!
                InterpolatingLocation = false;
                InterpolatingRotation = false;
                Location = ReadVector(packetBuffer);

                GhostObject = false;
                break;

            // Uses the host ID from the preceding ATTACHEDACTORID message to look up the frame by
            // name.
            case MSGID_PROXIMITYMINE_ATTACHEDACTORMODELFRAME:
                {
                    string partName = ReadString(packetBuffer);

                    MNetworkActor actor = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
                    if (actor != null)
                    {
                       m_AttachedActorModelFrame = actor.MyModel.GetModelFrame(partName);
                    }
                }
                break;

            case MSGID_PROXIMITYMINE_ACTIVESTATE:
                m_ActiveState = (ProximityMineActiveState)ReadChar(packetBuffer);
                m_fCurrentBeepRate = GetBeepRate();
                break;

            case MSGID_PROXIMITYMINE_ATTACHEDACTORID:
                // Clears any old frame; a player host's frame name arrives in the next message.
                m_AttachedActorID = ReadNetworkActorID(packetBuffer);
                m_AttachedActorModelFrame = null;
                break;

            case MSGID_PROXIMITYMINE_ATTACHEDACTOROFFSET:
                m_AttachedActorOffset = ReadVector(packetBuffer);
                break;

            case MSGID_PROXIMITYMINE_LOCALROTATIONMATRIX:
                m_LocalRotationMatrix = ReadRotationMatrix(packetBuffer);
                break;
                
            case MSGID_ACTOR_LOCATION:
                // As a test we're going to try dead reckoning this object.
                if (m_State == ProximityMineState.Traveling)
                {
                    Client_ReadLocation(packetBuffer, true, 0.2f);
                }
                else
                {
                    // After landing, the vector is still read so its bytes are consumed, but it is
                    // ignored.
                    ReadVector(packetBuffer);
                }
                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }


    /// <summary>
    /// Join-time counterpart of the tick handler. The state message here carries no location,
    /// matching Server_MakeOnJoinSynchMessages.
    /// </summary>
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_PROXIMITYMINE_STATE:
                m_State = (ProximityMineState)ReadChar(packetBuffer);
                m_fLastCheckTime = MHelpers.Seconds;
                
                m_ActiveState = ProximityMineActiveState.Scanning;

                if (m_State != ProximityMineState.Traveling)
                {
                    SetCollisionBox(BigBBoxMin, BigBBoxMax);
                }

                PhysicsFlags = 0;
                PhysicsFlags = PHYSICS_FLAGS.NETWORK_SYNCH_PHYSICS;

                InterpolatingLocation = false;
                InterpolatingRotation = false;

                GhostObject = false;
                break;

                case MSGID_PROXIMITYMINE_ACTIVESTATE:
                m_ActiveState = (ProximityMineActiveState)ReadChar(packetBuffer);
                m_fCurrentBeepRate = GetBeepRate();
                break;

            case MSGID_PROXIMITYMINE_ATTACHEDACTORID:
                m_AttachedActorID = ReadInt(packetBuffer);
                break;

            case MSGID_PROXIMITYMINE_ATTACHEDACTOROFFSET:
                m_AttachedActorOffset = ReadVector(packetBuffer);
                break;

            case MSGID_PROXIMITYMINE_LOCALROTATIONMATRIX:
                m_LocalRotationMatrix = ReadRotationMatrix(packetBuffer);
                break;

            case MSGID_PROXIMITYMINE_ATTACHEDACTORMODELFRAME:
                {
                    string partName = ReadString(packetBuffer);

                    MNetworkActor actor = MNetworkActor.FindFromID((ushort)m_AttachedActorID);
                    if ((actor != null) && (actor.MyModel != null))
                    {
                        m_AttachedActorModelFrame = actor.MyModel.GetModelFrame(partName);
                    }
                }
                break;

            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Only the first two rows travel over the network; the third is rebuilt as the negated
    /// normalized cross product of them.
    /// </summary>
    private MMatrix ReadRotationMatrix(MReadPacketBuffer packetBuffer)
    {
        MMatrix Matrix = new MMatrix();
        Matrix.m0 = ReadVector(packetBuffer);
        Matrix.m1 = ReadVector(packetBuffer);
        Matrix.m2 = -Matrix.m0.crossNormalized(Matrix.m1);

        return Matrix;
    }

    /// <summary>
    /// Writes rows m0 and m1 only, the layout ReadRotationMatrix expects.
    /// </summary>
    private void WriteRotationMatrix(MMessagePacket packetBuffer, MMatrix RotationMatrix)
    {
        WriteVector(packetBuffer, RotationMatrix.m0);
        WriteVector(packetBuffer, RotationMatrix.m1);
    }

    private void WriteRotationMatrix(MMatrix RotationMatrix)
    {
        WriteVector(RotationMatrix.m0);
        WriteVector(RotationMatrix.m1);
    }
}

/*
 * Drives a networked personal lift with four model variants, chosen by Elevator, and each variant
 * has up, down, stay-up and stay-down animations. CurrentAnimation holds the lift state: IsUp,
 * IsDown and IsElevatorWorking each compare it with the arrays for the current index, and
 * PlayAnimation sets it. On the server, Tick decides motion. It raises the lift when a player
 * stands at the activation point and lowers it after ten seconds up, then sends up, down and index
 * messages that clients replay through the same methods. Each Tick also moves two kinematic
 * collision boxes with the model frame, carries riders by the frame's height change, damages
 * players under a descending lift and steps a sound state machine.
 */
using System.ComponentModel;
using ScriptingSystem;
using CellFactor;
using AI;

[Browsable(true)]
public class PersonalElevator : MNetworkActor
{
    public static string ClassName = "PersonalElevator";
    private static bool HasCached = false;

    private static MSound StaticLiftStartSound = MPrecacher.PrecacheSound(ClassName, "elevator_personal_start.wav", false);
    private static MSound StaticLiftStopSound = MPrecacher.PrecacheSound(ClassName, "elevator_personal_end.wav", false);
    private static MSound StaticLiftLoopSound = MPrecacher.PrecacheSound(ClassName, "elevator_personal_loop.wav", false);

    /// <summary>
    /// Message ids for tick and spawn messages; any message that matches none of them falls through
    /// to the base handler.
    /// </summary>
    private const byte MSGID_ELEVATOR_UP = 1;
    private const byte MSGID_ELEVATOR_DOWN = 2;
    private const byte MSGID_ELEVATOR_INDEX = 3;
    /// <summary>
    /// Length of the four animation arrays; the Elevator setter rejects any index outside 0 to 3.
    /// </summary>
    private const int NumElevators = 4;

    // WITH hold animations
    private static int[] AnimUp = { -1, -1, -1, -1 };
    private static int[] AnimStayUp = { -1, -1, -1, -1 };
    private static int[] AnimDown = { -1, -1, -1, -1 };
    private static int[] AnimStayDown = { -1, -1, -1, -1 };
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "personalelevator.reb", true);
    /// <summary>
    /// One shared footprint, 2.9 wide on x and 4.4 deep on z, used by IsInElevator; because it is
    /// static, each call repositions it for the calling instance.
    /// </summary>
    protected static AIHelpers.RotatedRectangularShape m_ElevatorShape = new AIHelpers.RotatedRectangularShape(
        new MVector(-1.45f, 0, -2.2f),
        new MVector(1.45f, 0, -2.2f),
        new MVector(-1.45f, 0, 2.2f),
        new MVector(1.45f, 0, 2.2f)
            );

    [Browsable(true)]
    private int m_ElevatorIndex;
    /// <summary>
    /// Out-of-range values are ignored, including ones read from the network. A valid value snaps
    /// the lift to stay-down for the new variant and, on the server, queues an index message so
    /// clients follow.
    /// </summary>
    public int Elevator
    {
        get
        {
            return m_ElevatorIndex;
        }
        set
        {
            if (value >= 0 && value < NumElevators)
            {
                m_ElevatorIndex = value;
                PlayAnimation(AnimStayDown[m_ElevatorIndex]); // force the state of the elevator
                if (MyWorld.IsServer)
                {
                    WriteMessageType(MSGID_ELEVATOR_INDEX);
                    WriteInt(m_ElevatorIndex);
                }
            }
        }
    }

    public override string ToString()
    {
        return "Personnel Lift";
    }

    /// <summary>
    /// Time the lift last settled into a stay pose; the server lowers it once it has stayed up more
    /// than ten seconds past this.
    /// </summary>
    private float LastMoveTime = 0;

    public MModelFrame m_ElevatorModelFrame = null;

    /// <summary>
    /// Handle of the animation last passed to PlayAnimation, -1 before the first call; all lift
    /// state queries read only this.
    /// </summary>
    private int CurrentAnimation = -1;

    /// <summary>
    /// Test point offset in the platform frame, rotated with it; a player near it starts the lift
    /// upward.
    /// </summary>
    private static MVector ActivationOffset = new MVector(-0.2f, -0.2f, 0);
    private float ActivationRadius = 0.8f;

    /// <summary>
    /// Two kinematic boxes created on the first Tick; box i pairs with NxCollisionBox[i] (full
    /// extents) and NxCollisionBoxOffset[i] (offset in the frame).
    /// </summary>
    private NxKinematicBox[] m_Box = new NxKinematicBox[2];
    private static MVector[] NxCollisionBox = new MVector[] {   new MVector(2.6f, 0.1f, 4.1f), 
                                                                new MVector(0.95f, 1.78f, 1.627f)   };

    private static MVector[] NxCollisionBoxOffset = new MVector[] { new MVector(-0.03f, -0.85f, 0.0f),
                                                                    new MVector(0.8f, 0.15f, 0.0f) };

    private KynapsePersonalElevatorPathObject m_PathObject = null;

    /// <summary>
    /// Loads sixteen animations, four per variant, guarded by HasCached; the stay variants are
    /// loaded with the flag true and the moving ones with false.
    /// </summary>
    public static void Precache()
    {
        if (!HasCached)
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);

            AnimUp[0] = StaticModel.LoadAnimation("pe_elv1up.X", false);
            AnimUp[1] = StaticModel.LoadAnimation("pe_elv2up.X", false);
            AnimUp[2] = StaticModel.LoadAnimation("pe_elv3up.X", false);
            AnimUp[3] = StaticModel.LoadAnimation("pe_elv4up.X", false);

            AnimStayUp[0] = StaticModel.LoadAnimation("pe_elv1stayup.X", true);
            AnimStayUp[1] = StaticModel.LoadAnimation("pe_elv2stayup.X", true);
            AnimStayUp[2] = StaticModel.LoadAnimation("pe_elv3stayup.X", true);
            AnimStayUp[3] = StaticModel.LoadAnimation("pe_elv4stayup.X", true);

            AnimDown[0] = StaticModel.LoadAnimation("pe_elv1down.X", false);
            AnimDown[1] = StaticModel.LoadAnimation("pe_elv2down.X", false);
            AnimDown[2] = StaticModel.LoadAnimation("pe_elv3down.X", false);
            AnimDown[3] = StaticModel.LoadAnimation("pe_elv4down.X", false);

            AnimStayDown[0] = StaticModel.LoadAnimation("pe_elv1staydown.X", true);
            AnimStayDown[1] = StaticModel.LoadAnimation("pe_elv2staydown.X", true);
            AnimStayDown[2] = StaticModel.LoadAnimation("pe_elv3staydown.X", true);
            AnimStayDown[3] = StaticModel.LoadAnimation("pe_elv4staydown.X", true);
        }
    }
    private MSound SndLiftLoopSound = new MSound();

    private MSoundEmitter LiftEmitter = new MSoundEmitter();

    /// <summary>
    /// Platform position captured before this tick's model update; upward riders are tested against
    /// it.
    /// </summary>
    MVector m_PreviousElavatorLocation = new MVector();

    /// <summary>
    /// Advances the sound machine once per Tick. START plays the start sound and moves to MOVING.
    /// MOVING starts the loop at volume 0 once GetSize minus GetCurrentPos of the start sound is
    /// 30500 or less, then crossfades. STOP crossfades from the loop to the stop sound and then
    /// stops the loop. RESET clears the flags and lands in NONE.
    /// </summary>
    public void UpdateSounds()
    {
        switch (eLiftSoundState)
        {
            case eCFLiftSoundStates.START:
                if (!bPlayingStartSound)
                {
                    bPlayingStartSound = true;
                    StaticLiftStartSound.Reset();
                    StaticLiftStartSound.Play(LiftEmitter, MSoundFlags.Default, 1.0f);

                    eLiftSoundState = eCFLiftSoundStates.MOVING;
                }
                break;
            case eCFLiftSoundStates.MOVING:
                if (!bPlayingLoopSound && StaticLiftStartSound.GetSize() - StaticLiftStartSound.GetCurrentPos() <= 30500)
                {
                    fFadeOutVolume = 1.0f;
                    fFadeInVolume = 0.0f;
                    fElapsedFadeTime = MHelpers.Seconds;

                    bPlayingLoopSound = true;
                    SndLiftLoopSound.Reset();
                    SndLiftLoopSound.Play(LiftEmitter, MSoundFlags.Loop, 0.0f);
                }
                if (bPlayingLoopSound && fFadeInVolume <= 1.0f)
                {
                    // The fade runs at 40 per second, so a full crossfade takes 0.025 s; for
                    // example, after 0.0125 s the fade time is 0.5, giving both volumes 0.5.
                    float fFadeTime = (float)(MHelpers.Seconds - fElapsedFadeTime) * 40.0f;

                    fFadeOutVolume = 1.0f - (float)(fFadeTime);
                    fFadeInVolume = (float)(fFadeTime);
                    if (fFadeInVolume > 1.0f) fFadeInVolume = 1.0f;
                    if (fFadeOutVolume < 0.0f) fFadeOutVolume = 0.0f;

                    StaticLiftStartSound.SetVolume(fFadeOutVolume);
                    SndLiftLoopSound.SetVolume(fFadeInVolume);
                }
                break;
            case eCFLiftSoundStates.STOP:
                if (!bPlayingStopSound)
                {
                    fFadeOutVolume = 1.0f;
                    fFadeInVolume = 0.0f;
                    fElapsedFadeTime = MHelpers.Seconds;
                    bPlayingStopSound = true;
                    StaticLiftStopSound.Reset();
                    StaticLiftStopSound.Play(LiftEmitter, MSoundFlags.Default, 0.0f);
                }
                if (bPlayingStopSound && fFadeInVolume < 1.0f)
                {
                    float fFadeTime = (float)(MHelpers.Seconds - fElapsedFadeTime) * 40.0f;

                    fFadeOutVolume = 1.0f - (float)(fFadeTime);

                    fFadeInVolume = (float)(fFadeTime);
                    if (fFadeInVolume > 1.0f) fFadeInVolume = 1.0f;
                    if (fFadeOutVolume < 0.0f) fFadeOutVolume = 0.0f;

                    SndLiftLoopSound.SetVolume(fFadeOutVolume);
                    StaticLiftStopSound.SetVolume(fFadeInVolume);
                }
                else if (bPlayingStopSound)
                {
                    // Reached on the tick after fFadeInVolume has been clamped to 1, once the
                    // crossfade is complete.
                    SndLiftLoopSound.Stop();
                    eLiftSoundState = eCFLiftSoundStates.RESET;
                }
                break;
            // RESET lasts one tick; NONE has no case, so the machine idles until ElevatorUp or
            // ElevatorDown sets START.
            case eCFLiftSoundStates.RESET:
                bPlayingStartSound = false;
                bPlayingStopSound = false;
                bPlayingLoopSound = false;
                eLiftSoundState = eCFLiftSoundStates.NONE;
                break;
        }
    }

    /// <summary>
    /// The bPlaying flags stop each sound from restarting on every tick of its state, and the fade
    /// fields carry the crossfade across ticks.
    /// </summary>
    private eCFLiftSoundStates eLiftSoundState;
    private bool bPlayingStartSound;
    private bool bPlayingStopSound;
    private bool bPlayingLoopSound;
    private float fFadeInVolume;
    private float fElapsedFadeTime;
    private float fFadeOutVolume = 1.0f;

    /// <summary>
    /// Elevator is still 0 here, so the lift starts in variant 0's stay-down pose until an index
    /// arrives through the setter or the network. AutoUpdateModelTransformation is off, and Tick
    /// sets the model transform itself.
    /// </summary>
    public PersonalElevator(MWorld world)
        : base(world)
    {
        Precache();

        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);

        m_ElevatorModelFrame = MyModel.GetModelFrame("personal_elevator");

        CollisionFlags = COLLISION_FLAGS.STATIC_OBJECT;
        PhysicsFlags = PHYSICS_FLAGS.COLLIDE_WITH | PHYSICS_FLAGS.RAYCAST_RETURN_ACTOR;
        AutoUpdateModelTransformation = false;
        SpawnByName = true;
        SetNetworkTickRate(0);
        m_NetworkSynchOrder = 0;
        SndLiftLoopSound.Clone(StaticLiftLoopSound);
        PlayAnimation(AnimStayDown[Elevator]);
        this.ForceBSPUpdate = true;
    }

    /// <summary>
    /// Releases the kinematic boxes and the path object that Tick created and the loop sound; each
    /// box slot is nulled after Destroy.
    /// </summary>
    protected override void DisposeResources()
    {
        for (int i = 0; i < m_Box.Length; i++)
        {
            if (m_Box[i] != null)
            {
                m_Box[i].Destroy();
                m_Box[i] = null;
            }
        }

        if (m_PathObject != null)
        {
            MKynapseAI.RemovePathObject(m_PathObject, false);
        }
        SndLiftLoopSound.Dispose();
        LiftEmitter = null;
        base.DisposeResources();
    }

    public override void Tick()
    {
        // On the first tick only, builds the boxes from the frame's current pose and registers an
        // AI path object if an ElevatorPathObject definition exists; without one, m_PathObject
        // stays null and disposal skips it.
        if (m_Box[0] == null)
        {
            for (int i = 0; i < m_Box.Length; ++i)
            {
                m_Box[i] = new NxKinematicBox();
                m_Box[i].Create(this, NxCollisionBox[i] * 0.5f, 0);
                // The model is placed and updated before the frame matrix is read, so each box
                // starts at the platform's current pose.
                MyModel.RootTransform = new MMatrix(Rotation, Location);
                MyModel.Update();
                // Box pose is the frame's rotation, with its position moved by the offset rotated
                // into the frame.
                m_Box[i].rigidBody.Transformation = new MMatrix(m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix(), m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * NxCollisionBoxOffset[i]);

                m_Box[i].Tick();
            }

            MKynapseEntityDefinition Def = MKynapseAI.GetEntityDefinition("ElevatorPathObject");
            if (Def != null)
            {
                Name = "Elevator";

                m_PathObject = new KynapsePersonalElevatorPathObject(Def, this, MKynapseAI.GetDefaultMask());
                MKynapseAI.AddPathObject(m_PathObject);
            }

        }

        // A move animation is still current but has stopped playing, so the move has finished:
        // queue the stop sound and settle into the matching stay pose.
        if (IsElevatorWorking() && !MyModel.IsPlaying(AnimUp[Elevator]) && !MyModel.IsPlaying(AnimDown[Elevator]))
        {
            eLiftSoundState = eCFLiftSoundStates.STOP;

            if (IsUp())
            {
                LastMoveTime = MHelpers.Seconds;
                PlayAnimation(AnimStayUp[Elevator]);

                // special-case unset working when its up
                foreach (PlayerBase pb in PlayerBase.Players)
                {
                    if (pb.IsLocalPlayer)
                    {
                        pb.SetElevatorWorking(false);
                    }
                }
            }
            else
            {
                LastMoveTime = MHelpers.Seconds;
                PlayAnimation(AnimStayDown[Elevator]);
            }
        }

        if (MyWorld.IsServer)
        {
            // Server auto-return: once the lift has been in stay-up for more than ten seconds
            // since LastMoveTime, it is sent down.
            if (CurrentAnimation == AnimStayUp[Elevator] && (MHelpers.Seconds - LastMoveTime) > 10.0f)
            {
                ElevatorDown();
            }

            if (CurrentAnimation == AnimStayDown[Elevator])
            {
                // Example: with identity rotation and the frame at (0, 5, 0), the test point is
                // (-0.2, 4.8, 0).
                MVector TestPoint = m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * ActivationOffset;

                foreach (PlayerBase pb in PlayerBase.Players)
                {
                    // The distance is compared with ActivationRadius squared, 0.64 with the
                    // default; the break keeps one tick from calling ElevatorUp twice.
                    if (AIHelpers.GetDistance3D(pb.Location, TestPoint) < ActivationRadius * ActivationRadius)
                    {
                        ElevatorUp();
                        break;
                    }
                }
            }
        }
        // Height before the update, paired with the height after it to get m_DeltaY; for example,
        // 4.0 then 4.3 gives 0.3.
        float fPreviousY = m_ElevatorModelFrame.CombinedTransformationMatrix.m3.y;

        m_ElevatorModelFrame.CombinedTransformationMatrix.m3.Copy(m_PreviousElavatorLocation);

        base.Tick();

        MyModel.SetTransform(Rotation, Location);
        MyModel.Update();

        m_DeltaY = m_ElevatorModelFrame.CombinedTransformationMatrix.m3.y - fPreviousY;

        // Boxes follow the platform only while a move is playing, or on every tick outside the
        // game app; otherwise they keep their last transform.
        if (MyModel.IsPlaying(AnimUp[Elevator]) || MyModel.IsPlaying(AnimDown[Elevator]) || !MHelpers.IsGameApp())
        {
            for (int i = 0; i < m_Box.Length; ++i)
            {
                m_Box[i].rigidBody.MoveTransformation(new MMatrix(m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix(), m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * NxCollisionBoxOffset[i]));
                m_Box[i].Tick();
            }
        }

        if (IsElevatorWorking())
        {
            if (IsUp())
            {
                foreach (PlayerBase pb in PlayerBase.Players)
                {
                    // Tests against the pre-update position a band from 0.85 below the platform up
                    // to 2.2 above that point; players inside are lifted by this tick's height
                    // change, and local players outside have their elevator flag cleared.
                    if (IsInElevator(m_PreviousElavatorLocation, pb.Location, -0.85f, 2.2f))
                    {
                        if (pb.IsLocalPlayer)
                        {
                            pb.SetElevatorWorking(true);
                        }
                        pb.Location.y = pb.Location.y + GetCurrentElevatorDeltaY() + 0.001f; // 0.001f because the player isn't on the ground
                    }
                    else
                    {
                        if (pb.IsLocalPlayer)
                        {
                            pb.SetElevatorWorking(false);
                        }
                    }
                }
            }
            else if (MyWorld.IsServer && IsDown())
            {
                foreach (PlayerBase pb in PlayerBase.Players)
                {
                    MVector velocity;

                    // While the lift goes down on the server, the band runs from 1.85 to 0.85
                    // below the platform; any player in it takes 1000 generic damage and is pushed
                    // horizontally away from the platform centre at 12.
                    if (IsInElevator(m_ElevatorModelFrame.CombinedTransformationMatrix.m3, pb.Location, -1.85f, 1f))
                    {
                        velocity = pb.Location - m_ElevatorModelFrame.CombinedTransformationMatrix.m3;
                        velocity.y = 0;
                        velocity = velocity.Normalized() * 12f;

                        pb.Server_TakeDamage(DamageType.GENERIC, 1000, this, pb.Location, velocity, 50f);
                    }
                }
            }
        }

        LiftEmitter.Update3DParameters(m_ElevatorModelFrame.CombinedTransformationMatrix.m3, MHelpers.NullVector, 1500f);
        UpdateSounds();
    }

    /// <summary>
    /// Clients replay server moves through the same methods, so their animations and sounds follow
    /// the same path; the index message goes through the Elevator setter.
    /// </summary>
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_ELEVATOR_UP:
                ElevatorUp();
                break;
            case MSGID_ELEVATOR_DOWN:
                ElevatorDown();
                break;
            case MSGID_ELEVATOR_INDEX:
                Elevator = ReadInt(packetBuffer);
                break;
            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }

    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        if (message == MSGID_ELEVATOR_INDEX)
        {
            Elevator = ReadInt(packetBuffer);
            return;
        }
        base.Client_HandleSpawnMessage(message, packetBuffer);
    }

    /// <summary>
    /// Puts the current index into the joining client's spawn packet, where
    /// Client_HandleSpawnMessage reads it back.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets packets = client.GetOrCreateNetworkActorPackets(this);
        WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_ELEVATOR_INDEX);
        WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Elevator);
        return base.Server_MakeOnJoinSynchMessages(client);
    }

    /// <summary>
    /// First checks that location lies above elevatorLocation.y plus heightOffset by more than 0
    /// and less than height, then tests the footprint placed there with the frame's rotation.
    /// Example: platform y 10, offset -0.85, height 2.2 give a base of 9.15; a point at y 10
    /// differs by 0.85, so it goes on to the footprint test.
    /// </summary>
    public bool IsInElevator(MVector elevatorLocation, MVector location, float heightOffset, float height)
    {
        elevatorLocation.Copy(InElevatorCheck);
        InElevatorCheck.y += heightOffset;

        float fYDiff = location.y - InElevatorCheck.y;

        if (fYDiff > 0 && fYDiff < height)
        {
            InElevatorCheck.Copy(m_ElevatorShape.Location);
            m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix().Copy(m_ElevatorShape.Rotation);

            m_ElevatorShape.Scaling = 1.0f;

            if (m_ElevatorShape.IsPointIn(location))
            {
                return true;
            }
        }

        return false;
    }

    static MVector InElevatorCheck = new MVector();

    private float m_DeltaY;

    public float GetCurrentElevatorDeltaY()
    {
        return m_DeltaY;
    }

    /// <summary>
    /// Fades the previous animation's weight to 0 over 0.2 while transitioning to the new one, so
    /// pose changes blend rather than snap.
    /// </summary>
    private void PlayAnimation(int animation)
    {
        if (CurrentAnimation != -1)
        {
            MyModel.SetAnimationWeight(CurrentAnimation, 0, 0.2f);
        }

        CurrentAnimation = animation;

        MyModel.TransitionToAnimation(CurrentAnimation, 0.2f, 1.0f, 0.8f);
    }

    /// <summary>
    /// The server also broadcasts the move, while clients run it from the message. ElevatorDown
    /// likewise sets START, so the same start, loop and stop sounds serve both directions.
    /// </summary>
    public void ElevatorUp()
    {
        eLiftSoundState = eCFLiftSoundStates.START;
        PlayAnimation(AnimUp[Elevator]);
        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_ELEVATOR_UP);
        }
    }

    private void ElevatorDown()
    {
        eLiftSoundState = eCFLiftSoundStates.START;
        PlayAnimation(AnimDown[Elevator]);
        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_ELEVATOR_DOWN);
        }
    }

    /// <summary>
    /// True while a move animation is current, including the tick on which it has ended, before
    /// Tick switches to a stay pose.
    /// </summary>
    public bool IsElevatorWorking()
    {
        return CurrentAnimation == AnimDown[Elevator] || CurrentAnimation == AnimUp[Elevator];
    }

    public bool IsDown()
    {
        return CurrentAnimation == AnimDown[Elevator] || CurrentAnimation == AnimStayDown[Elevator];
    }

    public bool IsUp()
    {
        return CurrentAnimation == AnimUp[Elevator] || CurrentAnimation == AnimStayUp[Elevator];
    }

    /// <summary>
    /// Variant 0 returns 21, variant 3 returns 14, and variants 1 and 2 return 7.
    /// </summary>
    public float GetElevatorUpLevel()
    {
        if (Elevator == 0)
        {
            return 21;
        }
        else if (Elevator == 3)
        {
            return 14;
        }
        else
        {
            return 7;
        }
    }

    /// <summary>
    /// When the lift is selected, draws each kinematic box from minus half to plus half of its full
    /// extents, plus a sphere of ActivationRadius at the activation point.
    /// </summary>
    public override void PostRender(MCamera camera)
    {
        base.PostRender(camera);
        if (IsSelected)
        {
            for (int i = 0; i < m_Box.Length; ++i)
            {
                MCanvas.SetTransform(new MMatrix(m_Box[i].Rotation, m_Box[i].Location));
                ActorsSelector.DrawBBox(-NxCollisionBox[i] / 2, NxCollisionBox[i] / 2, MHelpers.FullBrightColor);
                MCanvas.SetTransform(MHelpers.IdentityMatrix);
            }

            // Activation max distance
            MCanvas.InitLine3D();

            MMatrix m = new MMatrix();
            m.SetIdentity();
            m.m3 = m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * ActivationOffset;
            m.m0 = new MVector(ActivationRadius, 0, 0);
            m.m1 = new MVector(0, ActivationRadius, 0);
            m.m2 = new MVector(0, 0, ActivationRadius);

            MCanvas.SetTransform(Rotation * m);
            SphereShape.DrawSphere(MHelpers.ColorFromRGBA(90, 200, 150, 255));

            MCanvas.EndLine3D();

        }
    }
}

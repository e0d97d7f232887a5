/*
 * A cargo elevator whose platform moves with four animations (up, stay up, down, stay down). The
 * handles are loaded once into static tables shared by every instance and indexed by Elevator.
 * Tick first builds three kinematic collision boxes and an AI path object, then swaps finished
 * moves for their resting animations. On the server it sends the lift up when a player or truck
 * nears the activation point, and back down ten seconds after arriving. It keeps the boxes on the
 * animated frame, raises riders by the frame's per-tick height change, and steps a sound state
 * machine. Clients replay up and down from server messages and receive the index on join.
 */
using ScriptingSystem;
using AI;
using System.ComponentModel;

namespace CellFactor
{
    [Browsable(true)]
    public class BigElevator : MNetworkActor
    {
        /// <summary>
        /// Guarded by HasCached, so the shared tables are filled only once, even though every
        /// constructor calls this.
        /// </summary>
        public static new void Precache()
        {
            if (HasCached == false)
            {
                HasCached = MPrecacher.Precache(ClassName, HasCached);

                // Handles go into slot 0, the only slot in each table.
                AnimUp[0] = StaticModel.LoadAnimation("bigelevator_up.X", false);
                AnimStayUp[0] = StaticModel.LoadAnimation("bigelevator_stayup.X", true);

                AnimDown[0] = StaticModel.LoadAnimation("bigelevator_down.X", false);
                AnimStayDown[0] = StaticModel.LoadAnimation("bigelevator_staydown.X", true);
            }
        }

        private MSound SndLiftLoopSound = new MSound();
        /// <summary>
        /// Positioned each tick at the elevator frame; every lift sound plays through it.
        /// </summary>
        private MSoundEmitter LiftEmitter = new MSoundEmitter();

        /// <summary>
        /// Handle last started by PlayAnimation, -1 before the first. IsUp, IsDown and
        /// IsElevatorWorking derive the lift state by comparing it with the tables.
        /// </summary>
        private int CurrentAnimation = -1;

        private const byte MSGID_ELEVATOR_UP = 1;
        private const byte MSGID_ELEVATOR_DOWN = 2;
        private const byte MSGID_ELEVATOR_INDEX = 3;

        /// <summary>
        /// Index into the four animation tables; a value from the network is accepted only if
        /// IsValidElevatorIndex passes.
        /// </summary>
        private int Elevator = 0;
        /// <summary>
        /// Compared against its square (16 here) in Tick.
        /// </summary>
        private float ActivationRadius = 4.0f;
        /// <summary>
        /// One thin slab plus two boxes offset ±8 along z, all following the elevator frame.
        /// </summary>
        NxKinematicBox[] m_Box = new NxKinematicBox[3];

        private float LastMoveTime = 0;
        public MModelFrame m_ElevatorModelFrame;

        private KynapseBigElevatorPathObject m_PathObject;

        /// <summary>
        /// Change in the frame's height over the last tick, added to riders' y.
        /// </summary>
        private float m_DeltaY;
        public BigElevator(MWorld world)
            : base(world)
        {
            Precache();

            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
            m_ElevatorModelFrame = MyModel.GetModelFrame("elevator_");

            CollisionFlags = COLLISION_FLAGS.GEOMETRY;
            PhysicsFlags = PHYSICS_FLAGS.ENTITY_CHARACTER;

            // Off because Tick sets the model transform and updates it itself.
            AutoUpdateModelTransformation = false;

            SpawnByName = true;

            SetNetworkTickRate(0);

            m_NetworkSynchOrder = 0;

            SndLiftLoopSound.Clone(StaticLiftLoopSound);

            // Starts resting at the bottom.
            PlayAnimation(AnimStayDown[Elevator]);

            ForceBSPUpdate = true;
        }

        /// <summary>
        /// Destroys the boxes and removes the path object, so neither outlives the actor.
        /// </summary>
        protected override void DisposeResources()
        {
            for(int i = 0; i < m_Box.Length; i++)
            {
                if(m_Box[i] != null)
                {
                    m_Box[i].Destroy();
                    m_Box[i] = null;
                }
            }

            if( m_PathObject != null )
                MKynapseAI.RemovePathObject( m_PathObject, false );

            SndLiftLoopSound.Dispose();

            LiftEmitter = null;

            base.DisposeResources();
        }

        public override string ToString()
        {
            return "";
        }

        public override void Tick()
        {            
            // Built lazily on the first Tick. The model is updated first, so the frame matrix is
            // valid. Each box is 95% of its listed size and is placed at the frame position plus
            // its offset rotated by the frame.
            if (m_Box[0] == null)
            {
                for (int i = 0; i < m_Box.Length; i++)
                {
                    m_Box[i] = new NxKinematicBox();
                    m_Box[i].Create(this, NxCollisionBox[i] * .95f, (ushort)0);

                    MyModel.RootTransform = new MMatrix(Rotation, Location);
                    MyModel.Update();

                    m_Box[i].rigidBody.Transformation = new MMatrix(m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix(),
                        m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * NxCollisionBoxOffset[i]);
                    m_Box[i].Tick();
                }

                // A path object is registered only if the "ElevatorPathObject" definition exists.
                MKynapseEntityDefinition entityDefinition = MKynapseAI.GetEntityDefinition("ElevatorPathObject");
                if (entityDefinition != null)
                {
                    Name = "Elevator";
                    m_PathObject = new KynapseBigElevatorPathObject(entityDefinition, this,
                        MKynapseAI.GetDefaultMask());
                    MKynapseAI.AddPathObject(m_PathObject);
                }
            }

            // When an up or down animation finishes, the matching resting animation starts,
            // LastMoveTime is stamped, and the stop sound sequence begins. Arriving at the top
            // releases local players' elevator constraint.
            if (IsElevatorWorking())
            {
                if (!MyModel.IsPlaying(AnimUp[Elevator]) && !MyModel.IsPlaying(AnimDown[Elevator]))
                {
                    eLiftSoundState = eCFLiftSoundStates.STOP;

                    if (IsUp())
                    {
                        LastMoveTime = MHelpers.Seconds;
                        PlayAnimation(AnimStayUp[Elevator]);

                        // Lift has arrived, so get rid of the players movement constraint
                        foreach (PlayerBase player in PlayerBase.Players)
                        {
                            if (player.IsLocalPlayer)
                            {
                                player.SetElevatorWorking(false);
                            }
                        }
                    }
                    else
                    {
                        LastMoveTime = MHelpers.Seconds;
                        PlayAnimation(AnimStayDown[Elevator]);
                    }
                }
            }

            // Server-only control. Arriving up at t=50 sets LastMoveTime to 50, so ElevatorDown
            // fires on the first tick after t=60.
            if (MyWorld.IsServer)
            {
                if (CurrentAnimation == AnimStayUp[Elevator] && MHelpers.Seconds - LastMoveTime > 10.0f)
                {
                    ElevatorDown();
                }

                if (CurrentAnimation == AnimStayDown[Elevator])
                {
                    // Activation point is the frame position plus ActivationOffset rotated by the
                    // frame. The first PlayerBase or CFTruck in range sends the lift up.
                    MVector v = m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * ActivationOffset;
                    foreach (MActor actor in MyWorld.MActors)
                    {
                        if (actor is PlayerBase || actor is CFTruck)
                        {
                            if (AIHelpers.GetDistance3D(actor.Location, v) < ActivationRadius * ActivationRadius)
                            {
                                ElevatorUp();
                                break;
                            }
                        }
                    }
                }
            }

            {
                // Height is sampled before base.Tick and after the model update; the difference
                // becomes m_DeltaY.
                float oldPos = m_ElevatorModelFrame.CombinedTransformationMatrix.m3.y;

                base.Tick();

                MyModel.SetTransform(Rotation, Location);
                MyModel.Update();

                m_DeltaY = m_ElevatorModelFrame.CombinedTransformationMatrix.m3.y - oldPos;
            }

            // Boxes move only during up or down animations, and always outside the game app.
            if (MyModel.IsPlaying(AnimUp[Elevator]) || MyModel.IsPlaying(AnimDown[Elevator]) || (!MHelpers.IsGameApp()))
            {
                // Move the shapes
                for (int i = 0; i < m_Box.Length; i++)
                {
                    m_Box[i].rigidBody.MoveTransformation(new MMatrix(m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix(),
                        m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * NxCollisionBoxOffset[i]));

                    m_Box[i].Tick();
                }
            }

            // True only while AnimUp plays, since IsElevatorWorking excludes the resting
            // animations. Riders inside IsInElevator's volume are raised by m_DeltaY and flagged,
            // and local players outside it are unflagged.
            if (IsElevatorWorking() && IsUp())
            {
                foreach (PlayerBase player in PlayerBase.Players) 
                {
                    if (IsInElevator(player.Location, .5f, 4.5f))
                    {
                        if (player.IsLocalPlayer)
                        {
                            player.SetElevatorWorking(true);
                        }

                        player.Location.y += GetCurrentElevatorDeltaY();
                    }
                    else
                    {
                        if (player.IsLocalPlayer)
                        {
                            player.SetElevatorWorking(false);
                        }
                    }
                }
            }

            LiftEmitter.Update3DParameters(m_ElevatorModelFrame.CombinedTransformationMatrix.m3, MHelpers.NullVector, 1500.0f);

            UpdateSounds();
        }

        /// <summary>
        /// START plays the start sound once, then moves to MOVING. MOVING starts the loop when the
        /// start sound is within 70500 of its end, then crossfades at 25 per second: after 0.02 s
        /// both volumes are 0.5, and after 0.04 s the fade is complete. STOP plays the stop sound
        /// in the same way against the loop, then stops the loop and moves to RESET. RESET clears
        /// the flags so the next START can replay.
        /// </summary>
        public void UpdateSounds()
        {
            switch (eLiftSoundState)
            {
                case eCFLiftSoundStates.START:
                    {
                        if (!bPlayingStartSound)
                        {
                            bPlayingStartSound = true;
                            StaticLiftStartSound.Reset();
                            StaticLiftStartSound.Play(LiftEmitter, 0, 1.0f);
                            eLiftSoundState = eCFLiftSoundStates.MOVING;
                        }
                    }
                    break;
                case eCFLiftSoundStates.MOVING:
                    {
                        if (!bPlayingLoopSound && StaticLiftStartSound.GetSize() - StaticLiftStartSound.GetCurrentPos() <= 70500)
                        {
                            fFadeOutVolume = 1.0f;
                            fFadeInVolume = 0.0f;
                            fElapsedFadeTime = MHelpers.Seconds;
                            bPlayingLoopSound = true;
                            SndLiftLoopSound.Reset();
                            SndLiftLoopSound.Play(LiftEmitter, MSoundFlags.LOOPSOUND, 0.0f);
                        }

                        if (bPlayingLoopSound && fFadeInVolume <= 1.0f)
                        {
                            float fTime = (MHelpers.Seconds - fElapsedFadeTime) * 25f;

                            fFadeOutVolume = 1.0f - fTime;
                            fFadeInVolume = fTime;
                            
                            if (fFadeInVolume > 1.0f)
                                fFadeInVolume = 1.0f;

                            if (fFadeOutVolume < 0.0f)
                                fFadeOutVolume = 0.0f;

                            StaticLiftStartSound.SetVolume(fFadeOutVolume);
                            SndLiftLoopSound.SetVolume(fFadeInVolume);
                        }
                    }
                    break;
                case eCFLiftSoundStates.STOP:
                    {
                        if (!bPlayingStopSound && SndLiftLoopSound.GetSize() - SndLiftLoopSound.GetCurrentPos() <= 70500)
                        {
                            fFadeOutVolume = 1.0f;
                            fFadeInVolume = 0.0f;
                            fElapsedFadeTime = MHelpers.Seconds;
                            bPlayingStopSound = true;
                            StaticLiftStopSound.Reset();
                            StaticLiftStopSound.Play(LiftEmitter, 0, 0.0f);
                        }

                        if (bPlayingStopSound && fFadeInVolume < 1.0f)
                        {
                            float fTime = (MHelpers.Seconds - fElapsedFadeTime) * 25f;

                            fFadeOutVolume = 1.0f - fTime;
                            fFadeInVolume = fTime;

                            if (fFadeInVolume > 1.0f)
                                fFadeInVolume = 1.0f;

                            if (fFadeOutVolume < 0)
                                fFadeOutVolume = 0.0f;

                            SndLiftLoopSound.SetVolume(fFadeOutVolume);
                            StaticLiftStopSound.SetVolume(fFadeInVolume);
                        }
                        else
                        {
                            if (bPlayingStopSound)
                            {
                                SndLiftLoopSound.Stop();
                                eLiftSoundState = eCFLiftSoundStates.RESET;
                            }
                        }
                    }
                    break;
                case eCFLiftSoundStates.RESET:
                    {
                        bPlayingStartSound = false;
                        bPlayingStopSound = false;
                        bPlayingLoopSound = false;
                        eLiftSoundState = eCFLiftSoundStates.NONE;
                    }
                    break;
            }
        }

        /// <summary>
        /// Clients run the same ElevatorUp and ElevatorDown; their WriteMessageType calls are
        /// skipped there because MyWorld.IsServer is false.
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
                    {
                        int index = ReadInt(packetBuffer);
                        if (IsValidElevatorIndex(index))
                        {
                            Elevator = index;
                        }
                    }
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
                case MSGID_ELEVATOR_INDEX:
                    {
                        int index = ReadInt(packetBuffer);
                        if (IsValidElevatorIndex(index))
                        {
                            Elevator = index;
                        }
                    }
                    break;
                default:
                    base.Client_HandleSpawnMessage(message, packetBuffer);
                    break;
            }
        }

        /// <summary>
        /// The index must be in range for all four tables; with one-slot tables, only 0 passes.
        /// </summary>
        private static bool IsValidElevatorIndex(int index)
        {
            return index >= 0 && index < AnimUp.Length && index < AnimStayUp.Length
                && index < AnimDown.Length && index < AnimStayDown.Length;
        }

        /// <summary>
        /// Writes the index into the spawn packet so a joining client's Client_HandleSpawnMessage
        /// sets Elevator.
        /// </summary>
        public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
        {
            MNetworkActorPackets packets = client.GetOrCreateNetworkActorPackets(this);

            WriteMessageType(packets.GetMessagePacket(PACKET_SPAWN), MSGID_ELEVATOR_INDEX);
            WriteInt(packets.GetMessagePacket(PACKET_SPAWN), Elevator);

            return base.Server_MakeOnJoinSynchMessages(client);
        }

        /// <summary>
        /// Fades the previous animation's weight to 0, then transitions to the new one, passing 0.2
        /// as the blend argument to both calls.
        /// </summary>
        private void PlayAnimation(int animation)
        {
            if (CurrentAnimation != -1)
            {
                MyModel.SetAnimationWeight(CurrentAnimation, 0, .2f);
            }

            CurrentAnimation = animation;
            MyModel.TransitionToAnimation(CurrentAnimation, .2f, 1.0f, .8f);
        }

        /// <summary>
        /// Setting START begins the sound sequence; only the server broadcasts the move.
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
        /// Moving means an up or down animation is current; resting animations return false.
        /// </summary>
        public bool IsElevatorWorking()
        {
            return (CurrentAnimation == AnimDown[Elevator] || CurrentAnimation == AnimUp[Elevator]);
        }

        public bool IsDown()
        {
            return (CurrentAnimation == AnimDown[Elevator] || CurrentAnimation == AnimStayDown[Elevator]);
        }

        public bool IsUp()
        {
            return (CurrentAnimation == AnimUp[Elevator] || CurrentAnimation == AnimStayUp[Elevator]);
        }

        /// <summary>
        /// Returns the same constant for every elevator index.
        /// </summary>
        public float GetElevatorUpLevel()
        {
            return 21.3f;
        }

        /// <summary>
        /// When selected, draws each collision box and a sphere of ActivationRadius at the
        /// activation point.
        /// </summary>
        public override void PostRender(MCamera camera)
        {
            base.PostRender(camera);

            if (IsSelected)
            {
                for (int i = 0; i < m_Box.Length; i++)
                {
                    MCanvas.SetTransform(new MMatrix(m_Box[i].Rotation, m_Box[i].Location));

                    ActorsSelector.DrawBBox(-(NxCollisionBox[i] / 2), NxCollisionBox[i] / 2, MHelpers.FullBrightColor);

                    MCanvas.SetTransform(MHelpers.IdentityMatrix);
                }

                MCanvas.InitLine3D();
                MMatrix test = new MMatrix();
                test.SetIdentity();
                test.m3 = m_ElevatorModelFrame.CombinedTransformationMatrix.m3 + m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix() * ActivationOffset;
                test.m0 = new MVector(ActivationRadius, 0, 0);
                test.m1 = new MVector(0, ActivationRadius, 0);
                test.m2 = new MVector(0, 0, ActivationRadius);
                MCanvas.SetTransform(Rotation * test);
                SphereShape.DrawSphere(MHelpers.ColorFromRGBA(90, 200, 150, 255));  
                MCanvas.EndLine3D();
            }
        }

        public static string ClassName = "BigElevator";

        private static bool HasCached = false;
        private static MSound StaticLiftStartSound = MPrecacher.PrecacheSound(ClassName, "elevator_cargo_upstart.wav", false);
        private static MSound StaticLiftStopSound = MPrecacher.PrecacheSound(ClassName, "elevator_cargo_end.wav", false);
        private static MSound StaticLiftLoopSound = MPrecacher.PrecacheSound(ClassName, "elevator_cargo_loop.wav", false);
        private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "BigElevator.reb", true);

        private static int[] AnimUp = new int[1] { -1 };
        private static int[] AnimStayUp = new int[1] { -1 };
        private static int[] AnimDown = new int[1] { -1 };
        private static int[] AnimStayDown = new int[1] { -1 };

        private static MVector ActivationOffset = new MVector(-.5f, 3, 0);

        static MVector[] NxCollisionBox = new MVector[3] { new MVector(6.7f, .35f, 7f),
                                                    new MVector(6.4f, 2f, 1),
                                                        new MVector(6.4f, 2f, 1)};
        static MVector[] NxCollisionBoxOffset = new MVector[3] { new MVector(-.5f, 0.6f, 0),
                                                    new MVector(.5f, 1.7f, 8),
                                                        new MVector(.5f, 1.7f, -8)};

        /// <summary>
        /// Footprint of 12.8 by 17.2 in the xz plane, centered on the elevator frame by
        /// IsInElevator.
        /// </summary>
        protected static AIHelpers.RotatedRectangularShape m_ElevatorShape = new AIHelpers.RotatedRectangularShape(new MVector(-6.4f, 0, -8.6f), 
            new MVector(6.4f, 0, -8.6f), new MVector(-6.4f, 0, 8.6f), new MVector(6.4f, 0, 8.6f));        
        /// <summary>
        /// Static scratch vector shared by all instances and overwritten on each IsInElevator call.
        /// </summary>
        private static MVector InElevatorCheck = new MVector();

        /// <summary>
        /// Checks a height band, then the footprint. With heightOffset 0.5, height 4.5 and frame y
        /// 10, only y strictly between 10.5 and 15 passes to the footprint test.
        /// </summary>
        public bool IsInElevator(MVector location, float heightOffset, float height)
        {
            m_ElevatorModelFrame.CombinedTransformationMatrix.m3.Copy(InElevatorCheck);
            InElevatorCheck.y += heightOffset;

            float dist = location.y - InElevatorCheck.y;
            if (dist > 0 && dist < height)
            {
                InElevatorCheck.Copy(m_ElevatorShape.Location);
                m_ElevatorModelFrame.CombinedTransformationMatrix.GetRotationMatrix().Copy(m_ElevatorShape.Rotation);
                m_ElevatorShape.Scaling = 1;

                if (m_ElevatorShape.IsPointIn(location))
                {
                    return true;
                }
            }

            return false;
        }

        private eCFLiftSoundStates eLiftSoundState;
        private bool bPlayingStartSound;
        private bool bPlayingStopSound;
        private bool bPlayingLoopSound;
        private float fFadeInVolume;
        private float fElapsedFadeTime;
        float fFadeOutVolume = 1.0f;

        /// <summary>
        /// Set once per Tick; zero when the frame did not move.
        /// </summary>
        public float GetCurrentElevatorDeltaY()
        {
            return m_DeltaY;
        }
    }
}

/*
 * Places a hidden marker that, on the server in the game app, creates an actor of a configured
 * class at its own location and rotation, then creates a new one whenever Parent is null again.
 * DeserializationComplete first sets LifeTime to 0 when the GameType filter does not match the
 * running game, then spawns the first actor at once. Tick starts a timer while Parent is null,
 * spawns after SpawnIntervalSeconds, and fades the new actor's opacity from 0 to 1. For network
 * actors the server sends the new actor's ID, and clients bind Parent and run the same fade.
 * Outside the game app a shared marker model is instanced so the spawner can be seen.
 */
using ScriptingSystem;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using AI;

namespace CellFactor
{
    [Browsable(true)]
    public class ActorSpawner : MNetworkActor
    {
        public static new void Precache()
        {
            // The returned flag is stored, so later calls pass the updated state back in.
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }

        public ActorSpawner(MWorld world)
            : base(world)
        {
            SpawnByName = true;
            base.GhostObject = true;
            SetNetworkTickRate(0f);
            // A visible model is built only outside the game app; in game the spawner carries no
            // model of its own.
            if (!MHelpers.IsGameApp())
            {
                Precache();
                base.MyModel = new MModel();
                StaticModel.CreateNewInstance(base.MyModel);
            }
        }

        #region NetworkMessages

        /// <summary>
        /// Sent reliably from Tick and followed by the spawned actor's network ID;
        /// Client_HandleTickMessage reads the two in that order.
        /// </summary>
        protected const byte MSGID_ACTORSPAWNER_CREATED = 30;

        #endregion

        public enum ActorSpawnerGameType
        {
            None,
            DeathMatch,
            Ctf,

        }

        /// <summary>
        /// None turns the filter off: DeserializationComplete skips the game-type check entirely.
        /// </summary>
        protected ActorSpawner.ActorSpawnerGameType m_GameType = ActorSpawner.ActorSpawnerGameType.None;

        [Description("The GameType the ActorSpawn is specific to.")]
        public ActorSpawner.ActorSpawnerGameType GameType
        {
            get
            {
                return m_GameType;
            }
            set
            {
                m_GameType = value;
            }
        }

        public string ClassNameToSpawn
        {
            get
            {
                return className;
            }
            set
            {
                className = value;
            }
        }

        public float SpawnIntervalSeconds
        {
            get
            {
                return spawnInterval;
            }
            set
            {
                spawnInterval = value;
            }
        }

        public int MaxSpawns
        {
            get
            {
                return m_MaxSpawns;
            }
            set
            {
                m_MaxSpawns = value;
            }
        }

        public bool Active
        {
            get
            {
                return m_Active;
            }
            set
            {
                m_Active = value;
            }
        }

        public override void DeserializationComplete()
        {
            base.DeserializationComplete();

            // The filter applies only in play with a GameState present, so the editor keeps every
            // spawner. A DeathMatch spawner in a CTF game, or a Ctf spawner in any other game
            // type, gets LifeTime 0 and returns before spawning anything.
            if ((!MHelpers.EditorMode) && ((object)GameState.Instance != null) && (GameType != ActorSpawnerGameType.None))
            {
                // Check to see whether or not we need to spawn this object
                if ((GameType == ActorSpawnerGameType.DeathMatch) && (GameState.Instance.GameType == GameTypes.CTF))
                {
                    LifeTime = 0;
                    return;
                }
                else if ((GameType == ActorSpawnerGameType.Ctf) && (GameState.Instance.GameType != GameTypes.CTF))
                {
                    LifeTime = 0;
                    return;
                }
            }

            // Only the server in the game app spawns; clients learn of Tick spawns through
            // MSGID_ACTORSPAWNER_CREATED.
            if (MyWorld.IsServer && MHelpers.IsGameApp())
            {
                IsHidden = true;
                GhostObject = true;

                if (m_Active)
                {
                    // An empty class name sets LifeTime 0, because nothing could be spawned.
                    if (className.Length > 0)
                    {
                        MActor actor = MHelpers.CreateActor(MyWorld, className);
                        if (actor != null)
                        {
                            // Pose is copied before DeserializationComplete so the actor
                            // initializes in place. Setting Parent keeps Tick from spawning again
                            // until Parent is null. This first spawn neither counts toward
                            // numSpawns nor sends the created message.
                            actor.Location = Location;
                            actor.Rotation = Rotation;

                            Parent = actor;

                            actor.DeserializationComplete();
                        }
                    }
                    else
                    {
                        LifeTime = 0;
                    }
                }
            }
        }

        protected string className = "PickupAmmo";

        protected float spawnInterval = 5;
        protected int m_MaxSpawns = -1;
        protected bool m_Active = true;

        /// <summary>
        /// -2000 is a sentinel meaning no respawn timer is running.
        /// </summary>
        protected float lastSpawnTime = -2000;
        
        public override void Tick()
        {
            if (MHelpers.IsGameApp())
            {
                if (MyWorld.IsServer && m_Active && Parent == null)
                {
                    // A negative MaxSpawns means no limit. With MaxSpawns 3, Tick stops after its
                    // third spawn.
                    if (m_MaxSpawns < 0 || numSpawns < m_MaxSpawns)
                    {
                        bFadeIn = false;

                        // The first vacant tick only records the time. With interval 5 and the
                        // timer set at t=100, the spawn happens on the first tick after t=105, and
                        // the sentinel is restored so the next vacancy restarts the timer.
                        if (lastSpawnTime == -2000)
                        {
                            lastSpawnTime = MHelpers.Seconds;
                        }
                        else if (MHelpers.Seconds - lastSpawnTime > spawnInterval)
                        {
                            numSpawns++;

                            lastSpawnTime = -2000;

                            MActor actor = MHelpers.CreateActor(MyWorld, className);
                            if (actor != null)
                            {
                                actor.Location = Location;
                                actor.Rotation = Rotation;

                                Parent = actor;

                                actor.DeserializationComplete();

                                // Fade in
                                bFadeIn = true;
                                // Opacity then rises by DeltaTime each tick, reaching 1 after
                                // about one second.
                                Parent.Opacity = 0;

                                if (Parent is MNetworkActor)
                                {
                                    // Only network actors have an ID that clients can resolve.
                                    WriteMessageType(MSGID_ACTORSPAWNER_CREATED, MNetworkActor.PACKET_RELIABLE);
                                    WriteNetworkActorID(((MNetworkActor)Parent).NetworkID, MNetworkActor.PACKET_RELIABLE);
                                }
                            }
                        }
                    }
                }

                // Runs on server and clients alike; if Parent becomes null mid-fade, the fade
                // simply stops.
                if (bFadeIn)
                {
                    if (Parent != null)
                    {
                        Parent.Opacity += 1 * MHelpers.DeltaTime;
                        if (Parent.Opacity >= 1)
                        {
                            Parent.Opacity = 1;
                            bFadeIn = false;
                        }
                    }
                    else
                    {
                        bFadeIn = false;
                    }
                }
            }

            base.Tick();
        }

        /// <summary>
        /// Only the class name and interval are copied; the other settings keep the destination's
        /// own values.
        /// </summary>
        public override void Clone(MActor dest)
        {
            ActorSpawner dst = (ActorSpawner)dest;
            dst.ClassNameToSpawn = ClassNameToSpawn;
            dst.SpawnIntervalSeconds = SpawnIntervalSeconds;
        }

        public static string ClassName = "ActorSpawner";

        private static bool HasCached = false;
        /// <summary>
        /// Shared marker model, instanced per spawner outside the game app.
        /// </summary>
        private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "Arrow_red.reb", false);

        private bool bFadeIn;
        /// <summary>
        /// Counts spawns made by Tick only, checked against m_MaxSpawns.
        /// </summary>
        protected int numSpawns = 0;

        #region Inherited Message Handlers
        public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                case MSGID_ACTORSPAWNER_CREATED:
                    // If the ID does not resolve, Parent stays null and no fade starts.
                    Parent = (MActor)MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer));
                    if (Parent != null)
                    {
                        Parent.Opacity = 0;
                        bFadeIn = true;
                    }
                    break;

                default:
                    base.Client_HandleTickMessage(message, packetBuffer);
                    break;
            }
        }

        #endregion
    }
}

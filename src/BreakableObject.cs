/*
 * Makes a networked rigid-body prop that can take damage, break into up to twelve cloned piece
 * actors plus up to two cloned effects, disappear and later respawn. Piece actors, convex models
 * and break sounds are loaded once into static lists keyed by file name and shared by every
 * instance. Damage or a hard contact on the server calls Break, which sets spawnPieces; DoBreaking
 * then clones the pieces either at once or on the next Tick if a physics scene update is running.
 * The server sends break, respawn and dispose messages that Client_HandleTickMessage replays, so
 * clients clone the same pieces with the same network IDs and velocities.
 */
using System;
using System.Collections.Generic;
using ScriptingSystem;
using System.Windows.Forms;
using System.ComponentModel;

[Browsable(true)]
class BreakableObject : NetRigidBodyInstance
{
    /// <summary>
    /// Cache entry pairing a file name with a model loaded from it once, when the entry is built.
    /// </summary>
    private class CachedConvexModel
    {
        public string FileName = "";
        public MModel PieceModelPointer = new MModel();
        public CachedConvexModel(string fileName)
        {
            FileName = fileName;
            PieceModelPointer.Load(fileName, false);
        }
    }

    /// <summary>
    /// Cache entry for a piece or effect actor imported from file; network actors get SpawnByName
    /// cleared before they are used as clone templates.
    /// </summary>
    private class CachedBreakablePiece
    {
        public MActor PieceActorPointer;
        public string FileName = "";
        public CachedBreakablePiece(string fileName)
        {
            FileName = fileName;
            PieceActorPointer = MActor.ImportFromFile(fileName, null);
            if (PieceActorPointer is MNetworkActor)
            {
                ((MNetworkActor)PieceActorPointer).SpawnByName = false;
            }
        }
    }

    /// <summary>
    /// Cache entry holding a break sound loaded once from its file and shared by every object that
    /// names the same file.
    /// </summary>
    private class CachedBreakableSound
    {
        public string FileName = "";
        public MSound BreakingSound = new MSound();
        public CachedBreakableSound(string fileName)
        {
            FileName = fileName;
            BreakingSound.Load(fileName);
        }
    }

    /// <summary>
    /// These IDs must match between the WriteMessageType calls on the server and the switch in
    /// Client_HandleTickMessage.
    /// </summary>
    protected const byte MSGID_BREAKABLEOBJECT_BREAK = 70;
    protected const byte MSGID_BREAKABLEOBJECT_RESPAWN = 71;
    protected const byte MSGID_BREAKABLEOBJECT_DISPOSE = 72;

    /// <summary>
    /// Static caches shared by all instances; entries stay until ResetBreakablePieces disposes and
    /// clears them.
    /// </summary>
    static System.Collections.Generic.List<CachedConvexModel> CachedConvexModels = new System.Collections.Generic.List<CachedConvexModel>();
    static System.Collections.Generic.List<CachedBreakablePiece> CachedBreakablePieces = new System.Collections.Generic.List<CachedBreakablePiece>();
    static System.Collections.Generic.List<CachedBreakableSound> CachedBreakableSounds = new System.Collections.Generic.List<CachedBreakableSound>();

    /// <summary>
    /// Normalises the name with GameCore.AdjustModelFileName, then does a linear search; on a miss
    /// it imports the file and appends it. The returned actor is a shared template that DoBreaking
    /// clones and never moves itself.
    /// </summary>
    private static MActor AddBreakablePiece(string FileName)
    {
        GameCore.AdjustModelFileName(ref FileName);

        foreach (CachedBreakablePiece model in CachedBreakablePieces)
        {
            if (model.FileName == FileName)
            {
                return model.PieceActorPointer;
            }
        }

        CachedBreakablePiece newPiece = new CachedBreakablePiece(FileName);
        CachedBreakablePieces.Add(newPiece);
        return newPiece.PieceActorPointer;
    }

    /// <summary>
    /// Same lookup-or-load pattern as AddBreakablePiece, but the name is used exactly as given, so
    /// two spellings of one path load two sounds.
    /// </summary>
    private static MSound AddBreakableSound(string FileName)
    {
        foreach (CachedBreakableSound model in CachedBreakableSounds)
        {
            if (model.FileName == FileName)
            {
                return model.BreakingSound;
            }
        }

        CachedBreakableSound newSound = new CachedBreakableSound(FileName);
        CachedBreakableSounds.Add(newSound);
        return newSound.BreakingSound;
    }

    /// <summary>
    /// Returns the shared model for a file name, loading it on the first request; later requests
    /// with an identical string return the same instance.
    /// </summary>
    public static MModel AddConvexModel(string FileName)
    {
        foreach (CachedConvexModel model in CachedConvexModels)
        {
            if (model.FileName == FileName)
            {
                return model.PieceModelPointer;
            }
        }

        CachedConvexModel newModel = new CachedConvexModel(FileName);
        CachedConvexModels.Add(newModel);
        return newModel.PieceModelPointer;
    }

    /// <summary>
    /// While true, Tick raises Opacity each frame until it reaches 1; spawn, break and dispose all
    /// set it and reset Opacity to 0.
    /// </summary>
    public bool m_ShowWithOpacity = false;



    /// <summary>
    /// Disposes or destroys every cached model, actor and sound and empties all three lists, so the
    /// next lookup of any file loads it again.
    /// </summary>
    public static void ResetBreakablePieces()
    {
        foreach (CachedConvexModel model in CachedConvexModels)
        {
            model.PieceModelPointer.Dispose();
            model.PieceModelPointer = null;
        }
        CachedConvexModels.Clear();

        foreach (CachedBreakablePiece model in CachedBreakablePieces)
        {
            // Actor entries are null-checked before Destroy; model and sound entries are disposed
            // without a check.
            if (model.PieceActorPointer != null)
            {
                model.PieceActorPointer.Destroy();
                model.PieceActorPointer = null;
            }
        }
        CachedBreakablePieces.Clear();

        foreach (CachedBreakableSound model in CachedBreakableSounds)
        {
            model.BreakingSound.Dispose();
            model.BreakingSound = null;
        }
        CachedBreakableSounds.Clear();
    }

    protected DamageType m_DamageType = DamageType.BULLET;

    /// <summary>
    /// Parallel arrays of twelve slots: slot i names a piece file and its offset from the object's
    /// origin, in the object's own frame.
    /// </summary>
    protected string[] m_PieceFileNames = new string[12];
    protected MVector[] m_PieceOffsets = new MVector[12];

    protected string[] m_EffectFileNames = new string[2];

    /// <summary>
    /// Templates resolved from the file names in DeserializationComplete; a null slot means no
    /// piece or effect there and is skipped when breaking.
    /// </summary>
    protected MActor[] Pieces = new MActor[12];
    protected MActor[] ParticleSystems = new MActor[2];

    [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string BreakSoundFile
    {
        get
        {
            return m_BreakSoundFile;
        }
        set
        {
            // Keeps only the part after the last backslash, so "sounds\\glass.wav" becomes
            // "glass.wav"; with no backslash LastIndexOf gives -1 and the whole string is kept.
            value = value.Substring(value.LastIndexOf("\\") + 1);
            m_BreakSoundFile = value;

            // The sound is only fetched from the cache when running as the game, so BreakSound
            // stays null elsewhere and Break plays nothing.
            if (MHelpers.IsGameApp())
            {
                BreakSound = AddBreakableSound(m_BreakSoundFile);
            }
        }
    }
    protected string m_BreakSoundFile = "";
    protected MSound BreakSound;


    protected int m_MyHealth = 15;
    public int MyHealth
    {
        get
        {
            return m_MyHealth;
        }
        // Setting this also resets current and maximum health, so assigning it (including from
        // Clone) fully heals the object.
        set
        {
            m_MyHealth = value;
            Health = value;
            MaxHealth = value;
        }
    }



    protected bool m_IsBreakable = true;

    public bool IsBreakable
    {
        get
        {
            return m_IsBreakable;
        }
        set
        {
            m_IsBreakable = value;
        }
    }

    protected float m_BreakThreshold = 300;

    /// <summary>
    /// Contact impact needed to break: RigidBodyContact breaks above 0.7 times this value, and
    /// lethal damage passes twice this value to Break.
    /// </summary>
    public float BreakThreshold
    {
        get
        {
            return m_BreakThreshold;
        }
        set
        {
            m_BreakThreshold = value;
        }
    }


    public bool IsStaticObject
    {
        get
        {
            return this.StaticObject;
        }
        set
        {
            this.StaticObject = value;
        }
    }

    public override string ToString()
    {
        return "Breakable Object: " + this.ModelXMLFileName;
    }

    /// <summary>
    /// Copies the breakable settings through their property setters, so the clone also looks up its
    /// break sound and gets full health; piece offsets are copied into the clone's existing vectors
    /// with Set.
    /// </summary>
    public override void Clone(MActor dest)
    {
        base.Clone(dest);

        BreakableObject clone = (BreakableObject)dest;

        clone.BreakThreshold = BreakThreshold;
        clone.BreakSoundFile = BreakSoundFile;
        clone.MyHealth = MyHealth;
        clone.IsBreakable = IsBreakable;

        for (int i = 0; i < this.m_PieceFileNames.Length; i++)
        {
            clone.m_PieceFileNames[i] = this.m_PieceFileNames[i];
            clone.m_PieceOffsets[i].Set(this.m_PieceOffsets[i]);
        }

        for (int i = 0; i < this.m_EffectFileNames.Length; i++)
        {
            clone.m_EffectFileNames[i] = this.m_EffectFileNames[i];
        }
    }


    /// <summary>
    /// Placement recorded on the first tick and restored by DoSpawn.
    /// </summary>
    public MVector m_SavedLocation = new MVector();
    public MMatrix m_SavedRotation = new MMatrix();

    /// <summary>
    /// Refreshed by spawn, first tick, break and dispose; not read in this class.
    /// </summary>
    public float LastSpawnTime = 0;

    public BreakableObject(MWorld world)
        : base(world)
    {
        // Fills every slot with "" and a fresh vector so later Length checks and Set calls never
        // see null.
        for (int i = 0; i < Pieces.Length; i++)
        {
            m_PieceFileNames[i] = "";
            m_PieceOffsets[i] = new MVector();
        }

        for (int i = 0; i < ParticleSystems.Length; i++)
        {
            m_EffectFileNames[i] = "";
        }

        // Starting health of 1 until MyHealth is assigned.
        this.Health = 1;
        this.m_NetworkSynchOrder = 0;
    }

    MVector BreakageLinearVelocity = new MVector();
    MVector BreakageAngularVelocity = new MVector();
    /// <summary>
    /// Network IDs of the twelve piece clones: the server fills them while cloning and sends them,
    /// and the client assigns them to its own clones.
    /// </summary>
    ushort[] PieceObjectIDs = new ushort[12];

    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            // Reads the fields in the same order DoBreaking writes them: linear velocity, angular
            // velocity, then all twelve IDs including unused slots. The large nonzero force makes
            // Break play the sound, but its other guards still apply on the client.
            case MSGID_BREAKABLEOBJECT_BREAK:
                BreakageLinearVelocity = ReadVector(packetBuffer);
                BreakageAngularVelocity = ReadVector(packetBuffer);

                for (int i = 0; i < PieceObjectIDs.Length; i++)
                {
                    PieceObjectIDs[i] = ReadNetworkActorID(packetBuffer);
                }
                Break(100000);
                break;

            case MSGID_BREAKABLEOBJECT_RESPAWN:
                DoSpawn();
                break;

            case MSGID_BREAKABLEOBJECT_DISPOSE:
                DoDispose();
                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// On the server, records the time and tells clients to respawn too. Restores health, makes the
    /// object visible and solid, cancels any pending break, moves it back to the saved placement
    /// and starts a fade from fully transparent.
    /// </summary>
    public void DoSpawn()
    {
        if (MyWorld.IsServer)
        {
            LastSpawnTime = MHelpers.Seconds;
            WriteMessageType(MSGID_BREAKABLEOBJECT_RESPAWN);
        }

        Health = (MyHealth);
        this.IsHidden = false;
        this.IsDormant = false;
        this.GhostObject = false;
        spawnPieces = false;

        this.Location = m_SavedLocation;
        this.Rotation = m_SavedRotation;
        m_ShowWithOpacity = true;
        this.Opacity = 0;
    }

    /// <summary>
    /// Runs only while spawnPieces is set and the world is loaded and not unloading; whatever
    /// happens, spawnPieces is cleared at the end so pieces are spawned at most once per break.
    /// </summary>
    public void DoBreaking()
    {
        //in the case where the vehicle manager is killing a destructible actor but the vehicle has not yet been added to the scene
        if (GameCore.Game.LoadedWorld != null && MyWorld != null && !MyWorld.IsUnloading && spawnPieces)
        {
            m_ShowWithOpacity = true;
            this.IsHidden = true;
            this.IsDormant = true;
            this.GhostObject = true;
            this.Opacity = 0;

            // Only the server reads the body's velocities; clients use the velocities received in
            // the break message.
            if (MyWorld.IsServer)
            {
                BreakageLinearVelocity = rigidBody.rigidBody.LinearVelocity;
                BreakageAngularVelocity = rigidBody.rigidBody.AngularVelocity;
            }

            MMatrix rotation = new MMatrix(Rotation);

            for (int i = 0; i < Pieces.Length; i++)
            {
                if (Pieces[i] != null)
                {
                    // Plain rigid-body pieces are skipped on dedicated servers and once the FX
                    // actor limit is reached; networked pieces are always cloned so server and
                    // client IDs stay in step.
                    if (!(Pieces[i] is RigidBodyObject) || (!MHelpers.IsDedicated() && !GameCore.ReachedFXActorLimit()))
                    {
                        MActor clone = Pieces[i].Clone(MyWorld);
                        if (clone != null)
                        {
                            if (clone is RigidBodyObject)
                            {
                                RigidBodyObject obj = (RigidBodyObject)clone;
                                // The offset is rotated by the object's rotation and added to its
                                // location, so an offset of (1,0,0) on an unrotated object at
                                // (5,0,0) places the piece at (6,0,0).
                                MVector rotated = this.Location + Rotation * m_PieceOffsets[i];
                                //in the first else condition, this will be the new location since this has not effected the world yet
                                rotation.m3 = this.Location + Rotation * m_PieceOffsets[i];

                                // Each local piece gets the broken-pieces shape group, physics,
                                // the parent's placement and the break velocities, so it flies off
                                // the way the object was moving.
                                obj.ShapeGroup = ShapeGroups.BROKEN_PIECES;
                                obj.ActivatePhysics();
                                obj.Location = rotated;
                                obj.Rotation = Rotation;

                                obj.rigidBody.Location = rotated;
                                obj.rigidBody.Rotation = Rotation;

                                obj.rigidBody.rigidBody.LinearVelocity = BreakageLinearVelocity;
                                obj.rigidBody.rigidBody.AngularVelocity = BreakageAngularVelocity;

                                obj.ShadowType = Shadows.NO_SHADOW;
                                obj.Inside = base.Inside;
                                obj.Outside = base.Outside;
                            }
                            else if (clone is NetRigidBodyInstance)
                            {
                                NetRigidBodyInstance obj = (NetRigidBodyInstance)clone;
                                MVector rotated = this.Location + Rotation * m_PieceOffsets[i];
                                //in the first else condition, this will be the new location since this has not effected the world yet
                                rotation.m3 = this.Location + Rotation * m_PieceOffsets[i];

                                // Physics and velocities are set only on the server; clients just
                                // place the clone and rely on network updates for motion.
                                if (MyWorld.IsServer)
                                {
                                    obj.ActivatePhysics();
                                }
                                obj.Location = rotated;
                                obj.Rotation = Rotation;

                                if (MyWorld.IsServer)
                                {
                                    obj.rigidBody.Location = rotated;
                                    obj.rigidBody.Rotation = Rotation;

                                    obj.rigidBody.rigidBody.LinearVelocity = BreakageLinearVelocity;
                                    obj.rigidBody.rigidBody.AngularVelocity = BreakageAngularVelocity;
                                }

                                obj.ShadowType = Shadows.NO_SHADOW;
                                obj.SpawnByName = false;
                                obj.ImpactSoundSet = this.ImpactSoundSet;
                                // The piece's identity and motion come from the break message, so
                                // the server holds back its usual first spawn packets.
                                obj.ServerSupressFirstSpawnPackets = true;
                                obj.Inside = base.Inside;
                                obj.Outside = base.Outside;

                                // The server records each networked piece's ID for the message;
                                // the client gives its clone the ID received, so both sides refer
                                // to the same object.
                                if (MyWorld.IsServer)
                                {
                                    PieceObjectIDs[i] = obj.objectID;
                                }
                                else
                                {
                                    obj.objectID = PieceObjectIDs[i];
                                }
                            }
                        }
                    }
                }
            }

            // Each effect template is cloned at the object's location and rotation.
            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                if (ParticleSystems[i] != null)
                {
                    MActor effect = ParticleSystems[i].Clone(MyWorld);
                    if (effect != null)
                    {
                        effect.Location = this.Location;
                        effect.Rotation = Rotation;
                    }
                }
            }

            // The broken object's own state goes to clients after the clones exist, so the
            // recorded IDs are complete when written.
            if (MyWorld.IsServer)
            {
                WriteMessageType(MSGID_BREAKABLEOBJECT_BREAK);
                WriteVector(BreakageLinearVelocity);
                WriteVector(BreakageAngularVelocity);
                for (int i = 0; i < PieceObjectIDs.Length; i++)
                {
                    WriteNetworkActorID(PieceObjectIDs[i]);
                }
            }


            // Parks the object far below the world and frees its body; Tick treats y below -9999
            // as hidden and dormant.
            this.Location = new MVector(0, -10000, 0);

            if (rigidBody != null)
            {
                rigidBody.Dispose();
                rigidBody = null;
            }

            LastSpawnTime = MHelpers.Seconds;
        }

        spawnPieces = false;
    }

    int NumTicks = 0;
    public override void Tick()
    {
        // A break requested during a physics update is completed here on the next tick.
        if (spawnPieces)
        {
            DoBreaking();
        }

        // Hidden or dormant objects skip the base tick, the fade and the tick count.
        if (IsHidden || IsDormant)
        {
            return;
        }

        // Saves the velocity before base.Tick updates it, so RigidBodyContact can measure the
        // change in velocity caused by an impact.
        base.Velocity.Copy(PreviousVelocity);                                               		  

        base.Tick();

        if (m_ShowWithOpacity)
        {
            // Opacity rises by DeltaTime per tick, so the fade from 0 to 1 takes about one second;
            // once it passes 1 it is clamped and the fade stops.
            if (Opacity <= 1)
            {
                Opacity += MHelpers.DeltaTime;
            
                if (Opacity > 1)
                {
                    Opacity = 1;
                    m_ShowWithOpacity = false;
                }
            }
        }
        else if (NumTicks == 0)
        {
            LastSpawnTime = MHelpers.Seconds;

            this.Location.Copy(m_SavedLocation);
            this.Rotation.Copy(m_SavedRotation);
        }

        if (Location.y < -9999)
        {
            if (rigidBody != null)
            {
                rigidBody.Dispose();
                rigidBody = null;
            }
            this.IsHidden = true;
            this.IsDormant = true;
            this.GhostObject = true;
        }

        // Counts ticks since the object became active; damage, contacts and breaking each ignore
        // the first few ticks.
        NumTicks++;
    }

    /// <summary>
    /// Virtual hook for subclasses; empty here and not called in this class.
    /// </summary>
    protected virtual void Broken()
    {
    }

    /// <summary>
    /// Set by Break and cleared by DoSpawn and DoBreaking; while set, Break ignores further
    /// requests.
    /// </summary>
    protected bool spawnPieces = false;

    public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
    {
        // Runs only on the server, only after 25 ticks and only while health is nonzero; objects
        // made non-breakable have health 0 and ignore all damage.
        if (MyWorld == null || !MyWorld.IsServer || NumTicks < 25 || Health == 0) return;

        if (damageType == DamageType.EXPLOSIVE)
        {
            // Next(6) yields 0 to 5, so explosive damage applies only on 0 and only when it is at
            // least 50: a 60-point blast counts about one time in six, a 40-point blast never; the
            // impulse is still tripled either way.
            if (MHelpers.random.Next(6) != 0 || DamageAmount < 50)
            {
                DamageAmount = 0;
            }
            momentumImpact *= 3;
        }

        if (damageType == DamageType.BULLET)
        {
            momentumImpact *= 3;
        }

        // Health can drop below zero here; the break check below uses less than or equal to zero.
        SetHealth(Health - DamageAmount);

        switch (damageType)
        {
            case DamageType.HIT_BY_VEHICLE:
                break;

            case DamageType.PAINFULL_FALL:
                break;

            default:
                if (momentumImpact != null && impactPoint != null && rigidBody != null && rigidBody.rigidBody != null && rigidBody.rigidBody.IsValid())
                {
                    // Physics updates are ended first so the impulse can be added; kinematic
                    // bodies get no impulse.
                    MNxPhysics.EndNxUpdate();
                    if (!rigidBody.rigidBody.ReadBodyFlag(MNxBodyFlag.KINEMATIC))
                    {
                        rigidBody.rigidBody.AddForceAtPos(momentumImpact, impactPoint, MNxForceMode.IMPULSE);
                    }

                    // Breaking only happens on the branch that applied force.
                    if(Health <= 0)
                    {
                        // Lethal damage passes twice the threshold, so it always counts as a
                        // nonzero force and plays the break sound.
                        Break(BreakThreshold * 2);
                    }
                }
                break;
        }

        // A painful fall removes the object outright instead of breaking it.
        if (damageType == DamageType.PAINFULL_FALL)
            DoDispose();
    }

    /// <summary>
    /// The server notifies clients first, then both sides hide the object, start a fade-in state
    /// for a later respawn, park it below the world and free its body. Only the server adds it to
    /// the breakables queue.
    /// </summary>
    public void DoDispose()
    {
        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_BREAKABLEOBJECT_DISPOSE);
        }

        LastSpawnTime = MHelpers.Seconds;
        m_ShowWithOpacity = true;
        this.IsDormant = true;
        this.IsHidden = true;
        this.GhostObject = true;
        this.Opacity = 0;

        if (MyWorld != null && MyWorld.IsServer)
        {
            GameCore.m_BreakablesQueue.Add(this);
        }

        this.Location = new MVector(0, -10000, 0);

        if (rigidBody != null)
        {
            rigidBody.Dispose();
            rigidBody = null;
        }
    }

    protected virtual void Break(float normalForceMagnitude)
    {
        // Breaking needs the object to be breakable, breakage enabled in preferences, the game
        // application, at least five seconds since the world loaded and at least 30 ticks of life.
        if (!m_IsBreakable || !GamePrefs.Instance.EnableBreakage) return;

        if (!MHelpers.IsGameApp()) return;

        //this prevents breaking across levels too
        if (MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 5) return;

        //rigid body scene doesn't like objects being added, so we can wait until afterwards
        //this next fix prevents it from breaking across levels during rigid body simulation
        if (NumTicks < 30) return;

        if (!spawnPieces)
        {
            // The sound plays at volume 1 for any nonzero force; a zero force breaks silently.
            if (normalForceMagnitude != 0)
            {
                float Volume = 1;
                if (Volume > 1) Volume = 1;
                if (BreakSound != null)
                {
                    BreakSound.Play(Location, base.Velocity, 850, MSoundFlags.FLAGS_NONE, Volume);
                }
            }

            // The server queues the object in GameCore's breakables queue.
            if (MyWorld != null && MyWorld.IsServer)
            {
                GameCore.m_BreakablesQueue.Add(this);
            }

            spawnPieces = true;

            // Pieces are cloned now unless a physics scene update is in progress, in which case
            // Tick calls DoBreaking next frame.
            if (!MNxPhysics.IsUpdatingNxScene && !MNxPhysics.IsUpdatingFxScene)
            {
                DoBreaking();
            }
        }
    }

    public override void RigidBodyContact(MCollisionInfo info)
    {
        base.RigidBodyContact(info);

        //do nothing if you are not the server
        if (!MyWorld.IsServer) return;

        // Contacts in the first ten ticks are ignored; players never break the object by touching
        // it.
        if (NumTicks < 10) return;

        MActor touched = null;

        if (info.touched != null)
        {
            touched = info.touched;
        }

        if (touched is PlayerBase) return;

        float VehicleImpactMultipler = 1;
        if (touched is Destroyable)
        {
            VehicleImpactMultipler = ((Destroyable)touched).RigidBodyImpactMultiplier;
        }

        // Mass of the other body, defaulting to 1 with no physics actor and capped at 40 so very
        // heavy bodies cannot scale the impact further.
        float BodyMass = 1;
        if (touched != null && touched.GetNxActor() != null)
        {
            BodyMass = touched.GetNxActor().Mass; 
        }
        if (BodyMass > 40) BodyMass = 40;

        //if the bodymass is large, such as a vehicle, break easier
        float Magnitude = BodyMass * VehicleImpactMultipler * 3f * (base.Velocity - PreviousVelocity).Length();

        // Example: a 40-mass body with multiplier 1 and a velocity change of 3 gives 40 * 1 * 3 *
        // 3 = 360, above 0.7 * 300 = 210 with the default threshold, so the object breaks as
        // vehicle damage.
        if (Magnitude > BreakThreshold * 0.7f)
        {
            m_DamageType = DamageType.HIT_BY_VEHICLE;
            Break(Magnitude);
        }
    }

    /// <summary>
    /// In the game, resolves every non-empty piece and effect file name through the shared actor
    /// cache; effects use the same cache as pieces.
    /// </summary>
    public override void DeserializationComplete()
    {
        if (MHelpers.IsGameApp() && this.IsBreakable)
        {
            for (int i = 0; i < m_PieceFileNames.Length; i++)
            {
                if (m_PieceFileNames[i].Length > 0)
                {
                    Pieces[i] = AddBreakablePiece(m_PieceFileNames[i]);
                }
            }

            for (int i = 0; i < m_EffectFileNames.Length; i++)
            {
                if (m_EffectFileNames[i].Length > 0)
                {
                    ParticleSystems[i] = AddBreakablePiece(m_EffectFileNames[i]);
                }
            }
        }

        // Zero health makes Server_TakeDamage ignore every hit on a non-breakable object.
        if (!IsBreakable)
        {
            MaxHealth = 0;
            Health = 0;
        }

        base.DeserializationComplete();
    }

    /// <summary>
    /// Editor properties exposing each of the twelve piece file slots one by one.
    /// </summary>
    public string PieceFileName0 { get { return this.m_PieceFileNames[0]; } set { this.m_PieceFileNames[0] = value; } }
    public string PieceFileName1 { get { return this.m_PieceFileNames[1]; } set { this.m_PieceFileNames[1] = value; } }
    public string PieceFileName2 { get { return this.m_PieceFileNames[2]; } set { this.m_PieceFileNames[2] = value; } }
    public string PieceFileName3 { get { return this.m_PieceFileNames[3]; } set { this.m_PieceFileNames[3] = value; } }
    public string PieceFileName4 { get { return this.m_PieceFileNames[4]; } set { this.m_PieceFileNames[4] = value; } }
    public string PieceFileName5 { get { return this.m_PieceFileNames[5]; } set { this.m_PieceFileNames[5] = value; } }
    public string PieceFileName6 { get { return this.m_PieceFileNames[6]; } set { this.m_PieceFileNames[6] = value; } }
    public string PieceFileName7 { get { return this.m_PieceFileNames[7]; } set { this.m_PieceFileNames[7] = value; } }
    public string PieceFileName8 { get { return this.m_PieceFileNames[8]; } set { this.m_PieceFileNames[8] = value; } }
    public string PieceFileName9 { get { return this.m_PieceFileNames[9]; } set { this.m_PieceFileNames[9] = value; } }
    public string PieceFileName10 { get { return this.m_PieceFileNames[10]; } set { this.m_PieceFileNames[10] = value; } }
    public string PieceFileName11 { get { return this.m_PieceFileNames[11]; } set { this.m_PieceFileNames[11] = value; } }

    /// <summary>
    /// Offsets are edited as text: the getter formats the vector with ToString and the setter
    /// replaces the slot with a vector parsed by MVector.FromString.
    /// </summary>
    public string PieceOffset0 { get { return this.m_PieceOffsets[0].ToString(); } set { this.m_PieceOffsets[0] = MVector.FromString(value); } }
    public string PieceOffset1 { get { return this.m_PieceOffsets[1].ToString(); } set { this.m_PieceOffsets[1] = MVector.FromString(value); } }
    public string PieceOffset2 { get { return this.m_PieceOffsets[2].ToString(); } set { this.m_PieceOffsets[2] = MVector.FromString(value); } }
    public string PieceOffset3 { get { return this.m_PieceOffsets[3].ToString(); } set { this.m_PieceOffsets[3] = MVector.FromString(value); } }
    public string PieceOffset4 { get { return this.m_PieceOffsets[4].ToString(); } set { this.m_PieceOffsets[4] = MVector.FromString(value); } }
    public string PieceOffset5 { get { return this.m_PieceOffsets[5].ToString(); } set { this.m_PieceOffsets[5] = MVector.FromString(value); } }
    public string PieceOffset6 { get { return this.m_PieceOffsets[6].ToString(); } set { this.m_PieceOffsets[6] = MVector.FromString(value); } }
    public string PieceOffset7 { get { return this.m_PieceOffsets[7].ToString(); } set { this.m_PieceOffsets[7] = MVector.FromString(value); } }
    public string PieceOffset8 { get { return this.m_PieceOffsets[8].ToString(); } set { this.m_PieceOffsets[8] = MVector.FromString(value); } }
    public string PieceOffset9 { get { return this.m_PieceOffsets[9].ToString(); } set { this.m_PieceOffsets[9] = MVector.FromString(value); } }
    public string PieceOffset10 { get { return this.m_PieceOffsets[10].ToString(); } set { this.m_PieceOffsets[10] = MVector.FromString(value); } }
    public string PieceOffset11 { get { return this.m_PieceOffsets[11].ToString(); } set { this.m_PieceOffsets[11] = MVector.FromString(value); } }

    /// <summary>
    /// File slots for the two effects cloned at the object's location when it breaks.
    /// </summary>
    public string PieceEffectFileName0 { get { return this.m_EffectFileNames[0]; } set { this.m_EffectFileNames[0] = value; } }
    public string PieceEffectFileName1 { get { return this.m_EffectFileNames[1]; } set { this.m_EffectFileNames[1] = value; } }

    /// <summary>
    /// Velocity saved at the start of each active tick, before the base tick runs.
    /// </summary>
    MVector PreviousVelocity = new MVector();
}

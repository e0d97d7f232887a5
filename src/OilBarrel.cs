/*
 * A breakable barrel actor. The server runs it as a dynamic physics box and sends its location and
 * rotation to clients, where a kinematic box follows those updates and blends between rotations.
 * Damage is handled only on the server: the first bullet starts an oil leak, later bullet or
 * explosive damage explodes or shatters it, and a vehicle hit shatters it. Leak, explode and
 * shatter are sent as messages so clients run the same methods locally. The state moves once from
 * Dormant to Exploding or Shattered, spawning OilBarrelDebris and fluid effects. The physics box
 * is created on the first Tick.
 */
using System;
using ScriptingSystem;
using Scripting;
using System.ComponentModel;

[Browsable(true)]
public class OilBarrel : Destroyable
{
    /// <summary>
    /// Used as the precache key for the barrel's model.
    /// </summary>
    public static string ClassName = "OilBarrel";
    private static bool HasCached = false;
    /// <summary>
    /// Precached once when the type initialises; each barrel gets its own instance through
    /// CreateNewInstance in the constructor.
    /// </summary>
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "OilBarrel.reb", false);
    /// <summary>
    /// Created once for all barrels; Precache later overwrites its properties with the values
    /// passed to SetMaterialProperties.
    /// </summary>
    private static ushort MaterialIndex = MNxPhysics.CreateMaterial(0.99f, 0.6f);

    /// <summary>
    /// These IDs must match the cases in both client handlers and the values written by the
    /// server-side methods below.
    /// </summary>
    protected const byte MSGID_OILBARREL_ROTATION_MATRIX = 40;
    protected const byte MSGID_OILBARREL_SHATTER = 43;
    protected const byte MSGID_OILBARREL_EXPLODE = 44;
    protected const byte MSGID_OILBARREL_OILLEAK = 45;

    /// <summary>
    /// Physics body created by ActivatePhysics. It is null before the first Tick and again after
    /// Explode, Shatter or DisposeResources dispose it, so every use outside Tick checks for null
    /// first.
    /// </summary>
    protected NxBox nxCylinder;

    /// <summary>
    /// Explode and Shatter both return early unless the state is still Dormant, so only one of them
    /// ever takes effect.
    /// </summary>
    private enum BarrelState
    {
        Dormant,
        Exploding,
        Shattered
    };

    /// <summary>
    /// HasCached is set from the result of MPrecacher.Precache, so a call that returns false lets a
    /// later call try again, including the material update.
    /// </summary>
    public static void Precache()
    {
        if (OilBarrel.HasCached == false)
        {
            OilBarrel.HasCached = MPrecacher.Precache(OilBarrel.ClassName, OilBarrel.HasCached);
            MNxPhysics.SetMaterialProperties(OilBarrel.MaterialIndex, 2.0f, 0.6f);
        }
    }
    private float m_ExplodingTime = 0.0f;
    /// <summary>
    /// Leak emitter created by OilLeak on non-dedicated machines. It holds a back-reference in
    /// oilBarrel, which Explode and DisposeResources clear before giving it 30 more seconds of
    /// LifeTime.
    /// </summary>
    private OilSource m_FluidEmitter;
    /// <summary>
    /// Makes sure the leak emitter is released at most once, whether the leak time runs out in Tick
    /// or Explode stops it.
    /// </summary>
    private bool FluidStopped = false;
    private FluidSource m_FluidEmitter2;
    private bool ShowFluid = true;
    private float Height;
    private OilBarrel.BarrelState m_State = OilBarrel.BarrelState.Dormant;
    /// <summary>
    /// Counts consecutive server ticks with a sleeping rigid body. Tick stops copying the transform
    /// once it reaches 2, and Server_MakeTickMessages stops sending once it is above 2.
    /// </summary>
    private int SleepingFrames;
    /// <summary>
    /// Rotation blend state written by ReadRotationMatrix and advanced by the client branch of
    /// Tick.
    /// </summary>
    private bool m_InterpRotation;
    private float m_InterpRotationTotalTime;
    private float m_InterpRotationCurrentTime;
    private MMatrix m_InterpRotationTotalStep;
    /// <summary>
    /// Only the first bullet hit causes a leak instead of an explosion.
    /// </summary>
    protected bool firstHit = true;
    /// <summary>
    /// Impulses are applied 0.5 units above Location, so a push also tips the barrel.
    /// </summary>
    protected static MVector impulseOffset = new MVector(0, 0.5f, 0);
    /// <summary>
    /// objectID of the network actor that last triggered a leak or detonation; -1 if none. Explode
    /// casts it to ushort, where -1 becomes 65535.
    /// </summary>
    private int whoDetonatedMe = -1;

    /// <summary>
    /// Precache must run before StaticModel is instanced. The barrel gets 20 health and mass 35,
    /// which ActivatePhysics passes to the physics body.
    /// </summary>
    public OilBarrel(MWorld world )
        : base(world)
    {
        Precache();
        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);
        MyModel.UpdateMatricesOnlyInView = true;
        MyModel.UpdateBBoxMeshOnly = true;
        MyModel.OnlyRootFrameCulling = true;
        Height = 1.206f;

        AllowLightIncludeExclude = false;
        PhysicsFlags = PHYSICS_FLAGS.NO_SLEEP | PHYSICS_FLAGS.BOUNCE_WITH_CHARACTERS | PHYSICS_FLAGS.APPLY_GRAVITY;

        CollisionFlags = COLLISION_FLAGS.BULLET_HIT | COLLISION_FLAGS.STATIC_GEOMETRY_HIT;
        UpdateIndoorOutdoorState = true;
        Health = 20;
        MaxHealth = 20;
        ShadowType = Shadows.terrain;

        SetNetworkTickRate(2.6f); // moved around need to synchronize more often
        mass = 35.0f;
    }

    /// <summary>
    /// Scales the impulse by 2.5. It is ignored when there is no physics body.
    /// </summary>
    public override void AddImpulse(MVector impulse)
    {
        if (this.nxCylinder != null)
        {
            this.nxCylinder.AddImpulseContactPoint(impulse * 2.5f, Location + impulseOffset);
        }
    }

    public override MNxActor GetNxActor()
    {
        if (this.nxCylinder != null)
        {
            return this.nxCylinder.rigidBody;
        }

        return null;
    }

    /// <summary>
    /// The model transform is reset to identity first, so the world bounding box gives the model's
    /// untransformed extents; the box is sized at 95% of that Max. The server body is dynamic,
    /// while the client body is kinematic and is driven from the actor in Tick.
    /// </summary>
    private void ActivatePhysics()
    {
        if (this.nxCylinder == null)
        {
            this.nxCylinder = new NxBox();

            MyModel.SetTransform(MHelpers.IdentityMatrix);

            if (MyWorld.IsServer == true)
            {
                this.nxCylinder.Create(this, MyModel.GetWorldBBox().Max * 0.95f, this.mass, MaterialIndex);
                this.nxCylinder.rigidBody.AngularDamping = 0.5f;
                this.nxCylinder.rigidBody.Group = 3;
            }
            else
            {
                this.nxCylinder.CreateFx(this, MyModel.GetWorldBBox().Max * 0.95f, this.mass, MaterialIndex);
                this.nxCylinder.rigidBody.RaiseBodyFlag(MNxBodyFlag.Kinematic);
            }

            this.nxCylinder.rigidBody.SleepLinearVelocity = GameCore.NetRigidBodySleepLinearVelocity;
            this.nxCylinder.rigidBody.SleepAngularVelocity = GameCore.NetRigidBodySleepAngularVelocity;
        }
    }

    /// <summary>
    /// Once shattered, only base.Tick runs. Otherwise the leak timer counts down and releases the
    /// first emitter when it falls below zero. On the server, a selected barrel is pinned to the
    /// actor with no motion; otherwise the body's transform is copied to the actor until it has
    /// slept for 2 ticks (sleep counts 0 and 1 still copy). On the client, the rotation blend
    /// advances and the actor's transform is pushed into the kinematic body.
    /// </summary>
    public override void Tick()
    {
        if (m_State == BarrelState.Shattered)
        {
            base.Tick();
            return;
        }

        if (nxCylinder == null)
            ActivatePhysics();

        if (LeakingOil)
        {
            LeakingTime -= MHelpers.DeltaTime;
            if (!FluidStopped && LeakingTime < 0
                && m_FluidEmitter != null &&
                m_FluidEmitter.m_Fluid != null)
            {
                m_FluidEmitter.m_Fluid.ReleaseEmitter(m_FluidEmitter.Emitters[0]);
                FluidStopped = true;
            }
        }

        if (MyWorld.IsServer == true)
        {
            if (IsSelected == true)
            {
                nxCylinder.Location = this.Location;
                nxCylinder.Rotation = this.Rotation;
                nxCylinder.Velocity = MHelpers.NullVector;
                nxCylinder.AngularMomentum = MHelpers.NullVector;
            }
            else
            {
                if (nxCylinder.rigidBody.Sleeping)
                    SleepingFrames++;
                else
                    SleepingFrames = 0;

                if (SleepingFrames < 2)
                {
                    nxCylinder.rigidBody.CopyTransformationToActor(this);
                }
            }
        }
        else
        {
            this.Velocity.Set(0, 0, 0);

            if (m_InterpRotation)
            {
                float dt = MHelpers.DeltaTime;
                m_InterpRotationCurrentTime += dt;

                if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
                {
                    m_InterpRotation = false;
                    // Clips the final step so the fractions add up to exactly 1. Example: total
                    // 0.2, current goes from 0.15 to 0.25 with dt 0.1, so dt becomes 0.1 - 0.05 =
                    // 0.05 and the last fraction is 0.25.
                    dt -= m_InterpRotationCurrentTime - m_InterpRotationTotalTime;
                }

                // The blend adds a fraction of the matrix difference linearly, which is not a pure
                // rotation, so Orthonormalize restores a valid rotation matrix.
                Rotation = Rotation + m_InterpRotationTotalStep * (dt / m_InterpRotationTotalTime);
                Rotation.Orthonormalize();
            }

            nxCylinder.rigidBody.CopyTransformationFromActor(this);
        }

        base.Tick();
    }

    private void UpdateFluidEmitter()
    {
        if (this.m_FluidEmitter == null)
        {
            return;
        }


        if (this.m_FluidEmitter.m_Fluid != null)
        {
            float sin = (float)Math.Sin(this.m_ExplodingTime * 3.0f);
        }
    }

    /// <summary>
    /// Tick updates blend location and rotation over 0.2 seconds, scaled by GetInterpolationFactor.
    /// Message 1 is handled here as the body location.
    /// </summary>
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            default: base.Client_HandleTickMessage(message, packetBuffer); break;

            case 1 /*MSGID_BODY_LOCATION*/: Client_ReadLocation(packetBuffer, true, 0.2f); break;
            case MSGID_OILBARREL_ROTATION_MATRIX: ReadRotationMatrix(packetBuffer, true, 0.2f); break;
            case MSGID_OILBARREL_EXPLODE: Explode(); break;
            case MSGID_OILBARREL_OILLEAK: MVector pos = ReadVector(packetBuffer); OilLeak(pos); break;
            case MSGID_OILBARREL_SHATTER: Shatter(); break;
        }
    }

    /// <summary>
    /// Spawn updates snap to the new rotation because interpolate is false.
    /// </summary>
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            default: base.Client_HandleSpawnMessage(message, packetBuffer); break;

            case MSGID_OILBARREL_ROTATION_MATRIX: ReadRotationMatrix(packetBuffer, false, 0); break;
            case MSGID_OILBARREL_EXPLODE: Explode(); break;
            case MSGID_OILBARREL_OILLEAK: MVector pos = ReadVector(packetBuffer); OilLeak(pos); break;
            case MSGID_OILBARREL_SHATTER: Shatter(); break;
        }
    }

    /// <summary>
    /// Only two rows are sent; the third is rebuilt as the negated normalised cross product of the
    /// first two. If interpolation is off, or the scaled time is not positive, the rotation is set
    /// at once. Otherwise Tick adds TotalStep (target minus current) over TotalTime.
    /// </summary>
    private void ReadRotationMatrix(MReadPacketBuffer packetBuffer, bool interpolate, float interpolationTime)
    {
        interpolationTime *= GetInterpolationFactor();

        MMatrix mat = new MMatrix();
        mat.m0 = ReadVector(packetBuffer);
        mat.m1 = ReadVector(packetBuffer);
        mat.m2 = -mat.m0.crossNormalized(mat.m1);

        if (interpolate == false || interpolationTime <= 0)
        {
            m_InterpRotation = false;
            Rotation = mat;
        }
        else
        {
            m_InterpRotation = true;
            m_InterpRotationCurrentTime = 0.0f;
            m_InterpRotationTotalTime = interpolationTime;
            m_InterpRotationTotalStep = mat - Rotation;
        }
    }

    /// <summary>
    /// Sends nothing while the body has slept for more than 2 ticks. The last-sent values change
    /// only when a threshold is crossed (0.005 in rotation direction, 0.05 in location), so small
    /// drifts add up until they trigger a send. Both messages use unreliable packets.
    /// </summary>
    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        if (SleepingFrames > 2)
            return;

        bool UpdateRotation = false;
        bool UpdateLocation = false;

        MVector roation = this.Rotation.GetDir();
        if (roation != packet.m_LastSentRotation && (roation - packet.m_LastSentRotation).Length() > 0.005f)
        {
            packet.m_LastSentRotation = roation;
            UpdateRotation = true;
        }

        if (Location != packet.m_LastSentLocation && (Location - packet.m_LastSentLocation).Length() > 0.05f)
        {
            packet.m_LastSentLocation = Location;
            UpdateLocation = true;
        }

        if (UpdateRotation == true)
            WriteRotationMatrix(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));

        if (UpdateLocation == true)
            WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
    }

    /// <summary>
    /// Writes the message ID and the first two rows in the order ReadRotationMatrix reads them.
    /// </summary>
    protected void WriteRotationMatrix(MMessagePacket packet)
    {
        WriteMessageType(packet, MSGID_OILBARREL_ROTATION_MATRIX);
        WriteVector(packet, Rotation.m0);
        WriteVector(packet, Rotation.m1);
    }

    /// <summary>
    /// Location is written first, then rotation. Clients read the rotation through
    /// Client_HandleSpawnMessage without interpolation.
    /// </summary>
    public override void Server_MakeSpawnMessages()
    {
        WriteMessageType(MSGID_ACTOR_LOCATION, PACKET_SPAWN);
        WriteVector(Location, PACKET_SPAWN);

        WriteMessageType(MSGID_OILBARREL_ROTATION_MATRIX, PACKET_SPAWN);
        WriteVector(Rotation.m0, PACKET_SPAWN);
        WriteVector(Rotation.m1, PACKET_SPAWN);
    }

    /// <summary>
    /// Gives a joining client the same location and rotation data, written into its spawn packet.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets packets = client.GetOrCreateNetworkActorPackets(this);
        WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_ACTOR_LOCATION);
        WriteVector(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Location);
        WriteRotationMatrix(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN));

        return packets;
    }

    /// <summary>
    /// These setters dereference nxCylinder without a check, so they need a live physics body.
    /// </summary>
    public virtual void SetLocation(MVector location)
    {
        location.Copy(Location);
        nxCylinder.Location = new MVector(location);
    }

    public virtual void SetRotation(MMatrix rotation)
    {
        rotation.Copy(Rotation);
        nxCylinder.Rotation = new MMatrix(rotation);
    }

    public virtual void SetVelocity(MVector velocity)
    {
        velocity.Copy(Velocity);
        nxCylinder.Velocity = new MVector(velocity);
    }


    /// <summary>
    /// Detaches the leak emitter so it outlives the barrel by 30 seconds, then frees the physics
    /// body.
    /// </summary>
    protected override void DisposeResources()
    {
        if (this.m_FluidEmitter != null)
        {
            this.m_FluidEmitter.LifeTime = 30.0f;
            this.m_FluidEmitter.oilBarrel = null;
            this.m_FluidEmitter = null;
        }

        if (nxCylinder != null)
        {
            nxCylinder.Dispose();
            nxCylinder = null;
        }

        base.DisposeResources();
    }

    public override void Server_TakeDamage(DamageType damageType,
                                    int DamageAmount, // amount of damage actor just inflicted
                                    MActor Attacker, // instigator of the hit
                                    MVector impactPoint, // point of impact (world units)
                                    MVector momentumImpact, // impact mass * normal force * (1/sqrt(deltaTime)), for instance
                                    float KillMomentumAmount) // momentum amount required to tear the object apart (if needed)
    {
        // LifeTime 0 means removal has already begun, for example after Explode or Shatter.
        if (!MyWorld.IsServer)
            return;

        if (LifeTime == 0.0f) return;
        // A vehicle hit shatters even a damaged barrel, because this check comes before the
        // Dormant check.
        if (damageType == DamageType.HIT_BY_VEHICLE)
        {
            Shatter();
            return;
        }

        if (m_State != BarrelState.Dormant) return;

        // Health is only lowered while it is still positive.
        if (Health > 0) 
            this.SetHealth(this.Health - DamageAmount);

        if (damageType == DamageType.EXPLOSIVE)
        {
            // A leak with under 2 seconds left makes explosive damage shatter the barrel instead
            // of exploding it.
            if (LeakingOil && LeakingTime < 2.0f)
                Shatter();
            else Explode();
            return;
        }

        if (firstHit && damageType == DamageType.BULLET)
        {
            firstHit = false;

            if (Attacker is MNetworkActor)
            {
                this.whoDetonatedMe = (Attacker as MNetworkActor).objectID;
            }

            if (nxCylinder != null)
            {
                // Pushes the body with three times the hit momentum at the impact point.
                nxCylinder.AddImpulseContactPoint(momentumImpact * 3f, impactPoint);
            }


            // The leak message carries the impact point, so clients call OilLeak at the same
            // position.
            WriteMessageType(MSGID_OILBARREL_OILLEAK);
            WriteVector(impactPoint);
            OilLeak(impactPoint);
            return;
        }

        switch (damageType)
        {
            case DamageType.BULLET:
            case DamageType.EXPLOSIVE:
                if (Attacker is MNetworkActor)
                {
                    this.whoDetonatedMe = (Attacker as MNetworkActor).objectID;
                }

                if (LeakingOil && LeakingTime < 2.0f)
                    Shatter();
                else Explode();
                return;

        }
    }

    /// <summary>
    /// Leak duration is 10 seconds scaled by how far below the top the hit was, measured from the
    /// bottom at Location.y - Height/2. With Height 1.206: a hit at the bottom gives 10, at the
    /// middle 5, and at the top 0, which is raised to the 1-second floor. A second leak resets the
    /// timer but creates no new emitter.
    /// </summary>
    protected void OilLeak(MVector leakPos)
    {
        LeakingTime = (1 - (leakPos.y - (Location.y - Height * 0.5f)) / Height) * 10;
        if (LeakingTime < 1) LeakingTime = 1;
        LeakingOil = true;

        if (MHelpers.IsDedicated() == false && ShowFluid == true && this.m_FluidEmitter == null)
        {

            this.m_FluidEmitter = new OilSource(this.MyWorld,
                this, leakPos);


            this.m_FluidEmitter.FileName = "cellfactor1.fef";
            this.m_FluidEmitter.AllowFluidFrustumCulling = true;
        }
    }

    protected override void Server_Die(MActor Attacker, DamageType damageType)
    {
        Health = 1;
        base.Server_Die(Attacker, damageType);
    }

    /// <summary>
    /// Local offsets for the four debris pieces, indexed the same as OilBarrelDebris models. They
    /// are rotated by the barrel's Rotation and added to Location.
    /// </summary>
    static MVector[] DebrisSpawnLocation = new MVector[4]{
        new MVector( 0, 0.3726787f, 0), 
        new MVector( 0.08277652f, 0.007987252f, 0.0007095482f),
        new MVector( -0.1158849f, 0.004843908f, -0.01380147f),
        new MVector( 0, -0.3694138f, 0)
    };

    /// <summary>
    /// Only Explode uses these velocities; Shatter spawns debris at rest. The debris scales them by
    /// 1.5.
    /// </summary>
    static MVector[] DebrisSpawnVelocity = new MVector[4]{
        new MVector( 5, 4, 0), 
        new MVector(-5, 4, 0),
        new MVector(5, 5, 0),
        new MVector( -5, 4, 1)
    };

    public override string ToString()
    {
        return "";
    }

    /// <summary>
    /// The state is set before any effects, so repeated calls or duplicate messages do nothing. The
    /// server schedules removal, tells clients, and turns off and frees the body. Debris and the
    /// Explosion are created on every machine, and the explosion is attributed through
    /// whoDetonatedMe. A running leak emitter is stopped and detached.
    /// </summary>
    protected void Explode()
    {
        if (m_State == BarrelState.Exploding || m_State == BarrelState.Shattered)
            return;

        m_State = BarrelState.Exploding;

        GhostObject = true;
        if (MyWorld.IsServer)
        {
            LifeTime = 0;

            WriteMessageType(MSGID_OILBARREL_EXPLODE);
            if (nxCylinder != null)
            {
                nxCylinder.rigidBody.SetCollisionsEnabled(false);

                nxCylinder.Dispose();
                nxCylinder = null;
            }
        }

        for (int i = 0; i < 4; i++)
        {
            new OilBarrelDebris(MyWorld, i, Location + Rotation * DebrisSpawnLocation[i], DebrisSpawnVelocity[i],
                Rotation);
                
        }

        new Explosion(this.MyWorld, this.Location,MNetworkActor.FindFromID((ushort)whoDetonatedMe));

       
        if (this.m_FluidEmitter != null && this.m_FluidEmitter.m_Fluid != null)
        {
            this.m_FluidEmitter.LifeTime = 30.0f;
            this.m_FluidEmitter.oilBarrel = null;
            if (this.m_FluidEmitter.m_Fluid.IsLoaded() && !FluidStopped)
            {
                FluidStopped = true;
                this.m_FluidEmitter.Rate = 0.0f;
                this.m_FluidEmitter.FluidVelocityMagnitude = 0.0f;
                this.m_FluidEmitter.m_Fluid.ReleaseEmitter(this.m_FluidEmitter.Emitters[0]);
            }
        }
    }

    /// <summary>
    /// Like Explode, but with no Explosion. It also frees the model, and debris and fluid are
    /// created only on non-dedicated machines. The oil burst is created only when fluids are
    /// enabled and a 10-unit box around the barrel is in the camera frustum. LifeTime is set to 0
    /// on every machine.
    /// </summary>
    protected void Shatter()
    {
        if (m_State == BarrelState.Exploding || m_State == BarrelState.Shattered)
            return;

        m_State = BarrelState.Shattered;

        GhostObject = true;


        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_OILBARREL_SHATTER);

            if (nxCylinder != null)
            {
                nxCylinder.rigidBody.SetCollisionsEnabled(false);

                nxCylinder.Dispose();
                nxCylinder = null;
            }
        }

        if (MyModel != null)
        {
            MyModel.Dispose();
            MyModel = null;
        }

        if (MHelpers.IsDedicated() == false)
        {
            for (int i = 0; i < 4; i++)
            {
                new OilBarrelDebris(MyWorld, i, Location + Rotation * DebrisSpawnLocation[i], MHelpers.NullVector,
                    Rotation);
            }

            if (ShowFluid == true && GamePrefs.Instance.DisplayFluids == true)
            {
                MBBox trayBBox = new MBBox();
                trayBBox.Max = this.Location + new MVector(5f, 5f, 5f);
                trayBBox.Min = this.Location - new MVector(5f, 5f, 5f);

                if (MCameraHandler.GetCamera().IsInFrustum(trayBBox) == true)
                {
                    this.m_FluidEmitter2 = new FluidSource(MyWorld);
                    this.m_FluidEmitter2.LifeTime = 8.0f;
                    this.m_FluidEmitter2.Location = this.Location;


                    this.m_FluidEmitter2.FileName = "oilexp.fef";
                    this.m_FluidEmitter2.AllowFluidFrustumCulling = false;
                    if (this.m_FluidEmitter2.m_Fluid != null)
                    {
                        this.m_FluidEmitter2.m_Fluid.PhysicsLifeTime = 4.0f;
                    }
                }
            }
        }

        LifeTime = 0;
    }

    /// <summary>
    /// Set by OilLeak and counted down in Tick. Server_TakeDamage reads LeakingTime below 2 to
    /// choose Shatter over Explode.
    /// </summary>
    protected bool LeakingOil = false;
    protected float LeakingTime = 0;

}

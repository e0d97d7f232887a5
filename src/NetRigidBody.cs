#region Using

using System;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using ScriptingSystem;
using CellFactor;
using System.ComponentModel;

#endregion
#region Disable Warnings
#pragma warning disable 0108
#pragma warning disable 0109
#region PropertyGrid warnings
#pragma warning disable 1591 // description
#pragma warning disable 0659 // overide GetHashCode
#pragma warning disable 0661 // overide GetHashCode
#pragma warning disable 0660 // overide Equals test
#endregion
#endregion

[Browsable(true)]
[Localizable(true)]
public class NetRigidBody : Destroyable
{
    // message IDs start at 40 because Destroyable has defined (5 * 8 = 40) messages already

    // Enter your new message IDs here:
    protected const byte MSGID_NETRIGIDBODY_ROTATION_MATRIX = 40;
    protected const byte MSGID_NETRIGIDBODY_TOUCHED = 41;
    protected const byte MSGID_NETRIGIDBODY_TOUCHED_MOMENTUM = 42;
    protected const byte MSGID_NETRIGIDBODY_SLEEP_ON = 43;
    protected const byte MSGID_NETRIGIDBODY_SLEEP_OFF = 44;

    /// <summary>
    /// Primitive type of the Rigid Body
    /// </summary>
    public enum RBType
    {
        BOX,        //Box
        SPHERE,       //Sphere
        CAPSULE,       //Capsule
        CYLINDER,
        CONVEX
    };


    #region ScriptProperties

    protected MaterialHelper.ImpactSound m_ImpactSoundType = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_METALBOX;
    [DescriptionAttribute("Sound set used upon collision impact")]
    public MaterialHelper.ImpactSound ImpactSoundSet
    {
        get { return m_ImpactSoundType; }
        set { m_ImpactSoundType = value; }
    }
    public Int32 ImpactSoundSetInt
    {
        get { return (int)m_ImpactSoundType; }
        set { m_ImpactSoundType = (MaterialHelper.ImpactSound)value; }
    }

    NetRigidBody.RBType m_RigidBodyType = NetRigidBody.RBType.BOX;
    [DescriptionAttribute("Primitive type of the Rigid Body")]
    public NetRigidBody.RBType RigidBodyType
    {
        get { return (NetRigidBody.RBType)m_RigidBodyType; }
        set
        {
            m_RigidBodyType = value;
            if (rigidBody != null)
                ActivatePhysics();
        }
    }
    public Int32 RigidBodyTypeInt
    {
        get { return (int)m_RigidBodyType; }
        set
        {
            m_RigidBodyType = (NetRigidBody.RBType)value;
            if (rigidBody != null)
                ActivatePhysics();
        }
    }

    [DescriptionAttribute("Mass of the Rigid Body")]
    public Single Mass
    {
        get { return base.mass;  }
        set 
        {
            base.mass = value;
            if (rigidBody != null && AutoActivatePhysics)
                ActivatePhysics(); 
        }
    }
 
    protected float m_AddCylinderHeight = 0f;
    [DescriptionAttribute(".6 for medium friction")]
    public virtual Single AddCylinderHeight
    {
        get { return m_AddCylinderHeight;  }
        set 
        {
            m_AddCylinderHeight = value;
            if (rigidBody != null && AutoActivatePhysics)
                ActivatePhysics(); 
        }
    }





    protected float m_Friction = 0.64f;
    [DescriptionAttribute(".6 for medium friction")]
    public virtual Single Friction
    {
        get { return m_Friction;  }
        set 
        {
            m_Friction = value;
            if (rigidBody != null && AutoActivatePhysics)
                ActivatePhysics(); 
        }
    }

    protected float m_Restitution = 0.35f;
    [DescriptionAttribute(".35 for medium bouncy")]
    public virtual Single Restitution
    {
        get { return m_Restitution;  }
        set 
        {
            m_Restitution = value;
            if (rigidBody != null && AutoActivatePhysics)
                ActivatePhysics(); 
        }
    }


    /// <summary>
    /// Shape Group ID
    /// </summary>
    protected ShapeGroups m_ShapeGroup = ShapeGroups.DEFAULT;

    /// <summary>
    /// Group ID of this NetRigidBody's Shapes.
    /// </summary>
    [DescriptionAttribute("Group ID of this NetRigidBody's Shapes.")]
    public ShapeGroups ShapeGroup
    {
        get { return m_ShapeGroup; }
        set
        {
            m_ShapeGroup = value;
            if (rigidBody != null && AutoActivatePhysics)
                ActivatePhysics();
        }
    }



    /// <summary>
    /// Lookup index of PhysicMaterial to use
    /// </summary>
    protected ushort MaterialIndex = 0;

    float m_BoundingBoxScale = 1f;
    [DescriptionAttribute("% scale of Model BBox to use for rigid body")]
    public Single BoundingBoxScale
    {
        get { return m_BoundingBoxScale; }
        set
        {
            m_BoundingBoxScale = value;
            if (rigidBody != null)
                ActivatePhysics();
        }
    }

    bool m_EnableEditorPhysics = true;
    [DescriptionAttribute("Enables rigid body physics for this object within Reality Builder.")]
    public bool EnablePhysicsInEditor
    {
        get { return m_EnableEditorPhysics; }
        set
        {
            m_EnableEditorPhysics = value;
            if (MHelpers.EditorMode && !m_EnableEditorPhysics && rigidBody != null)
            {
                rigidBody.Destroy();
                rigidBody = null;
            }
        }
    }

    string m_ConvexModelFileName = "";
    [DescriptionAttribute("Model file to load for Convex Hull using Convex rigid body type. (XML or REB)")]
    [EditorAttribute(typeof(FileNameEditor), typeof(UITypeEditor))]
    public string ConvexModelFileName
    {
        get { return m_ConvexModelFileName; }
        set
        {
            // relative directories don't work with the builder because it's a separate app
            value = value.Substring(value.LastIndexOf("\\") + 1);
            GameCore.AdjustModelFileName(ref value);
            m_ConvexModelFileName = value;
        }
    }

    private bool m_AllowSimulationReset = true;
    public bool AllowSimulationReset
    {
        get { return m_AllowSimulationReset; }
        set { m_AllowSimulationReset = value; }
    }

    #endregion


    // these properties are not editable by the user
    public NxRigidBody rigidBody;

    protected bool AutoActivatePhysics = true; // do not automatically create the rigid body when these attributes are changed

    protected MVector m_OriginalLocation = new MVector();
    protected MMatrix m_OriginalRotation = new MMatrix();
    int SleepingFrames = 0;

    protected float Server_LastImpactSoundTime = 0f;

    protected bool Server_LastCollisionWasLinear = false;


    public NetRigidBody(MWorld world) : base(world)
    {
        // you must always use the flag PHYSICS_FLAG_SIMULATE_ON_SERVER!
        this.PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FLAG_BLOCK_PROJECTILE_MOVEMENT | PHYSICS_FLAGS.PHYSICS_FLAG_SIMULATE_ON_SERVER; 
        this.CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_PLAYER_BLOCK_MOVEMENT | COLLISION_FLAGS.COLLISION_FLAG_PROJECTILE_CHECK;
        this.ShadowType = Shadows.SHADOW_TERRAIN_AND_OBJECTS;
        this.AllowLightIncludeExclude = false;

        SetNetworkTickRate(0.7f);

        Server_UseAdaptiveDegradationCallback = true;    //for adaptive bandwidth degradation
        SpawnByName = true;
        Team = 0;
        MaxHealth = 0;

        UpdateIndoorOutdoorState = true; // to allow outdoor lighting to change as an object moves from inside to outside and vice versa
        IndoorOutdoorStateUpdateRate = 0.4f; // update indoor/outdoor lighting every x number of seconds when the object moves from inside to outside or vice versa
    }


    /// <summary>
    /// When AllowSimulationReset is true the stored original pose is restored; when false the
    /// current pose is stored as the new original. Both clear the body's velocity.
    /// </summary>
    public override void SimulationReset()
    {
        /*
         * The presumption with AllowSimulationReset is it's false for items that can move so when the player is killed we don't want
         * the barleydonk knocked back in place if he was pushed backwards. And it's true for items that can't be pushed around
         * so they are reset.
         */
        if (AllowSimulationReset)
        {
            m_OriginalLocation.Copy(Location);
            m_OriginalRotation.Copy(Rotation);
        }
        else
        {
            Location.Copy(m_OriginalLocation);
            Rotation.Copy(m_OriginalRotation);
        }
        if (rigidBody != null)
        {
            this.rigidBody.rigidBody.LinearVelocity = MHelpers.NullVector;
            this.rigidBody.rigidBody.AngularVelocity = MHelpers.NullVector;
        }
    }

    /// <summary>
    /// This is called when the actor has been deserialized from an XMFL file
    /// </summary>
    public override void DeserializationComplete()
    {
        // The loaded pose is stored as the original before the base runs, so a reset brings the
        // object back to its saved resting place.
        Location.Copy(m_OriginalLocation);
        Rotation.Copy(m_OriginalRotation);
        base.DeserializationComplete();

        // for the builder - Create the rigid body except for NetMessageBox which should not
        //                   have a rigid body because its useless within the builder and
        //                   it's problematic to shoot at in the builder because it just
        //                   flies away, usually during a script.
        if (AutoActivatePhysics && !MHelpers.IsGameApp() && m_EnableEditorPhysics)
            ActivatePhysics();
    }

    protected MModel GetConvexModel(string filename)
    {
        return BreakableObject.AddConvexModel(filename);
    }


    // tick the projectile, update the physics
    //*****************************************************************
    public override void Tick()
    {
        if (rigidBody == null)
            if (AutoActivatePhysics)
                if (MHelpers.IsGameApp() || EnablePhysicsInEditor)
                    ActivatePhysics();
        
        

        if (MyWorld.IsServer)
        {
            if (MHelpers.IsGameApp())
            {
                if (rigidBody != null)
                {
                    if (rigidBody.rigidBody.Sleeping)
                    {
                        IsSleeping = true;
                        SleepingFrames++;
                    }
                    else
                    {
                        IsSleeping = false;
                        SleepingFrames = 0;
                    }

                    // The body's transform is still copied on the first sleeping frame so the
                    // final resting pose reaches the actor, then copying stops until the body
                    // wakes.
                    if (SleepingFrames < 2)
                        rigidBody.rigidBody.CopyTransformationAndVelocityToActor(this);

                }
            }
            else
            {
                // In the editor with the simulation stopped, the object is held at its original
                // pose and the body is moved to match.
                if (MNxPhysics.SimulationStopped)
                {
                    this.Location.Copy(m_OriginalLocation);
                    this.Rotation.Copy(m_OriginalRotation);

                    if (rigidBody != null)
                    {
                        rigidBody.rigidBody.CopyTransformationFromActor(this);
                    }
                }
                else
                {
                    if (rigidBody != null)
                    {
                        if (!IsSelected)
                        {
                            if (rigidBody.rigidBody.Sleeping)
                            {
                                IsSleeping = true;
                                SleepingFrames++;
                            }
                            else
                            {
                                IsSleeping = false;
                                SleepingFrames = 0;
                            }
                            if (SleepingFrames < 2)
                                rigidBody.rigidBody.CopyTransformationAndVelocityToActor(this);
                        }
                        else
                        {
                            // the builder does not support simulation mode, so copy to nxactor while editting
                            rigidBody.Location = this.Location;
                            rigidBody.Rotation = this.Rotation;
                            rigidBody.Velocity = MHelpers.NullVector;
                            rigidBody.rigidBody.AngularMomentum = MHelpers.NullVector;
                        }
                    }
                }
            }

            base.Tick();
        }
        else
        {
            // this object has server authority, it's Velocity must not be modified by the client in case it 
            // had to be reset

            Velocity.Set(0, 0, 0);
            // END of server authority code

            if (m_InterpRotation)
            {
                float timeStep = MHelpers.DeltaTime;
                m_InterpRotationCurrentTime += timeStep;
                if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
                {
                    m_InterpRotation = false;
                    // On the last frame the overshoot past the total time is removed from the
                    // step, so the summed steps add up to exactly the full difference sent by the
                    // server.
                    timeStep -= (m_InterpRotationCurrentTime - m_InterpRotationTotalTime);
                }

                // Interpolation is linear on the matrix, adding a share of the total difference
                // each frame, so the result drifts from a pure rotation and is re-orthonormalized
                // every step.
                Rotation += m_InterpRotationTotalStep * (timeStep / m_InterpRotationTotalTime);
                Rotation.Orthonormalize();
            }

            // HasTicked is sampled before base.Tick so the condition below can tell whether this
            // is the first tick.
            bool hadTicked = HasTicked;

            base.Tick();

            // Clients copy the actor transform into their kinematic body every tick while awake,
            // and once on the first tick even if the object already arrived asleep.
            if (!IsSleeping || !hadTicked)
                rigidBody.rigidBody.CopyTransformationFromActor(this);
        }
    }

    private bool IsSleeping
    {
        get { return m_IsSleeping; }
        set
        {
            // Only an actual change is applied, so the server sends one sleep message per
            // transition, not one per tick.
            if (value != m_IsSleeping)
            {
                m_IsSleeping = value;
                // Clients also set this property from messages; the server check keeps them from
                // writing messages back.
                if (MyWorld.IsServer && MServer.IsMultiplayer)
                {
                    if (value)
                        WriteMessageType(MSGID_NETRIGIDBODY_SLEEP_ON);
                    else
                        WriteMessageType(MSGID_NETRIGIDBODY_SLEEP_OFF);
                }
            }
        }
    }

    /// <summary>
    /// This actor has been moved to a different world, the references to old world must be 
    /// discarded. 
    /// </summary>
    /// <param name="world">the new world were this actor currently is</param>
    protected override void SetWorld(MWorld world)
    {
        // After a move to another world the body belongs to the old scene, so it is disposed; the
        // next tick builds a new one.
        base.SetWorld(world);
        if (MyWorld != null && rigidBody != null)
        {
            rigidBody.Dispose();
            rigidBody = null;
        }
    }



    public override void RigidBodyContact(MCollisionInfo info)
    {
        if (MyWorld == null)
            return;
    }

    public override void Touched(MActor other, MCollisionInfo info)
    {
        // Damage only comes from objects heavier than 1 moving faster than 7; the amount is speed
        // × 3 × mass, so mass 10 at speed 8 deals 240.
        if (other is Destroyable && mass > 1 && Velocity.Length() > 7) // must be faster than 7 or so to destroy something
        {
            MNetworkActor lastHeldBy = MNetworkActor.FindFromID((ushort)m_LastHeldActorID);

            // The holder is credited only if they held the object within the last 4 seconds.
            if (MHelpers.Seconds - m_LastHeldTime > 4)
                lastHeldBy = null;

            ((Destroyable)other).Server_TakeDamage(DamageType.CRUSHED_BY_OBJECT, (int)(Velocity.Length() * 3 * mass),
                        lastHeldBy, Location, Velocity * 2, 300);
        }
    }

    protected static MVector impactLocOffset = new MVector(0, -.5f, 0);
    protected static MVector impulseOffset = new MVector(0, .5f, 0);

    bool m_IsSleeping = true;


    protected virtual void PlayImpactSound()
    {
        if (MyWorld.IsServer)
        {
            // don't play any impact sounds when a map is firstly being loaded
            if (rigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 15f)
                return;

            if (MHelpers.Seconds - Server_LastImpactSoundTime < 0.075f)
                return;

            Server_LastImpactSoundTime = MHelpers.Seconds;
            WriteMessageType(MSGID_NETRIGIDBODY_TOUCHED);
        }

        MaterialHelper.Instance.DoImpactFX(MyWorld, m_ImpactSoundType, null, Location - impactLocOffset, MHelpers.VectorUp, 9f, 0.27f + (float)MHelpers.random.NextDouble() * 0.5f,
            MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
    }

    protected virtual void PlayImpactSound(float momentum)
    {
        if (MyWorld.IsServer)
        {
            // don't play any impact sounds when a map is firstly being loaded
            if (rigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20f)
                return;

            if (MHelpers.Seconds - Server_LastImpactSoundTime < 0.075f)
                return;

            Server_LastImpactSoundTime = MHelpers.Seconds;

            // The ratio momentum / 225 × 23 is also the effect's strength below; at 100 or more it
            // is above 10, so the momentum is sent along, otherwise only a plain touch.
            if (momentum / 225 * 23 > 10)
            {
                WriteMessageType(MSGID_NETRIGIDBODY_TOUCHED_MOMENTUM);
                WriteFloat(momentum);
            }
            else
                WriteMessageType(MSGID_NETRIGIDBODY_TOUCHED);
        }

        MaterialHelper.Instance.DoImpactFX(MyWorld, m_ImpactSoundType, null, Location - impactLocOffset, MHelpers.VectorUp, momentum / 225 * 23, 0.27f + (float)MHelpers.random.NextDouble() * 0.5f,
            MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
    }





    /// <summary>
    /// Each message received from the server is handled here.  The correct behavior for each message
    /// must be set within this method.
    /// </summary>
    /// <param name="message">The ID of the message received</param>        
    /// <param name="packetBuffer">MReadPacketBuffer that describes the data fields of the message</param>
    //*****************************************************************
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_ACTOR_LOCATION:
                if (!MHelpers.IsPlayback())
                    Client_ReadLocation(packetBuffer, true, .18f);
                else
                    Client_ReadLocation(packetBuffer, true, .145f);
                break;

            case MSGID_NETRIGIDBODY_ROTATION_MATRIX:
                if (!MHelpers.IsPlayback())
                    ReadRotationMatrix(packetBuffer, true, .18f);
                else
                    ReadRotationMatrix(packetBuffer, true, .145f);
                break;

            case MSGID_NETRIGIDBODY_TOUCHED:
                PlayImpactSound();
                break;

            case MSGID_NETRIGIDBODY_TOUCHED_MOMENTUM:
                PlayImpactSound(ReadFloat(packetBuffer));
                break;

            case MSGID_NETRIGIDBODY_SLEEP_ON:
                IsSleeping = true;
                break;

            case MSGID_NETRIGIDBODY_SLEEP_OFF:
                IsSleeping = false;
                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Each message received from the server is handled here.  The correct behavior for each message
    /// must be set within this method.
    /// </summary>
    /// <param name="message">The ID of the message received</param>        
    /// <param name="packetBuffer">MReadPacketBuffer that describes the data fields of the message</param>
    //*****************************************************************
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_NETRIGIDBODY_ROTATION_MATRIX:
                ReadRotationMatrix(packetBuffer, false, 0f);
                break;

            case MSGID_NETRIGIDBODY_SLEEP_ON:
                IsSleeping = true;
                break;

            case MSGID_NETRIGIDBODY_SLEEP_OFF:
                IsSleeping = false;
                break;

            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    bool m_InterpRotation = false;
    float m_InterpRotationTotalTime, m_InterpRotationCurrentTime;
    MMatrix m_InterpRotationTotalStep;

    private void ReadRotationMatrix(MReadPacketBuffer packetBuffer, bool interpolate, float interpolationTime)
    {
        // With a factor of 1, a live tick update blends over 0.18 s and a playback update over
        // 0.145 s; a result of zero or less applies the rotation at once.
        interpolationTime *= GetInterpolationFactor();

        MMatrix NewRotation = new MMatrix();
        NewRotation.m0 = ReadVector(packetBuffer);
        NewRotation.m1 = ReadVector(packetBuffer);
        // Only two axes travel on the wire and the third is rebuilt from their normalized cross
        // product, negated to keep this matrix's handedness; the writers must keep sending m0 then
        // m1 in that order.
        NewRotation.m2 = -NewRotation.m0.crossNormalized(NewRotation.m1);  // take the cross product of the left and up vector to get the forward vector

        if (!interpolate || interpolationTime <= 0)
        {
            m_InterpRotation = false;
            Rotation = NewRotation;
        }
        else
        {
            m_InterpRotation = true;
            m_InterpRotationCurrentTime = 0;
            m_InterpRotationTotalTime = interpolationTime;

            // The step is the full difference from the current rotation; a new update arriving
            // mid-interpolation restarts from wherever the rotation has reached.
            m_InterpRotationTotalStep = NewRotation - Rotation;
        }
    }





    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        // make no tick messages if our velocity is nil

        if (SleepingFrames > 0)
            return;

        float RotationThreshold = 0.005f;
        float LocationThreshold = .075f;
        // While recording, thresholds drop close to zero so playback gets nearly every change.
        if (MHelpers.IsRecording())
        {
            RotationThreshold = 0.00001f;
            LocationThreshold = 0.00001f;
        }

        // test if the rotation of the rigid body has changed
        // the MMatrix fromCodeWorld is reinterpreted as a MVECtor for updating the forward direction
        bool UpdateRotationMatrix = false;
        MVector dir = Rotation.GetDir();
        // Only the forward direction is compared, so a roll around that axis alone triggers no
        // rotation update.
        if (dir != packet.m_LastSentRotation &&  (dir - packet.m_LastSentRotation).Length() > RotationThreshold)
        {
            packet.m_LastSentRotation = dir;
            UpdateRotationMatrix = true;
        }
        bool UpdateLocation = false;
        if (Location != packet.m_LastSentLocation && (Location - packet.m_LastSentLocation).Length() > LocationThreshold)
        {
            packet.m_LastSentLocation = Location;
            UpdateLocation = true;
        }


        // allow the messages to be send to the client
        if (UpdateRotationMatrix)
        {
            WriteRotationMatrix(packet.GetMessagePacket(NetRigidBody.PACKET_UNRELIABLE));
        }
        if (UpdateLocation)
        {
            WriteLocation(packet.GetMessagePacket(NetRigidBody.PACKET_UNRELIABLE));
        }
    }

    protected void WriteRotationMatrix(MMessagePacket packet)
    {

        WriteMessageType(packet, MSGID_NETRIGIDBODY_ROTATION_MATRIX);
        /*
         * This could just be replaced with a single method that takes parameters to indicate which axis of the matrice
         * to write, however it's been left this way for the benefit of other classes based on this class which rely
         * on these methods.
         */
        WriteVector(packet, Rotation.m0);
        WriteVector(packet, Rotation.m1);
    }


    public override void Server_MakeSpawnMessages()
    {
        WriteMessageType(MSGID_ACTOR_LOCATION, MNetworkActor.PACKET_SPAWN);
        WriteVector(Location, MNetworkActor.PACKET_SPAWN);

        WriteMessageType(MSGID_NETRIGIDBODY_ROTATION_MATRIX, MNetworkActor.PACKET_SPAWN);
        WriteVector(Rotation.m0, MNetworkActor.PACKET_SPAWN);
        WriteVector(Rotation.m1, MNetworkActor.PACKET_SPAWN);
    }

    // after a disconnect or on spawn to write all variables that have been modified
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets actorPackets = client.GetOrCreateNetworkActorPackets(this);

        WriteMessageType(actorPackets.GetMessagePacket(NetRigidBody.PACKET_SPAWN), MSGID_ACTOR_LOCATION);
        WriteVector(actorPackets.GetMessagePacket(NetRigidBody.PACKET_SPAWN), Location);

        WriteRotationMatrix(actorPackets.GetMessagePacket(NetRigidBody.PACKET_SPAWN));

        if (IsSleeping)
            WriteMessageType(actorPackets.GetMessagePacket(NetRigidBody.PACKET_SPAWN), MSGID_NETRIGIDBODY_SLEEP_ON);
        else
            WriteMessageType(actorPackets.GetMessagePacket(NetRigidBody.PACKET_SPAWN), MSGID_NETRIGIDBODY_SLEEP_OFF);

        return actorPackets;

    }





    // actors that use NetRigidBody which should handle damage received by explosions/bullets/ect. should implement this
    // method along the lines of this code.
    //
    // a lot of collision tests are required to find valid values of impactPoint and impactNormal, there's no free ride
    public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint,
                                           MVector momentumImpact, float KillMomentumAmount)
    {
        if (!MyWorld.IsServer)
            return;

        // Explosion impulses are taken at most once every 0.25 s so overlapping blasts don't
        // stack; both explosions and bullets push three times as hard.
        if (damageType == DamageType.EXPLOSIVE)
        {
            if (MHelpers.Seconds - LastExplosionImpulseTime < .25f)
                return;

            LastExplosionImpulseTime = MHelpers.Seconds;

            momentumImpact *= 3;
        }

        if (damageType == DamageType.BULLET)
            momentumImpact *= 3;

        // Vehicle hits never add an impulse here.
        if (damageType != DamageType.HIT_BY_VEHICLE && momentumImpact != null && impactPoint != null && rigidBody != null)
            rigidBody.AddImpulseContactPoint(momentumImpact, impactPoint);
    }

    float LastExplosionImpulseTime = 0f;


    #region Cleanup Code
    //-------------------------------------------------------------------------
    protected override void DisposeResources()
    {
        if (this.rigidBody != null)
        {
            this.rigidBody.Dispose();
            this.rigidBody = null;
        }

        FXManager.Instance.RemoveAttachedSystems(this);

        base.DisposeResources();
    }
    #endregion





    public override void DrawMouseOverInfo(MActor activator)
    {
    }

    public override void AddImpulse(MVector impulse)
    {
        if (rigidBody != null)
        {
            // Heavier objects get a smaller push: below 8 the impulse is applied unchanged, below
            // 14 it is divided by mass × 0.125 (mass 10 → ÷1.25), above that by mass × 0.2 (mass
            // 20 → ÷4).
            if (mass < 8f)
                this.rigidBody.AddImpulseContactPoint(impulse, Location + impulseOffset);
            else if (mass < 14f)
                this.rigidBody.AddImpulseContactPoint(impulse / (mass * 0.125f), Location + impulseOffset);
            else
                this.rigidBody.AddImpulseContactPoint(impulse / (mass * 0.2f), Location + impulseOffset);
        }
    }


    public override void Clone(MActor dest)
    {
        // The physics properties are set through their setters, so a target that already has a
        // body rebuilds it during the copy.
        NetRigidBody netActor = (NetRigidBody)dest;
        netActor.ImpactSoundSet = ImpactSoundSet;
        netActor.RigidBodyType = RigidBodyType;
        netActor.Mass = Mass;
        netActor.Friction = Friction;
        netActor.Restitution = Restitution;
        netActor.BoundingBoxScale = BoundingBoxScale;
        netActor.AddCylinderHeight = AddCylinderHeight;
        netActor.EnablePhysicsInEditor = EnablePhysicsInEditor;
        netActor.ConvexModelFileName = ConvexModelFileName;
        netActor.ShapeGroup = ShapeGroup;
        netActor.AllowSimulationReset = AllowSimulationReset;
        // never clone the physX rigid body
    }

    public virtual void ActivatePhysics()
    {
        if (MyWorld == null)
            return;

        // The old body is always thrown away first, so every property setter that calls this
        // rebuilds the shape from scratch.
        if (rigidBody != null)
        {
            rigidBody.Dispose();
            rigidBody = null;
        }

        

        // make sure the correct physics flags are set
        this.PhysicsFlags = PHYSICS_FLAGS.PHYSICS_FLAG_BLOCK_PROJECTILE_MOVEMENT | PHYSICS_FLAGS.PHYSICS_FLAG_SIMULATE_ON_SERVER;
        this.CollisionFlags = COLLISION_FLAGS.COLLISION_FLAG_PLAYER_BLOCK_MOVEMENT | COLLISION_FLAGS.COLLISION_FLAG_PROJECTILE_CHECK;
        StaticObject = false;

        if (MyModel == null)
            MyModel = GetMyModel(); // MyModel is null for dynamically loaded objects until after the spawned message was recieved from the server

        // The model is set to identity first so its world bounding box gives the model's own
        // half-extents.
        MyModel.SetTransform(MHelpers.IdentityMatrix);
        float scale = m_BoundingBoxScale;
        // A scale of exactly 1 is cut to 0.98 so the shape sits just inside the model.
        if (scale == 1)
            scale = .98f;

        switch (m_RigidBodyType) 
        {
            case RBType.BOX:
                rigidBody = new NxBox();
                rigidBody.m_UseCollisionCallback = true;
                MVector maxbox = MyModel.GetWorldBBoxMax() * scale;
                maxbox.y += m_AddCylinderHeight;
                if (MyWorld.IsServer)
                    ((NxBox)rigidBody).Create(this, maxbox, mass, MaterialIndex, (ushort)ShapeGroup);
                else
                    ((NxBox)rigidBody).CreateFx(this, maxbox, mass, MaterialIndex);
                break;
            case RBType.SPHERE:
                rigidBody = new NxSphere();
                rigidBody.m_UseCollisionCallback = true;
                if (MyWorld.IsServer)
                    ((NxSphere)rigidBody).Create(this, MyModel.GetWorldBBoxMax().Length() * scale, mass, MaterialIndex, (ushort)ShapeGroup);
                else
                    ((NxSphere)rigidBody).CreateFx(this, MyModel.GetWorldBBoxMax().Length() * scale, mass, MaterialIndex);
                break;
            case RBType.CAPSULE:
                rigidBody = new NxCapsule();
                rigidBody.m_UseCollisionCallback = true;
                
                MVector BBox = MyModel.GetWorldBBoxMax();
                // Capsule and cylinder radius is the larger of the x and z half-extents; the
                // height is y scaled plus the extra height.
                float radius = BBox.x;
                if (BBox.z > BBox.x)
                    radius = BBox.z;
                
                if (MyWorld.IsServer)
                    ((NxCapsule)rigidBody).Create(this, radius * scale, BBox.y * scale + m_AddCylinderHeight, mass, MaterialIndex, (ushort)ShapeGroup);
                else
                    ((NxCapsule)rigidBody).CreateFx(this, radius * scale, BBox.y * scale + m_AddCylinderHeight, mass, MaterialIndex);
                break;
            case RBType.CYLINDER: 
                rigidBody = new NxCylinder();
                rigidBody.m_UseCollisionCallback = true;
                MVector BBox1 = MyModel.GetWorldBBoxMax();
                float radius1 = BBox1.x;
                if (BBox1.z > BBox1.x)
                    radius1 = BBox1.z;
                
                if (MyWorld.IsServer)
                    ((NxCylinder)rigidBody).Create(this, radius1 * scale, (BBox1.y) * scale + m_AddCylinderHeight, mass, MaterialIndex,(ushort)ShapeGroup);
                else
                    ((NxCylinder)rigidBody).CreateFx(this, radius1 * scale, (BBox1.y) * scale + m_AddCylinderHeight, mass, MaterialIndex);
                break;
            case RBType.CONVEX:  
                rigidBody = new NxConvex();
                rigidBody.m_UseCollisionCallback = true;
                if (MyWorld.IsServer)
                    ((NxConvex)rigidBody).Create(this, GetConvexModel(ConvexModelFileName), mass, MaterialIndex, (ushort)ShapeGroup);
                else
                    ((NxConvex)rigidBody).CreateFx(this, GetConvexModel(ConvexModelFileName), mass, MaterialIndex);
                break;
        }

        // On clients the body is kinematic, driven only by positions from the server, with no
        // simulation of its own.
        if (!MyWorld.IsServer)            
            rigidBody.rigidBody.RaiseBodyFlag(MNxBodyFlag.NX_BF_KINEMATIC);
        else
            rigidBody.rigidBody.Group = (ushort)ActorGroups.DYNAMICS_DEFAULT; // bullets should test 0 (group bit 0) against the NxBox in:  NODE_GROUP_MASK = 0xffff2400, (bullets test the combined value of PHYSICS_GROUP_ACTOR + PHYSICS_GROUP_BULLETS)
        
        rigidBody.rigidBody.SleepLinearVelocity = GameCore.NetRigidBodySleepLinearVelocity;
        rigidBody.rigidBody.SleepAngularVelocity = GameCore.NetRigidBodySleepAngularVelocity;
    }
    
    /// <summary>
    /// Called on the server, returns a scale factor ScaleFactor such that 
    /// time_between_updates = normalProjectileUpdateFrequency * (1 / ScaleFactor); For example a ScaleFactor of
    /// 2.0 would result in the server sending updates for this actor twice as often to this client.
    /// The network system requires these values to be reasonable e.g. never return 0.0f.
    /// </summary>
    /// Note: overriding AdaptiveDegredation can allow custom bandwidth control to make some objects update more often at the cost
    /// of other less important objects.  The server can describe the relative importance of this object (projectile) for its
    /// client by checking the Owner field of this actor and also their proximity by calling this.Location.Length(client.actorAvatar.Location)
    /// and using the value returned as the ScaleFactor.
    public override float Server_AdaptiveDegradation(MNetworkClient client)
    {
        // Returning zero while sleeping goes against the rule in the summary above; it relies on
        // no tick messages being built while SleepingFrames is above zero.
        if (SleepingFrames > 0)
            return 0f;

        float DegradationFactor = 1f;  // 0 is standand, 1 is max relevance with respect to this active actor
        if (client.IsServer)
            return DegradationFactor;

        MActor actorAvatar = client.ActorAvatar;
        if (actorAvatar != null)
        {
            float dist = (this.Location - actorAvatar.Location).Length();
            if (dist < 20f)
                DegradationFactor = 1.25f;
            else if (dist < 50f)
                DegradationFactor = 1.0f;
            else if (dist < 100f)
                DegradationFactor = 0.7f;
            else
                DegradationFactor = 0.5f;
        }
        return DegradationFactor;
    }

    public override MNxActor GetNxActor()
    {
        if (rigidBody != null)
            return rigidBody.rigidBody;
        else
            return null;
    }
}

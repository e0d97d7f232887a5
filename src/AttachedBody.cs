/*
 * Makes a body that stays fixed in place until it is hit hard enough to come loose, and keeps
 * clients in step with that change. On the server, Server_TakeDamage only compares the hit's
 * momentum with the threshold and sets Server_DoDetach and Server_DetachMomentum. The next Tick
 * then activates physics and calls Detached, which hides a named light, plays the sound, and on
 * the server writes the detached message and pushes the body. Clients run the same Detached when
 * that message arrives in a tick or spawn packet, and clients that join later receive it through
 * the on-join synch.
 */
using ScriptingSystem;
using System.ComponentModel;

[Browsable(true)]
public class AttachedBody : NetRigidBodyInstance
{
    /// <summary>
    /// Message id that Detached writes on the server and that both client handlers match to replay
    /// the detachment.
    /// </summary>
    protected const byte MSGID_ATTACHEDBODY_DETACHED = 72;

    /// <summary>
    /// Set by Server_TakeDamage and reset to false by Tick, so the detachment runs from the tick
    /// rather than inside the damage call.
    /// </summary>
    public bool Server_DoDetach;
    public bool IsDetached;
    /// <summary>
    /// Momentum kept at detach time, already scaled to 44% of the hit; Detached multiplies it by
    /// Mass. It stays null until a hit passes the threshold.
    /// </summary>
    public MVector Server_DetachMomentum;

    /// <summary>
    /// Compared with the length of the momentum vector; a value of 500 or more means
    /// Server_TakeDamage never requests detachment.
    /// </summary>
    float m_BreakageImpulseThreshold = 20;
    [Description("Amount of impulse (Newtons * Seconds) required to dislodge the AttachedBody.")]
    public float BreakageImpulseThreshold
    {
        get
        {
            return m_BreakageImpulseThreshold;
        }
        set
        {
            m_BreakageImpulseThreshold = value;
        }
    }

    /// <summary>
    /// Matched by exact name against MLight.Lights; an empty name hides no light.
    /// </summary>
    string m_AttachedLightName = "";
    [Description("Name of a Light that will turn off when this AttachedBody is detached.")]
    public string AttachedLightName
    {
        get
        {
            return m_AttachedLightName;
        }
        set
        {
            m_AttachedLightName = value;
        }
    }
 
    string m_DetachSound = "metal_metalbox3.wav";
    [Description("Name of a WAV sound file to play upon detachment.")]
    public string DetachSound
    {
        get
        {
            return m_DetachSound;
        }
        set
        {
            m_DetachSound = value;
        }
    }
    /// <summary>
    /// Loaded in the constructor from the default m_DetachSound value, so setting DetachSound later
    /// does not reload this sound.
    /// </summary>
    MSound MyDetachSound = new MSound();

    /// <summary>
    /// Sets up a static, non-pushable body with physics not auto-activated, so it stays put until
    /// Tick calls ActivatePhysics.
    /// </summary>
    public AttachedBody(MWorld world) : base(world)
    {
        PhysicsFlags = PHYSICS_FLAGS.COLLIDABLE_NON_PUSHABLE;
        CollisionFlags = COLLISION_FLAGS.PLAYER | COLLISION_FLAGS.GEOMETRY;
        StaticObject = true;
        ShadowType = Shadows.NO_SHADOW;

        BoundingBoxScale = 0.8f;
        this.Mass = 10;
        this.Friction = 0.62f;

        SetNetworkTickRate(1.5f);
        AutoActivatePhysics = false;

        UpdateIndoorOutdoorState = false;

        MyDetachSound.Load(m_DetachSound);
    }

    /// <summary>
    /// Server only. After detachment, non-vehicle hits push the body by momentum times mass at the
    /// impact point. Before detachment, a hit only flags the detach. Example: threshold 20, a
    /// vehicle hit of length 18 is scaled by 1.2 to 21.6, which passes 20, and 9.504 is stored as
    /// the detach momentum length.
    /// </summary>
    public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
    {
        if (!MyWorld.IsServer) return;

        if (IsDetached)
        {
            if (damageType != DamageType.HIT_BY_VEHICLE) //vehicle imparts phsyics force from collision, so don't impart impulse here as well
            {
                //AddImpulseContactPoint wakes up the simulated body
                if (momentumImpact != null && impactPoint != null && rigidBody != null)
                {
                    rigidBody.AddImpulseContactPoint(momentumImpact * base.mass, impactPoint);
                }
            }
        }
        else
        {
            if (momentumImpact != null)
            {
                if (damageType == DamageType.HIT_BY_VEHICLE)
                {
                    momentumImpact *= 1.2f;
                }

                if (momentumImpact.Length() > m_BreakageImpulseThreshold && m_BreakageImpulseThreshold < 500)
                {
                    Server_DoDetach = true;
                    Server_DetachMomentum = new MVector(momentumImpact * 0.44f);
                }
            }
        }
    }

    /// <summary>
    /// The flag is cleared before detaching, so detachment runs once; the IsDetached check ignores
    /// requests that arrive after it.
    /// </summary>
    public override void Tick()
    {
        if (MyWorld.IsServer)
        {
            if (Server_DoDetach && !IsDetached)
            {
                Server_DoDetach = false;
                ActivatePhysics();
                Detached();
            }
        }

        base.Tick();
    }

    /// <summary>
    /// Runs on both server and client. The light search stops at the first match, so only one light
    /// with that name is hidden.
    /// </summary>
    public void Detached()
    {
        IsDetached = true;
        StaticObject = false;
        
        MyDetachSound.Play(Location, MHelpers.NullVector, 300, MSoundFlags.FLAGS_NONE, 1);

        if (m_AttachedLightName.Length > 0)
        {
            foreach (MLight light in MLight.Lights)
            {
                if (light != null && light.Name == m_AttachedLightName)
                {
                    light.IsHidden = true;
                    break;
                }
            }
        }

        // The server sends the message and pushes with stored momentum times Mass plus an upward
        // push of Mass, applied 0.6 above the body; example: Mass 10, momentum (1,0,0) gives
        // (10,10,0). The client removes its body from its own simulation instead.
        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_ATTACHEDBODY_DETACHED);

            if (Server_DetachMomentum != null)
            {
                rigidBody.AddImpulseContactPoint(Server_DetachMomentum * this.Mass + new MVector(0, Mass, 0), rigidBody.Location + new MVector(0, 0.6f, 0));
            }
        }
        else
        {
            RemoveFromRigidBodySimulation();
        }
    }

    /// <summary>
    /// Replays detachment from tick packets; all other ids go to the base class.
    /// </summary>
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_ATTACHEDBODY_DETACHED:
                Detached();
                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Handles the detached id sent in the on-join spawn packet.
    /// </summary>
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_ATTACHEDBODY_DETACHED:
                Detached();
                break;

            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Sends rotation and location only when each has moved more than a near-zero amount since the
    /// last send, both on the unreliable channel, and records the sent values in the packet object.
    /// </summary>
    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        if (rigidBody == null) return;

        bool NeedWriteRotation = false;
        MVector tempvec = Rotation.GetDir();
        if (tempvec != packet.m_LastSentRotation && !(tempvec - packet.m_LastSentRotation).IsNearlyZero())
        {
            packet.m_LastSentRotation = tempvec;
            NeedWriteRotation = true;
        }

        bool NeedWriteLocation = false;
        if (Location != packet.m_LastSentLocation && !(Location - packet.m_LastSentLocation).IsNearlyZero())
        {
            packet.m_LastSentLocation = Location;
            NeedWriteLocation = true;
        }

        if (NeedWriteRotation)
        {
            WriteRotationMatrix(packet.GetMessagePacket(PACKET_UNRELIABLE));
        }

        if (NeedWriteLocation)
        {
            WriteLocation(packet.GetMessagePacket(PACKET_UNRELIABLE));
        }
    }


    /// <summary>
    /// Appends the detached message to the spawn packet so a client that joins after detachment
    /// still runs Detached.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets packets = base.Server_MakeOnJoinSynchMessages(client);

        if (IsDetached)
        {
            WriteMessageType(packets.GetMessagePacket(PACKET_SPAWN), MSGID_ATTACHEDBODY_DETACHED);
        }

        return packets;
    }

    /// <summary>
    /// Copies physics and model settings; the breakage threshold, light name and detach sound are
    /// not among the values copied.
    /// </summary>
    public override void Clone(MActor dest)
    {
        AttachedBody clone = (AttachedBody)dest;

        clone.ImpactSoundSet = ImpactSoundSet;
        clone.RigidBodyType = RigidBodyType;
        clone.Mass = Mass;
        clone.Friction = Friction;
        clone.Restitution = Restitution;
        clone.BoundingBoxScale = BoundingBoxScale;
        clone.EnablePhysicsInEditor = EnablePhysicsInEditor;
        clone.ModelXMLFileName = ModelXMLFileName;
    }
}

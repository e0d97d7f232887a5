// Stand-in for the game engine's scripting API (not the engine): the network side of MNetworkActor.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    /// <summary>
    /// Older name of the network actor's constants.
    /// </summary>
    public static class NetActor
    {
        public const int PACKET_UNRELIABLE = MNetworkActor.PACKET_UNRELIABLE;
        public const int PACKET_RELIABLE = MNetworkActor.PACKET_RELIABLE;
        public const int PACKET_SPAWN = MNetworkActor.PACKET_SPAWN;
        public const byte MSGID_NETACTOR_LOCATION = MNetworkActor.MSGID_NETACTOR_LOCATION;
    }

    /// <summary>
    /// Writes go into packets as real bytes: Write*(value) and Write*(value, kind) into the actor's
    /// own outgoing packets (sent to every client), Write*(packet, value) into a given packet. The
    /// client side reads them back in the same order through Read*(packetBuffer) inside
    /// Client_HandleSpawnMessage / Client_HandleTickMessage.
    /// </summary>
    public partial class MNetworkActor
    {
        public const int PACKET_UNRELIABLE = 0;
        public const int PACKET_RELIABLE = 1;
        public const int PACKET_SPAWN = 2;

        // Message ids the base handlers read: location, rotation (a direction) and velocity.
        public const byte MSGID_ACTOR_LOCATION = 1;
        public const byte MSGID_BODY_LOCATION = 1;
        public const byte MSGID_NETACTOR_LOCATION = 1;
        public const byte MSGID_ACTOR_ROTATION = 2;
        public const byte MSGID_ACTOR_VELOCITY = 3;

        // Recorded camera transform of a client.
        public const byte MSGTYPE_RECORDED_LOCATION = 4;
        public const byte MSGTYPE_RECORDED_ROTATION = 5;

        public const float SERVER_REDUNDANT_PHYSICS_SEND_LOCATION_THRESHOLD = 0.05f;
        public const float SERVER_REDUNDANT_PHYSICS_SEND_VELOCITY_THRESHOLD = 0.1f;

        public const ushort NoNetworkID = 65535;

        static readonly Dictionary<ushort, MNetworkActor> NetworkActors = new Dictionary<ushort, MNetworkActor>();
        static readonly List<MNetworkActor> PendingSenders = new List<MNetworkActor>();
        static ushort NextNetworkID = 1;

        ushort m_NetworkID = NoNetworkID;
        MNetworkActorPackets m_ServerPackets;
        MNetworkActorPackets m_TickPackets;
        float m_NetworkTickRate = 1.0f;
        float m_NetworkTickTime;
        bool m_NetworkSent;

        // The actor's place in the map it was loaded from (its name, else its index in the
        // scene): a client binds a SpawnByName actor to its own copy by it.
        internal string MapKey;

        MVector m_InterpLocationFrom;
        MVector m_InterpLocationTo;
        float m_InterpLocationTime;
        float m_InterpLocationElapsed;
        MMatrix m_InterpRotationFrom;
        MMatrix m_InterpRotationTo;
        float m_InterpRotationTime;
        float m_InterpRotationElapsed;

        static readonly List<MNetworkActor> Interpolating = new List<MNetworkActor>();

        public int m_NetworkSynchOrder;

        public bool Server_UseAdaptiveDegradation { get; set; }

        public bool Server_UseAdaptiveDegradationCallback { get; set; }

        public bool ServerSupressFirstSpawnPackets { get; set; }

        // Messages are written even where no client would receive them (the stand-in always writes).
        public bool ForceMessageWriting { get; set; }

        public bool Client_DoesNetworkPrediction { get; set; }

        public float Client_NetworkPredictionFactor { get; set; }

        public bool InterpolatingLocation { get; set; }

        public bool InterpolatingRotation { get; set; }

        /// <summary>
        /// The actor's network id (given on first use; 65535 is "none"). Setting it (a client
        /// matching a server id) registers the actor under that id.
        /// </summary>
        public ushort objectID
        {
            get
            {
                if (m_NetworkID == NoNetworkID)
                {
                    AssignNetworkID();
                }
                return m_NetworkID;
            }
            set
            {
                if (m_NetworkID != NoNetworkID)
                {
                    MNetworkActor registered;
                    if (NetworkActors.TryGetValue(m_NetworkID, out registered) && registered == this)
                    {
                        NetworkActors.Remove(m_NetworkID);
                    }
                }
                m_NetworkID = value;
                if (value != NoNetworkID)
                {
                    NetworkActors[value] = this;
                }
            }
        }

        public ushort NetworkID
        {
            get { return objectID; }
            set { objectID = value; }
        }

        /// <summary>
        /// What this actor wrote for every client and has not been sent yet.
        /// </summary>
        internal MNetworkActorPackets ServerPackets
        {
            get
            {
                if (m_ServerPackets == null)
                {
                    m_ServerPackets = new MNetworkActorPackets(this);
                }
                return m_ServerPackets;
            }
        }

        /// <summary>
        /// The packets handed to Server_MakeTickMessages (they keep the last sent values).
        /// </summary>
        internal MNetworkActorPackets TickPackets
        {
            get
            {
                if (m_TickPackets == null)
                {
                    m_TickPackets = new MNetworkActorPackets(this);
                }
                return m_TickPackets;
            }
        }

        void AssignNetworkID()
        {
            for (int tries = 0; tries < 65535; tries++)
            {
                ushort id = NextNetworkID;
                NextNetworkID++;
                if (NextNetworkID == NoNetworkID || NextNetworkID == 0)
                {
                    NextNetworkID = 1;
                }
                MNetworkActor other;
                if (!NetworkActors.TryGetValue(id, out other) || !other.IsNetworkAlive())
                {
                    m_NetworkID = id;
                    NetworkActors[id] = this;
                    return;
                }
            }
        }

        internal bool IsNetworkAlive()
        {
            return !IsDisposed && MyWorld != null && LifeTime != 0.0f;
        }

        /// <summary>
        /// The live actor with this network id, or null (also for 65535).
        /// </summary>
        public static MNetworkActor FindFromID(ushort id)
        {
            if (id == NoNetworkID)
            {
                return null;
            }
            MNetworkActor actor;
            if (NetworkActors.TryGetValue(id, out actor) && actor.IsNetworkAlive())
            {
                return actor;
            }
            return null;
        }

        /// <summary>
        /// How often tick messages are made: rate 1 is ten times a second, 0 never.
        /// </summary>
        public void SetNetworkTickRate(float rate)
        {
            m_NetworkTickRate = rate < 0 ? 0 : rate;
        }

        public float GetInterpolationFactor()
        {
            return 1.0f;
        }

        // ---- server side: messages ----

        public virtual void Server_MakeSpawnMessages()
        {
            WriteMessageType(MSGID_ACTOR_LOCATION, PACKET_SPAWN);
            WriteVector(Location, PACKET_SPAWN);
        }

        public virtual MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
        {
            if (client == null)
            {
                client = MNetworkClient.ServerNetworkClient;
            }
            return client.GetOrCreateNetworkActorPackets(this);
        }

        public virtual void Server_MakeTickMessages(MNetworkActorPackets packet)
        {
        }

        public virtual float Server_AdaptiveDegradation(MNetworkClient client)
        {
            return 1.0f;
        }

        /// <summary>
        /// A packet that a recording client adds to its recording as this actor's tick message
        /// (else it goes nowhere).
        /// </summary>
        public MMessagePacket GetClientRecordingPacket()
        {
            return MClient.RecordingPacket(this);
        }

        // ---- client side: handlers ----

        public virtual void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                case MSGID_ACTOR_LOCATION:
                    Client_ReadLocation(packetBuffer, false, 0.0f);
                    break;
                case MSGID_ACTOR_ROTATION:
                    Client_ReadRotation(packetBuffer, false, 0.0f);
                    break;
                case MSGID_ACTOR_VELOCITY:
                    Client_ReadVelocity(packetBuffer);
                    break;
                default:
                    // Unknown length: the rest of the packet can't be read.
                    packetBuffer.Skip();
                    break;
            }
        }

        public virtual void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
        {
            switch (message)
            {
                case MSGID_ACTOR_LOCATION:
                    Client_ReadLocation(packetBuffer, true, 0.1f);
                    break;
                case MSGID_ACTOR_ROTATION:
                    Client_ReadRotation(packetBuffer, true, 0.1f);
                    break;
                case MSGID_ACTOR_VELOCITY:
                    Client_ReadVelocity(packetBuffer);
                    break;
                default:
                    packetBuffer.Skip();
                    break;
            }
        }

        public virtual void Client_ReadLocation(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpolationTime)
        {
            MVector location = ReadVector(packetBuffer);
            if (DoInterpolation)
            {
                Client_InterpolateLocation(Client_GetPredictedLocation(location), InterpolationTime * GetInterpolationFactor());
            }
            else
            {
                InterpolatingLocation = false;
                Location = location;
            }
        }

        public virtual void Client_ReadRotation(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpolationTime)
        {
            MVector dir = ReadVector(packetBuffer);
            if (dir.Length() <= 0.0f)
            {
                return;
            }
            MMatrix rotation = MMatrix.LookTowards(dir.Normalized());
            if (DoInterpolation)
            {
                Client_InterpolateRotation(rotation, InterpolationTime * GetInterpolationFactor());
            }
            else
            {
                InterpolatingRotation = false;
                Rotation = rotation;
            }
        }

        public virtual void Client_ReadVelocity(MReadPacketBuffer packetBuffer)
        {
            Velocity = ReadVector(packetBuffer);
        }

        /// <summary>
        /// Prediction moves a received location on by the actor's velocity over the delay; on
        /// this machine's loopback there is none to speak of, so the location is kept.
        /// </summary>
        public MVector Client_GetPredictedLocation(MVector location)
        {
            return new MVector(location);
        }

        /// <summary>
        /// Moves the location linearly to target over time seconds (at once for time &lt;= 0);
        /// the engine advances it each frame (MClient.Tick).
        /// </summary>
        public void Client_InterpolateLocation(MVector target, float time)
        {
            if (target == null)
            {
                return;
            }
            if (time <= 0.0f)
            {
                InterpolatingLocation = false;
                Location = target;
                return;
            }
            m_InterpLocationFrom = new MVector(Location);
            m_InterpLocationTo = new MVector(target);
            m_InterpLocationTime = time;
            m_InterpLocationElapsed = 0.0f;
            InterpolatingLocation = true;
            if (!Interpolating.Contains(this))
            {
                Interpolating.Add(this);
            }
        }

        public void Client_InterpolateRotation(MMatrix target, float time)
        {
            if (target == null)
            {
                return;
            }
            if (time <= 0.0f)
            {
                InterpolatingRotation = false;
                Rotation = target;
                return;
            }
            m_InterpRotationFrom = new MMatrix(Rotation);
            m_InterpRotationTo = new MMatrix(target);
            m_InterpRotationTime = time;
            m_InterpRotationElapsed = 0.0f;
            InterpolatingRotation = true;
            if (!Interpolating.Contains(this))
            {
                Interpolating.Add(this);
            }
        }

        void AdvanceInterpolation(float dt)
        {
            if (InterpolatingLocation && m_InterpLocationTo != null)
            {
                m_InterpLocationElapsed += dt;
                float f = m_InterpLocationElapsed >= m_InterpLocationTime ? 1.0f : m_InterpLocationElapsed / m_InterpLocationTime;
                Location = m_InterpLocationFrom + (m_InterpLocationTo - m_InterpLocationFrom) * f;
                if (f >= 1.0f)
                {
                    InterpolatingLocation = false;
                }
            }
            if (InterpolatingRotation && m_InterpRotationTo != null)
            {
                m_InterpRotationElapsed += dt;
                float f = m_InterpRotationElapsed >= m_InterpRotationTime ? 1.0f : m_InterpRotationElapsed / m_InterpRotationTime;
                if (f >= 1.0f)
                {
                    Rotation = m_InterpRotationTo;
                    InterpolatingRotation = false;
                }
                else
                {
                    MMatrix blended = m_InterpRotationFrom + (m_InterpRotationTo - m_InterpRotationFrom) * f;
                    blended.Orthonormalize();
                    Rotation = blended;
                }
            }
        }

        /// <summary>
        /// Advances every running location and rotation interpolation by dt seconds.
        /// </summary>
        internal static void UpdateInterpolations(float dt)
        {
            for (int i = Interpolating.Count - 1; i >= 0; i--)
            {
                MNetworkActor actor = Interpolating[i];
                if (actor.IsDisposed)
                {
                    Interpolating.RemoveAt(i);
                    continue;
                }
                actor.AdvanceInterpolation(dt);
                if (!actor.InterpolatingLocation && !actor.InterpolatingRotation)
                {
                    Interpolating.RemoveAt(i);
                }
            }
        }

        // ---- writing ----

        MMessagePacket Outgoing(int packetKind)
        {
            if (!PendingSenders.Contains(this))
            {
                PendingSenders.Add(this);
            }
            return ServerPackets.GetMessagePacket(packetKind);
        }

        public void WriteMessageType(int messageType)
        {
            WriteMessageType(messageType, PACKET_RELIABLE);
        }

        public void WriteMessageType(int messageType, int packetKind)
        {
            Outgoing(packetKind).WriteByte((byte)messageType);
        }

        public void WriteMessageType(MMessagePacket packet, int messageType)
        {
            packet.WriteByte((byte)messageType);
        }

        public void WriteBool(bool value)
        {
            WriteBool(value, PACKET_RELIABLE);
        }

        public void WriteBool(bool value, int packetKind)
        {
            Outgoing(packetKind).WriteBool(value);
        }

        public void WriteBool(MMessagePacket packet, bool value)
        {
            packet.WriteBool(value);
        }

        public void WriteChar(byte value)
        {
            WriteChar(value, PACKET_RELIABLE);
        }

        public void WriteChar(byte value, int packetKind)
        {
            Outgoing(packetKind).WriteByte(value);
        }

        public void WriteChar(MMessagePacket packet, byte value)
        {
            packet.WriteByte(value);
        }

        public void WriteInt(int value)
        {
            WriteInt(value, PACKET_RELIABLE);
        }

        public void WriteInt(int value, int packetKind)
        {
            Outgoing(packetKind).WriteInt(value);
        }

        public void WriteInt(MMessagePacket packet, int value)
        {
            packet.WriteInt(value);
        }

        public void WriteFloat(float value)
        {
            WriteFloat(value, PACKET_RELIABLE);
        }

        public void WriteFloat(float value, int packetKind)
        {
            Outgoing(packetKind).WriteFloat(value);
        }

        public void WriteFloat(MMessagePacket packet, float value)
        {
            packet.WriteFloat(value);
        }

        public void WriteVector(MVector value)
        {
            WriteVector(value, PACKET_RELIABLE);
        }

        public void WriteVector(MVector value, int packetKind)
        {
            Outgoing(packetKind).WriteVector(value);
        }

        public void WriteVector(MMessagePacket packet, MVector value)
        {
            packet.WriteVector(value);
        }

        public void WriteString(string value)
        {
            WriteString(value, PACKET_RELIABLE);
        }

        public void WriteString(string value, int packetKind)
        {
            Outgoing(packetKind).WriteString(value);
        }

        public void WriteString(MMessagePacket packet, string value)
        {
            packet.WriteString(value);
        }

        public void WriteDWORD(uint value)
        {
            WriteDWORD(value, PACKET_RELIABLE);
        }

        public void WriteDWORD(uint value, int packetKind)
        {
            Outgoing(packetKind).WriteUInt(value);
        }

        public void WriteDWORD(MMessagePacket packet, uint value)
        {
            packet.WriteUInt(value);
        }

        public void WriteNetworkActorID(ushort value)
        {
            WriteNetworkActorID(value, PACKET_RELIABLE);
        }

        public void WriteNetworkActorID(ushort value, int packetKind)
        {
            Outgoing(packetKind).WriteUShort(value);
        }

        public void WriteNetworkActorID(MMessagePacket packet, ushort value)
        {
            packet.WriteUShort(value);
        }

        /// <summary>Location message: id 1 and the location.</summary>
        public void WriteLocation(MMessagePacket packet)
        {
            packet.WriteByte(MSGID_ACTOR_LOCATION);
            packet.WriteVector(Location);
        }

        /// <summary>Rotation message: id 2 and the facing direction.</summary>
        public void WriteRotation(MMessagePacket packet)
        {
            packet.WriteByte(MSGID_ACTOR_ROTATION);
            packet.WriteVector(Rotation.GetDir());
        }

        /// <summary>Velocity message: id 3 and the velocity.</summary>
        public void WriteVelocity(MMessagePacket packet)
        {
            packet.WriteByte(MSGID_ACTOR_VELOCITY);
            packet.WriteVector(Velocity);
        }

        // ---- reading ----

        public bool ReadBool(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadBool();
        }

        public byte ReadChar(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadByte();
        }

        public int ReadInt(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadInt();
        }

        public float ReadFloat(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadFloat();
        }

        public MVector ReadVector(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadVector();
        }

        public string ReadString(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadString();
        }

        public uint ReadDWORD(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadUInt();
        }

        public ushort ReadNetworkActorID(MReadPacketBuffer packetBuffer)
        {
            return packetBuffer.ReadUShort();
        }

        // ---- the engine's send and receive ----

        /// <summary>
        /// Hands one packet to the target's spawn or tick handler, message by message (a message
        /// is its id byte, then what the handler reads).
        /// </summary>
        internal static void Client_ReadMessages(MNetworkActor target, MReadPacketBuffer buffer, bool spawn)
        {
            while (!buffer.EndOfPacket)
            {
                byte message = buffer.ReadByte();
                if (spawn)
                {
                    target.Client_HandleSpawnMessage(message, buffer);
                }
                else
                {
                    target.Client_HandleTickMessage(message, buffer);
                }
            }
        }

        /// <summary>
        /// Takes what the actor wrote for every client so far (and empties it).
        /// </summary>
        internal MNetworkActorPackets TakeServerPackets()
        {
            MNetworkActorPackets taken = new MNetworkActorPackets(this);
            if (m_ServerPackets != null)
            {
                taken.Append(m_ServerPackets);
                m_ServerPackets.Clear();
            }
            PendingSenders.Remove(this);
            return taken;
        }

        /// <summary>
        /// What a client that doesn't have the actor yet gets: the spawn messages, then the
        /// actor's Server_MakeOnJoinSynchMessages(client) and the client's own packets, in the
        /// same spawn packet.
        /// </summary>
        internal MNetworkActorPackets MakeJoinPackets(MNetworkClient client)
        {
            Server_MakeSpawnMessages();
            MNetworkActorPackets packets = TakeServerPackets();
            MNetworkActorPackets own = client.GetOrCreateNetworkActorPackets(this);
            MNetworkActorPackets synch = Server_MakeOnJoinSynchMessages(client);
            if (synch != null && synch != own)
            {
                packets.Append(synch);
                synch.Clear();
            }
            packets.Append(client.TakeNetworkActorPackets(this));
            packets.Append(TakeServerPackets());
            return packets;
        }

        internal MNetworkActorPackets MakeTickPackets()
        {
            MNetworkActorPackets tick = TickPackets;
            Server_MakeTickMessages(tick);
            MNetworkActorPackets taken = TakeServerPackets();
            taken.Append(tick);
            tick.Clear();
            return taken;
        }

        // True on the actor's first network step.
        internal bool Server_FirstNetworkStep()
        {
            bool first = !m_NetworkSent;
            m_NetworkSent = true;
            return first;
        }

        // Whether the tick messages are due this step (SetNetworkTickRate).
        internal bool Server_TickDue()
        {
            m_NetworkTickTime += MHelpers.DeltaTime * m_NetworkTickRate * 10.0f;
            if (m_NetworkTickTime < 1.0f)
            {
                return false;
            }
            m_NetworkTickTime -= (float)Math.Floor(m_NetworkTickTime);
            return true;
        }

        /// <summary>
        /// Drops what server actors wrote since the last step (nobody receives it).
        /// </summary>
        internal static void Server_DropPendingPackets()
        {
            foreach (MNetworkActor actor in PendingSenders.ToArray())
            {
                actor.TakeServerPackets();
            }
            PendingSenders.Clear();
        }

        /// <summary>
        /// Forgets the ids and pending sends of actors that are gone.
        /// </summary>
        internal static void PruneNetworkActors()
        {
            foreach (MNetworkActor actor in new List<MNetworkActor>(NetworkActors.Values))
            {
                if (!actor.IsNetworkAlive())
                {
                    NetworkActors.Remove(actor.m_NetworkID);
                }
            }
            Interpolating.RemoveAll(a => a.IsDisposed);
            PendingSenders.RemoveAll(a => !a.IsNetworkAlive());
        }

        internal static void ResetNetworkStatics()
        {
            NetworkActors.Clear();
            PendingSenders.Clear();
            Interpolating.Clear();
            NextNetworkID = 1;
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): network packets that hold real bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ScriptingSystem
{
    /// <summary>
    /// Message ids the engine itself reads in the base client handlers.
    /// </summary>
    public enum PacketType
    {
        PVF_LOCATION = 1,
        PVF_ROTATION = 2,
        PVF_VELOCITY = 3
    }

    /// <summary>
    /// One outgoing packet: a growing byte buffer written little-endian
    /// (bool and char 1 byte, actor id 2, int/float/DWORD 4, vector 12, string length-prefixed UTF-8).
    /// </summary>
    public class MMessagePacket
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public MMessagePacket()
        {
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public bool IsEmpty
        {
            get { return stream.Length == 0; }
        }

        public byte[] GetBytes()
        {
            writer.Flush();
            return stream.ToArray();
        }

        public void Clear()
        {
            writer.Flush();
            stream.SetLength(0);
        }

        public void Append(MMessagePacket other)
        {
            if (other == null || other == this)
            {
                return;
            }
            byte[] bytes = other.GetBytes();
            writer.Write(bytes);
        }

        public void WriteByte(byte value)
        {
            writer.Write(value);
        }

        public void WriteBool(bool value)
        {
            writer.Write(value);
        }

        public void WriteUShort(ushort value)
        {
            writer.Write(value);
        }

        public void WriteInt(int value)
        {
            writer.Write(value);
        }

        public void WriteUInt(uint value)
        {
            writer.Write(value);
        }

        public void WriteFloat(float value)
        {
            writer.Write(value);
        }

        public void WriteVector(MVector value)
        {
            if (value == null)
            {
                value = new MVector();
            }
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public void WriteString(string value)
        {
            writer.Write(value ?? "");
        }

        public void WriteBytes(byte[] value)
        {
            writer.Write(value.Length);
            writer.Write(value);
        }
    }

    /// <summary>
    /// A received packet: reads the bytes back in order. Reading past the end gives 0, false or "".
    /// </summary>
    public class MReadPacketBuffer
    {
        private readonly byte[] data;
        private int position;

        public MReadPacketBuffer(byte[] bytes)
        {
            data = bytes ?? new byte[0];
        }

        public MReadPacketBuffer(MMessagePacket packet)
            : this(packet == null ? null : packet.GetBytes())
        {
        }

        public bool EndOfPacket
        {
            get { return position >= data.Length; }
        }

        /// <summary>
        /// Drops the rest of the packet (after a message nobody knows how to read).
        /// </summary>
        public void Skip()
        {
            position = data.Length;
        }

        private bool Has(int count)
        {
            if (position + count <= data.Length)
            {
                return true;
            }
            position = data.Length;
            return false;
        }

        public byte ReadByte()
        {
            if (!Has(1))
            {
                return 0;
            }
            return data[position++];
        }

        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        public ushort ReadUShort()
        {
            if (!Has(2))
            {
                return 0;
            }
            ushort value = BitConverter.ToUInt16(data, position);
            position += 2;
            return value;
        }

        public int ReadInt()
        {
            if (!Has(4))
            {
                return 0;
            }
            int value = BitConverter.ToInt32(data, position);
            position += 4;
            return value;
        }

        public uint ReadUInt()
        {
            if (!Has(4))
            {
                return 0;
            }
            uint value = BitConverter.ToUInt32(data, position);
            position += 4;
            return value;
        }

        public float ReadFloat()
        {
            if (!Has(4))
            {
                return 0.0f;
            }
            float value = BitConverter.ToSingle(data, position);
            position += 4;
            return value;
        }

        public MVector ReadVector()
        {
            float x = ReadFloat();
            float y = ReadFloat();
            float z = ReadFloat();
            return new MVector(x, y, z);
        }

        public string ReadString()
        {
            // Same 7-bit length prefix as BinaryWriter.Write(string).
            int length = 0;
            int shift = 0;
            while (true)
            {
                if (!Has(1))
                {
                    return "";
                }
                byte b = data[position++];
                length |= (b & 0x7F) << shift;
                shift += 7;
                if ((b & 0x80) == 0 || shift > 28)
                {
                    break;
                }
            }
            if (!Has(length))
            {
                return "";
            }
            string value = Encoding.UTF8.GetString(data, position, length);
            position += length;
            return value;
        }

        public byte[] ReadBytes()
        {
            int length = ReadInt();
            if (length < 0 || !Has(length))
            {
                return new byte[0];
            }
            byte[] value = new byte[length];
            Array.Copy(data, position, value, 0, length);
            position += length;
            return value;
        }
    }

    /// <summary>
    /// The packets of one actor for one send: spawn, reliable and unreliable, plus the last values
    /// the actor's tick messages sent (the actor code keeps those itself).
    /// </summary>
    public class MNetworkActorPackets
    {
        private readonly MMessagePacket spawnPacket = new MMessagePacket();
        private readonly MMessagePacket reliablePacket = new MMessagePacket();
        private readonly MMessagePacket unreliablePacket = new MMessagePacket();

        private MVector lastSentLocation = new MVector();
        private MVector lastSentRotation = new MVector();
        private MVector lastSentVelocity = new MVector();

        // Each keeps a copy of what it is given, not the actor's live vector.
        public MVector m_LastSentLocation
        {
            get { return lastSentLocation; }
            set { lastSentLocation = new MVector(value); }
        }

        public MVector m_LastSentRotation
        {
            get { return lastSentRotation; }
            set { lastSentRotation = new MVector(value); }
        }

        public MVector m_LastSentVelocity
        {
            get { return lastSentVelocity; }
            set { lastSentVelocity = new MVector(value); }
        }

        public MNetworkActorPackets()
        {
        }

        public MNetworkActorPackets(MNetworkActor actor)
        {
            Actor = actor;
        }

        /// <summary>The actor these packets are about (may be null for a loose set).</summary>
        public MNetworkActor Actor { get; set; }

        public MMessagePacket GetMessagePacket(int packetKind)
        {
            switch (packetKind)
            {
                case MNetworkActor.PACKET_SPAWN:
                    return spawnPacket;
                case MNetworkActor.PACKET_UNRELIABLE:
                    return unreliablePacket;
                default:
                    return reliablePacket;
            }
        }

        public bool IsEmpty
        {
            get { return spawnPacket.IsEmpty && reliablePacket.IsEmpty && unreliablePacket.IsEmpty; }
        }

        public void Clear()
        {
            spawnPacket.Clear();
            reliablePacket.Clear();
            unreliablePacket.Clear();
        }

        /// <summary>
        /// Adds the bytes of another set, kind by kind (the other set is left as it is).
        /// </summary>
        public void Append(MNetworkActorPackets other)
        {
            if (other == null || other == this)
            {
                return;
            }
            spawnPacket.Append(other.spawnPacket);
            reliablePacket.Append(other.reliablePacket);
            unreliablePacket.Append(other.unreliablePacket);
        }

        /// <summary>
        /// Puts the spawn, reliable and unreliable bytes into a frame.
        /// </summary>
        internal void WriteTo(MMessagePacket frame)
        {
            frame.WriteBytes(spawnPacket.GetBytes());
            frame.WriteBytes(reliablePacket.GetBytes());
            frame.WriteBytes(unreliablePacket.GetBytes());
        }

        /// <summary>
        /// Hands the bytes that WriteTo put in a frame to an actor's client handlers, message by
        /// message: the spawn bytes through Client_HandleSpawnMessage, then the reliable and
        /// unreliable bytes through Client_HandleTickMessage.
        /// </summary>
        internal static void DeliverFrom(MReadPacketBuffer frame, MNetworkActor target)
        {
            for (int kind = 0; kind < 3; kind++)
            {
                MReadPacketBuffer packet = new MReadPacketBuffer(frame.ReadBytes());
                if (target != null)
                {
                    MNetworkActor.Client_ReadMessages(target, packet, kind == 0);
                }
            }
        }
    }

    /// <summary>
    /// Connection statistics; the stand-in keeps none, so every count stays 0.
    /// </summary>
    public class MRakNetStatisticsStruct
    {
        public uint acknowlegementBitsSent;
        public uint acknowlegementsPending;
        public uint acknowlegementsReceived;
        public uint acknowlegementsSent;
        public uint bitsReceived;
        public uint bitsWithBadCRCReceived;
        public uint connectionStartTime;
        public uint duplicateAcknowlegementsReceived;
        public uint duplicateMessagesReceived;
        public uint encryptionBitsSent;
        public uint internalOutputQueueSize;
        public uint invalidMessagesReceived;
        public uint messageDataBitsResent;
        public uint messageDataBitsSent0;
        public uint messageDataBitsSent1;
        public uint messageDataBitsSent2;
        public uint messageDataBitsSent3;
        public uint messageResends;
        public uint messageSendBuffer0;
        public uint messageSendBuffer1;
        public uint messageSendBuffer2;
        public uint messageSendBuffer3;
        public uint messageTotalBitsSent0;
        public uint messageTotalBitsSent1;
        public uint messageTotalBitsSent2;
        public uint messageTotalBitsSent3;
        public uint messagesOnResendQueue;
        public uint messagesReceived;
        public uint messagesSent0;
        public uint messagesSent1;
        public uint messagesSent2;
        public uint messagesSent3;
        public uint messagesTotalBitsResent;
        public uint messagesWaitingForReassembly;
        public uint numberOfSplitMessages;
        public uint numberOfUnsplitMessages;
        public uint orderedMessagesOutOfOrder;
        public uint packetsContainingOnlyAcknowlegements;
        public uint packetsContainingOnlyAcknowlegementsAndResends;
        public uint packetsReceived;
        public uint packetsSent;
        public uint packetsWithBadCRCReceived;
        public uint sequencedMessagesInOrder;
        public uint sequencedMessagesOutOfOrder;
        public uint totalBitsSent;
        public uint totalSplits;
        public uint windowSize;
    }
}

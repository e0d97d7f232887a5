// Stand-in for the game engine's scripting API (not the engine): the network layer's transport, frames over TCP on this machine's loopback address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ScriptingSystem
{
    /// <summary>
    /// What a frame carries: its first byte.
    /// </summary>
    internal enum NetFrame : byte
    {
        // client to server
        Hello = 1,
        Ready = 2,
        ClientData = 3,
        Key = 4,
        Mouse = 5,
        Say = 6,
        // server to client
        Map = 10,
        Refuse = 11,
        Spawn = 12,
        Data = 13,
        Remove = 14,
        Text = 15,
        // the actors as they stood when the client joined have all been sent
        Synched = 16
    }

    /// <summary>
    /// One TCP connection carrying frames (a 4-byte length, then the bytes). Nothing blocks:
    /// Receive takes what has arrived; a closed or failed connection is IsClosed.
    /// </summary>
    internal sealed class NetConnection
    {
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        byte[] buffer = new byte[4096];
        int filled;

        internal NetConnection(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
        }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// Connects to a port of this machine; any other address is refused.
        /// </summary>
        public static NetConnection Connect(string host, int port)
        {
            IPAddress address;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                address = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(host, out address) || !IPAddress.IsLoopback(address))
            {
                throw new SocketException((int)SocketError.HostUnreachable);
            }
            TcpClient tcp = new TcpClient(address.AddressFamily);
            try
            {
                tcp.Connect(address, port);
            }
            catch (SocketException)
            {
                tcp.Close();
                throw;
            }
            return new NetConnection(tcp);
        }

        public static MMessagePacket Frame(NetFrame kind)
        {
            MMessagePacket frame = new MMessagePacket();
            frame.WriteByte((byte)kind);
            return frame;
        }

        public void Send(MMessagePacket frame)
        {
            if (IsClosed)
            {
                return;
            }
            byte[] bytes = frame.GetBytes();
            try
            {
                stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                Close();
            }
        }

        /// <summary>
        /// The whole frames that have arrived, in order.
        /// </summary>
        public List<byte[]> Receive()
        {
            List<byte[]> frames = new List<byte[]>();
            try
            {
                while (!IsClosed && tcp.Client.Poll(0, SelectMode.SelectRead))
                {
                    if (buffer.Length - filled < 4096)
                    {
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
                    int read = stream.Read(buffer, filled, buffer.Length - filled);
                    if (read == 0)
                    {
                        Close();
                    }
                    filled += read;
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                Close();
            }
            int start = 0;
            while (filled - start >= 4)
            {
                int length = BitConverter.ToInt32(buffer, start);
                if (filled - start - 4 < length)
                {
                    break;
                }
                byte[] frame = new byte[length];
                Array.Copy(buffer, start + 4, frame, 0, length);
                frames.Add(frame);
                start += 4 + length;
            }
            Array.Copy(buffer, start, buffer, 0, filled - start);
            filled -= start;
            return frames;
        }

        public void Close()
        {
            IsClosed = true;
            tcp.Close();
        }
    }
}

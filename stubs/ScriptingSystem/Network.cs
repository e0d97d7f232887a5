// Stand-in for the game engine's scripting API (not the engine): the server, its client and the network clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ScriptingSystem
{
    /// <summary>
    /// Network input handlers the engine calls on a client's avatar.
    /// </summary>
    public partial class MActor
    {
        public virtual void Server_HandleNetworkKeyInput(bool isDown, int NetworkKeyHandle)
        {
        }

        public virtual void Server_HandleNetworkMouseUpdate(float mouseYaw, float mousePitch)
        {
        }
    }

    /// <summary>
    /// A player connected to the server. ServerNetworkClient is the local player of the listen
    /// server (IsServer true); the others joined from another process (MClient.Connect).
    /// </summary>
    public class MNetworkClient
    {
        static MNetworkClient serverClient;
        static readonly List<MNetworkClient> Clients = new List<MNetworkClient>();

        readonly Dictionary<MNetworkActor, MNetworkActorPackets> actorPackets = new Dictionary<MNetworkActor, MNetworkActorPackets>();
        readonly MRakNetStatisticsStruct statistics = new MRakNetStatisticsStruct();

        public MNetworkClient(string name, bool isServer, uint networkID)
        {
            m_Name = name ?? "";
            IsServer = isServer;
            NetworkID = networkID;
            ClientUserData = "";
        }

        /// <summary>
        /// The local player; its name is the main config's PlayerName ("Player" when empty).
        /// </summary>
        public static MNetworkClient ServerNetworkClient
        {
            get
            {
                if (serverClient == null)
                {
                    serverClient = new MNetworkClient(ConfiguredPlayerName(), true, 0);
                    serverClient.Authorized = true;
                    Clients.Insert(0, serverClient);
                }
                return serverClient;
            }
        }

        internal static string ConfiguredPlayerName()
        {
            string name = "";
            MConfigFile config = MConfigFile.MainConfig;
            if (config != null)
            {
                name = config.GetString("PlayerName") ?? "";
            }
            return name.Length > 0 ? name : "Player";
        }

        public static List<MNetworkClient> GetNetworkClients()
        {
            List<MNetworkClient> clients = new List<MNetworkClient>();
            clients.Add(ServerNetworkClient);
            foreach (MNetworkClient client in Clients)
            {
                if (client != serverClient)
                {
                    clients.Add(client);
                }
            }
            return clients;
        }

        internal static void ResetStatics()
        {
            serverClient = null;
            Clients.Clear();
        }

        internal static void AddClient(MNetworkClient client)
        {
            Clients.Add(client);
        }

        internal static void RemoveClient(MNetworkClient client)
        {
            Clients.Remove(client);
        }

        // A remote client's connection; Joined once it has loaded the map (it then gets the actors
        // in Spawned, by network id), Synched once it has had them all.
        internal NetConnection Connection;
        internal bool Joined;
        internal bool Synched;
        internal readonly Dictionary<ushort, MNetworkActor> Spawned = new Dictionary<ushort, MNetworkActor>();

        public string m_Name;

        public bool IsServer { get; private set; }

        public uint NetworkID { get; private set; }

        public bool IsAdministrator { get; set; }

        public MActor ActorAvatar { get; set; }

        public bool Authorized { get; private set; }

        public string ClientUserData { get; set; }

        public void Authorize(bool allow)
        {
            Authorized = allow;
        }

        /// <summary>
        /// This client's own packets for an actor (join synch, messages for this client only);
        /// they are sent with the next network step.
        /// </summary>
        public MNetworkActorPackets GetOrCreateNetworkActorPackets(MNetworkActor actor)
        {
            MNetworkActorPackets packets;
            if (!actorPackets.TryGetValue(actor, out packets))
            {
                packets = new MNetworkActorPackets(actor);
                actorPackets[actor] = packets;
            }
            return packets;
        }

        /// <summary>
        /// Takes this client's packets for an actor (and forgets them).
        /// </summary>
        public MNetworkActorPackets TakeNetworkActorPackets(MNetworkActor actor)
        {
            MNetworkActorPackets taken = new MNetworkActorPackets(actor);
            MNetworkActorPackets packets;
            if (actor != null && actorPackets.TryGetValue(actor, out packets))
            {
                taken.Append(packets);
                actorPackets.Remove(actor);
            }
            return taken;
        }

        internal void DropPackets()
        {
            actorPackets.Clear();
        }

        public MRakNetStatisticsStruct GetServerStatistics()
        {
            return statistics;
        }

        public override string ToString()
        {
            return m_Name;
        }
    }

    /// <summary>
    /// The server in this process. A multiplayer server listens on the main config's
    /// DefaultServerPort of the loopback address for clients of other processes. Client data is
    /// read back, in the order written, inside LogicCore.Server_ProcessClientMessage on the next
    /// PreWorldTick (the local player's from MClient, a remote player's from its connection).
    /// </summary>
    public static class MServer
    {
        static string mapName = "";
        static bool mapLoaded;
        static bool reloadPending;
        static string sessionName;
        static MReadPacketBuffer clientData;
        static string broadcastName = "";
        static TcpListener listener;
        static UdpClient broadcastSocket;
        static uint nextClientID = 1;
        static readonly List<MNetworkClient> remoteClients = new List<MNetworkClient>();

        public static bool IsMultiplayer { get; private set; }

        /// <summary>
        /// The main config's ServerName ("Server" when empty).
        /// </summary>
        public static string SessionName
        {
            get
            {
                if (sessionName == null)
                {
                    LoadPreferences();
                }
                return sessionName;
            }
            set { sessionName = value ?? ""; }
        }

        /// <summary>The map the server runs ("" before any).</summary>
        public static string MapName
        {
            get { return mapName; }
        }

        public static bool IsBroadcasting { get; private set; }

        internal static bool IsListening
        {
            get { return listener != null; }
        }

        public static void LoadPreferences()
        {
            string name = "";
            MConfigFile config = MConfigFile.MainConfig;
            if (config != null)
            {
                name = config.GetString("ServerName") ?? "";
            }
            sessionName = name.Length > 0 ? name : "Server";
            MNetworkClient.ServerNetworkClient.m_Name = MNetworkClient.ConfiguredPlayerName();
        }

        /// <summary>
        /// Starts the server on a map: the logic core loads it (Engine.LoadMap(map, true)); a
        /// multiplayer server listens for clients, and the clients it has load the map too.
        /// </summary>
        public static void NewMap(string map, bool multiplayer)
        {
            reloadPending = false;
            IsMultiplayer = multiplayer;
            mapName = map ?? "";
            mapLoaded = false;
            Engine.LoadMap(mapName, true);
            MNetworkActor.PruneNetworkActors();
            if (!IsMultiplayer)
            {
                StopListening();
                return;
            }
            Listen();
            foreach (MNetworkClient client in remoteClients)
            {
                if (client.Authorized)
                {
                    SendMap(client);
                }
            }
        }

        /// <summary>
        /// Loads the current map again at the start of the next frame (PreWorldTick), since the
        /// game asks for it in the middle of a world tick.
        /// </summary>
        public static void ReloadMap()
        {
            reloadPending = true;
        }

        /// <summary>The logic core tells the server its map is in place.</summary>
        public static void LoadedNewMap()
        {
            mapLoaded = true;
        }

        public static bool IsMapLoaded(string map)
        {
            return mapLoaded && SameMap(map, mapName);
        }

        static bool SameMap(string a, string b)
        {
            return string.Equals(PlainMapName(a), PlainMapName(b), StringComparison.OrdinalIgnoreCase);
        }

        static string PlainMapName(string map)
        {
            string name = (map ?? "").Trim().Replace('\\', '/');
            int slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                name = name.Substring(0, dot);
            }
            return name;
        }

        /// <summary>
        /// Stops the server: no map, single player, its worlds no longer server worlds; remote
        /// clients are dropped.
        /// </summary>
        public static void Disconnect()
        {
            foreach (MWorld world in MWorld.AllWorlds)
            {
                world.IsServer = false;
            }
            reloadPending = false;
            mapLoaded = false;
            mapName = "";
            IsMultiplayer = false;
            StopListening();
            StopServerBroadcasting();
        }

        static void Listen()
        {
            if (listener != null)
            {
                return;
            }
            int port = MConfigFile.MainConfig.GetInt("DefaultServerPort");
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
            }
            catch (SocketException e)
            {
                listener = null;
                Console.WriteLine("Can't listen on port " + port + ": " + e.Message);
            }
        }

        static void StopListening()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            foreach (MNetworkClient client in remoteClients)
            {
                client.Connection.Close();
                MNetworkClient.RemoveClient(client);
            }
            remoteClients.Clear();
        }

        /// <summary>
        /// Prints a game message (client null: to everybody) as one line on standard output; a
        /// remote client's line goes to its process.
        /// </summary>
        public static void SendGameMessage(MNetworkClient client, string text)
        {
            if (client == null || client.Connection == null)
            {
                Console.WriteLine(text ?? "");
            }
            MMessagePacket frame = NetConnection.Frame(NetFrame.Text);
            frame.WriteString(text ?? "");
            foreach (MNetworkClient remote in remoteClients)
            {
                if (remote.Authorized && (client == null || client == remote))
                {
                    remote.Connection.Send(frame);
                }
            }
        }

        /// <summary>
        /// A chat line from a client to everybody.
        /// </summary>
        internal static void SendChatLine(MNetworkClient client, string text)
        {
            string from = client != null ? client.m_Name : SessionName;
            SendGameMessage(null, from + ": " + text);
        }

        public static void Kick(MNetworkClient client)
        {
            if (client == null || client.IsServer)
            {
                return;
            }
            Drop(client);
        }

        // A remote client leaves: its connection closes and the logic core hears of it.
        static void Drop(MNetworkClient client)
        {
            if (client.Connection != null)
            {
                client.Connection.Close();
            }
            remoteClients.Remove(client);
            MNetworkClient.RemoveClient(client);
            LogicCore core = Engine.Core;
            if (core != null && client.Authorized)
            {
                core.NetworkClientLeft(client);
            }
        }

        public static void RestartClients()
        {
        }

        /// <summary>
        /// Answers the LAN discovery queries that have come (MClient.TalkToServers) with the
        /// server's address, port and broadcast name.
        /// </summary>
        public static void ListenForClient(bool block)
        {
            while (broadcastSocket != null && broadcastSocket.Available > 0)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
                try
                {
                    broadcastSocket.Receive(ref from);
                    MMessagePacket answer = new MMessagePacket();
                    answer.WriteString(IPAddress.Loopback.ToString());
                    answer.WriteUShort((ushort)MConfigFile.MainConfig.GetInt("DefaultServerPort"));
                    answer.WriteString(broadcastName);
                    byte[] bytes = answer.GetBytes();
                    broadcastSocket.Send(bytes, bytes.Length, from);
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>
        /// LAN discovery answers on the loopback address only: a UDP socket on 127.0.0.1:port.
        /// </summary>
        public static void SetupServerBroadcasting(ushort port, string name)
        {
            StopServerBroadcasting();
            broadcastName = name ?? "";
            try
            {
                broadcastSocket = new UdpClient();
                broadcastSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                broadcastSocket.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
                IsBroadcasting = true;
            }
            catch (SocketException e)
            {
                StopServerBroadcasting();
                Console.WriteLine("Can't answer LAN queries on port " + port + ": " + e.Message);
            }
        }

        public static void StopServerBroadcasting()
        {
            if (broadcastSocket != null)
            {
                broadcastSocket.Close();
                broadcastSocket = null;
            }
            IsBroadcasting = false;
        }

        /// <summary>
        /// Start of the frame: a pending map reload, then what has come from remote clients
        /// (joining, client data, keys, mouse, chat), then the local client's data written since
        /// the last call, message by message, through LogicCore.Server_ProcessClientMessage.
        /// </summary>
        public static void PreWorldTick()
        {
            if (reloadPending && mapName.Length > 0)
            {
                NewMap(mapName, IsMultiplayer);
            }

            LogicCore core = Engine.Core;
            while (listener != null && listener.Pending())
            {
                MNetworkClient client = new MNetworkClient("", false, nextClientID++);
                client.Connection = new NetConnection(listener.AcceptTcpClient());
                remoteClients.Add(client);
            }
            foreach (MNetworkClient client in remoteClients.ToArray())
            {
                foreach (byte[] bytes in client.Connection.Receive())
                {
                    if (core != null)
                    {
                        ReceiveFrame(core, client, new MReadPacketBuffer(bytes));
                    }
                }
                if (client.Connection.IsClosed && remoteClients.Contains(client))
                {
                    Drop(client);
                }
            }

            foreach (MClient.ClientMessage message in MClient.TakeClientData())
            {
                if (message.HasType && core != null)
                {
                    ProcessClientMessage(core, MNetworkClient.ServerNetworkClient, message.Type, message.Data);
                }
            }
        }

        static void ProcessClientMessage(LogicCore core, MNetworkClient client, byte type, byte[] data)
        {
            clientData = new MReadPacketBuffer(data);
            try
            {
                core.Server_ProcessClientMessage(client, type);
            }
            finally
            {
                clientData = null;
            }
        }

        static void ReceiveFrame(LogicCore core, MNetworkClient client, MReadPacketBuffer frame)
        {
            NetFrame kind = (NetFrame)frame.ReadByte();
            if (kind == NetFrame.Hello)
            {
                client.m_Name = frame.ReadString();
                string refusal = core.NetworkClientAuthorize(client);
                if (!mapLoaded || !client.Authorized || !string.IsNullOrEmpty(refusal))
                {
                    MMessagePacket refuse = NetConnection.Frame(NetFrame.Refuse);
                    refuse.WriteString(!string.IsNullOrEmpty(refusal) ? refusal : mapLoaded ? "not allowed to join" : "no game is running");
                    client.Connection.Send(refuse);
                    client.Authorize(false);
                    Drop(client);
                    return;
                }
                MNetworkClient.AddClient(client);
                SendMap(client);
                return;
            }
            if (!client.Authorized)
            {
                return;
            }
            MActor avatar = client.ActorAvatar;
            switch (kind)
            {
                case NetFrame.Ready:
                    client.Joined = true;
                    core.NetworkClientJoined(client);
                    break;
                case NetFrame.ClientData:
                    byte type = frame.ReadByte();
                    ProcessClientMessage(core, client, type, frame.ReadBytes());
                    break;
                case NetFrame.Key:
                    bool isDown = frame.ReadBool();
                    int handle = frame.ReadInt();
                    if (avatar != null)
                    {
                        avatar.Server_HandleNetworkKeyInput(isDown, handle);
                    }
                    break;
                case NetFrame.Mouse:
                    float yaw = frame.ReadFloat();
                    float pitch = frame.ReadFloat();
                    if (avatar != null)
                    {
                        avatar.Server_HandleNetworkMouseUpdate(yaw, pitch);
                    }
                    break;
                case NetFrame.Say:
                    Said(core, client, frame.ReadString());
                    break;
            }
        }

        // A client says text: "/command" is a console command for the server, anything else a
        // chat line to all.
        internal static void Said(LogicCore core, MNetworkClient client, string text)
        {
            if (text.StartsWith("/"))
            {
                core.ProcessConsoleCommand(client, text.Substring(1));
            }
            else if (text.Trim().Length > 0)
            {
                SendChatLine(client, text);
            }
        }

        // Tells a client the map (and its id); it loads it and answers Ready.
        static void SendMap(MNetworkClient client)
        {
            client.Joined = false;
            client.Synched = false;
            client.Spawned.Clear();
            client.DropPackets();
            MMessagePacket frame = NetConnection.Frame(NetFrame.Map);
            frame.WriteUInt(client.NetworkID);
            frame.WriteString(mapName);
            client.Connection.Send(frame);
        }

        /// <summary>
        /// End of the frame, the network step: each joined client gets the spawn messages and join
        /// synch of the live network actors it doesn't have yet (by m_NetworkSynchOrder), what
        /// the others wrote since the last step and their due tick messages, its own packets,
        /// and the removal of those that are gone. What nobody receives is dropped.
        /// </summary>
        public static void PostWorldTick()
        {
            List<MNetworkClient> joined = remoteClients.FindAll(c => c.Joined);
            if (joined.Count > 0)
            {
                SendActors(joined);
            }
            foreach (MNetworkClient client in joined)
            {
                if (!client.Synched)
                {
                    client.Synched = true;
                    client.Connection.Send(NetConnection.Frame(NetFrame.Synched));
                }
            }
            MNetworkActor.Server_DropPendingPackets();
            MNetworkClient.ServerNetworkClient.DropPackets();
            MClient.Flush();
        }

        static void SendActors(List<MNetworkClient> joined)
        {
            List<MNetworkActor> actors = new List<MNetworkActor>();
            foreach (MWorld world in MWorld.AllWorlds)
            {
                foreach (MActor actor in world.MActors)
                {
                    MNetworkActor networkActor = actor as MNetworkActor;
                    if (world.IsServer && networkActor != null && networkActor.IsNetworked && networkActor.IsNetworkAlive())
                    {
                        actors.Add(networkActor);
                    }
                }
            }
            foreach (MNetworkActor actor in actors.OrderBy(a => a.m_NetworkSynchOrder))
            {
                ushort id = actor.objectID;
                bool fresh = actor.Server_FirstNetworkStep();
                MNetworkActorPackets written = actor.TakeServerPackets();
                if (actor.Server_TickDue() && joined.Exists(c => c.Spawned.ContainsKey(id)))
                {
                    written.Append(actor.MakeTickPackets());
                }
                foreach (MNetworkClient client in joined)
                {
                    MNetworkActorPackets packets;
                    if (!client.Spawned.ContainsKey(id))
                    {
                        client.Spawned[id] = actor;
                        if (fresh && actor.ServerSupressFirstSpawnPackets)
                        {
                            continue;
                        }
                        MMessagePacket spawn = NetConnection.Frame(NetFrame.Spawn);
                        spawn.WriteUShort(id);
                        spawn.WriteString(actor.GetType().FullName);
                        spawn.WriteString(actor.SpawnByName && actor.MapKey != null ? actor.MapKey : "");
                        actor.MakeJoinPackets(client).WriteTo(spawn);
                        client.Connection.Send(spawn);
                        if (!fresh)
                        {
                            continue;
                        }
                        packets = written;
                    }
                    else
                    {
                        packets = new MNetworkActorPackets(actor);
                        packets.Append(written);
                        packets.Append(client.TakeNetworkActorPackets(actor));
                    }
                    if (!packets.IsEmpty)
                    {
                        client.Connection.Send(DataFrame(id, packets));
                    }
                }
            }
            foreach (MNetworkClient client in joined)
            {
                foreach (KeyValuePair<ushort, MNetworkActor> spawned in new List<KeyValuePair<ushort, MNetworkActor>>(client.Spawned))
                {
                    if (!spawned.Value.IsNetworkAlive() || spawned.Value.objectID != spawned.Key)
                    {
                        client.Spawned.Remove(spawned.Key);
                        MMessagePacket remove = NetConnection.Frame(NetFrame.Remove);
                        remove.WriteUShort(spawned.Key);
                        client.Connection.Send(remove);
                    }
                }
            }
        }

        // What an actor wrote, for its copy on a client.
        internal static MMessagePacket DataFrame(ushort id, MNetworkActorPackets packets)
        {
            MMessagePacket data = NetConnection.Frame(NetFrame.Data);
            data.WriteUShort(id);
            packets.WriteTo(data);
            return data;
        }

        internal static void ResetStatics()
        {
            StopListening();
            StopServerBroadcasting();
            mapName = "";
            mapLoaded = false;
            reloadPending = false;
            sessionName = null;
            clientData = null;
            broadcastName = "";
            nextClientID = 1;
            IsMultiplayer = false;
            MNetworkActor.ResetNetworkStatics();
        }

        // ---- client data read back ----

        public static bool ReadBoolClientData()
        {
            return clientData != null && clientData.ReadBool();
        }

        public static int ReadIntClientData()
        {
            return clientData != null ? clientData.ReadInt() : 0;
        }

        public static float ReadFloatClientData()
        {
            return clientData != null ? clientData.ReadFloat() : 0.0f;
        }

        public static MVector ReadVectorClientData()
        {
            return clientData != null ? clientData.ReadVector() : new MVector();
        }

        public static string ReadStringClientData()
        {
            return clientData != null ? clientData.ReadString() : "";
        }

        public static ushort ReadNetworkActorIDClientData()
        {
            return clientData != null ? clientData.ReadUShort() : MNetworkActor.NoNetworkID;
        }
    }

    /// <summary>
    /// The local player's client. Connect joins a server of another process over the loopback
    /// address ("address" or "address:port"; the port defaults to the main config's
    /// DefaultServerPort), or replays a recording ("NAME.rec"). While it is not connected, its
    /// data goes to the server in this process.
    /// </summary>
    public static class MClient
    {
        internal class ClientMessage
        {
            public byte Type;
            public bool HasType;
            public byte[] Data;
            public MMessagePacket Packet = new MMessagePacket();
        }

        static readonly List<ClientMessage> outgoing = new List<ClientMessage>();
        static readonly List<MNetworkActorPackets> recordingPackets = new List<MNetworkActorPackets>();
        static readonly List<string[]> servers = new List<string[]>();
        static readonly Queue<byte[]> incoming = new Queue<byte[]>();
        static NetConnection server;
        static bool synching;
        static string serverAddress = "";
        static uint myServerID;
        static MWorld clientWorld;
        static bool connectedCalled;
        static BinaryWriter recording;
        static float recordingStart;
        static BinaryReader playback;
        static UdpClient broadcastSocket;
        static int broadcastPort;

        public static bool IsConnected
        {
            get { return server != null || playback != null; }
        }

        public static string LastError { get; private set; }

        internal static bool IsRecording
        {
            get { return recording != null; }
        }

        internal static bool IsPlayback
        {
            get { return playback != null; }
        }

        // The local data goes to a server of another process (it is sent at the frame's end).
        internal static List<ClientMessage> TakeClientData()
        {
            if (IsConnected)
            {
                return new List<ClientMessage>();
            }
            List<ClientMessage> taken = new List<ClientMessage>(outgoing);
            outgoing.Clear();
            foreach (ClientMessage message in taken)
            {
                message.Data = message.Packet.GetBytes();
            }
            return taken;
        }

        internal static void ResetStatics()
        {
            Disconnect();
            StopClientBroadcasting();
            outgoing.Clear();
            servers.Clear();
            LastError = null;
        }

        static MMessagePacket Current()
        {
            if (outgoing.Count == 0)
            {
                // Data written before any message type is dropped by the server.
                outgoing.Add(new ClientMessage());
            }
            return outgoing[outgoing.Count - 1].Packet;
        }

        /// <summary>
        /// Joins a server of this machine: it authorizes the player, then tells the map, which
        /// the client loads (then Client_ConnectedToServer); an address that doesn't answer
        /// fails plainly. "NAME.rec" replays a recording of the game module's Recordings folder.
        /// </summary>
        public static bool Connect(string address)
        {
            Disconnect();
            address = (address ?? "").Trim();
            if (address.EndsWith(".rec", StringComparison.OrdinalIgnoreCase))
            {
                string path = address;
                if (!MHelpers.FindFile(ref path, "Recordings"))
                {
                    return Fail(address, "no such recording");
                }
                playback = new BinaryReader(File.OpenRead(path));
                MHelpers.PlaybackTime = 0;
                serverAddress = address;
                return true;
            }
            string host = address;
            int port = MConfigFile.MainConfig.GetInt("DefaultServerPort");
            int colon = address.LastIndexOf(':');
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
            {
                host = address.Substring(0, colon);
            }
            try
            {
                server = NetConnection.Connect(host, port);
            }
            catch (SocketException e)
            {
                return Fail(address, e.Message);
            }
            MServer.Disconnect();
            serverAddress = address;
            if (MConfigFile.MainConfig.GetBool("RecordGame"))
            {
                string folder = MHelpers.ResolveMediaPath(MConfigFile.MainConfig.GetString("SearchPath") + "/" + MHelpers.GameModuleName + "/Recordings");
                Directory.CreateDirectory(folder);
                recording = new BinaryWriter(File.Create(folder + "/" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".rec"));
                recordingStart = MHelpers.Seconds;
            }
            MMessagePacket hello = NetConnection.Frame(NetFrame.Hello);
            hello.WriteString(MNetworkClient.ConfiguredPlayerName());
            server.Send(hello);
            return true;
        }

        static bool Fail(string address, string reason)
        {
            LastError = "Can't connect to " + address + ": " + reason + ".";
            Console.WriteLine(LastError);
            return false;
        }

        /// <summary>
        /// Leaves the server (or the replay) without Client_LostServer.
        /// </summary>
        public static void Disconnect()
        {
            if (server != null)
            {
                server.Close();
                server = null;
            }
            if (recording != null)
            {
                recording.Close();
                recording = null;
            }
            if (playback != null)
            {
                playback.Close();
                playback = null;
            }
            recordingPackets.Clear();
            incoming.Clear();
            connectedCalled = false;
            myServerID = 0;
            clientWorld = null;
        }

        // The server is gone (closed, kicked, refused) or the replay has ended.
        static void Lost()
        {
            Disconnect();
            LogicCore core = Engine.Core;
            if (core != null)
            {
                core.Client_LostServer();
            }
        }

        /// <summary>
        /// Advances client-side interpolations by the frame's DeltaTime, then hands on what the
        /// server sent (or the replay holds up to PlaybackTime).
        /// </summary>
        public static void Tick()
        {
            MNetworkActor.UpdateInterpolations(MHelpers.DeltaTime);
            if (playback != null)
            {
                MHelpers.PlaybackTime += MHelpers.DeltaTime;
                while (playback != null)
                {
                    if (playback.BaseStream.Position >= playback.BaseStream.Length)
                    {
                        Lost();
                        return;
                    }
                    if (playback.ReadSingle() > MHelpers.PlaybackTime)
                    {
                        playback.BaseStream.Position -= 4;
                        return;
                    }
                    Receive(playback.ReadBytes(playback.ReadInt32()));
                }
            }
            if (server == null)
            {
                return;
            }
            ReceiveAll();
            if (server != null && server.IsClosed)
            {
                Lost();
            }
        }

        // Hands on what the server has sent, in order.
        static void ReceiveAll()
        {
            foreach (byte[] frame in server.Receive())
            {
                incoming.Enqueue(frame);
            }
            while (incoming.Count > 0 && server != null)
            {
                byte[] frame = incoming.Dequeue();
                Record(frame);
                Receive(frame);
            }
        }

        static void Record(byte[] frame)
        {
            if (recording != null)
            {
                recording.Write(MHelpers.Seconds - recordingStart);
                recording.Write(frame.Length);
                recording.Write(frame);
            }
        }

        static void Receive(byte[] bytes)
        {
            MReadPacketBuffer frame = new MReadPacketBuffer(bytes);
            LogicCore core = Engine.Core;
            switch ((NetFrame)frame.ReadByte())
            {
                case NetFrame.Map:
                    myServerID = frame.ReadUInt();
                    clientWorld = Engine.LoadMap(frame.ReadString(), false);
                    if (server != null && core != null && Engine.Core == core)
                    {
                        if (!connectedCalled)
                        {
                            connectedCalled = true;
                            core.Client_ConnectedToServer(serverAddress);
                        }
                        // The world is as the server's once it has sent its actors (as the
                        // engine's loading screen waits): they come before the next tick.
                        synching = true;
                        server.Send(NetConnection.Frame(NetFrame.Ready));
                        DateTime end = DateTime.Now.AddSeconds(10);
                        while (synching && server != null && !server.IsClosed && DateTime.Now < end)
                        {
                            System.Threading.Thread.Sleep(1);
                            ReceiveAll();
                        }
                    }
                    break;
                case NetFrame.Synched:
                    synching = false;
                    break;
                case NetFrame.Refuse:
                    Fail(serverAddress, frame.ReadString());
                    Disconnect();
                    break;
                case NetFrame.Spawn:
                    ushort id = frame.ReadUShort();
                    string className = frame.ReadString();
                    MNetworkActorPackets.DeliverFrom(frame, Spawn(id, className, frame.ReadString()));
                    break;
                case NetFrame.Data:
                    MNetworkActorPackets.DeliverFrom(frame, MNetworkActor.FindFromID(frame.ReadUShort()));
                    break;
                case NetFrame.Remove:
                    MNetworkActor gone = MNetworkActor.FindFromID(frame.ReadUShort());
                    if (gone != null)
                    {
                        gone.Destroy();
                    }
                    break;
                case NetFrame.Text:
                    Console.WriteLine(frame.ReadString());
                    break;
            }
        }

        // The client's copy of a server actor: the map's own (by its name in the map) or a new one
        // of its class, under the server's network id.
        static MNetworkActor Spawn(ushort id, string className, string mapKey)
        {
            MWorld world = clientWorld;
            if (world == null)
            {
                return null;
            }
            MNetworkActor actor = null;
            if (mapKey.Length > 0)
            {
                foreach (MActor a in world.MActors)
                {
                    if (a is MNetworkActor && ((MNetworkActor)a).MapKey == mapKey)
                    {
                        actor = (MNetworkActor)a;
                    }
                }
            }
            if (actor == null)
            {
                actor = MHelpers.CreateActor(world, className) as MNetworkActor;
            }
            if (actor != null)
            {
                actor.objectID = id;
            }
            return actor;
        }

        /// <summary>
        /// Sends what the client wrote this frame (client data, keys, mouse, chat) to the server,
        /// and writes the actors' recording packets into the recording.
        /// </summary>
        internal static void Flush()
        {
            foreach (MNetworkActorPackets written in recordingPackets)
            {
                Record(MServer.DataFrame(written.Actor.objectID, written).GetBytes());
            }
            recordingPackets.Clear();
            if (server == null)
            {
                return;
            }
            foreach (ClientMessage message in outgoing)
            {
                if (message.HasType)
                {
                    MMessagePacket frame = NetConnection.Frame(NetFrame.ClientData);
                    frame.WriteByte(message.Type);
                    frame.WriteBytes(message.Packet.GetBytes());
                    server.Send(frame);
                }
            }
            outgoing.Clear();
        }

        // A frame for the server after the client data written before it; false while not
        // connected to one.
        internal static bool SendToServer(MMessagePacket frame)
        {
            if (!IsConnected)
            {
                return false;
            }
            Flush();
            if (server != null)
            {
                server.Send(frame);
            }
            return true;
        }

        // An actor's packet for the recording (GetClientRecordingPacket), written at the frame's end.
        internal static MMessagePacket RecordingPacket(MNetworkActor actor)
        {
            MNetworkActorPackets packets = new MNetworkActorPackets(actor);
            if (recording != null)
            {
                recordingPackets.Add(packets);
            }
            return packets.GetMessagePacket(MNetworkActor.PACKET_RELIABLE);
        }

        public static void LoadPreferences()
        {
            MNetworkClient.ServerNetworkClient.m_Name = MNetworkClient.ConfiguredPlayerName();
        }

        /// <summary>The local player's id on its server.</summary>
        public static uint WhatIsMyServerID()
        {
            return IsConnected ? myServerID : MNetworkClient.ServerNetworkClient.NetworkID;
        }

        /// <summary>
        /// The local player says text: "/command" is a console command for the server
        /// (LogicCore.ProcessConsoleCommand with the local client), anything else a chat line to all.
        /// </summary>
        public static void Say(string text)
        {
            text = text ?? "";
            MMessagePacket frame = NetConnection.Frame(NetFrame.Say);
            frame.WriteString(text);
            LogicCore core = Engine.Core;
            if (!SendToServer(frame) && core != null)
            {
                MServer.Said(core, MNetworkClient.ServerNetworkClient, text);
            }
        }

        // ---- client data (reliable and unreliable go the same way, in order) ----

        public static void WriteMessageTypeClientData(byte messageType)
        {
            ClientMessage message = new ClientMessage();
            message.Type = messageType;
            message.HasType = true;
            outgoing.Add(message);
        }

        public static void WriteMessageTypeClientData_UNRELIABLE(byte messageType)
        {
            WriteMessageTypeClientData(messageType);
        }

        public static void WriteBoolClientData(bool value)
        {
            Current().WriteBool(value);
        }

        public static void WriteIntClientData(int value)
        {
            Current().WriteInt(value);
        }

        public static void WriteFloatClientData_UNRELIABLE(float value)
        {
            Current().WriteFloat(value);
        }

        public static void WriteVectorClientData_UNRELIABLE(MVector value)
        {
            Current().WriteVector(value);
        }

        public static void WriteStringClientData(string value)
        {
            Current().WriteString(value);
        }

        public static void WriteNetworkActorIDClientData(ushort value)
        {
            Current().WriteUShort(value);
        }

        // ---- LAN discovery: queries to the servers' port of the loopback address ----

        public static void SetupClientBroadcasting(int port, int maxServers)
        {
            StopClientBroadcasting();
            broadcastPort = port;
            broadcastSocket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        }

        public static void StopClientBroadcasting()
        {
            if (broadcastSocket != null)
            {
                broadcastSocket.Close();
                broadcastSocket = null;
            }
        }

        public static bool IsBroadcasting()
        {
            return broadcastSocket != null;
        }

        public static void TalkToServers()
        {
            if (broadcastSocket != null)
            {
                broadcastSocket.Send(new byte[] { 0 }, 1, new IPEndPoint(IPAddress.Loopback, broadcastPort));
            }
        }

        /// <summary>
        /// Takes the servers' answers: address, port and broadcast name (server name and map).
        /// </summary>
        public static void ListenForServers(bool block, int maxServers)
        {
            while (broadcastSocket != null && broadcastSocket.Available > 0)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Loopback, 0);
                MReadPacketBuffer answer;
                try
                {
                    answer = new MReadPacketBuffer(broadcastSocket.Receive(ref from));
                }
                catch (SocketException)
                {
                    continue;
                }
                string[] found = new string[] { answer.ReadString(), answer.ReadUShort().ToString(), answer.ReadString() };
                servers.RemoveAll(s => s[0] == found[0] && s[1] == found[1]);
                if (servers.Count < maxServers)
                {
                    servers.Add(found);
                }
            }
        }

        public static int GetNumServers()
        {
            return servers.Count;
        }

        public static bool GetServer(int index, ref string name, ref ushort port, ref string map)
        {
            if (index < 0 || index >= servers.Count)
            {
                return false;
            }
            name = servers[index][0];
            port = ushort.Parse(servers[index][1]);
            map = servers[index][2];
            return true;
        }
    }
}

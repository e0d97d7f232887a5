// Stand-in for the game engine's scripting API (not the engine): the listen server, its client and the network clients.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    /// <summary>
    /// Network input handlers the engine calls on an avatar (the local one in one process).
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
    /// server (IsServer true); remote clients are not rebuilt.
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

        internal static void RemoveClient(MNetworkClient client)
        {
            Clients.Remove(client);
        }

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
    /// The listen server in this process. Client data from MClient is read back, in the order
    /// written, inside LogicCore.Server_ProcessClientMessage on the next PreWorldTick.
    /// </summary>
    public static class MServer
    {
        static string mapName = "";
        static bool mapLoaded;
        static bool reloadPending;
        static string sessionName;
        static MReadPacketBuffer clientData;
        static string broadcastName = "";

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
        /// Starts the server on a map: the logic core loads it (Engine.LoadMap(map, true)).
        /// </summary>
        public static void NewMap(string map, bool multiplayer)
        {
            reloadPending = false;
            IsMultiplayer = multiplayer;
            mapName = map ?? "";
            mapLoaded = false;
            Engine.LoadMap(mapName, true);
            MNetworkActor.PruneNetworkActors();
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
        /// clients would be dropped.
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
            IsBroadcasting = false;
        }

        /// <summary>
        /// Prints a game message (client null: to everybody) as one line on standard output.
        /// </summary>
        public static void SendGameMessage(MNetworkClient client, string text)
        {
            Console.WriteLine(text ?? "");
        }

        /// <summary>
        /// A chat line from a client to everybody.
        /// </summary>
        internal static void SendChatLine(MNetworkClient client, string text)
        {
            string from = client != null ? client.m_Name : SessionName;
            Console.WriteLine(from + ": " + text);
        }

        public static void Kick(MNetworkClient client)
        {
            if (client == null || client.IsServer)
            {
                return;
            }
            MNetworkClient.RemoveClient(client);
            LogicCore core = Engine.Core;
            if (core != null)
            {
                core.NetworkClientLeft(client);
            }
        }

        public static void RestartClients()
        {
        }

        public static void ListenForClient(bool block)
        {
        }

        /// <summary>LAN discovery is not rebuilt: no socket is opened.</summary>
        public static void SetupServerBroadcasting(ushort port, string name)
        {
            broadcastName = name ?? "";
            IsBroadcasting = true;
        }

        public static void StopServerBroadcasting()
        {
            IsBroadcasting = false;
        }

        /// <summary>
        /// Start of the frame: a pending map reload, then the client data written since the last
        /// call, message by message, through LogicCore.Server_ProcessClientMessage.
        /// </summary>
        public static void PreWorldTick()
        {
            if (reloadPending && mapName.Length > 0)
            {
                NewMap(mapName, IsMultiplayer);
            }

            List<MClient.ClientMessage> messages = MClient.TakeClientData();
            LogicCore core = Engine.Core;
            MNetworkClient local = MNetworkClient.ServerNetworkClient;
            foreach (MClient.ClientMessage message in messages)
            {
                if (!message.HasType)
                {
                    continue;
                }
                clientData = new MReadPacketBuffer(message.Data);
                try
                {
                    if (core != null)
                    {
                        core.Server_ProcessClientMessage(local, message.Type);
                    }
                }
                finally
                {
                    clientData = null;
                }
            }
        }

        /// <summary>
        /// End of the frame: the host's player receives nothing from its own server, so what
        /// server actors wrote this frame is dropped.
        /// </summary>
        public static void PostWorldTick()
        {
            MNetworkActor.Server_DropPendingPackets();
            MNetworkClient.ServerNetworkClient.DropPackets();
        }

        internal static void ResetStatics()
        {
            mapName = "";
            mapLoaded = false;
            reloadPending = false;
            sessionName = null;
            clientData = null;
            broadcastName = "";
            IsMultiplayer = false;
            IsBroadcasting = false;
            MNetworkActor.ResetNetworkStatics();
        }

        // ---- test-facing: make what a client would receive, and hand it to a client actor ----

        /// <summary>
        /// The spawn packet of an actor: what Server_MakeSpawnMessages writes, with any other
        /// writes not sent yet.
        /// </summary>
        public static MNetworkActorPackets MakeSpawnPackets(MNetworkActor actor)
        {
            return actor.MakeSpawnPackets();
        }

        /// <summary>
        /// What a client joining now gets for an actor: the spawn messages, then the
        /// actor's Server_MakeOnJoinSynchMessages(client), in the same spawn packet.
        /// </summary>
        public static MNetworkActorPackets MakeJoinPackets(MNetworkActor actor, MNetworkClient client)
        {
            if (client == null)
            {
                client = MNetworkClient.ServerNetworkClient;
            }
            MNetworkActorPackets packets = actor.MakeSpawnPackets();
            MNetworkActorPackets own = client.GetOrCreateNetworkActorPackets(actor);
            MNetworkActorPackets synch = actor.Server_MakeOnJoinSynchMessages(client);
            if (synch != null && synch != own)
            {
                packets.Append(synch);
                synch.Clear();
            }
            packets.Append(client.TakeNetworkActorPackets(actor));
            packets.Append(actor.TakeServerPackets());
            return packets;
        }

        /// <summary>
        /// One tick packet of an actor: Server_MakeTickMessages, with any other writes not sent yet.
        /// </summary>
        public static MNetworkActorPackets MakeTickPackets(MNetworkActor actor)
        {
            return actor.MakeTickPackets();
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
    /// The local player's client. Remote machines, LAN discovery and recordings are not rebuilt:
    /// Connect fails, broadcasting keeps no socket. Client data goes to the server in this process
    /// whether or not the client is connected.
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
        static bool clientBroadcasting;

        public static bool IsConnected { get; private set; }

        public static string LastError { get; private set; }

        internal static List<ClientMessage> TakeClientData()
        {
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
            outgoing.Clear();
            clientBroadcasting = false;
            IsConnected = false;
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
        /// Fails plainly: there is no remote server and no recording playback.
        /// </summary>
        public static bool Connect(string address)
        {
            LastError = "Can't connect to " + (address ?? "") + ": remote servers are not available.";
            Console.WriteLine(LastError);
            IsConnected = false;
            return false;
        }

        public static void Disconnect()
        {
            IsConnected = false;
        }

        /// <summary>
        /// Advances client-side interpolations by the frame's DeltaTime.
        /// </summary>
        public static void Tick()
        {
            MNetworkActor.UpdateInterpolations(MHelpers.DeltaTime);
        }

        public static void LoadPreferences()
        {
            MNetworkClient.ServerNetworkClient.m_Name = MNetworkClient.ConfiguredPlayerName();
        }

        /// <summary>The local player's id on its server.</summary>
        public static uint WhatIsMyServerID()
        {
            return MNetworkClient.ServerNetworkClient.NetworkID;
        }

        /// <summary>
        /// The local player says text: "/command" is a console command for the server
        /// (LogicCore.ProcessConsoleCommand with the local client), anything else a chat line to all.
        /// </summary>
        public static void Say(string text)
        {
            text = text ?? "";
            MNetworkClient local = MNetworkClient.ServerNetworkClient;
            if (text.StartsWith("/"))
            {
                LogicCore core = Engine.Core;
                if (core != null)
                {
                    core.ProcessConsoleCommand(local, text.Substring(1));
                }
                return;
            }
            if (text.Trim().Length == 0)
            {
                return;
            }
            MServer.SendChatLine(local, text);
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

        // ---- test-facing: hand packets to a client-side actor ----

        /// <summary>
        /// Hands packets to an actor's client handlers (spawn through Client_HandleSpawnMessage,
        /// reliable and unreliable through Client_HandleTickMessage).
        /// </summary>
        public static void ReceivePackets(MNetworkActor target, MNetworkActorPackets packets)
        {
            if (packets != null)
            {
                packets.DeliverTo(target);
            }
        }

        // ---- LAN discovery: no socket, no servers found ----

        public static void SetupClientBroadcasting(int port, int maxServers)
        {
            clientBroadcasting = true;
        }

        public static void StopClientBroadcasting()
        {
            clientBroadcasting = false;
        }

        public static bool IsBroadcasting()
        {
            return clientBroadcasting;
        }

        public static void TalkToServers()
        {
        }

        public static void ListenForServers(bool block, int maxServers)
        {
        }

        public static int GetNumServers()
        {
            return 0;
        }

        public static bool GetServer(int index, ref string name, ref ushort port, ref string map)
        {
            return false;
        }
    }
}

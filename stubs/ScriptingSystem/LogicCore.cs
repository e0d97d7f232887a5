// Stand-in for the game engine's scripting API (not the engine): the logic core the engine drives.
namespace ScriptingSystem
{
    public partial class LogicCore
    {
        public virtual void Initialize()
        {
        }

        public virtual void ShutDown()
        {
        }

        // One application frame; the engine calls FrameRender after it.
        public virtual bool TickApplication()
        {
            return true;
        }

        // Called by MWorld.Tick for the world being ticked.
        public virtual void TickWorld(MWorld world)
        {
        }

        public virtual bool FrameRender()
        {
            return true;
        }

        public virtual void PreRender(MWorld world, MCamera camera)
        {
        }

        public virtual void OnRender(MWorld world, MCamera camera)
        {
        }

        public virtual void PostRender(MWorld world, MCamera camera)
        {
        }

        public virtual void HDRRender(MWorld world, MCamera camera)
        {
        }

        public virtual void WorldLoaded(MWorld world)
        {
        }

        public virtual void WorldLoadProgress(float percent, string status)
        {
        }

        public virtual MWorld LoadMap(string mapFileName, bool isServer)
        {
            return null;
        }

        public virtual void ResetSimulation()
        {
        }

        public virtual void ProcessConsoleCommand(MNetworkClient client, string command)
        {
        }

        public virtual bool ProcessLocalConsoleCommand(string command)
        {
            return false;
        }

        public virtual void NetworkClientJoined(MNetworkClient client)
        {
        }

        public virtual void NetworkClientLeft(MNetworkClient client)
        {
        }

        // Null or "" lets the client in (unless it was refused with Authorize(false)); otherwise
        // the reason it is refused.
        public virtual string NetworkClientAuthorize(MNetworkClient client)
        {
            return null;
        }

        public virtual void Server_ProcessClientMessage(MNetworkClient client, byte msgType)
        {
        }

        public virtual void Client_ConnectedToServer(string hostAddress)
        {
        }

        public virtual void Client_LostServer()
        {
        }

        public virtual void ResolutionChanged(int newWidth, int newHeight)
        {
        }

        public virtual void ReloadPreferences()
        {
        }
    }
}

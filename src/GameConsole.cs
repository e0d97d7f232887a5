/*
 * Keeps one table of named console commands, filled once by the private constructor, and sends
 * text commands to their handlers. Remote commands come through ProcessConsoleCommand with the
 * issuing network client. Local commands come through ProcessLocalConsoleCommand, which passes a
 * null client; many handlers treat a null client as the local operator and otherwise check
 * IsAdministrator. A command matches when the text starts with a registered name followed by the
 * end of the text or a space, and the trimmed rest becomes the args string. The handler's boolean
 * result picks the reply sent back to a remote caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ScriptingSystem;
using CellFactor;

//=============================================================================================================================
// Class    : GameConsole
// Description : in game console.
//=============================================================================================================================

public class GameConsole
{
    // This class is a Singleton
    public static GameConsole Instance = new GameConsole();
    /// <summary>
    /// Holds ConsoleFunctionStruct entries for both remote and local commands, kept apart by their
    /// IsLocal flag. They are scanned in registration order, so if two entries of the same kind
    /// shared a name, the first one registered would handle it.
    /// </summary>
    private ArrayList ConsoleFunctions = new ArrayList();

    // Private constructor initiates console function list
    private GameConsole()
    {
        // Remote commands: ProcessConsoleCommand skips every entry flagged local, so these are the
        // only ones it can run.
        RegisterConsoleCommand("killme", new ConsoleFunction(killme));
        RegisterConsoleCommand("login", new ConsoleFunction(login));
        RegisterConsoleCommand("setdaytime", new ConsoleFunction(setdaytime));
        RegisterConsoleCommand("setdaytimespeed", new ConsoleFunction(setdaytimespeed));
        RegisterConsoleCommand("spawn", new ConsoleFunction(spawn));
        RegisterConsoleCommand("switchteam", new ConsoleFunction(switchteam));
        RegisterConsoleCommand("enablebreakage", new ConsoleFunction(enablebreakage));
        RegisterConsoleCommand("rename", new ConsoleFunction(Rename));
        RegisterConsoleCommand("kick", new ConsoleFunction(KickPlayer));
        RegisterConsoleCommand("restartserver", new ConsoleFunction(RestartServer));

        // Local commands: ProcessLocalConsoleCommand skips every entry not flagged local, so these
        // never run from a network client.
        RegisterLocalConsoleCommand("localquit", new ConsoleFunction(LocalQuit));
        RegisterLocalConsoleCommand("kill", new ConsoleFunction(KillPlayer));
        RegisterLocalConsoleCommand("say", new ConsoleFunction(Chat));
        RegisterLocalConsoleCommand("showphysxstats", new ConsoleFunction(ShowPhysxStats));
    }

    public bool ShowPhysxStats(MNetworkClient client, string args)
    {
        // A null client means the call came from the local console, so the administrator check
        // applies only to network callers.
        if (client == null || client.IsAdministrator)
        {
            // Outside the game app, clears the editor selection so that only the awake actors
            // found below end up selected.
            if (!MHelpers.IsGameApp())
                MEditor.UnSelectAll();

            List<MNxActor> nxActors = MNxPhysics.GetNxActors();
            foreach (MNxActor actor in nxActors)
            {
                // Reports each physics actor that is awake, naming its parent object when it has
                // one.
                if (!actor.Sleeping)
                {
                    if (actor.Parent != null)
                    {
                        MServer.SendGameMessage(null, actor.Parent.ToString());
                        if (!MHelpers.IsGameApp())
                            MEditor.SelectActor(actor.Parent);
                    }
                    else
                    {
                        MServer.SendGameMessage(null, "Found with no name");
                    }
                }
            }
        }

        return true;
    }

    public bool Rename(MNetworkClient client, string args)
    {
        // Renaming needs a client because the name is stored on it; false makes the remote
        // dispatcher reply with its access message. There is no administrator check here.
        if (client == null)
            return false;

        string newName = args;
        // Renaming to the current name reports success without sending an announcement.
        if (client.m_Name == newName)
            return true;

        // The announcement is built before the assignment so that it still contains the old name.
        MServer.SendGameMessage(null, client.m_Name + " has been renamed to " + newName + ".");
        client.m_Name = newName;

        // Keeps the avatar's name in step with the client record when the avatar is a PlayerBase.
        if (client.ActorAvatar is PlayerBase)
            ((PlayerBase)client.ActorAvatar).Server_SetName(client.m_Name);
        
        return true;
    }

    public bool Chat(MNetworkClient client, string args)
    {
        if (client == null || client.IsAdministrator)
        {
            // A network caller who is not an administrator also gets true, but no message is sent.
            MServer.SendGameMessage(null, "Server Admin: " + args);
        }

        return true;
    }

    public bool RestartServer(MNetworkClient client, string args)
    {
        if (client == null || client.IsAdministrator)
        {
            GameCore.RestartGameServer();
        }

        return true;
    }

    public bool KickPlayer(MNetworkClient client, string args)
    {
        if (client == null || client.IsAdministrator)
        {
            List<MNetworkClient> clients = MNetworkClient.GetNetworkClients();
            foreach (MNetworkClient player in clients)
            {
                // The server's own client is skipped, and only the first client whose name equals
                // args exactly is kicked.
                if (!player.IsServer && player.m_Name == args)
                {
                    MServer.Kick(player);
                    return true;
                }
            }
        }
        
        // Also reached when no name matched or the caller lacked rights, so the result is true in
        // every case.
        return true;
    }

    public bool KillPlayer(MNetworkClient client, string args)
    {
        if (client == null || client.IsAdministrator)
        {
            ArrayList players = Player.Players;
            foreach (Player plr in players)
            {
                // Unlike kick, this applies to every player whose name matches, not just the
                // first.
                if (plr.PlayerName == args)
                {
                    // Deals 200 generic damage at the player's own location, with no instigator.
                    plr.Server_TakeDamage(DamageType.GENERIC, 200, null, plr.Location, MHelpers.VectorForward, 10.0f);
                }
            }
        }

        return true;
    }

    public bool LocalQuit(MNetworkClient client, string args)
    {
        // Has no rights check; it is registered as a local command only.
        MHelpers.ShutdownApp();
        return true;
    }


    public bool switchteam(MNetworkClient client, string args)
    {
        // Refused in the LCA game type; the false result makes the remote dispatcher report
        // missing access.
        if (GameState.Instance.GameType == GameTypes.LCA)        // This command is not allowed in LCA
        {
            return false;
        }

        MActor actor = client.ActorAvatar;
        if ((actor != null) && (actor is Player))
        {
            ((Player)actor).Server_SwitchTeam();
        }

        return true;
    }

    public bool killme(MNetworkClient client, string args)
    {
        // A player in a vehicle takes IN_VEHICLE damage instead of GENERIC; both cases deal 200.
        MActor actor = client.ActorAvatar;
        if ((actor != null) && (actor is Player))
            if (!((Player)actor).IsInVehicle())
                ((Player)actor).Server_TakeDamage(DamageType.GENERIC, 200, null, ((Player)actor).Location, MHelpers.VectorForward, 10.0f);
            else
                ((Player)actor).Server_TakeDamage(DamageType.IN_VEHICLE, 200, null, ((Player)actor).Location, MHelpers.VectorForward, 10.0f);

        return true;
    }

    public bool login(MNetworkClient client, string args)
    {
        if (client.IsAdministrator)
        {
            MServer.SendGameMessage(client, "You are already administrator.");
            return true;
        }
        
        // Plain string equality against the stored password; on a match the flag stays set on this
        // client object.
        if (args == GamePrefs.Instance.AdminPassword)
        {
            client.IsAdministrator = true;
            MServer.SendGameMessage(client, "Adminstrator password accepted!");
        }
        else
            MServer.SendGameMessage(client, "Adminstrator password incorrect.");

        return true;
    }

    public bool setdaytime(MNetworkClient client, string args)
    {
        if (client == null || client.IsAdministrator)
        {
            // processing format 00:00
            string timestr = args;
            // With "6:30", pos is 1, h is "6" and m is "30", giving 6*60+30 = 390; with "6" alone,
            // m defaults to "0", giving 360. Non-numeric parts make Convert.ToInt32 throw
            // FormatException, which is not caught here.
            int pos = timestr.IndexOf(":");
            string h;
            string m;
            if (pos != -1)
            {
                
                h = timestr.Substring(0, pos);
                m = timestr.Substring(pos + 1);
            }
            else
            {
                h = args;
                m = "0";
            }
            
            float timeinsec = (Convert.ToInt32(h) * 60) + Convert.ToInt32(m);
            MSkyController.SetDayTime(timeinsec);
            return true;
        }
        return false;
    }

    public bool setdaytimespeed(MNetworkClient client, string args)
    {
        if (client == null || client.IsAdministrator)
        {
            float speed = (float)Convert.ToDouble(args);
            MSkyController.SetSpeed(speed);
            return true;
        }
        return false;
    }

    public bool enablebreakage(MNetworkClient client, string args)
    {
        if (!client.IsAdministrator)
        {
            return false;
        }
        // Exactly 1 turns breakage on; any other integer, including 0, turns it off.
        int flag = Convert.ToInt32(args);
        if (flag == 1)
            GamePrefs.Instance.EnableBreakage = true;
        else
            GamePrefs.Instance.EnableBreakage = false;

        return true;
    }

    public bool spawn(MNetworkClient client, string args)
    {
        if (!client.IsAdministrator)
        {
            return false;
        }
        // Spawning needs the caller's avatar in a world to place the new actor relative to it.
        MActor a = client.ActorAvatar;
        if (a != null)
        {
            MActor ok = MHelpers.CreateActor(a.MyWorld, args);
            if (ok != null)
            {
                // Places the new actor 5 units along the avatar's facing direction.
                ok.Location = a.Location + a.Rotation.GetDir() * 5.0f;
                // The reversed facing direction with its y component dropped turns the new actor
                // back toward the caller along a level direction.
                MVector v = -a.Rotation.GetDir();
                v.y = 0;
                ok.Rotation = MMatrix.LookTowards( v );
                MServer.SendGameMessage(client, "Spawned '" + args + "'.");
            }
            else
            {
                MServer.SendGameMessage(client, "Couldn't spawn '" + args + "'. Check case/spelling.");
            }
        }
        else
        {
            MServer.SendGameMessage(client, "Must enter game before spawning '" + args + "'.");
        }

        return true;
    }

    private void RegisterConsoleCommand(string functionName, ConsoleFunction function)
    {
        // The struct is a value type copied into the list, so the handler must be attached before
        // Add; attaching it afterwards would change only this local copy.
        ConsoleFunctionStruct cfs = new ConsoleFunctionStruct();
        cfs.Name = functionName;
        cfs.IsLocal = false;
        cfs.function += function;
        ConsoleFunctions.Add(cfs);
    }

    private void RegisterLocalConsoleCommand(string functionName, ConsoleFunction function)
    {
        ConsoleFunctionStruct cfs = new ConsoleFunctionStruct();
        cfs.Name = functionName;
        cfs.IsLocal = true;
        cfs.function += function;
        ConsoleFunctions.Add(cfs);
    }


    public void ProcessConsoleCommand(MNetworkClient client, string command)
    {
        // Echoes the raw command back to the caller before any parsing.
        MServer.SendGameMessage(client, "RCON: " + command);

        foreach (ConsoleFunctionStruct cmd in ConsoleFunctions)
        {
            if (cmd.IsLocal)
                continue;
            string cmdblock = cmd.Name;

            // Keeps the Substring calls below from running past the end of input shorter than the
            // name.
            if (command.Length >= cmdblock.Length)
            {
                if (command.Substring(0, cmdblock.Length) == cmdblock)
                {
                    // Example: "setdaytimespeed 2" starts with "setdaytime", but the next
                    // character is "s", so it is rejected here and later matches the
                    // "setdaytimespeed" entry.
                    if ((command.Length == cmdblock.Length) || (command.Substring(cmdblock.Length, 1) == " "))
                    {
                        string args = "";

                        // Example: "setdaytime 6:30" has 15 characters, more than 10+1, so args is
                        // the text from index 11, "6:30". "setdaytime " with only a trailing space
                        // has exactly 11, so args stays empty.
                        if (command.Length > cmd.Name.Length + 1)
                        {
                            args = command.Substring(cmd.Name.Length+1);
                            args = args.Trim();
                        }

                        // Every false result is reported as missing privilege, including refusals
                        // with other causes, such as the LCA rule in switchteam.
                        if (cmd.Execute(client, args))
                            MServer.SendGameMessage(client, "Command executed.");
                        else
                            MServer.SendGameMessage(client, "You don't have access privilige for this command.");

                        // Stops at the first matching entry, so at most one handler runs per
                        // command.
                        return;
                    }
                }
            }
        }
        // Reached when no remote entry matched, including when the text names a local-only
        // command.
        MServer.SendGameMessage(client, "Invalid console command.");
    }

    /// <summary>
    /// Uses the same matching as ProcessConsoleCommand, but over local entries only. It calls each
    /// handler with a null client and prints instead of messaging. The handler's result is ignored;
    /// true means a local command name matched.
    /// </summary>
    public bool ProcessLocalConsoleCommand(string command)
    {
        foreach (ConsoleFunctionStruct cmd in ConsoleFunctions)
        {
            if (!cmd.IsLocal)
                continue;
            string cmdblock = cmd.Name;

            if (command.Length >= cmdblock.Length)
            {
                if (command.Substring(0, cmdblock.Length) == cmdblock)
                {
                    if ((command.Length == cmdblock.Length) || (command.Substring(cmdblock.Length, 1) == " "))
                    {
                        string args = "";

                        if (command.Length > cmd.Name.Length + 1)
                        {
                            args = command.Substring(cmd.Name.Length + 1);
                            args = args.Trim();
                        }
                        // Prints the command only once it has matched, so unmatched text produces
                        // no output here.
                        MHelpers.Printf(command);

                        cmd.Execute(null, args);
                        MHelpers.Printf("Command executed.");

                        return true;
                    }
                }
            }
        }

        // False means no local command name matched the text.
        return false;
    }



    #region Helpers

    // Helper struct that represents a console function
    struct ConsoleFunctionStruct
    {
        public string Name;
        public bool IsLocal;

        /// <summary>
        /// Declared as an event so that registration attaches the handler with +=. Execute invokes
        /// it directly, which throws a NullReferenceException if no handler was attached.
        /// </summary>
        public event ConsoleFunction function;
        public bool Execute(MNetworkClient client, string args)
        {
            return function(client, args);
        }
    }

    // Console functions are called with the client that issued them and the command arguments
    public delegate bool ConsoleFunction(MNetworkClient client, string args);

    #endregion
}

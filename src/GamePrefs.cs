/*
 * Holds game and server settings as public fields, loaded into one shared instance when GamePrefs
 * is first used. The private constructor calls LoadPreferences, which copies values from
 * MConfigFile.MainConfig and MConfigFile.ModuleConfig. It then applies the dedicated-server
 * overrides and fixed values. Readers go through Instance and see whatever the last load produced.
 */
using System;
using System.Text;
using ScriptingSystem;



public class GamePrefs
{
    public bool footFirstPerson;
    public bool vehicleFirstPerson;
    
    public bool FriendlyFire;
    public bool precacheResources;
    public bool displayHUD;
    public string AdminPassword;
    public Int32 TeamScoreLimit;
    public Int32 DeathmatchScorelimit;
    public bool RecordSpectator;

    public bool LDRLightBloom;
    public float FXSystemComplexity;
    public bool DrawFPVWeapons;
    public bool AutoBalanceTeams;
    public bool TeamGame;
    public bool CTFGame;
    public bool ServerPrintNetworkStats;
    public bool EnableBroadcasting;
    public bool DamageFlash;
    public bool DrawFloatingCharacterNames;
    public bool ExplodePlutoniumContainers;
    public bool ExplodeFireExtinguishers;
    public bool DetailedScoringSystem;
    public int CTFScoreLimit;
    public bool DisplayFluids;
    public bool EnableBreakage;
    public bool PlayVideosAndMusics;
    public bool EnableCloths;
    public bool EnableBulletRicochetParticles;
    public bool EnableRagDolls;
    public bool BotsInMultiplayer;
    public bool LocalGodMode;
    public int DeathmatchGameAIBots;
    public int ViperSquadAIBots;
    public int VenomSquadAIBots;
    public int BotDifficulty;    

    /// <summary>
    /// Reads each setting by its config key, which often differs from the field name:
    /// PrintNetworkStats fills ServerPrintNetworkStats, ServerAdminPassword fills AdminPassword,
    /// and BulletRicochetParticles fills EnableBulletRicochetParticles. Because the method is
    /// public, it can be called again to re-read settings. Each call overwrites every field set
    /// here and also rewrites the world's post-processing flag.
    /// </summary>
    public void LoadPreferences()
    {
        precacheResources = MConfigFile.MainConfig.GetBool("PrecacheResources");
        displayHUD = MConfigFile.MainConfig.GetBool("DisplayHUD");
        AdminPassword = MConfigFile.MainConfig.GetString("ServerAdminPassword");
        RecordSpectator = MConfigFile.MainConfig.GetBool("RecordSpectator");
        LDRLightBloom = MConfigFile.MainConfig.GetBool("LDRLightBloom");
        FXSystemComplexity = MConfigFile.MainConfig.GetFloat("FXSystemComplexity");
        CTFGame = MConfigFile.ModuleConfig.GetBool("CTFGame");
        TeamGame = MConfigFile.ModuleConfig.GetBool("TeamGame");
        AutoBalanceTeams = MConfigFile.ModuleConfig.GetBool("AutoBalanceTeams");
        FriendlyFire = MConfigFile.ModuleConfig.GetBool("FriendlyFire");
        TeamScoreLimit = MConfigFile.ModuleConfig.GetInt("TeamScoreLimit");
        DeathmatchScorelimit = MConfigFile.ModuleConfig.GetInt("DeathmatchScoreLimit");
        this.footFirstPerson = MConfigFile.ModuleConfig.GetBool("FootFirstPersonView");
        this.vehicleFirstPerson = MConfigFile.ModuleConfig.GetBool("VehicleFirstPersonView");
        DrawFPVWeapons = MConfigFile.ModuleConfig.GetBool("DrawFPVWeapons");
        ServerPrintNetworkStats = MConfigFile.MainConfig.GetBool("PrintNetworkStats");
        EnableBroadcasting = MConfigFile.ModuleConfig.GetBool("EnableBroadcasting");
        // The EnableMotionBlur value is not kept in a field. It is written straight onto
        // GameCore.Game.LoadedWorld, so that world must be reachable whenever preferences load,
        // including on the first access to Instance.
        GameCore.Game.LoadedWorld.WorldPostProcessFxEnabled = MConfigFile.ModuleConfig.GetBool("EnableMotionBlur");
        DamageFlash = MConfigFile.ModuleConfig.GetBool("DamageFlash");
        DrawFloatingCharacterNames = MConfigFile.ModuleConfig.GetBool("DrawFloatingCharacterNames");
        ExplodePlutoniumContainers = MConfigFile.ModuleConfig.GetBool("ExplodePlutoniumContainers");
        ExplodeFireExtinguishers = MConfigFile.ModuleConfig.GetBool("ExplodeFireExtinguishers");
        DetailedScoringSystem = MConfigFile.ModuleConfig.GetBool("DetailedScoringSystem");
        CTFScoreLimit = MConfigFile.ModuleConfig.GetInt("CTFScoreLimit");
        DisplayFluids = MConfigFile.ModuleConfig.GetBool("DisplayFluids");
        EnableCloths = MConfigFile.ModuleConfig.GetBool("EnableCloths");
        EnableBulletRicochetParticles = MConfigFile.ModuleConfig.GetBool("BulletRicochetParticles");
        
        DeathmatchGameAIBots = MConfigFile.ModuleConfig.GetInt("DeathmatchGameAIBots");
        ViperSquadAIBots = MConfigFile.ModuleConfig.GetInt("ViperSquadAIBots");
        VenomSquadAIBots = MConfigFile.ModuleConfig.GetInt("VenomSquadAIBots");
        EnableRagDolls = MConfigFile.ModuleConfig.GetBool("EnableRagDolls");

        // This override has to come after the reads of DisplayFluids and EnableCloths. On a
        // dedicated server, a config value of true for either setting is read and then forced to
        // false. On other hosts the config value stands.
        if (MHelpers.IsDedicated())
        {
            DisplayFluids = false;
            EnableCloths = false;
        }

        PlayVideosAndMusics = MConfigFile.ModuleConfig.GetBool("PlayVideosAndMusics");
        BotsInMultiplayer = MConfigFile.ModuleConfig.GetBool("BotsInMultiplayer");
        BotDifficulty = MConfigFile.ModuleConfig.GetInt("BotDifficulty");
        LocalGodMode = MConfigFile.ModuleConfig.GetBool("LocalGodMode");

        // EnableBreakage is not read from config; every load sets it to true.
        EnableBreakage = true;
    }

    private GamePrefs()
    {
        LoadPreferences();
    }

    /// <summary>
    /// Created by the type's static initializer, so the first use of GamePrefs runs
    /// LoadPreferences. Both config sources must be ready by then.
    /// </summary>
    public static GamePrefs Instance = new GamePrefs();

}

using System.ComponentModel;
using ScriptingSystem;

/// <summary>
/// A level actor that hands the match type and time limit to GameState at game start, then removes
/// itself.
/// </summary>
[Browsable(true)]
public class GameConfig : MActor
{
    public static string ClassName = "GameConfig";
    private static bool HasCached = false;
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, @"Arrow.reb", false);

    // Called at start of game app only
    public static new void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    #region Properties

    // How long does a deathmatch last?
    float m_TimeLimitSeconds = 30 * 60; // 30 minutes
    public float TimeLimitSeconds
    {
        get { return m_TimeLimitSeconds; }
        set { m_TimeLimitSeconds = value; }
    }


    GameTypes m_GameType;
    public GameTypes GameType
    {
        get { return m_GameType; }
        set { m_GameType = value; }
    }
    #endregion

    #region SerializeCtor
    public GameConfig(MWorld world)
        : base(world)
    {
        Precache();

		// A ghost object, so it does not affect play.
		GhostObject = true;

        if (MHelpers.IsGameApp())
        {
            // In the game it stays hidden and creates no model.
            IsHidden = true; // game apps cant see us
            return;
        }

        // this is the Editor copy
        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);
    }
    #endregion

    // All Callbacks
    #region callbacks

    // Called once per frame
    public override void Tick()
    {
        // Only the first tick with a GameState applies the config. LifeTime 0 removes the actor,
        // so the values are copied only once.
        if (MHelpers.IsGameApp() &&
            GameState.Instance != null &&
            LifeTime != 0)
        {
            // Kill ourselves right away once we install the config in the game state
            LifeTime = 0;

            GameState.Instance.GameType = m_GameType;
            GameState.Instance.GameTimeRemainingSeconds = m_TimeLimitSeconds;
        }

        base.Tick(); // let base do its thing at the end
    }

    #endregion callbacks

}

/*
 * Starts playing one music file through MOggPlayer and then ends its own lifetime, so playback is
 * requested from a single tick. Playback happens only in the game app, not on a dedicated server,
 * with the music preference on and, if OnlyInPlayback is set, only during recorded playback. The
 * constructor publishes the newest instance in the static Instance, and DisposeResources clears it
 * only if it still points to that object.
 */
using System;
using ScriptingSystem;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;

[Browsable(true)]
public class MusicPlayer : MActor
{
    public static string ClassName = "MusicPlayer";
    private static bool HasCached = false;
    protected static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "Arrow.reb", false);

    private string m_Filename = "";
    private bool m_OnlyInPlayback = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
    [Description("Filename of the music; must be ogg.")]
    public string Filename
    {
        get { return m_Filename; }
        set
        {
            // strip the path!
            value = value.Substring(value.LastIndexOf("\\") + 1);
            // Keeps only the text after the last backslash, as in the other file-name setters.
            m_Filename = value;
        }
    }

    [Description("Specifies whether this music only plays during recorded game playback.")]
    public bool OnlyInPlayback
    {
        get { return m_OnlyInPlayback; }
        set { m_OnlyInPlayback = value; }
    }

    /// <summary>
    /// Holds the most recently constructed player; an older player's disposal does not clear it.
    /// </summary>
    public static MusicPlayer Instance = null;

    public MusicPlayer(MWorld world)
        : base(world)
    {
        Precache();

        GhostObject = true;

        if (MHelpers.IsGameApp())
        {
            // In the game the actor is hidden; only other tools get the icon model.
            IsHidden = true;
        }
        else
        {
            // Visual aspect (editor icon)
            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
        }

        Instance = this;
    }

    public override void Tick()
    {
        if (MHelpers.IsGameApp())
        {
            if (!MHelpers.IsDedicated() && GamePrefs.Instance.PlayVideosAndMusics)
            {
                if (!m_OnlyInPlayback || MHelpers.IsPlayback())
                {
                    // findMedia takes the filename by reference and may rewrite m_Filename;
                    // nothing plays when it returns false.
                    if (MHelpers.findMedia(ref m_Filename, "Music"))
                    {
                        // Stops any track already playing before opening the new file.
                        if (MOggPlayer.IsPlaying())
                        {
                            MOggPlayer.Stop();
                        }

                        MOggPlayer.Open(m_Filename);
                        MOggPlayer.Play(true);
                        // The volume is read from the config file at each start, after Play.
                        MOggPlayer.SetVolume(MConfigFile.MainConfig.GetFloat("MusicVolume"));
                    }
                }
            }

            // Reached on the first game tick whatever the checks above decided, so the player
            // tries to start music at most once.
            LifeTime = 0.0f;
        }
        base.Tick();
    }

    protected override void DisposeResources()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        base.DisposeResources();
    }
}

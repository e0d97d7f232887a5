/*
 * Editor-placed actor that loads a wav file and loops it, either through a 3D emitter at its
 * location or as a 2D sound, and adjusts its volume every tick. After three warm-up ticks, Tick
 * reloads the sound whenever Filename changes. It then picks one of three volume modes: a
 * time-of-day schedule (when TimedSound is set and the world has a sky) combined with a
 * camera-distance factor, a camera-distance factor alone, or a plain emitter range check. In each
 * mode a zero factor stops the sound and a non-zero one starts it once, with IsSoundPlaying
 * tracking which is current. DisposeResources stops and frees the sound before handing off to the
 * base class.
 */
using System;
using ScriptingSystem;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

[Browsable(true)]
public class SoundSource : MActor
{
    public static string ClassName = "SoundSource";
    /// <summary>
    /// Passed to MPrecacher.Precache and overwritten with its result on every construction.
    /// </summary>
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    [Description("Filename of the sound; must be 16-bit mono wav file.")]
	[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
    public virtual string Filename
    {
        get 
        {
            return m_Filename; 
        }
        set
        {
            // Keeps only the part after the last backslash, so "C:\sounds\rain.wav" becomes
            // "rain.wav". With no backslash, LastIndexOf gives -1, the start index is 0, and the
            // whole string is kept.
            value = value.Substring(value.LastIndexOf("\\") + 1);
            m_Filename = value;
        }
    }

	private MSoundEmitter MyEmitter = new MSoundEmitter();
	protected MSound MySound = new MSound();
	protected string m_Filename = "";
	/// <summary>
	/// Name of the file last loaded; Tick compares it with m_Filename so the sound is reloaded only
	/// when the name changes, not on every tick.
	/// </summary>
	private string m_LastFilename = "";

    [Description("Range of the sound.")]
	public virtual float Range
	{
		get { return m_Range; }
		set { m_Range = value; }
	}
	
	/// <summary>
	/// World units over which the emitter is heard and over which the distance factors in Tick fall
	/// off.
	/// </summary>
	protected float m_Range = 750.0f;
	private float m_Volume = 0.75f;

    [Description("Volume of the sound, from 0 to 1.")]
	public float Volume
	{
		get { return m_Volume; }
		set { m_Volume = value; }
	}

    private bool m_TimedSound = false;
    [Description("Whether this Sound turns itself on and off according ot the time of day.")]
    public bool TimedSound
    {
        get { return m_TimedSound; }
        set { m_TimedSound = value; }
    }
    /// <summary>
    /// The four schedule fields hold hours times 60, so setting 19.5 stores 1170. Tick compares
    /// MSkyController.GetDayTime() directly against these stored values.
    /// </summary>
    private float m_TurnOnTimeStart = 0f;
    [Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public float TurnOnHoursStart
    {
        get { return m_TurnOnTimeStart / 60f; }
        set { m_TurnOnTimeStart = value * 60f; }
    }
    private float m_TurnOnTimeEnd = 0f;
    [Description("Time that the object finishes turning itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public float TurnOnHoursEnd
    {
        get { return m_TurnOnTimeEnd / 60f; }
        set { m_TurnOnTimeEnd = value * 60f; }
    }
    private float m_TurnOffTimeStart = 0f;
    [Description("Time that the object starts turning itself off (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public float TurnOffHoursStart
    {
        get { return m_TurnOffTimeStart / 60f; }
        set { m_TurnOffTimeStart = value * 60f; }
    }
    private float m_TurnOffTimeEnd = 0f;
    [Description("Time that the object finishes turning itself off (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public float TurnOffHoursEnd
    {
        get { return m_TurnOffTimeEnd / 60f; }
        set { m_TurnOffTimeEnd = value * 60f; }
    }

	/// <summary>
	/// True plays through the 3D emitter and false plays a 2D sound. These protected flags and
	/// ranges are not set anywhere in this class, so derived classes are the ones that change them.
	/// </summary>
	protected bool UseEmitter = true;
    protected bool m_DistanceScaleVolume = false;
    /// <summary>
    /// Used only when m_InvertRange is set: inside this distance the volume is zero, and it ramps
    /// up toward m_Range.
    /// </summary>
    protected float m_InvertRangeStart = 300f;
    protected bool m_InvertRange = false;
    /// <summary>
    /// Tracks whether Play has been issued, so Tick starts the looping sound only once and stops it
    /// only while it is playing.
    /// </summary>
    private bool IsSoundPlaying = false;
    /// <summary>
    /// Counts the first ticks; sound work begins only once this reaches 3.
    /// </summary>
    private int FrameInit = 0;
    /// <summary>
    /// Shared model, precached once for the type and instanced per actor in the editor.
    /// </summary>
    protected static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "Arrow.reb", false);

    public SoundSource(MWorld world) : base(world)
    {
        Precache();

        GhostObject = true;

        // In the game the actor is hidden and gets no model, so nothing is drawn; only the editor
        // creates the model instance below.
        if (MHelpers.IsGameApp())
        {
            IsHidden = true;
            return;
        }

        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);
    }

    public override void Tick()
    {
        // The first three ticks only increment FrameInit, so loading and volume control start on
        // the fourth tick.
        if (FrameInit == 3)
        {
            // In the game a sound that is already loaded is not reloaded. In editor mode a
            // changed, non-empty name always reloads it, after stopping and freeing the previous
            // sound.
            if (!MySound.IsLoaded() || MHelpers.EditorMode)
            {
                if (m_LastFilename != m_Filename && m_Filename.Length > 0)
                {
                    MySound.Stop();
                    MySound.Free();
                    IsSoundPlaying = false;

                    // An emitter sound starts at once unless it is timed. A 2D sound starts at
                    // once only if it is neither timed nor distance-scaled; otherwise the branches
                    // below start it when their factor is non-zero.
                    if (UseEmitter)
                    {
                        MySound.Load(m_Filename);
                        MyEmitter.Update3DParameters(Location, MHelpers.NullVector, m_Range);
                        if (TimedSound == false)
                        {
                            MySound.Play(MyEmitter, MSoundFlags.Looping, m_Volume);
                            IsSoundPlaying = true;
                        }
                    }
                    else
                    {
                        MySound.Load2D(m_Filename);
                        if (TimedSound == false && m_DistanceScaleVolume == false)
                        {
                            MySound.Play2D(MSoundFlags.Looping, m_Volume);
                            IsSoundPlaying = true;
                        }
                    }
                    m_LastFilename = m_Filename;
                }
            }

            // Refreshes the emitter position, the range and the volume every tick while the actor
            // is selected, so edits made in the editor are heard right away.
            if (IsSelected)
            {
                if (UseEmitter)
                {
                    MyEmitter.Update3DParameters(Location, MHelpers.NullVector, m_Range);
                }
                MySound.SetVolume(m_Volume);
            }

            // Schedule mode. Without a sky, a timed sound falls through to the distance-only or
            // emitter branches below.
            if (m_TimedSound == true && MSkyController.HasSky(MyWorld) == true)
            {
                float TimedScale = 0f;
                float CurrentTime = MSkyController.GetDayTime();

                // The turn-on window comes earlier in the day than the turn-off window. With on
                // 360–420 and the time at 390, the scale is 1 − 30/60 = 0.5; it is 1 between 420
                // and the off start, falls linearly through the off window, and is 0 otherwise.
                if (m_TurnOffTimeEnd > m_TurnOnTimeEnd)
                {
                    if (CurrentTime > m_TurnOnTimeStart && CurrentTime < m_TurnOnTimeEnd)
                    {
                        TimedScale = 1f - (m_TurnOnTimeEnd - CurrentTime) / (m_TurnOnTimeEnd - m_TurnOnTimeStart);
                    }
                    else if (CurrentTime >= m_TurnOnTimeEnd && CurrentTime <= m_TurnOffTimeStart)
                    {
                        TimedScale = 1f;
                    }
                    else if (CurrentTime > m_TurnOffTimeStart && CurrentTime < m_TurnOffTimeEnd)
                    {
                        TimedScale = (m_TurnOffTimeEnd - CurrentTime) / (m_TurnOffTimeEnd - m_TurnOffTimeStart);
                    }
                    else
                    {
                        TimedScale = 0f;
                    }
                }
                else
                {
                    // The turn-off window comes earlier than the turn-on window, as for a night
                    // sound. The scale is 0 between the off end and the on start and 1 in the
                    // final else, which covers the period across midnight.
                    if (CurrentTime > m_TurnOffTimeStart && CurrentTime < m_TurnOffTimeEnd)
                    {
                        TimedScale = (m_TurnOffTimeEnd - CurrentTime) / (m_TurnOffTimeEnd - m_TurnOffTimeStart);
                    }
                    else if (CurrentTime >= m_TurnOffTimeEnd && CurrentTime <= m_TurnOnTimeStart)
                    {
                        TimedScale = 0f;
                    }
                    else if (CurrentTime > m_TurnOnTimeStart && CurrentTime < m_TurnOnTimeEnd)
                    {
                        TimedScale = 1f - (m_TurnOnTimeEnd - CurrentTime) / (m_TurnOnTimeEnd - m_TurnOnTimeStart);
                    }
                    else
                    {
                        TimedScale = 1f;
                    }
                }

                #region distance scaling
                float DistanceFactor = 1f;

                // Linear falloff: with range 750 and a camera 300 away, the factor is 1 − 300/750
                // = 0.6, clamped at 0 beyond the range.
                if (m_DistanceScaleVolume == true)
                {
                    MVector CameraPos = MCameraHandler.GetCameraLocation();
                    float CameraDist = (CameraPos - Location).Length();

                    if (m_InvertRange == false)
                    {
                        DistanceFactor = 1f - (CameraDist / m_Range);
                    }
                    else
                    {
                        // Inverted falloff is silent near the source. With start 300, range 750
                        // and a distance of 525, the factor is (525 − 300)/(750 − 300) = 0.5, and
                        // it is 1 at or beyond the range.
                        if (CameraDist < m_InvertRangeStart)
                        {
                            DistanceFactor = 0f;
                        }
                        else if (CameraDist >= m_InvertRangeStart && CameraDist < m_Range)
                        {
                            DistanceFactor = (CameraDist - m_InvertRangeStart) / (m_Range - m_InvertRangeStart);
                        }
                        else
                        {
                            DistanceFactor = 1f;
                        }
                    }

                    if (DistanceFactor < 0)
                    {
                        DistanceFactor = 0f;
                    }
                }
                else if (UseEmitter == true)
                {
                    // Plain emitters fade out over 75% of the range: with range 750 the factor
                    // reaches 0 at 562.5.
                    MVector CameraPos = MCameraHandler.GetCameraLocation();
                    float CameraDist = (CameraPos - Location).Length();

                    DistanceFactor = 1.0f - (CameraDist / (m_Range * 0.75f));
                    if (DistanceFactor < 0)
                    {
                        DistanceFactor = 0;
                    }
                }
                #endregion

                // Keeps the schedule-only scale. Emitter playback below uses it for volume, so for
                // emitters the distance factor only decides whether the sound runs, while 2D
                // playback uses the product.
                float OldTimedScale = TimedScale;

                TimedScale *= DistanceFactor;

                // A zero combined scale stops a running sound; a non-zero one starts a stopped one
                // exactly once.
                if (TimedScale == 0)
                {
                    if (IsSoundPlaying == true)
                    {
                        MySound.Stop();
                        IsSoundPlaying = false;
                    }
                }
                else
                {
                    if (IsSoundPlaying == false)
                    {
                        if (UseEmitter == true)
                        {
                            MySound.Play(MyEmitter, MSoundFlags.Looping, m_Volume * OldTimedScale);
                        }
                        else
                        {
                            MySound.Play2D(MSoundFlags.Looping, m_Volume * TimedScale);
                        }
                        IsSoundPlaying = true;
                    }
                }

                if (UseEmitter == true)
                {
                    MySound.SetVolume(m_Volume * OldTimedScale);
                }
                else
                {
                    MySound.SetVolume(m_Volume * TimedScale);
                }
            }
            else if (m_DistanceScaleVolume == true)
            {
                // Distance-only mode. The sound is started with Play2D whatever UseEmitter is, and
                // the volume is the factor times m_Volume.
                float DistanceFactor = 1f;

                if (m_DistanceScaleVolume == true)
                {
                    MVector CameraPos = MCameraHandler.GetCameraLocation();
                    float CameraDist = (CameraPos - Location).Length();

                    if (m_InvertRange == false)
                    {
                        DistanceFactor = 1f - (CameraDist / m_Range);
                    }
                    else
                    {
                        if (CameraDist < m_InvertRangeStart)
                        {
                            DistanceFactor = 0f;
                        }
                        else if (CameraDist >= m_InvertRangeStart && CameraDist < m_Range)
                        {
                            DistanceFactor = (CameraDist - m_InvertRangeStart) / (m_Range - m_InvertRangeStart);
                        }
                        else
                        {
                            DistanceFactor = 1f;
                        }
                    }

                    if (DistanceFactor < 0)
                    {
                        DistanceFactor = 0f;
                    }
                }

                if (DistanceFactor == 0)
                {
                    if (IsSoundPlaying == true)
                    {
                        MySound.Stop();
                        IsSoundPlaying = false;
                    }
                }
                else
                {
                    if (IsSoundPlaying == false)
                    {
                        MySound.Play2D(MSoundFlags.Looping, DistanceFactor * m_Volume);
                        IsSoundPlaying = true;
                    }
                }

                MySound.SetVolume(DistanceFactor * m_Volume);
            }
            else if (UseEmitter == true)
            {
                // Default emitter mode: the 75%-range factor only switches the loop on or off, and
                // the volume stays at m_Volume.
                MVector CameraPos = MCameraHandler.GetCameraLocation();
                float CameraDist = (CameraPos - Location).Length();
                float DistanceFactor = 1.0f - (CameraDist / (m_Range * 0.75f));

                if (DistanceFactor < 0)
                {
                    DistanceFactor = 0;
                }

				float OldDistanceFactor = DistanceFactor;

				if (OldDistanceFactor == 0)
				{
					if (IsSoundPlaying == true)
					{
						MySound.Stop();
						IsSoundPlaying = false;
					}
				}
				else
				{
					if (IsSoundPlaying == false)
					{
						MySound.Play(MyEmitter, MSoundFlags.Looping, m_Volume);
						IsSoundPlaying = true;
					}
				}

				MySound.SetVolume(m_Volume);
            }
        }
        else
        {
            // base.Tick still runs during these warm-up ticks.
            FrameInit++;
        }

        base.Tick();
    }

    protected override void DisposeResources()
    {
        // Stops before freeing, then drops both references so the sound and emitter are not used
        // after disposal.
        MySound.Stop();
        MySound.Free();
        MySound.Dispose();
        MySound = null;
        MyEmitter = null;
        
        base.DisposeResources();
    }
}

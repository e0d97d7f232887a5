/*
 * Light whose brightness follows a daily on/off schedule read from the sky controller and can
 * flicker, with an optional projected texture for spotlights. Tick works out
 * displayIntensityFactor from the schedule and loads the projection texture when its name changes.
 * PreRender then temporarily replaces Intensity with the scaled and flickered value, and hides the
 * light when that result would be dark. PostRender puts back the saved Intensity and IsHidden, so
 * the stored Intensity keeps the user's value and only the rendered value changes. The schedule
 * fields hold hours times 60, as in SoundSource.
 */
using System;
using ScriptingSystem;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;


[Browsable(true)]
public class TimedLight : MLight
{
    public TimedLight(MWorld world)
        : base(world)
    {
    }

    #region property declarations

    private bool m_FlickeringLight = false;
    [Description("Whether the TimedLight flickers at intervals when it's on.")]
    public bool FlickeringLight
    {
        get { return m_FlickeringLight; }
        set { m_FlickeringLight = value; }
    }

    private bool m_RandomizeFlickering = false;
    [Description("Whether the TimedLight's flickering is randomized, for an erratic appearance. This will only take effect if FlickeringLight is also true.")]
    public bool RandomizeFlickering
    {
        get { return m_RandomizeFlickering; }
        set { m_RandomizeFlickering = value; }
    }

    /// <summary>
    /// Used as the sine frequency in PreRender and also as the number of seconds between random
    /// picks when flickering is randomized.
    /// </summary>
    private float m_Flickerspeed = 1f;
    [Description("Speed of the light flickering, if FlickeringLight is true.")]
    public float Flickerspeed
    {
        get { return m_Flickerspeed; }
        set { m_Flickerspeed = value; }
    }

    /// <summary>
    /// The two portions are added in PreRender. With the defaults 0.9 and 0.1 the light swings
    /// between 90% and 100% of its scaled intensity.
    /// </summary>
    private float m_NonFlickerPortion = 0.9f;
    [Description("Portion of the Light Intensity that doesn't flicker.")]
    public float NonFlickerPortion
    {
        get { return m_NonFlickerPortion; }
        set { m_NonFlickerPortion = value; }
    }

    private float m_FlickerPortion = 0.1f;
    [Description("Portion of the Light Intensity that flickers.")]
    public float FlickerPortion
    {
        get { return m_FlickerPortion; }
        set { m_FlickerPortion = value; }
    }

    /// <summary>
    /// determines whether the light turns itself off during daytime
    /// </summary>
    private bool m_AdjustByDayTime = true;
    [Description("Whether the light adjusts its intensity according to the time of day, using its TurnOnTime/TurnOffTime values.")]
    public bool AdjustByDayTime
    {
        get { return m_AdjustByDayTime; }
        set { m_AdjustByDayTime = value; }
    }

    /// <summary>
    /// Stored as hours times 60, so 19.5 becomes 1170; Tick compares these stored values with
    /// MSkyController.GetDayTime().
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

    private string m_ProjectedTextureFileName = "";
    private string m_LastProjectedTextureFileName = "";
    [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
    [Description("The texture file projected if this Light is a spotlight projector.")]
    public string ProjectedTextureFileName
    {
        get
        {
            return m_ProjectedTextureFileName;
        }
        set
        {
            // Keeps only the part after the last backslash; a name with no backslash is kept
            // whole.
            value = value.Substring(value.LastIndexOf("\\") + 1);
            m_ProjectedTextureFileName = value;
        }
    }
    #endregion

    /// <summary>
    /// Saved by PreRender and written back by PostRender, so the two calls must come in pairs.
    /// </summary>
    private float originalIntensity;
    /// <summary>
    /// Schedule factor from 0 to 1 set in Tick; 0 makes PreRender hide the light.
    /// </summary>
    private float displayIntensityFactor = 0;
    /// <summary>
    /// Seconds gathered since the last random pick, counted up with MHelpers.DeltaTime.
    /// </summary>
    private float lastRandUpdate;
    private float lastRand = 1f;

    /// <summary>
    /// this tells us whether we should hide it or not before we turn it off for rendering
    /// </summary>
    protected bool OriginalIsHidden;

    public override void PreRender(MCamera camera)
    {
        OriginalIsHidden = IsHidden;
        // Hides the light for this render when either the user intensity or the schedule factor is
        // zero.
        IsHidden = (Intensity == 0) || (displayIntensityFactor == 0);

        originalIntensity = Intensity;
        if (!IsHidden)
        {
            float lightIntensityFactor = 1;
            if (m_FlickeringLight)
            {
                // |sin| stays between 0 and 1 and repeats every π / Flickerspeed seconds.
                lightIntensityFactor = (float) Math.Abs(Math.Sin(m_Flickerspeed * MHelpers.Seconds));

                if (m_RandomizeFlickering)
                {
                    // Picks a new random value in [0, 1) once more than Flickerspeed seconds have
                    // passed, and holds it until the next pick.
                    if (lastRandUpdate > m_Flickerspeed)
                    {
                        lastRand = (float) MHelpers.random.NextDouble();
                        lastRandUpdate = 0;
                    }
                    lastRandUpdate += MHelpers.DeltaTime;
                    lightIntensityFactor *= lastRand;
                }
            }

            float scaledintensity = displayIntensityFactor * originalIntensity;

            // With intensity 2 and a day factor of 0.5 the scaled value is 1; with a flicker
            // factor of 0.5 and default portions the result is 0.9 + 0.05 = 0.95.
            Intensity = scaledintensity * m_NonFlickerPortion + scaledintensity * m_FlickerPortion * lightIntensityFactor;
        }
    }

    public override void PostRender(MCamera camera)
    {
        Intensity = originalIntensity;
        IsHidden = OriginalIsHidden;
    }

    public override void Tick()
    {
        // Saves the user's hidden state so the schedule can hide the light for base.Tick and the
        // state can be put back afterwards.
        OriginalIsHidden = IsHidden;
        if (!IsHidden)
        {
            displayIntensityFactor = 1f;
            if (m_AdjustByDayTime)
            {
                if (MSkyController.HasSky(this.MyWorld))
                {
                    float CurrentTime = MSkyController.GetDayTime();

                    // Same schedule as SoundSource. When off ends later than on, the factor ramps
                    // up through the on window, stays at 1 until the off start, ramps down, and is
                    // 0 otherwise.
                    if (m_TurnOffTimeEnd > m_TurnOnTimeEnd)
                    {
                        if (CurrentTime > m_TurnOnTimeStart && CurrentTime < m_TurnOnTimeEnd)
                        {
                            displayIntensityFactor = 1f - (m_TurnOnTimeEnd - CurrentTime) / (m_TurnOnTimeEnd - m_TurnOnTimeStart);
                        }
                        else if (CurrentTime >= m_TurnOnTimeEnd && CurrentTime <= m_TurnOffTimeStart)
                        {
                            displayIntensityFactor = 1f;
                        }
                        else if (CurrentTime > m_TurnOffTimeStart && CurrentTime < m_TurnOffTimeEnd)
                        {
                            displayIntensityFactor = (m_TurnOffTimeEnd - CurrentTime) / (m_TurnOffTimeEnd - m_TurnOffTimeStart);
                        }
                        else
                        {
                            displayIntensityFactor = 0f;
                        }
                    }
                    else
                    {
                        // When the off window comes first, the light is dark between the off end
                        // and the on start and fully on in the final else, which covers the period
                        // across midnight.
                        if (CurrentTime > m_TurnOffTimeStart && CurrentTime < m_TurnOffTimeEnd)
                        {
                            displayIntensityFactor = (m_TurnOffTimeEnd - CurrentTime) / (m_TurnOffTimeEnd - m_TurnOffTimeStart);
                        }
                        else if (CurrentTime >= m_TurnOffTimeEnd && CurrentTime <= m_TurnOnTimeStart)
                        {
                            displayIntensityFactor = 0f;
                        }
                        else if (CurrentTime > m_TurnOnTimeStart && CurrentTime < m_TurnOnTimeEnd)
                        {
                            displayIntensityFactor = 1f - (m_TurnOnTimeEnd - CurrentTime) / (m_TurnOnTimeEnd - m_TurnOnTimeStart);
                        }
                        else
                        {
                            displayIntensityFactor = 1f;
                        }
                    }

                    IsHidden = (displayIntensityFactor == 0) || (Intensity == 0);

                }
                else
                {
                    // Without a sky the light stays fully on, and is hidden only when its
                    // intensity is zero.
                    displayIntensityFactor = 1f;
                    IsHidden = Intensity == 0;
                }
            }
        }
        else
        {
            // A light the user has hidden gets factor 0, so PreRender keeps it hidden as well.
            displayIntensityFactor = 0;
        }

        if (LightType == MLightType.Spot)
        {
            // Loads the projection texture only for spotlights, and only when the name has changed
            // and is non-empty. In the game this happens only while no map is loaded yet.
            if (!ProjectionMap.IsLoaded() || MHelpers.EditorMode)
            {
                if (m_ProjectedTextureFileName != m_LastProjectedTextureFileName && m_ProjectedTextureFileName.Length > 0)
                {
                    ProjectionMap.Load(m_ProjectedTextureFileName);
                    m_LastProjectedTextureFileName = m_ProjectedTextureFileName;
                }
            }
        }

        base.Tick();
        // Restores the user's hidden state after base.Tick, so the schedule's hiding never stays
        // in the property.
        IsHidden = OriginalIsHidden;
    }
}

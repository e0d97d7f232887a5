/*
 * Drives a light-beam effect owned by MFXManager from an actor whose editable properties configure
 * it. The constructor registers the effect with the field defaults and keeps its handle. Property
 * setters then push changes through RefreshBeam, which sends every beam setting and re-resolves
 * the attached light, or through RefreshColor, which sends only the packed color. In the game app,
 * Tick finds the light named by AttachedLightName and makes it the Parent. OnRender then copies
 * that light's intensity, hidden state and, optionally, its transform onto the beam.
 */
using System;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using ScriptingSystem;
using System.ComponentModel;
using System.Drawing;

[Browsable(true)]
public class Effect_LightBeam : MActor
{
    /// <summary>
    /// Texture handed to the effect at registration; the filename setter and
    /// DeserializationComplete load into this same object.
    /// </summary>
    MTexture GlowTex = new MTexture();

    /// <summary>
    /// These defaults are what the constructor passes to AddLightBeam before any property is set.
    /// </summary>
    private int m_NumUnits = 40;
	private float m_DistanceMultiplier = 1.0f / 6.0f;
	private float m_StartSize = 3.0f;
	private float m_SizeMultiplier = 1.8f;
	private float m_TotalScalingFactor = 0.018f;
    /// <summary>
    /// Packed color sent to the effect; every color setter rebuilds it from the four int components
    /// below.
    /// </summary>
    private uint m_Color = MHelpers.ColorFromRGBA(255, 255, 255, 34);
    /// <summary>
    /// Unpacked components, kept so that OnRender can rescale the alpha from its base value each
    /// frame.
    /// </summary>
    private int m_ColorRed = 255;
    private int m_ColorBlue = 255;
    private int m_ColorGreen = 255;
    private int m_ColorAlpha = 34;
    private string m_AttachedLightName = "";
    private bool m_TransformFromAttachedLight = false;
    private string m_GlowTextureFileName = "lightring.dds";
    /// <summary>
    /// Last filename actually loaded, so that setting the same name again skips a reload.
    /// </summary>
    private string m_LastGlowTextureFileName = "";

    public static string ClassName = "Effect_LightBeam";
    private static bool HasCached = false;
    /// <summary>
    /// Shared model; instances copy it for the editor icon.
    /// </summary>
    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ArrowTiny.reb", false);

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    [Description("Number of light beam billboard units (also determines length of beam in tandem with the DistanceMultiplier).")]
    public int NumUnits
    {
        get { return m_NumUnits; }
        set
        {
            m_NumUnits = value;
            // The refresh runs only in the editor; in the game a new value reaches the effect at
            // the next RefreshBeam call, such as the one in DeserializationComplete.
            if (MHelpers.EditorMode)
            {
                RefreshBeam();
            }
        }
    }

    [Description("Spread between billboards, in meters.")]
    public float DistanceMultiplier
    {
        get { return m_DistanceMultiplier; }
        set { 
            m_DistanceMultiplier = value;
            if (MHelpers.EditorMode)
            {
                RefreshBeam();
            }
        }
    }

    [Description("Starting billboard size.")]
    public float StartSize
    {
        get { return m_StartSize; }
        set { 
            m_StartSize = value;
            if (MHelpers.EditorMode)
            {
                RefreshBeam();
            }
        }
    }

    [Description("Increase in size per billboard down the beam.")]
    public float SizeMultiplier
    {
        get { return m_SizeMultiplier; }
        set { 
            m_SizeMultiplier = value;
            if (MHelpers.EditorMode)
            {
                RefreshBeam();
            }
        }
    }

    [Description("Scales the entire system by the specified amount.")]
    public float TotalScalingFactor
    {
        get { return m_TotalScalingFactor; }
        set { 
            m_TotalScalingFactor = value;
            if (MHelpers.EditorMode)
            {
                RefreshBeam();
            }
        }
    }

    [Description("Color of the light beam (multiplied by the texture).")]
    public Color BeamColor
    {
        // Rebuilds a Color from the packed value rather than from the separate components.
        get { return Color.FromArgb((int)m_Color); }
        set
        {
            m_ColorRed = value.R;
            m_ColorGreen = value.G;
            m_ColorBlue = value.B;
            m_ColorAlpha = value.A;

            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);

            // Unlike the single-component setters, this one pushes the color whether or not the
            // editor is running.
            RefreshColor();
        }
    }

    [Description("Color component.")]
    public int ColorRed
    {
        get { return m_ColorRed; }
        set
        {
            m_ColorRed = value;
            // Repacks all four components, so a change to one keeps the other three.
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            if (MHelpers.EditorMode)
            {
                RefreshColor();
            }
        }
    }

    [Description("Color component.")]
    public int ColorBlue
    {
        get { return m_ColorBlue; }
        set
        {
            m_ColorBlue = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            if (MHelpers.EditorMode)
            {
                RefreshColor();
            }
        }
    }

    [Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
    public int ColorGreen
    {
        get { return m_ColorGreen; }
        set
        {
            m_ColorGreen = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            if (MHelpers.EditorMode)
            {
                RefreshColor();
            }
        }
    }

    [Description("Color component.")]
    public int ColorAlpha
    {
        get { return m_ColorAlpha; }
        set
        {
            m_ColorAlpha = value;
            m_Color = MHelpers.ColorFromRGBA(m_ColorRed, m_ColorGreen, m_ColorBlue, m_ColorAlpha);
            if (MHelpers.EditorMode)
            {
                RefreshColor();
            }
        }
    }

    [Description("Light name, if any, to attach to. Beam will take its hidden state and intensity from the Attached Light, and destroy itself if the Attached Light is destroyed.")]
    public string AttachedLightName
    {
        get { return m_AttachedLightName; }
        set
        {
            m_AttachedLightName = value;
            if (MHelpers.EditorMode)
            {
                // RefreshBeam clears the current Parent and searches the lights again for the new
                // name.
                RefreshBeam();
            }
        }
    }

    [Description("Whether the Light Beam also takes its transformation (Location and Direction) from the Attached Light, if any.")]
    public bool TransformFromAttachedLight
    {
        get { return m_TransformFromAttachedLight; }
        // Needs no refresh, because OnRender reads the flag each frame.
        set { m_TransformFromAttachedLight = value; }
    }

    [Description("The texture file used for the light beam's billboards.")]
    [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
    public string GlowTextureFileName
    {
        get { return m_GlowTextureFileName; }
        set
        {
            // strip the path!
            value = value.Substring(value.LastIndexOf("\\") + 1);

            m_GlowTextureFileName = value;
            // An empty name or a repeat of the last loaded name leaves the current texture in
            // place.
            if (m_GlowTextureFileName != m_LastGlowTextureFileName
                    && m_GlowTextureFileName.Length > 0)
            {
                GlowTex.Load(m_GlowTextureFileName);
                m_LastGlowTextureFileName = m_GlowTextureFileName;
            }
        }
    }

    /// <summary>
    /// Handle to the registered effect, used by every MFXManager call below.
    /// </summary>
    FXSystemHash lightBeamHash;

    public Effect_LightBeam(MWorld world)
        : base(world)
    {
        Precache();

        // Registration happens here, so every later call on lightBeamHash refers to this effect.
        lightBeamHash = MFXManager.AddLightBeam(MyWorld, GlowTex, m_Color, m_NumUnits, m_DistanceMultiplier, m_StartSize, m_SizeMultiplier, m_TotalScalingFactor);

        GhostObject = true;
        // Only tools outside the game app get a visible icon model; in the game the actor is a
        // ghost with no model.
        if (!MHelpers.IsGameApp())
        {
            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
        }
    }

    public override void PreRender(MCamera camera)
    {
        // Points the beam from the actor's own location along its rotation's direction each frame.
        MFXManager.SetLightBeamTransformation(lightBeamHash, Location, Rotation.GetDir());
    }

    protected override void DisposeResources()
    {
        // The effect is destroyed before the texture it was given is disposed.
        MFXManager.DestroyEffect(lightBeamHash);

        GlowTex.Dispose();
        GlowTex = null;
        base.DisposeResources();
    }

    public override void DeserializationComplete()
    {
        // Loads the deserialized texture name directly, bypassing the setter's path stripping and
        // change check, then pushes all settings and resolves the attached light.
        GlowTex.Load(m_GlowTextureFileName);
        RefreshBeam();
    }

    /// <summary>
    /// Set once Parent is a light found by name; Tick and OnRender both depend on it.
    /// </summary>
    bool AttachedToLight = false;
    public override void Tick()
    {
        if (MHelpers.IsGameApp())
        {
            // The search runs on each tick until a light matches; lights with a null name are
            // skipped, and the first match wins.
            if(!AttachedToLight && m_AttachedLightName.Length > 0)
            {
                foreach (MLight light in MLight.Lights)
                {
                    if (light != null)
                    {
                        if (light.Name != null && light.Name == m_AttachedLightName)
                        {
                            Parent = light;
                            AttachedToLight = true;
                            break;
                        }
                    }
                }
            }

            // Once attached, a null Parent sets LifeTime to zero, so the beam ends with its light.
            if (AttachedToLight && Parent == null)
            {
                LifeTime = 0;
            }
        }
        base.Tick();
    }

    public override void OnRender(MCamera camera)
    {
        if (AttachedToLight && Parent != null)
        {
            // Scales the stored base alpha, not the current one, so the fade does not compound: a
            // base of 34 at intensity 0.5 gives 17, and at intensity 1 it returns to 34.
            m_Color = MHelpers.ColorSetAlpha(m_Color, (int)(m_ColorAlpha * ((MLight)Parent).Intensity));
            RefreshColor();


            // The beam mirrors the light's hidden state each frame.
            MFXManager.SetEffectHidden(lightBeamHash, Parent.IsHidden);

            // Without this flag the beam keeps the transform set in PreRender.
            if (m_TransformFromAttachedLight)
            {
                Location = Parent.Location;
                MFXManager.SetLightBeamTransformation(lightBeamHash, Location, Parent.Rotation.GetDir());
            }
        }
    }

    private void RefreshBeam()
    {
        // Sends every beam setting at once, using the current packed color.
        MFXManager.SetLightBeamProperties(lightBeamHash, m_Color, m_NumUnits, m_DistanceMultiplier, m_StartSize, m_SizeMultiplier, m_TotalScalingFactor);
        AttachedToLight = false;

        // Detaches first, so an empty name or one with no matching light leaves the beam
        // unattached.
        Parent = null;
        if (m_AttachedLightName != null
                && m_AttachedLightName.Length > 0)
        {
            foreach (MLight light in MLight.Lights)
            {
                // Same match rule as in Tick: a non-null name equal to AttachedLightName, first
                // match only.
                if (light != null && light.Name != null && light.Name == m_AttachedLightName)
                {
                    Parent = light;
                    AttachedToLight = true;
                    break;
                }
            }
        }
    }

    private void RefreshColor()
    {
        // Sends only the color; count, spacing and size are untouched.
        MFXManager.SetLightBeamColor(lightBeamHash, m_Color);
    }

    public override void Clone(MActor dest)
    {
        // Copies through the public setters, so in the editor each assignment also refreshes the
        // destination's effect.
        Effect_LightBeam beam = (Effect_LightBeam)dest;
        beam.NumUnits = this.NumUnits;
        beam.BeamColor = this.BeamColor;
        beam.DistanceMultiplier = this.DistanceMultiplier;
        beam.StartSize = this.StartSize;
        beam.SizeMultiplier = this.SizeMultiplier;
        beam.TotalScalingFactor = this.TotalScalingFactor;
        beam.GlowTextureFileName = this.GlowTextureFileName;
    }

    protected override void SetWorld(MWorld world)
    {
        base.SetWorld(world);

        // Skipped while no effect handle has been assigned yet; otherwise the effect moves to the
        // new world along with the actor.
        if (lightBeamHash != null)
        {
            MFXManager.SetEffectWorld(lightBeamHash, world);
        }
    }
}

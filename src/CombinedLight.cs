using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using ScriptingSystem;
using System.Windows.Forms.Design;

[Browsable(true)] //need this attribute so it shows up on the GUI
public class CombinedLight : MLight
{
	private string m_ProjectionMapFilename = "whitedot.dds";
	private MLight MyShadow;
	private static float ShadowFalloffExtension = 6;

	/// <summary>
	/// Whether this Light also casts a shadow (if it's a Spotlight)
	/// </summary>
	[Description("Whether this Light also casts a shadow (use with spotlight type).")]
	public override bool IsShadowProjector
	{
		get 
		{
			return MyShadow != null;
		}
		set
		{
			if (value == true)
			{
				InitializeShadow();
			}
			else
			{
				DeinitializeShadow();
			}		
		}
	}

	/// <summary>
	/// Whether this Light affects objects that are considered inside (has no effect on the Light's shadow)
	/// </summary>
	[Description("This will light indoor Actors.")]
	public override bool Inside
	{
		get
		{
			return base.Inside;
		}
		set
		{
			base.Inside = value;

			if (MyShadow != null)
			{
				MyShadow.Inside = value;
			}
		}
	}

	/// <summary>
	/// Whether this Light affects objects that are considered outside (has no effect on the Light's shadow)
	/// </summary>
	[Description("This will light outdoor Actors.")]
	public override bool Outside
	{
		get
		{
			return base.Outside;
		}
		set
		{
			base.Outside = value;

			if (MyShadow != null)
			{
				MyShadow.Outside = value;
			}
		}
	}

	/// <summary>
	/// Whether this Light is off (has no effect on the Light's shadow)
	/// </summary>
	[Description("This Light won't light anything while it's hidden.")]
	public override bool IsHidden
	{
		get
		{
			return base.IsHidden;
		}
		set
		{
			base.IsHidden = value;
			if (MyShadow != null)
			{
				MyShadow.IsHidden = value;
			}
		}
	}

	/// <summary>
	/// The current lightstate of this Light's shadow projector
	/// </summary>
	[Description("The current LightState of this Light's shadow projector.")]
	public MLightState ShadowCurrentState
	{
		get 
		{
			if (MyShadow != null)
			{
				return MyShadow.CurrentState;
			}
			else
			{
				// With no shadow a fresh default state is returned, so changes made to it have no
				// effect.
				return new MLightState();
			}
		}		
	}

	/// <summary>
	/// The resolution of the shadow map if this Light is a ShadowProjector
	/// </summary>
	[Description("The resolution of the shadow map. (can't adjust unless this Light IsShadowProjector)")]
	public override int ShadowMapSize
	{
		get
		{
			if (MyShadow != null)
			{
				return MyShadow.ShadowMapSize;
			}
			else
			{
				// With no shadow, 512 and 1 are reported as defaults, and the setters discard any
				// assigned value.
				return 512;
			}
		}
		set
		{
			if (MyShadow != null)
			{
				MyShadow.ShadowMapSize = value;
			}
		}
	}

	/// <summary>
	/// The texture file used for a LightType = Spotlight-type Light
	/// </summary>
	[Description("The texture file used for the projection map of Spot-type Light.")]
	[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
	public string ProjectionMapFilename
	{
		get
		{
			return m_ProjectionMapFilename;
		}
		set
		{
			// Only the file name after the last backslash is stored, so "textures\\lamp.dds"
			// becomes "lamp.dds". A null value throws here.
			m_ProjectionMapFilename = value.Substring(value.LastIndexOf("\\") + 1);

			// The map is loaded only in the editor or for spotlights, so changing LightType later
			// does not reload it.
			if (MHelpers.EditorMode || LightType == MLightType.Spotlight)
			{
				ProjectionMap.Load(m_ProjectionMapFilename);
			}
		}
	}

	/// <summary>
	/// Range of this Light in meters
	/// </summary>
	[Description("The range in meters of this Light.")]
	public override float Range
	{
		get
		{
			return base.Range;
		}
		set
		{
			base.Range = value;

			if (MyShadow != null)
			{
				MyShadow.Range = value;
			}
		}
	}

	/// <summary>
	/// Intensity of the shadow (1 being totally black)
	/// </summary>
	[Description("The intensity of this Light's shadow, 1 being the most intense black. (can't adjust unless this Light IsShadowProjector)")]
	public float ShadowIntensity
	{
		get
		{
			if (MyShadow != null)
			{
				return MyShadow.Intensity;
			}
			else
			{
				return 1;
			}
		}
		set
		{
			if (MyShadow != null)
			{
				MyShadow.Intensity = value;
			}
		}
	}

	/// <summary>
	/// Amount of falloff area of the spotlight
	/// </summary>
	[Description("The falloff area of Spot-type Light in degrees (must be greater than Spot_Size)")]
	public override float Spot_Falloff
	{
		get
		{
			return base.Spot_Falloff;
		}
		set
		{
			base.Spot_Falloff = value;

			if (MyShadow != null)
			{
				// The shadow cone is kept wider than the light's falloff by
				// ShadowFalloffExtension; for example a falloff of 40 degrees gives the shadow 46.
				MyShadow.Spot_Falloff = value + ShadowFalloffExtension;
			}
		}
	}

	/// <summary>
	/// Whether this object only lights dynamically-lit Actors
	/// </summary>
	[Description("Whether this Light only lights Dynamic Actors")]
	public override bool OnlyIncludeDynamicActors
	{
		get
		{
			return base.OnlyIncludeDynamicActors;
		}
		set
		{
			base.OnlyIncludeDynamicActors = value;

			if (MyShadow != null)
			{
				MyShadow.OnlyIncludeDynamicActors = value;
			}
		}
	}

	/// <summary>
	/// Whether this object only lights statically-lit Actors
	/// </summary>
	[Description("Whether this Light only lights Static Actors. (if it's a shadow projector, it'll only project shadows of Dynamic Actors onto Static Actors)")]
	public override bool OnlyIncludeStaticActors
	{
		get
		{
			return base.OnlyIncludeStaticActors;
		}
		set
		{
			base.OnlyIncludeStaticActors = value;

			if (MyShadow != null)
			{
				MyShadow.OnlyIncludeStaticActors = value;
			}
		}
	}

	/// <summary>
	/// The amount hotspot area of a spotlight
	/// </summary>
	[Description("The hotspot area of Spot-type Light in degrees (must be less than Spot_Falloff)")]
	public override float Spot_Size
	{
		get
		{
			return base.Spot_Size;
		}
		set
		{
			base.Spot_Size = value;

			if (MyShadow != null)
			{
				MyShadow.Spot_Size = value;
			}
		}
	}
	
	public CombinedLight(MWorld world)
		: base(world)
	{
		if (!MHelpers.IsGameApp())
		{
			ProjectionMapFilename = "whitedot.dds";
		}	
	}

	/// <summary>
	/// The call does nothing if the shadow already exists, so setting IsShadowProjector to true
	/// twice never creates a second shadow light.
	/// </summary>
	private void InitializeShadow()
	{
		if (MyShadow != null)
		{
			return;
		}

		MyShadow = new MLight(MyWorld);
		MyShadow.LightType = MLightType.Spotlight;
		MyShadow.IsShadowProjector = true;
		// The shadow light is frozen and unselectable so that it only follows this light through
		// PreRender and cannot be edited on its own.
		MyShadow.IsFrozen = true;
		MyShadow.Spot_Size = Spot_Size;
		// This repeats the falloff offset used by the Spot_Falloff setter, so the two must stay
		// equal.
		MyShadow.Spot_Falloff = Spot_Falloff + ShadowFalloffExtension;
		MyShadow.Range = Range;

		MyShadow.Name = this.Name + "_Shadow";
		// Any later change to this light's inclusion list reaches the shadow only through the
		// copies in PreRender and DeserializationComplete.
		MyShadow.CopyInclusionExclusionList(this);

        MyShadow.Selectable = false;
	}

	private void DeinitializeShadow()
	{
		if (MyShadow == null)
		{
			return;
		}

		MyShadow.Destroy();
		MyShadow = null;
	}

	/// <summary>
	/// The shadow is moved to this light's location and rotation each frame before rendering, so it
	/// never lags the light by a frame.
	/// </summary>
	public override void PreRender(MCamera camera)
	{
		if (MyShadow != null)
		{
			MVector forwardvec = Rotation.GetDir();
			MyShadow.Location = Location;
			MyShadow.Rotation = Rotation;
			MLightState currstate = MyShadow.CurrentState;
			currstate.Position = Location;
			currstate.Direction = forwardvec;

			if (!MHelpers.IsGameApp())
			{
				MyShadow.CopyInclusionExclusionList(this);
			}
		}
	}

	public override void Clone(MActor dest)
	{
		CombinedLight shadDest = (CombinedLight)dest;

		shadDest.LightType = this.LightType;
		// IsShadowProjector is copied before the shadow-only properties below, because
		// ShadowMapSize and ShadowIntensity are ignored on the destination until its shadow
		// exists.
		shadDest.IsShadowProjector = IsShadowProjector;
		shadDest.ProjectionMapFilename = ProjectionMapFilename;
		shadDest.ShadowMapSize = ShadowMapSize;
		shadDest.Range = this.Range;
		shadDest.Intensity = this.Intensity;
		shadDest.ShadowIntensity = ShadowIntensity;
		shadDest.Spot_Falloff = Spot_Falloff;
		shadDest.Spot_Size = Spot_Size;
		shadDest.LightColor = LightColor;
	}

	public override void DeserializationComplete()
	{
        // Keep the shadow projector in sync by copying our inclusion/exclusion list
        if (null != MyShadow)
        {
            MyShadow.CopyInclusionExclusionList(this);
        }
	}

	/// <summary>
	/// The shadow is a separate light, so it has to be destroyed here or it would remain in the
	/// world.
	/// </summary>
	protected override void DisposeResources()
	{
		if (MyShadow != null)
		{
			MyShadow.Destroy();
			MyShadow = null;
		}
		
		base.DisposeResources();
	}

	protected override void SetWorld(MWorld world)
	{
		base.SetWorld(world);

		if (MyShadow != null)
		{
			MyShadow.SetActorWorld(world);
		}
	}
}

using System.ComponentModel.Design;
using System.Drawing.Design;
using ScriptingSystem;
using System.Windows.Forms.Design;
using System.ComponentModel;

[Browsable(true)] //need this attribute so it shows up on the GUI
public class TimedCombinedLight : CombinedLight
{
	/// <summary>
	/// The start time this light begins turning on
	/// </summary>
	[Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
	public float TurnOnHoursStart
	{
		// The hours are stored as minutes, so 19.5 hours is kept as 1170. Tick compares these
		// minutes directly with MSkyController.GetDayTime.
		get { return m_TurnOnTimeStart / 60f; }
		set { m_TurnOnTimeStart = value * 60f; }
	}

	/// <summary>
	/// The end time this light finishes turning on
	/// </summary>
	[Description("Time that the object finishes turning itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
	public float TurnOnHoursEnd
	{
		get { return m_TurnOnTimeEnd / 60f; }
		set { m_TurnOnTimeEnd = value * 60f; }
	}

	/// <summary>
	/// The start time this light begins turning off
	/// </summary>
	[Description("Time that the object starts turning itself off (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
	public float TurnOffHoursStart
	{
		get { return m_TurnOffTimeStart / 60f; }
		set { m_TurnOffTimeStart = value * 60f; }
	}

	/// <summary>
	/// The end time this light finishes turning off
	/// </summary>
	[Description("Time that the object finishes turning itself off (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
	public float TurnOffHoursEnd
	{
		get { return m_TurnOffTimeEnd / 60f; }
		set { m_TurnOffTimeEnd = value * 60f; }
	}

	private float m_TurnOnTimeStart = 0;//in minutes
	private float m_TurnOnTimeEnd = 0;
	private float m_TurnOffTimeStart = 0;
	private float m_TurnOffTimeEnd = 0;
	
	private float originalLightIntensity = 0;
	private float originalShadowIntensity = 0;
	private float displayIntensityFactor = 0;

	public bool OriginalIsHidden = false;

	/// <summary>
	/// Intensities are scaled only for this render and are put back in PostRender, so the stored
	/// values never build up the fade factor.
	/// </summary>
	public override void PreRender(MCamera camera)
	{
		base.PreRender(camera);

		originalLightIntensity = Intensity;
		originalShadowIntensity = ShadowIntensity;

		if (!IsHidden)
		{
			Intensity *= displayIntensityFactor;
			ShadowIntensity *= displayIntensityFactor;
		}
	}

	public override void PostRender(MCamera camera)
	{
		base.PostRender(camera);

		Intensity = originalLightIntensity;
		ShadowIntensity = originalShadowIntensity;
		IsHidden = OriginalIsHidden;
	}

	public TimedCombinedLight(MWorld world) : base(world)
	{

	}
	
	public override void Tick()
	{
		base.Tick();

		// The hidden state is remembered before Tick may hide the light, and PostRender restores
		// it, so a fade never stays hidden permanently.
		OriginalIsHidden = IsHidden;

		if (IsHidden == false)
		{
			displayIntensityFactor = 1;

			// Only bother giving this light a display intensity factor if there is a sky.
			// If there isn't a sky, it means that we're probably not a game app.
			if (MSkyController.HasSky(MyWorld))
			{
				float dT = MSkyController.GetDayTime();
				// When the off end is later than the on end the lit span sits inside one day;
				// otherwise it crosses midnight and the branches run in the opposite order. With
				// on 18 to 19 and off 22 to 23, a time of 18.5 gives 1 - 30/60 = 0.5.
				if (m_TurnOffTimeEnd > m_TurnOnTimeEnd)
				{
					if (dT > m_TurnOnTimeStart && dT < m_TurnOnTimeEnd)
					{
						// If the on start and on end are equal this division is never reached,
						// because no time is strictly between them.
						displayIntensityFactor = 1f - ((m_TurnOnTimeEnd - dT) / (m_TurnOnTimeEnd - m_TurnOnTimeStart));
					}
					else if (dT >= m_TurnOnTimeEnd && dT <= m_TurnOffTimeStart)
					{
						displayIntensityFactor = 1;
					}
					else if (dT > m_TurnOffTimeStart && dT < m_TurnOffTimeEnd)
					{
						displayIntensityFactor = (m_TurnOffTimeEnd - dT) / (m_TurnOffTimeEnd - m_TurnOffTimeStart);
					}
					else
					{
						displayIntensityFactor = 0;
					}
				}
				else
				{
					if (dT > m_TurnOffTimeStart && dT < m_TurnOffTimeEnd)
					{
						displayIntensityFactor = (m_TurnOffTimeEnd - dT) / (m_TurnOffTimeEnd - m_TurnOffTimeStart);
					}
					else if (dT >= m_TurnOffTimeEnd && dT <= m_TurnOnTimeStart)
					{
						displayIntensityFactor = 0;
					}
					else if (dT > m_TurnOnTimeStart && dT < m_TurnOnTimeEnd)
					{
						displayIntensityFactor = 1f - ((m_TurnOnTimeEnd - dT) / (m_TurnOnTimeEnd - m_TurnOnTimeStart));
					}
					else
					{
						displayIntensityFactor = 1;
					}
				}

				// A factor of exactly 0 hides the light until PostRender restores the hidden
				// state.
				IsHidden = (displayIntensityFactor == 0);
			}
		}
		else
		{
			displayIntensityFactor = 0;
		}
	}
}

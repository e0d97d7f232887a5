using System.ComponentModel;
using ScriptingSystem;

[Browsable(true)] //need this attribute so it shows up on the GUI
public class TimedShadowProjector : ShadowProjector
{
	/// <summary>
	/// The start time this light begins turning on
	/// </summary>
	[Description("Time that the object begins to turn itself On (in 24-Hours of the day, such as 19.5 for 7:30 PM)")]
	public float TurnOnHoursStart
	{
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
	private float displayIntensityFactor = 0;

	public bool OriginalIsHidden = false;

	/// <summary>
	/// The base render runs first; the intensity is then scaled only for this frame and restored in
	/// PostRender.
	/// </summary>
	public override void PreRender(MCamera camera)
	{
		base.PreRender(camera);

		originalLightIntensity = Intensity;
		if (!IsHidden)
		{
			Intensity *= displayIntensityFactor;
		}
	}

	public override void PostRender(MCamera camera)
	{
		base.PostRender(camera);

		
		Intensity = originalLightIntensity;
		IsHidden = OriginalIsHidden;
	}

	public TimedShadowProjector(MWorld world)
		: base(world)
	{

	}

	public override void Tick()
	{
		base.Tick();
		
		OriginalIsHidden = IsHidden;

		if (IsHidden == false)
		{
			displayIntensityFactor = 1;

			// Only bother giving this light a display intensity factor if there is a sky.
			// If there isn't a sky, it means that we're probably not a game app.
			if (MSkyController.HasSky(MyWorld))
			{
				float dT = MSkyController.GetDayTime();
				// This uses the same day-time windows as TimedCombinedLight; a time of 22.5 with
				// off 22 to 23 gives 30/60 = 0.5.
				if (m_TurnOffTimeEnd > m_TurnOnTimeEnd)
				{
					if (dT > m_TurnOnTimeStart && dT < m_TurnOnTimeEnd)
					{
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

				// A factor of exactly 0 hides the projector until PostRender restores
				// OriginalIsHidden.
				IsHidden = (displayIntensityFactor == 0);
			}
		}
		else
		{
			displayIntensityFactor = 0;
		}
	}
}

using ScriptingSystem;
using AI;

/// <summary>
/// Static, process-wide camera effects: explosion shake, ground-impact dip and a pit fade to black.
/// Only one effect is active at a time.
/// </summary>
public class CameraEffects
{
	private const float PitFadeDistance = 7.0f;

	private static float effect_starttime = 0.0f;
	private static float effect_time = 0.0f;
	private static float effect_power = 0.0f;

	private static CameraEffectType effect_type = CameraEffectType.Explosion;

	private static float start_check_time = 0.0f;
	private static MVector m_ShakeLocation;

	private static bool bImpactStarted = false;
	private static float m_ImpactStartTime = 0;
	private static float m_ImpactDepth = 0;

	//
	// Effect power fades with distance
	//
	public static float ScaleEffectPower(MVector location, float max_distance, float power)
	{
		// This sentinel means no living local player. In that case the distance is measured from
		// the camera instead.
		float distance = 9999999; //really really large distance (ignore) = 0 power effect
		if (GameCore.Game.LocalAvatar is Player)
		{
			if (!((Player)GameCore.Game.LocalAvatar).IsDead())
			{
				distance = AIHelpers.GetDistance2D(location, GameCore.Game.LocalAvatar.Location);
			}

			if (((Player)GameCore.Game.LocalAvatar).IsInFirstPerson())
			{
				// First-person view doubles the power.
				power *= 2;
			}
		}

		if (distance == 9999999)
		{
			distance = AIHelpers.GetDistance2D(MCameraHandler.GetCameraLocation(), location);
		}

		// Despite the name, the camera distance is compared with max_distance squared. This
		// suggests GetDistance2D returns a squared distance.
		float sqdist = max_distance * max_distance;

		// Up to 25 the effect is at full power. Beyond max² the divisor is set to the distance, so
		// the result becomes 0. For example, with max 10, power 4 and distance 50, the result is
		// 4*(1-50/100)=2.
		if (distance <= 25) //you are close, so full effect
		{
			distance = 0;
		}
		else if (distance > sqdist) //zero effect if beyond max distance
		{
			sqdist = distance;
		}

		return (power * (1 - distance / sqdist));
	}

	//
	// Call AddCameraEffect to add camera fx, if an effect is up then new effect only overwrites
	// the old effect if the new one is of higher power
	//
	public static void AddCameraEffect(CameraEffectType effect, float power, float time)
	{
		// An effect of the same type always replaces the old one. A different type waits until the
		// current one ends, and an untimed one (-1) blocks it for good.
		if ((effect_type != effect) && (effect_type != CameraEffectType.None))
			//if the effect types are the same dont check if we are over the allowed time
		{
			//else see if previous effect is untimed or still running
			if ((effect_time == -1) || (MHelpers.Seconds - effect_starttime <= effect_time))
			{
				return;
			}
		}
		effect_power = power;
		effect_type = effect;
		effect_time = time;
		effect_starttime = MHelpers.Seconds;

		// Clears the shake timer and the impact state so the new effect starts from scratch.
		start_check_time = 0;
		bImpactStarted = false;
		m_ImpactStartTime = 0;
		m_ImpactDepth = 0;
	}

	public static void AddCameraEffect(CameraEffectType effect, float power)
	{
		// The untimed overload refuses to replace any running effect, even one of the same type.
		if (effect_type != CameraEffectType.None)
		{
			//else see if previous effect is untimed or still running
			if ((effect_time == -1) || (MHelpers.Seconds - effect_starttime <= effect_time))
			{
				return;
			}
		}
		effect_power = power;
		effect_type = effect;
		effect_time = -1;		//last till another takes place
		effect_starttime = MHelpers.Seconds;

		start_check_time = 0;
		bImpactStarted = false;
		m_ImpactStartTime = 0;
		m_ImpactDepth = 0;
	}

	public static void RenderFinalFX(MCamera camera)
	{
		if (MHelpers.EditorMode)
			return;

		if (PitPlane.Instance != null)
		{
			// Within PitFadeDistance (7) above the pit plane, the screen fades to black. Alpha is
			// 255 at or below the plane, and at 3.5 above it alpha is about 127.
			float camerafloor = camera.Location.y;
			float pitfloor = PitPlane.Instance.Location.y;
			float pitfeeler = pitfloor + PitFadeDistance;

			if (camerafloor < pitfeeler)
			{
				float diff = 0;
				if (camerafloor > pitfloor)
				{
					diff = (camerafloor - pitfloor) / PitFadeDistance;
				}

				// The box is oversized past the screen edges so it covers the full view.
				MCanvas.Box(MHelpers.ColorFromRGBA(0, 0, 0, (int)(255 * (1 - diff))), -10, -10,
						800 + 250, 600 + 180, MBlendMode.SRCALPHA, MBlendMode.INVSRCALPHA);
			}
		} 
	}

	public static void Update()
	{
		if (MHelpers.EditorMode)
		{
			// Effects are cleared in editor mode so none carries over into play.
			effect_type = CameraEffectType.None;
			return;
		}

		if (effect_type == CameraEffectType.None)
		{
			return;
		}

		if (effect_type == CameraEffectType.Explosion)
		{
			// Explosion shake needs a finite time. An untimed explosion ends straight away.
			if (effect_time != -1 && MHelpers.Seconds - effect_starttime <= effect_time)
			{
				// A new random offset is picked about every 0.03 s and shrinks linearly to 0 over
				// effect_time.
				if (MHelpers.Seconds - start_check_time >= .03f)
				{
					start_check_time = MHelpers.Seconds;				
					m_ShakeLocation = MHelpers.RandomVector * effect_power *
                                (1 - ((MHelpers.Seconds - effect_starttime) / effect_time));
				}

				// Camera changes are skipped while the handler is moving the camera, so the shake
				// does not fight scripted moves.
				if (!MCameraHandler.IsMoving())
				{
					MCameraHandler.ApplyCameraValues();
					MCameraHandler.UpdateDestView(MCameraHandler.GetCameraLocation() + 
						m_ShakeLocation, MCameraHandler.GetCamera().View.GetRotationMatrix().Inverse(), 
						0.0f, MCameraHandler.GetCamera().Fov);
				}
			}
			else
			{
				effect_type = CameraEffectType.None;
				return;
			}
		}
		else if (effect_type == CameraEffectType.GroundImpact)
		{
			if (!bImpactStarted)
			{
                // Sometimes, when the impact happens pretty close together
                // for example, a shrapnel impact or whatever, you want this effect to take
                // effect after the previous finishes.
				if (effect_time == -1 || MHelpers.Seconds - effect_starttime >= effect_time)
				{
					// Start the effect
					// Set the effect
					m_ImpactDepth = effect_power + ((float)MHelpers.random.NextDouble() * effect_power);
					bImpactStarted = true;
					m_ImpactStartTime = MHelpers.Seconds;

					// Setup the velocity vector
					if (!MCameraHandler.IsMoving())
					{
						MCameraHandler.ApplyCameraValues();
						MCameraHandler.UpdateDestView(MCameraHandler.GetCameraLocation() +
							new MVector(0, -m_ImpactDepth, 0), MMatrix.LookTowards(MCameraHandler.GetCameraDirection()),
							0.0f, MCameraHandler.GetCamera().Fov);
					}
					return;
				}
			}

			if (bImpactStarted)
			{
				// The impact dip lasts 0.15 s once it starts.
				if (MHelpers.Seconds - m_ImpactStartTime >= 0.15f)
				{
					// End the effect
					effect_type = CameraEffectType.None;
					return;
				}

				if (!MCameraHandler.IsMoving())
				{
					MCameraHandler.ApplyCameraValues();
					MCameraHandler.UpdateDestView(MCameraHandler.GetCameraLocation() +
						new MVector(0, -m_ImpactDepth, 0), MMatrix.LookTowards(MCameraHandler.GetCameraDirection()),
						0.0f, MCameraHandler.GetCamera().Fov);
				}
			}
		}
	}
}

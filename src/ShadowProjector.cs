using System.ComponentModel;
using ScriptingSystem;

[Browsable(true)] //need this attribute so it shows up on the GUI
public class ShadowProjector : MLight
{
	public ShadowProjector(MWorld world)
		: base(world)
	{
		IsShadowProjector = true;
		LightType = MLightType.Spotlight;
		// This default intensity is set after the light type, and subclasses may override it.
		Intensity = 0.7f;
	}
}

/*
 * Copies a host's location and heading into a Kynapse entity on each input request. On the first
 * call it also sets the entity's size and caps its speed from the host player.
 */
using System.Windows.Forms;
using ScriptingSystem;

public class PlayerEntity : MKynapseEntity {
	/// <summary>
	/// Set at the end of the first GetInput so attribute setup runs once.
	/// </summary>
	bool bInit = false;

	public PlayerEntity(MKynapseEntityDefinition def, MActor actor, uint mask) : base(def, actor, mask) {
	}
	
	public override bool GetInput() {
		if (!bInit) {
			// Each attribute is changed only if present with the expected type; others are
			// skipped.
			if (GetAttribute(MEntityAttribute.LENGTH) is MKynapseEntityLength) {
				MKynapseEntityLength length = (MKynapseEntityLength)GetAttribute(MEntityAttribute.LENGTH);
				length.Length = 0.6f;
			}
			
			if (GetAttribute(MEntityAttribute.WIDTH) is MKynapseEntityWidth) {
				MKynapseEntityWidth width = (MKynapseEntityWidth)GetAttribute(MEntityAttribute.WIDTH);
				width.Width = 0.6f;
			}
			
			if (GetAttribute(MEntityAttribute.HEIGHT) is MKynapseEntityHeight) {
				MKynapseEntityHeight height = (MKynapseEntityHeight)GetAttribute(MEntityAttribute.HEIGHT);
				height.Height = 2.2f;
			}
			
			if (GetAttribute(MEntityAttribute.MAXSPEED) is MKynapseEntityMaxSpeed) {
				MKynapseEntityMaxSpeed spedd = (MKynapseEntityMaxSpeed)GetAttribute(MEntityAttribute.MAXSPEED);
				// The cast throws unless m_host is a PlayerBase.
				spedd.MaxSpeed = ((PlayerBase)m_host).GetMaximumMovementSpeed();
			}
			
			bInit = true;
		}
	
		Position = new MVector(m_host.Location);
		
		float yaw = (float) m_host.Rotation.GetDir().Yaw();
		// Only yaw is kept; pitch and roll are zeroed.
		OriAngles = new MVector(yaw, 0, 0);
		OriVector = MVector.MakeDirection( yaw, 0, 0 );
		
		return true;
	}
}

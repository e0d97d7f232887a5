/*
 * Holds a cylindrical joint description for a joint editor and exposes its maximum force and
 * torque as editable properties. Each setter writes straight into the description, with no range
 * check, and then calls ReCreateJoint; GetNxJointDesc returns that same description object.
 */
using System.ComponentModel;

using ScriptingSystem;

namespace CellFactor
{
    [Browsable(true)]
    class CylindricalJoint : JointsEditor
    {
        // members
        MNxCylindricalJointDesc m_Desc = new MNxCylindricalJointDesc();

        public CylindricalJoint(MWorld world)
            : base(world)
        {

        }

        public override MNxJointDesc GetNxJointDesc() { return m_Desc; }

        [Category("Joint Properties")]
        public float MaxForce
        {
            get { return m_Desc.MaxForce; }
            set
            {
                m_Desc.MaxForce = value;
                ReCreateJoint();
            }
        }

        [Category("Joint Properties")]
        public float MaxTorque
        {
            get { return m_Desc.MaxTorque; }
            set
            {
                m_Desc.MaxTorque = value;
                ReCreateJoint();
            }
        }
    }
}

/*
 * Edits a spherical joint whose description carries a twist limit pair, a single swing limit,
 * twist and swing springs, a general joint spring and a swing axis, each held in its own field and
 * plugged in by the constructors. Edits follow one pattern: change one value, test the
 * descriptor's Valid flag, then either reassign it into the description and call ReCreateJoint or
 * put the old value back. The swing axis is editable as a space-separated string or per component,
 * and GetJointFlags turns nonzero values into five enable bits. Clone copies settings to another
 * spherical joint through these same setters.
 */
using System;
using System.ComponentModel;

using ScriptingSystem;

namespace CellFactor
{
    [Browsable(true)]
    class SphericalJoint : JointsEditor
    {
        // joint flag bits
        const uint FlagTwistLimitEnabled = 1;
        /// <summary>
        /// Five independent bits for GetJointFlags; for instance a twist limit plus a swing spring
        /// gives 1 | 8 = 9.
        /// </summary>
        const uint FlagSwingLimitEnabled = 2;
        const uint FlagTwistSpringEnabled = 4;
        const uint FlagSwingSpringEnabled = 8;
        const uint FlagJointSpringEnabled = 16;

        // members
        MNxSphericalJointDesc m_Desc = new MNxSphericalJointDesc();
        /// <summary>
        /// The twist limit is a high/low pair, while the swing limit is a single descriptor with
        /// one Value, so only the twist ends are checked against each other.
        /// </summary>
        MNxJointLimitPairDesc m_TwistLimit = new MNxJointLimitPairDesc();
        MNxJointLimitDesc m_TwistHigh = new MNxJointLimitDesc();
        MNxJointLimitDesc m_TwistLow = new MNxJointLimitDesc();
        MNxJointLimitDesc m_SwingLimit = new MNxJointLimitDesc();
        MNxSpringDesc m_TwistSpring = new MNxSpringDesc();
        MNxSpringDesc m_SwingSpring = new MNxSpringDesc();
        MNxSpringDesc m_Spring = new MNxSpringDesc();

        // functions
        public SphericalJoint(MWorld world)
            : base(world)
        {
            // Ends go into the twist pair before the pair goes into the description; all seven
            // assignments are repeated in the other constructor and must stay matched.
            m_TwistLimit.High = m_TwistHigh;
            m_TwistLimit.Low = m_TwistLow;
            m_Desc.TwistLimit = m_TwistLimit;
            m_Desc.SwingLimit = m_SwingLimit;
            m_Desc.TwistSpring = m_TwistSpring;
            m_Desc.SwingSpring = m_SwingSpring;
            m_Desc.JointSpring = m_Spring;
        }

        public SphericalJoint(MWorld world, RigidActor actor)
            : base(world, actor)
        {
            m_TwistLimit.High = m_TwistHigh;
            m_TwistLimit.Low = m_TwistLow;
            m_Desc.TwistLimit = m_TwistLimit;
            m_Desc.SwingLimit = m_SwingLimit;
            m_Desc.TwistSpring = m_TwistSpring;
            m_Desc.SwingSpring = m_SwingSpring;
            m_Desc.JointSpring = m_Spring;
        }

        /// <summary>
        /// ProjectionAngle is not among the copied settings. Twist values are copied through the
        /// High_/Low_ properties; High goes first and again after Low, so the checks of one end
        /// against the other on the target refuse no valid range.
        /// </summary>
        public override void Clone(MActor dest)
        {
            base.Clone(dest);
            // The cast throws InvalidCastException unless dest is a SphericalJoint; each copy
            // passes through the target's setters, so a value its descriptor calls invalid leaves
            // the target's old value in place.
            SphericalJoint other = (SphericalJoint)dest;

            other.High_Hardness = this.High_Hardness;
            other.High_Restitution = this.High_Restitution;
            other.High_Value = this.High_Value;

            other.Low_Hardness = this.Low_Hardness;
            other.Low_Restitution = this.Low_Restitution;
            other.Low_Value = this.Low_Value;
            // Example: source twist 0.5 to 2 copied onto a target of 4 to 8. High 2 is first
            // refused because 2 < 4; Low 0.5 passes since 0.5 <= 8; this repeat then sets high 2
            // against the new low 0.5.
            other.High_Value = this.High_Value;

            other.MaxForce = this.MaxForce;
            other.MaxTorque = this.MaxTorque;
            // ProjectionMode and ProjectionDistance here read this joint's own properties, the
            // same as the this-qualified lines.
            other.ProjectionMode = ProjectionMode;
            other.ProjectionDistance = ProjectionDistance;

            other.Spring_Damper = this.Spring_Damper;
            other.Spring_Spring = this.Spring_Spring;
            other.Spring_TargetValue = this.Spring_TargetValue;

            // Swing spring and swing limit settings are copied interleaved; each still faces only
            // its own descriptor's Valid test.
            other.Swing_Damper = this.Swing_Damper;
            other.Swing_Hardness = this.Swing_Hardness;
            other.Swing_Restitution = this.Swing_Restitution;
            other.Swing_Spring = this.Swing_Spring;
            other.Swing_TargetValue = this.Swing_TargetValue;
            other.Swing_Value = this.Swing_Value;

            // The per-component setters check no Valid flag and rebuild the joint after each of
            // the three writes, so the target passes through mixed axes, such as source x with
            // target y and z, before the last write.
            other.SwingAxis_X = this.SwingAxis_X;
            other.SwingAxis_Y = this.SwingAxis_Y;
            other.SwingAxis_Z = this.SwingAxis_Z;

            other.Twist_Damper = this.Twist_Damper;
            other.Twist_Spring = this.Twist_Spring;
            other.Twist_TargetValue = this.Twist_TargetValue;
        }

        public override MNxJointDesc GetNxJointDesc() { return m_Desc; }

		public override void SetFlags(uint flags) 
		{
			// Stores the flag word unchanged, without checking it against the five Flag constants.
			m_Desc.Flags = flags;
		}

        protected override uint GetJointFlags()
        {
            // get the right flags
            uint flags = 0;
            // Each bit is set when its defining value is nonzero: joint, twist and swing spring
            // stiffness, either twist end, or the swing limit Value. Example: twist high 0.4,
            // twist low 0, swing limit 0, all springs 0 gives flags 1.
            if (m_Spring.Spring != 0)
                flags |= FlagJointSpringEnabled;

            // Reads the ends through the pair rather than m_TwistHigh and m_TwistLow; a twist
            // range of 0 to 0 counts as no limit.
            if (m_TwistLimit.High.Value != 0 || m_TwistLimit.Low.Value != 0)
                flags |= FlagTwistLimitEnabled;

            if (m_SwingLimit.Value != 0)
                flags |= FlagSwingLimitEnabled;

            if (m_TwistSpring.Spring != 0)
                flags |= FlagTwistSpringEnabled;

            if (m_SwingSpring.Spring != 0)
                flags |= FlagSwingSpringEnabled;

            return flags;
        }

        protected void SpringChanged()
        {
            // The general spring goes into JointSpring, not TwistSpring or SwingSpring;
            // ReCreateJoint follows only after the spring passed Valid.
            m_Desc.JointSpring = m_Spring;
            ReCreateJoint();
        }

        [Category("Joint Spring")]
        public float Spring_Damper
        {
            get { return m_Spring.Damper; }
            set
            {
                // Same guard as every descriptor-backed setter: the old value is kept in temp and
                // restored when Valid is false, in which case the joint is not rebuilt and no
                // error is raised.
                float temp = m_Spring.Damper;
                m_Spring.Damper = value;
                if (m_Spring.Valid)
                    SpringChanged();
                else
                    m_Spring.Damper = temp;
            }
        }

        [Category("Joint Spring")]
        public float Spring_Spring
        {
            get { return m_Spring.Spring; }
            set
            {
                float temp = m_Spring.Spring;
                m_Spring.Spring = value;
                if (m_Spring.Valid)
                    SpringChanged();
                else
                    m_Spring.Spring = temp;
            }
        }

        [Category("Joint Spring")]
        public float Spring_TargetValue
        {
            get { return m_Spring.TargetValue; }
            set
            {
                float temp = m_Spring.TargetValue;
                m_Spring.TargetValue = value;
                if (m_Spring.Valid)
                    SpringChanged();
                else
                    m_Spring.TargetValue = temp;
            }
        }

        [Category("Swing Axis")]
        public string SwingAxis
        {
            get
            {
                // Formats as the three components separated by single spaces, for example "0 1 0";
                // the setter below parses that same shape, with both sides using the current
                // culture's number format.
                MVector vec = m_Desc.SwingAxis;
                return vec.x + " " + vec.y + " " + vec.z;
            }
            set
            {
                try
                {
                    string var = value;
                    // Splitting on single spaces needs exactly three parts: "1 0 0" is parsed,
                    // while "1  0 0" gives four parts and "1 0" two, and either is ignored with no
                    // change.
                    string[] strData = var.Split(' ');
                    if (strData.Length == 3)
                    {
                        // temp is the value written back in the else branch when the new axis
                        // leaves the description invalid.
                        MVector temp = new MVector();
                        m_Desc.SwingAxis.Copy(temp);

                        MVector vector = new MVector();
                        // If any component fails to convert, the exception skips the assignment to
                        // SwingAxis and lands in the empty catch, so the axis keeps its old value;
                        // for example "1 x 0" changes nothing.
                        vector.x = System.Convert.ToSingle(strData[0]);
                        vector.y = System.Convert.ToSingle(strData[1]);
                        vector.z = System.Convert.ToSingle(strData[2]);
                        m_Desc.SwingAxis = vector;

                        // Unlike the per-component setters, this path tests the whole
                        // description's Valid flag before rebuilding.
                        if (m_Desc.Valid)
                        {
                            ReCreateJoint();
                        }
                        else
                        {
                            m_Desc.SwingAxis = temp;
                        }
                    }
                }
                catch
                {
                    //  No conversion. good.
                }
            }
        }

        [Category("Swing Axis")]
        public float SwingAxis_X
        {
            get { return m_Desc.SwingAxis.x; }
            set
            {
                // Reads the axis, changes x, assigns the vector back and rebuilds; no Valid check
                // runs, so values the string setter would revert are kept here.
                MVector temp = m_Desc.SwingAxis;
                temp.x = value;
                m_Desc.SwingAxis = temp;
                ReCreateJoint();
            }
        }

        [Category("Swing Axis")]
        public float SwingAxis_Y
        {
            get { return m_Desc.SwingAxis.y; }
            set
            {
                MVector temp = m_Desc.SwingAxis;
                temp.y = value;
                m_Desc.SwingAxis = temp;
                ReCreateJoint();
            }
        }

        [Category("Swing Axis")]
        public float SwingAxis_Z
        {
            get { return m_Desc.SwingAxis.z; }
            set
            {
                MVector temp = m_Desc.SwingAxis;
                temp.z = value;
                m_Desc.SwingAxis = temp;
                ReCreateJoint();
            }
        }

        protected void SwingSpringChanged()
        {
            // Reassigns the edited swing spring into the description before rebuilding; a nonzero
            // Swing_Spring sets FlagSwingSpringEnabled.
            m_Desc.SwingSpring = m_SwingSpring;
            ReCreateJoint();
        }

        [Category("Swing Spring")]
        public float Swing_Damper
        {
            get { return m_SwingSpring.Damper; }
            set
            {
                float temp = m_SwingSpring.Damper;
                m_SwingSpring.Damper = value;
                if (m_SwingSpring.Valid)
                    SwingSpringChanged();
                else
                    m_SwingSpring.Damper = temp;
            }
        }

        [Category("Swing Spring")]
        public float Swing_Spring
        {
            get { return m_SwingSpring.Spring; }
            set
            {
                float temp = m_SwingSpring.Spring;
                m_SwingSpring.Spring = value;
                if (m_SwingSpring.Valid)
                    SwingSpringChanged();
                else
                    m_SwingSpring.Spring = temp;
            }
        }

        [Category("Swing Spring")]
        public float Swing_TargetValue
        {
            get { return m_SwingSpring.TargetValue; }
            set
            {
                float temp = m_SwingSpring.TargetValue;
                m_SwingSpring.TargetValue = value;
                if (m_SwingSpring.Valid)
                    SwingSpringChanged();
                else
                    m_SwingSpring.TargetValue = temp;
            }
        }

        protected void TwistSpringChanged()
        {
            // Same as SwingSpringChanged for the twist spring; a nonzero Twist_Spring sets
            // FlagTwistSpringEnabled.
            m_Desc.TwistSpring = m_TwistSpring;
            ReCreateJoint();
        }

        [Category("Twist Spring")]
        public float Twist_Damper
        {
            get { return m_TwistSpring.Damper; }
            set
            {
                float temp = m_TwistSpring.Damper;
                m_TwistSpring.Damper = value;
                if (m_TwistSpring.Valid)
                    TwistSpringChanged();
                else
                    m_TwistSpring.Damper = temp;
            }
        }

        [Category("Twist Spring")]
        public float Twist_Spring
        {
            get { return m_TwistSpring.Spring; }
            set
            {
                float temp = m_TwistSpring.Spring;
                m_TwistSpring.Spring = value;
                if (m_TwistSpring.Valid)
                    TwistSpringChanged();
                else
                    m_TwistSpring.Spring = temp;
            }
        }

        [Category("Twist Spring")]
        public float Twist_TargetValue
        {
            get { return m_TwistSpring.TargetValue; }
            set
            {
                float temp = m_TwistSpring.TargetValue;
                m_TwistSpring.TargetValue = value;
                if (m_TwistSpring.Valid)
                    TwistSpringChanged();
                else
                    m_TwistSpring.TargetValue = temp;
            }
        }

        protected void SwingLimitChanged()
        {
            // The swing limit is one descriptor, so this helper replaces it whole; a nonzero
            // Swing_Value sets FlagSwingLimitEnabled.
            m_Desc.SwingLimit = m_SwingLimit;
            ReCreateJoint();
        }

        [Category("Swing Limit")]
        public float Swing_Restitution
        {
            get { return m_SwingLimit.Restitution; }
            set
            {
                float temp = m_SwingLimit.Restitution;
                m_SwingLimit.Restitution = value;
                if (m_SwingLimit.Valid)
                    SwingLimitChanged();
                else
                    m_SwingLimit.Restitution = temp;
            }
        }

        [Category("Swing Limit")]
        public float Swing_Hardness
        {
            get { return m_SwingLimit.Hardness; }
            set
            {
                float temp = m_SwingLimit.Hardness;
                m_SwingLimit.Hardness = value;
                if (m_SwingLimit.Valid)
                    SwingLimitChanged();
                else
                    m_SwingLimit.Hardness = temp;
            }
        }

        [Category("Swing Limit")]
        public float Swing_Value
        {
            get { return m_SwingLimit.Value; }
            set
            {
                // Only the descriptor's Valid test applies; unlike the twist ends there is no
                // second value to compare with.
                float temp = m_SwingLimit.Value;
                m_SwingLimit.Value = value;
                if (m_SwingLimit.Valid)
                    SwingLimitChanged();
                else
                    m_SwingLimit.Value = temp;
            }
        }

        protected void TwistHighLimitChanged()
        {
            // Each twist helper reassigns its end into the pair and the pair into the description,
            // the order the constructors use.
            m_TwistLimit.High = m_TwistHigh;
            m_Desc.TwistLimit = m_TwistLimit;
            ReCreateJoint();
        }

        protected void TwistLowLimitChanged()
        {
            m_TwistLimit.Low = m_TwistLow;
            m_Desc.TwistLimit = m_TwistLimit;
            ReCreateJoint();
        }

        [Category("Twist Limits")]
        public float High_Restitution
        {
            get { return m_TwistHigh.Restitution; }
            set
            {
                float temp = m_TwistHigh.Restitution;
                m_TwistHigh.Restitution = value;
                if (m_TwistHigh.Valid)
                    TwistHighLimitChanged();
                else
                    m_TwistHigh.Restitution = temp;
            }
        }

        [Category("Twist Limits")]
        public float High_Hardness
        {
            get { return m_TwistHigh.Hardness; }
            set
            {
                float temp = m_TwistHigh.Hardness;
                m_TwistHigh.Hardness = value;
                if (m_TwistHigh.Valid)
                    TwistHighLimitChanged();
                else
                    m_TwistHigh.Hardness = temp;
            }
        }

        [Category("Twist Limits")]
        public float High_Value
        {
            get { return m_TwistHigh.Value; }
            set
            {
                float temp = m_TwistHigh.Value;
                m_TwistHigh.Value = value;
                // Beyond Valid, the new high must be at least the current twist low. Example: low
                // 0.3, setting 0.1 is reverted; setting 0.3 passes because equal ends are allowed.
                if (m_TwistHigh.Valid && value >= m_TwistLow.Value)
                    TwistHighLimitChanged();
                else
                    m_TwistHigh.Value = temp;
            }
        }

        [Category("Twist Limits")]
        public float Low_Restitution
        {
            get { return m_TwistLow.Restitution; }
            set
            {
                float temp = m_TwistLow.Restitution;
                m_TwistLow.Restitution = value;
                if (m_TwistLow.Valid)
                    TwistLowLimitChanged();
                else
                    m_TwistLow.Restitution = temp;
            }
        }

        [Category("Twist Limits")]
        public float Low_Hardness
        {
            get { return m_TwistLow.Hardness; }
            set
            {
                float temp = m_TwistLow.Hardness;
                m_TwistLow.Hardness = value;
                if (m_TwistLow.Valid)
                    TwistLowLimitChanged();
                else
                    m_TwistLow.Hardness = temp;
            }
        }

        [Category("Twist Limits")]
        public float Low_Value
        {
            get { return m_TwistLow.Value; }
            set
            {
                float temp = m_TwistLow.Value;
                m_TwistLow.Value = value;
                // Mirror check: the low end may not exceed the current high, so raising a whole
                // range needs High_Value set first; e.g. high 1, low 0, setting low 1.5 is
                // reverted.
                if (m_TwistLow.Valid && value <= m_TwistHigh.Value)
                    TwistLowLimitChanged();
                else
                    m_TwistLow.Value = temp;
            }
        }

        [Category("Joint Properties")]
        public float MaxForce
        {
            get { return m_Desc.MaxForce; }
            set
            {
                // No Valid check: any float is stored and the joint rebuilt on every assignment.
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

        [Category("Joint Properties")]
        public float ProjectionDistance
        {
            get { return m_Desc.ProjectionDistance; }
            set
            {
                // Stored without validation, as with MaxForce; each change rebuilds the joint.
                m_Desc.ProjectionDistance = value;
                ReCreateJoint();
            }
        }

        [Category("Joint Properties")]
        public MNxJointProjectionMode ProjectionMode
        {
            get { return m_Desc.ProjectionMode; }
            set
            {
                m_Desc.ProjectionMode = value;
                ReCreateJoint();
            }
        }
    }
}

/*
 * Edits a revolute joint through one description object plus separate limit, motor and spring
 * descriptors that the constructors plug into it. Each descriptor-backed property writes one
 * field, checks that descriptor's Valid flag, and either pushes it back into the description and
 * calls ReCreateJoint or restores the previous value, so a rejected entry is dropped without an
 * error. GetJointFlags derives the enable bits from which values are nonzero, SetFlags stores a
 * flag word in the description, and Clone replays each editable property onto another revolute
 * joint through the same setters.
 */
using System;
using System.ComponentModel;

using ScriptingSystem;

namespace CellFactor
{
    [Browsable(true)]
    class RevoluteJoint : JointsEditor
    {
        // joint flag bits
        const uint FlagLimitEnabled = 1;
        /// <summary>
        /// Bit values ORed together by GetJointFlags; a joint with an active spring and motor
        /// yields 4 | 2 = 6.
        /// </summary>
        const uint FlagMotorEnabled = 2;
        const uint FlagSpringEnabled = 4;

        // members
        MNxRevoluteJointDesc m_Desc = new MNxRevoluteJointDesc();
        /// <summary>
        /// The pair holds the high and low ends; the constructors assign the ends, motor and spring
        /// into the pair and description, and the *Changed helpers assign them again after each
        /// accepted edit.
        /// </summary>
        MNxJointLimitPairDesc m_Limit = new MNxJointLimitPairDesc();
        MNxJointLimitDesc m_High = new MNxJointLimitDesc();
        MNxJointLimitDesc m_Low = new MNxJointLimitDesc();
        MNxMotorDesc m_Motor = new MNxMotorDesc();
        MNxSpringDesc m_Spring = new MNxSpringDesc();

        // functions

        public RevoluteJoint(MWorld world)
            : base(world)
        {
            // Ends are set on the pair before the pair is assigned to the description, the same
            // order HighLimitChanged and LowLimitChanged follow.
            m_Limit.High = m_High;
            m_Limit.Low = m_Low;

            m_Desc.Limit = m_Limit;
            m_Desc.Motor = m_Motor;
            m_Desc.Spring = m_Spring;
        }

        public RevoluteJoint(MWorld world, RigidActor actor)
            : base(world, actor)
        {
            // Same wiring as the world-only constructor; a sub-descriptor added to one constructor
            // must be added here too.
            m_Limit.High = m_High;
            m_Limit.Low = m_Low;

            m_Desc.Limit = m_Limit;
            m_Desc.Motor = m_Motor;
            m_Desc.Spring = m_Spring;
        }

        public override void Clone(MActor dest)
        {
            base.Clone(dest);
            // The cast throws InvalidCastException when dest is not a RevoluteJoint; every copy
            // below goes through the target's public setters, so each value faces the same Valid
            // and ordering checks as an edit and may be silently refused.
            RevoluteJoint other = (RevoluteJoint)dest;

            other.High_Hardness = this.High_Hardness;
            other.High_Restitution = this.High_Restitution;
            // High_Value is copied before Low_Value and again after it: the high setter rejects a
            // value below the target's current low, and the low setter rejects one above its high.
            other.High_Value = this.High_Value;

            other.Low_Hardness = this.Low_Hardness;
            other.Low_Restitution = this.Low_Restitution;
            other.Low_Value = this.Low_Value;
            // Example: source low -5 and high -2, target both 0. The first High_Value of -2 is
            // refused since -2 < 0; Low_Value -5 passes as -5 <= 0; this second High_Value -2 now
            // passes as -2 >= -5.
            other.High_Value = this.High_Value;

            // These setters call ReCreateJoint on the target, so cloning rebuilds its joint once
            // per accepted assignment.
            other.MaxForce = this.MaxForce;
            other.MaxTorque = this.MaxTorque;

            other.ProjectionAngle = this.ProjectionAngle;
            other.ProjectionMode = this.ProjectionMode;
            other.ProjectionDistance = this.ProjectionDistance;

            other.Spring_Damper = this.Spring_Damper;
            other.Spring_Spring = this.Spring_Spring;
            other.Spring_TargetValue = this.Spring_TargetValue;

            other.Motor_FreeSpin = this.Motor_FreeSpin;
            other.Motor_MaxForce = this.Motor_MaxForce;
            other.Motor_VelTarget = this.Motor_VelTarget;
        }

		public override void SetFlags(uint flags) 
		{
			// Stores the flag word as given; no bits are checked against the three Flag constants.
			m_Desc.Flags = flags;
		}

        protected override uint GetJointFlags()
        {
            // get the right flags
            uint flags = 0;
            // Each feature counts as enabled when its defining value is nonzero. Example: spring
            // stiffness 0, high limit 0.5, low 0, motor MaxForce 10 gives 1 | 2 = 3.
            if (m_Spring.Spring != 0)
                flags |= FlagSpringEnabled;

            // Any entry in m_LimitPlanes turns the limit on even when both limit values are 0;
            // with no planes, a 0 to 0 range leaves the limit bit clear.
            if (m_Desc.Limit.High.Value != 0 || m_Desc.Limit.Low.Value != 0 || m_LimitPlanes.Count > 0)
                flags |= FlagLimitEnabled;

            if (m_Desc.Motor.MaxForce != 0)
                flags |= FlagMotorEnabled;

            return flags;
        }

        public override MNxJointDesc GetNxJointDesc() { return m_Desc; }

        // members
        protected void SpringChanged()
        {
            // Called only after the edited spring passed Valid; assigning m_Spring back into the
            // description before ReCreateJoint keeps the description holding the edited spring.
            m_Desc.Spring = m_Spring;
            ReCreateJoint();
        }

        [Category("Joint Spring")]
        public float Spring_Damper
        {
            get { return m_Spring.Damper; }
            set
            {
                // Setter pattern used throughout: keep the old value, write the new one, and ask
                // the whole descriptor for Valid; if invalid, the old value is restored and
                // ReCreateJoint is not called, so the property keeps its previous value.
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
                // A nonzero stiffness here is what sets FlagSpringEnabled in GetJointFlags; 0
                // leaves the spring off.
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

        protected void MotorChanged()
        {
            m_Desc.Motor = m_Motor;
            ReCreateJoint();
        }

        [Category("Joint Motor")]
        public float Motor_MaxForce
        {
            get { return m_Motor.MaxForce; }
            set
            {
                // A nonzero MaxForce here sets FlagMotorEnabled in GetJointFlags; the target
                // velocity and free spin have no effect on the flags.
                float temp = m_Motor.MaxForce;
                m_Motor.MaxForce = value;
                if (m_Motor.Valid)
                    MotorChanged();
                else
                    m_Motor.MaxForce = temp;
            }
        }

        [Category("Joint Motor")]
        public bool Motor_FreeSpin
        {
            get { return m_Motor.FreeSpin; }
            set
            {
                bool temp = m_Motor.FreeSpin;
                m_Motor.FreeSpin = value;
                if (m_Motor.Valid)
                    MotorChanged();
                else
                    m_Motor.FreeSpin = temp;
            }
        }

        [Category("Joint Motor")]
        public float Motor_VelTarget
        {
            get { return m_Motor.VelTarget; }
            set
            {
                float temp = m_Motor.VelTarget;
                m_Motor.VelTarget = value;
                if (m_Motor.Valid)
                    MotorChanged();
                else
                    m_Motor.VelTarget = temp;
            }
        }

        protected void HighLimitChanged()
        {
            m_Limit.High = m_High;

            m_Desc.Limit = m_Limit;
            ReCreateJoint();
        }

        protected void LowLimitChanged()
        {
            m_Limit.Low = m_Low;

            m_Desc.Limit = m_Limit;
            ReCreateJoint();
        }

        [Category("Joint Limits")]
        public float High_Restitution
        {
            get { return m_High.Restitution; }
            set
            {
                float temp = m_High.Restitution;
                m_High.Restitution = value;
                if (m_High.Valid)
                    HighLimitChanged();
                else
                    m_High.Restitution = temp;
            }
        }

        [Category("Joint Limits")]
        public float High_Hardness
        {
            get { return m_High.Hardness; }
            set
            {
                float temp = m_High.Hardness;
                m_High.Hardness = value;
                if (m_High.Valid)
                    HighLimitChanged();
                else
                    m_High.Hardness = temp;
            }
        }

        [Category("Joint Limits")]
        public float High_Value
        {
            get { return m_High.Value; }
            set
            {
                float temp = m_High.Value;
                m_High.Value = value;
                // Beyond Valid, the high end must stay at or above the current low. Example: with
                // low 0.2, setting 0.1 is reverted, while 0.2 is accepted since equal ends pass.
                if (m_High.Valid && m_High.Value >= m_Low.Value)
                    HighLimitChanged();
                else
                    m_High.Value = temp;
            }
        }

        [Category("Joint Limits")]
        public float Low_Restitution
        {
            get { return m_Low.Restitution; }
            set
            {
                float temp = m_Low.Restitution;
                m_Low.Restitution = value;
                if (m_Low.Valid)
                    LowLimitChanged();
                else
                    m_Low.Restitution = temp;
            }
        }

        [Category("Joint Limits")]
        public float Low_Hardness
        {
            get { return m_Low.Hardness; }
            set
            {
                float temp = m_Low.Hardness;
                m_Low.Hardness = value;
                if (m_Low.Valid)
                    LowLimitChanged();
                else
                    m_Low.Hardness = temp;
            }
        }

        [Category("Joint Limits")]
        public float Low_Value
        {
            get { return m_Low.Value; }
            set
            {
                float temp = m_Low.Value;
                m_Low.Value = value;
                // Mirror of the High_Value check: the low end may equal but not exceed the current
                // high, so moving a range upward must raise High_Value first; e.g. high 1, low 0,
                // setting low 2 is reverted until high is at least 2.
                if (m_Low.Valid && value <= m_High.Value)
                    LowLimitChanged();
                else
                    m_Low.Value = temp;
            }
        }

        [Category("Joint Properties")]
        public float MaxForce
        {
            get { return m_Desc.MaxForce; }
            set
            {
                // Unlike the descriptor-backed setters, no Valid check runs here; any float,
                // including a negative one, is stored and the joint rebuilt.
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
        public float ProjectionAngle
        {
            get { return m_Desc.ProjectionAngle; }
            set
            {
                // Projection settings are stored unchecked and each change rebuilds the joint, as
                // with MaxForce.
                m_Desc.ProjectionAngle = value;
                ReCreateJoint();
            }
        }
        
        [Category("Joint Properties")]
        public float ProjectionDistance
        {
            get { return m_Desc.ProjectionDistance; }
            set
            {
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

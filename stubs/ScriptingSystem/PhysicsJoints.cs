// Stand-in for the game engine's scripting API (not the engine): joint descriptions and joints (kept, not solved).
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    [Flags]
    public enum NX_JOINT_FLAGS : uint
    {
        NX_JF_COLLISION_ENABLED = 1 << 0
    }

    public class MNxSpringDesc
    {
        public float Spring = 0;
        public float Damper = 0;
        public float TargetValue = 0;

        public bool Valid
        {
            get { return Spring >= 0 && Damper >= 0; }
        }
    }

    public class MNxMotorDesc
    {
        public float VelTarget = 0;
        public float MaxForce = 0;
        public bool FreeSpin = false;

        public bool Valid
        {
            get { return MaxForce >= 0; }
        }
    }

    public class MNxJointLimitDesc
    {
        public float Value = 0;
        public float Restitution = 0;
        public float Hardness = 1;

        public bool Valid
        {
            get { return Restitution >= 0 && Restitution <= 1 && Hardness >= 0 && Hardness <= 1; }
        }
    }

    public class MNxJointLimitPairDesc
    {
        public MNxJointLimitDesc Low = new MNxJointLimitDesc();
        public MNxJointLimitDesc High = new MNxJointLimitDesc();

        public bool Valid
        {
            get { return Low != null && High != null && Low.Valid && High.Valid && Low.Value <= High.Value; }
        }
    }

    public class MNxJointLimitSoftDesc
    {
        public float Value = 0;
        public float Restitution = 0;
        public float Spring = 0;
        public float Damping = 0;

        public bool Valid
        {
            get { return Restitution >= 0 && Restitution <= 1 && Spring >= 0 && Damping >= 0; }
        }
    }

    public class MNxJointLimitSoftPairDesc
    {
        public MNxJointLimitSoftDesc Low = new MNxJointLimitSoftDesc();
        public MNxJointLimitSoftDesc High = new MNxJointLimitSoftDesc();

        public bool Valid
        {
            get { return Low != null && High != null && Low.Valid && High.Valid && Low.Value <= High.Value; }
        }
    }

    // What every joint description has: the two actors (null is the world), anchor, axis, breaking limits and flags.
    public abstract class MNxJointDesc
    {
        public MNxActor Actor1 = null;
        public MNxActor Actor2 = null;
        public MVector GlobalAnchor = new MVector();
        public MVector GlobalAxis = new MVector(0, 0, 1);
        public float MaxForce = float.MaxValue;
        public float MaxTorque = float.MaxValue;
        public uint Flags = 0;
        public string Name = "";

        // Two different actors (one may be the world), breaking limits above zero and an axis.
        public bool Valid
        {
            get
            {
                if (Actor1 == null && Actor2 == null)
                {
                    return false;
                }
                if (Actor1 == Actor2)
                {
                    return false;
                }
                if (!(MaxForce > 0) || !(MaxTorque > 0))
                {
                    return false;
                }
                if (GlobalAnchor == null || GlobalAxis == null || GlobalAxis.Length() < 1e-6f)
                {
                    return false;
                }
                return IsValidJoint();
            }
        }

        protected virtual bool IsValidJoint()
        {
            return true;
        }
    }

    public class MNxD6JointDesc : MNxJointDesc
    {
        public MNxD6JointMotion xMotion = MNxD6JointMotion.Free;
        public MNxD6JointMotion yMotion = MNxD6JointMotion.Free;
        public MNxD6JointMotion zMotion = MNxD6JointMotion.Free;
        public MNxD6JointMotion swing1Motion = MNxD6JointMotion.Free;
        public MNxD6JointMotion swing2Motion = MNxD6JointMotion.Free;
        public MNxD6JointMotion twistMotion = MNxD6JointMotion.Free;
        public MNxJointLimitSoftDesc LinearLimit = new MNxJointLimitSoftDesc();
        public MNxJointLimitSoftDesc Swing1Limit = new MNxJointLimitSoftDesc();
        public MNxJointLimitSoftDesc Swing2Limit = new MNxJointLimitSoftDesc();
        public MNxJointLimitSoftPairDesc TwistLimit = new MNxJointLimitSoftPairDesc();

        protected override bool IsValidJoint()
        {
            return LinearLimit.Valid && Swing1Limit.Valid && Swing2Limit.Valid && TwistLimit.Valid;
        }
    }

    public class MNxRevoluteJointDesc : MNxJointDesc
    {
        public MNxJointLimitPairDesc Limit = new MNxJointLimitPairDesc();
        public MNxMotorDesc Motor = new MNxMotorDesc();
        public MNxSpringDesc Spring = new MNxSpringDesc();
        public float ProjectionDistance = 1;
        public float ProjectionAngle = 0.0872f;
        public MNxJointProjectionMode ProjectionMode = MNxJointProjectionMode.None;

        protected override bool IsValidJoint()
        {
            return Limit.Valid && Motor.Valid && Spring.Valid && ProjectionDistance >= 0;
        }
    }

    public class MNxSphericalJointDesc : MNxJointDesc
    {
        public MVector SwingAxis = new MVector(0, 0, 1);
        public MNxJointLimitPairDesc TwistLimit = new MNxJointLimitPairDesc();
        public MNxJointLimitDesc SwingLimit = new MNxJointLimitDesc();
        public MNxSpringDesc TwistSpring = new MNxSpringDesc();
        public MNxSpringDesc SwingSpring = new MNxSpringDesc();
        public MNxSpringDesc JointSpring = new MNxSpringDesc();
        public float ProjectionDistance = 1;
        public MNxJointProjectionMode ProjectionMode = MNxJointProjectionMode.None;

        protected override bool IsValidJoint()
        {
            return SwingAxis != null && SwingAxis.Length() > 1e-6f && TwistLimit.Valid && SwingLimit.Valid
                && TwistSpring.Valid && SwingSpring.Valid && JointSpring.Valid && ProjectionDistance >= 0;
        }
    }

    public class MNxPrismaticJointDesc : MNxJointDesc
    {
    }

    public class MNxCylindricalJointDesc : MNxJointDesc
    {
    }

    public class MNxFixedJointDesc : MNxJointDesc
    {
    }

    public class MNxPointInPlaneJointDesc : MNxJointDesc
    {
    }

    public class MNxPointOnLineJointDesc : MNxJointDesc
    {
    }

    public class MNxDistanceJointDesc : MNxJointDesc
    {
        public float MinDistance = 0;
        public float MaxDistance = 0;
        public MNxSpringDesc Spring = new MNxSpringDesc();

        protected override bool IsValidJoint()
        {
            return MinDistance >= 0 && MaxDistance >= 0 && Spring.Valid;
        }
    }

    public class MNxPulleyJointDesc : MNxJointDesc
    {
        public MVector Pulley1 = new MVector();
        public MVector Pulley2 = new MVector();
        public float Stiffness = 1;
        public float Ratio = 1;

        protected override bool IsValidJoint()
        {
            return Pulley1 != null && Pulley2 != null && Stiffness >= 0 && Stiffness <= 1 && Ratio >= 0;
        }
    }

    // A joint made from a description: keeps its actors, anchor, axis, flags and limit planes.
    public class MNxJoint
    {
        readonly List<MVector[]> limitPlanes = new List<MVector[]>();
        MVector globalAnchor = new MVector();
        MVector globalAxis = new MVector(0, 0, 1);

        public MNxJoint(MNxJointDesc desc)
        {
            Desc = desc;
            if (desc != null)
            {
                Actor1 = desc.Actor1;
                Actor2 = desc.Actor2;
                Flags = desc.Flags;
                if (desc.GlobalAnchor != null)
                {
                    globalAnchor.Set(desc.GlobalAnchor);
                }
                if (desc.GlobalAxis != null)
                {
                    globalAxis.Set(desc.GlobalAxis);
                }
            }
        }

        public MNxJointDesc Desc { get; private set; }
        public MNxActor Actor1 { get; private set; }
        public MNxActor Actor2 { get; private set; }
        public uint Flags { get; set; }

        public MVector GlobalAnchor
        {
            get { return new MVector(globalAnchor); }
            set { globalAnchor.Set(value); }
        }

        public MVector GlobalAxis
        {
            get { return new MVector(globalAxis); }
            set { globalAxis.Set(value); }
        }

        // A plane with a usable normal is kept.
        public bool AddLimitPlane(MVector normal, MVector pointInPlane)
        {
            if (normal == null || pointInPlane == null || normal.Length() < 1e-6f)
            {
                return false;
            }
            limitPlanes.Add(new MVector[] { new MVector(normal), new MVector(pointInPlane) });
            return true;
        }

        public void PurgeLimitPlanes()
        {
            limitPlanes.Clear();
        }

        public int GetNumLimitPlanes()
        {
            return limitPlanes.Count;
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): collision shape descriptions and shapes.
using System;

namespace ScriptingSystem
{
    public abstract class MNxShapeDesc
    {
        public ushort MaterialIndex = 0;
        public ushort Group = 0;
        public MNxGroupsMask GroupsMask = new MNxGroupsMask();
        public MMatrix LocalPose = new MMatrix();

        public abstract MNxShapeType ShapeType { get; }

        internal MNxShape CreateShape(MNxActor actor)
        {
            MNxShape shape = new MNxShape(ShapeType, actor);
            shape.MaterialIndex = MaterialIndex;
            shape.Group = Group;
            shape.GroupsMask = GroupsMask;
            shape.LocalPose = LocalPose;
            FillShape(shape);
            return shape;
        }

        internal abstract void FillShape(MNxShape shape);
    }

    public class MNxBoxShapeDesc : MNxShapeDesc
    {
        // Half-extents along the shape's local axes.
        public MVector Dimensions = new MVector(1, 1, 1);

        public override MNxShapeType ShapeType
        {
            get { return MNxShapeType.NX_SHAPE_BOX; }
        }

        internal override void FillShape(MNxShape shape)
        {
            shape.Data.Dimensions.Set(Dimensions);
        }
    }

    public class MNxSphereShapeDesc : MNxShapeDesc
    {
        public float Radius = 1;

        public override MNxShapeType ShapeType
        {
            get { return MNxShapeType.NX_SHAPE_SPHERE; }
        }

        internal override void FillShape(MNxShape shape)
        {
            shape.Data.Radius = Radius;
        }
    }

    public class MNxCapsuleShapeDesc : MNxShapeDesc
    {
        // A capsule along its local Y axis: Height between the two sphere centres.
        public float Radius = 1;
        public float Height = 1;

        public override MNxShapeType ShapeType
        {
            get { return MNxShapeType.NX_SHAPE_CAPSULE; }
        }

        internal override void FillShape(MNxShape shape)
        {
            shape.Data.Radius = Radius;
            shape.Data.Height = Height;
        }
    }

    public class MNxConvexMeshShapeDesc : MNxShapeDesc
    {
        MModel mesh;

        public override MNxShapeType ShapeType
        {
            get { return MNxShapeType.NX_SHAPE_CONVEX; }
        }

        // The hull is taken from a model; the stand-in keeps the model only.
        public void SetMesh(MModel model)
        {
            mesh = model;
        }

        internal override void FillShape(MNxShape shape)
        {
            shape.Data.Mesh = mesh;
        }
    }

    // What a shape and every wrapper made from it share.
    internal class MNxShapeData
    {
        public MNxShapeType ShapeType;
        public MNxActor Actor;
        public MMatrix LocalPose = new MMatrix();
        public ushort MaterialIndex;
        public ushort Group;
        public MNxGroupsMask GroupsMask = new MNxGroupsMask();
        public MVector Dimensions = new MVector(1, 1, 1);
        public float Radius = 1;
        public float Height = 1;
        public MModel Mesh;
    }

    // A shape of a physics actor. The typed wrappers (new MNxBoxShape(shape) ...) share its data.
    public class MNxShape
    {
        internal readonly MNxShapeData Data;

        internal MNxShape(MNxShapeType type, MNxActor actor)
        {
            Data = new MNxShapeData();
            Data.ShapeType = type;
            Data.Actor = actor;
        }

        protected MNxShape(MNxShape shape)
        {
            Data = shape != null ? shape.Data : new MNxShapeData();
        }

        public MNxShapeType ShapeType
        {
            get { return Data.ShapeType; }
        }

        public ushort MaterialIndex
        {
            get { return Data.MaterialIndex; }
            set { Data.MaterialIndex = value; }
        }

        public ushort Group
        {
            get { return Data.Group; }
            set { Data.Group = value; }
        }

        public MNxGroupsMask GroupsMask
        {
            get { return Data.GroupsMask; }
            set { Data.GroupsMask = value ?? new MNxGroupsMask(); }
        }

        // Pose relative to the actor; the getters give the live objects, setters copy in.
        public MMatrix LocalPose
        {
            get { return Data.LocalPose; }
            set
            {
                if (value != null)
                {
                    value.Copy(Data.LocalPose);
                }
            }
        }

        public MVector LocalPosition
        {
            get { return Data.LocalPose.m3; }
            set
            {
                if (value != null)
                {
                    Data.LocalPose.m3.Set(value);
                }
            }
        }

        public MMatrix LocalOrientation
        {
            get { return Data.LocalPose.GetRotationMatrix(); }
            set
            {
                if (value != null)
                {
                    Data.LocalPose.m0.Set(value.m0);
                    Data.LocalPose.m1.Set(value.m1);
                    Data.LocalPose.m2.Set(value.m2);
                }
            }
        }

        // World pose: the local pose carried by the actor's pose.
        public MMatrix GlobalPose
        {
            get { return Data.Actor == null ? new MMatrix(Data.LocalPose, Data.LocalPose.m3) : Data.LocalPose * Data.Actor.Transformation; }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (Data.Actor == null)
                {
                    value.Copy(Data.LocalPose);
                    return;
                }
                MMatrix local = value * Data.Actor.Transformation.Inverse();
                local.Copy(Data.LocalPose);
            }
        }

        public MVector GlobalPosition
        {
            get { return GlobalPose.m3; }
            set
            {
                if (value != null)
                {
                    MMatrix pose = GlobalPose;
                    pose.m3.Set(value);
                    GlobalPose = pose;
                }
            }
        }

        public MMatrix GlobalOrientation
        {
            get { return GlobalPose.GetRotationMatrix(); }
            set
            {
                if (value != null)
                {
                    GlobalPose = new MMatrix(value, GlobalPose.m3);
                }
            }
        }

        // Material, group, mask and local pose into a description.
        protected void SaveCommon(MNxShapeDesc desc)
        {
            desc.MaterialIndex = Data.MaterialIndex;
            desc.Group = Data.Group;
            desc.GroupsMask = Data.GroupsMask;
            desc.LocalPose = new MMatrix(Data.LocalPose, Data.LocalPose.m3);
        }

        // Half-extents of the shape's world-space box, about GlobalPosition.
        internal MVector WorldHalfExtents()
        {
            MMatrix pose = GlobalPose;
            switch (Data.ShapeType)
            {
                case MNxShapeType.NX_SHAPE_BOX:
                    {
                        MVector d = Data.Dimensions;
                        return new MVector(
                            Math.Abs(pose.m0.x) * d.x + Math.Abs(pose.m1.x) * d.y + Math.Abs(pose.m2.x) * d.z,
                            Math.Abs(pose.m0.y) * d.x + Math.Abs(pose.m1.y) * d.y + Math.Abs(pose.m2.y) * d.z,
                            Math.Abs(pose.m0.z) * d.x + Math.Abs(pose.m1.z) * d.y + Math.Abs(pose.m2.z) * d.z);
                    }
                case MNxShapeType.NX_SHAPE_CAPSULE:
                    {
                        float r = Data.Radius;
                        float h = Data.Height * 0.5f;
                        return new MVector(Math.Abs(pose.m1.x) * h + r, Math.Abs(pose.m1.y) * h + r, Math.Abs(pose.m1.z) * h + r);
                    }
                case MNxShapeType.NX_SHAPE_SPHERE:
                    return new MVector(Data.Radius, Data.Radius, Data.Radius);
                default:
                    return new MVector(0.5f, 0.5f, 0.5f);
            }
        }
    }

    public class MNxBoxShape : MNxShape
    {
        public MNxBoxShape(MNxShape shape)
            : base(shape)
        {
        }

        public MVector Dimensions
        {
            get { return Data.Dimensions; }
            set
            {
                if (value != null)
                {
                    Data.Dimensions.Set(value);
                }
            }
        }

        public void saveToDesc(MNxBoxShapeDesc desc)
        {
            SaveCommon(desc);
            desc.Dimensions = new MVector(Data.Dimensions);
        }
    }

    public class MNxSphereShape : MNxShape
    {
        public MNxSphereShape(MNxShape shape)
            : base(shape)
        {
        }

        public float Radius
        {
            get { return Data.Radius; }
            set { Data.Radius = value; }
        }

        public void saveToDesc(MNxSphereShapeDesc desc)
        {
            SaveCommon(desc);
            desc.Radius = Data.Radius;
        }
    }

    public class MNxCapsuleShape : MNxShape
    {
        public MNxCapsuleShape(MNxShape shape)
            : base(shape)
        {
        }

        public float Radius
        {
            get { return Data.Radius; }
            set { Data.Radius = value; }
        }

        public float Height
        {
            get { return Data.Height; }
            set { Data.Height = value; }
        }

        public void saveToDesc(MNxCapsuleShapeDesc desc)
        {
            SaveCommon(desc);
            desc.Radius = Data.Radius;
            desc.Height = Data.Height;
        }
    }

    public class MNxConvexShape : MNxShape
    {
        public MNxConvexShape(MNxShape shape)
            : base(shape)
        {
        }

        public void saveToDesc(MNxConvexMeshShapeDesc desc)
        {
            SaveCommon(desc);
            desc.SetMesh(Data.Mesh);
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): the physics scene, its actors and their descriptions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ScriptingSystem
{
    /// <summary>
    /// Imitates a rigid-body physics layer: MNxPhysics keeps static lists of main and effects
    /// bodies, joints, materials and group-pair tables, and each MNxActor holds one body's pose,
    /// velocities, mass, flags and shapes. Bodies are made from descriptions through CreateNxActor
    /// and leave through DestroyNxActor or Reset, which set Released so that IsValid turns false.
    /// BeginNxUpdate records this frame's DeltaTime and must come before EndNxUpdate, which runs
    /// Step on a snapshot of the list unless SimulationStopped is set; the Fx pair works the same
    /// way. Step calls Integrate on each body, then RestOnFloors on a movable one with shapes,
    /// lifting it onto a non-moving body it came down into.
    /// </summary>
    public delegate void CollisionNotify(int pairIndex, MNxActor other, MVector normalForce);

    // The physics layer: two scenes (main and effects) of plain rigid bodies. A step moves each
    // dynamic, non-kinematic body by its velocity and stops one that comes down onto a static or kinematic
    // body's box; no gravity, other contacts, joints, cloth or fluids are solved.
    public static class MNxPhysics
    {
        static readonly List<MNxActor> actors = new List<MNxActor>();
        static readonly List<MNxActor> fxActors = new List<MNxActor>();
        static readonly List<MNxJoint> joints = new List<MNxJoint>();
        static readonly List<MNxMaterial> materials = new List<MNxMaterial>();
        static readonly MNxScene fxScene = new MNxScene(true);
        static readonly Dictionary<int, bool> groupCollision = new Dictionary<int, bool>();
        static readonly Dictionary<int, MNxContactPairFlag> groupPairFlags = new Dictionary<int, MNxContactPairFlag>();
        static bool nxStepPending;
        static bool fxStepPending;
        static float nxStepTime;
        static float fxStepTime;

        // Engine.Start stops it in the editor; the editor's Simulate button and the console toggle it.
        public static bool SimulationStopped = false;
        public static float MaxTimeStep = 1.0f / 60.0f;
        public static int MaxIterations = 8;
        public static MNxTimeStepMethod TimeStepMethod = MNxTimeStepMethod.NU_FIXED;
        public static float MaxTimeStepFx = 1.0f / 60.0f;
        public static int MaxIterationsFx = 8;
        public static MNxTimeStepMethod TimeStepMethodFx = MNxTimeStepMethod.NU_FIXED;

        // No physics hardware: the effects scene is never used, every body goes to the main scene.
        public static bool PhysXEnabled
        {
            get { return false; }
        }

        public static bool IsUsingFxScene
        {
            get { return false; }
        }

        public static bool IsUpdatingNxScene
        {
            get { return nxStepPending; }
        }

        public static bool IsUpdatingFxScene
        {
            get { return fxStepPending; }
        }

        public static bool IsPhysXHWInstalled()
        {
            return false;
        }

        public static void InitializeFxScene()
        {
        }

        public static MNxScene GetFxScene()
        {
            return fxScene;
        }

        public static void SetTiming(float maxTimeStep, int maxIterations, MNxTimeStepMethod method)
        {
            MaxTimeStep = maxTimeStep;
            MaxIterations = maxIterations;
            TimeStepMethod = method;
        }

        public static void SetTimingFx(float maxTimeStep, int maxIterations, MNxTimeStepMethod method)
        {
            MaxTimeStepFx = maxTimeStep;
            MaxIterationsFx = maxIterations;
            TimeStepMethodFx = method;
        }

        // Starts a step of the main scene over this frame's DeltaTime; EndNxUpdate applies it.
        public static void BeginNxUpdate()
        {
            if (nxStepPending)
            {
                return;
            }
            nxStepPending = true;
            nxStepTime = MHelpers.DeltaTime;
        }

        public static void EndNxUpdate()
        {
            if (!nxStepPending)
            {
                return;
            }
            nxStepPending = false;
            if (!SimulationStopped)
            {
                Step(actors, nxStepTime);
            }
        }

        public static void BeginFxUpdate()
        {
            if (fxStepPending)
            {
                return;
            }
            fxStepPending = true;
            fxStepTime = MHelpers.DeltaTime;
        }

        public static void EndFxUpdate()
        {
            if (!fxStepPending)
            {
                return;
            }
            fxStepPending = false;
            if (!SimulationStopped)
            {
                Step(fxActors, fxStepTime);
            }
        }

        static void Step(List<MNxActor> list, float dt)
        {
            if (dt <= 0)
            {
                return;
            }
            MNxActor[] all = list.ToArray();
            foreach (MNxActor actor in all)
            {
                MVector min = null;
                MVector max;
                bool wasAbove = actor.CanMove() && actor.GetBounds(out min, out max);
                float bottom = wasAbove ? min.y : 0;
                actor.Integrate(dt);
                if (wasAbove)
                {
                    actor.RestOnFloors(all, bottom);
                }
            }
        }

        public static void UpdateFluids(MCamera camera, float deltaTime)
        {
        }

        // Drops every actor and joint of both scenes (after a world is unloaded).
        public static void Reset()
        {
            foreach (MNxActor actor in actors)
            {
                actor.Released = true;
            }
            foreach (MNxActor actor in fxActors)
            {
                actor.Released = true;
            }
            actors.Clear();
            fxActors.Clear();
            joints.Clear();
            fxScene.Clear();
            nxStepPending = false;
            fxStepPending = false;
        }

        public static MNxActor CreateNxActor(MNxActorDesc desc, MActor parent)
        {
            MNxActor actor = new MNxActor(desc, parent, false);
            actors.Add(actor);
            return actor;
        }

        public static MNxActor CreateNxActor(MNxActorDesc desc, MActor parent, int additionalScene)
        {
            return CreateNxActor(desc, parent);
        }

        public static MNxActor CreateNxActorFx(MNxActorDesc desc, MActor parent)
        {
            MNxActor actor = new MNxActor(desc, parent, true);
            fxActors.Add(actor);
            return actor;
        }

        public static void DestroyNxActor(MNxActor actor)
        {
            if (actor == null)
            {
                return;
            }
            actor.Released = true;
            actors.Remove(actor);
            fxActors.Remove(actor);
            fxScene.ReleaseActor(actor);
        }

        // The main scene's actors (or the effects scene's with fxScene true), as a new list.
        public static List<MNxActor> GetNxActors()
        {
            return GetNxActors(false);
        }

        public static List<MNxActor> GetNxActors(bool fxScene)
        {
            return new List<MNxActor>(fxScene ? fxActors : actors);
        }

        public static int GetNumActors()
        {
            return actors.Count;
        }

        public static void CreateCCDFromActor(MNxActor actor)
        {
            if (actor != null)
            {
                actor.CCD = true;
            }
        }

        public static MNxJoint CreateNxJoint(MNxJointDesc desc)
        {
            MNxJoint joint = new MNxJoint(desc);
            joints.Add(joint);
            return joint;
        }

        public static MNxJoint CreateNxJointFx(MNxJointDesc desc)
        {
            return CreateNxJoint(desc);
        }

        public static void DestroyNxJoint(MNxJoint joint)
        {
            joints.Remove(joint);
        }

        public static void DestroyNxJointFx(MNxJoint joint)
        {
            joints.Remove(joint);
        }

        public static int GetNumJoints()
        {
            return joints.Count;
        }

        // Materials: index 0 is the default; each Create adds one and returns its index.
        public static ushort CreateMaterial(float friction, float restitution)
        {
            EnsureDefaultMaterial();
            MNxMaterial material = new MNxMaterial((ushort)materials.Count, friction, restitution);
            materials.Add(material);
            return material.MaterialIndex;
        }

        public static ushort CreateMaterialFx(float friction, float restitution)
        {
            return CreateMaterial(friction, restitution);
        }

        public static MNxMaterial GetMaterial(int index)
        {
            EnsureDefaultMaterial();
            if (index < 0 || index >= materials.Count)
            {
                return materials[0];
            }
            return materials[index];
        }

        public static void SetMaterialProperties(int index, float friction, float restitution)
        {
            MNxMaterial material = GetMaterial(index);
            material.StaticFriction = friction;
            material.DynamicFriction = friction;
            material.Restitution = restitution;
        }

        static void EnsureDefaultMaterial()
        {
            if (materials.Count == 0)
            {
                materials.Add(new MNxMaterial(0, 0.5f, 0.5f));
            }
        }

        // Group tables are kept only; nothing collides.
        public static void SetShapeGroupCollisionFlag(int group1, int group2, bool collide)
        {
            groupCollision[GroupPairKey(group1, group2)] = collide;
        }

        public static bool GetShapeGroupCollisionFlag(int group1, int group2)
        {
            bool collide;
            if (groupCollision.TryGetValue(GroupPairKey(group1, group2), out collide))
            {
                return collide;
            }
            return true;
        }

        public static void SetActorGroupPairFlags(int group1, int group2, MNxContactPairFlag flags)
        {
            groupPairFlags[GroupPairKey(group1, group2)] = flags;
        }

        public static MNxContactPairFlag GetActorGroupPairFlags(int group1, int group2)
        {
            MNxContactPairFlag flags;
            if (groupPairFlags.TryGetValue(GroupPairKey(group1, group2), out flags))
            {
                return flags;
            }
            return MNxContactPairFlag.None;
        }

        static int GroupPairKey(int group1, int group2)
        {
            int low = Math.Min(group1, group2);
            int high = Math.Max(group1, group2);
            return low * 64 + high;
        }

        // Named shape groups; an unknown name is group 0.
        public static int GetCollisionGroup(string name)
        {
            if (name == "COLL_DEBRIS_LOW" || name == "COLL_DEBRIS")
            {
                return (int)CollisionGroup.CG_DEBRIS;
            }
            return 0;
        }
    }

    // The effects scene as an object (cloth code makes and frees its mirror actors through it).
    public class MNxScene
    {
        readonly List<MNxActor> sceneActors = new List<MNxActor>();
        readonly bool isFx;

        public MNxScene(bool fx)
        {
            isFx = fx;
        }

        public MNxActor CreateActor(MNxActorDesc desc)
        {
            MNxActor actor = new MNxActor(desc, null, isFx);
            sceneActors.Add(actor);
            return actor;
        }

        public void ReleaseActor(MNxActor actor)
        {
            if (actor != null && sceneActors.Remove(actor))
            {
                actor.Released = true;
            }
        }

        public int GetNumActors()
        {
            return sceneActors.Count;
        }

        internal void Clear()
        {
            sceneActors.Clear();
        }
    }

    public class MNxMaterial
    {
        public MNxMaterial(ushort index, float friction, float restitution)
        {
            MaterialIndex = index;
            StaticFriction = friction;
            DynamicFriction = friction;
            Restitution = restitution;
        }

        public ushort MaterialIndex { get; private set; }
        public float StaticFriction { get; set; }
        public float DynamicFriction { get; set; }
        public float Restitution { get; set; }
    }

    public class MNxGroupsMask
    {
        public uint bits0;
        public uint bits1;
        public uint bits2;
        public uint bits3;
    }

    public class MNxBodyDesc
    {
        public float Mass = 0;
        public float LinearDamping = 0;
        public float AngularDamping = 0.05f;
        public uint Flags = 0;
        public MVector LinearVelocity = new MVector();
        public MVector AngularVelocity = new MVector();
        public float SleepLinearVelocity = -1;
        public float SleepAngularVelocity = -1;

        public bool Valid
        {
            get { return Mass >= 0 && LinearDamping >= 0 && AngularDamping >= 0; }
        }
    }

    public class MNxActorDesc
    {
        readonly List<MNxShapeDesc> shapes = new List<MNxShapeDesc>();

        public MNxBodyDesc Body = null;
        public MMatrix GlobalPose = new MMatrix();
        public float Density = 0;
        public uint Group = 0;
        public uint Flags = 0;

        public void AddShapeDesc(MNxShapeDesc shape)
        {
            if (shape != null)
            {
                shapes.Add(shape);
            }
        }

        public List<MNxShapeDesc> Shapes
        {
            get { return shapes; }
        }

        public int GetNumShapes()
        {
            return shapes.Count;
        }

        // A description is usable once it has a shape and a sound body (or none, for a static actor).
        public bool Valid
        {
            get { return shapes.Count > 0 && (Body == null || Body.Valid) && Density >= 0; }
        }
    }

    // A rigid body of a scene: pose, velocities, mass, flags, shapes and the actor that owns it.
    public class MNxActor
    {
        readonly List<MNxShape> shapes = new List<MNxShape>();
        MVector position = new MVector();
        MMatrix orientation = new MMatrix();
        MVector linearVelocity = new MVector();
        MVector angularVelocity = new MVector();
        MVector forceAccum = new MVector();
        MVector torqueAccum = new MVector();
        MVector cMassLocal = new MVector();
        float mass = 1;
        uint bodyFlags;
        uint actorFlags;
        bool collisionsEnabled = true;

        public MNxActor()
        {
            SleepLinearVelocity = 0.15f;
            SleepAngularVelocity = 0.14f;
        }

        public MNxActor(MNxActorDesc desc, MActor parent, bool fxScene)
            : this()
        {
            Parent = parent;
            if (desc == null)
            {
                return;
            }
            SetPose(desc.GlobalPose);
            Group = (ushort)desc.Group;
            actorFlags = desc.Flags;
            if (desc.Body != null)
            {
                MNxBodyDesc body = desc.Body;
                IsDynamic = true;
                mass = body.Mass > 0 ? body.Mass : 1;
                LinearDamping = body.LinearDamping;
                AngularDamping = body.AngularDamping;
                bodyFlags = body.Flags;
                if (body.LinearVelocity != null)
                {
                    linearVelocity.Set(body.LinearVelocity);
                }
                if (body.AngularVelocity != null)
                {
                    angularVelocity.Set(body.AngularVelocity);
                }
                if (body.SleepLinearVelocity >= 0)
                {
                    SleepLinearVelocity = body.SleepLinearVelocity;
                }
                if (body.SleepAngularVelocity >= 0)
                {
                    SleepAngularVelocity = body.SleepAngularVelocity;
                }
            }
            foreach (MNxShapeDesc shapeDesc in desc.Shapes)
            {
                CreateShape(shapeDesc);
            }
        }

        public object UserObject { get; set; }
        public MActor Parent { get; set; }
        // False for a static actor (made without a body); static actors never move.
        public bool IsDynamic { get; private set; }
        public ushort Group { get; set; }
        public float LinearDamping { get; set; }
        public float AngularDamping { get; set; }
        public float SleepLinearVelocity { get; set; }
        public float SleepAngularVelocity { get; set; }
        public bool CCD { get; set; }
        internal bool Released { get; set; }

        public event CollisionNotify OnCollision;

        public bool IsValid()
        {
            return !Released;
        }

        public bool IsKinematic
        {
            get { return ReadBodyFlag(MNxBodyFlag.KINEMATIC); }
        }

        // The live position; assigning copies the value in.
        public MVector Position
        {
            get { return position; }
            set { position.Set(value); }
        }

        // The live rotation (no translation); assigning copies the rotation rows in.
        public MMatrix Orientation
        {
            get { return orientation; }
            set { SetRotation(value); }
        }

        // Rotation and position together, as a new matrix.
        public MMatrix Transformation
        {
            get { return new MMatrix(orientation, position); }
            set { SetPose(value); }
        }

        public MVector LinearVelocity
        {
            get { return linearVelocity; }
            set { linearVelocity.Set(value); }
        }

        public MVector AngularVelocity
        {
            get { return angularVelocity; }
            set { angularVelocity.Set(value); }
        }

        public MVector AngularMomentum
        {
            get { return angularVelocity * mass; }
            set { angularVelocity.Set(value * (1.0f / mass)); }
        }

        public float Mass
        {
            get { return mass; }
            set { mass = value > 0 ? value : mass; }
        }

        public MVector CMassOffsetLocalPosition
        {
            get { return cMassLocal; }
            set { cMassLocal.Set(value); }
        }

        MVector CMassGlobalPosition
        {
            get { return orientation.RotateVector(cMassLocal) + position; }
        }

        // At rest: both speeds are at or under their sleep thresholds (kinematic and static bodies always rest).
        public bool Sleeping
        {
            get
            {
                if (!IsDynamic || IsKinematic)
                {
                    return true;
                }
                return linearVelocity.Length() <= SleepLinearVelocity && angularVelocity.Length() <= SleepAngularVelocity;
            }
        }

        public bool ReadBodyFlag(MNxBodyFlag flag)
        {
            return (bodyFlags & (uint)flag) != 0;
        }

        public void RaiseBodyFlag(MNxBodyFlag flag)
        {
            bodyFlags |= (uint)flag;
        }

        public void ClearBodyFlag(MNxBodyFlag flag)
        {
            bodyFlags &= ~(uint)flag;
        }

        public bool ReadActorFlag(MNxActorFlag flag)
        {
            return (actorFlags & (uint)flag) != 0;
        }

        public void RaiseActorFlag(MNxActorFlag flag)
        {
            actorFlags |= (uint)flag;
        }

        public void ClearActorFlag(MNxActorFlag flag)
        {
            actorFlags &= ~(uint)flag;
        }

        public void SetCollisionsEnabled(bool enabled)
        {
            collisionsEnabled = enabled;
        }

        public bool GetCollisionsEnabled()
        {
            return collisionsEnabled;
        }

        // Forces and accelerations act over the next step; impulses change the velocity at once.
        public void AddForce(MVector force, MNxForceMode mode)
        {
            if (!CanMove() || force == null)
            {
                return;
            }
            switch (mode)
            {
                case MNxForceMode.IMPULSE:
                    linearVelocity.Set(linearVelocity + force * (1.0f / mass));
                    break;
                case MNxForceMode.ACCELERATION:
                    forceAccum.Set(forceAccum + force * mass);
                    break;
                default:
                    forceAccum.Set(forceAccum + force);
                    break;
            }
        }

        public void AddTorque(MVector torque, MNxForceMode mode)
        {
            if (!CanMove() || torque == null)
            {
                return;
            }
            switch (mode)
            {
                case MNxForceMode.IMPULSE:
                    angularVelocity.Set(angularVelocity + torque * (1.0f / mass));
                    break;
                case MNxForceMode.ACCELERATION:
                    torqueAccum.Set(torqueAccum + torque * mass);
                    break;
                default:
                    torqueAccum.Set(torqueAccum + torque);
                    break;
            }
        }

        public void AddLocalForce(MVector force, MNxForceMode mode)
        {
            if (force != null)
            {
                AddForce(orientation.RotateVector(force), mode);
            }
        }

        public void AddLocalTorque(MVector torque, MNxForceMode mode)
        {
            if (torque != null)
            {
                AddTorque(orientation.RotateVector(torque), mode);
            }
        }

        // A force at a world point also turns the body about its centre of mass.
        public void AddForce(MVector force)
        {
            AddForce(force, MNxForceMode.FORCE);
        }

        public void AddTorque(MVector torque)
        {
            AddTorque(torque, MNxForceMode.FORCE);
        }

        public void AddForceAtPos(MVector force, MVector pos, MNxForceMode mode)
        {
            if (force == null)
            {
                return;
            }
            AddForce(force, mode);
            if (pos != null)
            {
                MVector arm = pos - CMassGlobalPosition;
                AddTorque(arm.Cross(force), mode);
            }
        }

        public void AddForceAtPos(MVector force, MVector pos)
        {
            AddForceAtPos(force, pos, MNxForceMode.FORCE);
        }

        public MVector GetPointVelocity(MVector point)
        {
            if (point == null)
            {
                return new MVector(linearVelocity);
            }
            MVector arm = point - CMassGlobalPosition;
            return linearVelocity + angularVelocity.Cross(arm);
        }

        // Kinematic moves take effect at once.
        public void MoveTransformation(MMatrix pose)
        {
            SetPose(pose);
        }

        public void MovePosition(MVector pos)
        {
            position.Set(pos);
        }

        public void MoveOrientation(MMatrix rot)
        {
            SetRotation(rot);
        }

        public void CopyTransformationToActor(MActor actor)
        {
            if (actor == null)
            {
                return;
            }
            actor.Location = new MVector(position);
            actor.Rotation = new MMatrix(orientation);
        }

        public void CopyTransformationAndVelocityToActor(MActor actor)
        {
            if (actor == null)
            {
                return;
            }
            CopyTransformationToActor(actor);
            actor.Velocity = new MVector(linearVelocity);
        }

        public void CopyTransformationFromActor(MActor actor)
        {
            if (actor == null)
            {
                return;
            }
            position.Set(actor.Location);
            SetRotation(actor.Rotation);
        }

        public void UpdateMassFromShapes(float density, float totalMass)
        {
            if (totalMass > 0)
            {
                mass = totalMass;
            }
        }

        // Shapes: the live list of this body's shapes.
        public ArrayList GetShapes()
        {
            return new ArrayList(shapes);
        }

        public int GetNumShapes()
        {
            return shapes.Count;
        }

        public MNxShape CreateShape(MNxShapeDesc desc)
        {
            if (desc == null)
            {
                return null;
            }
            MNxShape shape = desc.CreateShape(this);
            shapes.Add(shape);
            return shape;
        }

        public void ReleaseShape(MNxShape shape)
        {
            shapes.Remove(shape);
        }

        // Writes this actor back into descriptions (pose, group, flags / mass, damping, velocities).
        public void SaveToDesc(MNxActorDesc desc)
        {
            if (desc == null)
            {
                return;
            }
            desc.GlobalPose = Transformation;
            desc.Group = Group;
            desc.Flags = actorFlags;
        }

        public void SaveBodyToDesc(MNxBodyDesc desc)
        {
            if (desc == null)
            {
                return;
            }
            desc.Mass = mass;
            desc.LinearDamping = LinearDamping;
            desc.AngularDamping = AngularDamping;
            desc.Flags = bodyFlags;
            desc.LinearVelocity = new MVector(linearVelocity);
            desc.AngularVelocity = new MVector(angularVelocity);
            desc.SleepLinearVelocity = SleepLinearVelocity;
            desc.SleepAngularVelocity = SleepAngularVelocity;
        }

        // World box of the body's shapes.
        internal bool GetBounds(out MVector min, out MVector max)
        {
            min = null;
            max = null;
            foreach (MNxShape shape in shapes)
            {
                MVector c = shape.GlobalPosition;
                MVector h = shape.WorldHalfExtents();
                MVector lo = c - h;
                MVector hi = c + h;
                if (min == null)
                {
                    min = lo;
                    max = hi;
                    continue;
                }
                min.Set(Math.Min(min.x, lo.x), Math.Min(min.y, lo.y), Math.Min(min.z, lo.z));
                max.Set(Math.Max(max.x, hi.x), Math.Max(max.y, hi.y), Math.Max(max.z, hi.z));
            }
            return min != null;
        }

        // The one contact solved: a moving body whose box was above the top of a static or
        // kinematic body and came down into it this step stops on that top.
        internal void RestOnFloors(MNxActor[] others, float bottomBefore)
        {
            MVector min;
            MVector max;
            if (!GetBounds(out min, out max))
            {
                return;
            }
            foreach (MNxActor other in others)
            {
                MVector otherMin;
                MVector otherMax;
                if (other == this || other.CanMove() || other.Released || !other.GetBounds(out otherMin, out otherMax))
                {
                    continue;
                }
                if (bottomBefore < otherMax.y || min.y >= otherMax.y || max.x < otherMin.x || min.x > otherMax.x || max.z < otherMin.z || min.z > otherMax.z)
                {
                    continue;
                }
                position.y += otherMax.y - min.y;
                if (linearVelocity.y < 0)
                {
                    linearVelocity.y = 0;
                }
                return;
            }
        }

        internal bool CanMove()
        {
            return IsDynamic && !Released && !IsKinematic && !ReadActorFlag(MNxActorFlag.DISABLE_SIMULATION);
        }

        // One simulation step: forces change velocity, velocity moves the body, damping slows it. A
        // body under its sleep thresholds sleeps where it is (velocity zeroed) until a force, impulse or
        // velocity wakes it.
        internal void Integrate(float dt)
        {
            if (!CanMove())
            {
                forceAccum.Set(0, 0, 0);
                torqueAccum.Set(0, 0, 0);
                return;
            }
            linearVelocity.Set(linearVelocity + forceAccum * (dt / mass));
            angularVelocity.Set(angularVelocity + torqueAccum * (dt / mass));
            forceAccum.Set(0, 0, 0);
            torqueAccum.Set(0, 0, 0);
            if (Sleeping)
            {
                linearVelocity.Set(0, 0, 0);
                angularVelocity.Set(0, 0, 0);
                return;
            }

            position.Set(position + linearVelocity * dt);
            float spin = angularVelocity.Length();
            if (spin > 1e-6f)
            {
                MMatrix turned = orientation * MMatrix.RotationAxis(angularVelocity, spin * dt);
                SetRotation(turned);
            }

            if (LinearDamping > 0)
            {
                linearVelocity.Set(linearVelocity * (1.0f / (1.0f + LinearDamping * dt)));
            }
            if (AngularDamping > 0)
            {
                angularVelocity.Set(angularVelocity * (1.0f / (1.0f + AngularDamping * dt)));
            }
        }

        void SetPose(MMatrix pose)
        {
            if (pose == null)
            {
                return;
            }
            SetRotation(pose);
            position.Set(pose.m3);
        }

        void SetRotation(MMatrix rot)
        {
            if (rot == null)
            {
                return;
            }
            orientation.m0.Set(rot.m0);
            orientation.m1.Set(rot.m1);
            orientation.m2.Set(rot.m2);
            orientation.m3.Set(0, 0, 0);
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): collision queries against actors' bounds.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    // The result of a collision query: what was touched, where, the surface normal and the distance.
    public class MCollisionInfo
    {
        public const MCheckType CHECKTYPE_ONLY_NETWORKED = MCheckType.ALL | MCheckType.ONLY_NETWORKED;
        public const MCheckType CHECKTYPE_ONLY_SOLID = MCheckType.ALL;

        public MActor touched = null;
        public MVector point = new MVector();
        public MVector normal = new MVector();
        public double actualDistance = 0.0;
        public MMaterial mat = null;

        public void Reset()
        {
            touched = null;
            point = new MVector();
            normal = new MVector();
            actualDistance = 0.0;
            mat = null;
        }
    }

    public partial class MActor
    {
        // The check type actors use for their own sweeps.
        public static MCheckType CheckFlags = MCheckType.CHECK_DEFAULT;

        // Movement state bits of CurrentState.
        public const int STATE_ONGROUND = 1;

        // The actor's mass, as its physics uses it.
        public float mass = 1;

        MVector collisionBoxMin;
        MVector collisionBoxMax;

        // Movement state (STATE_ONGROUND bit); actors start on the ground, characters leave and land (MoveCharacter).
        public int CurrentState { get; set; } = STATE_ONGROUND;

        // The height a character left the ground from: where nothing is under it, it lands there.
        float leftGroundAt;

        // Characters' gravity, m/s^2.
        const float CharacterGravity = 9.81f;

        // The material of the surface under the actor (no level geometry: none).
        public MMaterial GroundMat { get; set; }

        // A ghost object is skipped by every collision query.
        public bool GhostObject { get; set; }

        public COLLISION_FLAGS CollisionFlags { get; set; }

        public PHYSICS_FLAGS PhysicsFlags { get; set; }

        // The actor this one's own collision checks pass over (its launcher, say).
        public MActor IgnoreActor { get; set; }

        // This actor's user collision bits, and the bits of actors that its own queries pass through.
        public uint UserCollisionFlag { get; set; }

        public uint IgnoreUserCollisionFlags { get; set; }

        // The collision box, relative to Location.
        public void SetCollisionBox(MVector min, MVector max)
        {
            if (min == null || max == null)
            {
                collisionBoxMin = null;
                collisionBoxMax = null;
                return;
            }
            collisionBoxMin = new MVector(Math.Min(min.x, max.x), Math.Min(min.y, max.y), Math.Min(min.z, max.z));
            collisionBoxMax = new MVector(Math.Max(min.x, max.x), Math.Max(min.y, max.y), Math.Max(min.z, max.z));
        }

        public MBBox CollisionBox
        {
            get
            {
                if (collisionBoxMin == null)
                {
                    return new MBBox();
                }
                return new MBBox(new MVector(collisionBoxMin), new MVector(collisionBoxMax));
            }
            set
            {
                if (value == null)
                {
                    SetCollisionBox(null, null);
                }
                else
                {
                    SetCollisionBox(value.Min, value.Max);
                }
            }
        }

        // False once the actor has left the server's rigid body simulation.
        public bool InRigidBodySimulation { get; private set; } = true;

        public void RemoveFromRigidBodySimulation()
        {
            InRigidBodySimulation = false;
        }

        // The physics body that stands for this actor, if any.
        public virtual MNxActor GetNxActor()
        {
            return null;
        }

        // Called for a contact of this actor's rigid body (the stand-in makes no contacts itself).
        public virtual void RigidBodyContact(MCollisionInfo info)
        {
        }

        public virtual void AddImpulse(MVector impulse)
        {
            MNxActor body = GetNxActor();
            if (body != null && impulse != null)
            {
                body.AddForce(impulse, MNxForceMode.IMPULSE);
            }
        }

        // World-space bounds: the collision box at Location, else the physics shapes, else the model's
        // box at Location; a hidden actor with only a model (a waiting ragdoll) has none.
        public bool GetWorldBounds(out MVector min, out MVector max)
        {
            if (collisionBoxMin != null)
            {
                min = Location + collisionBoxMin;
                max = Location + collisionBoxMax;
                return true;
            }
            MNxActor body = GetNxActor();
            if (body != null && body.IsValid() && body.GetNumShapes() > 0)
            {
                min = null;
                max = null;
                foreach (MNxShape shape in body.GetShapes())
                {
                    MVector center = shape.GlobalPosition;
                    MVector half = shape.WorldHalfExtents();
                    Grow(ref min, ref max, center - half, center + half);
                }
                return true;
            }
            if (MyModel != null && !IsHidden)
            {
                // The model's own box, placed at this actor's Location and Rotation.
                MBBox local = MyModel.GetLocalBBox();
                MMatrix pose = new MMatrix(Rotation, Location);
                min = null;
                max = null;
                for (int i = 0; i < 8; i++)
                {
                    MVector corner = new MVector(
                        (i & 1) != 0 ? local.Max.x : local.Min.x,
                        (i & 2) != 0 ? local.Max.y : local.Min.y,
                        (i & 4) != 0 ? local.Max.z : local.Min.z);
                    MVector p = pose.TransformVector(corner);
                    Grow(ref min, ref max, p, p);
                }
                return true;
            }
            min = null;
            max = null;
            return false;
        }

        // The engine's projectile movement (from Tick): an actor without a physics body that reports
        // hits (EventOnHit) or collides with the level (COLLIDES_WITH_LEVEL_GEOMETRY) moves by its
        // velocity and is Touched by the first actor its path meets (itself and IgnoreActor excepted).
        bool MoveProjectile()
        {
            if (((CollisionFlags & COLLISION_FLAGS.EventOnHit) == 0
                && (PhysicsFlags & PHYSICS_FLAGS.COLLIDES_WITH_LEVEL_GEOMETRY) == 0)
                || MyWorld == null || Velocity.IsNearlyZero() || GetNxActor() != null)
            {
                return false;
            }
            MVector end = Location + Velocity * MHelpers.DeltaTime;
            MCollisionInfo info = new MCollisionInfo();
            bool ghost = GhostObject;
            GhostObject = true;
            bool hit = MyWorld.CollisionCheckRay(IgnoreActor, Location, end, MCheckType.ALL, info);
            GhostObject = ghost;
            Location = hit ? info.point : end;
            if (hit)
            {
                Touched(info.touched, info);
            }
            return true;
        }

        // The engine's character movement (from MWorld.RunPhysics), for a character (IC_CHARACTER, not
        // a ghost): it leaves the ground when it jumps, flies, or has only a lower top under it (a body
        // that its box is in holds it where it is); it falls under gravity unless flying (ASPF_FALLING
        // clear), and lands with Landed on the top of a collision box or body under it, or where there
        // is none (no level geometry) at the height it left the ground from.
        internal void MoveCharacter(float dt)
        {
            float feet = collisionBoxMin != null ? collisionBoxMin.y : 0;
            float foot = Location.y + feet;
            float top = float.MinValue;
            bool held = false;
            TopUnder(foot, Location.y + (collisionBoxMax != null ? collisionBoxMax.y : 0), ref top, ref held);
            bool falls = (PhysicsFlags & PHYSICS_FLAGS.ASPF_FALLING) != 0;
            if ((CurrentState & STATE_ONGROUND) != 0 && (!falls || Velocity.y > 0 || (!held && top > float.MinValue && top < foot - 0.05f)))
            {
                CurrentState &= ~STATE_ONGROUND;
                leftGroundAt = foot;
            }
            if ((CurrentState & STATE_ONGROUND) != 0)
            {
                Velocity.y = 0;
                Location = Location + Velocity * dt;
                if (top >= foot - 0.05f)
                {
                    Location.y = top - feet;
                }
                return;
            }
            if (falls)
            {
                Velocity.y -= CharacterGravity * dt;
            }
            Location = Location + Velocity * dt;
            float ground = top > float.MinValue ? top : leftGroundAt;
            if (falls && Location.y + feet <= ground)
            {
                MVector hit = new MVector(Velocity);
                Location.y = ground - feet;
                Velocity.y = 0;
                CurrentState |= STATE_ONGROUND;
                Landed(hit);
            }
        }

        // Over the collision boxes and physics bodies under this actor's centre (its own, ghosts and
        // what its user bits pass through excepted): top is the highest top at most 0.1 above foot,
        // held whether one of the others reaches into the box between foot and head.
        void TopUnder(float foot, float head, ref float top, ref bool held)
        {
            foreach (object item in MyWorld.MActors)
            {
                MActor actor = item as MActor;
                if (actor != null && actor.collisionBoxMin != null && MyWorld.IsQueryCandidate(actor, this, MCheckType.ALL, IgnoreUserCollisionFlags))
                {
                    Under(actor.Location + actor.collisionBoxMin, actor.Location + actor.collisionBoxMax, foot, head, ref top, ref held);
                }
            }
            foreach (MNxActor body in MNxPhysics.GetNxActors())
            {
                MVector min;
                MVector max;
                if ((body.Parent == null || MyWorld.IsQueryCandidate(body.Parent, this, MCheckType.ALL, IgnoreUserCollisionFlags)) && body.GetBounds(out min, out max))
                {
                    Under(min, max, foot, head, ref top, ref held);
                }
            }
        }

        void Under(MVector min, MVector max, float foot, float head, ref float top, ref bool held)
        {
            if (Location.x < min.x || Location.x > max.x || Location.z < min.z || Location.z > max.z)
            {
                return;
            }
            if (max.y <= foot + 0.1f)
            {
                top = Math.Max(top, max.y);
            }
            else if (min.y < head)
            {
                held = true;
            }
        }

        static void Grow(ref MVector min, ref MVector max, MVector lo, MVector hi)
        {
            if (min == null)
            {
                min = new MVector(lo);
                max = new MVector(hi);
                return;
            }
            min.Set(Math.Min(min.x, lo.x), Math.Min(min.y, lo.y), Math.Min(min.z, lo.z));
            max.Set(Math.Max(max.x, hi.x), Math.Max(max.y, hi.y), Math.Max(max.z, hi.z));
        }
    }

    public partial class MWorld
    {
        // The horizontal speed (m/s) that ground friction takes off a character each second.
        const float GroundFriction = 12.0f;

        static bool IsCharacter(MActor actor)
        {
            return (actor.CollisionFlags & COLLISION_FLAGS.IC_CHARACTER) != 0 && !actor.GhostObject;
        }

        // Moves one actor by its velocity over this frame's DeltaTime (a character by MoveCharacter).
        public void RunPhysics(MActor actor)
        {
            if (actor == null)
            {
                return;
            }
            if (IsCharacter(actor))
            {
                actor.MoveCharacter(MHelpers.DeltaTime);
                return;
            }
            actor.Location = actor.Location + actor.Velocity * MHelpers.DeltaTime;
        }

        // Ground friction, before the frame's input and movement (MWorld.Tick): a character on the
        // ground loses GroundFriction of horizontal speed a second, so what no input keeps up dies
        // away while a held walk key's Accelerate still brings it back to the full speed.
        internal void ApplyGroundFriction()
        {
            float drop = GroundFriction * MHelpers.DeltaTime;
            foreach (object item in MActors)
            {
                MActor actor = item as MActor;
                if (actor == null || !IsCharacter(actor) || (actor.CurrentState & MActor.STATE_ONGROUND) == 0)
                {
                    continue;
                }
                float speed = (float)Math.Sqrt(actor.Velocity.x * actor.Velocity.x + actor.Velocity.z * actor.Velocity.z);
                float scale = speed > drop ? (speed - drop) / speed : 0;
                actor.Velocity.x *= scale;
                actor.Velocity.z *= scale;
            }
        }

        // Is actor a candidate for a query of this type, skipping ignore, ghosts and actors whose
        // user bits the ignored actor (or the mask) passes through. Hidden actors are only not drawn.
        internal bool IsQueryCandidate(MActor actor, MActor ignore, MCheckType type, uint ignoreBits)
        {
            if (actor == null || actor == ignore || actor.IsDisposed || actor.GhostObject)
            {
                return false;
            }
            if ((actor.UserCollisionFlag & ignoreBits) != 0)
            {
                return false;
            }
            if ((type & MCheckType.ONLY_NETWORKED) != 0 && !(actor is MNetworkActor))
            {
                return false;
            }
            return true;
        }

        // World geometry alone (WORLD without ENTITIES) tests no actors; the stand-in has no level geometry.
        static bool TestsActors(MCheckType type)
        {
            MCheckType parts = type & MCheckType.ALL;
            return parts != MCheckType.WORLD;
        }

        public bool CollisionCheckRay(MActor ignore, MVector start, MVector end, MCheckType type)
        {
            return CollisionCheckRay(ignore, start, end, type, null);
        }

        // The nearest actor whose bounds the segment start-end passes through.
        public bool CollisionCheckRay(MActor ignore, MVector start, MVector end, MCheckType type, MCollisionInfo info)
        {
            if (info != null && (type & MCheckType.DONTINITCOLLISIONINFO) == 0)
            {
                info.Reset();
            }
            if (start == null || end == null || !TestsActors(type))
            {
                return false;
            }
            uint ignoreBits = ignore != null ? ignore.IgnoreUserCollisionFlags : 0;
            MVector dir = end - start;
            MActor best = null;
            float bestT = float.MaxValue;
            MVector bestNormal = null;
            foreach (object item in MActors.ToArray())
            {
                MActor actor = item as MActor;
                if (!IsQueryCandidate(actor, ignore, type, ignoreBits))
                {
                    continue;
                }
                MVector min;
                MVector max;
                if (!actor.GetWorldBounds(out min, out max))
                {
                    continue;
                }
                float t;
                MVector normal;
                if (RayBox(start, dir, min, max, out t, out normal) && t < bestT)
                {
                    best = actor;
                    bestT = t;
                    bestNormal = normal;
                }
            }
            if (best == null)
            {
                return false;
            }
            if (info != null)
            {
                info.touched = best;
                info.point = start + dir * bestT;
                info.normal = bestNormal;
                info.actualDistance = dir.Length() * bestT;
                info.mat = null;
            }
            return true;
        }

        // Any actor whose bounds overlap the box; the nearest (by centre) fills info.
        public bool CollisionCheckBox(MCheckType type, uint ignoreBits, MBBox box, MCollisionInfo info)
        {
            if (info != null && (type & MCheckType.DONTINITCOLLISIONINFO) == 0)
            {
                info.Reset();
            }
            if (box == null || !TestsActors(type))
            {
                return false;
            }
            MVector boxMin = new MVector(Math.Min(box.Min.x, box.Max.x), Math.Min(box.Min.y, box.Max.y), Math.Min(box.Min.z, box.Max.z));
            MVector boxMax = new MVector(Math.Max(box.Min.x, box.Max.x), Math.Max(box.Min.y, box.Max.y), Math.Max(box.Min.z, box.Max.z));
            MVector boxCenter = (boxMin + boxMax) * 0.5f;
            MActor best = null;
            float bestDistance = float.MaxValue;
            MVector bestMin = null;
            MVector bestMax = null;
            foreach (object item in MActors.ToArray())
            {
                MActor actor = item as MActor;
                if (!IsQueryCandidate(actor, null, type, ignoreBits))
                {
                    continue;
                }
                MVector min;
                MVector max;
                if (!actor.GetWorldBounds(out min, out max))
                {
                    continue;
                }
                if (!BoxesOverlap(min, max, boxMin, boxMax))
                {
                    continue;
                }
                float distance = (((min + max) * 0.5f) - boxCenter).Length();
                if (distance < bestDistance)
                {
                    best = actor;
                    bestDistance = distance;
                    bestMin = min;
                    bestMax = max;
                }
            }
            if (best == null)
            {
                return false;
            }
            if (info != null)
            {
                MVector lo = new MVector(Math.Max(bestMin.x, boxMin.x), Math.Max(bestMin.y, boxMin.y), Math.Max(bestMin.z, boxMin.z));
                MVector hi = new MVector(Math.Min(bestMax.x, boxMax.x), Math.Min(bestMax.y, boxMax.y), Math.Min(bestMax.z, boxMax.z));
                MVector away = boxCenter - (bestMin + bestMax) * 0.5f;
                info.touched = best;
                info.point = (lo + hi) * 0.5f;
                info.normal = away.Length() > 1e-6f ? away.Normalized() : new MVector(0, 1, 0);
                info.actualDistance = bestDistance;
                info.mat = null;
            }
            return true;
        }

        // The engine's touch events, once a frame: an actor that reports hits (EventOnHit), is swept
        // (CF_SWEPT_OBJECT) or that pawns pass through (NO_PAWN_COLLISION) is Touched by each
        // character (IC_CHARACTER) whose bounds overlap its own (its IgnoreActor excepted).
        internal void TouchOverlaps()
        {
            object[] all = MActors.ToArray();
            foreach (object item in all)
            {
                MActor actor = item as MActor;
                MVector min;
                MVector max;
                if (actor == null || (actor.CollisionFlags & (COLLISION_FLAGS.EventOnHit | COLLISION_FLAGS.CF_SWEPT_OBJECT | COLLISION_FLAGS.NO_PAWN_COLLISION)) == 0
                    || !IsQueryCandidate(actor, null, MCheckType.ALL, 0) || !actor.GetWorldBounds(out min, out max))
                {
                    continue;
                }
                foreach (object otherItem in all)
                {
                    MActor other = otherItem as MActor;
                    MVector otherMin;
                    MVector otherMax;
                    if (actor.LifeTime == 0.0f)
                    {
                        break;
                    }
                    if (other == null || other == actor || other == actor.IgnoreActor
                        || (other.CollisionFlags & COLLISION_FLAGS.IC_CHARACTER) == 0 || other.IsDisposed || other.GhostObject
                        || !other.GetWorldBounds(out otherMin, out otherMax) || !BoxesOverlap(min, max, otherMin, otherMax))
                    {
                        continue;
                    }
                    MCollisionInfo info = new MCollisionInfo();
                    info.touched = other;
                    info.point = (min + max) * 0.5f;
                    info.normal = new MVector(0, 1, 0);
                    actor.Touched(other, info);
                }
            }
        }

        static bool BoxesOverlap(MVector min, MVector max, MVector otherMin, MVector otherMax)
        {
            return min.x <= otherMax.x && max.x >= otherMin.x && min.y <= otherMax.y && max.y >= otherMin.y
                && min.z <= otherMax.z && max.z >= otherMin.z;
        }

        // Actors whose bounds (or, without bounds, whose Location) lie within radius of center.
        public List<MActor> EnumerateActorsInSphere(MVector center, float radius)
        {
            List<MActor> found = new List<MActor>();
            if (center == null)
            {
                return found;
            }
            foreach (object item in MActors.ToArray())
            {
                MActor actor = item as MActor;
                if (!IsQueryCandidate(actor, null, MCheckType.ALL, 0))
                {
                    continue;
                }
                MVector min;
                MVector max;
                MVector closest;
                if (actor.GetWorldBounds(out min, out max))
                {
                    closest = new MVector(
                        Math.Max(min.x, Math.Min(center.x, max.x)),
                        Math.Max(min.y, Math.Min(center.y, max.y)),
                        Math.Max(min.z, Math.Min(center.z, max.z)));
                }
                else
                {
                    closest = actor.Location;
                }
                if ((closest - center).Length() <= radius)
                {
                    found.Add(actor);
                }
            }
            return found;
        }

        // Slab test of the segment start + t*dir (t in 0..1) against an axis-aligned box it enters.
        static bool RayBox(MVector start, MVector dir, MVector min, MVector max, out float hitT, out MVector normal)
        {
            float tMin = 0;
            float tMax = 1;
            int axis = -1;
            float sign = 0;
            hitT = 0;
            normal = null;
            for (int i = 0; i < 3; i++)
            {
                float s = start[i];
                float d = dir[i];
                float lo = min[i];
                float hi = max[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (s < lo || s > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - s) / d;
                float t2 = (hi - s) / d;
                float faceSign = -1;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    faceSign = 1;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = faceSign;
                }
                if (t2 < tMax)
                {
                    tMax = t2;
                }
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (axis < 0)
            {
                // A segment that starts inside the box does not hit it (a seated passenger's
                // shots leave the seat's hit box around the eye).
                return false;
            }
            hitT = tMin;
            normal = new MVector();
            normal[axis] = sign;
            return true;
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): physics and collision flags and modes.
using System;

namespace ScriptingSystem
{
    [Flags]
    public enum MNxBodyFlag
    {
        None = 0,
        DISABLE_GRAVITY = 1 << 0,
        DisableGravity = 1 << 0,
        NX_BF_DISABLE_GRAVITY = 1 << 0,
        KINEMATIC = 1 << 7,
        Kinematic = 1 << 7,
        BF_KINEMATIC = 1 << 7,
        NX_BF_KINEMATIC = 1 << 7,
        NX_BF_Kinematic = 1 << 7,
        NX_BF_SLEEP_INTERRUPT = 1 << 11
    }

    // The same body flags under the name some files use.
    [Flags]
    public enum NxBodyFlag
    {
        NX_BF_DISABLE_GRAVITY = 1 << 0,
        NX_BF_KINEMATIC = 1 << 7
    }

    [Flags]
    public enum MNxActorFlag
    {
        None = 0,
        DISABLE_SIMULATION = 1 << 0
    }

    public enum MNxForceMode
    {
        FORCE = 0,
        Force = 0,
        FM_Force = 0,
        NF_Force = 0,
        IMPULSE = 1,
        Impulse = 1,
        FM_IMPULSE = 1,
        NF_Impulse = 1,
        NX_FM_IMPULSE = 1,
        NX_FM_Impulse = 1,
        ACCELERATION = 5,
        NX_FM_Acceleration = 5
    }

    [Flags]
    public enum MNxContactPairFlag
    {
        None = 0,
        NX_TRIGGER_ON_ENTER = 1 << 0,
        NX_CONTACT_EVENT_POSE = 1 << 1
    }

    public enum MNxShapeType
    {
        NX_SHAPE_SPHERE = 1,
        NX_SHAPE_BOX = 2,
        NX_SHAPE_CAPSULE = 3,
        NX_SHAPE_CONVEX = 5
    }

    public enum MNxTimeStepMethod
    {
        NU_FIXED = 0
    }

    public enum MNxClothInteractionMode
    {
        ONEWAY = 1,
        TWOWAY = 2
    }

    [Flags]
    public enum MNxDistanceJointFlags
    {
        None = 0,
        NX_DJF_MAX_DISTANCE_ENABLED = 1 << 0,
        NX_DJF_MIN_DISTANCE_ENABLED = 1 << 1,
        NX_DJF_SPRING_ENABLED = 1 << 2
    }

    public enum MNxD6JointMotion
    {
        Locked = 0,
        Limited = 1,
        Free = 2
    }

    public enum MNxJointProjectionMode
    {
        None = 0,
        PointMinimumDistance = 1
    }

    public enum MFluidRenderMode
    {
        Sprite = 0,
        Surface2d = 1
    }

    // Shape collision groups by name; numbers as the game's own group table uses them.
    public enum CollisionGroup
    {
        CG_DEBRIS = 9
    }

    // Shape groups of bodies by role (numbers of the game's group table).
    public enum PHYSICS_GROUPS
    {
        IgnorePawn = 4
    }

    // User collision flags of actors (bits tested against IgnoreUserCollisionFlags).
    public enum MShapeGroups : uint
    {
        PHYSICS_COLLISION_GROUP_RIGIDBODY = 1u << 1
    }

    public enum COLLISION_FLAG_LEVEL : uint
    {
        Level28_ProximityMine = 1u << 12
    }

    // What a collision check tests: world geometry (none in the stand-in), actors, or both;
    // INCLUDE_GHOSTS also tests ghost objects; DONTINITCOLLISIONINFO leaves the info untouched on a miss.
    [Flags]
    public enum MCheckType
    {
        WORLD = 1 << 0,
        STATIC = 1 << 0,
        Static = 1 << 0,
        STATICGEOMETRY = 1 << 0,
        TESTSTATIC = 1 << 0,
        ENTITIES = 1 << 1,
        ALL = 3,
        CHECK_ALL = 3,
        CHECK_DEFAULT = 3,
        COLLISION = 3,
        VISUAL = 3,
        CLOSEST = 3,
        CT_OBJECT_AND_WORLD = 3,
        SLAB_AND_ACTOR_COLLISION = 3,
        CHECKTYPE_SOLID = 3,
        CHECKTYPE_SOLID_BLOCKING_VEHICLES = 3,
        Project = 3,
        NonPlayer = 3,
        TESTVEHICLES = 3,
        CheckTypeVisibility = 3,
        Visibility = 3,
        COLLISIONCHECKTYPE_CAMERACOLLISION = 3,
        CHECK_FOR_STEPUP = 3,
        INCLUDE_GHOSTS = 1 << 2,
        DONTINITCOLLISIONINFO = 1 << 3,
        ONLY_NETWORKED = 1 << 4
    }

    [Flags]
    public enum COLLISION_FLAGS
    {
        CF_None = 0,
        COLLIDES_WORLD = 1 << 0,
        COLLISION_WORLD = 1 << 0,
        CF_GEOMETRY = 1 << 0,
        GEOMETRY = 1 << 0,
        HitWorldGeometry = 1 << 0,
        STATIC_GEOMETRY_HIT = 1 << 0,
        COLLISION_FLAG_ACTORS = 1 << 1,
        FULL_COLLISION = 3,
        HAMMER_FLAGS = 3,
        CF_TOUCH_EVENTS = 1 << 2,
        NotifyOnCollision = 1 << 2,
        EventOnHit = 1 << 2,
        CF_Player = 1 << 3,
        PLAYER = 1 << 3,
        COLLISION_FLAG_PLAYER = 1 << 3,
        IC_CHARACTER = 1 << 3,
        COLLISION_FLAG_PLAYER_BLOCK_MOVEMENT = 1 << 4,
        COLLISION_FLAG_PROJECTILE_CHECK = 1 << 5,
        Projectile = 1 << 5,
        BULLET_HIT = 1 << 5,
        SHOOTABLE = 1 << 5,
        COLLIDES_RAYCAST = 1 << 5,
        ENABLE_CONTACT_NOTIFY = 1 << 6,
        COLLISION_RIGIDBODY_CONTACTNOTIFY = 1 << 6,
        COLLISION_IMPACT = 1 << 6,
        RigidBodyCollision = 1 << 6,
        COLLISION_FLAG_RBMOVINGOBJECT = 1 << 7,
        CF_EXEMPT = 1 << 8,
        WALKTHROUGH = 1 << 8,
        NO_PAWN_COLLISION = 1 << 8,
        IC_ENABLED = 1 << 9,
        C_FLAG_SELF_COLLIDABLE = 1 << 10,
        CF_SWEPT_OBJECT = 1 << 11,
        STATIC_OBJECT = 1 << 12,
        BLOCK_DYNAMIC_GROUP = 1 << 13
    }

    [Flags]
    public enum PHYSICS_FLAGS
    {
        PF_Disable = 0,
        DISABLE_FLAGS = 0,
        PF_GRAVITY = 1 << 0,
        APPLY_GRAVITY = 1 << 0,
        HasGravity = 1 << 0,
        UseGravity = 1 << 0,
        PHYSICS_WITHOUT_COLLISION = 1 << 1,
        USE_NO_PHYSICS_MODEL = 1 << 1,
        NO_COLLISION_GRAV = 1 << 1,
        PHYSICS_COLLIDEWORLDONLY = 1 << 2,
        COLLIDES_WITH_LEVEL_GEOMETRY = 1 << 2,
        PF_DYNAMIC_BODY = 1 << 3,
        PHYSICS_FORCE_SERVER_CONTROLLED = 1 << 4,
        PHYSICS_FLAG_SIMULATE_ON_SERVER = 1 << 4,
        SERVER_ONLY = 1 << 4,
        NETWORK_SYNCH_PHYSICS = 1 << 5,
        ASPF_FALLING = 1 << 6,
        ASPF_MOVEABLE = 1 << 7,
        ASPF_USEANIMROOTMOTION = 1 << 8,
        SASPHY_POLLCOLLPOS = 1 << 9,
        COLLIDE_EACH_FRAME = 1 << 9,
        PF_NEVER_MOVE = 1 << 10,
        STATIC = 1 << 10,
        PHYSICS_ALLOW_PLAYER_COLLISION = 1 << 11,
        BOUNCE_WITH_CHARACTERS = 1 << 11,
        ENTITY_CHARACTER = 1 << 11,
        PHYSICS_PUSH_OBJECTS = 1 << 12,
        PHYSICS_FLAG_BLOCK_PROJECTILE_MOVEMENT = 1 << 13,
        NO_SLEEP = 1 << 14,
        SIMPLE_ROTATION = 1 << 15,
        FX = 1 << 16,
        PHYSICS_RENDERABLE = 1 << 17,
        COLLIDABLE_NON_PUSHABLE = 1 << 18,
        RAYCAST_RETURN_ACTOR = 1 << 19,
        COLLIDE_WITH = 1 << 20,
        NonServerFalloff = 1 << 21,
        PHYSICS_PARTICLE_FLUID = 1 << 22
    }
}

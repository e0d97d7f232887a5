public struct TeamInfo
{
    public const int TEAM_NUM_SPECTATOR = 0;
    public const int TEAM_NUM_FIRSTTEAM = 1;
    public int Score;
}

public enum DamageType
{
    GENERIC=0,//regular damage
    BULLET,//damaged by a bullet or other impact
    /// <summary>
    /// Damage scales with how hard the swipe was.
    /// </summary>
    PISTOL_WHIP,//damage caused from pistol whip, which is a special case that scales damage depending on intensity of pistol swipe
    EXPLOSIVE,//explosions caused by weapon or weapon stun damage
    IN_VEHICLE,//means the player is damaged due to the vehicle being hit
    IN_VEHICLE_HIT,//means the player is hit by an object like wood or a fence while inside a vehicle
    HIT_BY_VEHICLE,//means the player got hit by a car
    HEAD_SHOT,//bullet instantly kills you
    CRUSHED_BY_OBJECT,//crushed by moving  object
    PAINFULL_FALL,//fell and hurt yourself. e.g. if you fall on the ground from a roof of a vehicle
};

public enum GameTypes
{
    DEATHMATCH=0,
    TEAM_DEATHMATCH,
    CTF,
    LCA,
}

public enum Difficulty
{
    Easy = 0,
    Medium = 1,
    Hard = 2,
}

public enum ShapeGroups 
{ 
    DEFAULT 			= 0, 
	/// <summary>
	/// Values 1 and 2 are unused; the entries after 5 count up from 6.
	/// </summary>
	PHYSXPARTICLES		= 3,
	//used for tagging backs and fronts for the vehicles
	DESTROYEDVEHICLE_HULL = 4,	//destroyed vehicle's hull.
	DESTROYEDVEHICLE_PIECES = 5,//destroyed vehicle's pieces
	VEHICLE,//vehicle
	VEHICLE_PARTICLES,//particles of a vehicle to avoid damaging a driver
	RAGDOLLS,//player ragdoll
	BROKEN_PIECES,
	PLAYER_FX_KINEMATICBOX, //for player effects
	//rechargeables
	INVENTORYITEMS,
	IGNORE_EVERYTHING, //ignores all raycasting
	IGNORE_EVERYTHING_NOTDEFAULT, //ignores all raycasting
};

/// <summary>
/// used for calculating precise hits on the player
/// </summary>
public enum UserCollisionFlags
{
    /// <summary>
    /// Bit 12 is a flag, while 5000 is a plain value; the two are not meant to be combined as
    /// flags.
    /// </summary>
    PROXIMITY_MINE = (1 << 12),
    RIGIDBODYOBJECTS_FX = 5000,
}


public enum ActorSelectionState
{
    None,
    SelectingActor1,
    SelectingActor2,
}

public enum ActorGroups
{
	/// <summary>
	/// Explicit start at 0; the rest count up in order, so reordering changes the stored numbers.
	/// </summary>
	DYNAMICS_DEFAULT = 0,//default for all dynamics
	STATICS_DEFAULT,//default for all statics
	GORECHUNKS,//for generating gore
	BREAKABLE_OBJECTS,//used in some situations like in MVehicle::SpawnDebris for example
	VEHICLES,//for all the vehicle rigid bodies and shapes
	BREAKABLE_OBJECTS_CONTACTREPORTING,//breakable objects that use OnContactImpact	
}

public enum eCFHelicopterSoundStates
{
    NONE = 0,
    ENTER = 1,
    EXIT = 2,
    UNOCCUPIED = 3,
    START = 4,
    IDLE = 5,
    DESTROY = 6,
    ACCELERATE = 7,
    DECELERATE = 8,
}

/// <summary>
/// used in accompahy with the PawnControllerState.EnterVehicle to figure out what's going on
/// </summary>
internal enum eCFTruckSoundStates
{
    NONE = 0,
    ENTER = 1,
    EXIT = 2,
    START = 3,
    IDLE = 4,
    DESTROY = 5,
}

public enum CameraEffectType
{
    None = 0,
    Explosion,
    GroundImpact,
    CutSceneAnimation
}

/// <summary>
/// Values below 3 are one-shot states; 3 and up are looping.
/// </summary>
internal enum eCFLiftSoundStates
{
    // Exclusive
    NONE = 0,
    START = 1,
    STOP = 2,


    // Looping
    MOVING = 3,
    RESET = 4,
}

public enum eCFPsiSoundStates
{
    NONE = 0,
    START = 1,
    LOOP = 2,
    END = 3,
}

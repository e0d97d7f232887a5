namespace AI.DataTypes
{
    /// <summary>
    /// State we're in. All our interesting areas should have a template for these, but a default state is defined here.
    /// </summary>
    public enum AIStateID
    {
        /// <summary>
        /// Idle is pinned to 1, so the states after it take fixed numbers; adding in the middle
        /// shifts them.
        /// </summary>
        Unknown = 0,
        Idle = 1,
        Navigate,
        Navigate2,
        Attack,
        Check,
        Check2,
        Check3,
        Guard,
        Search,
        RunAway,
        FindWeapon,
        FindMedic,
        Follow,
        Search2,
        Attack2,
        FindQuadeDamage,
    };

    /// <summary>
    /// Temperament
    /// </summary>
    public enum AITemperState
    {
        Normal,
        Suspense,
        Nerve,
        Fear,
    };

    public enum NavigationState
    {
        Navigate,
        ClusterCollide,
        CellCollide,
        EndOfPath,
        ReachTargetCell
    };

    public enum TriggerType
    {
        Domain,
        GenericScript,
        GenericClass
    }

    public enum TriggerAction
    {
        Spawn,
        Activate,
        Move
    }

    public enum UpdateType
    {
        Exact,
        Current,
        Previous
    };

    public enum PathSolveException
    {
        NO_ERROR = 0,
        NO_CLUSTER_FOUND,
        NO_PATH_FOUND
    }

    /// <summary>
    /// friendly names that represent levels of update
    /// </summary>
    public enum UpdatePriority
    {
        /// <summary>
        /// Step counts say how many frames pass between updates.
        /// </summary>
        None = 0,//never updated
        Low,//7 framestep
        Normal,//3 framestep
        High,//every frame
    };

    public interface Players
    {
        void UpdatePlayer(UpdatePriority priority);
    }
}

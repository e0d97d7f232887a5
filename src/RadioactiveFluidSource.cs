/*
 * Emits fluid at an offset from a network actor, looking the actor up by ID each tick so the
 * source follows it. When the lookup fails, the source detaches and sets a lifetime of 5.
 * Otherwise it pushes its transform onto the fluid each tick. Emission is toggled by setting Rate
 * to 50 or 0.
 */
using System.ComponentModel;
using ScriptingSystem;
using Scripting;

[Browsable( false )]
class RadioactiveFluidSource : FluidSource
{
    bool m_bActive = false;
    float m_ActiveLifeTime = 0;
	int m_ParentActorID = -1;
    MVector m_Offset = new MVector();  // Offset from actor the source spawned by
	MVector m_OffsetDirection = new MVector(); // Direction to spawn the fluid source.

    public RadioactiveFluidSource( MWorld world, MNetworkActor ParentActor, MVector Offset, MVector OffsetDirection )
        : base( world )
    {
		m_ParentActorID = ParentActor.objectID;
        Offset.Copy( m_Offset );
        OffsetDirection.Copy( m_OffsetDirection );

        UpdateLocationAndRotation( ParentActor );
    }

    public override string FileName
    {
        get
        {
            return base.FileName;
        }
        set
        {
            base.FileName = value;
            if ( m_Fluid != null )
            {
                // When a fluid already exists after the file name is set, its physics lifetime is
                // set to 10.
                m_Fluid.PhysicsLifeTime = 10;
            }
        }
    }

    public override void Tick()
    {
        if ( -1 != m_ParentActorID )
        {
            MNetworkActor ParentActor = MNetworkActor.FindFromID( (ushort)m_ParentActorID );
            if ( null == ParentActor )
            {
                // -1 marks the source as detached, so later ticks skip the lookup. This early
                // return also skips this tick's fluid transform update.
                m_ParentActorID = -1;
                LifeTime = 5;
                return;
            }
            else
            {
                UpdateLocationAndRotation( ParentActor );
            }
        }

        if ( m_Fluid != null )
        {
            m_Fluid.Transformation = new MMatrix( Rotation, Location );
        }
    }

    public void StartEmitting()
    {
        Rate = 50;
    }

    public void StopEmitting()
    {
        Rate = 0;
    }

    public void UpdateLocationAndRotation( MNetworkActor ParentActor )
    {
        Location = ParentActor.Location + ParentActor.Rotation * m_Offset;
        Rotation = ParentActor.Rotation;
    }
}

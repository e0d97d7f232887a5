// Stand-in for the game engine's scripting API (not the engine): AI entities, brains, actions, agents and path objects.
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    public enum MEntityAttribute
    {
        Length = 0,
        LENGTH = 0,
        Width = 1,
        WIDTH = 1,
        Height = 2,
        HEIGHT = 2,
        MaxSpeed = 3,
        MAXSPEED = 3
    }

    public enum MActionAttribute
    {
        Rotate = 0,
        Speed = 1,
        TorsoRotate = 2,
        Crouch = 3,
        Jump = 4,
        Active = 5,
        Shoot = 6
    }

    public enum MAgent
    {
        WanderAgent = 0,
        HideShootAgent = 1
    }

    public enum MBrainService
    {
        PathFinder = 0
    }

    public class MKynapseEntityLength
    {
        public float Length { get; set; }
    }

    public class MKynapseEntityWidth
    {
        public float Width { get; set; }
    }

    public class MKynapseEntityHeight
    {
        public float Height { get; set; }
    }

    public class MKynapseEntityMaxSpeed
    {
        public float MaxSpeed { get; set; }
    }

    // What the AI knows of a game actor; the game fills it in GetInput.
    public class MKynapseEntity
    {
        public MActor m_host;
        internal MKynapseBrain m_Brain;

        private readonly MKynapseEntityLength m_Length = new MKynapseEntityLength();
        private readonly MKynapseEntityWidth m_Width = new MKynapseEntityWidth();
        private readonly MKynapseEntityHeight m_Height = new MKynapseEntityHeight();
        private readonly MKynapseEntityMaxSpeed m_MaxSpeed = new MKynapseEntityMaxSpeed();
        private MVector m_Position = new MVector();
        private MVector m_OriAngles = new MVector();
        private MVector m_OriVector = new MVector(0, 0, 1);

        public MKynapseEntity(MKynapseEntityDefinition def, MActor actor, uint mask)
        {
            Definition = def;
            m_host = actor;
            Mask = mask;
            if (actor != null && actor.Location != null)
            {
                m_Position = new MVector(actor.Location.x, actor.Location.y, actor.Location.z);
            }
        }

        public MKynapseEntityDefinition Definition { get; private set; }

        public uint Mask { get; private set; }

        public MVector Position
        {
            get { return m_Position; }
            set { m_Position = value ?? new MVector(); }
        }

        public MVector OriAngles
        {
            get { return m_OriAngles; }
            set { m_OriAngles = value ?? new MVector(); }
        }

        public MVector OriVector
        {
            get { return m_OriVector; }
            set { m_OriVector = value ?? new MVector(); }
        }

        public float Speed { get; set; }

        public virtual bool GetInput()
        {
            return true;
        }

        public object GetAttribute(MEntityAttribute attribute)
        {
            switch (attribute)
            {
                case MEntityAttribute.Length:
                    return m_Length;
                case MEntityAttribute.Width:
                    return m_Width;
                case MEntityAttribute.Height:
                    return m_Height;
                case MEntityAttribute.MaxSpeed:
                    return m_MaxSpeed;
            }
            return null;
        }
    }

    public class MKynapseBrain
    {
        public MKynapseEntity m_entity;
        public MKynapseAction m_action;

        private MKynapseHideShootAgent m_HideShootAgent;
        private MKynapseWanderAgent m_WanderAgent;
        private MKynapsePathFinder m_PathFinder;

        // A brain made for an entity is the one the AI thinks with for it.
        public MKynapseBrain(MKynapseEntity entity)
        {
            m_entity = entity;
            m_action = new MKynapseAction(this);
            if (entity != null)
            {
                entity.m_Brain = this;
            }
        }

        public virtual bool Think()
        {
            return false;
        }

        public object GetAgent(MAgent agent)
        {
            switch (agent)
            {
                case MAgent.HideShootAgent:
                    if (m_HideShootAgent == null)
                    {
                        m_HideShootAgent = new MKynapseHideShootAgent(m_entity);
                    }
                    return m_HideShootAgent;
                case MAgent.WanderAgent:
                    if (m_WanderAgent == null)
                    {
                        m_WanderAgent = new MKynapseWanderAgent(m_entity);
                    }
                    return m_WanderAgent;
            }
            return null;
        }

        public object GetService(MBrainService service)
        {
            if (service == MBrainService.PathFinder)
            {
                if (m_PathFinder == null)
                {
                    m_PathFinder = new MKynapsePathFinder();
                }
                return m_PathFinder;
            }
            return null;
        }
    }

    public abstract class MKynapseActionAttribute
    {
        public bool IsUpToDate { get; set; }

        // Marks the value as this tick's order.
        public void Update()
        {
            IsUpToDate = true;
        }

        internal abstract void CopyValues(MKynapseActionAttribute from);
    }

    public class MKynapseActionRotate : MKynapseActionAttribute
    {
        public float Yaw { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            Yaw = ((MKynapseActionRotate)from).Yaw;
        }
    }

    public class MKynapseActionSpeed : MKynapseActionAttribute
    {
        public float Speed { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            Speed = ((MKynapseActionSpeed)from).Speed;
        }
    }

    public class MKynapseActionTorsoRotate : MKynapseActionAttribute
    {
        public float Yaw { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            Yaw = ((MKynapseActionTorsoRotate)from).Yaw;
        }
    }

    public class MKynapseActionCrouch : MKynapseActionAttribute
    {
        public bool IsActivating { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            IsActivating = ((MKynapseActionCrouch)from).IsActivating;
        }
    }

    public class MKynapseActionJump : MKynapseActionAttribute
    {
        public bool IsJumping { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            IsJumping = ((MKynapseActionJump)from).IsJumping;
        }
    }

    public class MKynapseActionActive : MKynapseActionAttribute
    {
        public bool IsActivating { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            IsActivating = ((MKynapseActionActive)from).IsActivating;
        }
    }

    public class MKynapseActionShoot : MKynapseActionAttribute
    {
        private MVector m_ShotDirection = new MVector();

        public MVector ShotDirection
        {
            get { return m_ShotDirection; }
            set { m_ShotDirection = value ?? new MVector(); }
        }

        public bool IsShooting { get; set; }

        internal override void CopyValues(MKynapseActionAttribute from)
        {
            MVector d = ((MKynapseActionShoot)from).ShotDirection;
            m_ShotDirection = new MVector(d.x, d.y, d.z);
            IsShooting = ((MKynapseActionShoot)from).IsShooting;
        }
    }

    // One tick's orders for an entity; the game applies them in ApplyEntityAction.
    public class MKynapseAction
    {
        private readonly MKynapseActionAttribute[] m_Attributes =
        {
            new MKynapseActionRotate(),
            new MKynapseActionSpeed(),
            new MKynapseActionTorsoRotate(),
            new MKynapseActionCrouch(),
            new MKynapseActionJump(),
            new MKynapseActionActive(),
            new MKynapseActionShoot()
        };

        public MKynapseAction(MKynapseBrain brain)
            : this(brain != null ? brain.m_entity : null)
        {
            Brain = brain;
        }

        public MKynapseAction(MKynapseEntity entity)
        {
            Entity = entity;
        }

        public MKynapseBrain Brain { get; private set; }

        public MKynapseEntity Entity { get; private set; }

        public virtual void ApplyEntityAction(MActor actor)
        {
        }

        public object GetAttribute(MActionAttribute attribute)
        {
            int index = (int)attribute;
            if (index < 0 || index >= m_Attributes.Length)
            {
                return null;
            }
            return m_Attributes[index];
        }

        // Clears every order; the values stay.
        public void Reset()
        {
            foreach (MKynapseActionAttribute attribute in m_Attributes)
            {
                attribute.IsUpToDate = false;
            }
        }

        // Takes over the orders of another action.
        public void Copy(MKynapseAction from)
        {
            if (from == null || from == this)
            {
                return;
            }
            for (int i = 0; i < m_Attributes.Length; i++)
            {
                m_Attributes[i].CopyValues(from.m_Attributes[i]);
                m_Attributes[i].IsUpToDate = from.m_Attributes[i].IsUpToDate;
            }
        }
    }

    public class MKynapseAttackTeam
    {
        private MKynapseEntity m_Target;

        public MKynapseAttackTeam(string teamType, int maxMembers, string name)
        {
            TeamType = teamType;
            MaxMembers = maxMembers;
            Name = name;
        }

        public string TeamType { get; private set; }

        public int MaxMembers { get; private set; }

        public string Name { get; private set; }

        public MKynapseEntity GetTarget()
        {
            return m_Target;
        }

        public void SetTarget(MKynapseEntity target)
        {
            m_Target = target;
        }
    }

    // Faces the team's target and shoots at it; a STATE_STOP order holds fire for the next Think.
    public class MKynapseHideShootAgent
    {
        public enum ESTATE
        {
            STATE_IDLE = 0,
            STATE_STOP = 1
        }

        public MKynapseAction m_Action;

        private readonly MKynapseEntity m_Entity;
        private MKynapseAttackTeam m_Team;
        private ESTATE m_State = ESTATE.STATE_IDLE;

        internal MKynapseHideShootAgent(MKynapseEntity entity)
        {
            m_Entity = entity;
            m_Action = new MKynapseAction(entity);
        }

        public int Accuracy { get; private set; }

        public ESTATE State
        {
            get { return m_State; }
        }

        public void SetState(ESTATE state)
        {
            m_State = state;
        }

        public void SetAccurancy(int accuracy)
        {
            Accuracy = accuracy;
        }

        public MKynapseAttackTeam GetTeam()
        {
            return m_Team;
        }

        public void SetTeam(MKynapseAttackTeam team)
        {
            m_Team = team;
        }

        public bool GetInput()
        {
            return m_Entity != null && m_Team != null && m_Team.GetTarget() != null;
        }

        public bool Think()
        {
            m_Action.Reset();
            MKynapseEntity target = m_Team != null ? m_Team.GetTarget() : null;
            if (m_Entity == null || target == null)
            {
                return false;
            }

            MVector toTarget = target.Position - m_Entity.Position;
            if (toTarget.Length() < 0.0001f)
            {
                return false;
            }

            MKynapseActionRotate rotate = (MKynapseActionRotate)m_Action.GetAttribute(MActionAttribute.Rotate);
            rotate.Yaw = toTarget.Yaw();
            rotate.Update();

            MKynapseActionShoot shoot = (MKynapseActionShoot)m_Action.GetAttribute(MActionAttribute.Shoot);
            shoot.ShotDirection = toTarget.Normalized();
            shoot.IsShooting = m_State != ESTATE.STATE_STOP;
            shoot.Update();

            if (m_State == ESTATE.STATE_STOP)
            {
                m_State = ESTATE.STATE_IDLE;
            }
            return true;
        }
    }

    // Walks at the set speed and picks a new heading every few seconds.
    public class MKynapseWanderAgent
    {
        private const float TurnInterval = 3.0f;
        private static readonly Random s_Random = new Random(1);

        public MKynapseAction m_Action;

        private readonly MKynapseEntity m_Entity;
        private float m_Speed;
        private float m_Yaw;
        private float m_NextTurnTime = float.MinValue;

        internal MKynapseWanderAgent(MKynapseEntity entity)
        {
            m_Entity = entity;
            m_Action = new MKynapseAction(entity);
        }

        public float Speed
        {
            get { return m_Speed; }
        }

        public void SetSpeed(float speed)
        {
            m_Speed = speed;
        }

        public bool GetInput()
        {
            return m_Entity != null;
        }

        public bool Think()
        {
            m_Action.Reset();
            if (m_Entity == null)
            {
                return false;
            }

            if (MHelpers.Seconds >= m_NextTurnTime)
            {
                float turn = (float)((s_Random.NextDouble() - 0.5) * 180.0);
                m_Yaw = m_Entity.OriAngles.x + turn;
                m_NextTurnTime = MHelpers.Seconds + TurnInterval;
            }

            MKynapseActionRotate rotate = (MKynapseActionRotate)m_Action.GetAttribute(MActionAttribute.Rotate);
            rotate.Yaw = m_Yaw;
            rotate.Update();

            MKynapseActionSpeed speed = (MKynapseActionSpeed)m_Action.GetAttribute(MActionAttribute.Speed);
            speed.Speed = m_Speed;
            speed.Update();
            return true;
        }
    }

    // An object on the AI's paths (a lift, a box); the AI hands edges linked to it over to GoTo.
    public class MKynapsePathObject : MKynapseEntity
    {
        public MKynapsePathObject(MKynapseEntityDefinition def, MActor actor, uint mask)
            : base(def, actor, mask)
        {
        }

        public virtual bool GoTo(MKynapseEntity bot, MVector dest, MKynapseAction action, ref bool hasArrived, ref MVector targetPoint)
        {
            hasArrived = true;
            return false;
        }

        public virtual bool UpdateEdgeInGraph(MKynapseSpatialGraph graph)
        {
            return false;
        }

        public void LinkEdge(MKynapseSpatialGraph graph, MKynapseEdge edge)
        {
            if (edge != null)
            {
                edge.PathObject = this;
            }
        }
    }

    // A path object that may add graph nodes for world actors; the stand-in visits actors and adds none.
    public class MKynapseMyGraphPathObject : MKynapsePathObject
    {
        private int m_NbNewEdges;

        public MKynapseMyGraphPathObject(MKynapseEntityDefinition def, MActor actor, uint mask)
            : base(def, actor, mask)
        {
        }

        public void ResetNbNewEdges()
        {
            m_NbNewEdges = 0;
        }

        public int GetNbNewEdges()
        {
            return m_NbNewEdges;
        }

        public bool CanGetInput()
        {
            return MKynapseAI.IsWorldLoaded();
        }

        public void GetInputEx(MActor actor, ref int maxActorNumToTreat, ref int maxNbNodesToAdd)
        {
            maxActorNumToTreat--;
        }

        public void FeedbackChanges()
        {
            m_NbNewEdges = 0;
        }

        public virtual bool GetCost(MKynapseEntity bot, MKynapseEdge edge, MKynapseConstraint constraint, ref float cost)
        {
            return GetCostEx(bot, edge, constraint, ref cost);
        }

        // The cost of an edge is its length.
        public bool GetCostEx(MKynapseEntity bot, MKynapseEdge edge, MKynapseConstraint constraint, ref float cost)
        {
            if (edge == null)
            {
                return false;
            }
            cost = (edge.GetEnd().GetPosition() - edge.GetStart().GetPosition()).Length();
            return true;
        }

        public MActor GetLinkedActor(MKynapseEdge edge, MWorld world)
        {
            return null;
        }
    }
}

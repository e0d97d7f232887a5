/*
 * Tracks health for game actors, lets the server apply damage, and replicates health and death
 * effects to clients. Server_TakeDamage checks the server role, whether the actor is still alive
 * and friendly-fire rules, then calls SetHealth. SetHealth runs the damage or healing hooks and,
 * on the server, sends a reliable health message; clients apply it through
 * Client_HandleTickMessage, which calls SetHealth again. A killing blow flags Died and calls
 * Server_Die, and at disposal a died actor on the server sends the death-effects message and
 * leaves the static Destroyables list. Static helpers sort actor lists by distance from a shared
 * base point, optionally grouping networked actors first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ScriptingSystem;

public class Destroyable : MNetworkActor
{
    /// <summary>
    /// Shared by every instance. Only the single-argument constructor adds to it, and
    /// DisposeResources removes from it.
    /// </summary>
    public static List<Destroyable> Destroyables = new List<Destroyable>();

    /// <summary>
    /// Both ids are checked in the client switches before the base handlers, so a base message
    /// using the same byte would be caught here instead.
    /// </summary>
    protected const byte MSGID_DESTROYABLE_SET_HEALTH = 20;
    protected const byte MSGID_DESTROYABLE_DEATH_FX = 21;

    /// <summary>
    /// Backing field for IsDormant. The property is virtual, so subclasses may ignore or replace
    /// this field.
    /// </summary>
    protected bool m_bIsDormant;

    public virtual bool IsDormant 
    {
        get { return m_bIsDormant; }
        set { m_bIsDormant = value; }
    }

    /// <summary>
    /// The eight comparers are created once and reused by every SortActors call. They hold no state
    /// of their own and read the base point set in MActor.
    /// </summary>
    static ActorSortAscending_Comparer m_ActorSortAscending_Comparer = new ActorSortAscending_Comparer();
    static ActorSortDescending_Comparer m_ActorSortDescending_Comparer = new ActorSortDescending_Comparer();
    static NetworkActorSortAscending_Comparer m_NetworkActorSortAscending_Comparer = new NetworkActorSortAscending_Comparer();
    static NetworkActorSortDescending_Comparer m_NetworkActorSortDescending_Comparer = new NetworkActorSortDescending_Comparer();
    static ActorSortAscending_ListComparer m_ActorSortAscending_ListComparer = new ActorSortAscending_ListComparer();
    static ActorSortDescending_ListComparer m_ActorSortDescending_ListComparer = new ActorSortDescending_ListComparer();
    static NetworkActorSortAscending_ListComparer m_NetworkActorSortAscending_ListComparer = new NetworkActorSortAscending_ListComparer();
    static NetworkActorSortDescending_ListComparer m_NetworkActorSortDescending_ListComparer = new NetworkActorSortDescending_ListComparer();


	/// <summary>
	/// Health and MaxHealth both start at 10 unless a subclass changes them.
	/// </summary>
	protected int Health = 10;
    protected int MaxHealth = 10;
    public float RigidBodyImpactMultiplier = 1f;
    /// <summary>
    /// -1 means no actor has been recorded yet. SetHeldActor sets this together with
    /// m_LastHeldTime.
    /// </summary>
    public int m_LastHeldActorID = -1;
    public float m_LastHeldTime = -1;
    /// <summary>
    /// Stays BULLET until a killing blow in Server_TakeDamage records the real type.
    /// DisposeResources passes it to DoDeathFX.
    /// </summary>
    protected DamageType diedDamageType = DamageType.BULLET;

    /// <summary>
    /// Both multipliers are 1 here. Subclasses override them to scale psi pushes and gravity
    /// grenade forces.
    /// </summary>
    public virtual float PsiPushMultiplier { get { return 1f; } }
    public virtual float GravityGrenadeForceMultiplier { get { return 1f; } }

    /// <summary>
    /// Registers the actor in Destroyables. The networked overload below does not.
    /// </summary>
    public Destroyable(MWorld world) : base(world)
    {
        m_NetworkSynchOrder=1;
        AllowOcclusionTest=true;
        Destroyables.Add(this);
    }
    /// <summary>
    /// Does not add to Destroyables. DisposeResources still calls Remove, which simply finds
    /// nothing for such an actor.
    /// </summary>
    public Destroyable(MWorld world, bool isNetworked) : base(world, isNetworked)
    {
        AllowOcclusionTest=true;
        m_NetworkSynchOrder=1;
    }

    public int GetHealth()
    {
        return Health;
    }
    public int GetMaxHealth()
    {
        return MaxHealth;
    }


    /// <summary>
    /// Stamps the time with MHelpers.Seconds, so later code can tell how long ago the actor was
    /// held.
    /// </summary>
    public void SetHeldActor(int HeldActor)
    {
        m_LastHeldActorID = HeldActor;
        m_LastHeldTime = MHelpers.Seconds;
    }


    /// <summary>
    /// The FX hooks get the change before clamping. For example, with Health 8, MaxHealth 10 and a
    /// call of 15, DoHealingFX(7) runs, Health is clamped to 10, and the server sends 10. There is
    /// no lower clamp, so negative values are stored as given.
    /// </summary>
    public virtual void SetHealth(int health)
	{
		// An unchanged value returns early, so no FX run and no message is sent.
		if(health == Health)
			return;

		int OldHealth = Health;
		Health = health;


		if(Health < OldHealth)
		{
			DoDamageFX(OldHealth - Health);
		}
		else if(Health > OldHealth)
		{
			DoHealingFX(Health-OldHealth);
		}

		if(Health > MaxHealth)
			Health = MaxHealth;


		// Only the server sends. When a client calls SetHealth while handling the message, nothing
		// is sent back.
		if(MyWorld.IsServer)
		{
			WriteMessageType(MSGID_DESTROYABLE_SET_HEALTH,PACKET_RELIABLE);
			WriteInt(Health,PACKET_RELIABLE);
		}
	}
	
	/// <summary>
	/// Set only in Server_TakeDamage, so it can be true only on the server.
	/// </summary>
	protected bool Died;
	protected override void DisposeResources()
	{
		// The death message is sent at disposal time, and only for actors that died on the server.
		if(Died)
		{
			if(MyWorld != null)
			{
				if(MyWorld.IsServer)
				{
					DoDeathFX(diedDamageType);
				}
			}
		}

        Destroyables.Remove(this);

		base.DisposeResources();
	}

    /// <summary>
    /// The guard against Health &lt;= 0 makes the death branch run at most once. For example,
    /// Health 10 and DamageAmount 12 gives SetHealth(-2), then Died is set and Server_Die runs. A
    /// second hit then returns at once.
    /// </summary>
    public virtual void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
	{
		if(!MyWorld.IsServer)
			return;

		if(Health <= 0)
			return; //we're already dead

        // If the friendly-fire check fails, the hit is dropped entirely, with no FX and no
        // message.
        if (!FriendlyFireAcceptable(Attacker))
        {
            return;
        }

        SetHealth(Health - DamageAmount);

        if (Health <= 0)
        {
            Died = true;
            diedDamageType = damageType;
            Server_Die(Attacker, damageType);
        }
	}

	/// <summary>
	/// On the server this only writes the message, using the default packet channel rather than
	/// PACKET_RELIABLE. The damage type is cut to one byte. On clients, reached through the tick
	/// handler, the base does nothing, and overrides supply the effects.
	/// </summary>
	protected virtual void DoDeathFX(DamageType damageType)
	{
		if(MyWorld.IsServer)
		{
			WriteMessageType(MSGID_DESTROYABLE_DEATH_FX);
            WriteChar((byte)damageType);
		}
	}
	
	/// <summary>
	/// Zeroing LifeTime is the only death behaviour in the base class. Overrides can add more.
	/// </summary>
	protected virtual void Server_Die(MActor Attacker, DamageType damageType)
	{
		LifeTime=0.0f;
	}
	

    /// <summary>
    /// Clients replay the server's health and death messages through the same virtual methods the
    /// server used. Other ids pass to the base handler.
    /// </summary>
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_DESTROYABLE_SET_HEALTH:
                SetHealth(ReadInt(packetBuffer));
                break;

            case MSGID_DESTROYABLE_DEATH_FX:
                DoDeathFX((DamageType)ReadChar(packetBuffer));
                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }
    /// <summary>
    /// Spawn packets carry only health here. Death FX come only through tick messages.
    /// </summary>
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_DESTROYABLE_SET_HEALTH:
                SetHealth(ReadInt(packetBuffer));
                break;

            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    /// <summary>
    /// Adds the current health to the spawn packet, so a client that joins late starts with the
    /// right value rather than the default 10.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        MNetworkActorPackets p = base.Server_MakeOnJoinSynchMessages(client);

        WriteMessageType(p.GetMessagePacket(PACKET_SPAWN), MSGID_DESTROYABLE_SET_HEALTH);
        WriteInt(p.GetMessagePacket(PACKET_SPAWN), Health);

        return p;
    }

    /// <summary>
    /// Empty hooks for subclasses, called by SetHealth with a positive amount.
    /// </summary>
    protected virtual void DoDamageFX(int DamageAmount)
    {
    }

    protected virtual void DoHealingFX(int HealAmount)
    {
    }

    /// <summary>
    /// Float division, so 5 of 10 gives 0.5. A MaxHealth of 0 gives infinity or NaN rather than an
    /// exception.
    /// </summary>
    public float GetHealthPercent()
    {
        return ((float)Health/(float)MaxHealth);
    }


    public override void DrawMouseOverInfo(MActor activator)
    {
        // The default colour is used for neutral actors, and also for any actor when no team game
        // is running.
        uint color = MHelpers.ColorFromRGBA(245,245,245,190); //just white-ish
        if (IsEnemy(activator))
            color = MHelpers.ColorFromRGBA(248, 0, 0, 200); //just red-ish
        else if (IsAlly(activator))
            color = MHelpers.ColorFromRGBA(0, 248, 0, 200); //just green-ish

        GameCore.DrawMouseOverText(color, ToString());
    }


    /// <summary>
    /// Accepts the hit if it is self-damage, if the attacker is not an ally, or if friendly fire is
    /// enabled. A null attacker is never an ally, so its damage is accepted.
    /// </summary>
    protected virtual bool FriendlyFireAcceptable(MActor Attacker)
    {
        if (Attacker == this || !IsAlly(Attacker) || GamePrefs.Instance.FriendlyFire)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Team 0 counts as no team. Both actors must be Destroyables with the same non-zero team, and
    /// a team game must be running.
    /// </summary>
    public bool IsAlly(MActor otherActor)
    {
        if (!GameState.Instance.IsTeamGame())
        {
            return false; //can't be allies
        }
        //if either is 0, can't be allies
        return (Team != 0 && otherActor is Destroyable && otherActor.Team == Team);
    }
    /// <summary>
    /// Both teams must be non-zero. Outside team games, any two such Destroyables are enemies, even
    /// if they share a team or are the same actor.
    /// </summary>
    public bool IsEnemy(MActor otherActor)
    {
        return (Team != 0 && otherActor is Destroyable && otherActor.Team != 0 && (otherActor.Team != Team || !GameState.Instance.IsTeamGame()) );
    }

    public uint GetHealthColor()
    {
        // Fades red to green with health. At 100% this gives (0,255,0), at 50% (127,127,0), and at
        // 0% (255,0,0).
        return MHelpers.ColorFromRGBA((int)(255 * (1 - GetHealthPercent())), (int)(255 * GetHealthPercent()), 0, 200);
    }

    /// <summary>
    /// Damage can be applied locally on the server or on an actor that is not networked.
    /// </summary>
    public virtual bool CanTakeLocalDamage()
    {
        return (MyWorld.IsServer || !IsNetworked);
    }


    /// <summary>
    /// The base point must be set first, because every comparer reads distances from it.
    /// ArrayList.Sort is unstable, so actors at equal distances can come back in any order.
    /// </summary>
    public static void SortActors(ArrayList actors, MVector BasePoint, bool bAscendingOrder, bool bFavorNetworkActors)
    {
        //Base point for sorting
        MActor.SetBasePoint(BasePoint);

        //Sort actors using IComparer
        if (bFavorNetworkActors)
        {
            if (bAscendingOrder)
                actors.Sort(m_NetworkActorSortAscending_Comparer);
            else
                actors.Sort(m_NetworkActorSortDescending_Comparer);
        }
        else
        {
            if (bAscendingOrder)
                actors.Sort(m_ActorSortAscending_Comparer);
            else
                actors.Sort(m_ActorSortDescending_Comparer);
        }
    }

    /// <summary>
    /// The List&lt;MActor&gt; version decides "networked" with DestroyableNotNetworked, while the
    /// ArrayList version tests MNetworkActor.
    /// </summary>
    public static void SortActors(List<MActor> actors, MVector BasePoint, bool bAscendingOrder, bool bFavorNetworkActors)
    {
        //Base point for sorting
        MActor.SetBasePoint(BasePoint);

        //Sort actors using IComparer
        if (bFavorNetworkActors)
        {
            if (bAscendingOrder)
                actors.Sort(m_NetworkActorSortAscending_ListComparer);
            else
                actors.Sort(m_NetworkActorSortDescending_ListComparer);
        }
        else
        {
            if (bAscendingOrder)
                actors.Sort(m_ActorSortAscending_ListComparer);
            else
                actors.Sort(m_ActorSortDescending_ListComparer);
        }
    }

    /// <summary>
    /// Nearest actors come first. Every element must be an MActor, or the cast throws.
    /// </summary>
    class ActorSortAscending_Comparer : IComparer
    {
        public int Compare(object x, object y)
        {
            MActor Actor1 = (MActor)x;
            MActor Actor2 = (MActor)y;

            //Smaller is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return -1;
            if (distance1 > distance2)
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// Reverses the ascending order, so the farthest actors come first.
    /// </summary>
    class ActorSortDescending_Comparer : IComparer
    {
        public int Compare(object x, object y)
        {
            MActor Actor1 = (MActor)x;
            MActor Actor2 = (MActor)y;

            //Larger is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return 1;
            if (distance1 > distance2)
                return -1;

            return 0;
        }
    }

    /// <summary>
    /// Networked actors sort before non-networked ones. Inside each group, nearer actors come
    /// first.
    /// </summary>
    class NetworkActorSortAscending_Comparer : IComparer
    {
        public int Compare(object x, object y)
        {
            MActor Actor1 = (MActor)x;
            MActor Actor2 = (MActor)y;

            //Network Actors are always larger
            if (Actor1 is MNetworkActor)
            {
                if (!(Actor2 is MNetworkActor))
                {
                    return -1;
                }
            }
            else
            {
                if (Actor2 is MNetworkActor)
                {
                    return 1;
                }
            }

            //Smaller is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return -1;
            if (distance1 > distance2)
                return 1;

            return 0;
        }
    }

    /// <summary>
    /// Non-networked actors come first here, and networked ones after them. Inside each group,
    /// farther actors come first.
    /// </summary>
    class NetworkActorSortDescending_Comparer : IComparer
    {
        public int Compare(object x, object y)
        {
            MActor Actor1 = (MActor)x;
            MActor Actor2 = (MActor)y;

            //Network Actors are always larger
            if (Actor1 is MNetworkActor)
            {
                if (!(Actor2 is MNetworkActor))
                {
                    return 1;
                }
            }
            else
            {
                if (Actor2 is MNetworkActor)
                {
                    return -1;
                }
            }

            //Larger is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return 1;
            if (distance1 > distance2)
                return -1;

            return 0;
        }
    }

    class ActorSortAscending_ListComparer : IComparer<MActor>
    {
        #region IComparer<MActor> Members

        public int Compare(MActor Actor1, MActor Actor2)
        {
            //Smaller is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return -1;
            if (distance1 > distance2)
                return 1;

            return 0;
        }

        #endregion
    }

    class ActorSortDescending_ListComparer : IComparer<MActor>
    {
        #region IComparer<MActor> Members

        public int Compare(MActor Actor1, MActor Actor2)
        {
            //Larger is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return 1;
            if (distance1 > distance2)
                return -1;

            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Any actor that is not a DestroyableNotNetworked counts as networked, whether or not it
    /// derives from MNetworkActor. Networked actors come first, then nearer actors within each
    /// group.
    /// </summary>
    class NetworkActorSortAscending_ListComparer : IComparer<MActor>
    {
        #region IComparer<MActor> Members

        public int Compare(MActor Actor1, MActor Actor2)
        {
            bool IsActor1Networked = true;
            bool IsActor2Networked = true;;

            if (Actor1 is DestroyableNotNetworked)
            {
                IsActor1Networked = false;
            }
            if (Actor2 is DestroyableNotNetworked)
            {
                IsActor2Networked = false;
            }

            if (IsActor1Networked)
            {
                if (!IsActor2Networked)
                {
                    //Network Actors are always larger
                    return -1;
                }
            }
            else
            {
                if (IsActor2Networked)
                {
                    //Non-Network Actors are smallest
                    return 1;
                }
            }

            //Smaller is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return -1;
            if (distance1 > distance2)
                return 1;

            return 0;
        }

        #endregion
    }

    /// <summary>
    /// The mirror of the ascending version: non-networked actors first, then farther actors first
    /// within each group.
    /// </summary>
    class NetworkActorSortDescending_ListComparer : IComparer<MActor>
    {
        #region IComparer<MActor> Members

        public int Compare(MActor Actor1, MActor Actor2)
        {
            bool IsActor1Networked = true;
            bool IsActor2Networked = true;

            if (Actor1 is DestroyableNotNetworked)
            {
                IsActor1Networked = false;
            }
            if (Actor2 is DestroyableNotNetworked)
            {
                IsActor2Networked = false;
            }

            if (IsActor1Networked)
            {
                if (!IsActor2Networked)
                {
                    //Network Actors are always larger
                    return 1;
                }
            }
            else
            {
                if (IsActor2Networked)
                {
                    //Non-Network Actors are smallest
                    return -1;
                }
            }

            //Larger is larger
            float distance1 = Actor1.CalculateDistanceFromBasePoint();
            float distance2 = Actor2.CalculateDistanceFromBasePoint();
            if (distance1 < distance2)
                return 1;
            if (distance1 > distance2)
                return -1;

            return 0;
        }

        #endregion
    }
}

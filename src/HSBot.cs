/*
 * Runs server-side bots through the Kynapse AI layer. KynapseHSBot is the player and remembers the
 * last enemy that hurt it. MyHSEntity copies the player's position, yaw and speed into the AI
 * entity. MyHSBrain picks and tracks a target, then runs either a hide-and-shoot agent or a wander
 * agent. MyHSAction turns the resulting action attributes back into rotation, velocity, crouch,
 * jump, psi push and weapon use. Per-bot AI state (target, last sighting, grenade cooldown) lives
 * on the brain, which the action reaches through the bot's entity.
 */
using ScriptingSystem;
using CellFactor;

using System.ComponentModel;

[Browsable(true)]
public class KynapseHSBot : PlayerBase
{
	/// <summary>
	/// Shared by all bots and pre-decremented from 0, so the first bot built on team 2 is named
	/// "Bot_2_-1" and the next one on any team gets -2.
	/// </summary>
	private static int BotsCount;
	
	/// <summary>
	/// Written by Server_TakeDamage and consumed by MyHSBrain.Think, which retaliates only while
	/// LastDamageTime is less than 5 seconds old.
	/// </summary>
	public PlayerBase		m_Attacker;
	public float			LastDamageTime;
	
	/// <summary>
	/// The one-argument form puts the bot on team 2.
	/// </summary>
	public KynapseHSBot(MWorld world)
	: this(world, 2)
	{
	}
	
	public KynapseHSBot(MWorld world, int Team)
	: base(world, Team)
	{
		Name = "KynapseHSBot";
		PlayerName = "Bot_" + Team + "_" + --BotsCount;
		
		// Create the entity
		if (MyWorld.IsServer)
		{
			// The AI entity is created only on the server, and only if a "KynapseHSBot" definition
			// exists; otherwise m_Entity is not assigned here.
			MKynapseEntityDefinition def = MKynapseAI.GetEntityDefinition("KynapseHSBot");
			if (def != null)
			{
				m_Entity = new MyHSEntity(def, this, MKynapseAI.GetDefaultCharacterMask());
				MKynapseAI.AddEntity(m_Entity);
			}
		}
	}
	
	// Called at each logic tick ( (ticks/second) is given by MHelpers.TICK_RATE)
	public override void Tick()
	{
		// The respawn check runs before the base tick, so the base tick sees the respawned state.
		if (ReadyForRespawn())
			Respawn();
			
		base.Tick();
	}
	
	public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker,
		MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
	{
		// Ignore team attacks if teamgame is enabled
		if (Attacker is PlayerBase && (!GameState.Instance.IsTeamGame() || Attacker.Team != Team))
		{
			// Damage from non-player actors, and friendly fire in a team game, leave the recorded
			// attacker unchanged, but all damage still reaches the base handler below.
			LastDamageTime = MHelpers.Seconds;
			m_Attacker = (PlayerBase)Attacker;
		}
		
		base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);
	}
};

public class MyHSEntity : MKynapseEntity
{
	/// <summary>
	/// Set on the first call made while the host is alive; until then dimensions and max speed are
	/// not pushed to the AI.
	/// </summary>
	private	bool	bInit;
	public	MKynapseBrain	brain;
	
	public MyHSEntity(MKynapseEntityDefinition def, MActor actor, uint mask)
		: base(def, actor, mask)
	{
		brain = new MyHSBrain(this);
	}
	
	public override bool GetInput()
	{
		// If host player is dead, just wait
		if (((PlayerBase)m_host).IsDead())
			return base.GetInput();
			
		// Initialize
		if (!bInit)
		{
			// One-time sizing: a 1.6 by 1.6 footprint, 2.2 height, and the host's maximum movement
			// speed. Any attribute the entity lacks is skipped.
			MKynapseEntityLength	Length = (MKynapseEntityLength)this.GetAttribute(MEntityAttribute.Length);
			if (Length != null)
				Length.Length = 1.6f;
			
			MKynapseEntityWidth		Width = (MKynapseEntityWidth)this.GetAttribute(MEntityAttribute.Width);
			if (Width != null)
				Width.Width = 1.6f;

			MKynapseEntityHeight	Height = (MKynapseEntityHeight)this.GetAttribute(MEntityAttribute.Height);
			if (Height != null)
				Height.Height = 2.2f;
				
			MKynapseEntityMaxSpeed	MaxSpeed = (MKynapseEntityMaxSpeed)this.GetAttribute(MEntityAttribute.MaxSpeed);
			if (MaxSpeed != null)
				MaxSpeed.MaxSpeed = ((PlayerBase)m_host).GetMaximumMovementSpeed();
				
			bInit = true;
		}

		// Update attributes
		this.Position = new MVector(m_host.Location);
		float	yaw = (float)m_host.Rotation.GetDir().Yaw();
		this.OriAngles = new MVector(yaw, 0, 0);
		this.OriVector = MVector.MakeDirection(yaw, 0, 0);
		this.Speed = m_host.Velocity.Length();

		return true;
	}
};

public class MyHSAction : MKynapseAction
{
    public MyHSAction(MKynapseBrain brain)
	: base(brain)
	{
	}

    public MyHSAction(MKynapseEntity entity)
	: base(entity)
	{
	}

    /// <summary>
    /// Attributes are applied in a fixed order, and later rotations overwrite earlier ones:
    /// movement yaw, then torso yaw, then shot direction, so aiming wins. Stale attributes fall
    /// back to neutral: no horizontal motion, uncrouched, psi push off, trigger released.
    /// </summary>
    public override void ApplyEntityAction(MActor actor)
	{
		// If host player is dead, our bot can't do anything...
		if (((PlayerBase)actor).IsDead() || GameState.Instance.WonGame)
			return;
		
		// Perform bot actions
		MKynapseActionRotate	actionRotate = (MKynapseActionRotate)this.GetAttribute(MActionAttribute.Rotate);
		if (actionRotate.IsUpToDate)
		{
			MVector	direction = AI.AIHelpers.RotateVectorEx(actor.Rotation.GetDir(), MVector.MakeDirection(actionRotate.Yaw, 0, 0), 360.0f);
			actor.Rotation = MMatrix.LookTowards(direction);
		}
		
		MKynapseActionSpeed		actionSpeed = (MKynapseActionSpeed)this.GetAttribute(MActionAttribute.Speed);
		if (actionSpeed.IsUpToDate)
		{
			// Vertical velocity is saved and written back, so gravity and jumps are not
			// overwritten by the horizontal speed.
			float	y = actor.Velocity.y;
			
			// Example: a fresh yaw and speed 5 give a velocity of 5 along that yaw. Without a
			// fresh yaw, the bot moves 5 along its current facing. Either way the old y is
			// restored.
			if (actionRotate.IsUpToDate)
				actor.Velocity = MVector.MakeDirection(actionRotate.Yaw, 0, 0) * actionSpeed.Speed;
			else
				actor.Velocity = actor.Rotation.GetDir() * actionSpeed.Speed;
				
			actor.Velocity.Set(actor.Velocity.x, y, actor.Velocity.z);
		}
		else
			actor.Velocity.Set(0.0f, actor.Velocity.y, 0.0f);
		
		MKynapseActionTorsoRotate	actionTorsoRotate = (MKynapseActionTorsoRotate)this.GetAttribute(MActionAttribute.TorsoRotate);
		if (actionTorsoRotate.IsUpToDate)
		{
			MVector	direction = AI.AIHelpers.RotateVectorEx(actor.Rotation.GetDir(), MVector.MakeDirection(actionTorsoRotate.Yaw, 0, 0), 360.0f);
			actor.Rotation = MMatrix.LookTowards(direction);
		}
		
		MKynapseActionCrouch		actionCrouch = (MKynapseActionCrouch)this.GetAttribute(MActionAttribute.Crouch);
		if (actionCrouch.IsUpToDate)
		{
			if (actionCrouch.IsActivating)
				((PlayerBase)actor).Crouch();
			else
				((PlayerBase)actor).UnCrouch();
		}
		else
			((PlayerBase)actor).UnCrouch();

		MKynapseActionJump		actionJump = (MKynapseActionJump)this.GetAttribute(MActionAttribute.Jump);
		if (actionJump.IsUpToDate && actionJump.IsJumping)
			((PlayerBase)actor).Jump();

		MKynapseActionActive		actionActive = (MKynapseActionActive)this.GetAttribute(MActionAttribute.Active);
		if (actionActive.IsUpToDate)
		{
			if (actionActive.IsActivating)
				((PlayerBase)actor).UsingPsiPush = true;
			else
				((PlayerBase)actor).UsingPsiPush = false;
		}
		else
			((PlayerBase)actor).UsingPsiPush = false;

		MKynapseActionShoot		actionShoot = (MKynapseActionShoot)this.GetAttribute(MActionAttribute.Shoot);
		if (actionShoot.IsUpToDate)
		{
			// A null shot direction keeps the current facing.
			if (!actionShoot.ShotDirection.Cmp(MHelpers.NullVector))
			{
				MVector	direction = AI.AIHelpers.RotateVectorEx(actor.Rotation.GetDir(),
					actionShoot.ShotDirection, 360.0f);
				actor.Rotation = MMatrix.LookTowards(direction);
			}
			
			// When the trigger is released, both primary and alt fire stop. When the shoot
			// attribute is stale, only primary fire is released.
			if (actionShoot.IsShooting)
			{
				// Select asault rifle if any
				if (!(((PlayerBase)actor).CurrentWeapon is AssaultRifle))
					((PlayerBase)actor).Server_SwitchInventorySlot (1, true);
				
				// An empty weapon is refilled with 180 rounds before firing.
				if (!((PlayerBase)actor).CurrentWeapon.HasAnyAmmo(false))
					((PlayerBase)actor).CurrentWeapon.Server_AddAmmo (180, false);
				
				if (CanUseGrenade(actor as KynapseHSBot))
				{
					// Throws a grenade when it has one and either alt ammo is at 0 or
					// random.Next(3) is above 0 (2 of the 3 values). Otherwise it uses alt fire.
					// Example: 2 grenades and 40% alt ammo give a grenade 2 times in 3 and alt
					// fire 1 time in 3.
					if (((PlayerBase)actor).NumGrenades > 0 && (((AssaultRifle)((PlayerBase)actor).CurrentWeapon).GetAltAmmoPercent() == 0 || MHelpers.random.Next(3) > 0))
                    {
                        ((PlayerBase)actor).ThrowGrenade();
                    }
                    else                    
                    {
                        ((AssaultRifle)((PlayerBase)actor).CurrentWeapon).Server_AltUsing();
                    }
				}
				else
					((PlayerBase)actor).CurrentWeapon.Server_Using();
			}
			else
			{
				((PlayerBase)actor).CurrentWeapon.Server_NotUsing();
				((PlayerBase)actor).CurrentWeapon.Server_NotAltUsing();
			}
		}
		else
			((PlayerBase)actor).CurrentWeapon.Server_NotUsing();
    }

	// Returns true if the bot can use grenade
	// It will randomly try to use the grenade
	private bool CanUseGrenade(KynapseHSBot bot)
	{
		// Check bot capabilities
		if (bot == null)
			return false;
			
		// An actor that is not a KynapseHSBot arrives as null and was rejected above. A bot also
		// needs an assault rifle and either alt ammo or grenades.
		if (!(bot.CurrentWeapon is AssaultRifle))
			return false;

		if (((AssaultRifle)bot.CurrentWeapon).GetAltAmmoPercent() <= 0 && bot.NumGrenades <= 0)
			return false;		
		
		// Do not use grenade ?
		MyHSBrain	brain = (MyHSBrain)((MyHSEntity)bot.m_Entity).brain;
		// 2.5-second cooldown, tracked in the brain's LastGrenadeShootTime.
		if (MHelpers.Seconds - brain.LastGrenadeShootTime < 2.5f)
			return false;
		
		// Check target state
		MKynapseEntity target = brain.m_AttackTeam.GetTarget();
		if (target == null)
			return false;
		
		// Check distance
		float dist = (bot.Location - target.Position).Length();
		
		// The target must be 10 to 35 units away, inclusive. At 8 or 40 units the call returns
		// false and leaves the cooldown untouched.
		if (dist < 10.0f || dist > 35.0f)
			return false;
			
		// The timestamp is written before the coin flip, so a failed flip still starts the
		// cooldown. Attempts come at most every 2.5 seconds and succeed half the time.
		brain.LastGrenadeShootTime = MHelpers.Seconds;

		// Don't use grenade to often
		if (MHelpers.random.Next(2) == 0)
			return false;
		
		return true;
	}
};

public class MyHSBrain : MKynapseBrain
{
	public float					LastGrenadeShootTime;
	
	/// <summary>
	/// Defaults for sight. IsPlayerSeen widens them for vehicles and a zoomed rifle.
	/// </summary>
	float							PlayerSeeDistance = 45;
	float							PlayerSeeAngle = 60;
	private	PlayerBase				m_AttackedPlayer;
	
	/// <summary>
	/// Time the tracked target was last seen. A target unseen for more than 10 seconds is dropped.
	/// </summary>
	private	float					LastAttackTime;
	public	MKynapseAttackTeam		m_AttackTeam;

	private MKynapseHideShootAgent	shootAgent;
	private MKynapseWanderAgent		wanderAgent;
	private MKynapsePathFinder		m_PathFinder;

	/// <summary>
	/// One buffer reused by every ray in IsPlayerSeen, so each ray overwrites the previous result.
	/// </summary>
	private MCollisionInfo			m_CollisionInfo = new MCollisionInfo();
	private	MKynapseConstraintPointToFleePath	m_Constraint = new MKynapseConstraintPointToFleePath();
	
	/// <summary>
	/// Gives each brain's attack team a unique name.
	/// </summary>
	private static int				teamCount=0;
	
    public MyHSBrain(MKynapseEntity entity)
	: base(entity)
	{
		m_action = new MyHSAction(this);
	}

    /// <summary>
    /// Returns false only when the host is dead or the game is won. Otherwise it returns true even
    /// when no agent produced an action, in which case the reset action stands.
    /// </summary>
    public override bool Think()
	{
		// Reset bot ai if dead
		if (((PlayerBase)m_entity.m_host).IsDead() || GameState.Instance.WonGame)
		{
			if (shootAgent != null)
				shootAgent.SetState(MKynapseHideShootAgent.ESTATE.STATE_IDLE);

			return false;
		}

		// Reset each pass so attributes from the previous pass do not carry over.
		m_action.Reset();
		
		// Stays 0 unless a target held from an earlier pass was checked, so forced shots below
		// happen only for such a target.
		int	canSeeHim = 0;
		
		// Look for a player to attack
		if (m_AttackTeam == null)
		{
			// All bot try to attack the same target
			m_AttackTeam = new MKynapseAttackTeam("HideTeam", 1, "HideAndShoot team" + ++teamCount);
			
			// Set up once, on the first live pass. Accuracy comes from difficulty: 0 gives 10, 1
			// gives 5, anything else gives 2.
			shootAgent = (MKynapseHideShootAgent)GetAgent(MAgent.HideShootAgent);
			wanderAgent = (MKynapseWanderAgent)GetAgent(MAgent.WanderAgent);

			m_PathFinder = (MKynapsePathFinder)GetService(MBrainService.PathFinder);

			// Set our difficulty config
			if (GamePrefs.Instance.BotDifficulty == 0)
				shootAgent.SetAccurancy(10);
			else if (GamePrefs.Instance.BotDifficulty == 1)
				shootAgent.SetAccurancy(5);
			else
				shootAgent.SetAccurancy(2);
		}
			
		if (m_AttackedPlayer != null)
		{
			// A dead target is cleared at once. An unseen one is kept until 10 seconds after its
			// last sighting: last seen at 100 s, it is dropped on the first pass after 110 s.
			if (m_AttackedPlayer.IsDead())
			{
				// Target dead
				LastAttackTime = 0;
				m_AttackedPlayer = null;
				// Unset target since we have alerted all bot
				m_AttackTeam.SetTarget(null);
			}
			else if ((canSeeHim = IsPlayerSeen(m_AttackedPlayer)) == 0)
			{
				// Lost him, continue to see for 10 seconds
				if (MHelpers.Seconds - LastAttackTime > 10)
				{
					// Forget it
					LastAttackTime = 0;
					m_AttackedPlayer = null;

					// Unset target since we have alerted all bot
					m_AttackTeam.SetTarget(null);
				}
			}
			else
			{
				// See him !
				LastAttackTime = MHelpers.Seconds;
			}
		}
		else
		{
			// With no target, the clock is held at now, so a target acquired on this pass gets its
			// full 10 seconds.
			LastAttackTime = MHelpers.Seconds;
			
			// Scan some targets
			m_AttackedPlayer = See();
			
			// If nothing is seen, a bot hurt in the last 5 seconds targets its recorded attacker
			// if still alive. The attacker record is cleared whether or not it is used, and also
			// once the 5 seconds have passed.
			if (m_AttackedPlayer != null)
			{
				// Alert the entire team
				m_AttackTeam.SetTarget(m_AttackedPlayer.m_Entity);
			}
			else if (MHelpers.Seconds - ((KynapseHSBot)m_entity.m_host).LastDamageTime < 5)
			{
				// Look for attacker maybe ?
				if (((KynapseHSBot)m_entity.m_host).m_Attacker != null)
				{
					if (!((KynapseHSBot)m_entity.m_host).m_Attacker.IsDead())
					{
						m_AttackedPlayer = ((KynapseHSBot)m_entity.m_host).m_Attacker;
						// Alert the entire team
						m_AttackTeam.SetTarget(m_AttackedPlayer.m_Entity);
					}
					
					((KynapseHSBot)m_entity.m_host).m_Attacker = null;
				}
			}
			else
			{
				((KynapseHSBot)m_entity.m_host).m_Attacker = null;
			}
		}

		// Attacking needs a team target, a tracked player, and input accepted by the shoot agent.
		bool	bAttackEnabled = true;
		
		// We have the team ?
		if (m_AttackTeam.GetTarget() == null)
			bAttackEnabled = false;
			
		// Make sure that the team is set
		if (bAttackEnabled && shootAgent.GetTeam() == null)
			shootAgent.SetTeam(m_AttackTeam);

		// Do we have a player to attack ?
		if (m_AttackedPlayer == null || !shootAgent.GetInput())
			bAttackEnabled = false;
			
		if (bAttackEnabled)
		{
			// Make it the constraint avoiding any objects got from m_AttackedPlayer
			m_Constraint.SetGraph(m_PathFinder.GetGraph());
			// While attacking, path finding is constrained around the team target. The wander
			// branch restores the default constraint.
			m_Constraint.AddEntity(m_AttackTeam.GetTarget());
			m_PathFinder.SetConstraint(m_Constraint);

			// Stop shooting if no ammo
			if (!((PlayerBase)m_entity.m_host).CurrentWeapon.HasAnyAmmo(false))
				shootAgent.SetState(MKynapseHideShootAgent.ESTATE.STATE_STOP);
			
			// Shoot him !
			if (shootAgent.Think())
			{
				// Store attack behaviour and face attacked player
				this.m_action.Copy(shootAgent.m_Action);

				// Force shots if player is really close and visible
				if (canSeeHim != 0)
				{
					// If the agent is not firing at a visible target, a shot is forced from the
					// host's eye: toward the body location when seen as 1, toward the eyes when
					// seen as 2.
					MKynapseActionShoot	actionShoot = (MKynapseActionShoot)this.m_action.GetAttribute(MActionAttribute.Shoot);
					if (!actionShoot.IsUpToDate || !actionShoot.IsShooting)
					{
						actionShoot.IsShooting = true;
						
						if (canSeeHim == 1)
							actionShoot.ShotDirection = (m_AttackedPlayer.Location - ((PlayerBase)m_entity.m_host).GetEyePos()).Normalized();
						else
							actionShoot.ShotDirection = (m_AttackedPlayer.GetEyePos() - ((PlayerBase)m_entity.m_host).GetEyePos()).Normalized();
						
						actionShoot.Update();
					}
				}
				
				// If shootAgent.Think fails, control falls through to the final return true with
				// the reset action.
				return true;
			}
		}
		else
		{
			// Do not shoot anymore and relax around
			shootAgent.SetState(MKynapseHideShootAgent.ESTATE.STATE_STOP);

			// Unset constraint
			m_PathFinder.SetConstraint(m_PathFinder.GetDefaultConstraint());

			// Wandering uses the host's maximum movement speed.
			wanderAgent.SetSpeed(((PlayerBase)m_entity.m_host).GetMaximumMovementSpeed());

			// Let a pathfinder handle the move anyway
			if (wanderAgent.GetInput() && wanderAgent.Think())
			{
				this.m_action.Copy(wanderAgent.m_Action);
				return true;
			}
		}
		
		return true;
    }
	
	// Returns a player in radar... without testing visibility
	public PlayerBase GetEnemy()
	{
		// Returns the first other player in actor-list order that is not a teammate (any player
		// outside a team game), with no sight check.
		foreach (MActor actor in m_entity.m_host.MyWorld.MActors)
		{
			if (actor is PlayerBase && actor != m_entity.m_host)
			{
				if (actor.Team != m_entity.m_host.Team || !GameState.Instance.IsTeamGame())
					return (PlayerBase)actor;
			}
		}
		
		return null;
	}
	
	public PlayerBase See()
	{
		// Same filter as GetEnemy plus IsPlayerSeen. The result is the first match in list order,
		// not the nearest.
		foreach (MActor actor in m_entity.m_host.MyWorld.MActors)
		{
			if (actor is PlayerBase && actor != m_entity.m_host)
			{
				if (actor.Team != m_entity.m_host.Team || !GameState.Instance.IsTeamGame())
				{
					if (IsPlayerSeen((PlayerBase)actor) != 0)
						return (PlayerBase)actor;
				}
			}
		}
		
		return null;
	}
	
	// Returns non-zero if we can see the other player (1: body, 2: face)
	public int IsPlayerSeen(PlayerBase player)
	{
		// Dead players and the host itself are never seen.
		if (player.IsDead() || player == m_entity.m_host)
			return 0;
			
		// Init some seeing sensors
		float	viewDist = PlayerSeeDistance;
		float	viewAngle = PlayerSeeAngle;
		
		// Vehicle checks come first, so a player zoomed in a truck gets 70. Helicopter gives 100
		// and 100, zoomed rifle 90, otherwise 45 and 60.
		if (player.InVehicle is CFHelicopter)
		{
			viewDist = 100.0f;
			viewAngle = 100.0f;
		}
		else if (player.InVehicle is CFTruck)
			viewDist = 70;
		else if (player.CurrentWeapon is AssaultRifle &&
			((AssaultRifle)player.CurrentWeapon).zoomTimer != 0)
			viewDist = 90.0f;
		
		// Teammates in a team game give 0. The tests run in turn: distance, then the angle from
		// the host's facing to the target, then a body ray from location to location. A blocked
		// ray still counts if it hit the player or their vehicle. Failing that, an eye-to-eye ray
		// returns 2 under the same rules.
		if (m_entity.m_host.Team != player.Team || !GameState.Instance.IsTeamGame())
		{
			// If the player is closer than view distance
			if ((player.Location - m_entity.m_host.Location).Length() <= viewDist)
			{
				// In front of our fov ?
				if (AI.AIHelpers.GetAbsAngleBetweenTwoVectors(m_entity.m_host.Rotation.GetDir(),
					player.Location - ((PlayerBase)m_entity.m_host).GetEyePos()) <= viewAngle)
				{
					// View not blocked by objects ?
					if (!CollisionCheckRay(m_entity.m_host, m_entity.m_host.Location, player.Location, MCheckType.Static, m_CollisionInfo))
						return 1;

					// We can directly touch it, so we can see it
					if (m_CollisionInfo.touched == player)
						return 1;
					
					// Hitting the vehicle counts as seeing its rider.
					if (player.InVehicle != null)
						if (m_CollisionInfo.touched == player.InVehicle)
							return 1;
					
					// Look for his face
					if (!CollisionCheckRay(m_entity.m_host,
						((PlayerBase)m_entity.m_host).GetEyePos(), player.GetEyePos(), MCheckType.Static, m_CollisionInfo))
						return 2;

					if (m_CollisionInfo.touched == player)
						return 2;
					
					if (player.InVehicle != null)
						if (m_CollisionInfo.touched == player.InVehicle)
							return 2;
				}
			}
		}
		
		return 0;
	}

	/// <summary>
	/// Returns true when the ray is blocked.
	/// </summary>
	public static bool CollisionCheckRay(MActor sourceToIngore, MVector start, MVector end, MCheckType checkType, MCollisionInfo mResult)
	{
		PlayerBase	player = null;
		bool		bHasWeapon = false;
		bool		OldHiddenFlag = false;
		bool		bOldWeaponHidden = false;

		if (sourceToIngore is PlayerBase)
		{
			player = (PlayerBase)sourceToIngore;
			
			// The source player and its weapon are hidden so the ray cannot hit them. The old
			// flags are restored on both return paths, and any new return must restore them too.
			OldHiddenFlag = player.IsHidden;
			
			// Disable her from hit check
			player.IsHidden = true;

			if (player.HasCurrentWeapon())
			{
				bHasWeapon = true;
				
				bOldWeaponHidden = player.CurrentWeapon.IsHidden;
				player.CurrentWeapon.IsHidden = true;
			}
		}
		
		// Vehicle driver ?
		MActor vehicleToIgnore = sourceToIngore;
		// For a player, the actor ignored by the world ray is whatever GetOwnerToIgnore returns,
		// not the player.
		if (player != null)
			vehicleToIgnore = player.GetOwnerToIgnore();

		if (GameCore.Game.LoadedWorld.CollisionCheckRay(vehicleToIgnore, start, end, checkType, mResult))
		{
			if (player != null)
			{
				player.IsHidden = OldHiddenFlag;
				
				if (bHasWeapon)
					player.CurrentWeapon.IsHidden = bOldWeaponHidden;
			}

			// If the object is pickupitem just continue check
			if (mResult.touched != null)
			{
				// A hit on a pickup or inventory item is treated as clear, so loose items never
				// block sight, though mResult.touched still holds the item.
				if (mResult.touched is PickupItem || mResult.touched is InventoryItem)
					return false;
			}
			
			return true;
		}
		
		if (player != null)
		{
			player.IsHidden = OldHiddenFlag;
			
			if (bHasWeapon)
				player.CurrentWeapon.IsHidden = bOldWeaponHidden;
		}
		
		// Nothing was hit, so the path is clear.
		return false;
	}
}

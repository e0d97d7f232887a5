/*
 * An ammo crate driven by a server-side rigid body that refills ammo, grenades and mines for a
 * player who comes within 1 unit. On its first Tick the server creates the body and then copies
 * the body's pose onto the actor. It removes the crate when it falls below the world minimum, or
 * when more than 60 seconds have passed since construction and no player is within 10 units. A
 * crate pushed more than 20 units from its spawn point is snapped back and removed after 30
 * seconds. Pose changes above small thresholds are sent unreliably. Clients take the spawn pose,
 * blend rotation updates over a short time and replay the impact, pickup and dispose messages.
 */
using System.ComponentModel;

using ScriptingSystem;

[Browsable(true)]
public class PickupAmmoEx : Destroyable
{
	// Messages
	protected const byte MSGID_PICKUP_ROTATION_MATRIX           = 40; // Used when spawning + updates, server->client only
	protected const byte MSGID_PICKUP_TOUCHED                   = 41; // High-volume collisions
	protected const byte MSGID_PICKUP_TOUCHED_MOMENTUM          = 42; // Used for "important" collisions
	protected const byte MSGID_PICKUP_SOUND                     = 43; // Plays sound on impact with the player
	protected const byte MSGID_PICKUP_DISPOSE                   = 44; // Destroys itself

	public static string ClassName = "PickupAmmoEx";

	private static bool HasCached = false;
	/// <summary>
	/// The model is shared by the class; each crate gets its own instance in the constructor.
	/// </summary>
	private static MModel StaticModel       = MPrecacher.PrecacheModel( ClassName, "AmmoBox.reb", false );
	private static MSound PickupSound       = MPrecacher.PrecacheSound( ClassName, "Pickup.wav", false );

	protected ShapeGroups m_ShapeGroup;
	public NxRigidBody rigidBody = null;

	private bool bMoved = false;
	private float LastMoveTime = 0;

	/// <summary>
	/// Set at construction and never reset, so the 60 second check in Tick counts from spawn.
	/// </summary>
	private float m_Timer;

	protected MaterialHelper.ImpactSound m_ImpactSoundType = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_METALBOX;

	protected MVector m_OriginalLocation = new MVector();
	/// <summary>
	/// Spawn pose that Tick measures the 20 unit displacement against.
	/// </summary>
	protected MMatrix m_OriginalRotation = new MMatrix();
	/// <summary>
	/// Position the crate is snapped back to once it has been moved.
	/// </summary>
	private MVector m_SavedLocation = new MVector();

	/// <summary>
	/// Counts consecutive ticks the body has slept; above 2, the pose copy and the tick updates
	/// stop.
	/// </summary>
	private int SleepingFrames;
	protected float Server_LastImpactSoundTime;
	protected bool Server_LastCollisionWasLinear;
	
	/// <summary>
	/// Client-side rotation blend, set by ReadRotationMatrix and advanced in Tick.
	/// </summary>
	private bool m_InterpRotation;
	private float m_InterpRotationTotalTime;
	private float m_InterpRotationCurrentTime;
	private MMatrix m_InterpRotationTotalStep;

	/// <summary>
	/// Subtracting this places the impact effect 0.5 units above Location.
	/// </summary>
	protected static MVector impactLocOffset = new MVector( 0, -0.5f, 0 );
	protected static MVector impulseOffset = new MVector( 0, 0.5f, 0 );

	public static void Precache()
	{
		HasCached = MPrecacher.Precache(ClassName, HasCached);
	}

	public PickupAmmoEx( MWorld world )
		: base( world )
	{
		Precache();

		MyModel = new MModel();
		StaticModel.CreateNewInstance( MyModel );

		// These update shortcuts apply to client models only.
		if (!MyWorld.IsServer)
		{
			MyModel.UpdateMatricesOnlyInView = true;
			MyModel.UpdateBBoxMeshOnly = true;
			MyModel.OnlyRootFrameCulling = true;
		}

		PhysicsFlags = PHYSICS_FLAGS.PF_NEVER_MOVE | PHYSICS_FLAGS.PF_GRAVITY;
		CollisionFlags = COLLISION_FLAGS.CF_TOUCH_EVENTS;
		ShadowType = Shadows.SHADOWS_MODELS_AND_TERRAIN;
		AllowLightIncludeExclude = false;
		SetNetworkTickRate( 1.5f );
		Server_UseAdaptiveDegradation = false;
		SpawnByName = false;
		Team = 0;
		MaxHealth = 0;
		UpdateIndoorOutdoorState = true;
		IndoorOutdoorStateUpdateRate = 0.5f;
		m_Timer = MHelpers.Seconds; 
	}
	
	public override void SimulationReset()
	{
		// Copy writes into its argument, so the current pose becomes the original pose and the
		// location is taken from m_SavedLocation.
		m_OriginalLocation.Copy( Location );
		m_OriginalRotation.Copy( Rotation );
		Location.Copy( m_SavedLocation );
		if ( rigidBody != null )
		{
			rigidBody.rigidBody.LinearVelocity = MHelpers.NullVector;
			rigidBody.rigidBody.AngularVelocity = MHelpers.NullVector;
		}
	}

	public void DoDispose()
	{
		if ( MyWorld.IsServer )
		{
			// Clients get the dispose message too; they run DoDispose, which on a client only sets
			// LifeTime.
			WriteMessageType( MSGID_PICKUP_DISPOSE );
		}
		LifeTime = 0;
	}

	public override void Tick()
	{
		if( MyWorld.IsServer )
		{
			// Example: 61 seconds after spawn with the nearest player 12 units away, the crate is
			// disposed; a player 8 units away keeps it for that tick, and the check repeats each
			// tick.
			if ( MHelpers.Seconds - m_Timer > 60 )
			{
				bool Kill = true;
				foreach ( PlayerBase player in PlayerBase.Players )
				{
					if ( player.DistanceFromLocation( Location ) < 10 )
					{
						Kill = false;
						break;
					}
				}
				if ( Kill && LifeTime != 0 )
				{
					DoDispose();
				}
			}

			// Init Rigidbody
			if ( rigidBody == null )
			{
				// Copy writes into its argument, so the spawn pose is recorded as the original and
				// saved pose.
				Location.Copy( m_OriginalLocation );
				Rotation.Copy( m_OriginalRotation );
				Location.Copy( m_SavedLocation );
				ActivatePhysics();
				// If no valid body exists, the crate is removed this tick, and base.Tick still
				// runs before the return.
				if ( rigidBody == null || rigidBody.rigidBody == null || !rigidBody.rigidBody.IsValid() )
				{
					LifeTime = 0;
					base.Tick();
					return;
				}
			}

			// While simulation is stopped the crate's pose, moved by hand, is recorded and the
			// body is kept in step with it.
			if ( MNxPhysics.SimulationStopped )
			{
				Location.Copy( m_OriginalLocation );
				Rotation.Copy( m_OriginalRotation );
				Location.Copy( m_SavedLocation );
				bMoved = false;
				if ( rigidBody != null )
				{
					rigidBody.Location = Location;
					rigidBody.Rotation = Rotation;
				}
			}
			else if ( rigidBody != null )
			{
				// While the crate is selected, the body follows the actor and is kept still.
				if ( !IsSelected )
				{
					if ( rigidBody.rigidBody.Sleeping )
					{
						SleepingFrames++;
					}
					else
					{
						SleepingFrames = 0;
					}
					// While the body has slept for fewer than two ticks, its pose is still copied
					// to the actor; after that the actor stops being overwritten.
					if ( SleepingFrames < 2 ) // Let it go to sleep gracefully
					{
						rigidBody.rigidBody.CopyTransformationToActor( this );
					}
				}
				else
				{
					rigidBody.Location = Location;
					rigidBody.Rotation = Rotation;
					rigidBody.Velocity = MHelpers.NullVector;
					rigidBody.rigidBody.AngularMomentum = MHelpers.NullVector;
				}
			}

			// A crate that falls below GameCore.MinimumY is removed.
			if ( Location.y < GameCore.MinimumY )
			{
				LifeTime = 0;
			}
			else if ( bMoved )
			{
				// Once moved, each displacement of more than 0.1 from the saved spot snaps the
				// crate back and restarts the 30 seconds; 30 seconds without one removes the
				// crate.
				if ( MHelpers.Seconds - LastMoveTime > 30 )
				{
					LifeTime = 0;
				}
				else if ( ( Location - m_SavedLocation ).Length() > 0.1f )
				{
					Location.Copy( m_SavedLocation );
					LastMoveTime = MHelpers.Seconds;
				}
			}
			else
			{
				// The first time the crate ends up more than 20 units from its spawn point, it is
				// marked moved and snapped back.
				if ( ( Location - m_OriginalLocation ).Length() > 20 )
				{
					bMoved = true;
					Location.Copy( m_SavedLocation );
					LastMoveTime = MHelpers.Seconds;
				}
			}	
		}
		else
		{
			// Clients hold the crate still; its pose comes only from server messages.
			Velocity.Set( 0, 0, 0 );

			if ( m_InterpRotation )
			{
				float deltaTime = MHelpers.DeltaTime;
				m_InterpRotationCurrentTime += deltaTime;
				if ( m_InterpRotationCurrentTime >= m_InterpRotationTotalTime )
				{
					m_InterpRotation = false;
					// Example: total 0.2, current 0.19, delta 0.03 gives current 0.22, so delta is
					// trimmed to 0.01 and the fractions add up to exactly 1.
					deltaTime -= (m_InterpRotationCurrentTime - m_InterpRotationTotalTime);
				}
				Rotation += m_InterpRotationTotalStep * (deltaTime / m_InterpRotationTotalTime);
				// Adding matrix differences breaks orthonormality, so it is restored after each
				// step.
				Rotation.Orthonormalize();
			}
		}

		base.Tick();

		if( MyWorld.IsServer )
		{
			// The proximity pickup runs after base.Tick, on the server only.
			CheckCollision();
		}
	}

	protected void CheckCollision()
	{
		foreach ( PlayerBase player in PlayerBase.Players )
		{
			// Only the first living, on-foot player within 1 unit is touched each tick.
			if( !player.IsDead() &&  !player.IsInVehicle() && AI.AIHelpers.GetDistance3D( player.Location, Location ) < 1 )
			{
				Touched(player,null);
				break;
			}
		}
	}

	public override void Touched( MActor other, MCollisionInfo info )
	{
		if ( MyWorld.IsServer )
		{
			// A LifeTime of 0 marks a crate already taken, so a second touch in the same tick is
			// ignored.
			if ( LifeTime != 0 && other != null )
			{
				if ( other is Pawn )
				{
					if ( Server_PickedUp((Pawn)other) )
					{
						LifeTime = 0;
					}
				}
			}
		}
	}

	public bool CanPickUp( Pawn pawn )
	{
		if ( pawn is PlayerBase )
			return true;

		return false;
	}

	protected bool Server_PickedUp( Pawn pawn )
	{
		if(pawn.IsDead())
			return false;

		bool pickedUp = false; 
		// Every weapon without full ammo gets 240 ammo and 10 alt ammo; a player with infinite psi
		// gets it even when full.
		foreach(InventoryItem wpn in pawn.InventoryItems)
		{
			if(wpn is Weapon)
			{
				if (!((Weapon)wpn).HasFullAmmo() || (pawn is PlayerBase && pawn.HasInfinitePsi()) ) // Only actually pick up if you dont already have full ammo
				{
					pickedUp = true;
					((Weapon)wpn).Server_AddAmmo(240, false);
					((Weapon)wpn).Server_AddAltAmmo(10);
				}
			}
		}

		// Refill ammo
		if ( pawn is PlayerBase )
		{
			((PlayerBase)pawn).NumGrenades = PlayerBase.GetMaxGrenades();
			((PlayerBase)pawn).NumProxMines = PlayerBase.GetMaxProxMines();
			// A PlayerBase always counts as a pickup, even with full weapons, because grenades and
			// mines are refilled; so only a dead player is refused.
			pickedUp = true;
		}

		// A pawn that is not a PlayerBase and has only full weapons leaves the crate in place.
		if ( !pickedUp )
		{
			return false;
		}

		if( pawn is Player && ((Player)pawn).MyNetworkClient != null )
			MServer.SendGameMessage( ((Player)pawn).MyNetworkClient, "Picked up R5-Styx Ammo Pack." );

		// The server plays the sound at 0.7; clients play it at 1.0 when MSGID_PICKUP_SOUND
		// arrives.
		PickupSound.Play( Location, MHelpers.NullVector, 260.0f, MSoundFlags.SF_DEFAULT, 0.7f );
		WriteMessageType( MSGID_PICKUP_SOUND );

		return true;
	}

	protected virtual void PlayImpactSound()
	{
		if ( MyWorld.IsServer )
		{
			// No impact sound without a body or within 15 seconds of a world load; clients skip
			// these checks.
			if ( rigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 15 )
				return;

			// At most one impact sound every 0.075 seconds.
			if ( MHelpers.Seconds - Server_LastImpactSoundTime < 0.075f )
				return;

			Server_LastImpactSoundTime = MHelpers.Seconds;

			WriteMessageType( MSGID_PICKUP_TOUCHED );
		}

		MaterialHelper.Instance.DoImpactFX(MyWorld, m_ImpactSoundType, null, Location - impactLocOffset, MHelpers.VectorUp, 9,
			0.27f + (float)MHelpers.random.NextDouble() * 0.5f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
	}

	protected virtual void PlayImpactSound( float momentum )
	{
		if ( MyWorld.IsServer )
		{
			if ( rigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20 )
				return;

			if ( MHelpers.Seconds - Server_LastImpactSoundTime < 0.075f )
				return;

			Server_LastImpactSoundTime = MHelpers.Seconds;

			// Example: momentum 112.5 scales to 11.5, above 10, so the momentum is sent; 90 scales
			// to 9.2 and sends the plain message, and the client then uses the fixed strength 9.
			if ( momentum / 225.0f * 23 > 10.0f )
			{
				WriteMessageType( MSGID_PICKUP_TOUCHED_MOMENTUM );
				WriteFloat( momentum );
			}
			else
			{
				WriteMessageType( MSGID_PICKUP_TOUCHED );
			}
		}

		MaterialHelper.Instance.DoImpactFX(MyWorld, m_ImpactSoundType, null, Location - impactLocOffset, MHelpers.VectorUp, momentum / 225.0f * 23,
			0.27f + (float)MHelpers.random.NextDouble() * 0.5f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
	}

	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer )
	{
		switch( message )
		{
			case MSGID_ACTOR_LOCATION:				// 1  (MActor)
				// Location updates blend over 0.2 seconds times the interpolation factor.
				Client_ReadLocation( packetBuffer, true, 0.2f );
				break;
			case MSGID_PICKUP_ROTATION_MATRIX:		// 40 (Custom)
				ReadRotationMatrix( packetBuffer, true, 0.2f );
				break;
			
			case MSGID_PICKUP_TOUCHED:				// 41 (Custom)
				PlayImpactSound();
				break;
			case MSGID_PICKUP_TOUCHED_MOMENTUM:		// 42 (Custom)
				PlayImpactSound( ReadFloat( packetBuffer ) );
				break;
			case MSGID_PICKUP_SOUND:				// 43 (Custom)
				PickupSound.Play( Location, MHelpers.NullVector, 260.0f, MSoundFlags.SF_DEFAULT, 1.0f );
				break;
			case MSGID_PICKUP_DISPOSE:				// 44 (Custom)
				DoDispose();
				break;
			default:
				base.Client_HandleTickMessage(message,packetBuffer);
				break;
		}
	}

	public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer )
	{
		switch( message )
		{
			case MSGID_PICKUP_ROTATION_MATRIX:		// 40 (Custom)
				ReadRotationMatrix( packetBuffer, false, 0 );
				break;
			default:
				base.Client_HandleSpawnMessage(message,packetBuffer);
				break;
		}
	}
	

	/// <summary>
	/// Only two axes arrive over the network; the third is rebuilt as the negated normalised cross
	/// product. Blending stores the whole difference, and Tick adds a share of it each frame.
	/// </summary>
	private void ReadRotationMatrix( MReadPacketBuffer packetBuffer, bool interpolate, float interpolationTime )
	{
		// A scaled time of 0 or less applies the rotation at once.
		interpolationTime *= GetInterpolationFactor();

		MMatrix rot = new MMatrix();
		rot.m0 = ReadVector( packetBuffer );
		rot.m1 = ReadVector( packetBuffer );
		rot.m2 = -rot.m0.crossNormalized( rot.m1 );
		if ( !interpolate || interpolationTime <= 0 )
		{
			m_InterpRotation = false;
			Rotation = rot;			
		}
		else
		{
			m_InterpRotation = true;
			m_InterpRotationCurrentTime = 0;
			m_InterpRotationTotalTime = interpolationTime;
			m_InterpRotationTotalStep = rot - Rotation;
		}
	}

	public override void Server_MakeTickMessages( MNetworkActorPackets packet )
	{
		// UDP
		if ( SleepingFrames > 2 )
			return;

		bool bRotHasChanged = false;
		MVector dir = Rotation.GetDir();
		// Example: a direction change of 0.004 is not sent. The last sent value stays the same, so
		// small changes add up until they pass 0.005.
		if ( dir != packet.m_LastSentRotation && ( dir - packet.m_LastSentRotation ).Length() > 0.005f )
		{
			packet.m_LastSentRotation = dir;
			bRotHasChanged = true;
		}

		bool bLocHasChanged = false;
		// Location is resent only after moving more than 0.075 from the last sent position.
		if ( Location != packet.m_LastSentLocation && ( Location - packet.m_LastSentLocation).Length() > 0.075f )
		{
			packet.m_LastSentLocation = Location;
			bLocHasChanged = true;
		}

		if ( bRotHasChanged )
		{
			// Writes only the m0 and m1 axes; the client rebuilds m2.
			WriteRotationMatrix( packet.GetMessagePacket( PACKET_UNRELIABLE ) );
		}
		if ( bLocHasChanged )
		{
			WriteLocation( packet.GetMessagePacket( PACKET_UNRELIABLE ) );
		}
	}

	protected void WriteRotationMatrix( MMessagePacket packet )
	{
		WriteMessageType( packet, MSGID_PICKUP_ROTATION_MATRIX );
		WriteVector( packet, Rotation.m0 );
		WriteVector( packet, Rotation.m1 );
	}

	public override void Server_MakeSpawnMessages()
	{
		// Uses the same message IDs as tick updates; the spawn handler applies the rotation
		// without blending.
		WriteMessageType( MSGID_ACTOR_LOCATION,			PACKET_SPAWN );
		WriteVector( Location,							PACKET_SPAWN );

		WriteMessageType( MSGID_PICKUP_ROTATION_MATRIX, PACKET_SPAWN );
		WriteVector( Rotation.m0,						PACKET_SPAWN );
		WriteVector( Rotation.m1,						PACKET_SPAWN );

	}

	public override MNetworkActorPackets Server_MakeOnJoinSynchMessages( MNetworkClient client )
	{
		// Players who join late get location and rotation in their spawn packet.
		MNetworkActorPackets packets = client.GetOrCreateNetworkActorPackets(this);

		WriteMessageType( packets.GetMessagePacket( PACKET_SPAWN ), MSGID_ACTOR_LOCATION );
		WriteVector( packets.GetMessagePacket( PACKET_SPAWN ), Location );

		WriteRotationMatrix( packets.GetMessagePacket( PACKET_SPAWN ) );

		return packets;
	}

	public override void Server_TakeDamage( DamageType damageType, int DamageAmount, MActor Attacker, 
		MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
	{
		if ( !MyWorld.IsServer ) return;

		// The damage amount is not read; only momentum pushes the body, doubled for explosions.
		// Vehicle hits and null vectors are ignored.
		if ( damageType == DamageType.EXPLOSIVE )
			momentumImpact *= 2;

		if ( damageType != DamageType.HIT_BY_VEHICLE && momentumImpact != null && impactPoint != null )
		{
			if ( rigidBody != null )
				rigidBody.AddImpulseContactPoint( momentumImpact, impactPoint );
		}
	}

	protected override void DisposeResources()
	{
		if ( rigidBody != null )
		{
			rigidBody.Dispose();
			rigidBody = null;
		}
		base.DisposeResources();
	}

	public override void DrawMouseOverInfo(MActor activator)
	{
		if(activator == GameCore.Game.LocalAvatar)
		{
			GameCore.DrawMouseOverText(MHelpers.FullBrightColor, "Ammo Pack");
		}
	}

	public override void AddImpulse(MVector impulse)
	{
		if(rigidBody != null)
		{
			// Example: at mass 4 the impulse is divided by 2; below mass 2 it is applied in full.
			if(mass < 2 )
				rigidBody.AddImpulseContactPoint(impulse, Location + impulseOffset);
			else
				rigidBody.AddImpulseContactPoint(impulse/(mass*0.5f), Location + impulseOffset);
		}
	}

	/// <summary>
	/// Always rebuilds the body, 0.9 times the model's world bounding box maximum in size. Server
	/// bodies collide in m_ShapeGroup, while clients get an effects-only box. Any exception removes
	/// the crate.
	/// </summary>
	public virtual void ActivatePhysics()
	{
		if ( rigidBody != null )
		{
			rigidBody.Dispose();
			rigidBody = null;
		}
		
		try
		{
			// The identity transform makes the bounding box read without rotation.
			MyModel.SetTransform( MHelpers.IdentityMatrix ); // Becomes identity so model won't be skewed 

			float fBBmod = 0.9f;
			rigidBody = new NxBox();

			if( MyWorld.IsServer )
				((NxBox)rigidBody).Create( this, MyModel.GetWorldBBoxMax() * fBBmod, mass, 0, (ushort)m_ShapeGroup );
			else
				((NxBox)rigidBody).CreateFx( this, MyModel.GetWorldBBoxMax() * fBBmod, mass, 0 );

			if( !MyWorld.IsServer )
				rigidBody.rigidBody.RaiseBodyFlag( MNxBodyFlag.NX_BF_SLEEP_INTERRUPT );

			rigidBody.rigidBody.SleepLinearVelocity = GameCore.NetRigidBodySleepLinearVelocity;
			rigidBody.rigidBody.SleepAngularVelocity = GameCore.NetRigidBodySleepAngularVelocity;
		}
		catch
		{
			LifeTime = 0;
		}
	}

	public override MNxActor GetNxActor()
	{
		// Null when no body has been created.
		return (rigidBody == null) ? null : rigidBody.rigidBody;
	}
}

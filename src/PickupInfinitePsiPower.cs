/*
 * Runs a pickup that grants infinite psi power, for both server and clients. On the server, Tick
 * lazily creates a physics box body, copies its simulated pose onto the actor, expires the pickup
 * when it falls out of the world or has moved far and then stays idle, and checks for nearby
 * players each frame. Picking up goes through Touched, Server_PickedUp and CanPickUp. Pose changes
 * and impact or pickup sounds are sent as numbered messages. Clients read these in the
 * Client_Handle methods and smooth rotation changes in their own Tick.
 */
using System.Windows.Forms;
using ScriptingSystem;
using AI;

[System.ComponentModel.Browsable(true)]
public class PickupInfinitePsiPower : Destroyable
{
	public static string ClassName = "InfinitePsiPower";

	/// <summary>
	/// Set once Precache succeeds, so later constructions skip the precacher.
	/// </summary>
	private static bool HasCached = false;

	public static void Precache()
	{
		if (!HasCached)
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}
	}

	/// <summary>
	/// Shared template model; each instance gets its own copy through CreateNewInstance in the
	/// constructor.
	/// </summary>
	private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "PsiBoosterContainer.reb", false);

	private static MSound PickupSound = MPrecacher.PrecacheSound(ClassName, "Pickup.wav", false);

	/// <summary>
	/// Message ids 40 to 43 are written by the server methods below and dispatched in
	/// Client_HandleTickMessage and Client_HandleSpawnMessage.
	/// </summary>
	protected const byte MSGID_PICKUP_ROTATION_MATRIX = 40;

	protected const byte MSGID_PICKUP_TOUCHED = 41;

	protected const byte MSGID_PICKUP_TOUCHED_MOMENTUM = 42;

	protected const byte MSGID_PICKUP_SOUND = 43;

	/// <summary>
	/// Passed only to the server-side body creation in ActivatePhysics.
	/// </summary>
	protected ShapeGroups m_ShapeGroup;

	public NxRigidBody rigidBody;

	protected MaterialHelper.ImpactSound m_ImpactSoundType = MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_METALBOX;

	protected MVector m_OriginalLocation = new MVector();

	protected MMatrix m_OriginalRotation = new MMatrix();

	/// <summary>
	/// Becomes true once the pickup has drifted more than 20 units from m_OriginalLocation, which
	/// starts the 30-second idle expiry in Tick.
	/// </summary>
	private bool bMoved;

	private float LastMoveTime;

	private MVector m_SavedLocation = new MVector();

	/// <summary>
	/// Counts consecutive ticks the rigid body reported sleeping; it is reset to zero on the first
	/// awake tick.
	/// </summary>
	private int SleepingFrames;

	protected float Server_LastImpactSoundTime;

	protected bool Server_LastCollisionWasLinear;

	/// <summary>
	/// Client-only rotation smoothing state, set by ReadRotationMatrix and consumed in Tick.
	/// </summary>
	private bool m_InterpRotation;

	private float m_InterpRotationTotalTime;

	private float m_InterpRotationCurrentTime;

	private MMatrix m_InterpRotationTotalStep;

	protected static MVector impactLocOffset = new MVector(0f, -0.5f, 0f);

	protected static MVector impulseOffset = new MVector(0f, 0.5f, 0f);

	public PickupInfinitePsiPower(MWorld world)
		: base(world)
	{
		PickupInfinitePsiPower.Precache();
		base.MyModel = new MModel();
		// Gives this actor its own model instance built from the shared precached template.
		PickupInfinitePsiPower.StaticModel.CreateNewInstance(base.MyModel);
		if (!base.MyWorld.IsServer)
		{
			base.MyModel.UpdateMatricesOnlyInView = true;
			base.MyModel.UpdateBBoxMeshOnly = true;
			base.MyModel.OnlyRootFrameCulling = true;
		}
		base.PhysicsFlags = (PHYSICS_FLAGS)1025;
		base.CollisionFlags = (COLLISION_FLAGS)4;
		base.ShadowType = Shadows.SIMPLE_LOCAL;
		base.AllowLightIncludeExclude = false;
		base.SetNetworkTickRate(1.5f);
		base.Server_UseAdaptiveDegradation = false;
		base.SpawnByName = false;
		base.Team = 0;
		base.MaxHealth = 0;
		base.UpdateIndoorOutdoorState = true;
		base.IndoorOutdoorStateUpdateRate = 0.5f;
	}

	public override void SimulationReset()
	{
		m_OriginalLocation.Copy(base.Location);
		m_OriginalRotation.Copy(base.Rotation);
		base.Location.Copy(m_SavedLocation);
		if (rigidBody != null)
		{
			rigidBody.rigidBody.LinearVelocity = MHelpers.NullVector;
			rigidBody.rigidBody.AngularVelocity = MHelpers.NullVector;
		}
	}

	public override void Tick()
	{
		if (base.MyWorld.IsServer)
		{
			if (rigidBody == null)
			{
				base.Location.Copy(m_OriginalLocation);
				base.Rotation.Copy(m_OriginalRotation);
				base.Location.Copy(m_SavedLocation);
				ActivatePhysics();
				if (rigidBody == null || rigidBody.rigidBody == null || !rigidBody.rigidBody.IsValid())
				{
					base.LifeTime = 0f;
					base.Tick();
					return;
				}
			}
			if (MNxPhysics.SimulationStopped)
			{
				base.Location.Copy(m_OriginalLocation);
				base.Rotation.Copy(m_OriginalRotation);
				base.Location.Copy(m_SavedLocation);
				bMoved = false;
				if (rigidBody != null)
				{
					rigidBody.Location = base.Location;
					rigidBody.Rotation = base.Rotation;
				}
			}
			else if (rigidBody != null)
			{
				// Unselected actors follow the simulation. Once the body has slept for 2 or more
				// ticks, the transform copy stops, and Server_MakeTickMessages also stops sending.
				if (!base.IsSelected)
				{
					if (rigidBody.rigidBody.Sleeping)
					{
						SleepingFrames++;
					}
					else
					{
						SleepingFrames = 0;
					}
					if (SleepingFrames < 2)
					{
						rigidBody.rigidBody.CopyTransformationToActor(this);
					}
				}
				else
				{
					// A selected actor drives the body instead, and its motion is zeroed so it
					// does not fly off when released.
					rigidBody.Location = base.Location;
					rigidBody.Rotation = base.Rotation;
					rigidBody.Velocity = MHelpers.NullVector;
					rigidBody.rigidBody.AngularMomentum = MHelpers.NullVector;
				}
			}
			if (base.Location.y < GameCore.MinimumY)
			{
				base.LifeTime = 0f;
			}
			else if (bMoved)
			{
				// Once moved, the pickup expires after 30 seconds without shifting more than 0.1
				// units. Each larger shift restarts that timer.
				if ((MHelpers.Seconds - LastMoveTime) > 30f)
				{
					base.LifeTime = 0f;
				}
				else if ((base.Location - m_SavedLocation).Length() > 0.1f)
				{
					base.Location.Copy(m_SavedLocation);
					LastMoveTime = MHelpers.Seconds;
				}
			}
			else if ((base.Location - m_OriginalLocation).Length() > 20f)
			{
				bMoved = true;
				base.Location.Copy(m_SavedLocation);
				LastMoveTime = MHelpers.Seconds;
			}
		}
		else
		{
			// Clients do not move the pickup by velocity; position arrives only through location
			// messages.
			base.Velocity.Set(0f, 0f, 0f);
			if (m_InterpRotation)
			{
				float step = MHelpers.DeltaTime;
				m_InterpRotationCurrentTime += step;
				if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
				{
					m_InterpRotation = false;
					// Trims the last step so the fractions applied over the whole interpolation
					// add up to exactly 1. Example: total 0.2, current 0.19, delta 0.02 gives
					// current 0.21 and step 0.01.
					step -= (m_InterpRotationCurrentTime - m_InterpRotationTotalTime);
				}
				base.Rotation += m_InterpRotationTotalStep * (step / m_InterpRotationTotalTime);
				// Adding a scaled matrix difference does not keep the axes perpendicular, so the
				// result is re-orthonormalized every frame.
				base.Rotation.Orthonormalize();
			}
		}
		base.Tick();
		if (base.MyWorld.IsServer)
		{
			// Runs after base.Tick, so it uses the location this tick settled on.
			CheckCollision();
		}
	}

	protected void CheckCollision()
	{
		foreach (PlayerBase player in PlayerBase.Players)
		{
			// Only the first qualifying player in list order within 1 unit is offered the pickup
			// each tick. The loop stops there even if CanPickUp refuses that player.
			if (!player.IsDead() && !player.IsInVehicle() && AI.AIHelpers.GetDistance3D(player.Location, base.Location) < 1f)
			{
				Touched(player, null);
				break;
			}
		}
	}

	public override void Touched(MActor other, MCollisionInfo info)
	{
		if (base.MyWorld.IsServer && base.LifeTime != 0f && other != null && other is Pawn && Server_PickedUp((Pawn)other))
		{
			base.LifeTime = 0f;
		}
	}

	public bool CanPickUp(Pawn pawn)
	{
		if (pawn.IsDead())
		{
			return false;
		}
		// Bots of type KynapseHSBot and any non-player pawn are refused. So are players already
		// under infinite psi or carrying a flag.
		if (!(pawn is PlayerBase) || pawn is KynapseHSBot)
		{
			return false;
		}
		if (((PlayerBase)pawn).HasInfinitePsi())
		{
			return false;
		}
		if (((PlayerBase)pawn).IsHoldingFlag())
		{
			return false;
		}
		return true;
	}

	protected bool Server_PickedUp(Pawn pawn)
	{
		if (!CanPickUp(pawn))
		{
			return false;
		}
		((PlayerBase)pawn).StartInfinitePsi();
		base.LifeTime = 0f;
		// The text message goes only to a Player that has a network client.
		if (pawn is Player && ((Player)pawn).MyNetworkClient != null)
		{
			MServer.SendGameMessage(((Player)pawn).MyNetworkClient, "Picked up Psi Overcharge.");
		}
		PickupSound.Play(base.Location, MHelpers.NullVector, 260f, MSoundFlags.NONE, 0.7f);
		// Clients play the pickup sound at full volume rather than the server's 0.7.
		WriteMessageType(MSGID_PICKUP_SOUND);
		return true;
	}

	protected virtual void PlayImpactSound()
	{
		if (base.MyWorld.IsServer)
		{
			// The server stays silent for 15 seconds after a world load and throttles sounds to
			// one per 0.075 seconds. Clients skip both checks and just play what they are sent.
			if (rigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 15f)
			{
				return;
			}
			if (MHelpers.Seconds - Server_LastImpactSoundTime < 0.075f)
			{
				return;
			}
			Server_LastImpactSoundTime = MHelpers.Seconds;
			WriteMessageType(MSGID_PICKUP_TOUCHED);
		}
		MaterialHelper.Instance.DoImpactFX(base.MyWorld, m_ImpactSoundType, null, base.Location - impactLocOffset, MHelpers.VectorUp, 9f, 0.27f + (float)MHelpers.random.NextDouble() * 0.5f, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
	}

	protected virtual void PlayImpactSound(float momentum)
	{
		if (base.MyWorld.IsServer)
		{
			if (rigidBody == null || MHelpers.Seconds - GameCore.Game.LastLoadedWorldTime < 20f)
			{
				return;
			}
			if (MHelpers.Seconds - Server_LastImpactSoundTime < 0.075f)
			{
				return;
			}
			Server_LastImpactSoundTime = MHelpers.Seconds;
			// Only a strong impact sends the momentum. Example: momentum 225 gives 225 / 225 * 23
			// = 23, which is above 10, so the float is sent. Weaker hits send the plain message,
			// and the client then plays the fixed 9 value.
			if (momentum / 225f * 23f > 10f)
			{
				WriteMessageType(MSGID_PICKUP_TOUCHED_MOMENTUM);
				WriteFloat(momentum);
			}
			else
			{
				WriteMessageType(MSGID_PICKUP_TOUCHED);
			}
		}
		float impactVol = 0.27f + (float)MHelpers.random.NextDouble() * 0.5f;
		MaterialHelper.Instance.DoImpactFX(base.MyWorld, m_ImpactSoundType, null, base.Location - impactLocOffset, MHelpers.VectorUp, momentum / 225f * 23f, impactVol, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_NONE, null);
	}

	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch (message)
		{
		case MSGID_ACTOR_LOCATION:
			Client_ReadLocation(packetBuffer, true, 0.2f);
			break;
		case MSGID_PICKUP_ROTATION_MATRIX:
			ReadRotationMatrix(packetBuffer, interpolate: true, 0.2f);
			break;
		case MSGID_PICKUP_TOUCHED:
			PlayImpactSound();
			break;
		case MSGID_PICKUP_TOUCHED_MOMENTUM:
			PlayImpactSound(ReadFloat(packetBuffer));
			break;
		case MSGID_PICKUP_SOUND:
			PickupSound.Play(base.Location, MHelpers.NullVector, 260f, MSoundFlags.NONE, 1f);
			break;
		default:
			base.Client_HandleTickMessage(message, packetBuffer);
			break;
		}
	}

	public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch (message)
		{
		case MSGID_PICKUP_ROTATION_MATRIX:
			ReadRotationMatrix(packetBuffer, interpolate: false);
			break;
		default:
			base.Client_HandleSpawnMessage(message, packetBuffer);
			break;
		}
	}

	private void ReadRotationMatrix(MReadPacketBuffer packetBuffer, bool interpolate, float interpolationTime = 0f)
	{
		interpolationTime *= GetInterpolationFactor();
		MMatrix rotation = new MMatrix();
		rotation.m0 = ReadVector(packetBuffer);
		rotation.m1 = ReadVector(packetBuffer);
		// Only two rows travel over the network. The third is rebuilt as the negated normalized
		// cross product of the first two.
		rotation.m2 = -rotation.m0.crossNormalized(rotation.m1);
		if (!interpolate || interpolationTime <= 0f)
		{
			m_InterpRotation = false;
			base.Rotation = rotation;
		}
		else
		{
			m_InterpRotation = true;
			m_InterpRotationCurrentTime = 0f;
			m_InterpRotationTotalTime = interpolationTime;
			// Stores the whole difference from the current rotation. Client Tick then applies it
			// in time-proportional slices.
			m_InterpRotationTotalStep = rotation - base.Rotation;
		}
	}

	public override void Server_MakeTickMessages(MNetworkActorPackets packet)
	{
		// Nothing is sent while the body has slept for more than 2 ticks, matching the point where
		// Tick stops copying its pose.
		if (SleepingFrames > 2)
		{
			return;
		}
		bool sendRotation = false;
		MVector dir = base.Rotation.GetDir();
		// Rotation changes are detected through the direction vector alone, with a 0.005
		// threshold. Location uses a 0.075 threshold. Both go on unreliable packets.
		if (dir != packet.m_LastSentRotation && (dir - packet.m_LastSentRotation).Length() > 0.005f)
		{
			packet.m_LastSentRotation = dir;
			sendRotation = true;
		}
		bool sendLocation = false;
		if (base.Location != packet.m_LastSentLocation && (base.Location - packet.m_LastSentLocation).Length() > 0.075f)
		{
			packet.m_LastSentLocation = base.Location;
			sendLocation = true;
		}
		if (sendRotation)
		{
			WriteRotationMatrix(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
		}
		if (sendLocation)
		{
			WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
		}
	}

	protected void WriteRotationMatrix(MMessagePacket packet)
	{
		// Writes 40, the same value as MSGID_PICKUP_ROTATION_MATRIX, so clients route it to
		// ReadRotationMatrix.
		WriteMessageType(packet, 40);
		WriteVector(packet, base.Rotation.m0);
		WriteVector(packet, base.Rotation.m1);
	}

	public override void Server_MakeSpawnMessages()
	{
		// Spawn data carries the location and the two rotation rows. The client rebuilds the third
		// row and applies the result without interpolation.
		WriteMessageType(MSGID_ACTOR_LOCATION, MNetworkActor.PACKET_SPAWN);
		WriteVector(base.Location, MNetworkActor.PACKET_SPAWN);
		WriteMessageType(MSGID_PICKUP_ROTATION_MATRIX, MNetworkActor.PACKET_SPAWN);
		WriteVector(base.Rotation.m0, MNetworkActor.PACKET_SPAWN);
		WriteVector(base.Rotation.m1, MNetworkActor.PACKET_SPAWN);
	}

	public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
	{
		// Gives a joining client the current location and rotation in its spawn packet.
		MNetworkActorPackets orCreateNetworkActorPackets = client.GetOrCreateNetworkActorPackets(this);
		WriteMessageType(orCreateNetworkActorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), 1);
		WriteVector(orCreateNetworkActorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), base.Location);
		WriteRotationMatrix(orCreateNetworkActorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN));
		return orCreateNetworkActorPackets;
	}

	/// <summary>
	/// The empty override makes damage have no effect on the pickup.
	/// </summary>
	public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
	{
	}

	protected override void DisposeResources()
	{
		// The physics body is released before the base resources.
		if (rigidBody != null)
		{
			rigidBody.Dispose();
			rigidBody = null;
		}
		base.DisposeResources();
	}

	public override void DrawMouseOverInfo(MActor activator)
	{
		if (activator == GameCore.Game.LocalAvatar)
		{
			GameCore.DrawMouseOverText(MHelpers.FullBrightColor, "Psi Overcharge");
		}
	}

	public override void AddImpulse(MVector impulse)
	{
		if (rigidBody != null)
		{
			// Light bodies get the full impulse. Heavier ones get it divided by half their mass,
			// e.g. mass 4 receives impulse / 2. It is always applied 0.5 units above the location.
			if (mass < 2f)
			{
				rigidBody.AddImpulseContactPoint(impulse, base.Location + impulseOffset);
			}
			else
			{
				rigidBody.AddImpulseContactPoint(impulse / (mass * 0.5f), base.Location + impulseOffset);
			}
		}
	}

	public virtual void ActivatePhysics()
	{
		if (rigidBody != null)
		{
			rigidBody.Dispose();
			rigidBody = null;
		}
		// Resets the model transform to identity before its bounding box is read to size the
		// physics box. The box is then shrunk to 95%.
		base.MyModel.SetTransform(MHelpers.IdentityMatrix);
		float shrink = 0.95f;
		rigidBody = new NxBox();
		if (base.MyWorld.IsServer)
		{
			((NxBox)rigidBody).Create(this, base.MyModel.GetWorldBBoxMax() * shrink, mass, 0, (ushort)m_ShapeGroup);
		}
		else
		{
			((NxBox)rigidBody).CreateFx(this, base.MyModel.GetWorldBBoxMax() * shrink, mass, 0);
		}
		if (!base.MyWorld.IsServer)
		{
			// Client bodies are kinematic, so they are moved explicitly rather than by forces. The
			// server body is the simulated one.
			rigidBody.rigidBody.RaiseBodyFlag(MNxBodyFlag.Kinematic);
		}
		rigidBody.rigidBody.SleepLinearVelocity = GameCore.NetRigidBodySleepLinearVelocity;
		rigidBody.rigidBody.SleepAngularVelocity = GameCore.NetRigidBodySleepAngularVelocity;
	}

	public override MNxActor GetNxActor()
	{
		if (rigidBody != null)
		{
			return rigidBody.rigidBody;
		}
		return null;
	}
}

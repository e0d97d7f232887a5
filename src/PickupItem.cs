/*
 * Provides a network actor for pickups that sends only its location at spawn and on join, and no
 * per-tick updates. Touched runs on the server: when a pawn touches a still-alive pickup and
 * Server_PickedUp accepts it, the pickup's LifeTime is set to zero. Server_PickedUp accepts every
 * pawn here and is the virtual hook for deciding who may take the item. Mouse-over text shows the
 * actor's ToString in light grey.
 */
using ScriptingSystem;

public class PickupItem : MNetworkActor
{
	private static uint TextColor = MHelpers.ColorFromRGBA(180, 180, 180, 255);

	public PickupItem(MWorld world)
		: base(world)
	{
		base.ShadowType = Shadows.SIMPLE_LOCAL;
		base.PhysicsFlags = (PHYSICS_FLAGS)1024;
		base.CollisionFlags = (COLLISION_FLAGS)4;
		base.StaticObject = false;
		base.UpdateIndoorOutdoorState = true;
		base.IndoorOutdoorStateUpdateRate = 0f;
	}

	public override void Server_MakeSpawnMessages()
	{
		WriteMessageType(MSGID_ACTOR_LOCATION, MNetworkActor.PACKET_SPAWN);
		WriteVector(base.Location, MNetworkActor.PACKET_SPAWN);
	}

	public override void Server_MakeTickMessages(MNetworkActorPackets packet)
	{
	}

	public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
	{
		// Extends the base on-join packets with the location rather than replacing them.
		MNetworkActorPackets mNetworkActorPackets = base.Server_MakeOnJoinSynchMessages(client);
		WriteMessageType(mNetworkActorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), 1);
		WriteVector(mNetworkActorPackets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), base.Location);
		return mNetworkActorPackets;
	}

	protected virtual bool Server_PickedUp(Pawn pawn)
	{
		return true;
	}

	public override void Touched(MActor other, MCollisionInfo info)
	{
		if (base.MyWorld.IsServer && base.LifeTime != 0f && other != null && other is Pawn && Server_PickedUp((Pawn)other))
		{
			base.LifeTime = 0f;
		}
	}

	public override void DrawMouseOverInfo(MActor activator)
	{
		GameCore.DrawMouseOverText(TextColor, ToString());
	}
}

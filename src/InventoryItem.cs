/*
 * Models an item that is either held by a pawn or lying loose in the world as a physics box, and
 * keeps server and clients in agreement about which. PickedUp attaches the item to the owner's
 * inventory and, on the server, sends a reliable set-owner message and freezes the body. Drop
 * reverses this, sends a drop message and tosses the body forward. While loose, the server's Tick
 * copies the rigid body pose onto the actor, and Server_MakeTickMessages sends rotation and
 * location only when they change. Clients ease toward each received rotation over a short time
 * instead of snapping.
 */
using System;
using ScriptingSystem;

public class InventoryItem : MNetworkActor
{
    /// <summary>
    /// IDs for this class's own messages, read back in Client_HandleTickMessage and
    /// Client_HandleSpawnMessage.
    /// </summary>
    protected const byte MSGID_INVENTORYITEM_SETOWNER = 15;

    protected const byte MSGID_INVENTORYITEM_DROP = 16;

    protected const byte MSGID_INVENTORYITEM_ROTATION_MATRIX = 17;

    /// <summary>
    /// Box body created lazily by InitPhysics and disposed in DisposeResources.
    /// </summary>
    protected NxRigidBody tokBody = null;

    public Pawn Owner = null;

    public MTexture IconTexture = null;

    public MTexture IconTextureOutline = null;

    /// <summary>
    /// Set to 2 by Drop and decremented once per server Tick while loose. Touched ignores pawns
    /// until it reaches 0, so no touch pickup happens for two server ticks after a drop.
    /// </summary>
    protected int bJustDropped = 0;

    protected bool AutoDeleteWhenDropped = true;

    protected bool UseNxPhyX = true;

    /// <summary>
    /// Raised by InitPhysics and Server_ActivatePhysics, cleared by Server_DeactivatePhysics;
    /// GetNxActor exposes the body only while it is set.
    /// </summary>
    protected bool PhysicsActivated = false;

    // Item rotation interpolation.
    private bool m_InterpRotation = false;
    /// <summary>
    /// Total time, elapsed time and full matrix difference for the rotation blend that Tick applies
    /// on clients.
    /// </summary>
    private float m_InterpRotationTotalTime = 0f;
    private float m_InterpRotationCurrentTime = 0f;
    private MMatrix m_InterpRotationTotalStep;

    public virtual float PsiPushMultiplier { get { return 1f; } }

    protected static uint NoAmmoIconColor = MHelpers.ColorFromRGBA(80, 80, 80, 100);
    protected static uint UnselectedIconColor = MHelpers.ColorFromRGBA(190, 190, 190, 175);
    protected static uint SelectedIconColor = MHelpers.ColorFromRGBA(255, 255, 255, 255);
    /// <summary>
    /// One physics material shared by every item box, created once when the class is initialised.
    /// </summary>
    protected static UInt16 InventoryItemMaterial = MNxPhysics.CreateMaterial(0.9f, 0.225f);

    protected bool HasBeenPickedUp = false;
    
    /// <summary>
    /// Refreshed on every Tick while owned, so after a drop it holds the last owned moment; the
    /// 25-second auto-delete counts from there.
    /// </summary>
    private float LastTimeWithoutOwner = MHelpers.Seconds;

    public InventoryItem(MWorld world)
        : base(world)
    {
        CollisionFlags = COLLISION_FLAGS.NotifyOnCollision;
        PhysicsFlags = PHYSICS_FLAGS.UseGravity;
        // Tick rate stays 0 while owned; Server_UpdateDroppedPhysics raises it to 1 once the item
        // is loose.
        m_NetworkSynchOrder = 3;
        SetNetworkTickRate(0f);

        this.ShadowType = Shadows.Mesh;
    }

    /// <summary>
    /// -1 means no slot; the value is passed to Server_SwitchInventorySlot when a weapon is picked
    /// up.
    /// </summary>
    public virtual int GetInventorySlotIndex()
    {
        return -1;
    }
    
    public virtual void Server_PsiGrabbed(Pawn activator)
    {

    }
    
    public virtual void PickedUp(Pawn owner, bool DoPickupFX)
    {
        // A null pawn or an item that already has an owner is ignored, so an owned item cannot be
        // taken by a second pawn.
        if (owner == null || HasOwner())
        {
            return;
        }

        HasBeenPickedUp = true;
        Owner = owner;
        Owner.InventoryItems.Add(this);
        Owner.AddDropShadowPartner(this);
        ShadowType = Shadows.None;

        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_INVENTORYITEM_SETOWNER, MNetworkActor.PACKET_RELIABLE);
            WriteNetworkActorID(Owner.objectID, MNetworkActor.PACKET_RELIABLE);

            // Only weapons trigger a slot switch, and only when the current time is past the
            // owner's LastSpawnTime.
            if (this is Weapon && MHelpers.Seconds > Owner.LastSpawnTime)
            {
                Owner.Server_SwitchInventorySlot(GetInventorySlotIndex(), false);
            }

            Server_DeactivatePhysics();
        }
    }

    public virtual void DrawSlotIcon(int CanvasX, int CanvasY)
    {
        if (IconTexture != null)
        {
            // Always drawn as a 50x50 box in the unselected tint.
            MCanvas.Box(UnselectedIconColor, CanvasX, CanvasY, 50, 50, IconTexture);
        }
    }

    public virtual void Drop()
    {
        // Dropping an unowned item does nothing, including no message and no reset of
        // bJustDropped.
        if (HasOwner())
        {
            Owner.RemoveDropShadowPartner(this);
            this.ShadowType = Shadows.Mesh;

            Owner.RemoveItem(this);
            Owner = null;

            if (MyWorld.IsServer)
            {
                WriteMessageType(MSGID_INVENTORYITEM_DROP, MNetworkActor.PACKET_RELIABLE);

                // With UseNxPhyX off, a dropped item gets no rigid body motion.
                if (UseNxPhyX)
                {
                    Server_ActivatePhysics();
                }
            }
            
            bJustDropped = 2;
        }
    }

    protected virtual MMatrix GetOwnerTPVTransform()
    {
        if (HasOwner())
        {
            return new MMatrix(Owner.Rotation, Owner.Location);
        }
        else
        {
            return new MMatrix(this.Rotation, this.Location);
        }
    }

    protected virtual void Server_ActivatePhysics()
    {
        if (PhysicsActivated)
        {
            return;
        }

        GetOwnerTPVTransform();

        PhysicsActivated = true;

        InitPhysics();

        if (tokBody != null)
        {
            tokBody.rigidBody.SetCollisionsEnabled(true);
            tokBody.rigidBody.ClearBodyFlag(MNxBodyFlag.Kinematic);

            // The body starts 0.3 units ahead of the item. With r in [0,1), the vertical speed
            // 2r-1+1.5 lies in [0.5, 2.5), added to 2 units along the facing direction.
            MVector dir = this.Rotation.GetDir();
            tokBody.Rotation = this.Rotation;
            tokBody.Location = this.Location + 0.3f * dir;
            tokBody.Velocity = 2f * dir + new MVector(0f, 1f * (2f * ((float)MHelpers.random.NextDouble()) - 1f) + 1.5f, 0f);
            tokBody.AngularMomentum = new MVector(0.05f, 0.1f, 0.15f);
        }
    }

    protected virtual void InitPhysics()
    {
        // Repeated calls keep the existing body.
        if (this.tokBody != null)
        {
            return;
        }

        // Half of GetRigidBodyBoxSize is passed as the box extent; the default 0.23, 0.32, 0.84
        // gives 0.115, 0.16, 0.42.
        tokBody = new NxBox();
        ((NxBox)tokBody).ForceNoFxScene = true;

        ((NxBox)tokBody).Create(this, this.GetRigidBodyBoxSize() / 2f, 0.34f, InventoryItemMaterial, (UInt16)PHYSICS_GROUPS.IgnorePawn);

        // Because this raises the flag, a later Server_ActivatePhysics returns at once. A body
        // created through Server_UpdateDroppedPhysics therefore keeps the pose copied there and
        // gets no toss.
        PhysicsActivated = true;
    }

    protected virtual void Server_DeactivatePhysics()
    {
        if (!PhysicsActivated)
        {
            return;
        }
        
        // The flag is cleared only when a body exists.
        if (tokBody != null)
        {
            PhysicsActivated = false;
            // No collisions, kinematic and zero velocity hold the body still while the item is
            // owned.
            tokBody.rigidBody.SetCollisionsEnabled(false);
            tokBody.rigidBody.RaiseBodyFlag(MNxBodyFlag.Kinematic);

            tokBody.rigidBody.LinearVelocity = MHelpers.NullVector;
            tokBody.rigidBody.AngularVelocity = MHelpers.NullVector;
        }
    }

    protected override void DisposeResources()
    {
        // Detach from the owner before the body is freed, so the owner's lists no longer point at
        // a disposed item.
        if (HasOwner())
        {
            Owner.RemoveDropShadowPartner(this);
            Owner.RemoveItem(this);
            Owner = null;
        }

        if (tokBody != null)
        {
            tokBody.Dispose();
            tokBody = null;
        }

        base.DisposeResources();
    }

    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        // Builds the snapshot for one joining client into that client's own packet set.
        MNetworkActorPackets packet = client.GetOrCreateNetworkActorPackets(this);

        // An owned item sends only its owner's ID, because an owned item is placed at its owner. A
        // loose item sends location and rotation instead.
        if (HasOwner())
        {
            WriteMessageType(packet.GetMessagePacket(PACKET_SPAWN), MSGID_INVENTORYITEM_SETOWNER);
            WriteNetworkActorID(packet.GetMessagePacket(PACKET_SPAWN), Owner.objectID);
        }
        else
        {
            WriteMessageType(packet.GetMessagePacket(PACKET_SPAWN), 1);
            WriteVector(packet.GetMessagePacket(PACKET_SPAWN), Location);

            WriteMessageType(packet.GetMessagePacket(PACKET_SPAWN), MSGID_INVENTORYITEM_ROTATION_MATRIX);
            WriteVector(packet.GetMessagePacket(PACKET_SPAWN), Rotation.m0);
            WriteVector(packet.GetMessagePacket(PACKET_SPAWN), Rotation.m1);
        }

        return packet;
    }

    public override void Server_MakeSpawnMessages()
    {
        // Unlike the join snapshot, the spawn messages always carry location and rotation, then
        // the owner if there is one.
        WriteMessageType(MSGID_ACTOR_LOCATION, PACKET_SPAWN);
        WriteVector(Location, PACKET_SPAWN);

        WriteMessageType(MSGID_INVENTORYITEM_ROTATION_MATRIX, PACKET_SPAWN);
        WriteVector(Rotation.m0, PACKET_SPAWN);
        WriteVector(Rotation.m1, PACKET_SPAWN);

        if (HasOwner())
        {
            WriteMessageType(MSGID_INVENTORYITEM_SETOWNER, PACKET_SPAWN);
            WriteNetworkActorID(Owner.objectID, PACKET_SPAWN);
        }
    }

    /// <summary>
    /// Only the first two rows are sent; ReadRotationMatrix rebuilds the third.
    /// </summary>
    protected void WriteRotationMatrix(MMessagePacket packet)
    {
        WriteMessageType(packet, MSGID_INVENTORYITEM_ROTATION_MATRIX);
        WriteVector(packet, Rotation.m0);
        WriteVector(packet, Rotation.m1);
    }

    protected void WriteRotationMatrix()
    {
        WriteMessageType(MSGID_INVENTORYITEM_ROTATION_MATRIX);
        WriteVector(Rotation.m0);
        WriteVector(Rotation.m1);
    }

    protected void ReadRotationMatrix(MReadPacketBuffer packetBuffer, bool interpolate, float interpolationTime)
    {
        // The requested time is scaled by GetInterpolationFactor; a product of 0 or less makes the
        // rotation snap.
        float Factor = GetInterpolationFactor();
        interpolationTime *= Factor;

        MMatrix m = new MMatrix();
        m.m0 = ReadVector(packetBuffer);
        m.m1 = ReadVector(packetBuffer);
        // The third row is rebuilt as the negated, normalised cross product of the two received
        // rows.
        m.m2 = -m.m0.crossNormalized(m.m1);
        
        if (!interpolate || interpolationTime <= 0f)
        {
            m_InterpRotation = false;
            Rotation = m;
            return;
        }

        m_InterpRotation = true;
        m_InterpRotationCurrentTime = 0f;
        m_InterpRotationTotalTime = interpolationTime;

        // Stores the full difference from the current rotation; Tick adds time-weighted fractions
        // of it.
        m_InterpRotationTotalStep = m - Rotation;
    }

    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        // Owned items send nothing per tick, since clients place them at the owner.
        if (HasOwner())
        {
            return;
        }

        bool rot = false;
        MVector dir = this.Rotation.GetDir();
        // Only the facing direction is compared. The last-sent value changes only when a send
        // happens, so small drifts add up until they exceed the near-zero threshold.
        if (dir != packet.m_LastSentRotation && !(dir - packet.m_LastSentRotation).IsNearlyZero())
        {
            packet.m_LastSentRotation = dir;
            rot = true;
        }

        bool loc = false;
        if (this.Location != packet.m_LastSentLocation && !(this.Location - packet.m_LastSentLocation).IsNearlyZero())
        {
            packet.m_LastSentLocation = this.Location;
            loc = true;
        }

        if (rot)
        {
            WriteRotationMatrix(packet.GetMessagePacket(PACKET_UNRELIABLE));
        }
        
        if (loc)
        {
            WriteLocation(packet.GetMessagePacket(PACKET_UNRELIABLE));
        }
    }

    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_INVENTORYITEM_SETOWNER:
                {
                    // A tick-time pickup plays pickup effects; the spawn-time path passes false.
                    PickedUp((Pawn)MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer)), true);
                    break;
                }

            case MSGID_INVENTORYITEM_DROP:
                {
                    Drop();
                    break;
                }

            case MSGID_INVENTORYITEM_ROTATION_MATRIX:
                {
                    // Tick updates blend over 0.2 seconds before scaling, while spawn data snaps.
                    ReadRotationMatrix(packetBuffer, true, 0.2f);
                    break;
                }

            default:
                {
                    base.Client_HandleTickMessage(message, packetBuffer);
                    break;
                }
        }
    }

    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_INVENTORYITEM_SETOWNER:
                {
                    PickedUp((Pawn)MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer)), false);
                    break;
                }

            case MSGID_INVENTORYITEM_ROTATION_MATRIX:
                {
                    ReadRotationMatrix(packetBuffer, false, 0f);
                    break;
                }

            default:
                {
                    base.Client_HandleSpawnMessage(message, packetBuffer);
                    break;
                }
        }
    }

    public virtual void Server_Using()
    {
    }

    public virtual void Server_NotUsing()
    {
    }

    public virtual void Use()
    {
    }

    // slightly oversized bounding box to protect against fine holes in the tree...
    protected virtual MVector GetRigidBodyBoxSize()
    {
        return new MVector(0.23f, 0.32f, 0.84f);
    }

    public override void Tick()
    {
        if (!MyWorld.IsServer)
        {
            // Clients zero velocity each tick, since the pose comes from the server.
            Velocity.Set(0, 0, 0);

            if (m_InterpRotation)
            {
                if (!HasOwner())
                {
                    // With a total of 0.2 and frames of 0.15, the first frame adds 0.75 of the
                    // step. On the second, elapsed 0.30 exceeds 0.2, so time becomes
                    // 0.15-0.1=0.05, adding the last 0.25.
                    float time = MHelpers.DeltaTime;
                    m_InterpRotationCurrentTime += time;
                    if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
                    {
                        m_InterpRotation = false;
                        time -= m_InterpRotationCurrentTime - m_InterpRotationTotalTime;
                    }

                    Rotation += m_InterpRotationTotalStep * (time / m_InterpRotationTotalTime);
                    Rotation.Orthonormalize();
                }
                else
                {
                    // Gaining an owner cancels any blend in progress.
                    m_InterpRotation = false;
                }
            }
        }

        if (HasOwner())
        {
            // While owned, the item follows its owner's location, is flagged as a ghost and sends
            // no ticks.
            GhostObject = true;
            Location = Owner.Location;
            SetNetworkTickRate(0f);
            LastTimeWithoutOwner = MHelpers.Seconds;
            
            // Update inside/outside zone from owner
            Outside = Owner.Outside;
            Inside = Owner.Inside;
        }
        else
        {
            GhostObject = false;
            IsHidden = false;

            if (MyWorld.IsServer)
            {
                if (bJustDropped > 0)
                {
                    bJustDropped--;
                }

                Server_UpdateDroppedPhysics();

                // Only items picked up at least once expire. Setting LifeTime to 0 also stops
                // Touched from granting a pickup.
                if (HasBeenPickedUp && AutoDeleteWhenDropped && MHelpers.Seconds - LastTimeWithoutOwner > 25f)
                {
                    LifeTime = 0f;
                }
            }
        }

        base.Tick();
    }

    protected virtual void Server_UpdateDroppedPhysics()
    {
        SetNetworkTickRate(1f);

        if (UseNxPhyX)
        {
            // The first loose update creates the body at the actor's pose. Later updates ensure
            // physics is active and copy the body's pose back onto the actor.
            if (tokBody == null)
            {
                InitPhysics();
                this.tokBody.rigidBody.Position = this.Location;
                this.tokBody.rigidBody.Orientation = this.Rotation;
            }
            else
            {
                this.Server_ActivatePhysics();
                this.Location = this.tokBody.Location;
                this.Rotation = this.tokBody.Rotation;
            }
        }
    }

    public virtual bool Select() { return false; }

    public virtual void UnSelect() {}

    public virtual bool CanSelect() { return true; }

    public virtual bool CanUse() { return true; }

    public virtual bool CanBePickedUp(Pawn pawn) { return true; }

    public override void Touched(MActor other, MCollisionInfo info)
    {
        // Touch pickups run only on the server, for loose items that are not expiring and whose
        // drop countdown has ended.
        if (MyWorld.IsServer && !HasOwner() && LifeTime != 0f && bJustDropped <= 0)
        {
            if (other != null && other is Pawn)
            {
                ((Pawn)other).PickupItem(this);
            }
        }
    }

    public virtual string ItemName()
    {
        return "InventoryItem";
    }

    public bool HasOwner()
    {
        return (Owner != null);
    }

    public override MNxActor GetNxActor()
    {
        // Null while owned or before a body exists.
        if (PhysicsActivated && tokBody != null)
        {
            return tokBody.rigidBody;
        }

        return null;
    }

    public override string ToString()
    {
        return this.ItemName();
    }
}

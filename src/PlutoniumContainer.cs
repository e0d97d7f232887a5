/*
 * A destructible container whose countdown, damage or death starts an exploding phase. For
 * ExplodingDuration seconds the phase pulls and pushes nearby physics bodies and living players,
 * spawns light, lightning, fluid and trail effects, and then explodes, or the container shatters
 * when hit by a vehicle. The server simulates a dynamic body and sends state, explode, shatter,
 * rotation and location messages. Clients apply those messages to a kinematic body, smoothing
 * rotation over time. Tick drives everything through m_State: Dormant becomes Exploding, then
 * Explode ends it, or Shatter goes straight to Shattered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ScriptingSystem;
using CellFactor;

[Browsable(true)]
public class PlutoniumContainer : Destroyable
{
    public PlutoniumContainer(MWorld world) : base(world)
    {
        // Precache must run before StaticModel.CreateNewInstance below; the HasCached guard inside
        // makes repeat calls cheap.
        PlutoniumContainer.Precache();

        MyModel = new MModel();
        StaticModel.CreateNewInstance(MyModel);
        MyModel.UpdateMatricesOnlyInView = true;
        MyModel.UpdateBBoxMeshOnly = true;
        MyModel.OnlyRootFrameCulling = true;

        AllowLightIncludeExclude = false;
        PhysicsFlags = PHYSICS_FLAGS.NO_COLLISION_GRAV;
        CollisionFlags = COLLISION_FLAGS.SHOOTABLE;
        UpdateIndoorOutdoorState = true;

        // Server_TakeDamage lowers Health from this value only while it is above zero.
        Health = 20;
        MaxHealth = 20;

        ShadowType = Shadows.TerrainOnly;

        SetNetworkTickRate(2.6f);

        // Used as the body mass when ActivatePhysics creates the shape; StartExploding later
        // replaces it on the body with ExplodingMass (300).
        mass = 30;

        // Each instance clones the class-wide precached sounds so it can play and stop its own
        // copy; DisposeResources disposes these clones.
        SndStartSound.Clone(StaticStartSound);
        SndLoopSound.Clone(StaticLoopSound);

        // ShowParticleTrail still holds its initializer here; a later ActivationTime assignment
        // clears the flag, and UpdateParticleTrail checks it again, so an already created trail
        // then gets no nodes.
        if (!MHelpers.IsDedicated() && ShowParticleTrail == true)
        {
            m_ParticleTrail = new Effect_PlutoniumContainerParticleTrail(MyWorld);
        }
    }
    
    //Static methods
    public static void Precache()
    {
        if (!HasCached)
        {
            // The precacher's result becomes the flag, so the material setup below runs only while
            // caching has not yet succeeded.
            HasCached = MPrecacher.Precache(ClassName, HasCached);
            MNxPhysics.SetMaterialProperties(MaterialIndex, 2.0f, 0.6f);
        }
    }

    public override void AddImpulse(MVector impulse)
    {
        // The impulse is scaled by 2.5 and applied half a unit above Location along y
        // (impulseOffset). It is ignored before the first Tick creates the body and after Explode
        // or Shatter disposes it.
        if (nxCylinder != null) nxCylinder.AddImpulseContactPoint(impulse * 2.5f, Location + impulseOffset);
    }

    public override MNxActor GetNxActor()
    {
        // Null before ActivatePhysics and after destruction; UpdateExploding uses a null result to
        // skip an actor's physics handling.
        if (nxCylinder != null) return nxCylinder.rigidBody;
        return null;
    }



    //Private methods
    private void ActivatePhysics()
    {
        // Called lazily from Tick, so the body does not exist until the first tick after
        // construction.
        if (nxCylinder == null)
        {
            nxCylinder = new NxBox();
            
            //set the model matrix to identity, the CollisionVolume should be at the identity transform inside the model
            MyModel.SetTransform(MHelpers.IdentityMatrix);

            if (MyWorld.IsServer)
            {
                // The model sits at identity here, so the world bounding box is effectively in
                // model space; scaling Max by 0.95 sizes the shape slightly inside the model.
                nxCylinder.Create(this, MyModel.GetWorldBBox().Max * 0.95f, mass, MaterialIndex);
                
                nxCylinder.rigidBody.AngularDamping = 0.5f;
                nxCylinder.rigidBody.Group = 3;
            }
            else
            {
                // Clients build their body with CreateFx and raise the Kinematic flag, so the body
                // follows the actor transform that Tick copies in rather than simulating on its
                // own.
                nxCylinder.CreateFx(this, MyModel.GetWorldBBox().Max * 0.95f, mass, MaterialIndex);

                nxCylinder.rigidBody.RaiseBodyFlag(MNxBodyFlag.Kinematic);
            }

            nxCylinder.rigidBody.SleepLinearVelocity = GameCore.NetRigidBodySleepLinearVelocity;
            nxCylinder.rigidBody.SleepAngularVelocity = GameCore.NetRigidBodySleepAngularVelocity;
        }
    }

    protected void Shatter()
    {
        // Shatter runs at most once, and never once the exploding phase has begun; only Explode
        // can end that phase.
        if (m_State == PlutoniumContainerState.Exploding || m_State == PlutoniumContainerState.Shattered) return;
        m_State = PlutoniumContainerState.Shattered;

        GhostObject = true;

        if (MyWorld.IsServer)
        {
            // Clients receive this id and run their own Shatter through the message handlers. Only
            // the server disposes its body here; a client's body is disposed in DisposeResources.
            WriteMessageType(MSGID_PLUTONIUMCONTAINER_SHATTER);

            if (nxCylinder != null)
            {
                nxCylinder.rigidBody.SetCollisionsEnabled(false);
                nxCylinder.Dispose();
                nxCylinder = null;
            }
        }

        if (MyModel != null)
        {
            MyModel.Dispose();
            MyModel = null;
        }

        // Dedicated servers spawn no visuals. The loop reads only the first five entries of the
        // eight-entry debris arrays.
        if (!MHelpers.IsDedicated())
        {
            //spawn debris
            for (int i = 0; i < 5; ++i)
            {
                new PlutoniumContainerDebris(MyWorld, i, Location + DebrisSpawnLocation[i], DebrisSpawnVelocity[i]);
            }

            //show fluid only if the player can see them
            if (ShowFluid == true && GamePrefs.Instance.DisplayFluids == true)
            {
                // A box 10 units on each side, centred on Location; the fluid spawns only if that
                // box is inside the camera frustum.
                MBBox IgnoreRegionBBox = new MBBox();
                IgnoreRegionBBox.Max = Location + new MVector(5.0f, 5.0f, 5.0f);
                IgnoreRegionBBox.Min = Location - new MVector(5.0f, 5.0f, 5.0f);

                if (MCameraHandler.GetCamera().IsInFrustum(IgnoreRegionBBox) == true)
                {
                    m_FluidEmitter = new RadioactiveFluidSource(MyWorld, this,
                    new MVector(0, 0, 0.25f), new MVector(0, 0, 0.25f));

                    m_FluidEmitter.LifeTime = 10.0f;

                    m_FluidEmitter.Location = Location + 0.5f * MHelpers.VectorUp;

                    m_FluidEmitter.FileName = "radioactivefluidexp.fef";
                    m_FluidEmitter.AllowFluidFrustumCulling = false;

                    if (m_FluidEmitter.m_Fluid != null)
                        m_FluidEmitter.m_Fluid.PhysicsLifeTime = 5.0f;
                }
            }


        }

        // Server_TakeDamage stops only at a LifeTime of exactly 0, which Explode sets, so damage
        // can still reach a shattered container; Shatter's state guard then returns early.
        LifeTime = 0.75f;
    }

    public override void Tick()
    {
        // A shattered container has no model or physics left to update, so only base ticking
        // continues.
        if (m_State == PlutoniumContainerState.Shattered)
        {
            base.Tick();
            return;
        }


        //Create the nxCylinder if it hasn't been created. All clients create the shape.
        if (nxCylinder == null)
        {
            ActivatePhysics();
        }


        if (MyWorld.IsServer)
        {
            //update activation time when we're not editing..
            if (m_ActivationTime != -1.0f && MHelpers.EditorMode == false &&
                    MNxPhysics.SimulationStopped == false &&
                        m_State == PlutoniumContainerState.Dormant)
            {
                m_ActivationTime -= MHelpers.DeltaTime;
                if (m_ActivationTime <= 0.0f)
                {
                    StartExploding();
                }
            }
            
            //keep the object in place when selected...
            if (IsSelected)
            {
                // While selected, the body is pinned to the actor's transform and its motion is
                // cleared, so physics cannot drag it away.
                nxCylinder.Location = Location;
                nxCylinder.Rotation = Rotation;
                nxCylinder.Velocity = MHelpers.NullVector;
                nxCylinder.AngularMomentum = MHelpers.NullVector;
            }
            else //retrieve the mot on the server
            {
                // SleepingFrames counts consecutive sleeping ticks and resets on any wake. From
                // the second sleeping tick the actor stops copying the body transform, and
                // Server_MakeTickMessages stops sending after more than two.
                if (nxCylinder.rigidBody.Sleeping == true)
                {
                    SleepingFrames++;
                }
                else
                {
                    SleepingFrames = 0;
                }

                if (SleepingFrames < 2)
                {
                    nxCylinder.rigidBody.CopyTransformationToActor(this);
                }
            }
        }
        else //update the client object.
        {
            #region
            //zero the velocoty so the interpolation doesn't mess up.
            Velocity.Set(0, 0, 0);
            
            //interpolate ngularly towards the new rotation
            if (m_InterpRotation == true)
            {
                // Adds the share of the total step that matches this tick's time and clamps the
                // last tick. For example, with a total of 0.2, current 0.15 and delta 0.1, current
                // reaches 0.25, remaining becomes 0.05 and a quarter of the step is added, so the
                // whole step is applied exactly once.
                float remainingTime = MHelpers.DeltaTime;
                m_InterpRotationCurrentTime += remainingTime;

                //stop interpolating if we're done
                if (m_InterpRotationCurrentTime >= m_InterpRotationTotalTime)
                {
                    m_InterpRotation = false;
                    remainingTime -= (m_InterpRotationCurrentTime - m_InterpRotationTotalTime);
                }
                
                Rotation += m_InterpRotationTotalStep * (remainingTime / m_InterpRotationTotalTime);
                // A linear blend of two rotation matrices is not itself a rotation, so the axes
                // are re-orthonormalized each tick.
                Rotation.Orthonormalize();
            }


            // Pushes the actor's transform into the kinematic client body so client collisions
            // match what is displayed.
            nxCylinder.rigidBody.CopyTransformationFromActor(this);
            #endregion
        }

        SoundEmitter.Update3DParameters(Location, MHelpers.NullVector, 2000.0f);

        //update the logic if we're exploding, both on client and on server
        if (m_State == PlutoniumContainerState.Exploding)
        {
            // Runs on both sides so clients show the effects; only the server calls Explode from
            // inside UpdateExploding.
            UpdateExploding();
        }

        base.Tick();
    }

    private void UpdateParticleTrail()
    {
        if (m_ParticleTrail == null) return;
        if (m_State != PlutoniumContainerState.Exploding) return;

        if (ShowParticleTrail == false) return;

        //add nodes to the particle trail
        if (MHelpers.Seconds - NodeEmitLastTime > 0.05f)
        {
            MVector axis = Rotation.GetDir();

            m_ParticleTrail.AddNode(Location);
            NodeEmitLastTime = MHelpers.Seconds;
        }
    }

    private void UpdateFluidEmitter()
    {
        if (m_FluidEmitter == null) return;
        if (m_FluidEmitter.m_Fluid != null)
        {
            float mod = (float)Math.Sin(m_ExplodingTime * 3.0f);
        }
    }


    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_ACTOR_LOCATION:
                {
                    // Location and rotation tick updates are both interpolated over 0.2 seconds,
                    // scaled by GetInterpolationFactor for rotation.
                    Client_ReadLocation(packetBuffer, true, 0.2f);
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_ROTATION_MATRIX:
                {
                    ReadRotationMatrix(packetBuffer, true, 0.2f);
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_STATE:
                {
                    // The state is overwritten first; StartExploding then returns early if it has
                    // already run here, through startedExploding.
                    m_State = (PlutoniumContainerState)ReadInt(packetBuffer);
                    if (m_State == PlutoniumContainerState.Exploding)
                    {
                        StartExploding();
                    }
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_EXPLODE:
                {
                    Explode();
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_SHATTER:
                {
                    Shatter();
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
            case MSGID_PLUTONIUMCONTAINER_ROTATION_MATRIX:
                {
                    // Spawn data snaps the rotation at once, with no interpolation. Location spawn
                    // messages fall through to the base handler.
                    ReadRotationMatrix(packetBuffer, false, 0);
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_STATE:
                {
                    // Only stored, without running StartExploding, so startedExploding stays false
                    // and a later Exploding tick message still starts the effects.
                    m_State = (PlutoniumContainerState)ReadInt(packetBuffer);
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_EXPLODE:
                {
                    Explode();
                    break;
                }
            case MSGID_PLUTONIUMCONTAINER_SHATTER:
                {
                    Shatter();
                    break;
                }

            default:
                {
                    base.Client_HandleSpawnMessage(message, packetBuffer);
                    break;
                }
        }
    }

    private void ReadRotationMatrix(MReadPacketBuffer packetBuffer, bool interpolate, float interpolationTime)
    {
        // The interpolation factor scales the time, so a factor of 0 or below makes the rotation
        // snap.
        interpolationTime *= GetInterpolationFactor();

        MMatrix frame = new MMatrix();
        frame.m0 = ReadVector(packetBuffer);
        frame.m1 = ReadVector(packetBuffer);
        // Only two axes travel over the network; the third is rebuilt as the negated normalized
        // cross product of the first two.
        frame.m2 = -frame.m0.crossNormalized(frame.m1);

        if (interpolate == false || interpolationTime <= 0)
        {
            m_InterpRotation = false;
            Rotation = frame;
        }
        else
        {
            m_InterpRotation = true;
            m_InterpRotationCurrentTime = 0;
            m_InterpRotationTotalTime = interpolationTime;
            // The step is measured from the current Rotation, so a message arriving
            // mid-interpolation restarts the blend from wherever the rotation has reached.
            m_InterpRotationTotalStep = frame - Rotation;
        }
    }

    public override void Server_MakeTickMessages(MNetworkActorPackets packet)
    {
        // Once the body has slept for more than two ticks, no tick updates are sent until it
        // wakes.
        if (SleepingFrames > 2)
        {
            return;
        }

        bool shouldSendRotation = false;
        {
            MVector currentAngle = Rotation.GetDir();
            // The last sent values change only when a message is sent, so slow drift builds up
            // until it crosses a threshold. For example, moving 0.03 per tick sends a location on
            // the second tick (0.06 > 0.05). Rotation is compared by its direction vector with a
            // 0.005 threshold.
            if (currentAngle != packet.m_LastSentRotation && (currentAngle - packet.m_LastSentRotation).Length() > 0.005f)
            {
                packet.m_LastSentRotation = currentAngle;
                shouldSendRotation = true;
            }
        }


        bool shouldSendLocation = false;
        {
            if (Location != packet.m_LastSentLocation && (Location - packet.m_LastSentLocation).Length() > 0.05f)
            {
                packet.m_LastSentLocation = Location;
                shouldSendLocation = true;
            }
        }

        if (shouldSendRotation)
        {
            // Both updates go out unreliably, and a lost packet is covered by the next change that
            // crosses a threshold.
            WriteRotationMatrix(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
        }

        if (shouldSendLocation)
        {
            WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
        }
    }

    protected void WriteRotationMatrix(MMessagePacket packet)
    {
        WriteMessageType(packet, MSGID_PLUTONIUMCONTAINER_ROTATION_MATRIX);
        // Writes only m0 and m1, matching the two vectors ReadRotationMatrix reads back.
        WriteVector(packet, Rotation.m0);
        WriteVector(packet, Rotation.m1);
    }

    public override void Server_MakeSpawnMessages()
    {
        // The spawn packet carries location and then rotation; m_State is not included here.
        WriteMessageType(MSGID_ACTOR_LOCATION, MNetworkActor.PACKET_SPAWN);
        WriteVector(Location, MNetworkActor.PACKET_SPAWN);
				
        WriteMessageType(MSGID_PLUTONIUMCONTAINER_ROTATION_MATRIX, MNetworkActor.PACKET_SPAWN);
        WriteVector(Rotation.m0, MNetworkActor.PACKET_SPAWN);
        WriteVector(Rotation.m1, MNetworkActor.PACKET_SPAWN);
    }

    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        // Gives a joining client the same location and rotation data in its own per-client spawn
        // packet.
        MNetworkActorPackets packet = client.GetOrCreateNetworkActorPackets(this);
        WriteMessageType(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_ACTOR_LOCATION);
        WriteVector(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Location);
        WriteRotationMatrix(packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN));
        return packet;
    }

    public virtual void SetLocation(MVector location)
    {
        location.Copy(Location);
        // nxCylinder must already exist (created on the first Tick), or this dereference throws.
        // The body receives its own new vector rather than sharing one.
        nxCylinder.Location = new MVector(location);
    }

    public virtual void SetRotation(MMatrix rotation)
    {
        rotation.Copy(Rotation);
        nxCylinder.Rotation = new MMatrix(rotation);
    }

    public virtual void SetVelocity(MVector velocity)
    {
        velocity.Copy(Velocity);
        nxCylinder.Velocity = new MVector(velocity);
    }

    protected override void DisposeResources()
    {
        if (m_ParticleTrail != null)
        {
            // The trail is marked not alive but given 10 more seconds, so it can outlast this
            // actor.
            m_ParticleTrail.IsAlive(false);
            m_ParticleTrail.LifeTime = 10.0f;
        }

        if (m_FluidEmitter != null)
        {
            // The emitter is handed a lifetime of 7 + 7 = 14 seconds and the reference dropped,
            // leaving its cleanup to that lifetime.
            m_FluidEmitter.LifeTime = ExplodingDuration + 7.0f;
            m_FluidEmitter = null;
        }

        if (nxCylinder != null)
        {
            nxCylinder.Dispose();
            nxCylinder = null;
        }

        SndStartSound.Dispose();
        SndLoopSound.Dispose();

        base.DisposeResources();
    }

    public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
    {
        // The checks run in order. Server only; a LifeTime of 0 means Explode has already run.
        // Vehicle hits shatter. When the global pref is on, any other damage explodes at once.
        // Otherwise health drops and explosive damage explodes.
        if (!MyWorld.IsServer) return;
        if (LifeTime == 0.0f) return;
        if (damageType == DamageType.HIT_BY_VEHICLE)
        {
            Shatter();
            return;
        }

		//Explodes when use GamePrefs for the destroyables

		if (GamePrefs.Instance.ExplodePlutoniumContainers)
		{
			Explode();
				return;
		}

        if (Health > 0)
                SetHealth(Health - DamageAmount);
        
        if (damageType == DamageType.EXPLOSIVE)
        {
            Explode();
            return;
        }
        
        if (m_State == PlutoniumContainerState.Dormant)
        {
            switch (damageType)
            {
                case DamageType.BULLET:
                case DamageType.EXPLOSIVE:
                    {
                        // Remembers the attacker's network id so UpdateExploding skips that actor
                        // and Explode credits the explosion to it.
                        if (Attacker is MNetworkActor) whoDetonatedMe = ((MNetworkActor)Attacker).objectID;

                        // The hit knocks the container by 40 times the bullet momentum at the
                        // impact point as the countdown begins.
                        if (nxCylinder != null) nxCylinder.AddImpulseContactPoint(momentumImpact * 40.0f, impactPoint);
                        StartExploding();
                        break;
                    }
            }
        }
        else
        {
            switch (damageType)
            {
                case DamageType.BULLET:
                case DamageType.EXPLOSIVE:
                    {
                        if (Attacker is MNetworkActor) whoDetonatedMe = ((MNetworkActor)Attacker).objectID;
                        // After half a second of the exploding phase, a further hit explodes the
                        // container at once instead of waiting out ExplodingDuration.
                        if (m_ExplodingTime > 0.5f)
                        {
                            Explode(); //run out of time just go boom if we're shot.
                        }
                        break;
                    }
            }
        }
    }

    protected override void Server_Die(MActor Attacker, DamageType damageType)
    {
        // Death starts the exploding phase; if it has already begun, this call does nothing.
        StartExploding();

        Health = 1;
        base.Server_Die(Attacker, damageType);
    }

    public override string ToString()
    {
        string Ret = "";

        return Ret;
    }



    //private methods
    private void StartExploding()
    {
        // Runs once per instance on server and client; the server's state message drives the
        // client's call.
        if (startedExploding) return;
        startedExploding = true;

        m_State = PlutoniumContainerState.Exploding;

        m_ExplodingTime = 0.0f;

        if (ShowLightning == true)
        {
            new LargeDistortionBlob(this, 15.0f);
        }

        nxCylinder.rigidBody.Mass = ExplodingMass;


        // The server broadcasts the new state so clients enter the phase through
        // Client_HandleTickMessage.
        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_PLUTONIUMCONTAINER_STATE);
            WriteInt((int)m_State);
        }

        if (!MHelpers.IsDedicated() && ShowFluid == true)
        {
            m_FluidEmitter = new RadioactiveFluidSource(MyWorld, this,
                new MVector(0, 0, 0.25f), new MVector(0, 0, 0.25f));

            m_FluidEmitter.FileName = "radioactivefluid.fef";
            m_FluidEmitter.AllowFluidFrustumCulling = false;
        }


        // The oscillation starts with a trail phase of ParticleTrailEmitFrequency seconds.
        if (m_bOscilateEmission == true)
        {
            m_fEmitTime = ParticleTrailEmitFrequency; //emit trails first
            m_bEmitFluid = false;
        }
    }

    protected void UpdateExploding()
    {
        // factor below grows from 0 at the start of the phase to 1 at ExplodingDuration and drives
        // most magnitudes.
        m_ExplodingTime += MHelpers.DeltaTime;

        // When oscillating, the emission alternates: trail for 0.7 seconds, then fluid for 0.3.
        // Leaving the fluid phase stops fluid emission; leaving the trail phase inserts a break in
        // the trail.
        if (m_bOscilateEmission == true)
        {
            m_fEmitTime -= MHelpers.DeltaTime;

            if (m_bEmitFluid == true)
            {
                UpdateFluidEmitter();
                if (m_fEmitTime <= 0)
                {
                    m_fEmitTime = ParticleTrailEmitFrequency;
                    m_bEmitFluid = false;
                    if (m_FluidEmitter != null)
                        m_FluidEmitter.StopEmitting();
                    UpdateParticleTrail();
                }
            }
            else
            {
                UpdateParticleTrail();

                if (m_fEmitTime <= 0)
                {
                    m_fEmitTime = FluidEmitFrequency;
                    m_bEmitFluid = true;
                    if (m_ParticleTrail != null)
                        m_ParticleTrail.AddBreak();
                }
            }
        }
        else
        {
            UpdateFluidEmitter();
            UpdateParticleTrail();
        }

        // After 7 seconds the server explodes; clients wait for the explode message.
        if (m_ExplodingTime >= ExplodingDuration && MyWorld.IsServer) Explode();

        if (!MHelpers.IsDedicated())
        {
            // The loop starts once no more than 70000 units, as GetSize reports them, remain of
            // the start sound. The start sound is played while its position reads 0.
            if (bSoundLoopIsPlaying == false && SndStartSound.GetSize() - SndStartSound.GetCurrentPos() <= 70000)
            {
                //play the sound loop
                SndLoopSound.Play(SoundEmitter, MSoundFlags.LOOP, 0.6f);
                bSoundLoopIsPlaying = true;
            }
            else if (bSoundLoopIsPlaying == false && SndStartSound.GetCurrentPos() == 0)//play the sound start
            {
                SndStartSound.Play(SoundEmitter, MSoundFlags.DEFAULT, 0.6f);
            }
        }
        
        //update effects
        bool spawnLightning = false;
        // Lightning may spawn at most once every 0.5 seconds, and only for the tick that resets
        // the timer.
        if (MHelpers.Seconds - LastLightningTime > 0.5f)
        {
            LastLightningTime = MHelpers.Seconds;
            spawnLightning = true;
        }

        float baseForce = 500.0f; //base force
        float force;

        bool applyForcePulse = false;
        m_ForcePulseTime -= MHelpers.DeltaTime;
        // Pulses fire every 0.5 seconds; the pulse is applied near the end of this method.
        if (m_ForcePulseTime <= 0)
        {
            m_ForcePulseTime = m_ForcePulseInterval;
            applyForcePulse = true;
        }

        m_TorqueForcePulseTime -= MHelpers.DeltaTime;
        if (m_TorqueForcePulseTime <= 0)
        {
            m_TorqueForcePulseTime = m_TorqueForcePulseInterval;
        }

        //compute effect dimensions
        float factor = m_ExplodingTime / ExplodingDuration;
        // The pull range grows from 13 to 25 units. At 3.5 seconds factor is 0.5, giving 13 + 0.5
        // * 12 = 19. Actors are found only within 21 units, so later ranges beyond that reach no
        // one extra.
        float newRange = MinAttractDistance + factor * AttractDistanceMultiplier;

        bool shouldAttractActors = true;
        // After 6.4 seconds neither attraction nor pushing happens.
        if (m_ExplodingTime > 6.4f)
        {
            shouldAttractActors = false;
            m_bPushActorsAway = false;
        }

        if (shouldAttractActors == true)
        {
            List<MActor> EnumActors = MyWorld.EnumerateActorsInSphere(Location, 21.0f);
            // Sorting happens before the cap below is counted, so the sort order decides which
            // actors are affected when more are in reach than the cap allows.
            Destroyable.SortActors(EnumActors, Location, true, true);

            //wont attract more than MaxNumberOfObjectsAffectedByExplosions actors
            float nAttractedActors = 0.0f;
            foreach (MActor i in EnumActors)
            {
                if (i == this) continue;
                //dont affect the object that poped me, it will just disappear...
                if (whoDetonatedMe != -1)
                {
                    MNetworkActor tmpActor = MNetworkActor.FindFromID((ushort)whoDetonatedMe);
                    if (tmpActor != null && tmpActor == i) continue; //the attached who detonate me object
                }

                // Counts toward the cap: physics particles and players count 1,
                // DestroyableNotNetworked bodies 0.5, other bodies 1.
                if (nAttractedActors >= GameCore.MaxNumberOfObjectsAffectedByExplosions) break;

                force = baseForce;
                force *= factor;

                if (i is Effect_PhysicsParticles)
                {
                    ((Effect_PhysicsParticles)i).ApplyForceFrom(Location, 1.0f, false, false);
                    nAttractedActors++;
                    continue;
                }

                if (i is Effect_MultiTexPhysicsParticles)
                {
                    ((Effect_MultiTexPhysicsParticles)i).ApplyForceFrom(Location, 1.0f, false, false);
                    nAttractedActors++;
                    continue;
                }

                float distance = (i.Location - Location).Length();

                if (MyWorld.IsServer && i is PlayerBase)
                {
                    PlayerBase pBase = (PlayerBase)i;

                    if (pBase.IsDead() == false)
                    {
                        if (distance < 40.0f)
                        {
                            // The pull on a living player grows with distance. For example, at
                            // distance 10, range 19 and factor 0.5, the magnitude is 10 / 19 * 0.5
                            // * 800 ≈ 210.5, then scaled by DeltaTime in AffectLivingPlayer.
                            // Players 40 or more units away are skipped.
                            float magnitude = (distance / newRange * factor * 800);
                            AffectLivingPlayer(pBase, false, magnitude);

                            nAttractedActors++;
                            continue;
                        }
                        continue;
                    }
                }

                // Dead players, and players on clients, fall through to the physics body handling
                // here.
                MNxActor nxActor = i.GetNxActor();
                if (nxActor != null)
                {
                    if (i is PlayerBase) force *= 4.0f; //attract players harder

                    MVector actorLocation = i.Location;
                    if (nxActor != null) actorLocation = nxActor.Position;

                    //create the effect
                    if (ShowLightning == true)
                    {
                        // Next(3) < 2 gives a two in three chance per eligible actor within 13
                        // units.
                        if (spawnLightning == true && distance < 13.0f && MHelpers.random.Next(3) < 2)
                        {
                            new BlackLightningBoltFX(MyWorld, Location, actorLocation, 0.075f, i.mass);
                        }
                    }

                    //don't affect bodies until the pull effect starts
                    if (m_ExplodingTime > ExplodingAttractActorsDelay)
                    {
                        if (shouldAttractActors == true && distance < newRange)
                        {
                            if (i is DestroyableNotNetworked)
                            {
                                nAttractedActors += 0.5f;
                            }
                            else nAttractedActors += 1.0f;

                            // Sets a floor of 0.1 on distance, which keeps the falloff term (1 -
                            // distance / newRange) at or below 1.
                            if (distance < 0.1f) distance = 0.1f;

                            float factorMul = force;
                            if (i is Destroyable) factorMul *= ((Destroyable)i).GravityGrenadeForceMultiplier;

                            // Only the fluid term is scaled, so the size is 0.7 + 0.3 * (1 - d /
                            // R) * factorMul. For example, force 250, d 9.5 and R 19 give 0.7 +
                            // 0.3 * 0.5 * 250 = 38.2. The vector points from the actor toward the
                            // container.
                            MVector upwardsForce = ((Location - actorLocation).Normalized())
                                * (ParticleTrailEmitFrequency + FluidEmitFrequency * (1.0f - distance / newRange) * factorMul);

                            MVector dirVector = (Location - (i.Location)).Normalized();
                            if (i is RigidActor) upwardsForce *= ((RigidActor)i).GameImpulseCofficient;

                            if (i is Destroyable)
                                ((Destroyable)i).SetHeldActor(whoDetonatedMe);

                            //full blast after the initial delay
                            if (m_bPushActorsAway == true)
                            {
                                // In the push phase the vector is cut to a fifth and reversed
                                // below. Both phases scale by mass^0.6 (about 3.98 for mass 10),
                                // ForceMultiplier and 1.5.
                                upwardsForce *= 0.2f;

                                if (nxActor.ReadBodyFlag(MNxBodyFlag.Kinematic) == false)
                                {
                                    nxActor.AddForceAtPos(-upwardsForce * (float)Math.Pow(nxActor.Mass, 0.6f) * GameCore.ForceMultiplier * PullActorsMinDuration,
                                                        Location);
                                }
                            }
                            else
                            {
                                if (nxActor.ReadBodyFlag(MNxBodyFlag.Kinematic) == false)
                                {
                                    nxActor.AddForceAtPos(upwardsForce * (float)Math.Pow(nxActor.Mass, 0.6f) * GameCore.ForceMultiplier * PullActorsMinDuration,
                                                Location);
                                }
                            }

                            //do me too!
                            if ((nxCylinder != null) && nxCylinder.rigidBody.ReadBodyFlag(MNxBodyFlag.Kinematic) == false)
                            {
                                // Each affected body also pushes the container toward that body by
                                // 5.5 times the vector, in both phases.
                                nxCylinder.rigidBody.AddForce(upwardsForce * -5.5f * GameCore.ForceMultiplier);
                            }
                        }
                    }
                }
            }
        }

        if (nxCylinder != null)
        {
            //convert to preassure... this has to be done to avoid the grenade moving just because FPS go up/down
            if (applyForcePulse == true)
            {
                float nDuration = m_ExplodingTime / ExplodingDuration;
                // The pulse ramps from 50 to 600 over the phase and is tripled; at 3.5 seconds it
                // is (50 + 0.5 * 550) * 3 = 975. X and z are random in [-1, 1], and acceleration
                // mode makes it independent of the 300 mass.
                float fCurrentForce = m_MinForcePulse + nDuration * (m_MaxForcePulse - m_MinForcePulse);
                fCurrentForce *= 3.0f;

                if (nxCylinder.rigidBody.ReadBodyFlag(MNxBodyFlag.Kinematic) == false)
                {
                    nxCylinder.rigidBody.AddForce(new MVector(1 - (2 * (float)MHelpers.random.NextDouble()), 0, 1 - (2 * (float)MHelpers.random.NextDouble())) * fCurrentForce, MNxForceMode.ACCELERATION);
                }
            }
        }

        //switch to push phase
        if (m_bPushActorsAway == true)
        {
            // Push phases lead to pull phases lasting 1.5 to 2 seconds. Pull phases lead to push
            // phases lasting 1.0 to 1.3 seconds. The first push phase uses the initial
            // m_AffectActorsDuration of 1 second.
            if (MHelpers.Seconds - m_PushActorsTime > m_AffectActorsDuration)
            {
                m_PushActorsTime = MHelpers.Seconds;
                m_bPushActorsAway = false;
                m_AffectActorsDuration = PullActorsMinDuration + (float)MHelpers.random.NextDouble() * 0.5f;
            }
        }
        else //switch to pull phase
        {
            if (MHelpers.Seconds - m_PushActorsTime > m_AffectActorsDuration)
            {
                m_PushActorsTime = MHelpers.Seconds;
                m_bPushActorsAway = true;
                m_AffectActorsDuration = 1.0f + (float)MHelpers.random.NextDouble() * FluidEmitFrequency;
            }
        }

        //this seccures we're not pushing away once the exploding ends
        if (m_ExplodingTime > 5.5f)
        {
            // Past 5.5 seconds pushing stays off, so only pulling remains until attraction ends at
            // 6.4.
            m_bPushActorsAway = false;
        }

        // A short flash 3 units above the container, at an interval of ScaleSpeed(0.2).
        if (ShowLightning == true && MHelpers.Seconds - m_LightPulseTime > GameCore.ScaleSpeed(m_LightPulseInterval))
        {
            m_LightPulseTime = MHelpers.Seconds;

            MLight LightFlash = new MLight(MyWorld);
            LightFlash.Diffuse.Set(1.0f, 0.533f, 1.0f, 1.0f);
            LightFlash.Intensity = 1.75f;
            LightFlash.Range = 18.0f;
            LightFlash.AddKeyFrame(16.0f, LightFlash.Diffuse, 0.0f, 0.1f);
            LightFlash.LifeTime = 0.1f;
            LightFlash.Inside = this.Inside;
            LightFlash.Outside = this.Outside;
            LightFlash.Location = Location + 3.0f * MHelpers.VectorUp;
        }

        if (ShowLightning == true)
        {
            SpawnDistortionEffectTimer -= MHelpers.DeltaTime;
            if (SpawnDistortionEffectTimer < 0)
            {
                SpawnDistortionEffectTimer = SpawnDistortionEffectInterval;
                new GrenadeDistortionEffect(MyWorld, Location, objectID, 30.0f);
            }
        }

    }

    private void AffectLivingPlayer(PlayerBase ThePlayer, bool bPushAway, float fMagnitude)
    {
        // Points from the player to the container, reversed when pushing away; infinite psi raises
        // the magnitude 2.5 times.
        MVector FlyVec = (Location - ThePlayer.Location).Normalized();
        if (bPushAway == true) FlyVec = -FlyVec;

        if (ThePlayer.HasInfinitePsi())
        {
            fMagnitude *= 2.5f;
        }

        FlyVec *= fMagnitude * MHelpers.DeltaTime;

        // The change is per tick (scaled by DeltaTime) and added to the current velocity; a tenth
        // of it is also passed to stamina.
        ThePlayer.AffectRunningFastStamina(FlyVec / 10.0f);
        ThePlayer.Server_SetVelocity(ThePlayer.Velocity + FlyVec);
    }

    protected void Explode()
    {
        // Runs once per instance, and never after Shatter.
        if (Exploded == true || m_State == PlutoniumContainerState.Shattered) return;
        Exploded = true;

        GhostObject = true;

        m_bPushActorsAway = false;
        
        if (MyWorld.IsServer)
        {
            // Zero LifeTime also makes Server_TakeDamage ignore later hits.
            this.LifeTime = 0.0f;
            
            WriteMessageType(MSGID_PLUTONIUMCONTAINER_EXPLODE);

            if (nxCylinder != null)
            {
                nxCylinder.rigidBody.SetCollisionsEnabled(false);
                nxCylinder.Dispose();
                nxCylinder = null;
            }
        }
    
        SndStartSound.Stop();
        SndLoopSound.Stop();

        // Credits the explosion to the actor found for whoDetonatedMe, which stays -1 when no
        // network attacker was recorded.
        new Explosion(MyWorld, Location, MNetworkActor.FindFromID((ushort)whoDetonatedMe));

        //spawn debris
        if (!MHelpers.IsDedicated())
        {
            for (int i = 0; i < 5; ++i)
            {
                new PlutoniumContainerDebris(MyWorld, i, Location + DebrisSpawnLocation[i], DebrisSpawnVelocity[i]);
            }
        }

        MNxPhysics.EndNxUpdate();
        MNxPhysics.EndFxUpdate();

        if (m_FluidEmitter != null && m_FluidEmitter.m_Fluid != null)
        {
            // The fluid outlives the container by 14 seconds. A loaded fluid stops emitting, and
            // its first emitter is released.
            m_FluidEmitter.LifeTime = 14;

            if (m_FluidEmitter.m_Fluid.IsLoaded() == true)
            {
                m_FluidEmitter.Rate = 0;
                m_FluidEmitter.m_Fluid.ReleaseEmitter(m_FluidEmitter.Emitters[0]);
            }
        }
    }
    /// <summary>
    /// Key used for every precache call of this class.
    /// </summary>
    public static string ClassName = "PlutoniumContainer";

    /// <summary>
    /// Ids shared by server writers and client handlers; both sides must agree on these values.
    /// </summary>
    protected const byte MSGID_PLUTONIUMCONTAINER_ROTATION_MATRIX = 40;
    protected const byte MSGID_PLUTONIUMCONTAINER_STATE = 42;
    protected const byte MSGID_PLUTONIUMCONTAINER_EXPLODING_TIME = 43;
    protected const byte MSGID_PLUTONIUMCONTAINER_EXPLODE = 44;
    protected const byte MSGID_PLUTONIUMCONTAINER_SHATTER = 45;

    //Protected variables
    protected NxBox nxCylinder;

	private const float ExplodingAttractActorsDelay		= 1f;
    /// <summary>
    /// Length in seconds of the exploding phase before the server explodes the container; also the
    /// divisor that gives factor.
    /// </summary>
    private const float ExplodingDuration				= 7.0f;
    private const float ExplodingMass					= 300.0f;
    private const float PushActorsMinDuration			= 1.0f;
    /// <summary>
    /// Besides setting the minimum pull phase length, this multiplies every body force in
    /// UpdateExploding.
    /// </summary>
    private const float PullActorsMinDuration			= 1.5f; //The more it is the more pull it has
    private const float SpawnDistortionEffectInterval	= 0.5f;

    private const float AttractPlayerDuration = 2f;

    //particle trail and fluid emmitters, just play with the seed
    private const float ParticleTrailEmitFrequency = 0.7f;
    private const float FluidEmitFrequency = 0.3f;

    private float m_ExplodingTime;
    private float LastLightningTime;
    private float m_ForcePulseTime;
    private float m_TorqueForcePulseTime;

    //light pulse
    private float m_LightPulseTime;

    private float m_PushActorsTime;

    private float SpawnDistortionEffectTimer;

    private float m_fEmitTime;
    private bool m_bEmitFluid;
    private bool m_bOscilateEmission;


    PlutoniumContainerState m_State;

    Effect_PlutoniumContainerParticleTrail m_ParticleTrail;
    RadioactiveFluidSource m_FluidEmitter;

    /// <summary>
    /// Consecutive ticks the server body has slept; gates both transform copying and tick messages.
    /// </summary>
    int SleepingFrames;

    private const int numFireEffects = 8;


    private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "PlutiniumContainer.reb", false);
    private static ushort MaterialIndex = MNxPhysics.CreateMaterial(0.99f, 0.6f);

    private float NodeEmitLastTime;

    private static bool HasCached;

    private static MSound StaticStartSound = MPrecacher.PrecacheSound(ClassName, "plutonium_start.wav", false);
    private static MSound StaticLoopSound = MPrecacher.PrecacheSound(ClassName, "plutonium_loop.wav", false);



    private MSound SndStartSound = new MSound();
    private MSound SndLoopSound = new MSound();
    protected MSoundEmitter SoundEmitter = new MSoundEmitter();

    float m_ForcePulseInterval = 0.5f;
    float m_TorqueForcePulseInterval = 0.5f;
    float m_MinForcePulse = 50;
    float m_MaxForcePulse = 600;

    /// <summary>
    /// -1 means no countdown; any other value counts down in Tick.
    /// </summary>
    protected float m_ActivationTime = -1;

    float m_LightPulseInterval = 0.2f;

    private static float MinAttractDistance = 13.0f; //min range of explosion
    private static float AttractDistanceMultiplier = 12.0f;


    private bool m_bPushActorsAway = true;
    private float m_AffectActorsDuration = PushActorsMinDuration;

    //everything exept the particle trail and fluid is emmitted completly
    private bool ShowParticleTrail = true;
    private bool ShowFluid = true;
    private bool ShowLightning = true;

    protected static MVector impulseOffset = new MVector(0, 0.5f, 0);
    /// <summary>
    /// Network id of the actor that triggered the phase, or -1 when none is known.
    /// </summary>
    private int whoDetonatedMe = -1;

    //Dispatching related variables
    private Dictionary<MActor, MActor> m_PreviousAttachedActors = new Dictionary<MActor, MActor>();
    private Dictionary<MActor, MActor> m_CurrentAttachedActors = new Dictionary<MActor, MActor>();

    /// <summary>
    /// Eight offsets, of which Shatter and Explode read the first five; indexes pair with
    /// DebrisSpawnVelocity.
    /// </summary>
    private static MVector[] DebrisSpawnLocation = new MVector[]
    {
        new MVector(0.3f, -0.6f, 0f),
        new MVector(-0.3f, 0f, 0f),
        new MVector(0.3f, -0.65f, 0f),
        new MVector(-0.3f, -0.6f, 0f),
        new MVector(0.0f, 0.0f, 0.3f),
        new MVector(0.0f, 0.0f, -0.3f),
        new MVector(0.0f, -0.6f, 0.3f),
        new MVector(0.0f, 0.5f, -0.3f)
    };

    private static MVector[] DebrisSpawnVelocity = new MVector[]
    {
        new MVector(5.0f, 4.0f, 0f),
        new MVector(-5.0f, 4.0f, 0f),
        new MVector(5.0f, 5.0f, 0f),
        new MVector(-5.0f, 4.0f, 1f),
        new MVector(0.0f, 3.0f, 5f),
        new MVector(3.0f, 5.0f, 5f),
        new MVector(-4.0f, 2.0f, -6f),
        new MVector(-2.0f, 3.0f, 4f)
    };

    /// <summary>
    /// Client-only rotation blend state, set by ReadRotationMatrix and consumed by Tick.
    /// </summary>
    private bool m_InterpRotation;
    private float m_InterpRotationTotalTime;
    private float m_InterpRotationCurrentTime;
    private MMatrix m_InterpRotationTotalStep;

    /// <summary>
    /// Once-only guards for StartExploding, the sound loop and Explode.
    /// </summary>
    bool startedExploding;
    bool bSoundLoopIsPlaying;

    bool Exploded;


    #region API VALIDATED METHODS

    [Description("When set, the PlutoniumContainer counts down imediately and starts exploding.")]
    public float ActivationTime
    {
        get { return m_ActivationTime; }
        set
        {
            m_ActivationTime = value;
            // Exact comparison with -1 restores all effects. Any other value hides the trail,
            // fluid and lightning and also turns off breakage globally in GamePrefs, affecting
            // more than this container.
            if (m_ActivationTime == -1)
            {
                ShowParticleTrail = true;
                ShowFluid = true;
                ShowLightning = true;
            }
            else
            {
                GamePrefs.Instance.EnableBreakage = false;
                ShowParticleTrail = false;
                ShowFluid = false;
                ShowLightning = false;

            }
        }
    }
    #endregion

    /// <summary>
    /// Values travel over the network as ints in state messages, so the numbering must stay in step
    /// between server and clients.
    /// </summary>
    private enum PlutoniumContainerState
    {
        Dormant = 0,
        Exploding = 1,
        Shattered = 2,
    };
}

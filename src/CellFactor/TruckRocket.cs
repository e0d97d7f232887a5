/*
 * Simulates a straight-flying, physics-driven rocket whose body is built in the constructor.
 * Server_Init then places that body at the launch pose. On the server, each Tick copies the body's
 * state, applies constant forward thrust, and casts a ray along the next step; a hit ends the
 * lifetime. Disposal releases the trail, spawns an explosion credited to the creator with a random
 * explosion sound, and destroys the body. HDRRender adds a glow billboard behind the nose.
 */
using System.Windows.Forms;
using ScriptingSystem;
using System.ComponentModel;

namespace CellFactor {
	[Browsable(true)]
	public class TruckRocket : Destroyable {
		public static string ClassName = "TruckRocket";
		private static bool HasCached = false;
		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "BuggyMissile.reb");
		private static MSound[] StaticRocketExplosions = {
			MPrecacher.PrecacheSound(ClassName, "Duskhawker_rocketexplode1.wav", false),
			MPrecacher.PrecacheSound(ClassName, "Duskhawker_rocketexplode2.wav", false)
        };

		private static MMaterial CoronaTex = MPrecacher.PrecacheMaterial(ClassName, "Corona.xml");

		private Effect_HeliRocketParticleTrail m_ParticleTrail = null;
		private MNxActor physicalRocket = null;
		private MVector previousLocation = new MVector();
		public ushort CreatorID;
		private float LastEmitSmokeTime = 0;

		public static void Precache() {
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public TruckRocket(MWorld world) : base(world) {
			Precache();

			this.MyModel = new MModel();
			StaticModel.CreateNewInstance(this.MyModel);
			this.UpdateIndoorOutdoorState = false;
			this.Server_UseAdaptiveDegradation = false;

			if (this.MyWorld.IsServer) {
				// The rocket lives 5 seconds on the server unless the ray hits first.
				this.LifeTime = 5;
				this.SetNetworkTickRate(2.3f);
			}
			else {
				this.Client_DoesNetworkPrediction = true;
				this.Client_NetworkPredictionFactor = 0.4f;
			}
			this.GhostObject = false;

			MNxBodyDesc bodyDesc = new MNxBodyDesc();
			bodyDesc.AngularDamping = 0.05f;
			bodyDesc.LinearDamping = 0.0f;

			bodyDesc.Mass = 10f;

			MNxBoxShapeDesc boxShapeDesc = new MNxBoxShapeDesc();
			boxShapeDesc.Dimensions = new MVector(0.1f, 0.1f, 0.2f);
			boxShapeDesc.MaterialIndex = (ushort)1;
			boxShapeDesc.LocalPose = new MMatrix(new MMatrix(), new MVector(0,0,0));

			MNxActorDesc actorDesc = new MNxActorDesc();
			actorDesc.Body = bodyDesc;
			actorDesc.GlobalPose = new MMatrix(this.Rotation, this.Location);
			actorDesc.AddShapeDesc(boxShapeDesc);

			// The body is created at the actor's default pose; Server_Init must later move it to
			// the launch point.
			this.physicalRocket = MNxPhysics.CreateNxActor(actorDesc, this);
            this.physicalRocket.UserObject = this;
			this.physicalRocket.RaiseBodyFlag(MNxBodyFlag.NX_BF_DISABLE_GRAVITY);
			this.physicalRocket.AngularDamping = 0.26f;
			StaticModel.SetTransform(MHelpers.IdentityMatrix);
			this.CollisionFlags = COLLISION_FLAGS.COLLISION_WORLD;
			this.PhysicsFlags = PHYSICS_FLAGS.PHYSICS_COLLIDEWORLDONLY;

			m_ParticleTrail = new Effect_HeliRocketParticleTrail(this.MyWorld);
		}

		public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer) {
			switch (message) {
				case (byte)PacketType.PVF_LOCATION:
					if (!MHelpers.IsPlayback())
						this.Client_ReadLocation(packetBuffer, true, 0.2f);
					else
						this.Client_ReadLocation(packetBuffer, true, 0.05f);
					break;
				default:
					base.Client_HandleTickMessage(message, packetBuffer);
					break;
			}
		}

		public override string ToString() { return ""; }

		public override void Server_MakeTickMessages(MNetworkActorPackets packet) {
			this.WriteVelocity(packet.GetMessagePacket(PACKET_UNRELIABLE));
			this.WriteLocation(packet.GetMessagePacket(PACKET_UNRELIABLE));
		}

		public override MNxActor GetNxActor() {
			return this.physicalRocket;
		}

		public override void Tick() {
			// Clients get no rotation messages, so the nose is aimed along the velocity; the
			// server then overwrites this with the body's orientation.
			if (this.Velocity.Length() > 0f) {
				this.Rotation = MMatrix.LookTowards(this.Velocity.Normalized());
			}

			if (MHelpers.Seconds - this.LastEmitSmokeTime > 0.03f) {
				// A trail node is placed 1 unit behind the nose every 0.03 s. Unlike the
				// helicopter rocket, the trail is always created, so it needs no null check.
				MVector _pos = this.Location + this.Rotation.GetDir() * -1f;
				m_ParticleTrail.AddNode(_pos);
				this.LastEmitSmokeTime = MHelpers.Seconds;
			}


			if (this.MyWorld.IsServer) {
				this.Velocity = this.physicalRocket.LinearVelocity;
				this.Rotation = this.physicalRocket.Orientation;
				this.Location = this.physicalRocket.Position;

				// Constant acceleration of 900 × ForceMultiplier × 0.333 (about 300 ×
				// ForceMultiplier), with no speed cap.
				this.physicalRocket.AddForce(this.Rotation.GetDir() * 900f * GameCore.ForceMultiplier * 0.333f, MNxForceMode.NX_FM_Acceleration);

				MCollisionInfo info = new MCollisionInfo();
				// Passes IgnoreActor as the actor to skip, so the launching
				// vehicle cannot stop this rocket.
				if (this.MyWorld.CollisionCheckRay(
					this.IgnoreActor,
					this.Location,
					Location + Velocity * MHelpers.DeltaTime,
					MCheckType.CHECKTYPE_SOLID,
					info)) {
					// The ray covers one step of travel; any solid hit ends the rocket, and other
					// rockets are not excluded.
					this.LifeTime = 0;
				}
			}
			base.Tick();
		}

		public override bool CanTakeLocalDamage() {
            return false;
        }

        public void Server_Init(MVector location, MVector Direction, MVector velocity, MActor creator) {
			this.Location = location;
			this.Velocity = velocity;
			this.Rotation = MMatrix.LookTowards(Direction);
            // Copies the launch state into the physics body, which then drives all server motion.
            this.physicalRocket.Position = new MVector(Location);
            this.physicalRocket.LinearVelocity = new MVector(Velocity);
            this.physicalRocket.Orientation = new MMatrix(Rotation);
            

			if (creator is MNetworkActor) {
				this.CreatorID = ((MNetworkActor)creator).objectID;
			}
			// A pawn creator is ignored through GetOwnerToIgnore instead of directly.
			if (creator is Pawn) {
				this.IgnoreActor = ((Pawn)creator).GetOwnerToIgnore();
			}
			else {
				this.IgnoreActor = creator;
			}
		}

		protected override void DisposeResources() {
            m_ParticleTrail.IsAlive(false);
			// The trail is released with a 5 s lifetime instead of being destroyed with the
			// rocket.
			m_ParticleTrail.LifeTime = 5f;
			if (!this.MyWorld.IsUnloading) {
				new Explosion(this.MyWorld, this.Location, MNetworkActor.FindFromID(this.CreatorID));
				// Next(2) returns 0 or 1, choosing one of the two explosion sounds.
				StaticRocketExplosions[MHelpers.random.Next(2)].Play(this.Location, this.Velocity, 2500, MSoundFlags.S3D_NORMAL, 1);
			}

			if (this.physicalRocket != null) {
                MNxPhysics.DestroyNxActor(this.physicalRocket);
                this.physicalRocket = null;
			}
			base.DisposeResources();
		}

		public override void Server_MakeSpawnMessages() {
			WriteMessageType((int)PacketType.PVF_VELOCITY, PACKET_SPAWN);
			WriteVector(this.Velocity, PACKET_SPAWN);

			WriteMessageType((int)PacketType.PVF_LOCATION, PACKET_SPAWN);
			WriteVector(this.Location, PACKET_SPAWN);
		}

        public override void Touched(MActor other, MCollisionInfo info)
        {
        }

        public override void HDRRender(MCamera camera)
        {
            base.HDRRender(camera);

            // Draws a 0.1-sized additive billboard in colour (200, 120, 50), 0.38 units behind the
            // nose.
            MFXManager.QueueShadedBillBoard(camera, this.Location - this.Rotation.GetDir() * 0.38f, 0.1f, MHelpers.ColorFromRGBA(200, 120, 50, 255), TruckRocket.CoronaTex, MBlendMode.ADD, MBlendMode.INVSRCCOLOR);
        }
    }
}

/*
 * Simulates a homing helicopter rocket. On the server it starts as a kinematic projectile that
 * spirals around its flight line and switches to a physics body once GetNxActor is called, a solid
 * is within 20 units ahead, or a target vehicle is found. Server_Init must run before the first
 * server Tick, because the spiral step subtracts LastCircularOffset, which Server_Init sets. Each
 * side plays the looping sound and emits the trail and flame spray. When the rocket is disposed,
 * it spawns an explosion credited to whoever shot it down, or else to its creator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ScriptingSystem;
using System.ComponentModel;

namespace CellFactor {
	[Browsable(true)]
	public class HeliRocket : Destroyable {
		public static string ClassName = "HeliRocket";
		/// <summary>
		/// Guard for Precache; MPrecacher.Precache returns the updated flag, so repeated
		/// constructions reuse the cached assets.
		/// </summary>
		private static bool HasCached = false;
		private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "DuskHawkerMissile.reb");
		private static int nNumRocketSounds = 0;
		private static MSound[] StaticRocketSounds = {
			MPrecacher.PrecacheSound(ClassName, "rocketloop1.wav", false),
			MPrecacher.PrecacheSound(ClassName, "rocketloop2.wav", false)
        };

        /// <summary>
        /// Stays null on dedicated servers, so every use of it is null-checked.
        /// </summary>
        private Effect_HeliRocketParticleTrail m_ParticleTrail = null;
        /// <summary>
        /// Null while the rocket flies kinematically; once GenerateRocket creates it, Tick copies
        /// velocity, rotation and location from it instead of integrating them.
        /// </summary>
        private MNxActor physicalRocket = null;
		private MVector previousLocation = new MVector();
		public ushort CreatorID;
		/// <summary>
		/// Set by GetNxActor so that the physics body is created on the next server Tick rather
		/// than inside the caller.
		/// </summary>
		private bool CallGenerateRocket = false;
		private float LastEmitSmokeTime = 0;
		private float RocketBeenAlive = 0;
		/// <summary>
		/// The spiral offset last added to Location; Tick subtracts it before adding the new one,
		/// so the rocket orbits its path rather than drifting.
		/// </summary>
		private MVector LastCircularOffset = null;
		/// <summary>
		/// Phase step of a quarter turn; with offsets 0 to 3, four rockets sit at four evenly
		/// spaced points of the spiral.
		/// </summary>
		private int TimingOffset = 0;
		private MSoundEmitter RocketEmitter = new MSoundEmitter();
		public MSound SndRocketSound = new MSound();

		private bool bPlayRocketSound = false;
		/// <summary>
		/// Set once the look-ahead ray hits; from then on the spiral stops and the look-ahead check
		/// is skipped.
		/// </summary>
		private bool strikeSplit = false;

		private float EmitSmokeTimer = 0;

		/// <summary>
		/// The attacker whose bullet destroyed the rocket; DisposeResources credits the explosion
		/// to it instead of the creator.
		/// </summary>
		private MActor killer = null;

		public static void Precache() {
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		/// <summary>
		/// The seek sphere is centred this far ahead with the same radius, so it covers 0 to 80
		/// units in front of the nose.
		/// </summary>
		private float HeatSeakRadius = 40f;
		private float HeatSeakStrength = 38f;
		public HeliRocket(MWorld world) : base(world) {
			Precache();

			this.MyModel = new MModel();
			StaticModel.CreateNewInstance(this.MyModel);
			this.UpdateIndoorOutdoorState = false;
			this.Server_UseAdaptiveDegradation = false;

			// The server alone owns lifetime and physics, while clients predict motion from the
			// network updates.
			if (this.MyWorld.IsServer) {
				this.LifeTime = 7;
				this.SetNetworkTickRate(2.3f);
			}
			else {
				this.Client_DoesNetworkPrediction = true;
				this.Client_NetworkPredictionFactor = 0.4f;
			}

			// Recomputed on every construction; with two sounds, Next returns 0 or 1, so each
			// rocket picks one loop at random.
			nNumRocketSounds = HeliRocket.StaticRocketSounds.GetLength(0);
			this.SndRocketSound.Clone(HeliRocket.StaticRocketSounds[MHelpers.random.Next(nNumRocketSounds)]);

            this.GhostObject = false;
			StaticModel.SetTransform(MHelpers.IdentityMatrix);
			this.CollisionFlags = COLLISION_FLAGS.COLLISION_WORLD;
			this.PhysicsFlags = PHYSICS_FLAGS.PHYSICS_COLLIDEWORLDONLY;

			if (!MHelpers.IsDedicated()) {
				m_ParticleTrail = new Effect_HeliRocketParticleTrail(this.MyWorld);
			}
		}

		public override float GravityGrenadeForceMultiplier { get { return 3f; } }
		public override string ToString() { return ""; }

		public override void Server_MakeTickMessages(MNetworkActorPackets packet) {
			this.WriteVelocity(packet.GetMessagePacket(PACKET_UNRELIABLE));
			this.WriteLocation(packet.GetMessagePacket(PACKET_UNRELIABLE));
		}

		public override void PostRender(MCamera camera) {
			base.PostRender(camera);
		}

		public override MNxActor GetNxActor() {
			// On the first call this still returns null; the body only exists after the next
			// server Tick runs GenerateRocket.
			CallGenerateRocket = true;
			return this.physicalRocket;
		}

		public void GenerateRocket() {
			// Idempotent, because Tick may request the body from several branches in the same
			// frame.
			if (physicalRocket != null) return;
			MNxBodyDesc bodyDesc = new MNxBodyDesc();
			bodyDesc.AngularDamping = 0.05f;
			bodyDesc.LinearDamping = 0.0f;

			bodyDesc.Mass = 10f;

			MNxBoxShapeDesc boxShapeDesc = new MNxBoxShapeDesc();
			boxShapeDesc.Dimensions = new MVector(0.1f, 0.1f, 0.2f);
			boxShapeDesc.MaterialIndex = (ushort)0;

			MNxActorDesc actorDesc = new MNxActorDesc();
			actorDesc.Body = bodyDesc;
			actorDesc.GlobalPose = new MMatrix(this.Rotation, this.Location);
			actorDesc.AddShapeDesc(boxShapeDesc);

			this.physicalRocket = MNxPhysics.CreateNxActor(actorDesc, this);
            this.physicalRocket.UserObject = this;

			this.physicalRocket.RaiseBodyFlag(MNxBodyFlag.NX_BF_DISABLE_GRAVITY);
			this.physicalRocket.AngularDamping = 0.5f;
			// The body starts from the kinematic velocity, rotation and location, so the switch
			// keeps the rocket's current motion.
			this.physicalRocket.LinearVelocity = new MVector(this.Velocity);
			this.physicalRocket.Orientation = new MMatrix(this.Rotation);
			this.physicalRocket.Position = new MVector(this.Location);
		}

		public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer) {
			switch (message) {
				case (byte)PacketType.PVF_LOCATION:
					// Uses a smoothing value of 0.2 in live play and 0.05 during playback.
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
		public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount) {
			// Only bullets can shoot the rocket down; every other damage type is ignored.
			if (damageType == DamageType.BULLET) {
				this.LifeTime = 0;
				killer = Attacker;
			}
		}

		public override void Tick() {
			this.RocketBeenAlive += MHelpers.DeltaTime;
			if (this.MyWorld.IsServer) {
				if (this.CallGenerateRocket) {
					this.GenerateRocket();
				}

				if (physicalRocket != null) {
					// After the body exists, physics drives the motion and the actor mirrors it.
					this.Velocity = this.physicalRocket.LinearVelocity;
					this.Rotation = this.physicalRocket.Orientation;
                    this.Location = this.physicalRocket.Position;
				}

				if (this.strikeSplit == false) {
					if (this.physicalRocket == null) {
						// Removes the last offset and adds the new one. Both axes are divided by
						// 3, so the rocket circles at radius 1/3 around its line, at 6 rad/s (one
						// turn in about 1.05 s).
						this.Location -= this.LastCircularOffset;
						this.LastCircularOffset = new MVector(0, 0, 0);
						this.LastCircularOffset += this.Rotation.GetRight() *
							((float)Math.Sin((MHelpers.Seconds * 6) + ((Math.PI / 2) * (this.TimingOffset))) / 3) +
							this.Rotation.GetUp() *
							((float)Math.Cos((MHelpers.Seconds * 6) + ((Math.PI / 2) * (this.TimingOffset))) / 3);
						this.Location += this.LastCircularOffset;
					}
				}

				// Thrust applies only below 70. In kinematic mode the drag line sits inside the
				// same check, so above 70 the velocity is left unchanged.
				if (this.Velocity.Length() < 70) {
					if (this.physicalRocket != null) {
						this.physicalRocket.AddForce(this.Rotation.GetDir() * 500f * GameCore.ForceMultiplier * 0.333f, MNxForceMode.NX_FM_Acceleration);
					} else {
						// Worked example at dt 0.02 from rest: thrust adds 10, then drag subtracts
						// 10×0.02×5 = 1, giving 9.
						this.Velocity += this.Rotation.GetDir() * 500f * MHelpers.DeltaTime;
						this.Velocity += -this.Velocity * MHelpers.DeltaTime * 5f;
					}
				}

				if (this.physicalRocket == null) {
					this.Location += (this.Velocity * MHelpers.DeltaTime);
				}

				MCollisionInfo info = new MCollisionInfo();
				if (this.strikeSplit == false &&
					this.MyWorld.CollisionCheckRay(
					this.IgnoreActor,
					this.Location,
					Location + Rotation.GetDir() * 20,
					MCheckType.CHECKTYPE_SOLID,
					info) && !(info.touched is HeliRocket)) {
					if (this.physicalRocket == null) {
						this.GenerateRocket();
					}

					if (this.physicalRocket != null) {
						// The impulse is the spiral offset times 200 (magnitude about 66.7), which
						// pushes the rocket sideways off its line as the salvo splits.
						this.physicalRocket.AddForce(this.LastCircularOffset * 200f, MNxForceMode.NX_FM_Impulse);
					}

					this.strikeSplit = true;
				}


				bool heatseak = false;
				MVector GotoPosition = new MVector();
				// Seeking starts after 0.4 s of flight or after the split, so that a fresh salvo
				// first clears its launcher.
				if (this.strikeSplit || this.RocketBeenAlive > 0.4f) {
					List<MActor> actors = this.MyWorld.EnumerateActorsInSphere(this.Location + this.Rotation.GetDir() * HeatSeakRadius, HeatSeakRadius);
					float lastradi = 10000;
					foreach (MActor mactor in actors) {
						if (mactor is Vehicle && mactor != this.IgnoreActor &&
							!(mactor is CFTruck) &&
							(mactor as Vehicle).HasAnyPassengers()) {

							// Aims 1.5 units below the vehicle along its up axis.
							MVector pos = mactor.Location - mactor.Rotation.GetUp() * 1.5f;
							float radi = (pos - this.Location).Length();
							// A candidate must be closer than the best so far and within about
							// 36.9° of the heading (dot above 0.8), and the visibility ray must
							// pass. The nearest such vehicle wins.
							if (radi < lastradi && ((pos - this.Location).Normalized().Dot(this.Rotation.GetDir())) > 0.8f) {
								if (this.IsActorVisible(mactor)) {
									GotoPosition = new MVector(pos);
									heatseak = true;
									lastradi = radi;
								}
							}
						}
					}
				}

				if (heatseak) {
					if (this.physicalRocket == null) {
						this.GenerateRocket();
					}
					if (this.physicalRocket != null) {
						MVector _dir = (GotoPosition - this.Location).Normalized();
						// The torque turns the nose toward the target, and a force of 38×40 = 1520
						// (scaled like the thrust) pulls the rocket toward it.
						this.physicalRocket.AddTorque((this.Rotation.GetDir().cross(_dir) * HeatSeakStrength), MNxForceMode.NX_FM_Acceleration);
						MVector _resultant = (_dir * HeatSeakStrength * 40);
						this.physicalRocket.AddForce(_resultant * GameCore.ForceMultiplier * 0.333f, MNxForceMode.NX_FM_Acceleration);
					}
				}

				info = new MCollisionInfo();
				{
					// The ray spans only the distance the rocket will travel next step, so a hit
					// here means impact. Setting LifeTime to 0 ends the rocket and leads to
					// DisposeResources.
					if (this.MyWorld.CollisionCheckRay(
						this.IgnoreActor,
						this.Location,
						Location + Velocity * MHelpers.DeltaTime,
						MCheckType.CHECKTYPE_SOLID,
						info) && !(info.touched is HeliRocket)) {
						this.LifeTime = 0;
					}
					info.actualDistance = 0;
				}

			}

			this.RocketEmitter.Update3DParameters(this.Location, MHelpers.NullVector, 1500);
			if (!this.bPlayRocketSound) {
				this.bPlayRocketSound = true;
				// Started once and looped; the emitter is moved to the rocket every tick.
				this.SndRocketSound.Play(this.RocketEmitter, MSoundFlags.S3D_LOOPED, 1);
			}

			// Trail nodes are laid every 0.03 s, 0.7 units behind the nose, after the first 0.1 s
			// of flight.
			if (MHelpers.Seconds - this.LastEmitSmokeTime > 0.03f && this.RocketBeenAlive > 0.1f) {
				MVector _pos = this.Location + this.Rotation.GetDir() * -0.7f;
				if (m_ParticleTrail != null)
					m_ParticleTrail.AddNode(_pos);
				this.LastEmitSmokeTime = MHelpers.Seconds;
			}

			this.EmitSmokeTimer -= MHelpers.DeltaTime;

			// A countdown timer spawns a flame spray every 0.02 s, independent of the trail
			// timing.
			if (this.EmitSmokeTimer < 0f && this.RocketBeenAlive > 0.1f) {
				this.EmitSmokeTimer = 0.02f;
				new FlameSpray(this.MyWorld, this.Location + this.Rotation.GetDir() * -0.7f, this.Velocity, 0.1f);
			}

			base.Tick();
		}

		private bool IsActorVisible(MActor actor) {
			MCollisionInfo info = new MCollisionInfo();
			// Solid hits, including vehicles, block the line of sight; the ray skips IgnoreActor.
			if (this.MyWorld.CollisionCheckRay(this.IgnoreActor, this.Location, actor.Location, MCheckType.CHECKTYPE_SOLID_BLOCKING_VEHICLES, info)) {
				return false;
			}
			return true;
		}

		public void Server_Init(MVector location, MVector Direction, MVector velocity, int timingOffset, MActor creator) {
			this.Location = new MVector(location);
			this.Velocity = new MVector(velocity);
			this.TimingOffset = timingOffset;
			this.Rotation = MMatrix.LookTowards(Direction);

			this.LastCircularOffset = new MVector(0, 0, 0);
			// The phase starts at 2.4 plus the quarter-turn offset, and the offset is added
			// immediately, so Tick's first subtraction has something to remove.
			this.LastCircularOffset += this.Rotation.GetRight() *
				((float)Math.Sin(2.4f + ((Math.PI / 2) * (this.TimingOffset))) / 3) +
				this.Rotation.GetUp() *
				((float)Math.Cos(2.4f + ((Math.PI / 2) * (this.TimingOffset))) / 3);
			this.Location += this.LastCircularOffset;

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
            if (m_ParticleTrail != null)
            {
                // The trail is released with a 5 s lifetime instead of being destroyed with the
                // rocket.
                m_ParticleTrail.IsAlive(false);
				m_ParticleTrail.LifeTime = 5f;
            }

			// No explosion is spawned while the world unloads.
			if (!this.MyWorld.IsUnloading) {
				MNetworkActor actor;
				if (this.killer != null) {
					// The cast requires the recorded bullet attacker to be an MNetworkActor.
					actor = (MNetworkActor)this.killer;
				} else {
					actor = MNetworkActor.FindFromID(this.CreatorID);
				}
				new HeliRocketExplosion(this.MyWorld, this.Location, actor);
			}

			if (this.physicalRocket != null) {
                MNxPhysics.DestroyNxActor(this.physicalRocket);
                this.physicalRocket = null;
			}
			this.SndRocketSound.Dispose();
			this.RocketEmitter = null;
			base.DisposeResources();
		}

		public override void Server_MakeSpawnMessages() {
			WriteMessageType((int)PacketType.PVF_VELOCITY, PACKET_SPAWN);
			WriteVector(this.Velocity, PACKET_SPAWN);

			WriteMessageType((int)PacketType.PVF_LOCATION, PACKET_SPAWN);
			WriteVector(this.Location, PACKET_SPAWN);

			WriteMessageType((int)PacketType.PVF_ROTATION, PACKET_SPAWN);
			// Only the direction is sent, and only at spawn; tick messages carry velocity and
			// location alone.
			WriteVector(this.Rotation.GetDir(), PACKET_SPAWN);
		}
	}
}

/*
 * Two thrown grenade actors share one pattern: the server simulates them, clients predict them,
 * and each sends velocity and location only when they have changed by more than a threshold.
 * Grenade makes a physics sphere on its first server tick and copies its location and velocity
 * every tick. Within a time window it pulls nearby physics bodies and living players toward
 * itself, fires random lightning, and moves a small state number through start, loop and end
 * sounds. When disposed, it explodes. ImpactGrenade leaves a trail and smoke, and on the server a
 * touch sets its LifeTime to zero so that its DisposeResources spawns the explosion.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using ScriptingSystem;

namespace CellFactor
{
	/// <summary>
	/// Gravity grenade: its pull starts on the server once LifeTime falls below MinimumLifeTime or
	/// a physics gun has held it, while clients run the pull every tick.
	/// </summary>
	[Browsable(true)]
	public class Grenade : Destroyable
	{
		public static string ClassName = "Grenade";
		private static bool HasCached = false;
		/// <summary>
		/// Model and sounds are precached once per class under ClassName; each instance clones the
		/// sounds into its own MSound fields in the constructor.
		/// </summary>
		private static MModel StaticModel = MPrecacher.PrecacheModel(Grenade.ClassName, "GravityGrenade.reb", false);
		private static MSound GrenadeBounce = MPrecacher.PrecacheSound(Grenade.ClassName, "grenadebounce.wav", false); 
		private static MSound ActiveStart = MPrecacher.PrecacheSound(Grenade.ClassName, "GravityGrenade_energy_start.wav", false);
		private static MSound ActiveLoop = MPrecacher.PrecacheSound(Grenade.ClassName, "GravityGrenade_energy_loop.wav", false);
		private static MSound ActiveEnd = MPrecacher.PrecacheSound(Grenade.ClassName, "GravityGrenade_energy_end.wav", false);
		private static MSound ActiveBeep = MPrecacher.PrecacheSound(Grenade.ClassName, "GravityGrenade_activeloop.wav", false);
		private static MSound BlowUp = MPrecacher.PrecacheSound(Grenade.ClassName, "GravityGrenade_explosion.wav", false);
		/// <summary>
		/// Guards Precache so the model transform and the physics material are set up only once for
		/// all grenades.
		/// </summary>
		private static bool initStatics = false;
		
		
		/// <summary>
		/// The constructor calls this, so TokMatID exists before the first server Tick passes it to
		/// the NxSphere.
		/// </summary>
		public static void Precache()
		{
			if (!initStatics)
			{
				HasCached = MPrecacher.Precache(ClassName, HasCached);
				Grenade.StaticModel.SetTransform( MHelpers.IdentityMatrix);
				TokMatID = MNxPhysics.CreateMaterial(0.9999f,0.31f);
				// The material ID is kept as a ushort but is cast to int here.
				MNxPhysics.SetMaterialProperties((int)TokMatID, 7.0f, 0.5f);
				initStatics = true;
			}
		}

		/// <summary>
		/// These IDs must match the cases in Client_HandleTickMessage and
		/// Client_HandleSpawnMessage.
		/// </summary>
		protected const byte MSGID_GRENADE_BOUNCE = 35;
		protected const byte MSGID_GRENADE_SET_CREATOR_ACTOR_ID = 37;
		private const float AREA_OF_EFFECT = 20.0f;
		/// <summary>
		/// Players are pulled from 25 units away, which is 5 more than the 20-unit radius for other
		/// bodies.
		/// </summary>
		private const float AREA_OF_EFFECT_FOR_PLAYERS = AREA_OF_EFFECT+5.0f;
		private const float MIN_PLAYER_PULL = 0.0f;
		private const float PLAYER_PULL_MAGNIFIER = 2.4f;
		/// <summary>
		/// Base impulse for each non-player body; it is multiplied by 4 for Player and by a
		/// Destroyable's GravityGrenadeForceMultiplier.
		/// </summary>
		private const float GravityForceAmount = 80.0f;

		private const float SpawnDistortionEffectInterval = 1.0f;

		private MSound SndGrenadeBounce = new MSound();
		private MSound SndActiveStart = new MSound();
		private MSound SndActiveLoop = new MSound();
		private MSound SndActiveEnd = new MSound();
		private MSound SndActiveBeep = new MSound();
		private MSound SndBlowUp = new MSound();
		/// <summary>
		/// -1 means no creator. Tick checks for it before looking the creator up, and it is cast to
		/// ushort when sent or looked up.
		/// </summary>
		private int m_CreatorActorID = -1;

		private NxSphere tokSphere;
		private float RotCounter;
		private MVector previousLocation = new MVector();
		protected MSoundEmitter GrenadeEmitter = new MSoundEmitter();
		private static ushort TokMatID;
		

		private bool bPlayLoop;
		private bool bPlayEnd;
		/// <summary>
		/// 0 idle, 1 starting, 2 running, 3 ending. Tick moves 0 to 1 and then to 2,
		/// DisposeResources sets 3, and UpdateSounds turns 3 back to 0.
		/// </summary>
		private int GravGrenadeState = 0;
		private float fFadeOutVolume = 1.0f;
		private float fFadeInVolume;
		private float fElapsedFadeTime;
		private float PreviousLifeTime;

		/// <summary>
		/// The timer loses DeltaTime each Tick, so the first distortion effect fires once 0.7
		/// seconds have gone by, then every SpawnDistortionEffectInterval.
		/// </summary>
		private float SpawnDistortionEffectTimer = 0.7f; // Start up a grenade immediately forcing a burst.
		
		/// <summary>
		/// Precache must run before the model instance is made. The server gets a lifetime and
		/// physics flags, clients get prediction, and both start the looping beep at once.
		/// </summary>
		public Grenade ( MWorld world ) : base ( world )
		{
			Grenade.Precache();
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);

			UpdateIndoorOutdoorState = true;

			if (MyWorld.IsServer)
			{
				LifeTime = 3.25f;
				SetNetworkTickRate(3.0f);

				CollisionFlags = COLLISION_FLAGS.RigidBodyCollision;
				PhysicsFlags = (PHYSICS_FLAGS)(PHYSICS_FLAGS.HasGravity); 
			}
			else 
			{				
				this.CollisionFlags = COLLISION_FLAGS.RigidBodyCollision;
				PhysicsFlags = (PHYSICS_FLAGS)(PHYSICS_FLAGS.NonServerFalloff); 

				// do client side prediction
				this.Client_DoesNetworkPrediction = true;
				this.Client_NetworkPredictionFactor = 0.4f;
			}

			Server_UseAdaptiveDegradation = false;
			
			ShadowType = Shadows.OFF;

			SndGrenadeBounce.Clone(GrenadeBounce);
			SndActiveStart.Clone(ActiveStart);
			SndActiveLoop.Clone(ActiveLoop);
			SndActiveEnd.Clone(ActiveEnd);
			SndActiveBeep.Clone(ActiveBeep);
			
			SndActiveBeep.Play(GrenadeEmitter, MSoundFlags.Looping, 1.0f);
		}
		/// <summary>
		/// Stores the creator ID. On the server it also writes a tick message, so clients set the
		/// same ID in Client_HandleTickMessage.
		/// </summary>
		public void SetCreator(MNetworkActor TheCreator)
		{
			m_CreatorActorID = TheCreator.objectID;

			if (MyWorld.IsServer)
			{
				WriteMessageType(MSGID_GRENADE_SET_CREATOR_ACTOR_ID);
				WriteNetworkActorID ((ushort)m_CreatorActorID);
			}
		}

		/// <summary>
		/// Last-sent values live in the packet, so each check compares against what clients last
		/// got. Small changes are skipped, and updates go out unreliably.
		/// </summary>
		public override void Server_MakeTickMessages(MNetworkActorPackets packet)
		{
			bool bSentVelocity = false;
			bool bSentLocation = false;

			if (this.Velocity != packet.m_LastSentVelocity)
			{
				if ((this.Velocity - packet.m_LastSentVelocity).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_VELOCITY_THRESHOLD)
				{
					packet.m_LastSentVelocity = this.Velocity;
					bSentVelocity = true;
				}
			}
			if (this.Location != packet.m_LastSentLocation)
			{
				if ((this.Location - packet.m_LastSentLocation).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_LOCATION_THRESHOLD)
				{
					packet.m_LastSentLocation = this.Location;
					bSentLocation = true;
				}
			}


			// Send the special update packets.
			if (bSentVelocity)
			{
				this.WriteVelocity (packet.GetMessagePacket(PACKET_UNRELIABLE));
			}
			if (bSentLocation)
			{
				this.WriteLocation (packet.GetMessagePacket(PACKET_UNRELIABLE));
			}
		}
		
		private float LastLightningTime =0;
		
		/// <summary>
		/// State 1 lasts a single tick, because Tick moves it to 2 on the next call. So the start
		/// sound plays once and the crossfade logic runs from then on.
		/// </summary>
		private void UpdateSounds()
		{
			switch(GravGrenadeState)
			{
				case 0:
					return;
				case 1:
					bPlayLoop = false;
					bPlayEnd = false;
					this.SndActiveStart.Play(GrenadeEmitter,0,1.0f);
					break;
				case 2:
					// Once the start sound is within 70500 (in GetSize/GetCurrentPos units) of its
					// end, the loop starts at zero volume and the crossfade clock starts.
					if( bPlayLoop == false && (SndActiveStart.GetSize() - SndActiveStart.GetCurrentPos()) <= 70500)
					{
						fFadeOutVolume = 1.0f;
						fFadeInVolume = 0.0f;
						fElapsedFadeTime = MHelpers.Seconds;
						bPlayLoop = true;
						SndActiveLoop.Reset();
						SndActiveLoop.Play(GrenadeEmitter,MSoundFlags.Looping,0.0f);
					}

					if(bPlayLoop && fFadeInVolume <= 1.0f)
					{
						// Fades at 25 per second, so the crossfade takes 0.04 seconds. For
						// example, 0.02 seconds in, both volumes are 0.5.
						float fDeltaFade = (MHelpers.Seconds - fElapsedFadeTime) * 25.0f;
						fFadeOutVolume = 1.0f - fDeltaFade;
						fFadeInVolume = 0.0f + fDeltaFade;
						if(fFadeInVolume > 1.0f)
							fFadeInVolume = 1.0f;
						if(fFadeOutVolume < 0.0f)
							fFadeOutVolume = 0.0f;
						SndActiveStart.SetVolume(fFadeOutVolume);
						SndActiveLoop.SetVolume(fFadeInVolume);
					}
					break;
				// Stops all active sounds. bPlayEnd makes the end sound play only once, and
				// setting the state back to 0 makes later calls do nothing.
				case 3:
					SndActiveStart.Stop();
					SndActiveLoop.Stop();
					SndActiveBeep.Stop();

					if(!bPlayEnd)
					{
						this.SndActiveEnd.Play(GrenadeEmitter,0,1.0f);
						bPlayEnd = true;
					}

					GravGrenadeState = 0;
					break;
			}
		}

		/// <summary>
		/// The server builds and syncs the physics sphere, then both sides spin the model, update
		/// sounds, run the pull when allowed, and spawn distortion effects.
		/// </summary>
		public override void Tick ()
		{
			float ActualForce = GravityForceAmount;
		
			if (MyWorld.IsServer)
			{
				if (!HasTicked)
				{
					tokSphere = new NxSphere();
					// The sphere radius is 0.6 of the length of the model's world bounding-box
					// max, and the sphere uses the shared TokMatID material.
					tokSphere.Create (this, StaticModel.GetWorldBBoxMax().Length()*0.6f, AREA_OF_EFFECT, TokMatID);
					tokSphere.Location = Location;
					tokSphere.Velocity = Velocity;
					
					// Turns on continuous collision detection for the sphere's rigid body.
					MNxPhysics.CreateCCDFromActor(tokSphere.rigidBody);
				}

				// Synch with the NX scene.
				this.Location = tokSphere.Location;
				this.Velocity = tokSphere.Velocity;

				// While held, the lifetime is raised to 30 seconds. On release it drops to 1.35,
				// and being held also lets the pull run.
				bool bIsHeld = IsHeldByPhysicsGun();
				if (bIsHeld)
				{
					if (!HasBeenHeldByPhysicsGun)
					{
						HasBeenHeldByPhysicsGun = true;
						LifeTime = 30.0f;
					}
				}
				else
				{
					if (HasBeenHeldByPhysicsGun)
					{
						HasBeenHeldByPhysicsGun = false;
						LifeTime = 1.35f;
					}
				}
				PreviousLifeTime = LifeTime;
			}
			
			// Check if we are moving at a fairly high rate of speed since the last frame.
			if (((this.Location - previousLocation).Length() / MHelpers.DeltaTime) > 6.0f)
			{
				// Speed is distance moved divided by DeltaTime. Above 6 units per second,
				// RotCounter grows by 6 per second, and each axis spins at its own ratio.
				RotCounter += MHelpers.DeltaTime*6.0f;
			}
			Rotation.SetRotations(RotCounter, RotCounter*-0.75f, RotCounter*1.1f);
			Location.Copy(previousLocation);
			
			base.Tick ();

			GrenadeEmitter.Update3DParameters(Location,MHelpers.NullVector,2500);

			UpdateSounds();

			// Handle Lightning effects, and attract other objects.
			bool bIsLightningTime = false;
			// Lightning is rolled at most once every 0.1 seconds, and that one flag serves both
			// players and objects.
			if ((MHelpers.Seconds - LastLightningTime) > 0.1f)
			{
				LastLightningTime = MHelpers.Seconds;
				bIsLightningTime = true;
			}

			bool bLightningOccurred=false;

			// Local function vars:
			System.Collections.Generic.List<MActor> AffectedActors;
			const float MinimumLifeTime = 2.5f;

			// Clients always run this branch. The server runs it only late in the lifetime or
			// after a physics gun has held the grenade.
			if (!MyWorld.IsServer || LifeTime < MinimumLifeTime || HasBeenHeldByPhysicsGun == true)
			{
				if (GravGrenadeState == 0)
				{
					GravGrenadeState = 1; // Starting
				}
				else
				{
					GravGrenadeState = 2; // Running
				}
				AffectedActors = MyWorld.EnumerateActorsInSphere(Location, 21.0f);
				// The list is sorted before the loop, so the cap below keeps the first actors in
				// sorted order.
				SortActors(AffectedActors, Location, true, true);
			
				float NumberAffected = 0;
				foreach(MActor Affected in AffectedActors) 
				{
					if (Affected == this)
						continue;

					// Only actors that are actually affected count toward the cap; skipped actors,
					// and bodies beyond AREA_OF_EFFECT, do not.
					if (NumberAffected >= GameCore.MaxNumberOfObjectsAffectedByExplosions)
						break;
					
					// The creator is never pulled or affected.
					if (m_CreatorActorID != -1)
					{
						MNetworkActor BOTCREATOR = MNetworkActor.FindFromID((ushort)m_CreatorActorID);
						if ((BOTCREATOR != null) && (Affected == BOTCREATOR))
							continue;
					}

					ActualForce = GravityForceAmount;
					if (Affected is PlayerBase)
					{
						PlayerBase Victim = (PlayerBase)Affected; 
						if (!Victim.IsDead())
						{
							Victim.SetHeldActor(m_CreatorActorID); // Make the player controllable, so they aren't affected immediately.
							if (AttractLivingPlayer(Victim, bIsLightningTime))
								bLightningOccurred = true;
							NumberAffected++;
							// Living players skip the rigid-body path. Dead players fall through
							// and can be pushed like objects.
							continue;
						}
					}
					if (Affected is Effect_PhysicsParticles )
					{
						Effect_PhysicsParticles particleeffect = Affected as Effect_PhysicsParticles;
						particleeffect.ApplyForceFrom(Location, 1.0f,false,false);
						NumberAffected++;
					}
					else if (Affected is Effect_MultiTexPhysicsParticles )
					{
						Effect_MultiTexPhysicsParticles particleeffect = Affected as Effect_MultiTexPhysicsParticles;
						particleeffect.ApplyForceFrom(Location, 1.0f,false,false);
						NumberAffected++;
					}
					else
					{
						MNxActor OtherActor = Affected.GetNxActor();
						// A NetRigidBody with no NxActor gets through here, but it can only get
						// lightning, because the force below needs OtherActor.
						if ((OtherActor != null) || (Affected is NetRigidBody))
						{
							if (Affected is Player)
								ActualForce *= 4;
							MVector OtherLoc = Affected.Location;
						
							if (OtherActor != null)
							{
								OtherLoc = OtherActor.Position;
							}

							float dist = (OtherLoc - Location).Length();
							if (bIsLightningTime && dist < 8.0f)
							{
								// Next(4) returns 0 to 3, so each check near enough has a 1 in 4
								// chance of a bolt.
								int forceLightning = MHelpers.random.Next(4);
								if (forceLightning == 1)
								{
									bLightningOccurred = true;
									

									LightningBoltFX lbfx = new LightningBoltFX(MyWorld, Location, Affected.Location, 0.08f, 0.5f*Affected.mass);
								}
							}

							if (OtherActor != null)
							{
								// The server pushes everything. A client pushes only non-networked
								// actors, or players, so it leaves networked bodies to server
								// updates.
								if (MyWorld.IsServer || !(Affected is MNetworkActor) || !((MNetworkActor)Affected).IsNetworked || (Affected is PlayerBase))
								{
									if (dist < AREA_OF_EFFECT)
									{
										NumberAffected++;
										// Clamping keeps the distance at 0.1 or more in the
										// falloff below.
										if (dist < 0.1f)
											dist = 0.1f;

										float TheForceAmount = ActualForce;
										if (Affected is Destroyable)
											TheForceAmount *= ((Destroyable)Affected).GravityGrenadeForceMultiplier;

										// Magnitude is 0.7 + 0.3*(1 - dist/20)*force. For example,
										// at dist 10 with force 80 it gives 0.7 + 0.3*0.5*80 =
										// 12.7.
										MVector forceVec = ((Location - OtherLoc).Normalized() * (0.7f + 0.3f*((1.0f-(dist/AREA_OF_EFFECT)))*TheForceAmount));

										if (Affected is RigidActor)
										{
											// Casts OtherActor.Parent, not Affected, to RigidActor
											// to read its impulse coefficient.
											forceVec *= ((RigidActor)OtherActor.Parent).GameImpulseCofficient;
										}

										if (!OtherActor.ReadBodyFlag(MNxBodyFlag.Kinematic))
										{
											
											// Scales by mass to the power 0.8, so heavier bodies
											// get more impulse, but less than in proportion. For
											// example, mass 10 gives about 6.31.
											OtherActor.AddForceAtPos ( forceVec * (float)Math.Pow (OtherActor.Mass, 0.8f) * GameCore.ForceMultiplier , Location,  MNxForceMode.Impulse);
										}

										if (Affected is Destroyable)
										{
											((Destroyable)Affected).SetHeldActor(m_CreatorActorID); // Make the baddies controllable, so they aren't affected immediately.
										}

										// A vehicle pushes the grenade back the other way at 2.5
										// times the force, unless the sphere is kinematic.
										if ((Affected is Vehicle) && (!tokSphere.rigidBody.ReadBodyFlag(MNxBodyFlag.Kinematic)))
										{
											tokSphere.rigidBody.AddForce (-2.5f*forceVec * GameCore.ForceMultiplier, MNxForceMode.Impulse);
										}
									}
								}
							}
						}
					}
				}

				// At most one flash light is made per tick, no matter how many bolts fired.
				if (bLightningOccurred)
				{
					MLight light = new MLight(MyWorld);
					light.Diffuse.Set(0.57f, 0.78f, 1.0f, 1);
					light.Intensity = 1.75f;
					light.Range = 12;
					light.AddKeyFrame(12.0f, light.Diffuse, 0, 0.1f);
					light.LifeTime = 0.1f;
					light.Inside = this.Inside;
					light.Outside = this.Outside;
					light.Location = Location;
				}
			}

			SpawnDistortionEffectTimer -= MHelpers.DeltaTime;
			if (SpawnDistortionEffectTimer < 0.0f)
			{
				SpawnDistortionEffectTimer = SpawnDistortionEffectInterval;
				new GrenadeDistortionEffect(MyWorld, Location, this.objectID);
				
			}
		}
	

		/// <summary>
		/// Adds the pull straight onto the player's velocity. Example: at 12.5 units, rescaled is
		/// 0.5 and the pull is 1.2, which becomes 4.5 with infinite Psi and 0.42 without. It
		/// returns whether a bolt fired.
		/// </summary>
		private bool AttractLivingPlayer(PlayerBase ThePlayer, bool bIsLightningTime)
		{
			bool bLightningOccurred = false;

			MVector PlayerLoc = ThePlayer.Location;
			MVector toGrenade = Location - ThePlayer.Location;
			float PlayerDist = toGrenade.Length();

			if (bIsLightningTime && PlayerDist < 8.0f)
			{
				int forceLightning = MHelpers.random.Next(4);
				if (forceLightning == 1)
				{
					bLightningOccurred = true;
					LightningBoltFX lbfx = new LightningBoltFX(MyWorld, Location, PlayerLoc, 0.08f, 0.5f*ThePlayer.mass);
				}
			}
			
			if (PlayerDist < AREA_OF_EFFECT_FOR_PLAYERS)
			{
				if (PlayerDist < 0.1f)
					PlayerDist = 0.1f;

				toGrenade.Normalize();

				float fRescaledPlayerDist = (1.0f-PlayerDist/AREA_OF_EFFECT_FOR_PLAYERS);
				float fDeviatedPullStrength = MIN_PLAYER_PULL + PLAYER_PULL_MAGNIFIER*fRescaledPlayerDist;
				if (ThePlayer.HasInfinitePsi())
				{
					fDeviatedPullStrength *= 3.75f;
				}
				else
				{
					fDeviatedPullStrength *= 0.35f;
				}
				
				MVector ForceVec = toGrenade * fDeviatedPullStrength;
				ThePlayer.AffectRunningFastStamina(ForceVec);
				ThePlayer.Server_SetVelocity (ThePlayer.Velocity + ForceVec);
			}
			
			return bLightningOccurred;
		}
	
		/// <summary>
		/// Vehicle hits are ignored; all other damage goes to the base class.
		/// </summary>
		public override void Server_TakeDamage (DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
		{	
			if(damageType == DamageType.HIT_BY_VEHICLE)
				return;
			base.Server_TakeDamage (damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);
		}

		/// <summary>
		/// Held means some player's current weapon is an AssaultRifle whose HeldObjectID is this
		/// grenade's objectID.
		/// </summary>
		private bool IsHeldByPhysicsGun()
		{
			foreach (PlayerBase player in PlayerBase.Players)
			{
				if (player.CurrentWeapon is AssaultRifle)
					if (((AssaultRifle)player.CurrentWeapon).HeldObjectID == objectID)
						return true;
			}
			return false;
		}

		/// <summary>
		/// Cuts the throw speed to 84 percent. It sets the creator as IgnoreActor and records its
		/// ID only if it is a network actor.
		/// </summary>
		public void Server_Init (MVector location, MVector velocity, MActor creator)
		{
			Location = location;
			Velocity = velocity*0.84f;
			IgnoreActor = creator;

			if (creator is MNetworkActor)
			{
				m_CreatorActorID = ((MNetworkActor)creator).objectID;
			}
		}
		public override void PostRender(MCamera camera)
		{
		}
		/// <summary>
		/// Order matters. The sphere is freed first, then state 3 ends the sounds, the explosion
		/// follows only when the world is not unloading, and the base cleanup runs last.
		/// </summary>
		protected override void DisposeResources ()
		{
			if( tokSphere != null )
			{
				tokSphere.Dispose();
				tokSphere = null;
			}

			this.GravGrenadeState = 3;
			this.UpdateSounds();

			if (!MyWorld.IsUnloading)
			{
				GrenadeEmitter.Update3DParameters(Location,MHelpers.NullVector,2500);
				BlowUp.Play(GrenadeEmitter,0,1.0f);
				new Explosion(MyWorld, Location, MNetworkActor.FindFromID((ushort)m_CreatorActorID));
			}
		
			SndGrenadeBounce.Dispose();
			SndActiveStart.Dispose();
			SndActiveLoop.Dispose();
			SndActiveEnd.Dispose();
			SndActiveBeep.Dispose();

			base.DisposeResources ();
		}

		/// <summary>
		/// A bounce message calls Touched with nulls. On a client, Touched only plays the bounce
		/// sound, so neither argument is used.
		/// </summary>
		public override void Client_HandleTickMessage (byte message, MReadPacketBuffer packetBuffer)
		{
			switch (message)
			{
			case MSGID_GRENADE_BOUNCE:
				
				Touched( null, null);
				break;
			case MSGID_GRENADE_SET_CREATOR_ACTOR_ID:
				m_CreatorActorID = ReadNetworkActorID(packetBuffer);
				break;
			default:
				base.Client_HandleTickMessage(message, packetBuffer);
				break;
			}
		}
		/// <summary>
		/// Reads an int to match WriteInt in Server_MakeSpawnMessages, while the tick path reads a
		/// network actor ID.
		/// </summary>
		public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
		{
			switch (message)
			{
			case MSGID_GRENADE_SET_CREATOR_ACTOR_ID:
				m_CreatorActorID =  ReadInt (packetBuffer);
				break;
			default:
				base.Client_HandleSpawnMessage( message, packetBuffer);
				break;
			}
		}

		public override void Server_MakeSpawnMessages()
		{
			// Velocity and location go in the spawn packet ahead of the creator ID.
			WriteMessageType(MSGID_ACTOR_VELOCITY, PACKET_SPAWN);
			WriteVector(Velocity, PACKET_SPAWN);

			WriteMessageType(MSGID_ACTOR_LOCATION, PACKET_SPAWN);
			WriteVector(Location, PACKET_SPAWN);
			

			// Sends -1 when no creator has been set.
			WriteMessageType(Grenade.MSGID_GRENADE_SET_CREATOR_ACTOR_ID, PACKET_SPAWN);
			WriteInt(m_CreatorActorID, PACKET_SPAWN);
		}



		bool HasBeenHeldByPhysicsGun;

		/// <summary>
		/// Plays the bounce sound at the grenade's location; the server also sends the bounce
		/// message so clients play it too.
		/// </summary>
		public override void Touched(MActor other, MCollisionInfo info)
		{
			GrenadeBounce.Play(Location, MHelpers.NullVector, 285, 0, 1.0f);
		
			if (MyWorld.IsServer)
			{
				WriteMessageType(MSGID_GRENADE_BOUNCE);
			}
		}

		/// <summary>
		/// Skips collisions that arrive when MyWorld is null.
		/// </summary>
		public override void RigidBodyContact(MCollisionInfo info)
		{
			if (MyWorld == null)
				return;
			Touched(info.touched, info);
				
		}
		/// <summary>
		/// Null until the first server Tick creates the sphere, and null again after
		/// DisposeResources.
		/// </summary>
		public override MNxActor GetNxActor()
		{
			if (tokSphere != null)
				return tokSphere.rigidBody;
			return null;
		}
	}

	/// <summary>
	/// Impact grenade: it flies with a small collision box, and on the server any touch ends its
	/// life, which leads to the explosion.
	/// </summary>
	[Browsable(true)]
	public class ImpactGrenade : Destroyable
	{
		public static string ClassName = "ImpactGrenade";
		private static bool HasCached = false;
		private static MModel StaticModel = MPrecacher.PrecacheModel(ImpactGrenade.ClassName, "ImpactGrenade.reb",false);
		/// <summary>
		/// DisposeResources picks one of these three explosion sounds with Next(3), which gives an
		/// index from 0 to 2.
		/// </summary>
		private static MSound[] StaticExplosions = new MSound[]
		{
			MPrecacher.PrecacheSound(ImpactGrenade.ClassName, "AltFire_explode2.wav", false),
			MPrecacher.PrecacheSound(ImpactGrenade.ClassName, "AltFire_explode1.wav", false),
			MPrecacher.PrecacheSound(ImpactGrenade.ClassName, "AltFire_explode3.wav", false)
		};
		/// <summary>
		/// A cube 0.3 units on each side, used by SetCollisionBox.
		/// </summary>
		private static MVector BBoxMin = new MVector(-0.15f, -0.15f, -0.15f);
		private static MVector BBoxMax =  new MVector(0.15f, 0.15f, 0.15f);
		
		public static void Precache()
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}

		public MActor Creator;
		private MVector previousLocation = new MVector();

		private Effect_ImpactGrenadeParticleTrail m_ParticleTrail;
		/// <summary>
		/// One of these two colors is picked on the first Tick, from an indoor check at that
		/// location.
		/// </summary>
		private uint uIndoorTrailColor = MHelpers.ColorFromRGBA(150,150,150,230);
		private uint uOutdoorTrailColor = MHelpers.ColorFromRGBA(244,195,150,230);
		private bool bFirstIn = true;

		/// <summary>
		/// The server gives a 2-second lifetime. The trail is made only when not dedicated, so on a
		/// dedicated server it is null and Tick skips trail and smoke.
		/// </summary>
		public ImpactGrenade ( MWorld world ) : base ( world )
		{
			ImpactGrenade.Precache();
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);

			UpdateIndoorOutdoorState = true;
		
			if (MyWorld.IsServer)
			{
				LifeTime = 2.0f;
				SetNetworkTickRate(2.3f);
			}
			else
			{
				// do client side prediction
				this.Client_DoesNetworkPrediction = true;
				this.Client_NetworkPredictionFactor = 0.4f;
			}

			SetCollisionBox(BBoxMin, BBoxMax);
			CollisionFlags = COLLISION_FLAGS.HitWorldGeometry | COLLISION_FLAGS.EventOnHit;
			PhysicsFlags = (PHYSICS_FLAGS)(PHYSICS_FLAGS.NonServerFalloff);

			if (!MHelpers.IsDedicated())
			{
				m_ParticleTrail  = new Effect_ImpactGrenadeParticleTrail(MyWorld);
			}	
		}
		public override string ToString()
		{
			return "";
		}

		/// <summary>
		/// Same threshold-based delta sending as Grenade: velocity and location go out unreliably
		/// only when they have moved enough since the last send.
		/// </summary>
		public override  void Server_MakeTickMessages ( MNetworkActorPackets packet )
		{
			bool bSentVelocity = false;
			bool bSentLocation = false;

			if (this.Velocity != packet.m_LastSentVelocity)
			{
				if ((this.Velocity - packet.m_LastSentVelocity).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_VELOCITY_THRESHOLD)
				{
					packet.m_LastSentVelocity = this.Velocity;
					bSentVelocity = true;
				}
			}
			if (this.Location != packet.m_LastSentLocation)
			{
				if ((this.Location - packet.m_LastSentLocation).Length() > MNetworkActor.SERVER_REDUNDANT_PHYSICS_SEND_LOCATION_THRESHOLD)
				{
					packet.m_LastSentLocation = this.Location;
					bSentLocation = true;
				}
			}


			// Send the special update packets.
			if (bSentVelocity)
			{
				this.WriteVelocity (packet.GetMessagePacket(PACKET_UNRELIABLE));
			}
			if (bSentLocation)
			{
				this.WriteLocation (packet.GetMessagePacket(PACKET_UNRELIABLE));
			}
		}
		
		private float LastEmitSmokeTime =0;

		/// <summary>
		/// The length check keeps the look-at from normalizing a zero velocity.
		/// </summary>
		public override void Tick ()
		{

			if (Velocity.Length() > 0)
			{
				Rotation = MMatrix.LookTowards( Velocity.Normalized() );
			}

			if(m_ParticleTrail != null)
			{
				if (bFirstIn)
				{
					bFirstIn = false;

					if (this.MyWorld.IsIndoors(Location))
						m_ParticleTrail.SetParticleColor(uIndoorTrailColor);
					else
						m_ParticleTrail.SetParticleColor(uOutdoorTrailColor);
				}

				m_ParticleTrail.AddNode(Location);

				// Adds one short-lived smoke puff per tick, lasting 0.35 seconds.
				TinySmoke smoke1 = new TinySmoke(MyWorld, Location);
				smoke1.LifeTime = 0.35f;
				this.LastEmitSmokeTime = MHelpers.Seconds;
			}

			base.Tick ();
		}

		public void Server_Init (MVector location, MVector velocity, MActor creator)
		{
			Location = location;
			Velocity = velocity;

			Rotation = MMatrix.LookTowards(  Velocity.Normalized() );

			Creator = creator;

			// A Pawn creator makes the grenade ignore the pawn's owner instead of the pawn itself.
			if (Creator is Pawn)
			{
				IgnoreActor = ((Pawn)Creator).GetOwnerToIgnore();
			}
			else
			{
				IgnoreActor = Creator;
			}
		}
		/// <summary>
		/// The trail is marked not alive and given 10 seconds, so it can fade after the grenade is
		/// gone.
		/// </summary>
		protected override void DisposeResources ()
		{
			if(m_ParticleTrail != null)
			{
				m_ParticleTrail.IsAlive(false);
				m_ParticleTrail.LifeTime = 10.0f;
			}
			if (!MyWorld.IsUnloading)
			{
				new Explosion(MyWorld, Location, Creator);
				StaticExplosions[MHelpers.random.Next(3)].Play(Location, MHelpers.NullVector, 1000, 0, 0.9f);
			}
		
			

			base.DisposeResources ();
		}

		/// <summary>
		/// Only velocity and location are sent; unlike Grenade, there is no creator ID message.
		/// </summary>
		public override void Server_MakeSpawnMessages()
		{
			WriteMessageType(MSGID_ACTOR_VELOCITY, PACKET_SPAWN);
			WriteVector(Velocity, PACKET_SPAWN);

			WriteMessageType(MSGID_ACTOR_LOCATION, PACKET_SPAWN);
			WriteVector(Location, PACKET_SPAWN);
		}


		/// <summary>
		/// Clients do nothing here. The explosion comes from DisposeResources once the server's
		/// zero lifetime ends the actor.
		/// </summary>
		public override void Touched(MActor other, MCollisionInfo info)
		{
			// Blow up when we hit anything.
			if (MyWorld.IsServer)
				LifeTime = 0f;
		}
	}
}

/*
 * Implements a capture-the-flag flag as a carried melee weapon. On the server it tracks whether
 * the flag sits at its home point, gives it to enemy pawns that touch it, throws it out as a
 * physics box when released, and runs a countdown that sends a loose flag home. Each state change
 * is written as a tick or spawn message (home state, restore, timer, drop start, home point id),
 * and the client handlers replay it. Every instance adds itself to the static CTF_Flags list at
 * construction and leaves it on disposal. The static DrawHUD walks that list using the screen
 * positions that OnRender caches each frame. A drop runs DropFlag, then a 0.4 s countdown in Tick,
 * then Drop; a swing runs PistolWhip, then a delayed PistolWhipHit fired from Tick.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Windows.Forms;

using ScriptingSystem;
using CellFactor;
using AI;
using Vector = ScriptingSystem.MVector;

public abstract class CTF_Flag : Weapon
{
	public static String ClassName = "CTF_Flag";
	public override String ItemName() { return "Flag"; }

	public override float PsiPushMultiplier
	{
		get { return 0.3f; }
	}

	private static bool HasCached = false;
	public static void Precache()
	{
		if(HasCached)
			return;
		// Loading runs once per process; HasCached takes the result of MPrecacher.Precache, and
		// the animation indices below are stored in statics because every flag shares the one
		// first-person model.
		HasCached = MPrecacher.Precache(ClassName, HasCached);
		 
		//Static
		StaticAnimIdle = StaticFPVModel.LoadAnimation("Flag_idle.X", true, true);
		// StaticAnimAttack has a single slot, so the random pick in PistolWhip always yields index
		// 0.
		StaticAnimAttack[0] = StaticFPVModel.LoadAnimation("Flag_attack2.X", false, true);
		StaticAnimOut = StaticFPVModel.LoadAnimation("Flag_out.X", false, true);
		StaticAnimDrop = StaticFPVModel.LoadAnimation("Flag_in.X", false, true);
	}
	
	/// <summary>
	/// Flag-specific message ids; Client_HandleTickMessage and Client_HandleSpawnMessage match them
	/// before handing any other id to the base handlers.
	/// </summary>
	protected const byte MSGID_CTF_FLAG_IS_AT_HOME = 155;
	protected const byte MSGID_CTF_FLAG_RESTORED_TO_HOME = 156;
	public CTF_FlagPoint MyFlagPoint = null;
	/// <summary>
	/// Seconds a loose flag may lie away from home before Tick sends it back; DrawHUD also divides
	/// the live timer by it to get fades, e.g. 12.5 / 25 = 0.5.
	/// </summary>
	const float DroppedRestoreTime = 25;
	protected const byte MSGID_CTF_FLAG_DROPPED_TIMER = 157;
	protected const byte MSGID_CTF_FLAG_BASE = 158;
	
	protected const byte MSGID_CTF_FLAG_STARTDROP = 159;
	
	static int StaticAnimIdle;
	static int StaticAnimOut;
	static int StaticAnimDrop;
	/// <summary>
	/// Holds -1 until Precache overwrites slot 0 with the loaded attack animation.
	/// </summary>
	static int[] StaticAnimAttack = new int[]{-1};
	protected int CurrentAnimation = -1;
	/// <summary>
	/// Delay in seconds between the swing started in PistolWhip and the ray test in PistolWhipHit,
	/// checked in Tick.
	/// </summary>
	float PistolHitTime = 0.28f;
	int LastAttack = -1;
	float LastPistolWhipTime;
	bool Server_DoPistolWhipHit;
	
	protected MLight MyFxLight;
	
	static Vector ScreenCenterVec = new Vector(512f, 384f, 0);
	
	//Static Textures
	static MTexture IconYourFlagIsMissing = MPrecacher.PrecacheTexture(ClassName, "hud_FlagLost.dds");
	static MTexture IconEnemyFlagTaken = MPrecacher.PrecacheTexture(ClassName, "hud_FlagTaken.dds");
	
	static MTexture IconYourFlagIsMissingOutline = MPrecacher.PrecacheTexture(ClassName, "hud_FlagLost_outline.dds");
	static MTexture IconEnemyFlagTakenOutline = MPrecacher.PrecacheTexture(ClassName, "hud_FlagTaken_outline.dds");
	
	static MTexture IconFlag = MPrecacher.PrecacheTexture(ClassName, "hud_weapon_flag.dds");
	static MTexture IconFlagOutline = MPrecacher.PrecacheTexture(ClassName, "hud_weapon_flag_outline.dds");
	
	static MTexture TeamFlagPointerIn = MPrecacher.PrecacheTexture(ClassName, "hud_TeamFlag_In.dds");
	static MTexture TeamFlagPointerOut = MPrecacher.PrecacheTexture(ClassName, "hud_TeamFlag_Out.dds");
	
	static MTexture EnemyFlagPointerIn = MPrecacher.PrecacheTexture(ClassName, "hud_EnemyFlag_In.dds");
	static MTexture EnemyFlagPointerOut = MPrecacher.PrecacheTexture(ClassName, "hud_EnemyFlag_Out.dds");
	
	static MModel StaticFPVModel = MPrecacher.PrecacheModel(ClassName, "FlagWeapon.reb", false);
	
	//Sounds
	public static MSound VenomFlagCaptured = MPrecacher.PrecacheSound(ClassName, "VenomFlagCaptured.wav", true);
	
	static MSound VenomFlagReturned = MPrecacher.PrecacheSound(ClassName, "VenomFlagReturned.wav", true);
	static MSound VenomFlagStolen = MPrecacher.PrecacheSound(ClassName, "VenomFlagStolen.wav", true);
	public static MSound VenomTeamWins = MPrecacher.PrecacheSound(ClassName, "VenomTeamWins.wav", true);
	public static MSound ViperFlagCaptured = MPrecacher.PrecacheSound(ClassName, "ViperFlagCaptured.wav", true);
	
	static MSound ViperFlagReturned = MPrecacher.PrecacheSound(ClassName, "ViperFlagReturned.wav", true);
	static MSound ViperFlagStolen = MPrecacher.PrecacheSound(ClassName, "ViperFlagStolen.wav", true);
	public static MSound ViperTeamWins = MPrecacher.PrecacheSound(ClassName, "ViperTeamWins.wav", true);
	
	public static MSound CaptureSFX = MPrecacher.PrecacheSound(ClassName, "CaptureSFX.wav", true);
	static MSound StealSFX = MPrecacher.PrecacheSound(ClassName, "StealSFX.wav", true);
	public static MSound TieGame = MPrecacher.PrecacheSound(ClassName, "TieGame.wav", true);
	
	/// <summary>
	/// Per-flag emitter; Tick moves it to the flag while the flag is carried, so swing and hit
	/// sounds come from the carrier.
	/// </summary>
	MSoundEmitter FlagEmitter = new MSoundEmitter();
	static MSound[] StaticFlagSwings = 
	{
		MPrecacher.PrecacheSound(ClassName, "Flag_Swing1.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Swing2.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Swing3.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Swing4.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Swing5.wav", false)
	};
	/// <summary>
	/// Used as the exclusive bound for random.Next when picking a swing sound; nNumFlagHitSounds
	/// plays the same role for hits.
	/// </summary>
	static int nNumFlagSwingSounds = StaticFlagSwings.Length;
	static MSound[] StaticFlagHits = 
	{
		MPrecacher.PrecacheSound(ClassName, "Flag_Hit1.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Hit2.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Hit3.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Hit4.wav", false),
		MPrecacher.PrecacheSound(ClassName, "Flag_Hit5.wav", false)
	};
	static int nNumFlagHitSounds = StaticFlagHits.Length;
	static MVector FirstPersonRotationOffset = new MVector(0, 0, 0);
	static MVector FirstPersonLocationOffset = new MVector(0, 0, 0);
	/// <summary>
	/// Applied after the gun bone rotation in OnRender to orient the third-person model in the
	/// carrier's hand.
	/// </summary>
	static MVector ThirdPersonRotationOffset = new MVector(90, 180, 0);
	static MVector ThirdPersonLocationOffset = new MVector(0, 0, 0);
	
	/// <summary>
	/// Registry of live flags, read by DrawHUD; Initialize adds to it and DisposeResources removes
	/// from it.
	/// </summary>
	public static List<CTF_Flag> CTF_Flags = new List<CTF_Flag>();
	
	public CTF_Flag(MWorld world, CTF_FlagPoint myFlagPoint) : base(world)
	{
		Initialize();
		MyFlagPoint = myFlagPoint;
	}
	public CTF_Flag(MWorld world) : base(world)
	{
		Initialize();
	}
	
	/// <summary>
	/// Shared by both constructors: caches assets first, zeroes all ammo, starts hidden until
	/// OnRender shows it, sets a 1.6 x 2.5 x 1.6 collision box and creates a hidden effect light
	/// that Tick drives.
	/// </summary>
	void Initialize()
	{
		Precache();
		
		AmmoType = 5;
		ShootInterval = 0.872f;
		AltAmmo = 0;
		MaxAltAmmo = 0;
		Ammo = 0;
		MaxAmmo = 0;
		ClipAmmo = 0;
		MaxClipAmmo = 0;
		
		m_NetworkSynchOrder = 1;
		AutoDeleteWhenDropped = false;
		bAutoReloading = false;
		IsHidden = true;
		
		CollisionFlags = COLLISION_FLAGS.CF_SWEPT_OBJECT;
		
    	SetCollisionBox(new MVector(-0.8f, -1.25f, -0.8f), new MVector(0.8f, 1.25f, 0.8f));
    	
    	MyFxLight = new MLight(MyWorld);
    	MyFxLight.Diffuse.Set(MHelpers.ColorFromRGBA(145, 200, 255, 255));
		MyFxLight.Range = 8;
		MyFxLight.IsHidden = true;
		
    	CTF_Flags.Add(this);
	}
	
	/// <summary>
	/// Runs while the flag has no owner. At home it sends no network ticks and its body is
	/// deactivated, so it stays put. Away from home it ticks at rate 3, keeps physics on, copies
	/// the body pose onto the actor and adds its own gravity.
	/// </summary>
	protected override void Server_UpdateDroppedPhysics()
	{	
		if(IsAtHome)
		{
			SetNetworkTickRate(0);
			Server_DeactivatePhysics();
		}
		else
		{
			SetNetworkTickRate(3);
			if(UseNxPhyX == true)
			{
				Server_ActivatePhysics();
				Location = tokBody.Location;
				Rotation = tokBody.Rotation;
				
				// Scaling by mass makes the extra pull an acceleration of 8 units/s² downward
				// whatever the body's mass.
				tokBody.rigidBody.AddForce(gravityForce * tokBody.rigidBody.Mass, MNxForceMode.FM_Force);
			}
		}
	}
	
	public override void Touched(MActor other, MCollisionInfo info)
	{
		// Only the server reacts, and only to an unowned, live flag whose bJustDropped has run
		// out; Drop sets that to 2, which keeps the flag from being handed straight back.
		if(MyWorld.IsServer == true && HasOwner() == false && LifeTime != 0 && bJustDropped <= 0)
		{
			if(other is Pawn)
			{
				// A same-team pawn touching its own flag away from home takes 200 crush damage.
				// Every other case, including an enemy or an own-team pawn at the home point, goes
				// to PickupItem.
				if(IsAtHome == false && other.Team == Team)
				{
					(other as Pawn).Server_TakeDamage(DamageType.CRUSHED_BY_OBJECT, 200, null, Location, Velocity, 100);
				}
				else
				{
					(other as Pawn).PickupItem(this);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs at most once per activation, guarded by PhysicsActivated. If the flag is still owned,
	/// it is thrown from the carrier's eye: placed 2.5 units along the view direction, turned 90°
	/// in yaw, and given velocity 5·dir plus 2.5 up. For example, looking along +z gives a velocity
	/// of (0, 2.5, 5).
	/// </summary>
	protected override void Server_ActivatePhysics()
	{
		if(PhysicsActivated == true)
			return;
		PhysicsActivated = true;
		InitPhysics();
		
		if(tokBody != null)
		{
			tokBody.rigidBody.SetCollisionsEnabled(true);
			
			if(HasOwner() == true)
			{
				Rotation = Owner.GetEyeTransform().GetRotationMatrix();
				Rotation.Rotate(0, 90, 0);
				
				MMatrix transform = Owner.GetEyeTransform();
				Vector dir = transform.GetDir();
				Location = transform.m3 + 2.5f * dir;
				
				tokBody.Velocity = 5f * dir + new Vector(0, 2.5f, 0);
			}
			 
			// The body takes the actor's pose, and that pose is sent reliably so clients start the
			// loose flag in the same place.
			tokBody.Rotation = Rotation;
			tokBody.Location = Location;
			
			SendLocation();
			WriteRotationMatrix();
		}
	}
		
	/// <summary>
	/// Builds the box body only once, with half-extents (0.275, 1.55, 0.275) from
	/// GetRigidBodyBoxSize, and shifts its shape by posOffset. It leaves the body deactivated;
	/// Server_ActivatePhysics turns collisions on afterward.
	/// </summary>
	protected override void InitPhysics()
	{
		if(tokBody != null)
			return;
		tokBody = new NxBox();
		tokBody.ForceNoFxScene = true;
		(tokBody as NxBox).Create(this, GetRigidBodyBoxSize() / 2f, 20, InventoryItem.InventoryItemMaterial, (ushort)ShapeGroups.INVENTORYITEMS);
		(tokBody as NxBox).SetDampings(0.6f, 0.1f);
		
		//Shift up and to the side a little
		ArrayList shapes = tokBody.rigidBody.GetShapes();
		
		(shapes[0] as MNxShape).LocalPosition += posOffset;
		PhysicsActivated = true;
		Server_DeactivatePhysics();
	}
	
	Vector posOffset = new Vector(0, 0.47f, 0.2f);
	protected override Vector GetRigidBodyBoxSize()
	{
		return new Vector(0.55f, 3.1f, 0.55f);
	}
	
	/// <summary>
	/// Ends the effect light through LifeTime and removes the flag from CTF_Flags, so DrawHUD stops
	/// drawing it.
	/// </summary>
	protected override void DisposeResources()
	{
		if(MyFxLight != null)
		{
			MyFxLight.LifeTime = 0;
			MyFxLight = null;
		}
		CTF_Flags.Remove(this);
		base.DisposeResources();
	}
	
	/// <summary>
	/// View-projection from the previous frame, given to the motion-blur draw and replaced with the
	/// current one afterward.
	/// </summary>
	MMatrix lastVP = new MMatrix();
	
	/// <summary>
	/// Draws the first-person model only, using the same 90° projection and 0–0.05 depth slice as
	/// HDRRender, then copies VP into lastVP for the next frame.
	/// </summary>
	public override void MotionBlurRender(MCamera camera)
	{
		if(HasOwner() && Owner.IsInFirstPerson() == true)
		{
			MMatrix VP = MCameraHandler.GetCamera().View * MRenderWrap.BuildProjection(90, 0.02f, 1);

			
			MHelpers.SetViewportZ(0, 0.05f);
				StaticFPVModel.DrawForMotionBlur(MyWorld, VP, lastVP);
			MHelpers.SetViewportZ(0.05f, 1);
			
			VP.Copy(lastVP);
		}
	}
	
	float LastFlagPsiDrainTime = 0;
	float LastLightningTime = 0;
	int LightningIndex = 0;
	/// <summary>
	/// Three points in the flag point's local space. Each is rotated and offset by the flag point's
	/// transform to give the far end of a lightning bolt.
	/// </summary>
	MVector[] LightningStartPos = new MVector[]{new MVector(0, 2.2f, 1.15f), new MVector(0.83f, 2.2f, -0.8f), new MVector(-0.83f, 2.2f, -0.8f)};
	float sparksTimer = 2;
	
	float m_DroppedRestoreTimer = DroppedRestoreTime;
	/// <summary>
	/// Only the server can change this, and it sends MSGID_CTF_FLAG_IS_AT_HOME only on a real
	/// change. Clients update m_IsAtHome only from that message.
	/// </summary>
	public bool IsAtHome
	{
		get { return m_IsAtHome; }
		set
		{
			if(MyWorld.IsServer == true)
			{
				if(value != m_IsAtHome)
				{
					m_IsAtHome = value;
					WriteMessageType(MSGID_CTF_FLAG_IS_AT_HOME);
					WriteBool(m_IsAtHome);
				}
			}
		}
	}
	protected bool m_IsAtHome = true;
	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch(message)
		{
			case MSGID_ACTOR_LOCATION:
				// Location and rotation updates are read with a 0.07 smoothing value passed to the
				// base readers.
				Client_ReadLocation(packetBuffer, true, 0.07f);
				break;
				
			case MSGID_INVENTORYITEM_ROTATION_MATRIX:
				ReadRotationMatrix(packetBuffer, true, 0.07f);
				break;
			
			case MSGID_CTF_FLAG_IS_AT_HOME:
				m_IsAtHome = ReadBool(packetBuffer);
				break;
			
			case MSGID_CTF_FLAG_RESTORED_TO_HOME:
				RestoreToHome(ReadBool(packetBuffer));
				break;
			
			case MSGID_CTF_FLAG_DROPPED_TIMER:
				DroppedRestoreTimer = ReadFloat(packetBuffer);
				break;
			
			case MSGID_CTF_FLAG_STARTDROP:
				DropFlag();
				break;
				
			default:
				base.Client_HandleTickMessage(message, packetBuffer);
				break;
		}
	}
	public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
	{
		switch(message)
		{
			case MSGID_CTF_FLAG_IS_AT_HOME:
				m_IsAtHome = ReadBool(packetBuffer);
				break;
			
			case MSGID_CTF_FLAG_RESTORED_TO_HOME:
				RestoreToHome(ReadBool(packetBuffer));
				break;
			
			case MSGID_CTF_FLAG_BASE:
				// Resolves the home point from its network id; the "as" cast leaves MyFlagPoint
				// null if no flag point with that id is found.
				MyFlagPoint = MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer)) as CTF_FlagPoint;
				break;
			
			default: base.Client_HandleSpawnMessage(message, packetBuffer);	break;
		}
	}
	public override void Server_MakeTickMessages(MNetworkActorPackets packet)
	{
		if(HasOwner() == false)
		{
			// An unowned flag resends its location unreliably only after moving more than 0.075
			// units since the last send. A carried flag sends nothing here.
			if(Location != packet.m_LastSentLocation && (Location - packet.m_LastSentLocation).Length() > 0.075f)
			{
				packet.m_LastSentLocation = Location;
				WriteLocation(packet.GetMessagePacket(MNetworkActor.PACKET_UNRELIABLE));
			}
		}
		base.Server_MakeTickMessages(packet);
	}
	
	/// <summary>
	/// Switching away from the flag makes the server drop it, so the flag cannot be kept in the
	/// inventory unselected.
	/// </summary>
	public override void UnSelect()
	{
		if(MyWorld.IsServer == true)
		{
			Drop();
		}
	}
	
	/// <summary>
	/// Scans every player whose AssaultRifle holds this flag. Holders with infinite psi lose 5 psi
	/// at most every 0.1 s, about 50 per second. The method returns true only when an enemy of the
	/// flag's team is holding it.
	/// </summary>
	bool IsPsiGrabbed()
	{
		foreach(PlayerBase player in PlayerBase.Players)
		{
			if(player.CurrentWeapon is AssaultRifle && (player.CurrentWeapon as AssaultRifle).HeldObjectID == objectID)
			{
				if(player.HasInfinitePsi() == true && MHelpers.Seconds - LastFlagPsiDrainTime > 0.1f)
				{
					LastFlagPsiDrainTime = MHelpers.Seconds;
					player.PsiPower -= 5;
				}
				if(player.Team != Team)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// A psi grab on a flag at home by its own team is ignored. Any other grab at home marks the
	/// flag stolen through PickedUp(null) and then drops it into physics so it can be pulled. A
	/// grab away from home does nothing here.
	/// </summary>
	public override void Server_PsiGrabbed(Pawn activator)
	{
		if(activator.Team == Team && IsAtHome == true)
		{
			return;
		}
		if(IsAtHome == true)
		{
			PickedUp(null, true);
			Drop();
		}
	}
	
	public override void Tick()
	{
		if(Opacity < 1)
		{
			// Fades in at 4 per second, so after Drop sets Opacity to 0 the flag is fully visible
			// in 0.25 s.
			Opacity += 4 * MHelpers.DeltaTime;
			if(Opacity > 1)
			{
				Opacity = 1;
			}
		}
		if(HasOwner() == false)
		{
			if(MyWorld.IsServer == true)
			{
				// The body is created lazily on the first unowned server tick and placed at the
				// actor's current pose.
				if(UseNxPhyX == true && tokBody == null)
				{
					InitPhysics();
					tokBody.rigidBody.Position = Location;
					tokBody.rigidBody.Orientation = Rotation;
				}
				else if(UseNxPhyX == true)
				{
					float speed = tokBody.rigidBody.LinearVelocity.Length();
					if(speed > 30)
					{
						// Caps speed at 30 while keeping direction; a velocity of length 40 is
						// scaled by 0.75.
						tokBody.rigidBody.LinearVelocity = 30 * tokBody.rigidBody.LinearVelocity.Normalized();
					}
				}
		
				if(IsAtHome == false)
				{
					// The return countdown pauses while an enemy holds the flag with psi. It ends
					// by sending the flag home once the timer goes below zero or the flag falls
					// below GameCore.MinimumY.
					if(IsPsiGrabbed() == false)
						DroppedRestoreTimer -= MHelpers.DeltaTime;
					if(DroppedRestoreTimer < 0 || Location.y < GameCore.MinimumY)
					{
						if(MyWorld.IsServer == true)
							RestoreToHome(false);
						else
							DroppedRestoreTimer = 0;
					}
				}
			}
		}
		else
		{
			// Only the server's DropFlag sets this timer. When its 0.4 s runs out, the flag is
			// dropped and the former carrier is switched to slot 1.
			if(Server_DroppingFlagTimer > 0)
			{
				Server_DroppingFlagTimer -= MHelpers.DeltaTime;
				if(Server_DroppingFlagTimer < 0)
				{
					Server_DroppingFlagTimer = 0;
					Velocity.Set(0, 0, 0);
					if(HasOwner() == true)
					{
						Pawn dropper = Owner;
						Drop();
						dropper.Server_SwitchInventorySlot(1, true);
					}
				}
			}
			
			// Fires the hit armed by PistolWhip once PistolHitTime has passed. Losing the owner
			// before then cancels the hit.
			if(Server_DoPistolWhipHit == true)
			{
				if(HasOwner() == true)
				{
					if(MHelpers.Seconds - LastPistolWhipTime > PistolHitTime)
					{
						Server_DoPistolWhipHit = false;
						PistolWhipHit();
					}
				}
				else
				{
					Server_DoPistolWhipHit = false;
				}
			}
			UpdateAnimations();
			FlagEmitter.Update3DParameters(Location, MHelpers.NullVector, 1500);
		}
		
		base.Tick();
		
		if(MHelpers.IsDedicated() == false)
		{
			// The light is hidden every frame and shown again only in the loose-flag branch below.
			MyFxLight.IsHidden = true;
			if(HasOwner() == false)
			{
				if(IsAtHome == true)
				{
					//Random sparks
					sparksTimer -= MHelpers.DeltaTime * (float)MHelpers.random.NextDouble();
					if(sparksTimer < 0)
					{
						sparksTimer = 2;
		
						int max = 8;
						Vector pos = Location + MHelpers.GetRandomVector(0, 1, 0);
						
						for(int i = 0; i < max; ++i)
						{
							new BouncySparksBlue(MyWorld, pos + MHelpers.GetRandomVector(0.1f, 0.1f, 0.1f), MHelpers.RandomVector);
						}
					}
					
					// At most every 0.1 s, a bolt joins a point 1 unit below to 0.5 above the flag
					// and one of the three points on the flag point; this needs MyFlagPoint set.
					if(MHelpers.Seconds - LastLightningTime > 0.1f)
					{
						LastLightningTime = MHelpers.Seconds;
						
						int LightningIndex = MHelpers.random.Next(3);
						float height = -1 + 1.5f * (float)MHelpers.random.NextDouble();
						Vector loc = new Vector(Location.x, Location.y + height, Location.z);
						
						new LightningBoltFX(MyWorld, loc, MyFlagPoint.Location + MyFlagPoint.Rotation * LightningStartPos[LightningIndex], 0.4f, 0.5f + 0.1f * (float)MHelpers.random.NextDouble());
					}
				}
				else
				{
					if(MHelpers.Seconds - LastLightningTime > 0.1f)
					{
						LastLightningTime = MHelpers.Seconds;
						
						int LightningIndex = MHelpers.random.Next(3);
						float height = -1 + 1.5f * (float)MHelpers.random.NextDouble();
						Vector loc = new Vector(Location.x, Location.y + height, Location.z);
						
						// Bolt and light colour depend on whether the local avatar is on the
						// flag's team.
						bool Mine = (GameCore.Game.LocalAvatar != null && GameCore.Game.LocalAvatar.Team == Team);
						
						// The bolt origin moves along the flag's up axis by sin(Seconds), between
						// -1 and +1 units.
						Vector pos = Location + (float)System.Math.Sin(MHelpers.Seconds) * Rotation.GetUp();
						new SmallElectricBolt(MyWorld, pos, MHelpers.RandomVector, this as MNetworkActor, Mine);
						
						if(Mine == true)
						{
							MyFxLight.Diffuse.Set(MHelpers.ColorFromRGBA(255, 200, 145, 255));
						}
						else
						{
							MyFxLight.Diffuse.Set(MHelpers.ColorFromRGBA(145, 200, 255, 255));	
						}
						MyFxLight.Location = pos;
						MyFxLight.CurrentState.Position = MyFxLight.Location;
					}
					
					MyFxLight.IsHidden = false;
					// Light intensity falls from 1.5 at 10 per second after each bolt: 0.5 after
					// 0.1 s, and it goes negative if no new bolt comes.
					MyFxLight.Intensity = 1.5f - (MHelpers.Seconds - LastLightningTime) * 10f;
				}
			}
		}
	}
	
	float Server_DroppingFlagTimer = 0;
	/// <summary>
	/// Starts the drop animation on the carrier. It is ignored if the flag is unowned or a drop is
	/// already pending. The server also starts the 0.4 s countdown that Tick finishes and sends
	/// MSGID_CTF_FLAG_STARTDROP, so clients play the same animation.
	/// </summary>
	public void DropFlag()
	{
		if(HasOwner() == false)
			return;
		if(Server_DroppingFlagTimer > 0)
			return;
		
		Owner.PlayAnimation(Owner.AnimSwitchWeapon, 0.2f, 0.94f, false, true, true);
		if(Owner.IsLocalPlayer == true)
		{
			PlayFPVAnimation(StaticAnimDrop, 0.25f, 1.5f);
		}
		if(MyWorld.IsServer == true)
		{
			Server_DroppingFlagTimer = 0.4f;
			WriteMessageType(MSGID_CTF_FLAG_STARTDROP);
		}
	}
	
	public override void Drop()
	{
		// Restarts the fade-in that Tick performs.
		Opacity = 0;
		
		if(MyWorld.IsServer == true)
		{
			WriteMessageType(MSGID_INVENTORYITEM_DROP, PACKET_RELIABLE);
			if(UseNxPhyX == true)
			{
				// Physics is activated while Owner is still set, so Server_ActivatePhysics can
				// throw the flag from the carrier's eye. Clearing the owner first would leave it
				// where it stood.
				Server_ActivatePhysics();
			}
			bJustDropped = 2;
		}
		if(HasOwner() == true)
		{
			Owner.RemoveDropShadowPartner(this);
			Owner.RemoveItem(this);
			Owner = null;
		}
		ShadowType = Shadows.SHADOWS_DROPPED;
	}
	
	
	/// <summary>
	/// Sends the location reliably, unlike the throttled unreliable sends in
	/// Server_MakeTickMessages.
	/// </summary>
	protected void SendLocation()
	{
		WriteMessageType(MSGID_ACTOR_LOCATION, PACKET_RELIABLE);
		WriteVector(Location, PACKET_RELIABLE);
	}
	
	/// <summary>
	/// On the server, this needs a home point. It drops the flag from any carrier, switches that
	/// carrier to slot 1 and announces a return unless the flag was just captured. It then sends
	/// the restore and the home pose, marks the flag at home and refills the timer. On clients it
	/// only resets rotation and plays the return sound. Team 1 selects the Viper lines, and any
	/// other team the Venom lines.
	/// </summary>
	public void RestoreToHome(bool WasJustCaptured)
	{
		if(MyWorld.IsServer == true)
		{
			if(MyFlagPoint == null)
			{
				return;
			}
			Pawn dropper = Owner;
			Drop();
			if(dropper != null)
			{
				dropper.Server_SwitchInventorySlot(1, true);
			}
			
			if(WasJustCaptured == false)
			{
				if(Team == 1)
				{
					MServer.SendGameMessage(null, "Viper Flag Returned!");
				}
				else
				{
					MServer.SendGameMessage(null, "Venom Flag Returned!");
				}
				
				if(Team == 1)
				{
					ViperFlagReturned.Play2D(MSoundFlags.SF_Play2d, 1.0f);
				}
				else
				{
					VenomFlagReturned.Play2D(MSoundFlags.SF_Play2d, 1.0f);
				}
			}
			
			WriteMessageType(MSGID_CTF_FLAG_RESTORED_TO_HOME);
			// Clients receive WasJustCaptured, so they skip the return sound after a capture, as
			// the server does.
			WriteBool(WasJustCaptured);
			
			
			Location = MyFlagPoint.GetFlagSpawnLocation();
			Rotation = MHelpers.IdentityMatrix;
			SendLocation();
			WriteRotationMatrix();
			
			WasJustCaptured = false;
			// With IsAtHome true, the next Server_UpdateDroppedPhysics deactivates the body that
			// Drop just activated.
			IsAtHome = true;
			// Going through the property sends the refill, since 25 differs from the last value
			// sent by more than 0.5.
			DroppedRestoreTimer = DroppedRestoreTime;
		}
		else
		{
			Rotation = MHelpers.IdentityMatrix;
			if(WasJustCaptured == false)
			{
				if(Team == 1)
				{
					ViperFlagReturned.Play2D(MSoundFlags.SF_Play2d, 1.0f);
				}
				else
				{
					VenomFlagReturned.Play2D(MSoundFlags.SF_Play2d, 1.0f);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Brings a newly joined client up to date. It sends the location when the flag is loose, then
	/// always the home state, then the home point id when there is one.
	/// </summary>
	public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
	{
		MNetworkActorPackets Packet = base.Server_MakeOnJoinSynchMessages(client);
		
		if(HasOwner() == false)
		{
			WriteMessageType(Packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), 1);
			WriteVector(Packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), Location);
		}
		WriteMessageType(Packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_CTF_FLAG_IS_AT_HOME);
		WriteBool(Packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), IsAtHome);
		
		if(MyFlagPoint != null)
		{
			WriteMessageType(Packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_CTF_FLAG_BASE);
			WriteNetworkActorID(Packet.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MyFlagPoint.objectID);
		}
		
		return Packet;
	}
	
	public override void Server_MakeSpawnMessages()
	{
		if(MyFlagPoint != null)
		{
			base.WriteMessageType(MSGID_CTF_FLAG_BASE, MNetworkActor.PACKET_SPAWN);
			base.WriteNetworkActorID(MyFlagPoint.objectID, MNetworkActor.PACKET_SPAWN);
		}
		base.Server_MakeSpawnMessages();
	}
	
	float Server_LastSentDroppedRestoreTimer = 0;
	/// <summary>
	/// On the server every change is stored, but it is sent only after drifting more than 0.5 from
	/// the last sent value. For example, after sending 25, the next send happens near 24.49, so
	/// clients see about two updates per second.
	/// </summary>
	public float DroppedRestoreTimer
	{
		get{ return m_DroppedRestoreTimer; }
		set
		{
			if(MyWorld.IsServer == false)
				m_DroppedRestoreTimer = value;
			else
			{
				m_DroppedRestoreTimer = value;
				if(System.Math.Abs(Server_LastSentDroppedRestoreTimer - m_DroppedRestoreTimer) > 0.5f)
				{
					Server_LastSentDroppedRestoreTimer = m_DroppedRestoreTimer;
					WriteMessageType(MSGID_CTF_FLAG_DROPPED_TIMER);
					WriteFloat(m_DroppedRestoreTimer);
				}
			}
		}
	}
	
	public override void PickedUp(Pawn owner, bool DoPickupFX)
	{
		// Picking up cancels any pending timed drop.
		Server_DroppingFlagTimer = 0;
		StealSFX.Play2D(MSoundFlags.SF_Play2d, 0.5f);
		
		// The "stolen" line plays only when the flag is taken from its home point, not when a
		// loose flag is picked up again.
		if(IsAtHome == true)
		{
			if(Team == 1)
			{
				ViperFlagStolen.Play2D(MSoundFlags.SF_Play2d, 1.0f);
			}
			else
			{
				VenomFlagStolen.Play2D(MSoundFlags.SF_Play2d, 1.0f);
			}
		}
		
		if(MyWorld.IsServer == true)
		{
   			WriteMessageType(MSGID_INVENTORYITEM_SETOWNER, PACKET_RELIABLE);
			if(owner != null)
			{
				WriteNetworkActorID(owner.objectID, PACKET_RELIABLE);
			}
			else
			{
				// Id 0 is sent when there is no new owner, as in the psi-grab path.
				WriteNetworkActorID(0, PACKET_RELIABLE);
			}
 		}
		// IsAtHome is cleared even when no owner is attached, which is how Server_PsiGrabbed marks
		// a flag as stolen.
		IsAtHome = false;
   		// The flag is attached only to a non-null owner while it has none. The owner must be a
   		// PlayerBase for the infinite-psi and abort calls. The server then forces slot 2, the
   		// flag's slot, and stops its physics.
   		if(owner != null && HasOwner() == false)
   		{
			Owner = owner;
			(Owner as PlayerBase).DropInfinitePsi();
			
   			Owner.InventoryItems.Add(this);
   			Owner.AddDropShadowPartner(this);
   			
			ShadowType = Shadows.SHADOWS_BACKSIDE;
   			if(MyWorld.IsServer == true)
			{
				(Owner as PlayerBase).AbortAllActions();
				Owner.Server_SwitchInventorySlot(GetInventorySlotIndex(), false);
   				
   				Server_DeactivatePhysics();
			}
   		}
	}
	
	
	public override bool Select()
	{
		bool done = base.Select();
		
		if(done == true && Owner.IsLocalPlayer == true)
		{
			if(CurrentAnimation != -1)
			{
				// Seeking far past the end finishes whatever animation was playing, so
				// PlayFPVAnimation accepts the draw animation at once.
				StaticFPVModel.SetAnimPosition(CurrentAnimation, 10000000f);
			}
			PlayFPVAnimation(StaticAnimOut, 0, 1);
		}
		return done;
	}
	
	
	public override bool CanBePickedUp(Pawn pawn)
	{
		// Only enemies can take the flag, only in a CTF game, and only if they are not using a psi
		// cache and released one at least 1 s ago.
		return pawn.Team != Team && GameState.Instance.IsCTFGame() && pawn.UsingPsiCache == false && MHelpers.Seconds - pawn.m_fLastPsiCacheReleaseTime >= 1.0f;
	}
	
	
	
	/// <summary>
	/// HUD state shared by all flags: the spin angle of the dropped-enemy pointer, and when the
	/// local team's flag was last seen being stolen.
	/// </summary>
	static float rotationAngle = 0;
	static float fStealStartTime = 0;
	static float fStealTimeFadeOutDelay = 0.25f;
	static bool bJustStolen = true;
	
	MVector ScreenPos;
	
	/// <summary>
	/// Draws a 64-pixel pointer centred on each flag's ScreenPos, as computed in the last OnRender,
	/// plus the banners. An enemy flag not carried by this player is drawn solid when carried or at
	/// home. When loose, it fades and spins faster as its timer runs out.
	/// </summary>
	public static void DrawHUD(Player forPlayer)
	{
		if(forPlayer == null)
			return;
		
		Vector dir = MCameraHandler.GetCameraDirection();
		dir.y = 0;
		Vector PlayerLoc = forPlayer.Location;
		
		int x = 0;
		int y = 0;
		
		foreach(CTF_Flag flag in CTF_Flags)
		{
			uint col;
			if(flag.Team == 1)
			{
				col = GameFonts.HUD_Color1_Viper;
			}
			else
			{
				col = GameFonts.HUD_Color1_Venom;
			}
			
			x = (int)flag.ScreenPos.x - 32;
			y = (int)flag.ScreenPos.y - 32;
			if(flag.Team != forPlayer.Team)
			{
				if(flag.Owner != forPlayer)
				{
					if(flag.HasOwner() == true || flag.IsAtHome == true)
					{
		    			MCanvas.Box(
		    				MHelpers.ColorSetAlpha(col, 255),
		    				x, y, 64, 64, EnemyFlagPointerIn, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
		    			
		    			MCanvas.Box(GameFonts.OutlineColor, x, y, 64, 64, EnemyFlagPointerOut, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
					}
					else
					{
		    			// Spin speed is (1 - timer/25)·400 degrees per second: 0 at a full timer,
		    			// 200 at half.
		    			rotationAngle += MHelpers.DeltaTime * (1 - flag.DroppedRestoreTimer / DroppedRestoreTime) * 400;
		    			
		    			int alpha = (int)(255 * flag.DroppedRestoreTimer / DroppedRestoreTime);
		    			MCanvas.Box(
		    				MHelpers.ColorSetAlpha(col, alpha),
		    				x, y, 64, 64, EnemyFlagPointerIn, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
		    			
		    			MCanvas.RotatedBox(MHelpers.ColorSetAlpha(GameFonts.OutlineColor, alpha), x, y, 64, 64, rotationAngle, EnemyFlagPointerOut, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
					}
				}
				if(flag.HasOwner() == true)
				{
					// The pulse gives alpha between 105 and 255 for the "taken" banner at the top
					// right.
					int alphaA = (int)(180 + 75d * System.Math.Sin(MHelpers.Seconds * 4));
	    			MCanvas.Box(MHelpers.ColorSetAlpha(col, alphaA), 
	    			850, 0, 176, 87, IconEnemyFlagTaken);
	    			
	    			MCanvas.Box(GameFonts.OutlineColor, 850, 0, 176, 87, IconEnemyFlagTakenOutline);
				}
			}
			else//Team Flag
			{
				float angle = AIHelpers.GetHorizontaleAngleBetweenTwoVectors(dir.Normalized(), (flag.Location - PlayerLoc).Normalized());
				
				if(flag.IsAtHome == true)
				{
	    			MCanvas.Box(MHelpers.ColorSetAlpha(col, 255), x, y, 64, 64, TeamFlagPointerIn, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
	    			
	    			MCanvas.Box(GameFonts.OutlineColor, x, y, 64, 64, TeamFlagPointerOut, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
				}
				else if(flag.HasOwner() == false)
				{
					// A loose team flag re-arms bJustStolen, so the next steal plays the fade-out.
					// Its alpha is 200·timer/25 plus 55·sin(8t); for example, a full timer gives
					// between 145 and 255.
					bJustStolen = true;
					
					int colB = (int)(200 * flag.DroppedRestoreTimer / DroppedRestoreTime + 55d * System.Math.Sin(MHelpers.Seconds * 8));
	    			MCanvas.Box(MHelpers.ColorSetAlpha(col, colB), 
	    				x, y, 64, 64, TeamFlagPointerIn, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
	    			
	    			MCanvas.Box(MHelpers.ColorSetAlpha(GameFonts.OutlineColor, colB), x, y, 64, 64, TeamFlagPointerOut, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
				}
				else if(bJustStolen == true)
				{
					// On the first frame the team flag is seen carried, only the time is recorded
					// and no pointer is drawn.
					fStealStartTime = MHelpers.Seconds;
					bJustStolen = false;
				}
				else if(MHelpers.Seconds - fStealStartTime < fStealTimeFadeOutDelay)
				{
					// Over the next 0.25 s the pointer fades from 255 to 0 while its outline spins
					// at 60 degrees per second; after that a carried team flag shows no pointer.
					float aa = (MHelpers.Seconds - fStealStartTime) / fStealTimeFadeOutDelay;
					
	    			MCanvas.Box(
	    				MHelpers.ColorSetAlpha(col, (int)(255 * (1 - aa))), 
	    				x, y, 64, 64, TeamFlagPointerIn, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
	    			
	    			MCanvas.RotatedBox(GameFonts.OutlineColor, x, y, 64, 64, MHelpers.Seconds * 60, TeamFlagPointerOut, MBlendMode.BM_SRC_ALPHA, MBlendMode.BM_INV_SRC_ALPHA);
				}
				if(flag.IsAtHome == false)
				{
					int alpha = (int)(180 + 75d * System.Math.Sin(MHelpers.Seconds * 4));
	    			MCanvas.Box(MHelpers.ColorSetAlpha(col, alpha), 
	    			0, 0, 176, 87, IconYourFlagIsMissing);
	    			
	    			MCanvas.Box(GameFonts.OutlineColor, 0, 0, 176, 87, IconYourFlagIsMissingOutline);
				}
			}
		}
	}
	
	/// <summary>
	/// When carried and selected in first person, the shared first-person model is placed at the
	/// eye and the world model is hidden. In third person, the world model follows the gun bone,
	/// and the local player casts a 400-unit ray to set PlayerShootAt. When carried but not
	/// selected, the flag is hidden. When loose, the world model is drawn at the actor's pose.
	/// ScreenPos is refreshed in every case for DrawHUD.
	/// </summary>
	public override void OnRender(MCamera camera)
	{
		
		if(HasOwner() == true)
		{
			if(Owner.CurrentWeapon == this)
			{
				MMatrix m = new MMatrix();
				if(Owner.IsInFirstPerson() == true)
				{
					Owner.GetEyeTransform().GetRotationMatrix().Copy(m);
					m.Orthonormalize();
					Location = Owner.GetEyePos() + m * FirstPersonLocationOffset;
					m.Rotate(FirstPersonRotationOffset);
					// Translation is cleared so Rotation holds only the rotation, and the position
					// goes through Location.
					m.m3.Set(0, 0, 0);
					Rotation = m;
					
					StaticFPVModel.SetTransform(Rotation, Location);
					StaticFPVModel.Update();
					IsHidden = true;
				}
				else
				{
					if(Owner.gunBone != null)
					{
						Owner.gunBone.CombinedTransformationMatrix.GetRotationMatrix().Copy(m);
						m.Orthonormalize();
						Location = Owner.gunBone.CombinedTransformationMatrix.m3 + m * ThirdPersonLocationOffset;
						m.Rotate(ThirdPersonRotationOffset);
						m.m3.Set(0, 0, 0);
						Rotation = m;
						
						MyModel.SetTransform(Rotation, Location);
						MyModel.Update();
						IsHidden = false;
					}
					
					if(Owner.IsLocalPlayer == true)
					{
						StaticFPVModel.Update();
						MCollisionInfo cinfo = new MCollisionInfo();
						float maxLength = 400;
		
						Vector endVec = new Vector();
						
		    			MMatrix tr = Owner.GetEyeTransform();
		    			Vector start = tr.m3;
		    			Vector dir = tr.GetDir();
		    			Vector end = tr.m3 + tr.GetDir() * maxLength;
		    			
		    			if(Owner.MyWorld.CollisionCheckRay(Owner, start, end, MCheckType.CT_OBJECT_AND_WORLD, cinfo))
		    			{
		    				endVec = new Vector(cinfo.point);
		    			}
		    			else
		    			{
		    				endVec = new Vector(end);
		    			}
		    			
						PlayerShootAt = camera.GetCoords_ScreenFromWorld(endVec, true);
					}
				}
			}
			else
			{
				IsHidden = true;
			}
		}
		else
		{
			MyModel.SetTransform(Rotation, Location);
			MyModel.Update();
			IsHidden = false;
		}
		
		ScreenPos = camera.GetCoords_ScreenFromWorld(Location, false);
	}
	
	public override void RenderHUD()
	{
		MCanvas.Box(GameFonts.OutlineColor, 30, 600, 210, 143, IconFlag);
		base.RenderHUD();
	}
	
	const bool UseNxPhyX = true;
	static Vector gravityForce = new Vector(0, -8, 0);
	static Vector ExtraFlagDropVelocity = new Vector(0, 2, 5);
	
	static uint DroppedFlagColor = MHelpers.ColorFromRGBA(255, 255, 255, 100);
	
	/// <summary>
	/// Draws the first-person model with its own 90° projection (near 0.02, far 1) into depth
	/// 0–0.05. It then restores the camera projection and the 0.05–1 depth range, so the model
	/// draws over the world.
	/// </summary>
	public override void HDRRender(MCamera camera)
	{
		if(HasOwner() == true && Owner.IsInFirstPerson() == true && Owner.CurrentWeapon == this)
		{
			MMatrix prevProjection = MCameraHandler.GetCamera().Projection;
			MRenderWrap.SetProjection(MRenderWrap.BuildProjection(90, 0.02f, 1));
			MHelpers.SetViewportZ(0, 0.05f);
				MRenderWrap.SetShaderViewProjection();
				StaticFPVModel.DrawImmediate(MyWorld, this);
			MRenderWrap.SetProjection(prevProjection);
			MHelpers.SetViewportZ(0.05f, 1);
			MRenderWrap.SetShaderViewProjection();
		}
		base.HDRRender(camera);
	}
	
	/// <summary>
	/// Goes back to idle for the local carrier once the current animation has stopped or is
	/// looping. PlayFPVAnimation then skips idle while it is already playing.
	/// </summary>
	void UpdateAnimations()
	{
		if(HasOwner() == true)
		{
			if((StaticFPVModel.IsPlaying(CurrentAnimation) == false || StaticFPVModel.IsLooping(CurrentAnimation) == true))
			{
				if(Owner.IsLocalPlayer == true)
				{
					PlayFPVAnimation(StaticAnimIdle, 0.2f, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Does not restart the same animation while it is playing, and does not interrupt a
	/// non-looping one, such as an attack, before it ends. Otherwise it fades the old animation's
	/// weight to 0 and blends to the new one over transitionTime.
	/// </summary>
	public void PlayFPVAnimation(int animation, float transitionTime, float speed)
	{
		if(animation == CurrentAnimation && StaticFPVModel.IsPlaying(CurrentAnimation) == true)
			return;
		
		if(CurrentAnimation == -1 || (StaticFPVModel.IsPlaying(CurrentAnimation) == false || StaticFPVModel.IsLooping(CurrentAnimation) == true))
		{
			if(CurrentAnimation != -1)
			{
				StaticFPVModel.SetAnimationWeight(CurrentAnimation, 0, transitionTime);
			}
			CurrentAnimation = animation;
			StaticFPVModel.TransitionToAnimation(CurrentAnimation, transitionTime, 1, speed);
		}
	}
	
	public override int GetInventorySlotIndex()
	{
		// The slot PickedUp switches to. RestoreToHome and the timed drop in Tick switch the
		// carrier back to slot 1.
		return 2;
	}
	
	public override bool PlayerCanThrowGrenade() { return false; }
	
	protected override void PistolWhip()
	{
		if(Owner.IsInVehicle() == true)
			return;
		
		// The server enforces a 0.75 s cooldown and no active psi powers. It arms the delayed hit
		// and sends MSGID_WEAPON_PISTOL_WHIP. The animation and swing sound below play on every
		// call that gets past the vehicle check.
		if(MyWorld.IsServer == true)
		{
			if(MHelpers.Seconds - LastPistolWhipTime < 0.75f)
				return;
			if(Owner.IsUsingPsiPowers() == true)
				return;
				
			LastPistolWhipTime = MHelpers.Seconds;
			Server_DoPistolWhipHit = true;
			WriteMessageType(MSGID_WEAPON_PISTOL_WHIP);
		}
		
		int found = MHelpers.random.Next(StaticAnimAttack.Length);
				
		LastAttack = found;
		Owner.PlayAnimation(Owner.AnimFlagAttack[found], 0.2f, 1, false, false);
		if(Owner.IsLocalPlayer == true)
		{
			PlayFPVAnimation(StaticAnimAttack[found], 0.2f, 1);
		}
		
		int ind = MHelpers.random.Next(nNumFlagSwingSounds);
		StaticFlagSwings[ind].Play(FlagEmitter, MSoundFlags.SF_Play2d, 1f);
	}
	
	/// <summary>
	/// Casts a ray from 0.65 below the eye to a point 2.7 ahead, 0.13 right and 0.2 down. Clients
	/// show a 0.25 s light, 8 sparks, 5 bolts and a hit sound at the impact. The server deals 150
	/// pistol-whip damage, with a 17.5 impulse and 95 as the last argument, all scaled by
	/// GetDamageMultiplier.
	/// </summary>
	protected override void PistolWhipHit()
	{
		if(MyWorld.IsServer == true)
		{
			WriteMessageType(MSGID_WEAPON_PISTOL_WHIP_HIT);
		}
		
		MCollisionInfo cinfo = new MCollisionInfo();
		
		MMatrix tr = Owner.GetEyeTransform();
		Vector start = tr.m3 + MHelpers.VectorDown * 0.65f;
		Vector end = tr.m3 + tr.GetRight() * 0.13f + MHelpers.VectorDown * 0.20f + tr.GetDir() * 2.7f;
		Vector dir = tr.GetDir();
		
		
		if(MyWorld.CollisionCheckRay(Owner.GetOwnerToIgnore(), start, end, MCheckType.CT_OBJECT_AND_WORLD, cinfo))
		{
			if(MHelpers.IsDedicated() == false)
			{
				MLight hLight = new MLight(MyWorld);
				hLight.Diffuse.Set(0.35f, 0.8f, 1.05f, 1);
				hLight.Range = 7;
				hLight.Intensity = 2.5f;
				hLight.Location = cinfo.point - dir;
				hLight.LifeTime = 0.25f;
				hLight.AddKeyFrame(7, hLight.Diffuse, 0, 0.25f);
				
				Vector inPl = cinfo.point + 0.1f * cinfo.normal;
				
				for(int i = 0; i < 8; ++i)
				{
					new BouncySparks(MyWorld, inPl + MHelpers.GetRandomVector(0.1f, 0.1f, 0.1f), MHelpers.RandomVector);
				}
				
				for(int i = 0; i < 5; ++i)
				{
					new SmallElectricBolt(MyWorld, cinfo.point + 0.2f * cinfo.normal + MHelpers.GetRandomVector(0.15f, 0.15f, 0.15f), MHelpers.RandomVector);
				}
				
				int ind = MHelpers.random.Next(nNumFlagHitSounds);
				StaticFlagHits[ind].Play(FlagEmitter, MSoundFlags.SF_Play2d, 1f);
			}
			
			if(MyWorld.IsServer == true)
			{
				if(cinfo.touched is Destroyable && (cinfo.touched as Destroyable).CanTakeLocalDamage() == true)
				{
					(cinfo.touched as Destroyable).Server_TakeDamage(DamageType.PISTOL_WHIP, 150 * GetDamageMultiplier(), Owner, cinfo.point, dir * (17.5f * GetDamageMultiplier()), 95 * GetDamageMultiplier());
				}
			}
		}
	}
}

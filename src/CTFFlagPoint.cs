/*
 * Defines the two team flag actors and the capture point that creates and scores them. On the
 * server in a CTF game, a CTF_FlagPoint creates the flag matching its Team once deserialization
 * completes, and places it 1.7 units above itself. Each server Tick it checks every flag in
 * CTF_Flag.CTF_Flags. When an enemy flag's carrier is on foot inside the capture radius and the
 * point's own flag is at home, the point scores and sends that flag home. Scoring writes a capture
 * message carrying the scorer's ID, and clients run the same TeamScored path to play the sounds.
 */
using System.ComponentModel;

using ScriptingSystem;
using CellFactor;

public class CTF_Flag1 : CTF_Flag
{
	public static string ClassName = "CTF_Flag1";
	private static bool HasCached = false;
	/// <summary>
	/// The model is loaded once for the class; each flag gets its own instance of it through
	/// CreateNewInstance.
	/// </summary>
	private static MModel StaticTPVModel = MPrecacher.PrecacheModel(ClassName, "FlagTeamOne.reb", false);

	public static void Precache()
	{
		if(!HasCached)
		{
			// The flag is passed in and the result stored, so later calls skip this step.
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}
	}

	public CTF_Flag1( MWorld world, CTF_FlagPoint myFlagPoint )
		: base( world, myFlagPoint )
	{
		Initialize();
	}

	public CTF_Flag1( MWorld world )
		: base( world )
	{
		Initialize();
	}

	public override string ToString()
	{
		return "Viper Flag";
	}

	private void Initialize()
	{
		Precache();
		// CTF_FlagPoint.Tick compares this value with the point's Team to tell enemy flags from
		// its own.
		Team = 1;

		if ( GameState.Instance.IsCTFGame() )
		{
			MyModel = new MModel();
			StaticTPVModel.CreateNewInstance( MyModel );

			MyModel.UpdateMatricesOnlyInView = true;
			MyModel.UpdateBBoxMeshOnly = true;
			MyModel.OnlyRootFrameCulling = true;
			// Sets an explicit box 0.1 wide, 2.9 tall and 1.6 deep around the actor origin.
			MyModel.SetUserBBox( new MVector( -0.05f, -1.0f, -0.2f ), new MVector( 0.05f, 1.9f, 1.4f ) );

		}
		else
		{
			// Outside a CTF game the flag gets no model and is hidden and made a ghost object.
			IsHidden = true;
			GhostObject = true;
		}
	}

}

public class CTF_Flag2 : CTF_Flag
{
	public static string ClassName = "CTF_Flag2";
	private static bool HasCached = false;
	private static MModel StaticTPVModel = MPrecacher.PrecacheModel(ClassName, "FlagTeamTwo.reb", false);

	public static void Precache()
	{
		if(!HasCached)
		{
			HasCached = MPrecacher.Precache(ClassName, HasCached);
		}
	}

	public CTF_Flag2( MWorld world, CTF_FlagPoint myFlagPoint )
		: base( world, myFlagPoint )
	{
		Initialize();
	}

	public override string ToString()
	{
		return "Venom Flag";
	}

	public CTF_Flag2( MWorld world )
		: base( world )
	{
		Initialize();
	}

	private void Initialize()
	{
		Precache();
		// Same setup as CTF_Flag1, but with Team 2 and the second team's model.
		Team = 2;

		if ( GameState.Instance.IsCTFGame() )
		{
			MyModel = new MModel();
			StaticTPVModel.CreateNewInstance( MyModel );

			MyModel.UpdateMatricesOnlyInView = true;
			MyModel.UpdateBBoxMeshOnly = true;
			MyModel.OnlyRootFrameCulling = true;
			MyModel.SetUserBBox( new MVector( -0.05f, -1.0f, -0.2f ), new MVector( 0.05f, 1.9f, 1.4f ) );

		}
		else
		{
			IsHidden = true;
			GhostObject = true;
		}
	}
}

[Browsable(true)]
public class CTF_FlagPoint : MNetworkActor
{
	public static string ClassName = "CTF_FlagPoint";
	private static bool HasCached = false;
	
	/// <summary>
	/// Indexed by Team-1, so RefreshModel accepts only Team values 1 and 2.
	/// </summary>
	protected static MModel[] StaticModels = {
		MPrecacher.PrecacheModel(ClassName, "FlagPlatformTeam1.reb", false),
		MPrecacher.PrecacheModel(ClassName, "FlagPlatformTeam2.reb", false),
	};

	/// <summary>
	/// Written by the server when a capture happens and read back in Client_HandleTickMessage.
	/// </summary>
	protected const byte MSGID_CTF_FLAGPOINT_FLAG_CAPTURED = 55;


	/// <summary>
	/// Created only on the server in a CTF game; Tick reads its IsAtHome.
	/// </summary>
	private CTF_Flag MyFlag;
	private NxKinematicBox kinematicBox;

	private bool bInit = false;
	/// <summary>
	/// An enemy flag carrier scores within this distance; PostRender also draws it as a sphere in
	/// the editor.
	/// </summary>
	private float m_CaptureRadius = 2.75f;

	public static void Precache()
	{
		HasCached = MPrecacher.Precache(ClassName, HasCached);
	}


	public CTF_FlagPoint( MWorld world )
		: base( world )
	{
		Precache();

		MyTeam = 1;
		m_NetworkSynchOrder = 0;
		SpawnByName = true;
		SetNetworkTickRate( 0 );
		CollisionFlags = COLLISION_FLAGS.CF_GEOMETRY;
		PhysicsFlags = PHYSICS_FLAGS.PF_NEVER_MOVE;
		StaticObject = true;
		AllowLightIncludeExclude = true;
	}

	protected override void DisposeResources()
	{
		if ( kinematicBox != null )
		{
			kinematicBox.Dispose();
			kinematicBox = null;
		}
		base.DisposeResources();
	}

	public override void Tick()
	{
		// Clients never run the server branch of DeserializationComplete, so they build the model
		// here on their first tick.
		if ( !bInit )
		{
			RefreshModel();
			bInit = true;
		}

		if ( kinematicBox == null )
		{
			kinematicBox = new NxKinematicBox();
			kinematicBox.ForceNoFxScene = true;
			// The size is halved, so the box is 0.55 by 3.1 by 0.55, centred 2 units above the
			// point.
			kinematicBox.Create( this, new MVector( 0.55f, 3.1f, 0.55f ) / 2, 0, (ushort)11 );
			kinematicBox.Location  = Location + 2.0f * MHelpers.VectorUp;
		}

		if ( MHelpers.IsGameApp() && GameState.Instance.IsCTFGame() && MyWorld.IsServer )
		{
			foreach ( CTF_Flag flag in CTF_Flag.CTF_Flags )
			{
				// Example: a Team 2 flag carried on foot 2.0 units from a Team 1 point scores if
				// that point's own flag is at home; at 3.0 units, or with the carrier in a
				// vehicle, it does not.
				if ( flag.Team != Team && flag.HasOwner() && !flag.Owner.IsInVehicle() && ( flag.Owner.Location-Location ).Length() < m_CaptureRadius && MyFlag.IsAtHome ) // Captured
				{
					TeamScored(flag.Owner);
					flag.RestoreToHome(true);
				}
			}
		}

		base.Tick();
	}

	public override void DeserializationComplete()
	{
		if ( MyWorld.IsServer )
		{
			if( MHelpers.IsGameApp() && GameState.Instance.IsCTFGame() )
			{
				if ( Team == 1 )
				{
					// The point passes itself in as the new flag's home.
					MyFlag = new CTF_Flag1( MyWorld,this);
				}
				else
				{
					MyFlag = new CTF_Flag2(MyWorld, this);
				}
			
				MyFlag.Location = GetFlagSpawnLocation();
			}

			// bInit is set so that Tick does not build the model a second time.
			RefreshModel();
			bInit = true;
		}
		base.DeserializationComplete();
	}

	private void TeamScored(MNetworkActor byPlayer)
	{
		// On clients the scorer comes from FindFromID; an actor that is not a Player, or a null
		// result, stops here with no sound.
		if( !(byPlayer is Player) )
			return;

		if ( MyWorld.IsServer )
		{
			// The text names the enemy flag: a Team 1 point captures the Venom flag, which is
			// CTF_Flag2.
			if ( MyTeam == 1 )
				MServer.SendGameMessage(null, "Venom Flag Captured!");
			else
				MServer.SendGameMessage(null, "Viper Flag Captured!");

			GameState.Instance.Server_AddTeamPoints( MyTeam, 1 );
			((PlayerBase)byPlayer).Server_AddToScore( 5 );
			PlayerBase.Server_Announce( (Player)byPlayer, PlayerBase.AnnounceType.CAPTURE_FLAG );
			PlayerBase.Server_UpdateRanks();

			// Queues the capture message so that clients run TeamScored for the same player.
			WriteMessageType(MSGID_CTF_FLAGPOINT_FLAG_CAPTURED);
			WriteNetworkActorID(byPlayer.objectID);

			// A ScoreLimit of 0 or less means there is no limit.
			if( GameState.Instance.ScoreLimit > 0)
			{
				// Check if we exceeded the score limit
				if( GameState.Instance.TeamInfos[ MyTeam ].Score >= GameState.Instance.ScoreLimit )
				{
					GameState.Instance.Server_WinGame( MyTeam );
				}
			}
		}

		// Runs on server and clients. Once the limit is reached, comparing the scores of teams 1
		// and 2 chooses the win or tie sound; otherwise the capture sounds play.
		if( GameState.Instance.ScoreLimit > 0 && GameState.Instance.TeamInfos[ MyTeam ].Score >= GameState.Instance.ScoreLimit )
		{
			if ( GameState.Instance.TeamInfos[ 1 ].Score > GameState.Instance.TeamInfos[ 2 ].Score )
			{
				CTF_Flag.ViperTeamWins.Play2D(MSoundFlags.SF_DEFAULT, 1.0f);
			}
			else if ( GameState.Instance.TeamInfos[ 2 ].Score > GameState.Instance.TeamInfos[ 1 ].Score )
			{
				CTF_Flag.VenomTeamWins.Play2D(MSoundFlags.SF_DEFAULT, 1.0f);
			}
			else
			{
				CTF_Flag.TieGame.Play2D(MSoundFlags.SF_DEFAULT, 1.0f);
			}
		}
		else
		{
			CTF_Flag.CaptureSFX.Play2D(MSoundFlags.SF_DEFAULT, 1.0f);

			if ( MyTeam == 1 )
				CTF_Flag.VenomFlagCaptured.Play2D(MSoundFlags.SF_DEFAULT, 1.0f);
			else
				CTF_Flag.ViperFlagCaptured.Play2D(MSoundFlags.SF_DEFAULT, 1.0f);
		}
	}

	[Category("CTF")]
	[Description("")]
	public int MyTeam
	{
		get
		{
			return Team;
		}

		set
		{
			// Only a real change is applied; in the editor the platform model is swapped to match
			// the new team.
			if ( Team != value )
			{
				Team = value;

				if ( MHelpers.EditorMode )
				{
					RefreshModel();
				}				
			}
		}
	}

	private void RefreshModel()
	{
		if ( MyModel != null )
		{
			MyModel.Dispose();
			MyModel = null;
		}

		if ( !MHelpers.IsGameApp() || GameState.Instance.IsCTFGame() )
		{
			MyModel = new MModel();
			StaticModels[Team-1].CreateNewInstance(MyModel);
		}
		else
		{
			// In the game outside CTF, the point is hidden and removed by setting LifeTime to 0.
			IsHidden = true;
			GhostObject = true;
			LifeTime = 0;
		}
	}

	public MVector GetFlagSpawnLocation()
	{
		return Location + MHelpers.VectorUp * 1.7f;
	}

	public override string ToString()
	{
		return "";
	}

	public override void PostRender( MCamera camera )
	{
		// Draws only in the editor, never in the game app.
		if ( MHelpers.IsGameApp() )
			return;

		if( m_CaptureRadius > 0 )
		{
			MCanvas.InitLine3D();

			// Scales a unit sphere by the radius and places it at Location before the actor's
			// Rotation is applied.
			MMatrix sphereTM = new MMatrix();
			sphereTM.SetIdentity();
			sphereTM.m3 = Location;
			sphereTM.m0 = new MVector( m_CaptureRadius, 0, 0 );
			sphereTM.m1 = new MVector( 0, m_CaptureRadius, 0 );
			sphereTM.m2 = new MVector( 0, 0, m_CaptureRadius );
			MCanvas.SetTransform( Rotation * sphereTM );

			// Team 1 is drawn red and any other team blue.
			if ( Team == 1 )
				SphereShape.DrawSphere( MHelpers.ColorFromRGBA( 240, 40, 40, 255 ) );
			else
				SphereShape.DrawSphere( MHelpers.ColorFromRGBA( 40, 40, 240, 255 ) );
			
			MCanvas.EndLine3D();
		}
	}

	public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer )
	{
		switch ( message )
		{
			case MSGID_CTF_FLAGPOINT_FLAG_CAPTURED: // 55
			{
				// Reads the actor ID the server wrote in TeamScored.
				MNetworkActor byPlayer = MNetworkActor.FindFromID(ReadNetworkActorID(packetBuffer));
				TeamScored(byPlayer);
			} break;
				
				
			default:
				base.Client_HandleTickMessage(message,packetBuffer);
				break;
		}
	}

}

using System.Collections;
using ScriptingSystem;

[System.ComponentModel.Browsable(true)]
public class PlayerSpawnPoint : MActor
{
	public static string ClassName = "PlayerSpawnPoint";

	static bool HasCached = false;
	
	public static void Precache()
	{
		HasCached = MPrecacher.Precache(ClassName, HasCached);
	}

	public int MyTeam
	{
		get { return Team; }
		set { Team = value; }
	}
	public int MyCTFTeam
	{
		get{ return CTFTeam;}
		set { CTFTeam = value; }
	}

	//%SERIALIZEFLAGS{MyTeam,MyCTFTeam}

	static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "Arrow.reb", false);
	
	int CTFTeam = -1;

	public bool CanBeUsedByBots
	{
		get { return m_CanBeUsedByBots; }
		set { m_CanBeUsedByBots = value; }
	}
	bool m_CanBeUsedByBots = true;
	//%SERIALIZEFLAGS{CanBeUsedByBots}

	public static ArrayList PlayerSpawnPoints = new ArrayList();
	int m_Index = -1;

	float m_fLastSpawnTime;
	float m_fDistanceToClosestEnemy;
	int m_UsageCount;

	public PlayerSpawnPoint(MWorld world) : base(world)
	{
		HasCached = MPrecacher.Precache("PlayerSpawnPoint", HasCached);

		GhostObject = true;

		if (MHelpers.IsGameApp())
		{
			IsHidden = true;
		}
		else
		{
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);
		}

		// Every constructed point registers itself in the global list. DisposeResources removes it
		// again, so the list only holds live points.
		PlayerSpawnPoints.Add(this);
	}

	public override void DeserializationComplete()
	{
		if (MHelpers.EditorMode == true)
		{
			return;
		}

		if (GameState.Instance == null)
		{
			return;
		}

		if (GameState.Instance.GameType == GameTypes.CTF)
		{
			if (CTFTeam == -1)
			{
				// A LifeTime of 0 removes points that do not belong to the current mode. In CTF,
				// points without a CTF team are dropped; outside CTF, CTF points are dropped.
				LifeTime = 0;
			}
		}
		else
		{
			if (CTFTeam != -1)
			{
				LifeTime = 0;
			}
		}
	}

	public override void Clone(MActor dest)
	{
		base.Clone (dest);

		PlayerSpawnPoint destcls = (PlayerSpawnPoint)dest;
		destcls.MyTeam = MyTeam;
		destcls.MyCTFTeam = MyCTFTeam;
	}

	protected override void DisposeResources()
	{
		PlayerSpawnPoints.Remove(this);
		
		base.DisposeResources();
	}

	public static int GetNumSpawnPointsOnTeam(int team)
	{
		int count = 0;
		foreach (PlayerSpawnPoint p in PlayerSpawnPoints)
		{
			if (p.Team == team)
			{
				++count;
			}
		}
		return count;
	}

	public static MMatrix GetAnySpawnPoint(int team)
	{
		MMatrix Spawn = new MMatrix();

		if (PlayerSpawnPoints.Count > 0)
		{
			//this happens when we have no team-specific spawn points
			if (GetNumSpawnPointsOnTeam(team) == 0)
			{
				// The random retry loop below only ends because this count guarantees at least one
				// point on team 0 exists.
				if (GetNumSpawnPointsOnTeam(0) > 0)
				{
					PlayerSpawnPoint Point = null;
					while (Point == null)
					{
						PlayerSpawnPoint temp = (PlayerSpawnPoint)PlayerSpawnPoints[MHelpers.random.Next(PlayerSpawnPoints.Count)];
						if (temp.Team == 0)
						{
							Point = temp;
						}
					}
					
					Point.Rotation.Copy(Spawn);
					Point.Location.Copy(Spawn.m3);
				}
			}
			else
			{
				PlayerSpawnPoint Point = null;
				while (Point == null)
				{
					PlayerSpawnPoint temp = (PlayerSpawnPoint)PlayerSpawnPoints[MHelpers.random.Next(PlayerSpawnPoints.Count)];
					// GetNumSpawnPointsOnTeam was non-zero for this team, so a matching point
					// exists and the loop ends.
					if (temp.Team == team)
					{
						Point = temp;
					}
				}
				
				Point.Rotation.Copy(Spawn);
				Point.Location.Copy(Spawn.m3);
			}
		}
		
		return Spawn;
	}

	public static MMatrix GetSpectatingSpawnPoint()
	{
		MMatrix Spawn = new MMatrix();

		if (PlayerSpawnPoints.Count == 0)
		{
			return Spawn;
		}

		PlayerSpawnPoint Point = null;

		ArrayList specPoints = new ArrayList();

		//we want a spawn point without a team
		for (int n = 0; n < PlayerSpawnPoints.Count; ++n)
		{
			Point = (PlayerSpawnPoint)PlayerSpawnPoints[n];
			if (Point.Team == -1)
			{
				specPoints.Add(Point);
			}
		}

		if (specPoints.Count == 0)
		{
			//we don't have any specific spawn points for the spectating team
			Point = (PlayerSpawnPoint)PlayerSpawnPoints[0];
		}
		else
		{
			//pick a random spot from the accumulated points
			int n = MHelpers.random.Next(specPoints.Count);
			Point = (PlayerSpawnPoint)specPoints[n];

			//just making sure!
			specPoints.Clear();
		}

		Point.Rotation.Copy(Spawn);
		Point.Location.Copy(Spawn.m3);

		return Spawn;
	}

	public static MMatrix GetSpawnPoint(PlayerBase ThePlayer)
	{
		MMatrix Spawn = new MMatrix();

		if (PlayerSpawnPoints.Count == 0)
		{
			return Spawn;
		}

		PlayerSpawnPoint Point = null;

		if (GameState.Instance == null || (GetNumSpawnPointsOnTeam(ThePlayer.Team) == 0 && GameState.Instance.GameType != GameTypes.CTF))
		{
			//the editor should hit this block, they don't have multi-team spawns
			Point = (PlayerSpawnPoint)PlayerSpawnPoints[0];
		}
		else
		{
			Point = GetIdealSpawnPoint(ThePlayer);

			if (Point == null)
			{
				// GetIdealSpawnPoint returns null when no point matches the player's team or bot
				// restrictions. The last-used index is then left untouched.
				Point = (PlayerSpawnPoint)PlayerSpawnPoints[0];
			}
			else
			{
				//store this off to use later.  we generate an index in BuildListOfValidSpawnPoints above
				ThePlayer.m_LastPlayerSpawnPointIndex = Point.m_Index;
			}
		}

		Point.Rotation.Copy(Spawn);
		Point.Location.Copy(Spawn.m3);

		return Spawn;
	}

	public static PlayerSpawnPoint GetIdealSpawnPoint(PlayerBase ThePlayer)
	{
		ArrayList SpawnPoints = new ArrayList();
		PlayerSpawnPoint SelectedSpawnPoint = null;

		if (GameState.Instance.GameType == GameTypes.CTF)
		{
			BuildListOfValidCTFSpawnPoints(SpawnPoints, ThePlayer);
		}
		else
		{
			BuildListOfValidSpawnPoints(SpawnPoints, ThePlayer);
		}

		if (SpawnPoints.Count == 0)
		{
			return null;
		}
		
		if (SpawnPoints.Count == 1)
		{
			SelectedSpawnPoint = (PlayerSpawnPoint)SpawnPoints[0];
		}
		else
		{
			// The player's previous point is removed before choosing, so a player does not respawn
			// on the same spot twice in a row when there are alternatives.
			RemoveLastUsedSpawnPoint(SpawnPoints, ThePlayer);

			PlayerSpawnPoint FarthestPoint = GetRandomFarthestSpawnPoint(SpawnPoints);
			PlayerSpawnPoint OldestPoint = GetOldestSpawnPoint(SpawnPoints);

			//we don't want to flip-flop between spawn points if both are reasonable
			if (FarthestPoint == OldestPoint)
			{
				SelectedSpawnPoint = FarthestPoint;
			}
			else
			{
				// Players spawning for the first time skip the oldest-point branch and always get
				// the farthest point.
				if (ThePlayer.m_LastPlayerSpawnPointIndex != -1)
				{
					if (OldestPoint != null)
					{
						//if this spawn point has never been used, or has not been used in the last 60 seconds, prefer it over a farther spawn point
						if (OldestPoint.m_UsageCount == 0 || OldestPoint.m_fLastSpawnTime < (FarthestPoint.m_fLastSpawnTime - 60.0f))
						{
							//if the closest player is far away (closer enemies are a greater concern) and the oldest spawn point isn't too close to an enemy
							if (OldestPoint.m_fDistanceToClosestEnemy > 75.0f)
							{
								//50/50 chance of using the oldest point vs the farthest point
								if (MHelpers.random.Next(100) < 50)
								{
									SelectedSpawnPoint = OldestPoint;
								}
							}
						}
					}
				}

				if (SelectedSpawnPoint == null)
				{
					SelectedSpawnPoint = FarthestPoint;
				}
			}
		}


		SpawnPoints.Clear();

		// Recording the time and usage count here is what feeds GetOldestSpawnPoint and the
		// 60-second rule on later spawns.
		SelectedSpawnPoint.m_fLastSpawnTime = MHelpers.Seconds;
		++SelectedSpawnPoint.m_UsageCount;

		return SelectedSpawnPoint;
	}

	static void BuildListOfValidSpawnPoints(ArrayList SpawnPoints, PlayerBase ThePlayer)
	{
		int TeamToMatch = ((MActor)ThePlayer).Team;

		//ignore team spawns in DM games
		if (!GamePrefs.Instance.TeamGame)
		{
			// A match value of -1 accepts every team point. Enemies are then every other player,
			// regardless of team.
			TeamToMatch = -1;
		}

		for (int n = 0; n < PlayerSpawnPoints.Count; ++n)
		{
			PlayerSpawnPoint Point = (PlayerSpawnPoint)PlayerSpawnPoints[n];
			// Points with Team -1 are spectator points, so they never appear in the spawn list for
			// a player.
			if (Point.Team != -1)
			{
				if (TeamToMatch == -1 || Point.Team == TeamToMatch)
				{
					//bots need to NOT use certain spawn points,
					//generally things that use moving geometry
					if (!(ThePlayer is KynapseHSBot) ||
						Point.CanBeUsedByBots)
					{
						// m_Index is this point's position in PlayerSpawnPoints at the time the
						// list is built. It is stored on the player and compared on the next
						// spawn, so it only identifies the same point while the global list order
						// stays unchanged.
						Point.m_Index = n;
						SpawnPoints.Add(Point);
						
						Point.m_fDistanceToClosestEnemy = GetClosestDistanceEnemiesAreToSpawnPoint(Point, ThePlayer, TeamToMatch);
					}
				}
			}
		}
		
		// The comparer sorts the list by distance to the closest enemy, farthest first.
		// GetRandomFarthestSpawnPoint relies on that order: it stops counting at the first point
		// closer than 60.
		PlayerSpawnPoint_Comparer _Comparer = new PlayerSpawnPoint_Comparer();
		SpawnPoints.Sort(_Comparer);
	}
	
	class PlayerSpawnPoint_Comparer : IComparer
	{
		public int Compare(object x, object y)
		{
			// This is a reversed comparison, so larger distances sort earlier. For distances 20,
			// 90 and 70 the order becomes 90, 70, 20.
			if (((PlayerSpawnPoint)x).m_fDistanceToClosestEnemy < ((PlayerSpawnPoint)y).m_fDistanceToClosestEnemy)
			{
				return 1;
			}
			else if (((PlayerSpawnPoint)x).m_fDistanceToClosestEnemy > ((PlayerSpawnPoint)y).m_fDistanceToClosestEnemy)
			{
				return -1;
			}

			return 0;
		}
	}

	static void BuildListOfValidCTFSpawnPoints(ArrayList SpawnPoints, PlayerBase ThePlayer)
	{
		int TeamToMatch = ((MActor)ThePlayer).Team;

		for (int n = 0; n < PlayerSpawnPoints.Count; ++n)
		{
			PlayerSpawnPoint Point = (PlayerSpawnPoint)PlayerSpawnPoints[n];
			if (Point.CTFTeam != -1 && Point.CTFTeam == TeamToMatch)
			{
				Point.m_Index = n;
				SpawnPoints.Add(Point);

				Point.m_fDistanceToClosestEnemy = GetClosestDistanceEnemiesAreToSpawnPoint(Point, ThePlayer, TeamToMatch);
			}
		}

		PlayerSpawnPoint_Comparer _Comparer = new PlayerSpawnPoint_Comparer();
		SpawnPoints.Sort(_Comparer);
	}

	//find the longest-unused spawn point
	static PlayerSpawnPoint GetOldestSpawnPoint(ArrayList SpawnPoints)
	{
		PlayerSpawnPoint OldestPoint = null;

		for (int n = 0; n < SpawnPoints.Count; ++n)
		{
			PlayerSpawnPoint Point = (PlayerSpawnPoint)SpawnPoints[n];

			//if the usage count is zero, then this is an unused spawn
			if (Point.m_UsageCount > 0)
			{
				if (OldestPoint == null || Point.m_fLastSpawnTime < OldestPoint.m_fLastSpawnTime)
				{
					OldestPoint = Point;
				}
			}
			else
			{
				//50/50 odds of using it
				if (MHelpers.random.Next(100) < 50)
				{
					OldestPoint = Point;
				}
			}
		}

		return OldestPoint;
	}

	//remove the last-used spawn point from our standings
	static void RemoveLastUsedSpawnPoint(ArrayList SpawnPoints, PlayerBase ThePlayer)
	{
		//if this guy hasn't died yet, don't remove any spawn points from the pool
		if (ThePlayer.m_LastPlayerSpawnPointIndex == -1)
		{
			return;
		}

		for (int n = 0; n < SpawnPoints.Count; ++n)
		{
			PlayerSpawnPoint Point = (PlayerSpawnPoint)SpawnPoints[n];
			if (Point.m_Index == ThePlayer.m_LastPlayerSpawnPointIndex)
			{
				SpawnPoints.RemoveAt(n);
				break;
			}
		}
	}

	static PlayerSpawnPoint GetRandomFarthestSpawnPoint(ArrayList SpawnPoints)
	{
		PlayerSpawnPoint SelectedSpawnPoint = null;

		int count = 0;
		for (int n = 0; n < SpawnPoints.Count; ++n)
		{
			PlayerSpawnPoint Point = (PlayerSpawnPoint)SpawnPoints[n];

			//find the number of spawn points that are at least 60 units from
			//an enemy player
			if (Point.m_fDistanceToClosestEnemy < 60.0f)
			{
				// The list is sorted farthest first, so once one point is under 60 every later
				// point is too. With distances 90, 70, 20 the count is 2, and the pick is made
				// from indices 0 and 1.
				break;
			}

			++count;
		}

		//if there were no spawn points at least 60 units from
		//an enemy player, we should just use the first one...
		if (count == 0)
		{
			// Index 0 is still the farthest point from any enemy, even though it is under 60.
			SelectedSpawnPoint = (PlayerSpawnPoint)SpawnPoints[0];
		}
		else
		{
			//of the valid possibilities, pick one at random
			SelectedSpawnPoint = (PlayerSpawnPoint)SpawnPoints[MHelpers.random.Next(101) % count];
		}

		return SelectedSpawnPoint;
	}

	static PlayerSpawnPoint GetRandomFurthestSpawnPoint(PlayerBase ThePlayer, int Team)
	{
		PlayerSpawnPoint SelectedSpawnPoint = null;
		
		float FurthestSpawnPointDistance = 0.0f;
		ArrayList FurthestSpawnPointsSet = new ArrayList();
		
		for (int n = 0; n < PlayerSpawnPoints.Count; ++n)
		{
			//don't reuse the last spawn point
			if (n != ThePlayer.m_LastPlayerSpawnPointIndex)
			{
				PlayerSpawnPoint Point = (PlayerSpawnPoint)PlayerSpawnPoints[n];
				if (Point.Team != -1)
				{
					if (Team == -1 || Point.Team == Team)
					{
						float DistanceToClosestEnemy = GetClosestDistanceEnemiesAreToSpawnPoint(Point, ThePlayer, Team);
						
						if (DistanceToClosestEnemy > FurthestSpawnPointDistance)
						{
							FurthestSpawnPointsSet.Clear();
							
							Point.m_Index = n;
							FurthestSpawnPointsSet.Add(Point);
							
							FurthestSpawnPointDistance = DistanceToClosestEnemy;
						}
						else if (DistanceToClosestEnemy == FurthestSpawnPointDistance)
						{
							Point.m_Index = n;
							FurthestSpawnPointsSet.Add(Point);
						}
					}
				}
			}
		}
		
		int Index = MHelpers.random.Next(FurthestSpawnPointsSet.Count);
		SelectedSpawnPoint = (PlayerSpawnPoint)FurthestSpawnPointsSet[Index];

		ThePlayer.m_LastPlayerSpawnPointIndex = SelectedSpawnPoint.m_Index;

		FurthestSpawnPointsSet.Clear();
		
		return SelectedSpawnPoint;
	}
	
	static float GetClosestDistanceEnemiesAreToSpawnPoint(PlayerSpawnPoint SpawnPoint, PlayerBase ThePlayer, int Team)
	{
		// With no enemies counted, the distance stays at 10000. Every point then sorts as equally
		// far and counts as safe.
		float DistanceToClosestEnemy = 10000.0f;

		int n = 0;
		float DistanceToPlayer = 0.0f;
		foreach (Player P in Player.Players)
		{
			if (P != ThePlayer)
			{
				if (Team == -1 || P.Team != Team)
				{
					DistanceToPlayer = (SpawnPoint.Location - P.Location).Length();
					
					if (n == 0)
					{
						DistanceToClosestEnemy = DistanceToPlayer;
					}
					else if (DistanceToPlayer < DistanceToClosestEnemy)
					{
						DistanceToClosestEnemy = DistanceToPlayer;
					}
					
					++n;
				}
			}
		}
		
		// This writes the result onto the point as well as returning it. The sort and the
		// selection both read the stored field.
		SpawnPoint.m_fDistanceToClosestEnemy = DistanceToClosestEnemy;
		
		return DistanceToClosestEnemy;
	}

	static bool CanEnemiesSeeSpawnPoint(PlayerSpawnPoint SpawnPoint, PlayerBase ThePlayer, int Team)
	{
		MCollisionInfo Info = new MCollisionInfo();

		foreach (Player P in Player.Players)
		{
			if (P != ThePlayer)
			{
				if (Team == -1 || P.Team != Team)
				{
					// This returns true as soon as any one enemy has an unobstructed ray to the
					// point.
					if (ThePlayer.MyWorld.CollisionCheckRay(SpawnPoint, SpawnPoint.Location, P.Location, MCheckType.Visibility | MCheckType.DONTINITCOLLISIONINFO, Info))
					{
						return true;
					}
				}
			}
		}
		
		return false;
	}
}

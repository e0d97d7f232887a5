/*
 * One remembered observation of a player, holding a value, position, normal and lifetime, stamped
 * at creation with MHelpers.Seconds as its start time.
 */
using ScriptingSystem;

namespace AI.DataTypes
{
	public struct AIMemory
	{
		public float StartTime;
		public float LifeTime;
		public float Value;
        public PlayerBase Player;
		public MVector Position;
		public MVector Normal;

        public AIMemory(float lifeTime, float value, PlayerBase player, MVector position, MVector normal)
		{
			StartTime = MHelpers.Seconds;
			LifeTime = lifeTime;
			Value = value;
			Position = position;
			Normal = normal;
		    Player = player;
		}
	}
}

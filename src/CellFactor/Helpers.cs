using System;
using ScriptingSystem;
namespace CellFactor
{
	public sealed class Helpers
	{
		/// <summary>
		/// Writes x,y,z with commas and the current culture, so a culture that uses a decimal comma
		/// gives more than three fields and ReadVector misreads it.
		/// </summary>
		public static string WriteVector(MVector vec)
		{
			return vec.x+","+vec.y+","+vec.z;
		}
		/// <summary>
		/// Needs at least three comma-separated numbers; fewer throws IndexOutOfRangeException, and
		/// extra fields are ignored.
		/// </summary>
		public static MVector ReadVector(string vec)
		{
			MVector ret=new MVector();
			string[] segs=vec.Split(',');
			ret.Set(Convert.ToSingle(segs[0]), Convert.ToSingle(segs[1]), Convert.ToSingle(segs[2]));
			return ret;
		}

		/// <summary>
		/// Writes 16 fields, row by row: m0, p0, m1, p1, m2, p2, m3, p3. ReadMatrix reads them in
		/// this same order.
		/// </summary>
		public static string WriteMatrix(MMatrix mat)
		{
			return WriteVector(mat.m0) + ","+ mat.p0 +"," + WriteVector(mat.m1) +","+ mat.p1 + "," +	WriteVector(mat.m2) +","+ mat.p2 + "," +WriteVector(mat.m3) + "," +mat.p3 ;
		}

		/// <summary>
		/// Needs 16 fields in WriteMatrix order; fewer throws.
		/// </summary>
		public static MMatrix ReadMatrix(string matrix)
		{
			string[] vec=matrix.Split(',');
			MMatrix ret=new MMatrix();
			ret.m0.Set(Convert.ToSingle(vec[0]), Convert.ToSingle(vec[1]),Convert.ToSingle(vec[2]));
			ret.p0=Convert.ToSingle(vec[3]);
			ret.m1.Set(Convert.ToSingle(vec[4]), Convert.ToSingle(vec[5]),Convert.ToSingle(vec[6]));
			ret.p1=Convert.ToSingle(vec[7]);
			ret.m2.Set(Convert.ToSingle(vec[8]), Convert.ToSingle(vec[9]),Convert.ToSingle(vec[10]));
			ret.p2=Convert.ToSingle(vec[11]);
			ret.m3.Set(Convert.ToSingle(vec[12]), Convert.ToSingle(vec[13]),Convert.ToSingle(vec[14]));
			ret.p3=Convert.ToSingle(vec[15]);
			return ret;
		}

	}
}

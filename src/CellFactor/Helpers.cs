/*
 * Converts vectors and matrices to and from comma-separated text in the invariant culture, so the
 * text reads back the same whatever the machine's regional number format. WriteMatrix and
 * ReadMatrix share one fixed field order and must stay in step.
 */
using System;
using System.Globalization;
using ScriptingSystem;
namespace CellFactor
{
	public sealed class Helpers
	{
		/// <summary>
		/// Writes x,y,z with commas and the invariant culture, so a decimal comma never adds a
		/// field.
		/// </summary>
		public static string WriteVector(MVector vec)
		{
			return vec.x.ToString(CultureInfo.InvariantCulture)+","+vec.y.ToString(CultureInfo.InvariantCulture)+","+vec.z.ToString(CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Expects at least three comma-separated numbers. Fewer throws IndexOutOfRangeException,
		/// extra fields are ignored, and non-numeric text throws FormatException.
		/// </summary>
		public static MVector ReadVector(string vec)
		{
			MVector ret=new MVector();
			string[] segs=vec.Split(',');
			ret.Set(Convert.ToSingle(segs[0], CultureInfo.InvariantCulture), Convert.ToSingle(segs[1], CultureInfo.InvariantCulture), Convert.ToSingle(segs[2], CultureInfo.InvariantCulture));
			return ret;
		}

		/// <summary>
		/// Writes sixteen fields, each row followed by its p value: m0 xyz, p0, m1 xyz, p1, m2 xyz,
		/// p2, m3 xyz, p3.
		/// </summary>
		public static string WriteMatrix(MMatrix mat)
		{
			return WriteVector(mat.m0) + ","+ mat.p0.ToString(CultureInfo.InvariantCulture) +"," + WriteVector(mat.m1) +","+ mat.p1.ToString(CultureInfo.InvariantCulture) + "," +	WriteVector(mat.m2) +","+ mat.p2.ToString(CultureInfo.InvariantCulture) + "," +WriteVector(mat.m3) + "," +mat.p3.ToString(CultureInfo.InvariantCulture) ;
		}

		/// <summary>
		/// Reads the same order back. For "1,0,0,0,0,1,0,0,0,0,1,0,5,6,7,1", m0 is (1,0,0), p0 is
		/// 0, m3 is (5,6,7) and p3 is 1. Fewer than sixteen fields throws IndexOutOfRangeException.
		/// </summary>
		public static MMatrix ReadMatrix(string matrix)
		{
			string[] vec=matrix.Split(',');
			MMatrix ret=new MMatrix();
			ret.m0.Set(Convert.ToSingle(vec[0], CultureInfo.InvariantCulture), Convert.ToSingle(vec[1], CultureInfo.InvariantCulture),Convert.ToSingle(vec[2], CultureInfo.InvariantCulture));
			ret.p0=Convert.ToSingle(vec[3], CultureInfo.InvariantCulture);
			ret.m1.Set(Convert.ToSingle(vec[4], CultureInfo.InvariantCulture), Convert.ToSingle(vec[5], CultureInfo.InvariantCulture),Convert.ToSingle(vec[6], CultureInfo.InvariantCulture));
			ret.p1=Convert.ToSingle(vec[7], CultureInfo.InvariantCulture);
			ret.m2.Set(Convert.ToSingle(vec[8], CultureInfo.InvariantCulture), Convert.ToSingle(vec[9], CultureInfo.InvariantCulture),Convert.ToSingle(vec[10], CultureInfo.InvariantCulture));
			ret.p2=Convert.ToSingle(vec[11], CultureInfo.InvariantCulture);
			ret.m3.Set(Convert.ToSingle(vec[12], CultureInfo.InvariantCulture), Convert.ToSingle(vec[13], CultureInfo.InvariantCulture),Convert.ToSingle(vec[14], CultureInfo.InvariantCulture));
			ret.p3=Convert.ToSingle(vec[15], CultureInfo.InvariantCulture);
			return ret;
		}

	}
}

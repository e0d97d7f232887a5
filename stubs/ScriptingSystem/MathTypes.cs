// Stand-in for the game engine's scripting API (not the engine): vectors, matrices, boxes and colours.
using System;
using System.Globalization;

namespace ScriptingSystem
{
    public class MVector
    {
        public float x;
        public float y;
        public float z;

        public MVector()
        {
        }

        public MVector(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public MVector(MVector v)
        {
            if (v != null)
            {
                x = v.x;
                y = v.y;
                z = v.z;
            }
        }

        public float X
        {
            get { return x; }
            set { x = value; }
        }

        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        public float Z
        {
            get { return z; }
            set { z = value; }
        }

        public float this[int index]
        {
            get { return index == 0 ? x : (index == 1 ? y : z); }
            set
            {
                if (index == 0)
                {
                    x = value;
                }
                else if (index == 1)
                {
                    y = value;
                }
                else
                {
                    z = value;
                }
            }
        }

        public void Set(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public void Set(MVector v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        // Copies this vector into target.
        public void Copy(MVector target)
        {
            target.x = x;
            target.y = y;
            target.z = z;
        }

        public MVector Clone()
        {
            return new MVector(x, y, z);
        }

        public float Length()
        {
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        public float LengthSq()
        {
            return x * x + y * y + z * z;
        }

        public float LengthSquared()
        {
            return LengthSq();
        }

        public float Length2D()
        {
            return (float)Math.Sqrt(x * x + z * z);
        }

        public MVector Normalized()
        {
            float l = Length();
            if (l < 1e-12f)
            {
                return new MVector();
            }
            return new MVector(x / l, y / l, z / l);
        }

        public float Normalize()
        {
            float l = Length();
            if (l >= 1e-12f)
            {
                x /= l;
                y /= l;
                z /= l;
            }
            return l;
        }

        public float Dot(MVector v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public MVector Cross(MVector v)
        {
            return new MVector(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        public MVector cross(MVector v)
        {
            return Cross(v);
        }

        // v x this: the scripts rebuild a rotation's m2 as -m0.crossNormalized(m1).
        public MVector crossNormalized(MVector v)
        {
            return v.Cross(this).Normalized();
        }

        public float Distance(MVector v)
        {
            return (this - v).Length();
        }

        public float DistanceSq(MVector v)
        {
            return (this - v).LengthSq();
        }

        public bool Cmp(MVector v)
        {
            return x == v.x && y == v.y && z == v.z;
        }

        public bool Cmp(MVector v, float epsilon)
        {
            return Math.Abs(x - v.x) <= epsilon && Math.Abs(y - v.y) <= epsilon && Math.Abs(z - v.z) <= epsilon;
        }

        public bool IsZero()
        {
            return x == 0 && y == 0 && z == 0;
        }

        public bool IsNearlyZero()
        {
            return Math.Abs(x) < 1e-4f && Math.Abs(y) < 1e-4f && Math.Abs(z) < 1e-4f;
        }

        // Angle in radians between this and v.
        public float RadAngle(MVector v)
        {
            float l = Length() * v.Length();
            if (l < 1e-12f)
            {
                return 0;
            }
            float c = Dot(v) / l;
            if (c > 1)
            {
                c = 1;
            }
            if (c < -1)
            {
                c = -1;
            }
            return (float)Math.Acos(c);
        }

        public float CalcAngle(MVector v)
        {
            return RadAngle(v) * 180.0f / (float)Math.PI;
        }

        // Turn around Y from direction a to direction b, in degrees 0..360.
        public float CalcAngle(MVector a, MVector b)
        {
            double angle = (Math.Atan2(b.x, b.z) - Math.Atan2(a.x, a.z)) * 180.0 / Math.PI;
            angle %= 360.0;
            if (angle < 0)
            {
                angle += 360.0;
            }
            return (float)angle;
        }

        // Heading angle in degrees around the Y axis, as MakeDirection takes it.
        public float Yaw()
        {
            return (float)(Math.Atan2(x, z) * 180.0 / Math.PI);
        }

        // Turns this vector around the Y axis, in degrees.
        public void RotateY(float degrees)
        {
            MVector r = MMatrix.RotationY(degrees * (float)Math.PI / 180.0f).RotateVector(this);
            Set(r);
        }

        // Yaw and pitch of this direction, in degrees.
        public void GetAngles(ref float yaw, ref float pitch)
        {
            yaw = (float)(Math.Atan2(x, z) * 180.0 / Math.PI);
            float l = Length();
            pitch = l < 1e-12f ? 0 : (float)(-Math.Asin(Math.Max(-1.0f, Math.Min(1.0f, y / l))) * 180.0 / Math.PI);
        }

        // Projection of this vector on n.
        public MVector Project(MVector n)
        {
            float d = n.Dot(n);
            if (d < 1e-20f)
            {
                return new MVector();
            }
            return n * (Dot(n) / d);
        }

        // Removes from this vector its component along n.
        public void RemoveComponent(MVector n)
        {
            Set(this - Project(n));
        }

        // Closest point to this one on the segment a-b.
        public MVector ClosestPointOnLine(MVector a, MVector b)
        {
            MVector ab = b - a;
            float l = ab.Dot(ab);
            if (l < 1e-20f)
            {
                return new MVector(a);
            }
            float t = (this - a).Dot(ab) / l;
            if (t < 0)
            {
                t = 0;
            }
            if (t > 1)
            {
                t = 1;
            }
            return a + ab * t;
        }

        public float DistanceToLine(MVector a, MVector b)
        {
            return (this - ClosestPointOnLine(a, b)).Length();
        }

        public MVector Lerp(MVector to, float t)
        {
            return this + (to - this) * t;
        }

        // Direction from yaw (around Y, 0 = +Z) and pitch (positive looks down), in degrees.
        public static MVector MakeDirection(float yawDegrees, float pitchDegrees, float rollDegrees)
        {
            double yaw = yawDegrees * Math.PI / 180.0;
            double pitch = pitchDegrees * Math.PI / 180.0;
            double cp = Math.Cos(pitch);
            return new MVector((float)(Math.Sin(yaw) * cp), (float)-Math.Sin(pitch), (float)(Math.Cos(yaw) * cp));
        }

        public static MVector FromString(string text)
        {
            MVector v = new MVector();
            if (string.IsNullOrEmpty(text))
            {
                return v;
            }
            string[] parts = text.Trim().Trim('(', ')').Split(new char[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                v.x = ParseFloat(parts[0]);
            }
            if (parts.Length > 1)
            {
                v.y = ParseFloat(parts[1]);
            }
            if (parts.Length > 2)
            {
                v.z = ParseFloat(parts[2]);
            }
            return v;
        }

        internal static float ParseFloat(string s)
        {
            float f;
            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
            return f;
        }

        public override string ToString()
        {
            return x.ToString(CultureInfo.InvariantCulture) + " " + y.ToString(CultureInfo.InvariantCulture) + " " + z.ToString(CultureInfo.InvariantCulture);
        }

        public static MVector operator +(MVector a, MVector b)
        {
            return new MVector(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static MVector operator -(MVector a, MVector b)
        {
            return new MVector(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static MVector operator -(MVector a)
        {
            return new MVector(-a.x, -a.y, -a.z);
        }

        public static MVector operator *(MVector a, float f)
        {
            return new MVector(a.x * f, a.y * f, a.z * f);
        }

        public static MVector operator *(float f, MVector a)
        {
            return new MVector(a.x * f, a.y * f, a.z * f);
        }

        public static MVector operator /(MVector a, float f)
        {
            return new MVector(a.x / f, a.y / f, a.z / f);
        }

        // Component-wise product.
        public static MVector operator *(MVector a, MVector b)
        {
            return new MVector(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        // Cross product.
        public static MVector operator ^(MVector a, MVector b)
        {
            return a.Cross(b);
        }

        // Dot product.
        public static float operator |(MVector a, MVector b)
        {
            return a.Dot(b);
        }
    }

    // Row-vector matrix: m0 right (X), m1 up (Y), m2 direction (Z), m3 translation.
    public class MMatrix
    {
        public MVector m0 = new MVector(1, 0, 0);
        public MVector m1 = new MVector(0, 1, 0);
        public MVector m2 = new MVector(0, 0, 1);
        public MVector m3 = new MVector(0, 0, 0);
        public float p0;
        public float p1;
        public float p2;
        public float p3 = 1;

        public MMatrix()
        {
        }

        public MMatrix(MMatrix rotation)
        {
            if (rotation != null)
            {
                rotation.Copy(this);
            }
        }

        public MMatrix(MMatrix rotation, MVector location)
        {
            if (rotation != null)
            {
                m0.Set(rotation.m0);
                m1.Set(rotation.m1);
                m2.Set(rotation.m2);
            }
            if (location != null)
            {
                m3.Set(location);
            }
        }

        public MMatrix(MVector right, MVector up, MVector dir)
        {
            m0.Set(right);
            m1.Set(up);
            m2.Set(dir);
        }

        public MMatrix(MVector right, MVector up, MVector dir, MVector location)
        {
            m0.Set(right);
            m1.Set(up);
            m2.Set(dir);
            m3.Set(location);
        }

        public float this[int row, int col]
        {
            get { return Row(row)[col]; }
            set { Row(row)[col] = value; }
        }

        MVector Row(int row)
        {
            switch (row)
            {
                case 0: return m0;
                case 1: return m1;
                case 2: return m2;
                default: return m3;
            }
        }

        // Copies this matrix into target.
        public void Copy(MMatrix target)
        {
            target.m0.Set(m0);
            target.m1.Set(m1);
            target.m2.Set(m2);
            target.m3.Set(m3);
            target.p0 = p0;
            target.p1 = p1;
            target.p2 = p2;
            target.p3 = p3;
        }

        public MMatrix Clone()
        {
            return new MMatrix(this, m3);
        }

        public void Set(MMatrix m)
        {
            m.Copy(this);
        }

        public void Identity()
        {
            m0.Set(1, 0, 0);
            m1.Set(0, 1, 0);
            m2.Set(0, 0, 1);
            m3.Set(0, 0, 0);
        }

        public void SetIdentity()
        {
            Identity();
        }

        public MVector GetDir()
        {
            return new MVector(m2);
        }

        public MVector GetUp()
        {
            return new MVector(m1);
        }

        public MVector GetRight()
        {
            return new MVector(m0);
        }

        public MVector GetLocation()
        {
            return new MVector(m3);
        }

        public MVector GetTranslation()
        {
            return new MVector(m3);
        }

        public void SetDir(MVector v)
        {
            m2.Set(v);
        }

        public void SetUp(MVector v)
        {
            m1.Set(v);
        }

        public void SetRight(MVector v)
        {
            m0.Set(v);
        }

        public void SetTranslation(MVector v)
        {
            m3.Set(v);
        }

        public MMatrix GetRotationMatrix()
        {
            return new MMatrix(this, null);
        }

        // Rotation only (no translation).
        public MVector RotateVector(MVector v)
        {
            return new MVector(
                v.x * m0.x + v.y * m1.x + v.z * m2.x,
                v.x * m0.y + v.y * m1.y + v.z * m2.y,
                v.x * m0.z + v.y * m1.z + v.z * m2.z);
        }

        public MVector TransformVector(MVector v)
        {
            return RotateVector(v) + m3;
        }

        public MVector TransformCoord(MVector v)
        {
            return TransformVector(v);
        }

        public MVector TransformNormal(MVector v)
        {
            return RotateVector(v);
        }

        // Rotation part only (3x3).
        public MVector TransformVector3Matrix3(MVector v)
        {
            return RotateVector(v);
        }

        public MMatrix Transpose()
        {
            MMatrix r = new MMatrix();
            r.m0.Set(m0.x, m1.x, m2.x);
            r.m1.Set(m0.y, m1.y, m2.y);
            r.m2.Set(m0.z, m1.z, m2.z);
            r.m3.Set(m3);
            return r;
        }

        // Full affine inverse.
        public MMatrix Inverse()
        {
            float a = m0.x, b = m0.y, c = m0.z;
            float d = m1.x, e = m1.y, f = m1.z;
            float g = m2.x, h = m2.y, i = m2.z;
            float det = a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
            MMatrix r = new MMatrix();
            if (Math.Abs(det) < 1e-20f)
            {
                return r;
            }
            float inv = 1.0f / det;
            r.m0.Set((e * i - f * h) * inv, (c * h - b * i) * inv, (b * f - c * e) * inv);
            r.m1.Set((f * g - d * i) * inv, (a * i - c * g) * inv, (c * d - a * f) * inv);
            r.m2.Set((d * h - e * g) * inv, (b * g - a * h) * inv, (a * e - b * d) * inv);
            MVector t = r.RotateVector(m3);
            r.m3.Set(-t.x, -t.y, -t.z);
            return r;
        }

        public void Invert()
        {
            Inverse().Copy(this);
        }

        public void Orthonormalize()
        {
            MVector dir = m2.Normalized();
            if (dir.IsZero())
            {
                dir = new MVector(0, 0, 1);
            }
            MVector up = m1;
            MVector right = up.Cross(dir);
            if (right.Length() < 1e-6f)
            {
                right = (Math.Abs(dir.y) < 0.99f ? new MVector(0, 1, 0) : new MVector(1, 0, 0)).Cross(dir);
            }
            right = right.Normalized();
            up = dir.Cross(right).Normalized();
            m0.Set(right);
            m1.Set(up);
            m2.Set(dir);
        }

        // Rotation from yaw (Y), pitch (X) and roll (Z), in radians.
        public void SetRotations(float pitch, float yaw, float roll)
        {
            MMatrix m = RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
            m0.Set(m.m0);
            m1.Set(m.m1);
            m2.Set(m.m2);
        }

        public void SetRotations(MVector angles)
        {
            SetRotations(angles.x, angles.y, angles.z);
        }

        public MVector GetRotations()
        {
            MVector d = m2;
            float yaw = (float)Math.Atan2(d.x, d.z);
            float pitch = (float)-Math.Asin(Math.Max(-1.0f, Math.Min(1.0f, d.y)));
            float roll = (float)Math.Atan2(m0.y, m1.y);
            return new MVector(pitch, yaw, roll);
        }

        public float Yaw()
        {
            return (float)Math.Atan2(m2.x, m2.z);
        }

        public float Pitch()
        {
            return (float)-Math.Asin(Math.Max(-1.0f, Math.Min(1.0f, m2.y)));
        }

        public static MMatrix RotationX(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            return new MMatrix(new MVector(1, 0, 0), new MVector(0, c, s), new MVector(0, -s, c));
        }

        public static MMatrix RotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            return new MMatrix(new MVector(c, 0, -s), new MVector(0, 1, 0), new MVector(s, 0, c));
        }

        public static MMatrix RotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            return new MMatrix(new MVector(c, s, 0), new MVector(-s, c, 0), new MVector(0, 0, 1));
        }

        // Rotation around an axis, in radians.
        public static MMatrix RotationAxis(MVector axis, float radians)
        {
            MVector a = axis.Normalized();
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            float t = 1 - c;
            return new MMatrix(
                new MVector(t * a.x * a.x + c, t * a.x * a.y + s * a.z, t * a.x * a.z - s * a.y),
                new MVector(t * a.x * a.y - s * a.z, t * a.y * a.y + c, t * a.y * a.z + s * a.x),
                new MVector(t * a.x * a.z + s * a.y, t * a.y * a.z - s * a.x, t * a.z * a.z + c));
        }

        // Turns the matrix around the world X, Y and Z axes, in degrees.
        public void Rotate(float xDegrees, float yDegrees, float zDegrees)
        {
            float k = (float)Math.PI / 180.0f;
            SetRotationPart(this * RotationX(xDegrees * k) * RotationY(yDegrees * k) * RotationZ(zDegrees * k));
        }

        public void Rotate(MVector degrees)
        {
            Rotate(degrees.x, degrees.y, degrees.z);
        }

        // Turns the matrix around the world Y axis, in degrees.
        public void RotateY(float degrees)
        {
            SetRotationPart(this * RotationY(degrees * (float)Math.PI / 180.0f));
        }

        // Turns the matrix around its own X axis, in degrees.
        public void RotateX(float degrees)
        {
            SetRotationPart(RotationX(degrees * (float)Math.PI / 180.0f) * this);
        }

        // Turns the matrix around its own Z axis, in degrees.
        public void RotateZ(float degrees)
        {
            SetRotationPart(RotationZ(degrees * (float)Math.PI / 180.0f) * this);
        }

        void SetRotationPart(MMatrix r)
        {
            m0.Set(r.m0);
            m1.Set(r.m1);
            m2.Set(r.m2);
        }

        public void SetRotationsFast(float pitch, float yaw, float roll)
        {
            SetRotations(pitch, yaw, roll);
        }

        // The three angles (radians) that SetRotations takes.
        public void GetRotations(ref float pitch, ref float yaw, ref float roll)
        {
            GetRotationsFast(ref pitch, ref yaw, ref roll);
        }

        public void GetRotationsFast(ref float pitch, ref float yaw, ref float roll)
        {
            MVector r = GetRotations();
            pitch = r.x;
            yaw = r.y;
            roll = r.z;
        }

        // Rotation whose direction is the normal.
        public void FromNormal(MVector normal)
        {
            SetRotationPart(LookTowards(normal));
        }

        // Rotation whose direction (m2) points along dir, up as near world Y as can be.
        public static MMatrix LookTowards(MVector dir)
        {
            return LookToUp(dir, new MVector(0, 1, 0));
        }

        public static MMatrix LookTowards(MVector dir, MVector up)
        {
            return LookToUp(dir, up);
        }

        // Rotation whose up (m1) is the given vector.
        public static MMatrix LookToUp(MVector up)
        {
            MVector u = up.Normalized();
            MMatrix m = new MMatrix();
            if (u.IsZero())
            {
                return m;
            }
            MVector dir = Math.Abs(u.z) < 0.99f ? new MVector(0, 0, 1) : new MVector(1, 0, 0);
            MVector right = u.Cross(dir).Normalized();
            m.m0.Set(right);
            m.m1.Set(u);
            m.m2.Set(right.Cross(u).Normalized());
            return m;
        }

        public static MMatrix LookToUp(MVector dir, MVector up)
        {
            MMatrix m = new MMatrix();
            MVector d = dir.Normalized();
            if (d.IsZero())
            {
                return m;
            }
            MVector u = up == null || up.IsZero() ? new MVector(0, 1, 0) : up;
            MVector right = u.Cross(d);
            if (right.Length() < 1e-6f)
            {
                right = (Math.Abs(d.y) < 0.99f ? new MVector(0, 1, 0) : new MVector(0, 0, 1)).Cross(d);
            }
            right = right.Normalized();
            m.m0.Set(right);
            m.m1.Set(d.Cross(right).Normalized());
            m.m2.Set(d);
            return m;
        }

        public static MMatrix LookAt(MVector from, MVector to)
        {
            return new MMatrix(LookTowards(to - from), from);
        }

        public static MMatrix LookAt(MVector from, MVector to, MVector up)
        {
            return new MMatrix(LookToUp(to - from, up), from);
        }

        public static MMatrix operator *(MMatrix a, MMatrix b)
        {
            MMatrix r = new MMatrix();
            r.m0.Set(b.RotateVector(a.m0));
            r.m1.Set(b.RotateVector(a.m1));
            r.m2.Set(b.RotateVector(a.m2));
            r.m3.Set(b.TransformVector(a.m3));
            return r;
        }

        public static MMatrix operator *(MMatrix a, float f)
        {
            MMatrix r = new MMatrix(a.m0 * f, a.m1 * f, a.m2 * f, a.m3 * f);
            r.p0 = a.p0 * f;
            r.p1 = a.p1 * f;
            r.p2 = a.p2 * f;
            r.p3 = a.p3 * f;
            return r;
        }

        public static MMatrix operator *(float f, MMatrix a)
        {
            return a * f;
        }

        // Transforms v by the matrix (rotation, then translation).
        public static MVector operator *(MMatrix m, MVector v)
        {
            return m.TransformVector(v);
        }

        public static MVector operator *(MVector v, MMatrix m)
        {
            return m.TransformVector(v);
        }

        // Element-wise sum and difference (used to blend rotations, then Orthonormalize).
        public static MMatrix operator +(MMatrix a, MMatrix b)
        {
            MMatrix r = new MMatrix(new MVector(a.m0 + b.m0), new MVector(a.m1 + b.m1), new MVector(a.m2 + b.m2), new MVector(a.m3 + b.m3));
            r.p0 = a.p0 + b.p0;
            r.p1 = a.p1 + b.p1;
            r.p2 = a.p2 + b.p2;
            r.p3 = a.p3 + b.p3;
            return r;
        }

        public static MMatrix operator -(MMatrix a, MMatrix b)
        {
            MMatrix r = new MMatrix(new MVector(a.m0 - b.m0), new MVector(a.m1 - b.m1), new MVector(a.m2 - b.m2), new MVector(a.m3 - b.m3));
            r.p0 = a.p0 - b.p0;
            r.p1 = a.p1 - b.p1;
            r.p2 = a.p2 - b.p2;
            r.p3 = a.p3 - b.p3;
            return r;
        }

        public override string ToString()
        {
            return m0 + " " + m1 + " " + m2 + " " + m3;
        }
    }

    public class MBBox
    {
        public MVector min = new MVector();
        public MVector max = new MVector();

        public MBBox()
        {
        }

        public MBBox(MVector min, MVector max)
        {
            this.min.Set(min);
            this.max.Set(max);
        }

        public MVector Min
        {
            get { return min; }
            set { min.Set(value); }
        }

        public MVector Max
        {
            get { return max; }
            set { max.Set(value); }
        }

        public void Set(MVector min, MVector max)
        {
            this.min.Set(min);
            this.max.Set(max);
        }

        public MVector GetCenter()
        {
            return (min + max) * 0.5f;
        }

        public MVector GetSize()
        {
            return max - min;
        }

        public MVector GetExtents()
        {
            return (max - min) * 0.5f;
        }

        public bool IsPointInBox(MVector p)
        {
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        }

        public bool Intersects(MBBox b)
        {
            return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        }

        public void Copy(MBBox target)
        {
            target.min.Set(min);
            target.max.Set(max);
        }
    }

    public class MFloatColor
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public MFloatColor()
        {
            a = 1;
        }

        public MFloatColor(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public MFloatColor(float r, float g, float b)
            : this(r, g, b, 1)
        {
        }

        // From packed ARGB.
        public MFloatColor(uint argb)
        {
            a = ((argb >> 24) & 0xFF) / 255.0f;
            r = ((argb >> 16) & 0xFF) / 255.0f;
            g = ((argb >> 8) & 0xFF) / 255.0f;
            b = (argb & 0xFF) / 255.0f;
        }

        public MFloatColor(MFloatColor c)
            : this(c.r, c.g, c.b, c.a)
        {
        }

        public float R { get { return r; } set { r = value; } }
        public float G { get { return g; } set { g = value; } }
        public float B { get { return b; } set { b = value; } }
        public float A { get { return a; } set { a = value; } }

        static uint Channel(float f)
        {
            int i = (int)Math.Round(f * 255.0f);
            if (i < 0)
            {
                i = 0;
            }
            if (i > 255)
            {
                i = 255;
            }
            return (uint)i;
        }

        // Packed ARGB.
        public uint ToARGB()
        {
            return (Channel(a) << 24) | (Channel(r) << 16) | (Channel(g) << 8) | Channel(b);
        }

        public static implicit operator uint(MFloatColor c)
        {
            return c.ToARGB();
        }

        public static MFloatColor operator +(MFloatColor x, MFloatColor y)
        {
            return new MFloatColor(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        }

        public static MFloatColor operator -(MFloatColor x, MFloatColor y)
        {
            return new MFloatColor(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        }

        public static MFloatColor operator *(MFloatColor x, MFloatColor y)
        {
            return new MFloatColor(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        }

        public static MFloatColor operator *(float f, MFloatColor c)
        {
            return new MFloatColor(c.r * f, c.g * f, c.b * f, c.a * f);
        }

        public static MFloatColor operator *(MFloatColor c, float f)
        {
            return new MFloatColor(c.r * f, c.g * f, c.b * f, c.a * f);
        }

        public void Set(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public void Set(uint argb)
        {
            MFloatColor c = new MFloatColor(argb);
            Set(c.r, c.g, c.b, c.a);
        }

        public void Set(MFloatColor c)
        {
            Set(c.r, c.g, c.b, c.a);
        }

        public void Clamp()
        {
            r = Math.Max(0, Math.Min(1, r));
            g = Math.Max(0, Math.Min(1, g));
            b = Math.Max(0, Math.Min(1, b));
            a = Math.Max(0, Math.Min(1, a));
        }

        public override string ToString()
        {
            return r + " " + g + " " + b + " " + a;
        }
    }
}

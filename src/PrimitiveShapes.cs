/*
 * Draws, scales, describes and serializes three primitive collision shapes derived from Shape: a
 * box, a sphere and a capsule. Each keeps its size in its own fields (box corners, radius, height)
 * alongside the m_BoxMax/m_BoxMin bounds. Every scaling call updates both, and when m_Shape is set
 * it also writes the new size to the live physics shape through a wrapper built over it.
 * GetShapeDesc turns the current size into a physics descriptor. Serialize appends the size lines
 * after the base output and then the mass, and DeSerialize reads them back at fixed indices in
 * that same order.
 */
using System;
using System.Text;
using System.Collections.Generic;
using ScriptingSystem;
using CellFactor;
using System.Windows.Forms;

public class BoxShape : Shape
{
    #region Data Members
    /// <summary>
    /// Returned by the Scale getter; it is only refreshed there, and only when a physics shape
    /// exists.
    /// </summary>
    private MVector m_Scale = new MVector();
    #endregion

    #region Constructors
    public BoxShape(MActor actor) : base(actor)
    {
        // Starts as a 2x2x2 cube centred on the origin, so every half-extent is 1.
        m_BoxMax = new MVector(1.0f, 1.0f, 1.0f);
        m_BoxMin = new MVector(-1.0f, -1.0f, -1.0f);
    }
    #endregion

    #region Draw Section. 
    public override void Render(uint color)
    {
       // The box corners are local, so the shape's own transformation is applied first. It is
       // reset to identity afterwards so later drawing is not moved by this shape.
       MCanvas.SetTransform(Transformation);

		 ActorsSelector.DrawBBox(m_BoxMin, m_BoxMax, color);

        MCanvas.SetTransform(MHelpers.IdentityMatrix);
    }
    #endregion 

    #region Scalling Section
    public override MVector Scale 
    { 
        get
        {
            // Without a physics shape, the last cached m_Scale is returned unchanged.
            if (m_Shape != null)
            {
                m_BoxShape = new MNxBoxShape(m_Shape);
                // Copy is used here in the same direction as in SphereShape.Render, so the physics
                // box's dimensions are written into m_Scale.
                m_BoxShape.Dimensions.Copy(m_Scale);
            }

            return m_Scale; 
        }
    }

    /// <summary>
    /// Relative scaling that uses only the matrix diagonal. For example, diagonal (2,3,1) turns the
    /// default corners into (2,3,1) and (-2,-3,-1), and the physics dimensions are multiplied by
    /// the same factors.
    /// </summary>
    public override void UpdateScalling(MMatrix scalling)
    {
        // Update the vertecies
        MVector vecScalling = new MVector(scalling.m0.x, scalling.m1.y, scalling.m2.z);
        m_BoxMax *= vecScalling;
        m_BoxMin *= vecScalling;

        // Update the box shape dimentions
        if (m_Shape != null)
        {
            m_BoxShape = new MNxBoxShape(m_Shape);
            m_BoxShape.Dimensions = m_BoxShape.Dimensions * vecScalling;
        }
    }

    /// <summary>
    /// Absolute scaling: the vector becomes the half-extents of a box centred on the origin, so
    /// (2,1,1) gives a 4x2x2 box.
    /// </summary>
    public override void UpdateScalling(MVector scalling)
    {
        // Update the vertecies
        m_BoxMax = scalling;
        m_BoxMin = -scalling;

        // Update the box shape dimentions
        if (m_Shape != null)
        {
            m_BoxShape = new MNxBoxShape(m_Shape);
            m_BoxShape.Dimensions = scalling;
        }
    }
    #endregion

    #region Shape Override 
    public override MNxShapeDesc GetShapeDesc()
    {
        MNxBoxShapeDesc d = new MNxBoxShapeDesc();
        // Dimensions are half-extents, i.e. half the corner-to-corner span on each axis. For
        // example, max (2,1,1) and min (-2,-1,-1) give (2,1,1). Abs keeps the value positive even
        // if the corners were swapped by a negative scale.
        d.Dimensions = new MVector((float)Math.Abs(m_BoxMax.x - m_BoxMin.x) / 2.0f, (float)Math.Abs(m_BoxMax.y - m_BoxMin.y) / 2.0f, (float)Math.Abs(m_BoxMax.z - m_BoxMin.z) / 2.0f);
        return d;
    }
    

    #region Serialization Section
    /// <summary>
    /// Writes the same half-extents that GetShapeDesc computes, placing them before the mass so
    /// DeSerialize can find them at index 3.
    /// </summary>
    public override void Serialize(MActor parent, StringBuilder output)
    {
        base.Serialize(parent, output);

        // desc.Dimensions
        output.AppendLine(Helpers.WriteVector(new MVector((float)Math.Abs(m_BoxMax.x - m_BoxMin.x) / 2.0f,
                                                          (float)Math.Abs(m_BoxMax.y - m_BoxMin.y) / 2.0f,
                                                          (float)Math.Abs(m_BoxMax.z - m_BoxMin.z) / 2.0f)));


        WriteMass(output);
    }

    public override void DeSerialize(MActor parent, string[] lines)
    {
        base.DeSerialize(parent, lines);

        // desc.Dimensions
        MVector vec;
        // Index 3 is the line written right after the base output; it holds half-extents, so the
        // box is rebuilt symmetric around the origin.
        vec = Helpers.ReadVector(lines[3]);

        m_BoxMax = vec;
        m_BoxMin = -vec;

        // The mass follows the dimensions line, starting at index 4.
        ReadMass(lines, 4);
    }
    #endregion
    #endregion
}

public class SphereShape : Shape
{
    /// <summary>
    /// Shared unit-radius wire-frame built once for all spheres, stored as consecutive start/end
    /// point pairs.
    /// </summary>
    private static List<MVector> Lines;

    /// <summary>
    /// Sphere radius; Render scales the unit wire-frame by this value.
    /// </summary>
    public float m_Radius = 1.0f;
    /// <summary>
    /// Builds three unit circles, one in each of the YZ, XZ and XY planes. Each step adds the
    /// segment from angle end to end+0.4 rad. The angle runs 0, 0.4, … 6.0 while it stays at or
    /// below 2π, giving 16 segments per circle; the last one, from 6.0 to 6.4, slightly overshoots
    /// 2π and so closes the loop.
    /// </summary>
    static SphereShape()
    {
        Lines = new List<MVector>();

        for (int i = 0; i < 3; i++)
        {
            float start = (float)(System.Math.PI * 2.0f);
            float end = 0.0f;
            float step = 0.4f;

            while (end <= start)
            {
                float sine1 = (float)System.Math.Cos(end);
                float cosine1 = (float)System.Math.Sin(end);

                // The first coordinate of each point takes the cosine and the second the sine,
                // despite the variable names.
                float sine2 = (float)System.Math.Cos(step);
                float cosine2 = (float)System.Math.Sin(step);

                if (i == 0)
                {
                    Lines.Add(new MVector(0.0f, sine1, cosine1));
                    Lines.Add(new MVector(0.0f, sine2, cosine2));
                }
                else
                    if (i == 1)
                    {
                        Lines.Add(new MVector(sine1, 0.0f, cosine1));
                        Lines.Add(new MVector(sine2, 0.0f, cosine2));
                    }
                    else
                    {
                        Lines.Add(new MVector(sine1, cosine1, 0.0f));
                        Lines.Add(new MVector(sine2, cosine2, 0.0f));
                    }

                end += 0.4f;
                step += 0.4f;
            }
        }
    }
    public static void DrawSphere(uint color)
    {
        // Steps by two because each segment occupies one start and one end entry.
        for (int i = 0; i < Lines.Count - 1; i += 2)
        {
            MCanvas.Line3D(Lines[i], Lines[i + 1], color);
        }
    }


    // Disply
    private MMatrix scalling = new MMatrix();

    // Scalling
    private MVector m_Scale = new MVector();


    #region Constructors
    public SphereShape(MActor actor) : base(actor)
    {
        m_BoxMax = new MVector(1.0f, 1.0f, 1.0f);
        m_BoxMin = new MVector(-1.0f, -1.0f, -1.0f);
    }
    #endregion
    #region Main Section
    public override void Render(uint color)
    {
        // Uses a uniform scale of the radius on the diagonal, so the unit circles are drawn at the
        // sphere's real size.
        scalling.m0.x = scalling.m1.y = scalling.m2.z = m_Radius;
        // Puts the location into the matrix's fourth row, which carries the translation.
        m_Location.Copy(scalling.m3);

        // The rotation is combined with the radius-scale-and-translation matrix instead of using
        // the shared Transformation.
        MCanvas.SetTransform(m_Rotation * scalling);

        DrawSphere(color);

        MCanvas.SetTransform(MHelpers.IdentityMatrix);
    }

    #endregion

    #region Scalling Section
    public override MVector Scale
    {
        get
        {
            if (m_Shape != null)
            {
                MNxSphereShape ss = new MNxSphereShape(m_Shape);
                float s = ss.Radius;
                m_Scale.Set(s, s, s);
                return m_Scale;
            }

            return m_Scale;
        }
    }

    /// <summary>
    /// A sphere takes one scale factor, so the diagonal is averaged. For example, (2,3,4) gives s =
    /// 3, so radius 1 becomes 3 and the bounds become ±3.
    /// </summary>
    public override void UpdateScalling(MMatrix scalling)
    {
        float s = (scalling.m0.x + scalling.m1.y + scalling.m2.z) / 3.0f;

        // By the physics rules, could be only one scalling number applied on all objects. 
        // Sphere is the only proof of this thesis.
        m_Radius *= s;

        // Vertecies
        m_BoxMax *= s;
        m_BoxMin *= s;

        // Actual shape update
        if (m_Shape != null)
        {
            MNxSphereShape ss = new MNxSphereShape(m_Shape);
            ss.Radius = m_Radius;
        }
    }

    /// <summary>
    /// Absolute version: the average of the three components becomes the new radius, so (1,2,3)
    /// sets the radius to 2.
    /// </summary>
    public override void UpdateScalling(MVector scalling)
    {
        float s = (scalling.x + scalling.y + scalling.z) / 3.0f;

        // By the physics rules, could be only one scalling number applied on all objects. 
        // Sphere is the only proof of this thesis.
        m_Radius = s;

        // Vertecies
        m_BoxMax.Set(s, s, s);
        m_BoxMin.Set(-s, -s, -s);

        // Actual shape update
        if (m_Shape != null)
        {
            MNxSphereShape ss = new MNxSphereShape(m_Shape);
            ss.Radius = m_Radius;
        }
    }
    #endregion


    #region Shape Override 
    public override MNxShapeDesc GetShapeDesc()
    {
        MNxSphereShapeDesc d = new MNxSphereShapeDesc();
        d.Radius = m_Radius;

        return d;
    }


    #region Serialization Section
    public override void Serialize(MActor parent, StringBuilder output)
    {
        base.Serialize(parent, output);

        // ToString here and Convert.ToSingle in DeSerialize both use the current culture, so the
        // text must be read back under the same one.
        output.AppendLine(m_Radius.ToString());

        WriteMass(output);
    }

    public override void DeSerialize(MActor parent, string[] lines)
    {
        base.DeSerialize(parent, lines);

        m_Radius = Convert.ToSingle(lines[3]);
        // The bounds are rebuilt as a cube of half-size radius around the origin.
        m_BoxMax.Set(m_Radius, m_Radius, m_Radius);
        m_BoxMin.Set(-m_Radius, -m_Radius, -m_Radius);

        ReadMass(lines, 4);
    }
    #endregion
    #endregion
}

public class CapsuleShape : Shape
{
    /// <summary>
    /// Used by DrawCapsule and the physics descriptor. DrawCapsule draws the straight part from
    /// -m_Height/2 to +m_Height/2, with the end caps reaching a further radius beyond that.
    /// </summary>
    public float m_Radius = 1.0f;
    public float m_Height = 2.0f;

    // Scalling
    private MVector m_Scale = new MVector();


    #region Constructors
    public CapsuleShape(MActor actor) : base(actor)
    {
        // With radius 1 and height 2, the drawn capsule reaches 1 + 1 = 2 along y, matching these
        // bounds.
        m_BoxMax = new MVector(1.0f, 2.0f, 1.0f);
        m_BoxMin = new MVector(-1.0f, -2.0f, -1.0f);
    }
    #endregion
    #region Main Section
    /// <summary>
    /// Draws the capsule outline in the XY plane (i == 0) and the ZY plane (i == 1). Each outline
    /// is a top half-circle centred at +height/2, a bottom half-circle centred at -height/2, and
    /// two straight side lines at ±radius joining them.
    /// </summary>
    public static void DrawCapsule(uint color, float height, float radius)
    {
        MVector a = new MVector(); MVector b = new MVector();
        // From here on, height is the half-length of the straight part, i.e. the centre offset of
        // each cap.
        height = height / 2.0f;

        for (int i = 0; i < 2; i++)
        {
            float start = (float)(System.Math.PI);
            float end = 0.0f;
            float step = 0.4f;

            // The angle runs 0 to 2.8 in steps of 0.4, giving 8 segments. The last one ends at
            // 3.2, just past π, so the top arc reaches the horizontal.
            while (end <= start)
            {
                float sine1 = (float)System.Math.Cos(end) * radius;
                float cosine1 = (float)System.Math.Sin(end) * radius;
                float sine2 = (float)System.Math.Cos(step) * radius;
                float cosine2 = (float)System.Math.Sin(step) * radius;

                if (i == 0)
                {
                    a.Set(sine1, cosine1 + height, 0.0f);
                    b.Set(sine2, cosine2 + height, 0.0f);
                }
                else
                    if (i == 1)
                    {
                        a.Set(0.0f, cosine1 + height, sine1);
                        b.Set(0.0f, cosine2 + height, sine2);
                    }

                MCanvas.Line3D(a, b, color);

                end += 0.4f;
                step += 0.4f;
            }

            float end2 = (float)(System.Math.PI);
            float step2 = end2 + 0.4f;

            // The bottom arc runs from π towards 2π, also with 8 segments of 0.4 rad.
            while (end2 <= start * 2.0f)
            {
                float sine1 = (float)System.Math.Cos(end2) * radius;
                float cosine1 = (float)System.Math.Sin(end2) * radius;
                float sine2 = (float)System.Math.Cos(step2) * radius;
                float cosine2 = (float)System.Math.Sin(step2) * radius;

                if (i == 0)
                {
                    a.Set(sine1, cosine1 - height, 0.0f);
                    b.Set(sine2, cosine2 - height, 0.0f);
                }
                else
                    if (i == 1)
                    {
                        a.Set(0.0f, cosine1 - height, sine1);
                        b.Set(0.0f, cosine2 - height, sine2);
                    }
                MCanvas.Line3D(a, b, color);

                end2 += 0.4f;
                step2 += 0.4f;
            }
            // 2 body scetch.
            if (i == 0)
            {
               a.Set(radius, -height, 0.0f);
                     b.Set(radius, height, 0.0f);
            }
            else
               if (i == 1)
               {
                     a.Set(0, -height, radius);
                     b.Set(0, height, radius);

               }
            MCanvas.Line3D(a, b,color);

            if (i == 0)
            {
               a.Set(-radius, -height, 0.0f);
                     b.Set(-radius, height, 0.0f);
            }
            else
               if (i == 1)
               {
                     a.Set(0, -height, -radius);
                     b.Set(0, height, -radius);
               }
            MCanvas.Line3D(a, b, color);
        }
    }
    public override void Render(uint color)
    {
        // Uses the shared Transformation, since DrawCapsule works in local coordinates.
        MCanvas.SetTransform(Transformation);

        DrawCapsule(color, m_Height, m_Radius);

        MCanvas.SetTransform(MHelpers.IdentityMatrix);
    }

    #endregion

    #region Scalling Section
    public override MVector Scale
    {
        get
        {
            // Reports (radius, height, radius) read from the physics capsule; without one, the
            // cached m_Scale is returned.
            if (m_Shape != null)
            {
                MNxCapsuleShape cs = new MNxCapsuleShape(m_Shape);
                float r = cs.Radius;
                float h = cs.Height;

                m_Scale.Set(r, h, r);
                return m_Scale;
            }

            return m_Scale;
        }
    }

    public override void UpdateScalling(MMatrix scalling)
    {
        // By the physics rules, could be only one scalling number applied on all objects. 
        // Capsule is a 2 part proof of this thesis.

        float s1 = (scalling.m0.x + scalling.m2.z) / 2.0f;

        m_Radius *= s1;
        m_Height *= scalling.m1.y;

        // Vertecies
        MVector scall = new MVector(s1, scalling.m1.y, s1);
        m_BoxMax *= scall;
        m_BoxMin *= scall;

        // Actual shape update
        if (m_Shape != null)
        {
            MNxCapsuleShape cs = new MNxCapsuleShape(m_Shape);
            cs.Radius = m_Radius;
            cs.Height = m_Height;
        }
    }

    /// <summary>
    /// Absolute version: the x/z average becomes the radius and y the height. The bounds are set to
    /// ±(s, y, s), with y used directly as the half-extent.
    /// </summary>
    public override void UpdateScalling(MVector scalling)
    {
        // By the physics rules, could be only one scalling number applied on all objects. 
        // Capsule is a 2 part proof of this thesis.

        float s = (scalling.x + scalling.z) / 2.0f;

        m_Radius = s;
        m_Height = scalling.y;

        // Update vertecies
        MVector scall = new MVector(s, scalling.y, s);
        m_BoxMax = scall;
        m_BoxMin = -scall;

        // Actual shape update
        if (m_Shape != null)
        {
            MNxCapsuleShape cs = new MNxCapsuleShape(m_Shape);
            cs.Radius = m_Radius;
            cs.Height = m_Height;
        }
    }

    #endregion

    #region Shape Override 
    public override MNxShapeDesc GetShapeDesc()
    {
        MNxCapsuleShapeDesc d = new MNxCapsuleShapeDesc();

        d.Radius = m_Radius;
        d.Height = m_Height;

        return d;
    }



    #region Serialization Section
    /// <summary>
    /// Writes radius and then height after the base output, so DeSerialize reads them at indices 3
    /// and 4.
    /// </summary>
    public override void Serialize(MActor parent, StringBuilder output)
    {
        base.Serialize(parent, output);

        output.AppendLine(m_Radius.ToString());
        output.AppendLine(m_Height.ToString());

        WriteMass(output);
    }

    public override void DeSerialize(MActor parent, string[] lines)
    {
        base.DeSerialize(parent, lines);

        m_Radius = Convert.ToSingle(lines[3]);
        m_Height = Convert.ToSingle(lines[4]);
        // The bounds are rebuilt as ±(radius, height, radius) from the read values.
        m_BoxMax.Set(m_Radius, m_Height, m_Radius);
        m_BoxMin.Set(-m_Radius, -m_Height, -m_Radius);

        // The mass starts after the two size lines, at index 5.
        ReadMass(lines, 5);
    }
    #endregion
    #endregion
}

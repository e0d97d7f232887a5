/*
 * Holds a plane as a normal and a point in local space, plus copies of both moved by an actor's
 * transform.
 */
using System.Windows.Forms;
using System.Drawing;

using ScriptingSystem;

namespace CellFactor
{
    class LimitPlane
    {
        public MVector Normal;
        public MVector Point;

        public MVector tNormal;
        public MVector tPoint;
        public LimitPlane(MVector normal, MVector point)
        {
            Normal = normal;
            Point = point;
        }

        /// <summary>
        /// The point takes the full transform, and the normal goes through TransformVector3Matrix3
        /// only.
        /// </summary>
        public void UpdateFromActor(MMatrix transform)
        {
            tPoint = transform * Point;
            tNormal = transform.TransformVector3Matrix3(Normal);
        }
    }
}

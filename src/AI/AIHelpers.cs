/*
 * Geometry and steering helpers for AI code. ConvexHullShape keeps local vertices and places them
 * in the world by scale, rotation and location. It tests points against them by counting edge
 * crossings in the x-z plane. The angle helpers give signed yaw or pitch differences, which
 * RotateVectorEx and ClipAngle use to turn a direction by a bounded step per frame. The rotate
 * helpers share one static scratch matrix, overwritten on each call.
 */
using System;
using System.Collections.Generic;
using ScriptingSystem;
using CellFactor;

namespace AI
{
    public class AIHelpers
    {
        /// <summary>
        /// Polygon whose local vertices are listed in order round its outline; each entry and the
        /// one before it form an edge, and the last entry wraps round to join the first.
        /// </summary>
        public class ConvexHullShape
        {
            public MVector GetPointInWorld(MVector point)
            {
                return Location + Rotation.TransformVector3Matrix3(point * Scaling);
            }

            /// <summary>
            /// Orientation test on x and z only. Returns +1 or -1 by the sign of the cross product.
            /// For collinear points it returns -1 if p0 lies between p1 and p2, +1 if p2 lies
            /// beyond p1, else 0. Example: (0,0), (1,0), (2,0) gives +1.
            /// </summary>
            private int ccw(MVector p0, MVector p1, MVector p2)
            {
                float d_ux = p1.x - p0.x; float d_uy = p1.z - p0.z;
                float d_vx = p2.x - p0.x; float d_vy = p2.z - p0.z;
                if (d_ux * d_vy > d_uy * d_vx)
                    return +1;
                if (d_ux * d_vy < d_uy * d_vx)
                    return -1;
                if (d_ux * d_vx < 0 || d_uy * d_vy < 0)
                    return -1;
                if (d_ux * d_ux + d_uy * d_uy < d_vx * d_vx + d_vy * d_vy)
                    return +1;
                return 0;
            }

            /// <summary>
            /// True when the segments touch or cross, that is, when neither has both endpoints
            /// strictly on the same side of the other.
            /// </summary>
            private bool intersect(MVector l1s, MVector l1e, MVector l2s, MVector l2e)
            {
                return ((ccw(l1s, l1e, l2s) * ccw(l1s, l1e, l2e) <= 0)
                        && ccw(l2s, l2e, l1s) * ccw(l2s, l2e, l1e) <= 0);
            }

            /// <summary>
            /// Even-odd test against a segment from the point out to x = Int32.MaxValue. An odd
            /// count of crossed edges means inside, and an empty vertex list gives false.
            /// </summary>
            public bool IsPointIn(MVector point)
            {
                int N = m_Points.Count - 1;
                int i;
                int count = 0;

                int j = N;
                MVector p = new MVector();
                MVector maxpoint = new MVector();
                p = point;
                point.Copy(maxpoint);
                maxpoint.x = (float)Int32.MaxValue;

                for (i = 0; i <= N; i++)
                {
                    MVector p1;
                    MVector p2;
                    // A zero-length segment at vertex i first checks whether that vertex lies on
                    // the test segment.
                    p1 = p2 = GetPointInWorld(m_Points[i]);

                    // A vertex on the test segment is skipped without advancing j. The next edge
                    // then bridges from the last vertex off it, so a crossing through a vertex is
                    // not counted for both edges meeting there.
                    if (!intersect(p1, p2, p, maxpoint))
                    {
                        p2 = GetPointInWorld(m_Points[j]);
                        j = i;
                        if (intersect(p1, p2, p, maxpoint))
                        {
                            count++;
                        }
                    }
                }

                if (count == 0 || (count % 2) == 0)
                    return false;
                return true;
            }

            public List<MVector> m_Points = new List<MVector>();
            public MVector Location = new MVector();
            public MMatrix Rotation = new MMatrix();
            public float Scaling = 1;
        }
        
        public class RotatedRectangularShape : ConvexHullShape
        {
            public MVector BottomLeft
            {
                get { return m_Points[0]; }
                set { m_Points[0] = value; }
            }

            public MVector BottomRight
            {
                get { return m_Points[3]; }
                set { m_Points[3] = value; }
            }

            public MVector TopLeft
            {
                get { return m_Points[1]; }
                set { m_Points[1] = value; }
            }

            public MVector TopRight
            {
                get { return m_Points[2]; }
                set { m_Points[2] = value; }
            }

            public MVector WorldBottomLeft
            {
                get { return GetPointInWorld(BottomLeft); }
            }

            public MVector WorldBottomRight
            {
                get { return GetPointInWorld(BottomRight); }
            }

            public MVector WorldTopLeft
            {
                get { return GetPointInWorld(TopLeft); }
            }

            public MVector WorldTopRight
            {
                get { return GetPointInWorld(TopRight); }
            }

            /// <summary>
            /// Slots run bottom-left, top-left, top-right, bottom-right so that neighbours walk the
            /// outline; storing them in argument order would make IsPointIn test the diagonals.
            /// </summary>
            public RotatedRectangularShape(MVector bottom_left, MVector bottom_right, MVector top_left, MVector top_right)
            {
                m_Points.Add(bottom_left);
                m_Points.Add(top_left);
                m_Points.Add(top_right);
                m_Points.Add(bottom_right);
            }
        }

        /// <summary>
        /// Squared horizontal distance with no square root, so compare it with squared limits.
        /// Example: (0,0,0) and (3,7,4) give 9 + 16 = 25.
        /// </summary>
        public static float GetDistance2D(MVector v1, MVector v2)
        {
            return ((v1.x - v2.x) * (v1.x - v2.x) + (v1.z - v2.z) * (v1.z - v2.z));
        }

        public static float GetDistance3D(MVector v1, MVector v2)
        {
            return ((v1.x - v2.x) * (v1.x - v2.x) + (v1.z - v2.z) * (v1.z - v2.z) + (v1.y - v2.y) * (v1.y - v2.y));
        }

        /// <summary>
        /// Unsigned angle in degrees, from 0 to 180; vector lengths do not matter because both are
        /// normalized.
        /// </summary>
        public static float GetAbsAngleBetweenTwoVectors(MVector v1, MVector v2)
        {
            if (v1.Normalized() == v2.Normalized())
            {
                return 0;
            }

            float angle = v1.Normalized().Dot(v2.Normalized());
            // Rounding can push a unit dot product past ±1, where Math.Acos returns NaN.
            if (angle > 1)
                angle = 1;
            if (angle < -1)
                angle = -1;
            angle = MHelpers.Rad2Deg((float)Math.Acos(angle));
            angle %= 360;
            return angle;
        }

        /// <summary>
        /// Signed yaw turn in degrees from source to target, taking the shorter way round, after
        /// negative yaws are raised by 360.
        /// </summary>
        public static float GetHorizontaleAngleBetweenTwoVectors(MVector source, MVector target)
        {
            float destoriginY = MHelpers.GetYawFromDir(target);
            float origoriginY = MHelpers.GetYawFromDir(source);
            float needy = 0f;

            if (destoriginY < 0)
                destoriginY += 360;

            if (origoriginY < 0)
                origoriginY += 360;

            // Example: source 350 and target 10 give -340, which is past -180, so the result is 10
            // + (360 - 350) = 20. Source 10 and target 350 give 340, so the result is -(10 + 10) =
            // -20.
            if (origoriginY > destoriginY)
            {
                needy = -(origoriginY - destoriginY);
                if (needy > 180 || needy < -180)
                    needy = destoriginY + (360f - origoriginY);
            }
            else if (destoriginY > origoriginY)
            {
                needy = destoriginY - origoriginY;
                if (needy > 180 || needy < -180)
                    needy = -(origoriginY + (360f - destoriginY));
            }

            return needy;
        }

        /// <summary>
        /// Same shortest-turn difference as the yaw version, but on pitch.
        /// </summary>
        public static float GetVerticalAngleBetweenTwoVectors(MVector source, MVector target)
        {
            float destoriginX = MHelpers.GetPitchFromDir(target);
            float origoriginX = MHelpers.GetPitchFromDir(source);
            float needX = 0f;

            if (destoriginX < 0)
                destoriginX += 360;

            if (origoriginX < 0)
                origoriginX += 360;

            if (origoriginX > destoriginX)
            {
                needX = -(origoriginX - destoriginX);
                if (needX > 180 || needX < -180)
                    needX = destoriginX + (360f - origoriginX);
            }
            else if (destoriginX > origoriginX)
            {
                needX = destoriginX - origoriginX;
                if (needX > 180 || needX < -180)
                    needX = -(origoriginX + (360f - destoriginX));
            }

            return needX;
        }

        public static MVector RotateHorizontalVector(MVector source, float angle)
        {
            m_VecRotation.SetRotations(0, MHelpers.Deg2Rad(angle), 0);
            return m_VecRotation.TransformVector3Matrix3(source);
        }

        /// <summary>
        /// Pitches forward by angle, then yaws it to the source's heading; the source's own pitch
        /// and length are not kept.
        /// </summary>
        public static MVector RotateVerticalVector(MVector source, float angle)
        {
            float baseAngle = GetHorizontaleAngleBetweenTwoVectors(MHelpers.VectorForward, source);
            m_VecRotation.SetRotations(MHelpers.Deg2Rad(angle), 0, 0);
            source = m_VecRotation.TransformVector3Matrix3(MHelpers.VectorForward);
            m_VecRotation.SetRotations(0, MHelpers.Deg2Rad(baseAngle), 0);
            return m_VecRotation.TransformVector3Matrix3(source);
        }

        /// <summary>
        /// Steps each component toward destination by DeltaTime * speed without overshooting, then
        /// normalizes. Example: x moving from 0 toward 1 with DeltaTime 0.02 and speed 10 becomes
        /// 0.2.
        /// </summary>
        public static MVector RotateVector(MVector source, MVector destination, float speed)
        {
            if (source.x < destination.x)
            {
                source.x += MHelpers.DeltaTime * speed;
                if (source.x > destination.x)
                {
                    source.x = destination.x;
                }
            }
            else if (source.x > destination.x)
            {
                source.x -= MHelpers.DeltaTime * speed;
                if (source.x < destination.x)
                {
                    source.x = destination.x;
                }
            }

            if (source.y < destination.y)
            {
                source.y += MHelpers.DeltaTime * speed;
                if (source.y > destination.y)
                {
                    source.y = destination.y;
                }
            }
            else if (source.y > destination.y)
            {
                source.y -= MHelpers.DeltaTime * speed;
                if (source.y < destination.y)
                {
                    source.y = destination.y;
                }
            }

            if (source.z < destination.z)
            {
                source.z += MHelpers.DeltaTime * speed;
                if (source.z > destination.z)
                {
                    source.z = destination.z;
                }
            }
            else if (source.z > destination.z)
            {
                source.z -= MHelpers.DeltaTime * speed;
                if (source.z < destination.z)
                {
                    source.z = destination.z;
                }
            }

            return source.Normalized();
        }
        /// <summary>
        /// Gaps of 90 degrees or more are closed by yaw alone, at speed * DeltaTime degrees per
        /// call; smaller gaps use per-component stepping at Deg2Rad(speed).
        /// </summary>
        public static MVector RotateVectorEx(MVector source, MVector destination, float speed)
        {
            float angle = GetHorizontaleAngleBetweenTwoVectors(source, destination);
            if (Math.Abs(angle) >= 90.0f)
            {
                // we need to rotate at least 90 degrees, only do this in the horizontal plane
                float amt = speed * MHelpers.DeltaTime;
                // Example: angle -120, speed 90 and DeltaTime 0.1 give amt 9, which is clipped to
                // -9.
                amt = ClipAngle(angle, amt);
                source = RotateHorizontalVector(source, amt);
            }
            else
            {
                source = RotateVector(source, destination, MHelpers.Deg2Rad(speed));
            }
            return source.Normalized();
        }
        /// <summary>
        /// Gives clipAngle the sign of angle, capped at the size of angle, and expects clipAngle to
        /// be non-negative. Examples: (5, 9) gives 5, (-5, 9) gives -5 and (-20, 9) gives -9; an
        /// angle of 0 returns clipAngle.
        /// </summary>
        public static float ClipAngle(float angle, float clipAngle)
        {
            if (angle > 0.0f)
            {
                if (clipAngle > angle)
                {
                    clipAngle = angle;
                }
            }
            else if (angle < 0.0f)
            {
                if (-clipAngle < angle)
                {
                    clipAngle = angle;
                }
                else
                {
                    clipAngle = -clipAngle;
                }
            }
            return clipAngle;
        }

        /// <summary>
        /// Returns 0 when val1 is within err of val2, inclusive, and otherwise 1 or -1 by plain
        /// order. Example: (1.05, 1, 0.1) gives 0; (1.2, 1, 0.1) gives 1.
        /// </summary>
        public static int Compare(float val1, float val2, float err)
        {
            if (val1 <= val2 + err && val1 >= val2 - err)
            {
                return 0;
            }
            else if (val1 > val2)
            {
                return 1;
            }
            return -1;
        }

        public static GameInputHandle m_MouseDownHandle = new GameInputHandle("GUIClick");

        /// <summary>
        /// Returns null in the game app, when the mouse is outside the editor bounds, when the
        /// click control is up, or when nothing is hit. Otherwise it returns the hit player nearest
        /// the editor camera.
        /// </summary>
        public static PlayerBase GetPlayerFromRay()
        {
            // The Editor Cursor needs to be over the Game Perspective box
            if (MHelpers.IsGameApp())
            {
                return null;
            }

            int x = 0;
            int y = 0;
            MHelpers.GetMousePosition(ref x, ref y);
            if ((MEditor.MouseInBounds == false) || (MInput.ControlDown(m_MouseDownHandle.EngineHandleID) == false))
            {
                return null;
            }

            // Get Points
            MVector nearPoint = MEditor.UnProject(new MVector(x, y, 0.0f));
            // Unprojecting at depths 0 and 1 gives the two ends of the pick segment.
            MVector farPoint = MEditor.UnProject(new MVector(x, y, 1.0f));

            PlayerBase lowestDistPlayer = null;

            foreach (PlayerBase player in PlayerBase.Players)
            {
                if (player.MyModel != null && MEditor.CheckBox(player.MyModel.GetWorldBBoxMin(), player.MyModel.GetWorldBBoxMax(), nearPoint, farPoint))
                {
                    if (lowestDistPlayer != null)
                    {
                        float currDist = GetDistance3D(MEditor.GetEditorCamera().Location, lowestDistPlayer.Location);
                        float checkDist = GetDistance3D(MEditor.GetEditorCamera().Location, player.Location);
                        // Squared distances keep their order, so no root is needed; on a tie the
                        // earlier player is kept.
                        if (currDist <= checkDist)
                        {
                            continue;
                        }
                    }
                    lowestDistPlayer = player;
                }
            }
            return lowestDistPlayer;
        }

        /// <summary>
        /// (1, -2, 3) gives "1--2-3"; GetActorFromGuid formats each actor's parts the same way to
        /// find a match.
        /// </summary>
        public static string ConvertGuid(int g1, int g2, int g3)
        {
            return string.Format("{0}-{1}-{2}", g1.ToString(), g2.ToString(), g3.ToString());
        }

        /// <summary>
        /// Returns the first actor in the loaded world whose parts format to guid, or null.
        /// </summary>
        public static MActor GetActorFromGuid(string guid)
        {
            foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
            {
                if (ConvertGuid(actor.GuidData1, actor.GuidData2, actor.GuidData3) == guid)
                {
                    return actor;
                }
            }

            return null;
        }
        /// <summary>
        /// Each rotate helper resets its rotations before use, so no result depends on an earlier
        /// call.
        /// </summary>
        private static MMatrix m_VecRotation = new MMatrix();
    }
}

// Stand-in for the game engine's scripting API (not the engine): the editor's move/rotate/scale gizmo.
using System;

namespace ScriptingSystem
{
    public enum MGizmoMode
    {
        MOVE = 0,
        TRANSLATE = 0,
        TRANSLATION = 0,
        Gizmo_Translate = 0,
        ROTATE = 1,
        ROTATION = 1,
        Gizmo_Rotate = 1,
        SCALE = 2,
        SCALING = 2
    }

    // After OnUpdate, Location is where the object should be, and Rotation is this update's change
    // (in scale mode the change of scale, which Scaling also holds). A press within GrabRadius pixels
    // of the object's projected origin grabs the gizmo; dragging then moves, turns or scales.
    public class MGizmo
    {
        public const int GrabRadius = 24;
        private const float RadiansPerPixel = 0.01f;
        private const float ScalePerPixel = 0.01f;

        private bool m_Dragging;
        private int m_LastX;
        private int m_LastY;
        private MVector m_GrabOffset = new MVector();

        static MGizmo()
        {
            CurrentMode = MGizmoMode.MOVE;
            EGizmoRenderable = true;
            EGizmoUpdatable = true;
        }

        public MGizmo()
        {
            Mode = MGizmoMode.MOVE;
            ObjectSize = 1.0f;
            Location = new MVector();
            Rotation = new MMatrix();
            Scaling = new MMatrix();
            RotationAxis = new MMatrix();
        }

        // The mode picked in the editor's gizmo toolbar.
        public static MGizmoMode CurrentMode { get; set; }

        // State of the editor's own gizmo.
        public static bool EGizmoHasFocus { get; set; }

        public static bool EGizmoRenderable { get; set; }

        public static bool EGizmoUpdatable { get; set; }

        public MGizmoMode Mode { get; set; }

        public bool HasFocus
        {
            get { return m_Dragging; }
        }

        public bool UseArcBall { get; set; }

        public float ObjectSize { get; set; }

        public MMatrix RotationAxis { get; set; }

        public MVector Location { get; private set; }

        public MMatrix Rotation { get; private set; }

        public MMatrix Scaling { get; private set; }

        /// <summary>
        /// The camera argument, UseArcBall, ObjectSize and RotationAxis have no effect on this
        /// stub's OnUpdate. Grabbing is tested against MEditor.Project of the transform's origin,
        /// and dragging uses MEditor's own editor camera rather than the camera passed in.
        /// </summary>
        public void OnUpdate(bool mouseDown, int x, int y, MCamera camera, MMatrix objectTransform)
        {
            MVector origin = objectTransform != null
                ? new MVector(objectTransform.m3.x, objectTransform.m3.y, objectTransform.m3.z)
                : new MVector();
            MMatrix rotation = new MMatrix();
            MMatrix scaling = new MMatrix();

            if (!mouseDown)
            {
                m_Dragging = false;
            }
            else if (!m_Dragging)
            {
                MVector screen = MEditor.Project(origin);
                if (screen.z > 0.0f && screen.z < 1.0f && Math.Abs(screen.x - x) <= GrabRadius && Math.Abs(screen.y - y) <= GrabRadius)
                {
                    m_Dragging = true;
                    m_LastX = x;
                    m_LastY = y;
                    m_GrabOffset = origin - PointOnViewPlane(origin, x, y);
                }
            }
            else
            {
                int dx = x - m_LastX;
                int dy = y - m_LastY;
                switch (Mode)
                {
                    case MGizmoMode.MOVE:
                        origin = PointOnViewPlane(origin, x, y) + m_GrabOffset;
                        break;
                    case MGizmoMode.ROTATE:
                        rotation = MMatrix.RotationY(dx * RadiansPerPixel) * MMatrix.RotationX(dy * RadiansPerPixel);
                        break;
                    case MGizmoMode.SCALE:
                        float factor = Math.Max(0.01f, 1.0f + (dx - dy) * ScalePerPixel);
                        scaling.m0.x = factor;
                        scaling.m1.y = factor;
                        scaling.m2.z = factor;
                        rotation = new MMatrix(scaling);
                        break;
                }
                m_LastX = x;
                m_LastY = y;
            }

            Location = origin;
            Rotation = rotation;
            Scaling = scaling;
        }

        // The stand-in draws nothing.
        public void OnRender()
        {
        }

        // Where the mouse ray meets the plane through the point, facing the camera.
        private static MVector PointOnViewPlane(MVector point, int x, int y)
        {
            MVector near = MEditor.UnProject(new MVector(x, y, 0.0f));
            MVector far = MEditor.UnProject(new MVector(x, y, 1.0f));
            MVector right, up, dir;
            MEditor.CameraBasis(MEditor.GetEditorCamera(), out right, out up, out dir);
            MVector ray = far - near;
            float along = ray.x * dir.x + ray.y * dir.y + ray.z * dir.z;
            if (Math.Abs(along) < 1e-8f)
            {
                return new MVector(point.x, point.y, point.z);
            }
            MVector toPoint = point - near;
            float t = (toPoint.x * dir.x + toPoint.y * dir.y + toPoint.z * dir.z) / along;
            return near + ray * t;
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): the camera and the camera handler.
using System;

namespace ScriptingSystem
{
    public class MCamera
    {
        MVector location = new MVector();
        MMatrix rotation = new MMatrix();
        float fov = 90f;

        public MCamera()
        {
            NearClip = 0.02f;
            FarClip = 1000f;
        }

        // Live object.
        public MVector Location
        {
            get { return location; }
            set
            {
                if (value != null)
                    location.Set(value);
            }
        }

        // Orientation (right, up, direction rows); live object.
        public MMatrix Rotation
        {
            get { return rotation; }
            set
            {
                if (value != null)
                    new MMatrix(value, null).Copy(rotation);
            }
        }

        public MVector Direction
        {
            get { return rotation.GetDir(); }
            set
            {
                if (value != null && !value.IsZero())
                    MMatrix.LookTowards(value.Normalized()).Copy(rotation);
            }
        }

        // Vertical field of view in degrees.
        public float Fov
        {
            get { return fov; }
            set { fov = value; }
        }

        public float NearClip { get; set; }

        public float FarClip { get; set; }

        public MMatrix View
        {
            get { return new MMatrix(rotation, location).Inverse(); }
        }

        public MMatrix Projection
        {
            get { return MRenderWrap.BuildProjection(fov, NearClip, FarClip); }
        }

        public MMatrix ViewProjection
        {
            get { return View * Projection; }
        }

        public void SetForRendering()
        {
            MRenderWrap.SetProjection(Projection);
        }

        float TanHalfY
        {
            get { return (float)Math.Tan(Math.Max(1f, Math.Min(179f, fov)) * Math.PI / 360.0); }
        }

        float TanHalfX
        {
            get { return TanHalfY * 1024f / 768f; }
        }

        // Screen position on the 1024x768 canvas; z is the depth in front of the camera.
        public MVector GetCoords_ScreenFromWorld(MVector world, bool clip)
        {
            MVector v = View.TransformVector(world);
            float z = v.z;
            if (Math.Abs(z) < 1e-6f)
                z = 1e-6f;
            float x = 512f + v.x / (z * TanHalfX) * 512f;
            float y = 384f - v.y / (z * TanHalfY) * 384f;
            return new MVector(x, y, v.z);
        }

        // Sphere around the box against the view cone and the far clip.
        public bool IsInFrustum(MBBox box)
        {
            if (box == null)
                return false;
            MVector center = (box.min + box.max) * 0.5f;
            float radius = (box.max - box.min).Length() * 0.5f;
            MVector v = View.TransformVector(center);
            if (v.z < -radius || v.z > FarClip + radius)
                return false;
            float cx = (float)Math.Sqrt(1 + TanHalfX * TanHalfX);
            float cy = (float)Math.Sqrt(1 + TanHalfY * TanHalfY);
            if (Math.Abs(v.x) - v.z * TanHalfX > radius * cx)
                return false;
            if (Math.Abs(v.y) - v.z * TanHalfY > radius * cy)
                return false;
            return true;
        }

        public bool IsInFrustum(MModel model)
        {
            return model != null && IsInFrustum(model.GetWorldBBox());
        }

        public bool IsInFrustum(MVector point)
        {
            return point != null && IsInFrustum(new MBBox(point, point));
        }
    }

    // Drives the game camera: a destination view that the camera follows, and timed moves.
    public static class MCameraHandler
    {
        static readonly MCamera camera = new MCamera();

        static readonly MVector destLocation = new MVector();
        static readonly MMatrix destRotation = new MMatrix();
        static float destFov = 90f;
        static float destRoll;

        static readonly MVector moveFromLocation = new MVector();
        static readonly MMatrix moveFromRotation = new MMatrix();
        static float moveFromFov = 90f;
        static float moveStart;
        static float moveTime;
        static bool moving;

        static float fovFrom = 90f;
        static float fovTo = 90f;
        static float fovStart;
        static float fovTime;
        static bool fovMoving;

        public static MCamera GetCamera()
        {
            return camera;
        }

        public static MVector GetCameraLocation()
        {
            return camera.Location;
        }

        public static MVector GetCameraDirection()
        {
            return camera.Direction;
        }

        public static float DestinationFov
        {
            get { return destFov; }
        }

        public static float DestinationRoll
        {
            get { return destRoll; }
        }

        // True while a timed view move runs.
        public static bool IsMoving()
        {
            if (moving && MHelpers.Seconds - moveStart >= moveTime)
                moving = false;
            return moving;
        }

        public static void UpdateDestView(MVector location, MMatrix rotation, float roll, float fov)
        {
            if (location != null)
                destLocation.Set(location);
            if (rotation != null)
                new MMatrix(rotation, null).Copy(destRotation);
            destRoll = roll;
            if (!fovMoving)
                destFov = fov;
            else
                fovTo = fov;
        }

        public static void moveToView(float time, MVector location, MMatrix rotation)
        {
            moveToView(time, location, rotation, destRoll, destFov);
        }

        // Moves from the camera's present view to this one over time seconds.
        public static void moveToView(float time, MVector location, MMatrix rotation, float roll, float fov)
        {
            moveFromLocation.Set(camera.Location);
            camera.Rotation.Copy(moveFromRotation);
            moveFromFov = camera.Fov;
            fovMoving = false;
            UpdateDestView(location, rotation, roll, fov);
            moveStart = MHelpers.Seconds;
            moveTime = Math.Max(0f, time);
            moving = moveTime > 0f;
            if (!moving)
                ApplyCameraValues();
        }

        public static void setToView(MVector location, MMatrix rotation)
        {
            moving = false;
            if (location != null)
            {
                destLocation.Set(location);
                camera.Location = location;
            }
            if (rotation != null)
            {
                new MMatrix(rotation, null).Copy(destRotation);
                camera.Rotation = rotation;
            }
        }

        public static void moveToFOV(float time, float fov)
        {
            fovFrom = camera.Fov;
            fovTo = fov;
            fovStart = MHelpers.Seconds;
            fovTime = Math.Max(0f, time);
            fovMoving = fovTime > 0f;
            if (!fovMoving)
            {
                destFov = fov;
                camera.Fov = fov;
            }
        }

        // Puts the present (moved or destination) view on the camera.
        public static void ApplyCameraValues()
        {
            float now = MHelpers.Seconds;
            float fov = destFov;
            if (fovMoving)
            {
                float f = fovTime > 0 ? (now - fovStart) / fovTime : 1f;
                if (f >= 1f)
                {
                    fovMoving = false;
                    destFov = fovTo;
                    fov = fovTo;
                }
                else
                {
                    fov = fovFrom + (fovTo - fovFrom) * f;
                }
            }

            if (IsMoving())
            {
                float t = (now - moveStart) / moveTime;
                camera.Location = moveFromLocation + (destLocation - moveFromLocation) * t;
                MMatrix r = moveFromRotation * (1f - t) + destRotation * t;
                r.Orthonormalize();
                camera.Rotation = r;
                if (!fovMoving)
                    fov = moveFromFov + (destFov - moveFromFov) * t;
            }
            else
            {
                camera.Location = destLocation;
                camera.Rotation = destRotation;
            }
            camera.Fov = fov;
        }

        public static void Tick()
        {
            ApplyCameraValues();
        }

        internal static void ResetStatics()
        {
            Reset();
        }

        // Back to a fresh camera (host or test use).
        public static void Reset()
        {
            moving = false;
            fovMoving = false;
            destLocation.Set(0, 0, 0);
            destRotation.Identity();
            destFov = 90f;
            destRoll = 0f;
            camera.Location = destLocation;
            camera.Rotation = destRotation;
            camera.Fov = 90f;
            camera.NearClip = 0.02f;
            camera.FarClip = 1000f;
        }
    }
}

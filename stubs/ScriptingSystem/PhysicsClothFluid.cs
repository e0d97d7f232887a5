// Stand-in for the game engine's scripting API (not the engine): cloth and fluids (settings kept, nothing simulated).
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    public class MNxClothDesc
    {
        public float density = 1;
        public float thickness = 0.01f;
        public float bendingStiffness = 1;
        public float stretchingStiffness = 1;
        public float friction = 0.5f;
        public int solverIterations = 5;
        public float collisionResponseCoefficient = 0.2f;
        public float attachmentResponseCoefficient = 0.2f;
        public float dampingCoefficient = 0.5f;
        public float tearFactor = 1.5f;
        public float sleepLinearVelocity = -1;
        public uint Flags = 0;
        public MMatrix GlobalPose = new MMatrix();
    }

    // A cloth sheet: keeps its description, pose and attachments; accelerations and forces are only recorded.
    public class MNxCloth
    {
        MNxClothDesc desc;
        MModel model;
        MMaterial material;
        bool active;
        MNxClothInteractionMode attachMode;
        readonly List<MNxShape> attachedShapes = new List<MNxShape>();

        public float MaxClothPhysicsDistance = 100000f;

        public bool IsActive()
        {
            return active;
        }

        public void CreateCloth(MModel clothModel, MNxClothDesc clothDesc)
        {
            CreateCloth(clothModel, clothDesc, null);
        }

        public void CreateCloth(MModel clothModel, MNxClothDesc clothDesc, MNxScene scene)
        {
            model = clothModel;
            desc = clothDesc;
            active = true;
        }

        public void CreateGenericCloth(float width, float height, float density, MNxClothDesc clothDesc)
        {
            CreateGenericCloth(width, height, density, clothDesc, null);
        }

        public void CreateGenericCloth(float width, float height, float density, MNxClothDesc clothDesc, MNxScene scene)
        {
            desc = clothDesc;
            active = true;
        }

        public void GenerateClothMesh(MMaterial mat)
        {
            material = mat;
        }

        public void SetMModel(MModel clothModel)
        {
            model = clothModel;
        }

        public void AttachToCollidingShapes(MNxClothInteractionMode mode)
        {
            attachMode = mode;
        }

        public void AttatchToShape(MNxShape shape)
        {
            if (shape != null)
            {
                attachedShapes.Add(shape);
            }
        }

        public void UpdateClothMesh(uint flags, MCamera camera, MVector location)
        {
        }

        public MVector GetLocation()
        {
            return desc != null && desc.GlobalPose != null ? new MVector(desc.GlobalPose.m3) : new MVector();
        }

        public void AddAccelerationToCloth(MVector acceleration)
        {
        }

        public void AddWorldForceToVertex(MVector force, uint vertex)
        {
        }

        // There are no cloth vertices to hit: always -1.
        public int RayCast(MVector start, MVector direction, MVector hit)
        {
            return -1;
        }

        public void CleanUp()
        {
            active = false;
            attachedShapes.Clear();
        }
    }

    public class MNxFluidEmitter
    {
        public float Rate = 0;
        public float DimensionX = 0;
        public float DimensionY = 0;
        public float RandomAngle = 0;
        public float FluidVelocityMagnitude = 0;
        public MVector RandomPos = new MVector();
        public MMatrix Orientation = new MMatrix();
    }

    public class MFluidSpriteLayer
    {
        public float SpriteAlpha = 1;
        public float SpriteRed = 1;
        public float SpriteGreen = 1;
        public float SpriteBlue = 1;
        public float SpriteScale = 1;
        public float DensityMin = 0;
        public float DensityScale = 1;
        public float DensitySize = 1;
        public float DensityStart = 0;
        public string SpriteTexture = "";
    }

    public class MFluidSpriteOptions
    {
        readonly MFluidSpriteLayer[] layers = { new MFluidSpriteLayer(), new MFluidSpriteLayer(), new MFluidSpriteLayer() };

        public string RefractType = "";
        public string SpriteShader = "";
        public bool SpriteSort = false;
        public bool SpriteRefract = false;

        public MFluidSpriteLayer GetFluidSpriteLayer(int index)
        {
            return layers[Math.Max(0, Math.Min(layers.Length - 1, index))];
        }
    }

    public class MFluidSurfaceOptions
    {
        public string FluidTexture = "";
        public string ShaderTechnique = "";
        public uint SmoothingIterations = 0;
        public float SurfaceFadeTime = 0;
        public uint SurfaceLevel = 0;
        public float SurfaceRadius = 0;
        public float SurfaceSpacing = 0;
    }

    public class MFluidRenderingOptions
    {
        public readonly MFluidSpriteOptions Sprite = new MFluidSpriteOptions();
        public readonly MFluidSurfaceOptions Surface2d = new MFluidSurfaceOptions();
        public uint BlurCount = 0;
        public float FluidLife = 1;
        public float FluidScale = 1;
        public float FluidPosScale = 1;
        public float RefractDistance = 0;
        public float RefractStrength = 0;
        public MFluidRenderMode Mode = MFluidRenderMode.Sprite;
        public bool ShowClipRegion = false;
        public bool Zup = false;
    }

    // A particle fluid loaded from an effect file: the file is not read (no art); the fluid keeps
    // its settings, one emitter, its pose and whether it is loaded.
    public class MNovodexFluid : IDisposable
    {
        static readonly List<string> precached = new List<string>();

        readonly MNxFluidEmitter[] emitters = new MNxFluidEmitter[1];
        readonly MFluidRenderingOptions renderingOptions = new MFluidRenderingOptions();
        MMatrix transformation = new MMatrix();
        bool loaded;

        public float Viscosity = 0;
        public float Stiffness = 0;
        public float Damping = 0;
        public float DynamicCollisionAdhesion = 0;
        public float DynamicCollisionRestitution = 0;
        public float StaticCollisionAdhesion = 0;
        public float StaticCollisionRestitution = 0;
        public float PhysicsLifeTime = 0;
        public bool AllowFluidFrustumCulling = true;

        public MNovodexFluid(MActor owner)
        {
            Owner = owner;
        }

        public static void Precache(string fileName)
        {
            if (fileName != null && !precached.Contains(fileName))
            {
                precached.Add(fileName);
            }
        }

        public MActor Owner { get; private set; }
        public string FileName { get; private set; }

        public float MotionLimitMultiplier
        {
            get { return 3; }
        }

        public MFluidRenderingOptions RenderingOptions
        {
            get { return renderingOptions; }
        }

        public MNxFluidEmitter[] Emitters
        {
            get { return emitters; }
        }

        public MMatrix Transformation
        {
            get { return transformation; }
            set
            {
                if (value != null)
                {
                    value.Copy(transformation);
                }
            }
        }

        public void Load(string fileName)
        {
            FileName = fileName == null ? null : fileName.Replace('\\', '/');
            loaded = true;
            emitters[0] = new MNxFluidEmitter();
        }

        public void LoadFx(string fileName)
        {
            Load(fileName);
        }

        public void Save(string fileName)
        {
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Unload()
        {
            loaded = false;
        }

        public uint GetMaxParticlesCount()
        {
            return 0;
        }

        public void ReleaseEmitter(MNxFluidEmitter emitter)
        {
            for (int i = 0; i < emitters.Length; i++)
            {
                if (emitters[i] == emitter)
                {
                    emitters[i] = null;
                }
            }
        }

        public void Dispose()
        {
            loaded = false;
            emitters[0] = null;
        }
    }
}

// Stand-in for the game engine's scripting API (not the engine): models, model frames, animations, textures and materials.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace ScriptingSystem
{
    // One node of a model's frame hierarchy. CombinedTransformationMatrix is the frame's world
    // transform, recomputed from TransformationMatrix and the parents by MModel.Update.
    public class MModelFrame
    {
        readonly MMatrix transformation = new MMatrix();
        readonly MMatrix combined = new MMatrix();
        MModelFrame firstChild;
        // Frames made for missing art answer FrameFirstChild with one blank leaf frame.
        bool blank;

        public MModelFrame()
        {
            Name = "";
        }

        internal MModelFrame(string name, bool blank)
        {
            Name = name ?? "";
            this.blank = blank;
        }

        public string Name { get; set; }

        public bool IsHidden { get; set; }

        public MModel Model { get; internal set; }

        public MModelFrame Parent { get; internal set; }

        public MModelFrame FrameSibling { get; internal set; }

        public MModelFrame FrameFirstChild
        {
            get
            {
                if (firstChild == null && blank)
                {
                    blank = false;
                    MModelFrame leaf = new MModelFrame(Name + "_end", false);
                    AddChild(leaf);
                }
                return firstChild;
            }
        }

        // Local transform relative to the parent frame (live object).
        public MMatrix TransformationMatrix
        {
            get { return transformation; }
            set
            {
                if (value != null)
                    value.Copy(transformation);
            }
        }

        // World transform (live object).
        public MMatrix CombinedTransformationMatrix
        {
            get { return combined; }
            set
            {
                if (value != null)
                    value.Copy(combined);
            }
        }

        // Extra local transform set through MModel.SetFrameInfluence.
        internal MMatrix Influence;

        public bool HasMesh()
        {
            return false;
        }

        internal void AddChild(MModelFrame child)
        {
            child.Parent = this;
            child.Model = Model;
            if (firstChild == null)
            {
                firstChild = child;
                return;
            }
            MModelFrame last = firstChild;
            while (last.FrameSibling != null)
                last = last.FrameSibling;
            last.FrameSibling = child;
        }

        // This frame, its siblings after it and all their children, depth first.
        public ArrayList EnumerateFrames()
        {
            ArrayList list = new ArrayList();
            for (MModelFrame f = this; f != null; f = f.FrameSibling)
            {
                list.Add(f);
                if (f.firstChild != null)
                    list.AddRange(f.firstChild.EnumerateFrames());
            }
            return list;
        }

        internal void UpdateMatrices(MMatrix parentCombined)
        {
            MMatrix local = Influence != null ? Influence * transformation : transformation;
            (local * parentCombined).Copy(combined);
            for (MModelFrame c = firstChild; c != null; c = c.FrameSibling)
                c.UpdateMatrices(combined);
        }

        // Recomputes the children from this frame's current world transform.
        public void UpdateChildrenMatrices()
        {
            for (MModelFrame c = firstChild; c != null; c = c.FrameSibling)
                c.UpdateMatrices(combined);
        }

        internal MModelFrame Find(string name)
        {
            for (MModelFrame f = this; f != null; f = f.FrameSibling)
            {
                if (f.Name == name)
                    return f;
                if (f.firstChild != null)
                {
                    MModelFrame found = f.firstChild.Find(name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        internal MModelFrame CloneTree()
        {
            MModelFrame copy = new MModelFrame(Name, blank);
            copy.IsHidden = IsHidden;
            transformation.Copy(copy.transformation);
            for (MModelFrame c = firstChild; c != null; c = c.FrameSibling)
                copy.AddChild(c.CloneTree());
            return copy;
        }

        internal void SetModel(MModel model)
        {
            Model = model;
            for (MModelFrame c = firstChild; c != null; c = c.FrameSibling)
                c.SetModel(model);
        }
    }

    // A model. No art is loaded: a model is a frame tree (frames are made when first asked for),
    // a bounding box (the user box, or a small default) and animations that run on the clock.
    // A precached model whose file is found in the media (placeholder for missing art, plain XML:
    // <Model><Frame Name="f" Turn="pitch yaw roll"><Frame Name="child" /></Frame></Model>) starts
    // with those frames under their parents, each turned locally by its degrees.
    // An animation file found in the media (placeholder for missing art, plain XML:
    // <Animation><Frame Name="f" Start="x y z" End="x y z" /></Animation>) moves each named
    // frame's local translation from Start to End over the animation; Update poses the frames
    // from the playing animations (weighted), and a frame keeps its last pose.
    public class MModel
    {
        // Length of an animation whose file gives none (no art is read).
        public static float DefaultAnimationDuration = 2.0f;
        // Half size of the box of a model whose bounds were never set.
        public static float DefaultBoxHalfSize = 0.5f;


        internal static void ResetStatics()
        {
            DefaultAnimationDuration = 2.0f;
            DefaultBoxHalfSize = 0.5f;
        }

        internal static string NormalizeName(string fileName)
        {
            if (fileName == null)
                return "";
            string name = fileName.Replace('\\', '/');
            int slash = name.LastIndexOf('/');
            return slash >= 0 ? name.Substring(slash + 1) : name;
        }

        class AnimationSet
        {
            public readonly List<Animation> Animations = new List<Animation>();
        }

        class Animation
        {
            public string FileName;
            public bool Looping;
            public float Duration;
            public ArrayList FrameNames;
            public readonly List<FrameKey> Keys = new List<FrameKey>();
        }

        class FrameKey
        {
            public string Frame;
            public MVector Start;
            public MVector End;
        }

        class Track
        {
            public float StartSeconds;
            public float StartPosition;
            public float Speed = 1f;
            public float Weight = 1f;
            public float FadeStartWeight = 1f;
            public float FadeStartSeconds;
            public float FadeEndSeconds;
        }

        AnimationSet animationSet = new AnimationSet();
        readonly Dictionary<int, Track> tracks = new Dictionary<int, Track>();
        readonly Dictionary<string, MMaterial> materials = new Dictionary<string, MMaterial>();
        MModelFrame root;
        MMatrix rootTransform = new MMatrix();
        MVector userMin;
        MVector userMax;
        bool paused;
        float pausedAt;
        int currentAnimation = -1;

        public MModel()
        {
            FileName = "";
            MaxNumAnimations = 32;
            LODRatio = 1f;
            root = new MModelFrame("", false);
            root.Model = this;
        }

        internal MModel(string fileName)
            : this()
        {
            XmlDocument doc = ReadPlaceholder(fileName);
            if (doc != null)
                AddFrames(root, doc.DocumentElement);
        }

        static void AddFrames(MModelFrame parent, XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null || child.Name != "Frame")
                    continue;
                MModelFrame frame = new MModelFrame(child.GetAttribute("Name"), true);
                MVector turn = MVector.FromString(child.GetAttribute("Turn")) * ((float)Math.PI / 180f);
                frame.TransformationMatrix.SetRotations(turn.x, turn.y, turn.z);
                parent.AddChild(frame);
                AddFrames(frame, child);
            }
        }

        public string FileName { get; private set; }

        public bool UpdateBBoxMeshOnly { get; set; }

        public bool OnlyRootFrameCulling { get; set; }

        public bool UpdateMatricesOnlyInView { get; set; }

        public bool InitCollisionMesh { get; set; }

        public int MaxNumAnimations { get; set; }

        public float LODRatio { get; set; }

        public bool IsDisposed { get; private set; }

        public int DrawCount { get; private set; }

        // World transform of the root frame (live object).
        public MMatrix RootTransform
        {
            get { return rootTransform; }
            set
            {
                if (value != null)
                    rootTransform = new MMatrix(value, value.m3);
            }
        }

        // The file name is kept; there is no art, so the model is a plain one.
        public void Load(string fileName, bool flag)
        {
            FileName = NormalizeName(fileName);
            root.Name = FileName;
        }

        public void Load(string fileName)
        {
            Load(fileName, false);
        }

        public bool IsLoaded()
        {
            return FileName.Length > 0 && !IsDisposed;
        }

        public void Dispose()
        {
            IsDisposed = true;
            tracks.Clear();
        }

        // Makes target an instance of this model: same file, animations and bounds, own frames.
        public void CreateNewInstance(MModel target)
        {
            if (target == null)
                return;
            target.FileName = FileName;
            target.animationSet = animationSet;
            target.root = root.CloneTree();
            target.root.SetModel(target);
            target.userMin = userMin != null ? userMin.Clone() : null;
            target.userMax = userMax != null ? userMax.Clone() : null;
            target.OnlyRootFrameCulling = OnlyRootFrameCulling;
            target.UpdateBBoxMeshOnly = UpdateBBoxMeshOnly;
            target.LODRatio = LODRatio;
            target.MaxNumAnimations = MaxNumAnimations;
            target.Update();
        }

        // Gives this model the animations of source.
        public void CloneAnimations(MModel source)
        {
            if (source != null)
                animationSet = source.animationSet;
        }

        public MModelFrame GetRootFrame()
        {
            return root;
        }

        // A frame the art doesn't have is made (blank, under the root) when first asked for.
        public MModelFrame GetModelFrame(string name)
        {
            if (name == null)
                return null;
            if (root.Name == name)
                return root;
            MModelFrame frame = root.FrameFirstChild != null ? root.FrameFirstChild.Find(name) : null;
            if (frame == null)
            {
                frame = new MModelFrame(name, true);
                root.AddChild(frame);
                frame.UpdateMatrices(root.CombinedTransformationMatrix);
            }
            return frame;
        }

        public MModelFrame GetFrameNearestToPoint(MVector point)
        {
            MModelFrame best = root;
            float bestDistance = float.MaxValue;
            foreach (MModelFrame frame in root.EnumerateFrames())
            {
                float d = (frame.CombinedTransformationMatrix.m3 - point).LengthSq();
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = frame;
                }
            }
            return best;
        }

        public void SetFrameInfluence(MModelFrame frame, MMatrix influence)
        {
            if (frame != null)
                frame.Influence = influence != null ? new MMatrix(influence, influence.m3) : null;
        }

        public void SetTransform(MMatrix transform)
        {
            RootTransform = transform;
        }

        public void SetTransform(MMatrix rotation, MVector location)
        {
            rootTransform = new MMatrix(rotation, location);
        }

        // Recomputes every frame's world transform from the root transform.
        public void Update()
        {
            PoseFrames();
            root.UpdateMatrices(rootTransform);
        }

        public void Draw(MWorld world)
        {
            DrawCount++;
        }

        public void DrawImmediate(MWorld world, MActor actor)
        {
            DrawCount++;
        }

        public void DrawForMotionBlur(MWorld world, MMatrix viewProjection, MMatrix lastViewProjection)
        {
            DrawCount++;
        }

        public MMaterial FindMaterial(string name)
        {
            MMaterial material;
            if (!materials.TryGetValue(name ?? "", out material))
            {
                material = new MMaterial();
                material.Name = name ?? "";
                materials[name ?? ""] = material;
            }
            return material;
        }

        // Bounds

        public void SetUserBBox(MVector min, MVector max)
        {
            if (min == null || max == null)
                return;
            userMin = min.Clone();
            userMax = max.Clone();
        }

        public MBBox GetLocalBBox()
        {
            if (userMin != null)
                return new MBBox(userMin.Clone(), userMax.Clone());
            float h = DefaultBoxHalfSize;
            return new MBBox(new MVector(-h, -h, -h), new MVector(h, h, h));
        }

        public MBBox GetWorldBBox()
        {
            MBBox local = GetLocalBBox();
            MVector min = new MVector(float.MaxValue, float.MaxValue, float.MaxValue);
            MVector max = new MVector(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                MVector corner = new MVector(
                    (i & 1) != 0 ? local.max.x : local.min.x,
                    (i & 2) != 0 ? local.max.y : local.min.y,
                    (i & 4) != 0 ? local.max.z : local.min.z);
                MVector p = rootTransform.TransformVector(corner);
                min.Set(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max.Set(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new MBBox(min, max);
        }

        public MVector GetWorldBBoxMin()
        {
            return GetWorldBBox().min;
        }

        public MVector GetWorldBBoxMax()
        {
            return GetWorldBBox().max;
        }

        public void UpdateWorldBBox()
        {
        }

        // Animations. A track's position runs with MHelpers.Seconds times its speed.

        public int LoadAnimation(string fileName, bool looping)
        {
            return AddAnimation(fileName, looping, null);
        }

        public int LoadAnimation(string fileName, bool looping, bool flipYZ)
        {
            return AddAnimation(fileName, looping, null);
        }

        public int LoadAnimation(string fileName, bool looping, ArrayList frameNames, bool flag)
        {
            return AddAnimation(fileName, looping, frameNames);
        }

        int AddAnimation(string fileName, bool looping, ArrayList frameNames)
        {
            Animation animation = new Animation();
            animation.FileName = NormalizeName(fileName);
            animation.Looping = looping;
            animation.Duration = DefaultAnimationDuration;
            animation.FrameNames = frameNames != null ? new ArrayList(frameNames) : null;
            ReadKeys(fileName, animation);
            animationSet.Animations.Add(animation);
            return animationSet.Animations.Count - 1;
        }

        // The placeholder file of that name in the media's models, or null.
        static XmlDocument ReadPlaceholder(string fileName)
        {
            string path = fileName;
            if (!MHelpers.FindFile(ref path, "Models"))
                return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception e)
            {
                MHelpers.Printf("Can't read placeholder " + path + ": " + e.Message);
                return null;
            }
            return doc;
        }

        static void ReadKeys(string fileName, Animation animation)
        {
            XmlDocument doc = ReadPlaceholder(fileName);
            if (doc == null)
                return;
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null || element.Name != "Frame")
                    continue;
                FrameKey key = new FrameKey();
                key.Frame = element.GetAttribute("Name");
                key.Start = MVector.FromString(element.GetAttribute("Start"));
                key.End = MVector.FromString(element.GetAttribute("End"));
                animation.Keys.Add(key);
            }
        }

        // Sets the local translation of every frame a playing animation moves.
        void PoseFrames()
        {
            Dictionary<string, MVector> sums = null;
            Dictionary<string, float> weights = null;
            foreach (KeyValuePair<int, Track> pair in tracks)
            {
                Animation animation = GetAnimation(pair.Key);
                float weight = TrackWeight(pair.Value);
                if (animation == null || animation.Keys.Count == 0 || weight <= 0f)
                    continue;
                float t = animation.Duration > 0 ? GetAnimPosition(pair.Key) / animation.Duration : 1f;
                if (sums == null)
                {
                    sums = new Dictionary<string, MVector>();
                    weights = new Dictionary<string, float>();
                }
                foreach (FrameKey key in animation.Keys)
                {
                    MVector p = (key.Start + (key.End - key.Start) * t) * weight;
                    MVector sum;
                    sums[key.Frame] = sums.TryGetValue(key.Frame, out sum) ? sum + p : p;
                    float w;
                    weights[key.Frame] = (weights.TryGetValue(key.Frame, out w) ? w : 0f) + weight;
                }
            }
            if (sums == null)
                return;
            foreach (KeyValuePair<string, MVector> pair in sums)
            {
                MModelFrame frame = root.Find(pair.Key);
                if (frame != null)
                    (pair.Value * (1f / weights[pair.Key])).Copy(frame.TransformationMatrix.m3);
            }
        }

        public int NumAnimations
        {
            get { return animationSet.Animations.Count; }
        }

        Animation GetAnimation(int index)
        {
            if (index < 0 || index >= animationSet.Animations.Count)
                return null;
            return animationSet.Animations[index];
        }

        float Now
        {
            get { return paused ? pausedAt : MHelpers.Seconds; }
        }

        float RawPosition(Track track)
        {
            return track.StartPosition + (Now - track.StartSeconds) * track.Speed;
        }

        float TrackWeight(Track track)
        {
            float now = Now;
            if (now >= track.FadeEndSeconds || track.FadeEndSeconds <= track.FadeStartSeconds)
                return track.Weight;
            float t = (now - track.FadeStartSeconds) / (track.FadeEndSeconds - track.FadeStartSeconds);
            return track.FadeStartWeight + (track.Weight - track.FadeStartWeight) * t;
        }

        void Rebase(Track track)
        {
            track.StartPosition = RawPosition(track);
            track.StartSeconds = Now;
        }

        public void TransitionToAnimation(int index, float transitionTime)
        {
            TransitionToAnimation(index, transitionTime, 1f, 0f, 1f);
        }

        public void TransitionToAnimation(int index, float transitionTime, float weight, float speed)
        {
            TransitionToAnimation(index, transitionTime, weight, 0f, speed);
        }

        // Starts the animation at startPosition; other tracks keep running until their weight is set to 0.
        public void TransitionToAnimation(int index, float transitionTime, float weight, float startPosition, float speed)
        {
            if (GetAnimation(index) == null)
                return;
            Track track;
            float previousWeight = 0f;
            if (tracks.TryGetValue(index, out track))
                previousWeight = TrackWeight(track);
            track = new Track();
            track.StartSeconds = Now;
            track.StartPosition = startPosition;
            track.Speed = speed;
            track.Weight = weight;
            track.FadeStartWeight = previousWeight;
            track.FadeStartSeconds = Now;
            track.FadeEndSeconds = Now + Math.Max(0f, transitionTime);
            tracks[index] = track;
            currentAnimation = index;
        }

        public void SetAnimationWeight(int index, float weight, float transitionTime)
        {
            Track track;
            if (!tracks.TryGetValue(index, out track))
                return;
            track.FadeStartWeight = TrackWeight(track);
            track.Weight = weight;
            track.FadeStartSeconds = Now;
            track.FadeEndSeconds = Now + Math.Max(0f, transitionTime);
        }

        public float GetAnimationWeight(int index)
        {
            Track track;
            return tracks.TryGetValue(index, out track) ? TrackWeight(track) : 0f;
        }

        public void SetAnimationSpeed(int index, float speed)
        {
            Track track;
            if (!tracks.TryGetValue(index, out track))
                return;
            Rebase(track);
            track.Speed = speed;
        }

        public void SetAnimPosition(int index, float position)
        {
            if (GetAnimation(index) == null)
                return;
            Track track;
            if (!tracks.TryGetValue(index, out track))
            {
                track = new Track();
                tracks[index] = track;
            }
            track.StartPosition = position;
            track.StartSeconds = Now;
        }

        public float GetAnimPosition(int index)
        {
            Animation animation = GetAnimation(index);
            Track track;
            if (animation == null || !tracks.TryGetValue(index, out track))
                return 0f;
            float position = Math.Max(0f, RawPosition(track));
            if (animation.Looping)
                return animation.Duration > 0 ? position % animation.Duration : 0f;
            return Math.Min(position, animation.Duration);
        }

        public float GetDuration(int index)
        {
            Animation animation = GetAnimation(index);
            return animation != null ? animation.Duration : 0f;
        }

        public float GetRemaining(int index)
        {
            Animation animation = GetAnimation(index);
            if (animation == null)
                return 0f;
            return animation.Duration - GetAnimPosition(index);
        }

        public bool IsLooping(int index)
        {
            Animation animation = GetAnimation(index);
            return animation != null && animation.Looping;
        }

        // Running: started, weight not faded out to 0, and looping or not yet at its end.
        public bool IsPlaying(int index)
        {
            Animation animation = GetAnimation(index);
            Track track;
            if (animation == null || !tracks.TryGetValue(index, out track))
                return false;
            if (track.Weight <= 0f && Now >= track.FadeEndSeconds)
                return false;
            return animation.Looping || RawPosition(track) < animation.Duration;
        }

        public int GetCurrentAnimation()
        {
            return currentAnimation;
        }

        public void Pause()
        {
            if (paused)
                return;
            pausedAt = MHelpers.Seconds;
            paused = true;
        }

        public void Unpause()
        {
            if (!paused)
                return;
            float pausedFor = MHelpers.Seconds - pausedAt;
            paused = false;
            foreach (Track track in tracks.Values)
            {
                track.StartSeconds += pausedFor;
                track.FadeStartSeconds += pausedFor;
                track.FadeEndSeconds += pausedFor;
            }
        }

        public bool IsPaused
        {
            get { return paused; }
        }
    }

    // A texture or video. No art is loaded: the file name is kept and the size is 0.
    public class MTexture
    {
        public MTexture()
        {
            FileName = "";
            uTile = 1f;
            vTile = 1f;
        }

        public MTexture(string fileName)
            : this()
        {
            Load(fileName);
        }

        public string FileName { get; private set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public float uTile { get; set; }

        public float vTile { get; set; }

        public float uOff { get; set; }

        public float vOff { get; set; }

        public bool Looping { get; private set; }

        public bool IsDisposed { get; private set; }

        public void Load(string fileName)
        {
            FileName = MModel.NormalizeName(fileName);
            IsDisposed = false;
        }

        public bool IsLoaded()
        {
            return FileName.Length > 0 && !IsDisposed;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        public void Release()
        {
            IsDisposed = true;
        }

        // Video: there are no frames to show, so a video is never playing and has finished.
        public void SetLooping(bool looping)
        {
            Looping = looping;
        }

        public void PlayVideo()
        {
        }

        public void StopVideo()
        {
        }

        public bool IsPlaying()
        {
            return false;
        }

        public bool HasFinished()
        {
            return true;
        }
    }

    public class MMaterial
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, MVector> vectors = new Dictionary<string, MVector>();
        readonly Dictionary<string, MTexture> textures = new Dictionary<string, MTexture>();

        public MMaterial()
        {
            FileName = "";
            Name = "";
            type = MMaterialManager.DefaultMaterialType;
        }

        public MMaterial(string fileName)
            : this()
        {
            Load(fileName);
        }

        // The surface type (one of MMaterialManager's types).
        public string type;

        // Surface friction used by vehicles' tyres.
        public float Friction = 0.5f;

        public string Name { get; set; }

        public string FileName { get; private set; }

        public bool IsDisposed { get; private set; }

        public int StateUpdates { get; private set; }

        public void Load(string fileName)
        {
            FileName = MModel.NormalizeName(fileName);
            if (Name.Length == 0)
                Name = FileName;
            IsDisposed = false;
        }

        public bool IsLoaded()
        {
            return FileName.Length > 0 && !IsDisposed;
        }

        public void SetShaderFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetShaderFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetShaderVector(string name, MVector value)
        {
            vectors[name] = value != null ? value.Clone() : null;
        }

        public MVector GetShaderVector(string name)
        {
            MVector value;
            return vectors.TryGetValue(name, out value) ? value : null;
        }

        public void SetShaderTexture(string name, MTexture texture)
        {
            textures[name] = texture;
        }

        public MTexture GetShaderTexture(string name)
        {
            MTexture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        public void UpdateStates()
        {
            StateUpdates++;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        public void Release()
        {
            IsDisposed = true;
        }
    }

    // The engine's surface types; index 1 is the default surface.
    public static class MMaterialManager
    {
        public const string DefaultMaterialType = "default";

        static readonly List<string> types = new List<string> { "none", DefaultMaterialType };

        public static int NumMaterialTypes
        {
            get { return types.Count; }
        }

        public static string GetMaterialType(int index)
        {
            if (index < 0 || index >= types.Count)
                return "";
            return types[index];
        }

        internal static void ResetStatics()
        {
            types.Clear();
            types.Add("none");
            types.Add(DefaultMaterialType);
        }
    }
}

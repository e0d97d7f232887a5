// Stand-in for the game engine's scripting API (not the engine): actors and the world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ScriptingSystem
{
    public partial class MActor
    {
        static int NextActorKey = 1;
        static MVector SortBasePoint = new MVector();
        static readonly List<MActor> Pointers = new List<MActor>();

        MVector location = new MVector();
        MMatrix rotation = new MMatrix();
        MVector velocity = new MVector();
        MWorld myWorld;
        bool isHidden;
        readonly int actorKey;

        public MActor(MWorld world)
        {
            actorKey = NextActorKey++;
            byte[] g = Guid.NewGuid().ToByteArray();
            GuidData1 = actorKey;
            GuidData2 = BitConverter.ToInt32(g, 4);
            GuidData3 = BitConverter.ToInt32(g, 8);
            GuidData4 = BitConverter.ToString(g, 12, 4).Replace("-", "");
            LifeTime = -1;
            Name = "";
            if (world != null)
            {
                myWorld = world;
                world.AddActor(this);
            }
        }

        public MActor()
            : this(null)
        {
        }

        // The actor's GUID in four parts.
        public int GuidData1 { get; set; }

        public int GuidData2 { get; set; }

        public int GuidData3 { get; set; }

        public string GuidData4 { get; set; }

        // A key unique to this actor.
        public int s_actorKey
        {
            get { return actorKey; }
        }

        public MActor Parent { get; set; }

        public string Name { get; set; }

        public int Team { get; set; }

        public bool StaticObject { get; set; }

        // -1 lives forever, >0 counts down with the world's ticks, 0 is removed by the world.
        public float LifeTime { get; set; }

        // Set by the world after the actor's first tick.
        public bool HasTicked { get; internal set; }

        public bool IsDisposed { get; private set; }

        // The actor's world; setting it does not move the actor between world lists (SetActorWorld does).
        public MWorld MyWorld
        {
            get { return myWorld; }
            set { myWorld = value; }
        }

        public virtual MVector Location
        {
            get { return location; }
            set { location.Set(value); }
        }

        public virtual MMatrix Rotation
        {
            get { return rotation; }
            set { value.Copy(rotation); }
        }

        public virtual MVector Velocity
        {
            get { return velocity; }
            set { velocity.Set(value); }
        }

        public virtual bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        public bool IsFrozen { get; set; }

        // The engine's movement step: a projectile flies (MoveProjectile), anything else moves by
        // its velocity over the frame (MWorld.RunPhysics; a character falls and lands there).
        public virtual void Tick()
        {
            if (!MoveProjectile() && myWorld != null)
            {
                myWorld.RunPhysics(this);
            }
        }

        public virtual void PreRender(MCamera camera)
        {
        }

        public virtual void OnRender(MCamera camera)
        {
        }

        public virtual void PostRender(MCamera camera)
        {
        }

        public virtual void HDRRender(MCamera camera)
        {
        }

        public virtual void MotionBlurRender(MCamera camera)
        {
        }

        public virtual void DeserializationComplete()
        {
        }

        public virtual void SimulationReset()
        {
        }

        public virtual void ProcessInput()
        {
        }

        public virtual void UpdateCamera()
        {
        }

        public virtual void DrawMouseOverInfo(MActor activator)
        {
        }

        public virtual void Touched(MActor other, MCollisionInfo info)
        {
        }

        public virtual void Landed(MVector hitVelocity)
        {
        }

        public virtual void Server_Activate(MActor activator, MVector activationPoint)
        {
        }

        public virtual void GUIDS_Update(ArrayList newGuids)
        {
        }

        // Copies this actor's base state into dest.
        public virtual void Clone(MActor dest)
        {
            if (dest == null)
            {
                return;
            }
            dest.Location = Location;
            dest.Rotation = Rotation;
            dest.Velocity = Velocity;
            dest.LifeTime = LifeTime;
            dest.Team = Team;
            dest.StaticObject = StaticObject;
            dest.IsHidden = IsHidden;
            dest.Name = Name;
        }

        // Moves the actor to another world (null: out of any world).
        protected virtual void SetWorld(MWorld world)
        {
            if (myWorld == world)
            {
                return;
            }
            if (myWorld != null)
            {
                myWorld.RemoveActor(this);
            }
            myWorld = world;
            if (world != null)
            {
                world.AddActor(this);
            }
        }

        public void SetActorWorld(MWorld world)
        {
            SetWorld(world);
        }

        protected virtual void DisposeResources()
        {
        }

        // Removes the actor from its world now and frees it.
        public void Destroy()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            LifeTime = 0;
            if (myWorld != null)
            {
                myWorld.RemoveActor(this);
            }
            ClearParentLinks();
            DisposeResources();
        }

        public void Dispose()
        {
            Destroy();
        }

        internal void DisposeFromWorld()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            ClearParentLinks();
            DisposeResources();
        }

        // The engine clears every actor's Parent link to an actor that is freed.
        void ClearParentLinks()
        {
            foreach (MWorld world in MWorld.AllWorlds)
            {
                foreach (MActor actor in world.MActors)
                {
                    if (actor.Parent == this)
                    {
                        actor.Parent = null;
                    }
                }
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        public static void SetBasePoint(MVector point)
        {
            SortBasePoint.Set(point);
        }

        public float CalculateDistanceFromBasePoint()
        {
            return (Location - SortBasePoint).Length();
        }

        public static bool CompareActorGUIDS(MActor a, MActor b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.GuidData1 == b.GuidData1 && a.GuidData2 == b.GuidData2 && a.GuidData3 == b.GuidData3 && a.GuidData4 == b.GuidData4;
        }

        // The actor of world with this GUID (an empty data4 matches any).
        public static MActor GetActorWithGUID(MWorld world, int data1, int data2, int data3, string data4)
        {
            if (world == null)
            {
                return null;
            }
            foreach (MActor actor in world.MActors)
            {
                if (actor.GuidData1 == data1 && actor.GuidData2 == data2 && actor.GuidData3 == data3
                    && (string.IsNullOrEmpty(data4) || data4 == actor.GuidData4))
                {
                    return actor;
                }
            }
            return null;
        }

        public float DistanceFromLocation(MVector location)
        {
            return (Location - location).Length();
        }

        // A new actor of this class in world, with this actor's state (virtual Clone).
        public MActor Clone(MWorld world)
        {
            MActor copy = MWorld.Instantiate(GetType(), world);
            if (copy != null)
            {
                Clone(copy);
            }
            return copy;
        }

        // Loads the first actor of a scene file, outside of any world (null world) or into one.
        public static MActor ImportFromFile(string fileName, MWorld world)
        {
            List<MActor> actors = MWorld.ReadScene(fileName, world, "Actors");
            return actors.Count > 0 ? actors[0] : null;
        }

        // Pointer handles (ints) for actors kept outside of any world.
        internal static int AddPointer(MActor actor)
        {
            if (actor == null)
            {
                return 0;
            }
            Pointers.Add(actor);
            return Pointers.Count;
        }

        public static MActor GetFromPointer(int pointer)
        {
            if (pointer <= 0 || pointer > Pointers.Count)
            {
                return null;
            }
            return Pointers[pointer - 1];
        }

        // A new actor of the pointed actor's class in world, with the pointed actor's state.
        public static MActor CloneFromPointer(MWorld world, int pointer)
        {
            MActor source = GetFromPointer(pointer);
            if (source == null)
            {
                return null;
            }
            return source.Clone(world);
        }

        // Resources of the class, made ahead of use (subclasses hide it with their own).
        public static void Precache()
        {
        }

        internal static void ResetActorStatics()
        {
            Pointers.Clear();
            NextActorKey = 1;
        }
    }

    public partial class MNetworkActor : MActor
    {
        public MNetworkActor(MWorld world)
            : this(world, true)
        {
        }

        public MNetworkActor(MWorld world, bool isNetworked)
            : base(world)
        {
            IsNetworked = isNetworked;
        }

        public bool IsNetworked { get; set; }

        // Whether clients make this actor from its name in the map rather than from its class.
        public bool SpawnByName { get; set; }
    }

    public partial class MWorld
    {
        static readonly List<MWorld> Worlds = new List<MWorld>();

        readonly ArrayList actors = new ArrayList();

        public MWorld()
        {
            FileName = "";
            Worlds.Add(this);
        }

        internal static List<MWorld> AllWorlds
        {
            get { return Worlds; }
        }

        // Every actor in the world (MActor items).
        public ArrayList MActors
        {
            get { return actors; }
        }

        public bool IsServer { get; set; }

        public string FileName { get; set; }

        public bool IsUnloading { get; private set; }

        public bool IsLoading { get; private set; }

        public bool AutomaticallyPostRenderFXManager { get; set; }

        public bool DoSetSHStates { get; set; }

        public bool WorldPostProcessFxEnabled { get; set; }

        // Boxes (min, max) that count as indoors for IsIndoors; a scene adds them with <Indoor Min=".." Max=".." />.
        public List<MBBox> IndoorVolumes = new List<MBBox>();

        internal void AddActor(MActor actor)
        {
            if (!actors.Contains(actor))
            {
                actors.Add(actor);
            }
        }

        internal void RemoveActor(MActor actor)
        {
            actors.Remove(actor);
        }

        public bool IsIndoors(MVector location)
        {
            foreach (MBBox box in IndoorVolumes)
            {
                if (box.IsPointInBox(location))
                {
                    return true;
                }
            }
            return false;
        }

        public MActor FindActor(string name)
        {
            foreach (MActor actor in actors)
            {
                if (actor.Name == name)
                {
                    return actor;
                }
            }
            return null;
        }

        static partial void TickAI(MWorld world);

        // One world tick: ground friction, the logic core's TickWorld (which ticks the actors), then
        // first-tick flags and LifeTime, then the AI hook.
        public void Tick()
        {
            ApplyGroundFriction();
            MActor[] present = new MActor[actors.Count];
            actors.CopyTo(present);
            LogicCore core = Engine.Core;
            bool outer = Engine.InWorldTick;
            Engine.InWorldTick = true;
            try
            {
                if (core != null)
                {
                    core.TickWorld(this);
                }
                else
                {
                    foreach (MActor actor in present)
                    {
                        if (actor.MyWorld == this && actor.LifeTime != 0.0f)
                        {
                            actor.Tick();
                        }
                    }
                }
            }
            finally
            {
                Engine.InWorldTick = outer;
            }

            TouchOverlaps();
            float dt = MHelpers.DeltaTime;
            foreach (MActor actor in present)
            {
                if (actor.MyWorld != this || actor.IsDisposed)
                {
                    continue;
                }
                actor.HasTicked = true;
                if (actor.LifeTime > 0)
                {
                    actor.LifeTime -= dt;
                    if (actor.LifeTime <= 0)
                    {
                        actor.LifeTime = 0;
                    }
                }
            }
            MActor[] after = new MActor[actors.Count];
            actors.CopyTo(after);
            foreach (MActor actor in after)
            {
                if (actor.LifeTime == 0.0f && actor.MyWorld == this)
                {
                    actors.Remove(actor);
                    actor.DisposeFromWorld();
                }
            }
            TickAI(this);
        }

        // Drawing: the engine calls the logic core's PreRender, OnRender and HDRRender passes.
        public void Render(MCamera camera)
        {
            LogicCore core = Engine.Core;
            if (core == null)
            {
                return;
            }
            core.PreRender(this, camera);
            core.OnRender(this, camera);
            core.HDRRender(this, camera);
        }

        public void PostRender(MCamera camera)
        {
            LogicCore core = Engine.Core;
            if (core != null)
            {
                core.PostRender(this, camera);
            }
        }

        // Empties the world for a new scene; the engine then calls WorldLoaded.
        public void NewWorld()
        {
            UnLoad();
            FileName = "";
            Engine.WorldMadeNew(this);
        }

        // Removes and frees every actor; in the editor each then leaves the world (SetWorld(null)),
        // where the game's editor actors give up their selection, and nothing stays selected, as in
        // the engine's editor.
        public void UnLoad()
        {
            IsUnloading = true;
            try
            {
                while (actors.Count > 0)
                {
                    MActor actor = (MActor)actors[actors.Count - 1];
                    actors.RemoveAt(actors.Count - 1);
                    actor.DisposeFromWorld();
                    if (MHelpers.EditorMode)
                    {
                        actor.SetActorWorld(null);
                    }
                }
                IndoorVolumes.Clear();
                if (MHelpers.EditorMode)
                {
                    MEditor.UnSelectAll();
                }
            }
            finally
            {
                IsUnloading = false;
            }
            FileName = "";
        }

        public void Dispose()
        {
            UnLoad();
            Worlds.Remove(this);
        }

        // Reads a scene (GUIDE.md "Scenes") into this world and sets FileName. The engine then
        // calls WorldLoaded. A scene that can't be found leaves the world empty, with FileName set.
        public bool Load(string fileName)
        {
            UnLoad();
            string path = fileName;
            bool found = MHelpers.FindFile(ref path, "Maps");
            FileName = found ? path : fileName;
            if (!found)
            {
                return false;
            }
            IsLoading = true;
            try
            {
                pendingDeserialization = ReadScene(path, this, "Maps", false);
            }
            finally
            {
                IsLoading = false;
            }
            // A client keeps the network actors that the server spawns by name and leaves the
            // others to the server's spawn messages.
            for (int i = 0; i < pendingDeserialization.Count; i++)
            {
                MNetworkActor actor = pendingDeserialization[i] as MNetworkActor;
                if (actor != null)
                {
                    actor.MapKey = actor.Name.Length > 0 ? actor.Name : "#" + i;
                    if (!IsServer && MClient.IsConnected && actor.IsNetworked && !actor.SpawnByName)
                    {
                        actor.Destroy();
                    }
                }
            }
            pendingDeserialization.RemoveAll(a => a.IsDisposed);
            return true;
        }

        // A map's actors get DeserializationComplete after the engine's WorldLoaded call (the game
        // makes its GameState there, and the actors read it).
        List<MActor> pendingDeserialization;

        internal void CompleteDeserialization()
        {
            List<MActor> actors = pendingDeserialization;
            pendingDeserialization = null;
            if (actors == null)
            {
                return;
            }
            foreach (MActor actor in actors)
            {
                actor.DeserializationComplete();
            }
        }

        internal static List<MActor> ReadScene(string fileName, MWorld world, string folder)
        {
            return ReadScene(fileName, world, folder, true);
        }

        static List<MActor> ReadScene(string fileName, MWorld world, string folder, bool complete)
        {
            List<MActor> created = new List<MActor>();
            string path = fileName;
            if (!MHelpers.FindFile(ref path, folder))
            {
                return created;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(path);
            }
            catch (Exception e)
            {
                MHelpers.Printf("Can't read scene " + path + ": " + e.Message);
                return created;
            }
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                return created;
            }
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Name == "Indoor" && world != null)
                {
                    world.IndoorVolumes.Add(new MBBox(MVector.FromString(element.GetAttribute("Min")), MVector.FromString(element.GetAttribute("Max"))));
                    continue;
                }
                string className = element.GetAttribute("Class");
                if (className.Length == 0)
                {
                    className = element.Name;
                }
                Type type = MHelpers.FindActorType(className);
                if (type == null)
                {
                    MHelpers.Printf("Scene " + path + ": unknown actor class " + className);
                    continue;
                }
                MActor actor = Instantiate(type, world);
                if (actor == null)
                {
                    continue;
                }
                ApplyAttributes(actor, element);
                created.Add(actor);
            }
            if (!complete)
            {
                return created;
            }
            foreach (MActor actor in created)
            {
                actor.DeserializationComplete();
            }
            return created;
        }

        internal static MActor Instantiate(Type type, MWorld world)
        {
            ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(MWorld) });
            try
            {
                if (ctor != null)
                {
                    return (MActor)ctor.Invoke(new object[] { world });
                }
                ctor = type.GetConstructor(Type.EmptyTypes);
                if (ctor != null)
                {
                    MActor actor = (MActor)ctor.Invoke(new object[0]);
                    if (world != null)
                    {
                        actor.SetActorWorld(world);
                    }
                    return actor;
                }
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            return null;
        }

        // Location and Rotation first, then the other attributes as public properties or fields.
        static void ApplyAttributes(MActor actor, XmlElement element)
        {
            List<XmlAttribute> ordered = new List<XmlAttribute>();
            foreach (XmlAttribute a in element.Attributes)
            {
                if (a.Name == "Location" || a.Name == "Rotation")
                {
                    ordered.Add(a);
                }
            }
            foreach (XmlAttribute a in element.Attributes)
            {
                if (a.Name != "Location" && a.Name != "Rotation" && a.Name != "Class")
                {
                    ordered.Add(a);
                }
            }
            foreach (XmlAttribute a in ordered)
            {
                SetMember(actor, a.Name, a.Value);
            }
        }

        internal static void SetMember(object target, string name, string text)
        {
            Type type = target.GetType();
            PropertyInfo property = null;
            for (Type t = type; t != null && property == null; t = t.BaseType)
            {
                property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                property.SetValue(target, ConvertText(text, property.PropertyType), null);
                return;
            }
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                field.SetValue(target, ConvertText(text, field.FieldType));
                return;
            }
            MHelpers.Printf("Scene: " + type.Name + " has no property " + name);
        }

        internal static object ConvertText(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(MVector))
            {
                return MVector.FromString(text);
            }
            if (type == typeof(MMatrix))
            {
                return ParseMatrix(text);
            }
            if (type == typeof(MFloatColor))
            {
                string[] p = Split(text);
                if (p.Length == 1)
                {
                    return new MFloatColor(ParseUInt(p[0]));
                }
                return new MFloatColor(F(p, 0), F(p, 1), F(p, 2), p.Length > 3 ? F(p, 3) : 1);
            }
            if (type == typeof(bool))
            {
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(uint))
            {
                return ParseUInt(text);
            }
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        static uint ParseUInt(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToUInt32(text.Substring(2), 16);
            }
            return uint.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        static string[] Split(string text)
        {
            return text.Split(new char[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static float F(string[] p, int i)
        {
            return i < p.Length ? MVector.ParseFloat(p[i]) : 0;
        }

        // "pitch yaw roll" in degrees, or 9 (3x3 rows) or 12 (4x3 rows) numbers.
        static MMatrix ParseMatrix(string text)
        {
            string[] p = Split(text);
            MMatrix m = new MMatrix();
            if (p.Length == 3)
            {
                float k = (float)Math.PI / 180.0f;
                m.SetRotations(F(p, 0) * k, F(p, 1) * k, F(p, 2) * k);
            }
            else if (p.Length >= 9)
            {
                m.m0.Set(F(p, 0), F(p, 1), F(p, 2));
                m.m1.Set(F(p, 3), F(p, 4), F(p, 5));
                m.m2.Set(F(p, 6), F(p, 7), F(p, 8));
                if (p.Length >= 12)
                {
                    m.m3.Set(F(p, 9), F(p, 10), F(p, 11));
                }
            }
            return m;
        }

        internal static void ResetStatics()
        {
            Worlds.Clear();
            MActor.ResetActorStatics();
        }
    }
}

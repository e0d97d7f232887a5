// Stand-in for the game engine's scripting API (not the engine): an actor's model, shadow and lighting settings.
using System.Collections.Generic;

namespace ScriptingSystem
{
    public enum Shadows
    {
        None = 0,
        OFF = 0,
        NO_SHADOW = 0,
        SHADOW_NONE = 0,

        Simple = 1,
        SHADOW_SIMPLE = 1,
        SIMPLE_LOCAL = 1,
        SHADOWS_DROPPED = 1,

        TerrainOnly = 2,
        terrain = 2,

        TerrainAndObjects = 3,
        SHADOW_TERRAIN_AND_OBJECTS = 3,
        SHADOWS_MODELS_AND_TERRAIN = 3,

        Mesh = 4,
        Normal = 4,
        Stencil = 4,

        Character = 5,
        SHADOW_CHARACTER = 5,
        DYNAMIC_CHARACTER = 5,

        Backside = 6,
        SHADOWS_BACKSIDE = 6,
    }

    public partial class MActor
    {
        // Actors that have had a model, for the per-frame model update (MRenderWrap.Tick).
        static readonly List<MActor> ModelActors = new List<MActor>();

        MModel myModel;
        bool inside = true;
        bool outside = true;
        bool autoUpdateModelTransformation = true;
        bool inModelActors;

        public MModel MyModel
        {
            get { return myModel; }
            set
            {
                myModel = value;
                if (value != null && !inModelActors)
                {
                    inModelActors = true;
                    ModelActors.Add(this);
                }
            }
        }

        // The model the engine keeps for this actor; a plain one when there is none.
        public MModel GetMyModel()
        {
            if (myModel != null)
                return myModel;
            return new MModel();
        }

        // When set, the model follows the actor's Rotation and Location every frame.
        public bool AutoUpdateModelTransformation
        {
            get { return autoUpdateModelTransformation; }
            set { autoUpdateModelTransformation = value; }
        }

        public Shadows ShadowType { get; set; }

        public bool ForceDropShadowRedraw { get; set; }

        public bool DropShadowHighRez { get; set; }

        // Lit by indoor lights.
        public virtual bool Inside
        {
            get { return inside; }
            set { inside = value; }
        }

        // Lit by outdoor lights.
        public virtual bool Outside
        {
            get { return outside; }
            set { outside = value; }
        }

        public bool AllowLightIncludeExclude { get; set; }

        public bool UpdateIndoorOutdoorState { get; set; }

        public float IndoorOutdoorStateUpdateRate { get; set; }

        public bool AllowOcclusionTest { get; set; }

        public bool ForceBSPUpdate { get; set; }

        float opacity = 1f;

        public float Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        float lodRatio = 1f;

        public float LODRatio
        {
            get { return lodRatio; }
            set { lodRatio = value; }
        }

        // When set, the engine relights the model as the actor moves.
        public bool UpdateMyModelLighting
        {
            get { return updateMyModelLighting; }
            set { updateMyModelLighting = value; }
        }

        bool updateMyModelLighting = true;

        // Actors (carried items) whose drop shadow is drawn together with this actor's.
        readonly List<MActor> dropShadowPartners = new List<MActor>();

        public List<MActor> DropShadowPartners
        {
            get { return dropShadowPartners; }
        }

        public void AddDropShadowPartner(MActor partner)
        {
            if (partner != null && !dropShadowPartners.Contains(partner))
                dropShadowPartners.Add(partner);
        }

        public void RemoveDropShadowPartner(MActor partner)
        {
            dropShadowPartners.Remove(partner);
        }

        public virtual void FinalRender(MCamera camera)
        {
        }

        internal static void ClearModelActors()
        {
            ModelActors.Clear();
        }

        // Puts each live actor's model at the actor (when AutoUpdateModelTransformation) and
        // recomputes its frames.
        internal static void UpdateModels()
        {
            for (int i = ModelActors.Count - 1; i >= 0; i--)
            {
                MActor actor = ModelActors[i];
                if (actor.IsDisposed)
                {
                    actor.inModelActors = false;
                    ModelActors.RemoveAt(i);
                    continue;
                }
                MModel model = actor.myModel;
                if (model == null || model.IsDisposed || actor.MyWorld == null)
                    continue;
                if (actor.autoUpdateModelTransformation)
                {
                    model.SetTransform(actor.Rotation, actor.Location);
                    model.Update();
                }
            }
        }
    }

    static class RenderActorStatics
    {
        internal static void ResetStatics()
        {
            MActor.ClearModelActors();
        }
    }
}

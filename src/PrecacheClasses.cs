/*
 * Forces resource precaching at map load by calling each type's public static Precache method
 * through reflection. A hidden actor does this from its first game tick, when the
 * precacheResources preference is set. Every Precache in this program guards itself with a
 * per-class HasCached flag, so repeated calls are cheap. Fluid assets are precached separately
 * when fluids are displayed.
 */
using System;
using ScriptingSystem;
using Scripting;
using System.Security.Cryptography;
using static GameCore;
using System.ComponentModel;

[Browsable(true)]
public class PrecacheClasses : MActor
{
    public static string ClassName = "PrecacheClasses";
    private static bool HasCached = false;
    protected static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "Arrow.reb", false);

    protected virtual void PrecacheTheseClasses()
    {
        Game.WorldLoadProgress(100.0f, "Precaching Gameplay Objects...");

        // Precaching is tied to this world while the loop runs and cleared afterwards;
        // IsLoadingMap is then set to false.
        MPrecacher.SetLoadingWorld(MyWorld);
        // Scans only the assembly running this code, which includes this class's own Precache.
        System.Type[] types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
        System.Reflection.MethodInfo dtMethod;
        foreach (System.Type t in types)
        {
            // Looks up a public static method named Precache on each type; types without one are
            // skipped.
            dtMethod = t.GetMethod("Precache", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (dtMethod != null)
            {
                // Precache method for that type exists.
                dtMethod.Invoke(null, null);
            }
        }

        if (GamePrefs.Instance.DisplayFluids)
        {
            MNovodexFluid.Precache("radioactivefluid.fef");
            MNovodexFluid.Precache("bloodSpray.fef");
            MNovodexFluid.Precache("tinyblood.fef");
            MNovodexFluid.Precache("bloodexp.fef");
            MNovodexFluid.Precache("cellfactor1.fef");


            // Spawns a FluidSource with a one-unit lifetime at a fixed location.
            FluidSource src = new FluidSource(MyWorld);
            src.FileName = "radioactivefluid.fef";
            src.Location.Set(-400, -400, 0);
            src.LifeTime = 1.0f;
        }

        MPrecacher.SetLoadingWorld(null);
        MHelpers.IsLoadingMap = false;
    }


    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    public PrecacheClasses(MWorld world)
        : base(world)
    {
        GhostObject = true;
        if (!MHelpers.IsGameApp())
        {
            // Outside the game app, only this class's own model is precached, to show the icon.
            Precache();

            // Visual aspect (editor icon)
            MyModel = new MModel();
            StaticModel.CreateNewInstance(MyModel);
        }
    }

    public override void Tick()
    {
        if (MHelpers.IsGameApp())
        {
            IsHidden = true;
            // Both game-app paths skip base.Tick, so the actor only hides itself, sets a zero
            // lifetime and, if the preference allows, runs the precache.
            LifeTime = 0.0f;

            if (GamePrefs.Instance.precacheResources)
            {
                MHelpers.SetLoadingBarStatus(MyWorld, Game.LoadingPercent, "Static Precaching " + MHelpers.GameModuleName + " Gameplay Resources....");
                PrecacheTheseClasses();
                return;
            }
        }
        else
        {
            base.Tick();
        }
    }
}

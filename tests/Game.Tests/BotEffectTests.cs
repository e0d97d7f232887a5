/*
 * Runs the whole game through GameRun for a set number of frames, then checks bots, level effects
 * and music through the loaded world and the FX manager. Each test builds a run, sometimes writing
 * a map file into its folder first, and sets module options before Start. It then advances frames
 * and reads state through the Actors, FX and ShootAgent helpers. The order matters: modules are
 * set before Start, and state is read only after Frames has advanced the game.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CellFactor;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class BotEffectTests
    {
        /// <summary>
        /// Sixteen actors all stand at y = 5, so the tests can find them by that coordinate alone.
        /// The MusicPlayer is expected to leave the world, which is why the counts below are 15.
        /// </summary>
        const string LevelActors =
            "<Actor Class=\"CombinedLight\" Location=\"5 5 5\" />"
            + "<Actor Class=\"TimedLight\" Location=\"6 5 5\" />"
            + "<Actor Class=\"TimedCombinedLight\" Location=\"7 5 5\" />"
            + "<Actor Class=\"ShadowProjector\" Location=\"8 5 5\" />"
            + "<Actor Class=\"TimedShadowProjector\" Location=\"9 5 5\" />"
            + "<Actor Class=\"Effect_LightBeam\" Location=\"10 5 5\" />"
            + "<Actor Class=\"Effect_ParticleSystemEx\" Location=\"11 5 5\" />"
            + "<Actor Class=\"Effect_MultiTexParticlesEx\" Location=\"12 5 5\" />"
            + "<Actor Class=\"Effect_MultiMatParticles\" Location=\"13 5 5\" />"
            + "<Actor Class=\"Effect_ShadedParticles\" Location=\"14 5 5\" />"
            + "<Actor Class=\"Effect_ParticleTrail\" Location=\"15 5 5\" />"
            + "<Actor Class=\"Effect_PhysicsParticles\" Location=\"16 5 5\" />"
            + "<Actor Class=\"Effect_MultiTexPhysicsParticles\" Location=\"17 5 5\" />"
            + "<Actor Class=\"Cloth\" Location=\"18 5 5\" />"
            + "<Actor Class=\"SoundSource\" Location=\"19 5 5\" Filename=\"Wind.wav\" />"
            + "<Actor Class=\"MusicPlayer\" Location=\"20 5 5\" Filename=\"Theme.ogg\" />";

        [Fact]
        public void BotsChosenOnTheNewGameScreenTurnToAnEnemyTheySeeAndShootIt()
        {
            using (var run = new GameRun())
            {
                // No map is passed to GameRun here, so Arena.xml is written into the run's folder
                // before Start.
                Directory.CreateDirectory(Path.Combine(run.Folder, "Media", "Maps", "Arena"));
                File.WriteAllText(Path.Combine(run.Folder, "Media", "Maps", "Arena", "Arena.xml"), GameRun.Map());
                run.SetModule("DeathmatchGameAIBots", "2");
                run.Start();
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "NewGameButton"));
                run.Frames(10);
                Assert.Null(MGUIDialog.HostSet("GUI_MainMenu", "124", "Hard"));  // bot difficulty
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "99"));         // use bots
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "6"));          // Begin Host
                run.Frames(10);

                // DeathmatchGameAIBots = 2 must give exactly two bots. Which one is a does not
                // matter, because b is then placed relative to a.
                List<KynapseHSBot> bots = Actors<KynapseHSBot>();
                Assert.Equal(2, bots.Count);
                KynapseHSBot a = bots[0], b = bots[1];
                // b stands 20 ahead, 30 degrees off a's facing, and faces a.
                b.Location = a.Location + MVector.MakeDirection(a.Rotation.GetDir().Yaw() + 30, 0, 0) * 20;
                b.Rotation = MMatrix.LookTowards(a.Location - b.Location);
                // The 180 frames give a the time to turn toward b and fire.
                run.Frames(180);

                // A dot product above 0.999 means a faces b to within about 2.6 degrees (acos
                // 0.999). A must also have stopped moving, with a speed under 0.001.
                Assert.True(a.Rotation.GetDir().Dot((b.Location - a.Location).Normalized()) > 0.999f);
                Assert.True(a.Velocity.Length() < 0.001f);
                // Ammo below 240 shows that a fired, and b's lost health shows that shots landed.
                // Accuracy 2 is the value the test expects after Hard was picked.
                Assert.True(a.CurrentWeapon.GetTotalAmmo() < 240);
                Assert.True(b.GetHealth() < b.GetMaxHealth());
                Assert.Equal(2, ShootAgent(a).Accuracy);
            }
        }

        [Fact]
        public void LevelEffectsAndMusicRunAndAnExplosionsEffectsExpire()
        {
            using (var run = new GameRun("Fx.xml", GameRun.Map("<Actor Class=\"OilBarrel\" Location=\"0 0 16\" />" + LevelActors)))
            {
                Directory.CreateDirectory(Path.Combine(run.Folder, "Media", "Music"));
                File.WriteAllText(Path.Combine(run.Folder, "Media", "Music", "Theme.ogg"), "");
                run.SetModule("PlayVideosAndMusics", "1");
                run.SetModule("EnableCloths", "1");
                run.Start("CF_StartMap=Fx.xml");
                run.Frames(10);
                // Of the 16 actors at y = 5 the MusicPlayer is gone, so 15 remain, and each of
                // them must have ticked.
                Assert.Equal(15, GameCore.Game.LoadedWorld.MActors.Cast<MActor>().Count(x => x.HasTicked && x.Location.y == 5));
                Assert.Empty(Actors<MusicPlayer>());
                // MOggPlayer reports playing only for a looping track with a non-empty file name,
                // so this also shows the music was started with loop on. EndsWith allows for the
                // folder path in front of the name.
                Assert.True(MOggPlayer.IsPlaying());
                Assert.EndsWith("Theme.ogg", MOggPlayer.FileName);

                MClient.Say("/login admin");
                run.Frames(2);
                // Within 110 frames the spawned grenade must have removed the barrel and left
                // smoke, a shockwave and three lens flares.
                MClient.Say("/spawn Grenade");
                run.Frames(110);
                Assert.Empty(Actors<OilBarrel>());
                Assert.Contains(FX().OfType<BigSmoke>(), x => true);
                Assert.Contains(FX().OfType<ExplosionShockwave>(), x => true);
                Assert.Equal(3, FX().OfType<LensFlare>().Count());
                // After 100 more frames exactly one FX system is left, and it is a LensFlare. The
                // level's 15 actors at y = 5 must all still exist.
                run.Frames(100);
                Assert.Equal(new[] { typeof(LensFlare) }, FX().Select(x => x.GetType()).ToArray());
                Assert.Equal(15, GameCore.Game.LoadedWorld.MActors.Cast<MActor>().Count(x => x.Location.y == 5));
            }
        }

        [Theory]
        [InlineData("TeamGame", true, 2, 1)]     // 1 Venom Squad bot on team 2, 2 Viper Squad bots on team 1
        [InlineData("TeamGame", false, 0, 0)]    // bots off
        [InlineData("CTFGame", true, 0, 0)]      // no bots in CTF
        [InlineData("Deathmatch", true, 0, 3)]   // deathmatch bots (team 2)
        public void BotsJoinByGameMode(string mode, bool bots, int onTeam1, int onTeam2)
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                // Every case sets all three bot counts (Venom 1, Viper 2, deathmatch 3). The count
                // that appears on each team therefore shows which setting the mode used.
                run.SetModule(mode, "1");
                run.SetModule("BotsInMultiplayer", bots ? "1" : "0");
                run.SetModule("VenomSquadAIBots", "1");
                run.SetModule("ViperSquadAIBots", "2");
                run.SetModule("DeathmatchGameAIBots", "3");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(5);
                Assert.Equal(onTeam1, Actors<KynapseHSBot>().Count(x => x.Team == 1));
                Assert.Equal(onTeam2, Actors<KynapseHSBot>().Count(x => x.Team == 2));
            }
        }

        [Fact]
        public void TeamBotsStopAtTwelveVenomSquadFirst()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.SetModule("TeamGame", "1");
                run.SetModule("BotsInMultiplayer", "1");
                // This asks for 15 bots, but only 12 join. Venom Squad's 10 are placed first, on
                // team 2, which leaves room for just 2 of the 5 Viper Squad bots, on team 1.
                run.SetModule("VenomSquadAIBots", "10");
                run.SetModule("ViperSquadAIBots", "5");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(5);
                Assert.Equal(2, Actors<KynapseHSBot>().Count(x => x.Team == 1));
                Assert.Equal(10, Actors<KynapseHSBot>().Count(x => x.Team == 2));
            }
        }

        [Fact]
        public void EffectsEndAtOnceOnlyAboveTheFXActorLimit()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.Start("CF_StartMap=Arena.xml");
                MWorld world = GameCore.Game.LoadedWorld;
                // Fills the physics scene up to exactly MaxNxActorsFx. The first ricochet is made
                // at the limit; the second is made after one more actor puts the count one above
                // it.
                while (MNxPhysics.GetNumActors() < GameCore.MaxNxActorsFx)
                    MNxPhysics.CreateNxActor(new MNxActorDesc(), null);
                BulletRichochet atLimit = Ricochet(world);
                MNxPhysics.CreateNxActor(new MNxActorDesc(), null);
                BulletRichochet overLimit = Ricochet(world);
                // One frame must be enough for the over-limit effect to end, while the at-limit
                // one stays.
                run.Frames(1);
                Assert.Contains(atLimit, FX());
                Assert.DoesNotContain(overLimit, FX());
            }
        }

        static BulletRichochet Ricochet(MWorld world)
        {
            return new BulletRichochet(world, false, new MVector(0, 1, 12), new MVector(0, 1, 0), 1, 0.2f, 0.3f, 1, 0.2f, 0, 0);
        }

        static List<T> Actors<T>()
        {
            return GameCore.Game.LoadedWorld.MActors.OfType<T>().ToList();
        }

        static List<FXSystem> FX()
        {
            // Cast<FXSystem> throws if any entry is not an FXSystem.
            return FXManager.Instance.FXSystems.Cast<FXSystem>().ToList();
        }

        static MKynapseHideShootAgent ShootAgent(KynapseHSBot bot)
        {
            // Reaches the hide-and-shoot agent through the bot's entity brain. Either cast throws
            // if the entity is not a MyHSEntity or the agent is another type.
            return (MKynapseHideShootAgent)((MyHSEntity)bot.m_Entity).brain.GetAgent(MAgent.HideShootAgent);
        }
    }
}

/*
 * Drives the main menu's options, new-game and message-box dialogs by dialog and control name,
 * through MGUIDialog.HostClick and HostSet. It then checks engine statics, GamePrefs and the
 * config files written to the run folder. Click and Set assert that each host call returns null.
 * Field and Reachable read controls and text through reflection, including non-public fields.
 * Every test starts its own GameRun, so the config changes of one test do not carry into another.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        [Fact]
        public void GameOptionsPagesChangeTheirSettingsAndWriteTheConfig()
        {
            using (var run = new GameRun())
            {
                // Settings are appended before Start, so the game reads them on startup.
                // Input_jump is checked at the end to show it survives the input save unchanged.
                run.SetModule("Input_Fire", "MOUSE1");
                run.SetModule("Input_jump", "SPACE");
                AddModules(run);
                run.Start();

                Click("GUI_MainMenu", "GameOptionsButton");
                // Twenty frames after opening the options, before the page buttons are clicked.
                run.Frames(20);
                Click("GUI_MainMenu", "GameOptions_UserPref");
                Set("GUI_GameOptions", "mguiEditBox1", "Neo");
                Click("GUI_GameOptions", "mguiCheckBox2");
                Assert.Equal("Neo", MNetworkClient.ServerNetworkClient.m_Name);
                Assert.False(Prefs().displayHUD);

                Click("GUI_MainMenu", "GameOptions_InputAudio");
                Click("GUI_GameOptions", "mguiCheckBox8");
                Set("GUI_GameOptions", "mguiSlider2", "40");
                Set("GUI_GameOptions", "mguiSlider3", "20");
                Assert.True(MInput.MouseInvertPitch);
                // The sliders run in whole percents: 40 gives a volume of 0.4 and 20 gives 0.2.
                Assert.Equal(0.4f, MHelpers.GlobalVolume);
                Assert.Equal(0.2f, MOggPlayer.Volume);
                Set("GUI_GameOptions", "mguiFire", "F");
                Click("GUI_GameOptions", "mguiSaveInputConfig");

                Click("GUI_MainMenu", "GameOptions_Networking");
                Click("GUI_GameOptions", "mguiCheckBox12");
                Set("GUI_GameOptions", "mguiSlider5", "30");
                Assert.True(Prefs().FriendlyFire);
                Assert.Equal(30, Prefs().TeamScoreLimit);

                Click("GUI_MainMenu", "GameOptions_Modules");
                // The combo lists modules by their ModuleFullName from each module's ini, while
                // the config at the end records the folder name, othermod.
                Set("GUI_GameOptions", "mguiComboBox1", "Other Module");
                Click("GUI_GameOptions", "ChangeModuleButton");
                Assert.True(Engine.RestartRequested);

                // Both files are read back from the run folder, so the checks below cover what the
                // options pages wrote to disk.
                string main = File.ReadAllText(Path.Combine(run.Folder, "MainConfig.ini"));
                string module = File.ReadAllText(Path.Combine(run.Folder, "ModuleConfig.ini"));
                Assert.Contains("PlayerName=Neo", main);
                Assert.Contains("DisplayHUD=0", main);
                Assert.Contains("InvertPitch=1", main);
                Assert.Contains("AudioVolume=0.4", main);
                Assert.Contains("MusicVolume=0.2", main);
                Assert.Contains("GameModule=othermod", main);
                Assert.Contains("Input_Fire=F", module);
                Assert.Contains("Input_jump=SPACE", module);
                Assert.Contains("FriendlyFire=1", module);
                Assert.Contains("TeamScoreLimit=30", module);
            }
        }

        [Fact]
        public void ScoreLimitAndNetworkStatsSavedByOptionsAreWhatGamePrefsReads()
        {
            using (var run = new GameRun())
            {
                run.Start();
                Click("GUI_MainMenu", "GameOptionsButton");
                run.Frames(20);
                Click("GUI_MainMenu", "GameOptions_Networking");
                Set("GUI_GameOptions", "mguiSlider4", "7");
                // The slider also sets the field; clear it so the value below is the one re-read.
                Prefs().DeathmatchScorelimit = 0;
                // The value 7 must be present after this click even though the field was cleared,
                // so it comes from the saved setting.
                Click("GUI_GameOptions", "mguiCheckBox9");

                Assert.Equal(7, Prefs().DeathmatchScorelimit);
                Assert.True(Prefs().ServerPrintNetworkStats);
            }
        }

        [Fact]
        public void GraphicsOptionsPagesChangeTheRendererAndTheConfig()
        {
            using (var run = new GameRun())
            {
                run.Start();
                Click("GUI_MainMenu", "GraphicsOptionsButton");
                run.Frames(20);
                Click("GUI_MainMenu", "GraphicsOptions_HDR");
                Click("GUI_GraphicsOptions", "mguiCheckBox1");
                // Slider 135 gives an exposure of 1.35, and the texture slider below gives 50
                // percent unscaled.
                Set("GUI_GraphicsOptions", "mguiSlider1", "135");
                Assert.True(MRenderWrap.HDRenabled);
                Assert.Equal(1.35f, MRenderWrap.HDRexposure);

                Click("GUI_MainMenu", "GraphicsOptions_TextureQuality");
                Set("GUI_GraphicsOptions", "mguiSlider5", "50");
                Set("GUI_GraphicsOptions", "mguiComboBox1", "8x Anisotropy");
                Assert.Equal(50f, MRenderWrap.TextureSizePercent);
                Assert.Equal(8, MRenderWrap.AnisotropyLevel);

                Click("GUI_MainMenu", "GraphicsOptions_Misc");
                Set("GUI_GraphicsOptions", "mguiSlider7", "80");
                Set("GUI_GraphicsOptions", "mguiSlider10", "50");
                // Slider 80 gives a gamma of 0.8, and slider 50 gives a visible range of 0.5.
                Assert.Equal(0.8f, MRenderWrap.Gamma);
                Assert.Equal(0.5f, MRenderWrap.VisibleRange);

                Click("GUI_MainMenu", "GraphicsOptions_Video");
                Set("GUI_GraphicsOptions", "VideoResolutionsCombo", "1280x1024");
                // The display width and height are checked only after Apply. The config keeps them
                // as WindowedWidth and WindowedHeight.
                Click("GUI_GraphicsOptions", "VideoApplyButton");
                Assert.Equal(1280, MRenderWrap.DisplayWidth);
                Assert.Equal(1024, MRenderWrap.DisplayHeight);

                string main = File.ReadAllText(Path.Combine(run.Folder, "MainConfig.ini"));
                Assert.Contains("HDREnabled=1", main);
                Assert.Contains("TextureSizePercent=50", main);
                Assert.Contains("VisibleRange=0.5", main);
                Assert.Contains("Gamma=0.8", main);
                Assert.Contains("WindowedWidth=1280", main);
                Assert.Contains("WindowedHeight=1024", main);
            }
        }

        [Fact]
        public void MessageBoxOpensAndClosesCreditsTypeOutExitShutsDown()
        {
            using (var run = new GameRun())
            {
                Directory.CreateDirectory(Path.Combine(run.Folder, "Media", "Maps", "Other"));
                // The map declares a module named Elsewhere rather than the running one, which
                // leads to the "Can't load map" box checked below.
                File.WriteAllText(Path.Combine(run.Folder, "Media", "Maps", "Other", "Other.xml"), "<World Module=\"Elsewhere\" />");
                run.Start();
                Click("GUI_MainMenu", "NewGameButton");
                run.Frames(20);

                Set("GUI_NewGame", "MapsList", "Other");
                Click("GUI_NewGame", "mguiButton3");
                MGUIDialog box = MGUISystem.MessageBoxWindow;
                Assert.True(box.Visible);
                Assert.Equal("Can't load map", box.Text);
                Assert.StartsWith("Map is incompatible", Field<MGUIStatic>(box, "LabelStatic").Text);
                Click("GUI_MessageBox", "CloseButton");
                Assert.False(box.Visible);

                Click("GUI_MainMenu", "CreditsButton");
                run.Frames(3);
                MGUIStatic credits = Field<MGUIStatic>(GameState.Gui_MainMenu, "CreditsText1");
                string full = Field<string>(GameState.Gui_MainMenu, "CreditsStr1");
                Assert.True(credits.Visible);
                // Three frames after opening, the credits text is visible but only part of the
                // full string, at least 1 character and fewer than all. Sixty more frames later it
                // matches the full string.
                Assert.InRange(credits.Text.Length, 1, full.Length - 1);
                run.Frames(60);
                Assert.Equal(full, credits.Text);

                Click("GUI_MainMenu", "ExitButton");
                Assert.True(Engine.ShutdownRequested);
                // Shutdown is called here directly, after ExitButton has only requested it, and
                // afterwards GameCore.Game is null.
                Engine.Shutdown();
                Assert.Null(GameCore.Game);
            }
        }

        [Fact]
        public void MatchTypeRadioGroupKeepsOneChoice()
        {
            using (var run = new GameRun())
            {
                run.Start();
                Click("GUI_MainMenu", "NewGameButton");
                run.Frames(20);
                // The three match-type check boxes, in the same order as the indices used in the
                // clicks below.
                MGUICheckBox[] types = Field<MGUICheckBox[]>(GameState.Gui_MainMenu.DialogNewGame, "mguiMultiplayerOptions");

                Click("GUI_NewGame", "mguiMultiplayerOptions[1]");
                Assert.Equal(new[] { false, true, false }, Checks(types));
                Assert.True(MConfigFile.ModuleConfig.GetBool("TeamGame"));

                Click("GUI_NewGame", "mguiMultiplayerOptions[2]");
                Assert.Equal(new[] { false, false, true }, Checks(types));
                Assert.True(MConfigFile.ModuleConfig.GetBool("CTFGame"));
                Assert.False(MConfigFile.ModuleConfig.GetBool("TeamGame"));

                // Clicking the box that is already checked leaves it checked, so the group never
                // ends up with no choice.
                Click("GUI_NewGame", "mguiMultiplayerOptions[2]");
                Assert.Equal(new[] { false, false, true }, Checks(types));

                Click("GUI_NewGame", "mguiMultiplayerOptions[0]");
                Assert.Equal(new[] { true, false, false }, Checks(types));
                Assert.False(MConfigFile.ModuleConfig.GetBool("CTFGame"));
            }
        }

        [Fact]
        public void RestartButtonsShowOnlyWhileTheirSettingDiffersAndRestartTheModule()
        {
            using (var run = new GameRun())
            {
                run.Start();
                Click("GUI_MainMenu", "GameOptionsButton");
                run.Frames(20);
                Click("GUI_MainMenu", "GameOptions_UserPref");
                Assert.False(Reachable("GUI_GameOptions", "mguiFluidsRestart"));
                // mguiCheckBox4 is toggled once, and mguiCheckBox15 twice, which leaves that
                // setting as it was. The pages are then left and reopened before the checks, and
                // only the fluids restart button is reachable.
                Click("GUI_GameOptions", "mguiCheckBox4");
                Click("GUI_GameOptions", "mguiCheckBox15");
                Click("GUI_GameOptions", "mguiCheckBox15");
                Click("GUI_MainMenu", "GameOptions_InputAudio");
                Click("GUI_MainMenu", "GameOptions_UserPref");
                Assert.True(Reachable("GUI_GameOptions", "mguiFluidsRestart"));
                Assert.False(Reachable("GUI_GameOptions", "mguiClothsRestart"));
                Assert.False(Reachable("GUI_GameOptions", "mguiPhysXRestart"));

                Click("GUI_MainMenu", "GraphicsOptionsButton");
                run.Frames(20);
                Click("GUI_MainMenu", "GraphicsOptions_HDR");
                Click("GUI_GraphicsOptions", "mguiCheckBox1");
                Assert.True(Reachable("GUI_GraphicsOptions", "HDRRestartButton"));
                // Toggling HDR back to its start value hides its restart button again.
                Click("GUI_GraphicsOptions", "mguiCheckBox1");
                Assert.False(Reachable("GUI_GraphicsOptions", "HDRRestartButton"));
                Click("GUI_MainMenu", "GraphicsOptions_Misc");
                Click("GUI_GraphicsOptions", "mguiCheckBox10");
                Click("GUI_MainMenu", "GraphicsOptions_Video");
                Click("GUI_MainMenu", "GraphicsOptions_Misc");
                Assert.True(Reachable("GUI_GraphicsOptions", "MotionBlurRestartButton"));
                Assert.False(Reachable("GUI_GraphicsOptions", "StaticShadowsRestartButton"));

                Click("GUI_GraphicsOptions", "MotionBlurRestartButton");
                Assert.True(Engine.RestartRequested);
                // The restart keeps the Game module. The module config holds both the motion blur
                // change and the earlier fluids change.
                Assert.Equal("Game", MConfigFile.MainConfig.GetString("GameModule"));
                Assert.True(MConfigFile.ModuleConfig.GetBool("EnableMotionBlur"));
                Assert.True(MConfigFile.ModuleConfig.GetBool("DisplayFluids"));
            }
        }

        static bool[] Checks(MGUICheckBox[] boxes)
        {
            return System.Array.ConvertAll(boxes, b => b.Checked);
        }

        static bool Reachable(string dialog, string control)
        {
            MGUIControl c = Field<MGUIControl>(FindDialog(dialog), control);
            // A control counts as usable only when it is both visible and enabled.
            return c.Visible && c.Enabled;
        }

        static MGUIDialog FindDialog(string name)
        {
            // Returns the first open dialog whose runtime type name matches, or null if there is
            // none.
            return MGUIDialog.MGUIDialogs.Find(d => d.GetType().Name == name);
        }

        /// <summary>
        /// GamePrefs reads the loaded world when it is first made; Mono makes it when a method that
        /// names it is compiled, so only this method names it, after the game has started.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static GamePrefs Prefs()
        {
            return GamePrefs.Instance;
        }

        static void Click(string dialog, string control)
        {
            // A null result means the host accepted the click. Any other value fails the assertion
            // and shows what was returned.
            Assert.Null(MGUIDialog.HostClick(dialog, control));
        }

        static void Set(string dialog, string control, string value)
        {
            Assert.Null(MGUIDialog.HostSet(dialog, control, value));
        }

        static T Field<T>(object owner, string name)
        {
            // Includes non-public instance fields, so private controls and strings of a dialog can
            // be read. Static fields are not searched.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// The running module and one other, each a folder with a scripts folder and its ini.
        /// </summary>
        static void AddModules(GameRun run)
        {
            // Creates two module folders, each with a scripts folder and an ini named after the
            // folder. Their ModuleFullName values are what the modules combo shows.
            string media = Path.Combine(run.Folder, "Media");
            Directory.CreateDirectory(Path.Combine(media, "Game", "scripts"));
            File.WriteAllText(Path.Combine(media, "Game", "Game.ini"), "ModuleFullName=Combat Training\nModuleDescription=This game\n");
            Directory.CreateDirectory(Path.Combine(media, "othermod", "scripts"));
            File.WriteAllText(Path.Combine(media, "othermod", "othermod.ini"), "ModuleFullName=Other Module\nModuleDescription=Another game\n");
        }
    }
}

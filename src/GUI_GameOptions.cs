/*
 * Builds and runs a four-page options dialog that edits settings kept in the main and module
 * configuration files, and applies many of them to live engine state. The constructor creates all
 * controls through InitializeComponent, files each one into a per-page list in TabControls, shows
 * the first page, assigns sounds, loads current values from MConfigFile, and scans the search path
 * for module .ini files to fill the module combo box. Control events reach dialog_DialogEvent,
 * which dispatches on the control's ControlID. Controls that share an ID save their whole group
 * together, and some groups then ask the client, server or GamePrefs to reload preferences. The
 * fluid and cloth toggles track whether their setting differs from the loaded value and show a
 * Restart button that reloads the current module.
 */
using ScriptingSystem;
using CellFactor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

public class GUI_GameOptions : MGUIDialog
{
    /// <summary>
    /// Control IDs that dialog_DialogEvent switches on; several controls share one ID, so a change
    /// to any of them saves that whole group.
    /// </summary>
    private const int IDC_CLOSE = 1;
    private const int IDC_USERPREFS = 2;
    private const int IDC_INPUTPREFS = 3;
    private const int IDC_NETWORKPREFS = 4;
    private const int IDC_SELECTMODULE = 5;
    private const int IDC_CHANGEMODULE = 6;
    private const int IDC_SAVEINPUTCONFIG = 10;
    private const int IDC_PHYSXRESTART = 11;
    private const int IDC_CHANGEPHYSX = 12;
    private const int IDC_NETWORKMATCHPREFS = 13;
    private const int IDC_FLUIDSRESTART = 14;
    private const int IDC_CHANGEFLUIDS = 15;
    private const int IDC_CLOTHRESTART = 16;
    private const int IDC_CHANGECLOTHS = 17;
    /// <summary>
    /// SelectTabPage loops up to this count and indexes TabControls with each value, so it must
    /// equal the number of lists in TabControls, and every TAB_ index must stay below it.
    /// </summary>
    private const int NUM_TAB_PAGES = 4;

    /// <summary>
    /// Page indices passed to SelectTabPage and used as TabControls indexes; they run from 0 to 3
    /// with no gaps.
    /// </summary>
    public const int TAB_USER_PREF = 0;
    public const int TAB_INPUT_AUDIO = 1;
    public const int TAB_NETWORKING = 2;
    public const int TAB_MODULES = 3;

    private MGUIPictureLabel mguiBackground;
    private MGUIStatic mguiStatic1;
    private MGUICheckBox mguiCheckBox1;
    private MGUICheckBox mguiCheckBox2;
    private MGUICheckBox mguiCheckBox3;
    private MGUICheckBox mguiCheckBox4;
    private MGUIEditBox mguiEditBox1;
    private MGUIEditBox mguiEditBox2;
    private MGUIStatic mguiStatic2;
    private MGUICheckBox mguiCheckBox5;
    private MGUICheckBox mguiCheckBox6;
    private MGUICheckBox mguiCheckBox7;
    private MGUICheckBox mguiCheckBox13;
    private MGUICheckBox mguiCheckBox11;
    private MGUICheckBox mguiCheckBox15;
    private MGUISlider mguiSlider1;
    private MGUIStatic mguiStatic3;
    private MGUICheckBox mguiCheckBox8;
    private MGUISlider mguiSlider2;
    private MGUISlider mguiSlider3;
    private MGUIStatic mguiStatic4;
    private MGUIStatic mguiStatic5;
    private MGUISlider mguiSlider4;
    private MGUIStatic mguiStatic6;
    private MGUISlider mguiSlider5;
    private MGUIStatic mguiStatic7;
    private MGUISlider mguiSlider6;
    private MGUIStatic mguiStatic8;
    private MGUIEditBox mguiEditBox3;
    private MGUIStatic mguiStatic9;
    private MGUICheckBox mguiCheckBox9;
    private MGUIEditBox mguiEditBox4;
    private MGUIStatic mguiStatic10;
    private MGUIEditBox mguiEditBox5;
    private MGUIStatic mguiStatic11;
    private MGUICheckBox mguiCheckBox10;
    private MGUIStatic mguiStatic12;
    private MGUICheckBox mguiCheckBox12;
    private MGUIStatic mguiStaticCTFMatch;
    private MGUISlider mguiSliderCTFMatch;
    private MGUIStatic mguiRunForwardStatic;
    private MGUIStatic mguiRunBackwardStatic;
    private MGUIStatic mguiStrafeLeftStatic;
    private MGUIStatic mguiStrafeRightStatic;
    private MGUIStatic mguiJumpStatic;
    private MGUIStatic mguiFireStatic;
    private MGUIStatic mguiAltFireStatic;
    private MGUIStatic mguiThirdFireStatic;
    private MGUIStatic mguiReloadStatic;
    private MGUIStatic mguiCrouchStatic;
    private MGUIStatic mguiThrowGrenadeStatic;
    private MGUIStatic mguiPsiPushStatic;
    private MGUIStatic mguiPsiPullStatic;
    private MGUIStatic mguiActivateStatic;
    private MGUIStatic mguiSuicideStatic;
    private MGUIStatic mguiCameraToggleStatic;
    private MGUIStatic mguiChatStatic;
    private MGUIStatic mguiTeamChatStatic;
    private MGUIStatic mguiRunStatic;
    private MGUIStatic mguiProxMineStatic;
    private MGUIStatic mguiDropFlagStatic;
    private MGUIStatic mguiPullUpFactorStatic;
    private MGUIStatic mguiPullDownFactorStatic;
    private MGUIInputBox mguiRunForward;
    private MGUIInputBox mguiRunBackward;
    private MGUIInputBox mguiStrafeLeft;
    private MGUIInputBox mguiStrafeRight;
    private MGUIInputBox mguiJump;
    private MGUIInputBox mguiFire;
    private MGUIInputBox mguiAltFire;
    private MGUIInputBox mguiThirdFire;
    private MGUIInputBox mguiReload;
    private MGUIInputBox mguiCrouch;
    private MGUIInputBox mguiThrowGrenade;
    private MGUIInputBox mguiPsiPush;
    private MGUIInputBox mguiPsiPull;
    private MGUIInputBox mguiActivate;
    private MGUIInputBox mguiSuicide;
    private MGUIInputBox mguiCameraToggle;
    private MGUIInputBox mguiChat;
    private MGUIInputBox mguiTeamChat;
    private MGUIInputBox mguiRun;
    private MGUIInputBox mguiProxMine;
    private MGUIInputBox mguiDropFlag;
    private MGUIInputBox mguiPullUpFactor;
    private MGUIInputBox mguiPullDownFactor;
    private MGUIButton mguiSaveInputConfig;
    private MGUIButton mguiPhysXRestart;
    private MGUIButton mguiFluidsRestart;
    private MGUIButton mguiClothsRestart;
    private MGUIStatic mguiStaticModuleDescription;
    private MGUIStatic mguiStaticModuleAuthor;
    private MGUIComboBox mguiComboBox1;
    private MGUIButton ChangeModuleButton;

    /// <summary>
    /// Page last passed to SelectTabPage; GetSelectedTabPage returns it.
    /// </summary>
    private int SelectedTabPage;
    /// <summary>
    /// Flags that decide whether each Restart button is visible; changedFluids and changedCloths
    /// flip on every event from their checkbox.
    /// </summary>
    private bool changedPhysX;
    private bool changedFluids;
    private bool changedCloths;

    /// <summary>
    /// Registers this class's resources with MPrecacher at most once per process while it succeeds:
    /// HasCached stores the returned result, so later constructions skip the call once it is true
    /// and retry it while it is false.
    /// </summary>
    public static void Precache()
    {
        if (!HasCached)
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
    }

    /// <summary>
    /// Player name saved by the last IDC_USERPREFS event; empty until one runs.
    /// </summary>
    public string szPlayerName = "";
    /// <summary>
    /// Shows every control registered for tabIndex and hides those of all other pages. On the user
    /// preferences page, the three Restart buttons are then reset from their flags, overriding the
    /// blanket show, so they appear only while a change is pending. An index outside 0 to 3 is
    /// still stored in SelectedTabPage but matches no page, so every registered control is hidden.
    /// </summary>
    public void SelectTabPage(int tabIndex)
    {
        SelectedTabPage = tabIndex;
        for (int i = 0; i < NUM_TAB_PAGES; i++)
        {
            if (i == tabIndex)
            {
                foreach (MGUIControl c in TabControls[i])
                {
                    c.Visible = true;
                }
                if (tabIndex == TAB_USER_PREF)
                {
                    mguiPhysXRestart.Visible = changedPhysX;
                    mguiFluidsRestart.Visible = changedFluids;
                    mguiClothsRestart.Visible = changedCloths;
                }
            }
            else
            {
                foreach (MGUIControl c in TabControls[i])
                {
                    c.Visible = false;
                }
            }
        }
    }
    public int GetSelectedTabPage()
    {
        return SelectedTabPage;
    }

    /// <summary>
    /// Boxed ModuleInfo records kept in the same order as the combo box items, so the combo's
    /// SelectedIndex indexes this list directly.
    /// </summary>
    private ArrayList ModuleInfos = new ArrayList();

    /// <summary>
    /// Static fields initialize in declaration order, so ClassName must stay above the sound fields
    /// that pass it to MPrecacher.PrecacheSound; if it were moved below them, it would still be
    /// null when they run.
    /// </summary>
    public static string ClassName = "GUI_GameOptions";
    private static bool HasCached = false;
    
    /// <summary>
    /// Shared menu sounds, loaded once for the type and attached to controls in the constructor.
    /// </summary>
    private static MSound StaticMouseEnterSound = MPrecacher.PrecacheSound(ClassName, "Menu_hover1.wav",true);
    private static MSound StaticMouseLeaveSound = MPrecacher.PrecacheSound(ClassName, "Menu_hover2.wav", true);
    private static MSound StaticSliderReleaseSound = MPrecacher.PrecacheSound(ClassName, "Menu_click1.wav",true);    
    private static MSound StaticSelectedSound = MPrecacher.PrecacheSound(ClassName, "Menu_click2.wav", true);
    private static MSound StaticDeselectedSound = MPrecacher.PrecacheSound(ClassName, "Menu_click3.wav", true);
    private static MSound StaticKeyPressSound = MPrecacher.PrecacheSound(ClassName, "Menu_type1b.wav", true);
    private static MSound StaticDropDownSound = MPrecacher.PrecacheSound(ClassName, "Menu_dropdown1.wav", true);

    /// <summary>
    /// One list per page, indexed by the TAB_ constants; the sized array initializer must hold
    /// exactly NUM_TAB_PAGES lists or the code does not compile. Controls left out of every list,
    /// such as the background picture, keep their visibility when pages switch.
    /// </summary>
    private List<MGUIControl>[] TabControls = new List<MGUIControl>[NUM_TAB_PAGES] { 
        new List<MGUIControl>(), 
        new List<MGUIControl>(), 
        new List<MGUIControl>(), 
        new List<MGUIControl>() };

    /// <summary>
    /// One scanned module: the directory name comes from the .ini file name, and the other three
    /// fields come from keys inside that file.
    /// </summary>
    private struct ModuleInfo
    {
        public string ModuleFullName;
        public string ModuleDirectoryName;
        public string ModuleDescription;
        public string ModuleAuthor;
    }

    /// <summary>
    /// Order matters here. InitializeComponent must run first because every later step dereferences
    /// the control fields it creates. The combo box's ControlID must also be set before the module
    /// scan calls dialog_DialogEvent with it, because the handler dispatches on that ID.
    /// </summary>
    public GUI_GameOptions()
    {
        Precache();
        InitializeComponent();

        mguiComboBox1.ControlID = IDC_SELECTMODULE;
        ChangeModuleButton.ControlID = IDC_CHANGEMODULE;
        hasDialogEventHandler = true;

        // ADD TAB CONTROLS
        // FIRST TAB PAGE
        TabControls[TAB_USER_PREF].Add(mguiStatic1);
        // These lists only drive page visibility; layout comes from InitializeComponent and event
        // routing comes from the ControlIDs assigned further down.
        TabControls[TAB_USER_PREF].Add(mguiCheckBox1);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox2);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox3);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox4);
        TabControls[TAB_USER_PREF].Add(mguiEditBox1);
        TabControls[TAB_USER_PREF].Add(mguiEditBox2);
        TabControls[TAB_USER_PREF].Add(mguiStatic2);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox5);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox6);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox7);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox13);
        TabControls[TAB_USER_PREF].Add(mguiCheckBox15);
        // The Restart buttons belong to the first page, so they hide with it; SelectTabPage then
        // hides them again after showing the page unless their flag is set.
        TabControls[TAB_USER_PREF].Add(mguiPhysXRestart);
        TabControls[TAB_USER_PREF].Add(mguiFluidsRestart);
        TabControls[TAB_USER_PREF].Add(mguiClothsRestart);

        // SECOND TAB PAGE
        TabControls[TAB_INPUT_AUDIO].Add(mguiSlider1);
        // The input page lists the labels and the binding boxes separately; the binding boxes are
        // the controls whose ControlHandle InitializeComponent ties to a GameInput key.
        TabControls[TAB_INPUT_AUDIO].Add(mguiStatic3);
        TabControls[TAB_INPUT_AUDIO].Add(mguiCheckBox8);
        TabControls[TAB_INPUT_AUDIO].Add(mguiSlider2);
        TabControls[TAB_INPUT_AUDIO].Add(mguiSlider3);
        TabControls[TAB_INPUT_AUDIO].Add(mguiStatic4);
        TabControls[TAB_INPUT_AUDIO].Add(mguiStatic5);
        TabControls[TAB_INPUT_AUDIO].Add(mguiRunForwardStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiRunBackwardStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiStrafeLeftStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiStrafeRightStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiJumpStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiFireStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiAltFireStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiThirdFireStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiReloadStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiCrouchStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiThrowGrenadeStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPsiPushStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPsiPullStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiActivateStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiCameraToggleStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiChatStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiRunStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiProxMineStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiTeamChatStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiDropFlagStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiSuicideStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPullUpFactorStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPullDownFactorStatic);
        TabControls[TAB_INPUT_AUDIO].Add(mguiRunForward);
        TabControls[TAB_INPUT_AUDIO].Add(mguiRunBackward);
        TabControls[TAB_INPUT_AUDIO].Add(mguiStrafeLeft);
        TabControls[TAB_INPUT_AUDIO].Add(mguiStrafeRight);
        TabControls[TAB_INPUT_AUDIO].Add(mguiJump);
        TabControls[TAB_INPUT_AUDIO].Add(mguiRun);
        TabControls[TAB_INPUT_AUDIO].Add(mguiFire);
        TabControls[TAB_INPUT_AUDIO].Add(mguiAltFire);
        TabControls[TAB_INPUT_AUDIO].Add(mguiThirdFire);
        TabControls[TAB_INPUT_AUDIO].Add(mguiReload);
        TabControls[TAB_INPUT_AUDIO].Add(mguiCrouch);
        TabControls[TAB_INPUT_AUDIO].Add(mguiThrowGrenade);
        TabControls[TAB_INPUT_AUDIO].Add(mguiProxMine);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPsiPush);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPsiPull);
        TabControls[TAB_INPUT_AUDIO].Add(mguiActivate);
        TabControls[TAB_INPUT_AUDIO].Add(mguiCameraToggle);
        TabControls[TAB_INPUT_AUDIO].Add(mguiChat);
        TabControls[TAB_INPUT_AUDIO].Add(mguiTeamChat);
        TabControls[TAB_INPUT_AUDIO].Add(mguiDropFlag);
        TabControls[TAB_INPUT_AUDIO].Add(mguiSuicide);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPullUpFactor);
        TabControls[TAB_INPUT_AUDIO].Add(mguiPullDownFactor);
        TabControls[TAB_INPUT_AUDIO].Add(mguiSaveInputConfig);

        // THRID TAB PAGE
        TabControls[TAB_NETWORKING].Add(mguiSlider4);
        TabControls[TAB_NETWORKING].Add(mguiStatic6);
        TabControls[TAB_NETWORKING].Add(mguiSlider5);
        TabControls[TAB_NETWORKING].Add(mguiStatic7);
        TabControls[TAB_NETWORKING].Add(mguiSlider6);
        TabControls[TAB_NETWORKING].Add(mguiStaticCTFMatch);
        TabControls[TAB_NETWORKING].Add(mguiSliderCTFMatch);
        TabControls[TAB_NETWORKING].Add(mguiStatic8);
        TabControls[TAB_NETWORKING].Add(mguiEditBox3);
        TabControls[TAB_NETWORKING].Add(mguiStatic9);
        TabControls[TAB_NETWORKING].Add(mguiCheckBox9);
        TabControls[TAB_NETWORKING].Add(mguiEditBox4);
        TabControls[TAB_NETWORKING].Add(mguiStatic10);
        TabControls[TAB_NETWORKING].Add(mguiEditBox5);
        TabControls[TAB_NETWORKING].Add(mguiStatic11);
        TabControls[TAB_NETWORKING].Add(mguiCheckBox10);
        TabControls[TAB_NETWORKING].Add(mguiStatic12);
        TabControls[TAB_NETWORKING].Add(mguiCheckBox12);
        TabControls[TAB_NETWORKING].Add(mguiCheckBox11);

        // FOURTH TAB PAGE
        TabControls[TAB_MODULES].Add(this.mguiStaticModuleDescription);
        TabControls[TAB_MODULES].Add(this.mguiStaticModuleAuthor);
        TabControls[TAB_MODULES].Add(this.mguiComboBox1);
        TabControls[TAB_MODULES].Add(this.ChangeModuleButton);

        // SHOW FIRST TAB PAGE
        SelectTabPage(TAB_USER_PREF);

        // SETUP CONTROLS

        // TAB 1 CONTROLS
        mguiCheckBox1.SetControlSoundVolume(0.5f);
        // mguiCheckBox1 is configured first; the other checkboxes, the Restart buttons, the key
        // binding boxes, the save button and the module button each name it as their sound scheme
        // source.
        mguiCheckBox1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiCheckBox1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiCheckBox1.SetSelectedSound(StaticSelectedSound);
        mguiCheckBox1.SetDeselectedSound(StaticDeselectedSound);
        mguiCheckBox1.SetKeyPressSound(StaticKeyPressSound);
        mguiCheckBox2.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox3.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox4.UseControlSoundScheme(mguiCheckBox1);

        mguiCheckBox5.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox6.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox7.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox8.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox9.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox10.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox11.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox12.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox13.UseControlSoundScheme(mguiCheckBox1);
        mguiCheckBox15.UseControlSoundScheme(mguiCheckBox1);

        // Edit boxes get no deselected sound; the other four edit boxes take this one as their
        // scheme.
        mguiEditBox1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiEditBox1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiEditBox1.SetSelectedSound(StaticSelectedSound);
        mguiEditBox1.SetKeyPressSound(StaticKeyPressSound);
        mguiEditBox1.SetControlSoundVolume(0.5f);
        mguiEditBox2.UseControlSoundScheme(mguiEditBox1);
        mguiEditBox3.UseControlSoundScheme(mguiEditBox1);
        mguiEditBox4.UseControlSoundScheme(mguiEditBox1);
        mguiEditBox5.UseControlSoundScheme(mguiEditBox1);

        mguiPhysXRestart.UseControlSoundScheme(mguiCheckBox1);
        mguiFluidsRestart.UseControlSoundScheme(mguiCheckBox1);
        mguiClothsRestart.UseControlSoundScheme(mguiCheckBox1);

        // TAB 4 CONTROLS
        mguiComboBox1.SetControlSoundVolume(0.5f);
        mguiComboBox1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiComboBox1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiComboBox1.SetSelectedSound(StaticSelectedSound);
        mguiComboBox1.SetDeselectedSound(StaticDeselectedSound);
        mguiComboBox1.SetDropDownSound(StaticDropDownSound);
        // Despite the heading above, these binding boxes sit on the input page; they share the
        // checkbox sound scheme.
        mguiCrouch.UseControlSoundScheme(mguiCheckBox1);
        mguiFire.UseControlSoundScheme(mguiCheckBox1);
        mguiAltFire.UseControlSoundScheme(mguiCheckBox1);
        mguiActivate.UseControlSoundScheme(mguiCheckBox1);
        mguiSuicide.UseControlSoundScheme(mguiCheckBox1);
        mguiCameraToggle.UseControlSoundScheme(mguiCheckBox1);
        mguiChat.UseControlSoundScheme(mguiCheckBox1);
        mguiJump.UseControlSoundScheme(mguiCheckBox1);
        mguiPsiPull.UseControlSoundScheme(mguiCheckBox1);
        mguiPsiPush.UseControlSoundScheme(mguiCheckBox1);
        mguiReload.UseControlSoundScheme(mguiCheckBox1);
        mguiRunBackward.UseControlSoundScheme(mguiCheckBox1);
        mguiRunForward.UseControlSoundScheme(mguiCheckBox1);
        mguiDropFlag.UseControlSoundScheme(mguiCheckBox1);
        mguiSaveInputConfig.UseControlSoundScheme(mguiCheckBox1);

        // Sliders play the release click when deselected instead of the checkbox deselect sound,
        // and every slider on both pages takes this scheme.
        mguiSlider1.SetControlSoundVolume(0.5f);
        mguiSlider1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiSlider1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiSlider1.SetSelectedSound(StaticSelectedSound);
        mguiSlider1.SetDeselectedSound(StaticSliderReleaseSound);
        mguiSlider2.UseControlSoundScheme(mguiSlider1);
        mguiSlider3.UseControlSoundScheme(mguiSlider1);
        mguiSlider4.UseControlSoundScheme(mguiSlider1);
        mguiSlider5.UseControlSoundScheme(mguiSlider1);
        mguiSlider6.UseControlSoundScheme(mguiSlider1);
        mguiSliderCTFMatch.UseControlSoundScheme(mguiSlider1);

        mguiStrafeLeft.UseControlSoundScheme(mguiCheckBox1);
        mguiStrafeRight.UseControlSoundScheme(mguiCheckBox1);
        mguiTeamChat.UseControlSoundScheme(mguiCheckBox1);
        mguiThirdFire.UseControlSoundScheme(mguiCheckBox1);
        mguiThrowGrenade.UseControlSoundScheme(mguiCheckBox1);
        mguiProxMine.UseControlSoundScheme(mguiCheckBox1);
        mguiRun.UseControlSoundScheme(mguiCheckBox1);
        ChangeModuleButton.UseControlSoundScheme(mguiCheckBox1);

        // TAB 1 SETTINGS
        mguiCheckBox1.Checked = MConfigFile.MainConfig.GetBool("ShowStats");
        // Each value is read from the config file named in the call, and the ControlID decides
        // which dispatch group saves it back.
        mguiCheckBox1.ControlID = IDC_USERPREFS;
        mguiCheckBox2.Checked = MConfigFile.MainConfig.GetBool("DisplayHUD");
        mguiCheckBox2.ControlID = IDC_USERPREFS;
        mguiCheckBox3.Checked = MConfigFile.ModuleConfig.GetBool("FootFirstPersonView");
        mguiCheckBox3.ControlID = IDC_USERPREFS;
        // Fluids and cloths get their own IDs, so their events go to the toggle cases that track a
        // pending restart rather than only to the grouped save.
        mguiCheckBox4.Checked = MConfigFile.ModuleConfig.GetBool("DisplayFluids");
        mguiCheckBox4.ControlID = IDC_CHANGEFLUIDS;
        mguiCheckBox15.Checked = MConfigFile.ModuleConfig.GetBool("EnableCloths");
        mguiCheckBox15.ControlID = IDC_CHANGECLOTHS;
        mguiEditBox1.Text = MConfigFile.MainConfig.GetString("PlayerName");
        mguiEditBox1.ControlID = IDC_USERPREFS;
        mguiEditBox2.Text = MConfigFile.MainConfig.GetString("StartMap");
        mguiEditBox2.ControlID = IDC_USERPREFS;
        // This checkbox only displays a value: it mirrors MNxPhysics.PhysXEnabled, is disabled in
        // InitializeComponent and is given no ControlID here.
        mguiCheckBox5.Checked = MNxPhysics.PhysXEnabled;
        mguiCheckBox6.Checked = MConfigFile.MainConfig.GetBool("DropShadows");
        mguiCheckBox6.ControlID = IDC_USERPREFS;
        mguiCheckBox7.Checked = MConfigFile.MainConfig.GetBool("PrecacheResources");
        mguiCheckBox7.ControlID = IDC_USERPREFS;
        mguiCheckBox13.Checked = MConfigFile.ModuleConfig.GetBool("DrawFPVWeapons");
        mguiCheckBox13.ControlID = IDC_USERPREFS;

        // TAB 2 SETTINGS
        mguiSlider1.Value = (int)(MConfigFile.MainConfig.GetFloat("MouseSensitivity") * 100);
        // Sliders hold whole numbers, so stored fractions are scaled by 100 and truncated. For
        // example, a MouseSensitivity of 0.757 shows as 75, and saving writes 75 / 100 = 0.75
        // back; UnitScale 0.01 matches that scaling.
        mguiSlider1.UnitScale = 0.01f;
        mguiSlider1.ControlID = IDC_INPUTPREFS;
        mguiCheckBox8.Checked = MConfigFile.MainConfig.GetBool("InvertPitch");
        mguiCheckBox8.ControlID = IDC_INPUTPREFS;
        
        mguiSlider2.Value = (int)(MConfigFile.MainConfig.GetFloat("AudioVolume") * 100);
        mguiSlider2.UnitScale = 0.01f;
        mguiSlider2.ControlID = IDC_INPUTPREFS;
        mguiSlider3.Value = (int)(MConfigFile.MainConfig.GetFloat("MusicVolume") * 100);
        mguiSlider3.UnitScale = 0.01f;
        mguiSlider3.ControlID = IDC_INPUTPREFS;
        
        // TAB 3 SETTINGS
        mguiSlider4.Min = 0;
        // Each range is set before the stored value is assigned. The two score sliders run from 0
        // to 100, the match length from 0 to 1000 seconds and the CTF limit from 0 to 25.
        mguiSlider4.Max = 100;
        mguiSlider4.Value = MConfigFile.ModuleConfig.GetInt("DeathmatchScoreLimit");
        mguiSlider4.ControlID = IDC_NETWORKMATCHPREFS;

        mguiSlider5.Min = 0;
        mguiSlider5.Max = 100;
        mguiSlider5.Value = MConfigFile.ModuleConfig.GetInt("TeamScoreLimit");
        mguiSlider5.ControlID = IDC_NETWORKMATCHPREFS;

        mguiSlider6.Min = 0;
        mguiSlider6.Max = 1000;
        mguiSlider6.Value = MConfigFile.ModuleConfig.GetInt("ServerMatchLengthSeconds");
        mguiSlider6.ControlID = IDC_NETWORKMATCHPREFS;
        
        mguiSliderCTFMatch.Min = 0;
        mguiSliderCTFMatch.Max = 25;
        mguiSliderCTFMatch.Value = MConfigFile.ModuleConfig.GetInt("CTFScoreLimit");
        mguiSliderCTFMatch.ControlID = IDC_NETWORKMATCHPREFS;

        mguiEditBox3.Text = MConfigFile.MainConfig.GetString("ServerName");
        mguiEditBox3.ControlID = IDC_NETWORKPREFS;
        mguiCheckBox9.Checked = MConfigFile.MainConfig.GetBool("PrintNetworkStats");
        mguiCheckBox9.ControlID = IDC_NETWORKPREFS;
        // Ports stay as text both when read here and when saved in the handler.
        mguiEditBox4.Text = MConfigFile.MainConfig.GetString("DefaultServerPort");
        mguiEditBox4.ControlID = IDC_NETWORKPREFS;
        mguiEditBox5.Text = MConfigFile.MainConfig.GetString("DefaultClientPort");
        mguiEditBox5.ControlID = IDC_NETWORKPREFS;
        mguiCheckBox10.Checked = MConfigFile.MainConfig.GetBool("RecordGame");
        mguiCheckBox10.ControlID = IDC_NETWORKPREFS;
        mguiCheckBox11.Checked = MConfigFile.ModuleConfig.GetBool("EnableBroadcasting");
        mguiCheckBox11.ControlID = IDC_NETWORKPREFS;
        mguiCheckBox12.Checked = MConfigFile.ModuleConfig.GetBool("FriendlyFire");
        mguiCheckBox12.ControlID = IDC_NETWORKPREFS;

        // TAB 4 SETTINGS
        // Search for *.ini file modules
        EnableCaption = false;
        // Turns off the caption, dragging, mouse input and background drawing and starts the
        // dialog hidden; some of these repeat settings made at the end of InitializeComponent.
        Draggable = false;
        this.EnableMouseInput = false;
        DrawBackground = false;
        // Routes this dialog's events to dialog_DialogEvent.
        DialogEvent += new SSystem_DialogEvent(dialog_DialogEvent);
        Visible = false;
        Enabled = true;
        // Module scan: a directory returned for SearchPath (the 2 is passed straight to
        // MHelpers.EnumerateDirectories) becomes a module root when its lowercased path has no
        // \scripts\ segment and it has a scripts subdirectory. Each .ini file
        // MHelpers.EnumerateFiles returns for it becomes one combo entry.
        ArrayList dirs = MHelpers.EnumerateDirectories(MConfigFile.MainConfig.GetString("SearchPath"), 2);
        foreach (string dir_ in dirs)
        {
            // The lowercased path is used for the scripts test, the file search and loading each
            // .ini; the existence check uses the original string.
            string dir = dir_.ToLower();
            if (!dir.Contains("\\scripts\\"))
            {
                // "scripts" is appended with no separator, so this finds the subdirectory only
                // when the enumerated path already ends with one; a path ending in mod would be
                // tested as modscripts.
                string scriptdir = dir_ + "scripts";
                if (Directory.Exists(scriptdir))
                {
                    ArrayList file = MHelpers.EnumerateFiles(dir, ".ini", 1);
                    foreach (string ini in file)
                    {
                        MConfigFile cfg = new MConfigFile();
                        cfg.Load(dir + ini);
                        ModuleInfo modinfo;
                        // The text before the first ".ini" becomes the directory name, so
                        // "mymod.ini" gives "mymod". This name is compared with
                        // MHelpers.GameModuleName and later saved as GameModule.
                        modinfo.ModuleDirectoryName = ini.Substring(0, ini.IndexOf(".ini"));
                        modinfo.ModuleFullName = cfg.GetString("ModuleFullName");
                        modinfo.ModuleDescription = cfg.GetString("ModuleDescription");
                        modinfo.ModuleAuthor = cfg.GetString("ModuleAuthor");
                        // Adding to ModuleInfos and to the combo box in the same step keeps their
                        // indexes aligned, which both the select and change module cases rely on.
                        ModuleInfos.Add(modinfo);
                        mguiComboBox1.AddItem(modinfo.ModuleFullName, ModuleInfos.Count);
                        // When the entry is the running module, it is selected and the handler is
                        // called directly with the combo box, which fills the description and
                        // author labels through the IDC_SELECTMODULE case. The zero arguments are
                        // ignored there. If no module matches, the default texts from
                        // InitializeComponent stay.
                        if (modinfo.ModuleDirectoryName == MHelpers.GameModuleName)
                        {
                            mguiComboBox1.SelectedIndex = mguiComboBox1.NumItems - 1;
                            dialog_DialogEvent(0, 0, mguiComboBox1);
                        }
                    }
                }
            }
        }
        // Reassigns the combo box's current location and size to themselves; the values do not
        // change, only the property setters run again.
        mguiComboBox1.Location = mguiComboBox1.Location;
        mguiComboBox1.Size = mguiComboBox1.Size;
        // This runs after InitializeComponent set Location to (0, 0), so this position is the one
        // that holds.
        Location = new Point(510, 280);
    }

    /// <summary>
    /// Dispatches on Control.ControlID only; the Event and ControlID parameters are never read,
    /// which is why the constructor can pass zeros. IDs without a case reach default and do
    /// nothing.
    /// </summary>
    private void dialog_DialogEvent(uint Event, int ControlID, MGUIControl Control)
    {
        switch (Control.ControlID)
        {
            // All three Restart buttons call MHelpers.ChangeModule with the current module's name,
            // reloading the same module rather than switching to another.
            case IDC_PHYSXRESTART:
                MHelpers.ChangeModule(MHelpers.GameModuleName); 
                break;
            case IDC_FLUIDSRESTART:
                MHelpers.ChangeModule(MHelpers.GameModuleName); 
                break;
            case IDC_CLOTHRESTART: 
                MHelpers.ChangeModule(MHelpers.GameModuleName); 
                break;
            // Saves the key bindings held by MInput; the binding boxes are given no ControlID
            // here, so they have no case of their own.
            case IDC_SAVEINPUTCONFIG:
                MInput.SaveInputConfig();
                break;
            // Each event flips the flag, so it tracks whether the box differs from its loaded
            // state. For example, if fluids were loaded off, one click sets changedFluids true and
            // shows Restart, and a second click sets it false and hides Restart again. The config
            // value is written immediately either way.
            case IDC_CHANGEFLUIDS:
                changedFluids = !changedFluids;
                MConfigFile.ModuleConfig.SetBool("DisplayFluids", mguiCheckBox4.Checked);
                mguiFluidsRestart.Visible = changedFluids;
                break;
            // Same pattern for cloth effects, with its own flag and Restart button.
            case IDC_CHANGECLOTHS:
                changedCloths = !changedCloths;
                MConfigFile.ModuleConfig.SetBool("EnableCloths", mguiCheckBox15.Checked);
                mguiClothsRestart.Visible = changedCloths;
                break;
            // Rewrites every first-page setting from its control, whichever one changed, and
            // applies ShowStats and DropShadows live. Only after all the writes does it ask
            // MClient and GamePrefs to reload preferences. DisplayFluids is also written here from
            // mguiCheckBox4, without touching changedFluids.
            case IDC_USERPREFS:
                MConfigFile.MainConfig.SetBool("DisplayHUD", mguiCheckBox2.Checked);
                MConfigFile.MainConfig.SetBool("ShowStats", mguiCheckBox1.Checked);
                MHelpers.ShowStats = mguiCheckBox1.Checked;
                MConfigFile.ModuleConfig.SetBool("FootFirstPersonView", mguiCheckBox3.Checked);
                MConfigFile.ModuleConfig.SetBool("DisplayFluids", mguiCheckBox4.Checked);
                MConfigFile.MainConfig.SetString("PlayerName", mguiEditBox1.Text);
                szPlayerName = mguiEditBox1.Text;
                MConfigFile.MainConfig.SetString("StartMap", mguiEditBox2.Text);
                MConfigFile.MainConfig.SetBool("DropShadows", mguiCheckBox6.Checked);
                MRenderWrap.DropShadows = mguiCheckBox6.Checked;
                MConfigFile.MainConfig.SetBool("PrecacheResources", mguiCheckBox7.Checked);
                MConfigFile.ModuleConfig.SetBool("DrawFPVWeapons", mguiCheckBox13.Checked);

                MClient.LoadPreferences();
                GamePrefs.Instance.LoadPreferences();
                break;
            // Slider integers become fractions by dividing by 100f, so a Value of 40 stores and
            // applies 0.4. Each value is both saved to the main config and pushed to the running
            // input or audio system.
            case IDC_INPUTPREFS:
                MConfigFile.MainConfig.SetBool("InvertPitch", mguiCheckBox8.Checked);
                MInput.MouseInvertPitch = mguiCheckBox8.Checked;
                MConfigFile.MainConfig.SetFloat("MouseSensitivity", mguiSlider1.Value / 100f);
                MInput.MouseSensitivity = mguiSlider1.Value / 100f;
                MConfigFile.MainConfig.SetFloat("AudioVolume", mguiSlider2.Value / 100f);
                MHelpers.SetGlobalVolume(mguiSlider2.Value / 100f);
                MConfigFile.MainConfig.SetFloat("MusicVolume", mguiSlider3.Value / 100f);
                MOggPlayer.SetVolume(mguiSlider3.Value / 100f);
                break;
            // Saves the networking page's text and flags, then has the client, server and
            // GamePrefs reload preferences once all the writes are done.
            case IDC_NETWORKPREFS:
                MConfigFile.MainConfig.SetString("ServerName", mguiEditBox3.Text);
                MConfigFile.MainConfig.SetBool("PrintNetworkStats", mguiCheckBox9.Checked);
                MConfigFile.MainConfig.SetString("DefaultServerPort", mguiEditBox4.Text);
                MConfigFile.MainConfig.SetString("DefaultClientPort", mguiEditBox5.Text);
                MConfigFile.MainConfig.SetBool("RecordGame", mguiCheckBox10.Checked);
                MConfigFile.ModuleConfig.SetBool("FriendlyFire", mguiCheckBox12.Checked);
                MConfigFile.MainConfig.SetString("ServerName", mguiEditBox3.Text);
                MConfigFile.ModuleConfig.SetBool("EnableBroadcasting", mguiCheckBox11.Checked);
                MClient.LoadPreferences();
                MServer.LoadPreferences();
                GamePrefs.Instance.LoadPreferences();
                break;
            // Score limits are both saved and copied into GamePrefs; the match length is only
            // written to the module config here.
            case IDC_NETWORKMATCHPREFS:
                MConfigFile.ModuleConfig.SetInt("DeathmatchScoreLimit", mguiSlider4.Value);
                MConfigFile.ModuleConfig.SetInt("TeamScoreLimit", mguiSlider5.Value);
                MConfigFile.ModuleConfig.SetInt("CTFScoreLimit", mguiSliderCTFMatch.Value);
                MConfigFile.ModuleConfig.SetInt("ServerMatchLengthSeconds", mguiSlider6.Value);
                GamePrefs.Instance.DeathmatchScorelimit = mguiSlider4.Value;
                GamePrefs.Instance.TeamScoreLimit = mguiSlider5.Value;
                GamePrefs.Instance.CTFScoreLimit = mguiSliderCTFMatch.Value;
                break;
            case IDC_CLOSE:
                Visible = false;
                break;
            // A SelectedIndex of -1 means nothing is chosen and is ignored, and choosing the
            // module already running does nothing. The GameModule key is written before
            // MHelpers.ChangeModule runs.
            case IDC_CHANGEMODULE:
                if (mguiComboBox1.SelectedIndex > -1)
                {
                    if (((ModuleInfo)ModuleInfos[mguiComboBox1.SelectedIndex]).ModuleDirectoryName != MHelpers.GameModuleName)
                    {
                        MConfigFile.MainConfig.SetString("GameModule", ((ModuleInfo)ModuleInfos[mguiComboBox1.SelectedIndex]).ModuleDirectoryName);
                        MHelpers.ChangeModule(((ModuleInfo)ModuleInfos[mguiComboBox1.SelectedIndex]).ModuleDirectoryName);
                    }
                }
                break;
            // Looks up the selected entry in ModuleInfos by the combo index and shows its
            // description and author under fixed headings.
            case IDC_SELECTMODULE:
                mguiStaticModuleDescription.Text = "Module Description:\n\n" + ((ModuleInfo)ModuleInfos[mguiComboBox1.SelectedIndex]).ModuleDescription;
                mguiStaticModuleAuthor.Text = "Module Author:\n\n" + ((ModuleInfo)ModuleInfos[mguiComboBox1.SelectedIndex]).ModuleAuthor;
                break;
            default:break;
        }
    }

    /// <summary>
    /// Creates every control, places each at fixed pixel coordinates inside the dialog, and gives
    /// all text the one OCR A Extended font handle. It binds each key binding box to a GameInput
    /// key through its EngineHandleID and adds every control to Controls, starting with the
    /// background. The three Restart buttons start hidden, the PhysX checkbox is disabled, the
    /// module labels hold default text until the scan selects a module, and the dialog is sized 455
    /// by 340.
    /// </summary>
    private void InitializeComponent()
    {
        uint fontHandle = AddFont("OCR A Extended", 11, false);

        mguiBackground = new MGUIPictureLabel();
        mguiStatic1 = new MGUIStatic();
        mguiCheckBox1 = new MGUICheckBox();
        mguiCheckBox2 = new MGUICheckBox();
        mguiCheckBox3 = new MGUICheckBox();
        mguiCheckBox4 = new MGUICheckBox();
        mguiEditBox1 = new MGUIEditBox();
        mguiEditBox2 = new MGUIEditBox();
        mguiStatic2 = new MGUIStatic();
        mguiCheckBox5 = new MGUICheckBox();
        mguiCheckBox6 = new MGUICheckBox();
        mguiCheckBox7 = new MGUICheckBox();
        mguiCheckBox13 = new MGUICheckBox();
        mguiCheckBox15 = new MGUICheckBox();
        mguiSlider1 = new MGUISlider();
        mguiStatic3 = new MGUIStatic();
        mguiCheckBox8 = new MGUICheckBox();
        mguiSlider2 = new MGUISlider();
        mguiSlider3 = new MGUISlider();
        mguiStatic4 = new MGUIStatic();
        mguiStatic5 = new MGUIStatic();
        mguiSlider4 = new MGUISlider();
        mguiStatic6 = new MGUIStatic();
        mguiSlider5 = new MGUISlider();
        mguiStatic7 = new MGUIStatic();
        mguiSlider6 = new MGUISlider();
        mguiStaticCTFMatch = new MGUIStatic();
        mguiSliderCTFMatch = new MGUISlider();
        mguiStatic8 = new MGUIStatic();
        mguiEditBox3 = new MGUIEditBox();
        mguiStatic9 = new MGUIStatic();
        mguiCheckBox9 = new MGUICheckBox();
        mguiEditBox4 = new MGUIEditBox();
        mguiStatic10 = new MGUIStatic();
        mguiEditBox5 = new MGUIEditBox();
        mguiStatic11 = new MGUIStatic();
        mguiCheckBox10 = new MGUICheckBox();
        mguiStatic12 = new MGUIStatic();
        mguiCheckBox12 = new MGUICheckBox();
        mguiComboBox1 = new MGUIComboBox();
        ChangeModuleButton = new MGUIButton();
        mguiStaticModuleDescription = new MGUIStatic();
        mguiStaticModuleAuthor = new MGUIStatic();
        mguiCheckBox11 = new MGUICheckBox();
        mguiRunForwardStatic = new MGUIStatic();
        mguiRunBackwardStatic = new MGUIStatic();
        mguiStrafeLeftStatic = new MGUIStatic();
        mguiStrafeRightStatic = new MGUIStatic();
        mguiJumpStatic = new MGUIStatic();
        mguiFireStatic = new MGUIStatic();
        mguiAltFireStatic = new MGUIStatic();
        mguiThirdFireStatic = new MGUIStatic();
        mguiReloadStatic = new MGUIStatic();
        mguiCrouchStatic = new MGUIStatic();
        mguiThrowGrenadeStatic = new MGUIStatic();
        mguiPsiPushStatic = new MGUIStatic();
        mguiPsiPullStatic = new MGUIStatic();
        mguiActivateStatic = new MGUIStatic();
        mguiCameraToggleStatic = new MGUIStatic();
        mguiChatStatic = new MGUIStatic();
        mguiTeamChatStatic = new MGUIStatic();
        mguiRunStatic = new MGUIStatic();
        mguiProxMineStatic = new MGUIStatic();
        mguiDropFlagStatic = new MGUIStatic();
        mguiSuicideStatic = new MGUIStatic();
        mguiPullUpFactorStatic = new MGUIStatic();
        mguiPullDownFactorStatic = new MGUIStatic();
        mguiRunForward = new MGUIInputBox();
        mguiRunBackward = new MGUIInputBox();
        mguiStrafeLeft = new MGUIInputBox();
        mguiStrafeRight = new MGUIInputBox();
        mguiJump = new MGUIInputBox();
        mguiFire = new MGUIInputBox();
        mguiAltFire = new MGUIInputBox();
        mguiThirdFire = new MGUIInputBox();
        mguiReload = new MGUIInputBox();
        mguiCrouch = new MGUIInputBox();
        mguiThrowGrenade = new MGUIInputBox();
        mguiPsiPush = new MGUIInputBox();
        mguiPsiPull = new MGUIInputBox();
        mguiActivate = new MGUIInputBox();
        mguiCameraToggle = new MGUIInputBox();
        mguiChat = new MGUIInputBox();
        mguiTeamChat = new MGUIInputBox();
        mguiRun = new MGUIInputBox();
        mguiProxMine = new MGUIInputBox();
        mguiDropFlag = new MGUIInputBox();
        mguiSuicide = new MGUIInputBox();
        mguiPullUpFactor = new MGUIInputBox();
        mguiPullDownFactor = new MGUIInputBox();
        mguiSaveInputConfig = new MGUIButton();
        mguiPhysXRestart = new MGUIButton();
        mguiFluidsRestart = new MGUIButton();
        mguiClothsRestart = new MGUIButton();
        mguiPhysXRestart.ControlID = IDC_PHYSXRESTART;
        mguiPhysXRestart.Location = new Point(190, 190);
        mguiPhysXRestart.Size = new Size(80, 30);
        mguiPhysXRestart.Text = "Restart";
        mguiPhysXRestart.TextFont = fontHandle;
        mguiPhysXRestart.Visible = false;
        mguiFluidsRestart.ControlID = IDC_FLUIDSRESTART;
        mguiFluidsRestart.Location = new Point(190, 65);
        mguiFluidsRestart.Size = new Size(80, 30);
        mguiFluidsRestart.Text = "Restart";
        mguiFluidsRestart.TextFont = fontHandle;
        mguiFluidsRestart.Visible = false;
        mguiClothsRestart.ControlID = IDC_CLOTHRESTART;
        mguiClothsRestart.Location = new Point(190, 95);
        mguiClothsRestart.Size = new Size(80, 30);
        mguiClothsRestart.Text = "Restart";
        mguiClothsRestart.TextFont = fontHandle;
        mguiClothsRestart.Visible = false;
        mguiSaveInputConfig.ControlID = IDC_SAVEINPUTCONFIG;
        mguiSaveInputConfig.Location = new Point(160, 230);
        mguiSaveInputConfig.Size = new Size(90, 30);
        mguiSaveInputConfig.Text = "Save Config";
        mguiSaveInputConfig.TextFont = fontHandle;
        mguiRunForwardStatic.Location = new Point(20, 55);
        mguiRunForwardStatic.Size = new Size(60, 30);
        mguiRunForwardStatic.Text = "Forward";
        mguiRunForwardStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiRunForwardStatic.TextFont = fontHandle;
        mguiRunForward.Location = new Point(70, 60);
        mguiRunForward.Size = new Size(60, 15);
        mguiRunForward.TextFont = fontHandle;
        mguiRunForward.ControlHandle = GameInput.KEY_WALK_FORWARD.EngineHandleID;
        mguiRunBackwardStatic.Location = new Point(20, 70);
        mguiRunBackwardStatic.Size = new Size(60, 30);
        mguiRunBackwardStatic.Text = "Backward";
        mguiRunBackwardStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiRunBackwardStatic.TextFont = fontHandle;
        mguiRunBackward.Location = new Point(70, 75);
        mguiRunBackward.Size = new Size(60, 15);
        mguiRunBackward.TextFont = fontHandle;
        mguiRunBackward.ControlHandle = GameInput.KEY_WALK_BACKWARD.EngineHandleID;
        mguiStrafeLeftStatic.Location = new Point(20, 85);
        mguiStrafeLeftStatic.Size = new Size(60, 30);
        mguiStrafeLeftStatic.Text = "Left";
        mguiStrafeLeftStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStrafeLeftStatic.TextFont = fontHandle;
        mguiStrafeLeft.Location = new Point(70, 90);
        mguiStrafeLeft.Size = new Size(60, 15);
        mguiStrafeLeft.TextFont = fontHandle;
        mguiStrafeLeft.ControlHandle = GameInput.KEY_STRAFE_LEFT.EngineHandleID;
        mguiStrafeRightStatic.Location = new Point(20, 100);
        mguiStrafeRightStatic.Size = new Size(60, 30);
        mguiStrafeRightStatic.Text = "Right";
        mguiStrafeRightStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStrafeRightStatic.TextFont = fontHandle;
        mguiStrafeRight.Location = new Point(70, 105);
        mguiStrafeRight.Size = new Size(60, 15);
        mguiStrafeRight.TextFont = fontHandle;
        mguiStrafeRight.ControlHandle = GameInput.KEY_STRAFE_RIGHT.EngineHandleID;
        mguiJumpStatic.Location = new Point(20, 115);
        mguiJumpStatic.Size = new Size(60, 30);
        mguiJumpStatic.Text = "Jump";
        mguiJumpStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiJumpStatic.TextFont = fontHandle;
        mguiJump.Location = new Point(70, 120);
        mguiJump.Size = new Size(60, 15);
        mguiJump.TextFont = fontHandle;
        mguiJump.ControlHandle = GameInput.KEY_JUMP.EngineHandleID;
        mguiRunStatic.Location = new Point(20, 130);
        mguiRunStatic.Size = new Size(60, 30);
        mguiRunStatic.Text = "Run";
        mguiRunStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiRunStatic.TextFont = fontHandle;
        mguiRun.Location = new Point(70, 135);
        mguiRun.Size = new Size(60, 15);
        mguiRun.TextFont = fontHandle;
        mguiRun.ControlHandle = GameInput.KEY_RUN.EngineHandleID;
        mguiFireStatic.Location = new Point(20, 145);
        mguiFireStatic.Size = new Size(60, 30);
        mguiFireStatic.Text = "Fire";
        mguiFireStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiFireStatic.TextFont = fontHandle;
        mguiFire.Location = new Point(70, 150);
        mguiFire.Size = new Size(60, 15);
        mguiFire.TextFont = fontHandle;
        mguiFire.ControlHandle = GameInput.KEY_FIRE.EngineHandleID;
        mguiAltFireStatic.Location = new Point(20, 160);
        mguiAltFireStatic.Size = new Size(60, 30);
        mguiAltFireStatic.Text = "Alt-Fire";
        mguiAltFireStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiAltFireStatic.TextFont = fontHandle;
        mguiAltFire.Location = new Point(70, 165);
        mguiAltFire.Size = new Size(60, 15);
        mguiAltFire.TextFont = fontHandle;
        mguiAltFire.ControlHandle = GameInput.KEY_ALTFIRE.EngineHandleID;
        mguiThirdFireStatic.Location = new Point(20, 175);
        mguiThirdFireStatic.Size = new Size(60, 30);
        mguiThirdFireStatic.Text = "Zoom";
        mguiThirdFireStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiThirdFireStatic.TextFont = fontHandle;
        mguiThirdFire.Location = new Point(70, 180);
        mguiThirdFire.Size = new Size(60, 15);
        mguiThirdFire.TextFont = fontHandle;
        mguiThirdFire.ControlHandle = GameInput.KEY_THIRDFIRE.EngineHandleID;
        mguiReloadStatic.Location = new Point(20, 190);
        mguiReloadStatic.Size = new Size(60, 30);
        mguiReloadStatic.Text = "Reload";
        mguiReloadStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiReloadStatic.TextFont = fontHandle;
        mguiReload.Location = new Point(70, 195);
        mguiReload.Size = new Size(60, 15);
        mguiReload.TextFont = fontHandle;
        mguiReload.ControlHandle = GameInput.KEY_RELOAD.EngineHandleID;
        mguiCrouchStatic.Location = new Point(20, 205);
        mguiCrouchStatic.Size = new Size(60, 30);
        mguiCrouchStatic.Text = "Crouch";
        mguiCrouchStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiCrouchStatic.TextFont = fontHandle;
        mguiCrouch.Location = new Point(70, 210);
        mguiCrouch.Size = new Size(60, 15);
        mguiCrouch.TextFont = fontHandle;
        mguiCrouch.ControlHandle = GameInput.KEY_CROUCH.EngineHandleID;
        mguiPsiPushStatic.Location = new Point(20, 220);
        mguiPsiPushStatic.Size = new Size(60, 30);
        mguiPsiPushStatic.Text = "Psi-Push";
        mguiPsiPushStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiPsiPushStatic.TextFont = fontHandle;
        mguiPsiPush.Location = new Point(70, 225);
        mguiPsiPush.Size = new Size(60, 15);
        mguiPsiPush.TextFont = fontHandle;
        mguiPsiPush.ControlHandle = GameInput.KEY_PSI_PUSH.EngineHandleID;
        mguiPsiPullStatic.Location = new Point(145, 55);
        mguiPsiPullStatic.Size = new Size(60, 30);
        mguiPsiPullStatic.Text = "Psi-Pull";
        mguiPsiPullStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiPsiPullStatic.TextFont = fontHandle;
        mguiPsiPull.Location = new Point(210, 60);
        mguiPsiPull.Size = new Size(60, 15);
        mguiPsiPull.TextFont = fontHandle;
        mguiPsiPull.ControlHandle = GameInput.KEY_PSI_PULL.EngineHandleID;
        mguiPullUpFactorStatic.Location = new Point(145, 70);
        mguiPullUpFactorStatic.Size = new Size(60, 30);
        mguiPullUpFactorStatic.Text = "Pull Out";
        mguiPullUpFactorStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiPullUpFactorStatic.TextFont = fontHandle;
        mguiPullUpFactor.Location = new Point(210, 75);
        mguiPullUpFactor.Size = new Size(60, 15);
        mguiPullUpFactor.TextFont = fontHandle;
        mguiPullUpFactor.ControlHandle = GameInput.KEY_PSI_PULL_DISTANCE_UP.EngineHandleID;
        mguiPullDownFactorStatic.Location = new Point(145, 85);
        mguiPullDownFactorStatic.Size = new Size(60, 30);
        mguiPullDownFactorStatic.Text = "Pull In";
        mguiPullDownFactorStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiPullDownFactorStatic.TextFont = fontHandle;
        mguiPullDownFactor.Location = new Point(210, 90);
        mguiPullDownFactor.Size = new Size(60, 15);
        mguiPullDownFactor.TextFont = fontHandle;
        mguiPullDownFactor.ControlHandle = GameInput.KEY_PSI_PULL_DISTANCE_DOWN.EngineHandleID;
        mguiActivateStatic.Location = new Point(145, 100);
        mguiActivateStatic.Size = new Size(60, 30);
        mguiActivateStatic.Text = "Activate";
        mguiActivateStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiActivateStatic.TextFont = fontHandle;
        mguiActivate.Location = new Point(210, 105);
        mguiActivate.Size = new Size(60, 15);
        mguiActivate.TextFont = fontHandle;
        mguiActivate.ControlHandle = GameInput.KEY_ACTIVATE.EngineHandleID;
        mguiChatStatic.Location = new Point(145, 115);
        mguiChatStatic.Size = new Size(60, 30);
        mguiChatStatic.Text = "Chat";
        mguiChatStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiChatStatic.TextFont = fontHandle;
        mguiChat.Location = new Point(210, 120);
        mguiChat.Size = new Size(60, 15);
        mguiChat.TextFont = fontHandle;
        mguiChat.ControlHandle = GameInput.KEY_CHAT.EngineHandleID;
        mguiTeamChatStatic.Location = new Point(145, 130);
        mguiTeamChatStatic.Size = new Size(60, 30);
        mguiTeamChatStatic.Text = "Team Chat";
        mguiTeamChatStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiTeamChatStatic.TextFont = fontHandle;
        mguiTeamChat.Location = new Point(210, 135);
        mguiTeamChat.Size = new Size(60, 15);
        mguiTeamChat.TextFont = fontHandle;
        mguiTeamChat.ControlHandle = GameInput.KEY_TEAM_CHAT.EngineHandleID;
        mguiThrowGrenadeStatic.Location = new Point(145, 145);
        mguiThrowGrenadeStatic.Size = new Size(60, 30);
        mguiThrowGrenadeStatic.Text = "Grenade";
        mguiThrowGrenadeStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiThrowGrenadeStatic.TextFont = fontHandle;
        mguiThrowGrenade.Location = new Point(210, 150);
        mguiThrowGrenade.Size = new Size(60, 15);
        mguiThrowGrenade.TextFont = fontHandle;
        mguiThrowGrenade.ControlHandle = GameInput.KEY_THROW_GRENADE.EngineHandleID;
        mguiProxMineStatic.Location = new Point(145, 160);
        mguiProxMineStatic.Size = new Size(60, 30);
        mguiProxMineStatic.Text = "Prox Mine";
        mguiProxMineStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiProxMineStatic.TextFont = fontHandle;
        mguiProxMine.Location = new Point(210, 165);
        mguiProxMine.Size = new Size(60, 15);
        mguiProxMine.TextFont = fontHandle;
        mguiProxMine.ControlHandle = GameInput.KEY_THROW_PROXMINE.EngineHandleID;
        mguiDropFlagStatic.Location = new Point(145, 175);
        mguiDropFlagStatic.Size = new Size(60, 30);
        mguiDropFlagStatic.Text = "Drop Flag";
        mguiDropFlagStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiDropFlagStatic.TextFont = fontHandle;
        mguiDropFlag.Location = new Point(210, 180);
        mguiDropFlag.Size = new Size(60, 15);
        mguiDropFlag.TextFont = fontHandle;
        mguiDropFlag.ControlHandle = GameInput.KEY_DROP_FLAG.EngineHandleID;
        mguiSuicideStatic.Location = new Point(145, 190);
        mguiSuicideStatic.Size = new Size(62, 30);
        mguiSuicideStatic.Text = "Suicide";
        mguiSuicideStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiSuicideStatic.TextFont = fontHandle;
        mguiSuicide.Location = new Point(210, 195);
        mguiSuicide.Size = new Size(60, 15);
        mguiSuicide.TextFont = fontHandle;
        mguiSuicide.ControlHandle = GameInput.KEY_SUICIDE.EngineHandleID;
        mguiCameraToggleStatic.Location = new Point(145, 205);
        mguiCameraToggleStatic.Size = new Size(62, 30);
        mguiCameraToggleStatic.Text = "View Toggle";
        mguiCameraToggleStatic.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiCameraToggleStatic.TextFont = fontHandle;
        mguiCameraToggle.Location = new Point(210, 210);
        mguiCameraToggle.Size = new Size(60, 15);
        mguiCameraToggle.TextFont = fontHandle;
        mguiCameraToggle.ControlHandle = GameInput.KEY_VIEWTOGGLE.EngineHandleID;
        mguiBackground.Location = new Point(0, -15);
        mguiBackground.Size = new Size(280, 332);
        mguiBackground.TextureFilename = "Options_BackFrame.dds";
        mguiCheckBox1.Location = new Point(15, 5);
        mguiCheckBox1.Size = new Size(200, 30);
        mguiCheckBox1.Text = "Display Performance Stats";
        mguiCheckBox1.TextFont = fontHandle;
        mguiCheckBox2.Location = new Point(15, 25);
        mguiCheckBox2.Size = new Size(110, 30);
        mguiCheckBox2.Text = "Display HUD";
        mguiCheckBox2.TextFont = fontHandle;
        mguiCheckBox3.Location = new Point(15, 45);
        mguiCheckBox3.Size = new Size(200, 30);
        mguiCheckBox3.Text = "Foot First Person View";
        mguiCheckBox3.TextFont = fontHandle;
        mguiCheckBox4.Location = new Point(15, 65);
        mguiCheckBox4.Size = new Size(170, 30);
        mguiCheckBox4.Text = "Display Fluid Effects";
        mguiCheckBox4.TextFont = fontHandle;
        mguiCheckBox15.Location = new Point(15, 95);
        mguiCheckBox15.Size = new Size(170, 30);
        mguiCheckBox15.Text = "Enable Cloth Effects";
        mguiCheckBox15.TextFont = fontHandle;
        mguiStatic1.Location = new Point(50, 125);
        mguiStatic1.Size = new Size(100, 30);
        mguiStatic1.Text = "Player Name";
        mguiStatic1.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic1.TextFont = fontHandle;
        mguiEditBox1.Location = new Point(130, 125);
        mguiEditBox1.Size = new Size(120, 30);
        mguiEditBox1.TextFont = fontHandle;
        mguiEditBox1.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, 255);
        mguiEditBox1.SelectedTextColor = MHelpers.FullBrightColor;
        mguiEditBox1.SelectedBackColor = MHelpers.ColorFromRGBA(100, 100, 100, 160);
        mguiEditBox1.CaretColor = MHelpers.ColorFromRGBA(140, 140, 140, 160);
        mguiStatic2.Location = new Point(50, 155);
        mguiStatic2.Size = new Size(100, 30);
        mguiStatic2.Text = "Start Map";
        mguiStatic2.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic2.TextFont = fontHandle;
        mguiEditBox2.Location = new Point(130, 155);
        mguiEditBox2.Size = new Size(120, 30);
        mguiEditBox2.TextFont = fontHandle;
        mguiEditBox2.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, 255);
        mguiEditBox2.SelectedTextColor = MHelpers.FullBrightColor;
        mguiEditBox2.SelectedBackColor = MHelpers.ColorFromRGBA(100, 100, 100, 160);
        mguiEditBox2.CaretColor = MHelpers.ColorFromRGBA(140, 140, 140, 160);
        mguiCheckBox5.Location = new Point(15, 193);
        mguiCheckBox5.Size = new Size(170, 30);
        mguiCheckBox5.Text = "Ageia PhysX\nAcceleration";
        mguiCheckBox5.TextFont = fontHandle;
        mguiCheckBox5.Enabled = false;
        mguiCheckBox6.Location = new Point(15, 218);
        mguiCheckBox6.Size = new Size(160, 30);
        mguiCheckBox6.Text = "Drop Shadows";
        mguiCheckBox6.TextFont = fontHandle;
        mguiCheckBox7.Location = new Point(15, 238);
        mguiCheckBox7.Size = new Size(180, 30);
        mguiCheckBox7.Text = "Precache Game Resources";
        mguiCheckBox7.TextFont = fontHandle;
        mguiCheckBox13.Location = new Point(15, 258);
        mguiCheckBox13.Size = new Size(180, 30);
        mguiCheckBox13.Text = "Display FPV Weapons";
        mguiCheckBox13.TextFont = fontHandle;
        mguiCheckBox8.Location = new Point(10, 240);
        mguiCheckBox8.Size = new Size(145, 30);
        mguiCheckBox8.Text = "Invert Look Pitch";
        mguiCheckBox8.TextFont = fontHandle;
        mguiSlider1.Location = new Point(110, 270);
        mguiSlider1.Size = new Size(140, 20);
        mguiStatic3.Location = new Point(20, 265);
        mguiStatic3.Size = new Size(120, 30);
        mguiStatic3.Text = "Mouse\nSensitivity";
        mguiStatic3.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic3.TextFont = fontHandle;
        mguiSlider2.Location = new Point(110, 15);
        mguiSlider2.Size = new Size(120, 17);
        mguiStatic4.Location = new Point(20, 10);
        mguiStatic4.Size = new Size(90, 20);
        mguiStatic4.Text = "Audio Volume";
        mguiStatic4.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic4.TextFont = fontHandle;
        mguiSlider3.Location = new Point(110, 35);
        mguiSlider3.Size = new Size(120, 17);
        mguiStatic5.Location = new Point(20, 32);
        mguiStatic5.Size = new Size(90, 30);
        mguiStatic5.Text = "Music Volume";
        mguiStatic5.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic5.TextFont = fontHandle;
        mguiCheckBox9.Location = new Point(15, 20);
        mguiCheckBox9.Size = new Size(120, 30);
        mguiCheckBox9.Text = "Network Stats";
        mguiCheckBox9.TextFont = fontHandle;
        mguiCheckBox10.Location = new Point(15, 40);
        mguiCheckBox10.Size = new Size(110, 30);
        mguiCheckBox10.Text = "Record Game";
        mguiCheckBox10.TextFont = fontHandle;
        mguiCheckBox11.Location = new Point(134, 40);
        mguiCheckBox11.Size = new Size(134, 30);
        mguiCheckBox11.Text = "Broadcast Server";
        mguiCheckBox11.TextFont = fontHandle;
        mguiCheckBox12.Location = new Point(134, 20);
        mguiCheckBox12.Size = new Size(134, 30);
        mguiCheckBox12.Text = "Friendly Fire";
        mguiCheckBox12.TextFont = fontHandle;
        mguiSlider4.Location = new Point(140, 75);
        mguiSlider4.Size = new Size(120, 20);
        mguiStatic6.Location = new Point(20, 65);
        mguiStatic6.Size = new Size(120, 30);
        mguiStatic6.Text = "DeathMatch Limit";
        mguiStatic6.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic6.TextFont = fontHandle;
        mguiSlider5.Location = new Point(140, 105);
        mguiSlider5.Size = new Size(120, 20);
        mguiStatic7.Location = new Point(20, 95);
        mguiStatic7.Size = new Size(120, 30);
        mguiStatic7.Text = "TeamMatch Limit";
        mguiStatic7.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic7.TextFont = fontHandle;
        mguiSliderCTFMatch.Location = new Point(140, 135);
        mguiSliderCTFMatch.Size = new Size(120, 20);
        mguiStaticCTFMatch.Location = new Point(20, 125);
        mguiStaticCTFMatch.Size = new Size(120, 30);
        mguiStaticCTFMatch.Text = "CTFMatch Limit";
        mguiStaticCTFMatch.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStaticCTFMatch.TextFont = fontHandle;
        mguiSlider6.Location = new Point(140, 165);
        mguiSlider6.Size = new Size(120, 20);
        mguiStatic8.Location = new Point(20, 155);
        mguiStatic8.Size = new Size(120, 30);
        mguiStatic8.Text = "Time Limit";
        mguiStatic8.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic8.TextFont = fontHandle;
        mguiEditBox4.Location = new Point(200, 220);
        mguiEditBox4.Size = new Size(50, 30);
        mguiEditBox4.TextFont = fontHandle;
        mguiEditBox4.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, 255);
        mguiEditBox4.SelectedTextColor = MHelpers.FullBrightColor;
        mguiEditBox4.SelectedBackColor = MHelpers.ColorFromRGBA(100, 100, 100, 160);
        mguiEditBox4.CaretColor = MHelpers.ColorFromRGBA(140, 140, 140, 160);
        mguiStatic10.Location = new Point(150, 220);
        mguiStatic10.Size = new Size(120, 30);
        mguiStatic10.Text = "Server\nPort";
        mguiStatic10.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic10.TextFont = fontHandle;
        mguiEditBox5.Location = new Point(70, 220);
        mguiEditBox5.Size = new Size(50, 30);
        mguiEditBox5.TextFont = fontHandle;
        mguiEditBox5.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, 255);
        mguiEditBox5.SelectedTextColor = MHelpers.FullBrightColor;
        mguiEditBox5.SelectedBackColor = MHelpers.ColorFromRGBA(100, 100, 100, 160);
        mguiEditBox5.CaretColor = MHelpers.ColorFromRGBA(140, 140, 140, 160);
        mguiStatic11.Location = new Point(20, 220);
        mguiStatic11.Size = new Size(120, 30);
        mguiStatic11.Text = "Client\nPort";
        mguiStatic11.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic11.TextFont = fontHandle;
        mguiEditBox3.Location = new Point(110, 255);
        mguiEditBox3.Size = new Size(140, 30);
        mguiEditBox3.TextFont = fontHandle;
        mguiEditBox3.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, 255);
        mguiEditBox3.SelectedTextColor = MHelpers.FullBrightColor;
        mguiEditBox3.SelectedBackColor = MHelpers.ColorFromRGBA(100, 100, 100, 160);
        mguiEditBox3.CaretColor = MHelpers.ColorFromRGBA(140, 140, 140, 160);
        mguiStatic9.Location = new Point(20, 255);
        mguiStatic9.Size = new Size(120, 30);
        mguiStatic9.Text = "Server Name";
        mguiStatic9.TextFormat = TEXT_FLAGS.LEFTJUSTIFY;
        mguiStatic9.TextFont = fontHandle;
        ChangeModuleButton.Location = new Point(75, 160);
        ChangeModuleButton.Size = new Size(120, 40);
        ChangeModuleButton.Text = "Change Module";
        ChangeModuleButton.TextFont = fontHandle;
        mguiComboBox1.Location = new Point(36, 200);
        mguiComboBox1.SelectedIndex = 0;
        mguiComboBox1.Size = new Size(220, 30);
        mguiComboBox1.TextFont = fontHandle;
        mguiComboBox1.SetTextColor(MGUIControlState.NORMAL, MHelpers.ColorFromRGBA(180, 180, 180, 255));
        mguiComboBox1.SetTextColor(MGUIControlState.ACTIVEPRELIGHT, MHelpers.FullBrightColor);
        mguiComboBox1.SelectedItemFont = fontHandle;
        mguiComboBox1.ItemFont = fontHandle;
        mguiComboBox1.SetItemFontColor(MGUIControlState.NORMAL, MHelpers.ColorFromRGBA(160, 160, 160, 255));
        mguiComboBox1.DropHeight = 40;
        mguiStaticModuleDescription.Location = new Point(0, 80);
        mguiStaticModuleDescription.Size = new Size(280, 60);
        mguiStaticModuleDescription.Text = "Module Description: \n\nCellFactor Demo for PhysX";
        mguiStaticModuleDescription.TextFont = fontHandle;
        mguiStaticModuleAuthor.Location = new Point(45, 0);
        mguiStaticModuleAuthor.Size = new Size(190, 100);
        mguiStaticModuleAuthor.Text = "Module Author: \n\nContoso Games - Northwind Interactive";
        mguiStaticModuleAuthor.TextFont = fontHandle;
        mguiStaticModuleAuthor.SingleLine = false;
        mguiStaticModuleAuthor.WordBreak = true;
        Controls.Add(mguiBackground);
        Controls.Add(mguiStatic1);
        Controls.Add(mguiCheckBox1);
        Controls.Add(mguiCheckBox2);
        Controls.Add(mguiCheckBox3);
        Controls.Add(mguiCheckBox4);
        Controls.Add(mguiEditBox1);
        Controls.Add(mguiEditBox2);
        Controls.Add(mguiStatic2);
        Controls.Add(mguiCheckBox5);
        Controls.Add(mguiCheckBox6);
        Controls.Add(mguiCheckBox7);
        Controls.Add(mguiCheckBox13);
        Controls.Add(mguiCheckBox11);
        Controls.Add(mguiCheckBox15);
        Controls.Add(mguiSlider1);
        Controls.Add(mguiStatic3);
        Controls.Add(mguiCheckBox8);
        Controls.Add(mguiSlider2);
        Controls.Add(mguiSlider3);
        Controls.Add(mguiStatic4);
        Controls.Add(mguiStatic5);
        Controls.Add(mguiSlider4);
        Controls.Add(mguiStatic6);
        Controls.Add(mguiSlider5);
        Controls.Add(mguiStatic7);
        Controls.Add(mguiSlider6);
        Controls.Add(mguiStaticCTFMatch);
        Controls.Add(mguiSliderCTFMatch);
        Controls.Add(mguiStatic8);
        Controls.Add(mguiEditBox3);
        Controls.Add(mguiStatic9);
        Controls.Add(mguiCheckBox9);
        Controls.Add(mguiEditBox4);
        Controls.Add(mguiStatic10);
        Controls.Add(mguiEditBox5);
        Controls.Add(mguiStatic11);
        Controls.Add(mguiCheckBox10);
        Controls.Add(mguiStatic12);
        Controls.Add(mguiCheckBox12);
        Controls.Add(mguiComboBox1);
        Controls.Add(ChangeModuleButton);
        Controls.Add(mguiStaticModuleDescription);
        Controls.Add(mguiStaticModuleAuthor);
        Controls.Add(mguiRunForwardStatic);
        Controls.Add(mguiRunForward);
        Controls.Add(mguiRunBackwardStatic);
        Controls.Add(mguiRunBackward);
        Controls.Add(mguiStrafeLeftStatic);
        Controls.Add(mguiStrafeLeft);
        Controls.Add(mguiStrafeRightStatic);
        Controls.Add(mguiStrafeRight);
        Controls.Add(mguiJumpStatic);
        Controls.Add(mguiJump);
        Controls.Add(mguiFireStatic);
        Controls.Add(mguiFire);
        Controls.Add(mguiAltFireStatic);
        Controls.Add(mguiAltFire);
        Controls.Add(mguiThirdFireStatic);
        Controls.Add(mguiThirdFire);
        Controls.Add(mguiReloadStatic);
        Controls.Add(mguiReload);
        Controls.Add(mguiCrouchStatic);
        Controls.Add(mguiCrouch);
        Controls.Add(mguiThrowGrenadeStatic);
        Controls.Add(mguiThrowGrenade);
        Controls.Add(mguiPsiPushStatic);
        Controls.Add(mguiPsiPush);
        Controls.Add(mguiPsiPullStatic);
        Controls.Add(mguiPsiPull);
        Controls.Add(mguiActivateStatic);
        Controls.Add(mguiActivate);
        Controls.Add(mguiCameraToggleStatic);
        Controls.Add(mguiCameraToggle);
        Controls.Add(mguiChatStatic);
        Controls.Add(mguiChat);
        Controls.Add(mguiTeamChatStatic);
        Controls.Add(mguiTeamChat);
        Controls.Add(mguiRunStatic);
        Controls.Add(mguiRun);
        Controls.Add(mguiProxMineStatic);
        Controls.Add(mguiProxMine);
        Controls.Add(mguiDropFlagStatic);
        Controls.Add(mguiDropFlag);
        Controls.Add(mguiSuicideStatic);
        Controls.Add(mguiSuicide);
        Controls.Add(mguiPullUpFactorStatic);
        Controls.Add(mguiPullUpFactor);
        Controls.Add(mguiPullDownFactorStatic);
        Controls.Add(mguiPullDownFactor);
        Controls.Add(mguiSaveInputConfig);
        Controls.Add(mguiPhysXRestart);
        Controls.Add(mguiFluidsRestart);
        Controls.Add(mguiClothsRestart);
        EnableCaption = false;
        EnableMouseInput = false;
        Location = new Point(0, 0);
        Size = new Size(455, 340);
        Text = "Game Options";
    }
}

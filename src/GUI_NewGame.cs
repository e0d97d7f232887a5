/*
 * Builds the new-game panel of the main menu. It has a list of maps and recordings, buttons that
 * host or start a local map, a box and button to join a typed address, a list of servers found on
 * the network, and match-type and bot options. The constructor fills these controls from the
 * config files and the map folders, after InitializeComponent has created them and added them to
 * GUI_MainMenu.MainMenu. The option handlers write each change to both MConfigFile.ModuleConfig
 * and GamePrefs.Instance so the two stay matched. UpdateFadeIn and UpdateFadeOut are called
 * repeatedly to move per-control counters up or down, and a control is shown only while its
 * counter is above zero; the nested FoundServer class keeps ServerList in step with an enumeration
 * pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using ScriptingSystem;

/// <summary>
/// The controls live in the main menu dialog's Controls collection, not in this one; this class
/// keeps references to them and drives their state.
/// </summary>
public class GUI_NewGame : MGUIDialog
{    
	private MGUIListBox MapsList;
	/// <summary>
	/// Each entry's item data is a FoundServer ID; in this code, entries are added and removed only
	/// by FoundServer.
	/// </summary>
	private MGUIListBox ServerList;
	
	private MGUIEditBox mguiEditBox1;
	private MGUIPictureButton mguiButton1;
	private MGUIPictureButton mguiButton2;
	private MGUIPictureButton mguiButton3;
	private MGUIPictureButton mguiButton4;
    private MGUIPictureLabel mguiStaticMultiplayerOptionsText;
    private MGUICheckBox mguiUseBotsInMultiplayer;
    private MGUIComboBox mguiComboBox1;
    private MGUITextBox mguiStaticMultiplayerOptionsBorder;
    /// <summary>
    /// Indexed by MULTIPLAYER_OPTIONS; the three boxes act as one choice, and their handlers keep
    /// it that way.
    /// </summary>
    private MGUICheckBox[] mguiMultiplayerOptions = { new MGUICheckBox(), new MGUICheckBox(), new MGUICheckBox() };
    private int iChecked;

	public bool Visible;
    public static string ClassName = "GUI_NewGame";
    static bool HasCached = false;
    /// <summary>
    /// These initializers use ClassName, which is declared above them; static fields initialize in
    /// text order, so moving ClassName below them would pass null as the class name.
    /// </summary>
    static MSound StaticMouseEnterSound = MPrecacher.PrecacheSound(ClassName, "Menu_hover1.wav", true);
    static MSound StaticMouseLeaveSound = MPrecacher.PrecacheSound(ClassName, "Menu_hover2.wav", true);
    static MSound StaticSelectedSound = MPrecacher.PrecacheSound(ClassName, "Menu_click2.wav", true);
    static MSound StaticLoadGame = MPrecacher.PrecacheSound(ClassName, "Menu_launch.wav", true);
    static MSound StaticKeyPressSound = MPrecacher.PrecacheSound(ClassName, "Menu_type1b.wav", true);
    static MSound StaticDeselectedSound = MPrecacher.PrecacheSound(ClassName, "Menu_click3.wav", true);
    static MSound StaticDropDownSound = MPrecacher.PrecacheSound(ClassName, "Menu_dropdown1.wav", true);

    /// <summary>
    /// Suffix appended to recording entries in MapsList; the start buttons test for it to choose
    /// playback over a map, then strip it off before adding ".rec".
    /// </summary>
    string GameRecordingText = " [Game Recording]";
    /// <summary>
    /// Created at field initialization, before the constructor body runs, so InitializeComponent
    /// can hand them to SetTexture and the constructor then loads image data into the same objects.
    /// </summary>
    MTexture NewGame_BeginGame = new MTexture();
    MTexture NewGame_BeginGameGlow = new MTexture();
    MTexture NewGame_BeginHost = new MTexture();
    MTexture NewGame_BeginHostGlow = new MTexture();
    MTexture NewGame_JoinServer = new MTexture();
    MTexture NewGame_JoinServerGlow = new MTexture();
    MTexture NewGame_JoinLanGame = new MTexture();
    MTexture NewGame_JoinLanGameGlow = new MTexture();

    /// <summary>
    /// Fade counters, one per control group, starting staggered so the groups appear one after
    /// another. A control is visible only while its counter is above 0, and above 255 it uses a
    /// fixed resting alpha.
    /// </summary>
    float BeginGame_Alpha = -150;
    float BeginHost_Alpha = 0;
    float MapList_Alpha = -300;
    float MultiplayerOptions_Alpha = -450;
    float JoinServer_Alpha = -600;
    float IpBox_Alpha = -750;
    float BeginGameServer_Alpha = -900;
    float ServerList_Alpha = -1050;
    /// <summary>
    /// Added or removed per update, scaled by MHelpers.DeltaTime; a counter at -300 needs 300/2600,
    /// about 0.115 DeltaTime units, to reach 0.
    /// </summary>
    const float TabIntroSpeed = 2600;
    const float TabOutroSpeed = 2600;

    /// <summary>
    /// HasCached keeps MPrecacher.Precache running for this class until it reports success; after
    /// that each call does nothing.
    /// </summary>
    public static void Precache()
    {
        if (HasCached == false)
            HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    public GUI_NewGame()
    {
        Precache();
        Visible = false;

        // Must run before the config reads below, because it creates the controls they fill.
        InitializeComponent();

        // Replaces the default address set in InitializeComponent with the last stored server.
        mguiEditBox1.Text = MConfigFile.MainConfig.GetString("LastServer");

        // Setup multiplayer options
        bool TeamGame = MConfigFile.ModuleConfig.GetBool("TeamGame");
        bool CTFGame = MConfigFile.ModuleConfig.GetBool("CTFGame");
        // A CTF setting wins over TeamGame: only the CTF box is checked, and TeamGame is cleared
        // in both config and prefs so the two flags are not both true. With neither flag set,
        // Deathmatch is checked.
        if (CTFGame == true)
        {
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Checked = true;
            MConfigFile.ModuleConfig.SetBool("TeamGame", false);
            GamePrefs.Instance.TeamGame = false;
        }
        else
        {
            if (TeamGame == true)
                mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Checked = true;
            else
                mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Checked = true;
        }

        mguiUseBotsInMultiplayer.Checked = MConfigFile.ModuleConfig.GetBool("BotsInMultiplayer");
        // Selects the entry whose data equals the stored int, which matches the Difficulty values
        // given to AddItem.
        mguiComboBox1.SetSelectedByData(MConfigFile.ModuleConfig.GetInt("BotDifficulty"));

        //-----------------
        //-- Recordings

        ArrayList Files = MHelpers.EnumerateFiles(MConfigFile.MainConfig.GetString("SearchPath") + "\\" +
            MHelpers.GameModuleName + @"\Recordings\", ".rec", 1);
        // Recordings are added first, so when any exist, SelectedIndex 0 below picks a recording.
        // Names containing "_unlisted" are skipped, and the shown name is the file name without
        // extension plus the recording suffix.
        foreach (string file in Files)
            if (file.LastIndexOf("_unlisted") == -1)
                MapsList.AddItem(file.Substring(0, file.LastIndexOf(".")) + GameRecordingText);

        //-----------------
        //-- Maps

        ArrayList Dirs = MHelpers.EnumerateDirectories(MConfigFile.MainConfig.GetString("SearchPath") + @"\maps\", 3 /* Full path without ext */);
        // Maps come from three scans: .xml under SearchPath\maps\, .xml under the module's maps
        // folder, then .reb under the module's maps folder. A folder is skipped if its path
        // contains "_unlisted" or it holds unlisted.txt, and files whose name contains
        // "Autorecover" are left out.
        foreach (string dir in Dirs)
        {
            if (dir.LastIndexOf("_unlisted") == -1)
            {
                if (System.IO.File.Exists(dir + "unlisted.txt") == false) // don't list this map in the allow list
                {
                    ArrayList mapFiles = MHelpers.EnumerateFiles(dir, ".xml", 1);

                    // Substring(0, LastIndexOf(".")) drops the extension, so "Arena.xml" becomes
                    // "Arena"; a name with no dot would give Substring(0, -1), which throws.
                    foreach (string file in mapFiles)
                        if (file.Contains("Autorecover") == false)
                            MapsList.AddItem(file.Substring(0, file.LastIndexOf(".")));
                }
            }
        }

        Dirs = MHelpers.EnumerateDirectories(MConfigFile.MainConfig.GetString("SearchPath") + @"\" + 
            MHelpers.GameModuleName + @"\maps\", 3 /* Full path without ext */);
        foreach (string dir in Dirs)
        {
            if (dir.LastIndexOf("_unlisted") == -1)
            {
                if (System.IO.File.Exists(dir + "unlisted.txt") == false) // don't list this map in the allow list
                {
                    ArrayList mapFiles = MHelpers.EnumerateFiles(dir, ".xml", 1);

                    foreach (string file in mapFiles)
                        if (file.Contains("Autorecover") == false)
                            MapsList.AddItem(file.Substring(0, file.LastIndexOf(".")));
                }
            }
        }

        Dirs = MHelpers.EnumerateDirectories(MConfigFile.MainConfig.GetString("SearchPath") + @"\" +
            MHelpers.GameModuleName + @"\maps\", 3 /* Full path without ext */);
        foreach (string dir in Dirs)
        {
            if (dir.LastIndexOf("_unlisted") == -1)
            {
                if (System.IO.File.Exists(dir + "unlisted.txt") == false) // don't list this map in the allow list
                {
                    ArrayList mapFiles = MHelpers.EnumerateFiles(dir, ".reb", 1);

                    foreach (string file in mapFiles)
                        if (file.Contains("Autorecover") == false)
                            MapsList.AddItem(file.Substring(0, file.LastIndexOf(".")));
                }
            }
        }

        MapsList.Location = MapsList.Location;
        MapsList.Size = MapsList.Size;
        // The start buttons read SelectedItemText from this selection and do nothing when it is
        // empty.
        MapsList.SelectedIndex = 0;

        NewGame_BeginGame.Load("NewGame_BeginGame.dds");
        NewGame_BeginGameGlow.Load("NewGame_BeginGameGlow.dds");
        NewGame_BeginHost.Load("NewGame_BeginHost.dds");
        NewGame_BeginHostGlow.Load("NewGame_BeginHostGlow.dds");
        NewGame_JoinServer.Load("NewGame_JoinServer.dds");
        NewGame_JoinServerGlow.Load("NewGame_JoinServerGlow.dds");
        NewGame_JoinLanGame.Load("NewGame_JoinLanGame.dds");
        NewGame_JoinLanGameGlow.Load("NewGame_JoinLanGameGlow.dds");
    }

    /// <summary>
    /// Values are indices into mguiMultiplayerOptions.
    /// </summary>
    private enum MULTIPLAYER_OPTIONS
    {
        DEATHMATCH = 0,
        TEAMMATCH = 1,
        CTF = 2
    };

    /// <summary>
    /// Sets each control's sounds, layout, fonts and handlers, then applies the enabled state from
    /// Visible. When called from the constructor, Visible is still false at that point.
    /// </summary>
    private void InitializeComponent()
    {
       uint OCRA12 = GUI_MainMenu.MainMenu.AddFont("OCR A Extended", 12);
       uint OCRAExt14 = GUI_MainMenu.MainMenu.AddFont("OCR A Extended", 14);

        MapsList = new MGUIListBox();
        ServerList = new MGUIListBox();
        mguiEditBox1 = new MGUIEditBox();
        mguiButton1 = new MGUIPictureButton();
        mguiButton2 = new MGUIPictureButton();
        mguiButton3 = new MGUIPictureButton();
        mguiButton4 = new MGUIPictureButton();
        mguiMultiplayerOptions[0].Checked = false;
        mguiMultiplayerOptions[1].Checked = false;
        mguiMultiplayerOptions[2].Checked = false;

        mguiStaticMultiplayerOptionsBorder = new MGUITextBox();
        mguiStaticMultiplayerOptionsText = new MGUIPictureLabel();
        mguiUseBotsInMultiplayer = new MGUICheckBox();
        mguiComboBox1 = new MGUIComboBox();

        // Sounds

        MapsList.SetControlSoundVolume(0.5f);
        MapsList.SetSelectedSound(StaticSelectedSound);

        ServerList.UseControlSoundScheme(MapsList);

        mguiButton1.SetControlSoundVolume(0.5f);
        mguiButton1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiButton1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiButton1.SetSelectedSound(StaticLoadGame);

        mguiButton2.UseControlSoundScheme(mguiButton1);
        mguiButton3.UseControlSoundScheme(mguiButton1);
        mguiButton4.UseControlSoundScheme(mguiButton1);

        mguiEditBox1.SetControlSoundVolume(0.5f);
        mguiEditBox1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiEditBox1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiEditBox1.SetSelectedSound(StaticSelectedSound);
        mguiEditBox1.SetKeyPressSound(StaticKeyPressSound);

        foreach (MGUICheckBox box in mguiMultiplayerOptions)
            box.UseControlSoundScheme(mguiEditBox1);
        mguiUseBotsInMultiplayer.UseControlSoundScheme(mguiEditBox1);

        // Controls

        MapsList.ControlID = 2;
        MapsList.Location = new Point(560, 120);
        MapsList.SelectedIndex = 0;
        MapsList.Size = new Size(210, 100);

        MapsList.HAlignment = ScriptingSystem.HorizontalAlignment.Center;
        MapsList.OnSelectionChanged += new SSystem_ControlEvent(MapsList_OnSelectionChanged);
        MapsList.NormalFont = OCRA12;
        MapsList.NormalFontColor = MHelpers.ColorFromRGBA(160, 160, 160, 255);
        MapsList.SelectedFont = OCRA12;
        MapsList.SelectedFontColor = MHelpers.ColorFromRGBA(255, 255, 255, 255);

        mguiStaticMultiplayerOptionsText.ControlID = 14;
        mguiStaticMultiplayerOptionsText.Enabled = false;
        mguiStaticMultiplayerOptionsText.Location = new Point(650, 225);
        mguiStaticMultiplayerOptionsText.Size = new Size(113, 31);
        mguiStaticMultiplayerOptionsText.TextureFilename = "NewGame_MatchType.dds";
        mguiStaticMultiplayerOptionsText.Opacity = 0.7f;

        mguiStaticMultiplayerOptionsBorder.ControlID = 13;
        mguiStaticMultiplayerOptionsBorder.TextFont = OCRA12;
        mguiStaticMultiplayerOptionsBorder.Location = new Point(560, 250);
        mguiStaticMultiplayerOptionsBorder.Size = new Size(210, 100);
        mguiStaticMultiplayerOptionsBorder.Enabled = false;

        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].ControlID = 10;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Location = new Point(560, 274);
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Size = new Size(120, 30);
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Text = "Deathmatch";
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].TextFont = OCRA12;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].OnCheckedChanged +=
            new SSystem_ControlEvent(DeathMatchMultiplayerOptionsChanged);

        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].ControlID = 11;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Location = new Point(560, 299);
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Size = new Size(140, 30);
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Text = "Team Deathmatch";
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].TextFont = OCRA12;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].OnCheckedChanged +=
            new SSystem_ControlEvent(TeamMultiplayerOptionsChanged);

        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].ControlID = 12;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Location = new Point(560, 324);
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Size = new Size(140, 30);
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Text = "Capture the Flag";
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].TextFont = OCRA12;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].OnCheckedChanged +=
            new SSystem_ControlEvent(CTFMultiplayerOptionsChanged);

        mguiUseBotsInMultiplayer.ControlID = 99;
        mguiUseBotsInMultiplayer.Location = new Point(560, 246);
        mguiUseBotsInMultiplayer.Size = new Size(136, 30);
        mguiUseBotsInMultiplayer.Text = "Use Kynapse Bots";
        mguiUseBotsInMultiplayer.TextFont = OCRA12;
        mguiUseBotsInMultiplayer.OnCheckedChanged += new SSystem_ControlEvent(BotsInMultiplayerChanged);

        mguiComboBox1.ControlID = 124;
        mguiComboBox1.Location = new Point(698, 251);
        mguiComboBox1.Size = new Size(70, 20);
        mguiComboBox1.TextFont = OCRA12;
        mguiComboBox1.SetTextColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(180, 180, 180, 255));
        mguiComboBox1.SetTextColor(MGUIControlState.ListFocus, MHelpers.FullBrightColor);
        mguiComboBox1.SelectedItemFont = OCRA12;
        mguiComboBox1.ItemFont = OCRA12;
        mguiComboBox1.SetItemFontColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(160, 160, 160, 255));
        mguiComboBox1.DropHeight = 30;
        mguiComboBox1.OnSelectionChanged += new SSystem_ControlEvent(BotsDifficultyChanged);

        mguiComboBox1.AddItem("Easy", (int)Difficulty.Easy);
        mguiComboBox1.AddItem("Medium", (int)Difficulty.Medium);
        mguiComboBox1.AddItem("Hard", (int)Difficulty.Hard);

        mguiComboBox1.Location = mguiComboBox1.Location;
        mguiComboBox1.Size = mguiComboBox1.Size;

        // Sounds

        mguiComboBox1.SetControlSoundVolume(0.75f);
        mguiComboBox1.SetMouseEnterSound(StaticMouseEnterSound);
        mguiComboBox1.SetMouseLeaveSound(StaticMouseLeaveSound);
        mguiComboBox1.SetSelectedSound(StaticSelectedSound);
        mguiComboBox1.SetDropDownSound(StaticDropDownSound);
        mguiComboBox1.SetDeselectedSound(StaticDeselectedSound);
        
        mguiEditBox1.ControlID = 4;
        mguiEditBox1.Location = new Point(622, 380);
        mguiEditBox1.Size = new Size(140, 30);
        mguiEditBox1.Text = "192.168.0.1";
        mguiEditBox1.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, 255);
        mguiEditBox1.TextFont = OCRAExt14;
        mguiEditBox1.SelectedTextColor = MHelpers.FullBrightColor;
        mguiEditBox1.SelectedBackColor = MHelpers.ColorFromRGBA(100,100,100,160);
        mguiEditBox1.CaretColor = MHelpers.ColorFromRGBA(140, 140, 140, 160);
        mguiEditBox1.OnTextChanged += new SSystem_ControlEvent(mguiEditBox1_OnTextChanged);

        mguiButton1.ControlID = 5;
        mguiButton1.Location = new Point(650, 355);
        mguiButton1.Size = new Size(113, 31);
        mguiButton1.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255, 255, 255, 180));
        mguiButton1.SetTextureColor(MGUIControlState.ListFocus, MHelpers.ColorFromRGBA(220, 220, 220, 255));
        mguiButton1.SetTextureColor(MGUIControlState.Focus, MHelpers.ColorFromRGBA(255, 255, 255, 255));
        mguiButton1.SetTexture(MGUIControlState.Normal, NewGame_JoinServer, 113, 31);
        mguiButton1.SetTexture(MGUIControlState.ListFocus, NewGame_JoinServerGlow, 113, 31);
        mguiButton1.SetTexture(MGUIControlState.Focus, NewGame_JoinServerGlow, 113, 31);
        mguiButton1.OnClick += new SSystem_ControlEvent(mguiButton1_OnClick);

        mguiButton2.ControlID = 6;
        mguiButton2.Location = new Point(570, 90);
        mguiButton2.Size = new Size(106, 31);
        mguiButton2.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255, 255, 255, 180));
        mguiButton2.SetTextureColor(MGUIControlState.ListFocus, MHelpers.ColorFromRGBA(220, 220, 220, 255));
        mguiButton2.SetTextureColor(MGUIControlState.Focus, MHelpers.ColorFromRGBA(255, 255, 255, 255));
        mguiButton2.SetTexture(MGUIControlState.Normal, NewGame_BeginHost, 106, 31);
        mguiButton2.SetTexture(MGUIControlState.ListFocus, NewGame_BeginHostGlow, 106, 31);
        mguiButton2.SetTexture(MGUIControlState.Focus, NewGame_BeginHostGlow, 106, 31);
        mguiButton2.OnClick += new SSystem_ControlEvent(mguiButton2_OnClick);

        mguiButton3.ControlID = 7;
        mguiButton3.Location = new Point(660, 90);
        mguiButton3.Size = new Size(106, 31);
        mguiButton3.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255, 255, 255, 180));
        mguiButton3.SetTextureColor(MGUIControlState.ListFocus, MHelpers.ColorFromRGBA(220, 220, 220, 255));
        mguiButton3.SetTextureColor(MGUIControlState.Focus, MHelpers.ColorFromRGBA(255, 255, 255, 255));
        mguiButton3.SetTexture(MGUIControlState.Normal, NewGame_BeginGame, 106, 31);
        mguiButton3.SetTexture(MGUIControlState.ListFocus, NewGame_BeginGameGlow, 106, 31);
        mguiButton3.SetTexture(MGUIControlState.Focus, NewGame_BeginGameGlow, 106, 31);
        mguiButton3.OnClick += new SSystem_ControlEvent(mguiButton3_OnClick);

        mguiButton4.ControlID = 8;
        mguiButton4.Location = new Point(640, 433);
        mguiButton4.Size = new Size(118, 23);
        mguiButton4.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255, 255, 255, 180));
        mguiButton4.SetTextureColor(MGUIControlState.ListFocus, MHelpers.ColorFromRGBA(220, 220, 220, 255));
        mguiButton4.SetTextureColor(MGUIControlState.Focus, MHelpers.ColorFromRGBA(255, 255, 255, 255));
        mguiButton4.SetTexture(MGUIControlState.Normal, NewGame_JoinLanGame, 118, 23);
        mguiButton4.SetTexture(MGUIControlState.ListFocus, NewGame_JoinLanGameGlow, 118, 23);
        mguiButton4.SetTexture(MGUIControlState.Focus, NewGame_JoinLanGameGlow, 118, 23);
        mguiButton4.OnClick += new SSystem_ControlEvent(mguiButton4_OnClick);

        ServerList.ControlID = 9;
        ServerList.Location = new Point(510, 455);
        ServerList.SelectedIndex = 0;
        ServerList.Size = new Size(260, 100);
        ServerList.HAlignment = ScriptingSystem.HorizontalAlignment.Center;
        ServerList.NormalFont = OCRA12;
        ServerList.NormalFontColor = MHelpers.ColorFromRGBA(160, 240, 160, 255);
        ServerList.SelectedFont = OCRA12;
        ServerList.SelectedFontColor = MHelpers.ColorFromRGBA(240, 255, 160, 255);
        ServerList.OnItemDBClicked += new SSystem_ControlEvent(serverList_OnItemDBClicked);

        // Add the controls
        MGUIDialog mainMenu = GUI_MainMenu.MainMenu;

        mainMenu.Controls.Add(MapsList);
        mainMenu.Controls.Add(mguiEditBox1);
        mainMenu.Controls.Add(mguiButton1);
        mainMenu.Controls.Add(mguiButton2);
        mainMenu.Controls.Add(mguiButton3);
        mainMenu.Controls.Add(mguiButton4);
        mainMenu.Controls.Add(ServerList);
        mainMenu.Controls.Add(mguiStaticMultiplayerOptionsText);
        mainMenu.Controls.Add(mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH]);
        mainMenu.Controls.Add(mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH]);
        mainMenu.Controls.Add(mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF]);
        mainMenu.Controls.Add(mguiUseBotsInMultiplayer);
        mainMenu.Controls.Add(mguiComboBox1);
        mainMenu.Controls.Add(mguiStaticMultiplayerOptionsBorder);

        UpdateVisibleState();
    }

    /// <summary>
    /// Joins the address typed in mguiEditBox1, passing the text as-is; an empty box does nothing.
    /// </summary>
    private void mguiButton1_OnClick(MGUIControl Control)
    {
        if (mguiEditBox1.Text.Length > 0)
        {
            GameState.HideTeamSelect();
            MClient.Connect(mguiEditBox1.Text);
        }
    }

    /// <summary>
    /// The three match-type handlers act like radio buttons. Checking one clears the other two and
    /// writes TeamGame and CTFGame to config and prefs; unchecking the current one checks it again,
    /// so one box stays checked. CTF sets CTFGame true and TeamGame false.
    /// </summary>
    void CTFMultiplayerOptionsChanged(MGUIControl Control)
    {
        if (((MGUICheckBox)Control).Checked == true)
        {
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Checked = false;
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Checked = false;
            MConfigFile.ModuleConfig.SetBool("TeamGame", false);
            MConfigFile.ModuleConfig.SetBool("CTFGame", true);
            GamePrefs.Instance.CTFGame = true;
            GamePrefs.Instance.TeamGame = false;
        }
        else
        {
            ((MGUICheckBox)Control).Checked = true;
        }
    }

    /// <summary>
    /// Deathmatch clears both TeamGame and CTFGame.
    /// </summary>
    void DeathMatchMultiplayerOptionsChanged(MGUIControl Control)
    {
        if (((MGUICheckBox)Control).Checked == true)
        {
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Checked = false;
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Checked = false;
            MConfigFile.ModuleConfig.SetBool("TeamGame", false);
            MConfigFile.ModuleConfig.SetBool("CTFGame", false);
            GamePrefs.Instance.CTFGame = false;
            GamePrefs.Instance.TeamGame = false;
        }
        else
        {
            ((MGUICheckBox)Control).Checked = true;
        }
    }

    /// <summary>
    /// SelectedItemData is the Difficulty value given to AddItem; it is stored as an int under
    /// BotDifficulty, which the constructor reads back.
    /// </summary>
    void BotsDifficultyChanged(MGUIControl Control)
    {
        MConfigFile.ModuleConfig.SetInt("BotDifficulty", ((MGUIComboBox)Control).SelectedItemData);
        GamePrefs.Instance.BotDifficulty = ((MGUIComboBox)Control).SelectedItemData;
    }

    void BotsInMultiplayerChanged(MGUIControl Control)
    {
        MConfigFile.ModuleConfig.SetBool("BotsInMultiplayer", ((MGUICheckBox)Control).Checked);
        GamePrefs.Instance.BotsInMultiplayer = ((MGUICheckBox)Control).Checked;
    }

    /// <summary>
    /// Team Deathmatch sets TeamGame true and CTFGame false.
    /// </summary>
    void TeamMultiplayerOptionsChanged(MGUIControl Control)
    {
        if (((MGUICheckBox)Control).Checked == true)
        {
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Checked = false;
            mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Checked = false;
            MConfigFile.ModuleConfig.SetBool("TeamGame", true);
            MConfigFile.ModuleConfig.SetBool("CTFGame", false);
            GamePrefs.Instance.CTFGame = false;
            GamePrefs.Instance.TeamGame = true;
        }
        else
        {
            ((MGUICheckBox)Control).Checked = true;
        }
    }

    /// <summary>
    /// Host button. An entry with the recording suffix is played through MClient.Connect with
    /// ".rec". Otherwise the name plus ".xml" is looked up in "Maps", and if found and compatible
    /// it starts with NewMap(..., true) and returns. When the .xml is missing, or incompatible
    /// after the message box, the name plus ".reb" is tried; if neither resolves, nothing starts.
    /// </summary>
    void mguiButton2_OnClick(MGUIControl Control)
    {
        string Selected = this.MapsList.SelectedItemText;

        if (Selected.Length > 0)
        {
            // Runs before the lookup, so it runs even when no map is found.
            MakeHidden();

            if (Selected.Contains(GameRecordingText) == false)
            {
                Selected += ".xml";

                // Selected is passed by ref, so after the call it holds whatever findMedia wrote
                // back, and that value is what IsCompatibleWithGameModule and NewMap receive.
                if (MHelpers.findMedia(ref Selected, "Maps"))
                {
                    if (MHelpers.IsCompatibleWithGameModule(Selected, MHelpers.GameModuleName) == true)
                    {
                        GameState.HideTeamSelect();
                        this.MakeHidden();
                        
                        MServer.NewMap(Selected, true);
                        return;
                    }
                    else
                    {
                        MGUISystem.DisplayMessageBox("Can't load map", "Map is incompatible with game module: " +
                            MHelpers.GameModuleName, 0);
                    }	
                }

                // Rebuilt from the list text because findMedia may have changed Selected.
                Selected = this.MapsList.SelectedItemText + ".reb";

                if (MHelpers.findMedia(ref Selected, "Maps"))
                {
                    GameState.HideTeamSelect();
                    this.MakeHidden();
                    
                    MServer.NewMap(Selected, true);
                }
            }
            else
            {
                GameState.HideTeamSelect();
                MakeHidden();
                MClient.Connect(Selected.Replace(GameRecordingText, "") + ".rec");
            }
        }

    }

    void mguiEditBox1_OnTextChanged(MGUIControl Control)
    {

    }

    /// <summary>
    /// Same flow as the host button, but it passes false to MServer.NewMap and hides the dialog
    /// only when a map or recording is about to start.
    /// </summary>
    void mguiButton3_OnClick(MGUIControl Control)
    {
        string Selected = this.MapsList.SelectedItemText;

        if (Selected.Length > 0)
        {
            if (Selected.Contains(GameRecordingText) == false)
            {
                Selected += ".xml";

                if (MHelpers.findMedia(ref Selected, "Maps"))
                {
                    if (MHelpers.IsCompatibleWithGameModule(Selected, MHelpers.GameModuleName) == true)
                    {
                        GameState.HideTeamSelect();
                        this.MakeHidden();

                        MServer.NewMap(Selected, false);
                        return;
                    }
                    else
                    {
                        MGUISystem.DisplayMessageBox("Can't load map", "Map is incompatible with game module: " +
                            MHelpers.GameModuleName, 0);
                    }
                }

                Selected = this.MapsList.SelectedItemText + ".reb";

                if (MHelpers.findMedia(ref Selected, "Maps"))
                {
                    GameState.HideTeamSelect();
                    this.MakeHidden();

                    MServer.NewMap(Selected, false);
                }
            }
            else
            {
                GameState.HideTeamSelect();
                MakeHidden();
                MClient.Connect(Selected.Replace(GameRecordingText, "") + ".rec");
            }
        }
    }

    /// <summary>
    /// Server IDs start at 1, so data 0 means no server entry is selected. GetIPForServerID returns
    /// "" for an ID no longer in FoundServers.
    /// </summary>
    void mguiButton4_OnClick(MGUIControl Control)
    {
        if (ServerList.SelectedItemData != 0)
        {
            GameState.HideTeamSelect();
            MClient.Connect(FoundServer.GetIPForServerID(ServerList.SelectedItemData));
        }
    }

    /// <summary>
    /// Double-clicking a server entry joins it, the same as the join button.
    /// </summary>
    void serverList_OnItemDBClicked(MGUIControl Control)
    {
        if (ServerList.SelectedItemData != 0)
        {
            GameState.HideTeamSelect();
            MClient.Connect(FoundServer.GetIPForServerID(ServerList.SelectedItemData));
        }
    }

    #region TabControlTransitions

    /// <summary>
    /// Each call raises every counter by TabIntroSpeed * DeltaTime, caps it at 300, then applies
    /// it. From the initial values with DeltaTime 0.02 the step is 52: BeginHost (0) shows on the
    /// first call, while ServerList (-1050) needs 21 calls to pass 0.
    /// </summary>
    public void UpdateFadeIn()
    {
        BeginHost_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (BeginHost_Alpha > 300) BeginHost_Alpha = 300;

        BeginGame_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (BeginGame_Alpha > 300) BeginGame_Alpha = 300;

        MapList_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (MapList_Alpha > 300) MapList_Alpha = 300;

        JoinServer_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (JoinServer_Alpha > 300) JoinServer_Alpha = 300;

        IpBox_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (IpBox_Alpha > 300) IpBox_Alpha = 300;

        BeginGameServer_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (BeginGameServer_Alpha > 300) BeginGameServer_Alpha = 300;

        ServerList_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (ServerList_Alpha > 300) ServerList_Alpha = 300;

        MultiplayerOptions_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
        if (MultiplayerOptions_Alpha > 300) MultiplayerOptions_Alpha = 300;

        SetButtonAlpha(mguiButton2, BeginHost_Alpha);
        SetButtonAlpha(mguiButton3, BeginGame_Alpha);
        SetButtonAlpha(mguiButton1, JoinServer_Alpha);
        SetListAlpha(MapsList, MapList_Alpha);
        SetEditBoxAlpha(mguiEditBox1, IpBox_Alpha);
        SetButtonAlpha(mguiButton4, BeginGameServer_Alpha);
        SetListAlpha(ServerList, ServerList_Alpha);
        foreach (MGUICheckBox box in mguiMultiplayerOptions)
            SetMultiPlayerOptionsAlpha(box, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiUseBotsInMultiplayer, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiComboBox1, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiStaticMultiplayerOptionsBorder, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiStaticMultiplayerOptionsText, MultiplayerOptions_Alpha);
    }

    /// <summary>
    /// Lowers each counter and clamps it at its own floor; the floors become the starting points of
    /// the next fade-in, so they set its order. When all counters start at 300 they reach 0 and
    /// hide together after about 0.115 DeltaTime units.
    /// </summary>
    public void UpdateFadeOut()
    {
        BeginHost_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (BeginHost_Alpha < 0) BeginHost_Alpha = 0;

        BeginGame_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (BeginGame_Alpha < -150) BeginGame_Alpha = -150;

        MapList_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (MapList_Alpha < -300) MapList_Alpha = -300;

        JoinServer_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (JoinServer_Alpha < -1050) JoinServer_Alpha = -1050;

        IpBox_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (IpBox_Alpha < -600) IpBox_Alpha = -600;

        BeginGameServer_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (BeginGameServer_Alpha < -750) BeginGameServer_Alpha = -750;

        ServerList_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (ServerList_Alpha < -900) ServerList_Alpha = -900;

        MultiplayerOptions_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
        if (MultiplayerOptions_Alpha < -450) MultiplayerOptions_Alpha = -450;

        SetButtonAlpha(mguiButton2, BeginHost_Alpha);
        SetButtonAlpha(mguiButton3, BeginGame_Alpha);
        SetButtonAlpha(mguiButton1, JoinServer_Alpha);
        SetListAlpha(MapsList, MapList_Alpha);
        SetEditBoxAlpha(mguiEditBox1, IpBox_Alpha);
        SetButtonAlpha(mguiButton4, BeginGameServer_Alpha);
        SetListAlpha(ServerList, ServerList_Alpha);
        foreach (MGUICheckBox box in mguiMultiplayerOptions)
            SetMultiPlayerOptionsAlpha(box, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiUseBotsInMultiplayer, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiComboBox1, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiStaticMultiplayerOptionsBorder, MultiplayerOptions_Alpha);
        SetMultiPlayerOptionsAlpha(mguiStaticMultiplayerOptionsText, MultiplayerOptions_Alpha);
    }

    /// <summary>
    /// Only toggles Visible: shown when fAlpha is above 0, hidden otherwise.
    /// </summary>
    void SetMultiPlayerOptionsAlpha(MGUIControl box, float fAlpha)
    {
        if (fAlpha > 0)
        {
            int iAlpha = (int)fAlpha;
            if (iAlpha > 255) iAlpha = 200;

            box.Visible = true;
        }
        else
        {
            box.Visible = false;
        }
    }

    /// <summary>
    /// For 0 &lt; fAlpha ≤ 255 the text colors take (int)fAlpha as alpha; above 255 they use 200.
    /// For example, 120.7 gives 120 and 280 gives 200.
    /// </summary>
    void SetEditBoxAlpha(MGUIEditBox box, float fAlpha)
    {
        if (fAlpha > 0)
        {
            int iAlpha = (int)fAlpha;
            if (iAlpha > 255) iAlpha = 200;

            box.TextColor = MHelpers.ColorFromRGBA(200, 200, 200, iAlpha);
            box.SelectedTextColor = MHelpers.ColorFromRGBA(255, 255, 255, iAlpha);
            box.Visible = true;
        }
        else
        {
            box.Visible = false;
        }
    }

    /// <summary>
    /// Keeps each font color's RGB and replaces only its alpha, with the same 200 resting value
    /// above 255.
    /// </summary>
    void SetListAlpha(MGUIListBox list, float fAlpha)
    {
        if (fAlpha > 0)
        {
            int iAlpha = (int)fAlpha;
            if (iAlpha > 255) iAlpha = 200;

            list.NormalFontColor = MHelpers.ColorSetAlpha(list.NormalFontColor, iAlpha);
            list.SelectedFontColor = MHelpers.ColorSetAlpha(list.SelectedFontColor, iAlpha);
            list.Visible = true;
        }
        else
        {
            list.Visible = false;
        }
    }

    /// <summary>
    /// Sets the Normal and Disabled tints. Above 255 the alpha is 180, the same Normal tint
    /// InitializeComponent sets, so a finished fade-in leaves the button as first styled.
    /// </summary>
    void SetButtonAlpha(MGUIPictureButton button, float fAlpha)
    {
        if (fAlpha > 0)
        {
            int iAlpha = (int)fAlpha;
            if (iAlpha > 255) iAlpha = 180;

            button.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255, 255, 255, iAlpha));
            button.SetTextureColor(MGUIControlState.Disabled, MHelpers.ColorFromRGBA(255, 255, 255, iAlpha));
            button.Visible = true;
        }
        else
        {
            button.Visible = false;
        }
    }

    #endregion

    void MapsList_OnSelectionChanged(MGUIControl Control)
    {
    }



    /// <summary>
    /// Sets only Enabled from Visible; showing and hiding are left to the fade functions.
    /// </summary>
    protected void UpdateVisibleState()
    {
        MapsList.Enabled = Visible;
        mguiEditBox1.Enabled = Visible;
        mguiButton1.Enabled = Visible;
        mguiButton2.Enabled = Visible;
        mguiButton3.Enabled = Visible;
        mguiButton4.Enabled = Visible;
        ServerList.Enabled = Visible;

        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.DEATHMATCH].Enabled = Visible;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.TEAMMATCH].Enabled = Visible;
        mguiMultiplayerOptions[(int)MULTIPLAYER_OPTIONS.CTF].Enabled = Visible;
        mguiUseBotsInMultiplayer.Enabled = Visible;
        mguiComboBox1.Enabled = Visible;
    }

    /// <summary>
    /// Visible is set first because UpdateVisibleState reads it.
    /// </summary>
    public override void MakeVisible()
    {
        Visible = true;
        UpdateVisibleState();
        MapsList_OnSelectionChanged(null);
    }

    /// <summary>
    /// Re-applies every control's enabled state from the current Visible value.
    /// </summary>
    public override void MakeHidden()
    {
        UpdateVisibleState();
    }

    // Keeps a list of all the multiplayer servers that were found
    public class FoundServer
    {
        /// <summary>
        /// Shared counter that each new instance pre-increments, so IDs run 1, 2, 3 and are never 0
        /// or reused within a run.
        /// </summary>
        static int ServerID;
        /// <summary>
        /// Mark for the enumeration pass: cleared by BeginServerEnumeration, set on creation or by
        /// ServerExists.
        /// </summary>
        bool Found = false;
        string ServerIP;
        string ServerInfo;
        int serverID;

        /// <summary>
        /// Private, so it is reached through AddFoundServer. It registers itself and inserts its
        /// info at the top of ServerList with its ID as item data. It reaches that list through
        /// GameState.Gui_MainMenu.DialogNewGame, so that dialog must already exist.
        /// </summary>
        FoundServer(string serverIP, string serverInfo)
        {
            ServerID++;
            serverID = ServerID;

            ServerIP = serverIP;
            ServerInfo = serverInfo;
            Found = true;

            FoundServers.Add(this);
            GameState.Gui_MainMenu.DialogNewGame.ServerList.InsertItem(0, ServerInfo, ServerID);
        }

        /// <summary>
        /// Removes the list entry by ID, then drops the instance from FoundServers.
        /// </summary>
        void Dispose()
        {
            GameState.Gui_MainMenu.DialogNewGame.ServerList.RemoveItemByData(serverID);
            FoundServers.Remove(this);
        }

        static List<FoundServer> FoundServers = new List<FoundServer>();

        /// <summary>
        /// Matches by exact IP string; a match also marks that server found, so the current pass
        /// keeps it.
        /// </summary>
        public static bool ServerExists(string serverIP)
        {
            foreach (FoundServer theServer in FoundServers)
                if (theServer.ServerIP == serverIP)
                {
                    theServer.Found = true;
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Adds a server once per IP; a repeat only refreshes its mark.
        /// </summary>
        public static void AddFoundServer(string serverIP, string serverInfo)
        {
            if (ServerExists(serverIP) == false)
                new FoundServer(serverIP, serverInfo);
        }

        /// <summary>
        /// Pass order: BeginServerEnumeration, AddFoundServer for each reply, then
        /// EndServerEnumeration. Servers not reported in between are removed at the end.
        /// </summary>
        public static void BeginServerEnumeration()
        {
            foreach (FoundServer theServer in FoundServers)
                theServer.Found = false;
        }

        /// <summary>
        /// Dispose removes the current element and shifts the next one into index i, so i-- makes
        /// the loop test that index again. With [A unmarked, B], A is removed at i=0, B moves to 0,
        /// and i returns to 0.
        /// </summary>
        public static void EndServerEnumeration()
        {
            for (int i = 0; i < FoundServers.Count; i++)
                if (FoundServers[i].Found == false)
                {
                    FoundServers[i].Dispose();
                    i--;
                }
        }

        /// <summary>
        /// Linear search that returns "" when no server has that ID.
        /// </summary>
        public static string GetIPForServerID(int theServerID)
        {
            foreach (FoundServer theServer in FoundServers)
                if (theServer.serverID == theServerID)
                    return theServer.ServerIP;

            return "";
        }
    }
}

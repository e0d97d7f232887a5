/*
 * Draws and drives the game's full-screen main menu: an animated backdrop, five top-level tabs,
 * staggered sub-buttons for the graphics and game option dialogs, and typed-out credits. The
 * constructor builds the controls and loads textures. OnRender then runs every frame: it animates
 * the backdrop, derives button and title alpha from SelectedTab and mouse-over state, fades the
 * sub-dialogs, and while the New Game dialog is open it polls for servers. Click handlers only
 * change SelectedTab, LastMenuOpen and which dialogs are visible or enabled, and OnRender turns
 * that state into visuals. Show and Hide are the entry points that pair with the team-select
 * screen and with player renaming.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using ScriptingSystem;



/// <summary>
/// Most visual state lives in instance fields that OnRender changes each frame, so handlers and
/// render calls meet only through those fields.
/// </summary>
public class GUI_MainMenu : MGUIDialog
{
	/// <summary>
	/// Declared before the static sound fields, so static initialization, which runs in textual
	/// order, has it set when they pass it to MPrecacher.
	/// </summary>
	public static string ClassName = "GUI_MainMenu";
	/// <summary>
	/// Keeps Precache from asking MPrecacher again once it has reported success.
	/// </summary>
	static bool HasCached = false;

	/// <summary>
	/// MPrecacher.Precache receives the current flag and its return value becomes the new flag, so
	/// a failed attempt can be retried by a later call.
	/// </summary>
	public static void Precache()
	{
		if ( HasCached == false )
			HasCached = MPrecacher.Precache( ClassName, HasCached );
	}
	/// <summary>
	/// Shared by every menu button through NewGameButton's sound scheme.
	/// </summary>
	static MSound StaticMouseEnterSound = MPrecacher.PrecacheSound( ClassName, "Menu_hover1.wav", true );
	static MSound StaticMouseLeaveSound = MPrecacher.PrecacheSound( ClassName, "Menu_hover2.wav", true );
	static MSound StaticSelectedSound = MPrecacher.PrecacheSound( ClassName, "Menu_dropdown2.wav", true );

	/// <summary>
	/// Widths match the sub-button texture sizes passed to SetTexture in InitializeComponent.
	/// </summary>
	private const int GraphicsOptions_HDR_Width = 57;
	private const int GraphicsOptions_HDR_Height = 31;
	private const int GraphicsOptions_TextureQuality_Width = 141;
	private const int GraphicsOptions_TextureQuality_Height = 31;
	private const int GraphicsOptions_Misc_Width = 64;
	private const int GraphicsOptions_Misc_Height = 31;
	private const int GraphicsOptions_Video_Width = 71;
	private const int GraphicsOptions_Video_Height = 31;
	private const int GameOptions_UserPref_Width = 105;
	private const int GameOptions_UserPref_Height = 31;
	private const int GameOptions_InputAudio_Width = 113;
	private const int GameOptions_InputAudio_Height = 31;
	private const int GameOptions_Networking_Width = 106;
	private const int GameOptions_Networking_Height = 31;
	private const int GameOptions_Modules_Width = 85;
	private const int GameOptions_Modules_Height = 31;
	/// <summary>
	/// Centre of the rotating disc stack; each disc layer is drawn at DiscX minus half its size,
	/// e.g. 341 wide gives DiscX - 170.
	/// </summary>
	public const int DiscX = 190;
	public const int DiscY = 330;
	/// <summary>
	/// Values for SelectedTab; 0 means no tab is selected, as set by DeselectTab.
	/// </summary>
	private const int TAB_NEWGAME = 1;
	private const int TAB_GFXOPTIONS = 2;
	private const int TAB_GAMEOPTIONS = 3;
	private const int TAB_CREDITS = 4;
	/// <summary>
	/// Units per second used to move the sub-button alpha counters: they rise quickly when their
	/// tab opens and fall slowly when it closes.
	/// </summary>
	private const float TabIntroSpeed = 1600.0f;
	private const float TabOutroSpeed = 500.0f;

	// Buttons
	private MGUIPictureButton NewGameButton = null;
	/// <summary>
	/// Sub-buttons for the graphics tab are enabled only between ShowGraphicsOptions and
	/// HideGraphicsOptions, and shown only while SetButtonAlpha sees a positive counter.
	/// </summary>
	private MGUIPictureButton GraphicsOptionsButton = null;
	private MGUIPictureButton GameOptionsButton = null;
	private MGUIPictureButton CreditsButton = null;
	private MGUIPictureButton ExitButton = null;
	private MGUIPictureButton GraphicsOptions_HDR = null;
	private MGUIPictureButton GraphicsOptions_TextureQuality = null;
	private MGUIPictureButton GraphicsOptions_Misc = null;
	private MGUIPictureButton GraphicsOptions_Video = null;
	/// <summary>
	/// Alpha counters start staggered 150 apart, so at 1600 per second TextureQuality appears about
	/// 0.09 s after HDR, Misc after about 0.19 s and Video after about 0.28 s.
	/// </summary>
	private float GfxOptions_HDR_Alpha = 0.0f;
	private float GfxOptions_TextureQuality_Alpha = -150.0f;
	private float GfxOptions_Misc_Alpha = -300.0f;
	private float GfxOptions_Video_Alpha = -450.0f;
	private MGUIPictureButton GameOptions_UserPref = null;
	private MGUIPictureButton GameOptions_InputAudio = null;
	private MGUIPictureButton GameOptions_Networking = null;
	private MGUIPictureButton GameOptions_Modules = null;
	/// <summary>
	/// Same stagger for the game-options sub-buttons; the fade-out clamps restore these starting
	/// values.
	/// </summary>
	private float GmOptions_UserPref_Alpha = 0.0f;
	private float GmOptions_InputAudio_Alpha = -150.0f;
	private float GmOptions_Networking_Alpha = -300.0f;
	private float GmOptions_Modules_Alpha = -450.0f;

	// Textures
	private MTexture BackgroundTexture = new MTexture();
	private MTexture FullFrameUp = new MTexture();
	private MTexture FullFrameDown = new MTexture();
	private MTexture Disc = new MTexture();
	private MTexture DiscExterior = new MTexture();
	private MTexture DiscInterior = new MTexture();
	private MTexture DiscStuff = new MTexture();
	private MTexture Binstrap01 = new MTexture();
	private MTexture Binstrap02 = new MTexture();
	private MTexture TitleNewGame = new MTexture();
	private MTexture TitleGfxOptions = new MTexture();
	private MTexture TitleGameOptions = new MTexture();
	private MTexture TitleCredits = new MTexture();
	private MTexture TitleExit = new MTexture();
	private MTexture CellFactorTitle = new MTexture();
	private MTexture OptionNewGame = new MTexture();
	private MTexture OptionNewGameGlow = new MTexture();
	private MTexture OptionGameOptions = new MTexture();
	private MTexture OptionGameOptionsGlow = new MTexture();
	private MTexture OptionGfxOptions = new MTexture();
	private MTexture OptionGfxOptionsGlow = new MTexture();
	private MTexture OptionCredits = new MTexture();
	private MTexture OptionCreditsGlow = new MTexture();
	private MTexture OptionExit = new MTexture();
	private MTexture OptionExitGlow = new MTexture();
	private MTexture GfxOptions_HDR = new MTexture();
	private MTexture GfxOptions_HDRGlow = new MTexture();
	private MTexture GfxOptions_TextureQlty = new MTexture();
	private MTexture GfxOptions_TextureQltyGlow = new MTexture();
	private MTexture GfxOptions_Misc = new MTexture();
	private MTexture GfxOptions_MiscGlow = new MTexture();
	private MTexture GfxOptions_Video = new MTexture();
	private MTexture GfxOptions_VideoGlow = new MTexture();
	private MTexture GmOptions_UserPref = new MTexture();
	private MTexture GmOptions_UserPrefGlow = new MTexture();
	private MTexture GmOptions_InputAudio = new MTexture();
	private MTexture GmOptions_InputAudioGlow = new MTexture();
	private MTexture GmOptions_Networking = new MTexture();
	private MTexture GmOptions_NetworkingGlow = new MTexture();
	private MTexture GmOptions_Modules = new MTexture();
	private MTexture GmOptions_ModulesGlow = new MTexture();

	// Dialogs
	public static GUI_MainMenu MainMenu = null;
	/// <summary>
	/// The three sub-dialogs are created once in the constructor and only shown or hidden after
	/// that.
	/// </summary>
	public GUI_NewGame DialogNewGame;
	GUI_GraphicsOptions DialogGraphicsOptions;
	GUI_GameOptions DialogGameOptions;
	GUI_MessageBox DialogMessageBox;

	// Credits
	private MGUIStatic CreditsText1 = null;
	private MGUIStatic CreditsText2 = null;
	private string CreditsStr1;
	private string CreditsStr2;

	/// <summary>
	/// Player name captured by Show; Hide compares against it to decide whether to send a rename.
	/// </summary>
	string szCurrentPlayerName = "";

	/// <summary>
	/// Holds one of the TAB_ constants or 0, and drives title brightness, sub-button fades and
	/// credits in OnRender.
	/// </summary>
	private int SelectedTab = 0;
	/// <summary>
	/// Time of the last TalkToServers call, used to limit those calls to once per second.
	/// </summary>
	private	float ClientLastTalkTime = 0;
	private bool ClientBroadCasting = false;
	/// <summary>
	/// Start of the credits typing effect, reset on each Credits click.
	/// </summary>
	private float CreditsSelectedTime = 0;
	private int CreditsNumChars1 = 0;
	private int CreditsNumChars2 = 0;

	/// <summary>
	/// Set by Show only when the team-select screen exists; Hide and HideControls reshow that
	/// screen when it is true.
	/// </summary>
	public bool		wasShowingSelectTeam;
	/// <summary>
	/// Tracks video playback so OnRender, Show, Hide and RenderPreparingToReloadMap each start or
	/// stop the video only on a change.
	/// </summary>
	private bool	VideoBackgroundPlaying = false;
	/// <summary>
	/// Dialog to reopen in Show: New Game, the graphics dialog after ShowGraphicsOptions, the game
	/// dialog after ShowGameOptions, or null after Credits.
	/// </summary>
	private MGUIDialog LastMenuOpen = null;

	/// <summary>
	/// InitializeComponent sets EnableCaption to true and its own Text, so the property assignments
	/// below must follow it to take effect.
	/// </summary>
	public GUI_MainMenu()
	{
		Precache();

		// Exposes the most recently built menu through the static MainMenu field.
		MainMenu = this;

		InitializeComponent();
		
		EnableCaption = false;
		Draggable = false;
		EnableMouseInput = true;
		DrawBackground = false;
		EnableMinimize = false;
		Text = "CellFactor: Combat Training -- Developed by " +
			"Northwind / Contoso";
		// The menu starts hidden in editor mode.
		Visible = !MHelpers.EditorMode;
		Enabled = true;
		Focusable = false;

		// The sub-dialogs are created after InitializeComponent; that method only touches the
		// buttons and static text, not these dialogs.
		DialogNewGame = new GUI_NewGame();
		DialogGameOptions = new GUI_GameOptions();
		DialogGraphicsOptions = new GUI_GraphicsOptions();
		DialogMessageBox = new GUI_MessageBox();

		BackgroundTexture.Load( "MenuBackground.avi" );
		// The video is loaded stopped; OnRender or Show starts it when the menu is actually
		// displayed.
		BackgroundTexture.StopVideo();
		FullFrameUp.Load( "Menu_FullFrameUp.dds" );
		FullFrameDown.Load( "Menu_FullFrameDown.dds" );
		Disc.Load( "Menu_Disc.dds" );
		DiscExterior.Load( "Menu_DiscExterior.dds" );
		DiscInterior.Load( "Menu_DiscInterior.dds" );
		DiscStuff.Load( "Menu_DiscStuff.dds" );
		Binstrap01.Load( "Menu_Binstrap01.dds" );
		Binstrap02.Load( "Menu_Binstrap02.dds" );
		TitleNewGame.Load( "Title_NewGame.dds" );
		TitleGfxOptions.Load( "Title_GfxOptions.dds" );
		TitleGameOptions.Load( "Title_GameOptions.dds" );
		TitleCredits.Load( "Title_Credits.dds" );
		TitleExit.Load( "Title_Exit.dds" );
		OptionNewGame.Load( "Option_NewGame.dds" );
		OptionNewGameGlow.Load( "Option_NewGameGlow.dds" );
		OptionGameOptions.Load( "Option_GameOptions.dds" );
		OptionGameOptionsGlow.Load( "Option_GameOptionsGlow.dds" );
		OptionGfxOptions.Load( "Option_GraphicOptions.dds" );
		OptionGfxOptionsGlow.Load( "Option_GraphicOptionsGlow.dds" );
		OptionCredits.Load( "Option_Credits.dds" );
		OptionCreditsGlow.Load( "Option_CreditsGlow.dds" );
		OptionExit.Load( "Option_Exit.dds" );
		OptionExitGlow.Load( "Option_ExitGlow.dds" );
		CellFactorTitle.Load( "Menu_CellFactorTitle.dds" );

		BackgroundTexture.vTile = -1;

		GfxOptions_HDR.Load( "GfxOptions_HDR.dds" );
		GfxOptions_HDRGlow.Load( "GfxOptions_HDRGlow.dds" );
		GfxOptions_TextureQlty.Load( "GfxOptions_TextureQlty.dds" );
		GfxOptions_TextureQltyGlow.Load( "GfxOptions_TextureQltyGlow.dds" );
		GfxOptions_Misc.Load( "GfxOptions_Misc.dds" );
		GfxOptions_MiscGlow.Load( "GfxOptions_MiscGlow.dds" );
		GfxOptions_Video.Load( "GfxOptions_Video.dds" );
		GfxOptions_VideoGlow.Load( "GfxOptions_VideoGlow.dds" );
		GmOptions_UserPref.Load( "GameOptions_UserPref.dds" );
		GmOptions_UserPrefGlow.Load( "GameOptions_UserPrefGlow.dds" );
		GmOptions_InputAudio.Load( "GameOptions_InputAudio.dds" );
		GmOptions_InputAudioGlow.Load( "GameOptions_InputAudioGlow.dds" );
		GmOptions_Networking.Load( "GameOptions_Networking.dds" );
		GmOptions_NetworkingGlow.Load( "GameOptions_NetworkingGlow.dds" );
		GmOptions_Modules.Load( "GameOptions_Modules.dds" );
		GmOptions_ModulesGlow.Load( "GameOptions_ModulesGlow.dds" );
	}

	/// <summary>
	/// Creates all picture buttons and the two credits statics, then adds them to Controls.
	/// NewGameButton receives the sound volume and sounds before the other buttons are pointed at
	/// its scheme. Each button gets a 180-alpha Default tint, a grey Highlighted tint and full
	/// brightness for Selected, with the glow texture used in both hover and selected states. The
	/// two credits statics overlap at the same spot, the second holding grey role lines whose blank
	/// lines keep them beside the first's entries. The sub-buttons end disabled through
	/// HideGraphicsOptions and HideGameOptions.
	/// </summary>
	void InitializeComponent()
	{
		uint myfont = AddFont( "OCR A Extended", 11, false );
			
		NewGameButton = new MGUIPictureButton();
		GraphicsOptionsButton = new MGUIPictureButton();
		GameOptionsButton = new MGUIPictureButton();
		CreditsButton = new MGUIPictureButton();
		ExitButton = new MGUIPictureButton();
		GraphicsOptions_HDR = new MGUIPictureButton();
		GraphicsOptions_TextureQuality = new MGUIPictureButton();
		GraphicsOptions_Misc = new MGUIPictureButton();
		GraphicsOptions_Video = new MGUIPictureButton();
		GameOptions_UserPref = new MGUIPictureButton();
		GameOptions_InputAudio = new MGUIPictureButton();
		GameOptions_Networking = new MGUIPictureButton();
		GameOptions_Modules = new MGUIPictureButton();
 		CreditsText1 = new MGUIStatic();
		CreditsText2 = new MGUIStatic();

		NewGameButton.SetControlSoundVolume( 0.5f );
		NewGameButton.SetMouseEnterSound( StaticMouseEnterSound );
		NewGameButton.SetMouseLeaveSound( StaticMouseLeaveSound );
		NewGameButton.SetSelectedSound( StaticSelectedSound );
		GameOptionsButton.UseControlSoundScheme( NewGameButton );
		CreditsButton.UseControlSoundScheme( NewGameButton );
		ExitButton.UseControlSoundScheme( NewGameButton );
		GraphicsOptionsButton.UseControlSoundScheme( NewGameButton );
		GraphicsOptions_HDR.UseControlSoundScheme( NewGameButton );
		GraphicsOptions_TextureQuality.UseControlSoundScheme( NewGameButton );
		GraphicsOptions_Misc.UseControlSoundScheme( NewGameButton );
		GraphicsOptions_Video.UseControlSoundScheme( NewGameButton );
		GameOptions_UserPref.UseControlSoundScheme( NewGameButton );
		GameOptions_InputAudio.UseControlSoundScheme( NewGameButton );
		GameOptions_Networking.UseControlSoundScheme( NewGameButton );
		GameOptions_Modules.UseControlSoundScheme( NewGameButton );

		//
		// NewGameButton
		//
		NewGameButton.ControlID = 47;
		NewGameButton.Location = new Point(350, 63);
		NewGameButton.Size = new Size(67, 39);
		NewGameButton.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		NewGameButton.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		NewGameButton.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		NewGameButton.SetTexture( MGUIControlState.Default, OptionNewGame, 67, 39 );
		NewGameButton.SetTexture( MGUIControlState.Highlighted, OptionNewGameGlow, 67, 39 );
		NewGameButton.SetTexture( MGUIControlState.Selected, OptionNewGameGlow, 67, 39 );
		NewGameButton.OnClick += new SSystem_ControlEvent(NewGameButton_OnClick);
			
		//
		// GraphicsOptionsButton
		//
		GraphicsOptionsButton.ControlID = 49;
		GraphicsOptionsButton.Location = new Point(395, 134);
		GraphicsOptionsButton.Size = new Size(78, 39);
		GraphicsOptionsButton.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GraphicsOptionsButton.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GraphicsOptionsButton.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GraphicsOptionsButton.SetTexture( MGUIControlState.Default, OptionGfxOptions, 78, 39 );
		GraphicsOptionsButton.SetTexture( MGUIControlState.Highlighted, OptionGfxOptionsGlow, 78, 39 );
		GraphicsOptionsButton.SetTexture( MGUIControlState.Selected, OptionGfxOptionsGlow, 78, 39 );
		GraphicsOptionsButton.OnClick += new SSystem_ControlEvent(GraphicsOptionsButton_OnClick);
			
		//
		// GameOptionsButton
		//
		GameOptionsButton.ControlID = 50;
		GameOptionsButton.Location = new Point(405, 212);
		GameOptionsButton.Size = new Size(89, 39);
		GameOptionsButton.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GameOptionsButton.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GameOptionsButton.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GameOptionsButton.SetTexture( MGUIControlState.Default, OptionGameOptions, 89, 39 );
		GameOptionsButton.SetTexture( MGUIControlState.Highlighted, OptionGameOptionsGlow, 89, 39 );
		GameOptionsButton.SetTexture( MGUIControlState.Selected, OptionGameOptionsGlow, 89, 39 );
		GameOptionsButton.OnClick += new SSystem_ControlEvent(GameOptionsButton_OnClick);
			
		//
		// CreditsButton
		//
		CreditsButton.ControlID = 51;
		CreditsButton.Location = new Point(390, 295);
		CreditsButton.Size = new Size(99, 30);
		CreditsButton.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		CreditsButton.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		CreditsButton.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		CreditsButton.SetTexture( MGUIControlState.Default, OptionCredits, 99, 30 );
		CreditsButton.SetTexture( MGUIControlState.Highlighted, OptionCreditsGlow, 99, 30 );
		CreditsButton.SetTexture( MGUIControlState.Selected, OptionCreditsGlow, 99, 30 );
		CreditsButton.OnClick += new SSystem_ControlEvent(CreditsButton_OnClick);
			
		//
		// ExitButton
		//
		ExitButton.ControlID = 52;
		ExitButton.Location = new Point(410, 365);
		ExitButton.Size = new Size(56, 27);
		ExitButton.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		ExitButton.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		ExitButton.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		ExitButton.SetTexture( MGUIControlState.Default, OptionExit, 56, 27 );
		ExitButton.SetTexture( MGUIControlState.Highlighted, OptionExitGlow, 56, 27 );
		ExitButton.SetTexture( MGUIControlState.Selected, OptionExitGlow, 56, 27 );
		ExitButton.OnClick += new SSystem_ControlEvent(ExitButton_OnClick);
			
		//
		// GraphicsOptions_HDR
		//
		GraphicsOptions_HDR.Location = new Point(370, 162);
		GraphicsOptions_HDR.Size = new Size(GraphicsOptions_HDR_Width, 31);
		GraphicsOptions_HDR.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GraphicsOptions_HDR.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GraphicsOptions_HDR.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GraphicsOptions_HDR.SetTexture( MGUIControlState.Default, GfxOptions_HDR, 57, 31 );
		GraphicsOptions_HDR.SetTexture( MGUIControlState.Highlighted, GfxOptions_HDRGlow, 57, 31 );
		GraphicsOptions_HDR.SetTexture( MGUIControlState.Selected, GfxOptions_HDRGlow, 57, 31 );
		GraphicsOptions_HDR.OnClick += new SSystem_ControlEvent(GfxHDR_OnClick);
			
		//
		// GraphicsOptions_TextureQuality
		//
		GraphicsOptions_TextureQuality.Location = new Point(415, 162);
		GraphicsOptions_TextureQuality.Size = new Size(GraphicsOptions_TextureQuality_Width, 31);
		GraphicsOptions_TextureQuality.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GraphicsOptions_TextureQuality.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GraphicsOptions_TextureQuality.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GraphicsOptions_TextureQuality.SetTexture( MGUIControlState.Default, GfxOptions_TextureQlty, 141, 31 );
		GraphicsOptions_TextureQuality.SetTexture( MGUIControlState.Highlighted, GfxOptions_TextureQltyGlow, 141, 31 );
		GraphicsOptions_TextureQuality.SetTexture( MGUIControlState.Selected, GfxOptions_TextureQltyGlow, 141, 31 );
		GraphicsOptions_TextureQuality.OnClick += new SSystem_ControlEvent(GfxTextureQuality_OnClick);
			
		//
		// GraphicsOptions_Misc
		//
		GraphicsOptions_Misc.Location = new Point(545, 162);
		GraphicsOptions_Misc.Size = new Size(GraphicsOptions_Misc_Width, 31);
		GraphicsOptions_Misc.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GraphicsOptions_Misc.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GraphicsOptions_Misc.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GraphicsOptions_Misc.SetTexture( MGUIControlState.Default, GfxOptions_Misc, 64, 31 );
		GraphicsOptions_Misc.SetTexture( MGUIControlState.Highlighted, GfxOptions_MiscGlow, 64, 31 );
		GraphicsOptions_Misc.SetTexture( MGUIControlState.Selected, GfxOptions_MiscGlow, 64, 31 );
		GraphicsOptions_Misc.OnClick += new SSystem_ControlEvent(GfxMisc_OnClick);
			
		//
		// GraphicsOptions_Video
		//
		GraphicsOptions_Video.Location = new Point(595, 162);
		GraphicsOptions_Video.Size = new Size(GraphicsOptions_Video_Width, 31);
		GraphicsOptions_Video.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GraphicsOptions_Video.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GraphicsOptions_Video.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GraphicsOptions_Video.SetTexture( MGUIControlState.Default, GfxOptions_Video, 71, 31 );
		GraphicsOptions_Video.SetTexture( MGUIControlState.Highlighted, GfxOptions_VideoGlow, 71, 31 );
		GraphicsOptions_Video.SetTexture( MGUIControlState.Selected, GfxOptions_VideoGlow, 71, 31 );
		GraphicsOptions_Video.OnClick += new SSystem_ControlEvent(GfxVideo_OnClick);
			
		//
		// GameOptions_UserPref
		//
		GameOptions_UserPref.Location = new Point(380, 240);
		GameOptions_UserPref.Size = new Size(GameOptions_UserPref_Width, 31);
		GameOptions_UserPref.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GameOptions_UserPref.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GameOptions_UserPref.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GameOptions_UserPref.SetTexture( MGUIControlState.Default, GmOptions_UserPref, 105, 31 );
		GameOptions_UserPref.SetTexture( MGUIControlState.Highlighted, GmOptions_UserPrefGlow, 105, 31 );
		GameOptions_UserPref.SetTexture( MGUIControlState.Selected, GmOptions_UserPrefGlow, 105, 31 );
		GameOptions_UserPref.OnClick += new SSystem_ControlEvent(GmUserPref_OnClick);
			
		//
		// GameOptions_InputAudio
		//
		GameOptions_InputAudio.Location = new Point(470, 240);
		GameOptions_InputAudio.Size = new Size(GameOptions_InputAudio_Width, 31);
		GameOptions_InputAudio.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GameOptions_InputAudio.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GameOptions_InputAudio.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GameOptions_InputAudio.SetTexture( MGUIControlState.Default, GmOptions_InputAudio, 113, 31 );
		GameOptions_InputAudio.SetTexture( MGUIControlState.Highlighted, GmOptions_InputAudioGlow, 113, 31 );
		GameOptions_InputAudio.SetTexture( MGUIControlState.Selected, GmOptions_InputAudioGlow, 113, 31 );
		GameOptions_InputAudio.OnClick += new SSystem_ControlEvent(GmInputAudio_OnClick);
			
		//
		// GameOptions_Networking
		//
		GameOptions_Networking.Location = new Point(570, 240);
		GameOptions_Networking.Size = new Size(GameOptions_Networking_Width, 31);
		GameOptions_Networking.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GameOptions_Networking.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GameOptions_Networking.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GameOptions_Networking.SetTexture( MGUIControlState.Default, GmOptions_Networking, 106, 31 );
		GameOptions_Networking.SetTexture( MGUIControlState.Highlighted, GmOptions_NetworkingGlow, 106, 31 );
		GameOptions_Networking.SetTexture( MGUIControlState.Selected, GmOptions_NetworkingGlow, 106, 31 );
		GameOptions_Networking.OnClick += new SSystem_ControlEvent(GmNetworking_OnClick);
			
		//
		// GameOptions_Modules
		//
		GameOptions_Modules.Location = new Point(660, 240);
		GameOptions_Modules.Size = new Size(GameOptions_Modules_Width, 31);
		GameOptions_Modules.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, 180 ) );
		GameOptions_Modules.SetTextureColor( MGUIControlState.Highlighted, MHelpers.ColorFromRGBA( 220, 220, 220, 255 ) );
		GameOptions_Modules.SetTextureColor( MGUIControlState.Selected, MHelpers.FullBrightColor);
		GameOptions_Modules.SetTexture( MGUIControlState.Default, GmOptions_Modules, 85, 31 );
		GameOptions_Modules.SetTexture( MGUIControlState.Highlighted, GmOptions_ModulesGlow, 85, 31 );
		GameOptions_Modules.SetTexture( MGUIControlState.Selected, GmOptions_ModulesGlow, 85, 31 );
		GameOptions_Modules.OnClick += new SSystem_ControlEvent(GmModules_OnClick);

		CreditsStr1 =
			"    NORTHWIND\n\nAlex Morgan\n \nSam Carter\n \nJordan Blake\n \n"+
			"Taylor Reed\n \nCasey Brooks\n \nRiley Quinn\n \nDrew Harper\n \n"+
			"Jamie Ellis\n \nKelly Shaw\n \n\n    CONTOSO\n\nRobin Lane\n \n"+
			"Avery Stone\n \nParker Wells\n \nQuinn Hayes\n \n"+
			"Dana Price\n \nReese Cole\n \nSkyler Ward\n \n"+
			"Rowan Fisher\n \nLogan Pierce\n \nEmery Grant\n \n"+
			"Hayden Marsh\n \nBlair Porter\n \nFinley Rhodes\n \nSage Holt\n \n";

		CreditsText1.Location = new Point( 520, 60 );
		CreditsText1.Size = new Size( 280, 600 );
		CreditsText1.TextFormat = TEXT_FLAGS.DT_LEFT;
		CreditsText1.TextFont = myfont;
		CreditsText1.SetTextColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 240, 240, 240, 255 ) );
		CreditsText1.Text = CreditsStr1;

		CreditsStr2 =
			" \n\n \n   Lead Developer"+
			"\n \n   Lead Programmer, Engine"+
			"\n \n   Lead Programmer, Game"+
			"\n \n   Lead Programmer, Physics & Networking"+
			"\n \n   Programmer"+
			"\n \n   Programmer"+
			"\n \n   Music Composer, SFX Artist"+
			"\n \n   Content Implementation Assistant"+
			"\n \n   Back-end Support"+
			"\n\n \n\n \n   Co-Lead Developer"+
			"\n \n   Manager"+
			"\n \n   Lead Designer, Lead Animator, 3D Artist"+
			"\n \n   3D Artist, Level Assembler"+
			"\n \n   3D Artist, Texture Artist"+
			"\n \n   3D Artist, Designer"+
			"\n \n   Illustrator, Designer, Animator"+
			"\n \n   Illustrator, Designer"+
			"\n \n   3D Artist, Designer"+
			"\n \n   Texture Artist"+
			"\n \n   3D Artist"+
			"\n \n   Texture Artist"+
			"\n \n   Tools Support"+
			"\n \n   Tools Support\n";

		CreditsText2.Location = new Point( 520, 60 );
		CreditsText2.Size = new Size( 280, 600 );
		CreditsText2.TextFormat = TEXT_FLAGS.DT_LEFT;
		CreditsText2.TextFont = myfont;
		CreditsText2.SetTextColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 160, 160, 160, 255 ) );
		CreditsText2.Text = CreditsStr2;

 		Controls.Add( NewGameButton );
		Controls.Add( GraphicsOptionsButton );
		Controls.Add( GameOptionsButton );
		Controls.Add( CreditsButton );
		Controls.Add( ExitButton );
		Controls.Add( GraphicsOptions_HDR );
		Controls.Add( GraphicsOptions_TextureQuality );
		Controls.Add( GraphicsOptions_Misc );
		Controls.Add( GraphicsOptions_Video );
		Controls.Add( GameOptions_UserPref );
		Controls.Add( GameOptions_InputAudio );
		Controls.Add( GameOptions_Networking );
		Controls.Add( GameOptions_Modules );
		Controls.Add( CreditsText1 );
		Controls.Add( CreditsText2 );
		EnableCaption = true;
		EnableMouseInput = true;
		Location = new Point(0, 0);
		Size = new Size(800, 600);
		Text = "Reality Engine";

		HideGraphicsOptions();
		HideGameOptions();
	}

	// Misc
	public override void OnRender()
	{
		// Hiding the menu stops the background video once, and the early return skips all drawing
		// and server polling.
		if ( Visible == false )
		{
			if ( VideoBackgroundPlaying == true )
			{
				VideoBackgroundPlaying = false;
				BackgroundTexture.StopVideo();
			}
			return;
		}

		// Starts the video on the first visible frame after being hidden.
		if ( VideoBackgroundPlaying == false )
		{
			VideoBackgroundPlaying = true;
			BackgroundTexture.PlayVideo();
		}

		// Position and size are forced to the full canvas every frame.
		Location = new Point( 0, 0 );
		SizeVector = new MVector( MCanvas.Width, MCanvas.Height, 0 );

		// When the loaded world has actors, the background is drawn at alpha 80 with different
		// blend modes; otherwise it is drawn at full alpha with Zero/Zero blending.
		if ( !Minimized )
		{
			// Full frame
			if ( GameCore.Game.LoadedWorld.MActors.Count > 0 )
				MCanvas.Box( MHelpers.ColorFromRGBA( 160, 160, 160, 80 ), 0, 0, 1024, 768, 512, 384, BackgroundTexture, MBlendMode.InvSrcAlpha, MBlendMode.One );
			else
				MCanvas.Box( MHelpers.ColorFromRGBA( 160, 160, 160, 255 ), 0, 0, 1024, 768, 512, 384, BackgroundTexture, MBlendMode.Zero, MBlendMode.Zero );
			MCanvas.Box( MHelpers.FullBrightColor, -120, -50, 1265, 384, FullFrameUp);
			MCanvas.Box( MHelpers.FullBrightColor, -120, 440, 1265, 384, FullFrameDown);

			// Animated textures
			Binstrap01.vOff -= MHelpers.DeltaTime * 0.05f;
			// Binstrap01 scrolls by accumulating frame deltas, while Binstrap02 below is set from
			// absolute time.
			MCanvas.Box( MHelpers.FullBrightColor, 60, -200, 339, 1413, Binstrap01);
			// The same Binstrap02 texture is drawn twice, so its offset is reassigned right before
			// each draw; moving a draw would give it the other strip's offset.
			Binstrap02.vOff = -MHelpers.Seconds * 0.4f;
			MCanvas.Box( MHelpers.FullBrightColor, 370, -50, 72, 867, Binstrap02);
			Binstrap02.vOff = MHelpers.Seconds * 0.2f;
			MCanvas.Box( MHelpers.FullBrightColor, 10, -50, 110, 1325, Binstrap02);

			// Disc animations
			float Angle;

			// Disc top
			Angle = MHelpers.Seconds * 20;
			// Layer rates in degrees per second: disc 20, inner pattern -20, interior -40 and
			// exterior 5; at 3 s that is 60, -60, -120 and 15.
			MCanvas.RotatedBox( MHelpers.FullBrightColor, DiscX - 170, DiscY - 170, 341, 341, Angle, Disc,
				MBlendMode.InvSrcAlpha, MBlendMode.One );
			MCanvas.RotatedBox( MHelpers.FullBrightColor, DiscX - 150, DiscY - 150, 300, 300, -Angle, DiscStuff,
				MBlendMode.InvSrcAlpha, MBlendMode.One );
			// Doubles and flips the angle for the interior layer, turning it twice as fast in the
			// opposite direction.
			Angle *= -2;
			MCanvas.RotatedBox( MHelpers.FullBrightColor, DiscX - 93, DiscY - 93, 187, 187, Angle, DiscInterior,
				MBlendMode.InvSrcAlpha, MBlendMode.One );
			Angle = MHelpers.Seconds * 5;
			MCanvas.RotatedBox( MHelpers.FullBrightColor, DiscX - 179, DiscY - 179, 359, 359, Angle, DiscExterior,
				MBlendMode.InvSrcAlpha, MBlendMode.One );

			// Title
			MCanvas.Box( MHelpers.FullBrightColor, 220, 650, 359, 42, CellFactorTitle);

			// Title: NewGame
			uint Color;
            // Hovered titles flicker: Next(150) + 200 gives 200 to 349, so values from 256 up are
            // clamped to 255 and about 94 of the 150 outcomes draw fully opaque.
            int Alpha;
            // A hovered title wins over the selected tab, which is steady at 255; otherwise titles
            // sit at 100.
            if (NewGameButton.MouseOver == true)
                Alpha = MHelpers.random.Next(150) + 200;
            else if (SelectedTab == TAB_NEWGAME)
                Alpha = 255;
            else
                Alpha = 100;
            if (Alpha > 255)
                Alpha = 255;
			Color = MHelpers.ColorFromRGBA( 255, 255, 255, Alpha);
			MCanvas.Box( Color, 280, 89, 269, 136, TitleNewGame);

			// Title: GfxOptions
			if (GraphicsOptionsButton.MouseOver)
				Alpha = MHelpers.random.Next(150) + 200;
			else if (SelectedTab == TAB_GFXOPTIONS)
				Alpha = 255;
			else
				Alpha = 100;
			if (Alpha > 255)
				Alpha = 255;
			Color = MHelpers.ColorFromRGBA( 255, 255, 255, Alpha);
			MCanvas.Box( Color, 320, 180, 305, 100, TitleGfxOptions);

			// Title: GameOptions
			if (GameOptionsButton.MouseOver)
				Alpha = MHelpers.random.Next(150) + 200;
			else if (SelectedTab == TAB_GAMEOPTIONS)
				Alpha = 255;
			else
				Alpha = 100;
			if (Alpha > 255)
				Alpha = 255;
			Color = MHelpers.ColorFromRGBA( 255, 255, 255, Alpha);
			MCanvas.Box( Color, 330, 280, 322, 53, TitleGameOptions);

			// Title: CreditsButton
			if (CreditsButton.MouseOver)
				Alpha = MHelpers.random.Next(150) + 200;
			else if (SelectedTab == TAB_CREDITS)
				Alpha = 255;
			else
				Alpha = 100;
			if (Alpha > 255)
				Alpha = 255;
			Color = MHelpers.ColorFromRGBA( 255, 255, 255, Alpha);
			MCanvas.Box( Color, 320, 380, 322, 31, TitleCredits);

			// Title: Exit
			if (ExitButton.MouseOver)
				Alpha = MHelpers.random.Next(150) + 200;
			else
				Alpha = 100;
			// The Exit title has no selected state, only hover and idle.
			if (Alpha > 255)
				Alpha = 255;

			Color = MHelpers.ColorFromRGBA( 255, 255, 255, Alpha);
			MCanvas.Box( Color, 320, 440, 287, 61, TitleExit);

			// NewGame Dialog
			if ( SelectedTab == TAB_NEWGAME )
				DialogNewGame.UpdateFadeIn();
			else
				DialogNewGame.UpdateFadeOut();

			// GraphicsOptions Dialog
			if ( SelectedTab == TAB_GFXOPTIONS )
			{
				// Each counter rises at 1600 per second and stops at 300, so at 60 frames per
				// second HDR gains about 26.7 per frame and reaches 300 in about 0.19 s.
				GfxOptions_HDR_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_HDR_Alpha > 300 )
					GfxOptions_HDR_Alpha = 300;
				GfxOptions_TextureQuality_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_TextureQuality_Alpha > 300 )
					GfxOptions_TextureQuality_Alpha = 300;
				GfxOptions_Misc_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_Misc_Alpha > 300 )
					GfxOptions_Misc_Alpha = 300;
				GfxOptions_Video_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_Video_Alpha > 300 )
					GfxOptions_Video_Alpha = 300;
			}
			else
			{
				// Fading out at 500 per second from 300 reaches 0 after 0.6 s, so all four buttons
				// vanish together; the lower clamps then restore the stagger for the next intro.
				GfxOptions_HDR_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_HDR_Alpha < 0 )
					GfxOptions_HDR_Alpha = 0;
				GfxOptions_TextureQuality_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_TextureQuality_Alpha < -150 )
					GfxOptions_TextureQuality_Alpha = -150;
				GfxOptions_Misc_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_Misc_Alpha < -300 )
					GfxOptions_Misc_Alpha = -300;
				GfxOptions_Video_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GfxOptions_Video_Alpha < -450 )
					GfxOptions_Video_Alpha = -450;
			}

			// SetButtonAlpha rewrites the Default tint every frame, so the tab-page highlight
			// below must come after it or it would be overwritten.
			SetButtonAlpha( GraphicsOptions_HDR, GfxOptions_HDR_Alpha );
			SetButtonAlpha( GraphicsOptions_TextureQuality, GfxOptions_TextureQuality_Alpha );
			SetButtonAlpha( GraphicsOptions_Misc, GfxOptions_Misc_Alpha );
			SetButtonAlpha( GraphicsOptions_Video, GfxOptions_Video_Alpha );

			if ( DialogGraphicsOptions.Visible == true )
			{
				// Page 0 is HDR, 1 texture quality, 2 misc and any other page video, matching the
				// indexes the Gfx click handlers pass to SelectTabPage.
				int TabPage = DialogGraphicsOptions.GetSelectedTabPage();
				if ( TabPage == 0 )
					GraphicsOptions_HDR.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
				else if ( TabPage == 2 )
					GraphicsOptions_Misc.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
				else if ( TabPage == 1 )
					GraphicsOptions_TextureQuality.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
				else
					GraphicsOptions_Video.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
			}

			// GameOptions Dialog
			if ( SelectedTab == TAB_GAMEOPTIONS )
			{
				// Same intro and outro timing as the graphics counters above.
				GmOptions_UserPref_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_UserPref_Alpha > 300 )
					GmOptions_UserPref_Alpha = 300;
				GmOptions_InputAudio_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_InputAudio_Alpha > 300 )
					GmOptions_InputAudio_Alpha = 300;
				GmOptions_Networking_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_Networking_Alpha > 300 )
					GmOptions_Networking_Alpha = 300;
				GmOptions_Modules_Alpha += TabIntroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_Modules_Alpha > 300 )
					GmOptions_Modules_Alpha = 300;
			}
			else
			{
				GmOptions_UserPref_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_UserPref_Alpha < 0 )
					GmOptions_UserPref_Alpha = 0;
				GmOptions_InputAudio_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_InputAudio_Alpha < -150 )
					GmOptions_InputAudio_Alpha = -150;
				GmOptions_Networking_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_Networking_Alpha < -300 )
					GmOptions_Networking_Alpha = -300;
				GmOptions_Modules_Alpha -= TabOutroSpeed * MHelpers.DeltaTime;
				if ( GmOptions_Modules_Alpha < -450 )
					GmOptions_Modules_Alpha = -450;
			}

			SetButtonAlpha( GameOptions_UserPref, GmOptions_UserPref_Alpha );
			SetButtonAlpha( GameOptions_InputAudio, GmOptions_InputAudio_Alpha );
			SetButtonAlpha( GameOptions_Networking, GmOptions_Networking_Alpha );
			SetButtonAlpha( GameOptions_Modules, GmOptions_Modules_Alpha );

			// Page 0 is user preferences, 1 input and audio, 2 networking and any other page
			// modules.
			if ( DialogGameOptions.Visible == true )
			{
				int TabPage = DialogGameOptions.GetSelectedTabPage();
				if ( TabPage == 0 )
					GameOptions_UserPref.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
				else if ( TabPage == 1 )
					GameOptions_InputAudio.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
				else if ( TabPage == 2 )
					GameOptions_Networking.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
				else
					GameOptions_Modules.SetTextureColor( MGUIControlState.Default, MHelpers.FullBrightColor );
			}

			// Credits
			if ( SelectedTab == TAB_CREDITS )
			{
				// Credits type out at 600 characters per second from the click time; after 0.5 s
				// the first 300 characters are shown.
				float CreditsTime = MHelpers.Seconds - CreditsSelectedTime;
				int Len = CreditsStr1.Length;
				// Once a string is fully shown, the Substring update is skipped on later frames.
				if ( CreditsNumChars1 < Len )
				{
					// Derived from elapsed time rather than incremented, so a slow frame still
					// catches up.
					CreditsNumChars1 = (int)(CreditsTime * 600);
					if ( CreditsNumChars1 > Len )
						CreditsNumChars1 = Len;
					CreditsText1.Text = CreditsStr1.Substring( 0, CreditsNumChars1 );
				}

				Len = CreditsStr2.Length;
				if ( CreditsNumChars2 < Len )
				{
					CreditsNumChars2 = (int)(CreditsTime * 600);
					if ( CreditsNumChars2 > Len )
						CreditsNumChars2 = Len;
					CreditsText2.Text = CreditsStr2.Substring( 0, CreditsNumChars2 );
				}

				CreditsText1.Visible = true;
				CreditsText2.Visible = true;
			}
			else
			{
				// Credits are hidden on every other tab while the texts keep their last typed
				// length until the next Credits click resets the counters.
				CreditsText1.Visible = false;
				CreditsText2.Visible = false;
			}

			//
			// Talk to servers from the New Game menu
			//
			if ( GamePrefs.Instance.EnableBroadcasting && DialogNewGame.Visible && !GameCore.Game.ServerBroadCasting )
			{
				// Client broadcasting is set up once on the first frame the conditions hold.
				if ( !ClientBroadCasting )
				{
					MClient.SetupClientBroadcasting( 27232, 2 );
					ClientBroadCasting = true;
				}

				// Servers are queried at most once per second, while listening and list updates
				// run every frame.
				if ( MHelpers.Seconds - ClientLastTalkTime > 1.0f )
				{
					ClientLastTalkTime = MHelpers.Seconds;
					MClient.TalkToServers();
				}
				MClient.ListenForServers( false, 255 );
				GUI_NewGame.FoundServer.BeginServerEnumeration();

				// The found-server list is rebuilt in full between BeginServerEnumeration and
				// EndServerEnumeration, taking each server's name and map.
				for ( int i = 0; i < MClient.GetNumServers(); ++i )
				{
					string name = "";
					ushort port = 0;
					string map = "";
					MClient.GetServer( i, ref name, ref port, ref map );
					GUI_NewGame.FoundServer.AddFoundServer( name, map );
				}

				GUI_NewGame.FoundServer.EndServerEnumeration();
			}
		}
	}

	/// <summary>
	/// Draws only the backdrop layers of OnRender, with an opaque background and no buttons, titles
	/// or dialogs.
	/// </summary>
	public void RenderPreparingToReloadMap()
	{
		if ( VideoBackgroundPlaying == false )
		{
			VideoBackgroundPlaying = true;
			BackgroundTexture.PlayVideo();
		}

		// Always uses the opaque background pass, regardless of whether a world is loaded.
		MCanvas.Box( MHelpers.ColorFromRGBA( 255, 255, 255, 255 ), 0, 0, 1024, 768, 512, 384, BackgroundTexture,
			MBlendMode.Zero, MBlendMode.Zero );
		MCanvas.Box( MHelpers.FullBrightColor, -120, -50, 1265, 384, FullFrameUp);
		MCanvas.Box( MHelpers.FullBrightColor, -120, 440, 1265, 384, FullFrameDown);

		// Animated textures
		Binstrap01.vOff -= MHelpers.DeltaTime * 0.05f;
		MCanvas.Box( MHelpers.FullBrightColor, 60, -200, 339, 1413, Binstrap01);
		Binstrap02.vOff = -MHelpers.Seconds * 0.4f;
		MCanvas.Box( MHelpers.FullBrightColor, 370, -50, 72, 867, Binstrap02);
		Binstrap02.vOff = MHelpers.Seconds * 0.2f;
		MCanvas.Box( MHelpers.FullBrightColor, 10, -50, 110, 1325, Binstrap02);
	}

	/// <summary>
	/// Converts a fade counter into visibility and tint: at 0 or below the button is hidden. At 1
	/// to 255 the value is the alpha. Above 255 it is 180, so a counter capped at 300 settles at
	/// the same 180 alpha the Default tint used at creation.
	/// </summary>
	private void SetButtonAlpha( MGUIPictureButton button, float fAlpha )
	{
		if ( fAlpha > 0 )
		{
			int Alpha = (int)fAlpha;
			// For example 120 gives alpha 120, while 256 to 300 give 180.
			if ( Alpha > 255 )
				Alpha = 180;
			button.SetTextureColor( MGUIControlState.Default, MHelpers.ColorFromRGBA( 255, 255, 255, Alpha ) );
			button.SetTextureColor( MGUIControlState.Disabled, MHelpers.ColorFromRGBA( 255, 255, 255, Alpha ) );
			button.Visible = true;
		}
		else
			button.Visible = false;
	}

	// Main
	private void ExitButton_OnClick(MGUIControl Control)
	{
		MHelpers.ShutdownApp();
	}

	/// <summary>
	/// Hides the option dialogs, disables their sub-buttons and records New Game as the dialog Show
	/// should reopen.
	/// </summary>
	private void NewGameButton_OnClick(MGUIControl Control)
	{
		SelectedTab = TAB_NEWGAME;
		DialogNewGame.MakeVisible();
		if ( DialogGraphicsOptions.Visible )
			DialogGraphicsOptions.MakeHidden();
		if ( DialogGameOptions.Visible )
			DialogGameOptions.MakeHidden();
		HideGraphicsOptions();
		HideGameOptions();
		LastMenuOpen = DialogNewGame;
	}
 
	/// <summary>
	/// The graphics dialog itself is not opened here; it appears only when a sub-button calls
	/// MakeVisible, while ShowGraphicsOptions enables those buttons and sets LastMenuOpen.
	/// </summary>
	private void GraphicsOptionsButton_OnClick(MGUIControl Control)
	{
		SelectedTab = TAB_GFXOPTIONS;
		if ( DialogNewGame.Visible )
			DialogNewGame.MakeHidden();
		if ( DialogGameOptions.Visible )
			DialogGameOptions.MakeHidden();
		ShowGraphicsOptions();
		HideGameOptions();
	}
 
	/// <summary>
	/// As with graphics, the game dialog opens only from its sub-buttons.
	/// </summary>
	private void GameOptionsButton_OnClick(MGUIControl Control)
	{
		SelectedTab = TAB_GAMEOPTIONS;
		if ( DialogGraphicsOptions.Visible )
			DialogGraphicsOptions.MakeHidden();
		if ( DialogNewGame.Visible )
			DialogNewGame.MakeHidden();
		HideGraphicsOptions();
		ShowGameOptions();
	}
 
	/// <summary>
	/// Clearing LastMenuOpen means Show reopens nothing after the credits were the last tab.
	/// </summary>
	private void CreditsButton_OnClick(MGUIControl Control)
	{
		SelectedTab = TAB_CREDITS;
		if ( DialogNewGame.Visible )
			DialogNewGame.MakeHidden();
		if ( DialogGraphicsOptions.Visible )
			DialogGraphicsOptions.MakeHidden();
		if ( DialogGameOptions.Visible )
			DialogGameOptions.MakeHidden();
		HideGraphicsOptions();
		HideGameOptions();
		LastMenuOpen = null;
		// Restarts the typing effect from empty on every click.
		CreditsSelectedTime = MHelpers.Seconds;
		CreditsNumChars1 = 0;
		CreditsNumChars2 = 0;
	}

	/// <summary>
	/// Clears the tab selection without changing LastMenuOpen, so a later Show can still reopen the
	/// previous dialog.
	/// </summary>
	public void DeselectTab()
	{
		SelectedTab = 0;
		if ( DialogNewGame.Visible )
			DialogNewGame.MakeHidden();
		if ( DialogGraphicsOptions.Visible )
			DialogGraphicsOptions.MakeHidden();
		if ( DialogGameOptions.Visible )
			DialogGameOptions.MakeHidden();
		HideGraphicsOptions();
		HideGameOptions();
	}
	// External functions
	public void ToggleMainMenu()
	{
		// Toggles on the Visible flag, running the full Show or Hide sequence.
		if ( Visible )
			 Hide();
		else
			Show();
	}
	/// <summary>
	/// Closes the menu and every sub-dialog, stops the background video, returns control to the
	/// team-select screen, and sends a rename when the name changed while the menu was open.
	/// </summary>
	public void Hide()
	{
		MakeHidden();
		DialogNewGame.MakeHidden();
		DialogGraphicsOptions.MakeHidden();
		DialogGameOptions.MakeHidden();
		DialogMessageBox.MakeHidden();
		HideGraphicsOptions();
		HideGameOptions();
        // Gui_SelectTeam may be null here, as Show allows.
        if (null != GameState.Gui_SelectTeam)
            GameState.Gui_SelectTeam.Enabled = true;
		// Stopped directly so OnRender's hidden branch has nothing left to stop.
		VideoBackgroundPlaying = false;
		BackgroundTexture.StopVideo();

		if (wasShowingSelectTeam)
			GameState.Gui_SelectTeam.Show();

		// The name captured by Show is compared with the dialog's current name; if they differ,
		// the new name is stored and sent as a "/rename" command so it is sent only once.
		if ( DialogGameOptions.szPlayerName != szCurrentPlayerName )
		{
			szCurrentPlayerName = DialogGameOptions.szPlayerName;
			MClient.Say( "/rename " + szCurrentPlayerName );
		}
	}

	/// <summary>
	/// Same closing steps as Hide but leaves the video state alone and sends no rename.
	/// </summary>
	public void HideControls()
	{
		MakeHidden();
		DialogNewGame.MakeHidden();
		DialogGraphicsOptions.MakeHidden();
		DialogGameOptions.MakeHidden();
		DialogMessageBox.MakeHidden();
		HideGraphicsOptions();
		HideGameOptions();
        if (null != GameState.Gui_SelectTeam)
            GameState.Gui_SelectTeam.Enabled = true;
		if (wasShowingSelectTeam)
			GameState.Gui_SelectTeam.Show();
	}

	/// <summary>
	/// Opening the menu hides the console and the team-select screen, reopens the last dialog, and
	/// captures the player name for Hide's comparison.
	/// </summary>
	public void Show()
	{
		MGUIConsole.Hide();
		MakeVisible();
		// Enabled is set only when Gui_SelectTeam exists.
		if  (null != GameState.Gui_SelectTeam)
		{
			GameState.Gui_SelectTeam.Enabled = false;
			// Recorded so Hide or HideControls can bring the team-select screen back only if it
			// was showing.
			wasShowingSelectTeam =  GameState.Gui_SelectTeam.IsShowing();
			if (wasShowingSelectTeam)
				GameState.Gui_SelectTeam.Hide();
		}

		// Reopen the last menu that we had open
		if ( LastMenuOpen != null )
		{
			// Reopening the graphics or game dialog also re-enables its sub-buttons; New Game
			// needs no sub-buttons.
			LastMenuOpen.MakeVisible();
			if ( LastMenuOpen == DialogGraphicsOptions )
				ShowGraphicsOptions();
			else if ( LastMenuOpen == DialogGameOptions )
				ShowGameOptions();
		}
		szCurrentPlayerName = DialogGameOptions.szPlayerName;
		// Marking the video as playing here keeps OnRender from starting it a second time.
		VideoBackgroundPlaying = true;
		BackgroundTexture.PlayVideo();
	}

	/// <summary>
	/// Disabled sub-buttons stay drawn while their fade counters remain above 0.
	/// </summary>
	private void HideGraphicsOptions()
	{
		GraphicsOptions_HDR.Enabled = false;
		GraphicsOptions_TextureQuality.Enabled = false;
		GraphicsOptions_Misc.Enabled = false;
		GraphicsOptions_Video.Enabled = false;
	}
	/// <summary>
	/// Setting LastMenuOpen here lets Show reopen the graphics dialog even if no sub-button was
	/// clicked.
	/// </summary>
	private void ShowGraphicsOptions()
	{
		LastMenuOpen = DialogGraphicsOptions;
		GraphicsOptions_HDR.Enabled = true;
		GraphicsOptions_TextureQuality.Enabled = true;
		GraphicsOptions_Misc.Enabled = true;
		GraphicsOptions_Video.Enabled = true;
	}
	/// <summary>
	/// Mirrors HideGraphicsOptions for the game-options sub-buttons.
	/// </summary>
	private void HideGameOptions()
	{
		GameOptions_UserPref.Enabled = false;
		GameOptions_InputAudio.Enabled = false;
		GameOptions_Networking.Enabled = false;
		GameOptions_Modules.Enabled = false;
	}
	/// <summary>
	/// Sets LastMenuOpen to the game dialog for Show, as ShowGraphicsOptions does for graphics.
	/// </summary>
	private void ShowGameOptions()
	{
		LastMenuOpen = DialogGameOptions;
		GameOptions_UserPref.Enabled = true;
		GameOptions_InputAudio.Enabled = true;
		GameOptions_Networking.Enabled = true;
		GameOptions_Modules.Enabled = true;
	}

	// <summary>
	// Graphics Options
	// </summary>
	private void GfxHDR_OnClick(MGUIControl Control)
	{
		// Each graphics sub-button opens the dialog and then selects its own page (0 to 3), which
		// OnRender reads back to highlight that button.
		DialogGraphicsOptions.MakeVisible();
		DialogGraphicsOptions.SelectTabPage( 0 );
	}
	private void GfxTextureQuality_OnClick(MGUIControl Control)
	{
		DialogGraphicsOptions.MakeVisible();
		DialogGraphicsOptions.SelectTabPage( 1 );
	}
	private void GfxMisc_OnClick(MGUIControl Control)
	{
		DialogGraphicsOptions.MakeVisible();
		DialogGraphicsOptions.SelectTabPage( 2 );
	}
	private void GfxVideo_OnClick(MGUIControl Control)
	{
		DialogGraphicsOptions.MakeVisible();
		DialogGraphicsOptions.SelectTabPage( 3 );
	}
	
	// <summary>
	// Game Options
	// </summary>
	private void GmUserPref_OnClick(MGUIControl Control)
	{
		// Game-options sub-buttons follow the same pattern with pages 0 to 3.
		DialogGameOptions.MakeVisible();
		DialogGameOptions.SelectTabPage( 0 );
	}
	private void GmInputAudio_OnClick(MGUIControl Control)
	{
		DialogGameOptions.MakeVisible();
		DialogGameOptions.SelectTabPage( 1 );
	}
	private void GmNetworking_OnClick(MGUIControl Control)
	{
		DialogGameOptions.MakeVisible();
		DialogGameOptions.SelectTabPage( 2 );
	}
	private void GmModules_OnClick(MGUIControl Control)
	{
		DialogGameOptions.MakeVisible();
		DialogGameOptions.SelectTabPage( 3 );
	}
}

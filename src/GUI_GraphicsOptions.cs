/*
 * Builds and drives a four-tab graphics options dialog that edits renderer and config settings.
 * The constructor builds the controls, sorts them into per-tab lists, gives them shared sound
 * schemes, and loads their values from the config files, the renderer and the canvas size. Every
 * user action reaches dialog_DialogEvent, which switches on the control's ID. Most handlers push
 * the value to the renderer, the config, or both. SelectTabPage shows one tab's list and hides the
 * rest, and it re-derives the restart buttons and HDR enabled states, which would otherwise be
 * overwritten when the whole list is made visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ScriptingSystem;

public class GUI_GraphicsOptions : MGUIDialog { // Class GUI_GraphicsOptions
	
	public static string ClassName = "GUI_GraphicsOptions";
	/// <summary>
	/// Shared by all instances, so precaching for this class name runs once until it succeeds.
	/// </summary>
	private static bool HasCached = false;
	public static void Precache()
	{
		if( !HasCached )
		{
			// The precacher returns the new cached state, so a failed precache leaves the flag
			// false and the next call tries again.
			HasCached = MPrecacher.Precache( ClassName, HasCached );
		}
	}

    private const int IDC_CLOSE = 1;
    /// <summary>
    /// Several controls share this ID: the tone mapping and blue shift check boxes and all four HDR
    /// sliders. One handler therefore re-reads every HDR control whenever any of them changes.
    /// </summary>
    private const int IDC_HDR = 2;
    private const int IDC_MISC = 4;
    private const int IDC_OCCLUSIONTESTING = 5;
    private const int IDC_TRIPLEBUFFERING = 6;
    private const int IDC_ENABLEMOTIONBLUR = 8;
    private const int IDC_RENDERSHADOWS = 9;
    /// <summary>
    /// Shared by the gamma, brightness and contrast sliders, so any one of them re-applies and
    /// saves all three values together.
    /// </summary>
    private const int IDC_GAMMASETTINGS = 11;
    private const int IDC_VISIBLERANGE = 12;

    private const int IDC_TEXTURESIZEPERCENT = 13;
    private const int IDC_SHADOWMAPSCALE = 14;
    private const int IDC_ANISOTROPYLEVEL = 15;
    private const int IDC_VIDEOAPPLY = 16;

    private const int IDC_HDRRESTART = 17;
    private const int IDC_HDRENABLED = 18;
    private const int IDC_STATICSHADOWRESTART = 19;

    private const int IDC_CHANGESTATICSHADOWS = 20;

    private MGUIPictureLabel mguiBackground;

    private MGUICheckBox     mguiCheckBox1;
    private MGUICheckBox     mguiCheckBox2;
    private MGUICheckBox     mguiCheckBox3;
    private MGUISlider       mguiSlider1;
    private MGUIStatic       mguiStatic1;
    private MGUISlider       mguiSlider2;
    private MGUIStatic       mguiStatic2;
    private MGUISlider       mguiSlider3;
    private MGUIStatic       mguiStatic3;
    private MGUISlider       mguiSlider4;
    private MGUIStatic       mguiStatic4;

    private MGUISlider       mguiSlider5;
    private MGUIStatic       mguiStatic5;
    private MGUISlider       mguiSlider6;
    private MGUIStatic       mguiStatic6;
    private MGUIComboBox     mguiComboBox1;
    private MGUIStatic       mguiStatic7;

    private MGUICheckBox     mguiCheckBox8;
    private MGUICheckBox     mguiCheckBox10;
    private MGUICheckBox     mguiCheckBox11;
    private MGUICheckBox mguiCheckBox15;

    private MGUISlider       mguiSlider7;
    private MGUISlider       mguiSlider8;
    private MGUISlider       mguiSlider9;
    private MGUISlider       mguiSlider10;
    private MGUIStatic       mguiStatic8;
    private MGUIStatic       mguiStatic9;
    private MGUIStatic       mguiStatic10;
    private MGUIStatic       mguiStatic11;

    private MGUIButton       VideoApplyButton;
    private MGUIStatic       VideoResolutionsText;
    private MGUIComboBox     VideoResolutionsCombo;
    private MGUICheckBox     VideoFullScreenCheck;
    private MGUICheckBox     VideoVSyncCheck;

    private MGUIButton HDRRestartButton;
    private MGUIButton StaticShadowsRestartButton;
    private MGUIButton MotionBlurRestartButton;

    /// <summary>
    /// Sound fields are static and initialized when the class loads, so every dialog instance plays
    /// the same precached sounds.
    /// </summary>
    private static MSound StaticMouseEnterSound = MPrecacher.PrecacheSound( ClassName, "Menu_hover1.wav", true );
	private static MSound StaticMouseLeaveSound = MPrecacher.PrecacheSound( ClassName, "Menu_hover2.wav", true );
	private static MSound StaticSelectedSound = MPrecacher.PrecacheSound( ClassName, "Menu_click2.wav", true );
	private static MSound StaticDeselectedSound = MPrecacher.PrecacheSound( ClassName, "Menu_click3.wav", true );
	private static MSound StaticSliderReleaseSound = MPrecacher.PrecacheSound( ClassName, "Menu_click1.wav", true );
	private static MSound StaticKeyPressSound = MPrecacher.PrecacheSound( ClassName, "Menu_type1b.wav", true );
	private static MSound StaticDropDownSound = MPrecacher.PrecacheSound( ClassName, "Menu_dropdown1.wav", true );

	/// <summary>
	/// Holds the index most recently passed to SelectTabPage, and GetSelectedTabPage returns it.
	/// </summary>
	private int SelectedTabPage;
	/// <summary>
	/// These three flags flip on every toggle of their check box, so they record whether the box
	/// now differs from its state when the dialog was built. They drive whether the matching
	/// restart button is shown.
	/// </summary>
	private bool ChangedHDR;
	private bool ChangedStaticShadows;
	private bool ChangedMotionBlur;


	/// <summary>
	/// This count must match the number of lists in TabControls, because SelectTabPage indexes the
	/// array from 0 up to this value.
	/// </summary>
	private const int NUM_TAB_PAGES = 4;
	public const int TAB_HDR = 0;
	public const int TAB_TEXTURE_QUALITY = 1;
	public const int TAB_MISC = 2;
	public const int TAB_VIDEO = 3;

    public GUI_GraphicsOptions()
	{
        // Precache is static and guarded, so constructing several dialogs precaches only once.
        GUI_GraphicsOptions.Precache();
		// Creates the controls and adds them to the dialog. It must run first because every line
		// below dereferences those fields.
		InitializeComponent();
		hasDialogEventHandler = true;
		
		
		// TabControls is a field initializer, so its four lists already exist before this
		// constructor body runs.
		TabControls[ TAB_HDR ].Add( mguiCheckBox1 );
		TabControls[ TAB_HDR ].Add( mguiCheckBox2 );
		TabControls[ TAB_HDR ].Add( mguiCheckBox3 );
		TabControls[ TAB_HDR ].Add( mguiSlider1 );
		TabControls[ TAB_HDR ].Add( mguiStatic1 );
		TabControls[ TAB_HDR ].Add( mguiSlider2 );
		TabControls[ TAB_HDR ].Add( mguiStatic2 );
		TabControls[ TAB_HDR ].Add( mguiSlider3 );
		TabControls[ TAB_HDR ].Add( mguiStatic3 );
		TabControls[ TAB_HDR ].Add( mguiSlider4 );
		TabControls[ TAB_HDR ].Add( mguiStatic4 );
		TabControls[ TAB_HDR ].Add( HDRRestartButton );
		
		
		TabControls[ TAB_TEXTURE_QUALITY ].Add( mguiSlider5 );
		TabControls[ TAB_TEXTURE_QUALITY ].Add( mguiStatic5 );
		TabControls[ TAB_TEXTURE_QUALITY ].Add( mguiSlider6 );
		TabControls[ TAB_TEXTURE_QUALITY ].Add( mguiStatic6 );
		TabControls[ TAB_TEXTURE_QUALITY ].Add( mguiComboBox1 );
		// The item data is the anisotropy level itself. The handler passes SelectedItemData
		// straight to the renderer, and SetSelectedByData uses the config value to pick the item.
		mguiComboBox1.AddItem( "1x Anisotropy", 1 );
		mguiComboBox1.AddItem( "4x Anisotropy", 4 );
		mguiComboBox1.AddItem( "8x Anisotropy", 8 );
		mguiComboBox1.AddItem( "16x Anisotropy", 16 );
		mguiComboBox1.Location = mguiComboBox1.Location;
        mguiComboBox1.Size = mguiComboBox1.Size;		
		TabControls[ TAB_TEXTURE_QUALITY ].Add( mguiStatic7 );
		
		
		TabControls[ TAB_MISC ].Add( mguiCheckBox8 );
		TabControls[ TAB_MISC ].Add( mguiCheckBox10 );
		TabControls[ TAB_MISC ].Add( mguiCheckBox11 );
		TabControls[ TAB_MISC ].Add( mguiSlider7 );
		TabControls[ TAB_MISC ].Add( mguiSlider8 );
		TabControls[ TAB_MISC ].Add( mguiSlider9 );
		TabControls[ TAB_MISC ].Add( mguiSlider10 );
		TabControls[ TAB_MISC ].Add( mguiStatic8 );
		TabControls[ TAB_MISC ].Add( mguiStatic9 );
		TabControls[ TAB_MISC ].Add( mguiStatic10 );
		TabControls[ TAB_MISC ].Add( mguiStatic11 );
		

		TabControls[ TAB_MISC ].Add( mguiCheckBox15 );

		TabControls[ TAB_MISC ].Add( StaticShadowsRestartButton );
 
        TabControls[TAB_MISC].Add(MotionBlurRestartButton);
		
		
		TabControls[ GUI_GraphicsOptions.TAB_VIDEO ].Add( VideoApplyButton );
		TabControls[ GUI_GraphicsOptions.TAB_VIDEO ].Add( VideoResolutionsCombo );
		TabControls[ GUI_GraphicsOptions.TAB_VIDEO ].Add( VideoFullScreenCheck );
		TabControls[ GUI_GraphicsOptions.TAB_VIDEO ].Add( VideoVSyncCheck );
		TabControls[ GUI_GraphicsOptions.TAB_VIDEO ].Add( VideoResolutionsText );

		
		
		// This runs before the check boxes are loaded from config, so the HDR enabled states set
		// here come from the default Checked value. They are corrected later in the constructor.
		SelectTabPage( GUI_GraphicsOptions.TAB_HDR );
		
		
		mguiCheckBox1.SetControlSoundVolume( 0.5f );
		mguiCheckBox1.SetMouseEnterSound( StaticMouseEnterSound );
		mguiCheckBox1.SetMouseLeaveSound( StaticMouseLeaveSound );
		// Unlike the other check boxes, the HDR toggle plays the drop-down sound when selected.
		mguiCheckBox1.SetSelectedSound( StaticDropDownSound );
		mguiCheckBox1.SetDeselectedSound( StaticDeselectedSound );
		mguiCheckBox1.SetKeyPressSound( StaticKeyPressSound );
		
		mguiCheckBox2.SetControlSoundVolume( 0.5f );
		mguiCheckBox2.SetMouseEnterSound( StaticMouseEnterSound );
		mguiCheckBox2.SetMouseLeaveSound( StaticMouseLeaveSound );
		mguiCheckBox2.SetSelectedSound( StaticSelectedSound );
		mguiCheckBox2.SetDeselectedSound( StaticDeselectedSound );
		mguiCheckBox2.SetKeyPressSound( StaticKeyPressSound );
		// Other check boxes and buttons take their sounds from mguiCheckBox2, which is configured
		// just above.
		mguiCheckBox3.UseControlSoundScheme( mguiCheckBox2 );
		mguiCheckBox8.UseControlSoundScheme( mguiCheckBox2 );
		mguiCheckBox10.UseControlSoundScheme( mguiCheckBox2 );
		mguiCheckBox11.UseControlSoundScheme( mguiCheckBox2 );
		
		VideoApplyButton.UseControlSoundScheme( mguiCheckBox2 );
		VideoFullScreenCheck.UseControlSoundScheme( mguiCheckBox2 );
		VideoVSyncCheck.UseControlSoundScheme( mguiCheckBox2 );
		
		HDRRestartButton.UseControlSoundScheme( mguiCheckBox2 );
		
		mguiComboBox1.SetControlSoundVolume( 0.5f );
		mguiComboBox1.SetMouseEnterSound( StaticMouseEnterSound );
		mguiComboBox1.SetMouseLeaveSound( StaticMouseLeaveSound );
		mguiComboBox1.SetSelectedSound( StaticSelectedSound );
		mguiComboBox1.SetDropDownSound( StaticDropDownSound );
		mguiComboBox1.SetDeselectedSound( StaticDeselectedSound );
		
		VideoResolutionsCombo.UseControlSoundScheme( mguiComboBox1 );
		
		
		mguiSlider1.SetControlSoundVolume( 0.5f );
		mguiSlider1.SetMouseEnterSound( StaticMouseEnterSound );
		mguiSlider1.SetMouseLeaveSound( StaticMouseLeaveSound );
		mguiSlider1.SetSelectedSound( StaticSelectedSound );
		mguiSlider1.SetDeselectedSound( StaticSliderReleaseSound );
		
		mguiSlider2.UseControlSoundScheme( mguiSlider1 );
		mguiSlider3.UseControlSoundScheme( mguiSlider1 );
		mguiSlider4.UseControlSoundScheme( mguiSlider1 );
		mguiSlider5.UseControlSoundScheme( mguiSlider1 );
		mguiSlider6.UseControlSoundScheme( mguiSlider1 );
		mguiSlider7.UseControlSoundScheme( mguiSlider1 );
		mguiSlider8.UseControlSoundScheme( mguiSlider1 );
		mguiSlider9.UseControlSoundScheme( mguiSlider1 );
		mguiSlider10.UseControlSoundScheme( mguiSlider1 );
		
		
		// A check box reports its changes through its ControlID, so each one needs a value from
		// the handler's switch or its events fall through unhandled.
		mguiCheckBox1.Checked = MConfigFile.MainConfig.GetBool( "HDREnabled" );
		mguiCheckBox1.ControlID = IDC_HDRENABLED;
		
		mguiCheckBox2.Checked = MConfigFile.MainConfig.GetBool( "ToneMapping" );
		mguiCheckBox2.ControlID = IDC_HDR;
		
		mguiCheckBox3.Checked = MConfigFile.MainConfig.GetBool( "BlueShift" );
		mguiCheckBox3.ControlID = IDC_HDR;
		
		mguiSlider1.UnitScale = 0.01f;
		mguiSlider1.Min = 0;
		mguiSlider1.Max = 200;
		// The exposure is stored as a float and the slider holds hundredths. For example, 1.25
		// becomes 125 and UnitScale shows it as 1.25. With Min 0 and Max 200 the slider spans
		// exposure 0.0 to 2.0.
		mguiSlider1.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "HDRExposure" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider1.ControlID = IDC_HDR;
		
		mguiSlider2.Min = 0;
		mguiSlider2.Max = 100;
		// The luminance sliders hold whole units, so the cast truncates a stored 12.7 to 12.
		mguiSlider2.Value = (int)MConfigFile.MainConfig.GetFloat( "HDRMinLum" );
		mguiSlider2.ControlID = IDC_HDR;
		
		mguiSlider3.Min = 0;
		mguiSlider3.Max = 300;
		mguiSlider3.Value = (int)MConfigFile.MainConfig.GetFloat( "HDRMaxLum" );
		mguiSlider3.ControlID = IDC_HDR;
		
		mguiSlider4.UnitScale = 0.01f;
		// No Min or Max is set here, so this slider keeps its default range.
		mguiSlider4.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "BlueShiftCoef" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider4.ControlID = IDC_HDR;
		
		// Every HDR sub-control is usable only while HDR itself is checked. The handler and
		// SelectTabPage repeat this same rule.
		mguiCheckBox2.Enabled = mguiCheckBox1.Checked;
		mguiCheckBox3.Enabled = mguiCheckBox1.Checked;
		mguiSlider1.Enabled = mguiCheckBox1.Checked;
		mguiSlider2.Enabled = mguiCheckBox1.Checked;
		mguiSlider3.Enabled = mguiCheckBox1.Checked;
		mguiSlider4.Enabled = mguiCheckBox1.Checked;
		mguiStatic1.Enabled = mguiCheckBox1.Checked;
		mguiStatic2.Enabled = mguiCheckBox1.Checked;
		mguiStatic3.Enabled = mguiCheckBox1.Checked;
		mguiStatic4.Enabled = mguiCheckBox1.Checked;
		
		HDRRestartButton.ControlID = IDC_HDRRESTART;


		// The texture slider is read from the renderer, not the config, and MakeVisible refreshes
		// it the same way.
		mguiSlider5.Value = (int)MRenderWrap.TextureSizePercent;
		mguiSlider5.ControlID = IDC_TEXTURESIZEPERCENT;
		// The config holds the shadow scale as a fraction, and the slider shows it as a percent
		// (0.5 becomes 50).
		mguiSlider6.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "ShadowMapScale" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider6.ControlID = IDC_SHADOWMAPSCALE;
		mguiComboBox1.SetSelectedByData( MConfigFile.MainConfig.GetInt( "AnisotropyLevel" ) );
		mguiComboBox1.ControlID = IDC_ANISOTROPYLEVEL;
		mguiCheckBox15.Checked = MConfigFile.MainConfig.GetBool( "StaticShadow" );
		mguiCheckBox15.ControlID = IDC_CHANGESTATICSHADOWS;
		
		
		mguiCheckBox8.Checked = MConfigFile.MainConfig.GetBool( "TripleBuffering" );
		mguiCheckBox8.ControlID = IDC_TRIPLEBUFFERING;
		// Motion blur is read from and written to ModuleConfig. Every other setting in this dialog
		// uses MainConfig.
		mguiCheckBox10.Checked = MConfigFile.ModuleConfig.GetBool( "EnableMotionBlur" );
		mguiCheckBox10.ControlID = IDC_ENABLEMOTIONBLUR;
		mguiCheckBox11.Checked = MConfigFile.MainConfig.GetBool( "RenderShadows" );
		mguiCheckBox11.ControlID = IDC_RENDERSHADOWS;
		
		mguiSlider7.UnitScale = 0.01f;
		mguiSlider7.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "Gamma" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider7.ControlID = IDC_GAMMASETTINGS;
		mguiSlider8.UnitScale = 0.01f;
		mguiSlider8.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "Brightness" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider8.ControlID = IDC_GAMMASETTINGS;
		mguiSlider9.UnitScale = 0.01f;
		mguiSlider9.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "Contrast" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider9.ControlID = IDC_GAMMASETTINGS;
		mguiSlider10.UnitScale = 0.01f;
		mguiSlider10.Value = (int)Math.Round( MConfigFile.MainConfig.GetFloat( "VisibleRange" ) * 100.0, MidpointRounding.AwayFromZero );
		mguiSlider10.ControlID = IDC_VISIBLERANGE;
		
		
		StaticShadowsRestartButton.ControlID = IDC_STATICSHADOWRESTART;
 
        // Both restart buttons share one ID, so pressing either goes to the same switch case,
        // which restarts the game module.
        MotionBlurRestartButton.ControlID = IDC_STATICSHADOWRESTART;
		
		
		VideoApplyButton.ControlID = IDC_VIDEOAPPLY;
		
		int width = MCanvas.Width;
		int height = MCanvas.Height;
		
		// Each device resolution becomes a "WxH" text item. The item whose size matches the
		// current canvas is selected as it is added. If none matches, the selection is left as it
		// was.
		List<Point> resolutions = MRenderWrap.GetDeviceResolutions();
		foreach( Point resolution in resolutions )
		{
			VideoResolutionsCombo.AddItem( resolution.X.ToString() + "x" + resolution.Y.ToString() );
			if( resolution.X == width && resolution.Y == height )
			{
				VideoResolutionsCombo.SelectedIndex = VideoResolutionsCombo.NumItems - 1;
			}
		}
		VideoFullScreenCheck.Checked = MRenderWrap.FullScreen;
		VideoVSyncCheck.Checked = MRenderWrap.VSync;
		
		    		
    		
		// Several flags repeat values from InitializeComponent. This Location also replaces the
		// (0, 0) set there.
		EnableCaption = false;
		Draggable = false;
		EnableMouseInput = false;
		DrawBackground = false;
		DialogEvent += new SSystem_DialogEvent( dialog_DialogEvent );
		Visible = false;
		Enabled = true;
		
		
		Location = new System.Drawing.Point( 510, 280 );
		

    }



    /// <summary>
    /// Dispatches on Control.ControlID, not on the ControlID parameter, and ignores Event. So each
    /// handler runs on any event its control raises.
    /// </summary>
    private void dialog_DialogEvent( uint Event, int ControlID, MGUIControl Control )
	{
		switch( Control.ControlID )
		{
		  case IDC_VIDEOAPPLY:
		    bool fullscreen = VideoFullScreenCheck.Checked;
		    // If no resolution matched at construction, -1 is replaced with the first listed
		    // resolution before its text is parsed.
		    if( VideoResolutionsCombo.SelectedIndex == -1 )
		    {
		      VideoResolutionsCombo.SelectedIndex = 0;
		    }
						
		    // Parsing depends on the "WxH" format built in the constructor. For "1280x720",
		    // IndexOf("x") is 4, giving "1280" and "720".
		    string widthStr  = VideoResolutionsCombo.SelectedItemText.Substring( 0, VideoResolutionsCombo.SelectedItemText.IndexOf( "x" ) );
		    string heightStr = VideoResolutionsCombo.SelectedItemText.Substring( VideoResolutionsCombo.SelectedItemText.IndexOf( "x" ) + 1 );
		    int width = Convert.ToInt32( widthStr );
		    int height = Convert.ToInt32( heightStr );
		    // The windowed size is saved only for a windowed mode. Fullscreen changes are not
		    // stored by this handler.
		    if( !fullscreen )
		    {
		      MConfigFile.MainConfig.SetInt( "WindowedWidth", width );
		      MConfigFile.MainConfig.SetInt( "WindowedHeight", height );
		    }
		    MRenderWrap.SetDisplayMode( width, height, 32, fullscreen, VideoVSyncCheck.Checked );
		    break;
		  case IDC_HDR:
		  case IDC_HDRENABLED:
		    // Only the HDR check box flips ChangedHDR and saves to config. For example, checking
		    // it then unchecking it sets the flag true then false, hiding the restart button
		    // again.
		    if( Control.ControlID == IDC_HDRENABLED )
		    {
		      ChangedHDR = !ChangedHDR;
		      MConfigFile.MainConfig.SetBool( "HDREnabled", mguiCheckBox1.Checked );
		      HDRRestartButton.Visible = ChangedHDR;
		      
		      mguiCheckBox2.Enabled = mguiCheckBox1.Checked;
		      mguiCheckBox3.Enabled = mguiCheckBox1.Checked;
		      mguiSlider1.Enabled = mguiCheckBox1.Checked;
		      mguiSlider2.Enabled = mguiCheckBox1.Checked;
		      mguiSlider3.Enabled = mguiCheckBox1.Checked;
		      mguiSlider4.Enabled = mguiCheckBox1.Checked;
		      mguiStatic1.Enabled = mguiCheckBox1.Checked;
		      mguiStatic2.Enabled = mguiCheckBox1.Checked;
		      mguiStatic3.Enabled = mguiCheckBox1.Checked;
		      mguiStatic4.Enabled = mguiCheckBox1.Checked;
		    }
		    
		    // Every HDR control is pushed to the renderer on any HDR event. Exposure and blue
		    // shift bias go back from hundredths to fractions, and the luminance values pass
		    // through unscaled.
		    MRenderWrap.HDRenabled = mguiCheckBox1.Checked;
		    MRenderWrap.ToneMapping = mguiCheckBox2.Checked;
		    MRenderWrap.BlueShift = mguiCheckBox3.Checked;
		    MRenderWrap.HDRexposure = (float)mguiSlider1.Value / (float)100f;
		    MRenderWrap.ToneMappingMinLuminance = (float)mguiSlider2.Value;
		    MRenderWrap.ToneMappingMaxLuminance = (float)mguiSlider3.Value;
		    MRenderWrap.BlueShiftLuminanceBias = (float)mguiSlider4.Value / (float)100f;
		    break;
		  case IDC_RENDERSHADOWS:
		    MRenderWrap.RenderShadowMaps = mguiCheckBox11.Checked;
		    MConfigFile.MainConfig.SetBool( "RenderShadows", mguiCheckBox11.Checked );
		    break;
		  case IDC_CHANGESTATICSHADOWS:
			// Toggling records a pending change and saves it, but does not apply it to the
			// renderer. The restart button shows while the box differs from its loaded state.
			ChangedStaticShadows = !ChangedStaticShadows;
			MConfigFile.MainConfig.SetBool( "StaticShadow", mguiCheckBox15.Checked );
			StaticShadowsRestartButton.Visible = ChangedStaticShadows;
			break;
		  case IDC_STATICSHADOWRESTART: 
		    
		    // Restarts by changing to the current game module, so settings read only at load time
		    // take effect.
		    MHelpers.ChangeModule( MHelpers.GameModuleName );
			break;
		  case IDC_HDRRESTART:
		    
		    MHelpers.ChangeModule( MHelpers.GameModuleName );
			break;
		  case IDC_GAMMASETTINGS:
		    // Arguments go in contrast, brightness, gamma order, the reverse of the slider
		    // numbering. Each is divided by 100, so a slider at 120 passes 1.2.
		    MRenderWrap.SetGammaLevel( true, (float)mguiSlider9.Value / (float)100.0, (float)mguiSlider8.Value / (float)100.0, (float)mguiSlider7.Value / (float)100.0 );
		    MConfigFile.MainConfig.SetFloat( "Gamma", (float)mguiSlider7.Value / (float)100.0 );
		    MConfigFile.MainConfig.SetFloat( "Brightness", (float)mguiSlider8.Value / (float)100.0 );
		    MConfigFile.MainConfig.SetFloat( "Contrast", (float)mguiSlider9.Value / (float)100.0 );

		    break;
		  case IDC_VISIBLERANGE:
		    MRenderWrap.VisibleRange = (float)mguiSlider10.Value / (float)100.0;
		    MConfigFile.MainConfig.SetFloat( "VisibleRange", (float)mguiSlider10.Value / (float)100.0 );
			break;
		  case IDC_SHADOWMAPSCALE:
		    // The shadow map scale and anisotropy handlers update only the renderer. Nothing here
		    // writes them back to the config.
		    MRenderWrap.ShadowmapSizePercent = (float)mguiSlider6.Value / (float)100.0;
		    break;
		  case IDC_TEXTURESIZEPERCENT:
		    // The texture percent is passed unscaled: a slider value of 75 sets 75 in both the
		    // renderer and the config.
		    MRenderWrap.TextureSizePercent = (float)mguiSlider5.Value;
		    MConfigFile.MainConfig.SetInt( "TextureSizePercent", (int)mguiSlider5.Value );
		    break;
          case IDC_ANISOTROPYLEVEL:
		    MRenderWrap.AnisotropyLevel = mguiComboBox1.SelectedItemData;
		    break;
		  case IDC_TRIPLEBUFFERING:
		    // Triple buffering is only saved to config and is not applied to the renderer here.
		    MConfigFile.MainConfig.SetBool( "TripleBuffering", mguiCheckBox8.Checked );
		    break;
          case IDC_ENABLEMOTIONBLUR:
        ChangedMotionBlur = !ChangedMotionBlur;
        MConfigFile.ModuleConfig.SetBool( "EnableMotionBlur", mguiCheckBox10.Checked );
            MotionBlurRestartButton.Visible = ChangedMotionBlur;
            break;
          case IDC_CLOSE:
            this.Visible = false;
            break;
		}

    }



  /// <summary>
  /// Shows every control in the chosen tab's list and hides every control in the others. An index
  /// outside 0 to 3 leaves every tab hidden.
  /// </summary>
  public void SelectTabPage( int tabIndex )
  	{
  		this.SelectedTabPage = tabIndex;
  		for( int i = 0; i < GUI_GraphicsOptions.NUM_TAB_PAGES; ++ i )
  		{
  			if( i == tabIndex )
  			{
  				foreach( MGUIControl control in TabControls[ i ] )
  				{
  					control.Visible = true;
  				}
  				// The loop above made every control in the list visible, including the hidden
  				// restart buttons. Their visibility and the HDR enabled states are restored from
  				// the pending-change flags and the HDR check box.
  				if( tabIndex == GUI_GraphicsOptions.TAB_HDR )
			    {
			        HDRRestartButton.Visible = ChangedHDR;
	                mguiCheckBox2.Enabled = mguiCheckBox1.Checked;
	                mguiCheckBox3.Enabled = mguiCheckBox1.Checked;
	                mguiSlider1.Enabled = mguiCheckBox1.Checked;
	                mguiSlider2.Enabled = mguiCheckBox1.Checked;
	                mguiSlider3.Enabled = mguiCheckBox1.Checked;
	                mguiSlider4.Enabled = mguiCheckBox1.Checked;
	                mguiStatic1.Enabled = mguiCheckBox1.Checked;
	                mguiStatic2.Enabled = mguiCheckBox1.Checked;
	                mguiStatic3.Enabled = mguiCheckBox1.Checked;
	                mguiStatic4.Enabled = mguiCheckBox1.Checked;
 				}
 				else if( tabIndex == GUI_GraphicsOptions.TAB_MISC )
 				{
 					StaticShadowsRestartButton.Visible = ChangedStaticShadows;
 					MotionBlurRestartButton.Visible = ChangedMotionBlur;
 				}
  			}
  			else
  			{
  				foreach( MGUIControl control in TabControls[ i ] )
  				{
  					control.Visible = false;
  				}
  			}
  		}
    }

  public int GetSelectedTabPage()
  	{
  		return this.SelectedTabPage;
  	}



    /// <summary>
    /// One control list per tab, indexed by the TAB_ constants. A control must be added to one of
    /// these lists for SelectTabPage to show or hide it.
    /// </summary>
    private List<MGUIControl>[] TabControls = { new List<MGUIControl>(), new List<MGUIControl>(), new List<MGUIControl>(), new List<MGUIControl>() };


    /// <summary>
    /// Creates each control with its position, size, text and font, and adds all of them to the
    /// dialog's Controls. Every restart button starts hidden, and the dialog gets its caption text
    /// and a size of 455 by 340.
    /// </summary>
    private void InitializeComponent() // Method InitializeComponents
    {


        uint MyFont0 = AddFont( "OCR A Extended", IDC_GAMMASETTINGS, false );




        // ### mguiBackground ###
        mguiBackground = new MGUIPictureLabel();

        // Basic
        this.mguiBackground.Location = new System.Drawing.Point( 0, -40 );
        this.mguiBackground.Size = new System.Drawing.Size( 280, 357 );

        // Texture
        this.mguiBackground.TextureFilename = "Options_BackFrame.dds";

        // ##mguiBackground##

        // ### mguiCheckBox1 ###
        mguiCheckBox1 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox1.Location = new System.Drawing.Point( 15, 30 );
        this.mguiCheckBox1.Size = new System.Drawing.Size( 164, 30 );

        // Text
        this.mguiCheckBox1.Text = "High Dynamic Range\n(requires restart)";
        this.mguiCheckBox1.TextFont = MyFont0;

        // ##mguiCheckBox1##

        // ### mguiCheckBox2 ###
        mguiCheckBox2 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox2.Location = new System.Drawing.Point( 15, 60 );
        this.mguiCheckBox2.Size = new System.Drawing.Size( 140, 30 );

        // Text
        this.mguiCheckBox2.Text = "HDR Tone Mapping";
        this.mguiCheckBox2.TextFont = MyFont0;

        // ##mguiCheckBox2##

        // ### mguiCheckBox3 ###
        mguiCheckBox3 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox3.Location = new System.Drawing.Point( 15, 90 );
        this.mguiCheckBox3.Size = new System.Drawing.Size( 130, 30 );

        // Text
        this.mguiCheckBox3.Text = "HDR Blue Shift";
        this.mguiCheckBox3.TextFont = MyFont0;

        // ##mguiCheckBox3##

        // ### mguiSlider1 ###
        mguiSlider1 = new MGUISlider();

        // Basic
        this.mguiSlider1.Location = new System.Drawing.Point( 140, 125 );
        this.mguiSlider1.Size = new System.Drawing.Size( 100, 20 );

        // ##mguiSlider1##

        // ### mguiStatic1 ###
        mguiStatic1 = new MGUIStatic();

        // Basic
        this.mguiStatic1.Location = new System.Drawing.Point( 30, 120 );
        this.mguiStatic1.Size = new System.Drawing.Size( 110, 30 );

        // Text
        this.mguiStatic1.Text = "HDR Exposure";
        this.mguiStatic1.TextFont = MyFont0;
        this.mguiStatic1.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic1##

        // ### mguiSlider2 ###
        mguiSlider2 = new MGUISlider();

        // Basic
        this.mguiSlider2.Location = new System.Drawing.Point( 140, 155 );
        this.mguiSlider2.Size = new System.Drawing.Size( 100, 20 );

        // ##mguiSlider2##

        // ### mguiStatic2 ###
        mguiStatic2 = new MGUIStatic();

        // Basic
        this.mguiStatic2.Location = new System.Drawing.Point( 30, 150 );
        this.mguiStatic2.Size = new System.Drawing.Size( 110, 30 );

        // Text
        this.mguiStatic2.Text = "Min Luminance";
        this.mguiStatic2.TextFont = MyFont0;
        this.mguiStatic2.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic2##

        // ### mguiSlider3 ###
        mguiSlider3 = new MGUISlider();

        // Basic
        this.mguiSlider3.Location = new System.Drawing.Point( 140, 185 );
        this.mguiSlider3.Size = new System.Drawing.Size( 100, 20 );

        // ##mguiSlider3##

        // ### mguiStatic3 ###
        mguiStatic3 = new MGUIStatic();

        // Basic
        this.mguiStatic3.Location = new System.Drawing.Point( 30, 180 );
        this.mguiStatic3.Size = new System.Drawing.Size( 110, 30 );

        // Text
        this.mguiStatic3.Text = "Max Luminance";
        this.mguiStatic3.TextFont = MyFont0;
        this.mguiStatic3.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic3##

        // ### mguiSlider4 ###
        mguiSlider4 = new MGUISlider();

        // Basic
        this.mguiSlider4.Location = new System.Drawing.Point( 140, 215 );
        this.mguiSlider4.Size = new System.Drawing.Size( 100, 20 );

        // ##mguiSlider4##

        // ### mguiStatic4 ###
        mguiStatic4 = new MGUIStatic();

        // Basic
        this.mguiStatic4.Location = new System.Drawing.Point( 30, 210 );
        this.mguiStatic4.Size = new System.Drawing.Size( 110, 30 );

        // Text
        this.mguiStatic4.Text = "Blue Shift Bias";
        this.mguiStatic4.TextFont = MyFont0;
        this.mguiStatic4.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic4##

        // ### mguiSlider5 ###
        mguiSlider5 = new MGUISlider();

        // Basic
        this.mguiSlider5.Location = new System.Drawing.Point( 30, 50 );
        this.mguiSlider5.Size = new System.Drawing.Size( 200, 20 );

        // ##mguiSlider5##

        // ### mguiStatic5 ###
        mguiStatic5 = new MGUIStatic();

        // Basic
        this.mguiStatic5.Location = new System.Drawing.Point( 30, 30 );
        this.mguiStatic5.Size = new System.Drawing.Size( 140, 30 );

        // Text
        this.mguiStatic5.Text = "Texture Resolution";
        this.mguiStatic5.TextFont = MyFont0;
        this.mguiStatic5.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic5##

        // ### mguiSlider6 ###
        mguiSlider6 = new MGUISlider();

        // Basic
        this.mguiSlider6.Location = new System.Drawing.Point( 30, 90 );
        this.mguiSlider6.Size = new System.Drawing.Size( 200, 20 );

        // ##mguiSlider6##

        // ### mguiStatic6 ###
        mguiStatic6 = new MGUIStatic();

        // Basic
        this.mguiStatic6.Location = new System.Drawing.Point( 30, 70 );
        this.mguiStatic6.Size = new System.Drawing.Size( 140, 30 );

        // Text
        this.mguiStatic6.Text = "Shadow Resolution";
        this.mguiStatic6.TextFont = MyFont0;
        this.mguiStatic6.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic6##

        // ### mguiComboBox1 ###
        mguiComboBox1 = new MGUIComboBox();

        // Basic
        this.mguiComboBox1.Location = new System.Drawing.Point( 50, 210 );
        this.mguiComboBox1.Size = new System.Drawing.Size( 150, 30 );

        // Text
        this.mguiComboBox1.TextFont = MyFont0;
        this.mguiComboBox1.SetTextColor( MGUIControlState.NORMAL, MHelpers.ColorFromRGBA( 180, 180, 180, 255 ) );
        this.mguiComboBox1.SetTextColor( MGUIControlState.MOUSEOVER, MHelpers.FullBrightColor );

        // Selected Item
        mguiComboBox1.SelectedItemFont = MyFont0;

        // Item Default Attributes
        // Font
        mguiComboBox1.ItemFont = MyFont0;
        mguiComboBox1.SetItemFontColor( MGUIControlState.NORMAL, MHelpers.ColorFromRGBA( 160, 160, 160, 255 ) );

        // Drop Down Menu
        mguiComboBox1.DropHeight = 30;

        // ##mguiComboBox1##

        // ### mguiStatic7 ###
        mguiStatic7 = new MGUIStatic();

        // Basic
        this.mguiStatic7.Location = new System.Drawing.Point( 20, 190 );
        this.mguiStatic7.Size = new System.Drawing.Size( 110, 30 );

        // Text
        this.mguiStatic7.Text = "Anisotropic Filtering";
        this.mguiStatic7.TextFont = MyFont0;
        this.mguiStatic7.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic7##

        // ### mguiCheckBox8 ###
        mguiCheckBox8 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox8.Location = new System.Drawing.Point( 10, 40 );
        this.mguiCheckBox8.Size = new System.Drawing.Size( 160, 30 );

        // Text
        this.mguiCheckBox8.Text = "Triple Buffering";
        this.mguiCheckBox8.TextFont = MyFont0;

        // ##mguiCheckBox8##

        // ### mguiCheckBox10 ###
        mguiCheckBox10 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox10.Location = new System.Drawing.Point( 10, 90 );
        this.mguiCheckBox10.Size = new System.Drawing.Size( 180, 30 );

        // Text
        this.mguiCheckBox10.Text = "Per-Pixel Motion Blur";
        this.mguiCheckBox10.TextFont = MyFont0;

        // ##mguiCheckBox10##

        // ### mguiCheckBox11 ###
        mguiCheckBox11 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox11.Location = new System.Drawing.Point( 10, 20 );
        this.mguiCheckBox11.Size = new System.Drawing.Size( 150, 30 );

        // Text
        this.mguiCheckBox11.Text = "Render Shadow Maps";
        this.mguiCheckBox11.TextFont = MyFont0;

        // ##mguiCheckBox11##

        // ### mguiSlider7 ###
        mguiSlider7 = new MGUISlider();

        // Basic
        this.mguiSlider7.Location = new System.Drawing.Point( 100, 180 );
        this.mguiSlider7.Size = new System.Drawing.Size( 140, 20 );

        // ##mguiSlider7##

        // ### mguiSlider8 ###
        mguiSlider8 = new MGUISlider();

        // Basic
        this.mguiSlider8.Location = new System.Drawing.Point( 100, 205 );
        this.mguiSlider8.Size = new System.Drawing.Size( 140, 20 );

        // ##mguiSlider8##

        // ### mguiSlider9 ###
        mguiSlider9 = new MGUISlider();

        // Basic
        this.mguiSlider9.Location = new System.Drawing.Point( 100, 230 );
        this.mguiSlider9.Size = new System.Drawing.Size( 140, 20 );

        // ##mguiSlider9##

        // ### mguiSlider10 ###
        mguiSlider10 = new MGUISlider();

        // Basic
        this.mguiSlider10.Location = new System.Drawing.Point( 100, 260 );
        this.mguiSlider10.Size = new System.Drawing.Size( 140, 20 );

        // ##mguiSlider10##

        // ### mguiStatic8 ###
        mguiStatic8 = new MGUIStatic();

        // Basic
        this.mguiStatic8.Location = new System.Drawing.Point( 30, 170 );
        this.mguiStatic8.Size = new System.Drawing.Size( 100, 20 );

        // Text
        this.mguiStatic8.Text = "Gamma";
        this.mguiStatic8.TextFont = MyFont0;
        this.mguiStatic8.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic8##

        // ### mguiStatic9 ###
        mguiStatic9 = new MGUIStatic();

        // Basic
        this.mguiStatic9.Location = new System.Drawing.Point( 30, 195 );
        this.mguiStatic9.Size = new System.Drawing.Size( 100, 20 );

        // Text
        this.mguiStatic9.Text = "Brightness";
        this.mguiStatic9.TextFont = MyFont0;
        this.mguiStatic9.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic9##

        // ### mguiStatic10 ###
        mguiStatic10 = new MGUIStatic();

        // Basic
        this.mguiStatic10.Location = new System.Drawing.Point( 30, 220 );
        this.mguiStatic10.Size = new System.Drawing.Size( 100, 20 );

        // Text
        this.mguiStatic10.Text = "Contrast";
        this.mguiStatic10.TextFont = MyFont0;
        this.mguiStatic10.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic10##

        // ### mguiStatic11 ###
        mguiStatic11 = new MGUIStatic();

        // Basic
        this.mguiStatic11.Location = new System.Drawing.Point( 30, 250 );
        this.mguiStatic11.Size = new System.Drawing.Size( 120, 20 );

        // Text
        this.mguiStatic11.Text = "Prefab Visibility\nRange";
        this.mguiStatic11.TextFont = MyFont0;
        this.mguiStatic11.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##mguiStatic11##

        // ### VideoResolutionsText ###
        VideoResolutionsText = new MGUIStatic();

        // Basic
        this.VideoResolutionsText.Location = new System.Drawing.Point( 120, 70 );
        this.VideoResolutionsText.Size = new System.Drawing.Size( 140, 30 );

        // Text
        this.VideoResolutionsText.Text = "Fullscreen Resolution";
        this.VideoResolutionsText.TextFont = MyFont0;
        this.VideoResolutionsText.TextFormat = ScriptingSystem.TEXT_FLAGS.LEFT | ScriptingSystem.TEXT_FLAGS.VCENTER;

        // ##VideoResolutionsText##

        // ### VideoApplyButton ###
        VideoApplyButton = new MGUIButton();

        // Basic
        this.VideoApplyButton.Location = new System.Drawing.Point( 160, 210 );
        this.VideoApplyButton.Size = new System.Drawing.Size( 60, 40 );

        // Text
        this.VideoApplyButton.Text = "Apply";
        this.VideoApplyButton.TextFont = MyFont0;

        // ##VideoApplyButton##

        // ### VideoResolutionsCombo ###
        VideoResolutionsCombo = new MGUIComboBox();

        // Basic
        this.VideoResolutionsCombo.Location = new System.Drawing.Point( 140, 105 );
        this.VideoResolutionsCombo.Size = new System.Drawing.Size( 120, 30 );

        // Text
        this.VideoResolutionsCombo.TextFont = MyFont0;
        this.VideoResolutionsCombo.SetTextColor( MGUIControlState.NORMAL, MHelpers.ColorFromRGBA( 180, 180, 180, 255 ) );
        this.VideoResolutionsCombo.SetTextColor( MGUIControlState.MOUSEOVER, MHelpers.FullBrightColor );

        // Selected Item
        VideoResolutionsCombo.SelectedItemFont = MyFont0;

        // Item Default Attributes
        // Font
        VideoResolutionsCombo.ItemFont = MyFont0;
        VideoResolutionsCombo.SetItemFontColor( MGUIControlState.NORMAL, MHelpers.ColorFromRGBA( 160, 160, 160, 255 ) );

        // Drop Down Menu
        VideoResolutionsCombo.DropHeight = 40;

        // ##VideoResolutionsCombo##

        // ### VideoFullScreenCheck ###
        VideoFullScreenCheck = new MGUICheckBox();

        // Basic
        this.VideoFullScreenCheck.Location = new System.Drawing.Point( 20, 110 );
        this.VideoFullScreenCheck.Size = new System.Drawing.Size( 160, 30 );

        // Text
        this.VideoFullScreenCheck.Text = "Full Screen";
        this.VideoFullScreenCheck.TextFont = MyFont0;

        // ##VideoFullScreenCheck##

        // ### VideoVSyncCheck ###
        VideoVSyncCheck = new MGUICheckBox();

        // Basic
        this.VideoVSyncCheck.Location = new System.Drawing.Point( 20, 140 );
        this.VideoVSyncCheck.Size = new System.Drawing.Size( 160, 30 );

        // Text
        this.VideoVSyncCheck.Text = "VSync";
        this.VideoVSyncCheck.TextFont = MyFont0;

        // ##VideoVSyncCheck##

        // ### HDRRestartButton ###
        HDRRestartButton = new MGUIButton();

        // Basic
        this.HDRRestartButton.Location = new System.Drawing.Point( 170, 27 );
        this.HDRRestartButton.Size = new System.Drawing.Size( 80, 30 );

        // Text
        this.HDRRestartButton.Text = "Restart";
        this.HDRRestartButton.TextFont = MyFont0;

        // State
        this.HDRRestartButton.Visible = false;

        // ##HDRRestartButton##

        // ### mguiCheckBox15 ###
        mguiCheckBox15 = new MGUICheckBox();

        // Basic
        this.mguiCheckBox15.Location = new System.Drawing.Point( 10, 0 );
        this.mguiCheckBox15.Size = new System.Drawing.Size( 164, 30 );

        // Text
        this.mguiCheckBox15.Text = "Static Shadows\n(Requires Restart)";
        this.mguiCheckBox15.TextFont = MyFont0;

        // ##mguiCheckBox15##

        // ### StaticShadowsRestartButton ###
        StaticShadowsRestartButton = new MGUIButton();

        // Basic
        this.StaticShadowsRestartButton.Location = new System.Drawing.Point( 160, 0 );
        this.StaticShadowsRestartButton.Size = new System.Drawing.Size( 80, 30 );

        // Text
        this.StaticShadowsRestartButton.Text = "Restart";
        this.StaticShadowsRestartButton.TextFont = MyFont0;

        // State
        this.StaticShadowsRestartButton.Visible = false;

        // ##StaticShadowsRestartButton##

         // ### MotionBlurRestartButton ###
        MotionBlurRestartButton = new MGUIButton();

        // Basic
        this.MotionBlurRestartButton.Location = new System.Drawing.Point(180, 90);
        this.MotionBlurRestartButton.Size = new System.Drawing.Size(80, 30);

        // Text
        this.MotionBlurRestartButton.Text = "Restart";
        this.MotionBlurRestartButton.TextFont = MyFont0;

        // State
        this.MotionBlurRestartButton.Visible = false;

        // ##MotionBlurRestartButton##






        // Add controls to dialog

        Controls.Add( mguiBackground );
        Controls.Add( mguiCheckBox1 );
        Controls.Add( mguiCheckBox2 );
        Controls.Add( mguiCheckBox3 );
        Controls.Add( mguiSlider1 );
        Controls.Add( mguiStatic1 );
        Controls.Add( mguiSlider2 );
        Controls.Add( mguiStatic2 );
        Controls.Add( mguiSlider3 );
        Controls.Add( mguiStatic3 );
        Controls.Add( mguiSlider4 );
        Controls.Add( mguiStatic4 );
        Controls.Add( mguiSlider5 );
        Controls.Add( mguiStatic5 );
        Controls.Add( mguiSlider6 );
        Controls.Add( mguiStatic6 );
        Controls.Add( mguiComboBox1 );
        Controls.Add( mguiStatic7 );
        Controls.Add( mguiCheckBox8 );
        Controls.Add( mguiCheckBox10 );
        Controls.Add( mguiCheckBox11 );
        Controls.Add( mguiSlider7 );
        Controls.Add( mguiSlider8 );
        Controls.Add( mguiSlider9 );
        Controls.Add( mguiSlider10 );
        Controls.Add( mguiStatic8 );
        Controls.Add( mguiStatic9 );
        Controls.Add( mguiStatic10 );
        Controls.Add( mguiStatic11 );
        Controls.Add( VideoResolutionsCombo );
        Controls.Add( VideoApplyButton );
        Controls.Add( VideoFullScreenCheck );
        Controls.Add( VideoVSyncCheck );
        Controls.Add( VideoResolutionsText );
        Controls.Add( HDRRestartButton );
        Controls.Add( mguiCheckBox15 );
        Controls.Add( StaticShadowsRestartButton );
        Controls.Add(MotionBlurRestartButton);

        EnableCaption = false;
        EnableMouseInput = false;
        Location = new System.Drawing.Point( 0, 0 );
        Size = new System.Drawing.Size( 455, 340 );

        Text = "Graphics Options";



    } //InitializeComponents

	public override void MakeVisible()
	{
		// The texture size may have changed elsewhere since the dialog was built, so the slider is
		// re-read from the renderer before the base class shows the dialog.
		mguiSlider5.Value = (int)MRenderWrap.TextureSizePercent;
		
		
		base.MakeVisible();
	}

};

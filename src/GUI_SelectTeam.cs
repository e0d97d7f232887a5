/*
 * Runs a squad-choice screen with two clickable squads, each made of a banner button and a logo
 * button that share one click handler and one sound scheme. Show resets the choice, centres the
 * dialog and stamps showTime, and OnRender then slides side frames in from the screen edges and
 * fades each squad's tint as the mouse hovers. A click stamps teamSelectionTime, which makes
 * OnRender slide the other squad's frames away and, one second later, hide the dialog and join
 * team 1 or 2. After Hide, OnRender keeps drawing the frames sliding back out for about 0.3
 * seconds.
 */
using ScriptingSystem;

public class GUI_SelectTeam : MGUIDialog
{
    void InitializeComponent()
    {
        mguiButton1 = new MGUIPictureButton();
        mguiButton2 = new MGUIPictureButton();
        mguiButtonLogo1 = new MGUIPictureButton();
        mguiButtonLogo2 = new MGUIPictureButton();

        // mguiButton1
        mguiButton1.ControlID = 11;
        mguiButton1.Location = new System.Drawing.Point(-60, -120);
        mguiButton1.Size = new System.Drawing.Size(111, 18);
        mguiButton1.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255,255,255,180));
        mguiButton1.SetTextureColor(MGUIControlState.MouseOver, MHelpers.ColorFromRGBA(220,220,220,255));
        mguiButton1.SetTextureColor(MGUIControlState.MouseDown, MHelpers.FullBrightColor);
        mguiButton1.SetTexture(MGUIControlState.Normal, ViperSquad, 111, 18);
        mguiButton1.SetTexture(MGUIControlState.MouseOver, ViperSquadGlow, 111, 18);
        mguiButton1.SetTexture(MGUIControlState.MouseDown, ViperSquadGlow, 111, 18);
        mguiButton1.OnClick += new ScriptingSystem.SSystem_ControlEvent(mguiButton1_OnClick);
        mguiButton1.SetControlSoundVolume(1.0f);
        mguiButton1.SetMouseEnterSound(TeamSelectHoverOnSound);
        mguiButton1.SetMouseLeaveSound(TeamSelectHoverOffSound);
        mguiButton1.SetSelectedSound(ViperSquadSelectedSound);

        // mguiButtonLogo1
        mguiButtonLogo1.ControlID = 11;
        mguiButtonLogo1.Location = new System.Drawing.Point(-30, -95);
        mguiButtonLogo1.Size = new System.Drawing.Size(107, 95);
        mguiButtonLogo1.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(220,220,220,255));
        mguiButtonLogo1.SetTextureColor(MGUIControlState.MouseOver, MHelpers.ColorFromRGBA(255,255,255,255));
        mguiButtonLogo1.SetTextureColor(MGUIControlState.MouseDown, MHelpers.FullBrightColor);
        mguiButtonLogo1.SetTexture(MGUIControlState.Normal, ViperSquadLogo, 182, 163);
        mguiButtonLogo1.OnClick += new ScriptingSystem.SSystem_ControlEvent(mguiButton1_OnClick);
        mguiButtonLogo1.UseControlSoundScheme(mguiButton1);

        // mguiButton2
        mguiButton2.ControlID = 12;
        mguiButton2.Location = new System.Drawing.Point(340, -120);
        mguiButton2.Size = new System.Drawing.Size(111, 18);
        mguiButton2.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(255,255,255,180));
        mguiButton2.SetTextureColor(MGUIControlState.MouseOver, MHelpers.ColorFromRGBA(220,220,220,255));
        mguiButton2.SetTextureColor(MGUIControlState.MouseDown, MHelpers.FullBrightColor);
        mguiButton2.SetTexture(MGUIControlState.Normal, VenomSquad, 111, 18);
        mguiButton2.SetTexture(MGUIControlState.MouseOver, VenomSquadGlow, 111, 18);
        mguiButton2.SetTexture(MGUIControlState.MouseDown, VenomSquadGlow, 111, 18);
        mguiButton2.OnClick += new ScriptingSystem.SSystem_ControlEvent(mguiButton2_OnClick);
        mguiButton2.SetControlSoundVolume(1.0f);
        mguiButton2.SetMouseEnterSound(TeamSelectHoverOnSound);
        mguiButton2.SetMouseLeaveSound(TeamSelectHoverOffSound);
        mguiButton2.SetSelectedSound(VenomSquadSelectedSound);

        // mguiButtonLogo2
        mguiButtonLogo2.ControlID = 12;
        mguiButtonLogo2.Location = new System.Drawing.Point(300, -99);
        mguiButtonLogo2.Size = new System.Drawing.Size(128, 96);
        mguiButtonLogo2.SetTextureColor(MGUIControlState.Normal, MHelpers.ColorFromRGBA(220,220,220,255));
        mguiButtonLogo2.SetTextureColor(MGUIControlState.MouseOver, MHelpers.ColorFromRGBA(255,255,255,255));
        mguiButtonLogo2.SetTextureColor(MGUIControlState.MouseDown, MHelpers.FullBrightColor);
        mguiButtonLogo2.SetTexture(MGUIControlState.Normal, VenomSquadLogo, 226, 169);
        mguiButtonLogo2.OnClick += new ScriptingSystem.SSystem_ControlEvent(mguiButton2_OnClick);
        mguiButtonLogo2.UseControlSoundScheme(mguiButton2);


        this.Controls.Add(mguiButton1);
        this.Controls.Add(mguiButton2);
        this.Controls.Add(mguiButtonLogo1);
        this.Controls.Add(mguiButtonLogo2);

        this.EnableMouseInput = true;
        this.Location = new System.Drawing.Point(0, 0);
        this.Size = new System.Drawing.Size(400, 200);
        this.Text = "Dialog Caption";
    }

    /// <summary>
    /// Lets Precache skip MPrecacher.Precache once that call has returned true.
    /// </summary>
    static bool HasCached = false;
    public static string ClassName = "GUI_SelectTeam";

    /// <summary>
    /// Static initializers run in textual order, so ClassName must stay declared above these sound
    /// fields or they would be precached with a null class name.
    /// </summary>
    static MSound TeamSelectHoverOnSound = MPrecacher.PrecacheSound(ClassName, "SelectTeamHoverOn.wav", true);
    static MSound TeamSelectHoverOffSound = MPrecacher.PrecacheSound(ClassName, "SelectTeamHoverOff.wav", true);
    static MSound ViperSquadSelectedSound = MPrecacher.PrecacheSound(ClassName, "ViperSquadSelected.wav", true);
    static MSound VenomSquadSelectedSound = MPrecacher.PrecacheSound(ClassName, "VenomSquadSelected.wav", true);

    /// <summary>
    /// Called from the constructor, so every new instance reaches the precache guard before its
    /// buttons are built.
    /// </summary>
    public static void Precache()
    {
        if (!HasCached)
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
    }

    MGUIPictureButton mguiButton1;
    MGUIPictureButton mguiButton2;
    MGUIPictureButton mguiButtonLogo1;
    MGUIPictureButton mguiButtonLogo2;

    MGUIStatic mguiStatic1;
    MGUIPictureLabel mguiPictureLabel1;
    MGUIPictureLabel mguiPictureLabel2;

    MTexture TeamFrame = new MTexture();
    MTexture TeamTopFrame = new MTexture();
    MTexture TeamFrameSmall = new MTexture();
    /// <summary>
    /// Field initializers run before the constructor body, so these objects already exist when
    /// InitializeComponent hands them to the buttons; Load fills them only afterwards.
    /// </summary>
    public MTexture ViperSquad = new MTexture();
    public MTexture ViperSquadGlow = new MTexture();
    public MTexture ViperSquadLogo = new MTexture();
    public MTexture VenomSquad = new MTexture();
    public MTexture VenomSquadGlow = new MTexture();
    public MTexture VenomSquadLogo = new MTexture();


    int redval = 255;

    bool hasBeenShown = false;
    /// <summary>
    /// Starting far in the past puts any animation timed from these values at its end state; Show
    /// and Hide overwrite them before they matter.
    /// </summary>
    float teamSelectionTime = -10000.0f;
    float showTime = -10000.0f;

    /// <summary>
    /// The dialog starts invisible and disabled; only Show turns it on.
    /// </summary>
    public GUI_SelectTeam()
    {

        Precache();
        InitializeComponent();

        base.Visible = false;
        base.Enabled = false;
        base.DrawBackground = false;
        base.Draggable = false;

        TeamFrame.Load("Menu_TeamFrame.dds");
        TeamTopFrame.Load("Menu_TeamTopFrame.dds");
        TeamFrameSmall.Load("Menu_TeamFrameSmall.dds");
        ViperSquad.Load("ViperSquad.dds");
        ViperSquadGlow.Load("ViperSquadGlow.dds");
        ViperSquadLogo.Load("ViperSquadLogo.dds");
        VenomSquad.Load("VenomSquad.dds");
        VenomSquadGlow.Load("VenomSquadGlow.dds");
        VenomSquadLogo.Load("VenomSquadLogo.dds");
    }

    /// <summary>
    /// Both the banner and the logo of squad one route here, so either one selects the squad.
    /// </summary>
    private void mguiButton1_OnClick(MGUIControl Control)
    {
        bTeam1Selected = true;
        teamSelectionTime = MHelpers.Seconds;
        HideElements();
    }

    private void mguiButton2_OnClick(MGUIControl Control)
    {
        bTeam2Selected = true;
        teamSelectionTime = MHelpers.Seconds;
        HideElements();
    }

    /// <summary>
    /// Only the four buttons are toggled here; frames and caption are drawn by OnRender from the
    /// hidden flag.
    /// </summary>
    protected void ShowElements()
    {
        mguiButton1.Visible = true;
        mguiButton2.Visible = true;
        mguiButtonLogo1.Visible = true;
        mguiButtonLogo2.Visible = true;
    }

    protected void HideElements()
    {
        mguiButton1.Visible = false;
        mguiButton2.Visible = false;
        mguiButtonLogo1.Visible = false;
        mguiButtonLogo2.Visible = false;
    }


    /// <summary>
    /// Chooses which branch OnRender takes; Hide sets it but leaves Enabled and Visible as they
    /// were.
    /// </summary>
    bool TeamDialogHidden = true;

    public bool IsShowing()
    {
        return !TeamDialogHidden;
    }

    public void Show()
    {
        TeamDialogHidden = false;
        showTime = MHelpers.Seconds;
        base.Enabled = true;
        base.Visible = true;
        bTeam1Selected = false;
        bTeam2Selected = false;
        MakeVisible();
        // Centres on the canvas using width minus 6; a 400 by 200 size on a 1024 by 768 canvas
        // gives (315, 284).
        base.Location = new System.Drawing.Point((MCanvas.Width - (int)(base.SizeVector.x - 6)) / 2, ((MCanvas.Height) - (int)base.SizeVector.y) / 2);
        base.BringToTop();
        ShowElements();
        hasBeenShown = true;
    }

    public void Hide()
    {
        TeamDialogHidden = true;
        // showTime is reused here as the start of the slide-out drawn in OnRender's second branch.
        showTime = MHelpers.Seconds;
        HideElements();

    }
    uint greyColor = MHelpers.ColorFromRGBA(120, 120, 120, 120);
    uint mainColor = MHelpers.ColorFromRGBA(0, 0, 0, 100);

    bool bTeam1Selected = false;
    bool bTeam2Selected = false;

    /// <summary>
    /// Brightness for each squad's tint, ramped between 200 and 255 by 5 per frame.
    /// </summary>
    int team1redval = 255;
    int team2redval = 255;

    /// <summary>
    /// Hover nudge from 0 down to -10, one pixel per frame; it is added to the slide distance, so
    /// -10 draws each frame 10 pixels nearer the centre.
    /// </summary>
    int m_nTeam1HoverNegOffset = 0;
    int m_nTeam2HoverNegOffset = 0;

    public override void OnRender()
    {
        if (!TeamDialogHidden && !Minimized)
        {
            uint TeamMenuModColor = MHelpers.ColorFromRGBA(redval, 0, 0, 255);

            // Slide-in distance shrinks by 2000 pixels per second, from 512 to 0 in 0.256 s; at
            // 0.1 s it is 312. The top bar's 100 reaches 0 after 0.2 s.
            int moveInMult = (int)((512 - (MHelpers.Seconds - showTime) * 2000));
            if (moveInMult < 0) moveInMult = 0;
            int moveInMult2 = (int)((100 - (MHelpers.Seconds - showTime) * 500));
            if (moveInMult2 < 0) moveInMult2 = 0;

            if (mguiButtonLogo1.MouseOver || mguiButton1.MouseOver)
            {
                // From 255 the fall-off takes 11 steps of 5 and lands exactly on 200; the else
                // branches pin the value at either end.
                if (team1redval < 255)
                {
                    team1redval += 5;
                }
                else
                {
                    team1redval = 255;
                }

                if (m_nTeam1HoverNegOffset > -10)
                {
                    m_nTeam1HoverNegOffset--;
                }
            }
            else
            {
                if (team1redval > 200)
                {
                    team1redval -= 5;
                }
                else
                {
                    team1redval = 200;
                }


                if (m_nTeam1HoverNegOffset < 0)
                {
                    m_nTeam1HoverNegOffset++;
                }

            }


            // Writing the same colour into Normal and MouseOver keeps the button's own state
            // colours from overriding the fade.
            uint teamcolor = MHelpers.ColorFromRGBA(team1redval, team1redval, team1redval, 255);
            mguiButton1.SetTextureColor(MGUIControlState.MouseOver, teamcolor);
            mguiButtonLogo1.SetTextureColor(MGUIControlState.MouseOver, teamcolor);
            mguiButton1.SetTextureColor(MGUIControlState.Normal, teamcolor);
            mguiButtonLogo1.SetTextureColor(MGUIControlState.Normal, teamcolor);

            if (mguiButtonLogo2.MouseOver || mguiButton2.MouseOver)
            {
                if (team2redval < 255)
                {
                    team2redval += 5;
                }
                else
                {
                    team2redval = 255;
                }

                if (m_nTeam2HoverNegOffset > -10)
                {
                    m_nTeam2HoverNegOffset--;
                    // Squad two's banner button also shifts one pixel per frame, moving with its
                    // frame.
                    mguiButton2.LocationVector.x -= 1;
                }




            }
            else
            {
                if (team2redval > 200)
                {
                    team2redval -= 5;
                }
                else
                {
                    team2redval = 200;
                }

                if (m_nTeam2HoverNegOffset < 0)
                {
                    m_nTeam2HoverNegOffset++;
                    mguiButton2.LocationVector.x += 1;
                }


            }



            teamcolor = MHelpers.ColorFromRGBA(team2redval, team2redval, team2redval, 255);
            mguiButton2.SetTextureColor(MGUIControlState.MouseOver, teamcolor);
            mguiButtonLogo2.SetTextureColor(MGUIControlState.MouseOver, teamcolor);
            mguiButton2.SetTextureColor(MGUIControlState.Normal, teamcolor);
            mguiButtonLogo2.SetTextureColor(MGUIControlState.Normal, teamcolor);



            // Once squad two is picked, the left frames slide off instead: 0.5 s after the click
            // the distance is 1000, putting the large frame at x = -1080.
            int moveclamper = moveInMult;
            if (bTeam2Selected)
            {
                moveclamper = (int)((MHelpers.Seconds - teamSelectionTime) * 2000);
            }

            //box left              
            TeamFrame.uTile = 1;
            MCanvas.Box(mainColor, -80 - (moveclamper + m_nTeam1HoverNegOffset), 30, 512, 512, TeamFrame);

            TeamFrameSmall.uTile = 1;
            MCanvas.Box(greyColor, 162 - (moveclamper + m_nTeam1HoverNegOffset), 97, 220, 150, TeamFrameSmall);

            moveclamper = moveInMult;
            if (bTeam1Selected)
            {
                moveclamper = (int)((MHelpers.Seconds - teamSelectionTime) * 2000);

            }

            // Both sides share the same texture objects, so each side sets uTile just before its
            // own Box calls.
            TeamFrame.uTile = -1;
            TeamFrameSmall.uTile = -1;
            MCanvas.Box(mainColor, 592 + (moveclamper + m_nTeam2HoverNegOffset), 30, 512, 512, TeamFrame);
            MCanvas.Box(greyColor, 642 + (moveclamper + m_nTeam2HoverNegOffset), 97, 220, 150, TeamFrameSmall);

            // The top bar drops in from y = -80 to y = 20.
            MCanvas.Box(mainColor, -78, 20 - moveInMult2, 1180, 32, TeamTopFrame);

            string myMenuText = "Select Squad";

            if (bTeam1Selected)
            {
                myMenuText = "Viper Squad Selected!";
                MCanvas.Box(MHelpers.FullBrightColor, 178, 99, 160, 28, ViperSquadGlow);
                MCanvas.Box(MHelpers.FullBrightColor, 210, 125, 160, 148, ViperSquadLogo);


            }
            else if (bTeam2Selected)
            {
                myMenuText = "Venom Squad Selected!";
                MCanvas.Box(MHelpers.FullBrightColor, 690, 99, 160, 28, VenomSquadGlow);
                MCanvas.Box(MHelpers.FullBrightColor, 635, 120, 191, 148, VenomSquadLogo);
            }

            MCanvas.TextCenteredf(GameFonts.HUDFont5, MHelpers.FullBrightColor, 512, 38, myMenuText);

            // Hide flips TeamDialogHidden, so JoinGame runs once and the next frame draws the
            // slide-out branch.
            if (bTeam1Selected && MHelpers.Seconds - teamSelectionTime > 1.0f)
            {
                Hide();
                GUI_MainMenu.MainMenu.wasShowingSelectTeam = false;
                GameCore.Game.JoinGame(1);
            }
            else if (bTeam2Selected && MHelpers.Seconds - teamSelectionTime > 1.0f)
            {
                Hide();
                GUI_MainMenu.MainMenu.wasShowingSelectTeam = false;
                GameCore.Game.JoinGame(2);
            }
        }
        else if (hasBeenShown)
        {
            // Here the distance grows from the Hide time; frames are drawn until it passes 600,
            // about 0.3 s. After a pick only the chosen side is drawn, and with no pick both sides
            // are.
            int moveInMult = (int)((MHelpers.Seconds - showTime) * 2000);
            int moveInMult2 = (int)((MHelpers.Seconds - showTime) * 500);
            if (moveInMult < 600)
            {
                if (bTeam1Selected || (!bTeam1Selected && !bTeam2Selected))
                {
                    TeamFrame.uTile = 1;
                    MCanvas.Box(mainColor, -80 - moveInMult, 30, 512, 512, TeamFrame);
                    TeamFrameSmall.uTile = 1;
                    MCanvas.Box(greyColor, 162 - moveInMult, 97, 220, 150, TeamFrameSmall);
                }

                if (bTeam2Selected || (!bTeam2Selected && !bTeam1Selected))
                {
                    TeamFrame.uTile = -1;
                    TeamFrameSmall.uTile = -1;
                    MCanvas.Box(mainColor, 592 + moveInMult, 30, 512, 512, TeamFrame);
                    MCanvas.Box(greyColor, 642 + moveInMult, 97, 220, 150, TeamFrameSmall);
                }
            }

            // The top bar rises away for 0.2 s, until the offset reaches 100.
            if (moveInMult2 < 100)
            {
                MCanvas.Box(mainColor, -78, 20 - moveInMult2, 1180, 32, TeamTopFrame);
            }
        }
    }
}

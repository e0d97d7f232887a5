/*
 * Declares the game's input handles as shared static fields, each built from a fixed string name
 * when GameInput is first used. It also holds an array of weapon-switch handles that stays empty
 * until Initialize fills it. Callers read the fields directly. Initialize must run before any
 * entry of KEY_SWITCH_WEAPONS is used.
 */
using CellFactor;
/// <summary>
/// This class contains the game input handles, such as firing, reloading etc.
/// </summary>
public class GameInput : Input
{
    /// <summary>
    /// These keys are used to switch between weapons
    /// </summary>
    public const int NUM_WEAPON_KEYS = 5;
    /// <summary>
    /// Fills KEY_SWITCH_WEAPONS with one handle per index, named "SWITCH_WEAPON_" plus the index,
    /// so with NUM_WEAPON_KEYS at 5 the names run from SWITCH_WEAPON_0 to SWITCH_WEAPON_4. Before
    /// this call every slot is null. Static field initializers have already created the array by
    /// the time this method runs. A second call replaces each slot with a new handle object.
    /// </summary>
    public static void Initialize()
    {
        // The bound is the same constant that sizes the array, so changing NUM_WEAPON_KEYS keeps
        // the loop and the array in step.
        for (int i = 0; i < NUM_WEAPON_KEYS; i++)
        {
            KEY_SWITCH_WEAPONS[i] = new GameInputHandle("SWITCH_WEAPON_" + i);
        }
    }
    /// <summary>
    /// Each handle below is created once during static initialization and shared by every reader.
    /// The string passed in is the handle's name, kept exactly as spelled and cased, so editing a
    /// string changes the name that handle carries.
    /// </summary>
    public static GameInputHandle KEY_WALK_FORWARD = new GameInputHandle("WALK_FORWARDS");
    public static GameInputHandle KEY_WALK_BACKWARD = new GameInputHandle("WALK_BACKWARDS");
    public static GameInputHandle KEY_STRAFE_LEFT = new GameInputHandle("STRAFE_LEFT");
    public static GameInputHandle KEY_STRAFE_RIGHT = new GameInputHandle("STRAFE_RIGHT");
    public static GameInputHandle KEY_FIRE = new GameInputHandle("Fire");
    public static GameInputHandle KEY_RELOAD = new GameInputHandle("Reload");
    public static GameInputHandle KEY_ALTFIRE = new GameInputHandle("AltFire");
    public static GameInputHandle KEY_THIRDFIRE = new GameInputHandle("ThirdFire");
    public static GameInputHandle KEY_JUMP = new GameInputHandle("jump");
    public static GameInputHandle KEY_RUN = new GameInputHandle("RUN");
    public static GameInputHandle KEY_VIEWTOGGLE = new GameInputHandle("VIEWPOINT_TOGGLE");
    public static GameInputHandle KEY_ACTIVATE = new GameInputHandle("ACTIVATE");
    //Throw the prox mine
    public static GameInputHandle KEY_THROW_PROXMINE = new GameInputHandle("ThrowProxMine");
    //Shows the deathmatch scores scoreboard
    public static GameInputHandle KEY_SHOW_SCORES = new GameInputHandle("ShowScores");
    //Throw a grenade
    public static GameInputHandle KEY_THROW_GRENADE = new GameInputHandle("ThrowGrenade");
    public static GameInputHandle KEY_ZOOM_IN = new GameInputHandle("ZoomIn");
    public static GameInputHandle KEY_ZOOM_OUT = new GameInputHandle("ZoomOut");

    public static GameInputHandle KEY_SPECTATOR_FLY_SLOWLY = new GameInputHandle("SpecatorFlySlowly");
    public static GameInputHandle KEY_SPECTATOR_FLY_QUICKLY = new GameInputHandle("SpectatorFlyQuickly");

    /// <summary>
    /// Holds only nulls until Initialize runs. Indexes must stay below NUM_WEAPON_KEYS, or the
    /// access throws IndexOutOfRangeException.
    /// </summary>
    public static GameInputHandle[] KEY_SWITCH_WEAPONS = new GameInputHandle[NUM_WEAPON_KEYS];
    public static GameInputHandle KEY_TOGGLE_MAIN_MENU = new GameInputHandle("Toggle_Gui");
    public static GameInputHandle KEY_CHAT = new GameInputHandle("Chat");
    public static GameInputHandle KEY_TEAM_CHAT = new GameInputHandle("TeamChat");
    public static GameInputHandle KEY_TAKE_SCREENSHOT = new GameInputHandle("TakeScreenshot");
    public static GameInputHandle KEY_CROUCH = new GameInputHandle("Crouch");
    public static GameInputHandle KEY_PSI_PULL = new GameInputHandle("PsiPull");
    public static GameInputHandle KEY_PSI_PUSH = new GameInputHandle("PsiPush");
    public static GameInputHandle KEY_GUI_CLICK = new GameInputHandle("GuiClick");
    public static GameInputHandle KEY_TOGGLE_CONSOLE = new GameInputHandle("ToggleConsole");
    public static GameInputHandle KEY_SUICIDE = new GameInputHandle("Suicide");

    /// <summary>
    /// Raising and lowering the psi pull distance are two separate handles rather than one control
    /// with a direction.
    /// </summary>
    public static GameInputHandle KEY_PSI_PULL_DISTANCE_UP = new GameInputHandle("psipullfactorup");
    public static GameInputHandle KEY_PSI_PULL_DISTANCE_DOWN = new GameInputHandle("psipullfactordown");

    //Helicopter controls
    public static GameInputHandle KEY_HELICOPTER_FORWARDTHRUST = new GameInputHandle("helicopter_forward");
    /// <summary>
    /// Every helicopter direction, altitude change, roll side and the brake has its own handle, so
    /// opposing controls such as left and right are read separately.
    /// </summary>
    public static GameInputHandle KEY_HELICOPTER_BACKWARDTHRUST = new GameInputHandle("helicopter_backward");
    public static GameInputHandle KEY_HELICOPTER_STRAFELEFT = new GameInputHandle("helicopter_left");
    public static GameInputHandle KEY_HELICOPTER_STRAFERIGHT = new GameInputHandle("helicopter_right");
    public static GameInputHandle KEY_HELICOPTER_ELVUP = new GameInputHandle("helicopter_alt_up");
    public static GameInputHandle KEY_HELICOPTER_ELVDOWN = new GameInputHandle("helicopter_alt_down");
    public static GameInputHandle KEY_HELICOPTER_ROLL_LEFT = new GameInputHandle("helicopterRleft");
    public static GameInputHandle KEY_HELICOPTER_ROLL_RIGHT = new GameInputHandle("helicopterRright");
    public static GameInputHandle KEY_HELICOPTER_BRAKE = new GameInputHandle("helicopter_brake");

    /// <summary>
    /// The truck brake is a separate handle from the helicopter brake, with its own name.
    /// </summary>
    public static GameInputHandle KEY_TRUCK_BRAKE = new GameInputHandle("truck_brake");

    //Drop the flag.
    public static GameInputHandle KEY_DROP_FLAG = new GameInputHandle("DropFlag");
}

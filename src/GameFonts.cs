/*
 * Loads the HUD fonts and builds the HUD and menu colors as static fields, set up when the type is
 * initialized before first use. Other code draws with these integer font handles and packed uint
 * colors instead of loading its own. Each font comes from MCanvas.LoadCustomFont or
 * LoadCustomFontShadow; the shadow variant takes two extra integer arguments, 2, 2 for most fonts
 * and 1, 1 for HUDFont7. Colors are packed from red, green, blue and alpha bytes by
 * MHelpers.ColorFromRGBA.
 */
using System.Drawing;
using ScriptingSystem;

//=============================================================================================================================
// Class    : GameFonts
// Description : static class to contain all font and color reference
//             : font creation
//             : color creation
//=============================================================================================================================
public class GameFonts
{
    //-----------------------------------------
    // Fonts
    //-----------------------------------------
    // HUD Fonts
    public static int HUDFont1 = MCanvas.LoadCustomFontShadow("Digital Readout Thick", 34, false, true, 2, 2, true);
    /// <summary>
    /// Same face as HUDFont1 at a smaller size, loaded without the shadow variant.
    /// </summary>
    public static int HUDFont2 = MCanvas.LoadCustomFont("Digital Readout Thick", 24, false, true, false);
    public static int HUDFont3 = MCanvas.LoadCustomFontShadow("Verdana", 16, false, true, 2, 2, true);
    /// <summary>
    /// "OCR A Extended" is loaded at several sizes and styles below; each load yields its own
    /// handle.
    /// </summary>
    public static int HUDFont4 = MCanvas.LoadCustomFont("OCR A Extended", 10, true, true, false);
    public static int HUDFont5 = MCanvas.LoadCustomFontShadow("BoomBox", 16, false, true, 2, 2, true);
    public static int HUDFont6 = MCanvas.LoadCustomFont("BoomBox", 11, false, true, true);
    public static int HUDFont7 = MCanvas.LoadCustomFontShadow("OCR A Extended", 10, false, true, 1, 1, true);
    public static int HUDFont8 = MCanvas.LoadCustomFont("OCR A Extended", 12, false, true, true);
    public static int HUDFont9 = MCanvas.LoadCustomFontShadow("OCR A Extended", 14, true, true, 2, 2, true);
    public static int HUDFont10 = MCanvas.LoadCustomFontShadow("OCR A Extended", 12, false, true, 2, 2, true);
    public static int HUDFont11 = MCanvas.LoadCustomFontShadow("BoomBox", 22, false, true, 2, 2, true);

    //-----------------------------------------
    // Menu related variables
    //-----------------------------------------
    public static uint OutlineColor = MHelpers.ColorFromRGBA(220, 220, 220, 255);

    //--------------------------------------------
    // HUD Color
    //--------------------------------------------
    public static uint HUD_Color1_Viper = MHelpers.ColorFromRGBA(70, 100, 70, 120);
    /// <summary>
    /// The Viper and Venom variants keep the alpha of 120 used by the default HUD_Color1 and differ
    /// from it only in tint.
    /// </summary>
    public static uint HUD_Color1_Venom = MHelpers.ColorFromRGBA(87, 100, 140, 120);
    /// <summary>
    /// An alpha of 120 out of 255 makes these HUD colors partly transparent.
    /// </summary>
    public static uint HUD_Color1 = MHelpers.ColorFromRGBA(70, 70, 70, 120);
}

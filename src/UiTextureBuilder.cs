/*
 * Builds a GUITexture once in Awake. It loads a texture from Resources under a path made from the
 * sub path, the name, a resolution suffix and an optional language suffix, with a fallback texture
 * if the load fails. It then derives a pixel size from the texture or custom sizes, scales it for
 * the current screen size class, and applies any stretch. The anchor then sets the pixelInset
 * offset so the chosen point of the image sits at the object's position. The results stay in
 * width, height and my, and UiTexturePositionOverride reads the inset later in its Start.
 */
using UnityEngine;

[RequireComponent(typeof(GUITexture))]
public class UiTextureBuilder : MonoBehaviour
{
    // Enumerator Definitions
    public enum Capabilities {
        Low,
        LowHigh,
        LowMedHigh,
        None,
        RecalculateFromHd,
        RecalculateFromLd,
        CustomFromLd,
        CustomFixed
    }
    public enum Anchors {
        Left,
        Right,
        Center,
        CenterTop,
        CenterBottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
    public enum StretchMode {
        None,
        FullWidth,
        FullHeight,
        FullScreen,
    }

    // Editor Settings
    public Capabilities Capable = Capabilities.LowHigh;
    public Anchors AnchorAt = Anchors.CenterBottom;
    public StretchMode Stretch = StretchMode.None;
    public Vector2 CustomPxSize = Vector2.zero;
    public Vector2 CustomMdSize = Vector2.zero;
    public Vector2 CustomHdSize = Vector2.zero;
    public bool LanguageCheck = false;
    public string SubPath = string.Empty;
    public string TexName = string.Empty;

    // Private fields
    private float pivotX = 0f;
    private float pivotY = 0f;

    // Fields for outside access
    [HideInInspector]
    public float width = 0f,
                 height = 0f;
    [HideInInspector]
    public GUITexture my = null;

    // Init, run once at beginning of my life
    private void Awake()
    {
        my = guiTexture;

        // Needed resolution
        string SizeFlag;
        // Low always uses _LD. LowHigh uses _HD only on HD screens and _LD otherwise. LowMedHigh
        // uses the suffix of each class. All other modes add no suffix.
        if(Capable == Capabilities.Low || Capable == Capabilities.LowHigh || Capable == Capabilities.LowMedHigh) switch(gSys.Info.SizeModeLegacy) {
            case ScreenSizes.LD: SizeFlag = "_LD"; break;
            case ScreenSizes.MD: SizeFlag = (Capable == Capabilities.LowMedHigh) ? "_MD" : "_LD"; break;
            case ScreenSizes.HD: SizeFlag = (Capable == Capabilities.Low) ? "_LD" : "_HD"; break;
            default: SizeFlag = "_LD"; break;
        } else SizeFlag = string.Empty;

        // Language code, if needed
        string LanguageFlag;
        // Any language other than "German" falls back to _EN.
        if(LanguageCheck) LanguageFlag = (gSys.Info.SysLang == "German") ? "_DE" : "_EN";
        else LanguageFlag = string.Empty;

        // Gather full path and load
        string fullPath = "UI/" + ((SubPath.Length > 0) ? SubPath + "/" : string.Empty) + TexName + SizeFlag + LanguageFlag;
        my.texture = Resources.Load<Texture2D>(fullPath);
        if(my.texture == null) {
            Debug.LogError("[UiTextureBuilder]: <" + gameObject.name + "> Could not find the texture at '" + fullPath +
                           "'. Leave 'SubPath' blank if the texture is located at 'Resources/UI/'. " +
                           "Do not enter any slashes in the <TexName> field. ");
            Debug.LogWarning(gameObject.name + ": Using FALLBACK texture!");
            my.texture = Resources.Load<Texture2D>("UI/Global/fallback");
        }

        // Set base width and height
        if(Capable == Capabilities.CustomFromLd || Capable == Capabilities.CustomFixed) {
            // CustomFixed takes each size class's value as final. CustomFromLd starts from
            // CustomPxSize and is scaled below.
            if(Capable == Capabilities.CustomFixed) switch(gSys.Info.SizeModeLegacy) {
                case ScreenSizes.LD: width = CustomPxSize.x; height = CustomPxSize.y; break;
                case ScreenSizes.MD: width = CustomMdSize.x; height = CustomMdSize.y; break;
                case ScreenSizes.HD: width = CustomHdSize.x; height = CustomHdSize.y; break;
                default: width = CustomPxSize.x; height = CustomPxSize.y; break;
            }
            else {
                width = CustomPxSize.x;
                height = CustomPxSize.y;
            }
        } else {
            // Uses the loaded texture's pixel size, including the fallback texture when the
            // requested one was missing.
            width = my.texture.width;
            height = my.texture.height;
        }

        // Recalculate resolution
        if(Capable == Capabilities.RecalculateFromHd) switch(gSys.Info.SizeModeLegacy) {
            case ScreenSizes.LD:
                width /= 2.15f;
                height /= 2.15f;
                break;
            case ScreenSizes.MD:
                width /= 1.6f;
                height /= 1.6f;
                break;
        }
        // LD-sized values are enlarged and then rounded. For example, 100 px becomes 160 on MD and
        // 215 on HD.
        if(Capable == Capabilities.RecalculateFromLd || Capable == Capabilities.CustomFromLd) {
            switch(gSys.Info.SizeModeLegacy) {
                case ScreenSizes.MD:
                    width *= 1.6f;
                    height *= 1.6f;
                    break;
                case ScreenSizes.HD:
                    width *= 2.15f;
                    height *= 2.15f;
                    break;
            }

            // Round off recalculated sizes to integers
            width = Mathf.RoundToInt(width);
            height = Mathf.RoundToInt(height);
        }

        // Override some sizes, if full screen stretch is enabled
        switch(Stretch) {
            case StretchMode.FullWidth: width = Screen.width; break;
            case StretchMode.FullHeight: height = Screen.height; break;
            case StretchMode.FullScreen: width = Screen.width; height = Screen.height; break;
        }

        // Get border offest by chosen anchor
        switch(AnchorAt) {
            case Anchors.Left: // LEFT_MID
                pivotX = 0f;
                pivotY = -(height * 0.5f);
                break;
            case Anchors.Right: // RIGHT_MID
                pivotX = -width;
                pivotY = -(height * 0.5f);
                break;
            case Anchors.Center: // CENTER_MID
                pivotX = -(width * 0.5f);
                pivotY = -(height * 0.5f);
                break;
            case Anchors.CenterTop: // CENTER_UP
                pivotX = -(width * 0.5f);
                pivotY = -height;
                break;
            case Anchors.CenterBottom: // CENTER_DOWN
                pivotX = -(width * 0.5f);
                pivotY = 0f;
                break;
            case Anchors.TopRight: // RIGHT_UP
                pivotX = -width;
                pivotY = -height;
                break;
            case Anchors.TopLeft: // LEFT_UP
                pivotX = 0f;
                pivotY = -height;
                break;
            case Anchors.BottomRight: // RIGHT_DOWN
                pivotX = -width;
                pivotY = 0f;
                break;
            case Anchors.BottomLeft: // LEFT_DOWN
                pivotX = 0f;
                pivotY = 0f;
                break;
            default:
                pivotX = -(width * 0.5f);
                pivotY = 0f;
                break;
        }

        // Apply changes
        my.pixelInset = new Rect(pivotX, pivotY, width, height);
    }
}

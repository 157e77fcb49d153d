/*
 * Runs once in Start, after UiTextureBuilder's Awake has set the inset. It can replace the built
 * size with per-class sizes, or scale the loaded size or an LD size for the screen class, then
 * moves the GUITexture and centers the inset on that position. It then removes itself, so the
 * override is applied only once.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UiTextureBuilder))]
public class UiTexturePositionOverride : MonoBehaviour
{
    [Serializable]
    public class ButtonPlacement
    {
        [Serializable]
        public enum CalcSizeMode
        {
            Never,
            LoadedTexture,
            LdSize,
            PlaceOnly
        }
        /// <summary>
        /// Assigned directly to the transform position, which a GUITexture reads in viewport space.
        /// </summary>
        public Vector3 ScreenPosition;
        public CalcSizeMode CalculateSizeBy;
        public Vector2 LdSize;
        public Vector2 MdSize;
        public Vector2 HdSize;

        [HideInInspector]
        public Rect finalData;
    }

    public ButtonPlacement Placement;
    private GUITexture Element;

    private void Start()
    {
        Element = guiTexture;

        // Starts from the size UiTextureBuilder wrote, which LoadedTexture and PlaceOnly keep.
        float w = Element.pixelInset.width;
        float h = Element.pixelInset.height;

        switch(Placement.CalculateSizeBy) {
            // Never ignores the built size and takes the explicit size for the current class, with
            // LD as the default.
            case ButtonPlacement.CalcSizeMode.Never:
                switch(gSys.Info.SizeModeLegacy)
                {
                    case ScreenSizes.LD:
                        w = Placement.LdSize.x;
                        h = Placement.LdSize.y;
                        break;
                    case ScreenSizes.MD:
                        w = Placement.MdSize.x;
                        h = Placement.MdSize.y;
                        break;
                    case ScreenSizes.HD:
                        w = Placement.HdSize.x;
                        h = Placement.HdSize.y;
                        break;
                    default:
                        w = Placement.LdSize.x;
                        h = Placement.LdSize.y;
                        break;
                }
                break;
            case ButtonPlacement.CalcSizeMode.LoadedTexture:
                switch(gSys.Info.SizeModeLegacy)
                {
                case ScreenSizes.LD:
                    break;
                case ScreenSizes.MD:
                        // Here MD uses a factor of 1.4, not the 1.6 used by UiTextureBuilder. For
                        // example, 100 px becomes 140 on MD and 215 on HD.
                        w *= 1.4f;
                        h *= 1.4f;
                    break;
                case ScreenSizes.HD:
                        w *= 2.15f;
                        h *= 2.15f;
                    break;
                default:
                    break;
                }
                break;
            case ButtonPlacement.CalcSizeMode.LdSize:
                switch(gSys.Info.SizeModeLegacy)
                {
                    case ScreenSizes.LD:
                        w = Placement.LdSize.x;
                        h = Placement.LdSize.y;
                        break;
                    case ScreenSizes.MD:
                        // Example: LdSize 100×40 becomes 140×56 on MD and 215×86 on HD.
                        w = Placement.LdSize.x * 1.4f;
                        h = Placement.LdSize.y * 1.4f;
                        break;
                    case ScreenSizes.HD:
                        w = Placement.LdSize.x * 2.15f;
                        h = Placement.LdSize.y * 2.15f;
                        break;
                    default:
                        w = Placement.LdSize.x;
                        h = Placement.LdSize.y;
                        break;
                }
                break;
        }

        Element.transform.position = Placement.ScreenPosition;
        // PlaceOnly moves the element but keeps the builder's inset and anchor. Every other mode
        // centers the inset, for example (-107.5, -43, 215, 86) for a 215×86 size.
        if(Placement.CalculateSizeBy != ButtonPlacement.CalcSizeMode.PlaceOnly)
            Element.pixelInset = new Rect(-w*0.5f, -h*0.5f, w, h);

        // Removes only this component, so the adjustment is not applied again.
        Destroy(this);
    }
}

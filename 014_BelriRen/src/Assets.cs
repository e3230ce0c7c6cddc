/*
 * Holds the shared textures, colors and layout helpers for the mod's interface. Each texture is
 * loaded once through ContentFinder while the static fields initialize, and after the field
 * initializers the static constructor caches translations for apparel cover categories. Colors
 * come from packed RGB integers unpacked by fromHEX, and each stat entry pairs such a color with
 * an icon. The static methods are stateless helpers that split, move and combine Rects, format
 * numbers as short labels, wrap text in rich-text color tags, and draw rotated diamonds under a
 * temporary GL matrix.
 */
using System;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace BelriRen;

/// <summary>
/// RimWorld runs the static constructor of a class with this attribute on the main thread during
/// startup, and the ContentFinder texture loads in the field initializers need that.
/// </summary>
[StaticConstructorOnStartup]
internal static class Assets
{
    /// <summary>
    /// Each path is looked up under the mod's Textures folders, once, when the type initializes.
    /// </summary>
    public static readonly Texture2D FadeGradientTex = ContentFinder<Texture2D>.Get("BelriRen/FadeGradient");
    public static readonly Texture2D HGradientTex = ContentFinder<Texture2D>.Get("BelriRen/HGradient");
    public static readonly Texture2D VGradientTex = ContentFinder<Texture2D>.Get("BelriRen/VGradient");
    /// <summary>
    /// Plain white at 10% alpha, so drawing it over any background lightens it only slightly.
    /// </summary>
    public static readonly Color ColorHighlight = new Color(1f, 1f, 1f, 0.1f);
    /// <summary>
    /// Each color is a decimal int packing RGB as 0xRRGGBB, unpacked by fromHEX with alpha 1.
    /// </summary>
    public static readonly Color ColorBG = fromHEX(1382685);
    public static readonly Color ColorBGHighlighted = fromHEX(1974822);
    public static readonly Color ColorBGYellow = fromHEX(4145199);
    public static readonly Color ColorHighlightYellow = fromHEX(11310636);
    public static readonly Color ColorBGBlue = fromHEX(3093303);
    public static readonly Color ColorGood = fromHEX(4913246);
    public static readonly Color ColorBad = fromHEX(16731726);
    public static readonly Color ColorWarning = fromHEX(16756302);
    public static readonly Color ColorlessBarColor = fromHEX(14869218);
    public static readonly float BarHeight = 22f;
    /// <summary>
    /// Each stat entry pairs a tint with an icon, and entries may share parts: the three damage
    /// entries load the same Damage texture in different colors, and both cooldown entries use one
    /// color with different icons.
    /// </summary>
    public static readonly (Color, Texture2D) ColorAndIconStatDamageMech = (fromHEX(15610980), ContentFinder<Texture2D>.Get("BelriRen/Damage"));
    public static readonly (Color, Texture2D) ColorAndIconStatDamage = (fromHEX(16716891), ContentFinder<Texture2D>.Get("BelriRen/Damage"));
    public static readonly (Color, Texture2D) ColorAndIconStatFlatDamage = (fromHEX(13834330), ContentFinder<Texture2D>.Get("BelriRen/Damage"));
    public static readonly (Color, Texture2D) ColorAndIconStatArmorPen = (fromHEX(16110974), ContentFinder<Texture2D>.Get("BelriRen/ArmorPen"));
    public static readonly (Color, Texture2D) ColorAndIconStatAttackSpeed = (fromHEX(5163505), ContentFinder<Texture2D>.Get("BelriRen/AtkSpeed"));
    public static readonly (Color, Texture2D) ColorAndIconStatCooldown = (fromHEX(5564868), ContentFinder<Texture2D>.Get("BelriRen/Reload"));
    public static readonly (Color, Texture2D) ColorAndIconStatCooldown2 = (fromHEX(5564868), ContentFinder<Texture2D>.Get("BelriRen/Hourglass"));
    public static readonly (Color, Texture2D) ColorAndIconStatRange = (fromHEX(12904788), ContentFinder<Texture2D>.Get("BelriRen/Range"));
    public static readonly (Color, Texture2D) ColorAndIconStatMass = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Mass"));
    public static readonly (Color, Texture2D) ColorAndIconStatHP = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Ingot"));
    public static readonly (Color, Texture2D) ColorAndIconStatNutrition = (fromHEX(16116606), ContentFinder<Texture2D>.Get("BelriRen/Nutrition"));
    public static readonly (Color, Texture2D) ColorAndIconStatRoyal = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Royal"));
    public static readonly (Color, Texture2D) ColorAndIconStatFeature = (fromHEX(16774803), ContentFinder<Texture2D>.Get("BelriRen/Feature"));
    public static readonly (Color, Texture2D) ColorAndIconStatMedical = (fromHEX(14586111), ContentFinder<Texture2D>.Get("BelriRen/Medical"));
    public static readonly (Color, Texture2D) ColorAndIconStatBeauty = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Beauty"));
    public static readonly (Color, Texture2D) ColorAndIconStatArmorSharp = (fromHEX(16728371), ContentFinder<Texture2D>.Get("BelriRen/ArmorSharp"));
    public static readonly (Color, Texture2D) ColorAndIconStatArmorBlunt = (fromHEX(5163505), ContentFinder<Texture2D>.Get("BelriRen/ArmorBlunt"));
    public static readonly (Color, Texture2D) ColorAndIconStatArmorHeat = (fromHEX(12904788), ContentFinder<Texture2D>.Get("BelriRen/ArmorHeat"));
    public static readonly (Color, Texture2D) ColorAndIconStatWarm = (fromHEX(16743936), ContentFinder<Texture2D>.Get("BelriRen/Warm"));
    public static readonly (Color, Texture2D) ColorAndIconStatCold = (fromHEX(46335), ContentFinder<Texture2D>.Get("BelriRen/Cold"));
    public static readonly (Color, Texture2D) ColorAndIconStatSurgery = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Surgery"));
    public static readonly (Color, Texture2D) ColorAndIconStatEfficiency = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Efficiency"));
    public static readonly (Color, Texture2D) ColorAndIconStatMedicine = (fromHEX(4845852), ContentFinder<Texture2D>.Get("BelriRen/Medicine"));
    public static readonly (Color, Texture2D) ColorAndIconStatMedicine2 = (fromHEX(4768807), ContentFinder<Texture2D>.Get("BelriRen/Medicine"));
    public static readonly (Color, Texture2D) ColorAndIconStatMoveSpeed = (fromHEX(12904788), ContentFinder<Texture2D>.Get("BelriRen/Move"));
    public static readonly (Color, Texture2D) ColorAndIconStatStoppingPower = (fromHEX(9089465), ContentFinder<Texture2D>.Get("BelriRen/StoppingPower"));
    public static readonly (Color, Texture2D) ColorAndIconStatEnergyBarrier = (fromHEX(10223853), ContentFinder<Texture2D>.Get("BelriRen/EnergyShield"));
    public static readonly (Color, Texture2D) ColorAndIconStatEnergyBarrierRecharge = (fromHEX(7340269), ContentFinder<Texture2D>.Get("BelriRen/EnergyShieldRecharge"));
    public static readonly (Color, Texture2D) ColorAndIconStatMechRecharger = (fromHEX(60901), ContentFinder<Texture2D>.Get("BelriRen/MechPower"));
    public static readonly (Color, Texture2D) ColorAndIconStatBurstCount = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Ammo1"));
    public static readonly (Color, Texture2D) ColorAndIconStatMag = (fromHEX(16777215), ContentFinder<Texture2D>.Get("BelriRen/Mag"));
    public static readonly (Color, Texture2D) ColorAndIconStatSerumDuration = (fromHEX(16116606), ContentFinder<Texture2D>.Get("BelriRen/Reload"));
    public static readonly Texture2D CoverHead = ContentFinder<Texture2D>.Get("BelriRen/CoverHead");
    public static readonly Texture2D CoverBody = ContentFinder<Texture2D>.Get("BelriRen/CoverBody");
    public static readonly Texture2D CoverArms = ContentFinder<Texture2D>.Get("BelriRen/CoverArms");
    public static readonly Texture2D CoverLegs = ContentFinder<Texture2D>.Get("BelriRen/CoverLegs");
    public static readonly Texture2D ApparelSlots = ContentFinder<Texture2D>.Get("BelriRen/ApparelSlots");
    public static readonly Texture2D ArrowEdge = ContentFinder<Texture2D>.Get("BelriRen/ArrowEdge");
    public static readonly Texture2D BurnTile = ContentFinder<Texture2D>.Get("BelriRen/BurnTile");
    public static readonly Texture2D NoIconRecipe = ContentFinder<Texture2D>.Get("BelriRen/NoIconRecipe");
    public static readonly Texture2D ProcessTile = ContentFinder<Texture2D>.Get("BelriRen/Process");
    public static readonly Texture2D ProcessMask = ContentFinder<Texture2D>.Get("BelriRen/ProcessMask");
    public static readonly Texture2D ButtonPause = ContentFinder<Texture2D>.Get("BelriRen/Pause");
    public static readonly Texture2D ButtonPlay = ContentFinder<Texture2D>.Get("BelriRen/Play");
    public static readonly Texture2D ButtonSettings = ContentFinder<Texture2D>.Get("BelriRen/Settings");
    public static readonly Texture2D Idea = ContentFinder<Texture2D>.Get("BelriRen/Idea");
    public static readonly Texture2D GlowTex = ContentFinder<Texture2D>.Get("BelriRen/Glow");
    public static readonly Texture2D InfTex = ContentFinder<Texture2D>.Get("BelriRen/Inf");
    public static readonly Texture2D LockedTex = ContentFinder<Texture2D>.Get("BelriRen/Locked");
    public static readonly Texture2D UnlockedTex = ContentFinder<Texture2D>.Get("BelriRen/Unlocked");
    public static readonly Texture2D Checkbox1Tex = ContentFinder<Texture2D>.Get("BelriRen/Checkbox_Checked");
    public static readonly Texture2D Checkbox0Tex = ContentFinder<Texture2D>.Get("BelriRen/Checkbox_Empty");

    /// <summary>
    /// Mathf.Round sends halves to the even neighbour, so (2.5, 3.5) becomes (2, 4).
    /// </summary>
    public static Vector2 RoundVector(Vector2 v)
    {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }

    /// <summary>
    /// Each call closes a fixed share of the remaining gap, so the value approaches the target
    /// without reaching it exactly: from 0 toward 10 at rate 0.3 it goes 3, then 5.1, then 6.57. A
    /// rate of 1 jumps straight to the target.
    /// </summary>
    public static void Animate(ref float Value, float DesiredValue, float Rate = 0.3f)
    {
        Value += (DesiredValue - Value) * Rate;
    }

    /// <summary>
    /// Measures with the current Text font settings, so set the font before calling it.
    /// </summary>
    public static float CalcWidth(string label)
    {
        return Text.CalcSize(label).x;
    }

    /// <summary>
    /// The left part has a fixed pixel width and the right part takes what remains after the gap:
    /// width 100, left 30, gap 5 gives the left part at x 0 with width 30 and the right part at x
    /// 35 with width 65.
    /// </summary>
    public static (Rect, Rect) SplitRectByLeftPart(Rect org, float leftPart_pix, float gap = 0f)
    {
        var r1 = new Rect(org.x, org.y, leftPart_pix, org.height);
        var r2 = new Rect(r1.xMax + gap, org.y, org.xMax - (r1.xMax + gap), org.height);
        return (r1, r2);
    }

    /// <summary>
    /// Mirror of SplitRectByLeftPart: width 100, right 30, gap 5 gives the right part at x 70 with
    /// width 30 and the left part with width 65.
    /// </summary>
    public static (Rect, Rect) SplitRectByRightPart(Rect org, float rightPart_pix, float gap = 0f)
    {
        var rightRect = new Rect(org.xMax - rightPart_pix, org.y, rightPart_pix, org.height);
        var leftRect = new Rect(org.x, org.y, rightRect.x - gap - org.x, org.height);
        return (leftRect, rightRect);
    }

    /// <summary>
    /// Half the gap comes off the first part's share and the second part starts a full gap later,
    /// so width 100, ratio 0.5, gap 10 gives two parts of width 45 with a 10 pixel space between
    /// them.
    /// </summary>
    public static (Rect, Rect) SplitRect(Rect org, float ratio, float gap = 0f)
    {
        var half = gap / 2f;
        var r1 = new Rect(org.x, org.y, org.width * ratio - half, org.height);
        var r2 = new Rect(r1.xMax + gap, org.y, org.xMax - (r1.xMax + gap), org.height);
        return (r1, r2);
    }

    /// <summary>
    /// Here the second part starts only half a gap below the first: height 100, ratio 0.5, gap 10
    /// gives a first part of height 45 and a second part at y 50 with height 50.
    /// </summary>
    public static (Rect, Rect) SplitRectVertical(Rect org, float ratio, float gap = 0f)
    {
        var half = gap / 2f;
        var r1 = new Rect(org.x, org.y, org.width, org.height * ratio - half);
        var r2 = new Rect(org.x, r1.yMax + half, org.width, org.yMax - (r1.yMax + half));
        return (r1, r2);
    }

    public static Rect RectCentered(Vector2 v, float size)
    {
        return RectCentered(v.x, v.y, size);
    }

    /// <summary>
    /// Builds a square of side size whose center is (x, y).
    /// </summary>
    public static Rect RectCentered(float x, float y, float size)
    {
        return new Rect(x - size / 2f, y - size / 2f, size, size);
    }

    public static Rect RectMove(Rect r, float x = 0f, float y = 0f)
    {
        return new Rect(r.x + x, r.y + y, r.width, r.height);
    }

    /// <summary>
    /// Keeps the width and height and places the rect so its center lands on (final_x, final_y).
    /// </summary>
    public static Rect RectMoveCenter(Rect r, float final_x, float final_y)
    {
        var w = r.width;
        var h = r.height;
        var x = final_x - w / 2f;
        var y = final_y - h / 2f;
        return new Rect(x, y, w, h);
    }

    /// <summary>
    /// Returns the smallest rect that contains both inputs.
    /// </summary>
    public static Rect CombineRects(Rect a, Rect b)
    {
        var min_x = Mathf.Min(a.xMin, b.xMin);
        var min_y = Mathf.Min(a.yMin, b.yMin);
        var max_x = Mathf.Max(a.xMax, b.xMax);
        var max_y = Mathf.Max(a.yMax, b.yMax);
        return Rect.MinMaxRect(min_x, min_y, max_x, max_y);
    }

    /// <summary>
    /// Values within 0.01 of a whole number print with no decimals, truncated by the int cast:
    /// 2.004 gives "2" and -3.004 gives "-3". 2.995 is not within range, so F1 rounds it to "3.0".
    /// </summary>
    public static string PrettyFormatValue(float value)
    {
        return Math.Abs(value % 1f) < 0.01f ? ((int)value).ToString() : value.ToString("F1");
    }

    public static string SecondsFormat(float value)
    {
        return Math.Abs(value % 1f) < 0.01f ? ((int)value).ToString() + "s" : value.ToString("F1") + "s";
    }

    /// <summary>
    /// Values below 1, negatives included, always keep one decimal, so 0 gives "0.0" and 0.5 gives
    /// "0.5". From 1 upward it behaves like PrettyFormatValue.
    /// </summary>
    public static string PrettyFormatValueAllowSmall(float value)
    {
        return value < 1 ? value.ToString("F1") : Math.Abs(value % 1f) < 0.01f ? ((int)value).ToString() : value.ToString("F1");
    }

    /// <summary>
    /// Extension on ThingDef that pairs the def's icon from Widgets.GetIconFor with its
    /// uiIconColor.
    /// </summary>
    public static TextureAndColor ToTextureAndColor(this ThingDef td)
    {
        return new TextureAndColor(Widgets.GetIconFor(td), td.uiIconColor);
    }

    /// <summary>
    /// The hex code is expected without a leading '#', because the tag adds one: ColorString("5",
    /// "FF0000") gives "&lt;color=#FF0000&gt;5&lt;/color&gt;".
    /// </summary>
    public static string ColorString(string text, string hexColor)
    {
        return "<color=#" + hexColor + ">" + text + "</color>";
    }

    /// <summary>
    /// The drawn square has side d, half of diagonalSize, centered on center and rotated 45 degrees
    /// about it. With diagonalSize 20, the square is 10 by 10, and its corners end up about 7.07
    /// from the center.
    /// </summary>
    public static void DrawDiamond(Vector2 center, float diagonalSize, Color color)
    {
        var d = diagonalSize * 0.5f;
        var angle = 45f;
        var topLeftPosition = center + new Vector2(-d * 0.5f, -d * 0.5f);
        // Read right to left: shift center to the origin, rotate 45 degrees about Z, shift back,
        // which gives a rotation about center.
        var matrix = Matrix4x4.TRS(center, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-center, Quaternion.identity, Vector3.one);
        var rect = new Rect(topLeftPosition.x, topLeftPosition.y, d, d);
        // Push and Pop bracket the draw so the rotation affects only this texture and not later
        // GUI drawing.
        GL.PushMatrix();
        GL.MultMatrix(matrix);
        GUI.DrawTexture(rect, BaseContent.WhiteTex, ScaleMode.StretchToFill, true, 0, color, 0, 0);
        GL.PopMatrix();
    }

    public static void DrawFlattenedDiamond(Vector2 center, float width, float height, Color color)
    {
        // A square of side height / 2 is rotated, then stretched horizontally by width / height:
        // width 40 and height 20 give a 10 by 10 square stretched twice as wide.
        var d = height * 0.5f;
        var factor = width / height;
        var angle = 45f;
        var topLeftPosition = center + new Vector2(-d * 0.5f, -d * 0.5f);
        // The rightmost matrix applies first: move center to the origin, rotate 45 degrees, apply
        // the horizontal scale by factor, then move back to center.
        var matrix =
            Matrix4x4.TRS(center, Quaternion.identity, new Vector3(factor, 1, 1))
            * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle), Vector3.one)
            * Matrix4x4.TRS(-center, Quaternion.identity, Vector3.one);
        var rect = new Rect(topLeftPosition.x, topLeftPosition.y, d, d);
        GL.PushMatrix();
        GL.MultMatrix(matrix);
        GUI.DrawTexture(rect, BaseContent.WhiteTex, ScaleMode.StretchToFill, true, 0, color, 0, 0);
        GL.PopMatrix();
    }

    /// <summary>
    /// Shifts and masks pull out the three 8-bit channels, each divided by 255: 0xFF8000 gives r
    /// 255, g 128, b 0, which is about (1, 0.502, 0). Bits above the low 24 are ignored.
    /// </summary>
    public static Color fromHEX(int hex_no_alpha)
    {
        var r = (hex_no_alpha >> 16) & 0xFF;
        var g = (hex_no_alpha >> 8) & 0xFF;
        var b = hex_no_alpha & 0xFF;
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    /// <summary>
    /// Same unpacking as the overload above, with the given alpha instead of 1.
    /// </summary>
    public static Color fromHEX(int hex_no_alpha, float alpha)
    {
        var r = (hex_no_alpha >> 16) & 0xFF;
        var g = (hex_no_alpha >> 8) & 0xFF;
        var b = hex_no_alpha & 0xFF;
        return new Color(r / 255f, g / 255f, b / 255f, alpha);
    }

    /// <summary>
    /// C# runs this body after every static field initializer above, so all textures and colors are
    /// assigned before the translation cache is filled.
    /// </summary>
    static Assets()
    {
        StatCache.ApparelCoverCategory.CacheTranslations();
    }
}

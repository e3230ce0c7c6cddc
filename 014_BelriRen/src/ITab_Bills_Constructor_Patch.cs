/*
 * A Harmony prefix on the ITab_Bills constructor resizes the bills tab from current Settings
 * before each tab is built. It rewrites the static WinSize field through reflection and sets the
 * new tab's own size to the left pane's width.
 */
using HarmonyLib;
using RimWorld;
using System.Reflection;
using UnityEngine;
using Verse;

namespace BelriRen
{
    [HarmonyPatch(typeof(ITab_Bills))]
    [HarmonyPatch(MethodType.Constructor)]
    public static class ITab_Bills_Constructor_Patch
    {
        public static Vector2 sizeRect;
        public static Vector2 sizeRectOld = new Vector2(420f, 480f);
        
        /// <summary>
        /// With ExtraWideQueue off and ListingExtraWidth 0 this is 330, which gives a window width
        /// of 330 + 484 + 8 = 822.
        /// </summary>
        public static float leftPartWidth => 
            (Settings.ExtraWideQueue ? 330f + TabBillsDrawer.ExtraWideDetailsButtonWidth + 4f : 330f) + Settings.ListingExtraWidth;

        public static readonly float rightPartWidth = 484f;
        public static readonly float offsetsPartWidth = 8f;

        public static float inspectPanelHeight = 260;
        
        /// <summary>
        /// Keeps the tab above the inspect panel: a TabHeight of 900 on a 1080-pixel screen gives
        /// min(900, 820) = 820.
        /// </summary>
        public static float clampedTabHeight => Mathf.Min(
            Settings.TabHeight,
            Verse.UI.screenHeight - inspectPanelHeight
        );
        

        public static void Prefix(ITab_Bills __instance)
        {   
            FieldInfo originalValueField = typeof(ITab_Bills).GetField(
                "WinSize",
                BindingFlags.NonPublic | BindingFlags.Static
            );

            FieldInfo attributesField = typeof(FieldInfo).GetField(
                "m_fieldAttributes",
                BindingFlags.NonPublic | BindingFlags.Instance
            );

            // Clearing InitOnly in the runtime's m_fieldAttributes lets SetValue write the
            // readonly WinSize; if that internal field is absent, the flags stay unchanged.
            if (attributesField != null)
            {
                FieldAttributes currentAttributes = (FieldAttributes)attributesField.GetValue(originalValueField);
                attributesField.SetValue(originalValueField, currentAttributes & ~FieldAttributes.InitOnly);
            }

            if (Settings.EnabledMod == false)
            {
                originalValueField.SetValue(null, sizeRectOld);
                return;
            }

            sizeRect = new Vector2(leftPartWidth + rightPartWidth + offsetsPartWidth, clampedTabHeight);
            originalValueField.SetValue(null, sizeRect);  
            
            float newWidth = leftPartWidth + offsetsPartWidth;            
            ITab_Bills_FillTab_Patch.fieldSize.SetValue(__instance, new Vector2(newWidth, clampedTabHeight));
        }
    }
}

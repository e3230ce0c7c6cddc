/*
 * Two Harmony postfixes on the map gizmo UI draw a hover preview: the OnGUI pass draws the arrow
 * and the update pass draws the radius, each only while FloatMenuHoverPreview reports a valid
 * hover.
 */
using HarmonyLib;
using RimWorld;
using Verse;
namespace Brarevel.CleanCommandBar
{
    [HarmonyPatch(typeof(MapGizmoUtility), nameof(MapGizmoUtility.MapUIOnGUI))]
    public static class Patch_MapGizmoUtility_MapUIOnGUI
    {
        public static void Postfix()
        {
            if (!FloatMenuHoverPreview.HasValidHoverNow) return;
            FloatMenuHoverPreview.DrawArrowIfHoverValid();
        }
    }
    [HarmonyPatch(typeof(MapGizmoUtility), nameof(MapGizmoUtility.MapUIUpdate))]
    public static class Patch_MapGizmoUtility_MapUIUpdate
    {
        public static void Postfix()
        {
            if (!FloatMenuHoverPreview.HasValidHoverNow) return;
            FloatMenuHoverPreview.DrawRadiusIfHoverValid();
        }
    }
}

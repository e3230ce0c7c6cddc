/*
 * Reflection accessors are built once when the class initializes. They give writable references to
 * Gizmo.disabled and to Targeter's actionWhenFinished callback, plus the MethodInfo for
 * Targeter.CurrentTargetUnderMouse(bool).
 */
using HarmonyLib;
using System;
using System.Reflection;
using RimWorld;
using Verse;
namespace Brarevel.CleanCommandBar
{
    public static class Reflected
    {
        public static readonly AccessTools.FieldRef<Gizmo, bool> DisabledRef =
            AccessTools.FieldRefAccess<Gizmo, bool>("disabled");
        public static readonly AccessTools.FieldRef<Targeter, Action>
            ActionWhenFinishedRef = AccessTools.FieldRefAccess<Targeter, Action>("actionWhenFinished");
        public static readonly MethodInfo MI_CurrentTargetUnderMouse =
            AccessTools.Method(typeof(Targeter), "CurrentTargetUnderMouse", new Type[] { typeof(bool) });
    }
}

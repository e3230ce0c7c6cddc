/*
 * Hooks RimWorld's ability, psycast and verb-owner gizmos with Harmony. While TimeThrottle reports
 * multi-selection, commands of the same def merge into one button with a castable count and a
 * caster menu; otherwise the vanilla code runs. Prefixes returning false skip the vanilla method,
 * and those returning true let it run. FloatMenuHoverPreview remembers the caster behind the
 * hovered menu row for two frames, so the arrow and radius ring can be drawn from elsewhere.
 */
using HarmonyLib;
using Brarevel.CleanCommandBar;
using RimWorld;
using UnityEngine;
using Verse;

namespace Brarevel.CleanCommandBar;

/// <summary>
/// RimWorld runs this static constructor once at startup, which applies every Harmony patch in the
/// assembly.
/// </summary>
[StaticConstructorOnStartup]
public static class CleanCommandBar_Initializer
{
    static CleanCommandBar_Initializer() => new Harmony("Brarevel.CleanCommandBar").PatchAll();
}

public static class FloatMenuHoverPreview
{
    private static Ability _hoverAbility;
    private static Verb _hoverVerb;

    /// <summary>
    /// Frame number after which the hover counts as stale; -1 means no hover.
    /// </summary>
    private static int _hoverValidUntilFrame = -1;

    /// <summary>
    /// A stale hover clears itself when read, so the menu row's mouse-over callback must call
    /// SetAbility or SetVerb again within two frames to keep the preview alive.
    /// </summary>
    public static bool HasValidHoverNow
    {
        get
        {
            if (Time.frameCount > _hoverValidUntilFrame)
            {
                Clear();
                return false;
            }
            return _hoverAbility != null || _hoverVerb != null;
        }
    }

    /// <summary>
    /// Ability and verb hovers exclude each other: setting one drops the other.
    /// </summary>
    public static void SetAbility(Ability ability)
    {
        _hoverAbility = ability;
        _hoverVerb = null;
        _hoverValidUntilFrame = Time.frameCount + 2;
    }

    public static void SetVerb(Verb verb)
    {
        _hoverVerb = verb;
        _hoverAbility = null;
        _hoverValidUntilFrame = Time.frameCount + 2;
    }

    public static void Clear()
    {
        _hoverAbility = null;
        _hoverVerb = null;
        _hoverValidUntilFrame = -1;
    }

    /// <summary>
    /// Points at the hovered ability's pawn when it is on a map; otherwise points at the hovered
    /// verb's caster when that is on a map.
    /// </summary>
    public static void DrawArrowIfHoverValid()
    {
        if (!HasValidHoverNow) return;
        Pawn pawn = _hoverAbility?.pawn;
        if (pawn != null && pawn.Map != null)
        {
            GenUI.DrawArrowPointingAtWorldspace(pawn.DrawPos, Find.Camera);
            return;
        }

        Thing caster = _hoverVerb?.caster;
        if (caster != null && caster.Map != null)
        {
            GenUI.DrawArrowPointingAtWorldspace(caster.DrawPos, Find.Camera);
        }
    }

    /// <summary>
    /// For an ability, draws its range ring only when the pawn is spawned and has a verb, then runs
    /// the ability's gizmo update; for a verb, draws the ring at the caster's position.
    /// </summary>
    public static void DrawRadiusIfHoverValid()
    {
        if (!HasValidHoverNow) return;
        if (_hoverAbility != null)
        {
            Pawn pawn = _hoverAbility.pawn;
            Verb verb = _hoverAbility.verb;
            if (pawn != null && pawn.Spawned && pawn.Map != null && verb != null)
            {
                verb.verbProps?.DrawRadiusRing(pawn.Position, verb);
                _hoverAbility.OnGizmoUpdate();
            }
            return;
        }

        Thing thing = _hoverVerb?.caster;
        if (thing != null && thing.Map != null)
        {
            _hoverVerb.verbProps?.DrawRadiusRing(thing.Position, _hoverVerb);
        }
    }
}

/// <summary>
/// The constructor postfix turns off alsoClickIfOtherInGroupClicked, so a click on a merged button
/// reaches just that command, whose ProcessInput then decides whether to show the caster menu.
/// </summary>
[HarmonyPatch]
internal static class Patch_CommandAbility
{
    // ReSharper disable once RedundantAssignment
    [HarmonyPatch(typeof(Command_Ability), MethodType.Constructor, new[] { typeof(Ability), typeof(Pawn) })]
    [HarmonyPostfix]
    static void Postfix_Ctor(Command_Ability __instance)
        => __instance.alsoClickIfOtherInGroupClicked = false;

#pragma warning disable Harmony003
    /// <summary>
    /// During multi-selection, two ability commands group only when both share the same non-null
    /// AbilityDef, and the vanilla check is skipped; outside it, vanilla decides.
    /// </summary>
    [HarmonyPatch(typeof(Command_Ability), nameof(Command_Ability.GroupsWith))]
    [HarmonyPrefix]
    static bool Prefix_GroupsWith(Command_Ability __instance, Gizmo other, ref bool __result)
    {
        bool result;
        if (!TimeThrottle.IsMultiSelectionActive(0.5f))
        {
            result = true;
        }
        else
        {
            Command_Ability otherCommand = other as Command_Ability;
            if (otherCommand == null)
            {
                __result = false;
                result = false;
            }
            else
            {
                AbilityDef def = __instance.Ability?.def;
                AbilityDef otherDef = otherCommand.Ability?.def;
                __result = def != null && def == otherDef;
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// During multi-selection, the vanilla disabled check is skipped for plain abilities, so the
    /// flag and reason set by PrepareGroupUiState stay in place; psycasts pass through here to the
    /// psycast patch.
    /// </summary>
    [HarmonyPatch(typeof(Command_Ability), "DisabledCheck")]
    [HarmonyPrefix]
    public static bool Prefix_DisabledCheck(Command_Ability __instance)
    {
        bool result;
        if (__instance is Command_Psycast)
        {
            result = true;
        }
        else
        {
            result = !TimeThrottle.IsMultiSelectionActive(0.5f);
        }
        return result;
    }

    /// <summary>
    /// Replaces the label only during multi-selection, only for a command with stored state and a
    /// total above one; the inline format is used when the cached label is empty.
    /// </summary>
    [HarmonyPatch(typeof(Command_Ability), "get_TopRightLabel")]
    [HarmonyPostfix]
    public static void Postfix_TopRightLabel(Command_Ability __instance, ref string __result)
    {
        bool singleSelection = !TimeThrottle.IsMultiSelectionActive(0.5f);
        if (!singleSelection)
        {
            bool unprepared = !AbilityCommandHelper.TryGetPreparedUiState(__instance, out var available, out var total, out string topRightLabel);
            if (!unprepared)
            {
                if (total > 1)
                {
                    __result = !topRightLabel.NullOrEmpty() ? topRightLabel : $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}";
                }
            }
        }
    }

    /// <summary>
    /// During multi-selection, the helper's return value decides whether vanilla input handling
    /// runs.
    /// </summary>
    [HarmonyPatch(typeof(Command_Ability), "ProcessInput")]
    [HarmonyPrefix]
    static bool Prefix_ProcessInput(Command_Ability __instance, Event ev)
    {
        return TimeThrottle.IsMultiSelectionActive(0.5f)
            ? AbilityCommandHelper.ProcessInputMultiCaster(__instance, ev)
            : true;
    }
}

[HarmonyPatch]
internal static class Patch_CommandPsycast
{
    /// <summary>
    /// Psycast commands get the same single-click setting as other ability commands.
    /// </summary>
    [HarmonyPatch(typeof(Command_Psycast), MethodType.Constructor, new[] { typeof(Psycast), typeof(Pawn) })]
    [HarmonyPostfix]
    // ReSharper disable once RedundantAssignment
    internal static void Postfix_Ctor(Command_Psycast __instance)
        => __instance.alsoClickIfOtherInGroupClicked = false;

    /// <summary>
    /// During multi-selection, the vanilla psycast disabled check never runs.
    /// </summary>
    [HarmonyPatch(typeof(Command_Psycast), "DisabledCheck")]
    [HarmonyPrefix]
    public static bool Prefix_DisabledCheck(Command_Psycast __instance)
    {
        bool result;
        if (!TimeThrottle.IsMultiSelectionActive(0.5f))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    [HarmonyPatch(typeof(Command_Psycast), "get_TopRightLabel")]
    [HarmonyPostfix]
    public static void Postfix_TopRightLabel(Command_Psycast __instance, ref string __result)
    {
        bool singleSelection = !TimeThrottle.IsMultiSelectionActive(0.5f);
        if (!singleSelection)
        {
            bool unprepared = !AbilityCommandHelper.TryGetPreparedUiState(__instance, out var available, out var total, out string topRightLabel);
            if (!unprepared)
            {
                if (total > 1)
                {
                    __result = !topRightLabel.NullOrEmpty() ? topRightLabel : $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}";
                }
            }
        }
    }
}

[HarmonyPatch]
internal static class Patch_CommandVerbOwner
{
    /// <summary>
    /// Verb-owner commands get the same single-click setting.
    /// </summary>
    [HarmonyPatch(typeof(Command_VerbOwner), MethodType.Constructor, new[] { typeof(CompApparelVerbOwner) })]
    [HarmonyPostfix]
    // ReSharper disable once RedundantAssignment
    public static void Postfix_Ctor(Command_VerbOwner __instance)
        => __instance.alsoClickIfOtherInGroupClicked = false;

    /// <summary>
    /// Groups verb-owner commands only when the things owning their comps share a non-null def,
    /// such as two pawns wearing the same kind of apparel.
    /// </summary>
    [HarmonyPatch(typeof(Command_VerbOwner), nameof(Command_VerbOwner.GroupsWith))]
    [HarmonyPrefix]
    static bool Prefix_GroupsWith(Command_VerbOwner __instance, Gizmo other, ref bool __result)
    {
        if (!TimeThrottle.IsMultiSelectionActive(0.5f)) return true;
        if (other is not Command_VerbOwner owner) { __result = false; return false; }
        var mine = VerbOwnerCommandHelper.GetComp(__instance)?.parent?.def;
        var theirs = VerbOwnerCommandHelper.GetComp(owner)?.parent?.def;
        __result = mine != null && mine == theirs;
        return false;
    }

    /// <summary>
    /// During multi-selection, the label becomes defaultLabel, replacing whatever vanilla built.
    /// </summary>
    [HarmonyPatch(typeof(Command_VerbOwner), "get_Label")]
    [HarmonyPostfix]
    static void Postfix_Label(Command_VerbOwner __instance, ref string __result)
    {
        if (TimeThrottle.IsMultiSelectionActive(0.5f))
            __result = __instance.defaultLabel;
    }

    [HarmonyPatch(typeof(Command_VerbOwner), "get_TopRightLabel")]
    [HarmonyPostfix]
    static void Postfix_TopRightLabel(Command_VerbOwner __instance, ref string __result)
    {
        if (!TimeThrottle.IsMultiSelectionActive(0.5f)) return;
        if (!VerbOwnerCommandHelper.TryGetPreparedUiState(__instance, out var available, out var total, out string label)) return;
        if (total > 1)
            __result = !label.NullOrEmpty() ? label : $"{"CleanCommandBar.CastableCount".Translate()}:\n{available} / {total}";
    }

    /// <summary>
    /// Patched on Command_VerbTarget, so only Command_VerbOwner instances reach the helper; other
    /// verb-target commands fall through to vanilla.
    /// </summary>
    [HarmonyPatch(typeof(Command_VerbTarget), "ProcessInput")]
    [HarmonyPrefix]
    static bool Prefix_ProcessInput(Command_VerbTarget __instance, Event ev)
    {
        if (!TimeThrottle.IsMultiSelectionActive(0.5f)) return true;
        return __instance is not Command_VerbOwner owner
            || VerbOwnerCommandHelper.ProcessInputMultiCaster(owner, ev);
    }
}
#pragma warning restore Harmony003

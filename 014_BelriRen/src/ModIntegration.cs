/*
 * Game component that coordinates optional support for other mods. At mod construction, DoPatches
 * sets one flag for each detected mod and patches one of them immediately. On every new or loaded
 * game, the locked bill selection is cleared and the post-patch step runs for each flagged
 * integration. The flags also switch two damage factors and the formatting of armor values.
 */
using System.Linq;
using System.Reflection;
using Verse;
using HarmonyLib;

namespace BelriRen;

public class ModIntegration : GameComponent
{
    public static readonly string ModLogPrefix = "[Zenveza|BelriRen] ";

    public static bool CombatExtendedActive = false;

    public static bool BetterWorkbenchesActive = false;

    public static bool ResearchReinventedActive = false;

    public static bool VEFActive = false;

    /// <summary>
    /// The Game parameter is needed for the game to construct the component and is not stored.
    /// </summary>
    public ModIntegration(Game game) { }

    public override void StartedNewGame()
    {
        // This clears any selection from a previous game so it does not carry into the new one.
        TabBillsDrawer.LockedSelection = null;
        DoPostPatches();
    }

    public override void LoadedGame()
    {
        TabBillsDrawer.LockedSelection = null;
        DoPostPatches();
    }

    /// <summary>
    /// This runs on every new or loaded game, so each PostPatch can run several times in one
    /// session.
    /// </summary>
    public static void DoPostPatches()
    {
        // Finish preparing StatWorkers
        StatRequestWorker.PostScan();

        if (CombatExtendedActive)
            CombatExtendedIntegration.PostPatch();

        if (BetterWorkbenchesActive)
            BetterWorkbenchesIntegration.PostPatch();

        if (ResearchReinventedActive)
            ResearchReinventedIntegration.PostPatch();

        if (VEFActive)
            VanillaExpandedFrameworkIntegration.PostPatch();
    }

    public static void FailMessage(string msg)
    {
        Log.Warning(ModLogPrefix + msg);
    }

    public static void DebugLogModAssemblies()
    {
        foreach (var mod in LoadedModManager.RunningMods)
        {
            var asmNames = mod.assemblies.loadedAssemblies.Select(x => x.GetName().Name);
            var asmNamesStr = string.Join(", ", asmNames);
            Log.Message("mod: '" + mod.Name + "' PackageId: '" + mod.PackageId + "' assembly: " + asmNamesStr);
        }
    }

    /// <summary>
    /// Returns null silently when the mod is not running. It returns null, and warns only if
    /// messageIfFailed is non-empty, when the mod runs but has no assembly with that name.
    /// </summary>
    public static Assembly TryGetExternalAssembly(string modPackageId, string modAssembly, string messageIfFailed = null)
    {
        var mod = LoadedModManager.RunningMods.FirstOrDefault(mod => mod.PackageId == modPackageId);
        if (mod == null)
            return null;

        var ass = mod.assemblies.loadedAssemblies.FirstOrDefault(ass => ass.GetName().Name == modAssembly);
        if (ass == null)
        {
            if (!messageIfFailed.NullOrEmpty())
                Log.Warning(ModLogPrefix + messageIfFailed);
            return null;
        }

        return ass;
    }

    public static void DoPatches(Harmony harmonyInstance)
    {
        // Only this integration is patched here, using the active mod entry. The others only set
        // flags, and their work waits for DoPostPatches.
        var CEMod = ModLister.GetActiveModWithIdentifier("CETeam.CombatExtended");
        if (CEMod != null)
        {
            CombatExtendedActive = true;
            CombatExtendedIntegration.DoPatch(CEMod);
        }

        if (TryGetExternalAssembly("falconne.bwm", "ImprovedWorkbenches") != null)
            BetterWorkbenchesActive = true;
        if (TryGetExternalAssembly("petetimessix.researchreinvented", "ResearchReinvented") != null)
            ResearchReinventedActive = true;
        if (TryGetExternalAssembly("oskarpotocki.vanillafactionsexpanded.core", "VEF") != null)
            VEFActive = true;
    }

    /// <summary>
    /// When the flag is off, secondary damage is scaled down. For example, 100 becomes 90 here, or
    /// 75 with the mech factor.
    /// </summary>
    public static float SecondaryDamageFactor => CombatExtendedActive ? 1f : 0.9f;
    public static float MechSecondaryDamageFactor => CombatExtendedActive ? 1f : 0.75f;

    public static string ArmorUnits(float value)
    {
        // When the flag is off, armor is shown as a percentage, so 0.5 becomes "50%".
        if (!CombatExtendedActive)
            return value.ToStringPercent();

        return CombatExtendedIntegration.ArmorUnits(value);
    }
}

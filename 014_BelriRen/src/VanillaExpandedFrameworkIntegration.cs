/*
 * Loads the Vanilla Expanded Framework assembly after patching, turning its integration flag off
 * when the assembly is absent, and asks that framework's shield utility whether a ranged weapon
 * can be used with shields.
 */
using System.Reflection;
using Verse;

namespace BelriRen
{
    public class VanillaExpandedFrameworkIntegration
    {
        public static Assembly VEFAss = null;
        public static void PostPatch()
        {
            VEFAss = ModIntegration.TryGetExternalAssembly("oskarpotocki.vanillafactionsexpanded.core", "VEF", null);
            if (VEFAss == null)
            {
                ModIntegration.VEFActive = false;
            }
        }
        public static bool UsableWithShields(ThingDef weap)
        {
            // Non-ranged weapons return false before any reflective call.
            if (!weap.IsRangedWeapon) return false;
            return (bool)Utils.InvokeMethod(VEFAss, "VEF.Apparels.ShieldUtility", "UsableWithShields", null, new object[] { weap }, BindingFlags.Static | BindingFlags.Public);
        }
    }
}

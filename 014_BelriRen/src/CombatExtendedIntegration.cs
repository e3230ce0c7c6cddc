/*
 * Reads Combat Extended data through reflection, so weapon stats can be shown without a
 * compile-time reference to that mod. DoPatch must run first: it loads the assembly and resolves
 * the types the other methods use. It stops at the first missing type and sets
 * ModIntegration.CombatExtendedActive only when all of them are found. The ranged queries share
 * one path: GetCompProperties_AmmoUser finds the weapon's ammo-user comp properties, GetAmmoSet
 * reads its ammo set, and GetAmmoLinkList turns the set's entries into (ammo, projectile) pairs.
 * The damage, DPS and penetration methods pick from those pairs. Most lookups return null when a
 * reflected field or comp is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;

namespace BelriRen
{
    public class CombatExtendedIntegration
    {
        /// <summary>
        /// Set by PostPatch on its first call and read only by PostPatch.
        /// </summary>
        public static bool AlreadyInitialized = false;

        /// <summary>
        /// The reflected assembly and types stay null until DoPatch resolves them; any type after
        /// the first missing one also stays null.
        /// </summary>
        public static Assembly CEAssembly;
        public static Type AmmoBaseClass;
        public static PropertyInfo AmmoUsersProperty;
        public static FieldInfo CESettingsField;
        public static Type CompProperties_AmmoUser;
        public static Type ProjectilePropertiesCE;
        public static Type AmmoLink;
        public static Type AmmoSetDef;
        public static Type ToolCE;

        /// <summary>
        /// Uses fewer decimals as the value grows: 0.456 gives "0.46", 3.14 gives "3.1" and 12.6
        /// gives "13", each followed by the translated CEmmShort suffix. Math.Round rounds halves
        /// to even by default, so 12.5 gives "12".
        /// </summary>
        public static string ArmorUnits(float value)
        {
            if (value < 1)
                return value.ToString("0.##") + "CEmmShort".Translate();

            if (value < 10)
                return value.ToString("0.#") + "CEmmShort".Translate();

            return Math.Round(value) + "CEmmShort".Translate();
        }

        /// <summary>
        /// The result is 1 scaled by the material's MeleePenetrationFactor stat factor plus its
        /// stat offset. A factor of 1.2 and an offset of 0.1 give 1.3; a null material or missing
        /// entries give 1.
        /// </summary>
        public static float GetPenetrationFactorMelee(ThingDef weapon, ThingDef material)
        {
            float baseFactor = 1f;
            StatDef statMeleePenetrationFactor = StatDef.Named("MeleePenetrationFactor");
            float materialFactor = (material?.stuffProps?.statFactors?.FirstOrDefault(t => t.stat == statMeleePenetrationFactor)?.value ?? 1f);
            float materialOffset = (material?.stuffProps?.statOffsets?.FirstOrDefault(t => t.stat == statMeleePenetrationFactor)?.value ?? 0f);

            return baseFactor * materialFactor + materialOffset;
        }

        /// <summary>
        /// Returns a chance-weighted armor penetration, with each tool weighted by its share of the
        /// summed chanceFactor. With tools of chance 1 and 3 and sharp penetration 0.4 and 0.8, the
        /// sharp sum is 0.25*0.4 + 0.75*0.8 = 0.7. The sharp sum is used when positive, otherwise
        /// the blunt sum, and the material factor is applied last.
        /// </summary>
        public static float? GetMeleeDPS(ThingDef weapon, ThingDef material)
        {
            var tools = weapon.tools;
            if (tools.NullOrEmpty())
            {
                return null;
            }

            float total_chance = 0f;
            foreach (var tool in tools)
            {
                total_chance += tool.chanceFactor;
            }

            float ArmorPenetrationSharp = 0f;
            float ArmorPenetrationBlunt = 0f;

            var ArmorPenetrationSharpField = ToolCE.GetField("armorPenetrationSharp");
            var ArmorPenetrationBluntField = ToolCE.GetField("armorPenetrationBlunt");

            if (ArmorPenetrationSharpField == null || ArmorPenetrationBluntField == null)
            {
                return null;
            }

            foreach (var tool in tools)
            {
                // A single tool that is not a ToolCE makes the whole result null, since its
                // penetration fields cannot be read from it.
                if (!ToolCE.IsAssignableFrom(tool.GetType()))
                {
                    return null;
                }

                float proba = tool.chanceFactor / total_chance;
                float k1 = 1f;
                ArmorPenetrationSharp += proba * (float)ArmorPenetrationSharpField.GetValue(tool) * k1;
                ArmorPenetrationBlunt += proba * (float)ArmorPenetrationBluntField.GetValue(tool) * k1;
            }

            return (ArmorPenetrationSharp > 0 ? ArmorPenetrationSharp : ArmorPenetrationBlunt) * GetPenetrationFactorMelee(weapon, material);
        }

        public static List<ThingDef> GetAmmoDefs(ThingDef weapon)
        {
            var ammoLinks = GetAmmoLinkList(weapon);
            if (ammoLinks == null)
            {
                return null;
            }

            // Keeps only the ammo def from each pair, in ammo-set order.
            return ammoLinks.Select(x => x.Item1).ToList();
        }

        public static int? ExtractAmmoCapacity(ThingDef weapon)
        {
            if (CompProperties_AmmoUser == null)
            {
                return null;
            }

            // Takes the first comp properties whose type is CompProperties_AmmoUser or derives
            // from it.
            var ammoUserProps = weapon.comps.FirstOrDefault(x => CompProperties_AmmoUser.IsAssignableFrom(x.GetType()));
            if (ammoUserProps != null)
            {
                var magazineSizeField = CompProperties_AmmoUser.GetField("magazineSize");
                if (magazineSizeField != null)
                {
                    int magazineSize = (int)magazineSizeField.GetValue(ammoUserProps);
                    // A magazine size of zero or less is reported as null, the same as having no
                    // ammo-user comp.
                    if (magazineSize > 0)
                        return magazineSize;
                }
            }

            return null;
        }

        public static object GetCompProperties_AmmoUser(ThingDef weapon)
        {
            if (CompProperties_AmmoUser == null)
            {
                return null;
            }

            return weapon.comps.FirstOrDefault(x => CompProperties_AmmoUser.IsAssignableFrom(x.GetType()));
        }

        public static object GetAmmoSet(ThingDef weapon)
        {
            var ammoUserProps = GetCompProperties_AmmoUser(weapon);
            if (ammoUserProps == null)
            {
                return null;
            }

            // The ammo set comes back as a plain object, because AmmoSetDef is known only through
            // reflection.
            var ammoSetField = CompProperties_AmmoUser.GetField("ammoSet");
            if (ammoSetField != null)
            {
                return ammoSetField.GetValue(ammoUserProps);
            }

            return null;
        }

        public static List<(ThingDef, ThingDef)> GetAmmoLinkList(ThingDef weapon)
        {
            var ammoSet = GetAmmoSet(weapon);
            if (ammoSet == null)
            {
                return null;
            }

            var ammoTypesField = AmmoSetDef.GetField("ammoTypes");
            if (ammoTypesField == null)
            {
                return null;
            }
            var ammoLinks = (IList)ammoTypesField.GetValue(ammoSet);

            var ammoField = AmmoLink.GetField("ammo");
            var projectileField = AmmoLink.GetField("projectile");

            if (ammoField == null || projectileField == null)
            {
                return null; 
            }

            // One pair per ammo link, in order; the projectile def in each pair supplies the stats
            // that the damage and penetration methods read.
            List<(ThingDef, ThingDef)> ammoTypes = new List<(ThingDef, ThingDef)>();

            foreach (var item in ammoLinks)
            {
                var ammo = (ThingDef)ammoField.GetValue(item);
                var projectile = (ThingDef)projectileField.GetValue(item);

                ammoTypes.Add((ammo, projectile));
            }

            return ammoTypes;
        }

        public static bool IsShouldHaveNullDamage(ThingDef weapon, ThingDef ammo)
        {
            // True only for the ammo def with this defName; the weapon argument does not affect
            // the result.
            if (ammo.defName == "Ammo_VWE_Extinguisher")
            {
                return true;
            }

            return false;
        }

        public static (float, float)? GetRangedWeaponFlatDamage(ThingDef weapon, ThingDef ammo)
        {
            var ammoLinks = GetAmmoLinkList(weapon);
            if (ammoLinks.NullOrEmpty())
            {
                return null;
            }

            // A null ammo selects the first link; otherwise the first link whose ammo def equals
            // ammo is used.
            var link = ammoLinks.First(x => ammo == null || x.Item1 == ammo);
            if (IsShouldHaveNullDamage(weapon, link.Item1))
            {
                // Zero-damage ammo returns here, before the projectile is read.
                return (0, 0);
            }

            // GetDamageAmount gets a null weapon thing; a null secondary sum is reported as 0.
            var damage = link.Item2.projectile.GetDamageAmount(null);
            var secondary = GetSecondaryDamage(link.Item2.projectile);

            return (damage, secondary ?? 0);
        }

        public static float? GetSecondaryDamage(ProjectileProperties prop)
        {
            // Reading the field by name on ProjectilePropertiesCE relies on prop being of that
            // type. Each entry's amount is added up, so entries of 5 and 3 give 8.
            var secondaryDamageField = ProjectilePropertiesCE.GetField("secondaryDamage");
            if (secondaryDamageField == null)
            {
                return null;
            }

            var secondaryDamages = (IList)secondaryDamageField.GetValue(prop);

            int secondary = 0;

            foreach (var secondaryDamage in secondaryDamages)
            {
                secondary += Utils.ReflectValue<int>(CEAssembly, "CombatExtended.SecondaryDamage", "amount", secondaryDamage);
            }

            return secondary;
        }

        public static (float, float)? GetRangedWeaponDPS(ThingDef weapon, ThingDef ammo)
        {
            var ammoLinks = GetAmmoLinkList(weapon);
            if (ammoLinks.NullOrEmpty())
            {
                return null;
            }

            var link = ammoLinks.First(x => ammo == null || x.Item1 == ammo);

            // Damage is read before the zero-damage check, but that case still returns (0, 0).
            float damageAmount = link.Item2.projectile.GetDamageAmount(null);

            if (IsShouldHaveNullDamage(weapon, link.Item1))
            {
                return (0, 0);
            }            

            // The DPS figure itself comes from StatRequestWorker.GetRangedDPS, given the base
            // damage and the summed secondary damage.
            return StatRequestWorker.GetRangedDPS(weapon, null, damageAmount, GetSecondaryDamage(link.Item2.projectile));
        }

        public static (float pullet, float shell)? GetRangedWeaponArmorPenetration(ThingDef weapon, ThingDef ammo)
        {
            var ammoLinks = GetAmmoLinkList(weapon);
            if (ammoLinks.NullOrEmpty())
            {
                return null;
            }

            // Same link selection as in GetRangedWeaponFlatDamage.
            var link = ammoLinks.First(x => ammo == null || x.Item1 == ammo);

            var sharpField = ProjectilePropertiesCE.GetField("armorPenetrationSharp");
            var bluntField = ProjectilePropertiesCE.GetField("armorPenetrationBlunt");

            if (sharpField == null || bluntField == null)
            {
                return null;
            }

            // The first element is sharp penetration and the second is blunt, both read from the
            // selected link's projectile properties.
            float armorPenetrationSharp = (float)sharpField.GetValue(link.Item2.projectile);
            float armorPenetrationBlunt = (float)bluntField.GetValue(link.Item2.projectile);

            return (armorPenetrationSharp, armorPenetrationBlunt);
        }

        public static bool QueryIsAmmoEnabled()
        {
            // Every failing step logs to the console and returns false, so false means either
            // disabled or unreadable.
            if (CESettingsField == null)
            {
                Console.WriteLine("[AmmoQueryHelper] Error: CESettingsField is null");
                return false;
            }

            // get CombatExtended.Controller.settings
            object settingsInstance = null;
            try
            {
                // A null argument reads the static Controller.settings field; EnableAmmoSystem is
                // then looked up on the Controller type.
                settingsInstance = CESettingsField.GetValue(null);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[AmmoQueryHelper] Exception while getting instance from CESettingsField: {ex}");
                return false;
            }
            if (settingsInstance == null)
            {
                Console.WriteLine("[AmmoQueryHelper] Error: instance obtained from CESettingsField is null");
                return false;
            }

            // get type CombatExtended.Controller
            Type controllerType = null;
            try
            {
                controllerType = CEAssembly.GetType("CombatExtended.Controller");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[AmmoQueryHelper] Exception while getting type CombatExtended.Controller: {ex}");
                return false;
            }
            if (controllerType == null)
            {
                Console.WriteLine("[AmmoQueryHelper] Error: type CombatExtended.Controller not found in CEAssembly");
                return false;
            }

            // get PropertyInfo for EnableAmmoSystem
            PropertyInfo propInfo = controllerType.GetProperty("EnableAmmoSystem", BindingFlags.Public | BindingFlags.Instance);
            if (propInfo == null)
            {
                Console.WriteLine("[AmmoQueryHelper] Error: property EnableAmmoSystem not found");
                return false;
            }

            // get property value
            object result = null;
            try
            {
                result = propInfo.GetValue(settingsInstance);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[AmmoQueryHelper] Exception while getting property value: {ex}");
                return false;
            }

            // result in bool
            if (result is bool boolResult)
            {
                return boolResult;
            }
            else
            {
                Console.WriteLine("[AmmoQueryHelper] Error: property EnableAmmoSystem value is not a bool");
                return false;
            }
        }

        public static bool AmmoSystemEnabled
        {
            get
            {
                return true;
            }
        }

        public static void DoPatch(ModMetaData moddata)
        {
            // Cleared first, so any early return below leaves the integration marked inactive.
            ModIntegration.CombatExtendedActive = false;
            CEAssembly = ModIntegration.TryGetExternalAssembly(moddata.PackageId, "CombatExtended", "CombatExtended assembly detection failed");
            if (CEAssembly == null) 
            {
                return;
            }

            AmmoBaseClass = CEAssembly.GetType("CombatExtended.AmmoDef");
            // The null-conditional keeps a missing AmmoDef type from throwing; both values are
            // checked together next.
            AmmoUsersProperty = AmmoBaseClass?.GetProperty("Users");

            if (AmmoBaseClass == null || AmmoUsersProperty == null)
            {
                ModIntegration.FailMessage("cannot detect AmmoDef class");
                return;
            }

            Type ControllerClass = CEAssembly.GetType("CombatExtended.Controller");
            if (ControllerClass == null)
            {
                ModIntegration.FailMessage("cannot detect Controller class");
                return;
            }

            // This field is not checked here; QueryIsAmmoEnabled handles a null value.
            CESettingsField = ControllerClass.GetField("settings", BindingFlags.Static | BindingFlags.Public);

            CompProperties_AmmoUser = CEAssembly.GetType("CombatExtended.CompProperties_AmmoUser");
            if (CompProperties_AmmoUser == null)
            {
                ModIntegration.FailMessage("cannot detect CompProperties_AmmoUser class");
                return;
            }
            
            ProjectilePropertiesCE = CEAssembly.GetType("CombatExtended.ProjectilePropertiesCE");
            if (ProjectilePropertiesCE == null)
            {
                ModIntegration.FailMessage("cannot detect ProjectilePropertiesCE class");
                return;
            }

            AmmoLink = CEAssembly.GetType("CombatExtended.AmmoLink");
            if (AmmoLink == null)
            {
                ModIntegration.FailMessage("cannot detect AmmoLink class");
                return;
            }

            AmmoSetDef = CEAssembly.GetType("CombatExtended.AmmoSetDef");
            if (AmmoSetDef == null)
            {
                ModIntegration.FailMessage("cannot detect AmmoSetDef class");
                return;
            }

            ToolCE = CEAssembly.GetType("CombatExtended.ToolCE");
            if (ToolCE == null)
            {
                ModIntegration.FailMessage("cannot detect ToolCE class");
                return;
            }

            Log.Message(ModIntegration.ModLogPrefix + "Combat extended compatibility enabled");

            // Reached only when every required type was found.
            ModIntegration.CombatExtendedActive = true;
        }

        public static void PostPatch()
        {
            // Later calls return early; setting the flag is the method's only effect.
            if (AlreadyInitialized)
            {
                return;
            }

            AlreadyInitialized = true;
        }
    }
}

// Stand-in for the CombatExtended mod's ammo system (AmmoDef, AmmoSetDef, AmmoLink, CompProperties_AmmoUser, ProjectilePropertiesCE, SecondaryDamage, ToolCE, Controller): weapons fed by ammo sets whose projectiles carry sharp and blunt penetration.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace CombatExtended
{
    public class AmmoDef : ThingDef
    {
        /// <summary>The weapons whose ammo set holds this ammo.</summary>
        public List<ThingDef> Users => DefDatabase<ThingDef>.AllDefs.Where(d => d.GetCompProperties<CompProperties_AmmoUser>()?.ammoSet?.ammoTypes.Any(l => l.ammo == this) == true).ToList();
    }

    public class AmmoSetDef : Def
    {
        public List<AmmoLink> ammoTypes = new List<AmmoLink>();
    }

    public class AmmoLink
    {
        public AmmoDef ammo;
        public ThingDef projectile;
    }

    public class CompProperties_AmmoUser : CompProperties
    {
        public int magazineSize;
        public AmmoSetDef ammoSet;
    }

    public class ProjectilePropertiesCE : ProjectileProperties
    {
        public List<SecondaryDamage> secondaryDamage = new List<SecondaryDamage>();
        public float armorPenetrationSharp;
        public float armorPenetrationBlunt;
    }

    public class SecondaryDamage
    {
        public DamageDef def;
        public int amount;
    }

    public class ToolCE : Tool
    {
        public float armorPenetrationSharp;
        public float armorPenetrationBlunt;
    }

    public class Settings
    {
        public bool EnableAmmoSystem = true;
    }

    public class Controller
    {
        public static Settings settings = new Settings();
    }
}

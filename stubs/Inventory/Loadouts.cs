// Stand-in for the Inventory mod's loadouts (LoadoutComponent, Loadout, Tag, Item, Filter, LoadoutManager, Textures, InvBillRepeatModeDefOf): per-pawn tags of required items and the bills made for them.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace Inventory
{
    /// <summary>A pawn's loadout.</summary>
    public class LoadoutComponent : ThingComp
    {
        public Loadout Loadout { get; set; } = new Loadout();
    }

    public class Loadout
    {
        public List<Tag> tags = new List<Tag>();
        public IEnumerable<Tag> AllTags => tags;
    }

    /// <summary>A named set of items a pawn should carry.</summary>
    public class Tag
    {
        public string name;
        public List<Item> requiredItems = new List<Item>();
    }

    public class Item
    {
        private readonly ThingDef def;
        private readonly Filter filter;
        public Item(ThingDef def, Filter filter) { this.def = def; this.filter = filter; }
        public ThingDef Def => def;
        public Filter Filter => filter;
        public string Print() => filter.Generic ? def.label : def.label + " (" + filter.Stuff.label + ")";
    }

    /// <summary>Which of a def an item accepts: any stuff (generic) or one stuff, with optional quality and hit point ranges.</summary>
    public class Filter
    {
        public ThingDef Stuff;
        public bool Generic => Stuff == null;
        public bool SpecificQualityRange { get; set; }
        public QualityRange QualityRange { get; set; } = QualityRange.All;
        public bool SpecificHitpointRange { get; set; }
        public FloatRange HpRange { get; set; } = FloatRange.ZeroToOne;

        /// <summary>A bill covers the item when it makes only what the item accepts.</summary>
        public bool SubsetOf(Bill_Production bill) => Generic || bill.limitToAllowedStuff && bill.ingredientFilter.Allows(Stuff) && bill.ingredientFilter.AllowedDefCount == 1;

        public void CopyTo(ThingFilter thingFilter)
        {
            if (Generic) return;
            foreach (ThingDef d in thingFilter.AllowedThingDefs.ToList()) thingFilter.SetAllow(d, d == Stuff);
        }
    }

    public static class LoadoutManager
    {
        public static readonly Dictionary<Bill_Production, Tag> TagsForBills = new Dictionary<Bill_Production, Tag>();
        public static void SetTagForBill(Bill_Production bill, Tag tag) => TagsForBills[bill] = tag;
    }

    [StaticConstructorOnStartup]
    public static class Textures
    {
        public static readonly Texture2D BillsGizmoTex = ContentFinder<Texture2D>.Get("Inventory/BillsGizmo");
    }

    [DefOf]
    public static class InvBillRepeatModeDefOf
    {
        public static BillRepeatModeDef W_PerTag;
    }
}

/*
 * Replaces its parent thing with a random primary weapon on the first tick the parent is on a map.
 * The weapon is picked by the first configured tag, and it takes the parent's quality when both
 * things have one.
 */
using RimWorld;
using System;
using System.Linq;
using UnityEngine;
using Verse;

namespace RRO
{
    internal class RandomOutcomeComp : ThingComp
    {
        public CompProperties_RandomOutcomeComp Props => (CompProperties_RandomOutcomeComp)props;

        public Thing RandomWeapons()
        {
            int count = Props.canProvideTags.Count();

            // Only the first entry of canProvideTags filters the candidates, and each pair is a
            // weapon def with one of its stuffs.
            var allPossibleWeapons = ThingStuffPair.AllWith((ThingDef td) => td.equipmentType == EquipmentType.Primary && td.weaponTags != null && td.weaponTags.Contains(this.Props.canProvideTags[0]));
            ThingStuffPair pair = allPossibleWeapons.RandomElement<ThingStuffPair>();
            return ThingMaker.MakeThing(pair.thing, pair.stuff);
        }
        public override void CompTick()
        {
            base.CompTick();
            if (parent.Map != null)
            {
                Thing thing = RandomWeapons();
                if (thing.TryGetComp<CompQuality>() != null && parent.TryGetQuality(out QualityCategory qc))
                {
                    thing.TryGetComp<CompQuality>().SetQuality(qc, ArtGenerationContext.Colony);
                }

                GenPlace.TryPlaceThing(thing, parent.Position, parent.Map, ThingPlaceMode.Direct, null, null, default(Rot4));
                // Placement reads the parent's position and map, so it must run before the parent
                // is destroyed.
                parent.Destroy();
            }
        }
    }
}

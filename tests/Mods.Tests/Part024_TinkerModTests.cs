/*
 * Tests the tinker and biohack recipes. Tinkering takes gear below Legendary plus steel and yields
 * a new thing of the same def. Its quality is rolled for the crafter but never falls below the old
 * quality. Biohacking takes only biocoded gear and yields an uncoded copy at the same quality.
 * Both keep the ingredient's hit points, and consuming the gear despawns it without destroying it.
 * Each thing made through Make gets its own cell beside the map centre and is destroyed in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using TinkerMod;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part024_TinkerModTests : IDisposable
    {
        // The host's gear, in the categories the shipped recipes name.
        private static ThingDef Knife => DefDatabase<ThingDef>.GetNamed("MeleeWeapon_Knife");
        private static ThingDef Revolver => DefDatabase<ThingDef>.GetNamed("Gun_Revolver");
        private static ThingDef Parka => DefDatabase<ThingDef>.GetNamed("Apparel_Parka");

        private readonly HostFixture host;
        /// <summary>
        /// Every thing Make spawns, so Dispose can remove them even when an assertion fails
        /// mid-test.
        /// </summary>
        private readonly List<Thing> spawned = new List<Thing>();
        private readonly RecipeDef tinker = DefDatabase<RecipeDef>.GetNamed("TinkerWeaponOrApparel");
        private readonly RecipeDef biohack = DefDatabase<RecipeDef>.GetNamed("BiohackWeaponOrApparel");

        public Part024_TinkerModTests(HostFixture host) { this.host = host; }

        public void Dispose() { foreach (Thing t in spawned) t.Destroy(); }

        /// <summary>
        /// Quality and biocoding are set only when the def has those comps, so steel gets neither;
        /// the x offset grows with each spawn so no two things share a cell.
        /// </summary>
        private Thing Make(ThingDef def, QualityCategory quality = QualityCategory.Normal, int hitPoints = 100, bool biocoded = false, int count = 1)
        {
            Thing t = ThingMaker.MakeThing(def);
            if (t.TryGetComp<CompQuality>() is CompQuality q) q.Quality = quality;
            if (t.TryGetComp<CompBiocodable>() is CompBiocodable b) b.biocoded = biocoded;
            t.HitPoints = hitPoints;
            t.stackCount = count;
            GenSpawn.Spawn(t, host.Map.Center + new IntVec3(spawned.Count, 0, 3), host.Map);
            spawned.Add(t);
            return t;
        }

        private Pawn Crafter(int level)
        {
            Pawn p = host.Colonist("Alice");
            // The quality roll reads this skill, so tests pick 14 for a high roll and 0 for a low
            // one.
            p.skills.GetSkill(SkillDefOf.Crafting).Level = level;
            return p;
        }

        [Fact]
        public void J1_TinkerRemakesGearAtBetterQualityKeepingHitPoints()
        {
            Assert.True(LoadedModManager.GetMod<TinkeringMod>() != null);
            Bill bill = tinker.MakeNewBill();
            Thing knife = Make(Knife, QualityCategory.Poor, hitPoints: 40);
            Thing steel = Make(ThingDefOf_Steel, count: 10);
            Assert.True(WorkGiver_DoBill.IsUsableIngredient(knife, bill));
            Assert.True(WorkGiver_DoBill.IsUsableIngredient(steel, bill));

            Pawn worker = Crafter(14);
            // Expected is the larger of the old quality and a roll for this worker: old Poor with
            // a Good roll gives Good, and old Excellent with an Awful roll keeps Excellent.
            QualityCategory expected = (QualityCategory)Math.Max((int)QualityCategory.Poor, (int)QualityUtility.GenerateQualityCreatedByPawn(worker, SkillDefOf.Crafting, true));
            Thing product = GenRecipe.MakeRecipeProducts(tinker, worker, new List<Thing> { steel, knife }).Single();
            Assert.NotSame(knife, product);
            Assert.Equal(Knife, product.def);
            Assert.Equal(expected, product.TryGetComp<CompQuality>().Quality);
            Assert.True(expected > QualityCategory.Poor);
            Assert.Equal(40, product.HitPoints);
            Assert.Equal(1, product.stackCount);

            // The gear leaves the map but is not destroyed, while steel is destroyed like any
            // ingredient.
            tinker.Worker.ConsumeIngredient(knife, tinker, host.Map);
            Assert.False(knife.Spawned);
            Assert.False(knife.Destroyed);
            tinker.Worker.ConsumeIngredient(steel, tinker, host.Map);
            Assert.True(steel.Destroyed);
        }

        private static ThingDef ThingDefOf_Steel => DefDatabase<ThingDef>.GetNamed("Steel");

        [Fact]
        public void J1_TinkerNeverLowersQuality()
        {
            Thing parka = Make(Parka, QualityCategory.Excellent);
            // A level 0 crafter rolls low, so the product keeping Excellent shows that quality
            // never drops below the old value.
            Thing product = GenRecipe.MakeRecipeProducts(tinker, Crafter(0), new List<Thing> { parka }).Single();
            Assert.Equal(QualityCategory.Excellent, product.TryGetComp<CompQuality>().Quality);
        }

        [Fact]
        public void J1_TinkerRejectsLegendaryGearAndOtherMaterials()
        {
            Bill bill = tinker.MakeNewBill();
            Thing legendary = Make(Knife, QualityCategory.Legendary);
            // Legendary gear cannot improve, so the filter refuses it, and a pawn is refused as
            // not gear.
            Assert.False(WorkGiver_DoBill.IsUsableIngredient(legendary, bill));
            Assert.False(WorkGiver_DoBill.IsUsableIngredient(host.Colonist("Bob"), bill));
            // With no gear below Legendary the host's own products are made (this recipe lists none).
            Assert.Empty(GenRecipe.MakeRecipeProducts(tinker, Crafter(10), new List<Thing> { legendary }));
        }

        [Fact]
        public void J2_BiohackYieldsUncodedGearAtSameQuality()
        {
            Bill bill = biohack.MakeNewBill();
            Thing coded = Make(Revolver, QualityCategory.Good, hitPoints: 55, biocoded: true);
            Assert.True(WorkGiver_DoBill.IsUsableIngredient(coded, bill));

            Thing product = GenRecipe.MakeRecipeProducts(biohack, Crafter(20), new List<Thing> { coded }).Single();
            Assert.Equal(Revolver, product.def);
            Assert.False(product.TryGetComp<CompBiocodable>().Biocoded);
            Assert.Equal(QualityCategory.Good, product.TryGetComp<CompQuality>().Quality);
            Assert.Equal(55, product.HitPoints);

            // As with tinkering, the coded gear must leave the map; only despawning is checked.
            biohack.Worker.ConsumeIngredient(coded, biohack, host.Map);
            Assert.False(coded.Spawned);
        }

        [Fact]
        public void J2_BiohackTakesOnlyBiocodedGear()
        {
            Bill bill = biohack.MakeNewBill();
            // Uncoded gear is refused even though it falls in the gear categories.
            Assert.False(WorkGiver_DoBill.IsUsableIngredient(Make(Parka, biocoded: false), bill));
            // Other things go to the host's own check: not in this recipe's filter.
            Assert.False(WorkGiver_DoBill.IsUsableIngredient(Make(ThingDefOf_Steel, count: 5), bill));
        }
    }
}

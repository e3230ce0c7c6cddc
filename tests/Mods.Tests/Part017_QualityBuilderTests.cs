/*
 * Runs QualityBuilder through a real deconstruct job. A shared helper spawns a steel stool of a
 * given quality with a quality-builder setting. It then lets a colonist tick until the stool is
 * gone and returns any blueprint left on the same cell. One check covers the blueprint copying
 * def, stuff, rotation, style, player faction and setting when quality fell short. Another covers
 * no blueprint when the quality is reached or the setting is unskilled. A third checks the startup
 * logger's message.
 */
using System.Linq;
using QualityBuilder;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;
using QB = QualityBuilder.QualityBuilder;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part017_QualityBuilderTests
    {
        private readonly HostFixture host;
        public Part017_QualityBuilderTests(HostFixture host) { this.host = host; }

        /// <summary>
        /// Every deconstruct uses this one cell, so the blueprint lookup can match by position
        /// alone. Each call destroys its blueprint, so the next call starts from an empty cell.
        /// </summary>
        private static readonly IntVec3 Cell = new IntVec3(6, 0, 40);

        /// <summary>Spawns a steel stool of this quality with the quality-builder setting, has Alice deconstruct it,
        /// and returns the blueprint left on its cell, if any (cleaned up after the check).</summary>
        private Blueprint_Build Deconstruct(QualityCategory quality, QualityCategory desired, bool skilled, ThingStyleDef style = null)
        {
            Thing stool = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("QualityBuilder_Stool"), DefDatabase<ThingDef>.GetNamed("Steel"));
            stool.TryGetComp<CompQuality>().Quality = quality;
            // Desired minimum quality and the skilled flag go on before spawning, so the
            // deconstruct sees them.
            QB.setSkilled(stool, desired, skilled);
            stool.StyleDef = style;
            GenSpawn.Spawn(stool, Cell, host.Map, Rot4.East);
            Pawn alice = host.Colonist("Alice");
            alice.jobs.StartJob(new Job(JobDefOf.Deconstruct, stool));
            // The 100-tick cap means a job that never finishes fails the assertion below instead
            // of hanging the run.
            for (int i = 0; i < 100 && !stool.Destroyed; i++) alice.DoTick();
            Assert.True(stool.Destroyed);
            // Matches by position only; because earlier calls cleared the cell, any match came
            // from this deconstruct.
            Blueprint_Build bp = host.Map.listerThings.AllThings.OfType<Blueprint_Build>().FirstOrDefault(t => t.Position == Cell);
            // Destroyed before returning so later calls see an empty cell; the caller still reads
            // the returned object's fields.
            bp?.Destroy();
            return bp;
        }

        [Fact]
        public void J1_DeconstructingBelowDesiredQualityPlacesTheSameBlueprint()
        {
            // A bare style def, later compared by reference to show the blueprint carries this
            // very instance.
            ThingStyleDef style = new ThingStyleDef { defName = "TestStyle" };
            Blueprint_Build bp = Deconstruct(QualityCategory.Poor, QualityCategory.Good, skilled: true, style);
            Assert.NotNull(bp);
            Assert.Equal("QualityBuilder_Stool", bp.thingToBuild.defName);
            Assert.Equal("Steel", bp.stuffToUse.defName);
            Assert.Equal(Rot4.East, bp.Rotation);
            Assert.Same(style, bp.StyleDef);
            Assert.True(bp.Faction.IsPlayer);
            CompQualityBuilder setting = QB.getCompQualityBuilder(bp);
            Assert.True(setting.isSkilled);
            Assert.Equal(QualityCategory.Good, setting.desiredMinQuality);
        }

        [Fact]
        public void NoBlueprintWhenQualityReachedOrNotSkilled()
        {
            // J1's case is Poor below Good with skilled on. Here each single change, the quality
            // already reached or skilled off, must place nothing.
            Assert.Null(Deconstruct(QualityCategory.Good, QualityCategory.Good, skilled: true));
            Assert.Null(Deconstruct(QualityCategory.Poor, QualityCategory.Good, skilled: false));
        }

        [Fact]
        public void J2_StartupLogNamesTheDeconstructDriver()
        {
            Assert.Contains("QualityBuilder_StartupLogger", HostLoader.ReportFor("017").startupClasses);
            // Exact message text, so the driver class name printed for JobDefOf.Deconstruct is
            // part of what is checked.
            Assert.True(Log.Has("Message", "QualityBuilder: JobDefOf.Deconstruct driverClass = JobDriver_Deconstruct"));
        }
    }
}

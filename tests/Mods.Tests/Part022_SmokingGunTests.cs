/*
 * Tests the flintlock smoke effect. A shot that starts puffs two motes at the shooter, scaled by
 * the projectile's damage, and a shot never started makes none. The mote helper places one mote at
 * the asked spot only when that spot is inside the camera view. Smoke is found by listing the
 * smoke def on the map, so each test clears old smoke first and removes what it made.
 */
using System.Collections.Generic;
using System.Linq;
using SmokingGun;
using UnityEngine;
using Verse;
using Xunit;

namespace Mods.Tests
{
    [Collection("Host")]
    public class Part022_SmokingGunTests
    {
        private readonly HostFixture host;
        public Part022_SmokingGunTests(HostFixture host) { this.host = host; }

        private List<MoteThrown> Smoke() => host.Map.listerThings.ThingsOfDef(GrimworldMoteDefOf.Grimworld_FlintlockSmoke).Cast<MoteThrown>().ToList();

        private static void Clear(IEnumerable<Thing> things) { foreach (Thing t in things.ToList()) t.Destroy(); }

        // The pawn equips a new flintlock; its primary verb is the one the host fires.
        private static Verb FlintlockVerbOf(Pawn shooter)
        {
            shooter.equipment.AddEquipment((ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Grimworld_Flintlock")));
            return shooter.equipment.PrimaryEq.PrimaryVerb;
        }

        [Fact]
        public void J1_ShotPuffsTwoSmokeMotesScaledByDamage()
        {
            Clear(Smoke());
            Pawn shooter = host.Colonist("Alice");
            Verb verb = FlintlockVerbOf(shooter);

            Assert.True(verb.TryStartCastOn(shooter.Position + new IntVec3(0, 0, 8)));
            verb.WarmupComplete();

            List<MoteThrown> smoke = Smoke();
            // Size is damage over 32 clamped to 0..1, so a 16-damage ball gives 0.5 and motes
            // between 0.75 and 1.25, while 32 or more gives 1.5 to 2.5.
            float size = Mathf.Clamp01(verb.verbProps.defaultProjectile.projectile.GetDamageAmount(shooter) / 32f);
            Assert.Equal(2, smoke.Count);
            Assert.All(smoke, m => Assert.Equal(shooter.PositionHeld.ToVector3(), m.exactPosition));
            Assert.All(smoke, m => Assert.InRange(m.Scale, 1.5f * size, 2.5f * size));
            Clear(smoke);
            Clear(host.Map.listerThings.ThingsOfDef(verb.verbProps.defaultProjectile));
            shooter.equipment.DestroyEquipment(shooter.equipment.Primary);
        }

        [Fact]
        public void J1_FailedShotMakesNoSmoke()
        {
            Clear(Smoke());
            Pawn shooter = host.Colonist("Bob");
            Verb verb = FlintlockVerbOf(shooter);

            // No TryStartCastOn came first, so the verb has no target and WarmupComplete must make
            // no smoke.
            verb.WarmupComplete();

            Assert.Empty(Smoke());
            shooter.equipment.DestroyEquipment(shooter.equipment.Primary);
        }

        [Fact]
        public void J2_ThrowFlintLockSmokeSpawnsWhereAsked()
        {
            Clear(Smoke());
            Vector3 loc = new Vector3(7.3f, 0f, 9.6f);

            MoteMaker2.ThrowFlintLockSmoke(loc, host.Map, 0.5f);

            MoteThrown mote = Assert.Single(Smoke());
            Assert.Equal(loc.ToIntVec3(), mote.Position);
            Assert.Equal(loc, mote.exactPosition);
            // Size 0.5 with the same 1.5 to 2.5 multiplier as a shot gives this range.
            Assert.InRange(mote.Scale, 0.75f, 1.25f);
            Assert.InRange(mote.velocity.magnitude, 0.5f, 0.7f);
            Clear(Smoke());
        }

        [Fact]
        public void J2_NoSmokeOutOfView()
        {
            Clear(Smoke());
            // A 5 by 5 view at (40, 40) does not contain (3, 3); the finally restores a whole-map
            // view so later tests see their motes.
            Find.CameraDriver.CurrentViewRect = new CellRect(40, 40, 5, 5);
            try { MoteMaker2.ThrowFlintLockSmoke(new Vector3(3f, 0f, 3f), host.Map, 1f); }
            finally { Find.CameraDriver.CurrentViewRect = new CellRect(0, 0, host.Map.Size.x, host.Map.Size.z); }

            Assert.Empty(Smoke());
        }
    }
}

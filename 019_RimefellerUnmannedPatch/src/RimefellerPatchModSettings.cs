/*
 * Stores the mod's on/off choices and reads or writes them through Scribe under the keys below;
 * the patching constructor reads the first two.
 */
using Verse;

namespace Rimefeller_UnmannedPatch
{
    public class RimefellerPatchModSettings : ModSettings
    {
        public bool UnmannedCrudeCracker = true;
        public bool UnmannedRefiney = true;
        public bool UnmannedMissileSilo = true;

        public override void ExposeData()
        {
            // These key strings name the saved entries, so changing one drops a player's stored
            // choice.
            Scribe_Values.Look(ref UnmannedCrudeCracker, "unmannedCruderCracker", defaultValue: false);
            Scribe_Values.Look(ref UnmannedRefiney, "unmannedRefiney", defaultValue: false);
            Scribe_Values.Look(ref UnmannedMissileSilo, "unmannedNukeLaunch", defaultValue: false);
            base.ExposeData();
        }
    }
}

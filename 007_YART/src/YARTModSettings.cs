/*
 * Holds the mod's persisted settings. It saves no values of its own and draws nothing in the
 * settings panel.
 */
using Verse;
using UnityEngine;

namespace YART
{
    public class YARTModSettings : ModSettings
    {
        public override void ExposeData()
        {
            base.ExposeData();
        }

        public void DoSettingsWindowContents(Rect inRect)
        {
        }
    }
}

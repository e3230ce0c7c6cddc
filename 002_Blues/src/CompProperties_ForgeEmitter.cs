/*
 * Holds the effect def, scale and rotation flag for forge emitters, and lets a link swap the def.
 */
using UnityEngine;
using Verse;

namespace Blues
{
    public class CompProperties_ForgeEmitter : CompProperties, IEffectDefLink
    {
        public SingleTakeDef effectDef;

        public string LinkedDefName => effectDef?.defName;

        public void UpdateEffectDef(SingleTakeDef newDef) => effectDef = newDef;

        public float scale = 1f;

        /// <summary>
        /// When false, the runner builds angles from north instead of the launcher's rotation.
        /// </summary>
        public bool rotateWithParent = false;

        public CompProperties_ForgeEmitter() => compClass = typeof(CompForgedEmitter);
    }

}

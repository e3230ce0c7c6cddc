// Stand-in for the host game's AbilityDef: targeting, the verb, charges and psycast costs.
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class AbilityDef : Def
    {
        public bool targetRequired = true;
        public bool targetWorldCell;
        public VerbProperties verbProperties;
        public int charges = -1;
        public float entropyGain;
        public float psyfocusCost;
        /// <summary>A cost range set by a comp; zero when no comp overrides the psyfocus cost.</summary>
        public FloatRange psyfocusCostRange = FloatRange.Zero;
        public Texture2D uiIcon = BaseContent.BadTex;
        public float EntropyGain => entropyGain;
        public float PsyfocusCost => psyfocusCost;
        public bool AnyCompOverridesPsyfocusCost => psyfocusCostRange.max > 0f;
        public FloatRange PsyfocusCostRange => psyfocusCostRange;
        public string PsyfocusCostPercent => psyfocusCost.ToStringPercent();
        public string PsyfocusCostPercentMax => psyfocusCostRange.max.ToStringPercent();
    }
}

// Stand-in for the host game's effecters (EffecterDef, Effecter): a spawned effecter is recorded with the target it last ticked on.
using System.Collections.Generic;

namespace Verse
{
    public partial class EffecterDef : Def
    {
        public Effecter Spawn() => new Effecter(this);
    }

    public partial class Effecter
    {
        /// <summary>Every effecter spawned, in order.</summary>
        public static readonly List<Effecter> Spawned = new List<Effecter>();
        public EffecterDef def;
        public TargetInfo lastTargetA;
        public Effecter(EffecterDef def) { this.def = def; Spawned.Add(this); }
        public void EffectTick(TargetInfo A, TargetInfo B) { lastTargetA = A; }
    }
}

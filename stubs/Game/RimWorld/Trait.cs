// Stand-in for the host game's Trait: a trait def at a degree, held by a pawn.
using Verse;

namespace RimWorld
{
    public partial class Trait
    {
        public bool Suppressed => false;
        public Gene sourceGene;
        public TraitDef def;
        public Pawn pawn;
        public int degree;
        public Trait() { }
        public Trait(TraitDef def, int degree = 0, bool forced = false) { this.def = def; this.degree = degree; }
        public string Label => def?.label;
        public string LabelCap => Label.CapitalizeFirst();
        public int Degree => degree;
    }
}

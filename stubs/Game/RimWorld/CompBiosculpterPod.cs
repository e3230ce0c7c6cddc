// Stand-in for the host game's biosculpter pod comp: the biotuned owner and its countdown.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class CompBiosculpterPod : ThingComp
    {
        private static Dictionary<Pawn, List<CompBiosculpterPod>> cachedBiotunedPods = new Dictionary<Pawn, List<CompBiosculpterPod>>();
        private Pawn biotunedTo;
        private bool autoAgeReversal;
        private int biotunedCountdownTicks;
        public const int BiotuningDurationTicks = 4 * GenDate.TicksPerDay;
        public Pawn BiotunedTo => biotunedTo;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBiotuned(Pawn newBiotunedTo)
        {
            if (biotunedTo != null && cachedBiotunedPods.TryGetValue(biotunedTo, out var old)) old.Remove(this);
            if (newBiotunedTo != null)
            {
                if (!cachedBiotunedPods.TryGetValue(newBiotunedTo, out var list)) cachedBiotunedPods[newBiotunedTo] = list = new List<CompBiosculpterPod>();
                if (!list.Contains(this)) list.Add(this);
                if (newBiotunedTo != biotunedTo) biotunedCountdownTicks = BiotuningDurationTicks;
            }
            biotunedTo = newBiotunedTo;
        }
    }
}

// Stand-in for the host game's mote budget (MoteCounter): low-priority motes stop when the map holds many motes.
using System.Linq;

namespace Verse
{
    public partial class MoteCounter
    {
        public const int SaturatedLowPriorityCount = 250;
        private readonly Map map;
        public MoteCounter(Map map) { this.map = map; }
        public int MoteCount => map.listerThings.AllThings.Count(t => t is Mote);
        public bool SaturatedLowPriority => MoteCount >= SaturatedLowPriorityCount;
    }
}

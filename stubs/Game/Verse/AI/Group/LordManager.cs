// Stand-in for the host game's LordManager: the lords of one map.
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI.Group
{
    public partial class LordManager
    {
        public Map map;
        public List<Lord> lords = new List<Lord>();
        public LordManager(Map map) { this.map = map; }
        public void AddLord(Lord newLord) { newLord.lordManager = this; lords.Add(newLord); }
        /// <summary>
        /// Only takes the lord off the list, while RimWorld also cleans the lord up.
        /// </summary>
        public void RemoveLord(Lord oldLord) => lords.Remove(oldLord);
        public Lord LordOf(Pawn p) => lords.Find(l => l.ownedPawns.Contains(p));
        public void LordManagerTick() { foreach (Lord l in lords.ToList()) l.LordTick(); }
    }
}

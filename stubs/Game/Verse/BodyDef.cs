// Stand-in for the host game's bodies (BodyDef, BodyPartRecord, BodyPartDef, BodyDefOf).
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class BodyDef : Def
    {
        public List<BodyPartRecord> AllParts = new List<BodyPartRecord>();
        public List<BodyPartRecord> GetPartsWithDef(BodyPartDef def) => AllParts.Where(p => p.def == def).ToList();
    }

    public partial class BodyPartRecord
    {
        public BodyPartDef def;
        public List<BodyPartRecord> parts = new List<BodyPartRecord>();
        public IEnumerable<BodyPartRecord> GetPartAndAllChildParts() { yield return this; foreach (BodyPartRecord p in parts) foreach (BodyPartRecord c in p.GetPartAndAllChildParts()) yield return c; }
    }

    public partial class BodyPartDef : Def { }
}

namespace RimWorld
{
    using Verse;

    [DefOf]
    public static partial class BodyDefOf
    {
        public static BodyDef Human;
    }
}

// Stand-in for the host game's ideologies (Ideo, Precept, Precept_ThingStyle, Precept_Building, FactionIdeosTracker).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class Ideo
    {
        public List<Precept_Role> RolesListForReading => roles;
        public List<Precept_Role> roles = new List<Precept_Role>();
        public string name;
        public List<Precept_Building> cachedPossibleBuildings = new List<Precept_Building>();
    }

    public partial class Precept
    {
        public string name;
        public virtual string LabelCap => name.CapitalizeFirst();
    }

    public partial class Precept_ThingStyle : Precept
    {
        public ThingDef ThingDef;
    }

    public partial class Precept_Building : Precept_ThingStyle { }

    public partial class FactionIdeosTracker
    {
        /// <summary>
        /// Taken as the first listed ideology here; RimWorld stores the primary ideology apart from
        /// the minor ones.
        /// </summary>
        public Ideo PrimaryIdeo => ideos.Count > 0 ? ideos[0] : null;
        public List<Ideo> ideos = new List<Ideo>();
        public IEnumerable<Ideo> AllIdeos => ideos;
    }
}

// Stand-in for the host game's body parts (BodyPartTagDef, part health, the part tree under a body's core part, BodyPartHeight/Depth).
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class BodyPartTagDef : Def { }

    public partial class BodyPartDef : Def
    {
        public int hitPoints = 10;
        public List<BodyPartTagDef> tags = new List<BodyPartTagDef>();
        public float GetMaxHealth(Pawn pawn) => hitPoints;
    }

    public partial class BodyPartRecord
    {
        public BodyDef body;
        public BodyPartRecord parent;
        public string Label => def?.label ?? def?.defName;
        public override string ToString() => Label;
    }

    /// <summary>A body read with a core part: AllParts is that tree, each record knowing its parent.</summary>
    public partial class BodyDef : Def
    {
        public BodyPartRecord corePart;
        public override void ResolveReferences()
        {
            base.ResolveReferences();
            if (corePart == null) return;
            AllParts = new List<BodyPartRecord>();
            Collect(corePart, null);
        }
        private void Collect(BodyPartRecord r, BodyPartRecord parent)
        {
            r.body = this;
            r.parent = parent;
            AllParts.Add(r);
            foreach (BodyPartRecord c in r.parts) Collect(c, r);
        }
    }

    public enum BodyPartHeight { Undefined, Bottom, Middle, Top }
    public enum BodyPartDepth { Undefined, Inside, Outside }
}

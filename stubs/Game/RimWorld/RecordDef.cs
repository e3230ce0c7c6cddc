// Stand-in for the host game's RecordDef: a tracked pawn record.
using Verse;

namespace RimWorld
{
    public partial class RecordDef : Def { }
}

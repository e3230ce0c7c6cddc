// Stand-in for the host game's QuestScriptDef: a quest's script.
using Verse;

namespace RimWorld
{
    public partial class QuestScriptDef : Def { }
}

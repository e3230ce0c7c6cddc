// Stand-in for the host game's LogEntryDef: the kind of a play log entry.
namespace Verse
{
    public partial class LogEntryDef : Def { }
}

// Stand-in for the host game's LetterDef: a kind of letter.
using Verse;

namespace RimWorld
{
    public partial class LetterDef : Def { }

    [DefOf]
    public static partial class LetterDefOf
    {
        public static LetterDef ThreatBig;
        public static LetterDef NegativeEvent;
        public static LetterDef PositiveEvent;
        public static LetterDef NeutralEvent;
    }
}

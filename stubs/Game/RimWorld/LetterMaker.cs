// Stand-in for the host game's letters (Letter, ChoiceLetter, LetterMaker, LetterStack).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public abstract partial class Letter : IExposable
    {
        public LetterDef def;
        public TaggedString label;
        public LookTargets lookTargets;
        public Faction relatedFaction;
        public virtual void ExposeData() { }
    }

    public partial class ChoiceLetter : Letter
    {
        public TaggedString text;
        public Quest quest;
    }

    public partial class StandardLetter : ChoiceLetter { }

    public static partial class LetterMaker
    {
        public static ChoiceLetter MakeLetter(TaggedString label, TaggedString text, LetterDef def, Faction relatedFaction = null, Quest quest = null) =>
            new StandardLetter { label = label, text = text, def = def, relatedFaction = relatedFaction, quest = quest };
        /// <summary>
        /// hyperlinkThingDefs is ignored here, while the game stores it on the letter.
        /// </summary>
        public static ChoiceLetter MakeLetter(TaggedString label, TaggedString text, LetterDef def, LookTargets lookTargets, Faction relatedFaction = null, Quest quest = null, List<ThingDef> hyperlinkThingDefs = null) =>
            new StandardLetter { label = label, text = text, def = def, lookTargets = lookTargets, relatedFaction = relatedFaction, quest = quest };
    }
}

namespace Verse
{
    public partial class LetterStack
    {
        private readonly List<RimWorld.Letter> letters = new List<RimWorld.Letter>();
        public List<RimWorld.Letter> LettersListForReading => letters;
        /// <summary>
        /// This stub appends the letter at once and ignores delayTicks, playSound and debugInfo;
        /// the game can delay a letter and plays its arrival sound.
        /// </summary>
        public void ReceiveLetter(RimWorld.Letter let, string debugInfo = null, int delayTicks = 0, bool playSound = true) => letters.Add(let);
        public void ReceiveLetter(TaggedString label, TaggedString text, RimWorld.LetterDef textLetterDef, LookTargets lookTargets = null, RimWorld.Faction relatedFaction = null, RimWorld.Quest quest = null, List<ThingDef> hyperlinkThingDefs = null, string debugInfo = null, int delayTicks = 0, bool playSound = true) =>
            ReceiveLetter(RimWorld.LetterMaker.MakeLetter(label, text, textLetterDef, lookTargets, relatedFaction, quest));
        public void ReceiveLetter(TaggedString label, TaggedString text, RimWorld.LetterDef textLetterDef, string debugInfo, int delayTicks = 0, bool playSound = true) =>
            ReceiveLetter(RimWorld.LetterMaker.MakeLetter(label, text, textLetterDef));
    }
}

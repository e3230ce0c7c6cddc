// Stand-in for the host game's QuestPart_Choice: the reward choices of a quest.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class QuestPart_Choice : QuestPart
    {
        public string inSignalChoiceUsed;
        public List<Choice> choices = new List<Choice>();

        public partial class Choice
        {
            public List<QuestPart> questParts = new List<QuestPart>();
            public List<Reward> rewards = new List<Reward>();
        }
    }
}

// Stand-in for the host game's quests (Quest, QuestPart, QuestPart_Delay).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public partial class Quest : IExposable, ILoadReferenceable
    {
        public string description;
        public int acceptanceTick = -1;
        public QuestState State => state != QuestState.NotYetAccepted ? state : acceptanceTick >= 0 ? QuestState.Ongoing : QuestState.NotYetAccepted;
        private QuestState state = QuestState.NotYetAccepted;
        public Pawn AccepterPawn => accepterPawn;
        public bool Historical => State != QuestState.NotYetAccepted && State != QuestState.Ongoing;
        public static Quest MakeRaw() => new Quest();
        /// <summary>
        /// Only the state is set here; the game also cleans up quest parts and sends letters.
        /// </summary>
        public void End(QuestEndOutcome outcome, bool sendLetter = true, bool playSound = true) { state = outcome == QuestEndOutcome.Success ? QuestState.EndedSuccess : outcome == QuestEndOutcome.Fail ? QuestState.EndedFailed : QuestState.EndedUnknownOutcome; }
        private static int nextId;
        /// <summary>
        /// IDs come from a static counter here, not the game's unique ID manager.
        /// </summary>
        public int id = nextId++;
        public QuestScriptDef root;
        public string name;
        public Pawn accepterPawn;
        private List<QuestPart> parts = new List<QuestPart>();
        public List<QuestPart> PartsListForReading => parts;
        public void AddPart(QuestPart part) { parts.Add(part); part.quest = this; }
        public virtual void ExposeData() { }
        public string GetUniqueLoadID() => "Quest_" + id;
    }

    public abstract partial class QuestPart : IExposable
    {
        public Quest quest;
        private QuestPartState state = QuestPartState.NeverEnabled;
        public QuestPartState State => state;
        public virtual void QuestPartTick() { }
        public virtual void ExposeData() { }
    }

    public partial class QuestPart_Delay : QuestPart
    {
        private int enableTick = -1;
        public int TicksLeft => State == QuestPartState.Enabled ? enableTick + delayTicks - Find.TickManager.TicksGame : 0;
        public int delayTicks;
        public string inSignalEnable;
        protected virtual void DelayFinished() { }
        public virtual string ExpiryInfoPart => null;
    }
}

// Stand-in for the host game's quest helpers (QuestUtility, QuestPartUtility, QuestManager, QuestGen).
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public static partial class QuestUtility
    {
        /// <summary>
        /// This does nothing here, whereas the game records the tag on the object.
        /// </summary>
        public static void AddQuestTag(object obj, string questTag) { }
        public static void SendLetterQuestAvailable(Quest quest) { }
        /// <summary>
        /// Makes an empty quest here, ignoring points and running no script, where the game
        /// generates it from the script.
        /// </summary>
        public static Quest GenerateQuestAndMakeAvailable(QuestScriptDef root, float points) { Quest q = Quest.MakeRaw(); q.root = root; Find.QuestManager.Add(q); return q; }
    }

    public static partial class QuestPartUtility
    {
        public static GenUI.AnonymousStackElement GetStandardRewardStackElement(string label, System.Action<UnityEngine.Rect> iconDrawer, System.Func<string> tipGetter, System.Action clickAction = null) => default;
        public static IEnumerable<T> PartsOfType<T>(this Quest quest) => quest.PartsListForReading.OfType<T>();
    }

    public partial class QuestManager : IExposable
    {
        private readonly List<Quest> quests = new List<Quest>();
        public List<Quest> QuestsListForReading => quests;
        public void Add(Quest quest) => quests.Add(quest);
        public void Remove(Quest quest) => quests.Remove(quest);
        public void ExposeData() { }
    }
}

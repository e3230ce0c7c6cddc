// Stand-in for the host game's game conditions (GameConditionDef, GameCondition, GameConditionManager, GameConditionMaker, GameConditionDefOf).
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class GameConditionDef : Def
    {
        public Type conditionClass = typeof(GameCondition);
    }

    public partial class GameCondition : IExposable
    {
        public GameConditionDef def;
        public GameConditionManager gameConditionManager;
        public int startTick;
        private int duration = -1;
        private bool permanent;
        public bool Permanent { get => permanent; set => permanent = value; }
        /// <summary>Setting a duration makes the condition end after it.</summary>
        public int Duration { get => permanent ? -1 : duration; set { permanent = false; duration = value; } }
        public int TicksPassed => Find.TickManager.TicksGame - startTick;
        public int TicksLeft => permanent ? int.MaxValue : Duration - TicksPassed;
        public virtual int TransitionTicks => 300;
        public virtual float SkyTargetLerpFactor(Map map) => 1f;
        public virtual SkyTarget? SkyTarget(Map map) => null;
        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref startTick, "startTick");
            Scribe_Values.Look(ref duration, "duration");
            Scribe_Values.Look(ref permanent, "permanent");
        }
        /// <summary>
        /// Only removes the condition from its manager; RimWorld's End also runs the condition's
        /// ending effects, such as its end message.
        /// </summary>
        public virtual void End() { gameConditionManager?.ActiveConditions.Remove(this); }
    }

    public partial class GameConditionManager
    {
        public Map ownerMap;
        private readonly List<GameCondition> activeConditions = new List<GameCondition>();
        public List<GameCondition> ActiveConditions => activeConditions;
        public GameConditionManager(Map map) { ownerMap = map; }
        public void RegisterCondition(GameCondition cond)
        {
            activeConditions.Add(cond);
            cond.gameConditionManager = this;
            cond.startTick = Find.TickManager.TicksGame;
        }
        public GameCondition GetActiveCondition(GameConditionDef def) => activeConditions.FirstOrDefault(c => c.def == def);
        public bool ConditionIsActive(GameConditionDef def) => GetActiveCondition(def) != null;
        /// <summary>Ends the conditions whose time is up.</summary>
        public void GameConditionManagerTick()
        {
            // Only ends conditions whose time is up; RimWorld's manager tick also runs each active
            // condition's own tick, which this stub skips.
            foreach (GameCondition c in activeConditions.ToList()) if (!c.Permanent && c.TicksLeft <= 0) c.End();
        }
    }

    public static partial class GameConditionMaker
    {
        public static GameCondition MakeCondition(GameConditionDef def, int duration = -1)
        {
            GameCondition c = (GameCondition)Activator.CreateInstance(def.conditionClass);
            c.def = def;
            if (duration < 0) c.Permanent = true; else c.Duration = duration;
            c.startTick = Find.TickManager.TicksGame;
            return c;
        }
    }

    [DefOf]
    public static partial class GameConditionDefOf
    {
        public static GameConditionDef Eclipse;
        public static GameConditionDef Aurora;
    }
}

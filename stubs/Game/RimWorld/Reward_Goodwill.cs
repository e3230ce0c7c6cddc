// Stand-in for the host game's quest rewards (Reward, Reward_Goodwill, RewardsGeneratorParams).
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public abstract partial class Reward : IExposable
    {
        public virtual IEnumerable<GenUI.AnonymousStackElement> StackElements { get { yield break; } }
        public abstract string GetDescription(RewardsGeneratorParams parms);
        public virtual void ExposeData() { }
    }

    public partial class Reward_Goodwill : Reward
    {
        public int amount;
        public Faction faction;
        /// <summary>
        /// Untranslated text here; the game builds it from a translation key.
        /// </summary>
        public override string GetDescription(RewardsGeneratorParams parms) => "Goodwill " + amount;
    }

    public partial struct RewardsGeneratorParams
    {
        public float rewardValue;
        public Faction giverFaction;
    }
}

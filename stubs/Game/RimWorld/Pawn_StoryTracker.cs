// Stand-in for the host game's Pawn_StoryTracker: only the members the parts call.
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld
{
    public partial class Pawn_StoryTracker : IExposable
    {
        public BodyTypeDef bodyType;
        /// <summary>
        /// This is always white here, whereas the game derives the color from the pawn.
        /// </summary>
        public UnityEngine.Color SkinColor => UnityEngine.Color.white;
        public Pawn pawn;
        public Pawn_StoryTracker() { }
        public TraitSet traits;
        public Pawn_StoryTracker(Pawn pawn) : this() { this.pawn = pawn; traits = new TraitSet(pawn); }
        public WorkTags DisabledWorkTagsBackstoryAndTraits => WorkTags.None;
        public virtual void ExposeData() { }
    }
}

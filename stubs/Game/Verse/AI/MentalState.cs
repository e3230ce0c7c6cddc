// Stand-in for the host game's MentalState: the state a pawn is in while its mind has broken.
namespace Verse.AI
{
    public partial class MentalState : IExposable
    {
        public virtual void RecoverFromState() { pawn?.mindState?.mentalStateHandler?.ClearMentalStateDirect(); }
        public int forceRecoverAfterTicks = -1;
        public Pawn pawn;
        public MentalStateDef def;
        public int age;
        public virtual void PostStart(string reason) { }
        public virtual void PreStart() { }
        public virtual bool ForceHostileTo(Thing t) => false;
        public virtual RimWorld.RandomSocialMode SocialModeMax() => RimWorld.RandomSocialMode.SuperActive;
        public virtual void ExposeData() { Scribe_Defs.Look(ref def, "def"); Scribe_Values.Look(ref age, "age"); }
    }
}

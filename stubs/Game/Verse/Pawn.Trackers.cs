// Stand-in for the host game's Pawn: its trackers, each in its own file beside the others.
using RimWorld;
using Verse.AI;

namespace Verse
{
    public partial class Pawn
    {
        public Pawn_StoryTracker story;
        public Pawn_HealthTracker health;
        public Pawn_SkillTracker skills;
        public Pawn_MindState mindState;
        public Pawn_GuestTracker guest;
        public Pawn_GeneTracker genes;
        public Pawn_NeedsTracker needs;
        public Pawn_JobTracker jobs;
        public Pawn_RecordsTracker records;
        public Pawn_AgeTracker ageTracker;
        public Pawn_RelationsTracker relations;
        public Pawn_InteractionsTracker interactions;
        public Pawn_CarryTracker carryTracker;
        public Pawn_InventoryTracker inventory;
        public Pawn_PlayerSettings playerSettings;
        public Pawn_WorkSettings workSettings;
        public Pawn_ApparelTracker apparel;
        public Pawn_IdeoTracker ideo;
        public Pawn_PathFollower pather;

        /// <summary>Makes every tracker, as the host's pawn generator does.</summary>
        public void InitTrackers()
        {
            // Unlike the host's generator, which makes trackers by race, this stub makes every one
            // for any pawn and leaves training null.
            story = new Pawn_StoryTracker(this);
            equipment = new Pawn_EquipmentTracker(this);
            meleeVerbs = new Pawn_MeleeVerbs(this);
            health = new Pawn_HealthTracker(this);
            skills = new Pawn_SkillTracker(this);
            mindState = new Pawn_MindState(this);
            guest = new Pawn_GuestTracker(this);
            genes = new Pawn_GeneTracker(this);
            needs = new Pawn_NeedsTracker(this);
            jobs = new Pawn_JobTracker(this);
            records = new Pawn_RecordsTracker(this);
            ageTracker = new Pawn_AgeTracker(this);
            relations = new Pawn_RelationsTracker(this);
            interactions = new Pawn_InteractionsTracker(this);
            carryTracker = new Pawn_CarryTracker(this);
            inventory = new Pawn_InventoryTracker(this);
            playerSettings = new Pawn_PlayerSettings(this);
            workSettings = new Pawn_WorkSettings(this);
            apparel = new Pawn_ApparelTracker(this);
            ideo = new Pawn_IdeoTracker(this);
            pather = new Pawn_PathFollower(this);
        }
    }
}

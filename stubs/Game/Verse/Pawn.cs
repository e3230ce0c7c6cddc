// Stand-in for the host game's pawns (Pawn, Name) and the host's plain way to make one.
using System.Collections.Generic;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public abstract partial class Name : IExposable
    {
        public abstract string ToStringShort { get; }
        public abstract string ToStringFull { get; }
        public virtual void ExposeData() { }
        public override string ToString() => ToStringShort;
    }

    public partial class NameSingle : Name
    {
        private string nameInt;
        public NameSingle(string name) { nameInt = name; }
        public NameSingle() { }
        public string Name => nameInt;
        public override string ToStringShort => nameInt;
        public override string ToStringFull => nameInt;
        public override void ExposeData() => Scribe_Values.Look(ref nameInt, "name");
    }

    public partial class Pawn : ThingWithComps
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void ExposeData() { base.ExposeData(); Scribe_Deep.Look(ref Name, "name"); Scribe_Defs.Look(ref kindDef, "kindDef"); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void SetFaction(Faction newFaction, Pawn recruiter = null) { base.SetFaction(newFaction, recruiter); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed) { base.PreApplyDamage(ref dinfo, out absorbed); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt) { base.PostApplyDamage(dinfo, totalDamageDealt); if (Dead) return; mindState?.Notify_DamageTaken(dinfo); if (totalDamageDealt > 0f) health?.DropBloodFilth(); }
        public bool HostileTo(Faction fac) => fac != null && Faction != null && Faction.HostileTo(fac);
        public void ClearReservationsForJob(Job job) { Map?.reservationManager.ReleaseAllClaimedBy(this); }
        public bool HasReserved(LocalTargetInfo target, Job job = null) => Map != null && Map.reservationManager.ReservedBy(target, this, job);
        public bool IsCarryingPawn(Pawn pawn = null) => carryTracker?.CarriedThing is Pawn p && (pawn == null || p == pawn);
        public bool IsCarryingThing(Thing thing) => carryTracker?.CarriedThing == thing;
        public bool Reserve(LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = true, bool ignoreOtherReservations = false) => Map != null && Map.reservationManager.Reserve(this, job, target, maxPawns, stackCount, layer, errorOnFailed, ignoreOtherReservations);
        /// <summary>
        /// RimWorld gives the tile of the pawn's map or caravan; this stub always gives 0.
        /// </summary>
        public int Tile => 0;
        /// <summary>
        /// peMode is ignored here, so any cell within one step counts; RimWorld checks touch by the
        /// path end mode.
        /// </summary>
        public bool CanReachImmediate(LocalTargetInfo target, PathEndMode peMode) => Spawned && target.IsValid && Position.AdjacentTo8WayOrInside(target.Cell);
        public Gender gender;
        public Pawn_EquipmentTracker equipment;
        public RimWorld.Pawn_TrainingTracker training;
        public Pawn_MeleeVerbs meleeVerbs;
        public RimWorld.Faction HostFaction => guest?.HostFaction;
        public bool IsPrisoner => guest != null && guest.IsPrisoner;
        public bool IsSlave => guest != null && guest.IsSlave;
        public bool IsInvisible() => false;
        public bool IsTeetotaler() => false;
        public bool InAggroMentalState => InMentalState && MentalStateDef != null && MentalStateDef.IsAggro;
        public MentalState MentalState => mindState?.mentalStateHandler?.CurState;
        public WorkTags CombinedDisabledWorkTags => WorkTags.None;
        public UnityEngine.Vector3 TrueCenter() => DrawPos;
        /// <summary>
        /// Both arguments are ignored; RimWorld can put the leaving pawn into a caravan.
        /// </summary>
        public void ExitMap(bool allowedToJoinOrCreateCaravan, Rot4 exitDir) { if (Spawned) DeSpawn(); Find.WorldPawns.PassToWorld(this); }
        public bool HostileTo(Thing t) => t != null && t != this && Faction != null && t.Faction != null && Faction.HostileTo(t.Faction);
        public Name Name;
        public PawnKindDef kindDef;
        public override string LabelNoCount => Name?.ToStringShort ?? kindDef?.label ?? base.LabelNoCount;
        public override string LabelShort => Name?.ToStringShort ?? LabelNoCount;
        public bool IsColonist => Faction != null && Faction.IsPlayer;
        public bool RaceProps_Humanlike => true;
        public bool Drafted;
        public bool WorkTypeIsDisabled(WorkTypeDef w) => false;
        public bool WorkTagIsDisabled(WorkTags w) => false;
        public List<WorkTypeDef> GetDisabledWorkTypes(bool permanentOnly = false) => new List<WorkTypeDef>();
        public RaceProperties RaceProps => def?.race;
        public bool Dead => health != null && health.Dead;
        /// <summary>
        /// Fixed at 1 for every pawn, unlike RimWorld, which takes it from race and life stage.
        /// </summary>
        public float BodySize => 1f;
        public bool IsShambler => false;
        public bool Downed => health != null && health.Downed;
        public bool DeadOrDowned => Dead || Downed;
        public bool IsColonistPlayerControlled => Spawned && IsColonist;
        public bool IsPrisonerOfColony => guest != null && guest.IsPrisoner;
        public bool IsSlaveOfColony => guest != null && guest.IsSlave;
        public bool InMentalState => mindState?.mentalStateHandler != null && mindState.mentalStateHandler.InMentalState;
        public MentalStateDef MentalStateDef => mindState?.mentalStateHandler?.CurStateDef;
        public JobDef CurJobDef => jobs?.curJob?.def;
        public Job CurJob => jobs?.curJob;
        /// <summary>
        /// RimWorld gives each race its own corpse def; this stub shares one for all pawns.
        /// </summary>
        private static readonly ThingDef CorpseDef = new ThingDef { defName = "Corpse", label = "corpse", thingClass = typeof(Corpse), category = ThingCategory.Item };
        /// <summary>Marks the pawn dead and takes it off the map; a spawned pawn leaves its corpse at its cell.</summary>
        public virtual void Kill(DamageInfo? dinfo, Hediff exactCulprit = null)
        {
            health.SetDead();
            if (!Spawned) return;
            Map map = Map;
            DeSpawn();
            Corpse corpse = (Corpse)ThingMaker.MakeThing(CorpseDef);
            corpse.InnerPawn = this;
            GenSpawn.Spawn(corpse, Position, map);
        }
        /// <summary>The host's pawn tick: comps, then hediffs, then the current job.</summary>
        protected override void Tick()
        {
            // Needs, mind state, age and the other trackers that RimWorld's pawn tick runs do not
            // tick here.
            base.Tick();
            if (!Dead) health?.HealthTick();
            if (!Dead) pather?.PatherTick();
            if (!Dead) jobs?.JobTrackerTick();
        }
    }

    public partial class PawnKindDef : Def
    {
        public WorkTags requiredWorkTags;
        public float combatPower = 35f;
        public FactionDef defaultFactionType;
        public bool isFighter = true;
        public bool isGoodBreacher;
        public List<RimWorld.SkillRange> skills;
        public ThingDef race;
    }

    public static partial class PawnMaker
    {
        /// <summary>A colonist of the player's faction with the given name, of the core Human def.</summary>
        public static Pawn Colonist(string name)
        {
            Pawn p = (Pawn)ThingMaker.MakeThing(ThingDefOf.Human);
            p.Name = new NameSingle(name);
            p.InitTrackers();
            p.kindDef = PawnKindDefOf.Colonist;
            p.SetFaction(Faction.OfPlayer);
            return p;
        }
    }
}

// Stand-in for the host game's things (Thing, ThingWithComps, ThingComp, CompProperties, ThingDef, StatDef) and the map's lister.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public partial class BuildableDef : Def
    {
        public List<StatModifier> statBases;
        public GraphicData graphicData;
        public ThingDef blueprintDef;
        public bool rotatable = true;
        public Type placeWorkers_typeDummy;
        public List<Type> placeWorkers;
        public IntVec2 size = new IntVec2(1, 1);
        public DesignationCategoryDef designationCategory;
        public Traversability passability;
        private List<PlaceWorker> placeWorkersInstantiatedInt;
        /// <summary>One instance of each placeWorkers class.</summary>
        public List<PlaceWorker> PlaceWorkers => placeWorkers == null ? null : placeWorkersInstantiatedInt ??= placeWorkers.Select(t => (PlaceWorker)Activator.CreateInstance(t)).ToList();
    }

    public enum Traversability { Standable, PassThroughOnly, Impassable }

    public partial class ThingDef : BuildableDef
    {
        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);
        public MoteProperties mote;
        /// <summary>
        /// Always 1 here; the game gives small-volume defs less per unit.
        /// </summary>
        public float VolumePerUnit => 1f;
        public Type thingClass = typeof(ThingWithComps);
        public ThingCategory category;
        public List<CompProperties> comps = new List<CompProperties>();
        public int stackLimit = 1;
        public bool useHitPoints = true;
        public bool IsBuildingArtificial => category == ThingCategory.Building;
        public bool HasComp(Type t) => comps.Any(c => c.compClass != null && t.IsAssignableFrom(c.compClass));
        public T GetCompProperties<T>() where T : CompProperties => comps.OfType<T>().FirstOrDefault();
        public List<RecipeDef> recipes;
        public List<ThingCategoryDef> thingCategories;
        public List<VerbProperties> verbs;
        public List<Tool> tools;
        public IngestibleProperties ingestible;
        public RaceProperties race;
        public BuildableDef entityDefToBuild;
        public ApparelProperties apparel;
        public StuffProperties stuffProps;
        public List<StuffCategoryDef> stuffCategories;
        public ProjectileProperties projectile;
        public List<ThingDefCountClass> costList;
        public int costStuffCount;
        public List<StatModifier> equippedStatOffsets;
        public RecipeMakerProperties recipeMaker;
        public List<WeaponClassDef> weaponClasses;
        public List<string> weaponTags;
        public bool selectable = true;
        public float fillPercent;
        public RimWorld.PlantProperties plant;
        public EquipmentType equipmentType;
        public List<string> tradeTags;
        public List<ThingDefCountClass> butcherProducts;
        public List<ThingDefCountClass> smeltProducts;
        public bool intricate;
        public bool isTechHediff;
        public Color uiIconColor = Color.white;
        private Texture2D uiIconInt;
        /// <summary>The def's menu icon: a placeholder texture for a def with a graphic, else the bad texture.</summary>
        public Texture2D uiIcon => uiIconInt ??= graphicData?.texPath != null ? ContentFinder<Texture2D>.Get(graphicData.texPath) : BaseContent.BadTex;
        public List<VerbProperties> Verbs => verbs ?? new List<VerbProperties>();
        public List<ThingDefCountClass> CostList => costList;
        /// <summary>The recipes of this bench: its own list, then those that name it as a user.</summary>
        public List<RecipeDef> AllRecipes => (recipes ?? new List<RecipeDef>()).Concat(DefDatabase<RecipeDef>.AllDefs.Where(r => r.recipeUsers != null && r.recipeUsers.Contains(this))).Distinct().ToList();
        public bool IsApparel => apparel != null;
        public bool IsWeapon => category == ThingCategory.Item && (!Verbs.NullOrEmpty() || !tools.NullOrEmpty()) && !IsApparel;
        public bool IsRangedWeapon => IsWeapon && Verbs.Any(v => !v.IsMeleeAttack);
        public bool IsMeleeWeapon => IsWeapon && !IsRangedWeapon;
        public bool IsMedicine => this.StatBaseDefined(StatDefOf.MedicalPotency);
        public bool IsStuff => stuffProps != null;
        public bool MadeFromStuff => !stuffCategories.NullOrEmpty();
        public bool IsEgg => thingCategories != null && thingCategories.Any(c => c.defName.StartsWith("Eggs"));
        /// <summary>
        /// Only a class named exactly Corpse counts here; the game also counts subclasses of its
        /// corpse class.
        /// </summary>
        public bool IsCorpse => thingClass?.Name == "Corpse";
        public float BaseMarketValue => this.GetStatValueAbstract(StatDefOf.MarketValue);
        public override void ResolveReferences() { foreach (CompProperties c in comps) c.ResolveReferences(this); }
    }

    public enum ThingCategory { None, Pawn, Item, Building, Plant, Projectile, Filth, Gas, Attachment, Mote, Ethereal }

    public struct IntVec2
    {
        public int x, z;
        public IntVec2(int x, int z) { this.x = x; this.z = z; }
        public static IntVec2 One => new IntVec2(1, 1);
        public static IntVec2 FromString(string s) { var p = s.Trim('(', ')').Split(','); return new IntVec2(int.Parse(p[0]), int.Parse(p[1])); }
    }

    public partial class GraphicData
    {
        public string texPath;
        public Type graphicClass;
        public Vector2 drawSize = Vector2.one;
        public Vector3 drawOffset;
        /// <summary>
        /// rot is ignored here; the game adds its per-rotation offsets.
        /// </summary>
        public Vector3 DrawOffsetForRot(Rot4 rot) => drawOffset;
        private Graphic cachedGraphic;
        public Graphic Graphic => cachedGraphic ??= GraphicDatabase.Get(graphicClass ?? typeof(Graphic), texPath, ShaderDatabase.Cutout, drawSize, Color.white, Color.white);
    }

    public partial class CompProperties
    {
        public Type compClass = typeof(ThingComp);
        public CompProperties() { }
        public CompProperties(Type compClass) { this.compClass = compClass; }
        public virtual void ResolveReferences(ThingDef parentDef) { }
        public virtual IEnumerable<string> ConfigErrors(ThingDef parentDef) { yield break; }
    }

    public abstract partial class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public IThingHolder ParentHolder => parent?.ParentHolder;
        public virtual void Initialize(CompProperties props) { this.props = props; }
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void PostDeSpawn(Map map, DestroyMode mode = DestroyMode.Vanish) { }
        public virtual void PostDestroy(DestroyMode mode, Map previousMap) { }
        public virtual void PostExposeData() { }
        public virtual void CompTick() { }
        public virtual void CompTickRare() { }
        public virtual void CompTickLong() { }
        public virtual void PostDraw() { }
        public virtual string CompInspectStringExtra() => null;
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
        public virtual void ReceiveCompSignal(string signal) { }
    }

    public enum DestroyMode { Vanish, WillReplace, KillFinalize, KillFinalizeLeavingsOnly, Deconstruct, FailConstruction, Cancel, Refund, QuestLogic }

    public interface IThingHolder { IThingHolder ParentHolder { get; } }

    public partial class Thing : Entity, ILoadReferenceable, IExposable
    {
        private static int nextId = 1;
        public ThingDef def;
        public int thingIDNumber = -1;
        public int stackCount = 1;
        public int HitPoints = 100;
        private IntVec3 positionInt = IntVec3.Invalid;
        private Rot4 rotationInt = Rot4.North;
        private Map mapIndexOrState;
        public IThingHolder holdingOwner;
        public bool Spawned => mapIndexOrState != null;
        public bool Destroyed { get; private set; }
        public Map Map => mapIndexOrState;
        /// <summary>
        /// MapHeld and PositionHeld give only the thing's own values here; for a thing held in a
        /// container the game follows the holder chain to its map and cell.
        /// </summary>
        public Map MapHeld => mapIndexOrState;
        public IntVec3 Position { get => positionInt; set => positionInt = value; }
        public IntVec3 PositionHeld => positionInt;
        public Rot4 Rotation { get => rotationInt; set => rotationInt = value; }
        public virtual Vector3 DrawPos => positionInt.ToVector3Shifted();
        public virtual Graphic Graphic => def?.graphicData?.Graphic;
        public virtual Color DrawColor => Color.white;
        public virtual Color DrawColorTwo => Color.white;
        public virtual IThingHolder ParentHolder => holdingOwner;
        public virtual string LabelNoCount => def?.label ?? def?.defName ?? GetType().Name;
        public virtual string Label => stackCount > 1 ? $"{LabelNoCount} x{stackCount}" : LabelNoCount;
        public override string LabelShort => LabelNoCount;
        public string LabelCap => Label.CapitalizeFirst();
        public string ThingID => (def?.defName ?? "Thing") + thingIDNumber;
        private Faction factionInt;
        public Faction Faction => factionInt;
        /// <summary>
        /// Only stores the faction; the game's SetFaction also updates the caches of the map a
        /// spawned thing is on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void SetFaction(Faction f, Pawn recruiter = null) { factionInt = f; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFactionDirect(Faction newFaction) { factionInt = newFaction; }
        public virtual void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed) { absorbed = false; }
        public virtual void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt) { }
        public virtual void PostMake() { }
        private ThingDef stuffInt;
        public ThingDef Stuff => stuffInt;
        public Precept_ThingStyle StyleSourcePrecept { get; set; }
        public ThingStyleDef StyleDef { get; set; }
        /// <summary>The thing takes the style it is built in.</summary>
        public void InheritStyle(Precept_ThingStyle precept, ThingStyleDef styleDef) { StyleSourcePrecept = precept; StyleDef = styleDef; }
        public void SetStuffDirect(ThingDef newStuff) => stuffInt = newStuff;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DamageWorker.DamageResult TakeDamage(DamageInfo dinfo)
        {
            // A destroyed thing still takes damage here; the game returns an empty result for one.
            PreApplyDamage(ref dinfo, out bool absorbed);
            if (absorbed) return new DamageWorker.DamageResult();
            DamageWorker.DamageResult result = dinfo.Def.Worker.Apply(dinfo, this);
            PostApplyDamage(dinfo, result.totalDamageDealt);
            return result;
        }
        public string GetUniqueLoadID() => "Thing_" + ThingID;
        public void SetId() { if (thingIDNumber < 0) thingIDNumber = nextId++; }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            mapIndexOrState = map;
            map.listerThings.Add(this);
        }
        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map map = mapIndexOrState;
            map?.listerThings.Remove(this);
            mapIndexOrState = null;
        }
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Destroyed) return;
            if (Spawned) DeSpawn(mode);
            // Nothing takes the thing out of its holder here, where the game removes a destroyed
            // thing from its container.
            Destroyed = true;
        }
        public virtual void ExposeData()
        {
            Scribe_Defs.Look(ref def, "def");
            Scribe_Values.Look(ref thingIDNumber, "id");
            Scribe_Values.Look(ref positionInt, "pos", IntVec3.Invalid);
            Scribe_Values.Look(ref stackCount, "stackCount", 1);
            Scribe_References.Look(ref factionInt, "faction");
        }
        protected virtual void Tick() { }
        public virtual void TickRare() { }
        protected virtual void TickLong() { }
        /// <summary>The host's tick of this thing, every tick, with the rare and long ticks on their intervals.</summary>
        public void DoTick()
        {
            // Every thing gets all three calls here; the game calls just the one matching its
            // def's ticker type.
            Tick();
            int t = GenTicks.TicksGame;
            if (t % GenTicks.TickRareInterval == 0) TickRare();
            if (t % GenTicks.TickLongInterval == 0) TickLong();
        }
        public virtual void Draw() { }
        public virtual string GetInspectString() => "";
        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }
        public override string ToString() => ThingID;
    }

    public abstract partial class Entity
    {
        public abstract string LabelShort { get; }
        public string LabelShortCap => LabelShort.CapitalizeFirst();
    }

    public partial class ThingWithComps : Thing
    {
        /// <summary>
        /// Comps get no chance to absorb damage here; the game asks each comp's PostPreApplyDamage
        /// first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed) { absorbed = false; }
        private List<ThingComp> comps;
        public List<ThingComp> AllComps => comps ??= new List<ThingComp>();
        public T GetComp<T>() where T : ThingComp { if (comps != null) foreach (ThingComp c in comps) if (c is T t) return t; return null; }
        public ThingComp GetCompByDefType(CompProperties p) => comps?.FirstOrDefault(c => c.props == p);
        public virtual void InitializeComps()
        {
            if (def?.comps == null) return;
            comps = new List<ThingComp>();
            foreach (CompProperties p in def.comps)
            {
                ThingComp c = (ThingComp)Activator.CreateInstance(p.compClass);
                c.parent = this;
                comps.Add(c);
                c.Initialize(p);
            }
        }
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            if (comps != null) foreach (ThingComp c in comps.ToList()) c.PostSpawnSetup(respawningAfterLoad);
        }
        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Map map = Map;
            base.DeSpawn(mode);
            if (comps != null) foreach (ThingComp c in comps.ToList()) c.PostDeSpawn(map, mode);
        }
        /// <summary>
        /// Comps are not built on load here, so a loaded thing's comps stay null; the game
        /// initializes them in the vars pass before exposing them.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            if (comps != null) foreach (ThingComp c in comps) c.PostExposeData();
        }
        protected override void Tick()
        {
            if (comps != null) foreach (ThingComp c in comps.ToList()) c.CompTick();
        }
        /// <summary>
        /// There is no TickLong override here, so CompTickLong never runs; the game's
        /// ThingWithComps passes long ticks on to its comps.
        /// </summary>
        public override void TickRare()
        {
            if (comps != null) foreach (ThingComp c in comps.ToList()) c.CompTickRare();
        }
        public override void Draw() { if (comps != null) foreach (ThingComp c in comps) c.PostDraw(); }
        public override string GetInspectString() => string.Join("\n", AllComps.Select(c => c.CompInspectStringExtra()).Where(s => !s.NullOrEmpty()));
        public override IEnumerable<Gizmo> GetGizmos() { foreach (ThingComp c in AllComps) foreach (Gizmo g in c.CompGetGizmosExtra()) yield return g; }
    }

    public static partial class ThingMaker
    {
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            Thing t = (Thing)Activator.CreateInstance(def.thingClass);
            t.def = def;
            // Stuff is kept as given; the game swaps in a default stuff when a stuff-made def gets
            // none and drops it for a def not made from stuff.
            t.SetStuffDirect(stuff);
            t.SetId();
            if (t is ThingWithComps twc) twc.InitializeComps();
            t.PostMake();
            return t;
        }
    }

    public static partial class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 loc, Map map) => Spawn(ThingMaker.MakeThing(def), loc, map);
        public static Thing Spawn(Thing t, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(t, loc, map, t.Rotation, wipeMode);
        /// <summary>
        /// wipeMode is ignored: things already in the cell stay, where the game wipes them.
        /// </summary>
        public static Thing Spawn(Thing t, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
        {
            t.SetId();
            t.Position = loc;
            t.Rotation = rot;
            t.SpawnSetup(map, respawningAfterLoad);
            return t;
        }
    }

    public enum WipeMode { Vanish, FullRefund, VanishOrMoveAside }

    public partial class ListerThings
    {
        private readonly List<Thing> all = new List<Thing>();
        public List<Thing> AllThings => all;
        /// <summary>
        /// Any other group, Pawn included, gives an empty list here; the game lists pawns for it.
        /// </summary>
        public List<Thing> ThingsInGroup(ThingRequestGroup group) => all.Where(t => group == ThingRequestGroup.Apparel ? t.def.IsApparel : group == ThingRequestGroup.ProjectileInteractable ? t is Projectile : group == ThingRequestGroup.Weapon && t.def.IsWeapon).ToList();
        public void Add(Thing t) { if (!all.Contains(t)) all.Add(t); }
        public void Remove(Thing t) => all.Remove(t);
        public List<Thing> ThingsOfDef(ThingDef def) => all.Where(t => t.def == def).ToList();
        public List<Thing> ThingsMatching(ThingRequest req) => ThingsOfDef(req.singleDef);
    }

    public abstract partial class Gizmo
    {
        public bool disabled;
        public string disabledReason;
        public virtual float Order => 0f;
        public virtual bool GroupsWith(Gizmo other) => false;
        /// <summary>Draws the gizmo at topLeft; true when it was clicked.</summary>
        public virtual bool GizmoOnGUI(Vector2 topLeft, float maxWidth) => false;
        public virtual void ProcessInput(Event ev) { }
    }
}

namespace RimWorld
{
    using Verse;

    public partial class StatDef : Def
    {
        public static StatDef Named(string defName) => DefDatabase<StatDef>.GetNamed(defName);
        public float defaultBaseValue = 1f;
        public float minValue = -9999999f;
        public float maxValue = 9999999f;
        public ToStringStyle toStringStyle;
        public Type workerClass;
    }

    public partial class StatModifier
    {
        public StatDef stat;
        public float value;
    }
}

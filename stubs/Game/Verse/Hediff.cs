// Stand-in for the host game's hediffs (Hediff, HediffDef): only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public partial class HediffDef : Def
    {
        public float minSeverity;
        public float maxSeverity = float.MaxValue;
        public bool isBad = true;
        public bool blocksSleeping;
        public bool blocksSocialInteraction;
        public bool everCurableByItem = true;
        public bool scenarioCanAdd;
        public UnityEngine.Color defaultLabelColor = UnityEngine.Color.white;
        public List<HediffStage> stages;
        public Type hediffClass = typeof(Hediff);
        public float initialSeverity = 0.5f;
        public List<HediffCompProperties> comps;
        public bool countsAsAddedPartOrImplant;
        public T CompProps<T>() where T : HediffCompProperties => comps?.OfType<T>().FirstOrDefault();
    }

    public partial class Hediff : IExposable, ILoadReferenceable
    {
        public virtual HediffStage CurStage => def?.stages == null || def.stages.Count == 0 ? null : def.stages.LastOrDefault(s => Severity >= s.minSeverity) ?? def.stages[0];
        private static int nextId;
        public HediffDef def;
        public Pawn pawn;
        public int loadID = nextId++;
        public int ageTicks;
        public BodyPartRecord Part { get; set; }
        protected float severityInt;
        /// <summary>
        /// This setter stores any value. The game's setter clamps it to the def's minSeverity to
        /// maxSeverity range and checks for lethal severity.
        /// </summary>
        public virtual float Severity { get => severityInt; set => severityInt = value; }
        public virtual string LabelBase => def?.label;
        public virtual string Label => LabelBase;
        public virtual string Description => def?.description;
        public virtual UnityEngine.Color LabelColor => UnityEngine.Color.white;
        public virtual string LabelCap => Label.CapitalizeFirst();
        public virtual void PostMake() { }
        public virtual void PostAdd(DamageInfo? dinfo) { }
        public virtual void PostRemoved() { }
        public virtual void Tick() { ageTicks++; }
        public virtual void PostTick() { }
        /// <summary>
        /// Only the def and severity are saved here; the game also saves the load id, age and part.
        /// </summary>
        public virtual void ExposeData() { Scribe_Defs.Look(ref def, "def"); Scribe_Values.Look(ref severityInt, "severity"); }
        public string GetUniqueLoadID() => "Hediff_" + loadID;
    }

    public struct DamageInfo
    {
        public DamageDef Def { get; }
        public float Amount { get; }
        public BodyPartRecord HitPart { get; private set; }
        public Thing Instigator { get; }
        public float Angle { get; }
        public ThingDef Weapon { get; }
        public SourceCategory Category { get; }
        public BodyPartHeight Height { get; }
        /// <summary>
        /// Armour penetration, intended target, guilt and filth flags are dropped here, unlike the
        /// game's DamageInfo.
        /// </summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null, ThingDef weapon = null, SourceCategory category = SourceCategory.ThingOrUnknown, Thing intendedTarget = null, bool instigatorGuilty = true, bool spawnFilth = true)
        {
            Def = def; Amount = amount; HitPart = hitPart; Instigator = instigator; Angle = angle; Weapon = weapon; Category = category; Height = BodyPartHeight.Undefined;
        }
        public void SetHitPart(BodyPartRecord forceHitPart) { HitPart = forceHitPart; }
        public enum SourceCategory { ThingOrUnknown, Collapse }
    }
}

// Stand-in for the host game's verbs and tools (VerbProperties, Tool, VerbUtility, SimpleCurve): weapon attack figures.
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public partial class VerbProperties
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public float AdjustedCooldown(Verb ownerVerb, Pawn attacker) => ownerVerb?.tool != null ? ownerVerb.tool.cooldownTime : defaultCooldownTime;
        public DamageDef meleeDamageDef;
        public bool ai_IsBuildingDestroyer;
        public float ForcedMissRadius => forcedMissRadius;
        public float forcedMissRadius;
        public System.Type verbClass = typeof(Verb);
        public bool isPrimary = true;
        public ThingDef defaultProjectile;
        public float range;
        public float minRange;
        public int burstShotCount = 1;
        public float warmupTime;
        public int ticksBetweenBurstShots = 15;
        public float defaultCooldownTime;
        public bool meleeAttack;
        public SimpleCurve flammabilityAttachFireChanceCurve;
        public float beamChanceToAttachFire;
        public bool targetable = true;
        public bool IsMeleeAttack => meleeAttack;
        /// <summary>
        /// Records the ring's square bounds instead of drawing the ring.
        /// </summary>
        public void DrawRadiusRing(IntVec3 center, Verb verb = null) => UnityEngine.GUIRecord.Add("RadiusRing", new UnityEngine.Rect(center.x - range, center.z - range, range * 2f, range * 2f), null);
        public float AdjustedCooldown(Tool tool, Pawn attacker, ThingDef equipment, ThingDef equipmentStuff) => tool != null ? tool.cooldownTime : defaultCooldownTime;
        /// <summary>
        /// The bare tool power, 0 without a tool; the game scales it by attacker and weapon.
        /// </summary>
        public float AdjustedMeleeDamageAmount(Tool tool, Pawn attacker, ThingDef equipment, ThingDef equipmentStuff) => tool?.power ?? 0f;
    }

    public partial class Tool
    {
        public List<ExtraDamage> extraMeleeDamages;
        /// <summary>
        /// Always empty here, while the game yields the maneuvers for the tool's capacities.
        /// </summary>
        public IEnumerable<ManeuverDef> Maneuvers { get { yield break; } }
        public string label;
        public float power;
        public float cooldownTime;
        public float chanceFactor = 1f;
        public float armorPenetration = -1f;
    }

    /// <summary>Straight lines between the points, flat beyond the ends.</summary>
    public partial class SimpleCurve : IEnumerable<CurvePoint>
    {
        public int PointsCount => points.Count;
        public CurvePoint this[int i] { get => points[i]; set => points[i] = value; }
        public void Add(CurvePoint newPoint, bool sortPoints = true) { points.Add(newPoint); if (sortPoints) points.Sort((a, b) => a.x.CompareTo(b.x)); }
        public System.Collections.Generic.IEnumerator<CurvePoint> GetEnumerator() => points.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => points.GetEnumerator();
        public List<CurvePoint> points = new List<CurvePoint>();
        public float Evaluate(float x)
        {
            if (points.Count == 0) return 0f;
            if (x <= points[0].x) return points[0].y;
            for (int i = 1; i < points.Count; i++)
                if (x <= points[i].x) return UnityEngine.Mathf.Lerp(points[i - 1].y, points[i].y, (x - points[i - 1].x) / (points[i].x - points[i - 1].x));
            return points[points.Count - 1].y;
        }
    }

    public partial struct CurvePoint
    {
        public float x, y;
        public CurvePoint(float x, float y) { this.x = x; this.y = y; }
        public static CurvePoint FromString(string s)
        {
            string[] p = s.Trim().Trim('(', ')').Split(',');
            return new CurvePoint(float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public static partial class VerbUtility
    {
        public static ThingDef GetProjectile(this Verb verb) => (verb as Verb_LaunchProjectile)?.Projectile;
        /// <summary>The verbs of a weapon: its ranged verbs, then one melee verb per tool.</summary>
        public static List<VerbUtility.VerbPropertiesWithSource> GetAllVerbProperties(List<VerbProperties> verbProps, List<Tool> tools)
        {
            List<VerbPropertiesWithSource> list = new List<VerbPropertiesWithSource>();
            if (verbProps != null) foreach (VerbProperties v in verbProps) list.Add(new VerbPropertiesWithSource(v));
            // One bare melee verb per tool, where the game makes one per maneuver of the tool.
            if (tools != null) foreach (Tool t in tools) list.Add(new VerbPropertiesWithSource(new VerbProperties { meleeAttack = true }, t));
            return list;
        }

        public struct VerbPropertiesWithSource
        {
            public VerbProperties verbProps;
            public Tool tool;
            public VerbPropertiesWithSource(VerbProperties verbProps) { this.verbProps = verbProps; tool = null; }
            public VerbPropertiesWithSource(VerbProperties verbProps, Tool tool) { this.verbProps = verbProps; this.tool = tool; }
        }
    }
}

// Stand-in for the host game's basic value types (IntVec3, Rot4, FloatRange, IntRange, Rand, GenTicks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public IntVec3(Vector3 v) : this((int)v.x, 0, (int)v.z) { }
        public static IntVec3 Zero => new IntVec3(0, 0, 0);
        public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);
        public static IntVec3 North => new IntVec3(0, 0, 1);
        public static IntVec3 South => new IntVec3(0, 0, -1);
        public static IntVec3 East => new IntVec3(1, 0, 0);
        public static IntVec3 West => new IntVec3(-1, 0, 0);
        public bool IsValid => y >= 0;
        public int LengthHorizontalSquared => x * x + z * z;
        public float LengthHorizontal => Mathf.Sqrt(LengthHorizontalSquared);
        public int LengthManhattan => Math.Abs(x) + Math.Abs(z);
        public Vector3 ToVector3() => new Vector3(x, y, z);
        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        public bool AdjacentTo8WayOrInside(IntVec3 o) => Math.Abs(x - o.x) <= 1 && Math.Abs(z - o.z) <= 1;
        public float DistanceTo(IntVec3 o) => (this - o).LengthHorizontal;
        public bool InHorDistOf(IntVec3 o, float maxDist) { float dx = x - o.x, dz = z - o.z; return dx * dx + dz * dz <= maxDist * maxDist; }
        /// <summary>This offset turned clockwise a quarter per step of the rotation (North keeps it).</summary>
        public IntVec3 RotatedBy(Rot4 rot) => rot.AsInt switch { 1 => new IntVec3(z, y, -x), 2 => new IntVec3(-x, y, -z), 3 => new IntVec3(-z, y, x), _ => this };
        public int DistanceToSquared(IntVec3 o) => (this - o).LengthHorizontalSquared;
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static IntVec3 operator *(IntVec3 a, int i) => new IntVec3(a.x * i, a.y * i, a.z * i);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public bool Equals(IntVec3 o) => this == o;
        public override bool Equals(object o) => o is IntVec3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
        public static IntVec3 FromString(string s)
        {
            int[] p = s.Trim('(', ')', ' ').Split(',').Select(v => int.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new IntVec3(p[0], p[1], p[2]);
        }
    }

    public struct Rot4 : IEquatable<Rot4>
    {
        private byte rotInt;
        public Rot4(int rot) { rotInt = (byte)(((rot % 4) + 4) % 4); }
        public static Rot4 North => new Rot4(0);
        public static Rot4 East => new Rot4(1);
        public static Rot4 South => new Rot4(2);
        public static Rot4 West => new Rot4(3);
        public static Rot4 Invalid => new Rot4 { rotInt = 200 };
        public int AsInt { get => rotInt; set => rotInt = (byte)(((value % 4) + 4) % 4); }
        public bool IsValid => rotInt < 4;
        public bool IsHorizontal => rotInt == 1 || rotInt == 3;
        public float AsAngle => rotInt * 90f;
        public Quaternion AsQuat => Quaternion.Euler(0, AsAngle, 0);
        public IntVec3 FacingCell => rotInt switch { 0 => IntVec3.North, 1 => IntVec3.East, 2 => IntVec3.South, _ => IntVec3.West };
        public Rot4 Opposite => new Rot4(rotInt + 2);
        public static bool operator ==(Rot4 a, Rot4 b) => a.rotInt == b.rotInt;
        public static bool operator !=(Rot4 a, Rot4 b) => a.rotInt != b.rotInt;
        public bool Equals(Rot4 o) => this == o;
        public override bool Equals(object o) => o is Rot4 r && this == r;
        public override int GetHashCode() => rotInt;
        public override string ToString() => rotInt switch { 0 => "North", 1 => "East", 2 => "South", 3 => "West", _ => "Invalid" };
    }

    public struct FloatRange
    {
        public float min, max;
        public FloatRange(float min, float max) { this.min = min; this.max = max; }
        public FloatRange(float num) : this(num, num) { }
        public static bool operator ==(FloatRange a, FloatRange b) => a.min == b.min && a.max == b.max;
        public static bool operator !=(FloatRange a, FloatRange b) => !(a == b);
        public override bool Equals(object o) => o is FloatRange r && this == r;
        public override int GetHashCode() => HashCode.Combine(min, max);
        public static FloatRange Zero => new FloatRange(0, 0);
        public static FloatRange ZeroToOne => new FloatRange(0, 1);
        public float Average => (min + max) / 2f;
        public float Span => max - min;
        public float TrueMin => Math.Min(min, max);
        public float TrueMax => Math.Max(min, max);
        public float RandomInRange => Rand.Range(min, max);
        public float LerpThroughRange(float t) => Mathf.LerpUnclamped(min, max, t);
        public bool Includes(float v) => v >= min && v <= max;
        public float ClampToRange(float v) => Mathf.Clamp(v, min, max);
        public static FloatRange FromString(string s)
        {
            string[] p = s.Split('~');
            float a = float.Parse(p[0], CultureInfo.InvariantCulture);
            return new FloatRange(a, p.Length > 1 ? float.Parse(p[1], CultureInfo.InvariantCulture) : a);
        }
        public override string ToString() => $"{min}~{max}";
    }

    public struct IntRange
    {
        public int min, max;
        public IntRange(int min, int max) { this.min = min; this.max = max; }
        public static IntRange Zero => new IntRange(0, 0);
        public static IntRange One => new IntRange(1, 1);
        public float Average => (min + max) / 2f;
        public int TrueMin => Math.Min(min, max);
        public int TrueMax => Math.Max(min, max);
        public int RandomInRange => Rand.RangeInclusive(min, max);
        public int Lerped(float t) => min + Mathf.RoundToInt(t * (max - min));
        public bool Includes(int v) => v >= min && v <= max;
        public static IntRange FromString(string s)
        {
            string[] p = s.Split('~');
            int a = int.Parse(p[0], CultureInfo.InvariantCulture);
            return new IntRange(a, p.Length > 1 ? int.Parse(p[1], CultureInfo.InvariantCulture) : a);
        }
        public override string ToString() => $"{min}~{max}";
    }

    /// <summary>The game's random source; a test may seed it.</summary>
    public static partial class Rand
    {
        public static bool MTBEventOccurs(float mtb, float mtbUnit, float checkDuration) => mtb <= 0f || Value < checkDuration / (mtb * mtbUnit);
        public static int RangeSeeded(int min, int max, int seed) { PushState(seed); int r = Range(min, max); PopState(); return r; }
        public static float ValueSeeded(int seed) { PushState(seed); float r = Value; PopState(); return r; }
        /// <summary>
        /// Starts from a fixed seed, so each run draws the same numbers unless a test sets Seed.
        /// The game seeds its generator from the clock.
        /// </summary>
        private static System.Random rng = new System.Random(42);
        private static readonly Stack<System.Random> pushed = new Stack<System.Random>();
        public static int Seed { set => rng = new System.Random(value); }
        public static float Value => (float)rng.NextDouble();
        public static bool Bool => rng.Next(2) == 0;
        public static int Int => rng.Next();
        public static bool Chance(float chance) => chance >= 1f || chance > 0f && Value < chance;
        public static float Range(float min, float max) => max <= min ? min : min + Value * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static int RangeInclusive(int min, int max) => max <= min ? min : rng.Next(min, max + 1);
        /// <summary>
        /// Pushes the same generator object, so draws made before PopState are not undone. In the
        /// game, PopState restores the saved state, so draws after the pop repeat as if the draws
        /// in between had not happened.
        /// </summary>
        public static void PushState() { pushed.Push(rng); }
        public static void PushState(int seed) { pushed.Push(rng); rng = new System.Random(seed); }
        public static void PopState() { if (pushed.Count > 0) rng = pushed.Pop(); }
        public static T RandomElement<T>(this IEnumerable<T> items) { List<T> l = items.ToList(); return l.Count == 0 ? default : l[Range(0, l.Count)]; }
        public static bool TryRandomElement<T>(this IEnumerable<T> items, out T result) { List<T> l = items.ToList(); result = l.Count == 0 ? default : l[Range(0, l.Count)]; return l.Count > 0; }
        public static T RandomElementByWeight<T>(this IEnumerable<T> items, Func<T, float> weight)
        {
            List<T> l = items.ToList(); float total = l.Sum(weight), pick = Value * total;
            foreach (T t in l) { pick -= weight(t); if (pick <= 0f) return t; }
            return l.LastOrDefault();
        }
        public static bool TryRandomElementByWeight<T>(this IEnumerable<T> items, Func<T, float> weight, out T result)
        {
            List<T> l = items.Where(t => weight(t) > 0f).ToList();
            result = l.Count == 0 ? default : l.RandomElementByWeight(weight);
            return l.Count > 0;
        }
        public static IEnumerable<T> InRandomOrder<T>(this IEnumerable<T> items) => items.OrderBy(_ => rng.Next()).ToList();
    }

    public static partial class GenTicks
    {
        public const int TicksPerRealSecond = 60;
        public const int TickRareInterval = 250;
        public const int TickLongInterval = 2000;
        public static int TicksGame => Find.TickManager?.TicksGame ?? 0;
        /// <summary>
        /// Equals TicksGame here, while the game adds the absolute tick at which the game started.
        /// </summary>
        public static int TicksAbs => TicksGame;
        public static float TicksToSeconds(this int ticks) => ticks / 60f;
        public static int SecondsToTicks(this float seconds) => Mathf.RoundToInt(60f * seconds);
    }
}

namespace RimWorld
{
    using Verse;

    public static partial class GenDate
    {
        public static float DaysPassedSinceSettle => DaysPassed;
        public const int TicksPerHour = 2500;
        public const int TicksPerDay = 60000;
        public const int TicksPerQuadrum = 900000;
        public const int TicksPerYear = 3600000;
        public const int HoursPerDay = 24;
        public static int DaysPassed => GenTicks.TicksGame / TicksPerDay;
        /// <summary>
        /// Gives a short unlocalized string in seconds, hours or days. For example, 3750 ticks
        /// gives 1.5h and 90000 ticks gives 1.5d. The game's version builds translated text and
        /// also counts quadrums and years.
        /// </summary>
        public static string ToStringTicksToPeriod(this int numTicks) =>
            numTicks < TicksPerHour ? $"{numTicks / 60f:0.#}s" : numTicks < TicksPerDay ? $"{numTicks / (float)TicksPerHour:0.#}h" : $"{numTicks / (float)TicksPerDay:0.#}d";
    }
}

// Stand-in for the host game's LocalTargetInfo: a thing or a cell on the current map.
namespace Verse
{
    public struct LocalTargetInfo
    {
        private readonly Thing thingInt;
        private readonly IntVec3 cellInt;
        public LocalTargetInfo(Thing thing) { thingInt = thing; cellInt = IntVec3.Invalid; }
        public LocalTargetInfo(IntVec3 cell) { thingInt = null; cellInt = cell; }
        public static LocalTargetInfo Invalid => new LocalTargetInfo(IntVec3.Invalid);
        public Thing Thing => thingInt;
        public Pawn Pawn => thingInt as Pawn;
        public bool HasThing => thingInt != null;
        public IntVec3 Cell => thingInt != null ? thingInt.Position : cellInt;
        public bool IsValid => thingInt != null || cellInt.IsValid;
        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo(t);
        public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo(c);
        public static bool operator ==(LocalTargetInfo a, LocalTargetInfo b) => a.thingInt != null || b.thingInt != null ? a.thingInt == b.thingInt : a.cellInt == b.cellInt;
        public static bool operator !=(LocalTargetInfo a, LocalTargetInfo b) => !(a == b);
        public override bool Equals(object obj) => obj is LocalTargetInfo o && this == o;
        public override int GetHashCode() => thingInt != null ? thingInt.GetHashCode() : cellInt.GetHashCode();
        public override string ToString() => thingInt != null ? thingInt.ToString() : cellInt.ToString();
    }
}

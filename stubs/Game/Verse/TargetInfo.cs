// Stand-in for the host game's TargetInfo: a thing, or a cell on a map.
namespace Verse
{
    public struct TargetInfo
    {
        private readonly Thing thingInt;
        private readonly IntVec3 cellInt;
        private readonly Map mapInt;
        public TargetInfo(Thing thing) { thingInt = thing; cellInt = IntVec3.Invalid; mapInt = null; }
        /// <summary>
        /// allowNullMap is ignored; the game warns on a valid cell with null map.
        /// </summary>
        public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false) { thingInt = null; cellInt = cell; mapInt = map; }
        public Thing Thing => thingInt;
        public bool HasThing => thingInt != null;
        public IntVec3 Cell => thingInt != null ? thingInt.Position : cellInt;
        public Map Map => thingInt != null ? thingInt.Map : mapInt;
        public static implicit operator TargetInfo(Thing t) => new TargetInfo(t);
        public static implicit operator LookTargets(TargetInfo t) => new LookTargets(t);
    }
}

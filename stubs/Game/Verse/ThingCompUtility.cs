// Stand-in for the host game's comp lookup on any thing (ThingCompUtility.TryGetComp).
namespace Verse
{
    public static partial class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
        public static T GetComp<T>(this Thing thing) where T : ThingComp => thing.TryGetComp<T>();
    }
}

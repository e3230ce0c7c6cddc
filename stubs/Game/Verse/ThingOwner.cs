// Stand-in for the host game's ThingOwner: the things a holder (pod, inventory, carrier) holds.
using System.Collections;
using System.Collections.Generic;

namespace Verse
{
    public static partial class ThingOwnerUtility
    {
        public static ThingOwner GetDirectlyHeldThings(this IThingHolder holder) => holder switch
        {
            Pawn p => p.inventory?.innerContainer,
            RimWorld.ActiveDropPodInfo pod => pod.innerContainer,
            RimWorld.CompTransporter tr => tr.innerContainer,
            _ => null,
        };
        /// <summary>
        /// Adds nothing in this stub; the game fills outChildren with the holder's child holders.
        /// </summary>
        public static void GetChildHolders(this IThingHolder holder, List<IThingHolder> outChildren) { }
    }

    public partial class ThingOwner : IEnumerable<Thing>
    {
        protected readonly List<Thing> innerList = new List<Thing>();
        public IThingHolder owner;
        public ThingOwner() { }
        public ThingOwner(IThingHolder owner) { this.owner = owner; }
        public int Count => innerList.Count;
        public bool Any => innerList.Count > 0;
        public Thing this[int index] => innerList[index];
        public List<Thing> InnerListForReading => innerList;
        public bool Contains(Thing t) => innerList.Contains(t);
        /// <summary>
        /// canMergeWithExistingStacks is ignored; the game merges into matching stacks.
        /// </summary>
        public virtual bool TryAdd(Thing item, bool canMergeWithExistingStacks = true) { if (innerList.Contains(item)) return false; innerList.Add(item); item.holdingOwner = owner; return true; }
        public virtual bool Remove(Thing item) { if (!innerList.Remove(item)) return false; item.holdingOwner = null; return true; }
        public IEnumerator<Thing> GetEnumerator() => innerList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => innerList.GetEnumerator();
    }
}

// Stand-in for the host game's Pawn_EquipmentTracker: the weapon a pawn holds.
using System.Collections.Generic;

namespace Verse
{
    public partial class Pawn_EquipmentTracker : IThingHolder, IExposable
    {
        public void DestroyEquipment(ThingWithComps eq) { Remove(eq); eq.Destroy(); }
        public Pawn pawn;
        private ThingWithComps primaryInt;
        public Pawn_EquipmentTracker(Pawn pawn) { this.pawn = pawn; }
        public ThingWithComps Primary => primaryInt;
        public RimWorld.CompEquippable PrimaryEq => primaryInt?.GetComp<RimWorld.CompEquippable>();
        public List<ThingWithComps> AllEquipmentListForReading => primaryInt == null ? new List<ThingWithComps>() : new List<ThingWithComps> { primaryInt };
        public IThingHolder ParentHolder => null;
        public void AddEquipment(ThingWithComps newEq) { primaryInt = newEq; newEq.holdingOwner = this; }
        public void Remove(ThingWithComps eq) { if (primaryInt == eq) primaryInt = null; }
        public void ExposeData() { }
    }

    public partial class Pawn_MeleeVerbs : IExposable
    {
        /// <summary>
        /// Unlike RimWorld, no verb is used: pawns always take 1 blunt damage, and every target
        /// returns true.
        /// </summary>
        public bool TryMeleeAttack(Thing target, Verb verbToUse = null, bool surpriseAttack = false) { if (target is Pawn p) p.TakeDamage(new DamageInfo(RimWorld.DamageDefOf.Blunt, 1f, 0f, -1f, pawn)); return true; }
        private Pawn pawn;
        public Pawn_MeleeVerbs(Pawn pawn) { this.pawn = pawn; }
        public Verb TryGetMeleeVerb(Thing target) => null;
        public void ExposeData() { }
    }
}

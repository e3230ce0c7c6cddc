// Stand-in for the host game's PawnGenerator: makes a new pawn of a kind and faction.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public static partial class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null) => GeneratePawn(new PawnGenerationRequest(kindDef, faction));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            // Only the kind, fixed gender, fixed age and faction of the request are used, and the
            // pawn gets no gear, traits or relations, unlike in the game's generator.
            Pawn p = (Pawn)ThingMaker.MakeThing(request.KindDef.race ?? ThingDefOf.Human);
            p.kindDef = request.KindDef;
            p.Name = new NameSingle(request.KindDef.label + p.thingIDNumber);
            p.InitTrackers();
            p.gender = request.FixedGender ?? (Rand.Bool ? Gender.Male : Gender.Female);
            if (request.FixedBiologicalAge.HasValue) p.ageTracker.ageBiologicalTicksInt = (long)(request.FixedBiologicalAge.Value * 3600000f);
            p.story.bodyType = DefDatabase<BodyTypeDef>.GetNamedSilentFail(p.gender == Gender.Female ? "Female" : "Male");
            if (request.Faction != null) p.SetFaction(request.Faction);
            return p;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Pawn> GetValidCandidatesToRedress(PawnGenerationRequest request) =>
            Find.WorldPawns.AllPawnsAlive.Where(p => p.kindDef == request.KindDef);
    }
}

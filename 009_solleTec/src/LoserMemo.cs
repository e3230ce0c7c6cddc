/*
 * A saved record kept per pawn in LoserCatalog. It holds the pawn's breaking progress, the pawn's
 * factions, a set of trait symptoms, and flags and timers for later events, and it is serialized
 * through IExposable.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace solleTec
{
    public class LoserMemo : IExposable
    {
        internal string fullName;

        internal Faction faction;

        internal Faction origin;

        /// <summary>
        /// Distinct trait and degree pairs, deduplicated by TraitDefAndDegree value equality.
        /// </summary>
        internal HashSet<TraitDefAndDegree> symptoms;

        /// <summary>
        /// Read into and written from the crack hediff on each of its checks, so this value
        /// persists when the hediff is removed.
        /// </summary>
        internal float severity;

        /// <summary>
        /// Set once the crack hediff's severity reaches 1.
        /// </summary>
        internal bool defeat;

        internal bool accepted;

        internal bool raped;

        internal bool ateHumanlikeMeat;

        internal bool capable;

        internal bool readyRecapture;

        internal bool doneRecapture;

        internal bool recaptured;

        internal bool erased;

        internal bool erasedTrait;

        internal bool erasedThought;

        /// <summary>
        /// -1 means unset, both at construction and when the key is missing from a save.
        /// </summary>
        internal int erasedtime = -1;

        internal int rancortime = -1;

        internal List<int> enmaID = new List<int>();

        internal List<string> enmaName = new List<string>();

        internal bool dataConverted;

        internal float recordsTimeAsColonistOrColonyAnimal;

        public LoserMemo() { }
        /// <summary>
        /// Distinct relies on TraitDefAndDegree.Equals and GetHashCode, so entries with the same
        /// def and degree collapse into one. A null set makes Distinct throw.
        /// </summary>
        public LoserMemo(HashSet<TraitDefAndDegree> traits)
        {
            symptoms = traits.Distinct().ToHashSet();
        }

        public void ExposeData()
        {
            // Default values apply only on load when the key is absent, so older saves get
            // "NoName" and a severity of 0.001.
            Scribe_Values.Look(ref fullName, "fullName", "NoName");
            // Factions are stored as references and resolved after loading, so they must be
            // factions that are saved elsewhere in the game.
            Scribe_References.Look(ref faction, "faction");
            Scribe_References.Look(ref origin, "origin"); 
            // Deep mode rebuilds each TraitDefAndDegree through its parameterless constructor and
            // then calls its ExposeData.
            Scribe_Collections.Look(ref symptoms, "symptoms", LookMode.Deep);
            Scribe_Values.Look(ref severity, "severity", 0.001f);
            Scribe_Values.Look(ref defeat, "defeat");
            Scribe_Values.Look(ref accepted, "accepted");
            Scribe_Values.Look(ref raped, "raped");
            Scribe_Values.Look(ref ateHumanlikeMeat, "ateHumanlikeMeat");
            Scribe_Values.Look(ref capable, "capable", false, false);
            Scribe_Values.Look(ref readyRecapture, "readyRecapture", false, false);
            Scribe_Values.Look(ref doneRecapture, "doneRecapture", false, false);
            Scribe_Values.Look(ref recaptured, "recaptured", false, false);
            Scribe_Values.Look(ref erased, "erased", false, false);
            Scribe_Values.Look(ref erasedTrait, "erasedTrait", false, false);
            Scribe_Values.Look(ref erasedThought, "erasedThought", false, false);
            Scribe_Values.Look(ref erasedtime, "erasedtime", -1, false);
            Scribe_Values.Look(ref rancortime, "rancortime", -1, false);
            Scribe_Collections.Look(ref enmaID, "enmaID", LookMode.Value);
            Scribe_Collections.Look(ref enmaName, "enmaName", LookMode.Value);
            Scribe_Values.Look(ref dataConverted, "dataConverted");
            Scribe_Values.Look(ref recordsTimeAsColonistOrColonyAnimal, "recordsTimeAsColonistOrColonyAnimal");
        }

    }
}

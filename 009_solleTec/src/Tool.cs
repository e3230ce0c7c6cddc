/*
 * Shared helpers for a prisoner-conditioning system built around a severity-tracked hediff and the
 * static catalog LoserCatalog.loserDictionary, which is keyed by pawn thingIDNumber.
 * SetUpCrack_Of_Unwaveringly_Loyal adds the hediff and calls Register. Register draws trait
 * symptoms and rates the prisoner through IsCapable. ProgressionOfCrack then raises severity from
 * incoming thoughts and writes it back into the catalog entry, and TakeInventory reconciles
 * entries with living pawns, restoring lost symptom traits and rancor memories through
 * EngraveSymptoms and Remember when CheckNeverSleep allows. DefRepaire, Rancor, Nightmare and
 * InsomniaDueToNightmare build or patch defs at runtime; the remaining members are UI,
 * raid-spawning, reservation and container-walking utilities.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;


namespace solleTec
{
    /// <summary>
    /// Static helpers whose only state is the catalog they share with other classes plus a few
    /// caches of their own: MetronomeMemonyDictionary, teamSkills with numberOfColonist, the two
    /// VSE flags and allRemovedDefs. Nothing here is locked, so all calls are expected on the
    /// game's main thread.
    /// </summary>
    internal static class Tool
    {
        /// <summary>
        /// Raises the crack severity by a random amount picked from the thought's defName and mood
        /// offset, then writes the new value back to the catalog. Only the first matching branch
        /// runs. A matched defName whose offset misses its band adds nothing and never reaches the
        /// generic mood branches further down. Every increment is multiplied by broken and by the
        /// comp's mentalTtoughness, so both act as global scales on progress.
        /// </summary>
        internal static void ProgressionOfCrack(Thought newThought, Pawn pawn, ref HediffWithComps crack_Of_Unwaveringly_Loyal, bool overlap, bool over10days, bool hope = false)
        {
            // mentalT comes from the first comp of the crack comp type on this hediff and scales
            // every increment below. A value of 0 stops all progression through this method, and
            // values above 1 speed it up.
            var mentalT = crack_Of_Unwaveringly_Loyal.comps.Where(x => x is KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal).Cast<KUKKOLO_HediffComp_Crack_Of_Unwaveringly_Loyal>().FirstOrDefault().mentalTtoughness;
            // overlap cuts every gain to a fifth. Worked: a rolled 0.10 becomes 0.02 before
            // mentalT is applied.
            var broken = overlap ? 0.2f : 1f;
            // With hope, higher existing severity shrinks gains further, in four bands. Worked:
            // overlap false and severity 0.6 give broken = 1 × 0.57. A died thought at -10 then
            // adds Range(0.10, 0.15) × 0.57, between 0.057 and 0.0855 when mentalT is 1. The bands
            // read the hediff's severity before it is resynced from the catalog below.
            if (hope)
            {
                if (crack_Of_Unwaveringly_Loyal.Severity < 0.25f)
                {
                    broken *= 0.75f;
                }
                else if (crack_Of_Unwaveringly_Loyal.Severity < 0.50f)
                {
                    broken *= 0.66f;
                }
                else if (crack_Of_Unwaveringly_Loyal.Severity < 0.75f)
                {
                    broken *= 0.57f;
                }
                else
                {
                    broken *= 0.5f;
                }
            }
            // Nothing happens for pawns without a catalog entry, or for thoughts missing def,
            // stages or pawn, so callers may pass any thought without filtering.
            if (pawn != null && LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber) && newThought != null && newThought.def != null && newThought.def.stages != null && newThought.pawn != null)
            {
                // Resync first. Whatever the hediff held is replaced by the catalog value, so the
                // catalog is the source of truth and each increment builds on stored progress.
                crack_Of_Unwaveringly_Loyal.Severity = LoserCatalog.loserDictionary[pawn.thingIDNumber].severity;

                // Case-insensitive substring match, so any defName containing died qualifies.
                // Offsets from -5 down to just above -8 give the small gain, -8 to just above -18
                // the medium one, and -18 or lower the large one. A died thought milder than -5
                // changes nothing.
                if (Regex.IsMatch(newThought.def.defName, "died", RegexOptions.IgnoreCase))
                {
                    if (newThought.MoodOffset() <= -5f && newThought.MoodOffset() > -8f)
                    {
                        crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.01f, 0.05f) * broken * mentalT;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                        return;
                    }
                    else if (newThought.MoodOffset() <= -8f && newThought.MoodOffset() > -18f)
                    {
                        crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.10f, 0.15f) * broken * mentalT;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                        return;
                    }
                    else if (newThought.MoodOffset() <= -18f)
                    {
                        crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.15f, 0.20f) * broken * mentalT;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                        return;
                    }
                }
                else if (newThought.def.defName == "UnfortunateLostVirginity")
                {
                    if (newThought.MoodOffset() <= -10f && pawn.gender == Gender.Female)
                    {
                        crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.20f, 0.25f) * broken * mentalT;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].raped = true;
                        return;
                    }

                }
                else if (Regex.IsMatch(newThought.def.defName, "Virgin_Precious_Taken_Forcefully", RegexOptions.IgnoreCase))
                {
                    if (newThought.MoodOffset() <= -10f && pawn.gender == Gender.Female)
                    {
                        crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.20f, 0.25f) * broken * mentalT;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].raped = true;
                        return;
                    }
                }
                else if (Regex.IsMatch(newThought.def.defName, "(raped|bred)", RegexOptions.IgnoreCase))
                {
                    if (newThought.MoodOffset() <= -10f && pawn.gender == Gender.Female)
                    {
                        crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.02f, 0.05f) * broken * mentalT;
                        LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                        return;
                    }
                }
                else if (Regex.IsMatch(newThought.def.defName, "AteHumanlikeMeat", RegexOptions.IgnoreCase))
                {
                    if (newThought.MoodOffset() <= -10f)
                    {
                        if (!LoserCatalog.loserDictionary[pawn.thingIDNumber].ateHumanlikeMeat)
                        {
                            // The latch is set before the gain, so this one-time increase can
                            // never be applied twice for the same entry.
                            LoserCatalog.loserDictionary[pawn.thingIDNumber].ateHumanlikeMeat = true;
                            crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.05f, 0.10f) * broken * mentalT;
                            LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                            return;
                        }
                        else if (pawn.needs != null && pawn.needs.mood != null && pawn.needs.mood.CurInstantLevel <= 0f)
                        {
                            if (pawn.story != null && pawn.story.traits != null && pawn.story.traits.allTraits != null)
                            {
                                if (!pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == "Cannibal"))
                                {
                                    if (crack_Of_Unwaveringly_Loyal.Severity >= 0.7f && UnityEngine.Random.value <= 0.05f)
                                    {
                                        Trait cannibal = new Trait(TraitDefOf.Cannibal);
                                        pawn.story.traits.GainTrait(cannibal);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                else if ((newThought.MoodOffset() <= -10f && newThought.MoodOffset() > -30f) && over10days)
                {
                    crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.03f, 0.05f) * broken * mentalT;
                    LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                    return;
                }
                else if (newThought.MoodOffset() <= -30f)
                {
                    crack_Of_Unwaveringly_Loyal.Severity += UnityEngine.Random.Range(0.06f, 0.10f) * broken * mentalT;
                    LoserCatalog.loserDictionary[pawn.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                    return;
                }
            }
        }

        /// <summary>
        /// Starts conditioning for a pawn that is humanlike, non-recruitable, a prisoner of the
        /// colony, lacks the crack hediff, belongs to no faction or a non-player one, and whose
        /// catalog entry is not marked defeat. Any failed check returns silently, so the method can
        /// be called for every prisoner on every pass.
        /// </summary>
        internal static void SetUpCrack_Of_Unwaveringly_Loyal(Pawn prisoner)
        {
            if (prisoner != null && prisoner.guest != null && !prisoner.guest.Recruitable && prisoner.RaceProps != null && prisoner.RaceProps.Humanlike && prisoner.health != null && prisoner.health.hediffSet != null && prisoner.health.hediffSet.hediffs != null)
            {
                // Compared by defName rather than by def reference, so a second def object
                // carrying the same name still counts as already present.
                if (!prisoner.health.hediffSet.hediffs.Any(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName))
                {
                    if (prisoner.story != null && prisoner.story.traits != null && prisoner.story.traits.allTraits != null)
                    {
                        // A prisoner with no faction qualifies; the null test comes first, so
                        // IsPlayer is only read on a real faction.
                        if (prisoner.Faction == null || (prisoner.Faction != null && !prisoner.Faction.IsPlayer))
                        {
                            if (prisoner.IsPrisonerOfColony)
                            {
                                // An entry already marked defeat keeps the pawn out for good, even
                                // though the hediff is absent.
                                if (LoserCatalog.loserDictionary.ContainsKey(prisoner.thingIDNumber) && LoserCatalog.loserDictionary[prisoner.thingIDNumber].defeat)
                                {
                                    return;
                                }
                                // The hediff goes on the body part whose def is Brain. With no
                                // such part, brainPart stays null and the hediff is attached to
                                // the whole body.
                                BodyPartRecord brainPart = null;
                                if (prisoner.RaceProps.body != null && prisoner.RaceProps.body.AllParts != null)
                                {
                                    brainPart = prisoner.RaceProps.body.AllParts.Where(x => x != null && x.def != null && x.def.defName == "Brain").FirstOrDefault();
                                }
                                KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal crack_Of_Unwaveringly_Loyal = (KUKKOLO_Hediff_Crack_Of_Unwaveringly_Loyal)HediffMaker.MakeHediff(KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal, prisoner, brainPart);
                                // Starts just above zero rather than at the def's initialSeverity,
                                // which DefRepaire forces to 0.01.
                                crack_Of_Unwaveringly_Loyal.Severity = 0.001f;
                                // Order matters. The hediff is added before Register runs, and
                                // Register only creates an entry when none exists, so the sync
                                // below writes 0.001 into both new and previously registered
                                // entries.
                                AddHediff(prisoner, crack_Of_Unwaveringly_Loyal);
                                Register(prisoner);
                                if (LoserCatalog.loserDictionary.ContainsKey(prisoner.thingIDNumber))
                                {
                                    LoserCatalog.loserDictionary[prisoner.thingIDNumber].severity = crack_Of_Unwaveringly_Loyal.Severity;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reconciles every catalog entry with current pawns. Entries whose pawn cannot be found by
        /// id or by full name are dropped. For pawns whose entry is accepted and not flagged
        /// erased, invalid symptom sets are redrawn, absent symptom traits are restored, and lost
        /// rancor memories are re-added. Each pass acts on at most one absent trait and one absent
        /// enemy per pawn.
        /// </summary>
        internal static void TakeInventory()
        {
            if (LoserCatalog.loserDictionary == null)
            {
                return;
            }
            if (!LoserCatalog.loserDictionary.Any())
            {
                return;
            }
            // Null values are removed by building a new dictionary and assigning it back to
            // LoserCatalog.loserDictionary, so the shared field points to a different instance
            // afterwards.
            if (LoserCatalog.loserDictionary.Values.Any(x => x == null))
            {
                LoserCatalog.loserDictionary = LoserCatalog.loserDictionary.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);
                if (!LoserCatalog.loserDictionary.Any())
                {
                    return;
                }
            }
            // The keys are copied into a list because the loop removes and re-keys dictionary
            // entries, which would break enumeration of the dictionary itself.
            List<int> thingIDNumbers = LoserCatalog.loserDictionary.Keys.ToList();
            for (int i = thingIDNumbers.Count() - 1; i >= 0; i--)
            {
                // Linear search over every pawn on all maps, in the world and in temporary
                // holders, alive or dead, so each pass costs entries × pawns.
                Pawn pawn = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x.thingIDNumber == thingIDNumbers[i]).FirstOrDefault();

                //因為某些創世紀修改器會修改thingIDNumber所以必須加上這修復(當然還是不能保證萬無一失?) part1
                if (pawn == null)
                {
                    // Fallback for when the id no longer resolves. The first pawn whose full name
                    // equals the stored fullName takes over the entry, which moves to the new id,
                    // and thingIDNumbers[i] is updated so the rest of this iteration uses it. Two
                    // pawns sharing a full name would both match, and the first one found wins.
                    string fugitive = LoserCatalog.loserDictionary[thingIDNumbers[i]].fullName;
                    pawn = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x.Name != null && x.Name.ToStringFull == fugitive).FirstOrDefault();
                    if (pawn != null)
                    {
                        LoserCatalog.loserDictionary[pawn.thingIDNumber] = LoserCatalog.loserDictionary[thingIDNumbers[i]];
                        LoserCatalog.loserDictionary.Remove(thingIDNumbers[i]);
                        thingIDNumbers[i] = pawn.thingIDNumber;
                    }
                }

                // Pawns that resolve neither by id nor by name are dropped from the catalog.
                if (pawn == null)
                {
                    LoserCatalog.loserDictionary.Remove(thingIDNumbers[i]);
                }
                else if (!LoserCatalog.loserDictionary[thingIDNumbers[i]].erased && LoserCatalog.loserDictionary[thingIDNumbers[i]].accepted)
                {
                    // Redraws the symptoms when any stored trait def is null or its defName is no
                    // longer in symptomsGatya. An empty set passes All and is kept as it is.
                    if (!LoserCatalog.loserDictionary[thingIDNumbers[i]].symptoms.All(x => LoserCatalog.symptomsGatya.Any(y => x.traitDef != null && y == x.traitDef.defName)))
                    {
                        // Same drawing rules as Register, except that the target here is always
                        // two symptoms.
                        HashSet<TraitDefAndDegree> symptoms = new HashSet<TraitDefAndDegree>();
                        // A Nerves trait of degree 1 or more is answered with a negative Nerves
                        // symptom up front, before any random draw.
                        if (pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == "Nerves" && !(x.Degree < 1)))
                        {
                            TraitDefAndDegree traitDefAndDegree = new TraitDefAndDegree(TraitDefOf.Nerves, UnityEngine.Random.Range(-2, -1));
                            symptoms.Add(traitDefAndDegree);
                        }
                        // Working copy of the pool; the removals below affect only this pawn's
                        // draw.
                        List<string> contentList = new List<string>(LoserCatalog.symptomsGatya);

                        // Pawns holding Nerves or TooSmart cannot draw Nerves from the pool;
                        // EngraveSymptoms removes both when it writes a Nerves symptom.
                        if (pawn.story.traits.allTraits.Any(x => (x != null && x.def != null && x.def.defName == "Nerves") || x.def.defName == "TooSmart"))
                        {
                            contentList.RemoveAll(x => x == "Nerves");
                        }

                        // Wimp is withheld from pawns with Wimp, Brawler or Masochist, the last
                        // two being the traits EngraveSymptoms removes when it adds Wimp.
                        if (pawn.story.traits.allTraits.Any(x => (x != null && x.def != null && x.def.defName == "Wimp") || x.def.defName == "Brawler" || x.def.defName == "Masochist"))
                        {
                            contentList.RemoveAll(x => x == "Wimp");
                        }
                        // TorturedArtist is withheld when the pawn already has it, has no Artistic
                        // skill record, or has an Artistic passion that PassionCheck accepts.
                        if (pawn.story.traits.allTraits.Any(x => (x != null && (x.def != null && (x.def.defName == "TorturedArtist")))))
                        {
                            contentList.RemoveAll(x => x == "TorturedArtist");
                        }
                        else if (pawn.skills != null && pawn.skills.skills != null)
                        {
                            var NobleArtPassion= pawn.skills.skills.Where(x => (x != null && (x.def != null && (x.def.defName == "Artistic")))).FirstOrDefault();
                            if (NobleArtPassion == null || (NobleArtPassion != null && PassionCheck(NobleArtPassion.passion)))
                            {
                                contentList.RemoveAll(x => x == "TorturedArtist");
                            }
                        }
                        // Stops at two symptoms, when the set reaches the pool size, or after
                        // twelve draws. draws is tested before it is incremented, so the break
                        // fires on the twelfth pass. The cap bounds the loop when repeated picks
                        // do not grow the set.
                        int draws = 0;
                        while (!(symptoms.Count >= 2) && !(symptoms.Count >= contentList.Count))
                        {
                            // Relies on every pool name having a registered TraitDef; DefRepaire
                            // registers a cloned def for any symptom name the database lacks.
                            TraitDef traitDef = DefDatabase<TraitDef>.GetNamed(contentList[UnityEngine.Random.Range(0, contentList.Count)]);
                            if (traitDef.defName == "Nerves")
                            {
                                TraitDefAndDegree traitDefAndDegree = new TraitDefAndDegree(traitDef, UnityEngine.Random.Range(-2, -1));
                                symptoms.Add(traitDefAndDegree);
                            }
                            else
                            {
                                TraitDefAndDegree traitDefAndDegree = new TraitDefAndDegree(traitDef, 0);
                                symptoms.Add(traitDefAndDegree);
                            }
                            if (draws > 10)
                            {
                                break;
                            }
                            draws++;
                        }
                        // The new set replaces the old one. Traits granted from the old set are
                        // not removed from the pawn here.
                        LoserCatalog.loserDictionary[thingIDNumbers[i]].symptoms = symptoms;
                    }
                    // Checks that each symptom is on the pawn with the same defName and degree. On
                    // the first one absent, the entry is flagged erased and erasedTrait with the
                    // current tick. If CheckNeverSleep is false, the loop stops with those flags
                    // left set. Otherwise EngraveSymptoms rewrites every symptom at once and the
                    // erased state is cleared again, while erasedTrait stays true.
                    foreach (var traitDefAndDegree in LoserCatalog.loserDictionary[thingIDNumbers[i]].symptoms)
                    {
                        if (!pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == traitDefAndDegree.traitDef.defName && x.Degree == traitDefAndDegree.degree))
                        {
                            LoserCatalog.loserDictionary[thingIDNumbers[i]].erased = true;
                            LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedTrait = true;
                            LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedtime = Find.TickManager.TicksGame;
                            if (!CheckNeverSleep(pawn))
                            {
                                break;
                            }
                            EngraveSymptoms(pawn);
                            LoserCatalog.loserDictionary[thingIDNumbers[i]].erased = false;
                            LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedtime = 0;
                            break;
                        }
                    }
                    // Rancor memories are maintained only while rancortime is set and less than
                    // 72,000,000 ticks old. At 60,000 ticks per game day that is 1200 days, the
                    // same as the Rancor thought's durationDays.
                    if (LoserCatalog.loserDictionary[thingIDNumbers[i]].rancortime > 0 && LoserCatalog.loserDictionary[thingIDNumbers[i]].rancortime + 72000000 > Find.TickManager.TicksGame)
                    {
                        // Enemies the pawn currently holds a rancor memory about, taken from
                        // social memories whose otherPawn has a name.
                        IEnumerable<Pawn> enmaList = pawn.needs.mood.thoughts.memories.Memories.Where(x => x != null && x.def != null && x.def.defName == Rancor().defName && x is Thought_MemorySocial).Cast<Thought_MemorySocial>().Where(x => x.otherPawn != null && x.otherPawn.Name != null).Select(x => x.otherPawn);
                        // Only a shortfall triggers repair. Worked: with three stored enmaID
                        // values and two matching memories, the stored ids are walked from the end
                        // to find the one that has no memory.
                        if (enmaList.Count() < LoserCatalog.loserDictionary[thingIDNumbers[i]].enmaID.Count())
                        {
                            for (int j = LoserCatalog.loserDictionary[thingIDNumbers[i]].enmaID.Count() - 1; j >= 0; j--)
                            {
                                // For the first stored id without a memory, the enemy is looked up
                                // by id, then by enmaName at the same index. The two lists are
                                // read in parallel, so they must stay the same length and order.
                                if (!enmaList.Any(x => x.thingIDNumber == LoserCatalog.loserDictionary[thingIDNumbers[i]].enmaID[j]))
                                {
                                    var enemy = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x.thingIDNumber == LoserCatalog.loserDictionary[thingIDNumbers[i]].enmaID[j]).FirstOrDefault();
                                    // Found by id: the entry is flagged and, if CheckNeverSleep
                                    // allows, all rancor memories are re-added through Remember.
                                    // Both outcomes break, so the second null test below is
                                    // reached only after the name lookup.
                                    if (enemy != null)
                                    {
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erased = true;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedThought = true;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedtime = Find.TickManager.TicksGame;
                                        if (!CheckNeverSleep(pawn))
                                        {
                                            break;
                                        }
                                        Remember(pawn);
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erased = false;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedtime = 0;
                                        break;
                                    }
                                    else//因為某些創世紀修改器會修改thingIDNumber所以必須加上這修復(當然還是不能保證萬無一失?) part2
                                    {
                                        // Name fallback for an id that no longer resolves, matched
                                        // on the full name stored at the same index.
                                        string fugitive = LoserCatalog.loserDictionary[thingIDNumbers[i]].enmaName[j];
                                        enemy = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x.Name != null && x.Name.ToStringFull == fugitive).FirstOrDefault();
                                    }
                                    // Found by name: the stored id is rewritten to the pawn's
                                    // current id before the same flagging and restoration, so
                                    // Remember, which matches by id, can find this enemy.
                                    if (enemy != null)
                                    {
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].enmaID[j] = enemy.thingIDNumber;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erased = true;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedThought = true;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedtime = Find.TickManager.TicksGame;
                                        if (!CheckNeverSleep(pawn))
                                        {
                                            break;
                                        }
                                        Remember(pawn);
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erased = false;
                                        LoserCatalog.loserDictionary[thingIDNumbers[i]].erasedtime = 0;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the pawn is treated as not needing sleep, which lets TakeInventory
        /// restore traits and memories at once instead of leaving the entry flagged. A null pawn
        /// returns false. A pawn with no needs tracker or no Rest need returns true.
        /// </summary>
        internal static bool CheckNeverSleep(Pawn pawn)
        {
            // 取自人物滑鼠移動到休息值上會顯示的的資訊
            if (pawn == null)
            {
                return false;
            }
            if (pawn.needs == null)
            {
                return true;
            }
            if (!pawn.needs.AllNeeds.Any(x => x != null && x.def != null && x.def.defName == NeedDefOf.Rest.defName))
            {
                return true;
            }
            // ShouldHaveNeed is fetched by reflection and bound to this pawn's tracker. If it
            // reports that Rest does not apply, the pawn counts as sleepless, and any exception it
            // throws is logged and treated the same way. If the method cannot be found, the checks
            // below decide.
            MethodInfo method = AccessTools.Method(typeof(Pawn_NeedsTracker), "ShouldHaveNeed");
            Func<NeedDef, bool> FuncShouldHaveNeed;
            if (method != null)
            {
                FuncShouldHaveNeed = AccessTools.MethodDelegate<Func<NeedDef, bool>>(method, pawn.needs);
                if (FuncShouldHaveNeed != null)
                {
                    try
                    {
                        if (!FuncShouldHaveNeed(NeedDefOf.Rest))
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                        Log.Warning("[KUKKOLO] error in FuncShouldHaveNeed !");
                        return true;
                    }
                }
            }
            if (pawn.needs.rest != null && pawn.health != null && pawn.health.hediffSet != null)
            {
                // restRate starts at 1, takes the need's last rest effectiveness when that field
                // can be read, and is then multiplied by RestRateMultiplier. Anything above 4
                // counts as never needing sleep. Worked: effectiveness 1.2 and multiplier 4 give
                // 4.8, which returns true.
                float restRate = 1f;
                FieldInfo field = AccessTools.Field(typeof(Need_Rest), "lastRestEffectiveness");
                if (field != null)
                {
                    restRate = (float)field.GetValue(pawn.needs.rest);
                }
                restRate *= pawn.GetStatValue(StatDefOf.RestRateMultiplier);
                if (restRate > 4f)
                {
                    return true;
                }
                // The constant factors reduce to 1.583333E-05 × 150 / 0.0025 = 0.95, so the test
                // is 0.95 × RestFallFactor × RestFallRateFactor < 0.334. It passes when the
                // combined fall factor is below about 0.352. Worked: both factors at 0.35 give
                // 0.95 × 0.1225 ≈ 0.116, which returns true.
                if (1.583333E-05f * pawn.health.hediffSet.RestFallFactor * 150f * pawn.GetStatValue(StatDefOf.RestFallRateFactor) / 0.0025f < 0.334f)
                {
                    return true;
                }
            }
            // Pawns that sleep normally, or that lack a rest need object or health data for the
            // rate checks, fall through to false.
            return false;
        }

        /// <summary>
        /// Returns the rancor thought def, building and registering it on first use. Every call
        /// rewrites label, description, duration and stack limits and replaces the stage list, so a
        /// def loaded under the same name is overridden on each call. Its one stage gives opinion
        /// -100 toward the other pawn for 1200 days. stackLimitForSameOtherPawn 1 allows one memory
        /// per enemy, up to 300 enemies.
        /// </summary>
        internal static ThoughtDef Rancor()
        {
            bool created = false;
            ThoughtDef thoughtDef = DefDatabase<ThoughtDef>.GetNamedSilentFail("KUKKOLO_RancorThought");
            if (thoughtDef == null)
            {
                created = true;
                thoughtDef = new ThoughtDef();
            }
            thoughtDef.defName = "KUKKOLO_RancorThought";
            thoughtDef.label = "KUKKOLO_RancorThought_Label".Translate();
            thoughtDef.description = "KUKKOLO_RancorThought_Description".Translate();
            // Attributes the def to the running mod with this package id, compared
            // case-insensitively; the value is null if that mod is not loaded.
            thoughtDef.modContentPack = LoadedModManager.RunningMods.Where(x => x.PackageId.ToLower() == "quanelinmod.no15".ToLower()).FirstOrDefault();
            thoughtDef.thoughtClass = typeof(Thought_MemorySocial);
            // 1200 days matches the 72,000,000-tick window TakeInventory uses for rancortime.
            thoughtDef.durationDays = 1200;
            thoughtDef.stackLimit = 300;
            thoughtDef.stackLimitForSameOtherPawn = 1;
            ThoughtStage thoughtStage = new ThoughtStage();
            thoughtStage.label = "KUKKOLO_RancorThought_Label".Translate();
            thoughtStage.description = "KUKKOLO_RancorThought_Description".Translate();
            thoughtStage.baseOpinionOffset = -100;
            thoughtDef.stages = new List<ThoughtStage>() { thoughtStage };
            // Only a def created here is hashed and added. An existing one is already in the
            // database and is only mutated in place, so its shortHash is left alone.
            if (created)
            {
                SetNewShortHash(thoughtDef);
                DefDatabase<ThoughtDef>.Add(thoughtDef);
            }
            return thoughtDef;
        }

        /// <summary>
        /// Same build-or-patch pattern as Rancor, for a one-day, non-stacking mood thought of -8,
        /// shown with a thought bubble and valid for babies, children and adults.
        /// </summary>
        internal static ThoughtDef Nightmare()
        {
            bool created = false;
            ThoughtDef thoughtDef = DefDatabase<ThoughtDef>.GetNamedSilentFail("KUKKOLO_NightmareThought");
            if (thoughtDef == null)
            {
                created = true;
                thoughtDef = new ThoughtDef();
            }
            thoughtDef.defName = "KUKKOLO_NightmareThought";
            thoughtDef.label = "KUKKOLO_NightmareThought_label".Translate();
            thoughtDef.description = "KUKKOLO_NightmareThought_description".Translate();
            thoughtDef.modContentPack = LoadedModManager.RunningMods.Where(x => x.PackageId.ToLower() == "quanelinmod.no15".ToLower()).FirstOrDefault();

            // icon is assigned by reflection as a texture path string and skipped when the field
            // cannot be found.
            FieldInfo field = AccessTools.Field(typeof(ThoughtDef), "icon");
            if (field != null)
            {
                field.SetValue(thoughtDef, @"Things/Mote/ThoughtSymbol/SleepZ");
            }
            thoughtDef.showBubble = true;
            thoughtDef.durationDays = 1;
            thoughtDef.stackLimit = 1;
            thoughtDef.stackedEffectMultiplier = 1f;
            thoughtDef.developmentalStageFilter = DevelopmentalStage.Baby | DevelopmentalStage.Child | DevelopmentalStage.Adult;
            ThoughtStage thoughtStage = new ThoughtStage();
            thoughtStage.label = "KUKKOLO_NightmareThought_label".Translate();
            thoughtStage.description = "KUKKOLO_NightmareThought_description".Translate();
            thoughtStage.baseMoodEffect = -8;
            thoughtDef.stages = new List<ThoughtStage>() { thoughtStage };
            if (created)
            {
                SetNewShortHash(thoughtDef);
                DefDatabase<ThoughtDef>.Add(thoughtDef);
            }
            return thoughtDef;
        }

        /// <summary>
        /// Builds or patches a hediff def that blocks sleep and social interaction. It starts at
        /// severity 1, which is also its maximum, and loses 12 per day, so it reaches zero after
        /// 1/12 of a day: two in-game hours, or 5,000 ticks.
        /// </summary>
        internal static HediffDef InsomniaDueToNightmare()
        {
            bool created = false;
            HediffDef hediffDef = DefDatabase<HediffDef>.GetNamedSilentFail("KUKKOLO_InsomniaDueToNightmare");
            if (hediffDef == null)
            {
                created = true;
                hediffDef = new HediffDef();
            }
            hediffDef.defName = "KUKKOLO_InsomniaDueToNightmare";
            hediffDef.label = "KUKKOLO_InsomniaDueToNightmare_label".Translate();
            hediffDef.description = "KUKKOLO_InsomniaDueToNightmare_description".Translate();
            hediffDef.modContentPack = LoadedModManager.RunningMods.Where(x => x.PackageId.ToLower() == "quanelinmod.no15".ToLower()).FirstOrDefault();
            hediffDef.hediffClass = typeof(KUKKOLO_Hediff_InsomniaDueToNightmare);
            HediffCompProperties_SeverityPerDay severityPerDay = new HediffCompProperties_SeverityPerDay();
            severityPerDay.severityPerDay = -12f;
            severityPerDay.showHoursToRecover = false;
            KUKKOLO_HediffCompProperties_InsomniaDueToNightmare compProperties = new KUKKOLO_HediffCompProperties_InsomniaDueToNightmare();
            // The comp list is replaced on every call, so comps added to this def elsewhere do not
            // survive a call.
            hediffDef.comps = new List<HediffCompProperties>() { severityPerDay, compProperties };
            hediffDef.initialSeverity = 1f;
            hediffDef.isBad = false;
            hediffDef.maxSeverity = 1f;
            hediffDef.scenarioCanAdd = false;
            hediffDef.everCurableByItem = false;
            hediffDef.blocksSocialInteraction = true;
            hediffDef.blocksSleeping = true;
            hediffDef.defaultLabelColor = new Color(0.6f, 0.5f, 1f);
            if (created)
            {
                SetNewShortHash(hediffDef);
                DefDatabase<HediffDef>.Add(hediffDef);
            }
            return hediffDef;
        }

        /// <summary>
        /// Gives a runtime def a shortHash derived from its defName, so the same name starts from
        /// the same value every session, then probes upward past collisions. Worked: a start value
        /// already used by another def of type T becomes hash + 1, then + 2, until a free value is
        /// found. The modulo keeps the start in 0 to 65534, zero is always skipped, and a ushort at
        /// 65535 wraps to 0, which is skipped again.
        /// </summary>
        internal static void SetNewShortHash<T>(T def) where T : Def
        {
            //重點：使用defName獲取穩定hash值
            ushort hash = (ushort)(GenText.StableStringHash(def.defName) % 65535);
            int probes = 0;
            // Each probe rescans every def of type T, so a long run of taken values costs one full
            // scan per step.
            while (hash == 0 || (from x in DefDatabase<T>.AllDefs select x.shortHash).Contains(hash))
            {
                hash += 1;
                probes++;
            }
            def.shortHash = hash;
        }

        /// <summary>
        /// Creates a catalog entry for a pawn that has none. One or two trait symptoms are drawn
        /// from symptomsGatya with pool exclusions, the pawn's name and factions are recorded, and
        /// capable is set when IsCapable returns true with a score of at least 4. An existing entry
        /// is never overwritten.
        /// </summary>
        internal static void Register(Pawn prisoner)
        {
            if (prisoner != null && prisoner.story != null && prisoner.story.traits != null && prisoner.story.traits.allTraits != null && !LoserCatalog.loserDictionary.ContainsKey(prisoner.thingIDNumber))
            {
                HashSet<TraitDefAndDegree> symptoms = new HashSet<TraitDefAndDegree>();
                // A pawn with Nerves of degree 1 or more receives a negative Nerves symptom before
                // drawing, which can fill a one-symptom target on its own.
                if (prisoner.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == "Nerves" && !(x.Degree < 1)))
                {
                    TraitDefAndDegree traitDefAndDegree = new TraitDefAndDegree(TraitDefOf.Nerves, UnityEngine.Random.Range(-2, -1));
                    symptoms.Add(traitDefAndDegree);
                }
                List<string> symptomPool = new List<string>(LoserCatalog.symptomsGatya);

                // Same Nerves, Wimp and TorturedArtist exclusions as the redraw in TakeInventory.
                if (prisoner.story.traits.allTraits.Any(x => (x != null && x.def != null && x.def.defName == "Nerves") || x.def.defName == "TooSmart"))
                {
                    symptomPool.RemoveAll(x => x == "Nerves");
                }

                if (prisoner.story.traits.allTraits.Any(x => (x != null && x.def != null && x.def.defName == "Wimp") || x.def.defName == "Brawler" || x.def.defName == "Masochist"))
                {
                    symptomPool.RemoveAll(x => x == "Wimp");
                }
                // Psychopath is withheld from pawns that already have Psychopath, DislikesMen or
                // DislikesWomen.
                if (prisoner.story.traits.allTraits.Any(x => (x != null && x.def != null && x.def.defName == "Psychopath") || x.def.defName == "DislikesMen" || x.def.defName == "DislikesWomen"))
                {
                    symptomPool.RemoveAll(x => x == "Psychopath");
                }
                SkillRecord NobleArtPassion = null;
                if (prisoner.skills != null && prisoner.skills.skills != null)
                {
                    NobleArtPassion = prisoner.skills.skills.Where(x => (x != null && (x.def != null && (x.def.defName == "Artistic")))).FirstOrDefault();
                }
                // TorturedArtist is withheld if the pawn has it or has an Artistic skill record
                // with an accepted passion. A pawn with no Artistic record keeps it in the pool.
                if (prisoner.story.traits.allTraits.Any(x => (x != null && (x.def != null && (x.def.defName == "TorturedArtist")))))
                {
                    symptomPool.RemoveAll(x => x == "TorturedArtist");
                }
                else if (NobleArtPassion != null && PassionCheck(NobleArtPassion.passion))
                {
                    symptomPool.RemoveAll(x => x == "TorturedArtist");
                }

                // ran is 0 or 1 because the integer Range excludes its maximum, so the target is
                // one or two symptoms. The loop also stops when the set reaches the pool size or
                // after twelve draws.
                int ran = UnityEngine.Random.Range(0, 2);
                int draws = 0;
                while (!(symptoms.Count >= 1+ran) && !(symptoms.Count >= symptomPool.Count))
                {
                    TraitDef traitDef = DefDatabase<TraitDef>.GetNamed(symptomPool[UnityEngine.Random.Range(0, symptomPool.Count)]);
                    if (traitDef.defName == "Nerves")
                    {
                        TraitDefAndDegree traitDefAndDegree = new TraitDefAndDegree(traitDef, UnityEngine.Random.Range(-2, -1));
                        symptoms.Add(traitDefAndDegree);
                    }
                    else
                    {
                        TraitDefAndDegree traitDefAndDegree = new TraitDefAndDegree(traitDef, 0);
                        symptoms.Add(traitDefAndDegree);
                    }
                    if (draws > 10)
                    {
                        break;
                    }
                    draws++;
                }
                // fullName backs the name-based lookup in TakeInventory; a pawn without a Name
                // stores the literal text null Name.
                LoserMemo memo = new LoserMemo(symptoms);
                memo.fullName = prisoner.Name == null ? "null Name" : prisoner.Name.ToStringFull;
                memo.faction = prisoner.Faction;
                // origin is the first faction in the game whose def matches the prisoner's faction
                // def. That may be another faction of the same def rather than the prisoner's own,
                // and it is null when the prisoner has no faction.
                memo.origin = Find.FactionManager?.AllFactions?.Where(x => x?.def?.defName == prisoner?.Faction?.def?.defName).FirstOrDefault();
                memo.dataConverted = true;
                // The memo is stored before rating, and capable is then set on that same object.
                LoserCatalog.loserDictionary[prisoner.thingIDNumber] = memo;
                // IsCapable can return true at a score of 3, but registration requires at least 4,
                // so both conditions are tested.
                if (IsCapable(prisoner, out var capScore) && capScore >= 4)
                {
                    memo.capable = true;
                }
            }
        }

        /// <summary>
        /// Writes the catalog symptoms into the pawn's trait list by adding to and removing from
        /// allTraits directly. Kind is always removed first. NaturalMood and Nerves replace any
        /// existing trait of that def, and Nerves also removes TooSmart. Wimp is added only if
        /// absent, removing Brawler and Masochist. Any other symptom is added only when no trait of
        /// its def exists, whatever its degree. A pawn without an entry only loses Kind.
        /// </summary>
        internal static void EngraveSymptoms(Pawn pawn)
        {
            if (pawn == null || pawn.story == null || pawn.story.traits == null || pawn.story.traits.allTraits == null)
            {
                return;
            }
            pawn.story.traits.allTraits.RemoveAll(x => x != null && x.def != null && x.def.defName == "Kind");

            if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber))
            {
                foreach (var traitDefAndDegree in LoserCatalog.loserDictionary[pawn.thingIDNumber].symptoms)
                {
                    Trait trait = new Trait(traitDefAndDegree.traitDef, traitDefAndDegree.degree);
                    // The trait is bound to this pawn by hand because it is inserted into the list
                    // directly.
                    trait.pawn = pawn;
                    if (trait.def.defName == TraitDefOf.NaturalMood.defName)
                    {
                        pawn.story.traits.allTraits.RemoveAll(x => x != null && x.def != null && x.def.defName == "NaturalMood");
                        pawn.story.traits.allTraits.Add(trait);
                    }
                    else if (trait.def.defName == TraitDefOf.Nerves.defName)
                    {
                        pawn.story.traits.allTraits.RemoveAll(x => x != null && x.def != null && x.def.defName == "Nerves");
                        pawn.story.traits.allTraits.RemoveAll(x => x != null && x.def != null && x.def.defName == "TooSmart");
                        pawn.story.traits.allTraits.Add(trait);
                    }
                    else if (trait.def.defName == TraitDefOf.Wimp.defName)
                    {
                        if (!pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == "Wimp"))
                        {
                            pawn.story.traits.allTraits.RemoveAll(x => x != null && x.def != null && x.def.defName == "Brawler");
                            pawn.story.traits.allTraits.RemoveAll(x => x != null && x.def != null && x.def.defName == "Masochist");
                            pawn.story.traits.allTraits.Add(trait);
                        }
                    }
                    else
                    {
                        if (!pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == trait.def.defName))
                        {
                            pawn.story.traits.allTraits.Add(trait);
                        }
                    }
                }
                // Entries flagged raped by ProgressionOfCrack also gain DislikesMen, unless the
                // pawn already has it or has Psychopath.
                if (LoserCatalog.loserDictionary[pawn.thingIDNumber].raped == true)
                {
                    if (!pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == "DislikesMen"))
                    {
                        if (!pawn.story.traits.allTraits.Any(x => x != null && x.def != null && x.def.defName == "Psychopath"))
                        {
                            Trait trait = new Trait(TraitDefOf.DislikesMen);
                            pawn.story.traits.allTraits.Add(trait);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores one rancor memory per enemy in enmaID. Missing memories are gained fresh
        /// through TryGainMemory. Existing ones have their age reset to now minus rancortime, so
        /// every rancor memory ages from the same start and expires 1200 days after it, no matter
        /// when it was re-added.
        /// </summary>
        internal static void Remember(Pawn pawn)
        {
            if (pawn != null && pawn.needs != null && pawn.needs.mood != null && pawn.needs.mood.thoughts != null && pawn.needs.mood.thoughts.memories != null && LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber))
            {
                // enmaList holds every pawn, alive or dead, whose id is in enmaID; ids that no
                // longer resolve are skipped silently.
                IEnumerable<Pawn> enmaList = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => LoserCatalog.loserDictionary[pawn.thingIDNumber].enmaID != null && LoserCatalog.loserDictionary[pawn.thingIDNumber].enmaID.Any(y => y == x.thingIDNumber));
                var memories = pawn.needs.mood.thoughts.memories.Memories;
                foreach (var enemy in enmaList)
                {
                    // Rancor() runs inside this lambda for every memory tested, and each call
                    // rewrites that def's fields as described there.
                    var existingMemory = pawn.needs.mood.thoughts.memories.Memories.Where(x => x != null && x.def != null && x.def.defName == Rancor().defName && x.otherPawn.thingIDNumber == enemy.thingIDNumber).FirstOrDefault();
                    if (existingMemory == null)
                    {
                        if (enemy != null)
                        {
                            pawn.needs.mood.thoughts.memories.TryGainMemory(Rancor(), enemy);
                        }
                    }
                    else
                    {
                        // Worked: rancortime 100,000 and now 400,000 give age 300,000, the same
                        // value for every enemy of this pawn.
                        existingMemory.age = Find.TickManager.TicksGame - LoserCatalog.loserDictionary[pawn.thingIDNumber].rancortime;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a race's female fertility curve through the stored Traverse to derive an age
        /// bound. mode true gives the lower bound: the x of the first point with y 0 that is
        /// followed by a point with y above 0, else the last growthAges entry. mode false gives the
        /// upper bound: the x of the first point with y at least 1 that is followed by one below 1,
        /// else lifeExpectancy minus 54. Worked: points (14,0), (18,1), (28,1), (35,0.5) give 14
        /// and 28. Races outside the catalog return 0.
        /// </summary>
        internal static int GetHarRaceBeautyAge(string defName, bool mode)
        {
            if (LoserCatalog.races.Any(x => x.defName == defName) && LoserCatalog.traverseReproductionDictionary.ContainsKey(defName))
            {
                var femaleFertilityAgeFactor = LoserCatalog.traverseReproductionDictionary[defName].Field("femaleFertilityAgeFactor").GetValue<SimpleCurve>();
                if (!mode)
                {
                    var maxY = (femaleFertilityAgeFactor).Select(x => x.y).ToList().Max();
                }
                for (int i = 0; i < femaleFertilityAgeFactor.Count(); i++)
                {
                    if (mode)
                    {
                        if (femaleFertilityAgeFactor[i].y == 0f && (i + 1 <= femaleFertilityAgeFactor.Count() - 1))
                        {
                            if (femaleFertilityAgeFactor[i + 1].y > 0f)
                            {
                                return (int)femaleFertilityAgeFactor[i].x;
                            }
                        }
                        // Fallback only on the last point, after every earlier point failed the
                        // test.
                        if (i == femaleFertilityAgeFactor.Count() - 1)
                        {
                            var growthAgesList = LoserCatalog.traverseGeneralSettingsDictionary[defName].Field("growthAges").GetValue<List<int>>();
                            return growthAgesList[growthAgesList.Count() - 1];
                        }
                    }
                    else
                    {
                        if ((femaleFertilityAgeFactor[i].y >= 1 && i + 1 <= femaleFertilityAgeFactor.Count() - 1))
                        {
                            if (femaleFertilityAgeFactor[i + 1].y < 1)
                            {
                                return (int)femaleFertilityAgeFactor[i].x;
                            }
                        }
                        if (i == femaleFertilityAgeFactor.Count() - 1)
                        {
                            var raceDef = DefDatabase<ThingDef>.AllDefs.Where(x => x.defName == defName).FirstOrDefault();
                            if (raceDef != null && raceDef.race != null)
                            {
                                // Truncated to int. A race whose lifeExpectancy is below 54 yields
                                // a negative upper bound, which leaves IsBeautiful's age window
                                // empty.
                                return (int)(raceDef.race.lifeExpectancy - 54);
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// True when the pawn has this trait and the trait is mandated by its race or xenotype;
        /// IsCapable uses this to skip bonuses for such traits. Three sources count. First, a
        /// forced race trait entry for this def with degree in [minDegree, maxDegree] and chance of
        /// at least 0.5. Second, a race with onlyGetRaceRestrictedTraits whose traitList and
        /// whiteTraitList hold 1 to 5 defs combined. Third, under Biotech, a trait whose source
        /// gene is in a non-baseliner xenotype that the race lists with chance of at least 0.5, or
        /// that comes from a race with no gene list.
        /// </summary>
        internal static bool CheckTraitIsUniversal(Pawn pawn, TraitDef traitDef, int minDegree = -99, int maxDegree = 99)
        { 
            if (traitDef != null)
            {
                if (pawn?.def != null)
                {
                    if (pawn.story?.traits?.allTraits != null)
                    {
                        Trait trait = pawn.story.traits.allTraits.Where((Trait x) => x?.def == traitDef).FirstOrDefault();

                        if (trait != null && LoserCatalog.races != null)
                        {
                            if (LoserCatalog.races.Any(x => x == pawn.def) && LoserCatalog.forcedRaceTraitEntriesDictionary.ContainsKey(pawn.def.defName) && LoserCatalog.forcedRaceTraitEntriesDictionary[pawn.def.defName] != null && LoserCatalog.forcedRaceTraitEntriesDictionary[pawn.def.defName].Any(x => x?.traitDef == traitDef && x.degree >= minDegree && x.degree <= maxDegree && x.chance >= 0.5f))
                            {
                                return true;
                            }
                            else if (LoserCatalog.races.Any(x => x == pawn.def) && LoserCatalog.traverseRaceRestrictionDictionary.ContainsKey(pawn.def.defName))
                            {
                                var traverse = LoserCatalog.traverseRaceRestrictionDictionary[pawn.def.defName];
                                if (traverse != null)
                                {
                                    var onlyGetRaceRestrictedTraits = traverse.Field("onlyGetRaceRestrictedTraits").GetValue<bool>();
                                    if (onlyGetRaceRestrictedTraits)
                                    {
                                        // Worked: a traitList of 3 and a whiteTraitList of 2 give
                                        // 5 and return true; 6, or 0 with both lists empty, do
                                        // not.
                                        int badTraitCount = 0;
                                        List<TraitDef> traitList = traverse.Field("traitList").GetValue<List<TraitDef>>();
                                        if (traitList != null)
                                        {
                                            badTraitCount += traitList.Count;
                                        }
                                        List<TraitDef> whiteTraitList = traverse.Field("whiteTraitList").GetValue<List<TraitDef>>();
                                        if (whiteTraitList != null)
                                        {
                                            badTraitCount += whiteTraitList.Count;
                                        }
                                        if (badTraitCount >0 && badTraitCount <= 5)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            // Reached when neither race check returned true; the gene check is
                            // independent of them.
                            if (ModsConfig.BiotechActive)
                            {
                                if (trait.sourceGene?.def != null)
                                {
                                    if (pawn.genes?.Xenotype?.AllGenes != null && pawn.genes.Xenotype != XenotypeDefOf.Baseliner && pawn.genes.Xenotype.AllGenes.Any(x => x != null && x == trait.sourceGene.def))
                                    {
                                        if (LoserCatalog.races.Any(x => x == pawn.def) && LoserCatalog.raceGenesDictionary.ContainsKey(pawn.def.defName) && LoserCatalog.raceGenesDictionary[pawn.def.defName] != null)
                                        {
                                            if (LoserCatalog.raceGenesDictionary[pawn.def.defName].Any(x => x?.geneDef == trait.sourceGene.def && x.chance >= 0.5f))
                                            {
                                                return true;
                                            }
                                        }
                                        else
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same three tests as the TraitDef overload, matching the trait by defName instead. Its
        /// degree range defaults to 0..0 instead of -99..99, so a call without degrees matches only
        /// forced entries of degree 0.
        /// </summary>
        internal static bool CheckTraitIsUniversal(Pawn pawn, string traitDefName, int minDegree = 0, int maxDegree = 0)
        {
            if (!traitDefName.NullOrEmpty())
            {
                if (pawn?.def != null)
                {
                    if (pawn.story?.traits?.allTraits != null)
                    {
                        Trait trait = pawn.story.traits.allTraits.Where((Trait x) => x?.def?.defName == traitDefName).FirstOrDefault();

                        if (trait != null && LoserCatalog.races != null)
                        {
                            if (LoserCatalog.races.Any(x => x == pawn.def) && LoserCatalog.forcedRaceTraitEntriesDictionary.ContainsKey(pawn.def.defName) && LoserCatalog.forcedRaceTraitEntriesDictionary[pawn.def.defName] != null && LoserCatalog.forcedRaceTraitEntriesDictionary[pawn.def.defName].Any(x => x?.traitDef?.defName == traitDefName && x.degree >= minDegree && x.degree <= maxDegree && x.chance >= 0.5f))
                            {
                                return true;
                            }
                            else if (LoserCatalog.races.Any(x => x == pawn.def) && LoserCatalog.traverseRaceRestrictionDictionary.ContainsKey(pawn.def.defName))
                            {
                                var traverse = LoserCatalog.traverseRaceRestrictionDictionary[pawn.def.defName];
                                if (traverse != null)
                                {
                                    var onlyGetRaceRestrictedTraits = traverse.Field("onlyGetRaceRestrictedTraits").GetValue<bool>();
                                    if (onlyGetRaceRestrictedTraits)
                                    {
                                        int badTraitCount = 0;
                                        List<TraitDef> traitList = traverse.Field("traitList").GetValue<List<TraitDef>>();
                                        if (traitList != null)
                                        {
                                            badTraitCount += traitList.Count;
                                        }
                                        List<TraitDef> whiteTraitList = traverse.Field("whiteTraitList").GetValue<List<TraitDef>>();
                                        if (whiteTraitList != null)
                                        {
                                            badTraitCount += whiteTraitList.Count;
                                        }
                                        if (badTraitCount > 0 && badTraitCount <= 5)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            if (ModsConfig.BiotechActive)
                            {
                                if (trait.sourceGene?.def != null)
                                {
                                    if (pawn.genes?.Xenotype?.AllGenes != null && pawn.genes.Xenotype != XenotypeDefOf.Baseliner && pawn.genes.Xenotype.AllGenes.Any(x => x != null && x == trait.sourceGene.def))
                                    {


                                        if (LoserCatalog.races.Any(x => x == pawn.def) && LoserCatalog.raceGenesDictionary.ContainsKey(pawn.def.defName) && LoserCatalog.raceGenesDictionary[pawn.def.defName] != null)
                                        {
                                            if (LoserCatalog.raceGenesDictionary[pawn.def.defName].Any(x => x?.geneDef == trait.sourceGene.def && x.chance >= 0.5f))
                                            {
                                                return true;
                                            }
                                        }
                                        else
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True for a female humanlike who is not a wild man, does not have a Hulk or Fat body
        /// type, has skin meeting all three color thresholds, has no negative Beauty trait, and has
        /// a biological age inside the race window. Under Biotech she must also carry none of the
        /// listed genes.
        /// </summary>
        internal static bool IsBeautiful(Pawn pawn)
        {
            if (pawn != null && pawn.def != null && pawn.def.race != null && pawn.def.race.Humanlike && pawn.kindDef != null && pawn.kindDef != PawnKindDefOf.WildMan && pawn.gender == Gender.Female && pawn.story != null
                && pawn.story.bodyType != null && pawn.story.bodyType.defName != "Hulk" && pawn.story.bodyType.defName != "Fat")
            {
                var color = pawn.story.SkinColor;

                //膚色20230425
                int skincolorR = 210; //0.8235294
                int skincolorG = 160; //0.627451
                int skincolorB = 135; //0.5294118
                // Each channel is compared on its own: R at least 210/255, G at least 160/255, B
                // at least 135/255. Worked: skin (0.85, 0.70, 0.52) fails only on blue, since 0.52
                // < 0.5294, and the method returns false.
                if (pawn.story.SkinColor.r >= skincolorR / 255f && //0.8235294
                    pawn.story.SkinColor.g >= skincolorG / 255f && //0.627451
                    pawn.story.SkinColor.b >= skincolorB / 255f) //0.5294118
                {
                    if (pawn.story.traits != null && pawn.story.traits.TraitsSorted != null)
                    {
                        if (!pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && x.def.defName == "Beauty" && x.Degree < 0))
                        {
                            if (pawn.kindDef != null && pawn.kindDef.race != null)
                            {
                                // && binds tighter than ||, so this is two alternatives. Humans
                                // need an age from 13 to 26, or to 29 with a positive Beauty
                                // trait. Other races use GetHarRaceBeautyAge's lower and upper
                                // bounds, the upper also raised by 3 with positive Beauty. A race
                                // outside the catalog gets bounds of 0 and 0, or 0 and 3 with
                                // Beauty.
                                if (pawn.kindDef.race.defName == "Human" && pawn.ageTracker != null && pawn.ageTracker.AgeBiologicalYears >= 13 && pawn.ageTracker.AgeBiologicalYears <= (26+(pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && x.def.defName == "Beauty" && x.Degree > 0)? 3 : 0)) ||
                                    pawn.kindDef.race.defName != "Human" && pawn.ageTracker != null && pawn.ageTracker.AgeBiologicalYears >= GetHarRaceBeautyAge(pawn.kindDef.race.defName, true) && pawn.ageTracker.AgeBiologicalYears <= GetHarRaceBeautyAge(pawn.kindDef.race.defName, false)+ (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && x.def.defName == "Beauty" && x.Degree > 0) ? 3 : 0))
                                {
                                    // With operator precedence applied, this reduces to: Biotech
                                    // inactive, or no gene tracker, or no gene list, or none of
                                    // the ten listed genes present.
                                    if (!ModsConfig.BiotechActive || (ModsConfig.BiotechActive && pawn.genes == null || (ModsConfig.BiotechActive && pawn.genes != null && pawn.genes.GenesListForReading == null ||
                                        (ModsConfig.BiotechActive && pawn.genes != null && pawn.genes.GenesListForReading != null && !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Beauty_Ugly") &&
                                        !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Beauty_VeryUgly") && !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Hair_BaldOnly") &&
                                        !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Beard_Always") && !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Jaw_Heavy") &&
                                        !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Head_Gaunt") && !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Brow_Heavy") &&
                                        !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "FacialRidges") && !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Furskin") &&
                                        !pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Nose_Pig"))))) return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rates how useful a humanlike captive would be. The bool returned is the latched capable value,
        /// not a recomputation from the final score. Once a step sets capable, later penalties can
        /// lower score without clearing it. Such steps are a running total reaching 3 right after a
        /// combat, tough-melee or animal/social/medicine bonus, or an unmatched Medicine skill.
        /// Callers that also need a threshold must test score themselves, as Register does with 4.
        /// </summary>
        internal static bool IsCapable(Pawn pawn, out int score)
        {
            score = 0;
            bool capable = false;
            if (pawn != null && pawn.def != null && pawn.def.race != null && pawn.def.race.Humanlike && pawn.story != null && pawn.story.traits != null && pawn.story.traits.TraitsSorted != null && pawn.skills != null
                && pawn.skills.skills != null && pawn.health != null && pawn.health.hediffSet != null && pawn.health.hediffSet.hediffs != null)
            {
                // A non-player faction's leader, or anyone in the leader's
                // PotentiallyRelatedPawns, is rated 4 and capable at once, skipping every other
                // check, which meets Register's threshold of 4 exactly.
                if (pawn.Faction != null && pawn.Faction.def != null && !pawn.Faction.IsPlayer && pawn.Faction.leader != null)
                {
                    if (pawn.Faction.leader.thingIDNumber == pawn.thingIDNumber)
                    {
                        score = 4;
                        return true;
                    }
                    else if (pawn.Faction.leader.relations != null && pawn.Faction.leader.relations.PotentiallyRelatedPawns != null && pawn.Faction.leader.relations.PotentiallyRelatedPawns.Any(x => x != null && x.thingIDNumber == pawn.thingIDNumber))
                    {
                        score = 4;
                        return true;
                    }
                }
                bool ModsConfigBiotechActiveGeneCheck = ModsConfig.BiotechActive && pawn.genes != null && pawn.genes.GenesListForReading != null;
                // Disqualifying traits end the rating with score 0 and false before anything is
                // counted. Suppressed traits are ignored here and in every trait test below.
                if (ModsConfig.IsActive("VanillaExpanded.VanillaTraitsExpanded".ToLower()))
                {
                    //awful
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Rebel") ||
                        pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Submissive") ||
                        pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_AbsentMinded") ||
                        pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Dunce") ||
                        pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Coward") ||
                        pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Technophobe"))
                    {
                        score = 0;
                        return false;
                    }
                }
                if (ModsConfigBiotechActiveGeneCheck)
                {
                    if (pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Learning_Slow"))
                    {
                        score = 0;
                        return false;
                    }
                }
                // A pawn with TorturedArtist and Pyromaniac, without SlowLearner, with a Crafting
                // passion, crafting work enabled and no blocking critical passion, returns true
                // with score 10. This skips the later disqualifiers, including the one for
                // Pyromaniac.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "TorturedArtist"))
                {
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Pyromaniac"))
                    {

                        if (!pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "SlowLearner"))
                        {
                            if (PassionCheck(pawn.skills.GetSkill(SkillDefOf.Crafting)?.passion) && ((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.Crafting) != (int)WorkTags.Crafting && UnaffectedByCriticalPassion(pawn, SkillDefOf.Crafting))
                            {
                                // Fails only when both traits are race or xenotype mandated.
                                if (!CheckTraitIsUniversal(pawn, KUKKOLO_DefOf.TorturedArtist) || !CheckTraitIsUniversal(pawn, TraitDefOf.Pyromaniac))
                                {
                                    score += 10;
                                    return true;
                                }
                            }
                        }
                    }
                }

                if (ModsConfig.IsActive("VanillaExpanded.VanillaTraitsExpanded".ToLower()))
                {
                    //awful
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Stoner") ||
                        pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Lush"))
                    {
                        score = 0;
                        return false;
                    }
                }
                // Pyromaniac, SlowLearner, positive DrugDesire, negative Immunity, or being
                // incapable of violence disqualify. This runs after the TorturedArtist route, so
                // that route still admits pyromaniacs.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Pyromaniac") ||
                    pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "SlowLearner") ||
                    pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "DrugDesire" && x.Degree > 0) ||
                    pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Immunity" && x.Degree < 0) ||
                    ((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.Violent) == (int)WorkTags.Violent)
                {
                    score = 0;
                    return false;
                }
                // A crafter with a Perfectionist trait that is not race-mandated returns true with
                // score 5 before combat and health are weighed. The string overload's default
                // degree range of 0..0 applies to that check.
                if (PassionCheck(pawn.skills.GetSkill(SkillDefOf.Crafting)?.passion) && ((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.Crafting) != (int)WorkTags.Crafting && UnaffectedByCriticalPassion(pawn, SkillDefOf.Crafting))
                {
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Perfectionist") && !CheckTraitIsUniversal(pawn, "VTE_Perfectionist"))
                    {
                        score += 5;
                        return true;
                    }
                }
                // Under VSE, any skill whose passion equals the value cast from 5 disqualifies the
                // pawn.
                if (VSEIsActive)
                {
                    //計入專長魔怔評分將很難得到分數 NtR!
                    if (pawn.skills.skills.Any(x => x != null && x.passion == ((Passion)5)))
                    {
                        score = 0;
                        return false;
                    }
                }
                // canEquipWeapon false blocks only the melee route below; the shooting route
                // ignores it.
                bool canEquipWeapon = true;
                if (ModsConfigBiotechActiveGeneCheck)
                {
                    if (pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Hands_Pig"))
                    {
                        score -= 1;
                    }
                    if (pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "WoundHealing_Slow"))
                    {
                        score -= 1;
                        canEquipWeapon = false;
                    }
                    if (pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "MeleeDamage_Weak"))
                    {
                        canEquipWeapon = false;
                    }
                }
                // upperLimit is the lowest level among all capacities, starting from 1, so
                // capacities above 100% are ignored. Worked: Moving 0.92 with all others at 1
                // gives -2, Sight 0.85 gives -3, and any capacity under 0.8 disqualifies.
                float upperLimit = 1;
                float result;
                foreach (PawnCapacityDef def in DefDatabase<PawnCapacityDef>.AllDefs)
                {
                    result = PawnCapacityUtility.CalculateCapacityLevel(pawn.health.hediffSet, def, null, false);
                    if (upperLimit > result)
                    {
                        upperLimit = result;
                    }
                }
                if (upperLimit >= 0.9f && upperLimit < 0.95f)
                {
                    score -= 2;
                }
                else if (upperLimit >= 0.8f && upperLimit < 0.9f)
                {
                    score -= 3;
                }
                else if (upperLimit < 0.8f)
                {
                    score = 0;
                    return false;
                }
                bool combatant = false;
                // Shooting route. It needs an accepted Shooting passion and shooting work enabled,
                // and never applies to a Brawler. The penalties and the Tough bonus inside come
                // after the capable test for the +3, so they change score but cannot latch capable
                // here.
                if (PassionCheck(pawn.skills.GetSkill(SkillDefOf.Shooting)?.passion) && ((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.Shooting) != (int)WorkTags.Shooting)
                {
                    if (!pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Brawler"))
                    {
                        // The score >= 3 test reads the running total, so earlier gene penalties
                        // can stop this +3 from latching capable. Worked: one -1 gene penalty gives
                        // -1 + 3 = 2, and capable stays false.
                        if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "ShootingAccuracy" && x.Degree < 0) && !CheckTraitIsUniversal(pawn, TraitDefOf.ShootingAccuracy, -1, -1) && UnaffectedByCriticalPassion(pawn, SkillDefOf.Shooting))
                        {
                            score += 3;
                            if (score >= 3)
                            {
                                capable = true;
                            }
                        }
                        
                        if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Wimp"))
                        {
                            score -= 1;
                        }
                        if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "BodyPurist"))
                        {
                            score -= 1;
                        }
                        if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Delicate"))
                        {
                            score -= 1;
                        }
                        if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Tough") && !CheckTraitIsUniversal(pawn, TraitDefOf.Tough))
                        {
                            score += 2;
                        }
                        if ((ModsConfigBiotechActiveGeneCheck && pawn.genes.GenesListForReading.Any(x => x != null && x.def != null && x.def.defName == "Nearsighted")))
                        {
                            score -= 1;
                        }
                        // Any pawn passing the two outer checks becomes a combatant, even without
                        // a bonus, which also keeps the melee route from running.
                        combatant = true;
                    }
                }
                // Melee route, tried only when the shooting route did not apply. It needs an
                // accepted Melee passion, canEquipWeapon, and none of Wimp, BodyPurist or
                // Delicate. Tough gives +4 and can latch capable; Brawler, Nimble and
                // Transhumanist each add 1 after that test.
                if (!combatant && PassionCheck(pawn.skills.GetSkill(SkillDefOf.Melee)?.passion) && canEquipWeapon)
                {
                    if (!pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Wimp"))
                    {
                        if (!pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "BodyPurist"))
                        {
                            if (!pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Delicate"))
                            {
                                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Tough") && !CheckTraitIsUniversal(pawn, TraitDefOf.Tough))
                                {
                                    score += 4;
                                    if (score >= 3)
                                    {
                                        capable = true;
                                    }
                                }
                                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Brawler") && !CheckTraitIsUniversal(pawn, TraitDefOf.Brawler))
                                {
                                    score += 1;
                                }
                                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Nimble") && !CheckTraitIsUniversal(pawn, KUKKOLO_DefOf.Nimble))
                                {
                                    score += 1;
                                }
                                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Transhumanist") && !CheckTraitIsUniversal(pawn, TraitDefOf.Transhumanist))
                                {
                                    score += 1;
                                }
                                combatant = true;
                            }
                        }
                    }
                }
                // Pawns that qualified for neither route are rejected with score 0, whatever they
                // scored so far.
                if (!combatant)
                {
                    score = 0;
                    return false;
                }
                // -1 when all ManualSkilled work is disabled, and another -1 when either Hauling
                // or Commoner work is disabled.
                if (((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.ManualSkilled) == (int)WorkTags.ManualSkilled)
                {
                    score -= 1;
                }
                if (((int)pawn.CombinedDisabledWorkTags & (int)(WorkTags.Hauling | WorkTags.Commoner)) != 0)
                {
                    score -= 1;
                }
                // Accepted passions in Animals, Social and Medicine, none of them totally
                // disabled, give +2 and can latch capable.
                if (PassionCheck(pawn.skills.GetSkill(SkillDefOf.Animals)?.passion) && !pawn.skills.GetSkill(SkillDefOf.Animals).TotallyDisabled)
                {
                    if (PassionCheck(pawn.skills.GetSkill(SkillDefOf.Social)?.passion) && !pawn.skills.GetSkill(SkillDefOf.Social).TotallyDisabled)
                    {
                        if (PassionCheck(pawn.skills.GetSkill(SkillDefOf.Medicine)?.passion) && !pawn.skills.GetSkill(SkillDefOf.Medicine).TotallyDisabled)
                        {
                            score += 2;
                            if (score >= 3)
                            {
                                capable = true;
                            }
                        }
                    }
                }
                int passion = 0;
                // For player-faction pawns a skill scores when it ties the colony's best; for
                // anyone else it must beat it. Worked: an enemy captive with Medicine 12 and a
                // passion, where the colony's best is 1, gets +1 for beating it, +1 for 12 >= 1 +
                // 10 and +1 for a best of 2 or less. capable also latches because the skill is
                // Medicine.
                foreach (var skill in pawn.skills.skills.Where(x => x != null && x.def != null && (x.def.defName != SkillDefOf.Shooting.defName && x.def.defName != SkillDefOf.Melee.defName)))
                {
                    if (pawn.Faction != null && pawn.Faction == Faction.OfPlayer)
                    {
                        if (skill != null && skill.Level >= 3 && !skill.TotallyDisabled && PassionCheck(skill.passion) && skill.Level == GetTeamSkillLevel(skill.def))
                        {
                            score += 1;
                        }
                        if (PassionCheck(skill.passion))
                        {
                            passion += 1;
                        }
                    }
                    else
                    {
                        if (skill != null && skill.Level >= 3 && !skill.TotallyDisabled && PassionCheck(skill.passion) && skill.Level > GetTeamSkillLevel(skill.def))
                        {
                            score += 1;
                            if (skill.Level >= GetTeamSkillLevel(skill.def) + 10)
                            {
                                score += 1;
                            }
                            if (GetTeamSkillLevel(skill.def) <= 2)
                            {
                                score += 1;
                                if (skill.def.defName == "Medicine")
                                {
                                    capable = true;
                                }
                            }
                            if (PassionCheck(skill.passion))
                            {
                                passion += 1;
                            }
                        }
                    }
                }
                // passion counts only the passions the loop above counted. For non-player pawns
                // that means passions on skills that scored, so a passion on a skill that did not
                // beat the colony still leaves this -1 in place.
                if (passion == 0)
                {
                    score -= 1;
                }
                // Bloodlust gives +2 unless race-mandated, and Kind alongside it gives +1.
                // Psychopath and Cannibal, each worth +2, are considered only without Bloodlust,
                // and only the first one found counts.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Bloodlust"))
                {
                    if (!CheckTraitIsUniversal(pawn, TraitDefOf.Bloodlust))
                    {
                        score += 2;
                    }
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Kind") && !CheckTraitIsUniversal(pawn, TraitDefOf.Kind))
                    {
                        score += 1;
                    }
                }
                else if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Psychopath") && !CheckTraitIsUniversal(pawn, TraitDefOf.Psychopath))
                {
                    score += 2;
                }
                else if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Cannibal") && !CheckTraitIsUniversal(pawn, TraitDefOf.Cannibal))
                {
                    score += 2;
                }
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Masochist") && !CheckTraitIsUniversal(pawn, TraitDefOf.Masochist))
                {
                    score += 1;
                }
                // Flat -1 penalties for Abrasive, Greedy, Jealous and AnnoyingVoice, and -2 for
                // Gourmand; these are applied even when the trait is race-mandated.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Abrasive"))
                {
                    score -= 1;
                }
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Greedy"))
                {
                    score -= 1;
                }
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Jealous"))
                {
                    score -= 1;
                }
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "AnnoyingVoice"))
                {
                    score -= 1;
                }
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Gourmand"))
                {
                    score -= 2;
                }

                // Requires ManualSkilled work not fully disabled and a FastLearner or TooSmart
                // that is not race-mandated. Adds 1 plus half the number of passion skills, capped
                // by game age: 4 before 3,600,000 ticks (60 days), 3 before 7,200,000 (120 days),
                // and 2 after. Worked: 7 passions on day 30 give 7 / 2 = 3, under the cap, so +4
                // in total.
                if (((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.ManualSkilled) != (int)WorkTags.ManualSkilled && pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && ((x.def.defName == "FastLearner" && !CheckTraitIsUniversal(pawn, KUKKOLO_DefOf.FastLearner)) || (x.def.defName == "TooSmart" && !CheckTraitIsUniversal(pawn, TraitDefOf.TooSmart)))))
                {
                    score += 1;
                    if (Find.TickManager.TicksGame < 3600000)
                    {
                        score += Math.Min(pawn.skills.skills.Count(x => x != null && PassionCheck(x.passion)) / 2, 4);
                    }
                    else if (Find.TickManager.TicksGame < 7200000)
                    {
                        score += Math.Min(pawn.skills.skills.Count(x => x != null && PassionCheck(x.passion)) / 2, 3);
                    }
                    else
                    {
                        score += Math.Min(pawn.skills.skills.Count(x => x != null && PassionCheck(x.passion)) / 2, 2);
                    }
                }
                // SpeedOffset adds its degree, so a negative degree subtracts. The universal check
                // here only looks at race entries of degree 1 or more.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "SpeedOffset") && !CheckTraitIsUniversal(pawn, TraitDefOf.SpeedOffset, 1))
                {
                    score += (pawn.story.traits.GetTrait(TraitDefOf.SpeedOffset) == null) ? 0 : pawn.story.traits.GetTrait(TraitDefOf.SpeedOffset).Degree;
                }
                // NaturalMood and Nerves add 1 for any positive degree and their degree otherwise.
                // Worked: Nerves at -2 subtracts 2.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "NaturalMood") && !CheckTraitIsUniversal(pawn, TraitDefOf.NaturalMood, 1))
                {
                    score += (pawn.story.traits.GetTrait(TraitDefOf.NaturalMood) == null) ? 0 : (pawn.story.traits.GetTrait(TraitDefOf.NaturalMood).Degree > 0) ? 1 : pawn.story.traits.GetTrait(TraitDefOf.NaturalMood).Degree;
                }
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Nerves") && !CheckTraitIsUniversal(pawn, TraitDefOf.Nerves, 1))
                {
                    score += (pawn.story.traits.GetTrait(TraitDefOf.Nerves) == null) ? 0 : (pawn.story.traits.GetTrait(TraitDefOf.Nerves).Degree > 0) ? 1 : pawn.story.traits.GetTrait(TraitDefOf.Nerves).Degree;
                }
                // Beauty adds 1 if its degree is positive and -1 if not.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Beauty") && !CheckTraitIsUniversal(pawn, TraitDefOf.Beauty, 1))
                {
                    score += (pawn.story.traits.GetTrait(TraitDefOf.Beauty) == null) ? 0 : (pawn.story.traits.GetTrait(TraitDefOf.Beauty).Degree > 0) ? 1 : -1;
                }
                // Industriousness adds its degree, positive or negative.
                if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "Industriousness") && !CheckTraitIsUniversal(pawn, TraitDefOf.Industriousness, 1))
                {
                    score += (pawn.story.traits.GetTrait(TraitDefOf.Industriousness) == null) ? 0 : pawn.story.traits.GetTrait(TraitDefOf.Industriousness).Degree;
                }
                // A positive PsychicSensitivity adds 1 when Biotech or Royalty is active.
                if (ModsConfig.BiotechActive || ModsConfig.RoyaltyActive)
                {
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "PsychicSensitivity" && x.Degree > 0) && !CheckTraitIsUniversal(pawn, TraitDefOf.PsychicSensitivity, 1))
                    {
                        score += (pawn.story.traits.GetTrait(TraitDefOf.PsychicSensitivity) != null && pawn.story.traits.GetTrait(TraitDefOf.PsychicSensitivity).Degree > 0) ? 1 : 0;
                    }
                }

                // Further -1 penalties for four traits from the same optional trait mod.
                if (ModsConfig.IsActive("VanillaExpanded.VanillaTraitsExpanded".ToLower()))
                {
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_HeavySleeper"))
                    {
                        score -= 1;
                    }
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Vengeful"))
                    {
                        score -= 1;
                    }
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_BigBoned"))
                    {
                        score -= 1;
                    }
                    if (pawn.story.traits.TraitsSorted.Any(x => x != null && x.def != null && !x.Suppressed && x.def.defName == "VTE_Squeamish"))
                    {
                        score -= 1;
                    }
                }

                // A final total of 3 also latches capable, although Register still needs 4.
                if (score >= 3)
                {
                    capable = true;
                }
            }
            return capable;
        }
        /// <summary>
        /// Accepts any passion above None; under VSE the value cast from 3 is rejected as well. A
        /// null passion, as when GetSkill returns null, counts as no passion.
        /// </summary>
        internal static bool PassionCheck(Passion? passion)
        {
            if (passion == null)
            {
                return false;
            }

            if (!VSEIsActive)
            {
                return passion > Passion.None;
            }
            return passion > Passion.None && passion != (Passion)3;
        }

        /// <summary>
        /// Non-nullable twin of the overload above, with the same rules.
        /// </summary>
        internal static bool PassionCheck(Passion passion)
        {
            if (!VSEIsActive)
            {
                return passion > Passion.None;
            }
            return passion > Passion.None && passion != (Passion)3;
        }

        /// <summary>
        /// Cache for VSEIsActive; both fields stay as first computed for the rest of the session.
        /// </summary>
        static bool VSEchecked = false;
        static bool VSEIsActiveValue = false;
        /// <summary>
        /// Evaluated once, on first read, by checking only the vanillaexpanded.skills package id;
        /// later changes to the active mod list are not seen.
        /// </summary>
        internal static bool VSEIsActive
        {
            get
            {
                if (!VSEchecked)
                {
                    // VSE1.4...ModsConfig.IsActive("vanillaexpanded.skills".ToLower())=True;
                    // VSE1.3...ModsConfig.IsActive("vanillaexpanded.skills".ToLower())=False;
                    // VSE1.3...ModsConfig.IsActive("vanillaexpanded.vse".ToLower())=True;
                    // 只要VSE有啟用就可以，到時如果VSE在更新讓一切改變，那麼要保持相容就改這裡
                    if (ModsConfig.IsActive("vanillaexpanded.skills".ToLower()))
                    {
                        VSEIsActiveValue = true;
                    }
                    VSEchecked = true;
                }
                return VSEIsActiveValue;
            }
        }

        /// <summary>
        /// Always true with VSE inactive, or for a pawn without a skill tracker. With no safeSkill,
        /// or no record for it, the result is true only when no skill carries the passion value
        /// cast from 5. With a safeSkill, the result is true only when exactly one skill carries
        /// that value, that skill is safeSkill, and neither Hauling nor Commoner work is disabled.
        /// </summary>
        internal static bool UnaffectedByCriticalPassion(Pawn pawn, SkillDef safeSkill = null)
        {
            if (!VSEIsActive)
            {
                return true;
            }
            if (pawn != null && pawn.skills != null && pawn.skills.skills != null)
            {
                var safe = pawn.skills.GetSkill(safeSkill);

                if (safeSkill == null || safe == null)
                {
                    if (pawn.skills.skills.Any(x => x != null && x.passion == ((Passion)5)))
                    {
                        return false;
                    }
                    return true;
                }
                else if (pawn.skills.skills.Count(x => x != null && x.passion == ((Passion)5)) == 1 && safe.passion == ((Passion)5) && ((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.Hauling) != (int)WorkTags.Hauling && ((int)pawn.CombinedDisabledWorkTags & (int)WorkTags.Commoner) != (int)WorkTags.Commoner)
                {
                    return true;
                }
                return false;
            }
            return true;

        }

        /// <summary>
        /// numberOfColonist and teamSkills cache the colony's best level per skill defName. The
        /// whole cache is rebuilt only when the PlayerPawnsForStoryteller count changes, so a level
        /// gain alone does not refresh it.
        /// </summary>
        static int numberOfColonist = -1;
        static Dictionary<string, int> teamSkills = new Dictionary<string, int>();
        /// <summary>
        /// Returns the highest level of this skill among PlayerPawnsForStoryteller, or 0 when none
        /// has it. Worked: colonists at Medicine 4, 9 and 12 give 12. A skill def absent from the
        /// cache is computed and stored on demand.
        /// </summary>
        internal static int GetTeamSkillLevel(SkillDef skillDef)
        {
            if (skillDef != null)
            {
                if (Find.World.PlayerPawnsForStoryteller.Count() != numberOfColonist)
                {
                    numberOfColonist = Find.World.PlayerPawnsForStoryteller.Count();
                    foreach (SkillDef skillKind in DefDatabase<SkillDef>.AllDefs)
                    {
                        teamSkills[skillKind.defName] = Find.World.PlayerPawnsForStoryteller.Where(x => x != null && x.skills != null && x.skills.skills != null && x.skills.GetSkill(skillKind) != null).Select(x => x.skills.GetSkill(skillKind).Level).DefaultIfEmpty(0).Max();
                    }
                }
                if (teamSkills.ContainsKey(skillDef.defName))
                {
                    return teamSkills[skillDef.defName];
                }
                teamSkills[skillDef.defName] = Find.World.PlayerPawnsForStoryteller.Where(x => x != null && x.skills != null && x.skills.skills != null && x.skills.GetSkill(skillDef) != null).Select(x => x.skills.GetSkill(skillDef).Level).DefaultIfEmpty(0).Max();
                return teamSkills[skillDef.defName];
            }
            return 0;
        }

        /// <summary>
        /// Builds a hediff from the def's hediffClass without HediffMaker. It sets def, pawn, Part
        /// from partRecord and a fresh load id, runs PostMake, then adds the hediff through the
        /// overload below, where a non-null part overrides partRecord. Returns null for a null pawn
        /// or def.
        /// </summary>
        internal static Hediff AddHediff(Pawn pawn, HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null, BodyPartRecord partRecord = null)
        {
            if (pawn == null || def == null)
            {
                return null;
            }
            Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Part = partRecord;
            hediff.loadID = Find.UniqueIDsManager.GetNextHediffID();
            hediff.PostMake();

            AddHediff(pawn, hediff, part, dinfo, result);

            return hediff;
        }

        /// <summary>
        /// Adds an already-built hediff straight into the hediff set, then runs the pawn's
        /// state-change check and calls OnHediffAdded on every hediff giver in the race's giver
        /// sets. It does nothing when the pawn has no health tracker or hediff set; the pawn itself
        /// must not be null.
        /// </summary>
        internal static void AddHediff(Pawn pawn, Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
        {
            if (pawn.health != null && pawn.health.hediffSet != null)
            {
                if (part != null)
                {
                    hediff.Part = part;
                }
                pawn.health.hediffSet.AddDirect(hediff, dinfo, result);
                pawn.health.CheckForStateChange(dinfo, hediff);
                if (pawn.RaceProps != null && pawn.RaceProps.hediffGiverSets != null)
                {
                    for (int i = 0; i < pawn.RaceProps.hediffGiverSets.Count; i++)
                    {
                        HediffGiverSetDef hediffGiverSetDef = pawn.RaceProps.hediffGiverSets[i];
                        for (int j = 0; j < hediffGiverSetDef.hediffGivers.Count; j++)
                        {
                            hediffGiverSetDef.hediffGivers[j].OnHediffAdded(pawn, hediff);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns pawn.IsColonist only after confirming the fields it may read exist. Any
        /// exception is logged, and the pawn is then treated as a colonist.
        /// </summary>
        public static bool IsColonist(Pawn pawn)
        {
            if (pawn != null && pawn.Faction != null && pawn.Faction.def != null && pawn.def != null && pawn.def.race != null && pawn.guest != null && pawn.mindState != null && pawn.mindState.mentalStateHandler != null && pawn.health != null && pawn.jobs != null)
            {
                try
                {
                    if (pawn.IsColonist)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    Log.Warning(pawn + " threw exception in IsColonist " + pawn.def.defName + ": " + e.ToString());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Player-controlled here means spawned, a colonist by IsColonist, not in a mental state,
        /// and either not hosted by another faction or a slave.
        /// </summary>
        public static bool IsColonistPlayerControlled(Pawn pawn)
        {
            if (pawn != null && pawn.Spawned && IsColonist(pawn) && pawn.MentalStateDef == null && (pawn.HostFaction == null || pawn.IsSlave))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a translated pronoun chosen by gender. type 0 returns the short name, or falls
        /// back to type 1 if it is empty. Type 1 is the subject form, 2 the possessive adjective, 3
        /// the object form and 4 the possessive pronoun. Any other type, or a null pawn, returns an
        /// empty string, and uppercase picks the capitalized translation key.
        /// </summary>
        public static string GetpPersonalPronoun(Pawn pawn, int type = 1, bool uppercase = true)
        {
            string result = "";
            if (pawn != null)
            {
                if (type == 0)
                {
                    if (pawn.Name != null && !pawn.Name.ToStringShort.NullOrEmpty())
                    {
                        result = pawn.Name.ToStringShort;
                        return result;
                    }
                    else
                    {
                        type = 1;
                    }
                }

                switch (pawn.gender)
                {
                    case Gender.Male:
                        if (type == 1)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_He".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_he".Translate().ToString();
                            }
                        }
                        else if (type == 2)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_His".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_his".Translate().ToString();
                            }
                        }
                        else if (type == 3)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_Him".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_him".Translate().ToString();
                            }
                        }
                        else if (type == 4)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_His".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_his".Translate().ToString();
                            }
                        }
                        break;

                    case Gender.Female:
                        if (type == 1)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_She".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_she".Translate().ToString();
                            }
                        }
                        else if (type == 2)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_Her".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_her".Translate().ToString();
                            }
                        }
                        else if (type == 3)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_Her".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_her".Translate().ToString();
                            }
                        }
                        else if (type == 4)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_Hers".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_hers".Translate().ToString();
                            }
                        }
                        break;

                    default:
                        if (type == 1)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_It".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_it".Translate().ToString();
                            }
                        }
                        else if (type == 2)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_Its".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_its".Translate().ToString();
                            }
                        }
                        else if (type == 3)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_It".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_it".Translate().ToString();
                            }
                        }
                        else if (type == 4)
                        {
                            if (uppercase)
                            {
                                result = "KUKKOLO_Its".Translate().ToString();
                            }
                            else
                            {
                                result = "KUKKOLO_Its".Translate().ToString();
                            }
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Per-thing square-wave state for Metronome, keyed by thingIDNumber, with key 0 shared by
        /// every call that passes no thing. Entries are never removed.
        /// </summary>
        internal static Dictionary<int, SquareWave> MetronomeMemonyDictionary = new Dictionary<int, SquareWave>();
        /// <summary>
        /// Returns a flag that flips after random intervals drawn with Range(min, max), remembered
        /// per key. min is raised to at least 1 and max to at least min. The first call for a key
        /// creates its state and returns the initial flag.
        /// </summary>
        internal static bool Metronome(int min, int max, Thing thing = null)
        {
            min = min < 1 ? 1 : min;
            max = max < min ? min : max;
            int index;
            if (thing == null) {
                index = 0;
            }
            else {
                index = thing.thingIDNumber;
            }
            if (!MetronomeMemonyDictionary.ContainsKey(index))
            {
                MetronomeMemonyDictionary[index] = new SquareWave(UnityEngine.Random.Range(min, max));
                return MetronomeMemonyDictionary[index].flag;
            }
            // Worked: tick 1000, keep 200 and now 1450 give next 1200. Draws of 150 and 180 push
            // next to 1350 and then 1530, flipping the flag twice, so the call returns the
            // original flag and stores tick 1530 and keep 180. The loop catches up over any number
            // of missed periods in one call.
            int nextTriggerTick = MetronomeMemonyDictionary[index].tick + MetronomeMemonyDictionary[index].keep;
            if (Find.TickManager.TicksGame < nextTriggerTick)
            {
                return MetronomeMemonyDictionary[index].flag;
            }
            int tempTick;
            bool tempFlag = MetronomeMemonyDictionary[index].flag;
            do
            {
                tempTick = UnityEngine.Random.Range(min, max);
                nextTriggerTick += tempTick;
                tempFlag = !tempFlag;
            }
            while (Find.TickManager.TicksGame >= nextTriggerTick);

            MetronomeMemonyDictionary[index].tick = nextTriggerTick;
            MetronomeMemonyDictionary[index].keep = tempTick;
            MetronomeMemonyDictionary[index].flag = tempFlag;
            return tempFlag;
        }
        /// <summary>
        /// Holds names of the form Type/defName. A TraitDef/ entry stops DefRepaire from recreating
        /// that symptom, and ThoughtDef/MoodOffsetTorturedArtist stops the thought clone.
        /// </summary>
        internal static HashSet<string> allRemovedDefs = new HashSet<string>();
        /// <summary>
        /// Patches defs in place at runtime. It recreates absent symptom traits and the
        /// MoodOffsetTorturedArtist thought, resets the crack hediff's severity bounds, and forces
        /// fixed commonality, stats and links onto Nerves, Wimp, Psychopath, TorturedArtist and
        /// that thought. Every list insertion is guarded by a lookup, so running it again adds no
        /// duplicates.
        /// </summary>
        internal static void DefRepaire()
        {
            // Entries in allRemovedDefs without the TraitDef/ prefix map to null and never exclude
            // a symptom.
            foreach (string symptom in LoserCatalog.symptomsGatya.Where(x => !allRemovedDefs.Select(y => y.StartsWith("TraitDef/") ? y.Substring("TraitDef/".Length) : null).Any(z => z == x)))
            {
                if (DefDatabase<TraitDef>.GetNamed(symptom, false) == null)
                {
                    // A missing symptom trait is recreated as a MemberwiseClone of Tough. The
                    // clone is renamed, its degreeDatas, exclusionTags and conflictingTraits are
                    // emptied, and it is registered, so GetNamed lookups on symptomsGatya succeed.
                    TraitDef trait = DefDatabase<TraitDef>.GetNamed("Tough", false);
                    if (trait != null)
                    {
                        MethodInfo method = AccessTools.Method(typeof(TraitDef), "MemberwiseClone");
                        Func<object> FuncClone;
                        if (method != null)
                        {
                            FuncClone = AccessTools.MethodDelegate<Func<object>>(method, trait);
                            if (FuncClone != null)
                            {
                                object tempObj = FuncClone();
                                if (tempObj is TraitDef)
                                {
                                    TraitDef tempDef = (TraitDef)tempObj;
                                    tempDef.defName = symptom;
                                    tempDef.label = symptom;
                                    tempDef.degreeDatas = new List<TraitDegreeData>();
                                    tempDef.exclusionTags = new List<string>();
                                    tempDef.conflictingTraits = new List<TraitDef>();
                                    SetNewShortHash(tempDef);
                                    DefDatabase<TraitDef>.Add(tempDef);
                                }
                            }
                        }
                    }
                }
            }
            //因為MoodOffset已經不具有jobstring所以必須建立新的def解決有非漂移者顯示torturedartist的問題
            if (!allRemovedDefs.Any(x => x == "ThoughtDef/MoodOffsetTorturedArtist") && DefDatabase<ThoughtDef>.GetNamed("MoodOffsetTorturedArtist", false) == null)
            {
                // The first core ThoughtDef whose name starts with MoodOffset serves as the
                // template. MemberwiseClone copies list references, so stages and requiredTraits
                // are replaced with fresh empty lists, which the tortured artist patch further
                // down fills in.
                ThoughtDef thought = DefDatabase<ThoughtDef>.AllDefs.Where(x => x.modContentPack != null && x.modContentPack.IsCoreMod && x.defName.StartsWith("MoodOffset")).FirstOrDefault();
                if (thought != null)
                {
                    MethodInfo method = AccessTools.Method(typeof(ThoughtDef), "MemberwiseClone");
                    Func<object> FuncClone;
                    if (method != null)
                    {
                        FuncClone = AccessTools.MethodDelegate<Func<object>>(method, thought);
                        if (FuncClone != null)
                        {
                            object tempObj = FuncClone();
                            if (tempObj is ThoughtDef)
                            {
                                ThoughtDef tempDef = (ThoughtDef)tempObj;
                                tempDef.defName = "MoodOffsetTorturedArtist";
                                tempDef.label = "MoodOffsetTorturedArtist";
                                tempDef.stages = new List<ThoughtStage>();
                                tempDef.requiredTraits = new List<TraitDef>();
                                SetNewShortHash(tempDef);
                                DefDatabase<ThoughtDef>.Add(tempDef);
                            }
                        }
                    }
                }
            }


            //修復正值病毒造成的異常
            KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.maxSeverity = 1f;
            // Forces the crack hediff def to the range 0 to 1 with initial severity 0.01,
            // overriding whatever the loaded defs set.
            KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.minSeverity = 0f;
            KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.initialSeverity = 0.01f;


            //有部分mod會將紫薑改寫成心情較穩定，改回來~
            TraitDef Nerves = DefDatabase<TraitDef>.GetNamed("Nerves", false);
            if (Nerves != null)
            {
                // commonality and commonalityFemale are written through Traverse by field name;
                // the same pattern is used for each trait below.
                Traverse trav = Traverse.Create(Nerves);
                trav.Field("commonality").SetValue(2.0f);
                trav.Field("commonalityFemale").SetValue(-1f);
                Nerves.disableHostilityFromFaction = null;
                Nerves.allowOnHostileSpawn = true;
                // The degree -1 and -2 entries get MentalBreakThreshold offsets of 0.08 and 0.15
                // and, with Ideology, CertaintyLossFactor factors of 2 and 3. Existing modifiers
                // for those stats are updated in place instead of being added again.
                TraitDegreeData negativ1 = (from x in Nerves.degreeDatas
                                            where x.degree == -1
                                            select x).FirstOrDefault<TraitDegreeData>();
                if (negativ1 == null)
                {
                    negativ1 = new TraitDegreeData();
                    negativ1.label = "nervous";
                    negativ1.description = "[PAWN_nameDef] tends to crack under pressure.";
                    negativ1.degree = -1;
                }
                if (negativ1.statOffsets == null)
                {
                    negativ1.statOffsets = new List<StatModifier>();
                }
                StatModifier MentalBreakThreshold = (from StatModifier x in negativ1.statOffsets
                                                     where x.stat != null && x.stat.defName == StatDefOf.MentalBreakThreshold.defName
                                                     select x).FirstOrDefault<StatModifier>();
                if (MentalBreakThreshold == null)
                {
                    MentalBreakThreshold = new StatModifier();
                    MentalBreakThreshold.stat = DefDatabase<StatDef>.GetNamed("MentalBreakThreshold", false);
                    negativ1.statOffsets.Add(MentalBreakThreshold);
                }
                MentalBreakThreshold.value = 0.08f;
                if (ModsConfig.IdeologyActive)
                {
                    if (negativ1.statFactors == null)
                    {
                        negativ1.statFactors = new List<StatModifier>();
                    }
                    StatModifier CertaintyLossFactor = (from StatModifier x in negativ1.statFactors
                                                        where x.stat != null && x.stat.defName == StatDefOf.CertaintyLossFactor.defName
                                                        select x).FirstOrDefault<StatModifier>();
                    if (CertaintyLossFactor == null)
                    {
                        CertaintyLossFactor = new StatModifier();
                        CertaintyLossFactor.stat = DefDatabase<StatDef>.GetNamed("CertaintyLossFactor", false);
                        negativ1.statFactors.Add(CertaintyLossFactor);
                    }
                    CertaintyLossFactor.value = 2f;
                }
                TraitDegreeData negativ2 = (from x in Nerves.degreeDatas
                                            where x.degree == -2
                                            select x).FirstOrDefault<TraitDegreeData>();
                if (negativ2 == null)
                {
                    negativ2 = new TraitDegreeData();
                    negativ2.label = "volatile";
                    negativ2.description = "[PAWN_nameDef] is on a hair-trigger all the time. [PAWN_pronoun] is the first to break in any tough situation.";
                    negativ2.degree = -2;
                }
                if (negativ2.statOffsets == null)
                {
                    negativ2.statOffsets = new List<StatModifier>();
                }
                StatModifier MentalBreakThreshold2 = (from StatModifier x in negativ2.statOffsets
                                                      where x.stat != null && x.stat.defName == StatDefOf.MentalBreakThreshold.defName
                                                      select x).FirstOrDefault<StatModifier>();
                if (MentalBreakThreshold2 == null)
                {
                    MentalBreakThreshold2 = new StatModifier();
                    MentalBreakThreshold2.stat = DefDatabase<StatDef>.GetNamed("MentalBreakThreshold", false);
                    negativ2.statOffsets.Add(MentalBreakThreshold2);
                }
                MentalBreakThreshold2.value = 0.15f;
                if (ModsConfig.IdeologyActive)
                {
                    if (negativ2.statFactors == null)
                    {
                        negativ2.statFactors = new List<StatModifier>();
                    }
                    StatModifier CertaintyLossFactor2 = (from StatModifier x in negativ2.statFactors
                                                         where x.stat != null && x.stat.defName == StatDefOf.CertaintyLossFactor.defName
                                                         select x).FirstOrDefault<StatModifier>();
                    if (CertaintyLossFactor2 == null)
                    {
                        CertaintyLossFactor2 = new StatModifier();
                        CertaintyLossFactor2.stat = DefDatabase<StatDef>.GetNamed("CertaintyLossFactor", false);
                        negativ2.statFactors.Add(CertaintyLossFactor2);
                    }
                    CertaintyLossFactor2.value = 3f;
                }
            }
            // Wimp gets commonality 1, no hostile spawns, PainShockThreshold -0.5, a market value
            // factor offset of -0.15, CertaintyLossFactor 2 under Ideology, and conflicts with
            // Brawler and Masochist.
            TraitDef Wimp = DefDatabase<TraitDef>.GetNamed("Wimp", false);
            if (Wimp != null)
            {
                Traverse trav = Traverse.Create(Wimp);
                trav.Field("commonality").SetValue(1f);
                trav.Field("commonalityFemale").SetValue(-1f);
                Wimp.disableHostilityFromFaction = null;
                Wimp.allowOnHostileSpawn = false;
                // The first degree entry is patched, whatever its degree.
                TraitDegreeData degreeDatum = (from x in Wimp.degreeDatas
                                               select x).FirstOrDefault<TraitDegreeData>();
                if (degreeDatum == null)
                {
                    degreeDatum = new TraitDegreeData();
                    degreeDatum.label = "wimp";
                    degreeDatum.description = "{PAWN_nameDef} is weak and cowardly. Even a little pain will immobilize {PAWN_objective}.";
                }
                if (degreeDatum.statOffsets == null)
                {
                    degreeDatum.statOffsets = new List<StatModifier>();
                }
                StatModifier PainShockThreshold = (from StatModifier x in degreeDatum.statOffsets
                                                   where x.stat != null && x.stat.defName == StatDefOf.PainShockThreshold.defName
                                                   select x).FirstOrDefault<StatModifier>();
                if (PainShockThreshold == null)
                {
                    PainShockThreshold = new StatModifier();
                    PainShockThreshold.stat = DefDatabase<StatDef>.GetNamed("PainShockThreshold", false);
                    degreeDatum.statOffsets.Add(PainShockThreshold);
                }
                PainShockThreshold.value = -0.5f;
                if (ModsConfig.IdeologyActive)
                {
                    if (degreeDatum.statFactors == null)
                    {
                        degreeDatum.statFactors = new List<StatModifier>();
                    }
                    StatModifier CertaintyLossFactor = (from StatModifier x in degreeDatum.statFactors
                                                        where x.stat != null && x.stat.defName == StatDefOf.CertaintyLossFactor.defName
                                                        select x).FirstOrDefault<StatModifier>();
                    if (CertaintyLossFactor == null)
                    {
                        CertaintyLossFactor = new StatModifier();
                        CertaintyLossFactor.stat = DefDatabase<StatDef>.GetNamed("CertaintyLossFactor", false);
                        degreeDatum.statFactors.Add(CertaintyLossFactor);
                    }
                    CertaintyLossFactor.value = 2f;
                }
                degreeDatum.marketValueFactorOffset = -0.15f;
                if (Wimp.conflictingTraits == null)
                {
                    Wimp.conflictingTraits = new List<TraitDef>();
                }
                if (!Wimp.conflictingTraits.Any(x => x.defName == "Brawler") && TraitDefOf.Brawler != null)
                {
                    Wimp.conflictingTraits.Add(TraitDefOf.Brawler);
                }
                if (!Wimp.conflictingTraits.Any(x => x.defName == "Masochist") && TraitDefOf.Masochist != null)
                {
                    Wimp.conflictingTraits.Add(TraitDefOf.Masochist);
                }
            }
            // Psychopath gets commonality 1, hostile spawns allowed, the Morbid meditation focus,
            // and CertaintyLossFactor 0.5 under Ideology.
            TraitDef Psychopath = DefDatabase<TraitDef>.GetNamed("Psychopath", false);
            if (Psychopath != null)
            {
                Traverse trav = Traverse.Create(Psychopath);
                trav.Field("commonality").SetValue(1.0f);
                trav.Field("commonalityFemale").SetValue(-1f);
                Psychopath.disableHostilityFromFaction = null;
                Psychopath.allowOnHostileSpawn = true;

                TraitDegreeData degreeDatum = (from x in Psychopath.degreeDatas
                                               select x).FirstOrDefault<TraitDegreeData>();
                if (degreeDatum == null)
                {
                    degreeDatum = new TraitDegreeData();
                    degreeDatum.label = "psychopath";
                    degreeDatum.description = "{PAWN_nameDef} has no empathy. The suffering of others doesn't bother {PAWN_objective} at all. {PAWN_pronoun} doesn't mind if others are butchered, left unburied, imprisoned, or sold to slavery - unless it affects {PAWN_objective}. {PAWN_pronoun} also feels no mood boost from socializing.";
                }
                if (degreeDatum.allowedMeditationFocusTypes == null)
                {
                    degreeDatum.allowedMeditationFocusTypes = new List<MeditationFocusDef>();
                }
                if (!degreeDatum.allowedMeditationFocusTypes.Any(x => x.defName == "Morbid"))
                {
                    MeditationFocusDef tempMeditation = DefDatabase<MeditationFocusDef>.GetNamed("Morbid", false);
                    if(tempMeditation!= null)
                    {
                        degreeDatum.allowedMeditationFocusTypes.Add(tempMeditation);
                    }
                }

                if (degreeDatum.statFactors == null)
                {
                    degreeDatum.statFactors = new List<StatModifier>();
                }
                if (ModsConfig.IdeologyActive)
                {
                    StatModifier CertaintyLossFactor = (from StatModifier x in degreeDatum.statFactors
                                                        where x.stat != null && x.stat.defName == StatDefOf.CertaintyLossFactor.defName
                                                        select x).FirstOrDefault<StatModifier>();
                    if (CertaintyLossFactor == null)
                    {
                        CertaintyLossFactor = new StatModifier();
                        CertaintyLossFactor.stat = DefDatabase<StatDef>.GetNamed("CertaintyLossFactor", false);
                        degreeDatum.statFactors.Add(CertaintyLossFactor);
                    }
                    CertaintyLossFactor.value = 0.5f;
                }
            }
            // TorturedArtist gets commonality 0.6, a forced Artistic passion, the
            // Inspired_Creativity break inspiration and the Morbid focus, each added only when
            // absent and resolvable.
            TraitDef TortZ = DefDatabase<TraitDef>.GetNamed("TorturedArtist", false);
            if (TortZ != null)
            {
                Traverse trav = Traverse.Create(TortZ);
                trav.Field("commonality").SetValue(0.6f);
                trav.Field("commonalityFemale").SetValue(-1f);
                TortZ.disableHostilityFromFaction = null;
                TortZ.allowOnHostileSpawn = true;

                if (TortZ.forcedPassions == null)
                {
                    TortZ.forcedPassions = new List<SkillDef>();
                }
                if (!TortZ.forcedPassions.Any(x => x.defName == "Artistic") && SkillDefOf.Artistic != null)
                {
                    TortZ.forcedPassions.Add(SkillDefOf.Artistic);
                }

                TraitDegreeData degreeDatum = (from x in TortZ.degreeDatas
                                               select x).FirstOrDefault<TraitDegreeData>();
                if (degreeDatum == null)
                {
                    degreeDatum = new TraitDegreeData();
                    degreeDatum.label = "tortured artist";
                    degreeDatum.description = "{PAWN_nameDef} feels alienated and misunderstood by other human beings. {PAWN_pronoun} will have a constant mood debuff, but gain a chance (50%) to get a creativity inspiration after a mental break.";
                }
                if(degreeDatum.mentalBreakInspirationGainSet == null)
                {
                    degreeDatum.mentalBreakInspirationGainSet = new List<InspirationDef>();
                }
                if (!degreeDatum.mentalBreakInspirationGainSet.Any(x => x.defName == "Inspired_Creativity"))
                {
                    InspirationDef tempInspiration = DefDatabase<InspirationDef>.GetNamed("Inspired_Creativity", false);
                    if(tempInspiration!=null)
                    { 
                        degreeDatum.mentalBreakInspirationGainSet.Add(tempInspiration);
                    }
                }
                if (degreeDatum.allowedMeditationFocusTypes == null)
                {
                    degreeDatum.allowedMeditationFocusTypes = new List<MeditationFocusDef>();
                }
                if (!degreeDatum.allowedMeditationFocusTypes.Any(x => x.defName == "Morbid"))
                {
                    MeditationFocusDef tempMeditation = DefDatabase<MeditationFocusDef>.GetNamed("Morbid", false);
                    if (tempMeditation != null)
                    {
                        degreeDatum.allowedMeditationFocusTypes.Add(tempMeditation);
                    }
                }
            }
            // Turns the tortured artist thought into a permanent, always-active -8 mood that
            // requires TorturedArtist and stays valid while despawned. A stage labelled Tortured
            // artist is reused, else the first stage, else a new one, and its label and mood are
            // then overwritten.
            ThoughtDef tortZMood = DefDatabase<ThoughtDef>.GetNamed("MoodOffsetTorturedArtist", false);
            if (tortZMood != null)
            {
                tortZMood.durationDays = 0f;
                tortZMood.minExpectation = null;
                tortZMood.workerClass = typeof(ThoughtWorker_AlwaysActive);
                tortZMood.validWhileDespawned = true;
                if (tortZMood.requiredTraits == null)
                {
                    tortZMood.requiredTraits = new List<TraitDef>();
                }
                if (!tortZMood.requiredTraits.Any(x => x.defName == "TorturedArtist"))
                {
                    if (TortZ != null)
                    {
                        tortZMood.requiredTraits.Add(TortZ);
                    }
                }
                if (tortZMood.stages == null)
                {
                    tortZMood.stages = new List<ThoughtStage>();
                }
                ThoughtStage tortZStage = tortZMood.stages.Where(x => x.label == "Tortured artist").FirstOrDefault();
                if (tortZStage == null)
                {
                    if (tortZMood.stages.Any(x => x != null))
                    {
                        tortZStage = tortZMood.stages.FirstOrDefault();
                    }
                    else
                    {
                        tortZStage = new ThoughtStage();
                        tortZMood.stages.Add(tortZStage);
                    }
                }
                tortZStage.label = "Tortured artist";
                tortZStage.description = "Natural penalty from 'tortured artist' trait.";
                tortZStage.baseMoodEffect = -8;
            }
        }

        /// <summary>
        /// Draws the whole texture, or a black one if null, fitted into outerRect through the full
        /// overload.
        /// </summary>
        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale = 1f)
        {
            if (tex == null)
            {
                tex = Texture2D.blackTexture;
            }
            DrawTextureFitted(outerRect, tex, scale, new Vector2((float)tex.width, (float)tex.height), new Rect(0f, 0f, 1f, 1f), 0f, null);
        }

        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale, Material mat)
        {
            if (tex == null)
            {
                tex = Texture2D.blackTexture;
            }
            DrawTextureFitted(outerRect, tex, scale, new Vector2((float)tex.width, (float)tex.height), new Rect(0f, 0f, 1f, 1f), 0f, mat);
        }

        /// <summary>
        /// Scales the texture to fit inside outerRect without changing its aspect, then centers it.
        /// Worked: a 200×100 texture in a 100×100 rect has aspect 2, which is not below 1, so
        /// fitScale is 100/200 = 0.5, drawing 100×50 at a y offset of 25. scale then enlarges or
        /// shrinks that fit around the center.
        /// </summary>
        public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale, Vector2 texProportions, Rect texCoords, float angle = 0f, Material mat = null)
        {
            if (tex == null)
            {
                tex = Texture2D.blackTexture;
            }
            // Drawing happens only during repaint events; layout and input passes return here.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }
            Rect rect = new Rect(0f, 0f, texProportions.x, texProportions.y);
            float fitScale = ((rect.width / rect.height < outerRect.width / outerRect.height) ? (outerRect.height / rect.height) : (outerRect.width / rect.width));
            fitScale *= scale;
            rect.width *= fitScale;
            rect.height *= fitScale;
            rect.x = outerRect.x + outerRect.width / 2f - rect.width / 2f;
            rect.y = outerRect.y + outerRect.height / 2f - rect.height / 2f;
            Matrix4x4 matrix = Matrix4x4.identity;
            // Rotation changes GUI.matrix around the fitted rect's center. The saved matrix is
            // restored after drawing so that later GUI is not rotated.
            if (angle != 0f)
            {
                matrix = GUI.matrix;
                UI.RotateAroundPivot(angle, rect.center);
            }
            GenUI.DrawTextureWithMaterial(rect, tex, mat, texCoords);
            if (angle != 0f)
            {
                GUI.matrix = matrix;
            }
        }

        /// <summary>
        /// Marks a pending recapture as done. Then, for a pawn of a non-player faction, it fires a
        /// raid of that faction at the map holding the pawn, entering at the edge cell
        /// SerchBestEntryPosison picks. Afterwards a humanlike, visible, permanent faction left
        /// without a leader gets a new one.
        /// </summary>
        internal static void OperationRecapture(Pawn pawn)
        {

            if (pawn == null || GetMyOwnerOrMe(pawn) == null)
            {
                return;
            }
            // The flags change even when the faction check below ends the method without a raid.
            if (LoserCatalog.loserDictionary.ContainsKey(pawn.thingIDNumber) && LoserCatalog.loserDictionary[pawn.thingIDNumber].readyRecapture)
            {
                LoserCatalog.loserDictionary[pawn.thingIDNumber].readyRecapture = false;
                LoserCatalog.loserDictionary[pawn.thingIDNumber].doneRecapture = true;
            }
            if (pawn.Faction == null || pawn.Faction == Faction.OfPlayer)
            {
                return;
            }
            IncidentParms incidentParms = new IncidentParms();
            incidentParms.controllerPawn = pawn;
            incidentParms.target = GetMyOwnerOrMe(pawn).Map;
            incidentParms.faction = pawn.Faction;
            incidentParms.forced = true;
            incidentParms.sendLetter = false;
            incidentParms.pawnGroups = null;
            // spawnCenter can be IntVec3.Invalid when no edge has a breach path to the pawn.
            incidentParms.spawnCenter = SerchBestEntryPosison(pawn, out incidentParms.spawnRotation);
            incidentParms.generateFightersOnly = true;
            incidentParms.dontUseSingleUseRocketLaunchers = false;
            incidentParms.raidStrategy = KUKKOLO_DefOf.KUKKOLO_ImmediateAttackRecapture;
            incidentParms.raidArrivalMode = KUKKOLO_DefOf.KUKKOLO_EdgeWalkInPlus;
            if (pawn.Faction.ideos != null)
            {
                incidentParms.pawnIdeo = pawn.Faction.ideos.PrimaryIdeo;
            }
            // Candidate kinds are the options and guards of the faction's Combat group makers,
            // plus every fighter kind whose defaultFactionType is this faction; the set drops
            // repeats.
            HashSet<PawnKindDef> pawnKindDefs = new HashSet<PawnKindDef>();
            if (pawn.Faction.def != null)
            {
                if (pawn.Faction.def.pawnGroupMakers != null)
                {
                    foreach (var options in from x in pawn.Faction.def.pawnGroupMakers where x.options != null && x.kindDef != null && x.kindDef.defName == PawnGroupKindDefOf.Combat.defName select x.options)
                    {
                        foreach (var option in options.Where(x => x.kind != null))
                        {
                            pawnKindDefs.Add(option.kind);
                        }
                    }
                    foreach (var guards in from x in pawn.Faction.def.pawnGroupMakers where x.options != null && x.kindDef != null && x.kindDef.defName == PawnGroupKindDefOf.Combat.defName select x.guards)
                    {
                        foreach (var guard in guards.Where(x => x.kind != null))
                        {
                            pawnKindDefs.Add(guard.kind);
                        }
                    }
                }

                foreach (var kind in DefDatabase<PawnKindDef>.AllDefs.Where(x => x.defaultFactionType == pawn.Faction.def && x.isFighter))
                {
                    pawnKindDefs.Add(kind);
                }
            }
            // Shuffled by random keys, then sorted with good breachers first. OrderByDescending is
            // stable, so each group keeps the shuffled order and the pick is a random breacher if
            // any exists.
            System.Random randomFoeForRecapture = new System.Random();
            IEnumerable<PawnKindDef> shuffled = pawnKindDefs.OrderBy(x => randomFoeForRecapture.Next());
            incidentParms.pawnKind = shuffled.OrderByDescending(x => x.isGoodBreacher).FirstOrDefault();
            if (incidentParms.pawnKind == null)
            {
                return;
            }
            // The incident worker executes directly with these parms; the FiringIncident only
            // supplies its def.
            var raidEnemy = new FiringIncident(KUKKOLO_DefOf.KUKKOLO_RaidEnemyForRecapture, null, incidentParms);
            raidEnemy.def.Worker.TryExecute(incidentParms);

            if (pawn.Faction.def != null && !pawn.Faction.IsPlayer && !pawn.Faction.Hidden && !pawn.Faction.temporary && pawn.Faction.def.humanlikeFaction && pawn.Faction.leader == null)
            {
                pawn.Faction.TryGenerateNewLeader();
            }
        }

        /// <summary>
        /// Finds one entry cell per map edge and returns the one whose breach path to the pawn, or
        /// its placed holder, costs least after a penalty for hostile watchers. Each edge is
        /// scanned from the cell in line with the target, then alternately farther out on each
        /// side, and the first cell with a found path ends that scan. spawnRotation faces into the
        /// map. With no path on any edge, the returned cell is IntVec3.Invalid.
        /// </summary>
        internal static IntVec3 SerchBestEntryPosison(Pawn pawn, out Rot4 spawnRotation, int breachRadius = 1)
        {
            if (pawn == null)
            {
                Log.Error("KUKKOLO error in SerchBestEntryPosison : pawn is null");
            }
            Thing thing = GetMyOwnerOrMe(pawn);
            if (thing == null)
            {
                Log.Error("KUKKOLO error in SerchBestEntryPosison : pawn don't have map");
            }

            IntVec3 entrancePos = thing.Position;
            Map map = thing.Map;

            //北方
            IntVec3 cell1 = new IntVec3(entrancePos.x, 0, map.Size.z - 1);
            // i = 0 tries the straight line. Each later pass tries x + i, then x - i, and the loop
            // ends once both sides run past the map.
            int i = 0;
            KUKKOLO_BreachingGrid _breachingGrid1 = new KUKKOLO_BreachingGrid(thing.Map, null);
            PawnPath path1 = null;
            do
            {
                if (i == 0 && cell1.Walkable(map))
                {
                    path1 = _breachingGrid1.CreateBreachPathPlus(cell1, entrancePos, breachRadius, 2, true, map);
                    if (path1.Found)
                    {
                        break;
                    }
                }
                i++;
                if (map.Size.x - 1 >= entrancePos.x + i)
                {
                    cell1.x = entrancePos.x + i;
                    if (cell1.Walkable(map))
                    {
                        path1 = _breachingGrid1.CreateBreachPathPlus(cell1, entrancePos, breachRadius, 2, true, map);
                        if (path1.Found)
                        {
                            break;
                        }
                    }
                    cell1.x = entrancePos.x - i;
                }
                if (entrancePos.x - i >= 0)
                {
                    cell1.x = entrancePos.x - i;
                    if (cell1.Walkable(map))
                    {
                        path1 = _breachingGrid1.CreateBreachPathPlus(cell1, entrancePos, breachRadius, 2, true, map);
                        if (path1.Found)
                        {
                            break;
                        }
                    }
                    cell1.x = entrancePos.x + i;
                }
            }
            while (map.Size.x - 1 >= entrancePos.x + i || entrancePos.x - i >= 0);
            if (path1 == null || !path1.Found)
            {
                cell1 = IntVec3.Invalid;
            }

            //南方
            IntVec3 cell2 = new IntVec3(entrancePos.x, 0, 0);
            i = 0;
            KUKKOLO_BreachingGrid _breachingGrid2 = new KUKKOLO_BreachingGrid(thing.Map, null);
            PawnPath path2 = null;
            do
            {
                if (i == 0 && cell2.Walkable(map))
                {
                    path2 = _breachingGrid2.CreateBreachPathPlus(cell2, entrancePos, breachRadius, 2, true, map);
                    if (path2.Found)
                    {
                        break;
                    }
                }
                i++;
                if (map.Size.x - 1 >= entrancePos.x + i)
                {
                    cell2.x = entrancePos.x + i;
                    if (cell2.Walkable(map))
                    {
                        path2 = _breachingGrid2.CreateBreachPathPlus(cell2, entrancePos, breachRadius, 2, true, map);
                        if (path2.Found)
                        {
                            break;
                        }
                    }
                    cell2.x = entrancePos.x - i;
                }
                if (entrancePos.x - i >= 0)
                {
                    cell2.x = entrancePos.x - i;
                    if (cell2.Walkable(map))
                    {
                        path2 = _breachingGrid2.CreateBreachPathPlus(cell2, entrancePos, breachRadius, 2, true, map);
                        if (path2.Found)
                        {
                            break;
                        }
                    }
                    cell2.x = entrancePos.x + i;
                }
            }
            while (map.Size.x - 1 >= entrancePos.x + i || entrancePos.x - i >= 0);
            if (path2 == null || !path2.Found)
            {
                cell2 = IntVec3.Invalid;
            }

            //西方
            IntVec3 cell3 = new IntVec3(0, 0, entrancePos.z);
            i = 0;
            KUKKOLO_BreachingGrid _breachingGrid3 = new KUKKOLO_BreachingGrid(thing.Map, null);
            PawnPath path3 = null;
            do
            {
                if (i == 0 && cell3.Walkable(map))
                {
                    path3 = _breachingGrid3.CreateBreachPathPlus(cell3, entrancePos, breachRadius, 2, true, map);
                    if (path3.Found)
                    {
                        break;
                    }
                }
                i++;
                if (map.Size.z - 1 >= entrancePos.z + i)
                {
                    cell3.z = entrancePos.z + i;
                    if (cell3.Walkable(map))
                    {
                        path3 = _breachingGrid3.CreateBreachPathPlus(cell3, entrancePos, breachRadius, 2, true, map);
                        if (path3.Found)
                        {
                            break;
                        }
                    }
                    cell3.z = entrancePos.z - i;
                }
                if (entrancePos.z - i >= 0)
                {
                    cell3.z = entrancePos.z - i;
                    if (cell3.Walkable(map))
                    {
                        path3 = _breachingGrid3.CreateBreachPathPlus(cell3, entrancePos, breachRadius, 2, true, map);
                        if (path3.Found)
                        {
                            break;
                        }
                    }
                    cell3.z = entrancePos.z + i;
                }
            }
            while (map.Size.z - 1 >= entrancePos.z + i || entrancePos.z - i >= 0);
            if (path3 == null || !path3.Found)
            {
                cell3 = IntVec3.Invalid;
            }

            //東方
            IntVec3 cell4 = new IntVec3(map.Size.x - 1, 0, entrancePos.z);
            i = 0;
            KUKKOLO_BreachingGrid _breachingGrid4 = new KUKKOLO_BreachingGrid(thing.Map, null);
            PawnPath path4 = null;
            do
            {
                if (i == 0 && cell4.Walkable(map))
                {
                    path4 = _breachingGrid4.CreateBreachPathPlus(cell4, entrancePos, breachRadius, 2, true, map);
                    if (path4.Found)
                    {
                        break;
                    }
                }
                i++;
                if (map.Size.z - 1 >= entrancePos.z + i)
                {
                    cell4.z = entrancePos.z + i;
                    if (cell4.Walkable(map))
                    {
                        path4 = _breachingGrid4.CreateBreachPathPlus(cell4, entrancePos, breachRadius, 2, true, map);
                        if (path4.Found)
                        {
                            break;
                        }
                    }
                    cell4.z = entrancePos.z - i;
                }
                if (entrancePos.z - i >= 0)
                {
                    cell4.z = entrancePos.z - i;
                    if (cell4.Walkable(map))
                    {
                        path4 = _breachingGrid4.CreateBreachPathPlus(cell4, entrancePos, breachRadius, 2, true, map);
                        if (path4.Found)
                        {
                            break;
                        }
                    }
                    cell4.z = entrancePos.z + i;
                }
            }
            while (map.Size.z - 1 >= entrancePos.z + i || entrancePos.z - i >= 0);
            if (path4 == null || !path4.Found)
            {
                cell4 = IntVec3.Invalid;
            }

            // Path internals are read and written by reflection. Without them, or when the pawn
            // has no faction, paths keep their original cost.
            FieldInfo fieldNodes = AccessTools.Field(typeof(PawnPath), "nodes");
            FieldInfo fieldTotalCost = AccessTools.Field(typeof(PawnPath), "totalCostInt");

            //count hostility in radius and increase cost
            float hostilityRadiusSquared = 31 * 31;
            List<Pawn> allPawnsOnTheMap = new List<Pawn>();
            if (map.mapPawns != null && map.mapPawns.AllPawnsSpawned != null)
            {
                allPawnsOnTheMap = map.mapPawns.AllPawnsSpawned.Where(x => x != null && ((x.Faction != pawn.Faction && x.HostileTo(pawn.Faction) && x.kindDef != null && x.kindDef.combatPower > 50f) || (x.RaceProps != null && x.mindState != null && x.mindState.mentalStateHandler != null && x.InAggroMentalState))).ToList();
            }

            List<PawnPath> paths = new List<PawnPath>();
            if (cell1 != IntVec3.Invalid && path1 != null && path1.Found)
            {
                int addCost = 0;
                if (fieldNodes != null && fieldTotalCost != null && pawn.Faction != null)
                {
                    if (fieldNodes.GetValue(path1) is IEnumerable<IntVec3> pathNodes)
                    {
                        List<IntVec3> nodes = new List<IntVec3>(pathNodes);
                        List<IntVec3> calcNodes = new List<IntVec3>();
                        // Only every 15th node is sampled, starting at index 15, so paths of 15
                        // nodes or fewer get no penalty. Each sighting of a sampled node adds 200
                        // for a colonist, 100 with no kindDef, or else combat power with a floor
                        // of 100, divided for animals that have not learned Obedience. The sum is
                        // doubled. Worked: one colonist seeing two sampled nodes adds 2 × 400 =
                        // 800.
                        int samplingCalc = 15;
                        if (nodes.Count() >= samplingCalc + 1)
                        {
                            for (int j = samplingCalc; j < nodes.Count(); j++)
                            {
                                if (j % samplingCalc == 0)
                                {
                                    calcNodes.Add(nodes[j]);
                                }
                            }
                        }
                        if (calcNodes.Any())
                        {
                            foreach (IntVec3 node in calcNodes)
                            {
                                foreach (Pawn watcher in allPawnsOnTheMap)
                                {
                                    if ((watcher.Position - node).LengthHorizontalSquared <= hostilityRadiusSquared && GenSight.LineOfSight(watcher.Position, node, map))
                                    {
                                        if (IsColonist(watcher))
                                        {
                                            addCost += 200;
                                        }
                                        else if (watcher.kindDef == null)
                                        {
                                            addCost += 100;
                                        }
                                        else
                                        {
                                            int animalTrainedDemo = 1;
                                            if (watcher.kindDef.race != null && watcher.kindDef.race.race != null && watcher.kindDef.race.race.Animal && watcher.training != null && !watcher.training.HasLearned(TrainableDefOf.Obedience))
                                            {
                                                animalTrainedDemo = 2;
                                            }
                                            addCost += (int)watcher.kindDef.combatPower < 100 ? 100 / animalTrainedDemo : (int)watcher.kindDef.combatPower / animalTrainedDemo;
                                        }
                                    }
                                }
                            }

                            float totalCost = (float)fieldTotalCost.GetValue(path1);
                            fieldTotalCost.SetValue(path1, totalCost + (addCost * 2));

                        }
                    }
                }
                paths.Add(path1);
            }
            if (cell2 != IntVec3.Invalid && path2 != null && path2.Found)
            {
                int addCost = 0;
                if (fieldNodes != null && fieldTotalCost != null && pawn.Faction != null)
                {
                    if (fieldNodes.GetValue(path2) is IEnumerable<IntVec3> pathNodes)
                    {
                        List<IntVec3> nodes = new List<IntVec3>(pathNodes);
                        List<IntVec3> calcNodes = new List<IntVec3>();
                        int samplingCalc = 15;
                        if (nodes.Count() >= samplingCalc + 1)
                        {
                            for (int j = samplingCalc; j < nodes.Count(); j++)
                            {
                                if (j % samplingCalc == 0)
                                {
                                    calcNodes.Add(nodes[j]);
                                }
                            }
                        }
                        if (calcNodes.Any())
                        {
                            foreach (IntVec3 node in calcNodes)
                            {
                                foreach (Pawn watcher in allPawnsOnTheMap)
                                {
                                    if ((watcher.Position - node).LengthHorizontalSquared <= hostilityRadiusSquared && GenSight.LineOfSight(watcher.Position, node, map))
                                    {
                                        if (IsColonist(watcher))
                                        {
                                            addCost += 200;
                                        }
                                        else if (watcher.kindDef == null)
                                        {
                                            addCost += 100;
                                        }
                                        else
                                        {
                                            int animalTrainedDemo = 1;
                                            if (watcher.kindDef.race != null && watcher.kindDef.race.race != null && watcher.kindDef.race.race.Animal && watcher.training != null && !watcher.training.HasLearned(TrainableDefOf.Obedience))
                                            {
                                                animalTrainedDemo = 3;
                                            }
                                            addCost += (int)watcher.kindDef.combatPower < 100 ? 100 / animalTrainedDemo : (int)watcher.kindDef.combatPower / animalTrainedDemo;
                                        }
                                    }
                                }
                            }

                            float totalCost = (float)fieldTotalCost.GetValue(path2);
                            fieldTotalCost.SetValue(path2, totalCost + (addCost * 2));

                        }
                    }
                }
                paths.Add(path2);
            }
            if (cell3 != IntVec3.Invalid && path3 != null && path3.Found)
            {
                int addCost = 0;
                if (fieldNodes != null && fieldTotalCost != null && pawn.Faction != null)
                {
                    if (fieldNodes.GetValue(path3) is IEnumerable<IntVec3> pathNodes)
                    {
                        List<IntVec3> nodes = new List<IntVec3>(pathNodes);
                        List<IntVec3> calcNodes = new List<IntVec3>();
                        int samplingCalc = 15;
                        if (nodes.Count() >= samplingCalc + 1)
                        {
                            for (int j = samplingCalc; j < nodes.Count(); j++)
                            {
                                if (j % samplingCalc == 0)
                                {
                                    calcNodes.Add(nodes[j]);
                                }
                            }
                        }
                        if (calcNodes.Any())
                        {
                            foreach (IntVec3 node in calcNodes)
                            {
                                foreach (Pawn watcher in allPawnsOnTheMap)
                                {
                                    if ((watcher.Position - node).LengthHorizontalSquared <= hostilityRadiusSquared && GenSight.LineOfSight(watcher.Position, node, map))
                                    {
                                        if (IsColonist(watcher))
                                        {
                                            addCost += 200;
                                        }
                                        else if (watcher.kindDef == null)
                                        {
                                            addCost += 100;
                                        }
                                        else
                                        {
                                            int animalTrainedDemo = 1;
                                            if (watcher.kindDef.race != null && watcher.kindDef.race.race != null && watcher.kindDef.race.race.Animal && watcher.training != null && !watcher.training.HasLearned(TrainableDefOf.Obedience))
                                            {
                                                animalTrainedDemo = 3;
                                            }
                                            addCost += (int)watcher.kindDef.combatPower < 100 ? 100 / animalTrainedDemo : (int)watcher.kindDef.combatPower / animalTrainedDemo;
                                        }
                                    }
                                }
                            }

                            float totalCost = (float)fieldTotalCost.GetValue(path3);
                            fieldTotalCost.SetValue(path3, totalCost + (addCost * 2));

                        }
                    }
                }
                paths.Add(path3);
            }
            if (cell4 != IntVec3.Invalid && path4 != null && path4.Found)
            {
                int addCost = 0;
                if (fieldNodes != null && fieldTotalCost != null && pawn.Faction != null)
                {
                    if (fieldNodes.GetValue(path4) is IEnumerable<IntVec3> pathNodes)
                    {
                        List<IntVec3> nodes = new List<IntVec3>(pathNodes);
                        List<IntVec3> calcNodes = new List<IntVec3>();
                        int samplingCalc = 15;
                        if (nodes.Count() >= samplingCalc + 1)
                        {
                            for (int j = samplingCalc; j < nodes.Count(); j++)
                            {
                                if (j % samplingCalc == 0)
                                {
                                    calcNodes.Add(nodes[j]);
                                }
                            }
                        }
                        if (calcNodes.Any())
                        {
                            foreach (IntVec3 node in calcNodes)
                            {
                                foreach (Pawn watcher in allPawnsOnTheMap)
                                {
                                    if ((watcher.Position - node).LengthHorizontalSquared <= hostilityRadiusSquared && GenSight.LineOfSight(watcher.Position, node, map))
                                    {
                                        if (IsColonist(watcher))
                                        {
                                            addCost += 200;
                                        }
                                        else if (watcher.kindDef == null)
                                        {
                                            addCost += 100;
                                        }
                                        else
                                        {
                                            int animalTrainedDemo = 1;
                                            if (watcher.kindDef.race != null && watcher.kindDef.race.race != null && watcher.kindDef.race.race.Animal && watcher.training != null && !watcher.training.HasLearned(TrainableDefOf.Obedience))
                                            {
                                                animalTrainedDemo = 3;
                                            }
                                            addCost += (int)watcher.kindDef.combatPower < 100 ? 100 / animalTrainedDemo : (int)watcher.kindDef.combatPower / animalTrainedDemo;
                                        }
                                    }
                                }
                            }

                            float totalCost = (float)fieldTotalCost.GetValue(path4);
                            fieldTotalCost.SetValue(path4, totalCost + (addCost * 2));

                        }
                    }
                }
                paths.Add(path4);
            }
            // OrderBy is stable, so equal costs favour north, then south, west and east.
            var cheapestPath = paths.OrderBy(x => x.TotalCost).FirstOrDefault();

            // A north-edge entry faces south into the map, south faces north, and west faces east;
            // the remaining case, east, faces west.
            if (cheapestPath == path1)
            {
                spawnRotation = Rot4.South;
                return cell1;
            }
            else if (cheapestPath == path2)
            {
                spawnRotation = Rot4.North;
                return cell2;
            }
            else if (cheapestPath == path3)
            {
                spawnRotation = Rot4.East;
                return cell3;
            }
            else
            {
                spawnRotation = Rot4.West;
                return cell4;
            }
        }
        /// <summary>
        /// Returns the thing itself when it has a valid position and a map. Otherwise it climbs the
        /// holder chain and returns the first Thing, or ThingComp parent, that is placed on a map.
        /// Returns null when the chain ends without one.
        /// </summary>
        internal static Thing GetMyOwnerOrMe(this Thing thing)
        {
            if (thing == null)
            {
                return null;
            }
            if (thing.Position.IsValid && thing.Map != null)
            {
                return thing;
            }
            IThingHolder holder = thing.ParentHolder;
            if (holder == null)
            {
                return null;
            }
            if (holder is Thing)
            {
                Thing tempThing = (Thing)holder;
                if (tempThing.Position.IsValid && tempThing.Map != null)
                {
                    return tempThing;
                }
            }
            else if (holder is ThingComp)
            {
                ThingComp tempComp = (ThingComp)holder;
                if (tempComp != null)
                {
                    if (tempComp.parent.Position.IsValid && tempComp.parent.Map != null)
                    {
                        return tempComp.parent;
                    }
                }
            }

            return GetParent(holder);
        }
        /// <summary>
        /// Recursive step of the climb. It stops at the first placed Thing or comp parent, or when
        /// a holder has no parent.
        /// </summary>
        private static Thing GetParent(IThingHolder holder)
        {
            IThingHolder parentHolder = holder.ParentHolder;
            if (parentHolder == null)
            {
                return null;
            }
            if (parentHolder is Thing)
            {
                Thing tempThing = (Thing)parentHolder;
                if (tempThing.Position.IsValid && tempThing.Map != null)
                {
                    return tempThing;
                }
            }
            else if (parentHolder is ThingComp)
            {
                ThingComp tempComp = (ThingComp)parentHolder;
                if (tempComp != null)
                {
                    if (tempComp.parent.Position.IsValid && tempComp.parent.Map != null)
                    {
                        return tempComp.parent;
                    }
                }
            }

            return GetParent(parentHolder);
        }

        /// <summary>
        /// Makes a weapon of the given def. With no stuff for a stuff-made def, metallic categories
        /// use Steel and other categories use the first def sharing the def's first category; stuff
        /// is dropped for defs not made from stuff. Quality is set through CompQuality when
        /// present, and null is returned when the result is not a ThingWithComps.
        /// </summary>
        public static ThingWithComps CreateWeapon(ThingDef blueprint, ThingDef stuff = null, QualityCategory quality = QualityCategory.Normal)
        {
            if (blueprint == null)
            {
                return null;
            }
            if (stuff == null && blueprint.MadeFromStuff)
            {
                if (blueprint.stuffCategories != null && blueprint.stuffCategories.Any(x => x.defName == StuffCategoryDefOf.Metallic.defName))
                {
                    stuff = DefDatabase<ThingDef>.AllDefs.Where(x => x.defName == "Steel").FirstOrDefault();
                }
                else if (blueprint.stuffCategories != null && blueprint.stuffCategories.Any())
                {
                    stuff = DefDatabase<ThingDef>.AllDefs.Where(x => x.stuffCategories != null && x.stuffCategories.Any(y => y.defName == blueprint.stuffCategories[0].defName)).FirstOrDefault();
                }
            }
            else if (stuff != null && !blueprint.MadeFromStuff) stuff = null;

            if (ThingMaker.MakeThing(blueprint, stuff) is ThingWithComps thingWithComps)
            {
                IEnumerable<ThingComp> comps = thingWithComps.AllComps;
                if (comps != null)
                {
                    CompQuality quality_Comp = comps.OfType<CompQuality>().FirstOrDefault();
                    quality_Comp?.SetQuality(quality, ArtGenerationContext.Outsider);
                }
                return thingWithComps;
            }

            return null;
        }

        /// <summary>
        /// Tries to reserve the thing for this pawn. If the reservation is blocked, every
        /// reservation on that thing whose claimant belongs to another faction and has a job is
        /// released by clearing that claimant's reservations for the job, and the check is
        /// repeated. Returns false for a null argument or a pawn without a valid position, map or
        /// reservation manager.
        /// </summary>
        internal static bool CanReservePlus(this Pawn pawn, Thing thing, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = false)
        {
            if (thing != null && pawn != null)
            {
                if (pawn.Position.IsValid && pawn.Map != null && pawn.Map.reservationManager != null)
                {
                    if (!pawn.Map.reservationManager.CanReserve(pawn, thing, 1, -1, null, errorOnFailed))
                    {
                        // Walks backwards because clearing reservations can remove entries from
                        // the list being read.
                        for (int a = pawn.Map.reservationManager.ReservationsReadOnly.Count - 1; a >= 0; a--)
                        {
                            if (pawn.Map.reservationManager.ReservationsReadOnly[a].Target != LocalTargetInfo.Invalid)
                            {
                                if (pawn.Map.reservationManager.ReservationsReadOnly[a].Target.Thing == thing && pawn.Map.reservationManager.ReservationsReadOnly[a].Claimant != null && pawn.Map.reservationManager.ReservationsReadOnly[a].Claimant.Faction != pawn.Faction && pawn.Map.reservationManager.ReservationsReadOnly[a].Job != null && pawn.Map.reservationManager.ReservationsReadOnly[a].Claimant != null)
                                {
                                    pawn.Map.reservationManager.ReservationsReadOnly[a].Claimant.ClearReservationsForJob(pawn.Map.reservationManager.ReservationsReadOnly[a].Job);
                                }
                            }
                        }
                    }
                    return pawn.Map.reservationManager.CanReserve(pawn, thing, 1, -1, null, errorOnFailed);
                }
            }
            return false;
        }

        /// <summary>
        /// Collects things of type T nested in a holder. IThingHolder inputs walk the holder and
        /// its holder comps, and a ThingWithComps that is not a holder walks only its holder comps.
        /// Anything else yields nothing, and value types are logged as errors. conditionGetter
        /// filters results, isRootOnly stops descent into matched things, and distinct drops
        /// repeats.
        /// </summary>
        public static IEnumerable<T> GetCorrectNestedThings<T>
            (
                object holder,
                Func<T, bool> conditionGetter = null,
                bool isRootOnly = false,
                bool distinct = true
            ) where T : Thing
        {
            if (holder is IThingHolder iThingHolder)
            {
                return GetCorrectNestedThingsGateA<T>(iThingHolder, conditionGetter, isRootOnly, distinct);
            }
            else if (holder is ThingWithComps thingWithCompsWithIThingHolder)
            {
                return GetCorrectNestedThingsGateB<T>(thingWithCompsWithIThingHolder, conditionGetter, isRootOnly, distinct);
            }
            else
            {
                if (holder.GetType().IsValueType)
                {
                    Log.Error("[quanelin mod] GetCorrectNestedThings method cannot process value types. Please provide an object that implements IThingHolder or ThingWithComps interface.");
                }
                return Enumerable.Empty<T>();
            }
        }

        private static IEnumerable<T> GetCorrectNestedThingsGateA<T>
        (
            IThingHolder holder,
            Func<T, bool> conditionGetter = null,
            bool isRootOnly = false,
            bool distinct = true
        ) where T : Thing
        {
            // Comps are walked here and again inside GetCorrectNestedThingsImpl when the holder is
            // a ThingWithComps, so the same thing can be gathered twice; distinct removes those
            // repeats.
            List<T> things = new List<T>();
            if (holder is ThingWithComps thingWithComps)
            {
                foreach (var comp in thingWithComps.AllComps.Where(x => x is IThingHolder))
                {
                    GetCorrectNestedThingsImpl(comp as IThingHolder, things, conditionGetter, isRootOnly);
                }
            }
            if (holder != null)
            {
                GetCorrectNestedThingsImpl(holder, things, conditionGetter, isRootOnly);
            }
            if (things.Any())
            {
                var enumThings = distinct ? things.Distinct() : things.AsEnumerable();
                foreach (T t in enumThings)
                {
                    yield return t;
                }
            }
            yield break;
        }

        private static IEnumerable<T> GetCorrectNestedThingsGateB<T>
        (
            ThingWithComps thingWithCompsWithIThingHolder,
            Func<T, bool> conditionGetter = null,
            bool isRootOnly = false,
            bool distinct = true
        ) where T : Thing
        {
            if (thingWithCompsWithIThingHolder != null)
            {
                List<T> things = new List<T>();
                foreach (var item in thingWithCompsWithIThingHolder.AllComps.Where(x => x is IThingHolder))
                {
                    GetCorrectNestedThingsImpl(item as IThingHolder, things, conditionGetter, isRootOnly);
                }

                if (things.Any())
                {
                    var enumThings = distinct ? things.Distinct() : things.AsEnumerable();
                    foreach (T t in enumThings)
                    {
                        yield return t;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Adds matching directly held things, then recurses into each matched thing that is itself
        /// a holder or has holder comps, unless isRootOnly is set. The holder's own holder comps
        /// and child holders are always walked, and every recursive call passes isRootOnly false,
        /// so isRootOnly limits only descent into matched things at the top level.
        /// </summary>
        private static void GetCorrectNestedThingsImpl<T>(IThingHolder holder, List<T> things, Func<T, bool> conditionGetter, bool isRootOnly) where T : Thing
        {
            var directThings = holder?.GetDirectlyHeldThings()?.Where(x => x is T && (conditionGetter == null || conditionGetter.Invoke((T)x)));
            if (directThings != null && directThings.Any())
            {
                var castedThings = directThings.Cast<T>();
                things.AddRange(castedThings);

                if (isRootOnly)
                {
                    return;
                }

                var castedThingsThingWithComps = castedThings.Where(x => x is IThingHolder || x is ThingWithComps);
                foreach (var thing in castedThingsThingWithComps)
                {
                    if (thing is IThingHolder itemIThingHolder)
                    {
                        GetCorrectNestedThingsImpl(itemIThingHolder, things, conditionGetter, false);
                    }
                    else if (thing is ThingWithComps itemThingWithComps)
                    {
                        foreach (var comp in itemThingWithComps.AllComps.OfType<IThingHolder>())
                        {
                            GetCorrectNestedThingsImpl(comp, things, conditionGetter, false);
                        }
                    }
                }
            }

            if (holder is ThingWithComps thingWithCompsWithIThingHolder)
            {
                foreach (var comp in thingWithCompsWithIThingHolder.AllComps.Where(x => x is IThingHolder))
                {
                    GetCorrectNestedThingsImpl(comp as IThingHolder, things, conditionGetter, false);
                }
            }

            var childHolders = new List<IThingHolder>();
            holder.GetChildHolders(childHolders);
            if (childHolders != null && childHolders.Any())
            {
                foreach (var childHolder in childHolders)
                {
                    GetCorrectNestedThingsImpl(childHolder, things, conditionGetter, false);
                }
            }
        }

        /// <summary>
        /// Adds an end condition that marks the job incompletable once thing is null or despawned
        /// relative to the actor, and returns the same object for chaining.
        /// </summary>
        internal static T FailOnDespawnedOrNullByThing<T>(this T f, Thing thing) where T : IJobEndable
        {
            f.AddEndCondition(delegate
            {
                return (!ToilFailConditions.DespawnedOrNull(new LocalTargetInfo(thing), f.GetActor())) ? JobCondition.Ongoing : JobCondition.Incompletable;
            });
            return f;
        }
    }
}

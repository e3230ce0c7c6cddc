/*
 * Tracks captured or changed pawns in a static `loserDictionary` keyed by `thingIDNumber`, and
 * drives three timed effects from the game tick. Pawns that are asleep within the erased window
 * get a mote and a rare nightmare that can undo their erased state. Every 10000 ticks, a
 * non-player captive with a strong `KUKKOLO_Crack_Of_Unwaveringly_Loyal` hediff may start a duress
 * quest, and a pending recapture can launch an edge walk-in raid. The dictionaries and ticks are
 * static, so they are reset in the constructor and repaired in `FinalizeInit`. Only
 * `readyRecaptureTick` and `loserDictionary` are saved by `ExposeData`.
 */
using RimWorld;
using RimWorld.Planet;
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;
using Verse.Grammar;
using System;
using System.Collections;

namespace solleTec
{
    [StaticConstructorOnStartup]
    public class LoserCatalog : GameComponent
    {
        /// <summary>
        /// Per-instance guard so the first tick of each component runs the null repair of
        /// `loserDictionary` exactly once.
        /// </summary>
        private bool onlyOnce = false;

        /// <summary>
        /// Static per-race lookups keyed by string, shared with other classes through internal
        /// access; this component neither fills nor clears them, so they persist across games.
        /// </summary>
        internal static List<ThingDef> races;
        internal static System.Collections.Generic.Dictionary<string, HarmonyLib.Traverse> traverseRaceRestrictionDictionary = new Dictionary<string, HarmonyLib.Traverse>();
        internal static System.Collections.Generic.Dictionary<string, HarmonyLib.Traverse> traverseGeneralSettingsDictionary = new Dictionary<string, HarmonyLib.Traverse>();
        internal static System.Collections.Generic.Dictionary<string, List<AlienTraitEntry>> forcedRaceTraitEntriesDictionary = new Dictionary<string, List<AlienTraitEntry>>();
        internal static System.Collections.Generic.Dictionary<string, List<AlienGeneEntry>> raceGenesDictionary = new Dictionary<string, List<AlienGeneEntry>>();
        internal static System.Collections.Generic.Dictionary<string, HarmonyLib.Traverse> traverseReproductionDictionary = new Dictionary<string, HarmonyLib.Traverse>();

        /// <summary>
        /// A fixed list of four names exposed to other classes; nothing in this class reads it.
        /// </summary>
        internal static IEnumerable<string> symptomsGatya = new List<string>() { "Nerves", "Wimp", "Psychopath", "TorturedArtist" };
        /// <summary>
        /// Backing list for `foundingMember`, which is cleared and replaced on every read.
        /// </summary>
        private static List<Pawn> foundingMemberValue = new List<Pawn>();//建国メンバー
        /// <summary>
        /// Length of the inventory cycle in ticks; `checktime` is the offset inside this cycle at
        /// which `Tool.TakeInventory` runs.
        /// </summary>
        private static int checkcycle = 60000;
        private int checktimeValue = 50;
        public int checktime
        {
            get
            {
                // Both accessors clamp the offset into 0..59999: a negative value becomes 0 and
                // 130000 becomes 130000 % 60000 = 10000.
                if (checktimeValue < 0) return 0;
                return (checktimeValue >= checkcycle) ? checktimeValue % checkcycle : checktimeValue;
            }
            set
            {
                if (value < 0) checktimeValue = 0;
                else checktimeValue = (value >= checkcycle) ? value % checkcycle : value;
            }
        }
        /// <summary>
        /// Maps a sleeping pawn's `thingIDNumber` to the mote shown over it; a null or destroyed
        /// entry is replaced on the next 60-tick pass.
        /// </summary>
        private static Dictionary<int, Mote> gunyaaMoteDictionary = new Dictionary<int, Mote>();
        /// <summary>
        /// Zero means no recapture raid is pending; a positive value is the tick from which the
        /// raid window below is measured.
        /// </summary>
        internal static int readyRecaptureTick = 0;
        /// <summary>
        /// Maps `thingIDNumber` to the tick of that pawn's last nightmare, used as a 25000-tick
        /// cooldown; it is not saved, so cooldowns restart after a load.
        /// </summary>
        internal static Dictionary<int, int> nightmareDictionary = new Dictionary<int, int>();
        internal static Dictionary<int, LoserMemo> loserDictionary = new Dictionary<int, LoserMemo>();
        /// <summary>
        /// End of the recapture window, counted in ticks after `readyRecaptureTick`.
        /// </summary>
        private const int readyKeep = 190000;
        public LoserCatalog(Game game)
        {
            // Static state would otherwise carry over from a previously loaded game, so the
            // per-game dictionaries and the recapture tick are replaced here; the race caches are
            // left untouched.
            loserDictionary = new Dictionary<int, LoserMemo>();
            nightmareDictionary = new Dictionary<int, int>();
            gunyaaMoteDictionary = new Dictionary<int, Mote>();
            readyRecaptureTick = 0;
        }
        public override void GameComponentTick()
        {
            base.GameComponentTick();
            if (!onlyOnce)
            {
                onlyOnce = true;
                if (loserDictionary == null)
                {
                    loserDictionary = new Dictionary<int, LoserMemo>();
                }
            }
            // Runs the inventory once per 60000-tick cycle; with the default offset of 50 this
            // happens at ticks 50, 60050, 120050 and so on.
            if (Find.TickManager.TicksGame % checkcycle == checktime)
            {
                Tool.TakeInventory();
            }
            if (Find.TickManager.TicksGame % 60 == 0)
            {
                // Cheap pre-check before scanning every live pawn: at least one memo must still be
                // inside the 180000-tick window after its `erasedtime`.
                if (LoserCatalog.loserDictionary.Values.Any(x => x.erasedtime + 180000 > Find.TickManager.TicksGame))
                {
                    // A sleeper is a tracked pawn that is either still erased or was erased less
                    // than 180000 ticks ago, and whose current job driver reports it asleep.
                    List<Pawn> sleepers = PawnsFinder.AllMapsWorldAndTemporary_Alive.Where(delegate (Pawn x)
                    {
                        if (x != null && loserDictionary.ContainsKey(x.thingIDNumber))
                        {
                            if (loserDictionary[x.thingIDNumber].erased || (loserDictionary[x.thingIDNumber].erasedtime > 0 && (loserDictionary[x.thingIDNumber].erasedtime + 180000 > Find.TickManager.TicksGame)))
                            {
                                if(x.jobs != null && x.jobs.curDriver != null)
                                {
                                    return x.jobs.curDriver.asleep;
                                }
                            }
                        }
                        return false;
                    }).ToList();

                    for (int i = sleepers.Count() - 1; i >= 0; i--)
                    {
                        // Motes are only spawned for pawns on the map the player is viewing; the
                        // nightmare roll below still applies to sleepers on other maps.
                        if (sleepers[i].Map == Current.Game.CurrentMap)
                        {
                            if (!gunyaaMoteDictionary.ContainsKey(sleepers[i].thingIDNumber))
                            {
                                // Spawns a static mote at the pawn and extends its private
                                // `lastMaintainTick` through reflection so it stays alive for its
                                // lifespan. For a lifespan of 2 seconds, the value becomes now +
                                // 120 + 20 ticks.
                                Mote mote = MoteMaker.MakeStaticMote(sleepers[i].TrueCenter(), sleepers[i].Map, KUKKOLO_DefOf.KUKKOLO_Mote_Bestow);
                                FieldInfo fi = AccessTools.Field(typeof(Mote), "lastMaintainTick");
                                if (fi != null && mote != null)
                                {
                                    float ticksToTakeInSeconds = 1f;
                                    if (mote.def.mote != null) ticksToTakeInSeconds = mote.def.mote.Lifespan;
                                    fi.SetValue(mote, Find.TickManager.TicksGame + (int)(ticksToTakeInSeconds * 60f) + 20);
                                }

                                gunyaaMoteDictionary[sleepers[i].thingIDNumber] = mote;
                            }
                            else if (gunyaaMoteDictionary[sleepers[i].thingIDNumber] == null || gunyaaMoteDictionary[sleepers[i].thingIDNumber].Destroyed)
                            {
                                Mote mote = MoteMaker.MakeStaticMote(sleepers[i].TrueCenter(), sleepers[i].Map, KUKKOLO_DefOf.KUKKOLO_Mote_Bestow);
                                FieldInfo fi = AccessTools.Field(typeof(Mote), "lastMaintainTick");
                                if (fi != null && mote != null)
                                {
                                    float ticksToTakeInSeconds = 1f;
                                    if (mote.def.mote != null) ticksToTakeInSeconds = mote.def.mote.Lifespan;
                                    fi.SetValue(mote, Find.TickManager.TicksGame + (int)(ticksToTakeInSeconds * 60f) + 20);
                                }

                                gunyaaMoteDictionary[sleepers[i].thingIDNumber] = mote;
                            }
                        }

                        // With a mean time of 10000 ticks checked over the 60-tick interval, each
                        // sleeper has roughly a 60 in 10000 chance per pass.
                        if (sleepers.Any() && Rand.MTBEventOccurs(10000, 1, 60))
                        {
                            // A pawn can only have another nightmare once more than 25000 ticks
                            // have passed since its last one.
                            if (!nightmareDictionary.ContainsKey(sleepers[i].thingIDNumber) || (nightmareDictionary.ContainsKey(sleepers[i].thingIDNumber) && nightmareDictionary[sleepers[i].thingIDNumber] + (25000) < Find.TickManager.TicksGame))
                            {
                                Hediff hediff = Tool.AddHediff(sleepers[i], Tool.InsomniaDueToNightmare());
                                // Severity lands between 0.6 and 1.0.
                                hediff.Severity = 0.6f + Rand.Range(0f, 0.4f);
                                //refresh
                                if (gunyaaMoteDictionary.ContainsKey(sleepers[i].thingIDNumber) && gunyaaMoteDictionary[sleepers[i].thingIDNumber] != null && !gunyaaMoteDictionary[sleepers[i].thingIDNumber].Destroyed)
                                {
                                    gunyaaMoteDictionary[sleepers[i].thingIDNumber].Destroy(DestroyMode.Vanish);
                                }
                                // A nightmare reverses the erased state: the flag is cleared, then
                                // `Tool.EngraveSymptoms` and `Tool.Remember` are applied to the
                                // pawn in that order.
                                if (loserDictionary[sleepers[i].thingIDNumber].erased)//不幸にも記憶が蘇ってしまった
                                {
                                    loserDictionary[sleepers[i].thingIDNumber].erased = false;
                                    Tool.EngraveSymptoms(sleepers[i]);
                                    Tool.Remember(sleepers[i]);
                                }

                                // Records the tick that the 25000-tick cooldown above is measured
                                // from.
                                nightmareDictionary[sleepers[i].thingIDNumber] = Find.TickManager.TicksGame;
                            }
                        }
                    }
                }
            }

            if (Find.TickManager.TicksGame % 10000 == 0)
            {
                // The duress quest is only considered while some capable memo belongs to a
                // non-player faction and is neither ready for nor done with recapture.
                if (LoserCatalog.loserDictionary.Values.Any(x => x.capable && !x.readyRecapture && !x.doneRecapture && x.faction != null && !x.faction.IsPlayer))
                {
                    // The query is lazy, so it is re-evaluated against the current quest list for
                    // each candidate checked below.
                    IEnumerable<Quest> questsFiltered = Find.QuestManager.QuestsListForReading.Where(y => y != null && y.root == KUKKOLO_DefOf.KUKKOLO_DuressRequest && y.AccepterPawn != null);
                    List<Pawn> deadOrMystery = PawnsFinder.AllMapsWorldAndTemporary_Alive.Where(delegate (Pawn x)
                    {
                        // A candidate is a live, tracked, capable pawn not yet recaptured, in a
                        // non-player faction, with a `KUKKOLO_Crack_Of_Unwaveringly_Loyal` hediff
                        // above 0.33 severity, and not already the accepter of a
                        // `KUKKOLO_DuressRequest` quest.
                        if (x != null && loserDictionary.ContainsKey(x.thingIDNumber) && loserDictionary[x.thingIDNumber].capable && !loserDictionary[x.thingIDNumber].doneRecapture && x.Faction != null && !x.Faction.IsPlayer && x.health != null && x.health.hediffSet != null && x.health.hediffSet.hediffs != null)
                        {
                            // Matches the hediff by `defName` rather than by reference to the def.
                            if (x.health.hediffSet.hediffs.Any(y => y != null && y.def != null && y.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName && y.Severity > 0.33f))//ずっと離れたい
                            {
                                return !questsFiltered.Any(y => y.AccepterPawn == x);
                            }
                        }
                        return false;
                    }).ToList(); //裏切者の候補
                    float duress = 0f;
                    Pawn pawn = null;
                    foreach (Pawn p in deadOrMystery)
                    {
                        // The filter above guarantees that this hediff exists for every candidate.
                        Hediff hediff = p.health.hediffSet.hediffs.Where(x => x != null && x.def != null && x.def.defName == KUKKOLO_DefOf.KUKKOLO_Crack_Of_Unwaveringly_Loyal.defName).FirstOrDefault();
                        // Keeps the candidate with the highest severity; on ties, the first one
                        // found wins.
                        if (duress < hediff.Severity)
                        {
                            duress = hediff.Severity;
                            pawn = p;
                        }
                    }
                    // The strongest severity must exceed 0.4 and beat a random value seeded by the
                    // current tick. For example, a severity of 0.7 starts the quest whenever the
                    // seeded roll is below 0.7.
                    if (pawn != null && duress > 0.4f && duress > Rand.ValueSeeded(Find.TickManager.TicksGame))
                    {
                        KUKKOLO_DuressRequest.StartQuest(pawn);
                    }
                }
                if (readyRecaptureTick > 0)
                {
                    // Looks for a memo flagged ready for recapture whose faction is not the
                    // player's.
                    if (LoserCatalog.loserDictionary.Values.Any(x => x.capable && x.readyRecapture && !x.doneRecapture && x.faction != null && !x.faction.IsPlayer))
                    {
                        int thingIDNumber = 0;
                        // Takes the first matching entry in dictionary order, so only one pawn is
                        // handled per pass.
                        thingIDNumber = loserDictionary.Where(x => x.Value.capable && x.Value.readyRecapture && !x.Value.doneRecapture && x.Value.faction != null && !x.Value.faction.IsPlayer).FirstOrDefault().Key;
                        Pawn pawn = PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Where(x => x.thingIDNumber == thingIDNumber).FirstOrDefault();
                        // The raid only happens while the pawn's faction is hostile to the player.
                        if (pawn != null && pawn.Faction != null && !pawn.Faction.IsPlayer && pawn.Faction.HostileTo(Faction.OfPlayer))
                        {
                            Thing Entity = Tool.GetMyOwnerOrMe(pawn);
                            if (Entity != null)
                            {
                                // 120000 < (readyKeep-10000) : watch group! //戻って来るならちょっと待てよ!
                                if (readyRecaptureTick + 120000 < Find.TickManager.TicksGame && Find.TickManager.TicksGame <= readyRecaptureTick + readyKeep && (readyRecaptureTick + readyKeep - 10000 - Find.TickManager.TicksGame) < Rand.RangeSeeded(0, 60000, Find.TickManager.TicksGame))
                                {
                                    Map map = Entity.Map;
                                    if (map != null)
                                    {
                                        // Cleared before the raid is attempted, so each
                                        // `readyRecaptureTick` yields at most one attempt, even if
                                        // the raid fails.
                                        readyRecaptureTick = 0;
                                        if (map.storyState != null)
                                        {
                                            // Writing the private `lastThreatBigTick` and
                                            // incrementing `numThreatBigs` makes the storyteller
                                            // count this raid as a big threat.
                                            System.Reflection.FieldInfo fi = AccessTools.Field(typeof(StoryState), "lastThreatBigTick");
                                            if (fi != null)
                                            {
                                                fi.SetValue(map.storyState, Find.TickManager.TicksGame);
                                            }
                                        }
                                        if (Find.StoryWatcher != null && Find.StoryWatcher.statsRecord != null)
                                        {
                                            Find.StoryWatcher.statsRecord.numThreatBigs++;
                                        }

                                        IncidentParms incidentParms = new IncidentParms();
                                        incidentParms.target = map;
                                        // Points follow the storyteller's current default for the
                                        // map, scaled by the adaptation factor.
                                        incidentParms.points = StorytellerUtility.DefaultThreatPointsNow(map) * Find.StoryWatcher.watcherAdaptation.TotalThreatPointsFactor;
                                        incidentParms.faction = pawn.Faction;
                                        incidentParms.raidStrategy = RaidStrategyDefOf.ImmediateAttack;
                                        incidentParms.raidArrivalMode = PawnsArrivalModeDefOf.EdgeWalkIn;
                                        if (IncidentDefOf.RaidEnemy != null && IncidentDefOf.RaidEnemy.Worker != null)
                                        {
                                            // If no edge spawn point can be found, the code clears
                                            // edge obstructions and retries until one resolves.
                                            if (PawnsArrivalModeDefOf.EdgeWalkIn != null && PawnsArrivalModeDefOf.EdgeWalkIn.Worker != null && !PawnsArrivalModeDefOf.EdgeWalkIn.Worker.TryResolveRaidSpawnCenter(incidentParms))
                                            {
                                                if (map.listerThings != null && map.listerThings.AllThings != null && map.info != null && map.info.Size != null && map.roofGrid != null)
                                                {
                                                    // These are the highest valid x and z cell indices,
                                                    // used to recognise the border cells.
                                                    int mapwidth = map.info.Size.x - 1;
                                                    int mapheight = map.info.Size.z - 1;
                                                    // Collects things on any border cell whose
                                                    // categories include "Chunks" or "StoneChunks".
                                                    List<Thing> removelist = map.listerThings.AllThings.Where(a => a != null && a.def != null && a.Position != null &&
                                                    a.def.thingCategories != null && (a.Position.x == 0 || a.Position.z == 0 || a.Position.x == mapwidth || a.Position.z == mapheight) &&
                                                     a.def.thingCategories.Any(b => b.defName == "Chunks" || b.defName == "StoneChunks")).ToList();
                                                    // Ordering by fresh GUIDs shuffles the list, so
                                                    // removals are spread along the edges instead of
                                                    // following the map order.
                                                    removelist = removelist.OrderBy(a => Guid.NewGuid()).ToList();
                                                    List<IntVec3> removelist2 = new List<IntVec3>();
                                                    // Scans the bottom and top rows for non-natural
                                                    // roofs; natural roofs are never removed.
                                                    for (int i = 0; i <= mapwidth; i++)
                                                    {
                                                        if (map.roofGrid.Roofed(i, 0))
                                                        {
                                                            RoofDef roofDef = map.roofGrid.RoofAt(i, 0);
                                                            if (roofDef != null && !roofDef.isNatural)
                                                            {
                                                                removelist2.Add(new IntVec3(i, 0, 0));
                                                            }
                                                        }
                                                        if (map.roofGrid.Roofed(i, mapheight))
                                                        {
                                                            RoofDef roofDef = map.roofGrid.RoofAt(i, mapheight);
                                                            if (roofDef != null && !roofDef.isNatural)
                                                            {
                                                                removelist2.Add(new IntVec3(i, 0, mapheight));
                                                            }
                                                        }
                                                    }
                                                    // Scans the left and right columns; corner cells can
                                                    // be listed twice, which makes the second removal of
                                                    // that roof redundant.
                                                    for (int i = 0; i <= mapheight; i++)
                                                    {
                                                        if (map.roofGrid.Roofed(0, i))
                                                        {
                                                            RoofDef roofDef = map.roofGrid.RoofAt(0, i);
                                                            if (roofDef != null && !roofDef.isNatural)
                                                            {
                                                                removelist2.Add(new IntVec3(0, 0, i));
                                                            }
                                                        }
                                                        if (map.roofGrid.Roofed(mapwidth, i))
                                                        {
                                                            RoofDef roofDef = map.roofGrid.RoofAt(mapwidth, i);
                                                            if (roofDef != null && !roofDef.isNatural)
                                                            {
                                                                removelist2.Add(new IntVec3(mapwidth, 0, i));
                                                            }
                                                        }
                                                    }

                                                    removelist2 = removelist2.OrderBy(a => Guid.NewGuid()).ToList();
                                                    // Alternates removing one chunk and one roof per
                                                    // step, re-checking the spawn center after each
                                                    // removal and stopping as soon as it resolves.
                                                    for (int i = 0; i <= Math.Max(removelist2.Count() - 1, removelist.Count() - 1); i++)
                                                    {
                                                        if (i <= removelist.Count() - 1)
                                                        {
                                                            removelist[i].Destroy(DestroyMode.Vanish);
                                                            if (PawnsArrivalModeDefOf.EdgeWalkIn.Worker.TryResolveRaidSpawnCenter(incidentParms))
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        if (i <= removelist2.Count() - 1)
                                                        {
                                                            map.roofGrid.SetRoof(removelist2[i], null);
                                                            if (PawnsArrivalModeDefOf.EdgeWalkIn.Worker.TryResolveRaidSpawnCenter(incidentParms))
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        // Caps the loop at 101 steps, however many
                                                        // obstructions were found.
                                                        if (i == 100)
                                                        {
                                                            break; //予防
                                                        }
                                                    }
                                                }
                                            }
                                            // The raid executes even if no spawn center was
                                            // resolved.
                                            IncidentDefOf.RaidEnemy.Worker.TryExecute(incidentParms);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The dictionaries and ticks are static, so they outlive a single game. They are reset when
        /// the component is created and rebuilt here on every load or new game.
        /// </summary>
        public override void FinalizeInit()
        {
            // Guards against a null dictionary left behind by a load that contained none.
            if (loserDictionary == null)
            {
                loserDictionary = new Dictionary<int, LoserMemo>();
            }
            // Static ticks owned by other classes are reset so that values from a previous game do
            // not leak into this one.
            Patch_CompLaunchable.expirationDate = 0;
            Brainwash.brainwashedTick = 0;

            Tool.TakeInventory();
            // Each live pawn is passed to `Tool.SetUpCrack_Of_Unwaveringly_Loyal` after the
            // inventory has been taken.
            foreach (Pawn pawn in PawnsFinder.AllMapsWorldAndTemporary_Alive)
            {
                Tool.SetUpCrack_Of_Unwaveringly_Loyal(pawn);
            }

            foreach (KeyValuePair<int, LoserMemo> item in loserDictionary.Where(x => x.Value != null))
            {
                if (item.Value.symptoms != null)
                {
                    // Rebuilds each memo's symptoms as a `HashSet` of distinct entries, which
                    // removes duplicates that may have been loaded from the save.
                    item.Value.symptoms = item.Value.symptoms.Distinct().ToHashSet();
                }
            }
        }
        /// <summary>
        /// Returns colonists who have been with the colony nearly as long as the longest-serving
        /// one, plus the Ideology leader and moralist. Each read clears the list that the previous
        /// read returned.
        /// </summary>
        internal static List<Pawn> foundingMember
        {
            get
            {
                foundingMemberValue?.Clear();

                // This needs at least one colonist with records, since `Max` over an empty
                // sequence throws.
                int maxTimeAsColonistOrColonyAnimal = PawnsFinder.AllMapsCaravansAndTravelingTransportPods_Alive_Colonists.Where(x => x.records != null).Max(x => x.records.GetAsInt(RecordDefOf.TimeAsColonistOrColonyAnimal)); //10日前相当で足切
                // The cutoff is the lower of (max − 10 days) and 90% of max. With max = 1,000,000
                // ticks, this is min(400000, 900000) = 400000. Below 600000 ticks, the first term
                // goes negative and every colonist qualifies.
                foundingMemberValue = PawnsFinder.AllMapsCaravansAndTravelingTransportPods_Alive_Colonists.Where(x => x.records != null && x.records.GetAsInt(RecordDefOf.TimeAsColonistOrColonyAnimal) >= Math.Min(maxTimeAsColonistOrColonyAnimal - (10 * GenDate.TicksPerDay), maxTimeAsColonistOrColonyAnimal * 0.9)).ToList();
                // Only when Ideology is active are the chosen holders of the primary ideo's
                // "IdeoRole_Leader" and "IdeoRole_Moralist" roles added, and only if they are not
                // already in the list.
                if (ModsConfig.IdeologyActive && Find.FactionManager != null && Find.FactionManager.OfPlayer != null && Find.FactionManager.OfPlayer.ideos != null && Find.FactionManager.OfPlayer.ideos.PrimaryIdeo != null && Find.FactionManager.OfPlayer.ideos.PrimaryIdeo.RolesListForReading != null)
                {
                    Precept_Role leaderRole = Find.FactionManager.OfPlayer.ideos.PrimaryIdeo.RolesListForReading.Where(x => x != null && x.def != null && x.def.defName == "IdeoRole_Leader").FirstOrDefault();
                    if (leaderRole != null && leaderRole is Precept_RoleSingle)
                    {
                        Pawn pawn = (leaderRole as Precept_RoleSingle).ChosenPawnValue;
                        if (pawn != null && !foundingMemberValue.Contains(pawn))
                        {
                            foundingMemberValue.Add(pawn);
                        }
                    }
                    Precept_Role moralistRole = Find.FactionManager.OfPlayer.ideos.PrimaryIdeo.RolesListForReading.Where(x => x != null && x.def != null && x.def.defName == "IdeoRole_Moralist").FirstOrDefault();
                    if (moralistRole != null && moralistRole is Precept_RoleSingle)
                    {
                        Pawn pawn = (moralistRole as Precept_RoleSingle).ChosenPawnValue;
                        if (pawn != null && !foundingMemberValue.Contains(pawn))
                        {
                            foundingMemberValue.Add(pawn);
                        }
                    }
                }
                return foundingMemberValue;
            }
        }
        public override void ExposeData()
        {
            base.ExposeData();
            // `nightmareDictionary` and the motes are not saved, so they always start empty after
            // a load.
            Scribe_Values.Look<int>(ref readyRecaptureTick, "readyRecaptureTick", 0, false);
            // Keys are saved as plain values and each `LoserMemo` deeply; `keys` and `values` are
            // the working lists that `Scribe_Collections` needs for dictionaries.
            Scribe_Collections.Look(ref LoserCatalog.loserDictionary, "LoserCatalog.loserDictionary", LookMode.Value, LookMode.Deep, ref keys, ref values, true);
        }
        /// <summary>
        /// Scratch buffers used only by the dictionary scribing in `ExposeData`.
        /// </summary>
        private List<int> keys;
        private List<LoserMemo> values;
    }
}

/*
 * Creates and resolves quests built around a single pawn, and keeps per-faction truce and rancor
 * end ticks. StartQuest builds the quest with a goodwill reward and a timer. Surrender completes
 * it and records a truce, or, with dyingCheck and a dying pawn, turns it into a goodwill loss and
 * a rancor entry. Rejection fails the quest and marks its pawn for recapture, and
 * GameComponentTick applies Rejection to quests past their time limit. RancorEffect reads the
 * rancor entries to scale goodwill gains, and both dictionaries are static, cleared by the
 * constructor and filled by ExposeData.
 */
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;

namespace solleTec;

public class KUKKOLO_DuressRequest : GameComponent
{
    /// <summary>
    /// Ticks a quest may stay open after acceptanceTick. It is also the timer part's delay, so the
    /// shown countdown matches the timeout check.
    /// </summary>
    internal static int questtimelimit = 120000;

    /// <summary>
    /// Both dictionaries map faction def names to the tick when the term ends, and are static so
    /// they can be read without the component instance; each new game starts them empty.
    /// </summary>
    internal static Dictionary<string, int> truceTermsDictionary = new();
    internal static Dictionary<string, int> rancorTermsDictionary = new();
    /// <summary>
    /// Scratch lists that Scribe_Collections needs for truceTermsDictionary; keys2/values2 do the
    /// same job for rancorTermsDictionary.
    /// </summary>
    private List<string> keys1;
    private List<int> values1;
    /// <summary>
    /// Length of a rancor entry in ticks; RancorEffect divides the time left by it.
    /// </summary>
    internal const int rancorTerm = 36000000;

    private List<string> keys2;
    private List<int> values2;
    public KUKKOLO_DuressRequest(Game game)
    {
        // On load, this reset runs before ExposeData refills the dictionaries from the save.
        truceTermsDictionary = new();
        rancorTermsDictionary = new();
    }
    internal static void StartQuest(Pawn pawn)
    {
        if (pawn == null) return;

        Quest quest = Quest.MakeRaw();
        quest.name = "KUKKOLO_DuressRequest_label".Translate((pawn.Faction != null && pawn.Faction.def != null) ? pawn.Faction.def.label : "");
        quest.description = "KUKKOLO_DuressRequest_description1".Translate((pawn.Faction != null && pawn.Faction.def != null) ? pawn.Faction.def.label : "") + "KUKKOLO_DuressRequest_description2".Translate((pawn.Name != null) ? pawn.Name.ToStringShort : "Prisoner").Colorize(Color.red) + "KUKKOLO_DuressRequest_description3".Translate((pawn.Name != null) ? pawn.Name.ToStringShort : "Prisoner", Tool.GetpPersonalPronoun(pawn, 3, false));
        // Acceptance is stamped now, so the quest counts as accepted at once and its timeout
        // starts here.
        quest.acceptanceTick = Find.TickManager.TicksGame;
        quest.root = KUKKOLO_DefOf.KUKKOLO_DuressRequest;
        // accepterPawn is set through reflection; without it, Surrender and Arrived skip the
        // quest.
        FieldInfo accepterPawnField = AccessTools.Field(typeof(Quest), "accepterPawn");
        if (accepterPawnField != null)
        {
            accepterPawnField.SetValue(quest, pawn);
        }

        QuestPart_Choice questpart_choice = new QuestPart_Choice();
        QuestPart_Choice.Choice choice = new QuestPart_Choice.Choice();
        var reward = new KUKKOLO_QuestReward();
        reward.faction = pawn.Faction;
        choice.rewards.Add(reward);
        questpart_choice.choices.Add(choice);
        quest.AddPart(questpart_choice);

        // The delay part is enabled through reflection with enableTick now and delayTicks
        // questtimelimit, so its time left runs in step with GameComponentTick's check.
        KUKKOLO_QuestPart_Delay questpart_delay = new KUKKOLO_QuestPart_Delay();
        FieldInfo stateField = AccessTools.Field(typeof(KUKKOLO_QuestPart_Delay), "state");
        if (stateField != null)
        {
            stateField.SetValue(questpart_delay, QuestPartState.Enabled);
        }

        FieldInfo enableTickField = AccessTools.Field(typeof(KUKKOLO_QuestPart_Delay), "enableTick");
        if (enableTickField != null)
        {
            enableTickField.SetValue(questpart_delay, Find.TickManager.TicksGame);
        }
        questpart_delay.delayTicks = KUKKOLO_DuressRequest.questtimelimit;
        quest.AddPart(questpart_delay);

        Find.QuestManager.Add(quest);

        ChoiceLetter letter = LetterMaker.MakeLetter(quest.name, quest.description, LetterDefOf.ThreatBig, pawn.Faction, quest);
        Find.LetterStack.ReceiveLetter(letter, null);
    }
    /// <summary>
    /// Ends a duress quest as a success and sends a release letter, unless dyingCheck finds the
    /// pawn dying; that case becomes a goodwill loss and a rancor entry instead.
    /// </summary>
    internal static void Surrender(Quest quest, bool dyingCheck = false, bool skipTruceTermsDictionaryRegister = false)
    {
        if (quest == null || quest.root == null || quest.root.defName != "KUKKOLO_DuressRequest")
        {
            return;
        }

        // The quest is ended before the pawn and faction checks, so it closes even when those
        // checks return early.
        quest.End(QuestEndOutcome.Success, false);

        if (quest.AccepterPawn == null || quest.AccepterPawn.Faction == null || quest.AccepterPawn.Faction.def == null || quest.AccepterPawn.Faction == Faction.OfPlayer)
        {
            return;
        }
        
        // Takes the first faction in the manager whose def name matches the pawn's faction def, so
        // with several factions of one def, the first listed one is affected.
        var OriginFaction = Find.FactionManager.AllFactionsListForReading.Where(x => x != null && x.def != null && x.def.defName == quest.AccepterPawn.Faction.def.defName).FirstOrDefault();
        if (OriginFaction == null || OriginFaction.def == null)
        {
            return;
        }

        Caravan caravan = (quest.AccepterPawn.ParentHolder as Caravan);
        if (caravan != null && caravan.pawns != null && caravan.ContainsPawn(quest.AccepterPawn))
        {
            caravan.RemovePawn(quest.AccepterPawn);
        }

        if (dyingCheck == true)
        {
            if(ModsConfig.BiotechActive == false || quest.AccepterPawn.genes == null || quest.AccepterPawn.genes.HasGene(GeneDefOf.Deathless) == false)
            {
                // The pawn counts as dying when bleeding would kill it within a day, or when being
                // left at its tile would leave it to die.
                if (HealthUtility.TicksUntilDeathDueToBloodLoss(quest.AccepterPawn) < GenDate.TicksPerDay || PawnBanishUtility.WouldBeLeftToDie(quest.AccepterPawn, quest.AccepterPawn.Tile) == true)
                {
                    // The quest is already ended as a success, so Rejection's state check skips
                    // ending it again and only its recapture marking applies.
                    KUKKOLO_DuressRequest.Rejection(quest);

                    string label = "KUKKOLO_Letter_PrisonerReleased2_label".Translate();
                    string text = "KUKKOLO_Letter_PrisonerReleased2_description".Translate(OriginFaction, Tool.GetpPersonalPronoun(quest.AccepterPawn, 1, true));
                    ChoiceLetter letter = LetterMaker.MakeLetter(label, text, LetterDefOf.NegativeEvent, OriginFaction, quest);
                    Find.LetterStack.ReceiveLetter(letter, null);

                    // A repeat overwrites the rancor end tick rather than adding to it.
                    Faction.OfPlayer.TryAffectGoodwillWith(OriginFaction, -200, true, true, null);

                    // 解放された脱走兵vsプレイヤー勢力確認用容器に登録
                    rancorTermsDictionary[OriginFaction.def.defName] = Find.TickManager.TicksGame + rancorTerm;
                    return;
                }
            }
        }

        

        string label2 = "KUKKOLO_Letter_PrisonerReleased_label".Translate();
        string text2 = null;
        if (caravan == null)
        {
            text2 = "KUKKOLO_Letter_PrisonerReleased_description".Translate(OriginFaction, Tool.GetpPersonalPronoun(quest.AccepterPawn, 1, true));
        }
        else
        {
            text2 = "KUKKOLO_Letter_PrisonerReleased3_description".Translate(OriginFaction, Tool.GetpPersonalPronoun(quest.AccepterPawn, 1, true));
        }
        ChoiceLetter letter2 = LetterMaker.MakeLetter(label2, text2, LetterDefOf.PositiveEvent, OriginFaction, quest);
        Find.LetterStack.ReceiveLetter(letter2, null);

        // 脱走兵送還済み勢力確認用容器に登録
        if (OriginFaction != null && OriginFaction.def != null )
        {
            // Truce ends 1800000 ticks from now; a later surrender replaces the end tick.
            truceTermsDictionary[OriginFaction.def.defName] = Find.TickManager.TicksGame + 1800000;
        }
    }
    /// <summary>
    /// Fails the quest if it is still open, and flags its pawn in LoserCatalog for recapture unless
    /// that pawn's recapture is already done.
    /// </summary>
    internal static void Rejection(Quest quest)
    {
        if (quest == null)
        {
            return;
        }
        if (quest.State == QuestState.Ongoing || quest.State == QuestState.NotYetAccepted) 
        {
            quest.End(QuestEndOutcome.Fail, false);
        }

        if (quest.AccepterPawn != null && LoserCatalog.loserDictionary != null && LoserCatalog.loserDictionary.ContainsKey(quest.AccepterPawn.thingIDNumber) && LoserCatalog.loserDictionary[quest.AccepterPawn.thingIDNumber].doneRecapture == false)
        {
            LoserCatalog.loserDictionary[quest.AccepterPawn.thingIDNumber].readyRecapture = true;
            // The shared tick moves to now only when it is more than 190000 ticks old; e.g. set at
            // 10000, a rejection at 150000 leaves it, one at 250000 moves it.
            if (LoserCatalog.readyRecaptureTick + 190000 < Find.TickManager.TicksGame) LoserCatalog.readyRecaptureTick = Find.TickManager.TicksGame;
        }
    }

    /// <summary>
    /// Returns a goodwill multiplier: 1 unless the change is a gain, playerFaction is the player
    /// and the other faction has a rancor entry.
    /// </summary>
    internal static float RancorEffect(Faction other, int goodwillChange, HistoryEventDef reason, Faction playerFaction)
    {
        float result = 1;
        if ( goodwillChange > 0 && other != null && other.def != null && playerFaction.IsPlayer == true && rancorTermsDictionary.ContainsKey(other.def.defName) == true)
        {
            if (reason == HistoryEventDefOf.GaveGift) //贈答による関係改善値にはボーナスが発生するが、"素行忘れたし許したいけど無理"状態でも効力が強いので弱体化させる。
            {
                // Share of rancorTerm left times 0.01 for gifts, or 0.1 otherwise; with half the
                // term left that gives 0.005 or 0.05. The clamp keeps the share in 0..1, so an
                // entry past its end tick gives 0.
                result = 0.01f * Mathf.Clamp((float)(rancorTermsDictionary[other.def.defName] - Find.TickManager.TicksGame) / rancorTerm, 0, 1);
            }
            else
            {
                result = 0.1f * Mathf.Clamp((float)(rancorTermsDictionary[other.def.defName] - Find.TickManager.TicksGame) / rancorTerm, 0, 1);
            }
        }

        return result;
    }


    public override void GameComponentTick()
    {
        base.GameComponentTick();

        // Quests are only checked every 500 ticks, so a timeout can be noticed up to 500 ticks
        // late.
        if (Find.TickManager.TicksGame % 500 == 0)
        {
            foreach (var quest in Find.QuestManager.QuestsListForReading.Where(x => x != null && x.root != null && x.root.defName == "KUKKOLO_DuressRequest" && (x.State == QuestState.Ongoing || x.State == QuestState.NotYetAccepted)))
            {
                if (quest.acceptanceTick + questtimelimit < Find.TickManager.TicksGame)
                {
                    // Rejection ends the quest as failed, which drops it from this filter, so the
                    // letter is sent once.
                    KUKKOLO_DuressRequest.Rejection(quest);

                    Faction OriginFaction = null;
                    if (quest.AccepterPawn != null)
                    {
                        OriginFaction = quest.AccepterPawn.Faction;
                    }

                    string label = "KUKKOLO_Letter_Breakdown_label".Translate();
                    string text = "KUKKOLO_Letter_Breakdown_description".Translate(OriginFaction, Tool.GetpPersonalPronoun(quest.AccepterPawn, 1, true));

                    ChoiceLetter letter = LetterMaker.MakeLetter(label, text, LetterDefOf.NegativeEvent, OriginFaction, quest);
                    Find.LetterStack.ReceiveLetter(letter, null);
                }
            }
        }
    }

    public override void ExposeData()
    {
        Scribe_Collections.Look(ref truceTermsDictionary, "truceTermsDictionary",LookMode.Value,LookMode.Value,ref keys1, ref values1);
        Scribe_Collections.Look(ref rancorTermsDictionary, "rancorTermsDictionary", LookMode.Value, LookMode.Value, ref keys2, ref values2);
    }
}

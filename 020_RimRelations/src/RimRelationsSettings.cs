/*
 * Holds the mod's persistent options and the settings window that edits them. RimRelationsSettings
 * saves and loads each option through Scribe_Values with the same defaults as its field
 * initializers. RimRelationsMod loads that instance when the mod is constructed and draws
 * checkboxes, sliders and a reset button that write straight into it. Other code reads the options
 * through RimRelationsSettingsUtility, which never returns null.
 */
using UnityEngine;
using Verse;

namespace RimRelations
{
    /// <summary>
    /// Field initializers, the defaults in ExposeData and the reset button all hold the same
    /// values, so a fresh instance, a load with missing keys and a reset give identical settings.
    /// </summary>
    public class RimRelationsSettings : ModSettings
    {
        public bool EnableSabotage = true;
        public bool EnableMoodEffects = true;
        public bool EnableMentorBonus = true;
        public bool EnableProtection = true;
        public bool EnableVanillaOpinionBlend = true;
        public bool EnableSupportRewards = true;
        public bool EnableCombatSupportRewards = true;
        public bool UseClassicRelationsTab = false;
        public bool ShowTalkNotifications = true;
        public bool ShowSocialCircleNotifications = true;
        /// <summary>
        /// Probability from 0 to 1; the settings slider keeps it in that range and shows it as a
        /// rounded percent, so 0.12 is shown as 12.
        /// </summary>
        public float SabotageChance = 0.12f;
        public int SabotageIntervalTicks = 8000;
        /// <summary>
        /// Only values of at least 15000 survive a load, matching the slider's lower bound.
        /// </summary>
        public int UpdateIntervalTicks = 30000;

        /// <summary>
        /// Runs both when saving and when loading; each key string must stay unchanged or saved
        /// values stop being found and fall back to the default.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref EnableSabotage, "enableSabotage", true);
            Scribe_Values.Look(ref EnableMoodEffects, "enableMoodEffects", true);
            Scribe_Values.Look(ref EnableMentorBonus, "enableMentorBonus", true);
            Scribe_Values.Look(ref EnableProtection, "enableProtection", true);
            Scribe_Values.Look(ref EnableVanillaOpinionBlend, "enableVanillaOpinionBlend", true);
            Scribe_Values.Look(ref EnableSupportRewards, "enableSupportRewards", true);
            Scribe_Values.Look(ref EnableCombatSupportRewards, "enableCombatSupportRewards", true);
            Scribe_Values.Look(ref UseClassicRelationsTab, "useClassicRelationsTab", false);
            Scribe_Values.Look(ref ShowTalkNotifications, "showTalkNotifications", true);
            Scribe_Values.Look(ref ShowSocialCircleNotifications, "showSocialCircleNotifications", true);
            Scribe_Values.Look(ref SabotageChance, "sabotageChance", 0.12f);
            Scribe_Values.Look(ref SabotageIntervalTicks, "sabotageIntervalTicks", 8000);
            Scribe_Values.Look(ref UpdateIntervalTicks, "updateIntervalTicks", 30000);
            // A loaded value under 15000 is replaced by the default 30000 rather than raised to
            // 15000, so a saved 10000 comes back as 30000.
            if (UpdateIntervalTicks < 15000)
            {
                UpdateIntervalTicks = 30000;
            }
        }
    }

    public class RimRelationsMod : Mod
    {
        /// <summary>
        /// Shared static instance assigned in the constructor; readers should go through
        /// RimRelationsSettingsUtility, which covers the case where it is still null.
        /// </summary>
        public static RimRelationsSettings Settings;

        public RimRelationsMod(ModContentPack content) : base(content)
        {
            // GetSettings returns the instance RimWorld loads for this mod, so values saved
            // earlier are in place from here on.
            Settings = GetSettings<RimRelationsSettings>();
        }

        public override string SettingsCategory()
        {
            return "RR_RimRelations".Translate();
        }

        /// <summary>
        /// Each control writes into Settings while the window is drawn, so changes apply at once
        /// without a separate apply step.
        /// </summary>
        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listingStandard = new Listing_Standard();
            listingStandard.Begin(inRect);
            listingStandard.CheckboxLabeled("RR_EnableSabotage".Translate(), ref Settings.EnableSabotage, "RR_EnableSabotageTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_EnableMoodEffects".Translate(), ref Settings.EnableMoodEffects, "RR_EnableMoodEffectsTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_EnableMentorBonus".Translate(), ref Settings.EnableMentorBonus, "RR_EnableMentorBonusTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_EnableProtectionBonds".Translate(), ref Settings.EnableProtection, "RR_EnableProtectionBondsTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_BlendWithVanillaOpinion".Translate(), ref Settings.EnableVanillaOpinionBlend, "RR_BlendWithVanillaOpinionTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_EnableSupportRewards".Translate(), ref Settings.EnableSupportRewards, "RR_EnableSupportRewardsTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_EnableCombatSupportRewards".Translate(), ref Settings.EnableCombatSupportRewards, "RR_EnableCombatSupportRewardsTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_UseClassicRelationsTab".Translate(), ref Settings.UseClassicRelationsTab, "RR_UseClassicRelationsTabTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_ShowTalkNotifications".Translate(), ref Settings.ShowTalkNotifications, "RR_ShowTalkNotificationsTooltip".Translate());
            listingStandard.CheckboxLabeled("RR_ShowSocialCircleNotifications".Translate(), ref Settings.ShowSocialCircleNotifications, "RR_ShowSocialCircleNotificationsTooltip".Translate());
            listingStandard.Gap();
            Settings.SabotageChance = listingStandard.SliderLabeled("RR_SabotageChance".Translate(Mathf.RoundToInt(Settings.SabotageChance * 100f).Named("PERCENT")), Settings.SabotageChance, 0f, 1f);
            // The slider returns a float; rounding keeps the interval whole, for example 7999.6
            // becomes 8000.
            Settings.SabotageIntervalTicks = Mathf.RoundToInt(listingStandard.SliderLabeled("RR_SabotageCheckTicks".Translate(Settings.SabotageIntervalTicks.Named("TICKS")), Settings.SabotageIntervalTicks, 1000f, 20000f));
            // The lower bound 15000 matches the check in ExposeData, so a value set here is never
            // discarded on the next load.
            Settings.UpdateIntervalTicks = Mathf.RoundToInt(listingStandard.SliderLabeled("RR_SocialUpdateTicks".Translate(Settings.UpdateIntervalTicks.Named("TICKS")), Settings.UpdateIntervalTicks, 15000f, 60000f));
            listingStandard.Gap();
            // Restores the same values as the field initializers; the sliders show them on the
            // next draw.
            if (listingStandard.ButtonText("RR_ResetToDefaults".Translate()))
            {
                Settings.EnableSabotage = true;
                Settings.EnableMoodEffects = true;
                Settings.EnableMentorBonus = true;
                Settings.EnableProtection = true;
                Settings.EnableVanillaOpinionBlend = true;
                Settings.EnableSupportRewards = true;
                Settings.EnableCombatSupportRewards = true;
                Settings.UseClassicRelationsTab = false;
                Settings.ShowTalkNotifications = true;
                Settings.ShowSocialCircleNotifications = true;
                Settings.SabotageChance = 0.12f;
                Settings.SabotageIntervalTicks = 8000;
                Settings.UpdateIntervalTicks = 30000;
            }
            listingStandard.End();
        }
    }

    public static class RimRelationsSettingsUtility
    {
        public static RimRelationsSettings Settings
        {
            get
            {
                // If the mod constructor has not run yet, a new instance with the initializer
                // defaults is created and stored, so callers never see null; the constructor later
                // replaces it with the loaded instance.
                if (RimRelationsMod.Settings == null)
                {
                    RimRelationsMod.Settings = new RimRelationsSettings();
                }

                return RimRelationsMod.Settings;
            }
        }
    }
}

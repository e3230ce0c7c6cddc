// Stand-in for the host game's TraitDefOf: the core traits the parts name.
using Verse;

namespace RimWorld
{
    [DefOf]
    public static partial class TraitDefOf
    {
        public static TraitDef Abrasive;
        public static TraitDef Beauty;
        public static TraitDef Brawler;
        public static TraitDef Cannibal;
        public static TraitDef DislikesMen;
        public static TraitDef Industriousness;
        public static TraitDef Kind;
        public static TraitDef Masochist;
        public static TraitDef NaturalMood;
        public static TraitDef Nerves;
        public static TraitDef PsychicSensitivity;
        public static TraitDef Psychopath;
        public static TraitDef Pyromaniac;
        public static TraitDef ShootingAccuracy;
        public static TraitDef SpeedOffset;
        public static TraitDef TooSmart;
        public static TraitDef Tough;
        public static TraitDef Transhumanist;
        public static TraitDef Wimp;
        public static TraitDef Bloodlust;
    }
}

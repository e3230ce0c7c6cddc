// Stand-in for the host game's SkillRecord: one pawn's level and xp in one skill.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class SkillRecord
    {
        public Passion passion;
        public bool TotallyDisabled => false;
        public const float XpPerLevel = 1000f;
        private Pawn pawn;
        public SkillDef def;
        public int levelInt;
        public float xpSinceLastLevel;
        public SkillRecord() { }
        public SkillRecord(Pawn pawn, SkillDef def) { this.pawn = pawn; this.def = def; }
        public Pawn Pawn => pawn;
        public int Level { get => levelInt; set => levelInt = value; }

        /// <summary>Adds xp; every full 1000 raises the level by one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Learn(float xp, bool direct = false)
        {
            xpSinceLastLevel += xp;
            while (xpSinceLastLevel >= XpPerLevel) { xpSinceLastLevel -= XpPerLevel; levelInt++; }
        }
    }
}

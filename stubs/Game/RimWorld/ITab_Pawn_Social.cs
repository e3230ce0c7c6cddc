// Stand-in for the host game's pawn tabs (ITab_Pawn_Social, ITab_Pawn_Character).
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class ITab_Pawn_Social : ITab
    {
        public ITab_Pawn_Social() { size = new Vector2(540f, 510f); labelKey = "TabSocial"; }
        /// <summary>
        /// Draws nothing for a selected corpse; RimWorld shows the dead pawn's card.
        /// </summary>
        protected override void FillTab() { if (SelThing is Pawn p) SocialCardUtility.DrawSocialCard(new Rect(0f, 0f, size.x, size.y), p); }
    }

    public partial class ITab_Pawn_Character : ITab
    {
        public ITab_Pawn_Character() { size = new Vector2(600f, 500f); labelKey = "TabCharacter"; }
        protected override void FillTab() { if (SelThing is Pawn p) CharacterCardUtility.DoLeftSection(new Rect(0f, 0f, size.x, size.y), new Rect(0f, 0f, size.x / 2f, size.y), p); }
    }
}

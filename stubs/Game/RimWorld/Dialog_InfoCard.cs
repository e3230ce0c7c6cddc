// Stand-in for the host game's info card dialog (Dialog_InfoCard): shows a def.
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class Dialog_InfoCard : Window
    {
        public Def def;
        public Thing thing;
        public Dialog_InfoCard(Def onlyDef, Precept_ThingStyle precept = null) { def = onlyDef; }
        public Dialog_InfoCard(Thing thing) { this.thing = thing; def = thing?.def; }
        public Faction faction;
        public Dialog_InfoCard(Faction faction) { this.faction = faction; }
        public override void DoWindowContents(Rect inRect) => Widgets.Label(inRect, def?.LabelCap);
    }
}

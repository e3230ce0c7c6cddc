// Stand-in for the host game's Command_VerbOwner: the command of a worn apparel's verb, labelled with its wearer and charges.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public partial class Command_VerbOwner : Command_VerbTarget
    {
        private CompApparelVerbOwner comp;
        public bool requiresAvailableVerb = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Command_VerbOwner(CompApparelVerbOwner comp) { this.comp = comp; }

        public override string Label { [MethodImpl(MethodImplOptions.NoInlining)] get => $"{defaultLabel} ({comp.Wearer?.LabelShort})"; }
        public override string TopRightLabel { [MethodImpl(MethodImplOptions.NoInlining)] get => comp.GizmoExtraLabel; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GroupsWith(Gizmo other) => other is Command_VerbOwner o && o.comp == comp;
    }
}

// Stand-in for the host game's duties (DutyDef, PawnDuty): what a lord tells a pawn to do.
using System;
using RimWorld;

namespace Verse.AI
{
    public partial class DutyDef : Def
    {
        public ThinkNode thinkNode;
        public bool alwaysShowWeapon;
        public LocomotionUrgency locomotion;
    }

    public enum LocomotionUrgency : byte { None, Amble, Walk, Jog, Sprint }

    public partial class PawnDuty : IExposable
    {
        public DutyDef def;
        public LocalTargetInfo focus = LocalTargetInfo.Invalid;
        public LocalTargetInfo focusSecond = LocalTargetInfo.Invalid;
        public float radius = -1f;
        public LocomotionUrgency locomotion;
        public PawnDuty() { }
        public PawnDuty(DutyDef def) { this.def = def; }
        public PawnDuty(DutyDef def, LocalTargetInfo focus, float radius = -1f) : this(def) { this.focus = focus; this.radius = radius; }
        public PawnDuty(DutyDef def, LocalTargetInfo focus, LocalTargetInfo focusSecond, float radius = -1f) : this(def, focus, radius) { this.focusSecond = focusSecond; }
        /// <summary>
        /// ExposeData saves nothing here, unlike RimWorld, which saves the def, focus and radius.
        /// </summary>
        public virtual void ExposeData() { }
    }
}

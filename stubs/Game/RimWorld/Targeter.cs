// Stand-in for the host game's Targeter: aims a targeting source; a left click on the map orders it at the target under the mouse, a right click cancels; either way the finish action runs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public partial class Targeter
    {
        public ITargetingSource targetingSource;
        public List<Pawn> targetingSourceAdditionalPawns = new List<Pawn>();
        private Action actionWhenFinished;
        public bool IsTargeting => targetingSource != null;

        public void BeginTargeting(ITargetingSource source, ITargetingSource parent = null, bool allowNonSelectedTargetingSource = false, Func<LocalTargetInfo, ITargetingSource> nextTargetingSource = null, Action actionWhenFinished = null, bool requiresAvailableVerb = false)
        {
            targetingSource = source;
            targetingSourceAdditionalPawns.Clear();
            this.actionWhenFinished = actionWhenFinished;
        }

        public void StopTargeting()
        {
            Action action = actionWhenFinished;
            targetingSource = null;
            targetingSourceAdditionalPawns.Clear();
            actionWhenFinished = null;
            action?.Invoke();
        }

        public bool IsPawnTargeting(Pawn p) => targetingSource?.GetVerb?.CasterPawn == p || targetingSourceAdditionalPawns.Contains(p);

        /// <summary>A pawn in the cell under the mouse, else the cell.</summary>
        private LocalTargetInfo CurrentTargetUnderMouse(bool mustBeHittableNowIfNotMelee)
        {
            IntVec3 cell = UI.MouseCell();
            Thing pawn = Find.CurrentMap?.mapPawns.AllPawns.FirstOrDefault(p => p.Position == cell);
            return pawn != null ? new LocalTargetInfo(pawn) : new LocalTargetInfo(cell);
        }

        /// <summary>The host's input pass while targeting: a left click orders the source at the target under the mouse, a right click cancels; targeting then stops.</summary>
        public void ProcessInputEvents()
        {
            if (!IsTargeting || Event.current.type != EventType.MouseDown) return;
            if (Event.current.button == 0) targetingSource.OrderForceTarget(CurrentTargetUnderMouse(true));
            else if (Event.current.button != 1) return;
            StopTargeting();
            Event.current.Use();
        }
    }
}

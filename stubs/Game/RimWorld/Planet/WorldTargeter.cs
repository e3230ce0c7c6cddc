// Stand-in for the host game's WorldTargeter: holds the action a chosen world target goes to.
using System;
using UnityEngine;
using Verse;

namespace RimWorld.Planet
{
    public partial class WorldTargeter
    {
        private Func<GlobalTargetInfo, bool> action;
        public bool IsTargeting => action != null;

        public void BeginTargeting(Func<GlobalTargetInfo, bool> action, bool canTargetTiles, Texture2D mouseAttachment = null, bool closeWorldTabWhenFinished = false, Action onUpdate = null, Func<GlobalTargetInfo, string> extraLabelGetter = null, Func<GlobalTargetInfo, bool> canSelectTarget = null)
        {
            this.action = action;
        }
    }
}

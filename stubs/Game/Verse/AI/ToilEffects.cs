// Stand-in for the host game's ToilEffects: an effecter made on the toil's first tick and ticked on its target every tick.
using System;
using UnityEngine;

namespace Verse.AI
{
    public static partial class ToilEffects
    {
        public static Toil WithEffect(this Toil toil, Func<EffecterDef> effecterDefGetter, Func<LocalTargetInfo> effectTargetGetter, Color? overrideColor = null)
        {
            Effecter effecter = null;
            Action tick = toil.tickAction;
            toil.tickAction = () =>
            {
                effecter ??= effecterDefGetter()?.Spawn();
                LocalTargetInfo target = effectTargetGetter();
                effecter?.EffectTick(target.HasThing ? new TargetInfo(target.Thing) : new TargetInfo(target.Cell, toil.actor.Map), new TargetInfo(toil.actor));
                tick?.Invoke();
            };
            return toil;
        }
    }
}

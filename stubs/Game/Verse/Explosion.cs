// Stand-in for the host game's explosion thing (Explosion): a damage type over a radius, started once spawned.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Verse
{
    public partial class Explosion : Thing
    {
        public float radius;
        public DamageDef damType;
        public bool doVisualEffects = true;
        public bool started;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartExplosion(SoundDef explosionSound, List<Thing> ignoredThings)
        {
            started = true;
        }
    }
}

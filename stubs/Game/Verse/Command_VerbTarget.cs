// Stand-in for the host game's Command_VerbTarget: a command that starts targeting with its verb.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Verse
{
    public partial class Command_VerbTarget : Command
    {
        public Verb verb;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ProcessInput(Event ev)
        {
            base.ProcessInput(ev);
            Find.Targeter.BeginTargeting(verb);
        }
    }
}

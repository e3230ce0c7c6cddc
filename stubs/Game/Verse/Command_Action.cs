// Stand-in for the host game's Command_Action: a command that runs its action when clicked.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Verse
{
    public partial class Command_Action : Command
    {
        public Action action;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ProcessInput(Event ev)
        {
            base.ProcessInput(ev);
            action?.Invoke();
        }
    }
}

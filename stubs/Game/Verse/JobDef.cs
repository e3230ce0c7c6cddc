// Stand-in for the host game's JobDef: the def naming a job's driver class.
using System;

namespace Verse
{
    public partial class JobDef : Def
    {
        public Type driverClass;
        public string reportString = "Doing something.";
    }
}

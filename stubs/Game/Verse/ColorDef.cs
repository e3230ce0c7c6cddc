// Stand-in for the host game's colour defs (ColorDef).
using UnityEngine;

namespace Verse
{
    public partial class ColorDef : Def
    {
        public Color color = Color.white;
    }
}

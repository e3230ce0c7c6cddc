// Stand-in for the host game's integer colour (ColorInt), read from defs as (r,g,b[,a]).
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public partial struct ColorInt
    {
        public int r, g, b, a;
        public ColorInt(int r, int g, int b, int a = 255) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color ToColor => new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        public static bool operator ==(ColorInt x, ColorInt y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(ColorInt x, ColorInt y) => !(x == y);
        public override bool Equals(object o) => o is ColorInt c && this == c;
        public override int GetHashCode() => System.HashCode.Combine(r, g, b, a);
        public static ColorInt FromString(string s)
        {
            int[] p = s.Trim().Trim('(', ')').Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new ColorInt(p[0], p[1], p[2], p.Length > 3 ? p[3] : 255);
        }
    }
}

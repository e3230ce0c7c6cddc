// Stand-in for the host game's DefMap: one value per def of a type.
using System.Collections.Generic;

namespace Verse
{
    public partial class DefMap<D, V> : IExposable where D : Def, new() where V : new()
    {
        private Dictionary<D, V> values = new Dictionary<D, V>();
        public V this[D def]
        {
            get { if (!values.TryGetValue(def, out V v)) { v = new V(); values[def] = v; } return v; }
            set => values[def] = value;
        }
        public void ExposeData() { }
    }
}

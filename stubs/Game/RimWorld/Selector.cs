// Stand-in for the host game's selection (Selector): the list of selected objects.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public partial class Selector
    {
        private readonly List<object> selected = new List<object>();
        public List<object> SelectedObjects => selected;
        public List<Pawn> SelectedPawns => selected.OfType<Pawn>().ToList();
        public object SingleSelectedObject => selected.Count == 1 ? selected[0] : null;
        public Thing SingleSelectedThing => SingleSelectedObject as Thing;
        /// <summary>
        /// Ignores both flags and plays no sound, unlike the game's Select.
        /// </summary>
        public void Select(object obj, bool playSound = true, bool forceDesignatorDeselect = true) { if (!selected.Contains(obj)) selected.Add(obj); }
        public void ClearSelection() => selected.Clear();
        public bool IsSelected(object obj) => selected.Contains(obj);
    }
}

// Stand-in for the host game's camera (CameraDriver): the cells in view; the whole current map unless a run sets a view.
namespace Verse
{
    public partial class CameraDriver
    {
        private CellRect? view;
        public CellRect CurrentViewRect
        {
            get => view ?? new CellRect(0, 0, Find.CurrentMap?.Size.x ?? 0, Find.CurrentMap?.Size.z ?? 0);
            set => view = value;
        }
    }
}

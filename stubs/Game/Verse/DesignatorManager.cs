// Stand-in for the host game's DesignatorManager: the selected designator, none in the stand-in.
namespace Verse
{
    public partial class DesignatorManager
    {
        public object SelectedDesignator;
        public void Deselect() => SelectedDesignator = null;
    }
}

// Stand-in for the host game's ReservationLayerDef: a layer of reservations.
namespace Verse.AI
{
    public partial class ReservationLayerDef : Def { }
}

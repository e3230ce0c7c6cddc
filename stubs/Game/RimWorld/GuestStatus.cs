// Stand-in for the host game's GuestStatus: guest, prisoner or slave.
namespace RimWorld
{
    public enum GuestStatus : byte { Guest, Prisoner, Slave }
}

// Stand-in for the host game's InteractionWorker_Insult: one pawn insults another.
namespace RimWorld
{
    public partial class InteractionWorker_Insult : InteractionWorker { }
}

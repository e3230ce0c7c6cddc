// Stand-in for the host game's InteractionWorker_Chitchat: two pawns chat.
namespace RimWorld
{
    public partial class InteractionWorker_Chitchat : InteractionWorker { }
}

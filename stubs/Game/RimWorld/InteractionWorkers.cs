// Stand-in for the host game's interaction workers that the parts tell apart by type name: plain workers.
namespace RimWorld
{
    public partial class InteractionWorker_Insult : InteractionWorker { }
    public partial class InteractionWorker_Slight : InteractionWorker { }
    public partial class InteractionWorker_Chitchat : InteractionWorker { }
    public partial class InteractionWorker_DeepTalk : InteractionWorker { }
    public partial class InteractionWorker_RomanceAttempt : InteractionWorker { }
    public partial class InteractionWorker_Rebuff : InteractionWorker { }
    public partial class InteractionWorker_Breakup : InteractionWorker { }
    public partial class InteractionWorker_Divorce : InteractionWorker { }
}

// Stand-in for the host game's noise modules (ModuleBase).
namespace Verse.Noise
{
    public abstract partial class ModuleBase { }
}

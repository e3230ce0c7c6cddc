// Stand-in for the host game's ITargetingSource: what the targeter aims with.
namespace Verse
{
    public interface ITargetingSource
    {
        Verb GetVerb { get; }
        void OrderForceTarget(LocalTargetInfo target);
    }
}

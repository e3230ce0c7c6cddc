// Stand-in for the host game's ArtGenerationContext: who made a thing whose quality is set.
namespace RimWorld
{
    public enum ArtGenerationContext { Outsider, Colony }
}

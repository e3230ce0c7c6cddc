// Stand-in for the ResearchReinvented mod's recipe extensions: a recipe whose research is unfinished is made as a prototype.
using Verse;

namespace PeteTimesSix.ResearchReinvented.Extensions
{
    public static class RecipeDefExtensions
    {
        public static bool IsAvailableOnlyForPrototyping(RecipeDef def, bool evenIfFinished = true) =>
            def.researchPrerequisite != null && !def.researchPrerequisite.IsFinished;
    }
}

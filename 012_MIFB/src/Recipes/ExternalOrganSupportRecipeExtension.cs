/*
 * Names, per recipe def, the support hediff def its surgery handles.
 */
using Verse;

namespace MIFB.Recipes
{
    public sealed class ExternalOrganSupportRecipeExtension : DefModExtension
    {
        public string supportHediffDefName = string.Empty;
    }
}

/*
 * Loads the hide and show recipe icons once during game startup through
 * StaticConstructorOnStartup, from the mod's texture folder.
 */
using UnityEngine;
using Verse;

namespace BelriRenExpansion;

[StaticConstructorOnStartup]
internal static class BelriRenExpansionTextures
{
    public static readonly Texture2D HideRecipe = ContentFinder<Texture2D>.Get("BelriRenExpansion/HideRecipe");
    public static readonly Texture2D ShowRecipe = ContentFinder<Texture2D>.Get("BelriRenExpansion/ShowRecipe");
}

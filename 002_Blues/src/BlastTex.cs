using UnityEngine;
using Verse;

namespace Blues
{
	/// <summary>
	/// The part's command textures; the part ships no art, so the icon is the host's placeholder for its name.
	/// </summary>
	[StaticConstructorOnStartup]
	public static class BlastTex
	{
		public static readonly Texture2D TO_Cog = ContentFinder<Texture2D>.Get("TO_Cog");
	}
}

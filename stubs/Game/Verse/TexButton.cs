// Stand-in for the host game's button textures (TexButton): blank placeholders by path.
using UnityEngine;

namespace Verse
{
    [StaticConstructorOnStartup]
    public static partial class TexButton
    {
        public static readonly Texture2D Copy = ContentFinder<Texture2D>.Get("UI/Buttons/Copy");
        public static readonly Texture2D Paste = ContentFinder<Texture2D>.Get("UI/Buttons/Paste");
    }
}

// Stand-in for the host game's command icons (TexCommand): blank placeholder textures.
using UnityEngine;

namespace Verse
{
    [StaticConstructorOnStartup]
    public static partial class TexCommand
    {
        public static readonly Texture2D Attack = ContentFinder<Texture2D>.Get("UI/Commands/Attack");
        public static readonly Texture2D ForbidOff = ContentFinder<Texture2D>.Get("UI/Commands/ForbidOff");
    }
}

// Stand-in for the host game's PortraitsCache: one blank portrait texture per pawn and size.
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public static partial class PortraitsCache
    {
        private static readonly Dictionary<(Pawn, Vector2), RenderTexture> cache = new Dictionary<(Pawn, Vector2), RenderTexture>();
        public static RenderTexture Get(Pawn pawn, Vector2 size, Rot4 rotation, Vector3 cameraOffset = default, float cameraZoom = 1f)
        {
            if (!cache.TryGetValue((pawn, size), out RenderTexture tex))
                cache[(pawn, size)] = tex = new RenderTexture((int)size.x, (int)size.y, 24) { name = "Portrait " + pawn.LabelShort };
            return tex;
        }
    }
}

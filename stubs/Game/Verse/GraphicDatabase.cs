// Stand-in for the host game's graphic cache (GraphicDatabase): one graphic per class, path, shader, size and colours.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Verse
{
    public static partial class GraphicDatabase
    {
        private static readonly Dictionary<(Type, string, Shader, Vector2, Color, Color), Graphic> cache = new Dictionary<(Type, string, Shader, Vector2, Color, Color), Graphic>();
        public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color) where T : Graphic, new() =>
            (T)Get(typeof(T), path, shader, drawSize, color, Color.white);
        public static Graphic Get(Type graphicClass, string path, Shader shader, Vector2 drawSize, Color color, Color colorTwo)
        {
            var key = (graphicClass, path, shader, drawSize, color, colorTwo);
            if (!cache.TryGetValue(key, out Graphic g))
            {
                g = (Graphic)Activator.CreateInstance(graphicClass);
                g.Init(path, shader, drawSize, color, colorTwo);
                cache[key] = g;
            }
            return g;
        }
    }
}

/*
 * Plays short yellow glow pulses at screen positions while GlowingYellowHintEnabled is on. PlayAt
 * queues a pulse with progress 0, and Draw advances, paints and removes finished pulses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelriRen
{
    internal class GlowDrawer
    {
        public static int ShowedTimes = 0;
        public static List<(Vector2, float)> ActiveAnimations = new List<(Vector2, float)>();

        public static void Draw()
        {
            if (!Settings.GlowingYellowHintEnabled)
                return;

            for (int i = 0; i < ActiveAnimations.Count; i++)
            {
                Vector2 pos = ActiveAnimations[i].Item1;
                float t = ActiveAnimations[i].Item2;

                // At 0.25 per second, a pulse lasts about four seconds.
                t += Time.deltaTime * 0.25f;

                if (t > 1f)
                {
                    ActiveAnimations.RemoveAt(i);
                    continue;
                }

                // Fades in over the first half and out over the second, so t = 0.25 and t = 0.75
                // both give alpha 0.5.
                float alpha = t <= 0.5f
                    ? t / 0.5f
                    : 1f - (t - 0.5f) / 0.5f;

                GUI.color = Assets.fromHEX(0xFFF884, alpha);
                GUI.DrawTexture(Assets.RectCentered(pos.x, pos.y, 256), Assets.GlowTex);
                GUI.color = Color.white;

                // Atualiza a tupla com o novo valor de t
                ActiveAnimations[i] = (pos, t);
            }
        }

        public static void PlayAt(Vector2 v)
        {
            if (!Settings.GlowingYellowHintEnabled)
                return;

            // Accepts three pulses and then ignores calls while ShowedTimes stays above 2.
            if (ShowedTimes > 2)
                return;

            ActiveAnimations.Add((v, 0f));
            ShowedTimes++;
        }
    }
}

/*
 * Generates pseudo-random numbers with a 32-bit xorshift sequence, seeded once from the clock, and
 * maps each output to floats, ints or bools. All helpers draw from one shared static state, so
 * every call advances the same sequence.
 */
using System;
using Verse;

namespace Blues;

/// <summary>
/// I don't know why I make utilities for basic stuff.
/// </summary>
public static class BlastRand
{
    private const float INVERSE_24BIT = 1f / 0x1000000;
    /// <summary>
    /// Setting the low bit keeps the seed nonzero, since xorshift from zero would output zero
    /// forever.
    /// </summary>
    private static uint state = (uint)DateTime.Now.Ticks | 1;

    private static uint Next()
    {
        uint x = state;
        x ^= x << 13;
        x ^= x >> 17;
        x ^= x << 5;
        state = x;
        return x;
    }


    /// <summary>
    /// The top 24 bits are scaled into [0, 1), so the result never reaches 1.
    /// </summary>
    public static float Unit() => (Next() >> 8) * INVERSE_24BIT;

    public static float Sym() => Unit() * 2f - 1f;

    public static bool Coin() => Chance(0.5f);

    public static float Range(float min, float max) => min + (max - min) * Unit();

    /// <summary>
    /// The max is excluded: Range(0, 3) yields 0, 1 or 2.
    /// </summary>
    public static int Range(int min, int max) => min + (int)((max - min) * Unit());

    public static float InRange(FloatRange range) => range.min + (range.max - range.min) * Unit();

    /// <summary>
    /// The +1 makes the max inclusive here, unlike Range.
    /// </summary>
    public static int InRange(IntRange range) => range.min + (int)((range.max - range.min + 1) * Unit());
    public static bool Chance(float p) => Unit() < p;
}

using Verse;

namespace Blues;

/// <summary>
/// Small helper functions. Currently only fans of the FloatRange and IntRange structs.
/// </summary>
public static class BlastUtils 
{
    /// <summary>Clamps the min to zero and raises the max to the min if they are inverted.</summary>
    public static void RangeClamp(this ref FloatRange range)
    {
        // Min is clamped first so the max comparison uses the corrected min; e.g. (-2, -5) becomes
        // (0, 0).
        if (range.min < 0)
            range.min = 0f;

        if (range.max < range.min)
            range.max = range.min;
    }

    public static void RangeClamp(this ref IntRange range)
    {
        if (range.min < 0)
            range.min = 0;

        if (range.max < range.min)
            range.max = range.min;
    }
}

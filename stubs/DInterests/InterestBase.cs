// Stand-in for the interests mod's base: its learn-rate factor per passion.
using RimWorld;

namespace DInterests
{
    public static class InterestBase
    {
        public static float LearnRateFactor(Passion passion)
        {
            switch (passion)
            {
                case Passion.Minor: return 1f;
                case Passion.Major: return 1.5f;
                default: return 0.35f;
            }
        }
    }
}

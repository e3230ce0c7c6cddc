namespace MIFB.Health
{
    /// <summary>
    /// What a heart-arrest lock waits for: a heart to reappear, or a damaged heart to heal or be
    /// lost.
    /// </summary>
    public enum HeartArrestLockMode
    {
        MissingHeart,
        TraumaticHeart
    }
}

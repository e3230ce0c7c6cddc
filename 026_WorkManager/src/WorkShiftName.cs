/*
 * Defines three shift names, visible only inside this assembly.
 */
namespace WorkManager
{
    internal enum WorkShiftName
    {
        /// <summary>
        /// Implicit values are 0, 1 and 2, so the default value is Morning.
        /// </summary>
        Morning, Afternoon, Night
    }

}

/*
 * Holds a read-only copy of one bond's values, taken from a BondProfile at construction, so API
 * callers can read a bond without holding the live profile.
 */
namespace RimRelations
{
    public class RimRelationsBondSnapshot
    {
        public readonly float Like;
        public readonly float Trust;
        public readonly float Respect;
        public readonly float Anger;
        public readonly float Admiration;
        public readonly float Rivalry;
        public readonly float Protection;
        public readonly string SummaryLabel;
        public readonly string LastMemoryLabel;

        /// <summary>
        /// Several fields are renamed: Like comes from PersonalOpinion, Anger from HiddenResentment
        /// and Admiration from SecretAdmiration. A null profile throws here, but TryGetBond never
        /// passes one.
        /// </summary>
        public RimRelationsBondSnapshot(BondProfile profile)
        {
            Like = profile.PersonalOpinion;
            Trust = profile.Trust;
            Respect = profile.ProfessionalRespect;
            Anger = profile.HiddenResentment;
            Admiration = profile.SecretAdmiration;
            Rivalry = profile.Rivalry;
            Protection = profile.Protection;
            SummaryLabel = profile.SummaryLabel;
            LastMemoryLabel = profile.LastMemoryLabel;
        }
    }
}

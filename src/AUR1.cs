/*
 * Adds the form fields of the first review version and a completeness check to the base record.
 * NotMapped keeps Entity Framework from mapping this type. IsFilled writes one flag per required
 * field into a MandatoryFields object supplied by the caller, then returns AreFilled. IsCompleted
 * also requires that the review is flagged NonAUR or that YouAreThe is positive.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalraLix
{
    [NotMapped]
    public class AUR1 : AUR
    {
        /// <summary>
        /// Each flag starts false and is set only by IsFilled. This lets the caller read afterwards
        /// which required field was empty.
        /// </summary>
        public class MandatoryFields
        {
            public bool LocationIsFilled = false;
            public bool ReasonIsFilled = false;
            public bool FollowUpIsFilled = false;
            public bool TypeIsFilled = false;
            public bool ReviewerNameIsFilled = false;
            public bool ReviewerContactIsFilled = false;
            public bool AdviceIsFilled = false;

            /// <summary>
            /// True only when all seven flags are true.
            /// </summary>
            public virtual bool AreFilled()
            {
                return (
                    LocationIsFilled
                    && ReasonIsFilled
                    && FollowUpIsFilled
                    && TypeIsFilled
                    && ReviewerNameIsFilled
                    && ReviewerContactIsFilled
                    && AdviceIsFilled
                );
            }
        }

        public int YouAreThe { get; set; }

        public bool Agree1 { get; set; }
        public bool Agree2 { get; set; }
        public bool Agree3 { get; set; }
        public bool Agree4 { get; set; }
        public bool Agree5 { get; set; }
        public bool Agree6 { get; set; }

        public string PatientSignature { get; set; }

        //SIGN 2
        public string ReviewerSignature { get; set; }
        public string ReviewerName { get; set; }
        public string ReviewerContact { get; set; }
        public bool RequestFromPatient { get; set; }
        public bool RequestFromHCPRef { get; set; }
        public string RequestFromName { get; set; }

        //SIGN 3

        public bool Outcome1 { get; set; }
        public bool Outcome2 { get; set; }
        public bool Outcome3 { get; set; }
        public bool Outcome4 { get; set; }

        public int CountThis { get; set; }
        public int CountTotal { get; set; }
        public string OtherPersonName { get; set; }
        public string OtherPersonRelationship { get; set; }

        /// <summary>
        /// Only fields of mf are written, so the caller must pass a non-null instance. Each text
        /// field counts as filled when it is neither null nor empty.
        /// </summary>
        public bool IsFilled(ref MandatoryFields mf)
        {
            mf.LocationIsFilled = !String.IsNullOrEmpty(Location);
            mf.ReasonIsFilled = !String.IsNullOrEmpty(Reason);
            mf.FollowUpIsFilled = !String.IsNullOrEmpty(FollowUp);
            // Nullable boxes count only when they are true. Example: TypeColostomy true with the
            // others null gives true. All boxes null and TypeOther "" gives false.
            mf.TypeIsFilled = (TypeIleostomy ?? false) || (TypeColostomy ?? false) || (TypeUrostomy ?? false) || (TypeISC ?? false) || !string.IsNullOrEmpty(TypeOther);
            mf.ReviewerNameIsFilled = !String.IsNullOrEmpty(ReviewerName);
            mf.ReviewerContactIsFilled = !String.IsNullOrEmpty(ReviewerContact);
            mf.AdviceIsFilled = !String.IsNullOrEmpty(Advice);

            return mf.AreFilled();
        }

        /// <summary>
        /// IsFilled runs first, so mf is always updated even when the result is false. Example:
        /// every field filled, NonAUR null and YouAreThe 0 gives false; YouAreThe 1 gives true.
        /// </summary>
        public bool IsCompleted(ref MandatoryFields mf)
        {
            return (IsFilled(ref mf) && ((NonAUR ?? false) || (YouAreThe > 0)));
        }
    }
}

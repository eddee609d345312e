/*
 * Extends the first form with further type boxes, outcomes, irrigation fields and notes. A nested
 * MandatoryFields derives from AUR1's and adds three flags. IsFilled and IsCompleted here take
 * that derived type and hide the AUR1 methods. Which version runs depends on the compile-time type
 * of the object and of the argument. Advice is not required in this version; ClinicalNotes,
 * HelpfulInfo and the irrigation group are required instead.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalraLix
{
    [NotMapped]
    public class AUR2 : AUR1
    {
        public class MandatoryFields : AUR1.MandatoryFields
        {
            public bool ClinicalNotesIsFilled = false;
            public bool HelpfulInfoIsFilled = false;
            public bool PeristeenFieldsIsFilled = false;

            /// <summary>
            /// Declared without override, so this method hides the virtual base method. A call
            /// through an AUR1.MandatoryFields reference runs the base check, which tests
            /// AdviceIsFilled and not these three flags.
            /// </summary>
            public bool AreFilled()
            {
                return (
                    LocationIsFilled
                    && ReasonIsFilled
                    && FollowUpIsFilled
                    && TypeIsFilled
                    && ReviewerNameIsFilled
                    && ReviewerContactIsFilled
                    && ClinicalNotesIsFilled
                    && HelpfulInfoIsFilled
                    && PeristeenFieldsIsFilled
                );
            }
        }

        //TYPE 2

        public bool? TypeIndwelling { get; set; }
        public bool? TypeSheath { get; set; }
        public bool? TypePeristeen { get; set; }

        public bool Outcome5 { get; set; }
        public bool Outcome6 { get; set; }
        public bool Outcome7 { get; set; }
        public string OutcomeOther { get; set; }

        //PERISTEEN

        public bool? IrrigationSupported { get; set; }
        public string IrrigationText { get; set; }

        public string VolumeAir { get; set; }
        public string VolumeWater { get; set; }

        public bool? SplitIrrigationDiscussed { get; set; }
        public bool? Reactions { get; set; }
        public string ReactionsText { get; set; }

        public string Regime { get; set; }

        public string ClinicalNotes { get; set; }
        public string HelpfulInfo { get; set; }

        public bool IsFilled(ref MandatoryFields mf)
        {
            mf.LocationIsFilled = !String.IsNullOrEmpty(Location);
            mf.ReasonIsFilled = !String.IsNullOrEmpty(Reason);
            mf.FollowUpIsFilled = !String.IsNullOrEmpty(FollowUp);
            // Only ISC, Indwelling, Sheath, Peristeen or TypeOther satisfy the type here. The
            // ileostomy, colostomy and urostomy boxes are ignored.
            mf.TypeIsFilled = (TypeISC ?? false) || (TypeIndwelling ?? false) || (TypeSheath ?? false) || (TypePeristeen ?? false) || !string.IsNullOrEmpty(TypeOther);
            mf.ReviewerNameIsFilled = !String.IsNullOrEmpty(ReviewerName);
            mf.ReviewerContactIsFilled = !String.IsNullOrEmpty(ReviewerContact);
            mf.ClinicalNotesIsFilled = !String.IsNullOrEmpty(ClinicalNotes);
            mf.HelpfulInfoIsFilled = !String.IsNullOrEmpty(HelpfulInfo);

            // The irrigation group is required only when IrrigationSupported is true. Null or
            // false leaves the flag true.
            mf.PeristeenFieldsIsFilled = true;
            if (IrrigationSupported ?? false)
            {
                // SplitIrrigationDiscussed must be answered either way, meaning not null. Example:
                // Reactions false needs no ReactionsText. Reactions true needs ReactionsText to be
                // non-empty. Reactions null fails.
                mf.PeristeenFieldsIsFilled = !string.IsNullOrEmpty(VolumeAir) 
                    && !string.IsNullOrEmpty(VolumeWater)
                    && SplitIrrigationDiscussed != null
                    && ((Reactions == false) || ((Reactions ?? false) && !string.IsNullOrEmpty(ReactionsText)))
                    && !string.IsNullOrEmpty(Regime);
            }

            return mf.AreFilled();
        }

        /// <summary>
        /// Same rule as in AUR1, but mf's type selects AUR2.IsFilled and so the nine-flag check.
        /// </summary>
        public bool IsCompleted(ref MandatoryFields mf)
        {
            return (IsFilled(ref mf) && ((NonAUR ?? false) || (YouAreThe > 0)));
        }
    }
}

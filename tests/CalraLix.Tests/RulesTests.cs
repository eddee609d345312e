/*
 * Checks the app's model rules directly, without the server: when AUR1 and AUR2 review forms count
 * as filled or completed, how patient, GP and search names and addresses are put together, how
 * early dates and quantity text are handled, and how a user record is refreshed from the server's
 * copy. Each AUR test starts from a fully filled form and changes one field at a time. It reads
 * the result for each field from a MandatoryFields value that the checks fill through ref.
 */
using System;
using Xunit;

namespace CalraLix.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Sets every field the AUR1 checks require, so clearing one of them shows its own failure;
        /// YouAreThe 1 supplies a role.
        /// </summary>
        static AUR1 FilledAUR1()
        {
            return new AUR1 { Location = "Ward 4", Reason = "Leakage", FollowUp = "Review", TypeColostomy = true, ReviewerName = "Anna", ReviewerContact = "0113", Advice = "COSPA", YouAreThe = 1 };
        }

        /// <summary>
        /// AUR2 counterpart with a sheath type, clinical notes and helpful info, and no advice,
        /// which AUR2 does not require.
        /// </summary>
        static AUR2 FilledAUR2()
        {
            return new AUR2 { Location = "Ward 4", Reason = "Leakage", FollowUp = "Review", TypeSheath = true, ReviewerName = "Beth", ReviewerContact = "0148", ClinicalNotes = "notes", HelpfulInfo = "info", YouAreThe = 2 };
        }

        [Fact]
        public void AUR1_IsCompleted_needs_every_mandatory_field_and_a_role_or_NonAUR()
        {
            // The same flags value is reused; each IsFilled or IsCompleted call overwrites it.
            var mf = new AUR1.MandatoryFields();
            Assert.True(FilledAUR1().IsCompleted(ref mf));

            var aur = FilledAUR1();
            aur.Advice = "";
            Assert.False(aur.IsCompleted(ref mf));
            Assert.False(mf.AdviceIsFilled);
            Assert.True(mf.LocationIsFilled && mf.ReasonIsFilled && mf.TypeIsFilled);

            aur = FilledAUR1();
            // With role 0 every field is still filled, but the form is not complete until NonAUR
            // is set.
            aur.YouAreThe = 0;
            Assert.True(aur.IsFilled(ref mf));
            Assert.False(aur.IsCompleted(ref mf));
            aur.NonAUR = true;
            Assert.True(aur.IsCompleted(ref mf));
        }

        [Fact]
        public void AUR1_and_AUR2_each_count_their_own_patient_types()
        {
            var mf1 = new AUR1.MandatoryFields();
            var aur1 = FilledAUR1();
            aur1.TypeColostomy = false;
            Assert.False(aur1.IsFilled(ref mf1));
            // Free text for another patient type counts as a type for AUR1.
            aur1.TypeOther = "Mucous fistula";
            Assert.True(aur1.IsFilled(ref mf1));

            var mf2 = new AUR2.MandatoryFields();
            var aur2 = FilledAUR2();
            aur2.TypeSheath = false;
            // Colostomy is not one of AUR2's own types, so it leaves TypeIsFilled false; ISC does
            // count.
            aur2.TypeColostomy = true;
            Assert.False(aur2.IsFilled(ref mf2));
            Assert.False(mf2.TypeIsFilled);
            aur2.TypeISC = true;
            Assert.True(aur2.IsFilled(ref mf2));
        }

        [Fact]
        public void AUR2_needs_clinical_notes_helpful_info_and_the_irrigation_details_when_supported()
        {
            var mf = new AUR2.MandatoryFields();
            var aur = FilledAUR2();
            aur.Advice = null; // AUR2 does not ask for advice
            Assert.True(aur.IsCompleted(ref mf));

            aur.HelpfulInfo = "";
            Assert.False(aur.IsFilled(ref mf));
            Assert.False(mf.HelpfulInfoIsFilled);

            aur = FilledAUR2();
            // When irrigation is supported, the air and water volumes, the split-irrigation
            // answer, the regime and the reactions answer are all required.
            aur.IrrigationSupported = true;
            Assert.False(aur.IsFilled(ref mf));
            Assert.False(mf.PeristeenFieldsIsFilled);
            aur.VolumeAir = "2 pumps";
            aur.VolumeWater = "500 ml";
            // An explicit false counts as an answer.
            aur.SplitIrrigationDiscussed = false;
            aur.Regime = "daily";
            aur.Reactions = true;
            Assert.False(aur.IsFilled(ref mf)); // reactions reported without saying which
            aur.ReactionsText = "cramps";
            Assert.True(aur.IsFilled(ref mf));
            // Reactions must be answered: null fails, false passes without text, and true passes
            // only with ReactionsText.
            aur.Reactions = null;
            Assert.False(aur.IsFilled(ref mf));
            aur.Reactions = false;
            Assert.True(aur.IsFilled(ref mf));
        }

        [Fact]
        public void Patient_name_and_GP_address_leave_out_missing_parts()
        {
            // Each part is trimmed, and null or empty parts are skipped, with single spaces
            // between the rest.
            Assert.Equal("Mr Ann", Patient.FullName("Mr", " Ann ", null));
            Assert.Equal("Joan Baker", Patient.FullName(null, "Joan", " Baker"));
            Assert.Equal("Baker", Patient.FullName("", null, "Baker"));

            var p = new Patient { GP_Title = "Dr", GP_LastName = "Ward" };
            // With no practice the GP address is empty and the practice counts as incomplete.
            Assert.Equal("", p.GP_Address);
            Assert.False(p.IsPracticeComplete());
            p.Practice = new Practice { Address1 = "1 Mill Lane", Town = "Leeds", Postcode = "LS1 4AA" };
            Assert.True(p.IsPracticeComplete());
            // Address parts are joined by two spaces; the full form adds the postcode.
            Assert.Equal("1 Mill Lane  Leeds", p.GP_Address);
            Assert.Equal("1 Mill Lane  Leeds  LS1 4AA", p.GP_AddressFull);
            // Unlike FullName, the GP name keeps the gap of the missing first name, giving two
            // spaces.
            Assert.Equal("Dr  Ward", p.GP_Name);
        }

        [Fact]
        public void Dates_before_1753_are_stored_as_null()
        {
            // DateTime.MinValue falls before the cutoff, so the property reads back null.
            var p = new Patient { DateAdmission = DateTime.MinValue };
            Assert.Null(p.DateAdmission);
            p.DateAdmission = new DateTime(1753, 1, 1);
            Assert.Equal(new DateTime(1753, 1, 1), p.DateAdmission);

            // The DateTime2 conversions apply the same cutoff: a later date survives, and the day
            // before the cutoff becomes null.
            DateTime? kept = (DateTime2)new DateTime(2020, 5, 1);
            DateTime? dropped = (DateTime2)new DateTime(1752, 12, 31);
            Assert.Equal(new DateTime(2020, 5, 1), kept);
            Assert.Null(dropped);
            Assert.False(new DateTime2(null).HasValue);
        }

        [Fact]
        public void Product_quantity_text_reads_only_whole_numbers()
        {
            var product = new Product { QuantityRequiredString = "12" };
            Assert.Equal(12, product.QuantityRequired);
            product.QuantityRequiredString = "2.5";
            // Text that is not a whole number gives 0, and the string then reads back as "0"; null
            // also gives 0.
            Assert.Equal(0, product.QuantityRequired);
            Assert.Equal("0", product.QuantityRequiredString);
            product.QuantityRequiredString = null;
            Assert.Equal(0, product.QuantityRequired);
        }

        [Fact]
        public void CopyAllButSignature_refreshes_the_same_user_and_keeps_the_signature()
        {
            var local = new User { ID = 11, Username = "old", Signature = new byte[] { 1 }, SignatureChanged = true };
            var server = new User { ID = 11, Username = "nurse1", Credentials = "abc", Active = true, ProjectID = 2, Signature = null };
            // Same ID: every field is copied and true is returned, but Signature and
            // SignatureChanged keep their local values.
            Assert.True(local.CopyAllButSignature(server));
            Assert.Equal("nurse1", local.Username);
            Assert.Equal(2, local.ProjectID);
            Assert.True(local.Active);
            Assert.Equal(new byte[] { 1 }, local.Signature);
            Assert.True(local.SignatureChanged);

            // A different ID returns false and leaves the local user unchanged.
            Assert.False(local.CopyAllButSignature(new User { ID = 12, Username = "other" }));
            Assert.Equal("nurse1", local.Username);
        }

        [Fact]
        public void SearchResult_name_puts_the_last_name_first()
        {
            // The name is trimmed and written as "Last, First"; with no last name only the first
            // is shown, and with neither it is empty.
            Assert.Equal("Baker, Joan", new SearchResult { FirstName = " Joan", LastName = "Baker " }.Name);
            Assert.Equal("Joan", new SearchResult { FirstName = "Joan" }.Name);
            Assert.Equal("", new SearchResult().Name);
        }
    }
}

using System.Collections.Generic;
using System.Text;
using Microsoft.Reporting.WinForms;
using Xunit;

namespace CalraLix.Tests
{
    /// <summary>
    /// The review forms as GeneratePDF renders them: the embedded RDLC with the DS_AUR, DS_Patient
    /// and DS_Reviewer sources, through the report stand-in.
    /// </summary>
    public class AURFormTests
    {
        static string Render(string form, object aur)
        {
            var report = new LocalReport();
            // A wrong resource name gives a null stream, which LoadReportDefinition rejects with
            // ArgumentNullException.
            report.LoadReportDefinition(typeof(AUR1).Assembly.GetManifestResourceStream(form));
            report.DataSources.Add(new ReportDataSource { Name = "DS_AUR", Value = new List<object> { aur } });
            report.DataSources.Add(new ReportDataSource { Name = "DS_Patient", Value = new List<Patient> { new Patient { FirstName = "Joan", LastName = "Baker" } } });
            // Credentials get a recognisable value so that the assertions can check it never
            // reaches the PDF.
            report.DataSources.Add(new ReportDataSource { Name = "DS_Reviewer", Value = new List<User> { new User { FullName = "Anna Nurse", Credentials = "secret-hash" } } });
            string mimeType, encoding, extension;
            string[] streams;
            Warning[] warnings;
            byte[] pdf = report.Render("PDF", null, out mimeType, out encoding, out extension, out streams, out warnings);
            Assert.Empty(warnings);
            // Render encodes the PDF as Latin-1, so decoding it the same way makes each text line
            // searchable as a plain string.
            return Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
        }

        [Fact]
        public void Both_forms_record_what_the_nurse_ticks_and_the_patient_agrees_to_and_not_the_credentials()
        {
            var aur1 = new AUR1 { TypeUrostomy = true, RequestFromHCPRef = true, RequestFromName = "Dr Hale", Outcome3 = true, CountThis = 2, CountTotal = 5, YouAreThe = 3, Agree4 = true, Email = "joan@example.org", PaperCopy = true, Advice = "Change daily", OtherPersonName = "Sam Baker", OtherPersonRelationship = "Son" };
            string text = Render("CalraLix.AURForm.rdlc", aur1);
            // Each line is wrapped in parentheses as the PDF text operator writes it, and literal
            // parentheses in a label come out escaped. For example, "(Ileostomy: )" expects the
            // label alone because that property is left null or empty.
            foreach (var line in new[] { "(Patient: Joan Baker)", "(Urostomy: True)", "(Ileostomy: )", "(Request from HCP referral: True)", "(Requested by: Dr Hale)", "(Ordering arrangement satisfactory: True)", "(Review: 2 of 5)", "(You are the \\(1 patient, 2 relative, 3 carer\\): 3)", "(Agree 4: True)", "(Email: joan@example.org)", "(Paper copy: True)", "(Advice: Change daily)", "(Nurse: Anna Nurse)", "(Reviewer signature)", "(Other person contacted: Sam Baker)", "(Relationship with patient: Son)" })
                Assert.Contains(line, text);
            Assert.DoesNotContain("secret-hash", text);

            // SplitIrrigationDiscussed is set to false so that the expected "False" is told apart
            // from an unset value, which prints nothing.
            var aur2 = new AUR2 { TypePeristeen = true, Outcome7 = true, IrrigationSupported = true, IrrigationText = "first", VolumeAir = "3", VolumeWater = "500", SplitIrrigationDiscussed = false, Reactions = true, ReactionsText = "cramps", Regime = "daily", CountThis = 1, CountTotal = 1, Agree6 = true, CareProgram = true, OtherPersonName = "Ann Lee", OtherPersonRelationship = "Carer" };
            text = Render("CalraLix.AURForm_BnB.rdlc", aur2);
            foreach (var line in new[] { "(Peristeen: True)", "(Outcome 7: True)", "(Supported with 1st irrigation: True)", "(1st irrigation: first)", "(Volume of air in balloon \\(pumps\\): 3)", "(Volume of water \\(mls\\): 500)", "(Split irrigation discussed: False)", "(Adverse reactions: True)", "(Reactions: cramps)", "(Irrigation regime: daily)", "(Agree 6: True)", "(Care programme: True)", "(Nurse: Anna Nurse)", "(Other person contacted: Ann Lee)", "(Relationship with patient: Carer)" })
                Assert.Contains(line, text);
            Assert.DoesNotContain("secret-hash", text);
        }
    }
}

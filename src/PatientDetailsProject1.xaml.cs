/*
 * Shows one patient's details in a page, with a text block per field; missing dates and genders
 * show as empty text. The patient passed to SetPatient is kept and is the one that UpdateDoctor
 * reads to fill a DoctorDialog. When that dialog is accepted, its handler writes the GP name and
 * practice fields back into the same patient and refreshes the doctor line. It then logs the
 * change and raises DoctorUpdatedEvent, carrying whether the dialog's error label was showing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for PatientDetailsProject1.xaml
    /// </summary>
    public partial class PatientDetailsProject1 : PatientDetailsPage
    {

        /// <summary>
        /// Starts as an empty Patient, so UpdateDoctor and its handler have an object to read and
        /// write even before SetPatient runs.
        /// </summary>
        private Patient p = new Patient();

        public PatientDetailsProject1()
        {
            InitializeComponent();
        }

        public override void SetPatient(Patient p)
        {
            this.p = p;

            textAddress.Text = p.Address;
            textPhone.Text = p.PhoneNumber;
            textMobile.Text = p.MobilePhoneNumber;
            textEmail.Text = p.Email;
            // The escaped slashes print a literal "/" rather than the culture's date separator. A
            // null date shows as empty text, and the other dates below follow the same rule.
            textDOB.Text = p.DateOfBirth==null ? "" : p.DateOfBirth.Value.ToString("dd\\/MM\\/yyyy");
            // A null gender shows as empty text, true shows "M" and false shows "F". The
            // next-of-kin gender uses the same mapping.
            textGender.Text = p.Gender==null ? "" : ((bool)p.Gender ? "M" : "F");
            textMartial.Text = p.MartialStatus;
            textReligion.Text = p.Religion;
            textOccupation.Text = p.Occupation;
            textDeliveringCo.Text = p.DeliveringCompany;

            textNOK.Text = p.NOK_Name;
            textNOKAddress.Text = p.NOK_Address;
            textNOKPhone.Text = p.NOK_Phone;
            textNOKGender.Text = p.NOK_Gender == null ? "" : ((bool)p.NOK_Gender ? "M" : "F");
            textNOKRelationship.Text = p.NOK_Relationship;

            textStoma.Text = p.Stoma;
            textOperationType.Text = p.OperationType;
            textOpDate.Text = p.LastOperationDate==null ? "" : p.LastOperationDate.Value.ToString("dd\\/MM\\/yyyy");
            textOpSurgeon.Text = p.OpSurg;
            textStatus.Text = p.CaseStatus;
            textCategory.Text = p.LastCategory;

            // Puts the name on one line, then the phone and full address in parentheses. A null
            // part concatenates as empty text, so with no phone and no address the second line
            // reads " ()".
            textDoctor.Text = p.GP_Name + Environment.NewLine + p.GP_Phone + " (" + p.GP_AddressFull + ")";

            textConsultant.Text = p.Consultant;
            textInPatient.Text = ((p.InPatientStatus == null) ? "" : p.InPatientStatus.Name);
            textWard.Text = p.HospitalDepartment;
            textDateAdmission.Text = (p.DateAdmission == null) ? "" : ((DateTime)p.DateAdmission).ToString("dd\\/MM\\/yyyy");
            textDateDischarge.Text = (p.DateDischarge == null) ? "" : ((DateTime)p.DateDischarge).ToString("dd\\/MM\\/yyyy");
            textDateReferred.Text = (p.DateReferred == null) ? "" : ((DateTime)p.DateReferred).ToString("dd\\/MM\\/yyyy");
            textRegisteredBy.Text = p.RegisteredBy;
            textMDTNotes.Text = (p.MDT == null) ? "" : ((DateTime)p.MDT).ToString("dd\\/MM\\/yyyy");
        }

        private void UpdateDoctor_Click(object sender, RoutedEventArgs e)
        {
            UpdateDoctor(false);
        }

        /// <summary>
        /// showError only decides whether the dialog's error label is visible. That visibility is
        /// what the accepted handler later reports in its event.
        /// </summary>
        public override void UpdateDoctor(bool showError)
        {
            DoctorDialog dd = new DoctorDialog();
            dd.Accepted += UpdateDoctor_Accepted;

            dd.labelError.Visibility = showError ? Visibility.Visible : Visibility.Collapsed;

            dd.textTitle.Text = p.GP_Title;
            dd.textFirstName.Text = p.GP_FirstName;
            dd.textLastName.Text = p.GP_LastName;

            // Without a Practice, the address fields keep whatever the dialog starts with.
            if (p.Practice != null)
            {
                dd.textAddress1.Text = p.Practice.Address1;
                dd.textAddress2.Text = p.Practice.Address2;
                dd.textTown.Text = p.Practice.Town;
                dd.textCounty.Text = p.Practice.County;
                dd.textPostcode.Text = p.Practice.Postcode;
                dd.textPhone.Text = p.Practice.PhoneNumber;
            }

            // Nothing is written to the patient here; edits reach it only through
            // UpdateDoctor_Accepted.
            App.GetMainWindow().ShowModelessDialog(dd);
        }

        private void UpdateDoctor_Accepted(object sender, EventArgs e)
        {
            // A sender that is not a DoctorDialog is ignored.
            var dd = sender as DoctorDialog;
            if (dd != null)
            {
                p.GP_Title = dd.textTitle.Text;
                p.GP_FirstName = dd.textFirstName.Text;
                p.GP_LastName = dd.textLastName.Text;
                p.Modified = DateTime.Now;

                // A missing Practice is created so that the address fields have somewhere to be
                // stored.
                if (p.Practice == null)
                    p.Practice = new Practice();
                p.Practice.Address1 = dd.textAddress1.Text;
                p.Practice.Address2 = dd.textAddress2.Text;
                p.Practice.Town = dd.textTown.Text;
                p.Practice.County = dd.textCounty.Text;
                p.Practice.Postcode = dd.textPostcode.Text;
                p.Practice.PhoneNumber = dd.textPhone.Text;

                textDoctor.Text = p.GP_Name + Environment.NewLine + p.GP_Phone + " (" + p.GP_AddressFull + ")";

                App.Logger.Info("GP modified: " + textDoctor.Text);

                // The flag is true when the error label is visible at acceptance, as it is after
                // UpdateDoctor(true) unless the dialog itself changes it.
                this.RaiseEvent(new CalraLix.FlaggedEventArgs(DoctorUpdatedEvent, Visibility.Visible == dd.labelError.Visibility));
            }
        }
    }
}

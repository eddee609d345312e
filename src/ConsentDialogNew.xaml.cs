/*
 * Shows a patient consent form in a dialog. SetData fills its labels and checkboxes from a patient
 * record and a review record, and loads the current user's stored PNG signature. The user then
 * picks who they are, ticks agreement boxes, can edit an email address and can draw a signature.
 * The check handlers keep the three role boxes exclusive and enable Save only when a role and at
 * least one agreement are chosen. Save checks the email before accepting the dialog, and Close
 * asks for confirmation before rejecting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for ConsentDialogNew.xaml
    /// </summary>
    public partial class ConsentDialogNew : AURDialog
    {
        static string emailRegex = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";

        /// <summary>
        /// True when any one of the six boxes is ticked; not all of them need to be.
        /// </summary>
        public bool Agree { get { return Agree1 || Agree2 || Agree3 || Agree4 || Agree5 || Agree6; } }
        public bool Agree1 { get { return checkAgree1.IsChecked.GetValueOrDefault(false); } }
        public bool Agree2 { get { return checkAgree2.IsChecked.GetValueOrDefault(false); } }
        public bool Agree3 { get { return checkAgree3.IsChecked.GetValueOrDefault(false); } }
        public bool Agree4 { get { return checkAgree4.IsChecked.GetValueOrDefault(false); } }
        public bool Agree5 { get { return checkAgree5.IsChecked.GetValueOrDefault(false); } }
        public bool Agree6 { get { return checkAgree6.IsChecked.GetValueOrDefault(false); } }
        /// <summary>
        /// Returns 1 for patient, 2 for relative, 3 for carer and 0 when none is ticked. If more
        /// than one box were ticked, the earliest in that order would win.
        /// </summary>
        public int YouAreThe
        {
            get
            {
                if (checkYouArePatient.IsChecked.GetValueOrDefault(false))
                    return 1;
                if (checkYouAreRelative.IsChecked.GetValueOrDefault(false))
                    return 2;
                if (checkYouAreCarer.IsChecked.GetValueOrDefault(false))
                    return 3;
                return 0;
            }
        }

        public ConsentDialogNew()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run after the constructor, because it writes to controls that InitializeComponent
        /// creates.
        /// </summary>
        public void SetData(Patient p, AUR1 aur)
        {
            // The escaped slashes give a literal "/" whatever the current culture's date separator
            // is, so a review date of 3 March 2024 shows as 03/03/2024.
            labelDate.Content = aur.ReviewDate.ToString("dd\\/MM\\/yyyy");
            labelTime.Content = aur.ReviewDate.ToString("HH:mm");

            labelFirstName.Content = String.IsNullOrEmpty(p.Title) ? p.FirstName : String.Format("{0} {1}", p.Title, p.FirstName);
            labelLastName.Content = p.LastName;
            labelDOB.Content = p.DateOfBirth.HasValue ? p.DateOfBirth.Value.ToString("dd\\/MM\\/yyyy") : "";
            labelAddress1.Content = p.Address;
            labelPostcode.Content = p.PostCode;
            labelPhone.Content = p.PhoneNumber;

            lblValidationWhoYouAre.Visibility = Visibility.Hidden;

            // Only the exact text "Patients Home", ignoring case, ticks "as above". Any other
            // location is shown in the first "other" label.
            if (aur.Location.Equals("Patients Home", StringComparison.OrdinalIgnoreCase))
            {
                checkLocationAsAbove.IsChecked = true;
                checkLocationOther.IsChecked = false;
                labelLocationOther1.Content = "";
                labelLocationOther2.Content = "";
            }
            else
            {
                checkLocationAsAbove.IsChecked = false;
                checkLocationOther.IsChecked = true;
                labelLocationOther1.Content = aur.Location;
                labelLocationOther2.Content = "";
            }

            labelCount1.Content = aur.CountThis.ToString();
            labelCount2.Content = aur.CountTotal.ToString();

            labelGPName.Content = p.GP_Name;
            labelGPAddress1.Content = p.GP_Address;
            labelGPPostcode.Content = p.GP_PostCode;

            checkIleostomy.IsChecked = aur.TypeIleostomy;
            checkColostomy.IsChecked = aur.TypeColostomy;
            checkUrostomy.IsChecked = aur.TypeUrostomy;
            checkISC.IsChecked = aur.TypeISC;
            // The other-type box is ticked whenever free text for it exists.
            checkStomaOther.IsChecked = !String.IsNullOrEmpty(aur.TypeOther);
            labelStomaOther.Content = aur.TypeOther;

            labelReason1.Content = aur.Reason;

            labelAdvice2.Text = aur.Advice;
            labelFollowUp.Content = aur.FollowUp;

            checkOutcome1.IsChecked = aur.Outcome1;
            checkOutcome2.IsChecked = aur.Outcome2;
            checkOutcome3.IsChecked = aur.Outcome3;
            checkOutcome4.IsChecked = aur.Outcome4;

            checkRequestFromPatient.IsChecked = aur.RequestFromPatient;
            checkRequestFromHCPRef.IsChecked = aur.RequestFromHCPRef;
            labelRequestFromName.Content = aur.RequestFromName;

            labelOtherPersonName.Content = aur.OtherPersonName;
            labelOtherPersonRelationship.Content = aur.OtherPersonRelationship;

            labelReviewerName.Content = aur.ReviewerName;
            labelReviewerContact.Content = aur.ReviewerContact;

            textEmail.Text = p.Email;
            // Starts ticked each time the form is filled, regardless of the records.
            checkCareProgram.IsChecked = true;

            if (App.CurrentUser.Signature != null)
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(App.CurrentUser.Signature))
                {
                    // OnLoad reads all pixels at once, so the frame stays usable after the using
                    // block disposes the stream.
                    PngBitmapDecoder d = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    if (d.Frames.Count() > 0)
                    {
                        var f = d.Frames.First();
                        f.Freeze(); // make it cross thread
                        imageReviewerSign.Source = f;
                    }
                }
            }

            // Scroll to the top
            scroll1.ScrollToTop();
        }

        /// <summary>
        /// Setting the other two boxes to false raises their Unchecked events, which recompute the
        /// Save state again. It also clears any earlier "who you are" warning.
        /// </summary>
        private void checkYouAre_Checked(object sender, RoutedEventArgs e)
        {
            checkYouArePatient.IsChecked = sender == checkYouArePatient;
            checkYouAreRelative.IsChecked = sender == checkYouAreRelative;
            checkYouAreCarer.IsChecked = sender == checkYouAreCarer;
            lblValidationWhoYouAre.Visibility = Visibility.Hidden;
            buttonSave.IsEnabled = Agree && (YouAreThe > 0);
        }

        /// <summary>
        /// Unticking the only chosen role makes YouAreThe 0, which disables Save.
        /// </summary>
        private void checkYouAre_Unchecked(object sender, RoutedEventArgs e)
        {
            buttonSave.IsEnabled = Agree && (YouAreThe > 0);
        }

        private void checkAgree_Click(object sender, RoutedEventArgs e)
        {
            buttonSave.IsEnabled = Agree && (YouAreThe > 0);
        }

        /// <summary>
        /// An empty email skips the format check. An invalid one turns red, shows a warning and
        /// returns before consent is checked. If a role is chosen but no agreement box is ticked,
        /// nothing happens and no message is shown.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(textEmail.Text))
            {
                if (!Regex.IsMatch(textEmail.Text, emailRegex, RegexOptions.IgnoreCase))
                {
                    App.Logger.Trace("Email address is not valid: " + textEmail.Text);
                    textEmail.Foreground = Brushes.Red;
                    await MessageDialog.ErrorAsync(
                            "Warning", "Email address is not valid.", "",
                            MessageDialogButtons.OK);
                    // Sets both the logical focus within this focus scope and the keyboard focus,
                    // so the user can correct the address at once.
                    FocusManager.SetFocusedElement(this, textEmail);
                    textEmail.Focus();
                    return;
                }
            }

            if ((YouAreThe > 0) && Agree)
            {
                this.Accept();
            }
            else
            {
                if (YouAreThe == 0)
                {
                    lblValidationWhoYouAre.Visibility = Visibility.Visible;
                    App.Logger.Trace("The Consent form is not completed");
                    MessageDialog.Error("Warning", "The Consent form is not completed - please specify who you are.", "", MessageDialogButtons.OK);
                }
            }
        }

        /// <summary>
        /// Only OK closes with Reject; Cancel leaves the form open with its entries intact.
        /// </summary>
        private async void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = await MessageDialog.WarningAsync(
                "Warning", "You are about to leave the Consent form without saving it, press \"OK\" to leave, or \"Cancel\" to return to the Patient Consent",
                "",
                MessageDialogButtons.OkCancel);

            if (btn == MessageDialogResult.OK)
                this.Reject();
        }

        private void ClearSignature_Click(object sender, RoutedEventArgs e)
        {
            // Removes the drawn strokes and any background image, leaving a blank signature area.
            signature.Strokes.Clear();
            signature.Background = null;
        }

        private void textEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This is a reference comparison with the same Brushes.Red instance that Save assigns.
            // Any edit after a failed check restores the normal text colour.
            if (textEmail.Foreground == Brushes.Red)
            {
                textEmail.Foreground = SystemColors.WindowTextBrush;
            }
        }

        private void signature_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the event handled stops the bubbling TouchDown from reaching ordinary
            // handlers on ancestor elements while the user signs.
            e.Handled = true;
        }
    }
}

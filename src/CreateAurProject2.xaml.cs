/*
 * Collects one patient's AUR review in a WPF page, keeps it in a shared AUR2 record and saves it
 * with Entity Framework, either as a full review with a generated PDF after patient consent or as
 * a contact-only record with a note. SetPatient resets every control, fills the location, reason
 * and follow-up lists from the database, shows the user's stored signature and prefills from the
 * patient's latest review. Most change handlers call ReadAUR to rebuild the record from the
 * controls, then UpdateButtons, which enables both action buttons only while the mandatory fields
 * are filled and the combined advice text fits in MaxCombinedNote characters. The consent button
 * opens a modeless consent dialog whose Accepted event copies the consent data and calls SaveAUR;
 * the contact button sets NonAUR and calls SaveAUR directly. bAURStarted marks unsaved edits so
 * that leaving the page asks first.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraLix
{
    public partial class CreateAurProject2 : CreateAURPage
    {
        /// <summary>
        /// Patient being reviewed, replaced by SetPatient; its ID, AURs, Notes, GP fields and
        /// Practice are read when the record is built and saved.
        /// </summary>
        private Patient p = new Patient();
        /// <summary>
        /// Working record shared by every method here: ReadAUR overwrites its form fields in place,
        /// while NonAUR, Email, the consent flags, PatientSignature and File are set elsewhere and
        /// survive later ReadAUR calls. The same instance goes to the consent dialog and the PDF
        /// dataset, and SaveAUR stores a new AUR built from it.
        /// </summary>
        private AUR2 aur = new AUR2();
        /// <summary>
        /// SetPatient replaces this with a fresh dialog and subscribes Consent_Accepted to it; the
        /// instance made here by the initializer has no handler attached.
        /// </summary>
        private ConsentDialogNew2 consent = new ConsentDialogNew2();

        /// <summary>
        /// Upper bound on the length of Advice, the note ReadAdvice builds; it drives the counter
        /// in CalculateCombinedNote and the enabling in UpdateButtons.
        /// </summary>
        private const int MaxCombinedNote = 900;
        /// <summary>
        /// Placeholder for the helpful-information box; it is recognised by exact string equality,
        /// so text that differs by any character counts as real input.
        /// </summary>
        private const string HelpfulInfoGhostText = "E.g. Pt. is hard of hearing, talk to carer / other nominated person and name them, best times of day to call (working , clubs, day centres), best telephone numbers to call, Language barriers, parents to speak to, whether a message can be left Or not (confidentiality)";

        /// <summary>
        /// Set by the edit handlers and ShowConsent, cleared at the end of SetPatient and after a
        /// successful save, and read by OnBeforeDeactivate.
        /// </summary>
        private bool bAURStarted = false;

        public CreateAurProject2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While an edit is pending the user is warned and true is returned only when they pick OK;
        /// otherwise the base class decides.
        /// </summary>
        public async override Task<bool> OnBeforeDeactivate()
        {
            if (bAURStarted)
            {
                var res = await MessageDialog.WarningAsync("Warning",
                    "You are about to leave the AUR form without saving it, press \"OK\" to leave, or \"Cancel\" to return to the AUR",
                    "", MessageDialogButtons.OkCancel);
                return MessageDialogResult.OK == res;
            }
            else
            {
                return await base.OnBeforeDeactivate();
            }
        }

        public override void SetPatient(Patient p)
        {
            // Each patient gets a new record and a new consent dialog, so no data from the
            // previous patient's review is carried over.
            this.p = p;
            this.aur = new AUR2();

            this.consent = new ConsentDialogNew2();
            this.consent.Accepted += Consent_Accepted;
            // Both buttons stay disabled until UpdateButtons finds the mandatory fields filled.
            buttonConsent.IsEnabled = false;
            buttonContact.IsEnabled = false;

            App.Logger.Trace("AUR Page");
            // ToList runs each query while the context is still open; the lists bound to the combo
            // boxes are plain loaded rows once the context is disposed.
            using (var context = new AURContext())
            {
                // A row is listed only when IsCommon is true; IsDeleted may be null or false, so a
                // row with null IsDeleted still appears, while one with null IsCommon does not.
                // Sorted by name.
                var locations =
                    (from x in context.Locations
                     where
                     x.IsCommon.HasValue && x.IsCommon.Value &&
                     (!x.IsDeleted.HasValue || !x.IsDeleted.Value)
                     orderby x.Name
                     select x).ToList();

                comboLocation.ItemsSource = locations;

                var reasons =
                    (from x in context.Reasons
                     where
                     x.IsCommon.HasValue && x.IsCommon.Value &&
                     (!x.IsDeleted.HasValue || !x.IsDeleted.Value)
                     orderby x.Name
                     select x).ToList();

                comboReason.ItemsSource = reasons;

                var followUpActions =
                    (from x in context.FollowUpActions
                     where
                     x.IsCommon.HasValue && x.IsCommon.Value &&
                     (!x.IsDeleted.HasValue || !x.IsDeleted.Value)
                     orderby x.Name
                     select x).ToList();

                comboFollowUp.ItemsSource = followUpActions;
            }

            // The time is written in 24-hour form, for example 14:05, which ReadAUR later adds to
            // the date with TimeSpan.Parse.
            this.dateReview.SelectedDate = DateTime.Today;
            this.timebox1.UnmaskedText = DateTime.Now.ToString("HH:mm");

            this.checkISC.IsChecked = false;
            this.checkIndwelling.IsChecked = false;
            this.checkSheath.IsChecked = false;
            this.checkPeristeen.IsChecked = false;
            this.checkTypeOther.IsChecked = false; this.textTypeOther.Clear();

            this.checkRequestFromPatient.IsChecked = false;
            this.checkRequestFromHCPRef.IsChecked = false;
            this.textRequestFromName.Clear();


            // The first four outcomes start ticked; the Other outcome starts unticked with its
            // text cleared.
            this.checkOutcome1.IsChecked = true;
            this.checkOutcome2.IsChecked = true;
            this.checkOutcome3.IsChecked = true;
            this.checkOutcome4.IsChecked = true;
            this.checkOutcomeOther.IsChecked = false; this.textOutcomeOther.Clear();

            // Index -1 means no selection; ReadAUR turns index -1 or 0 of the yes/no boxes into
            // null.
            this.combo1stIrrigation.SelectedIndex = -1;
            this.text1stIrrigation.Clear();
            this.comboVolumeAir.SelectedIndex = -1;
            this.comboVolumeWater.SelectedIndex = -1;
            this.comboSplitIrrigation.SelectedIndex = -1;
            this.comboReactions.SelectedIndex = -1;
            this.textReactions.Clear();
            this.textRegime.Clear();
            this.textFollowUpPlan.Clear();
            this.textClinicalNotes.Clear();

            // The placeholder is grey on light red (255, 221, 221), the same colour
            // textHelpful_TextChanged and CalculateCombinedNote use to flag an empty or over-limit
            // note.
            this.textHelpful.Text = HelpfulInfoGhostText;
            this.textHelpful.Foreground = SystemColors.GrayTextBrush;
            this.textHelpful.Background =
                new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(255, 221, 221));

            // Reviewer details are prefilled from the logged-in user and can be edited before
            // saving.
            this.textReviewerName.Text = App.CurrentUser.FullName;
            this.textReviewerContact.Text = App.CurrentUser.PhoneNumber;

            this.textOtherPersonName.Clear();
            this.textOtherPersonRelationship.Clear();

            // In each group of three the third button starts checked, which ReadAUR maps to null;
            // only the first two give true or false.
            this.radioProduct10.IsChecked = false; this.radioProduct11.IsChecked = false; this.radioProduct12.IsChecked = true;
            this.radioProduct20.IsChecked = false; this.radioProduct21.IsChecked = false; this.radioProduct22.IsChecked = true;
            this.radioProduct30.IsChecked = false; this.radioProduct31.IsChecked = false; this.radioProduct32.IsChecked = true;
            this.radioProduct40.IsChecked = false; this.radioProduct41.IsChecked = false; this.radioProduct42.IsChecked = true;

            // Signature
            App.Logger.Trace("Signature");
            // The canvas is cleared before the stored signature is loaded so no strokes from the
            // previous patient remain.
            signature.Strokes.Clear();
            signature.Background = null;
            // The stored signature is PNG bytes. OnLoad decodes it fully before the stream is
            // disposed, and the frozen first frame becomes the canvas background, so it appears
            // under any new strokes and is included when the canvas is rendered.
            if (App.CurrentUser.Signature != null)
            {
                using (var stream = new System.IO.MemoryStream(App.CurrentUser.Signature))
                {
                    var decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(
                        stream,
                        System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                        System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                    if (decoder.Frames.Count() > 0)
                    {
                        var bitmapSource = decoder.Frames.First();

                        bitmapSource.Freeze();
                        this.signature.Background = new System.Windows.Media.ImageBrush(bitmapSource);
                    }
                }
            }

            // Prefilling may change the combo selections; UpdatePeristeen then collapses the
            // Peristeen rows because that box was just unticked.
            SetLastAUR();

            UpdatePeristeen();

            // The flag and buttons are reset again here so nothing that ran during the resets and
            // prefill above leaves the form marked as started.
            bAURStarted = false;

            this.buttonConsent.IsEnabled = false;
            this.buttonContact.IsEnabled = false;
        }

        /// <summary>
        /// Picks the patient's review with the latest ReviewDate and copies only its location,
        /// reason, follow-up, ISC type and Other type; with no earlier review nothing is changed.
        /// </summary>
        private void SetLastAUR()
        {
            App.Logger.Trace("SetLastAUR");
            AUR lastAUR = p.AURs
                .OrderByDescending(x => x.ReviewDate)
                .FirstOrDefault();

            if (lastAUR != null)
            {
                // prefill comboboxs etc with previous review
                comboLocation.SelectedValue = lastAUR.LocationID;
                comboReason.SelectedValue = lastAUR.ReasonID;
                comboFollowUp.SelectedValue = lastAUR.FollowUpActionID;
                checkISC.IsChecked = lastAUR.TypeISC ?? false;
                // The Other box is ticked exactly when the last review stored a non-empty Other
                // text.
                checkTypeOther.IsChecked = !string.IsNullOrEmpty(lastAUR.TypeOther);
                textTypeOther.Text = lastAUR.TypeOther;
            }
        }

        /// <summary>
        /// Builds the combined note from the irrigation boxes and free text. Answer items share one
        /// line joined by " | ", while follow-up plan, clinical notes and helpful information each
        /// start a new line once something precedes them. Example: air "2" and clinical notes "ok"
        /// give "Volume of Air in Balloon (pumps): 2", a line break, then "Clinical Notes: ok". The
        /// trimmed result is what is measured against MaxCombinedNote.
        /// </summary>
        private string ReadAdvice()
        {
            string advice = "";
            if (combo1stIrrigation.SelectedItem != null)
            {
                // Items are expected to be ComboBoxItem objects; the as-cast gives null for any
                // other item type and reading Content would then throw.
                var content = (combo1stIrrigation.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
                if (!string.IsNullOrWhiteSpace(content))
                {
                    advice += "Supported with 1st Irrigation? " + content;
                    // The explanation text is added only when the answer is exactly "No"; for
                    // reactions it is added only on "Yes".
                    if (content == "No" && !string.IsNullOrWhiteSpace(text1stIrrigation.Text))
                    {
                        advice += " (" + text1stIrrigation.Text + ")";
                    }
                }
            }
            if (comboVolumeAir.SelectedItem != null)
            {
                var content = (comboVolumeAir.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
                if (!string.IsNullOrWhiteSpace(content))
                {
                    advice += (string.IsNullOrEmpty(advice) ? "" : " | ") + "Volume of Air in Balloon (pumps): " + content;
                }
            }
            if (comboVolumeWater.SelectedItem != null)
            {
                var content = (comboVolumeWater.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
                if (!string.IsNullOrWhiteSpace(content))
                {
                    advice += (string.IsNullOrEmpty(advice) ? "" : " | ") + "Volume of Water (mls): " + content;
                }
            }
            if (comboSplitIrrigation.SelectedItem != null)
            {
                var content = (comboSplitIrrigation.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
                if (!string.IsNullOrWhiteSpace(content))
                {
                    advice += (string.IsNullOrEmpty(advice) ? "" : " | ") + "Split Irrigation Discussed? " + content;
                }
            }
            if (comboReactions.SelectedItem != null)
            {
                var content = (comboReactions.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
                if (!string.IsNullOrWhiteSpace(content))
                {
                    advice += (string.IsNullOrEmpty(advice) ? "" : " | ") + "Adverse Reactions? " + content;
                    if (content == "Yes" && !string.IsNullOrWhiteSpace(textReactions.Text))
                    {
                        advice += " (" + textReactions.Text + ")";
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(textRegime.Text))
            {
                advice += (string.IsNullOrEmpty(advice) ? "" : " | ") + "Recommended Regime: " + textRegime.Text;
            }

            if (!string.IsNullOrWhiteSpace(textFollowUpPlan.Text))
            {
                advice += (string.IsNullOrEmpty(advice) ? "" : Environment.NewLine) + "Follow-up Plan: " + textFollowUpPlan.Text;
            }

            if (!string.IsNullOrWhiteSpace(textClinicalNotes.Text))
            {
                advice += (string.IsNullOrEmpty(advice) ? "" : Environment.NewLine) + "Clinical Notes: " + textClinicalNotes.Text;
            }

            // The placeholder text is never written into the note.
            if (!string.IsNullOrWhiteSpace(textHelpful.Text) && textHelpful.Text != HelpfulInfoGhostText)
            {
                advice += (string.IsNullOrEmpty(advice) ? "" : Environment.NewLine) + "Helpful Information: " + textHelpful.Text;
            }

            return advice.Trim();
        }

        /// <summary>
        /// Rebuilds the shared record from the controls. It runs on most edits, before the consent
        /// preview and at the start of SaveAUR, and each run may query the location history and
        /// re-render the reviewer signature, so it is not a pure read.
        /// </summary>
        public override void ReadAUR()
        {
            // AURID 0 makes every save insert a new review.
            this.aur.AURID = 0; // always new AUR
            this.aur.OwnerID = App.CurrentUser.ID; // user currently logged in
            this.aur.Status = false;

            // Names come from the combo text and IDs from SelectedValue; an ID is assigned only
            // when SelectedValue parses as a long, otherwise the record keeps the ID it already
            // had.
            this.aur.Location = comboLocation.Text;
            this.aur.Reason = comboReason.Text;
            this.aur.FollowUp = comboFollowUp.Text;

            this.aur.PatientID = this.p.ID;
            this.aur.Modified = DateTime.Now;
            this.aur.Uploaded = false;

            this.aur.Advice = ReadAdvice();

            // One variable serves all three parses; each assignment happens only after its own
            // TryParse succeeds.
            long id = 0;
            if (comboLocation.SelectedValue != null &&
                long.TryParse(comboLocation.SelectedValue.ToString(), out id))
            {
                this.aur.LocationID = id;
            }

            if (comboReason.SelectedValue != null &&
                long.TryParse(comboReason.SelectedValue.ToString(), out id))
            {
                this.aur.ReasonID = id;
            }

            if (comboFollowUp.SelectedValue != null &&
                long.TryParse(comboFollowUp.SelectedValue.ToString(), out id))
            {
                this.aur.FollowUpActionID = id;
            }

            // The picker date, or today when none is picked, gets the typed time added, so "09:30"
            // gives that date at 09:30. A time that fails to parse is ignored and the date alone
            // is kept.
            this.aur.ReviewDate = this.dateReview.SelectedDate ?? DateTime.Today;
            try
            {
                this.aur.ReviewDate = this.aur.ReviewDate.Date + TimeSpan.Parse(this.timebox1.Text);
            }
            catch (Exception) { }

            this.aur.TypeISC = checkISC.IsChecked;
            this.aur.TypeIndwelling = checkIndwelling.IsChecked;
            this.aur.TypeSheath = checkSheath.IsChecked;
            this.aur.TypePeristeen = checkPeristeen.IsChecked;
            // Other text is stored only while its box is ticked; otherwise null.
            this.aur.TypeOther = checkTypeOther.IsChecked == true ? textTypeOther.Text : null;

            this.aur.Outcome1 = checkOutcome1.IsChecked ?? false;
            this.aur.Outcome2 = checkOutcome2.IsChecked ?? false;
            this.aur.Outcome3 = checkOutcome3.IsChecked ?? false;
            this.aur.Outcome4 = checkOutcome4.IsChecked ?? false;
            this.aur.Outcome5 = checkOutcome5.IsChecked ?? false;
            this.aur.Outcome6 = checkOutcome6.IsChecked ?? false;
            this.aur.Outcome7 = checkOutcome7.IsChecked ?? false;
            this.aur.OutcomeOther = checkOutcomeOther.IsChecked == true ? textOutcomeOther.Text : null;

            // Index 1 gives true, index 2 or higher gives false, and index 0 or no selection gives
            // null; the same mapping holds for split irrigation and reactions.
            this.aur.IrrigationSupported = combo1stIrrigation.SelectedIndex > 0 ? (combo1stIrrigation.SelectedIndex == 1) : (bool?)null;
            this.aur.IrrigationText = text1stIrrigation.Text;
            // The raw item text is stored, or null when nothing is selected.
            this.aur.VolumeAir = comboVolumeAir.SelectedItem == null ? null : (comboVolumeAir.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
            this.aur.VolumeWater = comboVolumeWater.SelectedItem == null ? null : (comboVolumeWater.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
            this.aur.SplitIrrigationDiscussed = comboSplitIrrigation.SelectedIndex > 0 ? (comboSplitIrrigation.SelectedIndex == 1) : (bool?)null;
            this.aur.Reactions = comboReactions.SelectedIndex > 0 ? (comboReactions.SelectedIndex == 1) : (bool?)null;
            this.aur.ReactionsText = textReactions.Text;
            this.aur.Regime = textRegime.Text;

            this.aur.ClinicalNotes = textClinicalNotes.Text;
            // The placeholder is stored as an empty string so it never reaches the saved record.
            this.aur.HelpfulInfo = textHelpful.Text == HelpfulInfoGhostText ? "" : textHelpful.Text;

            this.aur.RequestFromPatient = checkRequestFromPatient.IsChecked ?? false;
            this.aur.RequestFromHCPRef = checkRequestFromHCPRef.IsChecked ?? false;
            this.aur.RequestFromName = textRequestFromName.Text;

            this.aur.OtherPersonName = textOtherPersonName.Text;
            this.aur.OtherPersonRelationship = textOtherPersonRelationship.Text;

            this.aur.ReviewerName = this.textReviewerName.Text;
            this.aur.ReviewerContact = this.textReviewerContact.Text;

            // The second button is tested first, so it gives false; the first gives true; the
            // default third button gives null. The other three product fields follow the same
            // mapping.
            this.aur.CurrentDAC = this.radioProduct11.IsChecked == true ? false : (this.radioProduct10.IsChecked == true ? true : (bool?)null);
            this.aur.CurrentMainProduct = this.radioProduct21.IsChecked == true ? false : (this.radioProduct20.IsChecked == true ? true : (bool?)null);
            this.aur.ConversionOfProduct = this.radioProduct31.IsChecked == true ? false : (this.radioProduct30.IsChecked == true ? true : (bool?)null);
            this.aur.ConversionOfDelivery = this.radioProduct41.IsChecked == true ? false : (this.radioProduct40.IsChecked == true ? true : (bool?)null);

            // CountThis and CountTotal start at 1 for this review and add the review day's stored
            // count for the same location, so the third review at one clinic on a day stores 3.
            this.aur.CountThis = 1;
            this.aur.CountTotal = 1;
            // Counting applies only to a positive location ID and not to "Patients Home", compared
            // case-insensitively; those reviews keep a count of 1.
            if (aur.LocationID is long nLoc && nLoc > 0 && !aur.Location.Equals("Patients Home", StringComparison.OrdinalIgnoreCase))
            {
                using (var ctx = new AURContext())
                {
                    // The history row is looked up by location and the calendar date of the
                    // review, matching how SaveAUR writes it.
                    var lh = ctx.AURLocationHistories.Where(x => x.LocationID == aur.LocationID && x.Date == aur.ReviewDate.Date).FirstOrDefault();

                    if (lh != null)
                    {
                        aur.CountThis += lh.Count;
                        aur.CountTotal += lh.Count;
                    }
                }
            }

            // The signature is only rendered once the canvas has a laid-out size;
            // RenderTargetBitmap needs both dimensions positive.
            if (this.signature.ActualWidth > 0 && this.signature.ActualHeight > 0)
            {
                // The canvas is rendered at 96 DPI with its size cut to whole pixels, then
                // PNG-encoded.
                var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)this.signature.ActualWidth,
                    (int)this.signature.ActualHeight,
                    96, 96, System.Windows.Media.PixelFormats.Default);
                bmp.Render(this.signature);

                using (var stream = new System.IO.MemoryStream())
                {
                    System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
                    encoder.Save(stream);
                    // The rendering replaces the user's signature in memory every time; SaveAUR
                    // writes it to the database only when SignatureChanged is set.
                    App.CurrentUser.Signature = stream.ToArray();
                    this.aur.ReviewerSignature = Convert.ToBase64String(App.CurrentUser.Signature);
                }
            }
        }

        /// <summary>
        /// The consent preview opens only when the patient's practice is complete; otherwise
        /// PracticeRequiredEvent is raised instead.
        /// </summary>
        private void ConsentButton_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Trace("\"Patient Consent\" button clicked");
            if (p.IsPracticeComplete())
            {
                ShowConsent();
            }
            else
            {
                this.RaiseEvent(new RoutedEventArgs(PracticeRequiredEvent));
            }
        }

        /// <summary>
        /// Contact-only save: NonAUR stays set on the record until Consent_Accepted clears it or
        /// SetPatient makes a new record.
        /// </summary>
        private async void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Trace("\"Create a MiME Contact only\" button clicked");
            if (p.IsPracticeComplete())
            {
                aur.NonAUR = true;
                await SaveAUR();
            }
            else
            {
                this.RaiseEvent(new RoutedEventArgs(PracticeRequiredEvent));
            }
        }

        /// <summary>
        /// Reads the record and shows it in the consent dialog; saving then continues from
        /// Consent_Accepted when the dialog raises Accepted.
        /// </summary>
        public override void ShowConsent()
        {
            App.Logger.Trace("Show Consent");
            // The helpful box is left empty rather than showing the placeholder when the preview
            // is built.
            if (textHelpful.Text == HelpfulInfoGhostText)
                textHelpful.Text = "";

            this.Cursor = Cursors.Wait;
            try
            {

                // Marked as started before reading, so leaving the page while the dialog is open
                // asks first.
                this.bAURStarted = true;

                // read in the AUR to ensure it exists for the PDF in the consent dialog
                this.ReadAUR();

                this.consent.SetData(p, this.aur);

                this.Cursor = Cursors.Arrow;

                // The dialog is modeless, so this returns at once; errors from reading the record
                // or passing data to the dialog are shown by the catch below.
                App.GetMainWindow().ShowModelessDialog(this.consent);
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error creating AUR preview");
                MessageDialog.Error("Error", "An error occured while creating the AUR preview.", ex.ToString());
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Copies the consent answers and patient signature into the record, then saves. SaveAUR
        /// runs even when copying fails, and it still needs the dialog's Agree flag for a full
        /// review.
        /// </summary>
        private async void Consent_Accepted(object sender, EventArgs e)
        {
            App.Logger.Trace("Consent accepted");

            try
            {
                // get the consent info from the dialog; consent is for a full AUR, even after a
                // failed contact-only save
                this.aur.NonAUR = false;
                this.aur.Email = this.consent.textEmail.Text;
                // The care programme flag is kept only when an email address was entered; with no
                // email it is always false.
                this.aur.CareProgram = !string.IsNullOrEmpty(this.aur.Email) ? (this.consent.checkCareProgram.IsChecked ?? false) : false;
                this.aur.PaperCopy = this.consent.checkPaper.IsChecked;

                this.aur.YouAreThe = this.consent.YouAreThe;
                this.aur.Agree1 = this.consent.Agree1;
                this.aur.Agree2 = this.consent.Agree2;
                this.aur.Agree3 = this.consent.Agree3;
                this.aur.Agree4 = this.consent.Agree4;
                this.aur.Agree5 = this.consent.Agree5;
                this.aur.Agree6 = this.consent.Agree6;

                // read the patient signature
                {
                    // The patient's signature is rendered like the reviewer's and stored as base64
                    // PNG in PatientSignature.
                    var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                        (int)this.consent.signature.ActualWidth,
                        (int)this.consent.signature.ActualHeight,
                        96, 96, System.Windows.Media.PixelFormats.Default);
                    bmp.Render(this.consent.signature);

                    using (var stream = new System.IO.MemoryStream())
                    {
                        System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
                        encoder.Save(stream);
                        this.aur.PatientSignature = Convert.ToBase64String(stream.ToArray());
                    }
                }

                App.Logger.Info("Patient Consent saved");
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error saving patient consent");
                MessageDialog.Error("Error", "An error occured while saving the patient consent", ex.ToString());
            }

            await SaveAUR();
        }

        /// <summary>
        /// Shows the space left for the combined note: charsLeft is MaxCombinedNote minus Advice
        /// length. With 880 characters the header reads " 20 characters left "; with 905 it reads "
        /// 5 extra characters " on a light red background with a tooltip. It relies on ReadAUR
        /// having set Advice just before.
        /// </summary>
        private void CalculateCombinedNote()
        {
            // 900 mods combined box
            {
                int charsLeft = MaxCombinedNote - this.aur.Advice.Length;
                if (charsLeft >= 0)
                {
                    // The singular form is used only for exactly one character left.
                    this.groupCombinedNote.Header = String.Format(" {0} {1} ", charsLeft, charsLeft != 1 ? "characters left" : "character left");
                    this.groupCombinedNote.Background = this.Background;
                    this.groupCombinedNote.Foreground = SystemColors.WindowTextBrush;
                    this.groupCombinedNote.ToolTip = null;
                }
                else
                {
                    // charsLeft is negative here, so -1 means exactly one extra character.
                    this.groupCombinedNote.Header = String.Format(" {0} {1} ", -charsLeft, charsLeft != -1 ? "extra characters" : "extra character");
                    this.groupCombinedNote.Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(255, 221, 221)); // light red
                    this.groupCombinedNote.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Colors.Red);
                    this.groupCombinedNote.ToolTip = string.Format("You have exceeded the maximum {0} characters limit", MaxCombinedNote);
                }
            }
        }

        /// <summary>
        /// Clinical notes feed the combined note, so they go through the same path as the other
        /// note fields.
        /// </summary>
        private void textClinicalNotes_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            CombinedNoteField_Changed(sender, e);
        }

        /// <summary>
        /// When focus leaves an empty box, the grey placeholder and light red background come back.
        /// </summary>
        private void textHelpful_Leave(object sender, EventArgs e)
        {
            if (textHelpful.Text.Length == 0)
            {

                textHelpful.Text = HelpfulInfoGhostText;

                this.textHelpful.Foreground = SystemColors.GrayTextBrush;

                this.textHelpful.Background =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(255, 221, 221));
            }
        }
        /// <summary>
        /// On entry the placeholder is removed and normal text colour restored; typed text is left
        /// as it is.
        /// </summary>
        private void textHelpful_Enter(object sender, EventArgs e)
        {

            if (textHelpful.Text == HelpfulInfoGhostText)
            {
                textHelpful.Text = "";

                this.textHelpful.Foreground = SystemColors.WindowTextBrush;
            }
        }





        /// <summary>
        /// The background stays light red while the box is empty or shows the placeholder and turns
        /// normal once real text is typed; the combined note is then recounted.
        /// </summary>
        private void textHelpful_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (textHelpful.Text == HelpfulInfoGhostText || string.IsNullOrEmpty(textHelpful.Text))
            {
                this.textHelpful.Background =
                    new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(255, 221, 221));
            }
            else
            {
                this.textHelpful.Background = System.Windows.SystemColors.WindowBrush;
            }

            CombinedNoteField_Changed(sender, e);
        }

        /// <summary>
        /// Removes both the drawn strokes and the loaded stored signature, so the next rendering is
        /// blank.
        /// </summary>
        private void ClearSignature_Click(object sender, RoutedEventArgs e)
        {
            signature.Strokes.Clear();
            signature.Background = null;
        }

        /// <summary>
        /// Marks the signature as changed so SaveAUR writes the rendered image back to the user's
        /// row.
        /// </summary>
        private void signature_StrokeCollected(object sender, System.Windows.Controls.InkCanvasStrokeCollectedEventArgs e)
        {
            App.CurrentUser.SignatureChanged = true;
            App.Logger.Trace("Nurse signature has been changed");
        }

        private void signature_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            bAURStarted = true;
            e.Handled = true; // Fixes input in the "sign here" area
        }

        /// <summary>
        /// After ReadAUR, a DDLItem selection overwrites the location name and ID with its own Name
        /// and ID; marking the event handled stops it reaching parent handlers.
        /// </summary>
        private void comboLocation_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
            bAURStarted = true;
            ReadAUR();

            if (e.OriginalSource is System.Windows.Controls.ComboBox combo)
            {
                if (combo.SelectedItem is DDLItem ddl)
                {
                    aur.Location = ddl.Name;
                    aur.LocationID = ddl.ID;
                }
            }
            UpdateButtons();
        }

        /// <summary>
        /// Same steps as the location handler, applied to the reason fields.
        /// </summary>
        private void comboReason_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
            bAURStarted = true;
            ReadAUR();

            if (e.OriginalSource is System.Windows.Controls.ComboBox combo)
            {
                if (combo.SelectedItem is DDLItem ddl)
                {
                    aur.Reason = ddl.Name;
                    aur.ReasonID = ddl.ID;
                }
            }
            UpdateButtons();
        }

        /// <summary>
        /// Same steps as the location handler, applied to the follow-up fields.
        /// </summary>
        private void comboFollowUp_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
            bAURStarted = true;
            ReadAUR();

            if (e.OriginalSource is System.Windows.Controls.ComboBox combo)
            {
                if (combo.SelectedItem is DDLItem ddl)
                {
                    aur.FollowUp = ddl.Name;
                    aur.FollowUpActionID = ddl.ID;
                }
            }
            UpdateButtons();
        }

        /// <summary>
        /// For fields that are not mandatory only the pending-edit flag is set; the record is
        /// rebuilt later by ReadAUR.
        /// </summary>
        private void AURField_Changed(object sender, RoutedEventArgs e)
        {
            bAURStarted = true;
        }

        /// <summary>
        /// Rebuilds the record first, because both the counter and the button state read the fresh
        /// Advice.
        /// </summary>
        private void CombinedNoteField_Changed(object sender, EventArgs e)
        {
            bAURStarted = true;
            ReadAUR();
            CalculateCombinedNote();
            UpdateButtons();
        }

        /// <summary>
        /// Shows or hides the Peristeen rows first, then handles the change like any mandatory
        /// field.
        /// </summary>
        private void PeristeenType_Changed(object sender, EventArgs e)
        {
            UpdatePeristeen();
            AURMandatoryField_Changed(sender, new RoutedEventArgs());
        }

        private void UpdatePeristeen()
        {
            bool b = this.checkPeristeen.IsChecked ?? false;
            // Row heights are 18⅔ pixels for the first row and Auto for the rest while Peristeen
            // is ticked, and 0 to collapse them otherwise.
            this.rowPeristeen0.Height = b ? new GridLength(18 + 2 / 3.0, GridUnitType.Pixel) : new GridLength(0); // border is an inner row without a height, so add a little here
            this.rowPeristeen1.Height = b ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);
            this.rowPeristeen2.Height = b ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);
            this.rowPeristeen3.Height = b ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);
            this.rowPeristeen4.Height = b ? new GridLength(1, GridUnitType.Auto) : new GridLength(0);
        }

        private void AURMandatoryField_Changed(object sender, RoutedEventArgs e)
        {
            bAURStarted = true;

            ReadAUR();

            UpdateButtons();
        }

        /// <summary>
        /// Both buttons share one rule: IsFilled must accept the record and Advice must be at most
        /// MaxCombinedNote long, so a filled form with a 901-character note keeps both disabled.
        /// </summary>
        private void UpdateButtons()
        {
            AUR2.MandatoryFields mf = new AUR2.MandatoryFields();
            bool bEnabled = aur.IsFilled(ref mf);

            this.buttonConsent.IsEnabled = bEnabled && (this.aur.Advice.Length <= MaxCombinedNote);
            this.buttonContact.IsEnabled = bEnabled && (this.aur.Advice.Length <= MaxCombinedNote);
        }

        /// <summary>
        /// Saves the current record. It disables the buttons, re-reads the controls and checks
        /// completeness and consent; a full review then needs a PDF, after which history,
        /// signature, patient, GP and practice details, notes and the review are saved in one
        /// context, the PDF is opened and AURCreatedEvent is raised. The progress message is
        /// rejected and the cursor restored on every path.
        /// </summary>
        private async Task SaveAUR()
        {
            this.Cursor = Cursors.Wait;
            this.buttonConsent.IsEnabled = false;
            this.buttonContact.IsEnabled = false;
            var m = new ProgressMessage("");
            try
            {
                #region PreSaveOperations
                this.ReadAUR();

                // Check the Mandatory fields are complete
                AUR2.MandatoryFields mf = new AUR2.MandatoryFields();
                // Fails when IsCompleted rejects the record, or when it is a full review (NonAUR
                // null or false) and the consent dialog's Agree flag is not set.
                if (!aur.IsCompleted(ref mf) || !((aur.NonAUR ?? false) || this.consent.Agree))
                {
                    App.Logger.Trace("The AUR form is not completed");
                    StringBuilder sb = new StringBuilder();

                    // Borders to black
                    this.comboLocation.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.comboReason.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.comboFollowUp.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.brdPatientType.SetValue(Border.BorderThicknessProperty, new Thickness(0.0));
                    this.textReviewerName.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.textReviewerContact.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.textFollowUpPlan.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.textClinicalNotes.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);
                    this.textHelpful.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Black);

                    // AUR fields
                    if (!mf.LocationIsFilled)
                    {
                        // Missing fields build a comma list for the warning, for example
                        // "Location, Clinical notes".
                        sb.Append("Location"); // don't localise
                        this.comboLocation.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    if (!mf.ReasonIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Reason for review"); // don't localise
                        this.comboReason.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    if (!mf.FollowUpIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Follow up action"); // don't localise
                        this.comboFollowUp.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    if (!mf.TypeIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Patient type"); // don't localise
                        this.brdPatientType.SetValue(Border.BorderThicknessProperty, new Thickness(1.0));
                    }
                    if (!mf.ReviewerNameIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Reviewer name"); // don't localise
                        this.textReviewerName.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    if (!mf.ReviewerContactIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Reviewer contact number"); // don't localise
                        this.textReviewerContact.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    if (!mf.ClinicalNotesIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Clinical notes"); // don't localise
                        this.textClinicalNotes.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    if (!mf.HelpfulInfoIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", "); // don't localise
                        sb.Append("Helpful information"); // don't localise
                        this.textHelpful.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Red);
                    }
                    MessageDialog.Warning("Warning", "The AUR form is not completed. Please specify the next fields: " + sb.ToString());
                    this.RaiseEvent(new RoutedEventArgs(AURFailedEvent));

                    return;
                }


                // Stays null for contact-only saves; GeneratePDF returns an empty string on
                // failure.
                String filepath = null;

                if (!(this.aur.NonAUR ?? false))
                {
                    m.Description = "Generating AUR...";
                    filepath = await GeneratePDF();
                    // If the PDF fails, the branch below is skipped and nothing is saved to the
                    // database; the buttons come back so the user can try again.
                    if (string.IsNullOrEmpty(filepath))
                    {
                        this.buttonConsent.IsEnabled = true;
                        this.buttonContact.IsEnabled = true;
                        MessageDialog.Warning("Warning", "The AUR form is not completed. An error occured while generating the AUR pdf form.");
                        this.RaiseEvent(new RoutedEventArgs(AURFailedEvent));
                    }
                    else
                    {
                        this.aur.File = System.IO.Path.GetFileName(filepath);
                    }
                }

                // A database save happens for contact-only records or when the PDF was written.
                if ((this.aur.NonAUR ?? false) || !string.IsNullOrEmpty(filepath))
                {
                    using (var context = new AURContext())
                    {
                        // Stays null unless a new practice is inserted below, so Commit runs only
                        // in that case.
                        System.Data.Entity.DbContextTransaction transaction = null;
                        // save location history
                        if (aur.LocationID is long nLoc && nLoc > 0 && !aur.Location.Equals("Patients Home", StringComparison.OrdinalIgnoreCase))
                        {
                            // The history row for the location and day stores the running count,
                            // so the next review there that day adds to it. It is dated by the
                            // review date, by which ReadAUR looks it up.
                            context.AURLocationHistories.AddOrUpdate(new AURLocationHistory { LocationID = aur.LocationID.Value, Date = aur.ReviewDate.Date, Count = aur.CountTotal });
                        }


                        // The signature bytes are those from the last ReadAUR rendering; they are
                        // saved only when a stroke was drawn.
                        if (App.CurrentUser.SignatureChanged == true)
                        {
                            // First throws when no matching row exists; the catch below reports it
                            // and nothing is saved.
                            User user = context.Users.First(x => x.ID == App.CurrentUser.ID);
                            user.Signature = App.CurrentUser.Signature;
                            user.SignatureChanged = true;
                        }

                        Patient patient = context.Patients.First(x => x.ID == this.p.ID);
                        patient.ModifiedUserID = App.CurrentUser.ID;
                        // Only a full review carries an email from the consent dialog; a
                        // contact-only save keeps the stored one.
                        if (!(this.aur.NonAUR ?? false))
                        {
                            patient.Email = this.aur.Email;
                        }
                        patient.SafeToRemove = false;

                        // The question is asked only when p.Modified is set; answering No skips
                        // copying the GP and practice details while the rest of the save
                        // continues.
                        if (p.Modified != null && await MessageDialog.QuestionAsync("Question",
                            "The GP details have been changed and will be sent to MiME. Are you sure?", "", MessageDialogButtons.YesNo)
                            == MessageDialogResult.Yes)
                        {
                            patient.GP_Title = p.GP_Title;
                            patient.GP_FirstName = p.GP_FirstName;
                            patient.GP_LastName = p.GP_LastName;
                            patient.Modified = p.Modified;
                            if (p.Practice != null)
                            {
                                // An existing practice is updated by ID; when no row matches, its
                                // details are not copied.
                                if (p.Practice.ID != 0)
                                {
                                    var practice = context.Practices.Where(x => x.ID == p.Practice.ID).FirstOrDefault();
                                    if (practice != null)
                                    {
                                        practice.Address1 = p.Practice.Address1;
                                        practice.Address2 = p.Practice.Address2;
                                        practice.Town = p.Practice.Town;
                                        practice.County = p.Practice.County;
                                        practice.Postcode = p.Practice.Postcode;
                                        practice.PhoneNumber = p.Practice.PhoneNumber;
                                    }
                                }
                                else
                                {
                                    // A practice with ID 0 is new. It is saved at once so its
                                    // generated ID can be linked to the patient in the same
                                    // context, in a transaction that the last save commits.
                                    transaction = context.Database.BeginTransaction();
                                    Practice newPractice = context.Practices.Add(p.Practice);
                                    context.SaveChanges();
                                    patient.PracticeID = newPractice.ID;
                                }
                            }
                        }

                        // Only notes with Modified set and non-empty text are written, matched on
                        // ID.
                        var notes = p.Notes.Where(x => x.Modified != null && !string.IsNullOrEmpty(x.Text)).ToArray();
                        if (notes.Length > 0)
                        {
                            context.Notes.AddOrUpdate(x => x.ID, notes);
                        }

                        // A new AUR is built from the record; with AURID 0 it is added as a new
                        // row.
                        context.AURs.AddOrUpdate(new AUR[] { new AUR(aur) });

                        // A contact-only save also writes a note holding the combined advice text,
                        // the review date and the location, reason and follow-up IDs.
                        if (this.aur.NonAUR ?? false)
                        {
                            var note = new Note();
                            note.ID = 0;
                            note.PatientID = this.aur.PatientID;
                            note.Nurse = App.CurrentUser.FullName;
                            note.Text = this.aur.Advice;
                            note.Date = this.aur.ReviewDate;

                            note.LocationID = this.aur.LocationID;
                            note.ReasonID = this.aur.ReasonID;
                            note.FollowUpActionID = this.aur.FollowUpActionID;

                            context.Notes.AddOrUpdate(new Note[] { note });
                        }

                        // One SaveChanges covers the history, signature, patient, notes and the
                        // AUR, so they are committed together, with a new practice saved earlier
                        // in the same transaction.
                        context.SaveChanges();
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                        App.Logger.Info("AUR saved");
                    }

                    // The PDF is opened only after a full review, once the database save has
                    // succeeded.
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        App.OpenExternal(filepath, "AUR form");
                    }

                    // Cleared so leaving the page no longer warns; the event flag is true for a
                    // full review and false for a contact-only record.
                    this.bAURStarted = false;
                    if (this.aur.NonAUR ?? false)
                    {
                        MessageDialog.Information("Information", "Patient Contact Record has been created.");
                        this.RaiseEvent(new FlaggedEventArgs(AURCreatedEvent, false));
                    }
                    else
                    {
                        this.RaiseEvent(new FlaggedEventArgs(AURCreatedEvent, true));
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure re-enables both buttons so the user can try again.
                this.buttonConsent.IsEnabled = true;
                this.buttonContact.IsEnabled = true;
                App.Logger.Trace(ex, "Error creating AUR");
                MessageDialog.Error("Error", "An error occured while creating the AUR.", ex.ToString());
            }
            finally
            {
                m.Reject();
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Renders the reviewer signature into the record, then builds the report off the UI thread
        /// and writes the PDF to App.PdfPath. Returns the file path, or an empty string after
        /// showing an error when any step fails, including errors thrown inside the task, which
        /// surface at the await.
        /// </summary>
        private async Task<string> GeneratePDF()
        {
            string filepath = "";
            App.Logger.Trace("Generating PDF file...");

            try
            {
                var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)this.signature.ActualWidth,
                    (int)this.signature.ActualHeight,
                    96, 96, System.Windows.Media.PixelFormats.Default);
                bmp.Render(this.signature);

                using (var stream = new System.IO.MemoryStream())
                {
                    System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
                    encoder.Save(stream);
                    this.aur.ReviewerSignature = Convert.ToBase64String(stream.ToArray());
                }

                await Task.Factory.StartNew(() =>
                {
                    // Each data source holds exactly one row: this review, its patient and the
                    // current user as reviewer.
                    AURDataSet<AUR2> dataset = new AURDataSet<AUR2>();
                    dataset.AURs.Add(this.aur);
                    dataset.Patients.Add(this.p);
                    dataset.Reviewers.Add(App.CurrentUser);

                    Microsoft.Reporting.WinForms.LocalReport report = new Microsoft.Reporting.WinForms.LocalReport();
                    // The report definition is read from an embedded resource, and the data source
                    // names below must match those it declares.
                    report.LoadReportDefinition(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalraLix.AURForm_BnB.rdlc"));
                    report.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource { Name = "DS_AUR", Value = dataset.AURs });
                    report.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource { Name = "DS_Patient", Value = dataset.Patients });
                    report.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource { Name = "DS_Reviewer", Value = dataset.Reviewers });

                    String mimeType = null;
                    String encoding = null;
                    String fileNameExtension = null;
                    String[] streamids = null;
                    Microsoft.Reporting.WinForms.Warning[] warnings = null;
                    // Rendering to PDF with null device info uses the renderer's defaults;
                    // warnings are only logged and do not stop the file from being written.
                    Byte[] bytes = report.Render("PDF", null, out mimeType, out encoding, out fileNameExtension, out streamids, out warnings);
                    App.Logger.Trace(string.Format("PDF render: {0} bytes", bytes.Length));
                    if (warnings.Length > 0)
                    {
                        foreach (Microsoft.Reporting.WinForms.Warning w in warnings)
                        {
                            App.Logger.Trace(w.Message);
                        }
                    }

                    // The file is named from the patient ID plus a timestamp on the 24-hour
                    // clock.
                    filepath = System.IO.Path.Combine(App.PdfPath, "AUR_" + this.p.ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".PDF");
                    // File.Create overwrites any file of the same name.
                    using (var fs = System.IO.File.Create(filepath))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                        App.Logger.Trace("PDF has been written to file: " + filepath);
                    }
                });
            }
            catch (Exception ex)
            {
                filepath = "";
                App.Logger.Trace(ex, "Error generating AUR pdf");
                MessageDialog.Error("Error", "An error occured while generating the AUR pdf form.", ex.ToString());
            }

            return filepath;
        }
    }
}

/*
 * Runs a form page where a reviewer records one AUR for a patient and saves it in one of two ways:
 * as a full AUR, with patient consent and a generated PDF, or as a contact-only record. SetPatient
 * resets the controls, loads the dropdown lists from AURContext and prefills them from the
 * patient's most recent AUR. Change handlers then copy the controls into the shared aur model
 * through ReadAUR and enable the two save buttons once the mandatory fields are filled and the
 * advice has been edited. The consent button opens a consent dialog whose Accepted event saves a
 * full AUR, while the contact button saves at once through the same SaveAUR. SaveAUR validates the
 * form, renders the PDF for a full AUR, writes all data in one context and raises created or
 * failed events for the host, while bAURStarted makes OnBeforeDeactivate ask before an unsaved
 * form is left.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Reporting.WinForms;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace CalraLix
{
    public partial class CreateAurProject1 : CreateAURPage
    {
        /// <summary>
        /// Set by any edit or by opening the consent dialog, and cleared by SetPatient and after a
        /// successful save; while it is true, OnBeforeDeactivate asks before the page is left.
        /// </summary>
        private bool bAURStarted;
        /// <summary>
        /// Becomes true only in textAdvice_TextChanged for non-placeholder text and is reset by
        /// SetPatient; both save buttons stay disabled until it is set, so the advice must be
        /// edited after the form is loaded.
        /// </summary>
        private bool bAdviceChanged;
        /// <summary>
        /// Patient under review, replaced by SetPatient; its AURs, notes, practice and GP fields
        /// feed the prefill, the PDF and the save.
        /// </summary>
        private Patient p = new Patient();
        /// <summary>
        /// Working model rebuilt from the controls by each ReadAUR call; SaveAUR converts it to an
        /// AUR entity for storage and GeneratePDF passes it to the report.
        /// </summary>
        private AUR1 aur = new AUR1();

        /// <summary>
        /// SetPatient replaces this dialog and attaches Consent_Accepted to the new one, so each
        /// patient gets a fresh dialog with its own answers.
        /// </summary>
        private ConsentDialogNew consent = new ConsentDialogNew();

        private const int TextAdviceMaxLines = 10;

        private const int TextAdviceMaxWidth = 90;

        /// <summary>
        /// Placeholder shown greyed in the advice box while nothing is typed; ReadAUR and the text
        /// handlers compare against it and treat it as empty advice.
        /// </summary>
        private const string TextAdviceHelpful = "COSPA" +
                                                 "\n C = Clinical rational" +
                                                 "\n O = Output" +
                                                 "\n S = Stoma/Skin condition" +
                                                 "\n P = Prescription codes" +
                                                 "\n A = Amount of pouches required/Daily changes";
        /// <summary>
        /// Prefix put before advice copied from the patient's last AUR; its 23 characters count
        /// toward the 1000-character limit applied in SetLastAUR.
        /// </summary>
        private const string TextAdviceCopy = "[...previous AUR note] ";

        public CreateAurProject1()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Lets the host cancel navigation: with an unsaved form it returns true only when the user
        /// picks OK in the warning, and otherwise it defers to the base page.
        /// </summary>
        public override async Task<bool> OnBeforeDeactivate()
        {
            if (bAURStarted)
            {
                return MessageDialogResult.OK == await MessageDialog.WarningAsync("Warning", "You are about to leave the AUR form without saving it, press " +
                "\"OK\" to leave, or \"Cancel\" to return to the AUR", "", MessageDialogButtons.OkCancel);
            }
            return await base.OnBeforeDeactivate();
        }

        /// <summary>
        /// Every control is put back to its starting state before the last AUR's values are copied
        /// on top, so nothing from the previous patient remains.
        /// </summary>
        public override void SetPatient(Patient p)
        {
            this.p = p;
            aur = new AUR1();
            consent = new ConsentDialogNew();
            consent.Accepted += new RoutedEventHandler(Consent_Accepted);

            buttonConsent.IsEnabled = false;
            buttonContact.IsEnabled = false;

            App.Logger.Trace("AUR Page");

            using (var db = new AURContext())
            {
                // Each list holds only entries flagged common and not deleted, where a null
                // deleted flag counts as not deleted, sorted by name; ToList loads them fully
                // before the context is disposed.
                comboLocation.ItemsSource = db.Locations.Where(x => x.IsCommon == true && (x.IsDeleted == null || x.IsDeleted == false)).OrderBy(x => x.Name).ToList();
                comboReason.ItemsSource = db.Reasons.Where(x => x.IsCommon == true && (x.IsDeleted == null || x.IsDeleted == false)).OrderBy(x => x.Name).ToList();
                comboFollowUp.ItemsSource = db.FollowUpActions.Where(x => x.IsCommon == true && (x.IsDeleted == null || x.IsDeleted == false)).OrderBy(x => x.Name).ToList();
            }


            // The review date defaults to today and the time box to the current hour and minute;
            // ReadAUR joins the two into ReviewDate.
            dateReview.SelectedDate = DateTime.Today;
            timebox1.UnmaskedText = DateTime.Now.ToString("HH:mm");

            checkIleostomy.IsChecked = false;
            checkColostomy.IsChecked = false;
            checkUrostomy.IsChecked = false;
            checkISC.IsChecked = false;
            checkTypeOther.IsChecked = false;
            textTypeOther.Clear();

            // Advice starts as the grey placeholder on a light red background, the same look that
            // textAdvice_Leave restores when the box is emptied.
            textAdvice.Text = TextAdviceHelpful;
            textAdvice.Foreground = SystemColors.GrayTextBrush;
            textAdvice.Background = new SolidColorBrush(Color.FromRgb(255, 221, 221));

            checkRequestFromPatient.IsChecked = false;
            checkRequestFromHCPRef.IsChecked = false;
            textRequestFromName.Clear();
            textOtherPersonName.Clear();
            textOtherPersonRelationship.Clear();


            // All four outcome boxes start ticked, so ReadAUR records them as true unless the
            // reviewer unticks them.
            checkOutcome1.IsChecked = true;
            checkOutcome2.IsChecked = true;
            checkOutcome3.IsChecked = true;
            checkOutcome4.IsChecked = true;

            // Reviewer name and contact come from the logged-in user; SaveAUR checks both as
            // mandatory fields.
            textReviewerName.Text = App.CurrentUser.FullName;
            textReviewerContact.Text = App.CurrentUser.PhoneNumber;

            // The canvas loses its strokes and any stored background here, and the saved image, if
            // there is one, is shown again below.
            signature.Strokes.Clear();
            signature.Background = null;
            // Each product question has three radios: 0 means yes, 1 means no and 2 means not
            // answered. Checking every 2 radio makes ReadAUR store null for all four questions.
            radioProduct10.IsChecked = false;
            radioProduct20.IsChecked = false;
            radioProduct30.IsChecked = false;
            radioProduct40.IsChecked = false;
            radioProduct11.IsChecked = false;
            radioProduct21.IsChecked = false;
            radioProduct31.IsChecked = false;
            radioProduct41.IsChecked = false;
            radioProduct12.IsChecked = true;
            radioProduct22.IsChecked = true;
            radioProduct32.IsChecked = true;
            radioProduct42.IsChecked = true;

            App.Logger.Trace("Signature");
            // The stored signature is a PNG, decoded fully with OnLoad so the stream can be
            // disposed, then frozen and used as the canvas background. ReadAUR renders the canvas
            // with this background, so the old signature carries over unless it is cleared.
            if (App.CurrentUser.Signature != null)
            {
                using (MemoryStream ms = new MemoryStream(App.CurrentUser.Signature))
                {
                    var decoder = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    if (decoder.Frames.Count() > 0)
                    {
                        var bitmap = decoder.Frames.First();
                        bitmap.Freeze();
                        signature.Background = new ImageBrush(bitmap);
                    }
                }
            }
            // The prefill runs after the defaults, so the last AUR's values take priority.
            SetLastAUR();
            // Clearing the flags and buttons last undoes anything change handlers may have set
            // while the controls above were reset and prefilled. A freshly loaded form then does
            // not count as started, and copied advice does not count as edited.
            bAURStarted = false;
            bAdviceChanged = false;
            buttonConsent.IsEnabled = false;
            buttonContact.IsEnabled = false;
        }

        /// <summary>
        /// Copies location, reason, follow-up, patient type and advice from the patient's AUR with
        /// the latest ReviewDate; with no earlier AUR, the defaults from SetPatient stay.
        /// </summary>
        private void SetLastAUR()
        {
            App.Logger.Trace("SetLastAUR");
            AUR lastAUR = p.AURs.OrderByDescending(x => x.ReviewDate).FirstOrDefault();
            if (lastAUR != null)
            {
                comboLocation.SelectedValue = lastAUR.LocationID;
                comboReason.SelectedValue = lastAUR.ReasonID;
                comboFollowUp.SelectedValue = lastAUR.FollowUpActionID;
                // A null type flag on an older record counts as unticked, and Other is ticked only
                // when its text is present.
                checkIleostomy.IsChecked = lastAUR.TypeIleostomy ?? false;
                checkColostomy.IsChecked = lastAUR.TypeColostomy ?? false;
                checkUrostomy.IsChecked = lastAUR.TypeUrostomy ?? false;
                checkISC.IsChecked = lastAUR.TypeISC ?? false;
                checkTypeOther.IsChecked = !string.IsNullOrEmpty(lastAUR.TypeOther);
                textTypeOther.Text = lastAUR.TypeOther;

                // Empty advice keeps the placeholder. Otherwise, 1200 characters of old advice
                // plus the 23-character prefix give 1223, which is cut to the first 997 characters
                // plus "..." for exactly 1000.
                if (!string.IsNullOrEmpty(lastAUR.Advice))
                {
                    var advice = TextAdviceCopy + lastAUR.Advice;
                    if (advice.Length > 1000)
                        advice = advice.Substring(0, 997) + "...";
                    textAdvice.Text = advice;
                    textAdvice.Foreground = SystemColors.WindowTextBrush;
                }
            }
        }

        /// <summary>
        /// Copies every control into the aur model. It runs on most edits and again before consent
        /// and save, so each call must leave the model complete; it also renders the reviewer
        /// signature and overwrites the current user's signature bytes in memory.
        /// </summary>
        public override void ReadAUR()
        {
            // Each read describes a new record that is not yet uploaded and is owned by the
            // current user; the ID and flags are set again on every call.
            aur.AURID = 0;
            aur.OwnerID = App.CurrentUser.ID;
            aur.Status = false;
            aur.Location = comboLocation.Text;
            aur.Reason = comboReason.Text;
            aur.FollowUp = comboFollowUp.Text;
            // The placeholder counts as no advice.
            aur.Advice = (textAdvice.Text == TextAdviceHelpful) ? "" : textAdvice.Text;
            aur.PatientID = p.ID;
            aur.Modified = DateTime.Now;
            aur.Uploaded = false;

            // An ID is taken only when the combo has a selection whose value parses as a long;
            // otherwise the ID already in the model is left unchanged.
            long temp = 0;
            if (comboLocation.SelectedValue != null && long.TryParse(comboLocation.SelectedValue.ToString(), out temp))
            {
                aur.LocationID = temp;
            }

            if (comboReason.SelectedValue != null && long.TryParse(comboReason.SelectedValue.ToString(), out temp))
            {
                aur.ReasonID = temp;
            }

            if (comboFollowUp.SelectedValue != null && long.TryParse(comboFollowUp.SelectedValue.ToString(), out temp))
            {
                aur.FollowUpActionID = temp;
            }

            // The date falls back to today, and TimeSpan.Parse then adds the time box text, so
            // "14:30" gives the selected date at 14:30. If the text does not parse, the exception
            // is ignored and the time stays at midnight.
            aur.ReviewDate = dateReview.SelectedDate ?? DateTime.Today;
            try
            {
                aur.ReviewDate = aur.ReviewDate.Date + TimeSpan.Parse(timebox1.Text);
            }
            catch (Exception) { }

            // Type flags keep the nullable check state; the Other text is stored only when Other
            // is ticked and is null otherwise.
            aur.TypeIleostomy = checkIleostomy.IsChecked;
            aur.TypeColostomy = checkColostomy.IsChecked;
            aur.TypeUrostomy = checkUrostomy.IsChecked;
            aur.TypeISC = checkISC.IsChecked;
            aur.TypeOther = (checkTypeOther.IsChecked ?? false) ? textTypeOther.Text : null;
            aur.Outcome1 = checkOutcome1.IsChecked ?? false;
            aur.Outcome2 = checkOutcome2.IsChecked ?? false;
            aur.Outcome3 = checkOutcome3.IsChecked ?? false;
            aur.Outcome4 = checkOutcome4.IsChecked ?? false;

            aur.RequestFromPatient = checkRequestFromPatient.IsChecked ?? false;
            aur.RequestFromHCPRef = checkRequestFromHCPRef.IsChecked ?? false;
            aur.RequestFromName = textRequestFromName.Text;
            aur.OtherPersonName = textOtherPersonName.Text;
            aur.OtherPersonRelationship = textOtherPersonRelationship.Text;

            aur.ReviewerName = textReviewerName.Text;
            aur.ReviewerContact = textReviewerContact.Text;

            //product
            aur.CurrentDAC = radioProduct11.IsChecked != true && radioProduct10.IsChecked == true ? true : (radioProduct11.IsChecked == true ? false : (bool?)null);
            // Like CurrentDAC above, each answer is tri-state: if the 1 radio is checked the
            // answer is false, else if the 0 radio is checked it is true, else it is null. So
            // radioProduct20 checked gives true, while the default radioProduct22 gives null.
            aur.CurrentMainProduct = radioProduct21.IsChecked != true && radioProduct20.IsChecked == true ? true : (radioProduct21.IsChecked == true ? false : (bool?)null);
            aur.ConversionOfProduct = radioProduct31.IsChecked != true && radioProduct30.IsChecked == true ? true : (radioProduct31.IsChecked == true ? false : (bool?)null);
            aur.ConversionOfDelivery = radioProduct41.IsChecked != true && radioProduct40.IsChecked == true ? true : (radioProduct41.IsChecked == true ? false : (bool?)null);

            // Counts start at 1. A history row for the same location and review day raises both
            // counts to that row's count plus one, so a stored count of 3 gives 4; reviews with no
            // location ID, or at "Patients Home" in any letter case, keep 1.
            aur.CountThis = 1;
            aur.CountTotal = 1;

            if (aur.LocationID != null && aur.LocationID > 0 && !aur.Location.Equals("Patients Home", StringComparison.OrdinalIgnoreCase))
            {
                using (var db = new AURContext())
                {
                    var locationHistory = db.AURLocationHistories.Where(x => x.LocationID == aur.LocationID && x.Date == aur.ReviewDate.Date).FirstOrDefault();
                    if (locationHistory != null)
                    {
                        aur.CountThis = locationHistory.Count + 1;
                        aur.CountTotal = locationHistory.Count + 1;
                    }
                }
            }

            // The canvas is rendered only after layout has given it a size, because a zero-size
            // RenderTargetBitmap cannot be created. The PNG replaces the user's in-memory
            // signature and is also stored in the model as base64.
            if (signature.ActualWidth > 0 && signature.ActualHeight > 0)
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)signature.ActualWidth, (int)signature.ActualHeight, 96d, 96d, PixelFormats.Default);
                rtb.Render(signature);

                using (MemoryStream ms = new MemoryStream())
                {
                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    pngEncoder.Save(ms);
                    App.CurrentUser.Signature = ms.ToArray();
                    aur.ReviewerSignature = Convert.ToBase64String(App.CurrentUser.Signature);
                }
            }
        }

        /// <summary>
        /// Opens consent only when the patient's practice details are complete; otherwise
        /// PracticeRequiredEvent is raised for the host to handle.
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
                RaiseEvent(new RoutedEventArgs(PracticeRequiredEvent));
            }
        }

        /// <summary>
        /// The contact-only path marks the model as NonAUR, which lets SaveAUR skip both the
        /// consent check and the PDF, and then saves at once; the same practice check comes first.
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
                RaiseEvent(new RoutedEventArgs(PracticeRequiredEvent));
            }
        }

        /// <summary>
        /// Clears the placeholder, marks the form as started, refreshes the model and hands the
        /// patient and model to the consent dialog, which is shown modeless. The save continues
        /// later in Consent_Accepted, not here.
        /// </summary>
        public override void ShowConsent()
        {
            App.Logger.Trace("Show Consent");
            if (textAdvice.Text == TextAdviceHelpful)
            {
                textAdvice.Text = "";
            }
            this.Cursor = Cursors.Wait;
            try
            {
                bAURStarted = true;
                ReadAUR();
                consent.SetData(p, aur);
                // The cursor is reset before the dialog appears so no wait cursor shows while it
                // is up; the final reset covers the error path.
                this.Cursor = Cursors.Arrow;
                App.GetMainWindow().ShowModelessDialog(consent);
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error creating AUR preview");
                MessageDialog.Error("Error", "An error occured while creating the AUR preview.", ex.ToString(), MessageDialogButtons.OK);
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Copies the dialog's answers and the patient signature into the model, then saves.
        /// SaveAUR runs even if the copy failed, and its own check of consent.Agree decides whether
        /// a full AUR goes ahead.
        /// </summary>
        private async void Consent_Accepted(object sender, EventArgs e)
        {
            App.Logger.Trace("Consent accepted");
            try
            {
                // Consent is for a full AUR, even after a failed contact-only save.
                aur.NonAUR = false;
                aur.Email = consent.textEmail.Text;
                // Care programme enrolment is kept only when an email was given; with no email it
                // is forced to false.
                aur.CareProgram = string.IsNullOrEmpty(aur.Email) ? false : (consent.checkCareProgram.IsChecked ?? false);
                aur.PaperCopy = consent.checkPaper.IsChecked;
                aur.YouAreThe = consent.YouAreThe;
                aur.Agree1 = consent.Agree1;
                aur.Agree2 = consent.Agree2;
                aur.Agree3 = consent.Agree3;
                aur.Agree4 = consent.Agree4;
                aur.Agree5 = consent.Agree5;
                aur.Agree6 = consent.Agree6;

                // The patient's signature canvas is rendered at its laid-out size and stored as a
                // base64 PNG, like the reviewer's.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)consent.signature.ActualWidth, (int)consent.signature.ActualHeight, 96d, 96d, PixelFormats.Default);
                rtb.Render(consent.signature);

                using (MemoryStream ms = new MemoryStream())
                {
                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    pngEncoder.Save(ms);
                    aur.PatientSignature = Convert.ToBase64String(ms.ToArray());
                }
                App.Logger.Info("Patient Consent saved");
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error saving patient consent");
                MessageDialog.Error("Error", "An error occured while saving the patient consent", ex.ToString(), MessageDialogButtons.OK);
            }
            await SaveAUR();
        }

        private void textAdvice_PreviewTouchDown(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the advice box's colour, counter and save buttons in step with its text. The
        /// placeholder counts as empty for the background but, unlike typed text, never marks the
        /// form as started or the advice as changed.
        /// </summary>
        private void textAdvice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textAdvice.Text == TextAdviceHelpful || String.IsNullOrEmpty(textAdvice.Text))
            {
                textAdvice.Background = new SolidColorBrush(Color.FromRgb(255, 221, 221));
            }
            else
            {
                textAdvice.Background = SystemColors.WindowBrush;
            }

            if (textAdvice.Text == TextAdviceHelpful)
            {
                labelAdviceCount.Content = "";
            }
            else
            {
                bAURStarted = true;
                bAdviceChanged = true;
                // With a MaxLength of 1000 and 998 characters typed, n is 2 and the label reads "2
                // characters left"; only an n of exactly 1 uses the singular.
                int n = textAdvice.MaxLength - textAdvice.Text.Length;
                labelAdviceCount.Content = n.ToString() + (n == 1 ? " character left" : " characters left");
                // The model is refreshed before UpdateButtons so the mandatory-field check sees
                // the current controls.
                ReadAUR();
                UpdateButtons();
            }
        }

        /// <summary>
        /// Restores the placeholder and its colours when focus leaves an empty box.
        /// </summary>
        private void textAdvice_Leave(object sender, EventArgs e)
        {
            if (textAdvice.Text.Length == 0)
            {
                textAdvice.Text = TextAdviceHelpful;
                textAdvice.Foreground = SystemColors.GrayTextBrush;
                textAdvice.Background = new SolidColorBrush(Color.FromRgb(255, 221, 221));
            }
        }

        /// <summary>
        /// Removes the placeholder on entry so typing starts in an empty box with the normal text
        /// colour.
        /// </summary>
        private void textAdvice_Enter(object sender, EventArgs e)
        {
            if (textAdvice.Text == TextAdviceHelpful)
            {
                textAdvice.Text = "";
                textAdvice.Foreground = System.Windows.SystemColors.WindowTextBrush;
            }
        }

        /// <summary>
        /// Removing the background also drops the stored signature image, so the next render gives
        /// a blank signature unless new strokes are drawn.
        /// </summary>
        private void ClearSignature_Click(object sender, RoutedEventArgs e)
        {
            signature.Strokes.Clear();
            signature.Background = null;
        }

        /// <summary>
        /// Marks the user's signature as changed so that SaveAUR writes the new image to the user's
        /// database row.
        /// </summary>
        private void signature_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {

            App.CurrentUser.SignatureChanged = true;
            App.Logger.Trace("Nurse signature has been changed");
        }

        /// <summary>
        /// Drawing the signature counts as starting the form, and marking the touch handled stops
        /// it from routing further up the element tree.
        /// </summary>
        private void signature_TouchDown(object sender, TouchEventArgs e)
        {
            bAURStarted = true;
            e.Handled = true;
        }

        /// <summary>
        /// Handled stops the bubbling SelectionChanged from reaching parent elements. After
        /// ReadAUR, the selected DDLItem's name and ID overwrite what ReadAUR read, so the model
        /// takes the new selection straight from the event source.
        /// </summary>
        private void comboLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            bAURStarted = true;
            ReadAUR();
            DDLItem item = ((ComboBox)e.OriginalSource).SelectedItem as DDLItem;
            if (item != null)
            {
                aur.Location = item.Name;
                aur.LocationID = item.ID;
            }
            UpdateButtons();
        }

        /// <summary>
        /// Same steps as comboLocation_SelectionChanged, for the reason list.
        /// </summary>
        private void comboReason_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            bAURStarted = true;
            ReadAUR();
            DDLItem item = ((ComboBox)e.OriginalSource).SelectedItem as DDLItem;
            if (item != null)
            {
                aur.Reason = item.Name;
                aur.ReasonID = item.ID;
            }
            UpdateButtons();
        }

        /// <summary>
        /// Same steps as comboLocation_SelectionChanged, for the follow-up list.
        /// </summary>
        private void comboFollowUp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            bAURStarted = true;
            ReadAUR();
            DDLItem item = ((ComboBox)e.OriginalSource).SelectedItem as DDLItem;
            if (item != null)
            {
                aur.FollowUp = item.Name;
                aur.FollowUpActionID = item.ID;
            }
            UpdateButtons();
        }


        /// <summary>
        /// Shared handler for fields that count toward completion: it marks the form as started,
        /// refreshes the model and re-evaluates the buttons.
        /// </summary>
        private void AURMandatoryField_Changed(object sender, RoutedEventArgs e)
        {
            bAURStarted = true;
            ReadAUR();
            UpdateButtons();
        }

        /// <summary>
        /// Both save buttons share one state: enabled only when IsFilled reports the mandatory
        /// fields as present and the advice has been edited since the patient was loaded.
        /// </summary>
        private void UpdateButtons()
        {
            var mf = new AUR1.MandatoryFields();
            bool isCompleted = aur.IsFilled(ref mf);

            buttonConsent.IsEnabled = isCompleted && bAdviceChanged;
            buttonContact.IsEnabled = isCompleted && bAdviceChanged;
        }

        /// <summary>
        /// Handler for fields outside the completion check; it only marks the form as started and
        /// leaves the model and buttons as they are.
        /// </summary>
        private void AURField_Changed(object sender, RoutedEventArgs e)
        {
            bAURStarted = true;
        }

        /// <summary>
        /// Final save for both paths. It re-reads the form, validates it, makes the PDF for a full
        /// AUR, writes everything in one AURContext and raises AURCreatedEvent; a validation or PDF
        /// failure raises AURFailedEvent instead.
        /// </summary>
        private async Task SaveAUR()
        {
            this.Cursor = Cursors.Wait;
            // The buttons are disabled first so a second click cannot start another save while
            // this one awaits.
            this.buttonConsent.IsEnabled = false;
            this.buttonContact.IsEnabled = false;
            var progress = new ProgressMessage("");
            try
            {
                ReadAUR();

                AUR1.MandatoryFields fields = new AUR1.MandatoryFields();
                // The save goes ahead only when IsCompleted passes and the record is either
                // contact-only or has consent.Agree true. A full AUR without agreement also lands
                // in this branch, where the list of missing fields may be empty.
                if (!aur.IsCompleted(ref fields) || !((aur.NonAUR ?? false) || consent.Agree))
                {
                    App.Logger.Trace("The AUR form is not completed");
                    StringBuilder sb = new StringBuilder();

                    // All highlight borders are reset before missing fields are marked, so marks
                    // from an earlier failed attempt do not linger.
                    comboLocation.SetValue(Border.BorderBrushProperty, Brushes.Black);
                    comboReason.SetValue(Border.BorderBrushProperty, Brushes.Black);
                    comboFollowUp.SetValue(Border.BorderBrushProperty, Brushes.Black);
                    brdPatientType.SetValue(Border.BorderThicknessProperty, new Thickness(0.0 ));
                    textReviewerName.SetValue(Border.BorderBrushProperty, Brushes.Black);
                    textReviewerContact.SetValue(Border.BorderBrushProperty, Brushes.Black);

                    // Each missing field is added to a comma-separated list and highlighted, so a
                    // missing location and patient type give "Location, Patient type"; the patient
                    // type group is marked with border thickness 1 instead of a colour.
                    if (!fields.LocationIsFilled)
                    {
                        sb.Append("Location");
                        comboLocation.SetValue(Border.BorderBrushProperty, Brushes.Red);
                    }
                    if (!fields.ReasonIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append("Reason for review");
                        comboReason.SetValue(Border.BorderBrushProperty, Brushes.Red);
                    }
                    if (!fields.FollowUpIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append("Follow up action");
                        comboFollowUp.SetValue(Border.BorderBrushProperty, Brushes.Red);
                    }
                    if (!fields.TypeIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append("Patient type");
                        brdPatientType.SetValue(Border.BorderThicknessProperty, new Thickness(1));
                    }
                    if (!fields.ReviewerNameIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append("Reviewer name");
                        textReviewerName.SetValue(Border.BorderBrushProperty, Brushes.Red);
                    }
                    if (!fields.ReviewerContactIsFilled)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append("Reviewer contact number");
                        textReviewerContact.SetValue(Border.BorderBrushProperty, Brushes.Red);
                    }

                    MessageDialog.Warning("Warning", "The AUR form is not completed. Please specify the next fields: " + sb.ToString(), "", MessageDialogButtons.OK);
                    RaiseEvent(new RoutedEventArgs(AURFailedEvent));
                }
               else
                {
                    string filepath = null;
                    // Only a full AUR gets a PDF. An empty path from GeneratePDF means it failed,
                    // so the buttons are re-enabled for another try and nothing is stored.
                    if (!(aur.NonAUR ?? false))
                    {
                        progress.Description = "Generating AUR...";
                        filepath = await GeneratePDF();
                        if (string.IsNullOrEmpty(filepath))
                        {
                            this.buttonConsent.IsEnabled = true;
                            this.buttonContact.IsEnabled = true;
                            MessageDialog.Warning("Warning", "The AUR form is not completed. An error occured while generating the AUR pdf form.", "", MessageDialogButtons.OK);
                            RaiseEvent(new RoutedEventArgs(AURFailedEvent));
                        }
                        else
                        {
                            // Only the file name is stored on the record, not its folder.
                            aur.File = System.IO.Path.GetFileName(filepath);
                        }
                    }

                    // Reached for a contact-only record or for a full AUR whose PDF was written.
                    if ((aur.NonAUR ?? false) || !string.IsNullOrEmpty(filepath))
                    {
                        progress.Description = "Updating patient data...";
                        using (var db = new AURContext())
                        {
                            DbContextTransaction transaction = null;
                            // This uses the same exclusion rule as ReadAUR, so the stored count
                            // matches the number printed on the form. AddOrUpdate writes
                            // CountTotal as the new total of the review day.
                            if (aur.LocationID != null && aur.LocationID > 0 && !aur.Location.Equals("Patients Home", StringComparison.OrdinalIgnoreCase))
                            {
                                db.AURLocationHistories.AddOrUpdate(new AURLocationHistory { LocationID = (long)aur.LocationID, Date = aur.ReviewDate.Date, Count = aur.CountTotal });
                            }
                            // The signature is written to the user row only when strokes were
                            // drawn since the flag was last set.
                            if (App.CurrentUser.SignatureChanged ?? false)
                            {
                                var user = db.Users.Where(x => x.ID == App.CurrentUser.ID).First();
                                user.Signature = App.CurrentUser.Signature;
                                user.SignatureChanged = true;
                            }
                            // The patient row records the current user as modifier and has its
                            // SafeToRemove flag cleared; the consent email replaces the patient's
                            // email only for a full AUR.
                            var patient = db.Patients.Where(x => x.ID == p.ID).First();
                            patient.ModifiedUserID = App.CurrentUser.ID;
                            if (!(aur.NonAUR ?? false))
                            {
                                patient.Email = aur.Email;
                            }
                            patient.SafeToRemove = false;

                            // A non-null Modified on the loaded patient means the GP details were
                            // edited; they and the practice are copied over only if the user
                            // confirms.
                            if (p.Modified != null)
                            {
                                if (MessageDialogResult.Yes == await MessageDialog.QuestionAsync("Question", "The GP details have been changed and will be sent to MiME. Are you sure?", "", MessageDialogButtons.YesNo))
                                {
                                    patient.GP_Title = p.GP_Title;
                                    patient.GP_FirstName = p.GP_FirstName;
                                    patient.GP_LastName = p.GP_LastName;
                                    patient.Modified = p.Modified;
                                    if (p.Practice != null)
                                    {
                                        // A practice with ID 0 is new and is inserted. Any other
                                        // ID updates the stored practice's address and phone,
                                        // which is skipped if no such practice exists.
                                        if (p.Practice.ID != 0)
                                        {
                                            var practice = db.Practices.Where(x => x.ID == p.Practice.ID).FirstOrDefault();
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
                                            // The new practice is saved at once for its ID, in a
                                            // transaction that the last save commits.
                                            transaction = db.Database.BeginTransaction();
                                            var practice = db.Practices.Add(p.Practice);
                                            db.SaveChanges();
                                            patient.PracticeID = practice.ID;
                                        }
                                    }
                                }
                            }

                            // Patient notes edited in memory (Modified set and text non-empty) are
                            // inserted or updated by ID.
                            var notes = p.Notes.Where(x => x.Modified != null && !String.IsNullOrEmpty(x.Text)).ToArray();
                            if (notes.Length > 0)
                            {
                                db.Notes.AddOrUpdate(x => x.ID, notes);
                            }

                            // The model is converted to an AUR entity and upserted.
                            db.AURs.AddOrUpdate(new AUR(aur));

                            // A contact-only record also gets a note holding its advice text,
                            // date, location, reason and follow-up.
                            if (aur.NonAUR ?? false)
                            {
                                var note = new Note();
                                note.ID = 0;
                                note.PatientID = aur.PatientID;
                                note.Nurse = App.CurrentUser.FullName;
                                note.Text = aur.Advice;
                                note.Date = aur.ReviewDate;
                                note.LocationID = aur.LocationID;
                                note.ReasonID = aur.ReasonID;
                                note.FollowUpActionID = aur.FollowUpActionID;
                                db.Notes.AddOrUpdate(note);
                            }

                            // One SaveChanges writes everything; a transaction opened for a new
                            // practice is committed only after that call succeeds.
                            db.SaveChanges();
                            if (transaction != null)
                            {
                                transaction.Commit();
                            }
                            App.Logger.Info("AUR saved");
                        }
                        // The PDF opens only for a full AUR, and clearing bAURStarted lets the
                        // host navigate away without the unsaved warning.
                        if (!string.IsNullOrEmpty(filepath))
                        {
                            App.OpenExternal(filepath, "AUR form");
                        }
                        bAURStarted = false;
                        // The flag on AURCreatedEvent tells the host which kind was saved: false
                        // for contact-only, true for a full AUR.
                        if (aur.NonAUR ?? false)
                        {
                            MessageDialog.Information("Information", "Patient Contact Record has been created.", "", MessageDialogButtons.OK);
                            RaiseEvent(new FlaggedEventArgs(AURCreatedEvent, false));
                        }
                        else
                        {
                            RaiseEvent(new FlaggedEventArgs(AURCreatedEvent, true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception re-enables the buttons so the save can be retried.
                this.buttonConsent.IsEnabled = true;
                this.buttonContact.IsEnabled = true;
                App.Logger.Trace(ex, "Error creating AUR");
                MessageDialog.Error("Error", "An error occured while creating the AUR.", ex.ToString(), MessageDialogButtons.OK);
            }
            finally
            {
                // Runs on every path, including a validation stop, so Reject is always called on
                // the progress message and the cursor is always restored.
                progress.Reject();
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Renders the AUR form to a PDF in App.PdfPath and returns its full path, or an empty
        /// string on any error, which SaveAUR treats as a failure.
        /// </summary>
        private async Task<string> GeneratePDF()
        {
            string filepath = "";
            App.Logger.Trace("Generating PDF file...");
            try
            {
                // The reviewer signature is rendered again on the UI thread, because WPF visuals
                // can only be rendered on the thread that owns them; the report work then moves to
                // a background task.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)signature.ActualWidth, (int)signature.ActualHeight, 96d, 96d, PixelFormats.Default);
                rtb.Render(signature);

                using (MemoryStream ms = new MemoryStream())
                {
                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    pngEncoder.Save(ms);
                    aur.ReviewerSignature = Convert.ToBase64String(ms.ToArray());
                }
                await Task.Factory.StartNew(() =>
                {
                    // The report gets three single-row sources, and the names DS_AUR, DS_Patient
                    // and DS_Reviewer must match the data set names in the embedded AURForm.rdlc
                    // definition.
                    AURDataSet<AUR1> ds = new AURDataSet<AUR1>();
                    ds.AURs.Add(aur);
                    ds.Patients.Add(p);
                    ds.Reviewers.Add(App.CurrentUser);

                    LocalReport report = new LocalReport();
                    report.LoadReportDefinition(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalraLix.AURForm.rdlc"));
                    ReportDataSource rds1 = new ReportDataSource { Name = "DS_AUR", Value = ds.AURs };
                    report.DataSources.Add(rds1);
                    ReportDataSource rds2 = new ReportDataSource { Name = "DS_Patient", Value = ds.Patients };
                    report.DataSources.Add(rds2);
                    ReportDataSource rds3 = new ReportDataSource { Name = "DS_Reviewer", Value = ds.Reviewers };
                    report.DataSources.Add(rds3);

                    Microsoft.Reporting.WinForms.Warning[] warnings;
                    string[] streamids;
                    string mimetype, encoding, extension;
                    // Render returns the PDF bytes; warnings do not stop the save and are only
                    // logged.
                    byte[] bytes = report.Render("PDF", null, out mimetype, out encoding, out extension, out streamids, out warnings);
                    App.Logger.Trace(String.Format("PDF render: {0} bytes", bytes.Length));
                    if (warnings.Length > 0)
                    {
                        foreach (Microsoft.Reporting.WinForms.Warning warning in warnings)
                        {
                            App.Logger.Trace(warning.Message);
                        }
                    }

                    // The name is AUR_, the patient ID, an underscore and a yyyyMMddHHmmss
                    // timestamp, so patient 42 gives AUR_42_ followed by 14 digits; File.Create
                    // replaces any file of the same name.
                    filepath = System.IO.Path.Combine(App.PdfPath, "AUR_" + p.ID.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".PDF");

                    using (FileStream fs = File.Create(filepath))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                    }
                    App.Logger.Trace("PDF has been written to file: " + filepath);
                });
            }
            catch (Exception ex)
            {
                // Exceptions from the background task surface at the await and land here, so the
                // empty path reports the failure to SaveAUR.
                filepath = "";
                App.Logger.Trace(ex, "Error generating AUR pdf");
                MessageDialog.Error("Error", "An error occured while generating the AUR pdf form.", ex.ToString(), MessageDialogButtons.OK);
            }
            return filepath;
        }
    }
}

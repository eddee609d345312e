/*
 * Fills a WPF consent dialog from a Patient and an AUR2 record, then collects the user's agreement
 * ticks, one "you are" choice and an ink signature. SetData loads the display fields, and the
 * ReadOnly setter hides the save controls and blocks input. The checkbox handlers recompute
 * whether Save is enabled from Agree and YouAreThe. SaveButton_Click repeats that check, adds an
 * email format check, and then calls Accept, while CloseButton_Click asks for confirmation before
 * Reject unless the dialog is read-only.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CalraLix
{
	/// <summary>
	/// Interaction logic for ConsentDialogNew2.xaml
	/// </summary>
	public partial class ConsentDialogNew2 : AURDialog
	{
		/// <summary>
		/// Written only by the ReadOnly setter and read by CloseButton_Click to skip the
		/// leave-without-saving prompt.
		/// </summary>
		bool _ReadOnly;

		/// <summary>
		/// True when at least one of the six agreement boxes is ticked; a null IsChecked counts as
		/// unticked.
		/// </summary>
		public bool Agree => Agree1 || Agree2 || Agree3 || Agree4 || Agree5 || Agree6;
		public bool Agree1 => checkAgree1.IsChecked ?? false;
		public bool Agree2 => checkAgree2.IsChecked ?? false;
		public bool Agree3 => checkAgree3.IsChecked ?? false;
		public bool Agree4 => checkAgree4.IsChecked ?? false;
		public bool Agree5 => checkAgree5.IsChecked ?? false;
		public bool Agree6 => checkAgree6.IsChecked ?? false;

		/// <summary>
		/// Returns 1, 2 or 3 for patient, relative or carer, tested in that order so the first
		/// ticked box wins; 0 means no choice, which keeps Save disabled.
		/// </summary>
		public int YouAreThe
		{
			get
			{
				if (checkYouArePatient.IsChecked ?? false) return 1;
				if (checkYouAreRelative.IsChecked ?? false) return 2;
				if (checkYouAreCarer.IsChecked ?? false) return 3;
				return 0;
			}
		}
		/// <summary>
		/// Write-only. With true, the clear link, bottom grid and Save button collapse, and the
		/// checkboxes and signature take neither focus nor clicks, so the values shown cannot be
		/// changed; false restores all of them.
		/// </summary>
		public bool ReadOnly
		{
			set
			{
				_ReadOnly = value;

				// Collapsed rather than Hidden, so the removed parts take no layout space.
				Visibility vis = (value ? Visibility.Collapsed : Visibility.Visible);
				linkClear.Visibility = vis;
				gridBottom.Visibility = vis;
				buttonSave.Visibility = vis;

				checkAgree1.Focusable = !value;
				checkAgree2.Focusable = !value;
				checkAgree3.Focusable = !value;
				checkAgree4.Focusable = !value;
				checkAgree5.Focusable = !value;
				checkAgree6.Focusable = !value;

				checkAgree1.IsHitTestVisible = !value;
				checkAgree2.IsHitTestVisible = !value;
				checkAgree3.IsHitTestVisible = !value;
				checkAgree4.IsHitTestVisible = !value;
				checkAgree5.IsHitTestVisible = !value;
				checkAgree6.IsHitTestVisible = !value;

				checkYouArePatient.Focusable = !value;
				checkYouAreRelative.Focusable = !value;
				checkYouAreCarer.Focusable = !value;
				checkYouArePatient.IsHitTestVisible = !value;
				checkYouAreRelative.IsHitTestVisible = !value;
				checkYouAreCarer.IsHitTestVisible = !value;

				signature.Focusable = !value;
				signature.IsHitTestVisible = !value;
			}
		}

		public ConsentDialogNew2()
		{
			InitializeComponent();
		}

		public void SetData(Patient p, AUR2 aur)
		{
			{	// shared on both Patient Consent Form and Patient Review Form:-

				//	"Review Date:" = the date of the consultation when AUR is performed; dd/MM/yyyy e.g. 27/01/2013
				//	"Time:" = the time of the consultation when AUR is performed; HH:mm e.g. 16:34

				labelDate.Content = aur.ReviewDate.ToString("dd\\/MM\\/yyyy");
				// The date format above escapes the slash, so it prints literally instead of being
				// replaced by the culture's date separator.
				labelTime.Content = aur.ReviewDate.ToString("HH:mm");

				//	Information about the patient

				labelFirstName.Content = (string.IsNullOrEmpty(p.Title) ? p.FirstName : (p.Title + " " + p.FirstName));
				labelLastName.Content = p.LastName;
				// The label is left empty when no birth date is stored.
				labelDOB.Content = p.DateOfBirth.HasValue ? p.DateOfBirth.Value.ToString("dd\\/MM\\/yyyy") : "";
				labelAddress1.Content = p.Address;
				labelPostcode.Content = p.PostCode;
				labelPhone.Content = p.PhoneNumber;

				// Reset here so a warning from an earlier save attempt does not stay visible.
				lblValidationWhoYouAre.Visibility = Visibility.Hidden;

				// Only "Patients Home", in any letter case, ticks "as above"; any other value
				// ticks Other and shows the location text itself.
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

				//	CountThis of CountTotal:
				//	"Count" - is the numeric count of the number of consultations
				labelCount1.Content = aur.CountThis.ToString();
				labelCount2.Content = aur.CountTotal.ToString();

				//	Information about the patient's GP
				labelGPName.Content = p.GP_Name;
				labelGPAddress1.Content = p.GP_Address;
				labelGPPostcode.Content = p.GP_PostCode;

				checkISC.IsChecked = aur.TypeISC;
				checkIndwelling.IsChecked = aur.TypeIndwelling;
				checkSheath.IsChecked = aur.TypeSheath;
				checkPeristeen.IsChecked = aur.TypePeristeen;
				// The Other box is ticked only when TypeOther has text; OutcomeOther below follows
				// the same rule.
				checkStomaOther.IsChecked = !string.IsNullOrEmpty(aur.TypeOther);
				labelStomaOther.Content = aur.TypeOther;

				labelReason1.Content = aur.Reason;

				labelAdvice2.Text = aur.Advice;
				labelFollowUp.Content = aur.FollowUp;

				checkOutcome1.IsChecked = aur.Outcome1;
				checkOutcome2.IsChecked = aur.Outcome2;
				checkOutcome3.IsChecked = aur.Outcome3;
				checkOutcome4.IsChecked = aur.Outcome4;
				checkOutcome5.IsChecked = aur.Outcome5;
				checkOutcome6.IsChecked = aur.Outcome6;
				checkOutcome7.IsChecked = aur.Outcome7;

				checkOutcomeOther.IsChecked = !string.IsNullOrEmpty(aur.OutcomeOther);
				labelOutcomeOther.Content = aur.OutcomeOther;

				checkRequestFromPatient.IsChecked = aur.RequestFromPatient;
				checkRequestFromHCPRef.IsChecked = aur.RequestFromHCPRef;
				labelRequestFromName.Content = aur.RequestFromName;
				labelOtherPersonName.Content = aur.OtherPersonName;
				labelOtherPersonRelationship.Content = aur.OtherPersonRelationship;

				labelReviewerName.Content = aur.ReviewerName;
				labelReviewerContact.Content = aur.ReviewerContact;

				textEmail.Text = p.Email;

				// default to patient agreeing to be contacted by the care team
				checkCareProgram.IsChecked = true;
			}

			// The current user's signature bytes are decoded as PNG. OnLoad caching reads all
			// pixels before the stream is disposed, and Freeze makes the frame immutable. With no
			// frames, the image keeps its previous source.
			if (App.CurrentUser.Signature != null)
				using (var ms = new System.IO.MemoryStream(App.CurrentUser.Signature))
				{
					PngBitmapDecoder decoder = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
					if (decoder.Frames.Count() > 0)
					{
						BitmapFrame firstFrame = decoder.Frames.First();
						firstFrame.Freeze();
						imageReviewerSign.Source = firstFrame;
					}
				}

			// Each load starts with the form scrolled to the top.
			scroll1.ScrollToTop();
		}

		/// <summary>
		/// Makes the three "you are" boxes behave like radio buttons: ticking one unticks the other
		/// two, which also raises the Unchecked handler for them.
		/// </summary>
		private void checkYouAre_Checked(object sender, RoutedEventArgs e)
		{
			checkYouArePatient.IsChecked = (sender == checkYouArePatient);
			checkYouAreRelative.IsChecked = (sender == checkYouAreRelative);
			checkYouAreCarer.IsChecked = (sender == checkYouAreCarer);
			lblValidationWhoYouAre.Visibility = Visibility.Hidden;
			buttonSave.IsEnabled = Agree && YouAreThe > 0;
		}

		/// <summary>
		/// For example, clearing the only ticked role makes YouAreThe 0, so Save becomes disabled.
		/// </summary>
		private void checkYouAre_Unchecked(object sender, RoutedEventArgs e)
		{
			buttonSave.IsEnabled = Agree && YouAreThe > 0;
		}

		/// <summary>
		/// Save needs at least one agreement and a chosen role.
		/// </summary>
		private void checkAgree_Click(object sender, RoutedEventArgs e)
		{
			buttonSave.IsEnabled = Agree && YouAreThe > 0;
		}

		private async void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// An empty email is accepted. A non-empty one must match this pattern, ignoring case;
			// otherwise the text turns red, an error is shown, and focus returns to the box
			// without saving.
			string emailSpec = "^(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)*)(?<!\\.)@[a-z0-9][\\w\\.-]*[a-z0-9]\\.[a-z][a-z\\.]*[a-z]$";
			if (!string.IsNullOrEmpty(textEmail.Text) && !Regex.IsMatch(textEmail.Text, emailSpec, RegexOptions.IgnoreCase))
			{
				App.Logger.Trace("Email address is not valid: " + textEmail.Text);
				textEmail.Foreground = Brushes.Red;
				await MessageDialog.ErrorAsync("Warning", "Email address is not valid.", "", MessageDialogButtons.OK);
				FocusManager.SetFocusedElement(this, textEmail);
				textEmail.Focus();
				return; // can't proceed, must be fixed
			}

			// If a role is chosen but nothing is agreed, this returns silently; only a missing
			// role shows the label and the message.
			if (!(YouAreThe > 0 && Agree))
			{
				// warn only, allow the use of the "Reject" functionality of this dialog to return without saving
				if (YouAreThe == 0)
				{
					lblValidationWhoYouAre.Visibility = Visibility.Visible;
					App.Logger.Trace("The Consent form is not completed");
					MessageDialog.Error("Warning", "The Consent form is not completed - please specify who you are.", "", MessageDialogButtons.OK);
				}
				return;
			}

			Accept();
		}

		/// <summary>
		/// In read-only mode the dialog closes at once; otherwise only OK in the warning leaves,
		/// and any other result keeps it open.
		/// </summary>
		private async void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			if (!_ReadOnly)
			{
				if (await MessageDialog.WarningAsync("Warning", "You are about to leave the Consent form without saving it, press \"OK\" to leave, or \"Cancel\" to return to the Patient Consent", "", MessageDialogButtons.OkCancel) != MessageDialogResult.OK)
				{
					return;
				}
			}

			Reject();
		}

		private void ClearSignature_Click(object sender, RoutedEventArgs e)
		{
			// Clearing the background as well as the strokes leaves an empty signature area.
			signature.Strokes.Clear();
			signature.Background = null;
		}

		private void textEmail_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Removes the red error colour as soon as the text is edited. The reference comparison
			// works because the save check assigns this same static brush.
			if (textEmail.Foreground == Brushes.Red)
				textEmail.Foreground = SystemColors.WindowTextBrush;
		}

		// prevent people from accidently inking the form
		private void signature_TouchDown(object sender, TouchEventArgs e)
		{
			// Marking the touch-down as handled stops its routing to handlers that do not listen
			// for handled events.
			e.Handled = true;
		}
	}
}

/*
 * Shows a message box inside the main window with one of four system icons, up to two buttons and
 * a details text that can be shown or hidden. The static helpers build a dialog, fill Image,
 * Buttons, Title, Message and Details, and hand it to the main window. The modeless helpers return
 * at once. The modal helpers await the display and then read Result. When the dialog loads, it
 * turns those values into an icon, button captions and the result each button reports, and a click
 * stores that result in Result before accepting.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using System.Drawing;
using System.Windows.Media.Imaging;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : AURDialog
    {
        /// <summary>
        /// Read only in the Loaded handler, so the static helpers must assign these before the
        /// dialog is shown.
        /// </summary>
        private MessageDialogImage Image;
        private MessageDialogButtons Buttons;
        /// <summary>
        /// Results reported by the first and second button; the constructor sets OK and Cancel, and
        /// Loaded overwrites them to match the chosen button set.
        /// </summary>
        private MessageDialogResult _resButton1;
        private MessageDialogResult _resButton2;

        public string Title { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        /// <summary>
        /// Starts as None, and within this class only the two button click handlers assign it.
        /// </summary>
        public MessageDialogResult Result { get; set; }


        #region UWP methods
        public MessageDialog()
        {
            _resButton1 = MessageDialogResult.OK ;
            _resButton2 = MessageDialogResult.Cancel;
            Result = MessageDialogResult.None;
            InitializeComponent();
        }


        /// <summary>
        /// Each modeless helper returns before the user answers, so its caller never gets the
        /// chosen result; Buttons defaults to a single OK button.
        /// </summary>
        public static void Information(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            ShowModelessDialog(Title, Message, Details, Buttons, MessageDialogImage.Information);
        }
        /// <summary>
        /// Each Async helper awaits the modal display and then returns the button's result, for
        /// example Yes from a YesNo dialog when the first button is clicked.
        /// </summary>
        public static async Task<MessageDialogResult> InformationAsync(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            return await ShowModalDialogAsync(Title, Message, Details, Buttons, MessageDialogImage.Information);
        }
        public static void Warning(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            ShowModelessDialog(Title, Message, Details, Buttons, MessageDialogImage.Warning);
        }
        public static async Task<MessageDialogResult> WarningAsync(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            return await ShowModalDialogAsync(Title, Message, Details, Buttons, MessageDialogImage.Warning);
        }
        public static void Error(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            ShowModelessDialog(Title, Message, Details, Buttons, MessageDialogImage.Error);
        }
        public static async Task<MessageDialogResult> ErrorAsync(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {

            return await ShowModalDialogAsync(Title, Message, Details, Buttons, MessageDialogImage.Error);
        }
        public static void Question(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            ShowModelessDialog(Title, Message, Details, Buttons, MessageDialogImage.Question);
        }
        public static async Task<MessageDialogResult> QuestionAsync(string Title, string Message, string Details = "", MessageDialogButtons Buttons = MessageDialogButtons.OK)
        {
            return await ShowModalDialogAsync(Title, Message, Details, Buttons, MessageDialogImage.Question);
        }
        /// <summary>
        /// Both show helpers fill the same five members and differ only in how the main window
        /// displays the dialog.
        /// </summary>
        public static void ShowModelessDialog(string Title, string Message, string Details, MessageDialogButtons Buttons, MessageDialogImage Image)
        {
            var dlg = new MessageDialog();
            dlg.Image = Image;
            dlg.Buttons = Buttons;
            dlg.Title = Title;
            dlg.Message = Message;
            dlg.Details = Details;
            App.GetMainWindow().ShowModelessMessage(dlg);
        }
        public static async Task<MessageDialogResult> ShowModalDialogAsync(string Title, string Message, string Details, MessageDialogButtons Buttons, MessageDialogImage Image)
        {
            var dlg = new MessageDialog();
            dlg.Image = Image;
            dlg.Buttons = Buttons;
            dlg.Title = Title;
            dlg.Message = Message;
            dlg.Details = Details;
            // Result is read only after the awaited display finishes, by which time a button click
            // may have set it.
            await App.GetMainWindow().ShowModalMessage(dlg);
            return dlg.Result;
        }
        #endregion

        private void AURDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Select image:
            switch (Image)
            {
                case MessageDialogImage.Question:
                    imageIcon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Question.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageDialogImage.Error:
                    imageIcon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageDialogImage.Warning:
                    imageIcon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                // Information and any value not listed above fall back to the information icon.
                default:
                    imageIcon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            // Setting titles & buttons:
            switch (Buttons)
            {
                // Only OK hides the second button, whose result stays at the constructor's Cancel
                // but cannot be clicked; a value matching no case leaves both buttons and results
                // as they were.
                case MessageDialogButtons.OK:
                    _resButton1 = MessageDialogResult.OK;
                    button1.Content = "OK";
                    button1.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Collapsed;
                    break;
                case MessageDialogButtons.OkCancel:
                    _resButton1 = MessageDialogResult.OK;
                    _resButton2 = MessageDialogResult.Cancel;
                    button1.Content = "OK";
                    button2.Content = "Cancel";
                    button1.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Visible;
                    break;
                case MessageDialogButtons.YesNo:
                    _resButton1 = MessageDialogResult.Yes;
                    _resButton2 = MessageDialogResult.No;
                    button1.Content = "Yes";
                    button2.Content = "No";
                    button1.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Visible;
                    break;
                case MessageDialogButtons.YesCancel:
                    _resButton1 = MessageDialogResult.Yes;
                    _resButton2 = MessageDialogResult.Cancel;
                    button1.Content = "Yes";
                    button2.Content = "Cancel";
                    button1.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Visible;
                    break;
            }
            labelTitle.Text = Title;
            labelMessage.Text = Message;
            textDetails.Text = Details;
            // The details text always starts hidden, and its toggle is enabled only when Details
            // is neither null nor empty, so the helpers' default empty string disables it.
            textDetails.Visibility = Visibility.Collapsed;
            buttonDetails.IsEnabled = String.IsNullOrEmpty(Details) == false;

            // Refresh must run after the visibility is set so the toggle's caption matches the
            // hidden state.
            Refresh();

            // Moves keyboard focus to the next focusable element so keys reach the dialog's
            // controls from the start.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Sets the details toggle's glyph text and caption from the current visibility of the
        /// details text: Hide Details when it is shown, Show Details when it is hidden.
        /// </summary>
        private void Refresh()
        {
            if (textDetails.Visibility == Visibility.Visible)
            {
                buttonDetailsArrow.Text = "5";
                buttonDetailsText.Text = "Hide Details";
            }
            else
            {
                buttonDetailsArrow.Text = "6";
                buttonDetailsText.Text = "Show Details";
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            this.Result = _resButton1;
            // Result is set before Accept so that a modal caller awaiting the display reads the
            // chosen value.
            this.Accept();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            this.Result = _resButton2;
            this.Accept();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Reject();
        }

        /// <summary>
        /// Flips the details text between visible and collapsed, then relabels the toggle through
        /// Refresh.
        /// </summary>
        private void DetailsButton_Click(object sender, RoutedEventArgs e)
        {
            textDetails.Visibility = (textDetails.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            Refresh();
        }

        /// <summary>
        /// Escape closes through Reject, as the cancel button does, without assigning Result here.
        /// </summary>
        private void AURDialog_PreviewKeyUpDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Reject();
        }

    }
}

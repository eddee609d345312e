/*
 * Dialog for entering a doctor's details. Save and Cancel call the Accept and Reject methods
 * inherited from AURDialog. The phone box rejects characters it does not allow, and Save stays
 * enabled only while the four required boxes hold text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Text.RegularExpressions;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for DoctorDialog.xaml
    /// </summary>
    public partial class DoctorDialog : AURDialog
    {
        public DoctorDialog()
        {
            InitializeComponent();

            // The error label starts hidden. Nothing shown here makes it visible again.
            labelError.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void AURDialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Reject();
        }

        private void textPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches when the last typed character is anything other than a digit,
            // plus, minus, parenthesis or space. Setting Handled then drops that input. Example:
            // "5" gets through and "a" is dropped.
            Regex regex = new Regex("[^0-9\\+\\-\\(\\) ]$");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A box holding only spaces still counts as filled, because the text is not trimmed.
            buttonSave.IsEnabled = !string.IsNullOrEmpty(textLastName.Text)
                && !string.IsNullOrEmpty(textAddress1.Text)
                && !string.IsNullOrEmpty(textTown.Text)
                && !string.IsNullOrEmpty(textPostcode.Text);
        }


    }
}

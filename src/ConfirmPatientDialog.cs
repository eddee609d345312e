/*
 * Asks the user to confirm a patient. Yes and Cancel each write a trace message through App.Logger
 * and then call the AURDialog base's Accept or Reject.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for ConfirmPatientDialog.xaml
    /// </summary>
    public partial class ConfirmPatientDialog : AURDialog
    {
        public ConfirmPatientDialog()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Trace("YES button clicked");
            this.Accept();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Trace("CANCEL button clicked");
            this.Reject();
        }
    }
}

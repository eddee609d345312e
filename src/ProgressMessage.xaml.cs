/*
 * Shows a wait message: the constructor loads the XAML content, sets the wait cursor, puts the
 * given text into textDescription and then passes the dialog to the main window's
 * ShowModelessMessage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for ProgressMessage.xaml
    /// </summary>

    public partial class ProgressMessage : AURDialog
    {
        public string Description
        {
            get
            {
                return this.textDescription.Text;
            }
            set
            {
                this.textDescription.Text = value;
            }
        }

        public ProgressMessage(string Description)
        {
            this.InitializeComponent();
            this.Cursor = Cursors.Wait;

            // Set before the dialog is passed on, so the text is already in place when the main
            // window gets it.
            this.Description = Description;

            App.GetMainWindow().ShowModelessMessage(this);

        }

    }
}

/*
 * A page that shows a wait cursor and a description whose text is read and written straight
 * through the textDescription block, with no copy of the text kept elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>

    public partial class ProgressPage : AURPage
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

        public ProgressPage()
        {
            this.InitializeComponent();
            this.Cursor = Cursors.Wait;
        }
    }
}

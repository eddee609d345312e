/*
 * Code-behind for a dialog with a description box: Send, Cancel and Escape route to the base
 * dialog's Accept or Reject, and typing updates a characters-left label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalraLix
{
	public partial class ReportErrorDialog : AURDialog
	{
		public ReportErrorDialog()
		{
			InitializeComponent();
		}

		private void AURDialog_Loaded( object sender, RoutedEventArgs e )
		{
			// Moves keyboard focus forward to the next control in tab order once loaded.
			this.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
		}

		private void SendButton_Click( object sender, RoutedEventArgs e )
		{
			Accept();
		}

		private void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			Reject();
		}

		private void AURDialog_PreviewKeyUpDown( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Escape )
				Reject();
		}

		private void textDescription_TextChanged( object sender, TextChangedEventArgs e )
		{
			// MaxLength 500 with 498 typed gives 2, shown as "2 characters left".
			int charLeft = textDescription.MaxLength - textDescription.Text.Length;
			labelDescCount.Text = charLeft.ToString() + ( charLeft == 1 ? " character left" : " characters left" );
		}
	}
}

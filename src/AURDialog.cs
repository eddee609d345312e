using System.Windows;

namespace CalraLix
{
	/// <summary>
	/// Base of every dialog shown in the main window's dialog and message layers. Accept raises
	/// InternalAccepted for the layer, which closes the dialog, and then Accepted for the dialog's
	/// owner, which may show the next dialog; Reject raises only InternalRejected.
	/// </summary>
	public class AURDialog : System.Windows.Controls.UserControl
	{
		public string Title { get; set; }
		public SizeToContent SizeToContent { get; set; }

		public event RoutedEventHandler Accepted;
		public event RoutedEventHandler InternalAccepted;
		public event RoutedEventHandler InternalRejected;

		public void Accept()
		{
			InternalAccepted?.Invoke( this, new RoutedEventArgs() );
			Accepted?.Invoke( this, new RoutedEventArgs() );
		}

		public void Reject()
		{
			InternalRejected?.Invoke( this, new RoutedEventArgs() );
		}
	}
}

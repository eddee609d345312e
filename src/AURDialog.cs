using System.Windows;

namespace CalraLix
{
	/// <summary>
	/// Base of every dialog shown in the main window's dialog and message layers. Accept raises
	/// Accepted for the dialog's owner and InternalAccepted for the layer; Reject raises only
	/// InternalRejected.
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
			Accepted?.Invoke( this, new RoutedEventArgs() );
			InternalAccepted?.Invoke( this, new RoutedEventArgs() );
		}

		public void Reject()
		{
			InternalRejected?.Invoke( this, new RoutedEventArgs() );
		}
	}
}

using System.Windows.Controls;

namespace CalraLix
{
	/// <summary>
	/// Text box for masked input; no mask is set, so the unmasked text is the text as typed.
	/// </summary>
	public class MaskedTextBox : TextBox
	{
		public string UnmaskedText { get { return Text; } set { Text = value; } }
	}
}

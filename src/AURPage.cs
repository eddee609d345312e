/*
 * User control base class with two overridable async hooks; both complete immediately with true
 * unless a subclass overrides them.
 */
using System.Management;
using System.Threading.Tasks;

namespace CalraLix
{
	public class AURPage : System.Windows.Controls.UserControl
	{
		public virtual Task<bool> OnAfterActivate() { return Task.FromResult<bool>( true ); }
		public virtual Task<bool> OnBeforeDeactivate() { return Task.FromResult<bool>( true ); }
	}
}

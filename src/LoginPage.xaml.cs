/*
 * Shows a login form that checks the typed username and password against the user table. On
 * success it stores the user and their project in App and raises a bubbling Accepted routed event
 * for a parent element to handle. When the page is activated it fills in the last username and
 * sets focus. The click handler hashes the password into lowercase hex and compares both fields
 * case-insensitively. Failed checks show a message in labelError, and exceptions go to the log and
 * an error dialog.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;


namespace CalraLix
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : AURPage
    {
        /// <summary>
        /// Shared by all instances and assigned by the first constructor call, so it stays null
        /// until a LoginPage has been created.
        /// </summary>
        public static RoutedEvent AcceptedEvent;

        public event RoutedEventHandler Accepted
        {
            add { this.AddHandler(AcceptedEvent, value); }
            remove { this.RemoveHandler(AcceptedEvent, value); }
        }

        public LoginPage()
        {
            InitializeComponent();

            this.labelError.Visibility = System.Windows.Visibility.Hidden;
            // A routed event name can be registered only once per owner type.
            if (AcceptedEvent == null)
            {
                AcceptedEvent = EventManager.RegisterRoutedEvent("Accepted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LoginPage));
            }
        }

        public override async Task<bool> OnAfterActivate()
        {
            if (String.IsNullOrEmpty(this.textUsername.Text))
            {
                this.textUsername.Text = App.LastUsername;
            }
            // A prefilled username sends focus straight to the password box; an empty one keeps
            // focus on the username box.
            FocusManager.SetFocusedElement(this, String.IsNullOrEmpty(this.textUsername.Text) ? this.textUsername : (IInputElement)this.textPassword);
            this.textOffline.Visibility = App.Current.IsOnline ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            return await base.OnAfterActivate();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            this.labelError.Visibility = System.Windows.Visibility.Hidden;
            try
            {
                string hash = Hash(this.textPassword.Password);
                using (var context = new AURContext())
                {
                    // Both sides are lowercased, so usernames match regardless of case and stored
                    // credentials may be hex in either case. If several rows match, FirstOrDefault
                    // takes the first.
                    User user = context.Users.Where(u => (u.Username.ToLower() == this.textUsername.Text.ToLower()) && (u.Credentials.ToLower() == hash)).FirstOrDefault();
                    if (user != null)
                    {
                        if (!user.Active)
                        {
                            App.Logger.Info("The user is not active");
                            this.labelError.Content = "The user is not active";
                            this.labelError.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            App.CurrentUser = user;
                            App.LastUsername = user.Username;
                            App.Logger.Info(String.Format("User logged in: {0} (ID = {1}, TrustID = {2}, FullName = \"{3}\")", user.Username, user.ID, user.TrustID, user.FullName));
                            // App.CurrentUser and LastUsername are already set at this point, so
                            // they remain set even when no project is found and Accepted is not
                            // raised.
                            Project project = context.Projects.Where(p => p.ID == user.ProjectID).FirstOrDefault();
                            if (project != null)
                            {
                                App.CurrentProject = project;
                                App.Logger.Info(String.Format("Current project: \"{0}\"", project.Name));
                                // Raised only after both the user and the project are stored, so
                                // handlers can read App.CurrentUser and App.CurrentProject.
                                this.RaiseEvent(new RoutedEventArgs(AcceptedEvent));
                            }
                            else
                            {
                                App.Logger.Info("The user's project is not found");
                                this.labelError.Content = "The user's project is not found";
                                this.labelError.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        App.Logger.Info("Unmatched login details");
                        this.labelError.Content = "Unmatched login details";
                        this.labelError.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch(Exception exc)
            {
                // Database, query and hashing failures all end here, and labelError stays hidden
                // because it was reset at the start of the handler.
                App.Logger.Trace(exc, "Error logging in");
                MessageDialog.Error("Error", "Error logging in", exc.ToString(), MessageDialogButtons.OK);
            }
        }

        public static string Hash(string text)
        {
            // Computes the MD5 digest of the UTF-8 bytes, which is always 16 bytes long.
            byte[] data = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so byte 10 becomes "0a" and
                // the result is 32 characters long.
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            App.Logger.Info("User clicked \"Forgotten password?\" link");
            // Opens the link's absolute URI in the system's default handler rather than inside the
            // page.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the request handled so the hosting navigation does not also try to follow the
            // link.
            e.Handled = true;
        }
    }
}

/*
 * Checks with the remote SOAP service whether this app and device pair is active and, if so,
 * merges the server's user list into the local database before startup continues. Authenticate
 * runs both service calls on a background task and sets App.Current.IsOnline. It raises the
 * bubbling Accepted routed event when startup may proceed, which includes timeouts and
 * communication failures, logged as offline mode. UserSetup runs inside that task and either
 * returns true or throws, so Authenticate's catch blocks handle every failure. ShowError toggles
 * the error grid and message label.
 */
using CalraLix.Tornedex;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using NLog;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ServiceModel;


namespace CalraLix
{
    public partial class StartupPage : AURPage
    {
        #region Public Methods and Operators

        public StartupPage()
        {
            InitializeComponent();
            // The error panel starts hidden and is shown only by Authenticate's failure paths.
            ShowError(false);

            // Create a routed event for a custom event type, once per owner type.
            if (AcceptedEvent == null)
            {
                // RegisterRoutedEvent rejects a second registration of the same name for the same
                // owner type, so the static null check lets many pages be constructed.
                AcceptedEvent =
                    EventManager.RegisterRoutedEvent(
                        "Accepted", 
                        RoutingStrategy.Bubble, 
                        typeof(RoutedEventHandler), 
                        typeof(StartupPage));
            }
        }

        #endregion

        /// <summary>
        /// Shared by all instances and null until the first StartupPage is constructed.
        /// </summary>
        public static RoutedEvent AcceptedEvent;

        // Provide CLR accessors for the event

        public event RoutedEventHandler Accepted
        {
            add
            {
                // Routing through AddHandler lets ancestors and XAML handle Accepted as it
                // bubbles.
                AddHandler(AcceptedEvent, value);
            }

            remove
            {
                RemoveHandler(AcceptedEvent, value);
            }
        }

        public async Task Authenticate()
        {
            bool bAccepted = false;

            // Reset first, so the flag is true only after the server reports Active.
            App.Current.IsOnline = false;

            Cursor = Cursors.Wait;

            try
            {
                // The blocking SOAP calls run off the UI thread. bAccepted is captured by the
                // lambda and read after the await, and exceptions thrown inside surface at the
                // await into the catches below.
                await Task.Factory.StartNew(
                    () =>
                    {
                        App.Logger.Info("Sending Authentication request...");

                        MimeServiceSoapClient client = MimeClientFactory.Create();
                        string response = client.AuthenticationRequest(App.AppID, App.DevID, DateTime.Now, App.Version);
                        client.Close();
                        App.Logger.Trace("Server response: " + response);
                        using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(response)))
                        {
                            var ser =
                                new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(AuthenticationResponse));
                            var r = (AuthenticationResponse)ser.ReadObject(stream);

                            if (r.Active)
                            {
                                App.Logger.Info("Active DEVID/APPID");
                                App.Logger.Info("Continue in ONLINE mode");
                                bAccepted = true;
                                App.Current.IsOnline = true;
                                // Overwrites the true set above. UserSetup returns true or throws,
                                // and a throw lands in a catch while IsOnline is already true.
                                bAccepted = UserSetup();    // Update local Users
                            }
                            else
                            {
                                App.Logger.Info("Inactive DEVID/APPID");
                            }
                        }
                    });
                // An inactive pair shows the error panel without a dialog and raises no event.
                if (!bAccepted)
                {
                    ShowError(true);
                }
            }
            catch (FaultException exFault)
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // otherwise server faults would be accepted as offline.
                App.Logger.Trace(exFault, "Error sending Authentication request.");
                ShowError(true);
                MessageDialog.Error(
                    "Error", "An error occurred while connecting to the MiME server.", exFault.ToString());
            }
            catch (TimeoutException exTimeout)
            {
                // A timeout still accepts, and IsOnline stays false unless it struck after Active
                // was processed.
                App.Logger.Trace(exTimeout, "Timeout error sending Authentication request.");
                App.Logger.Info("Continue in OFFLINE mode");
                bAccepted = true;
            }
            catch (CommunicationException exComm)
            {
                App.Logger.Trace(exComm, "Communication error sending Authentication request.");
                App.Logger.Info("Continue in OFFLINE mode");
                bAccepted = true;
            }
            catch (Exception ex)
            {
                // Catches anything else, such as a response the JSON serializer cannot read.
                App.Logger.Trace(ex, "Error sending Authentication request.");
                ShowError(true);
                MessageDialog.Error(
                    "Error", "An error occurred while connecting to the MiME server.", ex.ToString());
            }
            finally
            {
                // Restored on every path before the event is raised.
                Cursor = Cursors.Arrow;
            }

            if (bAccepted)
            {
                // Raised after the await has resumed on the UI thread's context, so handlers may
                // touch the UI.
                RaiseEvent(new RoutedEventArgs(StartupPage.AcceptedEvent));
            }
        }

        #region Methods

        private bool UserSetup()
        {
            bool bSuccess = false;
            try
            {
                App.Logger.Info("Sending User Setup request...");
                MimeServiceSoapClient client = MimeClientFactory.Create();
                // Both string arguments are sent empty.
                string response = client.UserSetup(App.AppID, App.DevID, string.Empty, string.Empty, DateTime.Now);
                client.Close();
                App.Logger.Trace("Server response: " + response);
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(response)))
                {
                    var ser =
                        new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(User[]));
                    var users_server = (User[])ser.ReadObject(stream);

                    using (AURContext context = new AURContext())
                    {
                        foreach (var u_server in users_server)
                        {
                            // Each server user is matched by ID. Unmatched users are added and
                            // matches are updated in place, so duplicates are not inserted.
                            var u_local =
                                context.Users.Where(u => u.ID == u_server.ID).FirstOrDefault();
                            if (0 == u_server.ProjectID)
                            {
                                u_server.ProjectID = 1;    // server only has prototype project in reporting database
                            }
                            if (null == u_local)
                            {
                                context.Users.Add(u_server);
                            }
                            else
                            {
                                u_local.CopyAllButSignature(u_server);
                            }
                        }
                        // A single save after the loop writes all additions and updates together.
                        context.SaveChanges();
                    }
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error sending User Setup request");
                // Rethrown so Authenticate chooses between offline acceptance and an error,
                // depending on the exception type.
                throw;
            }
            return bSuccess;
        }

        private void ShowError(bool show)
        {
            if (show)
            {
                gridError.Visibility = Visibility.Visible;
                labelMessage.Visibility = Visibility.Visible;
            }
            else
            {
                gridError.Visibility = Visibility.Collapsed;
                // The grid collapses and frees its space, while the label is only hidden and keeps
                // its layout slot.
                labelMessage.Visibility = Visibility.Hidden;
            }
        }

        #endregion
    }
}

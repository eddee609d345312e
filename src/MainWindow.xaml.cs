/*
 * Hosts one page at a time in framePage, with a dialog layer and a message layer stacked above it,
 * and drives the application from database start-up through login to periodic synchronisation. The
 * Loaded handler initialises the local database behind the progress page and then shows the
 * startup page. Startup acceptance leads to the login page. Login acceptance downloads trust data,
 * prunes stale new patients, fetches the signature, sends pending error reports and deletes
 * year-old files before the home page appears. Pages are created lazily and wired to handlers once
 * in the constructor, so each instance lives as long as the window. The two dispatcher timers
 * share timeProgressStart: timerSync triggers a home-page sync every two hours while online, and
 * timerProgress shows the elapsed sync time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Configuration;
using System.Text;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Collections.Generic;
using CalraLix.Tornedex;
using NLog;

namespace CalraLix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backing field for the lazily created progress page; it stays null until the property is
        /// first read.
        /// </summary>
        private ProgressPage _pageProgress;
        public ProgressPage pageProgress
        {
            get
            {
                // The first read constructs the page and every later read returns that same
                // instance, so handlers attached in the constructor stay attached to whatever
                // SetPage later shows.
                if (_pageProgress == null) _pageProgress = new ProgressPage();
                return _pageProgress;
            }
        }

        private StartupPage _pageStartup;
        public StartupPage pageStartup
        {
            get
            {
                if (_pageStartup == null) _pageStartup = new StartupPage();
                return _pageStartup;
            }
        }

        private LoginPage _pageLogin;
        public LoginPage pageLogin
        {
            get
            {
                if (_pageLogin == null) _pageLogin = new LoginPage();
                return _pageLogin;
            }
        }

        private HomePage _pageHome;
        public HomePage pageHome
        {
            get
            {
                if (_pageHome == null) _pageHome = new HomePage();
                return _pageHome;
            }
        }

        private SearchPage _pageSearch;
        public SearchPage pageSearch
        {
            get
            {
                if (_pageSearch == null) _pageSearch = new SearchPage();
                return _pageSearch;
            }
        }

        private PatientPage _pagePatient;
        public PatientPage pagePatient
        {
            get
            {
                if (_pagePatient == null) _pagePatient = new PatientPage();
                return _pagePatient;
            }
        }

        /// <summary>
        /// Single advanced search dialog reused across openings; AdvancedSearch_Click resets it
        /// before each display, and its Accepted handler is attached once in the constructor.
        /// </summary>
        private AdvancedSearchDialog _dlgSearch;
        public AdvancedSearchDialog dlgSearch
        {
            get
            {
                if (_dlgSearch == null) _dlgSearch = new AdvancedSearchDialog();
                return _dlgSearch;
            }
        }

        /// <summary>
        /// Lazily created report dialog; ReportError_Click builds a new ReportErrorDialog on each
        /// click instead of reading this property.
        /// </summary>
        private ReportErrorDialog _dlgReport;
        public ReportErrorDialog dlgReport
        {
            get
            {
                if (_dlgReport == null) _dlgReport = new ReportErrorDialog();
                return _dlgReport;
            }
        }

        /// <summary>
        /// Fires a timed synchronisation. It is started after login and after each finished sync,
        /// but only while online, and it is stopped when a sync starts, when it ticks, and on
        /// logout.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timerSync = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Ticks once per second during a sync to refresh labelDuration from timeProgressStart.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timerProgress = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set when a sync starts; read by the progress tick and by the "Synchronized in" log line
        /// when the sync finishes.
        /// </summary>
        DateTime timeProgressStart;

        public MainWindow()
        {
            // Must run before any named element such as header, footer or labelVersion is touched
            // below.
            InitializeComponent();

            // Database work is deferred to Loaded so the window is on screen before the progress
            // page is shown.
            this.Loaded += new RoutedEventHandler(WindowLoaded);
            
            timerSync.Tick += SyncTimer_Tick;
            // Two hours between timed synchronisations.
            timerSync.Interval = new TimeSpan(2, 0, 0);
            
            timerProgress.Tick += ProgressTimer_Tick;
            timerProgress.Interval = new TimeSpan(0, 0, 1);

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Header and footer stay hidden until login is accepted; Logout hides them again.
            this.header.Visibility = Visibility.Hidden;
            this.footer.Visibility = Visibility.Hidden;

            // Reading the page properties here creates the startup, login, home, search and
            // patient pages and the search dialog, so their events are wired before any of them is
            // shown.
            this.pageStartup.Accepted += new RoutedEventHandler(startup_Accepted);
            this.pageLogin.Accepted += new RoutedEventHandler(login_Accepted);

            this.pageHome.AuthRequired += new RoutedEventHandler(home_AuthRequired);
            this.pageHome.SyncStarted += new RoutedEventHandler(home_SyncStarted);
            this.pageHome.SyncUploaded += new RoutedEventHandler(home_SyncUploaded);
            this.pageHome.SyncFinished += new FlaggedEventHandler(home_SyncFinished);
            this.pageHome.SyncProgress += new ProgressEventHandler(home_SyncProgress);

            this.pageSearch.RecordSelected += new RecordSelectedEventHandler(search_RecordSelected);
            
            this.pagePatient.GoBack += new RoutedEventHandler(patient_GoBack);
            this.pagePatient.AURCreated += new RoutedEventHandler(patient_AURCreated);
            
            this.dlgSearch.Accepted += new RoutedEventHandler(AdvancedSearch_Accepted);

            // Shows the application version and device identifier in the corner label.
            labelVersion.Content = "Version " + App.Version + ", Device ID = " + App.DevID;

            txtTitle.DataContext = App.ViewModel;
        }

        /// <summary>
        /// Shows the progress page, initialises the database, then hands over to the startup page's
        /// authentication. If initialisation reports false, the user gets an error box and the
        /// application shuts down; the return keeps the startup page from being shown in that case.
        /// </summary>
        private async void WindowLoaded(object sender, RoutedEventArgs e)
        {
            pageProgress.Description = "Updating the application database... This may take a few minutes.";
            SetPage(pageProgress);
            // Called after SetPage so the progress description can appear before the awaited
            // database work begins.
            App.DoEvents();

            this.Cursor = Cursors.Wait;
            if (await App.InitializeDB() == false)
            {
                MessageBox.Show(this, "The application was unable to start correctly: error initializing local database.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                App.Current.Shutdown();
                return;
            }
            // The arrow cursor is restored only on the success path, because the failure path ends
            // the application.
            this.Cursor = Cursors.Arrow;

            this.SetPage(pageStartup);
            App.DoEvents();

            // Authentication runs on the startup page, which raises Accepted when it succeeds;
            // that event continues in startup_Accepted.
            await pageStartup.Authenticate();
        }

        /// <summary>
        /// Rebuilds the footer status. The enabled state of the home page's sync button decides the
        /// mode: an enabled button is treated as idle and shows the last sync time, and a disabled
        /// one is treated as a running sync and shows the progress bar. The connection line comes
        /// from App.Current.IsOnline.
        /// </summary>
        public async Task Refresh()
        {
            if (pageHome.buttonSync.IsEnabled == true)
            {
                progress1.Visibility = Visibility.Hidden;
                labelDuration.Visibility = Visibility.Hidden;

                // A null result means no synchronisation has been recorded, and the label shows
                // "never".
                DateTime? lastSync = await App.GetLastSyncOrNull();
                labelStatus.Text = "Last synchronisation: " + (lastSync.HasValue ? lastSync.ToString() : "never");
            }
            else
            {
                progress1.Visibility = Visibility.Visible;
                labelStatus.Text = "Synchronising...";
            }

            if (App.Current.IsOnline == true)
            {
                labelMode.Foreground = Brushes.Green;
                labelMode.Text = "Your tablet is connected to the Pribetix Tunnel and can synchronise";
            }
            else
            {
                labelMode.Foreground = Brushes.Red;
                labelMode.Text = "Your tablet is not connected";
            }
        }

        /// <summary>
        /// The timer is stopped before the sync so it cannot tick again while the sync runs;
        /// home_SyncFinished restarts it if the device is still online.
        /// </summary>
        private async void SyncTimer_Tick(object sender, EventArgs e)
        {
            App.Logger.Info("Sync timeout");

            timerSync.Stop();
            await pageHome.Synchronize();
        }

        /// <summary>
        /// Switches the main frame to page unless the current page refuses. The current content is
        /// cast to AURPage, so every page placed in the frame must derive from it. Because the
        /// method is async void, callers cannot await it: code after a SetPage call may run before
        /// the frame has changed whenever OnBeforeDeactivate yields.
        /// </summary>
        private async void SetPage(object page)
        {
            bool bReject = false;

            if (page is StartupPage)
            {
                // The startup layout confines the frame to one grid cell beside the startup
                // background; UpdateUIForProject widens it again after login.
                this.framePage.SetValue(Grid.ColumnProperty, 1);
                this.framePage.SetValue(Grid.ColumnSpanProperty, 1);
                this.framePage.SetValue(Grid.RowSpanProperty, 1);
                p2_background.Visibility = Visibility.Visible;
                p1_logo.Visibility = Visibility.Hidden;
                p2_logo.Visibility = Visibility.Visible;
            }

            if (framePage.Content != null)
            {
                // A false result from the outgoing page cancels the switch, and the new page is
                // only logged.
                bReject = await (framePage.Content as AURPage).OnBeforeDeactivate() == false;
                if (bReject == true)
                    App.Logger.Info("Page change rejected: " + page.GetType().ToString());
            }

            if (bReject == false)
            {
                framePage.Content = page;
                // The version label is hidden on the search and patient pages and shown on every
                // other page.
                labelVersion.Visibility = (page == pageSearch || page == pagePatient) ? Visibility.Hidden : Visibility.Visible;
                App.Logger.Info("Page changed: " + page.GetType().ToString());
            }
        }

        /// <summary>
        /// Compares references with the frame content. A Frame can still report its previous
        /// content while a navigation is pending, so this can be false just after SetPage.
        /// </summary>
        public bool IsPageActive(object page)
        {
            return (framePage.Content == page);
        }

        /// <summary>
        /// Runs once the frame has finished navigating. Focus moves into the new page, and
        /// OnAfterActivate is called only when neither the dialog layer nor the message layer is
        /// showing.
        /// </summary>
        private void framePage_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            if (frameDialog.Content == null && frameMessage.Content == null)
                if (framePage.Content != null) (framePage.Content as AURPage).OnAfterActivate();
        }

        /// <summary>
        /// Shows dlg on the dialog layer and returns a task that completes with true on accept or
        /// false on reject. The layer is cleared before the result is set, so code resuming after
        /// the await sees it closed. Each call attaches new handlers to dlg; search_RecordSelected
        /// passes a fresh dialog every time.
        /// </summary>
        public Task<bool> ShowModalDialog(AURDialog dlg)
        {
            var result = new TaskCompletionSource<bool>();

            dlg.InternalAccepted += delegate (object o, RoutedEventArgs e)
            {
                Dialog_Closed(o, e);
                result.SetResult(true);
            };

            dlg.InternalRejected += delegate (object o, RoutedEventArgs e)
            {
                Dialog_Closed(o, e);
                result.SetResult(false);
            };

            // Assigning the content starts a frame navigation; frameDialog_Navigated then makes
            // the layer visible and confines tabbing to it. Any dialog already showing is
            // replaced.
            frameDialog.Content = dlg;
            return result.Task;
        }

        /// <summary>
        /// Shows dlg without a result task; callers learn of acceptance through the dialog's own
        /// events, such as dlgSearch.Accepted. Closing it only clears the layer.
        /// </summary>
        public void ShowModelessDialog(AURDialog dlg)
        {
            dlg.InternalAccepted += Dialog_Closed;
            dlg.InternalRejected += Dialog_Closed;

            frameDialog.Content = dlg;
        }

        /// <summary>
        /// Clearing the content navigates the frame, and frameDialog_Navigated then restores the
        /// page layer.
        /// </summary>
        private void Dialog_Closed(object sender, EventArgs e)
        {
            frameDialog.Content = null;
        }

        /// <summary>
        /// With a dialog present, tabbing is switched off on the page level and cycles inside the
        /// dialog level. When the dialog closes, the page gets tab cycling back only if no message
        /// is open, because an open message keeps both lower levels blocked. Focus then moves
        /// forward and the window redraws.
        /// </summary>
        private void frameDialog_Navigated(object sender, NavigationEventArgs e)
        {
            if (frameDialog.Content != null)
            {
                KeyboardNavigation.SetTabNavigation(levelPage, KeyboardNavigationMode.None);
                KeyboardNavigation.SetTabNavigation(levelDialog, KeyboardNavigationMode.Cycle);
                levelDialog.Visibility = Visibility.Visible;
            }
            else
            {
                levelDialog.Visibility = Visibility.Hidden;
                if (frameMessage.Content == null) KeyboardNavigation.SetTabNavigation(levelPage, KeyboardNavigationMode.Cycle);

                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Same contract as ShowModalDialog but on the message layer, which sits above dialogs; the
        /// accept or reject flag is hidden behind a plain Task. Recording lastMessage means only
        /// the newest message can clear the layer.
        /// </summary>
        public Task ShowModalMessage(AURDialog dlg)
        {
            var result = new TaskCompletionSource<bool>();

            dlg.InternalAccepted += delegate (object o, RoutedEventArgs e)
            {
                Message_Closed(o, e);
                result.SetResult(true);
            };

            dlg.InternalRejected += delegate (object o, RoutedEventArgs e)
            {
                Message_Closed(o, e);
                result.SetResult(false);
            };

            // The chained assignment puts the same dialog in the frame and in lastMessage.
            frameMessage.Content = lastMessage = dlg;
            return result.Task;
        }

        public void ShowModelessMessage(AURDialog dlg)
        {
            dlg.InternalAccepted += Message_Closed;
            dlg.InternalRejected += Message_Closed;

            frameMessage.Content = lastMessage = dlg;
        }

        /// <summary>
        /// The message last handed to the layer. A message that a newer one has replaced leaves the
        /// layer as it is when it closes; frameMessage.Content is not compared, since it still
        /// returns the old message while a navigation is pending.
        /// </summary>
        private AURDialog lastMessage;

        /// <summary>
        /// Example: message A is shown and then replaced by message B. When A later fires its close
        /// event, sender is A while lastMessage is B, so B stays on screen.
        /// </summary>
        private void Message_Closed(object sender, EventArgs e)
        {
            if (sender == lastMessage)
                frameMessage.Content = null;
        }

        /// <summary>
        /// An open message blocks tabbing on both the page and dialog levels. On close, cycling
        /// returns to the dialog if one is still open, otherwise to the page. Focus is moved only
        /// when no dialog remains, so an open dialog keeps its own focus.
        /// </summary>
        private void frameMessage_Navigated(object sender, NavigationEventArgs e)
        {
            if (frameMessage.Content != null)
            {
                KeyboardNavigation.SetTabNavigation(levelPage, KeyboardNavigationMode.None);
                KeyboardNavigation.SetTabNavigation(levelDialog, KeyboardNavigationMode.None);
                levelMessage.Visibility = Visibility.Visible;
            }
            else
            {
                levelMessage.Visibility = Visibility.Hidden;

                if (frameDialog.Content != null) KeyboardNavigation.SetTabNavigation(levelDialog, KeyboardNavigationMode.Cycle);
                if (frameDialog.Content == null) KeyboardNavigation.SetTabNavigation(levelPage, KeyboardNavigationMode.Cycle);

                if (frameDialog.Content == null) MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The footer is refreshed before the login page appears so the connection line matches the
        /// current online flag.
        /// </summary>
        private async void startup_Accepted(object sender, EventArgs e)
        {
            await Refresh();

            SetPage(pageLogin);
        }

        /// <summary>
        /// Spreads the frame across both columns and rows for the logged-in layout. Project 2 gets
        /// the second logo and no header shadow. Any other project, or no user, gets the first logo
        /// and has the second background hidden; for project 2 that background keeps the visibility
        /// the startup layout gave it.
        /// </summary>
        private void UpdateUIForProject()
        {
            this.framePage.SetValue(Grid.ColumnProperty, 0);
            this.framePage.SetValue(Grid.ColumnSpanProperty, 2);
            this.framePage.SetValue(Grid.RowSpanProperty, 2);

            if (App.CurrentUser != null && App.CurrentUser.ProjectID == 2)
            {
                shadowHeader.Opacity = 0;
                p1_logo.Visibility = Visibility.Hidden;
                p2_logo.Visibility = Visibility.Visible;
            }
            else
            {
                shadowHeader.Opacity = 1;
                p1_logo.Visibility = Visibility.Visible;
                p2_logo.Visibility = Visibility.Hidden;
                p2_background.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Runs the post-login sequence behind the progress page, then shows home. Each online step
        /// has its own try block, so a failure in one does not skip the others. The only exception
        /// is the trust server's unauthorised reply, which logs out and returns before every later
        /// step. With no current user, the window stays on the progress page.
        /// </summary>
        private async void login_Accepted(object sender, EventArgs e)
        {
            header.Visibility = Visibility.Visible;
            footer.Visibility = Visibility.Visible;
            UpdateUIForProject();

            pageProgress.Description = "";
            SetPage(pageProgress);

            if (App.CurrentUser != null)
            {
                if (App.Current.IsOnline)
                {
                    try
                    {
                        // Part 1 - Trusts
                        pageProgress.Description = "Synchronizing trusts data...";

                        App.Logger.Info("Sending TrustLocationSetUp request...");
                        // A new service client is created for each request in this file.
                        var client = MimeClientFactory.Create();
                        string sResponse = await client.TrustLocationSetUpAsync(App.AppID, App.DevID, App.CurrentUser.Username, App.CurrentUser.Credentials);
                        // Only the first 1024 characters reach the trace log, with "..." appended
                        // only when the text was cut.
                        App.Logger.Trace("Server response (first 1024 characters): " + (sResponse.Length > 1024 ? sResponse.Substring(0, 1024) + "..." : sResponse));

                        // Only this exact reply is treated as a refusal; any other text is parsed
                        // as a JSON array of trusts.
                        if (sResponse == "user not authorized to run this method")
                        {
                            await MessageDialog.ErrorAsync("Error", "An error occured while loading trusts data from the MiME server", sResponse);
                            Logout();
                            return;
                        }
                        else
                        {
                            // The string is encoded as UTF-16 bytes, an encoding
                            // DataContractJsonSerializer detects when reading.
                            using (MemoryStream mem = new MemoryStream(Encoding.Unicode.GetBytes(sResponse)))
                            {
                                DataContractJsonSerializer serTrust = new DataContractJsonSerializer(typeof(Trust[]));
                                var trusts = (Trust[])serTrust.ReadObject(mem);
                                App.Logger.Info(trusts.Length.ToString() + " trust record(s) parsed");

                                if (trusts.Length > 0)
                                {
                                    int iRecords = 0;
                                    TimeSpan ts = new TimeSpan();

                                    // The bulk save runs on a pool thread so the UI stays
                                    // responsive. iRecords and ts are captured by the lambda and
                                    // read after the await.
                                    await Task.Factory.StartNew(() => 
                                    {
                                        DateTime t = DateTime.Now;
                                        iRecords = SaveTrustsNew(trusts);
                                        ts = DateTime.Now.Subtract(t);
                                    });

                                    // The duration format gives minutes, seconds and milliseconds;
                                    // 1.25 seconds prints as 00:01:250.
                                    App.Logger.Info(String.Format("Local database: {0} record(s) added/updated in {1:mm\\:ss\\:fff}.", iRecords, ts));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Trace(ex, "Error retrieving trusts");
                        // The error dialog is not awaited, so login continues to the next step
                        // while it is open.
                        MessageDialog.Error("Error", "An error occured while loading trusts data from the MiME server", ex.ToString());
                    }

                    // Part 2 - New Patients

                    if (App.CurrentUser.ProjectID != 2)
                    {
                        try
                        {
                            pageProgress.Description = "Removing the new patients who did not get the contacts within a week...";
                            App.Logger.Info("Removing the new patients who did not get the contacts within a week...");

                            int iRecords = 0;
                            TimeSpan ts = new TimeSpan();

                            await Task.Factory.StartNew(() =>
                            {
                                using (AURContext entities = new AURContext())
                                {
                                    DateTime t = DateTime.Now;
                                    // The cutoff is taken once, so every patient is compared
                                    // against the same instant seven days back.
                                    var WeekAgo = DateTime.Now.AddDays(-7);
                                    var patientIDs = 
                                        from x in entities.Patients 
                                        where x.ProjectID == App.CurrentUser.ProjectID && x.SID != null && x.SID < WeekAgo && x.SafeToRemove == true 
                                        select x.ID;

                                    
                                    // Count runs the query once, and string.Join enumerates it
                                    // again. The count is then overwritten with the number of rows
                                    // the DELETE affected. For example, IDs 3, 7 and 12 produce
                                    // "DELETE FROM Patient WHERE ID IN (3, 7, 12)".
                                    iRecords = patientIDs.Count();
                                    if (iRecords > 0)
                                    {
                                        var x = string.Join(", ", patientIDs);
                                        App.Logger.Info("{0} patient(s) found: {1}", iRecords, x);

                                        iRecords = entities.Database.ExecuteSqlCommand("DELETE FROM Patient WHERE ID IN (" + x + ")");
                                    }
                                    ts = DateTime.Now.Subtract(t);
                                }
                            });

                            App.Logger.Info("Local database: {0} patient(s) removed in {1:mm\\:ss\\:fff}.", iRecords, ts);

                            // Home statistics are recalculated only when at least one row was
                            // deleted.
                            if (iRecords > 0) await pageHome.Recalculate();
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged only; the user sees no message.
                            App.Logger.Trace(ex, "Error removing the new patients who did not get the contacts within a week.");
                        }
                    }

                    // Part 3 - Signature

                    if (App.CurrentUser.SignatureChanged != true)
                    {
                        try
                        {
                            pageProgress.Description = "Downloading nurse signature...";

                            App.Logger.Info("Sending DownloadNurseImage request...");
                            var client = MimeClientFactory.Create();
                            string sResponse = await client.DownloadNurseImageAsync(App.AppID, App.DevID, App.CurrentUser.Username, App.CurrentUser.Credentials, "");
                            App.Logger.Trace("Server response (first 1024 characters): " + (sResponse.Length > 1024 ? sResponse.Substring(0, 1024) + "..." : sResponse));
                            using (MemoryStream mem = new MemoryStream(Encoding.Unicode.GetBytes(sResponse)))
                            {
                                DataContractJsonSerializer serData = new DataContractJsonSerializer(typeof(DownloadNurseImageResponse));
                                DownloadNurseImageResponse resData = (DownloadNurseImageResponse)serData.ReadObject(mem);
                                App.Logger.Trace("Server response: " + resData.Status);

                                // The status is compared without regard to case; any other status
                                // leaves the stored signature unchanged and only reaches the trace
                                // log.
                                if (resData.Status.Equals("Success", StringComparison.OrdinalIgnoreCase))
                                {
                                    using (AURContext entities = new AURContext())
                                    {
                                        // Attaching marks the user Unchanged in this new context,
                                        // so the Signature assignment made afterwards is detected
                                        // as a modification and written by SaveChangesAsync.
                                        // Assigning before Attach would not be saved.
                                        entities.Users.Attach(App.CurrentUser);
                                        App.CurrentUser.Signature = resData.Data;

                                        await entities.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Trace(ex, "Error downloading nurse signature");
                            MessageDialog.Warning("Warning", "Cannot download nurse's signature", ex.ToString());
                        }
                    }
                }

                // The online flag is checked again before pending error reports are sent.
                if (App.Current.IsOnline)
                {
                    pageProgress.Description = "Sending the pending error reports...";
                    await SendErrorReports();
                }

                pageProgress.Description = "Removing the old files...";
                // Log files are pruned from the folder that holds the full log, PDFs from the PDF
                // folder; both use the one-year age rule in RemoveOldFiles.
                await RemoveOldFiles(System.IO.Path.GetDirectoryName(App.FullLog), "log");
                await RemoveOldFiles(App.PdfPath, "PDF");

                pageProgress.Description = "Reading statistics...";
                // Home statistics are read before the footer refresh and the switch to the home
                // page.
                await pageHome.Refresh();
                // The footer was last filled before anyone logged in.
                await Refresh();

                SetPage(pageHome);

                // Timed synchronisation starts only if the device is online at this point.
                if (App.Current.IsOnline) timerSync.Start();
            }
        }

        /// <summary>
        /// Upserts the trust tree with raw commands on the context's connection. Each command and
        /// its positional parameters are built once and reused for every row. All writes share one
        /// transaction, so an exception before Commit leaves nothing written. The return value sums
        /// ExecuteNonQuery results; for example, one trust with two locations, one of them with a
        /// positive AURCount, and one follow-up action gives 1 + 2 + 1 + 1 = 5 if each statement
        /// reports one row.
        /// </summary>
        private int SaveTrustsNew(Trust[] trusts)
        {
            int iRecords = 0;
            using (AURContext entities = new AURContext())
            {
                var cmdTrust = entities.Database.Connection.CreateCommand();
                cmdTrust.CommandText =
                    "INSERT OR REPLACE INTO Trust (ID, Name) " +
                    "VALUES (@0, @1) ";
                // Creates @0 and @1 to match the two placeholders; each later loop creates as many
                // parameters as its VALUES list has.
                for (int i = 0; i <= 1; i++)
                {
                    var param = cmdTrust.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdTrust.Parameters.Add(param);
                }

                var cmdLocation = entities.Database.Connection.CreateCommand();
                cmdLocation.CommandText =
                    "INSERT OR REPLACE INTO Location (ID, TrustID, Name, IsDeleted, IsCommon) " +
                    "VALUES (@0, @1, @2, @3, @4) ";
                for (int i = 0; i <= 4; i++)
                {
                    var param = cmdLocation.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdLocation.Parameters.Add(param);
                }

                var cmdFollowUp = entities.Database.Connection.CreateCommand();
                cmdFollowUp.CommandText =
                    "INSERT OR REPLACE INTO FollowUpAction (ID, TrustID, Name, IsDeleted, IsCommon) " +
                    "VALUES (@0, @1, @2, @3, @4) ";
                for (int i = 0; i <= 4; i++)
                {
                    var param = cmdFollowUp.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdFollowUp.Parameters.Add(param);
                }

                var cmdReason = entities.Database.Connection.CreateCommand();
                cmdReason.CommandText =
                    "INSERT OR REPLACE INTO Reason (ID, TrustID, Name, IsDeleted, IsCommon) " +
                    "VALUES (@0, @1, @2, @3, @4) ";
                for (int i = 0; i <= 4; i++)
                {
                    var param = cmdReason.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdReason.Parameters.Add(param);
                }

                var cmdPurpose = entities.Database.Connection.CreateCommand();
                cmdPurpose.CommandText =
                    "INSERT OR REPLACE INTO Purpose (ID, TrustID, Name, IsDeleted, IsCommon) " +
                    "VALUES (@0, @1, @2, @3, @4) ";
                for (int i = 0; i <= 4; i++)
                {
                    var param = cmdPurpose.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdPurpose.Parameters.Add(param);
                }

                var cmdInPatientStatus = entities.Database.Connection.CreateCommand();
                cmdInPatientStatus.CommandText =
                    "INSERT OR REPLACE INTO InPatientStatus (ID, TrustID, Name, IsDeleted) " +
                    "VALUES (@0, @1, @2, @3) ";
                for (int i = 0; i <= 3; i++)
                {
                    var param = cmdInPatientStatus.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdInPatientStatus.Parameters.Add(param);
                }

                // A history row records a location's count against today's date.
                var cmdLocationHistory = entities.Database.Connection.CreateCommand();
                cmdLocationHistory.CommandText =
                    "INSERT OR REPLACE INTO AURLocationHistory (LocationID, Date, Count) " +
                    "VALUES (@0, @1, @2) ";
                for (int i = 0; i <= 2; i++)
                {
                    var param = cmdLocationHistory.CreateParameter();
                    param.ParameterName = "@" + i;
                    cmdLocationHistory.Parameters.Add(param);
                }

                try
                {
                    // The connection is opened explicitly so all commands and the transaction use
                    // one open connection; the finally block closes it.
                    entities.Database.Connection.Open();
                    using (var ts = entities.Database.Connection.BeginTransaction())
                    {
                        foreach (Trust trust in trusts)
                        {
                            cmdTrust.Parameters[0].Value = trust.ID;
                            cmdTrust.Parameters[1].Value = trust.Name;
                            iRecords += cmdTrust.ExecuteNonQuery();

                            foreach (Location location in trust.Locations)
                            {
                                cmdLocation.Parameters[0].Value = location.ID;
                                cmdLocation.Parameters[1].Value = trust.ID;
                                cmdLocation.Parameters[2].Value = location.Name;
                                cmdLocation.Parameters[3].Value = location.IsDeleted;
                                cmdLocation.Parameters[4].Value = location.IsCommon;
                                iRecords += cmdLocation.ExecuteNonQuery();

                                // History rows are written only for locations whose AURCount is
                                // greater than zero.
                                if (location.AURCount > 0)
                                {
                                    cmdLocationHistory.Parameters[0].Value = location.ID;
                                    cmdLocationHistory.Parameters[1].Value = DateTime.Today;
                                    cmdLocationHistory.Parameters[2].Value = location.AURCount;
                                    iRecords += cmdLocationHistory.ExecuteNonQuery();
                                }
                            }

                            foreach (FollowUpAction followup in trust.FollowUpActions)
                            {
                                cmdFollowUp.Parameters[0].Value = followup.ID;
                                cmdFollowUp.Parameters[1].Value = trust.ID;
                                cmdFollowUp.Parameters[2].Value = followup.Name;
                                cmdFollowUp.Parameters[3].Value = followup.IsDeleted;
                                cmdFollowUp.Parameters[4].Value = followup.IsCommon;
                                iRecords += cmdFollowUp.ExecuteNonQuery();
                            }

                            foreach (Reason reason in trust.Reasons)
                            {
                                cmdReason.Parameters[0].Value = reason.ID;
                                cmdReason.Parameters[1].Value = trust.ID;
                                cmdReason.Parameters[2].Value = reason.Name;
                                cmdReason.Parameters[3].Value = reason.IsDeleted;
                                cmdReason.Parameters[4].Value = reason.IsCommon;
                                iRecords += cmdReason.ExecuteNonQuery();
                            }

                            foreach (Purpose purpose in trust.Purposes)
                            {
                                cmdPurpose.Parameters[0].Value = purpose.ID;
                                cmdPurpose.Parameters[1].Value = trust.ID;
                                cmdPurpose.Parameters[2].Value = purpose.Name;
                                cmdPurpose.Parameters[3].Value = purpose.IsDeleted;
                                cmdPurpose.Parameters[4].Value = purpose.IsCommon;
                                iRecords += cmdPurpose.ExecuteNonQuery();
                            }

                            foreach (InPatientStatus inpatientstatus in trust.InPatientStatuses)
                            {
                                cmdInPatientStatus.Parameters[0].Value = inpatientstatus.ID;
                                cmdInPatientStatus.Parameters[1].Value = trust.ID;
                                cmdInPatientStatus.Parameters[2].Value = inpatientstatus.Name;
                                cmdInPatientStatus.Parameters[3].Value = inpatientstatus.IsDeleted;
                                iRecords += cmdInPatientStatus.ExecuteNonQuery();
                            }
                        }
                        // Commit runs only after every trust and all its children have been
                        // written. An exception before this point disposes the transaction
                        // uncommitted, which rolls it back.
                        ts.Commit();
                    }
                }
                finally
                {
                    entities.Database.Connection.Close();
                }
            }
            return iRecords;
        }

        /// <summary>
        /// Shows the time since the sync started. The "mm" specifier is the minutes component, so
        /// 83 seconds shows 01:23 and 61 minutes 5 seconds shows 01:05. The label becomes visible
        /// on the first tick, and Refresh hides it again once the sync is idle.
        /// </summary>
        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            labelDuration.Text = DateTime.Now.Subtract(timeProgressStart).ToString(@"mm\:ss");
            if (labelDuration.Visibility != Visibility.Visible) labelDuration.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The home page raises this when its server session is no longer authorised; the user is
        /// sent back to the startup page.
        /// </summary>
        private async void home_AuthRequired(object sender, EventArgs e)
        {
            App.Logger.Info("Authentication required");
            Logout();
        }

        /// <summary>
        /// Clears the online flag and the user and stops the sync timer before showing the startup
        /// page, so nothing after this point runs as the old user. Authenticate is not awaited.
        /// </summary>
        private void Logout()
        {
            timerSync.Stop();
            App.Current.IsOnline = false;
            App.CurrentUser = null;
            this.header.Visibility = Visibility.Hidden;
            this.footer.Visibility = Visibility.Hidden;
            this.SetPage(this.pageStartup);
            this.pageStartup.Authenticate();
        }

        /// <summary>
        /// The bar is indeterminate until the first progress event supplies a total. Timed syncs
        /// are paused for the length of this one, and the elapsed clock starts after the footer
        /// refresh.
        /// </summary>
        private async void home_SyncStarted(object sender, EventArgs e)
        {
            progress1.Minimum = 0;
            progress1.IsIndeterminate = true;
            progress1.ToolTip = null;

            await Refresh();

            timerSync.Stop();
            timeProgressStart = DateTime.Now;
            timerProgress.Start();
        }

        private async void home_SyncUploaded(object sender, EventArgs e)
        {
            await this.pageHome.Recalculate();
        }

        /// <summary>
        /// The tooltip percentage uses integer division; a Value of 37 with a Total of 120 gives
        /// 3700 / 120 = 30, shown as "30%".
        /// </summary>
        private async void home_SyncProgress(object sender, ProgressEventArgs e)
        {
            progress1.Maximum = e.Total;
            progress1.Value = e.Value;
            progress1.IsIndeterminate = false;
            progress1.ToolTip = string.Format("{0}%", e.Value * 100 / e.Total);

            await Refresh();
        }

        /// <summary>
        /// The elapsed clock stops first, so the logged duration and the last label update describe
        /// the same sync. The timed sync resumes only while online.
        /// </summary>
        private async void home_SyncFinished(object sender, FlaggedEventArgs e)
        {
            timerProgress.Stop();
            await Refresh();

            App.Logger.Info("Synchronized in " + DateTime.Now.Subtract(timeProgressStart).ToString(@"mm\:ss"));
            if (App.Current.IsOnline) timerSync.Start();
        }

        /// <summary>
        /// Looks up the chosen patient and asks for confirmation by name and address. Only after
        /// acceptance is the patient page loaded and shown. If no patient has that ID, nothing
        /// happens.
        /// </summary>
        private async void search_RecordSelected(object sender, RecordSelectedEventArgs e)
        {

            using (AURContext entities = new AURContext())
            {
                Patient p = entities.Patients.Where(x => x.ID == e.ID).FirstOrDefault();
                if (p != null)
                {
                    ConfirmPatientDialog dlg = new ConfirmPatientDialog();
                    dlg.textName.Text = p.Name;
                    dlg.textAddress.Text = p.Address;
                    if (await this.ShowModalDialog(dlg) == true)
                    {
                        this.Cursor = Cursors.Wait;
                        // The patient page is filled before it is shown, so it never appears with
                        // the previous patient's data.
                        await this.pagePatient.SetPatient(e.ID);
                        this.SetPage(this.pagePatient);
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
        }

        /// <summary>
        /// The progress page covers the search while it runs, and the results page replaces it
        /// afterwards; pressing Return in the text box follows the same path.
        /// </summary>
        private async void Search_Click(object sender, RoutedEventArgs e)
        {
            pageProgress.Description = "";
            SetPage(pageProgress);

            await this.pageSearch.SimpleSearch(textSearch.Text);
                
            SetPage(pageSearch);
        }

        private async void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                pageProgress.Description = "";
                SetPage(pageProgress);

                await this.pageSearch.SimpleSearch(textSearch.Text);
                
                SetPage(pageSearch);
            }
        }

        private void textSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The search button is enabled only while the box contains text.
            buttonSearch.IsEnabled = !string.IsNullOrEmpty(textSearch.Text);
        }

        private void AdvancedSearch_Click(object sender, RoutedEventArgs e)
        {
            // The shared dialog still holds the last criteria, so Reset clears them before it is
            // shown again.
            this.dlgSearch.Reset();
            this.ShowModelessDialog(this.dlgSearch);
        }

        private async void AdvancedSearch_Accepted(object sender, RoutedEventArgs e)
        {
            var args = new AdvancedSearchArgs(this.dlgSearch);

            // Empty criteria start no search, and the current page stays.
            if (!args.IsEmpty())
            {
                pageProgress.Description = "";
                SetPage(pageProgress);

                await this.pageSearch.AdvancedSearch(args);

                SetPage(pageSearch);
            }
        }

        /// <summary>
        /// Returns to the search results and then recalculates home statistics, which may have
        /// changed on the patient page.
        /// </summary>
        private async void patient_GoBack(object sender, EventArgs e)
        {
            SetPage(pageSearch);
            await this.pageHome.Recalculate();
        }

        private async void patient_AURCreated(object sender, EventArgs e)
        {
            await this.pageHome.Recalculate();
        }

        /// <summary>
        /// The element on which the last left-button press began; Logo_MouseUp compares the release
        /// against it.
        /// </summary>
        private object downSender;

        /// <summary>
        /// Records which element was pressed, so the release handler can match the press to the
        /// same element.
        /// </summary>
        private void Logo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.downSender = sender;
            }
        }

        /// <summary>
        /// Treats a press and release on the same element as a click. Ctrl+Shift clicks log out;
        /// the check only requires both flags, so Ctrl+Shift+Alt also logs out. Any other click
        /// refreshes the statistics and shows the home page.
        /// </summary>
        private async void Logo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Released) return;
            if (sender != this.downSender) return;

            ModifierKeys mods = System.Windows.Input.Keyboard.Modifiers;
            if (ModifierKeys.Control == (ModifierKeys.Control & mods) && ModifierKeys.Shift == (ModifierKeys.Shift & mods))
            {
                this.Logout();
            }
            else
            {
                await this.pageHome.Refresh();
                this.SetPage(this.pageHome);
            }
        }

        private void Logo_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Disable the right-click menu unless the Debug setting is on

            e.Handled = true;

            // A missing or unconvertible Debug setting lands in the empty catch, leaving Handled
            // true, so the menu stays hidden.
            try
            {
                AppSettingsReader appSettingsReader = new AppSettingsReader();
                bool bDebug = (bool)appSettingsReader.GetValue("Debug", typeof(bool));
                if (bDebug == true) e.Handled = false;
            }
            catch (Exception) { }
        }

        private void ShortLogMenu_Click(object sender, RoutedEventArgs e)
        {
        }

        private void FullLogMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the full log file through App.OpenExternal.
            App.OpenExternal(App.FullLog, "full log");
        }

        private void AccessPDFFiles_Click(object sender, RoutedEventArgs e)
        {
            // Opens the folder where PDF files are written.
            App.OpenFolder(App.PdfPath, "PDF files folder");
        }

        /// <summary>
        /// Cycles between window states. A maximized bordered window becomes borderless full
        /// screen. A maximized borderless window gets its border and resizing back. Any other state
        /// goes straight to borderless maximized.
        /// </summary>
        private void ToggleFullScreen()
        {
            if (WindowState == WindowState.Maximized)
            {
                // Toggle between fullscreen & maximized.
                if (WindowStyle == WindowStyle.SingleBorderWindow)
                {
                    WindowStyle = WindowStyle.None;
                    // Dropping to Normal and maximizing again makes the window re-maximize under
                    // the new borderless style.
                    WindowState = WindowState.Normal;
                    WindowState = WindowState.Maximized;
                    ResizeMode = ResizeMode.NoResize;

                }
                else
                {
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    ResizeMode = ResizeMode.CanResize;
                }
            }
            else
            {
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
                ResizeMode = ResizeMode.NoResize;
            }
          }



        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                // F11 toggles full screen, as does a double click on the frame.
                ToggleFullScreen();
            }
        }


        private void Frame_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ToggleFullScreen();
        }

        private void LastLogFiles_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Info("Last Log Files menu selected");
            
            // Selects up to five of the newest full log files; no folder is opened when none are
            // found.
            var fileNames =  GetLogFileNames(5);
            if (fileNames.Count > 0)
                App.OpenFolderAndSelectFiles(Path.GetDirectoryName(App.FullLog), fileNames, "last log files");
        }

        private void ReportError_Click(object sender, RoutedEventArgs e)
        {
            App.Logger.Info("Show Report Error dialog");
            
            // A new dialog is created for each report, so its Accepted handler is attached exactly
            // once.
            var dlg = new ReportErrorDialog();
            dlg.Accepted += ReportError_Accepted;
            this.ShowModelessDialog(dlg);
        }

        /// <summary>
        /// Stores the report locally with the names of the two newest full logs and Sent set to
        /// false, then sends every pending report if online. Reports saved offline stay pending for
        /// the next login or the next report. Only file names are stored, so those files must still
        /// exist when GetLogsJson reads them at send time.
        /// </summary>
        private async void ReportError_Accepted(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportErrorDialog dlg = sender as ReportErrorDialog;
                if (dlg != null)
                {
                    App.Logger.Trace("Error description: " + dlg.textDescription.Text);

                    // save the report in the database
                    using (var entities = new AURContext())
                    {
                        var fileNames = GetLogFileNames(2);
                        var report = new Report()
                        {
                            Description = dlg.textDescription.Text,
                            Created = DateTime.Now,
                            Sent = false,
                            Logs = new List<ReportLog>()
                        };
                        foreach (var file in fileNames) report.Logs.Add(new ReportLog() { File = file });
                        entities.Report.Add(report);
                        entities.SaveChanges();
                    }
                }

                if (App.Current.IsOnline)
                    await this.SendErrorReports();
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error creating the error report");
                MessageDialog.Error("Error", "An error occured while creating the error report", ex.ToString());
            }
        }

        /// <summary>
        /// Returns names without paths of up to iCount files in the log folder whose names start
        /// with "full" in any case, newest creation time first. Fewer names come back when fewer
        /// files match, and an empty list when none do.
        /// </summary>
        private List<string> GetLogFileNames(int iCount)
        {
            List<string> result = new List<string>();

            App.Logger.Trace("Looking for the last {0} log file(s)...", iCount);
            DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(App.FullLog));
            FileInfo[] arrFiles = di.GetFiles().Where(x => x.CreationTime < DateTime.Now && x.Name.StartsWith("full", StringComparison.OrdinalIgnoreCase)).OrderByDescending(p => p.CreationTime).Take(iCount).ToArray();
            App.Logger.Trace("{0} file(s) found:", arrFiles.Length);
            foreach (FileInfo file in arrFiles)
            {
                result.Add(file.Name);
                App.Logger.Trace(file.FullName);
            }
            return result;
        }

        /// <summary>
        /// Sends each unsent report in turn. A success marks it Sent and saves at once, so reports
        /// already sent stay marked if a later one fails. Any other reply leaves that report
        /// pending and moves on. An exception ends the loop; timeouts and communication failures
        /// also switch the application offline.
        /// </summary>
        public async Task SendErrorReports()
        {
            try
            {
                using (var entities = new AURContext())
                {
                    var reports = from x in entities.Report where x.Sent == false select x;
                    foreach (var report in reports)
                    {
                        // Log contents are read from disk now, using the names stored with the
                        // report.
                        var logsJson = GetLogsJson(report.Logs);

                        App.Logger.Info("Sending AurErrorReport request...");
                        var client = MimeClientFactory.Create();
                        var start = DateTime.Now;
                        var response = await client.AurErrorReportAsync(App.DevID, App.CurrentUser.Username, report.Description, report.Created, logsJson);
                        var elapsed = DateTime.Now - start;
                        App.Logger.Trace("Response time: {0}", elapsed.ToString(@"mm\:ss"));
                        // Unlike the trust response log, the cut text here gets no trailing "...".
                        App.Logger.Trace("Server response (first 1024 characters): {0}", response.Length > 1024 ? response.Substring(0, 1024) : response);

                        if (response.Equals("Success", StringComparison.OrdinalIgnoreCase))
                        {
                            report.Sent = true;
                            await entities.SaveChangesAsync();
                        }
                        else
                        {
                            App.Logger.Info("Error report has not been sent");
                            MessageDialog.Error("Error", "An error occured while sending the error report", response);
                        }
                    }
                }
            }
            catch (FaultException ex)
            {
                App.Logger.Trace(ex, "Error sending AurErrorReport request.");
                MessageDialog.Warning("Warning", "An error occured while sending the error report.", ex.ToString());
            }
            catch (TimeoutException ex)
            {
                App.Logger.Trace(ex, "Timeout error sending AurErrorReport request.");
                App.Current.IsOnline = false;
                MessageDialog.Warning("Warning", "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.", ex.ToString());
            }
            catch (CommunicationException ex)
            {
                App.Logger.Trace(ex, "Communication error sending AurErrorReport request.");
                App.Current.IsOnline = false;
                MessageDialog.Warning("Warning", "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.", ex.ToString());
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error sending AurErrorReport request");
                MessageDialog.Error("Error", "An error occured while sending the error report", ex.ToString());
            }
        }

        /// <summary>
        /// Builds a JSON object keyed by log file name, with each file's bytes as the value.
        /// UseSimpleDictionaryFormat writes the dictionary as an object rather than as a list of
        /// key/value pairs. An empty log list yields "{}".
        /// </summary>
        private string GetLogsJson(List<ReportLog> reportLogs)
        {
            string result = "";

            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();
            foreach (var log in reportLogs) dict.Add(log.File, File.ReadAllBytes(Path.Combine(System.IO.Path.GetDirectoryName(App.FullLog), log.File)));
            using (MemoryStream mem = new MemoryStream())
            {
                var ser = new DataContractJsonSerializer(dict.GetType(), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
                ser.WriteObject(mem, dict);
                mem.Position = 0;
                using (StreamReader sr = new StreamReader(mem)) result = sr.ReadToEnd();
            }
            return result;
        }


        // OLD VERSION - ERROR REPORT
        private async void ReportError_AcceptedOld(object sender, RoutedEventArgs e)
        {
            try
            {
                ReportErrorDialog dlg = sender as ReportErrorDialog;
                if (dlg != null)
                {
                    App.Logger.Trace("Error description: " + dlg.textDescription.Text);

                    string _reportLogs = GetLogFiles(2);  // last 2 log files for the error report

                    App.Logger.Info("Sending AurErrorReport request...");
                    var client = MimeClientFactory.Create();
                    var start = DateTime.Now;
                    string response = await client.AurErrorReportAsync(App.DevID, App.CurrentUser.Username, dlg.textDescription.Text, DateTime.Now, _reportLogs);
                    var elapsed = DateTime.Now - start;
                    App.Logger.Trace("Response time: " + elapsed.ToString(@"mm\:ss"));
                    App.Logger.Trace("Server response (first 1024 characters): " + (response.Length > 1024 ? response.Substring(0, 1024) : response));

                    if (!response.Equals("Success", StringComparison.OrdinalIgnoreCase))
                    {
                        App.Logger.Info("Error report has not been sent");
                        MessageDialog.Error("Error", "An error occured while sending the error report", response);
                    }
                }
            }
            catch (TimeoutException ex)
            {
                App.Logger.Trace(ex, "Timeout error sending AurErrorReport request.");
                App.Current.IsOnline = false;
                MessageDialog.Warning("Warning", "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.", ex.ToString());
            }
            catch (CommunicationException ex)
            {
                App.Logger.Trace(ex, "Communication error sending AurErrorReport request.");
                App.Current.IsOnline = false;
                MessageDialog.Warning("Warning", "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.", ex.ToString());
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error sending AurErrorReport request");
                MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", ex.ToString());
            }
        }

        /// <summary>
        /// Picks files with the same rule as GetLogFileNames but reads their contents immediately
        /// by full path and returns the JSON built from them.
        /// </summary>
        private string GetLogFiles(int iCount)
        {

            string logs = "";
            App.Logger.Trace("Looking for the last {0} log file(s)...", iCount);
            Dictionary<string, byte[]> dict = new Dictionary<string, byte[]>();
            DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(App.FullLog));
            FileInfo[] arrFiles = di.GetFiles().Where(x => x.CreationTime < DateTime.Now && x.Name.StartsWith("full", StringComparison.OrdinalIgnoreCase)).OrderByDescending(p => p.CreationTime).Take(iCount).ToArray();
            App.Logger.Trace("{0} file(s) found:", arrFiles.Length);
            foreach (FileInfo file in arrFiles)
            {
                dict.Add(file.Name, File.ReadAllBytes(file.FullName));
                App.Logger.Trace(file.FullName);
            }

            using (MemoryStream mem = new MemoryStream())
            {
                DataContractJsonSerializer serData = new DataContractJsonSerializer(dict.GetType(), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
                serData.WriteObject(mem, dict);
                mem.Position = 0;
                using (StreamReader sr = new StreamReader(mem)) logs = sr.ReadToEnd();
            }
            return logs;
        }


        /// <summary>
        /// On a pool thread, deletes files in the given folder, not its subfolders, created more
        /// than a year ago. Description only labels the log lines. An exception from Delete ends
        /// the loop and is rethrown at the caller's await.
        /// </summary>
        private async Task RemoveOldFiles(string Path, string Description)
        {
            App.Logger.Trace("Looking for the old {0} file...", Description);

            await Task.Factory.StartNew(() =>
            {
                // Inside this method Path names the string parameter, so System.IO.Path members
                // would need their full name here.
                DirectoryInfo di = new DirectoryInfo(Path);

                FileInfo[] arrFiles = di.GetFiles().Where(x => x.CreationTime < DateTime.Now.AddYears(-1)).ToArray();
                App.Logger.Trace("{0} file(s) to remove:", arrFiles.Length);
                foreach (FileInfo file in arrFiles)
                {
                    App.Logger.Trace(file.Name);
                    file.Delete();
                }
            });
        }
    }
}

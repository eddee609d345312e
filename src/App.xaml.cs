/*
 * Holds the WPF application's shared state and startup work for a local SQLite database. Startup
 * first sets the per-user data directory, because the data paths and the connection string resolve
 * through it. It then prepares folders, logging and the device ID, and builds the database from a
 * script when none exists. InitializeDB later upgrades an existing database by running versioned
 * groups of SQL and stamping each finished group into SystemInfo row 1, which LastUsername also
 * reads and writes. Helpers cover last-sync bookkeeping on the current user's project, opening
 * files and folders through the shell, and class-wide text box handlers that select all text on
 * focus.
 */
namespace CalraLix
{
    using System;
    using System.Configuration;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Entity;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using NLog;
    using Logger = NLog.Logger;
    using Microsoft.Win32;
    using CalraLix.Tornedex;
    using System.Globalization;

    public partial class App : Application
    {
        /// <summary>
        /// Company and title together name both the per-user data folder and the registry key under
        /// which the device ID is kept.
        /// </summary>
        public static string AppCompany = "Prinono";
        public static string AppTitle = "Appliance Use Review";
        public static Guid AppID = new Guid("3D55FA04-F86F-4D0E-A3FC-64E6942DCEAB");
        /// <summary>
        /// Replaced during startup by the value ReadDeviceID returns; this initializer only applies
        /// before that.
        /// </summary>
        public static Guid DevID = new Guid("0D349FB8-EE03-4F97-8114-2EB33D031FD8");
        public static string Version = "0.13.65";

        /// <summary>
        /// Single shared view model; CurrentUser and CurrentProject below read and write it
        /// directly, so App keeps no copy of either.
        /// </summary>
        public static AppViewModel ViewModel = new AppViewModel();

        public static User CurrentUser
        {
            get { return ViewModel.User; }
            set { ViewModel.User = value; }
        }

        public static Project CurrentProject
        {
            get { return ViewModel.Project; }
            set { ViewModel.Project = value; }
        }

        /// <summary>
        /// NLog logger named after this class, exposed through the Logger property for the rest of
        /// the app.
        /// </summary>
        static Logger logger = LogManager.GetCurrentClassLogger();
        public static Logger Logger
        {
            get { return logger; }
        }

        public static string AppDataPath
        {
            // Precondition: Application_Startup must have stored DataDirectory first; before that
            // GetData returns null and ToString throws NullReferenceException.
            get { return AppDomain.CurrentDomain.GetData("DataDirectory").ToString(); }
        }

        public static string PdfPath
        {
            get { return Path.Combine(AppDataPath, "pdf"); }
        }

        public static string PdfBaseUrl
        {
            get
            {
                // Read from App.config on every access; AppSettingsReader throws
                // InvalidOperationException when the PDFBase key is missing.
                AppSettingsReader reader = new AppSettingsReader();
                return reader.GetValue("PDFBase", typeof(string)).ToString();
            }
        }

        public static string ConnectionString
        {
            // The |DataDirectory| token is expanded from the same AppDomain value as AppDataPath,
            // so the database file sits in the data folder set at startup.
            get { return "Data Source=|DataDirectory|" + "aur.sqlite3" + ";password=" + "YOUR_DATABASE_PASSWORD;"; }
        }

        /// <summary>
        /// Filled once at startup with the rendered file name of the fullLog target; null until
        /// then.
        /// </summary>
        static string _fullLog = null;
        public static string FullLog
        {
            get { return _fullLog; }
        }

        public static App Current
        {
            // Application.Current cast to this class; null if the running application isn't an
            // App.
            get { return Application.Current as App; }
        }

        public bool IsOnline
        {
            get;
            set;
        }

        /// <summary>
        /// Cache of LastUsername from SystemInfo row 1. The getter queries only while the cache is
        /// null or empty, so an empty stored name is read again on every access.
        /// </summary>
        static string _LastUsername = null;
        public static string LastUsername
        {
            get
            {
                if (string.IsNullOrEmpty(_LastUsername))
                {
                    using (AURContext ctx = new AURContext())
                    {
                        SystemInfo r = ctx.SystemInfo.Where(x => x.ID == 1).FirstOrDefault();
                        if (r != null)
                        {
                            _LastUsername = r.LastUsername;
                        }
                    }
                }
                return _LastUsername;
            }
            set
            {
                // The cache is updated before the write, so it holds the new name even if
                // SaveChanges throws.
                _LastUsername = value;

                using (AURContext ctx = new AURContext())
                {
                    SystemInfo r = ctx.SystemInfo.Where(x => x.ID == 1).FirstOrDefault();
                    // Row 1 is created on first use; InitializeDB stamps the schema version into
                    // the same row.
                    if (r == null)
                    {
                        r = new SystemInfo() { ID = 1 };
                        ctx.SystemInfo.Add(r);
                    }
                    r.LastUsername = _LastUsername;
                    ctx.SaveChanges();
                }
            }
        }

        public static void DoEvents()
        {
            // Invoking an empty delegate synchronously at Background priority blocks until the
            // dispatcher has run queued work of higher priority, such as layout, rendering and
            // input.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
        }

        public static void DoEvents2()
        {
            // Nested-frame variant: the frame pumps messages on the calling thread's dispatcher
            // until the Background callback below clears Continue, which happens only after
            // higher-priority items are processed.
            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate (object parameter)
            {
                ((System.Windows.Threading.DispatcherFrame)parameter).Continue = false;

                return null;
            }), frame);

            // Blocks here in a nested message loop until the callback ends the frame.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must run first: AppDataPath, PdfPath, ConnectionString and the LastUsername lookups
            // all resolve through this DataDirectory value.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppCompany, AppTitle));

            // Create the missing directories so we don't bother later on...
            if (!Directory.Exists(PdfPath))
            {
                // CreateDirectory also creates the missing data folder above pdf, so the database
                // folder exists before the first-start script runs.
                Directory.CreateDirectory(PdfPath);
            }

            // Configure the logger...
            LogEventInfo logEvent = new LogEventInfo { TimeStamp = DateTime.Now };
            // Renders the file name layout of the target named fullLog with this event's timestamp
            // to get the concrete log path; this throws if the configuration has no target by that
            // name or it isn't a FileTarget.
            _fullLog = ((NLog.Targets.FileTarget)LogManager.Configuration.FindTargetByName("fullLog")).FileName.Render(logEvent);
            Logger.Info("Log started at: " + logEvent.TimeStamp);
            Logger.Info("Application title: " + AppTitle);
            Logger.Info("Application version: " + Version);
            Logger.Info("Application ID: " + AppID);
            // Store the UUID from hardware (in SMBIOS), or the device ID from registry...
            DevID = new Guid(ReadDeviceID());
            // The Guid constructor above throws if ReadDeviceID returns null or text that isn't in
            // a GUID format, and the exception leaves this handler.
            Logger.Info("Device ID: " + DevID);

            // A new device gets its database from the first-start script, at the newest schema.
            if (!File.Exists(Path.Combine(AppDataPath, "aur.sqlite3")))
            {
                // Runs only when the database file is absent; an existing file is upgraded by
                // InitializeDB instead. The script is kept, since bDeleteFile is false here.
                ExecuteScript(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aur.sql"));
            }

            // Report the SQLite version too...
            try
            {
                using (AURContext ctx = new AURContext())
                {
                    string version = ctx.Database.SqlQuery<string>("SELECT sqlite_version() AS sqlite_version").FirstOrDefault();
                    Logger.Info("SQLite version: " + version);
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged at Trace level; startup continues.
                Logger.Trace(ex, "SQLite version: error");
            }

            try
            {
                AppSettingsReader reader = new AppSettingsReader();
                if ((bool)reader.GetValue("DisableSSLCertificateValidation", Type.GetType("System.Boolean")))
                {
                    // For testview system
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) => { return true; });
                }
            }
            catch (Exception) { }

            // Report the webservice version
            MimeServiceSoapClient soapClient = MimeClientFactory.Create();
            // The client is created only to log its endpoint address.
            Logger.Info("Webservice address: " + soapClient.Endpoint.Address);
        }

        public static string ReadDeviceID()
        {
            // Lookup order: the SMBIOS UUID through WMI, then the DevID value in the registry,
            // then a new random GUID stored back into the registry.
            string result = null;
            try
            {
                // 1st try: reading SMBIOS...
                Logger.Trace("Reading SMBIOS UUID value...");
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                // Takes the first instance with a non-null UUID; WMI errors are logged and fall
                // through to the registry.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    object val = mo.Properties["UUID"].Value;
                    if (val != null)
                    {
                        result = val.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Error reading SMBIOS UUID value");
            }
            if (string.IsNullOrEmpty(result))
            {
                try
                {
                    // 2nd try: reading registry...
                    Logger.Trace("Reading Device ID from registry...");
                    string path = string.Format("SOFTWARE\\{0}\\{1}", AppCompany, AppTitle);
                    // Opened read-only; the write below obtains a writable handle through
                    // CreateSubKey.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
                    if (key != null)
                    {
                        object val = key.GetValue("DevID");
                        if (val != null)
                        {
                            result = val.ToString();
                        }
                    }
                    if (string.IsNullOrEmpty(result))
                    {
                        // 3rd no way: use the random value...
                        Logger.Trace("Device ID is not initialized. Genereating the new value...");
                        // Assigned before the registry write, so if CreateSubKey or SetValue fails
                        // the new GUID is still returned, and a different one is generated on the
                        // next run.
                        result = Guid.NewGuid().ToString();
                        if (key != null)
                        {
                            // The read-only handle is closed before CreateSubKey returns a
                            // writable one for the same path.
                            key.Close();
                        }
                        key = Registry.LocalMachine.CreateSubKey(path);
                        if (key == null)
                        {
                            Logger.Trace("Unable to create the registry key " + path);
                        }
                        else
                        {
                            key.SetValue("DevID", result, RegistryValueKind.String);
                        }
                    }
                    if (key != null)
                    {
                        key.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Error reading Device ID from registry");
                }
            }
            // Null only when WMI gave nothing and the registry step threw before any value was
            // assigned.
            return result;
        }

        public static async Task<bool> InitializeDB()
        {
            bool bResult = false;
            try
            {
                string[] queries = new string[]
                {                    
                    "ALTER TABLE Location ADD COLUMN IsDeleted BOOLEAN",
                    "ALTER TABLE Purpose ADD COLUMN IsDeleted BOOLEAN",
                    "ALTER TABLE Reason ADD COLUMN IsDeleted BOOLEAN",
                    "ALTER TABLE FollowUpAction ADD COLUMN IsDeleted BOOLEAN",
                    "ALTER TABLE InPatientStatus ADD COLUMN IsDeleted BOOLEAN",
                    "",

                    "ALTER TABLE Location ADD COLUMN IsCommon BOOLEAN",
                    "ALTER TABLE Purpose ADD COLUMN IsCommon BOOLEAN",
                    "ALTER TABLE Reason ADD COLUMN IsCommon BOOLEAN",
                    "ALTER TABLE FollowUpAction ADD COLUMN IsCommon BOOLEAN",
                    "", // v21

                    "CREATE TABLE Report ( ID INTEGER PRIMARY KEY NOT NULL, Description NVARCHAR(1000), Created DATETIME NOT NULL DEFAULT(CURRENT_DATE), Sent BOOLEAN NOT NULL DEFAULT(0) )",
                    "CREATE TABLE ReportLog ( ID INTEGER PRIMARY KEY NOT NULL, ReportID INTEGER NOT NULL REFERENCES Report(ID) ON DELETE CASCADE, File NVARCHAR(100) )",
                    "", // v22

                    "CREATE TABLE Value ( ID INTEGER PRIMARY KEY NOT NULL, IntValue INTEGER  )",
                    "", // v23

                    "DROP TABLE Report",

                    "CREATE TABLE Report (ID INTEGER NOT NULL, Description NVARCHAR (1000), Created DATETIME NOT NULL DEFAULT (CURRENT_DATE), Sent BOOLEAN NOT NULL DEFAULT (0), CONSTRAINT PK_Report PRIMARY KEY (ID))",
                    "DROP TABLE AURLocationHistory",
                    "CREATE TABLE AURLocationHistory (LocationID INTEGER NOT NULL, Date DATETIME NOT NULL DEFAULT (CURRENT_DATE), Count INTEGER NOT NULL DEFAULT (0), CONSTRAINT PK_AURLocationHistory PRIMARY KEY (LocationID, Date), CONSTRAINT FK_AURLocationHistory_Location FOREIGN KEY (LocationID) REFERENCES Location (ID) ON DELETE CASCADE)",
                    "", // v24

                    "ALTER TABLE AUR ADD COLUMN CareProgram BOOLEAN",
                    "", // v25

                    "ALTER TABLE Patient ADD COLUMN SafeToRemove BOOLEAN",
                    "", // v26

                    "ALTER TABLE AUR ADD COLUMN TypeIleostomy BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN TypeColostomy BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN TypeUrostomy BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN TypeISC BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN TypeOther NVARCHAR (255)",
                    "", // v27

                    "ALTER TABLE AUR ADD COLUMN NonAUR BOOLEAN",
                    "", // v28

                    "CREATE TABLE SyncPatient(ID INTEGER NOT NULL, PatientID INTEGER NOT NULL, CONSTRAINT PK_SyncPatient PRIMARY KEY (ID))",
                    "", // v29

                    "ALTER TABLE Note RENAME TO _Note_old",
                    "CREATE TABLE Note (ID INTEGER NOT NULL, NoteID INTEGER, PatientID INTEGER NOT NULL, Nurse NVARCHAR(255), Text NTEXT, Date DATETIME, Modified DATETIME, PurposeID INTEGER, LocationID INTEGER, ReasonID INTEGER, FollowUpActionID INTEGER, InPatientStatusID INTEGER, [File] NVARCHAR(255), CONSTRAINT PK_Note PRIMARY KEY (ID), CONSTRAINT FK_Note_Patient FOREIGN KEY (PatientID) REFERENCES Patient (ID) ON DELETE CASCADE, CONSTRAINT FK_Note_Purpose FOREIGN KEY (PurposeID) REFERENCES Purpose (ID), CONSTRAINT FK_Note_Location FOREIGN KEY (LocationID) REFERENCES Location (ID), CONSTRAINT FK_Note_Reason FOREIGN KEY (ReasonID) REFERENCES Reason (ID), CONSTRAINT FK_Note_FollowUpAction FOREIGN KEY (FollowUpActionID) REFERENCES FollowUpAction (ID), CONSTRAINT FK_Note_InPatientStatus FOREIGN KEY (InPatientStatusID) REFERENCES InPatientStatus (ID) ) ",
                    "INSERT INTO Note (NoteID, PatientID, Nurse, Text, Date, Modified, PurposeID, LocationID, ReasonID, FollowUpActionID, InPatientStatusID, [File]) SELECT ID, PatientID, Nurse, Text, Date, Modified, PurposeID, LocationID, ReasonID, FollowUpActionID, InPatientStatusID, [File] FROM _Note_old",
                    "DROP TABLE _Note_old",
                    "VACUUM",
                    "", //v30

                    "file://aur_v31_sqlite_update.sql",

                    "VACUUM",

                    "",


                    "ALTER TABLE AUR ADD COLUMN CurrentDAC BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN CurrentMainProduct BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN ConversionOfProduct BOOLEAN",
                    "ALTER TABLE AUR ADD COLUMN ConversionOfDelivery BOOLEAN",
                    "",


                    "ALTER TABLE Patient ADD COLUMN Title NVARCHAR (50)",
                    "",


                    "ALTER TABLE Patient ADD COLUMN OperationType NVARCHAR( 255 )",
                    "",

                    ""
                };

                await Task.Factory.StartNew(new Action(delegate
                {
                    using (AURContext ctx = new AURContext())
                    {
                        // Reads the stored version from SystemInfo row 1; with no row,
                        // FirstOrDefault yields 0 and every group runs. For example, a stored 28
                        // skips groups 20 through 28 and runs 29 through 34.
                        int version = ctx.SystemInfo.Where(x => x.ID == 1).Select(x => x.SchemaVersion).FirstOrDefault();
                        Logger.Info(string.Format("Local database: schema version {0}", version));

                        // ver is the version of the group that queries[i] belongs to.
                        int ver = 20;
                        DateTime upgradeStart = DateTime.Now;
                        // The loop stops at the second empty string of the closing pair, after the
                        // group-end step below has moved past the first.
                        for (int i = 0; !string.IsNullOrEmpty(queries[i]); ++i)
                        {
                            if (ver > version)
                            {
                                if (queries[i].StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The script path is taken from the data folder, not the
                                    // program folder, and the file is deleted after it runs
                                    // without error.
                                    ExecuteScript(Path.Combine(AppDataPath, queries[i].Replace("file://", "")), true);
                                }
                                else if (queries[i].Equals("VACUUM", StringComparison.OrdinalIgnoreCase))
                                {
                                    // SQLite cannot VACUUM inside a transaction, so Entity
                                    // Framework is told not to open one for this command.
                                    ctx.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, queries[i]);
                                }
                                else
                                {
                                    // Each other statement runs as its own command; a failure
                                    // throws out of the task and leaves the group's version
                                    // unstamped.
                                    ctx.Database.ExecuteSqlCommand(queries[i]);
                                }
                            }
                            // An empty next entry marks the end of the current group: its version
                            // is stamped only if the group ran, then ver advances and i steps past
                            // the separator.
                            if (string.IsNullOrEmpty(queries[i + 1]))
                            {
                                if (ver > version)
                                {
                                    // Stamped after every group, so an interrupted upgrade keeps
                                    // the versions of the groups already finished.
                                    ctx.Database.ExecuteSqlCommand("INSERT OR REPLACE INTO SystemInfo(ID, SchemaVersion) VALUES (1, @p0)", ver);
                                    // The elapsed time covers only this group, because
                                    // upgradeStart is reset after each stamp.
                                    Logger.Info(string.Format("Local database: schema was upgraded to version {0} successfully in {1:mm\\:ss\\:fff}", ver, DateTime.Now.Subtract(upgradeStart)));
                                    upgradeStart = DateTime.Now;
                                }
                                ++ver;
                                ++i;
                            }
                        }
                    }
                }));
                bResult = true;
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the background task surfacing through await,
                // is logged at Trace level and reported as false.
                Logger.Trace(ex, "Error initializing local database");
            }
            return bResult;
        }

        public static void ExecuteScript(string ScriptFile, bool bDeleteFile = false)
        {
            Logger.Trace("Executing SQL script file: " + ScriptFile);
            // Statements are built from whole lines. Blank lines and lines starting with -- after
            // trimming are skipped, and lines are joined until the collected text ends with a
            // semicolon, which then runs as one command.
            using (StreamReader sr = new StreamReader(ScriptFile))
            {
                using (AURContext ctx = new AURContext())
                {
                    string sScript = null;
                    try
                    {
                        string s = null;
                        do
                        {
                            s = sr.ReadLine();
                            if (s != null)
                            {
                                string ss = s.Trim();
                                if (!string.IsNullOrEmpty(ss) && !ss.StartsWith("--"))
                                {
                                    sScript = sScript == null ? s : sScript + Environment.NewLine + s;
                                    // The test runs on the untrimmed text, so a semicolon followed
                                    // by trailing spaces does not end the statement; text after
                                    // the last semicolon never runs.
                                    if (sScript.EndsWith(";"))
                                    {
                                        ctx.Database.ExecuteSqlCommand(sScript);
                                        sScript = null;
                                    }
                                }
                            }
                        }
                        while (s != null);
                    }
                    catch (Exception)
                    {
                        // Logs the statement that was being built or run before rethrowing; the
                        // script file is then not deleted, because the exception leaves the method
                        // first.
                        if (!string.IsNullOrEmpty(sScript))
                        {
                            Logger.Trace("SQL: " + sScript);
                        }
                        throw;
                    }
                }
            }

            if (bDeleteFile)
            {
                try
                {
                    // Deletion failures are ignored; the script has already run by this point.
                    File.Delete(ScriptFile);
                    Logger.Trace("SQL script file has been deleted.");
                }
                catch { }
            }
        }

        public static async Task<DateTime> GetLastSync()
        {
            DateTime result = DateTime.Now.AddYears(-1);

            // Null when there is no current user, no matching project, no stored LastSync, or the
            // lookup failed; DefaultSyncDate is used in all those cases.
            DateTime? lastSync = await GetLastSyncOrNull();

            if (lastSync != null)
            {
                result = (DateTime)lastSync;
            }
            else
            {
                // Get the chosen value in App.config...
                result = DefaultSyncDate();
            }
            return result;
        }

        public static async Task<DateTime?> GetLastSyncOrNull()
        {
            DateTime? result = null;
            // Get the last sync from the Server...
            if (CurrentUser != null)
            {
                try
                {
                    DateTime? LastSync = null;

                    // The database read runs on a thread-pool task, and CurrentUser is read there
                    // too, inside the query lambda.
                    await Task.Factory.StartNew(new Action(delegate
                    {
                        using (AURContext ctx = new AURContext())
                        {
                            Project project = ctx.Projects.Where(x => x.ID == CurrentUser.ProjectID).FirstOrDefault();
                            if (project != null)
                            {
                                LastSync = project.LastSync;
                            }
                        }
                    }));

                    result = LastSync;
                }
                catch (Exception ex)
                {
                    App.Logger.Trace(ex, "Error retrieving the last sync time");
                }
            }
            return result;
        }

        public static async Task SetLastSync(DateTime LastSync)
        {
            try
            {
                await Task.Factory.StartNew(new Action(delegate
                {
                    using (AURContext ctx = new AURContext())
                    {
                        // First throws when the user's project row is missing, and a null
                        // CurrentUser throws as well; both are caught below and only logged.
                        Project project = ctx.Projects.Where(x => x.ID == CurrentUser.ProjectID).First();
                        project.LastSync = LastSync;
                        // A successful sync also clears the project's Skip value.
                        project.Skip = null;
                        ctx.SaveChanges();
                    }
                }));

                App.Logger.Info("Last sync time updated: " + LastSync.ToString());
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "Error updating the last sync time");
            }
        }

        public static MainWindow GetMainWindow()
        {
            // Null when the main window is not yet set or is not a MainWindow.
            return App.Current.MainWindow as MainWindow;
        }

        public static void OpenExternal(string PathName, string Description)
        {
            try
            {
                try
                {
                    Logger.Trace("Opening " + Description + " in the external program...");
                    // Process.Start with a path lets the shell open it in its associated program;
                    // null means an already running process took the request, which is not an
                    // error.
                    Process p = Process.Start(PathName);
                    if (p == null)
                    {
                        logger.Trace("The existing process has been reused");
                    }
                }
                catch (Win32Exception ex)
                {
                    Logger.Trace(ex, "Error opening " + Description);
                    Logger.Trace("Opening Windows Explorer...");
                    // Fallback when the shell can't open the file, for example when no program is
                    // associated with it: Explorer opens the containing folder with the item
                    // selected.
                    Process.Start("explorer.exe", string.Format("/select,\"{0}\"", PathName));
                }
            }
            catch (Exception ex)
            {
                // Catches everything else, including a failure of the Explorer fallback.
                Logger.Trace(ex, "Error opening " + Description);
            }
        }

        public static void OpenFolder(string PathName, string Description)
        {
            try
            {
                Logger.Trace("Opening " + Description + " in Windows Explorer...");
                // The shell opens a folder path in Explorer.
                Process.Start(PathName);
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Error opening " + Description);
            }
        }

        public static void OpenFolderAndSelectFiles(string folder, List<string> files, string Description)
        {
            try
            {
                Logger.Trace("Opening " + Description + " in Windows Explorer...");
                List<string> filesFull = new List<string>();
                // File names are treated as relative to folder and turned into full paths before
                // being passed on.
                files.ForEach(x => { filesFull.Add(Path.Combine(folder, x)); });
                NativeMethods.OpenFolderAndSelectFiles(folder, filesFull.ToArray());
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Error opening " + Description);
            }
        }

        public static DateTime DefaultSyncDate()
        {
            // Get the initial default chosen value in App.config...
            DateTime result = new DateTime(1900, 1, 1);
            // The fixed fallback above stays when the key is missing (AppSettingsReader throws,
            // caught below), or when its value is empty or not parseable.
            try
            {
                AppSettingsReader reader = new AppSettingsReader();
                string pv = reader.GetValue("DefaultSyncDate", typeof(string)).ToString();
                if (!string.IsNullOrEmpty(pv))
                {
                    DateTime parsed;
                    // Parsed with the invariant culture, so the setting must be written in a
                    // culture-independent form such as year-month-day, whatever the machine's
                    // locale.
                    if (DateTime.TryParse(pv, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                    {
                        result = parsed;
                    }
                }
            }
            catch (Exception) { }
            return result;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Class handlers apply to every TextBox and PasswordBox in the application. A first
            // click only focuses the box, and gaining focus or a double-click selects all its
            // text, so clicking into a box selects its content instead of placing the caret.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText));
            EventManager.RegisterClassHandler(typeof(TextBox), Control.MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText));

            EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
            EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText));
            EventManager.RegisterClassHandler(typeof(PasswordBox), Control.MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText));

            base.OnStartup(e);
        }

        void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            // Walks up the visual tree from the clicked element to the enclosing text or password
            // box, since the click may originate on an inner element of the box's template.
            while (parent != null && !(parent is TextBox) && !(parent is PasswordBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                if (parent is TextBox || parent is PasswordBox)
                {
                    var textBox = (UIElement)parent;

                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    if (!textBox.IsKeyboardFocusWithin)
                    {
                        textBox.Focus();
                        // Marking the click handled keeps the box from moving the caret, so the
                        // selection made on focus stays in place.
                        e.Handled = true;
                    }
                }
            }
        }

        void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Only the event's originating element is checked; a source that is neither box type
            // is ignored.
            TextBox textBox = e.OriginalSource as TextBox;

            if (textBox != null)
            {
                textBox.SelectAll();
            }
            else
            {
                PasswordBox pb = e.OriginalSource as PasswordBox;
                if (pb != null)
                {
                    pb.SelectAll();
                }
            }
        }
    }
}

/*
 * Code-behind for a WPF home page that registers five bubbling routed events and exposes them as
 * ordinary events, then counts records for the signed-in user's project and stores the counts.
 * When the page loads, it picks a recalculation by the user's ProjectID. For project 1, the
 * counting runs on a background task with its own AURContext. The four counts are then written to
 * the Value table in a second context keyed by the COUNT_ constants. Any failure along the way is
 * only logged.
 */
#pragma warning disable 1591

namespace CalraLix
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;


    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : AURPage
    {
        /// <summary>
        /// These fields are static, so they are shared by every HomePage instance and stay null
        /// until the first constructor runs.
        /// </summary>
        public static RoutedEvent AuthRequiredEvent;
        public static RoutedEvent SyncStartedEvent;
        public static RoutedEvent SyncUploadedEvent;
        public static RoutedEvent SyncFinishedEvent;
        public static RoutedEvent SyncProgressEvent;

        public HomePage() : base()
        {
            InitializeComponent();

            // A routed event name can be registered only once per owner type.
            if (AuthRequiredEvent == null)
            {
                AuthRequiredEvent = EventManager.RegisterRoutedEvent("AuthRequired", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HomePage));
                SyncStartedEvent = EventManager.RegisterRoutedEvent("SyncStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HomePage));
                SyncUploadedEvent = EventManager.RegisterRoutedEvent("SyncUploaded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HomePage));
                // SyncFinished and SyncProgress use their own handler types, so their listeners
                // must match FlaggedEventHandler and ProgressEventHandler rather than
                // RoutedEventHandler.
                SyncFinishedEvent = EventManager.RegisterRoutedEvent("SyncFinished", RoutingStrategy.Bubble, typeof(FlaggedEventHandler), typeof(HomePage));
                SyncProgressEvent = EventManager.RegisterRoutedEvent("SyncProgress", RoutingStrategy.Bubble, typeof(ProgressEventHandler), typeof(HomePage));
            }
        }

        /// <summary>
        /// Each CLR event wrapper forwards to AddHandler and RemoveHandler with its static
        /// RoutedEvent, so handlers also catch the event as it bubbles up from this page.
        /// </summary>
        public event RoutedEventHandler AuthRequired
        {
            add { AddHandler(AuthRequiredEvent, value); }
            remove { RemoveHandler(AuthRequiredEvent, value); }
        }

        public event RoutedEventHandler SyncStarted
        {
            add { AddHandler(SyncStartedEvent, value); }
            remove { RemoveHandler(SyncStartedEvent, value); }
        }

        public event RoutedEventHandler SyncUploaded
        {
            add { AddHandler(SyncUploadedEvent, value); }
            remove { RemoveHandler(SyncUploadedEvent, value); }
        }

        public event FlaggedEventHandler SyncFinished
        {
            add { AddHandler(SyncFinishedEvent, value); }
            remove { RemoveHandler(SyncFinishedEvent, value); }
        }

        public event ProgressEventHandler SyncProgress
        {
            add { AddHandler(SyncProgressEvent, value); }
            remove { RemoveHandler(SyncProgressEvent, value); }
        }

        /// <summary>
        /// Counts the figures of the signed-in user's project again and shows them.
        /// </summary>
        public async Task Refresh()
        {
            // With no signed-in user, Refresh does nothing and no figures are recalculated.
            if (App.CurrentUser != null)
            {
                await Recalculate();
                if (App.CurrentUser.ProjectID == 2)
                    await RefreshProject2();
                else await RefreshProject1();
            }
        }

        private void SignatureButton_Click(object sender, RoutedEventArgs e)
        {
            SignatureDialog dlg = new SignatureDialog();
            dlg.Initialize();
            // Shown modeless, so the main window stays usable while the signature dialog is open.
            App.GetMainWindow().ShowModelessDialog(dlg);
        }

        #region Private Methods

        /// <summary>
        /// Async void is required for an event handler, and the exception handling inside
        /// RecalculateProject1 keeps errors there from escaping this method.
        /// </summary>
        private async void PageHome_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.CurrentUser != null)
            {
                // Users in project 2 go to RecalculateProject2. Every other project, including 1,
                // goes to RecalculateProject1.
                if (App.CurrentUser.ProjectID != 2)
                    await RecalculateProject1();
                else
                {
                    await RecalculateProject2();
                }
            }
        }

        private async Task RecalculateProject1()
        {
            try
            {
                // Without a previous sync time, the updated-patient count falls back to comparing
                // each note's Modified with its own Date.
                Nullable<DateTime> LastSync = null;
                LastSync = await App.GetLastSyncOrNull();
                Int32 iCount1 = 0, iCount3 = 0, iCount4 = 0, iCount5 = 0;

                // The lambda writes the captured counters, and the await ensures they are final
                // before the values are saved below.
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    var tmStart = DateTime.Now;
                    App.Logger.Trace($"Counting started...");
                    // This context is created and disposed inside the background task, so it is
                    // never used from two threads.
                    using (AURContext ctx = new AURContext())
                    {
                        iCount1 = ctx.Patients.Where(p => p.ProjectID == 1).Count();

                        // Patient with note modified after synchronized
                        if (LastSync != null)
                        {
                            // Union merges patient IDs from three sources, so a patient appears
                            // once. For example, patient 5 with a note edited after the last sync
                            // and an AUR row not yet uploaded adds 1, not 2.
                            iCount3 = (from n in ctx.Notes
                                       join p in ctx.Patients on n.PatientID equals p.ID
                                       where p.ProjectID == 1 && n.Modified > LastSync.Value
                                       select n.PatientID)
                                        .Union(from a in ctx.AURs
                                       join p in ctx.Patients on a.PatientID equals p.ID
                                       where p.ProjectID == 1 && a.AURID == 0 && !(a.Uploaded == true)
                                       select a.PatientID)
                                        .Union(from p in ctx.Patients
                                               where p.ProjectID == 1 && p.Modified > LastSync.Value
                                               select p.ID).Distinct().Count();
                        }
                        else
                        {
                            iCount3 = (from n in ctx.Notes
                                       join p in ctx.Patients on n.PatientID equals p.ID
                                       where p.ProjectID == 1 && n.Modified > n.Date
                                       select n.PatientID)
                                    .Union(from a in ctx.AURs
                                           join p in ctx.Patients on a.PatientID equals p.ID
                                           where p.ProjectID == 1 && a.AURID == 0 && !(a.Uploaded == true)
                                           select a.PatientID).Distinct().Count();
                        }

                        // This counts AUR rows with AURID 0 whose NonAUR is not true. For example,
                        // 10 such rows give iCount4 = 10.
                        iCount4 = (from a in ctx.AURs
                                   join p in ctx.Patients on a.PatientID equals p.ID
                                   where p.ProjectID == 1 && a.AURID == 0 && a.NonAUR != true
                                   select a).Count();

                        // Same filter as iCount4 plus Uploaded == true, so iCount5 never exceeds
                        // iCount4. If 7 of those 10 rows are uploaded, iCount5 = 7.
                        iCount5 = (from a in ctx.AURs
                                   join p in ctx.Patients on a.PatientID equals p.ID
                                   where p.ProjectID == 1 && a.AURID == 0 && a.NonAUR != true && a.Uploaded == true
                                   select a).Count();
                    }
                    var tmSpan = DateTime.Now.Subtract(tmStart);
                    // The format shows minutes, seconds and milliseconds only, so any whole hours
                    // are dropped from the logged time.
                    App.Logger.Trace($"Counting time: {tmSpan.ToString(@"mm\:ss\:fff")}");
                });

                using (var ctx = new AURContext())
                {
                    var statisticValues = new[] {
                        new Value() { ID = COUNT_ALL, IntValue = iCount1 },
                        new Value() { ID = COUNT_UPDATED, IntValue = iCount3 },
                        new Value() { ID = COUNT_CREATED_HERE, IntValue = iCount4 },
                        new Value() { ID = COUNT_SYNCED_WITH, IntValue = iCount5 },
                    };
                    // AddOrUpdate matches on the Value key ID, inserting a missing statistic row
                    // or overwriting the stored count.
                    ctx.Value.AddOrUpdate(statisticValues);
                    ctx.SaveChanges();
                }

                App.Logger.Trace($"Statistics (ProjectID = 1): {iCount1}, {iCount3}, {iCount4}, {iCount5}");
            }
            catch (Exception Ex)
            {
                // The exception is logged and swallowed, so if counting or saving fails, the
                // earlier stored statistics stay in place.
                App.Logger.Trace(Ex, "PageHome.RecalculateProject1");
            }
        }

        #endregion Private Methods
    }
}

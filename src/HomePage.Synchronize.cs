/*
 * The partial HomePage class fills the home-page texts from stored statistics rows and runs
 * synchronisation with the MiME server. The two Refresh methods read their counts from the Value
 * table on a worker thread, and if the range is empty they run Recalculate and read once more. The
 * button handler either synchronises or, when offline, asks before raising AuthRequiredEvent. Both
 * Synchronize overloads use the sync button's IsEnabled flag as a busy marker, raise
 * SyncStartedEvent, and in a finally block restore the button and raise SyncFinishedEvent with the
 * outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CalraLix.Tornedex;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : AURPage
    {
        // Value rows of project 1's figures, as RecalculateProject1 stores them.
        private const long COUNT_ALL = 1;
        private const long COUNT_UPDATED = 3;
        private const long COUNT_CREATED_HERE = 4;
        private const long COUNT_SYNCED_WITH = 5;

        /// <summary>
        /// Loads the five home-page statistics and the last sync time and writes them into the text
        /// blocks. The statistics are read from rows 1 to 9 of the Value table; a missing row
        /// leaves its count at 0. Any exception is logged and the texts keep their previous values.
        /// </summary>
        private async Task RefreshProject1()
        {
            // Set before the try block, so the catch below does not cover it.
            labelWelcome.Text = "Welcome, " + App.CurrentUser.FullName;
            try
            {
                // The lambda below captures and writes these counters, so C# requires them to be
                // assigned before that point.
                int iCount1 = 0;
                int iCount3 = 0;
                int iCount4 = 0;
                int iCount5 = 0;
                DateTime? lastSync = await App.GetLastSyncOrNull();
                bool has_values = false;
                // Runs at most twice. The first pass reads, and if nothing is found Recalculate
                // fills the table for a second read. If the second read is also empty, the loop
                // still ends and every count shows 0.
                for (int i = 0; i < 2 && !has_values; i++)
                {
                    // The query runs on a pool thread so the UI thread stays free. The text blocks
                    // are set only after the awaits, once execution is back on the UI context.
                    await Task.Factory.StartNew(() =>
                    {
                        using (AURContext context = new AURContext())
                        {
                            // The ID range 1..9 holds project 1's statistics rows, so the
                            // dictionary never contains more than nine entries.
                            var dict = context.Value
                                .Where(x => x.ID > 0 && x.ID < 10)
                                .ToDictionary(x => x.ID, x => x.IntValue);

                            // TryGetValue writes 0 when the row is absent, so a missing statistic
                            // shows as 0 rather than failing.
                            dict.TryGetValue(COUNT_ALL, out iCount1);
                            dict.TryGetValue(COUNT_UPDATED, out iCount3);
                            dict.TryGetValue(COUNT_CREATED_HERE, out iCount4);
                            dict.TryGetValue(COUNT_SYNCED_WITH, out iCount5);
                            // Any row in the range counts. If only row 2 exists, for example,
                            // has_values is true, no recalculation happens, and all four shown
                            // counts stay 0.
                            has_values = dict.Count > 0;
                        }
                    });

                    if (!has_values)
                    {
                        App.Logger.Trace("No statistics values found. Calculating...");
                        // populate statistics table
                        await Recalculate();
                    }
                }

                text1.Text = "There are " + iCount1 + " patients in the offline Prinono AUR application.";
                // A null last-sync time prints "..."; otherwise the DateTime is formatted with the
                // current culture.
                text2.Text = "The last synchronisation was at " + (lastSync != null ? lastSync.ToString() : "...");
                // The reminder sentence is added only for a positive count. For example, 0 updates
                // gives the bare sentence and 3 adds "You will need to synchronise."
                text3.Text = "You have updated " + iCount3 + " patient AUR records on your device since the last synchronisation."
                    + (iCount3 > 0 ? " You will need to synchronise." : "");
                text4.Text = "You have created " + iCount4 + " AURs on this device.";
                text5.Text = iCount5 + " AURs have been synchronised with MiME.";

                App.Logger.Trace(text1.Text);
                App.Logger.Trace(text2.Text);
                App.Logger.Trace(text3.Text);
                App.Logger.Trace(text4.Text);
                App.Logger.Trace(text5.Text);
            }
            catch (Exception ex)
            {
                // Only logs; the text blocks keep whatever they held before the failure.
                App.Logger.Trace(ex, "PageHome.RefreshProject1");
            }
        }

        /// <summary>
        /// Same as RefreshProject1 with the statistic IDs written as literals (21, 23, 24, 25)
        /// and Bladder &amp; Bowel wording.
        /// </summary>
        private async Task RefreshProject2()
        {
            labelWelcome.Text = "Welcome, " + App.CurrentUser.FullName;
            try
            {
                int iCount21 = 0;
                int iCount23 = 0;
                int iCount24 = 0;
                int iCount25 = 0;
                DateTime? lastSync = await App.GetLastSyncOrNull();
                bool has_values = false;
                for (int i = 0; i < 2 && !has_values; i++)
                {
                    await Task.Factory.StartNew(() =>
                    {
                        using (AURContext context = new AURContext())
                        {
                            // IDs 21 to 29 hold project 2's rows, which are the same slots as
                            // project 1 shifted by 20.
                            var dict = context.Value
                                .Where(x => x.ID > 20 && x.ID < 30)
                                .ToDictionary(x => x.ID, x => x.IntValue);

                            // 21, 23, 24 and 25 correspond to COUNT_ALL, COUNT_UPDATED,
                            // COUNT_CREATED_HERE and COUNT_SYNCED_WITH plus 20.
                            dict.TryGetValue(21, out iCount21);
							dict.TryGetValue(23, out iCount23);
							dict.TryGetValue(24, out iCount24);
							dict.TryGetValue(25, out iCount25);
                            has_values = dict.Count > 0;
                        }
                    });

                    if (!has_values)
                    {
                        App.Logger.Trace("No statistics values found. Calculating...");
                        // populate statistics table
                        await Recalculate();
                    }
                }

                text1.Text = "There are " + iCount21 + " patients in the offline Bladder & Bowel User Review Application.";
                text2.Text = "The last synchronisation was at " + (lastSync != null ? lastSync.ToString() : "...");
                text3.Text = "You have updated " + iCount23 + " patient Bladder & Bowel records on your device since the last synchronisation."
                    + (iCount23 > 0 ? " You will need to synchronise." : "");
                text4.Text = "You have created " + iCount24 + " Bladder & Bowel User Reviews on this device.";
                text5.Text = iCount25 + " Bladder & Bowel User Reviews have been synchronised with MiME.";

                App.Logger.Trace(text1.Text);
                App.Logger.Trace(text2.Text);
                App.Logger.Trace(text3.Text);
                App.Logger.Trace(text4.Text);
                App.Logger.Trace(text5.Text);
            }
            catch (Exception ex)
            {
                App.Logger.Trace(ex, "PageHome.RefreshProject2");
            }
        }

        private async void SynchronizeButton_Click(object sender, RoutedEventArgs e)
        {
            // When online, the full upload-and-download run starts straight away.
            if (App.Current.IsOnline)
            {
                await Synchronize();
            }
            else
            {
                var result = await MessageDialog.QuestionAsync("Question",
                    "The application is working in offline mode. In order to synchronize with MiME server, the application needs to authenticate." + Environment.NewLine
                    + "Do you want to proceed with the authentication procedure now?",
                    "", MessageDialogButtons.YesNo);

                if (result == MessageDialogResult.Yes)
                {
                    // No synchronisation starts here. The handler only raises the routed event and
                    // leaves authentication to whichever element handles it.
                    RaiseEvent(new RoutedEventArgs(AuthRequiredEvent));
                }
            }
        }

        #region Synchronization logic
        /// <summary>
        /// A download-only run for the given patient id list. A call with no argument resolves to
        /// the parameterless overload, because C# prefers the candidate that needs no default
        /// filled in.
        /// </summary>
        private async Task Synchronize(long id = 0)
        {
            // A disabled button means a run is in progress. This return happens before the try, so
            // a skipped call raises neither start nor finish events.
            if (!buttonSync.IsEnabled)
                return;

            bool bSuccess = true;

            try
            {
                buttonSync.IsEnabled = false;
                buttonSync.Content = "Synchronising...";
                RaiseEvent(new RoutedEventArgs(SyncStartedEvent));
                {
                    #region Download

                    // Builds an array literal of one id. For example, 42 gives "[42]", and the
                    // default 0 gives "[0]".
                    string ids = string.Format("[{0}]", id);

                    App.Logger.Info("Sending GetNodePatientsByIds request (Patients: {0})...", ids);
                    var client = MimeClientFactory.Create();
                    var t1 = DateTime.Now;
                    // The request timestamp is sent in UTC, while the response timer uses local
                    // time.
                    string res = await client.GetNodePatientsByIdsAsync(App.AppID, App.DevID, App.CurrentUser.Username,
                        App.CurrentUser.Credentials, DateTime.Now.ToUniversalTime(), ids);
                    client.Close();

                    var responseTime = DateTime.Now.Subtract(t1);

                    // "mm" is only the minutes component, so a response of 1h02m05s logs as
                    // "02:05".
                    App.Logger.Trace("Response time: " + responseTime.ToString(@"mm\:ss"));
                    App.Logger.Trace("Server response: " + res);
                    await Task.Factory.StartNew(() =>
                    {
                        // The response string becomes UTF-16 bytes so the serializer can read it
                        // from a stream.
                        using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(res)))
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GetNodePatientsResponse));
                            var content = (GetNodePatientsResponse)serializer.ReadObject(stream);
                            // A null Patients array would throw here, and the catch below handles
                            // it like any other failure.
                            App.Logger.Info("{0} patient record(s) parsed", content.Patients.Length);
                            // The success flag comes from SavePatientsNew; an exception instead
                            // goes to the catch, which clears it.
                            bSuccess = SavePatientsNew(content, false, new SyncResult()).Success;
                        }
                    });

                    #endregion
                }

                // The figures are counted again; Refresh, which counts them too, shows them only
                // while the page is visible.
                if (App.GetMainWindow().IsPageActive(this))
                    await Refresh();
                else
                    await Recalculate();
            }
            catch (Exception ex)
            {
                // Any exception from the download, parsing, saving or refresh marks the run as
                // failed.
                bSuccess = false;
                App.Logger.Trace(ex, "Error sending GetNodePatientsByIdsAsync request.");
                // The full exception text goes into the dialog details.
                MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", ex.ToString(), MessageDialogButtons.OK);
            }
            finally
            {
                buttonSync.Content = "Synchronise now";
                buttonSync.IsEnabled = true;
                // Listeners get the outcome flag along with the finish event.
                RaiseEvent(new FlaggedEventArgs(SyncFinishedEvent, bSuccess));
            }
        }

        public async Task Synchronize()
        {
            if (!buttonSync.IsEnabled)
                return;

            bool bSuccess = true;
            try
            {
                buttonSync.IsEnabled = false;
                buttonSync.Content = "Synchronising...";
                RaiseEvent(new RoutedEventArgs(SyncStartedEvent));
                // Upload comes first. If it throws, no download is attempted and the finally block
                // still restores the button.
                await UploadPatientsAsync();
                // Signals that the upload phase finished before the download phase starts.
                RaiseEvent(new RoutedEventArgs(SyncUploadedEvent));
                {
                    #region Download

                    SyncResult heartbeatResponse = new SyncResult();

                    SyncResult response = new SyncResult();
                    {
                        heartbeatResponse = await SynchronizeWithHeartbeatMech();
                        bSuccess = heartbeatResponse.Success;
                        // Patient sync runs only when the heartbeat succeeded and reported pending
                        // records. With a count of 0, the result is the heartbeat's and the
                        // last-sync time is not updated.
                        if (bSuccess && heartbeatResponse.Count > 0)
                        {
                            // The heartbeat count is passed along as the number of records
                            // expected.
                            response = await SynchronizeWithSyncPatientMech(heartbeatResponse.Count);
                            bSuccess = response.Success;
                            if (bSuccess)
                            {
                                // The stored time falls back in order: the patient-sync server
                                // time, then the heartbeat server time, then the local clock.
                                await App.SetLastSync(response.ServerDateTime.HasValue ? response.ServerDateTime.Value : heartbeatResponse.ServerDateTime.HasValue ? heartbeatResponse.ServerDateTime.Value : DateTime.Now);
                                // Receiving fewer records than announced, such as 8 of 10, is only
                                // logged. bSuccess stays true and the last-sync time is still
                                // saved.
                                if (response.Count < heartbeatResponse.Count)
                                    App.Logger.Warn("Synchronization failed: {0} < {1}",
                                            response.Count,
                                            heartbeatResponse.Count);

                                // Unlike the id overload, this overload does not call Recalculate
                                // when the page is hidden.
                                if (App.GetMainWindow().IsPageActive(this))
                                    await Refresh();
                            }
                        }
                    }

                    #endregion
                }
            }
            finally
            {
                buttonSync.Content = "Synchronise now";
                buttonSync.IsEnabled = true;
                RaiseEvent(new FlaggedEventArgs(SyncFinishedEvent, bSuccess));
            }
        }

        #endregion
    }
}

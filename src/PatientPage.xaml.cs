/*
 * Shows one patient's record and hosts two child pages, one for patient details and one for
 * creating an AUR, both chosen by the current project. SetPatient loads the patient and its
 * practice from AURContext on a worker task, fills the labels and the notes, products and history
 * grids, and then hands the patient to both child pages. UpdateProjectPages must run first,
 * because SetPatient calls into pageDetails and pageAUR. Events from the child pages are relayed:
 * a doctor update refreshes the sync status, a practice request goes to the details page, and an
 * AUR result reloads the patient and bubbles AURCreated or GoBack. Double-clicking a grid row
 * opens its PDF from the PDF folder, downloading notes that are missing, and marks the row red
 * until focus or selection moves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Controls.Primitives;
using System.Data.Entity;
using System.ComponentModel;
using System.Net;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for PatientPage.xaml
    /// </summary>
    public partial class PatientPage: AURPage
    {
        /// <summary>
        /// Registered once by the first constructor. The event bubbles, so containers above the
        /// page can handle it; it is raised by the back button and by an unflagged AUR result.
        /// </summary>
        public static RoutedEvent GoBackEvent;
        public static RoutedEvent AURCreatedEvent;

        /// <summary>
        /// The current patient, shared by RefreshStatus and the AUR handlers. It starts as an empty
        /// Patient and is replaced by the query result in SetPatient, which is null when no patient
        /// has the requested id.
        /// </summary>
        private Patient p = new Patient();

        /// <summary>
        /// Child pages for the current project. UpdateProjectPages replaces them, and they are
        /// placed in framePatientDetailsPage and frameCreateAurPage.
        /// </summary>
        private PatientDetailsPage pageDetails;
        private CreateAURPage pageAUR;
       
        public PatientPage()
        {
            InitializeComponent();
            // A routed event name can be registered only once per owner type.
            if (GoBackEvent == null)
            {
                GoBackEvent = EventManager.RegisterRoutedEvent("GoBack", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PatientPage));
                AURCreatedEvent = EventManager.RegisterRoutedEvent("AURCreated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PatientPage));
            }

            // Bindings in this page and its grids resolve against the shared application view
            // model.
            this.DataContext = App.ViewModel;

            UpdateProjectPages();
         }

        /// <summary>
        /// Builds a new pair of child pages only for project 1 or 2, and only when pageAUR is not
        /// already that project's type. Repeated calls for the same project keep the existing pages
        /// and their handlers; a null project or another ID leaves the pages unchanged. For
        /// example, switching to project 2 while pageAUR is a CreateAurProject1 replaces both
        /// pages.
        /// </summary>
        public void UpdateProjectPages()
        {
            if (App.CurrentProject != null)
            {
                if(1 == App.CurrentProject.ID && !(this.pageAUR is CreateAurProject1))
                {
                    pageDetails = new PatientDetailsProject1();
                    // Handlers are attached to each new page; the replaced pages are simply taken
                    // out of the frames.
                    pageDetails.DoctorUpdated += new FlaggedEventHandler(pageDetails_DoctorUpdated);
                    this.framePatientDetailsPage.Content = pageDetails;

                    pageAUR = new CreateAurProject1();
                    pageAUR.PracticeRequired += new RoutedEventHandler(pageAUR_PracticeRequired);
                    pageAUR.AURCreated += new FlaggedEventHandler(pageAUR_AURCreated);
                    pageAUR.AURFailed += new RoutedEventHandler(pageAUR_AURFailed);
                    this.frameCreateAurPage.Content = pageAUR;
                }

                if (2 == App.CurrentProject.ID && !(this.pageAUR is CreateAurProject2))
                {
                    pageDetails = new PatientDetailsProject2();
                    pageDetails.DoctorUpdated += new FlaggedEventHandler(pageDetails_DoctorUpdated);
                    this.framePatientDetailsPage.Content = pageDetails;

                    pageAUR = new CreateAurProject2();
                    pageAUR.PracticeRequired += new RoutedEventHandler(pageAUR_PracticeRequired);
                    pageAUR.AURCreated += new FlaggedEventHandler(pageAUR_AURCreated);
                    pageAUR.AURFailed += new RoutedEventHandler(pageAUR_AURFailed);
                    this.frameCreateAurPage.Content = pageAUR;
                }
            }
        }

        /// <summary>
        /// CLR wrapper over the routed event, so handlers go through AddHandler and also receive
        /// the event when it is raised by this page.
        /// </summary>
        public event RoutedEventHandler GoBack
        {
            add { AddHandler(GoBackEvent, value); }
            remove { RemoveHandler(GoBackEvent, value); }
        }

        public event RoutedEventHandler AURCreated
        {
            add { AddHandler(AURCreatedEvent, value); }
            remove { RemoveHandler(AURCreatedEvent, value); }
        }

        /// <summary>
        /// The AUR page is asked first and can veto leaving. Only when it agrees, or when there is
        /// none, does the base check run; false keeps the page active.
        /// </summary>
        async public override Task<bool> OnBeforeDeactivate()
        {
            if(null != this.pageAUR)
            {
                if (!(await pageAUR.OnBeforeDeactivate()))
                {
                    return false;
                }
            }

            return await BaseOnBeforeDeactivate();
        }


        /// <summary>
        /// Marks the patient "Locally Updated" if anything changed after the last sync. For
        /// example, a note modified at 10:05 with a last sync at 10:00 turns the label red. A note
        /// or patient with no Modified value does not count.
        /// </summary>
        public async Task RefreshStatus()
        {
            if (null != p)
            {
                DateTime LastSync = await App.GetLastSync();
                bool NotesLocalModified = p.Notes.Where(x => (null != x.Modified) && (x.Modified > LastSync)).Count() > 0;
                bool PatientLocalModified = (null != p.Modified) && (p.Modified > LastSync);
                // A local AUR is one with AURID 0 whose Uploaded is not true, so both null and
                // false count as not uploaded.
                bool LocalAURCreated = p.AURs.Where(x => (0 == x.AURID) && (true != x.Uploaded)).Count() > 0;

                if (NotesLocalModified || PatientLocalModified || LocalAURCreated)
                {
                    this.labelStatus.Foreground = Brushes.Red;
                    this.labelStatus.Text = "Locally Updated";
                }
                else
                {
                    this.labelStatus.Foreground = SystemColors.WindowTextBrush;
                    this.labelStatus.Text = "Synchronized";
                }
            }
        }

        public async Task SetPatient(Int64 id)
        {
            App.Logger.Info("Select Patient ID = " + id.ToString());

            // Makes sure the child pages match the current project before they are handed the
            // patient below.
            UpdateProjectPages();

            try
            {
                using (var ctx = new AURContext ())
                {
                    DateTime dt1 = DateTime.Now;

                    // The query runs on a worker thread; awaiting resumes on the UI thread, so the
                    // labels and grids below are updated on the thread that owns them.
                    await (Task.Factory.StartNew(() =>
                    {
                        p = ctx.Patients.Where(x => x.ID == id).FirstOrDefault();

                        // The practice is loaded in a separate query by PracticeID and attached to
                        // the patient.
                        if (p != null && p.PracticeID != null)
                            p.Practice = ctx.Practices.Where(x => x.ID == p.PracticeID).FirstOrDefault();

                        App.Logger.Trace("Query time: " + DateTime.Now.Subtract(dt1).ToString(@"mm\:ss\:fff"));
                    }));

                    // When no patient matches, the labels, grids and child pages are left as they
                    // were, and only the tab reset below runs.
                    if (null != p)
                    {
                        this.labelName.Text = p.Name;
                        this.labelAddress.Text = p.Address;
                        this.labelPhone.Text = p.PhoneNumber;
                        this.labelNHS.Text = p.NHSNumber;
                        this.labelHospital.Text = p.HospitalNumber;

                        pageDetails.SetPatient(p);

                        // Prepare notes binding, data and tab display
                        App.Logger.Trace("Notes");

                        foreach (Note n in p.Notes)
                        {
                            // Each note is fixed up separately. An exception, such as a missing
                            // lookup key, skips that note's remaining lookups but not the other
                            // notes. The regex removes a whole anchor including its text, so "See
                            // <a href='x'>report</a> now" becomes "See  now".
                            try
                            {
                                // Strip hrefs
                                if (!String.IsNullOrEmpty(n.Text))
                                    n.Text = Regex.Replace(n.Text, @"<a\b[^>]+>([^<]*(?:(?!</a)<[^<]*)*)</a>", "");

                                if (null != n.ReasonID)
                                    n.ReasonName = App.ViewModel.Reasons[(long)n.ReasonID];

                                if (null != n.LocationID)
                                    n.LocationName = App.ViewModel.Locations[(long)n.LocationID];

                                if (null != n.FollowUpActionID)
                                    n.FollowUpActionName = App.ViewModel.FollowUpActions[(long)n.FollowUpActionID];

                                if (null != n.InPatientStatusID)
                                    n.InPatientStatusName = App.ViewModel.InPatientStatuses[(long)n.InPatientStatusID];
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // The grid gets a new list sorted newest first, but the rows are still the
                        // same Note objects, so edits made in the grid change the entries in
                        // p.Notes.
                        gridNotes.ItemsSource = p.Notes.OrderByDescending(x => x.Date).ToList<Note>();
                        // With three notes the header reads "Contact Notes (3)"; with none, the
                        // count is left off.
                        tabNotes.Header = p.Notes.Count > 0 ? string.Format("Contact Notes ({0})", p.Notes.Count) : "Contact Notes";

                        if (p.Notes.Count > 0)
                        {
                            Note n = p.Notes.OrderByDescending(x => x.Date).First();
                            // Both CRLF and a lone CR or LF become a space, so the latest note
                            // fits on one line in the summary label.
                            string plainText = Regex.Replace(n.Text ?? "", @"\r\n?|\n", " ");

                            // The escaped slashes give day/month/year with literal slashes
                            // whatever the culture, producing text of the form "dd/MM/yyyy:
                            // [nurse] text". A note without a date starts directly with ": [".
                            labelLastContact.Text = (n.Date == null ? "" : n.Date.Value.ToString(@"dd\/MM\/yyyy")) + ": [" + n.Nurse + "] " + plainText;
                        }
                        else
                        {
                            labelLastContact.Text = "";
                        }

                        // Prepare products binding, data and tab display
                        App.Logger.Trace("Products");
                        gridProducts.ItemsSource = p.Products;
                        tabProducts.Header = p.Products.Count > 0 ? string.Format("Products ({0})", p.Products.Count) : "Products";

                        // Prepare aur history binding, data and tab display
                        // Dont display stoma that do not have corresponding AURs
                        App.Logger.Trace("History");

                        // History lists only AURs whose AURID is 0 and whose NonAUR is not true,
                        // latest review first; the count is published to the view model as
                        // HistoryCount.
                        List<AUR> AURs = p.AURs.Where(x => x.AURID == 0 && true != x.NonAUR).OrderByDescending(x => x.ReviewDate).ToList<AUR>();

                        gridHistory.ItemsSource = AURs;
                        App.ViewModel.HistoryCount = AURs.Count;                    

                        // Prepare aur binding and data
                        pageAUR.SetPatient(p);

                        // The status is computed only after p holds the newly loaded patient.
                        await RefreshStatus();

                        App.Logger.Trace("After RefreshStatus()");
                        App.Logger.Trace("SetPatient time: " + DateTime.Now.Subtract(dt1).ToString(@"mm\:ss\:fff"));
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during loading or display ends in an error dialog; the tab reset
                // below still runs.
                App.Logger.Trace(e, "Error setting up patient");
                MessageDialog.Error("Error", "An error occured when selecting the patient", e.ToString(), MessageDialogButtons.OK);
            }

            // The first tab is selected after every call, whether loading succeeded or failed.
            this.tab1.SelectedIndex = 0;
        }

        /// <summary>
        /// Called by OnBeforeDeactivate once the AUR page has agreed to deactivate.
        /// </summary>
        private Task<bool> BaseOnBeforeDeactivate()
        {
            return base.OnBeforeDeactivate();
        }
        /// <summary>
        /// A flagged doctor update makes the AUR page show its consent section; the sync status is
        /// refreshed in either case.
        /// </summary>
        private async void pageDetails_DoctorUpdated(object sender, FlaggedEventArgs e)
        {
            if (e.flag)
            {
                if(null != pageAUR)
                    pageAUR.ShowConsent();
            }

            await RefreshStatus();
        }

        /// <summary>
        /// When the AUR page needs a practice, the details page is asked to update the doctor with
        /// its flag set.
        /// </summary>
        private void pageAUR_PracticeRequired(object sender, EventArgs e)
        {
            pageDetails.UpdateDoctor(true);
        }

        /// <summary>
        /// A flagged result reloads the patient from the database, switches to tab index 4 and
        /// bubbles AURCreated. Otherwise the page bubbles GoBack.
        /// </summary>
        private async void pageAUR_AURCreated(object sender, FlaggedEventArgs e)
        {
            if (e.flag)
            {
                await SetPatient(p.ID);
                tab1.SelectedIndex = 4; 
                this.RaiseEvent(new RoutedEventArgs(PatientPage.AURCreatedEvent));
            }
            else
            {
                this.RaiseEvent(new RoutedEventArgs(PatientPage.GoBackEvent));
            }
        }

        /// <summary>
        /// A failed AUR switches to tab index 3.
        /// </summary>
        private void pageAUR_AURFailed(object sender, EventArgs e)
        {
            this.tab1.SelectedIndex = 3;
        }

        private void GoBackButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(PatientPage.GoBackEvent));
        }

        /// <summary>
        /// Notes with NoteID 0 are never editable; other notes may be edited.
        /// </summary>
        private void gridNotes_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            Note n = e.Row.DataContext as Note;
            if (n != null)
            {
                //If the ID == 0 then it is an empty note that was added by the user.
                //We don't want to permit to edit the empty notes, so we set the Cancel = true

                if (0 == n.NoteID)
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Only committed edits stamp Modified with the current time, so RefreshStatus then counts
        /// the note as changed after the last sync.
        /// </summary>
        private async void gridNotes_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                Note n = e.Row.DataContext as Note;
                if (n != null)
                {
                    n.Modified = DateTime.Now;
                    App.Logger.Trace("Note modified");

                    await RefreshStatus();
                }
            }
        }

        /// <summary>
        /// Opens the AUR's PDF only if it resolves inside the PDF folder. Unlike notes, a missing
        /// file is not downloaded, and a rejected name is only logged.
        /// </summary>
        private void gridHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            AUR r = (AUR)gridHistory.SelectedItem;
            if (null != r)
            {
                App.Logger.Info("Select AUR ID = {0}", r.ID.ToString());

                // Removing before adding keeps ResourceDictionary.Add from throwing on a duplicate
                // key when a row is double-clicked again. The red brush overrides the selection
                // highlight for this grid only.
                gridHistory.Resources.Remove(SystemColors.HighlightBrushKey);
                gridHistory.Resources.Add(SystemColors.HighlightBrushKey, Brushes.Red);
                gridHistory.UpdateLayout();

                string historyFile = GetPdfFilePath(r.File);
                if (null == historyFile)
                {
                    App.Logger.Trace("PDF file name outside PDF folder: {0}", r.File);
                    return;
                }

                App.OpenExternal(historyFile, "AUR Form");
            }
        }

        private void gridHistory_LostFocus(object sender, RoutedEventArgs e)
        {
            // Taking the override out again returns the selection to the system highlight color.
            if (gridHistory.Resources.Count > 0)
            {
                gridHistory.Resources.Remove(SystemColors.HighlightBrushKey);
                gridHistory.UpdateLayout();
            }
        }

        private void gridHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (gridHistory.Resources.Count > 0)
            {
                gridHistory.Resources.Remove(SystemColors.HighlightBrushKey);
                gridHistory.UpdateLayout();
            }
        }

        /// <summary>
        /// A note with a file has three outcomes: a name outside the folder shows an error, an
        /// existing local copy opens, and otherwise the file is downloaded and opened when it
        /// completes.
        /// </summary>
        private void gridNotes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            Note n = gridNotes.SelectedItem as Note;
            if (null != n)
            {
                App.Logger.Info("Select Note ID = {0}, NoteID = {1}, File = {2}", n.ID.ToString(), n.NoteID, n.File);

                if (!String.IsNullOrEmpty(n.File))
                {
                    gridNotes.Resources.Remove(SystemColors.HighlightBrushKey);
                    gridNotes.Resources.Add(SystemColors.HighlightBrushKey, Brushes.Red);
                    gridNotes.UpdateLayout();

                    string localFile = GetPdfFilePath(n.File);

                    if (null == localFile)
                    {
                        App.Logger.Trace("PDF file name outside PDF folder: {0}", n.File);
                        MessageDialog.Error("Error", "The PDF file name is not valid.", n.File, MessageDialogButtons.OK);
                    }
                    else if (File.Exists(localFile))
                    {
                        App.OpenExternal(localFile, "AUR Form"); 
                    }
                    else
                    {
                        try
                        {
                            // The URL is built from the raw File string, while the download target
                            // is the resolved local path.
                            Uri url = new Uri(App.PdfBaseUrl + n.File);

                            App.Logger.Trace("Starting download: {0}", url.ToString());

                            // The local path is passed as user state so the completion handler
                            // knows which file to open. A WebClient runs one download at a time,
                            // so each download gets its own, with the same handler.
                            WebClient download = new WebClient();
                            download.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                            // The local path is passed both as the destination and as the user
                            // state read by webClient_DownloadFileCompleted.
                            download.DownloadFileAsync(url, localFile, localFile);

                            // The dialog appears at once; the download finishes, or fails, later.
                            MessageDialog.Information("Information", "The PDF file has been added to the download queue.", "", MessageDialogButtons.OK);
                        }
                        catch(Exception ex)
                        {
                            App.Logger.Trace(ex, "Error downloading PDF file");

                            MessageDialog.Error("Error", "An error occured while downloading the PDF file.", ex.ToString(), MessageDialogButtons.OK);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves file against PdfPath, or the current directory when PdfPath is empty, and
        /// returns null if the result lies outside that folder. With PdfPath "C:\pdf", "a.pdf"
        /// gives "C:\pdf\a.pdf", while "..\x.pdf" resolves to "C:\x.pdf" and gives null. The
        /// trailing separator in the prefix also rejects "C:\pdf2\x.pdf", and the comparison
        /// ignores case.
        /// </summary>
        private static string GetPdfFilePath(string file)
        {
            string baseDir = Path.GetFullPath(String.IsNullOrEmpty(App.PdfPath) ? "." : App.PdfPath);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, file));
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        private void gridNotes_LostFocus(object sender, RoutedEventArgs e)
        {
            if (gridNotes.Resources.Count > 0)
            {
                gridNotes.Resources.Remove(SystemColors.HighlightBrushKey);
                gridNotes.UpdateLayout();
            }
        }

        private void gridNotes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (gridNotes.Resources.Count > 0)
            {
                gridNotes.Resources.Remove(SystemColors.HighlightBrushKey);
                gridNotes.UpdateLayout();
            }
        }

        /// <summary>
        /// A cancelled download does nothing and an error shows a dialog; on success the file is
        /// opened only if it exists at the path carried in the user state.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                MessageDialog.Error("Error", "An error occured while downloading PDF file.", e.Error.ToString(), MessageDialogButtons.OK);
            }
            else
            {
                if (e.UserState != null)
                {
                    if (File.Exists(e.UserState.ToString()))
                        App.OpenExternal(e.UserState.ToString(), "AUR Form");
                }
            }
        }

        /// <summary>
        /// Ignored when the current user's project ID is 2. Otherwise the row is marked red and a
        /// modeless StomaDialog opens with the product; the local p here is the product, not the
        /// patient field.
        /// </summary>
        private void gridProducts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (2 != App.CurrentUser.ProjectID)
            {
                Product p = gridProducts.SelectedItem as Product;
                if (null != p)
                {
                    App.Logger.Info("Select Product ID = {0}", p.ID.ToString());

                    gridProducts.Resources.Remove(SystemColors.HighlightBrushKey);
                    gridProducts.Resources.Add(SystemColors.HighlightBrushKey, Brushes.Red);
                    gridProducts.UpdateLayout();

                    StomaDialog d = new StomaDialog();
                    d.SetData(p);
                    App.GetMainWindow().ShowModelessDialog(d);
                }
            }
        }

        private void gridProducts_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same clean-up as the other grids: the red override lasts only until focus leaves.
            if (gridProducts.Resources.Count > 0)
            {
                gridProducts.Resources.Remove(SystemColors.HighlightBrushKey);
                gridProducts.UpdateLayout();
            }
        }

        private void gridProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (gridProducts.Resources.Count > 0)
            {
                gridProducts.Resources.Remove(SystemColors.HighlightBrushKey);
                gridProducts.UpdateLayout();
            }
        }
    }
}

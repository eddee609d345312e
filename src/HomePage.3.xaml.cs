using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml;
using System.ServiceModel;
using System.Data.Entity.Validation;
using System.Windows;
using System.IO;
using CalraLix.Tornedex;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : AURPage
    {
        /// <summary>
        /// Downloads patients in batches from the stored resume point until the server returns a
        /// short batch. Every failure is caught here and shown in a dialog, so callers learn the
        /// outcome only from result.Success, which stays false on any error.
        /// </summary>
        async Task<SyncResult> Sync(int iTotal = 0)
        {
            var result = new SyncResult();

            // Offline: nothing is attempted and a default result with Success false is returned.
            if (!App.Current.IsOnline)
            {
                return result;
            }

            try
            {
                var bFirstSync = false;
                DateTime? LastSync = null;

                using (var db = new AURContext())
                {
                    var p = db.Projects.Where(x => x.ID == App.CurrentUser.ProjectID).FirstOrDefault();

                    if (p != null)
                    {
                        LastSync = p.LastSync;
                        // result.Count is both the running total and the skip offset sent to the
                        // server, so a sync resumes after the last saved Skip.
                        result.Count = p.Skip ?? 0;
                        // Only a project that has never stored either LastSync or Skip counts as a
                        // first sync. That flag turns off the server comparison of review entries
                        // further down.
                        bFirstSync = p.LastSync == null && p.Skip == null;
                    }
                }

                // The same SID is sent for every batch and written back as LastSync, so a resumed
                // sync keeps asking from the same date.
                DateTime SID = LastSync ?? App.DefaultSyncDate();
                var client = MimeClientFactory.Create();

                // Batch size starts at 20. It grows by inc up to a ceiling of 120 and shrinks by
                // dec down to a floor of 20. For example, fast small replies give 20, 40, 60 …
                // 120.
                int skipn = 20;
                int inc = 20;
                int dec = 10;

                int count;

                do
                {
                    result.StepCount = 0;

                    // The requested size is kept before skipn is adapted, because the loop
                    // condition must compare what came back with what was asked for.
                    count = skipn;

                    App.Logger.Info("Sending GetNodePatientsForStartApp request (SID = {0}, count = {1}, skip = {2})...",
                         SID.ToUniversalTime(), count, result.Count);

                    // Wall-clock timing of the request drives the adaptive paging below.
                    DateTime t1 = DateTime.Now;
                    string res = await client.GetNodePatientsForStartAppAsync(
                                App.AppID,
                                App.DevID,
                                App.CurrentUser.Username,
                                App.CurrentUser.Credentials,
                                SID.ToUniversalTime(), count, result.Count);
                    DateTime t2 = DateTime.Now;

                    TimeSpan tsp = t2.Subtract(t1);

                    App.Logger.Trace("Response time: " + tsp.ToString("mm\\:ss"));
                    // Only the first 1024 characters are logged to keep trace files small.
                    App.Logger.Trace("Server response (first 1024 characters): " + (res.Length > 1024 ? res.Substring(0, 1024) : res));

                    //Adaptive paging
                    //
                    //Should we increase the paging

                    if (tsp.TotalSeconds < 30)
                    {
                        // The threshold is 3*1024*1024/4 = 786432 characters. The size grows only
                        // when the reply was both quick (under 30 s) and below that size. Replies
                        // between 30 and 60 s leave the size unchanged.
                        if (res.Length < 3 * 1024 * 1024 / 4 &&
                            skipn + inc <= 120)
                        {
                            skipn += inc;
                        }
                    }
                    else if (tsp.TotalSeconds > 60)
                    {
                        // Sizes stay multiples of 10, so the floor check stops exactly at 20. For
                        // example, 120 shrinks to 110, 100 … 20.
                        if (skipn > 20)
                        {
                            skipn -= dec;
                        }
                    }

                    // Parsing and database work run on a pool thread so the page stays responsive.
                    // The context is created inside and replaced every 20 records.
                    await Task.Factory.StartNew(() =>
                    {
                        // This context is not wrapped in a using block because the variable is
                        // reassigned inside the loop. Each instance is disposed when it is saved.
                        var db = new AURContext { AllowLocalTransactions = false };

                        // This is a separate synchronous client for the per-patient calls made
                        // inside the background task.
                        using (var mc = new MimeServiceSoapClient())
                        {
                            var settings = new XmlReaderSettings()
                            {
                                IgnoreWhitespace = true,
                                IgnoreComments = true,
                                IgnoreProcessingInstructions = true
                            };

                            var p = db.Projects.Where(x => x.ID == App.CurrentUser.ProjectID).FirstOrDefault();

                            if (p != null)
                            {
                                // This is re-read because earlier batches may already have stored
                                // LastSync and Skip. After the first 20 saved records, later
                                // batches are no longer treated as a first sync.
                                bFirstSync = p.LastSync == null && p.Skip == null;
                            }

                            using (var sr = new StringReader(res))
                            using (var xr = XmlReader.Create(sr, settings))
                            {
                                int index = 0;

                                // This positions the reader on the first NodePatient. If there is
                                // none, Name does not match and the loop body never runs.
                                xr.ReadToDescendant("NodePatient");

                                while (xr.Name == "NodePatient")
                                {
                                    // ReadOuterXml moves the reader past the element. Each record
                                    // is then parsed from its own string.
                                    string nodexml = xr.ReadOuterXml();

                                    //Create a DB context at regular intervals
                                    if (index > 0 && (index % 20) == 0)
                                    {
                                        //We are done with the previous context
                                        using (db)
                                        {
                                            db.SaveChanges();
                                        }

                                        //And use a new one
                                        db = new AURContext { AllowLocalTransactions = false };

                                        p = db.Projects.Where(x => x.ID == App.CurrentUser.ProjectID).FirstOrDefault();

                                        if (p != null)
                                        {
                                            // Progress is stored after each 20-record chunk. For
                                            // example, a batch starting at skip 40 that reaches
                                            // index 20 stores Skip = 60, so a restart does not
                                            // download those records again.
                                            p.LastSync = SID;
                                            p.Skip = result.Count;

                                            db.SaveChanges();
                                        }
                                    }

                                    NodePatient node = NodePatient.ReadFromXml(nodexml);

                                    App.LogTrace("TransferForm", "Received NodePatient {0}", node.ID);

                                    // Creation dates outside the MIN_DATE..MAX_DATE range are
                                    // replaced with the sync date rather than rejected, so one bad
                                    // date does not stop the batch.
                                    if (node.CreationDate < App.MIN_DATE || node.CreationDate > App.MAX_DATE)
                                    {
                                        App.Logger.Trace("Invalid creation date for NodePatient {0} ('{1}')",
                                                            node.ID, node.CreationDate);

                                        node.CreationDate = SID;
                                    }

                                    App.LogTrace("TransferForm", "Patient Data: {0} {1}, {2}",
                                                        node.PatientFirstname, node.PatientLastname, node.PatientEmail);

                                    //Update patient
                                    App.Logger.Info("Updating patient...");

                                    Patient p2 = Patient.FromNodePatient(node);

                                    App.LogTrace("TransferForm", "Converted patient: {0} {1}, {2}, created: {3}, modified: {4}",
                                            p2.Firstname, p2.Lastname, p2.Email, p2.Created, p2.Modified);

                                    // Upsert by ID. An existing patient has its values
                                    // overwritten, otherwise the patient is added.
                                    var originalPatient = db.Patients.Where(x => x.ID == p2.ID).FirstOrDefault();

                                    if (originalPatient != null)
                                    {
                                        db.Entry(originalPatient).CurrentValues.SetValues(p2);
                                    }
                                    else
                                    {
                                        db.Entry(p2).State = System.Data.Entity.EntityState.Added;
                                    }

                                    QueryAURsResponse res3 = null;

                                    //Update Notes
                                    if (App.Current.IsOnline)
                                    {
                                        App.Logger.Info("Updating patient's notes...");

                                        // LastSync0 is null when the project row is missing. Then
                                        // only notes with a null Modified match the comparison.
                                        DateTime? LastSync0 = null;

                                        if (p != null)
                                        {
                                            LastSync0 = p.LastSync;
                                        }

                                        // Local notes for this patient that were never modified,
                                        // or were modified after the last sync, are pushed to the
                                        // server before the review entries are merged.
                                        var notes = db.Notes.Where(x => x.RelatedID == p2.ID)
                                                        .Where(x => x.Modified == null ||
                                                                    x.Modified > LastSync0).ToList();

                                        var request2 = new UpdateNotesRequest
                                        {
                                            AppID = App.AppID,
                                            DevID = App.DevID,
                                            Username = App.CurrentUser.Username,
                                            Credentials = App.CurrentUser.Credentials,
                                            Notes = notes.ToArray()
                                        };

                                        UpdateNotesResponse res2 = mc.UpdateNotes(request2);

                                        // A rejected note upload throws and aborts the whole sync.
                                        // The generic catch below reports it, and work not yet
                                        // saved in the current context is lost.
                                        if (!res2.Success)
                                        {
                                            throw new Exception(res2.ErrorMessage);
                                        }
                                    }

                                    if (App.Current.IsOnline)
                                    {
                                        // A failed query is only logged and res3 stays null. That
                                        // becomes fatal only when the server comparison below is
                                        // active.
                                        try
                                        {
                                            res3 = mc.QueryAURs(
                                                App.AppID,
                                                App.DevID,
                                                App.CurrentUser.Username,
                                                App.CurrentUser.Credentials,
                                                Patient.MAGIC_DATE.ToUniversalTime(),
                                                null,
                                                new long[] { p2.ID });
                                        }
                                        catch (Exception exc)
                                        {
                                            App.Logger.Trace(exc, "Error executing query against web service");
                                        }
                                    }

                                    //Process AURs
                                    App.Logger.Info("Processing AUR records...");

                                    if (node.Id_AURs != null)
                                    {
                                        foreach (NodeAUR a in node.Id_AURs)
                                        {
                                            // The converted entry is passed through
                                            // Serialization.CopyObject before it is changed and
                                            // tracked.
                                            AUR dbAUR = Serialization.CopyObject(a.ToAUR());

                                            //Patch Control
                                            if (dbAUR.Section == App.CONTROL_SECTION)
                                            {
                                                // Entries in the control section are always filed
                                                // under the patch-control sub-area.
                                                dbAUR.SubArea = App.PATCH_CONTROL;
                                            }

                                            //Avoid saving default values for 'CalraLix acknowledge' and 'Shouldn't be here'
                                            if (dbAUR.CalraLix_acknowledge == "0" ||
                                                             dbAUR.CalraLix_acknowledge == "false")
                                            {
                                                dbAUR.CalraLix_acknowledge = null;
                                            }

                                            if (dbAUR.Shouldnt_be_here == "False")
                                            {
                                                dbAUR.Shouldnt_be_here = null;
                                            }

                                            // A local record is matched on RelatedID, ClickCount
                                            // and the four names. If several match, the one with
                                            // the lowest ID wins.
                                            AUR existingRecordInDesktop = (from x in db.AURs
                                                                           where x.RelatedID == dbAUR.RelatedID &&
                                                                                 x.ClickCount == dbAUR.ClickCount &&
                                                                                 x.Name1 == dbAUR.Name1 &&
                                                                                 x.Name2 == dbAUR.Name2 &&
                                                                                 x.Name3 == dbAUR.Name3 &&
                                                                                 x.Name4 == dbAUR.Name4
                                                                           orderby x.ID
                                                                           select x).FirstOrDefault();

                                            AUR updateRecord = null;
                                            AUR insertRecord = null;

                                            DateTime? AUR_LastSync = null;

                                            if (p != null)
                                            {
                                                AUR_LastSync = p.LastSync;
                                            }

                                            bool bThereWasMoreRecentUpdateInServer = false;

                                            // The comparison with the server copy is skipped on a
                                            // first sync, unless a debugger is attached. In that
                                            // case every entry is simply added.
                                            if (App.Current.IsOnline &&
                                                (!bFirstSync || System.Diagnostics.Debugger.IsAttached))
                                            {
                                                // Once the comparison is active, a missing or failed
                                                // query result aborts the whole sync.
                                                if (res3 == null || !res3.Success)
                                                {
                                                    throw new Exception("The QueryAURs web service method call was unsuccessful", null);
                                                }

                                                // Server entries are matched on ClickCount and the
                                                // Name properties of the four name fields against
                                                // the incoming entry.
                                                var serverRecord = res3.Details.Where(x => x.ClickCount == a.ClickCount &&
                                                                                        x.Name1.Name == a.Name1 &&
                                                                                        x.Name2.Name == a.Name2 &&
                                                                                        x.Name3.Name == a.Name3 &&
                                                                                        x.Name4.Name == a.Name4).FirstOrDefault();

                                                if (serverRecord != null)
                                                {
                                                    App.LogTrace("TransferForm", "Updated record found in server");

                                                    // The server copy replaces the local one when no
                                                    // real LastSync exists yet. It also does so when the
                                                    // server date is newer and a first sync or debugger
                                                    // is in effect. Outside the debugger that last
                                                    // branch needs bFirstSync, which the guard above
                                                    // excludes.
                                                    if (AUR_LastSync == null ||
                                                        AUR_LastSync == App.DefaultSyncDate() ||
                                                        (serverRecord.ServerDate > AUR_LastSync &&
                                                        (bFirstSync || System.Diagnostics.Debugger.IsAttached)))
                                                    {
                                                        //It is newer than our LastSync, update the record in Desktop

                                                        App.LogTrace("TransferForm", "Updating local record...");

                                                        updateRecord = AURUtils.GetNodeAURFromAURInfo(serverRecord);

                                                        // The server-built record reuses the matched local
                                                        // ID.
                                                        updateRecord.ID = existingRecordInDesktop.ID;
                                                    }
                                                    else
                                                    {
                                                        App.LogTrace("TransferForm", "Local update will not take place");
                                                    }

                                                    //Was there a more recent update?
                                                    if (serverRecord.ServerDate > dbAUR.Created)
                                                    {
                                                        App.LogTrace("TransferForm", "Record has newer updated in the server.");

                                                        bThereWasMoreRecentUpdateInServer = true;

                                                        //Take desktop only updates from our local copy
                                                        serverRecord.DesktopOnly = null;

                                                        // Each DesktopOnly string property that is non-null
                                                        // in the local copy overwrites the server value.
                                                        // Null local values leave the server value in place.
                                                        foreach (var prop in typeof(AURInfo).GetProperties())
                                                        {
                                                            if (Attribute.GetCustomAttribute(prop, typeof(DesktopOnlyAttribute)) != null)
                                                            {
                                                                string val = (string)prop.GetValue(dbAUR);

                                                                if (val != null)
                                                                {
                                                                    prop.SetValue(serverRecord, val);
                                                                }
                                                            }
                                                        }

                                                        AURInfo serverRecordWithDesktopOnlyChanges = res3.Details[0];

                                                        // The merged DesktopOnly values are copied onto the
                                                        // first entry in res3.Details, and that entry
                                                        // becomes the basis of insertRecord.
                                                        foreach (var prop in typeof(AURInfo).GetProperties())
                                                        {
                                                            if (Attribute.GetCustomAttribute(prop, typeof(DesktopOnlyAttribute)) != null)
                                                            {
                                                                string val = (string)prop.GetValue(serverRecord);

                                                                if (val != null)
                                                                {
                                                                    prop.SetValue(serverRecordWithDesktopOnlyChanges, val);
                                                                }
                                                            }
                                                        }

                                                        insertRecord = AURUtils.GetNodeAURFromAURInfo(serverRecordWithDesktopOnlyChanges);
                                                        // ID 0 and the local creation date mark insertRecord
                                                        // as a new row that keeps when it was first created
                                                        // on the desktop.
                                                        insertRecord.ID = 0;
                                                        insertRecord.Created = dbAUR.Created; //Keep record of local creation date
                                                    }
                                                }
                                            }

                                            //Handle inserts
                                            if (insertRecord == null)
                                            {
                                                App.LogTrace("TransferForm", "Inserting new  record: RelatedID = {0}, Section = {1}, SubArea = {2}, ClickCount = {3}, PID = {4}",
                                                                                    dbAUR.RelatedID, dbAUR.Section, dbAUR.SubArea, dbAUR.ClickCount, dbAUR.PId);

                                                db.Entry(updateRecord ?? dbAUR).State = System.Data.Entity.EntityState.Added;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        App.LogTrace("TransferForm", "No AURs for NodePatient");
                                    }

                                    //Process images
                                    if (node.Images != null)
                                    {
                                        App.LogTrace("TransferForm", "Processing Images...");

                                        // The notes loop sits inside the image loop, so the notes
                                        // are added once for each entry in node.Images.
                                        foreach (string imageNum in node.Images)
                                        {
                                            App.LogTrace("TransferForm", "Processing Image {0}...", imageNum);

                                            // ImageFilename may be null, in which case only the
                                            // folder and a trailing slash remain.
                                            string AURcontent = string.Format("{0}/{1}",
                                                                    node.ImageFolder, node.ImageFilename ?? "");
                                            string AURText = "";

                                            //Handle notes
                                            if (node.Notes != null)
                                            {
                                                foreach (var dbNote in node.Notes)
                                                {
                                                    Note note = new Note
                                                    {
                                                        FriendlyName = dbNote.FriendlyName,
                                                        RelatedID = node.ID,
                                                        Serialize = dbNote.Serialize,
                                                        Text = dbNote.Text,
                                                        Date = dbNote.Date ?? App.MIN_DATE,
                                                        Type = dbNote.NoteType,
                                                        Name = dbNote.Name ?? dbNote.NoteType.ToString(),
                                                        Created = node.CreationDate,
                                                        Modified = node.ModifiedDate
                                                    };

                                                    if (dbNote.Signatures != null)
                                                    {
                                                        foreach (NodeNoteSignature ns in dbNote.Signatures)
                                                        {
                                                            NoteSignature ns2 = ns.ToNoteSignature();

                                                            ns2.Note = note;

                                                            // Signatures point at the note object, so they are
                                                            // saved with it in the same SaveChanges.
                                                            db.NoteSignatures.Add(ns2);
                                                        }
                                                    }

                                                    note.ID = dbNote.ID;

                                                    if (note.Type == "AUR")
                                                    {
                                                        AURText = note.Text;

                                                        // An image counts as the nurse's when its folder
                                                        // path contains the nurse ID and a file name exists.
                                                        bool bImageWasCreatedByNurse =
                                                                            node.ImageFolder != null &&
                                                                            node.ImageFolder.Contains(node.Id_Nurse.ToString()) &&
                                                                            node.ImageFilename != null;

                                                        if (bImageWasCreatedByNurse)
                                                        {
                                                            App.LogTrace("TransferForm", "Copying image {0} to PDF cache directory...", node.ImageFilename);

                                                            // A failed nurse image download or cache write is
                                                            // only logged. The note is still added.
                                                            try
                                                            {
                                                                var innerRes = mc.DownloadNurseImage(
                                                                            App.AppID,
                                                                            App.DevID,
                                                                            App.CurrentUser.Username,
                                                                            App.CurrentUser.Credentials,
                                                                            node.Id_Nurse.ToString(),
                                                                            int.Parse(imageNum),
                                                                            Path.GetExtension(node.ImageFilename),
                                                                            null);

                                                                // The cache is initialised with the current user's
                                                                // device and account codes before each file is
                                                                // added.
                                                                PdfDownloadCache.Initialize(App.CurrentUser.DeviceCode, App.CurrentUser.AccountCode);

                                                                Stream s2 = PdfDownloadCache.AddFile(Path.GetFileName(node.ImageFilename));

                                                                s2.Write(innerRes.ImageData, 0, innerRes.ImageData.Length);
                                                                s2.Flush();
                                                                s2.Close();
                                                                s2.Dispose();
                                                            }
                                                            catch (Exception exc)
                                                            {
                                                                App.Logger.Trace(exc, "There was a problem while retrieving and caching a Nurse image.");
                                                            }
                                                        }
                                                    }
                                                    else if (note.Type == "Patient Picture" && App.Current.IsOnline)
                                                    {
                                                        string ext = "";

                                                        // ImageFolder must be non-null here, and a failed
                                                        // download is not caught locally, so either one ends
                                                        // the whole sync in the generic handler.
                                                        if (node.ImageFolder.Contains(node.Id_Nurse.ToString()))
                                                        {
                                                            //Nurse image
                                                            App.LogTrace("TransferForm", "Downloading Nurse image, Nurse = {0}, Image Num = {1}",
                                                                                            node.Id_Nurse, imageNum);

                                                            CalraLix.Tornedex.DownloadNurseImageResponse imgres = mc.DownloadNurseImage(
                                                            App.AppID,
                                                            App.DevID,
                                                            App.CurrentUser.Username,
                                                            App.CurrentUser.Credentials,
                                                            node.Id_Nurse.ToString(),
                                                            int.Parse(imageNum),
                                                            null,
                                                            note.ID.ToString());

                                                            ext = imgres.ImageFileExtension;
                                                        }
                                                        else
                                                        {
                                                            //Patient image
                                                            App.LogTrace("TransferForm", "Downloading Patient image, Nurse = {0}, Image Num = {1}",
                                                                                            node.Id_Nurse, imageNum);

                                                            CalraLix.Tornedex.DownloadPatientImageResponse imgres = mc.DownloadPatientImage(
                                                            App.AppID,
                                                            App.DevID,
                                                            App.CurrentUser.Username,
                                                            App.CurrentUser.Credentials,
                                                            node.Id_Nurse.ToString(),
                                                            int.Parse(imageNum),
                                                            null,
                                                            note.ID.ToString());

                                                            ext = imgres.ImageFileExtension;
                                                        }

                                                        // Serialize records the image prefix and the
                                                        // extension returned by the server, ending with a
                                                        // semicolon.
                                                        note.Serialize = App.IMAGES_PFX + ext + ";";
                                                    }

                                                    db.Notes.Add(note);
                                                }
                                            }
                                            else
                                            {
                                                App.LogTrace("TransferForm", "No Notes for image");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        App.LogTrace("TransferForm", "No images found");
                                    }

                                    // Count feeds both the resume offset and progress, while
                                    // StepCount feeds the loop condition.
                                    result.Count++;
                                    result.StepCount++;
                                    index++;

                                    //Are there even more Nodes?
                                    xr.ReadToNextSibling("NodePatient");
                                }

                                // The last partial chunk is saved only when at least one record
                                // was read.
                                if (index > 0)
                                {
                                    //We are done with the previous context
                                    using (db)
                                    {
                                        db.SaveChanges();
                                    }
                                }

                                //We are done processing this batch of records.
                            }
                        }
                    });

                    // Recalculate and Refresh run back on the calling context after each batch has
                    // been saved.
                    await Recalculate();

                    //Update 'Stats' data grid
                    if (App.GetMainWindow().IsPageActive(this))
                    {
                        await Refresh();
                    }

                    //Notify UI
                    RaiseEvent(new ProgressEventArgs(SyncProgressEvent, result.Count, iTotal));
                }
                while (result.StepCount >= count);

                // Success is reached only after every batch has completed without an exception.
                result.Success = true;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                App.Logger.Trace(exc, "Error sending GetNodePatients request.");

                MessageDialog.Warning("Warning", "An error occurred while synchronizing with the MiME server.",
                    exc.ToString(), MessageDialogButtons.OK);
            }
            catch (TimeoutException exc)
            {
                // A timeout switches the app to offline mode, so later Sync calls return at once.
                App.Current.IsOnline = false;

                App.Logger.Trace(exc, "Timeout error sending GetNodePatients request.");

                MessageDialog.Warning("Warning", "An error occurred while connecting to the MiME server."
                    + Environment.NewLine
                    + "The application will continue in offline mode.",
                    exc.ToString(), MessageDialogButtons.OK);
            }
            catch (CommunicationException exc)
            {
                // Communication errors also switch the app to offline mode. Faults, which are
                // caught above, do not.
                App.Current.IsOnline = false;

                App.Logger.Trace(exc, "Communication error sending GetNodePatients request.");

                MessageDialog.Warning("Warning", "An error occurred while connecting to the MiME server."
                    + Environment.NewLine
                    + "The application will continue in offline mode.",
                    exc.ToString(), MessageDialogButtons.OK);
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException exc)
            {
                App.Logger.Trace(exc, "Error sending GetNodePatients request");

                string nl = "";

                // Every entity validation error is listed so the dialog shows which property
                // failed.
                foreach (var eve in exc.EntityValidationErrors)
                {
                    nl += String.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:\r\n",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);

                    foreach (var ve in eve.ValidationErrors)
                    {
                        nl += String.Format("- Property: \"{0}\", Error: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                App.Logger.Trace(nl);

                MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", exc.Message + nl, MessageDialogButtons.OK);
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateException exc)
            {
                App.Logger.Trace(exc, "Error sending GetNodePatients request");

                string nl = "";

                // The current values of every failing entry are dumped, with null shown as "NULL".
                foreach (var eve in exc.Entries)
                {
                    nl += String.Format("Entity of type \"{0}\" in state \"{1}\" values:\r\n", eve.Entity.GetType().Name, eve.State);

                    foreach (var ve in eve.CurrentValues.PropertyNames)
                    {
                        var val = eve.CurrentValues.GetValue<object>(ve);

                        nl += String.Format("- Property: \"{0}\", Value: \"{1}\"", ve, val == null ? "NULL" : val.ToString());
                    }
                }

                App.Logger.Trace(nl);

                MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", exc.Message + nl, MessageDialogButtons.OK);
            }
            catch (Exception exc)
            {
                App.Logger.Trace(exc, "Error sending GetNodePatients request");

                MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", exc.ToString(), MessageDialogButtons.OK);
            }

            return result;
        }
    }
}

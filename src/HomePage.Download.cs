/*
 * Downloads data from the MiME SOAP server in two ways: a heartbeat call that returns a count and
 * the server time, and a paged patient sync. The patient sync first asks for the IDs of patients
 * to fetch and stores them in the SyncPatient table, unless the project's stored Skip shows an
 * unfinished run. It then requests the records page by page, sizing each page by how fast and how
 * large the last answer was. SavePatientsNew writes each page and advances Skip. Timeouts and
 * communication errors switch the app to offline mode, and every failure is shown in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using CalraLix.Tornedex;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : AURPage
    {
        /// <summary>
        /// SyncResult is a struct, so each assignment copies it. In the heartbeat, Count holds the
        /// server's MID. In the patient sync, Count is the position in the ID list and StepCount is
        /// the number of records in the last page.
        /// </summary>
        private struct SyncResult { public bool Success; public Nullable<DateTime> ServerDateTime; public int Count; public int StepCount; }

        /// <summary>
        /// Returns a default SyncResult (Success false) when the app is offline or any exception is
        /// caught; errors are reported here and never rethrown.
        /// </summary>
        private async Task<SyncResult> SynchronizeWithHeartbeatMech()
        {
            SyncResult result = new SyncResult();

            if (App.Current.IsOnline)
            {
				try
				{
					DateTime sid = await App.GetLastSync();

					// The last sync time goes to the server in UTC, both in the log and in the
					// request.
					App.Logger.Info("Sending Heartbeat Synchronization request (SID = {0})...", sid.ToUniversalTime());

					MimeServiceSoapClient client = MimeClientFactory.Create();

					DateTime start = System.DateTime.Now;

					string res = await client.HeartbeatSynchronizationAsync(
						App.AppID,
						App.DevID,
						App.CurrentUser.Username,
						App.CurrentUser.Credentials,
						sid.ToUniversalTime()
					);

					TimeSpan delta = System.DateTime.Now.Subtract(start);
					client.Close();
					// The custom format "mm\\:ss" escapes the colon and shows only minutes and
					// seconds, so a 75-second call logs as 01:15 and any hours are dropped.
					App.Logger.Trace("Response time: " + delta.ToString("mm\\:ss"));

					App.Logger.Trace("Server response: " + res);

					// DataContractJsonSerializer also reads UTF-16 input, so the response string
					// is turned into bytes with Encoding.Unicode rather than re-encoded as UTF-8.
					using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(res)))
					{
						DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(HeartbeatSyncResponse));

						var response = (HeartbeatSyncResponse)serializer.ReadObject(stream);

						// Here Count carries the server's MID value, not a sync position.
						result.Count = response.MID;
						result.ServerDateTime = response.ServerDateTime;
					}

					result.Success = true;
				}

				catch (FaultException e)
				{
					// FaultException derives from CommunicationException, so this catch must come
					// first; a fault reported by the server keeps the app online.
					App.Logger.Trace(e, "Error sending Heartbeat Synchronization request.");

					MessageDialog.Warning("Warning", "An error occurred while synchronizing with the MiME server.", e.ToString(), MessageDialogButtons.OK);
				}

				catch (TimeoutException e)
				{
					// Setting IsOnline to false makes both methods skip the network on later
					// calls.
					App.Current.IsOnline = false;

					App.Logger.Trace(e, "Timeout error sending Heartbeat Synchronization request.");

					MessageDialog.Warning(
						"Warning",
						"An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.",
						e.ToString(),
						MessageDialogButtons.OK
					);
				}

				catch (CommunicationException e)
				{
					App.Current.IsOnline = false;

					App.Logger.Trace(e, "Communication error sending Heartbeat Synchronization request.");

					MessageDialog.Warning(
						"Warning",
						"An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.",
						e.ToString(),
						MessageDialogButtons.OK
					);
				}

				catch (Exception e)
				{
					App.Logger.Trace(e, "Error sending Heartbeat Synchronization request.");

					MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", e.ToString(), MessageDialogButtons.OK);
				}
            }
            return result;
        }

        /// <summary>
        /// iTotal is used only as the total in the progress events.
        /// </summary>
        private async Task<SyncResult> SynchronizeWithSyncPatientMech(int iTotal)
        {
            SyncResult result = new SyncResult();

            int step;

			// The page size starts at 20. It grows by iStepAdj up to 80 and shrinks by
			// iStepSlowAdj, but only while it is above 20, so it stays between 20 and 80.
			int iStep = 20;

			int iStepAdj = 20;

			int iStepSlowAdj = 10;

			if (App.Current.IsOnline)
            {
                try
                {
                    DateTime sid;

					bool bFirstSync = false;

					// A single context serves the ID list and every page query for the whole loop;
					// SavePatientsNew opens its own.
					using (AURContext db = new AURContext())
					{
						Project project = db.Projects.Where(x => x.ID == App.CurrentUser.ProjectID).FirstOrDefault();

						Nullable<DateTime> lastSync = null;

						if (project != null)
						{
							lastSync = project.LastSync;

							// Skip is the number of stored IDs already saved by an earlier run,
							// and the loop starts from it.
							result.Count = project.Skip.GetValueOrDefault(0);

							// bFirstSync is true only for an existing project that has never
							// synced; SavePatientsNew uses it to set SafeToRemove on new patients.
							bFirstSync = !project.LastSync.HasValue;
						}

						sid = (lastSync.HasValue ? (DateTime)lastSync : App.DefaultSyncDate());
					
						// When resuming, no new ID list is requested and the SyncPatient rows left
						// by the earlier run are paged from Count onward.
						if (result.Count > 0)
						{
							App.Logger.Info("The unfinished synchronization found. Continue from the {0} position.", result.Count);
						}
						else
						{
							App.Logger.Info("There is no pending synchronization found. Starting the new one.");

							App.Logger.Info("Sending GetIdsPatientsForSync request (SID = {0})...", sid.ToUniversalTime());

							MimeServiceSoapClient client = MimeClientFactory.Create();

							DateTime start = System.DateTime.Now;

							string res = await client.GetIdsPatientsForSyncAsync(
								App.AppID,
								App.DevID,
								App.CurrentUser.Username,
								App.CurrentUser.Credentials,
								sid.ToUniversalTime()
							);

							TimeSpan delta = System.DateTime.Now.Subtract(start);
							client.Close();
							App.Logger.Trace("Response time: " + delta.ToString("mm\\:ss"));

							App.Logger.Trace("Server response (first 1024 characters): " + (res.Length > 1024 ? res.Substring(0, 1024) : res));

							using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(res)))
							{
								DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GetIdsPatientsForSyncResponse));

								var response = (GetIdsPatientsForSyncResponse)serializer.ReadObject(stream);

								App.Logger.Info("{0} patient ID(s) recieved to synchronize.", response.Count);

								// The table is emptied before the new IDs are stored, because Skip
								// positions index this table ordered by ID.
								db.TruncateTable("SyncPatient");

								IEnumerable<SyncPatient> sync = response.PatientIDs.Select(x => new SyncPatient() { PatientID = x });

								db.SyncPatients.AddRange(sync);

								db.SaveChanges();
							}
						}

						// The loop runs while a page comes back full. With 45 IDs and fast, small
						// answers, the first page asks for 20 and the size grows to 40. The second
						// asks for 40 and gets 25, and 25 < 40 ends the loop.
						do
						{
							result.StepCount = 0;
							// A page that fails leaves Success false, so LastSync and Skip stay
							// as they were and the next sync resumes at Skip.
							result.Success = false;

							// step keeps the size actually requested, because iStep may change
							// below before the loop condition is tested.
							step = iStep;

							// The query is deferred and runs when string.Join enumerates it.
							var ids = db.SyncPatients
								.OrderBy(x => x.ID)
								.Skip(result.Count)
								.Take(step)
								.Select(x => x.PatientID);

							// The IDs are sent as their ToString values joined by commas inside
							// square brackets.
							var json = "[" + string.Join(",", ids) + "]";

							App.Logger.Info("Sending GetNodePatientsByIds request (SID = {0}, count = {1})...", sid.ToUniversalTime(), step);

							MimeServiceSoapClient client = MimeClientFactory.Create();

							DateTime start = System.DateTime.Now;

							string res = await client.GetNodePatientsByIdsAsync(
								App.AppID,
								App.DevID,
								App.CurrentUser.Username,
								App.CurrentUser.Credentials,
								sid.ToUniversalTime(),
								json
							);
						
							TimeSpan delta = System.DateTime.Now.Subtract(start);
							client.Close();
							App.Logger.Trace("Response time: " + delta.ToString("mm\\:ss"));

							App.Logger.Trace("Server response ({0} bytes total, first 1024 characters): {1}", res.Length, res.Length > 1024 ? res.Substring(0, 1024) : res);
						
							// Under 30 s with fewer than 524288 characters, the size grows by 20,
							// as long as the result stays at or below 80. Over 60 s it drops by 10
							// if above 20. Between 30 and 60 s it stays the same. For example, 80
							// taking 70 s becomes 70.
							if (delta.TotalSeconds < 30 ) { 
								if ( (res.Length < 524288) && ( (iStep + iStepAdj) <= 80 )) {
									iStep += iStepAdj;
								}
							}
							else if (delta.TotalSeconds > 60)
							{
								if (iStep > 20)
								{
									iStep -= iStepSlowAdj;
								}
							}

							// Parsing and saving run on a pool thread. The lambda assigns result
							// back, and the await makes the new value visible to the loop
							// condition.
							await Task.Factory.StartNew(() =>
							{
								using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(res)))
								{
									DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GetNodePatientsResponse));

									var response = (GetNodePatientsResponse)serializer.ReadObject(stream);

									App.Logger.Info("{0} patient record(s) parsed", response.Patients.Length);
								
									result = this.SavePatientsNew(response, bFirstSync, result);
								}
							});

							// Refresh counts the figures too; it shows them only while the page
							// is visible.
							if (App.GetMainWindow().IsPageActive(this))
							{
								await this.Refresh();
							}
							else
							{
								await this.Recalculate();
							}

							// The progress event reports the new position Count against iTotal.
							this.RaiseEvent(new ProgressEventArgs(SyncProgressEvent, result.Count, iTotal));						
						}
						while (result.StepCount >= step);
					}

					// Reached only after the loop ends without an exception.
					result.Success = true;
                }
				catch (FaultException e)
				{
					// As in the heartbeat, this catch must come before CommunicationException,
					// which is its base type.
					App.Logger.Trace(e, "Error sending GetNodePatients request.");

					MessageDialog.Warning("Warning", "An error occurred while synchronizing with the MiME server.", e.ToString(), MessageDialogButtons.OK);
				}

				catch (TimeoutException e)
				{
					// Timeouts switch the app offline. Skip keeps the last saved position, so a
					// later sync can resume from there.
					App.Current.IsOnline = false;

					App.Logger.Trace(e, "Timeout error sending GetNodePatients request.");

					MessageDialog.Warning(
						"Warning",
						"An error occurred while connecting to the MiME server." + Environment.NewLine + 
						"The application will continue in offline mode.",
						e.ToString(),
						MessageDialogButtons.OK
					);
				}

				catch (CommunicationException e)
				{
					App.Current.IsOnline = false;

					App.Logger.Trace(e, "Communication error sending GetNodePatients request.");

					MessageDialog.Warning(
                        "Warning",
                        "An error occurred while connecting to the MiME server." + Environment.NewLine + "The application will continue in offline mode.",
						e.ToString(),
						MessageDialogButtons.OK
					);
				}
				catch (System.Data.Entity.Validation.DbEntityValidationException e)
				{
					App.Logger.Trace(e, "Error sending GetNodePatients request");

					// Lists each invalid entity with its type, state and property errors, and
					// appends the list to the logged and displayed message.
					string errMessage = "";

					foreach (System.Data.Entity.Validation.DbEntityValidationResult eve in e.EntityValidationErrors)
					{
						errMessage += string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:\r\n",
							eve.Entry.Entity.GetType().Name, eve.Entry.State);
						foreach (System.Data.Entity.Validation.DbValidationError ve in eve.ValidationErrors)
						{
							errMessage += string.Format("- Property: \"{0}\", Error: \"{1}\"",
								ve.PropertyName, ve.ErrorMessage);
						}
					}
					App.Logger.Trace(errMessage);
					MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", e.Message + errMessage, MessageDialogButtons.OK);
				}
				catch (System.Data.Entity.Infrastructure.DbUpdateException e)
				{
					App.Logger.Trace(e, "Error sending GetNodePatients request");

					// Lists the current value of every property of each entry that failed to save,
					// with null shown as NULL.
					string errMessage = "";

					foreach (System.Data.Entity.Infrastructure.DbEntityEntry eve in e.Entries)
					{
						errMessage += string.Format("Entity of type \"{0}\" in state \"{1}\" values:\r\n",
							eve.Entity.GetType().Name, eve.State);
						foreach (string propName in eve.CurrentValues.PropertyNames)
						{
							object val = eve.CurrentValues.GetValue<object>(propName);
							errMessage += string.Format("- Property: \"{0}\", Value: \"{1}\"",
								propName, val == null ? "NULL" : val.ToString());
						}
					}
					App.Logger.Trace(errMessage);
					MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", e.Message + errMessage, MessageDialogButtons.OK);
				}
				catch (Exception e)
				{
					App.Logger.Trace(e, "Error sending GetNodePatients request");

					MessageDialog.Error("Error", "An error occured while synchronizing with the MiME server", e.ToString(), MessageDialogButtons.OK);
				}
			}

			return result;
        }

        /// <summary>
        /// Saves one page of downloaded patients into the user's project and moves the sync
        /// position past them, stored as the project's Skip so that a broken sync resumes there.
        /// Existing patients are updated; the device's own unsent AURs (AURID 0) and the notes
        /// edited here since the last sync are kept as they are.
        /// </summary>
        private SyncResult SavePatientsNew(GetNodePatientsResponse response, bool bFirstSync, SyncResult result)
        {
            // This context is separate from the caller's; everything except practices is committed
            // by the single SaveChanges at the end.
            using (AURContext db = new AURContext())
            {
                Project project = db.Projects.Where(x => x.ID == App.CurrentUser.ProjectID).FirstOrDefault();
                // Notes are compared against this time; with no project or no LastSync, the
                // default sync date is used.
                DateTime lastSync = (project != null && project.LastSync.HasValue) ? project.LastSync.Value : App.DefaultSyncDate();
                result.StepCount = 0;

                foreach (Patient p in response.Patients)
                {
                    p.ProjectID = App.CurrentUser.ProjectID;

                    // The practice is stored once, found by the server's Practice_ID.
                    if (p.Practice != null)
                    {
                        // Practices are matched by the server's PracticeID, so each server
                        // practice is stored once.
                        Practice practice = db.Practices.Where(x => x.PracticeID == p.Practice.PracticeID).FirstOrDefault();
                        if (practice == null)
                        {
                            practice = db.Practices.Add(p.Practice);
                        }
                        else
                        {
                            // The local key is copied in first so that SetValues does not change
                            // the stored row's ID.
                            p.Practice.ID = practice.ID;
                            db.Entry(practice).CurrentValues.SetValues(p.Practice);
                        }
                        // Saved at once so that a newly added practice has its database ID before
                        // it is assigned on the next line.
                        db.SaveChanges();
                        p.PracticeID = practice.ID;
                    }

                    // Patients are matched on ID, so the server's ID serves as the local key.
                    Patient local = db.Patients.Where(x => x.ID == p.ID).FirstOrDefault();
                    if (local == null)
                    {
                        // New patients are marked SafeToRemove on every sync except a project's
                        // first.
                        p.SafeToRemove = !bFirstSync;
                        db.Patients.Add(p);
                    }
                    else
                    {
                        // SetValues copies every scalar value, so the local Modified and
                        // SafeToRemove are put on the incoming patient first to keep them.
                        p.Modified = local.Modified;
                        p.SafeToRemove = local.SafeToRemove;
                        db.Entry(local).CurrentValues.SetValues(p);

                        // A missing Notes, Products or AURs collection is treated as empty.
                        foreach (Note n in p.Notes ?? new List<Note>())
                        {
                            Note ln = local.Notes.Where(x => x.NoteID == n.NoteID).FirstOrDefault();
                            if (ln == null)
                            {
                                local.Notes.Add(n);
                            }
                            else if (!(ln.Modified > lastSync))
                            {
                                // Reached only when the local note was not changed after lastSync.
                                // Key, parent and Modified are kept, so only the note's content is
                                // overwritten.
                                n.ID = ln.ID;
                                n.PatientID = ln.PatientID;
                                n.Modified = ln.Modified;
                                db.Entry(ln).CurrentValues.SetValues(n);
                            }
                        }

                        foreach (Product r in p.Products ?? new List<Product>())
                        {
                            // Products are matched on ID and always take the server's values.
                            Product lr = local.Products.Where(x => x.ID == r.ID).FirstOrDefault();
                            if (lr == null)
                            {
                                local.Products.Add(r);
                            }
                            else
                            {
                                r.PatientID = lr.PatientID;
                                db.Entry(lr).CurrentValues.SetValues(r);
                            }
                        }

                        foreach (AUR a in p.AURs ?? new List<AUR>())
                        {
                            // Local AURs with AURID 0 never match, so they stay untouched and each
                            // incoming AUR is added beside them.
                            AUR la = local.AURs.Where(x => x.AURID == a.AURID && x.AURID != 0).FirstOrDefault();
                            if (la == null)
                            {
                                local.AURs.Add(a);
                            }
                            else
                            {
                                a.ID = la.ID;
                                a.PatientID = la.PatientID;
                                db.Entry(la).CurrentValues.SetValues(a);
                            }
                        }
                    }
                    // Counts every patient in the response, whether added or updated.
                    result.StepCount++;
                }

                // Count moves past this page, and Skip is saved in the same SaveChanges as the
                // patient changes.
                result.Count += result.StepCount;
                if (project != null)
                {
                    project.Skip = result.Count;
                }
                db.SaveChanges();
            }

            // Only the returned copy carries these values; the caller must assign it back.
            result.ServerDateTime = response.ServerDateTime;
            result.Success = true;
            return result;
        }
    }
}

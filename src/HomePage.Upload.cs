/*
 * Uploads locally changed patient data to the server, but only while the app is online. Patient
 * IDs come from three sources: notes modified since the last sync, new AURs not yet uploaded, and
 * patients modified since the last sync. Those IDs are then limited to the current user's project.
 * For each patient, every AUR PDF is sent first, then notes, AURs and practice go as JSON in one
 * UploadPatient call. Only a successful reply marks the AURs uploaded and may send the changed
 * signature. One proxy and one database context serve the whole loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using CalraLix.Tornedex;
using System.ServiceModel;
using System.Threading.Tasks;

namespace CalraLix
{
	/// <summary>
	/// Interaction logic for HomePage.xaml
	/// </summary>
	public partial class HomePage : AURPage
	{
	
		private async Task UploadPatientsAsync()
		{
			if (App.Current.IsOnline)
			{
				try
				{
					var lastSync = await App.GetLastSyncOrNull();

					var proxy = MimeClientFactory.Create();
					using (var db = new AURContext())
					{
						// With no previous sync, a note counts as changed when it was modified
						// after its own Date.
						var changedNotes = db.Notes.Where(n => n.Modified > (lastSync ?? n.Date));
						// Same filter as the per-patient AUR query further down, so every patient
						// selected here through an AUR has AURs to send.
						var changedAURs = db.AURs.Where(a => a.AURID == 0 && !(a.Uploaded ?? false)); // AURID == 0 -> this is a new AUR record
						var ids = changedNotes.Select(n => n.PatientID).Union(changedAURs.Select(a => a.PatientID)); // Add patients to resend ids 
						// When lastSync is null the comparison is false, so on a first sync only
						// notes and AURs select patients.
						var modifiedPatients = db.Patients.Where(p => p.Modified > lastSync);
						// Materialized into a list so the Contains below can be used as a plain
						// set of IDs.
						var patientIds = ids.Union(modifiedPatients.Select(p => p.ID)).Distinct().ToList(); // Patients marked for resending or modified
						var patients = from p in db.Patients
											where patientIds.Contains(p.ID) && p.ProjectID == App.CurrentUser.ProjectID
											select p;							
						
						foreach (var p in patients)
						{
							App.Logger.Trace("Uploading patient ID={0}...", p.ID);

							if (p.PracticeID != null)
							{
								// Loaded explicitly because p.Practice is serialized into
								// practiceJson before the upload.
								p.Practice = db.Practices.FirstOrDefault(x => x.ID == p.PracticeID);
							}

							List<Note> notesToSend;

							// Fill PatientRecord.xml with data taken from Notes table
							if (lastSync.HasValue)
								notesToSend = p.Notes.Where(x => x.Modified > lastSync.Value).ToList();
							else
								notesToSend = p.Notes.Where(x => x.Modified > x.Date).ToList();

							// The server receives the modification time as each note's Date. These
							// notes belong to db, so the next SaveChanges stores the new Date too;
							// after that a first-sync check of Modified > Date no longer picks
							// them up.
							notesToSend.ForEach(x => { x.Date = x.Modified; });

							string notesJson = null;
							using (var stream = new MemoryStream())
							{
								var ser = new DataContractJsonSerializer(notesToSend.GetType());
								ser.WriteObject(stream, notesToSend);
								// Rewinds the stream to the start, or ReadToEnd would return an
								// empty string.
								stream.Position = 0;

								using (var rd = new StreamReader(stream))
								{
									notesJson = rd.ReadToEnd();
								}
							}

							// Upload new AURs
							var aurs = db.AURs.Where(a => a.PatientID == p.ID && // Where AUR belongs to current patient
								a.AURID == 0 && // And is new
								!(a.Uploaded ?? false)).ToList(); // And submission flag is not set

							foreach (var aur in aurs)
							{
								// NonAUR records have no PDF to send. They still go into aursJson
								// below and are still marked Uploaded on success.
								if (aur.NonAUR == true)
									continue;

								App.Logger.Info("Sending Upload PDF File request...");

								// Upload AUR as PDF file
								UploadPdfFileResponse pdfResponse = await proxy.UploadPdfFileAsync(App.AppID,
									App.DevID,
									App.CurrentUser.Username,
									App.CurrentUser.Credentials,
									File.ReadAllBytes(System.IO.Path.Combine(App.PdfPath, aur.File)),
									aur.File);

								// The PDF result is only logged; a failed PDF upload does not stop
								// the patient upload.
								App.Logger.Trace("Server response: " + pdfResponse.UploadPdfFileResult);
							}

							// Get Aurs as json
							string aursJson;
							using (var stream = new MemoryStream())
							{
								var settings = new DataContractJsonSerializerSettings();
								// AUR dates are written as ISO 8601 round-trip text. Notes and
								// practice keep the serializer's default date format.
								settings.DateTimeFormat = new DateTimeFormat("o");
								var ser = new DataContractJsonSerializer(aurs.GetType(), settings);
								ser.WriteObject(stream, aurs);
								stream.Position = 0;

								using (var rd = new StreamReader(stream))
								{
									aursJson = rd.ReadToEnd();
								}
							}

							// Get practice as json
							string practiceJson;
							using (var stream = new MemoryStream())
							{
								var ser = new DataContractJsonSerializer(typeof(Practice));
								ser.WriteObject(stream, p.Practice);
								stream.Position = 0;

								using (var rd = new StreamReader(stream))
								{
									practiceJson = rd.ReadToEnd();
								}
							}

							// send upload request

							App.Logger.Info("Sending UploadPatient request...");
							// The reply is a JSON string that is parsed below, not a typed
							// response.
							var patientResultString = await proxy.UploadPatientAsync(App.AppID,
								App.DevID,
								App.CurrentUser.Username,
								App.CurrentUser.Credentials,
								DateTime.Now, // AURDate
								(int)p.ID, // PatientID
								p.GP_Title, // GPTitle
								p.GP_FirstName, // GPFirstname
								p.GP_LastName, // GPLastname
								notesJson, // Notes JSON
								aursJson, // AURs JSON
								practiceJson); // Practice JSON

							App.Logger.Trace("Server response: " + patientResultString);

							// Read the result
							using (var buffer = new MemoryStream(Encoding.Unicode.GetBytes(patientResultString)))
							{
								// The reply is turned into UTF-16 LE bytes, which
								// DataContractJsonSerializer detects and reads.
								var serializer = new DataContractJsonSerializer(typeof(UploadPatientResponse));
								var patientResult = (UploadPatientResponse)serializer.ReadObject(buffer);

								// If Status is null this throws, and the general Exception handler
								// reports it.
								if (patientResult.Status.Equals("Success", StringComparison.OrdinalIgnoreCase))
								{
									foreach (var aur in aurs)
									{
										aur.Uploaded = true; // Don't submit twice		
									}

									// Saves the Uploaded flags and the note Date changes together,
									// so a failed patient leaves both unchanged.
									db.SaveChanges();

									App.Logger.Info("AUR has been submitted successfully");

									//Send nurse image only if it has changed
									if (App.CurrentUser.SignatureChanged.GetValueOrDefault(false) && App.CurrentUser.Signature != null)
									{
										App.Logger.Info("Sending UploadNurseImage request...");

										// The file name combines the user ID and the local time to
										// the second.
										var nurseImageResponse = await proxy.UploadNurseImageAsync(App.AppID,
											App.DevID,
											App.CurrentUser.Username,
											App.CurrentUser.Credentials,
											App.CurrentUser.Signature,
											"signature_" + App.CurrentUser.ID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");

										App.Logger.Trace("Server response: " + nurseImageResponse.UploadNurseImageResult);

										// Update user record
										if (nurseImageResponse.UploadNurseImageResult.Equals("Success", StringComparison.OrdinalIgnoreCase))
										{
											// First throws if the user row is missing, which lands
											// in the general handler.
											var user = db.Users.Where(x => x.ID == App.CurrentUser.ID).First();
											user.SignatureChanged = false;
											db.SaveChanges();
										}
									}								
								}
								else
								{
									App.Logger.Info("AUR has not been submitted");

									// The error is shown per patient, and the loop goes on with
									// the next patient.
									MessageDialog.Error("Error",
										"An error occured while submitting the AUR",
										patientResult.Status,
										MessageDialogButtons.OK);
								}
							}
						} // foreach (var p in patients)						
						proxy.Close();
					} // using (AURContext db = new AURContext())
				}
				catch (FaultException e)
				{
					// FaultException derives from CommunicationException, so it must be caught
					// first. A server fault keeps the app online.
					App.Logger.Trace(e, "Error uploading patients");

					MessageDialog.Error("Error",
							"An error occured while synchronizing with the MiME server",
							e.ToString(),
							MessageDialogButtons.OK);
				}
				catch (TimeoutException e)
				{
					App.Logger.Trace(e, "Timeout error while uploading patients.");

					// A timeout switches the app to offline mode, so later calls skip the upload
					// until IsOnline is set again.
					App.Current.IsOnline = false;
					MessageDialog.Warning("Warning",
							"An error occurred while connecting to the MiME server." + Environment.NewLine +
							"The application will continue in offline mode.",
							e.ToString(),
							MessageDialogButtons.OK);
				}
                catch (CommunicationException e)
                {
                    App.Logger.Trace(e, "Communication error while uploading patients.");

                    // Connection failures also switch to offline mode, the same way as a timeout.
                    App.Current.IsOnline = false;
                    MessageDialog.Warning("Warning",
                            "An error occurred while connecting to the MiME server." + Environment.NewLine +
                            "The application will continue in offline mode.",
                            e.ToString(),
                            MessageDialogButtons.OK);
                }
				catch (Exception e)
				{
					// Any other failure, such as a missing PDF file or a parse error, stops the
					// remaining patients but leaves the app online.
					App.Logger.Trace(e, "Error uploading patients");

					MessageDialog.Error("Error",
						"An error occured while synchronizing with the MiME server",
						e.ToString(),
						MessageDialogButtons.OK);
				}
			} // if (App.Current.IsOnline)
		}
	}
}

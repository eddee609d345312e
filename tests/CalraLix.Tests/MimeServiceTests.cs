/*
 * Runs the app's generated SOAP client against a local stub of the remote service and checks each
 * reply the way the app reads it. MimeStub finds a free loopback port, starts the stub server
 * there with a JSON data file from the test output folder, and stops it on disposal. xUnit creates
 * one stub for the test class and passes it to each test's constructor, so data uploaded in one
 * test stays on the server for the others. Each test builds a client on that port, gets a user's
 * credentials through Nurse, calls service operations, and parses the JSON text they return with
 * Read, building request bodies with Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using CalraLix.Tornedex;
using Xunit;

namespace CalraLix.Tests
{
    /// <summary>
    /// The MiME stub on a free localhost port, for one test class.
    /// </summary>
    public class MimeStub : IDisposable
    {
        public readonly int Port;
        public readonly MimeServer.Server Server;

        public MimeStub()
        {
            // Binding to port 0 lets the system pick an unused port; the listener is stopped again
            // straight after, only to learn that number for the stub server to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The stub reads its users, trusts and patients from mime-data.json in the test output
            // folder, and the expected IDs and names in the tests below depend on that file.
            Server = new MimeServer.Server(Port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mime-data.json"));
            Server.Start();
        }

        public void Dispose()
        {
            // Called once, after every test of the class has run, since the stub is a class
            // fixture.
            Server.Stop();
        }
    }

    /// <summary>
    /// The app's generated client against the stub, through the synchronous operations (see
    /// README); every reply is read into the app's own types as the app reads it.
    /// </summary>
    public class MimeServiceTests : IClassFixture<MimeStub>
    {
        // App.AppID: the App class itself is a WPF type and does not load under Mono.
        static readonly Guid AppID = new Guid("3D55FA04-F86F-4D0E-A3FC-64E6942DCEAB");
        /// <summary>
        /// A new device ID for each test run; being static, it is the same device for every test in
        /// the process.
        /// </summary>
        static readonly Guid DevID = Guid.NewGuid();
        /// <summary>
        /// The sync date a device uses before its first sync; it is converted to UTC before it is
        /// sent.
        /// </summary>
        static readonly DateTime DefaultSyncDate = new DateTime(2000, 1, 1);
        readonly MimeStub stub;
        readonly MimeServiceSoapClient client;

        public MimeServiceTests(MimeStub stub)
        {
            this.stub = stub;
            // Raises the size limit so that full patient pages and images fit; the binding's
            // default limit is much smaller.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            client = new MimeServiceSoapClient(binding, new EndpointAddress("http://localhost:" + stub.Port + "/MimeService.asmx"));
        }

        /// <summary>
        /// Parses a JSON reply into T. The text is turned into UTF-16 bytes, which
        /// DataContractJsonSerializer detects by itself; settings, when given, change how dates or
        /// dictionaries are read.
        /// </summary>
        static T Read<T>(string response, DataContractJsonSerializerSettings settings = null)
        {
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(response)))
                return (T)(settings == null ? new DataContractJsonSerializer(typeof(T)) : new DataContractJsonSerializer(typeof(T), settings)).ReadObject(stream);
        }

        /// <summary>
        /// Serializes a value to JSON text the way request bodies are sent: the serializer writes
        /// UTF-8, which is decoded back into a string here.
        /// </summary>
        static string Write<T>(T value, DataContractJsonSerializerSettings settings = null)
        {
            using (var stream = new MemoryStream())
            {
                (settings == null ? new DataContractJsonSerializer(typeof(T)) : new DataContractJsonSerializer(typeof(T), settings)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text, two characters per byte, matching the form of the
        /// credentials the stub holds for a user.
        /// </summary>
        static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        User Nurse(string username)
        {
            // Finds the user in the UserSetup list, which carries the credentials the other
            // operations need; Single throws if the name is missing or appears twice.
            return Read<User[]>(client.UserSetup(AppID, DevID, "", "", DateTime.Now)).Single(u => u.Username == username);
        }

        [Fact]
        public void Device_sign_in_accepts_only_the_app_and_lists_the_users_of_both_projects()
        {
            // Only the app's own ID signs in; a random app ID gets Active false.
            Assert.True(Read<AuthenticationResponse>(client.AuthenticationRequest(AppID, DevID, DateTime.Now, "0.13.65")).Active);
            Assert.False(Read<AuthenticationResponse>(client.AuthenticationRequest(Guid.NewGuid(), DevID, DateTime.Now, "0.13.65")).Active);

            var users = Read<User[]>(client.UserSetup(AppID, DevID, string.Empty, string.Empty, DateTime.Now));
            // One list holds the users of both projects, so project IDs 1 and 2 both appear.
            Assert.Equal(new long[] { 1, 2 }, users.Select(u => u.ProjectID).Distinct().OrderBy(x => x));
            Assert.Contains(users, u => !u.Active);
            var nurse = users.Single(u => u.Username == "nurse1");
            Assert.Equal(Md5("nurse1"), nurse.Credentials);
            Assert.Equal(1, nurse.TrustID);
            Assert.Null(nurse.Signature);
        }

        [Fact]
        public void Trust_lists_are_sent_only_to_a_known_user()
        {
            var nurse = Nurse("nurse1");
            // A refused call returns a plain error string rather than JSON, so it is compared as
            // text.
            Assert.Equal("user not authorized to run this method", client.TrustLocationSetUp(AppID, DevID, nurse.Username, "wrong"));

            var trust = Read<Trust[]>(client.TrustLocationSetUp(AppID, DevID, nurse.Username, nurse.Credentials)).Single();
            Assert.Equal(nurse.TrustID, trust.ID);
            Assert.Contains(trust.Locations, l => l.Name == "Ward 4" && l.IsCommon == true && l.IsDeleted == false);
            Assert.NotEmpty(trust.Purposes);
            Assert.NotEmpty(trust.FollowUpActions);
            Assert.NotEmpty(trust.Reasons);
            Assert.NotEmpty(trust.InPatientStatuses);
        }

        [Fact]
        public void First_sync_downloads_the_projects_patients_in_full()
        {
            var nurse = Nurse("nurse2");
            // A first sync asks for every change since the default date.
            var sid = DefaultSyncDate.ToUniversalTime();
            var heartbeat = Read<HeartbeatSyncResponse>(client.HeartbeatSynchronization(AppID, DevID, nurse.Username, nurse.Credentials, sid));
            var ids = Read<GetIdsPatientsForSyncResponse>(client.GetIdsPatientsForSync(AppID, DevID, nurse.Username, nurse.Credentials, sid));
            Assert.Equal(1, heartbeat.MID);
            // nurse2 is given only patient 2001, the one in its own project.
            Assert.Equal(new long[] { 2001 }, ids.PatientIDs);
            Assert.Equal(1, ids.Count);
            Assert.True(ids.ServerDateTime > DateTime.Now.AddMinutes(-1));

            nurse = Nurse("nurse1");
            // Asking as nurse1 for 1001 and 2001 returns only 1001; the patient of the other
            // project is left out.
            var page = Read<GetNodePatientsResponse>(client.GetNodePatientsByIds(AppID, DevID, nurse.Username, nurse.Credentials, sid, "[1001,2001]"));
            var p = page.Patients.Single();
            Assert.Equal(1001, p.ID);
            Assert.Equal("Mrs Joan Baker", p.Name);
            Assert.Equal(new DateTime(1951, 3, 14), p.DateOfBirth.Value.Date);
            Assert.Equal(501, p.Practice.PracticeID);
            Assert.Equal("Joan", p.FirstName);
            Assert.Equal(1, p.Notes.Single().NoteID);
            Assert.Equal(2, p.Products.First(x => x.ID == 7001).QuantityRequired);
            Assert.Contains(p.Products, x => !string.IsNullOrEmpty(x.StomaTrace));
            Assert.Equal(9001, p.AURs.Single().AURID);
            // The reply does not set ProjectID, so it keeps its default of zero.
            Assert.Equal(0, p.ProjectID);
        }

        [Fact]
        public void Upload_stores_notes_AURs_and_GP_and_marks_the_patient_changed()
        {
            var nurse = Nurse("nurse1");
            // Taken before the upload, so the change query since this moment has to include the
            // uploaded patient.
            DateTime before = DateTime.Now;
            // NoteID and AURID 0 mark new records, which the server then numbers.
            var notes = new List<Note> { new Note { NoteID = 0, Nurse = nurse.FullName, Text = "Seen at home", Date = DateTime.Now, Modified = DateTime.Now } };
            // The second review is contact-only (NonAUR) and has no file.
            var aurs = new List<AUR> { new AUR { AURID = 0, ReviewDate = DateTime.Now, LocationID = 2, ReasonID = 1, FollowUpActionID = 1, File = "AUR_1002.PDF", NonAUR = false },
                new AUR { AURID = 0, ReviewDate = DateTime.Now, LocationID = 2, File = "", NonAUR = true } };
            var practice = new Practice { PracticeID = 0, Address1 = "3 Station Road", Town = "York" };
            // As HomePage uploads them: reviews with ISO dates, the rest in the serializer's default form.
            var iso = new DataContractJsonSerializerSettings { DateTimeFormat = new DateTimeFormat("o") };

            // Notes, reviews and the practice are sent as JSON text in separate arguments, next to
            // the GP title and names.
            string reply = client.UploadPatient(AppID, DevID, nurse.Username, nurse.Credentials, DateTime.Now, 1002, "Dr", "Ian", "Reed", Write(notes), Write(aurs, iso), Write(practice));
            var result = Read<UploadPatientResponse>(reply);
            Assert.Equal("Success", result.Status);
            Assert.Equal(1002, result.PatientID);

            var changed = Read<GetIdsPatientsForSyncResponse>(client.GetIdsPatientsForSync(AppID, DevID, nurse.Username, nurse.Credentials, before.ToUniversalTime()));
            Assert.Equal(new long[] { 1002 }, changed.PatientIDs);
            var p = Read<GetNodePatientsResponse>(client.GetNodePatientsByIds(AppID, DevID, nurse.Username, nurse.Credentials, before.ToUniversalTime(), "[1002]")).Patients.Single();
            Assert.Equal("Seen at home", p.Notes.Single(n => n.File == null).Text);
            // The review with a PDF comes back as a note naming the file; the contact-only one does not.
            var review = p.Notes.Single(n => n.File != null);
            Assert.Equal("AUR_1002.PDF", review.File);
            Assert.Equal("AUR_1002.PDF", review.Text);
            Assert.Equal(nurse.FullName, review.Nurse);
            Assert.Equal(2, review.LocationID);
            Assert.Equal(aurs[0].ReviewDate.Date, review.Date.Value.Date);
            // Two distinct numbered notes: the typed note and the one made from the PDF review.
            Assert.Equal(2, p.Notes.Select(n => n.NoteID).Where(id => id != 0).Distinct().Count());
            // Both reviews get server IDs, the contact-only one included.
            Assert.Equal(2, p.AURs.Count(a => a.AURID != 0));
            Assert.Equal(aurs[0].ReviewDate.Date, p.AURs.First().ReviewDate.Date);
            Assert.Equal("Dr Ian Reed", p.GP_Name);
            Assert.Equal("3 Station Road", p.Practice.Address1);
            Assert.NotEqual(0, p.Practice.PracticeID);

            var trust = Read<Trust[]>(client.TrustLocationSetUp(AppID, DevID, nurse.Username, nurse.Credentials)).Single();
            // Both reviews name location 2, but its count is one, because the contact-only review
            // is not counted.
            Assert.Equal(1, trust.Locations.Single(l => l.ID == 2).AURCount);

            // A patient with no GP: the client leaves the null names out of the body.
            Assert.Equal("Success", Read<UploadPatientResponse>(client.UploadPatient(AppID, DevID, nurse.Username, nurse.Credentials, DateTime.Now, 1002, null, null, null, "[]", "[]", "null")).Status);

            // An upload for a patient of the other project is refused, and so is one with wrong
            // credentials.
            Assert.NotEqual("Success", Read<UploadPatientResponse>(client.UploadPatient(AppID, DevID, nurse.Username, nurse.Credentials, DateTime.Now, 2001, null, null, null, "[]", "[]", "null")).Status);
            Assert.NotEqual("Success", Read<UploadPatientResponse>(client.UploadPatient(AppID, DevID, nurse.Username, "wrong", DateTime.Now, 1002, null, null, null, "[]", "[]", "null")).Status);
        }

        [Fact]
        public void An_uploaded_PDF_is_served_from_the_PDFBase_address()
        {
            var nurse = Nurse("nurse1");
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test");
            // The file name given here becomes the path under /pdf/ on the stub's own port.
            Assert.Equal("Success", client.UploadPdfFile(AppID, DevID, nurse.Username, nurse.Credentials, pdf, "AUR_1001_20261214100000.PDF"));
            using (var web = new WebClient())
                Assert.Equal(pdf, web.DownloadData("http://localhost:" + stub.Port + "/pdf/AUR_1001_20261214100000.PDF"));
        }

        [Fact]
        public void The_nurse_signature_comes_back_as_uploaded()
        {
            var nurse = Nurse("nurse2");
            // Before any upload nurse2 has no signature, so the download reports a status other
            // than Success.
            Assert.NotEqual("Success", Read<DownloadNurseImageResponse>(client.DownloadNurseImage(AppID, DevID, nurse.Username, nurse.Credentials, "")).Status);
            byte[] png = { 137, 80, 78, 71, 1, 2, 3 };
            Assert.Equal("Success", client.UploadNurseImage(AppID, DevID, nurse.Username, nurse.Credentials, png, "signature_21.png"));
            var image = Read<DownloadNurseImageResponse>(client.DownloadNurseImage(AppID, DevID, nurse.Username, nurse.Credentials, ""));
            Assert.Equal("Success", image.Status);
            // The image comes back byte for byte as it was uploaded.
            Assert.Equal(png, image.Data);
        }

        [Fact]
        public void An_error_report_is_kept_with_its_log_files()
        {
            var logs = new Dictionary<string, byte[]> { { "full_1.log", Encoding.UTF8.GetBytes("log text") } };
            // The simple dictionary format writes each file name as a JSON object key instead of
            // an array of Key/Value pairs.
            string json = Write(logs, new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            Assert.Equal("Success", client.AurErrorReport(DevID, "nurse1", "The sync stopped", DateTime.Now, json));
            // The server keeps every report in order, so the newest is last, and its fields are
            // read back by name.
            Assert.Equal("The sync stopped", (string)stub.Server.ErrorReports.Last()["Description"]);
            Assert.NotNull(stub.Server.ErrorReports.Last()["Files"]["full_1.log"]);
        }
    }
}

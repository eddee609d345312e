// Stand-in for the MiME web service (SOAP 1.1, http://tempuri.org/), which cannot be had here. It
// answers only the operations the app calls, on its own data: seeded from a JSON data file in the
// service's wire names, kept in memory and changed by what is uploaded. Uploaded PDF files are served
// under /pdf/<name>. Start: mono MimeServer.exe <port> <data file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeServer
{
    public class Server
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly Guid appId;
        readonly JArray users, trusts, patients;
        // When each patient last changed here (UTC); the sync operations compare it with the SID.
        readonly Dictionary<long, DateTime> changed = new Dictionary<long, DateTime>();
        // Location and day of every AUR uploaded, for the locations' AURCount.
        readonly List<Tuple<long, DateTime>> uploadedAURs = new List<Tuple<long, DateTime>>();
        readonly Dictionary<string, byte[]> pdfs = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, byte[]> signatures = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public List<JObject> ErrorReports { get; } = new List<JObject>();

        public Server(int port, string dataFile)
        {
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            appId = Guid.Parse((string)data["AppID"]);
            users = (JArray)data["Users"];
            trusts = (JArray)data["Trusts"];
            patients = (JArray)data["Patients"];
            foreach (JObject u in users)
            {
                // The service keeps the MD5 hex of the password, sent to the app as CRED.
                u["CRED"] = Md5((string)u["Password"]);
                u.Remove("Password");
            }
            DateTime start = DateTime.UtcNow;
            foreach (JObject p in patients)
                changed[(long)p["PATIENTID"]] = start;
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        static void Main(string[] args)
        {
            var server = new Server(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("MiME stub listening on http://localhost:" + args[0] + "/");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                lock (sync)
                    Handle(context);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch (Exception) { }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith("/pdf/", StringComparison.OrdinalIgnoreCase))
            {
                byte[] file;
                if (pdfs.TryGetValue(Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(5)), out file))
                    Reply(context, 200, "application/pdf", file);
                else
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                return;
            }

            string action = (request.Headers["SOAPAction"] ?? "").Trim('"');
            string op = action.Substring(action.LastIndexOf('/') + 1);
            XDocument envelope;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                envelope = XDocument.Parse(reader.ReadToEnd());
            XElement call = envelope.Root.Element(Soap + "Body").Elements().First();
            var args = new Args();
            foreach (var e in call.Elements())
                args.Add(e.Name.LocalName, e.Attribute(Xsi + "nil") != null ? null : e.Value);

            string result = Call(op, args);
            if (result == null)
            {
                Reply(context, 500, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Unknown operation " + op))))).ToString()));
                return;
            }
            var response = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Tempuri + (op + "Response"), new XElement(Tempuri + (op + "Result"), result)))));
            Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting)));
        }

        static void Reply(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The reply text of one operation, or null for an operation the app does not call.
        /// </summary>
        string Call(string op, Args a)
        {
            switch (op)
            {
                case "AuthenticationRequest":
                    return Json(new JObject { ["ACTIVE"] = Guid.Parse(a["APPID"]) == appId, ["STATUS"] = true, ["MESG"] = "" });
                case "UserSetup":
                    return Json(users);
                case "TrustLocationSetUp":
                    return TrustLocationSetUp(User(a["userid"], a["cred"]));
                case "HeartbeatSynchronization":
                    return Json(new JObject { ["ACTIVE"] = true, ["STATUS"] = true, ["MID"] = ChangedSince(a).Count(), ["MESG"] = "", ["ServerDateTime"] = DateTime.Now });
                case "GetIdsPatientsForSync":
                    var ids = ChangedSince(a).Select(p => (long)p["PATIENTID"]).ToArray();
                    return Json(new JObject { ["patients"] = new JArray(ids), ["count"] = ids.Length, ["ServerDateTime"] = DateTime.Now });
                case "GetNodePatientsByIds":
                    var wanted = new HashSet<long>(JArray.Parse(a["pat"]).Select(x => (long)x));
                    var found = ProjectPatients(User(a["userid"], a["cred"])).Where(p => wanted.Contains((long)p["PATIENTID"]));
                    return Json(new JObject { ["patientsAUR"] = new JArray(found.Select(Wire)), ["ServerDateTime"] = DateTime.Now });
                case "UploadPatient":
                    return UploadPatient(a);
                case "UploadPdfFile":
                    pdfs[Path.GetFileName(a["fileName"])] = Convert.FromBase64String(a["f"]);
                    return "Success";
                case "UploadNurseImage":
                    if (User(a["userid"], a["cred"]) == null) return "user not authorized to run this method";
                    signatures[a["userid"]] = Convert.FromBase64String(a["f"]);
                    return "Success";
                case "DownloadNurseImage":
                    byte[] image;
                    if (User(a["userid"], a["cred"]) == null || !signatures.TryGetValue(a["userid"], out image))
                        return Json(new JObject { ["Status"] = "No signature", ["File"] = null });
                    // The app's serializer reads a byte array as a list of numbers.
                    return Json(new JObject { ["Status"] = "Success", ["File"] = new JArray(image.Select(b => (int)b)) });
                case "AurErrorReport":
                    ErrorReports.Add(new JObject { ["DEVID"] = a["DEVID"], ["USERID"] = a["USERID"], ["Description"] = a["Description"], ["ErrorDate"] = a["ErrorDate"], ["Files"] = JObject.Parse(a["jsonfls"]) });
                    return "Success";
                default:
                    return null;
            }
        }

        string TrustLocationSetUp(JObject user)
        {
            if (user == null)
                return "user not authorized to run this method";
            var trust = (JObject)trusts.First(t => (long)t["TRUSTID"] == (long)user["Fk_TrustID"]).DeepClone();
            foreach (JObject location in (JArray)trust["LOCATION"])
                location["AURCount"] = uploadedAURs.Count(x => x.Item1 == (long)location["TypeValue_ID"] && x.Item2 == DateTime.Today);
            return Json(new JArray(trust));
        }

        string UploadPatient(Args a)
        {
            JObject user = User(a["USERID"], a["CRED"]);
            if (user == null)
                return Json(new JObject { ["PATIENTID"] = 0, ["Status"] = "user not authorized to run this method" });
            long id = long.Parse(a["PATIENTID"]);
            JObject patient = ProjectPatients(user).FirstOrDefault(p => (long)p["PATIENTID"] == id);
            if (patient == null)
                return Json(new JObject { ["PATIENTID"] = id, ["Status"] = "Patient " + id + " not found" });

            var notes = (JArray)patient["Notes"];
            foreach (JObject note in JArray.Parse(a["Notes"] ?? "[]"))
            {
                if ((long)note["NOTEID"] == 0)
                    note["NOTEID"] = NextID("Notes", "NOTEID");
                else
                    notes.Where(n => (long)n["NOTEID"] == (long)note["NOTEID"]).ToList().ForEach(n => n.Remove());
                notes.Add(note);
            }

            var aurs = (JArray)patient["AUR"];
            foreach (JObject aur in JArray.Parse(a["Aur"] ?? "[]"))
            {
                if ((int)aur["AURID"] == 0)
                {
                    aur["AURID"] = NextID("AUR", "AURID");
                    bool contactOnly = aur["NONAUR"]?.Type == JTokenType.Boolean && (bool)aur["NONAUR"];
                    if (!contactOnly && aur["LOCATION"]?.Type == JTokenType.Integer)
                        uploadedAURs.Add(Tuple.Create((long)aur["LOCATION"], DateTime.Today));
                    // The service records a review with its PDF as a note that names the file.
                    if (!contactOnly && !string.IsNullOrEmpty((string)aur["FILE"]))
                        notes.Add(new JObject
                        {
                            ["NOTEID"] = NextID("Notes", "NOTEID"),
                            ["NURSE"] = user["FullName"],
                            ["DATE"] = aur["AURDATE"],
                            ["LOCA"] = aur["LOCATION"],
                            ["Reason"] = aur["REASON"],
                            ["FollowUp"] = aur["FOLLOWUP"],
                            ["File"] = aur["FILE"],
                            ["NOTE"] = string.IsNullOrEmpty((string)aur["ADVICE"]) ? aur["FILE"] : aur["ADVICE"]
                        });
                }
                aurs.Add(aur);
            }

            patient["GPTITLE"] = a["GPTITLE"];
            patient["GPFIRSTNAME"] = a["GPFIRSTNAME"];
            patient["GPSURNAME"] = a["GPSURNAME"];
            var practice = JToken.Parse(a["Practice"] ?? "null");
            if (practice.Type == JTokenType.Object)
            {
                if ((long)practice["Practice_ID"] == 0)
                    practice["Practice_ID"] = patients.Select(p => p["Practice"]).OfType<JObject>().Select(x => (long)x["Practice_ID"]).DefaultIfEmpty(0).Max() + 1;
                patient["Practice"] = practice;
            }
            patient["FK_ModifiedUserId"] = user["UserID"];
            changed[id] = DateTime.UtcNow;
            return Json(new JObject { ["PATIENTID"] = id, ["Status"] = "Success" });
        }

        JObject User(string username, string cred)
        {
            return users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["Username"], username, StringComparison.OrdinalIgnoreCase)
                && (string)u["CRED"] == cred && (bool)u["ACTIVE"]);
        }

        IEnumerable<JObject> ProjectPatients(JObject user)
        {
            return user == null ? Enumerable.Empty<JObject>() : patients.OfType<JObject>().Where(p => (long)p["ProjectID"] == (long)user["ProjectID"]);
        }

        IEnumerable<JObject> ChangedSince(Args a)
        {
            DateTime sid = XmlConvert.ToDateTime(a["sid"], XmlDateTimeSerializationMode.Utc);
            return ProjectPatients(User(a["userid"], a["cred"])).Where(p => changed[(long)p["PATIENTID"]] > sid);
        }

        IEnumerable<JObject> AllOf(string list)
        {
            return patients.SelectMany(p => ((JArray)p[list]).OfType<JObject>());
        }

        /// <summary>
        /// One more than the highest ID under that key in every patient's list.
        /// </summary>
        long NextID(string list, string key)
        {
            return AllOf(list).Select(x => (long)x[key]).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// A patient as the service sends it: the project it belongs to is not on the wire.
        /// </summary>
        static JObject Wire(JObject patient)
        {
            var copy = (JObject)patient.DeepClone();
            copy.Remove("ProjectID");
            return copy;
        }

        /// <summary>
        /// JSON with dates as the app's DataContractJsonSerializer reads them: \/Date(ms)\/.
        /// </summary>
        static string Json(JToken token)
        {
            return JsonConvert.SerializeObject(token, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });
        }

        /// <summary>
        /// An operation's arguments by element name; one that is not in the body reads as null, as
        /// the generated client leaves out a null string.
        /// </summary>
        class Args : Dictionary<string, string>
        {
            public new string this[string name]
            {
                get { string value; return TryGetValue(name, out value) ? value : null; }
            }
        }

        static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}

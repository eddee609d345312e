namespace CalraLix.Tornedex {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UploadNurseImageResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UploadNurseImageResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string UploadNurseImageResult;
        
        public UploadNurseImageResponse() {
        }
        
        public UploadNurseImageResponse(string UploadNurseImageResult) {
            this.UploadNurseImageResult = UploadNurseImageResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class MimeServiceSoapClient : System.ServiceModel.ClientBase<CalraLix.Tornedex.MimeServiceSoap>, CalraLix.Tornedex.MimeServiceSoap {
        
        /// <remarks/>
        public MimeServiceSoapClient() {
        }
        
        /// <remarks/>
        public MimeServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public MimeServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public MimeServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public MimeServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public bool CheckSession() {
            return base.Channel.CheckSession();
        }

        /// <remarks/>
        public System.Threading.Tasks.Task<bool> CheckSessionAsync() {
            return base.Channel.CheckSessionAsync();
        }

        /// <remarks/>
        public bool SaveComInPatient() {
            return base.Channel.SaveComInPatient();
        }

        /// <remarks/>
        public System.Threading.Tasks.Task<bool> SaveComInPatientAsync() {
            return base.Channel.SaveComInPatientAsync();
        }
        
        /// <remarks/>
        public bool CheckHospitalNumber() {
            return base.Channel.CheckHospitalNumber();
        }

        /// <remarks/>
        public System.Threading.Tasks.Task<bool> CheckHospitalNumberAsync() {
            return base.Channel.CheckHospitalNumberAsync();
        }
        
        /// <remarks/>
        public string UserSetup(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.UserSetup(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> UserSetupAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.UserSetupAsync(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public string GetNodePatients(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip) {
            return base.Channel.GetNodePatients(APPID, DEVID, userid, cred, sid, count, skip);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> GetNodePatientsAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip) {
            return base.Channel.GetNodePatientsAsync(APPID, DEVID, userid, cred, sid, count, skip);
        }
        
        /// <remarks/>
        public string GetNodePatientsForStartApp(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip) {
            return base.Channel.GetNodePatientsForStartApp(APPID, DEVID, userid, cred, sid, count, skip);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> GetNodePatientsForStartAppAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip) {
            return base.Channel.GetNodePatientsForStartAppAsync(APPID, DEVID, userid, cred, sid, count, skip);
        }
        
        /// <remarks/>
        public string GetIdsPatientsForSync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.GetIdsPatientsForSync(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> GetIdsPatientsForSyncAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.GetIdsPatientsForSyncAsync(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public string GetNodePatientsByIds(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, string pat) {
            return base.Channel.GetNodePatientsByIds(APPID, DEVID, userid, cred, sid, pat);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> GetNodePatientsByIdsAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, string pat) {
            return base.Channel.GetNodePatientsByIdsAsync(APPID, DEVID, userid, cred, sid, pat);
        }
        
        /// <remarks/>
        public string GetNodePracties(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.GetNodePracties(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> GetNodePractiesAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.GetNodePractiesAsync(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public string HeartbeatSynchronization(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.HeartbeatSynchronization(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> HeartbeatSynchronizationAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid) {
            return base.Channel.HeartbeatSynchronizationAsync(APPID, DEVID, userid, cred, sid);
        }
        
        /// <remarks/>
        public string DDLSynchronization(System.Guid APPID, System.Guid DEVID, string userid, string cred) {
            return base.Channel.DDLSynchronization(APPID, DEVID, userid, cred);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> DDLSynchronizationAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred) {
            return base.Channel.DDLSynchronizationAsync(APPID, DEVID, userid, cred);
        }
        
        /// <remarks/>
        public string GetPatient(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, int Patient_ID) {
            return base.Channel.GetPatient(APPID, DEVID, USERID, CRED, Patient_ID);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> GetPatientAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, int Patient_ID) {
            return base.Channel.GetPatientAsync(APPID, DEVID, USERID, CRED, Patient_ID);
        }
        
        /// <remarks/>
        public string SearchPatient(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, string search) {
            return base.Channel.SearchPatient(APPID, DEVID, USERID, CRED, search);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> SearchPatientAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, string search) {
            return base.Channel.SearchPatientAsync(APPID, DEVID, USERID, CRED, search);
        }
        
        /// <remarks/>
        public string HospitalLocationSetUp(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID) {
            return base.Channel.HospitalLocationSetUp(APPID, DEVID, USERID, CRED, SID);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> HospitalLocationSetUpAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID) {
            return base.Channel.HospitalLocationSetUpAsync(APPID, DEVID, USERID, CRED, SID);
        }
        
        /// <remarks/>
        public string TrustLocationSetUp(System.Guid APPID, System.Guid DEVID, string userid, string cred) {
            return base.Channel.TrustLocationSetUp(APPID, DEVID, userid, cred);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> TrustLocationSetUpAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred) {
            return base.Channel.TrustLocationSetUpAsync(APPID, DEVID, userid, cred);
        }
        
        /// <remarks/>
        public string AuthenticationRequest(System.Guid APPID, System.Guid DEVID, System.DateTime SID, string AppVersion) {
            return base.Channel.AuthenticationRequest(APPID, DEVID, SID, AppVersion);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> AuthenticationRequestAsync(System.Guid APPID, System.Guid DEVID, System.DateTime SID, string AppVersion) {
            return base.Channel.AuthenticationRequestAsync(APPID, DEVID, SID, AppVersion);
        }
        
        /// <remarks/>
        public string UploadPatient(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID, int PATIENTID, string GPTITLE, string GPFIRSTNAME, string GPSURNAME, string Notes, string Aur, string Practice) {
            return base.Channel.UploadPatient(APPID, DEVID, USERID, CRED, SID, PATIENTID, GPTITLE, GPFIRSTNAME, GPSURNAME, Notes, Aur, Practice);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> UploadPatientAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID, int PATIENTID, string GPTITLE, string GPFIRSTNAME, string GPSURNAME, string Notes, string Aur, string Practice) {
            return base.Channel.UploadPatientAsync(APPID, DEVID, USERID, CRED, SID, PATIENTID, GPTITLE, GPFIRSTNAME, GPSURNAME, Notes, Aur, Practice);
        }
        
        /// <remarks/>
        public string AURUserFormConfiguration(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime SID) {
            return base.Channel.AURUserFormConfiguration(APPID, DEVID, userid, cred, SID);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> AURUserFormConfigurationAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime SID) {
            return base.Channel.AURUserFormConfigurationAsync(APPID, DEVID, userid, cred, SID);
        }
        
        /// <remarks/>
        public string AURSendEmail(System.Guid APPID, System.Guid DEVID, string userid, string cred, string subject, string body, string Email) {
            return base.Channel.AURSendEmail(APPID, DEVID, userid, cred, subject, body, Email);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> AURSendEmailAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string subject, string body, string Email) {
            return base.Channel.AURSendEmailAsync(APPID, DEVID, userid, cred, subject, body, Email);
        }
        
        /// <remarks/>
        public string AurErrorReport(System.Guid DEVID, string USERID, string Description, System.DateTime ErrorDate, string jsonfls) {
            return base.Channel.AurErrorReport(DEVID, USERID, Description, ErrorDate, jsonfls);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> AurErrorReportAsync(System.Guid DEVID, string USERID, string Description, System.DateTime ErrorDate, string jsonfls) {
            return base.Channel.AurErrorReportAsync(DEVID, USERID, Description, ErrorDate, jsonfls);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraLix.Tornedex.UploadPdfFileResponse CalraLix.Tornedex.MimeServiceSoap.UploadPdfFile(CalraLix.Tornedex.UploadPdfFileRequest request) {
            return base.Channel.UploadPdfFile(request);
        }
        
        /// <remarks/>
        public string UploadPdfFile(System.Guid APPID, System.Guid DEVID, string userid, string cred, byte[] f, string fileName) {
            CalraLix.Tornedex.UploadPdfFileRequest inValue = new CalraLix.Tornedex.UploadPdfFileRequest();
            inValue.APPID = APPID;
            inValue.DEVID = DEVID;
            inValue.userid = userid;
            inValue.cred = cred;
            inValue.f = f;
            inValue.fileName = fileName;
            CalraLix.Tornedex.UploadPdfFileResponse retVal = ((CalraLix.Tornedex.MimeServiceSoap)(this)).UploadPdfFile(inValue);
            return retVal.UploadPdfFileResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraLix.Tornedex.UploadPdfFileResponse> CalraLix.Tornedex.MimeServiceSoap.UploadPdfFileAsync(CalraLix.Tornedex.UploadPdfFileRequest request) {
            return base.Channel.UploadPdfFileAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<CalraLix.Tornedex.UploadPdfFileResponse> UploadPdfFileAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, byte[] f, string fileName) {
            CalraLix.Tornedex.UploadPdfFileRequest inValue = new CalraLix.Tornedex.UploadPdfFileRequest();
            inValue.APPID = APPID;
            inValue.DEVID = DEVID;
            inValue.userid = userid;
            inValue.cred = cred;
            inValue.f = f;
            inValue.fileName = fileName;
            return ((CalraLix.Tornedex.MimeServiceSoap)(this)).UploadPdfFileAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraLix.Tornedex.UploadXMLFileResponse CalraLix.Tornedex.MimeServiceSoap.UploadXMLFile(CalraLix.Tornedex.UploadXMLFileRequest request) {
            return base.Channel.UploadXMLFile(request);
        }
        
        /// <remarks/>
        public string UploadXMLFile(System.Guid APPID, System.Guid DEVID, string userid, string cred, byte[] f, string fileName) {
            CalraLix.Tornedex.UploadXMLFileRequest inValue = new CalraLix.Tornedex.UploadXMLFileRequest();
            inValue.APPID = APPID;
            inValue.DEVID = DEVID;
            inValue.userid = userid;
            inValue.cred = cred;
            inValue.f = f;
            inValue.fileName = fileName;
            CalraLix.Tornedex.UploadXMLFileResponse retVal = ((CalraLix.Tornedex.MimeServiceSoap)(this)).UploadXMLFile(inValue);
            return retVal.UploadXMLFileResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraLix.Tornedex.UploadXMLFileResponse> CalraLix.Tornedex.MimeServiceSoap.UploadXMLFileAsync(CalraLix.Tornedex.UploadXMLFileRequest request) {
            return base.Channel.UploadXMLFileAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<CalraLix.Tornedex.UploadXMLFileResponse> UploadXMLFileAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, byte[] f, string fileName) {
            CalraLix.Tornedex.UploadXMLFileRequest inValue = new CalraLix.Tornedex.UploadXMLFileRequest();
            inValue.APPID = APPID;
            inValue.DEVID = DEVID;
            inValue.userid = userid;
            inValue.cred = cred;
            inValue.f = f;
            inValue.fileName = fileName;
            return ((CalraLix.Tornedex.MimeServiceSoap)(this)).UploadXMLFileAsync(inValue);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraLix.Tornedex.UploadNurseImageResponse CalraLix.Tornedex.MimeServiceSoap.UploadNurseImage(CalraLix.Tornedex.UploadNurseImageRequest request) {
            return base.Channel.UploadNurseImage(request);
        }
        
        /// <remarks/>
        public string UploadNurseImage(System.Guid APPID, System.Guid DEVID, string userid, string cred, byte[] f, string fileName) {
            CalraLix.Tornedex.UploadNurseImageRequest inValue = new CalraLix.Tornedex.UploadNurseImageRequest();
            inValue.APPID = APPID;
            inValue.DEVID = DEVID;
            inValue.userid = userid;
            inValue.cred = cred;
            inValue.f = f;
            inValue.fileName = fileName;
            CalraLix.Tornedex.UploadNurseImageResponse retVal = ((CalraLix.Tornedex.MimeServiceSoap)(this)).UploadNurseImage(inValue);
            return retVal.UploadNurseImageResult;
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraLix.Tornedex.UploadNurseImageResponse> CalraLix.Tornedex.MimeServiceSoap.UploadNurseImageAsync(CalraLix.Tornedex.UploadNurseImageRequest request) {
            return base.Channel.UploadNurseImageAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<CalraLix.Tornedex.UploadNurseImageResponse> UploadNurseImageAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, byte[] f, string fileName) {
            CalraLix.Tornedex.UploadNurseImageRequest inValue = new CalraLix.Tornedex.UploadNurseImageRequest();
            inValue.APPID = APPID;
            inValue.DEVID = DEVID;
            inValue.userid = userid;
            inValue.cred = cred;
            inValue.f = f;
            inValue.fileName = fileName;
            return ((CalraLix.Tornedex.MimeServiceSoap)(this)).UploadNurseImageAsync(inValue);
        }
        
        /// <remarks/>
        public string DownloadPdfFile(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName) {
            return base.Channel.DownloadPdfFile(APPID, DEVID, userid, cred, fileName);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> DownloadPdfFileAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName) {
            return base.Channel.DownloadPdfFileAsync(APPID, DEVID, userid, cred, fileName);
        }
        
        /// <remarks/>
        public string DownloadXMLFile(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName) {
            return base.Channel.DownloadXMLFile(APPID, DEVID, userid, cred, fileName);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> DownloadXMLFileAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName) {
            return base.Channel.DownloadXMLFileAsync(APPID, DEVID, userid, cred, fileName);
        }
        
        /// <remarks/>
        public string DownloadNurseImage(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName) {
            return base.Channel.DownloadNurseImage(APPID, DEVID, userid, cred, fileName);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> DownloadNurseImageAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName) {
            return base.Channel.DownloadNurseImageAsync(APPID, DEVID, userid, cred, fileName);
        }
        
        /// <remarks/>
        public string testEmail() {
            return base.Channel.testEmail();
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> testEmailAsync() {
            return base.Channel.testEmailAsync();
        }
    }
}

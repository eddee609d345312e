namespace CalraLix.Tornedex {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Tornedex.MimeServiceSoap")]
    public interface MimeServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckSession", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool CheckSession();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckSession", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> CheckSessionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SaveComInPatient", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool SaveComInPatient();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SaveComInPatient", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> SaveComInPatientAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckHospitalNumber", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool CheckHospitalNumber();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CheckHospitalNumber", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> CheckHospitalNumberAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UserSetup", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string UserSetup(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UserSetup", ReplyAction="*")]
        System.Threading.Tasks.Task<string> UserSetupAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePatients", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetNodePatients(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePatients", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetNodePatientsAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePatientsForStartApp", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetNodePatientsForStartApp(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePatientsForStartApp", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetNodePatientsForStartAppAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, int count, int skip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIdsPatientsForSync", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetIdsPatientsForSync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetIdsPatientsForSync", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetIdsPatientsForSyncAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePatientsByIds", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetNodePatientsByIds(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, string pat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePatientsByIds", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetNodePatientsByIdsAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid, string pat);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePracties", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetNodePracties(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetNodePracties", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetNodePractiesAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/HeartbeatSynchronization", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string HeartbeatSynchronization(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/HeartbeatSynchronization", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> HeartbeatSynchronizationAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime sid);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/DDLSynchronization", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string DDLSynchronization(System.Guid APPID, System.Guid DEVID, string userid, string cred);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/DDLSynchronization", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> DDLSynchronizationAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/GetPatient", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string GetPatient(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, int Patient_ID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/GetPatient", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> GetPatientAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, int Patient_ID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/SearchPatient", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string SearchPatient(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, string search);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/SearchPatient", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> SearchPatientAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, string search);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/HospitalLocationSetUp", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string HospitalLocationSetUp(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/HospitalLocationSetUp", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> HospitalLocationSetUpAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/TrustLocationSetUp", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string TrustLocationSetUp(System.Guid APPID, System.Guid DEVID, string userid, string cred);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/TrustLocationSetUp", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> TrustLocationSetUpAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/AuthenticationRequest", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string AuthenticationRequest(System.Guid APPID, System.Guid DEVID, System.DateTime SID, string AppVersion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/AuthenticationRequest", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> AuthenticationRequestAsync(System.Guid APPID, System.Guid DEVID, System.DateTime SID, string AppVersion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/UploadPatient", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string UploadPatient(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID, int PATIENTID, string GPTITLE, string GPFIRSTNAME, string GPSURNAME, string Notes, string Aur, string Practice);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/UploadPatient", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> UploadPatientAsync(System.Guid APPID, System.Guid DEVID, string USERID, string CRED, System.DateTime SID, int PATIENTID, string GPTITLE, string GPFIRSTNAME, string GPSURNAME, string Notes, string Aur, string Practice);


        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/AURUserFormConfiguration", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string AURUserFormConfiguration(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime SID);
        
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/AURUserFormConfiguration", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> AURUserFormConfigurationAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, System.DateTime SID);        

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AURSendEmail", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string AURSendEmail(System.Guid APPID, System.Guid DEVID, string userid, string cred, string subject, string body, string Email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AURSendEmail", ReplyAction="*")]
        System.Threading.Tasks.Task<string> AURSendEmailAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string subject, string body, string Email);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AurErrorReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string AurErrorReport(System.Guid DEVID, string USERID, string Description, System.DateTime ErrorDate, string jsonfls);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AurErrorReport", ReplyAction="*")]
        System.Threading.Tasks.Task<string> AurErrorReportAsync(System.Guid DEVID, string USERID, string Description, System.DateTime ErrorDate, string jsonfls);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://tempuri.org/) of message UploadPdfFile does not match the default value ()
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadPdfFile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CalraLix.Tornedex.UploadPdfFileResponse UploadPdfFile(CalraLix.Tornedex.UploadPdfFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadPdfFile", ReplyAction="*")]
        System.Threading.Tasks.Task<CalraLix.Tornedex.UploadPdfFileResponse> UploadPdfFileAsync(CalraLix.Tornedex.UploadPdfFileRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://tempuri.org/) of message UploadXMLFile does not match the default value ()
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadXMLFile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CalraLix.Tornedex.UploadXMLFileResponse UploadXMLFile(CalraLix.Tornedex.UploadXMLFileRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadXMLFile", ReplyAction="*")]
        System.Threading.Tasks.Task<CalraLix.Tornedex.UploadXMLFileResponse> UploadXMLFileAsync(CalraLix.Tornedex.UploadXMLFileRequest request);
        
        // CODEGEN: Generating message contract since the wrapper namespace (http://tempuri.org/) of message UploadNurseImage does not match the default value ()
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadNurseImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CalraLix.Tornedex.UploadNurseImageResponse UploadNurseImage(CalraLix.Tornedex.UploadNurseImageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadNurseImage", ReplyAction="*")]
        System.Threading.Tasks.Task<CalraLix.Tornedex.UploadNurseImageResponse> UploadNurseImageAsync(CalraLix.Tornedex.UploadNurseImageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadPdfFile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string DownloadPdfFile(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadPdfFile", ReplyAction="*")]
        System.Threading.Tasks.Task<string> DownloadPdfFileAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadXMLFile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string DownloadXMLFile(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadXMLFile", ReplyAction="*")]
        System.Threading.Tasks.Task<string> DownloadXMLFileAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadNurseImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string DownloadNurseImage(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DownloadNurseImage", ReplyAction="*")]
        System.Threading.Tasks.Task<string> DownloadNurseImageAsync(System.Guid APPID, System.Guid DEVID, string userid, string cred, string fileName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/testEmail", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string testEmail();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/testEmail", ReplyAction="*")]
        System.Threading.Tasks.Task<string> testEmailAsync();
    }
}

    /*
     * Data contracts for service responses, where each DataMember Name gives the wire field that
     * fills a property, such as patientsAUR filling Patients.
     */
    namespace CalraLix
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Adds no members, so it carries only the ACTIVE, STATUS and MESG fields inherited from
    /// MimeResponse.
    /// </summary>
    [DataContract]
    public class AuthenticationResponse : MimeResponse
    {
    }

    [DataContract]
    public class UserSetupResponse
    {
        [DataMember(Name = "USERS")]
        public List<User> Users { get; set; }
    }

    /// <summary>
    /// Declares ACTIVE, STATUS and MESG itself instead of deriving from MimeResponse, then adds MID
    /// and ServerDateTime.
    /// </summary>
    [DataContract]
    public class HeartbeatSyncResponse
    {
        [DataMember(Name = "ACTIVE")]
        public bool Active { get; set; }

        [DataMember(Name = "STATUS")]
        public bool Status { get; set; }

        [DataMember(Name = "MID")]
        public int MID { get; set; }

        [DataMember(Name = "MESG")]
        public string Message { get; set; }

        [DataMember(Name = "ServerDateTime")]
        public DateTime ServerDateTime { get; set; }
    }

    [DataContract]
    public class GetNodePatientsResponse
    {
        [DataMember(Name = "patientsAUR")]
        public Patient[] Patients { get; set; }

        [DataMember(Name = "ServerDateTime")]
        public DateTime ServerDateTime { get; set; }
    }

    [DataContract]
    public class DownloadNurseImageResponse
    {
        /// <summary>
        /// Status is a string here, unlike the boolean STATUS in MimeResponse, and the wire field
        /// File fills Data.
        /// </summary>
        [DataMember(Name = "Status")]
        public string Status { get; set; }

        [DataMember(Name = "File")]
        public byte[] Data { get; set; }
    }

    [DataContract]
    public class UploadPatientResponse
    {
        [DataMember(Name = "PATIENTID")]
        public long PatientID { get; set; }

        [DataMember(Name = "Status")]
        public string Status { get; set; }
    }

    [DataContract]
    public class GetIdsPatientsForSyncResponse
    {
        [DataMember(Name = "patients")]
        public long[] PatientIDs { get; set; }

        /// <summary>
        /// Filled from its own wire field, and nothing here checks it against the length of
        /// PatientIDs.
        /// </summary>
        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "ServerDateTime")]
        public DateTime ServerDateTime { get; set; }
    }
}

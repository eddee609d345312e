/*
 * Base response contract holding the ACTIVE, STATUS and MESG fields shared by responses that
 * derive from it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CalraLix
{
    [DataContract]
    public class MimeResponse
    {
        [DataMember(Name = "ACTIVE")]
        public bool Active { get; set; }

        [DataMember(Name = "STATUS")]
        public bool Status { get; set; }

        [DataMember(Name = "MESG")]
        public string Message { get; set; }
    }
}

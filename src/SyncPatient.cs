/*
 * Record that pairs its own ID with a PatientID, both 64-bit, and holds nothing else.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalraLix
{
    public class SyncPatient
    {
        public long ID { get; set; }
        public long PatientID { get; set; }
    }
}

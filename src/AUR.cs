/*
 * Holds one review record, with DataContract names on the properties that are exchanged. With
 * DataContract on the class, only properties marked DataMember are serialized. So ID, the
 * Location, Reason and FollowUp texts, the stoma type boxes and the synchronisation fields stay
 * out of the serialized form. The copy constructor moves every property across one at a time.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations.Schema;

namespace CalraLix
{
    [DataContract]
    public class AUR
    {
        public AUR() { }

        /// <summary>
        /// Copies all 29 properties declared here, one by one. A property added to the class must
        /// also be added here, or copies will leave it at its default. Members of derived types
        /// such as AUR1 are not copied even when source is one. A null source throws
        /// NullReferenceException.
        /// </summary>
        public AUR(AUR source)
        {
            ID = source.ID;
            AURID = source.AURID;
            ReviewDate = source.ReviewDate;
            Status = source.Status;
            OwnerID = source.OwnerID;
            LocationID = source.LocationID;
            Location = source.Location;
            ReasonID = source.ReasonID;
            Reason = source.Reason;
            FollowUpActionID = source.FollowUpActionID;
            FollowUp = source.FollowUp;
            File = source.File;
            Advice = source.Advice;
            Email = source.Email;
            PaperCopy = source.PaperCopy;
            CareProgram = source.CareProgram;
            NonAUR = source.NonAUR;
            TypeIleostomy = source.TypeIleostomy;
            TypeColostomy = source.TypeColostomy;
            TypeUrostomy = source.TypeUrostomy;
            TypeISC = source.TypeISC;
            TypeOther = source.TypeOther;
            CurrentDAC = source.CurrentDAC;
            CurrentMainProduct = source.CurrentMainProduct;
            ConversionOfProduct = source.ConversionOfProduct;
            ConversionOfDelivery = source.ConversionOfDelivery;
            PatientID = source.PatientID;
            Modified = source.Modified;
            Uploaded = source.Uploaded;
        }

        public long ID { get; set; }
        /// <summary>
        /// The database does not generate AURID, so code must set it before the row is saved.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [DataMember(Name = "AURID")]
        public int AURID { get; set; }
        /// <summary>
        /// The serialized name AURDATE differs from the property name ReviewDate, so renaming the
        /// property leaves the contract unchanged.
        /// </summary>
        [DataMember(Name = "AURDATE")]
        public DateTime ReviewDate { get; set; }
        [DataMember(Name = "STATUS")]
        public bool Status { get; set; }
        [DataMember(Name = "OWNERID")]
        public long? OwnerID { get; set; }
        [DataMember(Name = "LOCATION")]
        public long? LocationID { get; set; }
        /// <summary>
        /// This is text stored beside LocationID. Without DataMember it is not serialized, so it
        /// only exists locally.
        /// </summary>
        public string Location { get; set; }
        [DataMember(Name = "REASON")]
        public long? ReasonID { get; set; }
        public string Reason { get; set; }
	    [DataMember(Name = "FOLLOWUP")]
        public long? FollowUpActionID { get; set; }
        public string FollowUp { get; set; }
        [DataMember(Name = "FILE")]
        public string File { get; set; }
        [DataMember(Name = "ADVICE")]
        public string Advice { get; set; }
        [DataMember(Name = "EMAIL")]
        public string Email { get; set; }
        [DataMember(Name = "PAPERCOPY")]
        public bool? PaperCopy { get; set; }
        [DataMember(Name = "CAREPROGRAM")]
        public bool? CareProgram { get; set; }
        [DataMember(Name = "NONAUR")]
        public bool? NonAUR { get; set; }

        //AUR1
        public bool? TypeIleostomy { get; set; }
        public bool? TypeColostomy { get; set; }
        public bool? TypeUrostomy { get; set; }
        public bool? TypeISC { get; set; }
        public string TypeOther { get; set; }
        /// <summary>
        /// These four DataMember names keep the mixed case of the properties, unlike the upper-case
        /// names above.
        /// </summary>
        [DataMember(Name = "CurrentDAC")]
        public bool? CurrentDAC { get; set; }
        [DataMember(Name = "CurrentMainProduct")]
        public bool? CurrentMainProduct { get; set; }
        [DataMember(Name = "ConversionOfProduct")]
        public bool? ConversionOfProduct { get; set; }
        [DataMember(Name = "ConversionOfDelivery")]
        public bool? ConversionOfDelivery { get; set; }

        //Synchronisation
        public long PatientID { get; set; }
        public DateTime? Modified { get; set; }
        public bool? Uploaded { get; set; }
    }
}

/*
 * Location subtype tied to at most one organisation by a nullable OrganisationId; IsReference
 * keeps the Organisation back reference from looping when serialized.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true)]
    public class OrganisationLocation : Location
    {
        [DataMember]
        public long? OrganisationId { get; set; }
        [DataMember]
        [ForeignKey("OrganisationId")]
        public virtual Organisation Organisation { get; set; }
    }
}

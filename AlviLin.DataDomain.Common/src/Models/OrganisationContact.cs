/*
 * Contact subtype that optionally belongs to an organisation through a nullable OrganisationId
 * bound to the Organisation navigation.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference =true)]
    public class OrganisationContact : Contact
    {
        [DataMember]
        public long? OrganisationId { get; set; }
        [DataMember]
        [ForeignKey("OrganisationId")]
        public virtual Organisation Organisation { get; set; }
    }
}

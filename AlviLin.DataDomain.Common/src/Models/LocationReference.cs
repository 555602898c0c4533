/*
 * Stores one external reference for a location register entry as a ReferenceType and
 * ReferenceValue pair, each up to 100 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using LocationRegister = AlviLin.DataDomain.Common.Models.LocationRegister;

namespace AlviLin.DataDomain.Common.Models
{
    public class LocationReference
    {
        [DataMember]
        public long Id { get; set; }

        [StringLength(100)]
        [DataMember]
        public string ReferenceType { get; set; }
        [DataMember]
        [StringLength(100)]
        public string ReferenceValue { get; set; }
        
        // Parent location register
        [DataMember]
        public long LocationRegisterId { get; set; }
        /// <summary>
        /// LocationRegisterId is a non-nullable long, so each reference must belong to a register
        /// entry.
        /// </summary>
        [DataMember]
        [ForeignKey("LocationRegisterId")]
        public virtual LocationRegister LocationRegister { get; set; }  
    }
}

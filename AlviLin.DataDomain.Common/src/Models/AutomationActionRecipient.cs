/*
 * Names one recipient of an automation output by RecipientType and a Value of up to 256
 * characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true)]
    public class AutomationActionRecipient
    {

        /// <summary>
        /// Key marks Id as the primary key and Identity lets the database assign it on insert.
        /// </summary>
        [DataMember]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [DataMember]
        [StringLength(256)]
        public string Description { get; set; }
        [DataMember]
        public Enums.RecipientType RecipientType { get; set; }
        [DataMember]
        [StringLength(256)]
        public string Value { get; set; }
    }
}

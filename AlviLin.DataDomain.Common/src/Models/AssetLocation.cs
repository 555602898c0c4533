using AlviLin.DataDomain.Common.Models.Abstract;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    /// <summary>
    /// This is a location of an asset. Common address fields come from Location.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AssetLocation : Location
    {
        [DataMember]
        public Guid? AssetId { get; set; }
        [DataMember]
        [ForeignKey("AssetId")]
        public virtual Asset Asset { get; set; }
    }
}

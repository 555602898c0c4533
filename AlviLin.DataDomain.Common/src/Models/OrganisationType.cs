/*
 * Defines a named organisation type with an Active flag and the join rows that link it to
 * organisations.
 */
using AlviLin.DataDomain.Common.Models.Auditing.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true)]
    public class OrganisationType : IAuditEntity
    {
        /// <summary>
        /// The empty constructor leaves OrganisationOrganisationTypes null, unlike Organisation,
        /// which creates its own collections.
        /// </summary>
        public OrganisationType()
        {
        }

        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedTime { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedTime { get; set; }
        /// <summary>
        /// A non-virtual List, matching the same join list on Organisation.
        /// </summary>
        [DataMember]
        public List<OrganisationOrganisationType> OrganisationOrganisationTypes { get; set; }
    }
}

/*
 * Describes one node of a nested filter rule, serializable through data contracts; a node carries
 * its own field, operator and value and may hold child rules.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models
{
    [DataContract]
    public class QueryFilterRule
    {
        [DataMember]
        public string Condition { get; set; }

        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Input { get; set; }

        [DataMember]
        public string Operator { get; set; }

        /// <summary>
        /// Child rules make the rule a tree; this is null on a new instance until set.
        /// </summary>
        [DataMember]
        public List<QueryFilterRule> Rules { get; set; }

        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Typed as object, so its runtime type is whatever was assigned or deserialized.
        /// </summary>
        [DataMember]
        public object Value { get; set; }
    }
}

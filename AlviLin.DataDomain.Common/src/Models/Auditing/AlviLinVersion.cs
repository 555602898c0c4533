/*
 * Two-part version number that prints as "Major.Minor"; for Major 3 and Minor 12, ToString gives
 * "3.12".
 */
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models.Auditing
{
    [DataContract]
    public class AlviLinVersion
    {
        [DataMember]
        public int Major { get; set; }
        [DataMember]
        public int Minor { get; set; }
        public override string ToString()
        {
            return $"{Major}.{Minor}";
        }
    }
}

/*
 * Join entity pairing one Organisation with one OrganisationType by their ids, used by the lists
 * on both sides.
 */
namespace AlviLin.DataDomain.Common.Models
{
    public class OrganisationOrganisationType
    {
        public long OrganisationId { get; set; }
        public Organisation Organisation { get; set; }

        public long OrganisationTypeId { get; set; }
        public OrganisationType OrganisationType { get; set; }
    }
}

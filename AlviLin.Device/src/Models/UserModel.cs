using AlviLin.DataDomain.Common.Models.Identity;

namespace AlviLin.Device.Models
{
    /// <summary>
    /// A user as the assignee picker lists it; a null user gives an empty entry.
    /// </summary>
    public class UserModel
    {
        public UserModel(AlviLinUser user)
        {
            Id = user?.Id;
            FirstName = user?.FirstName;
            LastName = user?.LastName;
        }

        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName => $"{FirstName} {LastName}".Trim();

        public override string ToString() => FullName;
    }
}

using System;

namespace AlviLin.DataDomain.Common.Models.Auditing.Interfaces
{
    /// <summary>
    /// Entity that carries a AlviLinVersion in addition to its parent contract.
    /// </summary>
    public interface IVersionableEntity : IVersionableParentEntity
    {
        AlviLinVersion Version { get; set; }
    }
}

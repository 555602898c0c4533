namespace AlviLin.DataDomain.Common.Models.Auditing.Interfaces
{
    /// <summary>
    /// Marks an entity whose configuration is versioned, either directly (IVersionableEntity) or
    /// through the versioned entity it belongs to.
    /// </summary>
    public interface IVersionableParentEntity
    {
    }
}

/*
 * Lists logging categories: All (0) and SQL (1).
 */
namespace AlviLin.DataDomain.Common.Models.Interface
{
    public enum LoggingCategories
    {
        All,
        SQL
    }
}

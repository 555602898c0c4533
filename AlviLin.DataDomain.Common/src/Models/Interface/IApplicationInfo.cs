/*
 * Describes the running application's user, name, environment and source, plus SQL logging
 * settings: an on/off flag and a LoggingCategories choice.
 */
namespace AlviLin.DataDomain.Common.Models.Interface
{
    public interface IApplicationInfo
    {
        string UserName { get; set; }
        string ApplicationName { get; set; }
        string EnvironmentName { get; set; }
        string Source { get; set; }
        LoggingCategories SqlLoggingCategories { get; set; }
        bool IsSqlLoggingEnabled { get; set; }
    }
}

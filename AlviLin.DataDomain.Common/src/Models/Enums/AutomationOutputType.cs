/*
 * Lists automation output kinds with fixed numbers, from NotSet at 0 to CreateLocationVersion at
 * 8, so stored values stay the same if members are reordered.
 */
namespace AlviLin.DataDomain.Common.Models.Enums
{
    public enum AutomationOutputType
    {
        NotSet = 0,

        Pdf = 1,

        Sms = 2,

        Html = 3,

        Csv = 4,

        WebHook = 5,

        ChangeStatus = 6,
        
        ChangeAssignee = 7,
        
        CreateLocationVersion = 8
    }
}

namespace AlviLin.DataDomain.Common.Models.ActionsMenu
{
    /// <summary>
    /// Outcome of checking an entry of the actions menu; not stored, the device context keeps it
    /// out of its model.
    /// </summary>
    public class ActionsMenuValidation
    {
    }
}

namespace AlviLin.Device.Models
{
    /// <summary>
    /// Push directions handled by the sync service: jobs coming down, changes going up.
    /// </summary>
    public class JobDownload { }

    public class JobUpload { }
}

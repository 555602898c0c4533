namespace AlviLin.Device.Interfaces
{
    /// <summary>
    /// Handles the data of one push direction (T: JobDownload or JobUpload).
    /// </summary>
    public interface IPushDataHandler<T>
    {
    }
}

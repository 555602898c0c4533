/*
 * Downloads a file from a URL under a filename, optionally opening it, and returns a string.
 */
namespace AlviLin.Device.Interfaces
{
    public interface IFileDownloadService
    {
        string Download(string url, string filename);
        string DownloadAndOpen(string url, string filename);
        string DownloadAndOpen(string url, string filename, bool overwrite);
    }
}

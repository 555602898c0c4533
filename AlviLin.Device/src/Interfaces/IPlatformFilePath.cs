/*
 * Resolves platform paths for the database, application, downloads and signatures, and copies
 * files.
 */
namespace AlviLin.Device.Interfaces
{
    public interface IPlatformFilePath
    {
        string GetDbPath();

        string GetApplicationPath();

        string GetDownloadFolderPath(string subFolder = null);

        void CopyFile(string source, string target, bool overwrite);
        string GetSignatureFolder();
    }
}

/*
 * Uploads images or files for a job task. The argument order differs: UploadImage takes filename
 * first, while UploadFile takes it last.
 */
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    public interface IFileUploadService
    {
        Task<string> UploadImage(string filename, string jobId, string jobTaskId);
        Task<string> UploadFile(string jobId, string jobTaskId, string filename);
    }
}

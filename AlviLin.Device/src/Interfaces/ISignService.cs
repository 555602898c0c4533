/*
 * Saves a SignaturePadView drawing under a destination file name and reports the signature folder.
 */
using SignaturePad.Forms;
using System.Threading.Tasks;

namespace AlviLin.Device.Interfaces
{
    public interface ISignService
    {
        Task<string> SaveSignature(SignaturePadView signaturePad, string destFileName);

        string GetFolder();
    }
}

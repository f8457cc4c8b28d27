/*
 * Returns, asynchronously, the text detected in raw image bytes.
 */
using System.Threading.Tasks;

namespace FileSearch.App.BL.Interfaces
{
    public interface IOCRService
    {
        Task<string> DetectText(byte[] ImageData);
    }
}

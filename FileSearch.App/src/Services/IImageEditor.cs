using System.Threading.Tasks;
using Xamarin.Forms;

namespace FileSearch.App.Services
{
    /// <summary>
    /// Image work done by the platform; the phone head hands an implementation to
    /// DependencyService.
    /// </summary>
    public interface IImageEditor
    {
        Task<Size> GetSize(byte[] ImageData);
        Task<byte[]> Resize(byte[] ImageData, int Width, int Height);
    }
}

// Stand-in for the ZXing.Net.Mobile package, which is not served here: the scanner FileSearch
// registers in its container.
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public interface IMobileBarcodeScanner
    {
        Task<Result> Scan();
    }
}

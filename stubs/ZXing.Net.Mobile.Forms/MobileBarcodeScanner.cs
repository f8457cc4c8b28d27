// Stand-in for the ZXing.Net.Mobile package, which is not served here: the scanner FileSearch
// registers in its container.
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    /// <summary>
    /// Scan asks ScanHandler, which the phone host sets; with none set it gives null.
    /// </summary>
    public class MobileBarcodeScanner : IMobileBarcodeScanner
    {
        public static Func<Task<Result>> ScanHandler { get; set; }

        public Task<Result> Scan()
        {
            if (ScanHandler == null)
            {
                return Task.FromResult<Result>(null);
            }
            return ScanHandler();
        }
    }
}

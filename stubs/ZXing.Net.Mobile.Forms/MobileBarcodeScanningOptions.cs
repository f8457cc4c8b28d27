// Stand-in for the ZXing.Net.Mobile package, which is not served here: only the members FileSearch uses.
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

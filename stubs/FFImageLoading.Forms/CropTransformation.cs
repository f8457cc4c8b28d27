// Stand-in for the Xamarin.FFImageLoading.Transformations package, which is not served here: the
// crop settings, held and not applied.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CropTransformation : ITransformation
    {
        public CropTransformation(double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            ZoomFactor = zoomFactor;
            XOffset = xOffset;
            YOffset = yOffset;
            CropWidthRatio = cropWidthRatio;
            CropHeightRatio = cropHeightRatio;
        }

        public double ZoomFactor { get; }

        public double XOffset { get; }

        public double YOffset { get; }

        public double CropWidthRatio { get; }

        public double CropHeightRatio { get; }
    }
}

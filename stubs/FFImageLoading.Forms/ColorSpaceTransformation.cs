// Stand-in for the Xamarin.FFImageLoading.Transformations package, which is not served here: the
// colour matrix, held and not applied.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class ColorSpaceTransformation : ITransformation
    {
        public ColorSpaceTransformation(float[][] rgbawMatrix)
        {
            RGBAWMatrix = rgbawMatrix;
        }

        public float[][] RGBAWMatrix { get; }
    }
}

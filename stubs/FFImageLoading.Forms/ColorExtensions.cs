// Stand-in for the Xamarin.FFImageLoading.Forms package, which is not served here: only the
// method FileSearch calls.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class ColorExtensions
    {
        /// <summary>
        /// A 5x5 colour matrix: the diagonal scales red, green, blue and alpha by the colour's
        /// components, and the last row adds the brightness to red, green and blue.
        /// </summary>
        public static float[][] ColorToMatrix(this Color color, float brightness)
        {
            return new float[][]
            {
                new float[] { (float)color.R, 0, 0, 0, 0 },
                new float[] { 0, (float)color.G, 0, 0, 0 },
                new float[] { 0, 0, (float)color.B, 0, 0 },
                new float[] { 0, 0, 0, (float)color.A, 0 },
                new float[] { brightness, brightness, brightness, 0, 1 }
            };
        }
    }
}

// Stand-in for the Xamarin.FFImageLoading package, which is not served here: the type of
// CachedImage.Transformations' items.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

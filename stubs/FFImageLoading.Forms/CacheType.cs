// Stand-in for the Xamarin.FFImageLoading package, which is not served here: only the value FileSearch uses.
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Disk
    }
}

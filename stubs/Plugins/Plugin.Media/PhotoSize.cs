// Stand-in for the Xam.Plugin.Media package, which is not served here: only the members FileSearch calls.
namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Medium
    }
}

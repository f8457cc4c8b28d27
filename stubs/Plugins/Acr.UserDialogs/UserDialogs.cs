// Stand-in for the Acr.UserDialogs package, which is not served here: only the members FileSearch calls.
namespace Acr.UserDialogs
{
    /// <summary>
    /// The phone host sets Instance to its own IUserDialogs before the app starts.
    /// </summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }
}

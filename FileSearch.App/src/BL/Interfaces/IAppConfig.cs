/*
 * Read-only settings: the API base address, the API version and a password-recovery link.
 */
using FileSearch.ModeloAPI;

namespace FileSearch.App.BL.Interfaces
{
    public interface IAppConfig
    {
        string ApiBaseUrl { get; }
        VersionAPI ApiVersion { get; }
        string ForgotPasswordUrl { get; }
    }
}

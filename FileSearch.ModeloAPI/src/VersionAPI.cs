/*
 * Numbers the API versions, and last shares APIv3's value.
 */
namespace FileSearch.ModeloAPI
{
    public enum VersionAPI
    {
        APIv1 = 1,
        APIv2 = 2,
        APIv3 = 3,
        last = APIv3,
    }
}

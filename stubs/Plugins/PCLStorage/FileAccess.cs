// Stand-in for the PCLStorage package, which is not served here: only the values FileSearch uses.
namespace PCLStorage
{
    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }
}

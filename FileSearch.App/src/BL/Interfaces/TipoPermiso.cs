/*
 * Decides whether stored permissions are matched by company id or by licence id.
 */
namespace FileSearch.App.BL.Interfaces
{
    public enum TipoPermiso
    {
        EMPRESA,
        LICENCIA
    }
}

/*
 * Lists the package kinds: Single, Group and DownlodablePackage.
 */
namespace TELTALIA.Models
{
    public enum PackageType
    {
        Single,
        Group,
        DownlodablePackage
    }
}

/*
 * Installer states; Error -1, Idle explicitly 0, then Downloading 1, Extracting 2, Done 3.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public enum PackageInstallerState
    {
        Error = -1,
        Idle = 0,
        Downloading,
        Extracting,
        Done
    }
}

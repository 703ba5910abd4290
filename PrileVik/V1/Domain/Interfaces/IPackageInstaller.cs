/*
 * Installs a package from a URL into a destination folder, reporting progress, state and errors.
 */
using System;

namespace PrileVik.V1.Domain.Interfaces
{
    public interface IPackageInstaller
    {
        event EventHandler<int> ProgressChanged;

        PackageInstallerState State { get; }
        event EventHandler<PackageInstallerState> StateChanged;

        string ErrorMessage { get; }

        InstallResult Install(string url, string destiny);
    }
}

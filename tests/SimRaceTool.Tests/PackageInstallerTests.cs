/*
 * Runs PackageInstaller.Install against a StubHttpServer and checks its result, the states and
 * progress it raises, its ErrorMessage and the files left in the destination.
 */
using PrileVik.V1.Domain.Interfaces;
using PrileVik.V1.Infra;
using Stubs;

namespace SimRaceTool.Tests;

public class PackageInstallerTests
{
    private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    /// <summary>
    /// Install returns only once the job is over, so the server can be disposed on return. The
    /// installer itself is returned so its ErrorMessage can be read.
    /// </summary>
    private static (InstallResult, List<PackageInstallerState>, List<int>, PackageInstaller) Install(string root, string destiny)
    {
        using var server = new StubHttpServer(root);
        var installer = new PackageInstaller();
        var states = new List<PackageInstallerState>();
        var progress = new List<int>();
        installer.StateChanged += (_, state) => states.Add(state);
        installer.ProgressChanged += (_, percent) => progress.Add(percent);
        // The manifest at this URL names the package file to fetch from the same server.
        return (installer.Install(server.BaseAddress + "manifest", destiny), states, progress, installer);
    }

    [Fact]
    public void InstallsThePackageTheManifestNames()
    {
        var destiny = Path.Combine(NewFolder(), "Brivoto");
        // The SetupPackage folder in the test output holds the manifest and a package with the
        // three executables checked below.
        var (result, states, progress, installer) = Install(Path.Combine(AppContext.BaseDirectory, "SetupPackage"), destiny);

        Assert.Equal(InstallResult.Success, result);
        Assert.Equal(new[] { PackageInstallerState.Downloading, PackageInstallerState.Extracting, PackageInstallerState.Done }, states);
        Assert.Equal(0, progress[0]);
        Assert.Equal(100, progress[^1]);
        Assert.Null(installer.ErrorMessage);
        Assert.Equal(new[] { "BrivotoService.exe", "DirectDriveReset.exe", "ProRacingSoftware.exe" },
            Directory.GetFiles(destiny).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void MissingManifestFailsTheDownload()
    {
        // An empty folder serves no manifest, so the 404 ends the job before any Downloading state
        // is raised.
        var (result, states, _, installer) = Install(NewFolder(), NewFolder());

        Assert.Equal(InstallResult.DownloadFailed, result);
        Assert.Equal(new[] { PackageInstallerState.Error }, states);
        Assert.Contains("404", installer.ErrorMessage);
    }

    [Fact]
    public void CorruptPackageFailsTheExtraction()
    {
        var root = NewFolder();
        // The manifest's body is just the package's file name. The package is not a zip, so the
        // download succeeds and the job fails after Extracting.
        File.WriteAllText(Path.Combine(root, "manifest"), "package.zip");
        File.WriteAllText(Path.Combine(root, "package.zip"), "not a zip");

        var (result, states, _, installer) = Install(root, NewFolder());

        Assert.Equal(InstallResult.ExtractFailed, result);
        Assert.Equal(new[] { PackageInstallerState.Downloading, PackageInstallerState.Extracting, PackageInstallerState.Error }, states);
        Assert.False(string.IsNullOrEmpty(installer.ErrorMessage));
    }
}

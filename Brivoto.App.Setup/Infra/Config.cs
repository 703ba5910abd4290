using System.Configuration;

namespace Brivoto.App.Setup.Infra
{
    /// <summary>
    /// Names of the installed files and of the service, and where the package comes from.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The service's process name (without ".exe"), ended before installing over it.
        /// </summary>
        public const string BrivotoServiceProcessName = "BrivotoService";

        /// <summary>
        /// URL of the package manifest, from the GihubPackageUrl setting (App.config).
        /// </summary>
        public static readonly string GihubPackageUrl = ConfigurationManager.AppSettings["GihubPackageUrl"];

        // Files the package puts directly in the installation folder.
        public const string AppFileName = "ProRacingSoftware.exe";
        public const string DirectDriveResetFileName = "DirectDriveReset.exe";
        public const string BrivotoServiceFileName = BrivotoServiceProcessName + ".exe";
    }
}

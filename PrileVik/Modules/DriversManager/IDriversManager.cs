/*
 * Installs drivers either synchronously or in the background, and raises OnInstallationEnd with
 * the result; a status below zero means an error.
 */
using System;

namespace PrileVik.Modules.DriversManager
{
    public interface IDriversManager
    {
        event EventHandler<DriverInstallationResultDto> OnInstallationEnd;
        void Install();
        void InstallAsync();
    }

    public enum DriverInstallationStatus
    {
        Error = -1,
        Success = 0,
    }
}

/*
 * Install outcomes; Fail is -1, so Success is 0, DownloadFailed 1, ExtractFailed 2.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public enum InstallResult
    {
        Fail = -1,
        Success,
        DownloadFailed,
        ExtractFailed,
    }
}

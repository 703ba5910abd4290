/*
 * Holds two strings, Preview and Url, both empty rather than null by default.
 */
namespace SimRaceTool.Desktop.Models;

internal class DashboardStyle
{
    public string Preview { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}

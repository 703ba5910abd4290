/*
 * Binds version and driver link data to JSON through System.Text.Json; each property uses the key
 * named in its attribute, so Url reads driverUrl, and a missing key leaves null.
 */
using System.Text.Json.Serialization;

namespace SimRaceTool.SDK;

internal class VersionInfo
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("version2")]
    public string? Version2 { get; set; }

    [JsonPropertyName("driverUrl")]
    public string? Url { get; set; }

    [JsonPropertyName("driverUrl2")]
    public string? Url2 { get; set; }
}

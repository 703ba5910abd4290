/*
 * Holds a game's name, app ID, image and installed flag; the strings default to empty.
 */
namespace SimRaceTool.Desktop.Models;

internal class GameInfo
{
    public bool IsInstalled { get; set; }

    public string Name { get; set; } = string.Empty;
    public string AppID { get; set; } = string.Empty;
    public string Image { get; set; } = string.Empty;

    public GameInfo()
    {
    }
}

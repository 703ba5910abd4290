/*
 * Wraps a GameEnum choice with an enable flag, and computes its image, id and name from the enum
 * through GameExt on every read.
 */
using SimRaceTool.Desktop.Models.Acc;

namespace SimRaceTool.Desktop.Models
{
    internal class DashboardGame
    {
        public GameEnum Game;
        public string Image => GameExt.GetImage(Game);
        public string Id => GameExt.GetAppId(Game);
        public string Name => GameExt.GetGameName(Game);
        public bool IsEnable { get; set; }
    }
}

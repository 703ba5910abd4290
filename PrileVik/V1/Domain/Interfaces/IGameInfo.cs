namespace PrileVik.V1.Domain.Interfaces
{
    /// <summary>
    /// Static information about a game.
    /// </summary>
    public interface IGameInfo
    {
        string Name { get; }
        string[] ProcessNames { get; }
        int Port { get; }
        bool PatchRequired { get; }
    }
}

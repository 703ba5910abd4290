/*
 * Applies or undoes a game-side patch and reports its status.
 */
namespace PrileVik.V1.Domain.Interfaces
{
    public interface IGamePluginPatch
    {
        PatchStatus Status { get; }
        void Apply();
        void Undo();
    }
}

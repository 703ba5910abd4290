/*
 * Game plugin that can also be given the game data reader it uses.
 */
using PrileVik.V1.Domain.Interfaces;

namespace PrileVik.Modules.Gda
{
    public interface IGamePluginV3 : IGamePlugin, System.IDisposable
    {
        void SetDataReader(IGameData dataReader);
    }
}

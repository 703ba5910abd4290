using System.Collections.Generic;
using System.Threading.Tasks;
using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Domain.Errors;
using PrileVik.V1.Domain.Interfaces;
using PrileVik.V1.Infra;

namespace PrileVik.V1.Domain.Interfaces
{
    /*
     * Interface base de todo efeito utilizado pelos jogos
     * */
    /// <summary>
    /// Effect driven by game data and played out on its devices.
    /// </summary>
    public interface IEffect
    {
        CommunicationStatus Communication { get; set; }

        EffectConfigDTO Config { get; set; }

        List<IDevice> Devices { get; }

        IGameData GameData { get; set; }

        bool ConstantGain { get; }

        void Connect();

        void Disconnect();

        /// <summary>
        /// Runs one cycle of the effect, and the bool is its result.
        /// </summary>
        bool Run();

        /// <summary>
        /// Define a configuração do atuador no índice especificado
        /// </summary>
        /// <param name="index"></param>
        /// <param name="config"></param>
        void SetDeviceConfig(int index, DeviceShakerConfigDTO config);

        Task Test(IDevice device);
    }
}

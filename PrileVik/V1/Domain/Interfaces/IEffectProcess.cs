using PrileVik.V1.Domain.DTOs;
using PrileVik.V1.Infra;
using System.Threading.Tasks;

namespace PrileVik.V1.Domain.Interfaces
{
    /*
     * Interface base de todos os processos utilizados pelos efeitos dos efeitos
     * */
    public interface IEffectProcess
    {
        bool Enabled { get; }
        bool IsRunning { get; }
        ShakerChannel Output { get; }
        /// <summary>
        /// The result is passed by ref so it can be reused between calls.
        /// </summary>
        EffectProcessResult Process(int value, ref EffectProcessResult result);
        EffectProcessResult[] Process(int[] values, ref EffectProcessResult[] result);
        Task Test(IDevice device, int intensity);
    }
}

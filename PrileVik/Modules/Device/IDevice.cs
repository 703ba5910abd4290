/*
 * Sends a MessageDto asynchronously and yields a MessageDto result.
 */
using System.Threading.Tasks;
using PrileVik.Modules.Message;

namespace PrileVik.Modules.Device
{
    public interface IDevice
    {
        Task<MessageDto> Send(MessageDto message);
    }
}

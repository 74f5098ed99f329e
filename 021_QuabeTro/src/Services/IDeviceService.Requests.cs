using System.Threading.Tasks;
using DranoDor.Communication;

namespace QuabeTro.Services
{
    /// <summary>
    /// The raw request of IDeviceService, which the gateway's Modbus worker sends through.
    /// </summary>
    public partial interface IDeviceService
    {
        Task<Result?> modbusRequestAsync(Request request);
    }
}

using System.Net;
using System.Threading.Tasks;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.API.ResponseMessages;
using DranoDor.IoT.Models.Gateway;
using DranoDor.IoT.Models.Shared;
using Newtonsoft.Json;

namespace DranoDor.IoT.Gateway.API
{
    /// <summary>
    /// The gateway's call to the cloud service: its IoT hub connection data, which its device id and
    /// password fetch from AuthUrl.
    /// </summary>
    public class BrateVikAPI
    {
        private readonly GtwBaseSettingAzure _setting;
        private readonly DeviceController _devices;

        public BrateVikAPI(GtwBaseSettingAzure setting, IWebProxy proxy)
        {
            _setting = setting;
            _devices = new DeviceController(new BaseController(setting.AuthUrl, new AuthResponseMessage(), proxy));
        }

        /// <summary>
        /// Throws HttpRequestException when the service refuses, e.g. for a wrong password.
        /// </summary>
        public async Task<BrateVikConnectionData> connectAsync()
        {
            var response = await _devices.getIoTConnectionDataAsync(_setting.DeviceId, _setting.Password);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<BrateVikConnectionData>(await response.Content.ReadAsStringAsync());
        }
    }
}

/*
 * Sends body-less POST commands and notifications to a single device, whose id is appended
 * straight onto BaseController's URL. Each method fetches a fresh token, stores a new HttpClient
 * with that Bearer header in the client field, and returns the response without checking it.
 * Callers must therefore test the status code themselves. No method catches exceptions, so token
 * or network failures propagate.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DranoDor.IoT.API.ResponseMessages;

namespace DranoDor.IoT.API.Controller
{
    public class DeviceMessagesController
    {
        private BaseController _baseController;
        HttpClient client = new HttpClient();

        public DeviceMessagesController(BaseController baseController)
        {
            _baseController = baseController;
        }

        public async Task<HttpResponseMessage> restartDeviceAsync(String deviceId)
        {
            // No slash is inserted before deviceId, so getUrl() must return a prefix that ends
            // where the id belongs. For example, a prefix ending in /devices/ and id D7 give
            // /devices/D7/command/restart.
            string url = _baseController.getUrl() + deviceId + "/command/restart";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            // The null content makes this a POST with no body; the command is identified by the
            // path alone.
            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;

        }
        public async Task<HttpResponseMessage> requestStatisticMessageeAsync(String deviceId)
        {
            string url = _baseController.getUrl() + deviceId + "/command/sendstatistic";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> notifyGatewayNewConfigAsync(String deviceId)
        {
            // Like the command methods, this is a body-less POST; only the path suffix differs.
            string url = _baseController.getUrl() + deviceId + "/notification/newconfig";
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> notifyDeviceNewFirmwareAsync(String deviceId, String firmwareUrl)
        {
            // firmwareUrl is appended raw as the url query value. Any & or ? inside it becomes
            // part of this request's own query unless the caller encodes it first.
            string url = _baseController.getUrl() + deviceId + "/notification/newfirmware?url=" + firmwareUrl;
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }

        public async Task<HttpResponseMessage> requestTelemetryMessageeAsync(String deviceId, int duration, int interval)
        {
            // Both numbers go into the query unchecked; duration 60 and interval 5 give
            // sendtelemetry?duration=60&interval=5.
            string url = _baseController.getUrl() + deviceId + "/command/sendtelemetry?duration=" + duration.ToString() + "&interval=" + interval.ToString();
            AuthResponseMessage response = await _baseController.getTokenAsync();
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", response.access_token);

            HttpResponseMessage responseMessage = await client.PostAsync(url, null);
            String json = await responseMessage.Content.ReadAsStringAsync();
            return responseMessage;
        }
    }
}

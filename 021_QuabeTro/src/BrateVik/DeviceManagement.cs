/*
 * Wraps a cloud device-management API client for device, gateway, product-variant, organization
 * and group operations. The constructor resolves the client from the Splat locator, initializes it
 * with the global auth response and URL, and caches its device controller in a field that several
 * methods later overwrite with a fresh read. Write methods serialize a command to JSON with null
 * properties omitted, wrap it in a rewound memory stream, and send it through a controller call.
 * Read methods deserialize the response body on a success status and return null otherwise, while
 * the create and upload methods report failures as a flag plus an error payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using DranoDor.IoT.API;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.ProductVariants;
using DranoDor.IoT.Models.ProductVariants.Devices;
using DranoDor.IoT.Models.Shared;
using Device = DranoDor.IoT.Models.ProductVariants.Devices.Device;
using Exception = System.Exception;
using File = System.IO.File;
using QuabeTro.Services.Database;
using Splat;


namespace QuabeTro.BrateVik
{
    public class DeviceManagement : IEnableLogger
    {

        /// <summary>
        /// Client resolved from the locator in the constructor; the controller fields below are
        /// read from it.
        /// </summary>
        private ZaCloudClient _zaCloudClient;
        /// <summary>
        /// Set in the constructor and reassigned by createEndDevice and getDeviceOverview, so later
        /// calls use whichever instance was read last.
        /// </summary>
        private DeviceController _deviceController;
        private HttpClient _client;
        /// <summary>
        /// Filled from the client on each product-variant request rather than in the constructor.
        /// </summary>
        private ProductVariantController _productVariantController;
        /// <summary>
        /// Field initializers run before the constructor body; the cast through object compiles for
        /// any registered type but throws InvalidCastException at runtime if the registered service
        /// is not a UserLiteDBService.
        /// </summary>
        private UserLiteDBService _userDBService = (UserLiteDBService)(object)Locator.Current.GetService<LiteDBService<QuabeTro.Models.User>>();


        public DeviceManagement()
        {
            _zaCloudClient = Locator.Current.GetService<ZaCloudClient>();
            var _identityService = Locator.Current.GetService<QuabeTro.Services.IIdentityService>();
            // The client is initialized with the global auth response and URL before its device
            // controller is read and cached on the next line, matching the order the calls need.
            _zaCloudClient.initClient(GlobalSettings.Instance.AuthResponseMsg, GlobalSettings.Instance.DeviceManagementURL);
            _deviceController = _zaCloudClient.deviceController.Value;
           }


        /// <summary>
        /// The writer is flushed but not disposed, because disposing a StreamWriter also closes the
        /// stream it wraps; rewinding to position 0 lets the controller read the body from the
        /// start, and callers dispose the stream through using.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

         /// <summary>
         /// Returns (true, null) on success, or false with a ResponseError built from the status:
         /// 422 uses the server's JSON error body, 404 and 409 get messages naming the product
         /// variant id, and any other status gets only its code, such as "StatusCode: 500" for a
         /// 500 reply. A null controller yields (false, null), the same shape as a failure with no
         /// detail.
         /// </summary>
         public async Task<ValueTuple< bool, ResponseError>> createGatewayAsync(Device ioTDevice)
        {
            var createGatewayCommand = new GatewayCreateCommand(ioTDevice);
            // The same settings serve serialization here and deserialization of the 422 body,
            // where null JSON values are skipped instead of assigned.
            var jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            string s = JsonConvert.SerializeObject(createGatewayCommand, Formatting.None, jsonSettings);
            using (Stream stream = GenerateStreamFromString(s))
            {
                if (_deviceController != null)
                {
                    var result = await _deviceController.createCommEndpointAsync(stream);
                    if (result.IsSuccessStatusCode)
                    {
                        return new ValueTuple<bool, ResponseError>(true, null);
                    }

                    // 422 has no named HttpStatusCode member in older frameworks, so the number is
                    // cast directly.
                    if (result.StatusCode == (HttpStatusCode)422)
                    {
                        var content = await result.Content.ReadAsStringAsync();
                        ResponseError responseError = JsonConvert.DeserializeObject<ResponseError>(content, jsonSettings);
                        return new ValueTuple<bool, ResponseError>(false, responseError);
                    }
                    else if (result.StatusCode == HttpStatusCode.NotFound)
                    {
                        var responseError = new ResponseError { Message = "Product variant with id: " + createGatewayCommand.ProductVariantId.ToString() + " not found" };
                        // Success returned earlier, so IsSuccessStatusCode is false at this point
                        // and the tuple always reports failure.
                        return new ValueTuple<bool, ResponseError>(result.IsSuccessStatusCode, responseError);
                    }
                    else if (result.StatusCode == HttpStatusCode.Conflict)
                    {
                        ResponseError responseError;
                        responseError = new ResponseError { Message = "Reason: " + result.ReasonPhrase + "StatusCode: " +( (int)result.StatusCode).ToString()
                            + "Message:either communication endpoint with deviceId already exists OR product variant" +
                            createGatewayCommand.ProductVariantId.ToString() + "is no communication endpoint." };
                        return new ValueTuple<bool, ResponseError>(result.IsSuccessStatusCode, responseError);
                    }
                    else
                    {
                        var responseError = new ResponseError { Message = "StatusCode: " + ((int)result.StatusCode).ToString() };
                        return new ValueTuple<bool, ResponseError>(result.IsSuccessStatusCode, responseError);
                    }
                }
            }
            return new ValueTuple<bool, ResponseError>(false, null);
        }

     


        /// <summary>
        /// Overload for a command that is already built: it reports only the success flag and drops
        /// any error detail from the response.
        /// </summary>
        public async Task<bool> createGatewayAsync(GatewayCreateCommand ioTDevice)
        {
            string json = JsonConvert.SerializeObject(ioTDevice,
                Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                if (_deviceController != null)
                {
                    var result = await _deviceController.createCommEndpointAsync(stream);
                    return result.IsSuccessStatusCode;
                }
            }

            return false;
        }


        /// <summary>
        /// Sends a prebuilt device command and returns true on a success status; on any other
        /// status the response details go to the debug log and false is returned.
        /// </summary>
        public async Task<bool> createEndDevice(DeviceCreateCommand endDevice)
        {
            string json = JsonConvert.SerializeObject(endDevice,
                Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                // The controller is re-read from the client before each creation, replacing the
                // field that other methods also use.
                _deviceController = _zaCloudClient.deviceController.Value;
                if (_deviceController != null)
                {
                    var result = await _deviceController.createDeviceAsync(stream);
                    if (result.IsSuccessStatusCode)
                    {
                        this.Log().Debug("Create Gateway: " + endDevice.DeviceName + " Completed successfully");
                        return true;
                    }
                    {
                        this.Log().Debug("Response from Device Creation: ", result.ToString());
                        this.Log().Debug("Response from Device Creation Status: ", result.StatusCode.ToString());
                        this.Log().Debug("Response from Device Creation: ", result.ReasonPhrase.ToString());
                        this.Log().Debug("Response from Device Creation: ", result.Headers.ToString());
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Builds the creation command from the Device itself and then follows the same request and
        /// logging path as the overload above.
        /// </summary>
        public async Task<bool> createEndDevice(Device endDevice)
        {
            // The command built here is what gets serialized below as the request body.
            var DeviceCreateCommand = new DeviceCreateCommand(endDevice);
            string json = JsonConvert.SerializeObject(DeviceCreateCommand,
                Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                _deviceController = _zaCloudClient.deviceController.Value;
                if (_deviceController != null)
                {
                    var result = await _deviceController.createDeviceAsync(stream);
                    if (result.IsSuccessStatusCode)
                    {
                        this.Log().Debug("Create Gateway: " + endDevice.DeviceName + " Completed successfully");
                        return true;
                    }
                    {
                        this.Log().Debug("Response from Device Creation: ", result.ToString());
                        this.Log().Debug("Response from Device Creation Status: ", result.StatusCode.ToString());
                        this.Log().Debug("Response from Device Creation: ", result.ReasonPhrase.ToString());
                        this.Log().Debug("Response from Device Creation: ", result.Headers.ToString());
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the device on a success status and null when the response is null or
        /// unsuccessful; with nulls ignored, null JSON values leave the Device's defaults in place.
        /// </summary>
        public async Task<Device> getDeviceByDeviceIdAsync(string deviceId)
        {

            var response = await _deviceController.getDeviceByDeviceIdAsync(deviceId);
            if (response != null && response.IsSuccessStatusCode)
            {
                var jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                string contentJson = await response.Content.ReadAsStringAsync();
                var responseDevice= JsonConvert.DeserializeObject<Device>(contentJson, jsonSettings);
                return responseDevice;
            }
            return null;
        }

        /// <summary>
        /// An empty deviceId is passed through unchanged as the default; the method returns only
        /// the Content list of the paged result.
        /// </summary>
        public async Task<List<DeviceOverviewView>> getDeviceOverview(string deviceId="")
        {
            this.Log().Debug("get Device Device");
            // The null-conditional reads make an unset client or controller end in a null return
            // instead of an exception.
            _deviceController = _zaCloudClient?.deviceController?.Value;
            if (_deviceController != null)
            {
                var response = await _deviceController.getDeviceOverviewAsync(true, "", deviceId, "");
                this.Log().Debug("Statuscode: " + response.StatusCode.ToString() + " Reasonphrase: " + response.ReasonPhrase);
                var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                if (response.IsSuccessStatusCode)
                {
                    string contentJSON = await response.Content.ReadAsStringAsync();
                    return (JsonConvert.DeserializeObject<PageWithTotalInfo<DeviceOverviewView>>(
                            contentJSON, jsonSerializerSettings)).Content;
                }

                // A failed status and a missing controller both return null, so callers cannot
                // tell the two apart.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Sends the device's id together with its gateway password and deserializes the reply into
        /// connection data, or returns null on a failed status.
        /// </summary>
        public async Task<BrateVikConnectionData> getIoTConnectionData(Device ioTDevice)
         
        {
            var response = await _deviceController.getIoTConnectionDataAsync(ioTDevice.DeviceId, ioTDevice.GatewayPassword);
            if (response.IsSuccessStatusCode)
            {
                var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                string contentJson = await response.Content.ReadAsStringAsync();
                return (JsonConvert.DeserializeObject<BrateVikConnectionData>(
                       contentJson, jsonSerializerSettings));
            }

            return null;
        }


        /// <summary>
        /// Maps 400 to a fixed message about the file extension, success to (true, ""), and every
        /// other status to (false, "").
        /// </summary>
        public async Task<ValueTuple<bool, string>> uploadDevicePhoto(Device device, Stream file)
        {
            HttpResponseMessage response = await _deviceController.uploadDevicePhoto(device.Id.ToString(), file);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                //Passed file’s extension is not specified or allowed
                return new ValueTuple<bool, string>(false, "Passed file’s extension is not specified or allowed");
            }
            else if (response.IsSuccessStatusCode)
            {
                return new ValueTuple<bool, string>(true, "");
            }
            return new ValueTuple<bool, string>(false, "");
        }

       
        /// <summary>
        /// On success the Response is the body parsed as a string-to-string dictionary; on 400 it
        /// is the fixed extension message, and on any other status it is the HttpStatusCode enum
        /// name, for example "NotFound", so callers must check its runtime type.
        /// </summary>
        public async Task<(bool Result, object Response)> uploadDevicePhoto(string id, Stream file)
        {
            HttpResponseMessage response = await _deviceController.uploadDevicePhoto(id, file);
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                //Passed file’s extension is not specified or allowed
                return new ValueTuple<bool, object>(false, "Passed file’s extension is not specified or allowed");
            }
            else if (response.IsSuccessStatusCode)
            {
                Dictionary<string, string> upload = JsonConvert.DeserializeObject<Dictionary<string, string>>(await response.Content.ReadAsStringAsync());

                return new ValueTuple<bool, object>(true, upload);
            }
            return new ValueTuple<bool, object>(false, response.StatusCode.ToString());
        }

        /// <summary>
        /// Returns null without sending a request when the device controller is null, even though
        /// the request itself goes through the product variant controller fetched from the client.
        /// </summary>
        public async Task<ProductVariant> getProductVariant(int productId)
        {
            this.Log().Debug("getProductVariantOverView");
            if (_deviceController != null)
            {
                _productVariantController = _zaCloudClient.productVariantController.Value;
                var response = await _productVariantController.getProductVariantAsync(productId.ToString()
                );
                this.Log().Debug("Statuscode: " + response.StatusCode.ToString() + " Reasonphrase: " + response.ReasonPhrase);
                if (response.IsSuccessStatusCode)
                {
                    string contentJSON = await response.Content.ReadAsStringAsync();
                    // Unlike the other readers, this parse uses default settings, so null JSON
                    // values are assigned to properties rather than skipped.
                    ProductVariant productVaraint = JsonConvert.DeserializeObject<ProductVariant>(contentJSON);
                    return productVaraint;
                }

                return null;
            }

            return null;
        }


        /// <summary>
        /// Returns the raw response so the public wrapper can decide how to parse it; null stands
        /// for a missing device controller.
        /// </summary>
        private async Task<HttpResponseMessage> getProductVariantOverview(bool isCommEndpoint)
        {
            this.Log().Debug("getProductVariantOverView");
            if (_deviceController != null)
            {
                _productVariantController = _zaCloudClient.productVariantController.Value;
                var response = await _productVariantController.getProductVariantOverviewAsync(isCommEndpoint
                );
                // The null-conditionals keep the log line from throwing when the controller call
                // returns no response.
                this.Log().Debug("Statuscode: " + response?.StatusCode.ToString() + " Reasonphrase: " + response?.ReasonPhrase);
                return response;
            }

            return null;
        }


        /// <summary>
        /// Unwraps the ProductVariants array from the overview; a null response or a failed status
        /// gives null.
        /// </summary>
        public async Task<DeviceDetailProductVariant[]> getProductVariantsAsync(bool isCommEndpoint)
        {
            var response = await this.getProductVariantOverview(isCommEndpoint);
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            if (response != null && response.IsSuccessStatusCode)
            {
                string contentJSON = await response.Content.ReadAsStringAsync();
                return (
                        JsonConvert.DeserializeObject<ProductVariantOverview>(
                            contentJSON, jsonSerializerSettings)).ProductVariants;
            }

            return null;
        }

        /// <summary>
        /// Parses the body as an organization overview page and returns its content array, or null
        /// on a failed status.
        /// </summary>
        public async Task<DeviceOrganization[]> getOrganizations(string userId)
        {
            var response = await _deviceController.getOrganizations(userId);
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            if (response.IsSuccessStatusCode)
            {
                string contentJSON = await response.Content.ReadAsStringAsync();
                return (JsonConvert.DeserializeObject<OrganizationOverviewPage>(
                        contentJSON, jsonSerializerSettings)).content;
            }

            return null;
        }


        /// <summary>
        /// Returns the single organization unit parsed from the body, or null on a failed status.
        /// </summary>
        public async Task<DeviceOrganizationUnit> getOrganizationUnit(string orgUnitId)
        {
            var response = await _deviceController.getOrganizationUnit(orgUnitId);
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            if (response.IsSuccessStatusCode)
            {
                string contentJSON = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<DeviceOrganizationUnit>(
                    contentJSON, jsonSerializerSettings);
            }

            return null;
        }

        /// <summary>
        /// The modifiable flag defaults to true and is passed straight to the controller; the
        /// groups come from the overview's content array.
        /// </summary>
        internal async Task<DeviceGroupBase[]> getDeviceGroups(string userId, bool modifiable = true)
        {
            var response = await _deviceController.getDeviceGroups(userId, modifiable);
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            if (response.IsSuccessStatusCode)
            {
                string contentJSON = await response.Content.ReadAsStringAsync();
                return (JsonConvert.DeserializeObject<DeviceGroupsOverview>(
                        contentJSON, jsonSerializerSettings)).content;
            }

            return null;
        }

        /// <summary>
        /// Here the body is a bare JSON array of units rather than a page object, so it is parsed
        /// directly into an array.
        /// </summary>
        public async Task<DeviceOrganizationUnit[]> getOrganizationUnitAncestors(string orgUnitId)
        {
            var response = await _deviceController.getOrgUnitAncestors(orgUnitId);
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            if (response.IsSuccessStatusCode)
            {
                string contentJSON = await response.Content.ReadAsStringAsync();
                return (JsonConvert.DeserializeObject<DeviceOrganizationUnit[]>(contentJSON,
                    jsonSerializerSettings));
            }

            return null;
        }


        /// <summary>
        /// Parses a paged result and returns its Content list, or null on a failed status.
        /// </summary>
        public async Task<List<DeviceOrganizationUnit>> getOrganizationUnitNextBranch(string orgUnitId)
        {
            var response = await _deviceController.getOrgUnitNextBranch(orgUnitId);
            var jsonSerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            if (response.IsSuccessStatusCode)
            {
                string contentJSON = await response.Content.ReadAsStringAsync();
                return (JsonConvert.DeserializeObject<PageWithTotalInfo<DeviceOrganizationUnit>>(
                        contentJSON, jsonSerializerSettings)).Content;
            }
            return null;
        }

        /// <summary>
        /// Unlike GenerateStreamFromString, the stream is not rewound, so its Position sits at the
        /// end of the written JSON and a reader must set Position to 0 first; default settings keep
        /// null properties in the output.
        /// </summary>
        public static MemoryStream SerializeToStream(object objectType)
        {
            MemoryStream stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(JsonConvert.SerializeObject(objectType));
            writer.Flush();
            return stream;
        }


        public async Task<bool> updateDevice(Device device)
        {
            // Only description, gateway password, mobile endpoint flag and name are sent;
            // DeviceName maps to Name, and nulls are dropped from the JSON.
            var deviceCore = new DeviceCore
            {
                Description = device.Description,
                GatewayPassword = device.GatewayPassword,
                MobileCommEndpoint = device.MobileCommEndpoint,
                Name = device.DeviceName
            };
            string json = JsonConvert.SerializeObject(deviceCore, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                // The device's numeric Id, not its DeviceId string, identifies the target of the
                // update.
                var response= await _deviceController.updateDeviceCoreAsync(device.Id.ToString(), stream);
                return response.IsSuccessStatusCode;
            }
        }


        public async Task<bool> updateDeviceLocation(Device device)
        {
            // The whole Device goes into the command, which picks what to send; the result is only
            // the success flag.
            var deviceLocationCommand = new UpdateDeviceLocationCommand(device);
            string json = JsonConvert.SerializeObject(deviceLocationCommand, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                var response = await _deviceController.updateDeviceLocationAsync(device.Id.ToString(), stream);
                return response.IsSuccessStatusCode;
            }
        }


        public async Task<bool> assignToOrgUnit(Device device)
        {
            var assignOrgUnitToDeviceCommand = new AssignOrgUnitToDeviceCommand()
            { InheritSubunitFromGateway = true, ToOrgUnit = device.DeviceOrgUnit?.Id ?? device.DeviceOrgUnitId };
            string json = JsonConvert.SerializeObject(assignOrgUnitToDeviceCommand, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                var response = await _deviceController.assignToOrgUnitAsync(device.Id.ToString(), stream);
                return response.IsSuccessStatusCode;
            }
        }

        public async Task<bool> updateVisibleGroupAssignments(Device device)
        {

            // The body is a plain JSON array of group ids, so a device with two groups sends a
            // two-element array and one with no groups sends an empty array.
            var groupIds = device.DeviceGroups.Select(x => x.Id).ToList();
            string json = JsonConvert.SerializeObject(groupIds, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (Stream stream = GenerateStreamFromString(json))
            {
                var response = await _deviceController.updateVisibleGroupAssignments(device.Id.ToString(), stream);
                return response.IsSuccessStatusCode;
            }
        }
    }
}

using System;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.API.ResponseMessages;

namespace DranoDor.IoT.API
{
    /// <summary>
    /// The app's entry to the cloud service: its controllers, built on one base URL and token.
    /// </summary>
    public class ZaCloudClient
    {
        public Lazy<DeviceController> deviceController { get; private set; }

        public Lazy<ProductVariantController> productVariantController { get; private set; }

        /// <summary>
        /// Each call replaces the controllers, so they use the token and URL given last.
        /// </summary>
        public void initClient(AuthResponseMessage token, string baseUrl)
        {
            var baseController = new BaseController(baseUrl, token);
            deviceController = new Lazy<DeviceController>(() => new DeviceController(baseController));
            productVariantController = new Lazy<ProductVariantController>(() => new ProductVariantController(baseController));
        }
    }
}

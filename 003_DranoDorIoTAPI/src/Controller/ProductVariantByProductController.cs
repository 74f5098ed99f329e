/*
 * Stores the shared BaseController passed to its constructor along with a default HttpClient, and
 * defines no further methods.
 */
using System.Net.Http;

namespace DranoDor.IoT.API.Controller
{
    public class ProductVariantByProductController
    {
        private BaseController _baseController;
        HttpClient client = new HttpClient();

        public ProductVariantByProductController(BaseController baseController)
        {
            _baseController = baseController;
        }
    }
}

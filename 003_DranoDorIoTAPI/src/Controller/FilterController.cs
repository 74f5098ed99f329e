/*
 * Keeps the shared BaseController and a default HttpClient; apart from its constructor, it defines
 * no methods.
 */
using System.Net.Http;

namespace DranoDor.IoT.API.Controller
{
    public class FilterController
    {
        private BaseController _baseController;
        HttpClient client = new HttpClient();

        public FilterController(BaseController baseController)
        {
            _baseController = baseController;
        }
    }
}

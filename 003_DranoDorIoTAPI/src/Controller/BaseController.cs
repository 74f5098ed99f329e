using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DranoDor.IoT.API.ResponseMessages;

namespace DranoDor.IoT.API.Controller
{
    /// <summary>
    /// What every controller shares: the service's base URL, the signed-in user's token and an
    /// optional proxy.
    /// </summary>
    public class BaseController
    {
        private readonly string _url;
        private readonly AuthResponseMessage _token;
        private readonly IWebProxy _proxy;

        public BaseController(string url, AuthResponseMessage token, IWebProxy proxy = null)
        {
            _url = url;
            _token = token;
            _proxy = proxy;
        }

        public bool UseProxy => _proxy != null;

        public string getUrl()
        {
            return _url;
        }

        /// <summary>
        /// The token handed to the constructor, returned as a completed task; nothing here fetches
        /// or renews it.
        /// </summary>
        public Task<AuthResponseMessage> getTokenAsync()
        {
            return Task.FromResult(_token);
        }

        public IWebProxy GetWebProxy()
        {
            return _proxy;
        }

        /// <summary>
        /// A new handler on every call; with no proxy given UseProxy is false, so requests then go
        /// direct.
        /// </summary>
        public HttpClientHandler GetHttpClientHandler()
        {
            return new HttpClientHandler { Proxy = _proxy, UseProxy = UseProxy };
        }
    }
}

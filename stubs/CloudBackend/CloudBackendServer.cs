// Stand-in for the cloud device- and user-management service that the 003 controllers and the
// app's BrateVik classes call (not rebuilt): an HTTP server on 127.0.0.1 that keeps what it is sent
// in memory and answers their routes. Only requests whose Bearer token is in Tokens are served,
// but for a gateway's connection data, which its password guards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace CloudBackend
{
    public partial class CloudBackendServer : IAsyncDisposable
    {
        private readonly object _lock = new object();
        private readonly List<(string Method, string[] Pattern, Func<Call, object> Handler, bool Anonymous)> _routes = new();
        private WebApplication _app;

        /// <summary>
        /// Accepted Bearer tokens, each with the details of the user it signs in.
        /// </summary>
        public Dictionary<string, JObject> Tokens { get; } = new();

        /// <summary>
        /// Organizations (parentId 0) and their units: {id, name, orgUnitType, parentId}.
        /// </summary>
        public List<JObject> OrgUnits { get; } = new();

        /// <summary>
        /// Device groups: {id, name}.
        /// </summary>
        public List<JObject> Groups { get; } = new();

        /// <summary>
        /// Reads a blob by name, for product variants defined by a JSON file in blob storage.
        /// </summary>
        public Func<string, string> ReadBlob { get; set; }

        /// <summary>
        /// Host and port of the IoT hub named in the connection data handed to gateways.
        /// </summary>
        public string HubHostName { get; set; } = "127.0.0.1";
        public int HubPort { get; set; }

        /// <summary>
        /// Raised with device id and JSON for each command or notification sent to a device.
        /// </summary>
        public event Action<string, string> CloudToDevice;

        public string Url { get; private set; }

        public CloudBackendServer()
        {
            MapDevices();
            MapProductVariants();
            MapUsers();
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port, or at a free one for 0.
        /// </summary>
        public async Task StartAsync(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            _app = builder.Build();
            _app.Run(HandleAsync);
            await _app.StartAsync();
            Url = _app.Urls.First().TrimEnd('/');
        }

        public async ValueTask DisposeAsync()
        {
            if (_app != null)
            {
                await _app.DisposeAsync();
            }
        }

        private sealed class Call
        {
            public string[] Args;
            public IQueryCollection Query;
            public string Body;
            public IFormFile File;
            public JObject User;

            public JToken Json => JToken.Parse(Body);

            public string Q(string key) => Query[key].ToString();
        }

        private sealed record Reply(int Status, JToken Body = null);

        /// <summary>
        /// Adds a route; '*' stands for one path segment, handed to the handler in Args.
        /// </summary>
        private void Map(string method, string pattern, Func<Call, object> handler, bool anonymous = false)
        {
            _routes.Add((method, pattern.Split('/'), handler, anonymous));
        }

        private async Task HandleAsync(HttpContext ctx)
        {
            var request = ctx.Request;
            var call = new Call { Query = request.Query };
            string[] path = request.Path.Value.Substring(1).Split('/');
            var route = _routes.FirstOrDefault(r => r.Method == request.Method && r.Pattern.Length == path.Length
                && !r.Pattern.Where((s, i) => s != "*" && s != path[i]).Any());
            string auth = request.Headers.Authorization.ToString();
            lock (_lock)
            {
                call.User = auth.StartsWith("Bearer ") && Tokens.TryGetValue(auth.Substring(7), out var user) ? user : null;
            }
            if (call.User == null && !route.Anonymous)
            {
                ctx.Response.StatusCode = 401;
                return;
            }
            if (request.HasFormContentType)
            {
                call.File = (await request.ReadFormAsync()).Files["file"];
            }
            else
            {
                call.Body = await new StreamReader(request.Body).ReadToEndAsync();
            }

            object result = null;
            string text = null;
            if (route.Handler != null)
            {
                call.Args = path.Where((s, i) => route.Pattern[i] == "*").ToArray();
                lock (_lock)
                {
                    try
                    {
                        result = route.Handler(call);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is Newtonsoft.Json.JsonException || ex is InvalidCastException)
                    {
                        result = new Reply(400, new JObject { ["message"] = ex.Message });
                    }
                    var json = (result as Reply)?.Body ?? result as JToken;
                    text = json?.ToString(Newtonsoft.Json.Formatting.None);
                }
            }

            if (result is byte[] bytes)
            {
                await ctx.Response.Body.WriteAsync(bytes);
                return;
            }
            ctx.Response.StatusCode = (result as Reply)?.Status ?? (result == null ? 404 : 200);
            if (text != null)
            {
                ctx.Response.ContentType = "application/json";
                await ctx.Response.WriteAsync(text);
            }
        }

        private static JObject Page(IEnumerable<JToken> items)
        {
            return new JObject { ["content"] = new JArray(items.Select(i => i.DeepClone())) };
        }

        private static bool Matches(JToken item, string field, string filter)
        {
            return filter == "" || string.Equals((string)item[field], filter, StringComparison.OrdinalIgnoreCase);
        }

        private static int NextId(IEnumerable<JToken> items)
        {
            return items.Select(i => (int)i["id"]).DefaultIfEmpty(0).Max() + 1;
        }

        private void Send(string deviceId, string json)
        {
            CloudToDevice?.Invoke(deviceId, json);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudBackend;
using DranoDor.IoT.API;
using DranoDor.IoT.API.ResponseMessages;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuabeTro.Tests.IoTAPI
{
    /// <summary>
    /// The backend stand-in with one signed-in user, an organization tree and two groups, and the
    /// app's cloud client pointed at it.
    /// </summary>
    internal sealed class Cloud : IAsyncDisposable
    {
        /// <summary>
        /// Must match the key of Backend.Tokens below, or the client's calls aren't signed in.
        /// </summary>
        public const string Token = "local";

        public CloudBackendServer Backend { get; } = new CloudBackendServer();
        public ZaCloudClient Client { get; } = new ZaCloudClient();

        public static async Task<Cloud> StartAsync()
        {
            var cloud = new Cloud();
            cloud.Backend.Tokens[Token] = new JObject { ["id"] = 1, ["email"] = "user@example.org" };
            // Tree Org (1) > Plant (2) > Hall (3); parentId 0 marks the top.
            cloud.Backend.OrgUnits.Add(new JObject { ["id"] = 1, ["name"] = "Org", ["orgUnitType"] = "Organization", ["parentId"] = 0 });
            cloud.Backend.OrgUnits.Add(new JObject { ["id"] = 2, ["name"] = "Plant", ["orgUnitType"] = "Subunit", ["parentId"] = 1 });
            cloud.Backend.OrgUnits.Add(new JObject { ["id"] = 3, ["name"] = "Hall", ["orgUnitType"] = "Subunit", ["parentId"] = 2 });
            cloud.Backend.Groups.Add(new JObject { ["id"] = 1, ["name"] = "Fans" });
            cloud.Backend.Groups.Add(new JObject { ["id"] = 2, ["name"] = "Pumps" });
            await cloud.Backend.StartAsync();
            cloud.Client.initClient(new AuthResponseMessage { access_token = Token }, cloud.Backend.Url);
            return cloud;
        }

        public ValueTask DisposeAsync() => Backend.DisposeAsync();

        public static Stream Json(object value)
        {
            // Null members are left out of the request body.
            string json = JsonConvert.SerializeObject(value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return new MemoryStream(Encoding.UTF8.GetBytes(json));
        }

        public static async Task<T> Read<T>(HttpResponseMessage response)
        {
            Assert.True(response.IsSuccessStatusCode, response.StatusCode.ToString());
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped so Azurite can bind
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Azurite's blob service on a free port of 127.0.0.1 (.ci/run installs it), with the
    /// container the product-variant controller writes to.
    /// </summary>
    internal sealed class Azurite : IDisposable
    {
        private const string DevelopmentKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private readonly Process _process;
        /// <summary>
        /// A temporary folder for each instance, so runs don't share blob data.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public string ConnectionString { get; }
        public CloudBlobContainer Container { get; }

        public Azurite()
        {
            int port = Cloud.FreePort();
            _process = Process.Start(new ProcessStartInfo("azurite-blob", $"--blobHost 127.0.0.1 --blobPort {port} --location {_folder} --silent"));
            ConnectionString = $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={DevelopmentKey};BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";
            Container = CloudStorageAccount.Parse(ConnectionString).CreateCloudBlobClient().GetContainerReference("organizationstorage");
            // Azurite needs time to come up: up to 101 tries with 200 ms between them, about 20 s,
            // after which the AggregateException is thrown.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    Container.CreateIfNotExistsAsync().Wait();
                    break;
                }
                catch (AggregateException) when (tries < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            // Ends the whole process tree before the data folder is deleted.
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}

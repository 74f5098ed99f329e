using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DranoDor.IoT.Models.DirectMethods;
using MQTTnet.Protocol;
using MQTTnet.Server;
using QuabeTro.Tests.IoTAPI;

namespace QuabeTro.Tests.IoTMqttBroker
{
    /// <summary>
    /// An MQTTnet broker on 127.0.0.1 that speaks TLS only, with a self-signed certificate made
    /// here and trusted by this user for the broker's lifetime, and one user name and password.
    /// </summary>
    internal sealed class TestBroker : IAsyncDisposable
    {
        /// <summary>
        /// Brokers run one at a time, also across test runs on this machine (a file held with FileShare.None), so that
        /// each trusted certificate is the only one.
        /// </summary>
        private static readonly string OneAtATime = Path.Combine(Path.GetTempPath(), "QuabeTro.Tests.TestBroker.lock");
        private FileStream _held;
        private readonly X509Certificate2 _certificate;
        private readonly MqttServer _server;
        private readonly int _port = Cloud.FreePort();

        private TestBroker()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // A test broker's certificate left by a run that was stopped would be taken for this one's.
                store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, "CN=127.0.0.1", false));
                store.Add(X509CertificateLoader.LoadCertificate(_certificate.Export(X509ContentType.Cert)));
            }
            var options = new MqttServerOptionsBuilder().WithoutDefaultEndpoint().WithEncryptedEndpoint()
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback).WithEncryptedEndpointPort(_port)
                .WithEncryptionCertificate(X509CertificateLoader.LoadPkcs12(_certificate.Export(X509ContentType.Pfx), null)).Build();
            _server = new MqttServerFactory().CreateMqttServer(options);
            _server.ValidatingConnectionAsync += e =>
            {
                if (e.UserName != "gateway" || e.Password != "secret")
                {
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                }
                return Task.CompletedTask;
            };
        }

        public static async Task<TestBroker> StartAsync()
        {
            FileStream held = null;
            while (held == null)
            {
                try
                {
                    held = new FileStream(OneAtATime, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    await Task.Delay(100);
                }
            }
            try
            {
                var broker = new TestBroker { _held = held };
                await broker._server.StartAsync();
                return broker;
            }
            catch
            {
                held.Dispose();
                throw;
            }
        }

        public DirectMethodMqttBrokerPayload Payload(string password = "secret")
        {
            return new DirectMethodMqttBrokerPayload { ConnectionString = "127.0.0.1", Port = _port, User = "gateway", Pwd = password, Topic = "pump1" };
        }

        public async ValueTask DisposeAsync()
        {
            await _server.StopAsync();
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(_certificate);
            _held.Dispose();
        }
    }
}

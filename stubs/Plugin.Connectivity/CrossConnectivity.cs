// Stand-in for Plugin.Connectivity: connection types read from this machine's network interfaces. A phone reaches
// the devices on its local network by WiFi; here that network is every interface that is up, loopback included
// (the device stand-ins listen on 127.0.0.1), so any such interface counts as WiFi.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi }

    public interface IConnectivity
    {
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        sealed class MachineConnectivity : IConnectivity
        {
            public IEnumerable<ConnectionType> ConnectionTypes =>
                NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    ? new[] { ConnectionType.WiFi }
                    : new ConnectionType[0];
        }
    }
}

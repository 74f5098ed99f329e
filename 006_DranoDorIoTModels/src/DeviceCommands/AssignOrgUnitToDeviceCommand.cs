/*
 * Request body that carries a target org unit id and whether the device takes its subunit from the
 * gateway, with Newtonsoft key names.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.DeviceCommands;

public class AssignOrgUnitToDeviceCommand
{
    [JsonProperty("inheritSubunitFromGateway")]
    public bool InheritSubunitFromGateway { get; set; }

    [JsonProperty("toOrgUnit")]
    public int ToOrgUnit { get; set; }
}

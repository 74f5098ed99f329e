/*
 * Request body for creating a gateway. It is filled either from a product-variant Device or from
 * an id, active flag, variant id and optional password. Most keys include nulls explicitly, so
 * unset optional fields are still written to the JSON. The device's org unit reference is reduced
 * to a single integer chosen by precedence.
 */
using System.Linq;
using Newtonsoft.Json;
using DranoDor.IoT.Models.ProductVariants.Devices;

namespace DranoDor.IoT.Models.Shared;

public class GatewayCreateCommand
{
    public GatewayCreateCommand()
    {

    }

    /// <summary>
    /// Copies the device's fields one by one; device itself must not be null, since its members are
    /// read without checks.
    /// </summary>
    public GatewayCreateCommand(DranoDor.IoT.Models.ProductVariants.Devices.Device device)
    {
        Active = device.Active;
        Description = device.Description;
        DeviceId = device.DeviceId;
        DeviceLocation = device.DeviceLocation;
        DeviceName = device.DeviceName;

        // Precedence runs from the org unit object's id, to the organization's id, to the raw
        // DeviceOrgUnitId. For example, with DeviceOrgUnit null and DeviceOrganization.Id = 7, 7
        // is sent whatever DeviceOrgUnitId holds.
        if (device.DeviceOrgUnit != null)
            DeviceOrgUnit = device.DeviceOrgUnit.Id;
        
        else if (device.DeviceOrganization != null)
            DeviceOrgUnit = device.DeviceOrganization.Id;
        
        else
            DeviceOrgUnit = device.DeviceOrgUnitId;

        // If DeviceGroups is null, GroupIds stays null and is written as "groupIds": null; an
        // empty group list gives an empty array instead.
        GroupIds = device.DeviceGroups?.Select(x => x.Id).ToArray();
        DeviceParameters = device.DeviceParameters;
        DevicePhotoUrl = device.DevicePhotoUrl;
        GatewayPassword = device.GatewayPassword;
        MobileCommEndpoint = device.MobileCommEndpoint;
        ProductVariantId = device.ProductVariantId;
    }

    /// <summary>
    /// Minimal form that leaves description, location, name, parameters, photo, password and groups
    /// null, DeviceOrgUnit at 0 and MobileCommEndpoint false.
    /// </summary>
    public GatewayCreateCommand(string deviceId, bool active, int productvariantId)
    {
        DeviceId = deviceId;
        Active = active;
        ProductVariantId = productvariantId;
    }

    /// <summary>
    /// Same as the three-argument form but also sets the gateway password.
    /// </summary>
    public GatewayCreateCommand(string deviceId, bool active, int productvariantId, string password)
    {
        DeviceId = deviceId;
        Active = active;
        ProductVariantId = productvariantId;
        GatewayPassword = password;
    }

    [JsonProperty("active")]
    public bool Active { get; set; }

    [JsonProperty("description", NullValueHandling = NullValueHandling.Include)]
    public string? Description { get; set; }

    [JsonProperty("deviceId")]
    public string DeviceId { get; set; }

    [JsonProperty("deviceLocation", NullValueHandling = NullValueHandling.Include)]
    public DeviceLocation? DeviceLocation { get; set; }

    [JsonProperty("deviceName", NullValueHandling = NullValueHandling.Include)]
    public string? DeviceName { get; set; }

    /// <summary>
    /// As an int this is never null, so the Include setting changes nothing; 0 is written when no
    /// org unit was set.
    /// </summary>
    [JsonProperty("deviceOrgUnit", NullValueHandling = NullValueHandling.Include)]
    public int DeviceOrgUnit { get; set; }

    [JsonProperty("deviceParameters", NullValueHandling = NullValueHandling.Include)]
    public DeviceParameter[]? DeviceParameters { get; set; }

    [JsonProperty("devicePhotoUrl", NullValueHandling = NullValueHandling.Include)]
    public string? DevicePhotoUrl { get; set; }

    [JsonProperty("gatewayPassword", NullValueHandling = NullValueHandling.Include)]
    public string? GatewayPassword { get; set; }

    [JsonProperty("groupIds", NullValueHandling = NullValueHandling.Include)]
    public int[]? GroupIds { get; set; }

    /// <summary>
    /// A bool is never null either, so false is written when the flag is unset.
    /// </summary>
    [JsonProperty("mobileCommEndpoint", NullValueHandling = NullValueHandling.Include)]
    public bool MobileCommEndpoint { get; set; }

    [JsonProperty("productVariantId")]
    public int ProductVariantId { get; set; }
}

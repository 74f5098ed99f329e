/*
 * Flat JSON body for a device location update, copied field by field from a product-variant Device
 * and its DeviceLocation. Keys marked NullValueHandling.Include are written as null even when the
 * serializer is set to ignore nulls. additionalInfo, building and zip follow the serializer's own
 * null setting instead.
 */
using Newtonsoft.Json;
using DranoDor.IoT.Models.ProductVariants.Devices;

namespace DranoDor.IoT.Models.DeviceCommands;

public class UpdateDeviceLocationCommand
{
    /// <summary>
    /// Copies the device's current values; device.DeviceLocation must not be null, because every
    /// location member is read from it directly and a null location throws before any field is set.
    /// </summary>
    public UpdateDeviceLocationCommand(Device device)
    {
        InheritLocationFromGateway = device.InheritLocationFromGateway;
        AdditionalInfo = device.DeviceLocation.AdditionalInfo;
        Address = device.DeviceLocation.Address;
        Building = device.DeviceLocation.Building;
        City = device.DeviceLocation.City;
        Country = device.DeviceLocation.Country;
        DeviceGeoPosition = device.DeviceLocation.DeviceGeoPosition;
        Floor = device.DeviceLocation.Floor;
        Room = device.DeviceLocation.Room;
        State = device.DeviceLocation.State;
        Zip = device.DeviceLocation.Zip;
    }

    /// <summary>
    /// Leaves every field at its default: false, or null for the strings and position. Use it to
    /// build the body property by property.
    /// </summary>
    public UpdateDeviceLocationCommand()
    {
        
    }

    [JsonProperty("inheritLocationFromGateway")]
    public bool InheritLocationFromGateway { get; set; }

    [JsonProperty("additionalInfo")]
    public string? AdditionalInfo { get; set; }

    /// <summary>
    /// Include forces "address": null into the output when no address is set, rather than dropping
    /// the key.
    /// </summary>
    [JsonProperty("address", NullValueHandling = NullValueHandling.Include)]
    public string? Address { get; set; }

    [JsonProperty("building")]
    public string? Building { get; set; }

    [JsonProperty("city", NullValueHandling = NullValueHandling.Include)]
    public string? City { get; set; }

    [JsonProperty("country", NullValueHandling = NullValueHandling.Include)]
    public string? Country { get; set; }

    [JsonProperty("deviceGeoPosition", NullValueHandling = NullValueHandling.Include)]
    public DeviceGeoPosition? DeviceGeoPosition { get; set; }

    [JsonProperty("floor", NullValueHandling = NullValueHandling.Include)]
    public string? Floor { get; set; }

    [JsonProperty("room", NullValueHandling = NullValueHandling.Include)]
    public string? Room { get; set; }

    [JsonProperty("state", NullValueHandling = NullValueHandling.Include)]
    public string? State { get; set; }

    [JsonProperty("zip")]
    public string? Zip { get; set; }
}

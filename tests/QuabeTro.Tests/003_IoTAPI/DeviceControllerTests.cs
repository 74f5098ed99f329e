using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.API.ResponseMessages;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.ProductVariants.Devices;
using DranoDor.IoT.Models.Shared;
using Device = DranoDor.IoT.Models.ProductVariants.Devices.Device;
using Xunit;

namespace QuabeTro.Tests.IoTAPI
{
    public class DeviceControllerTests
    {
        internal static async Task<Device> RegisterAsync(Cloud cloud)
        {
            var gateway = new Device("gw1", true, 11, "secret") { DeviceName = "Gateway 1", DeviceOrgUnitId = 2, MobileCommEndpoint = true };
            var created = await cloud.Client.deviceController.Value.createCommEndpointAsync(Cloud.Json(new GatewayCreateCommand(gateway)));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var fan = new Device("fan1", true, 12, null) { DeviceName = "Fan", DeviceGroups = new List<DeviceGroupBase> { new DeviceGroupBase { Id = 1 } } };
            created = await cloud.Client.deviceController.Value.createDeviceAsync(Cloud.Json(new DeviceCreateCommand(fan)));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            return await Cloud.Read<Device>(await cloud.Client.deviceController.Value.getDeviceByDeviceIdAsync("fan1"));
        }

        [Fact]
        public async Task ListsDevicesAndGatewaysAndReadsOne()
        {
            await using var cloud = await Cloud.StartAsync();
            var devices = cloud.Client.deviceController.Value;
            var fan = await RegisterAsync(cloud);

            var named = await Cloud.Read<PageWithTotalInfo<DeviceOverviewView>>(await devices.getDeviceOverviewAsync(true, "", "fa"));
            Assert.Equal("fan1", Assert.Single(named.Content).DeviceId);
            var gateways = await Cloud.Read<PageWithTotalInfo<DeviceOverviewView>>(await devices.getGatewayDeviceOverviewAsync(true, "", "gw1"));
            Assert.Equal("Gateway 1", Assert.Single(gateways.Content).DeviceName);

            var gateway = await Cloud.Read<Device>(await devices.getDeviceByDeviceIdAsync("gw1"));
            var detail = await Cloud.Read<Device>(await devices.getDeviceDetailAsync(gateway.Id.ToString()));
            Assert.Equal(("Plant", "Org", "secret"), (detail.DeviceOrgUnit.Name, detail.DeviceOrganization.Name, detail.GatewayPassword));
            Assert.Equal("Fans", Assert.Single(fan.DeviceGroups).Name);
            Assert.Equal("fan1", (await Cloud.Read<Device>(await devices.findUnassignedAsync("fan1"))).DeviceId);
        }

        [Fact]
        public async Task FindsAGatewayByItsNameAlone()
        {
            await using var cloud = await Cloud.StartAsync();
            await RegisterAsync(cloud);

            var gateways = await Cloud.Read<PageWithTotalInfo<DeviceOverviewView>>(await cloud.Client.deviceController.Value.getGatewayDeviceOverviewAsync(true, "Gateway", ""));
            Assert.Equal("gw1", Assert.Single(gateways.Content).DeviceId);
        }

        [Fact]
        public async Task RegistersGatewayAndDeviceAndHandsOutConnectionData()
        {
            await using var cloud = await Cloud.StartAsync();
            var devices = cloud.Client.deviceController.Value;
            await RegisterAsync(cloud);

            var gatewayOnly = new DeviceController(new BaseController(cloud.Backend.Url, new AuthResponseMessage()));
            var data = await Cloud.Read<BrateVikConnectionData>(await gatewayOnly.getIoTConnectionDataAsync("gw1", "\"secret\""));
            Assert.StartsWith("HostName=127.0.0.1;DeviceId=gw1;SharedAccessKey=", data.primary);
        }

        [Fact]
        public async Task ChangesLocationOrgUnitGroupsAndStateThenDeletes()
        {
            await using var cloud = await Cloud.StartAsync();
            var devices = cloud.Client.deviceController.Value;
            var fan = await RegisterAsync(cloud);
            string id = fan.Id.ToString();
            fan.DeviceLocation = new DeviceLocation { City = "Exampletown", Country = "DE", DeviceGeoPosition = new DeviceGeoPosition(9.684, 49.28023) };

            Assert.True((await devices.updateDeviceLocationAsync(id, Cloud.Json(new UpdateDeviceLocationCommand(fan)))).IsSuccessStatusCode);
            Assert.True((await devices.assignToOrgUnitAsync(id, Cloud.Json(new AssignOrgUnitToDeviceCommand { ToOrgUnit = 3 }))).IsSuccessStatusCode);
            Assert.True((await devices.updateVisibleGroupAssignments(id, Cloud.Json(new[] { 2 }))).IsSuccessStatusCode);
            Assert.True((await devices.activateDeviceAsync(id, false)).IsSuccessStatusCode);
            Assert.True((await devices.updateDeviceCoreAsync(id, Cloud.Json(new DeviceCore { Name = "Fan 2", Description = "hall fan" }))).IsSuccessStatusCode);
            var unknownUnit = await devices.assignToOrgUnitAsync(id, Cloud.Json(new AssignOrgUnitToDeviceCommand { ToOrgUnit = 99 }));
            Assert.Equal(HttpStatusCode.NotFound, unknownUnit.StatusCode);

            var changed = await Cloud.Read<Device>(await devices.getDeviceDetailAsync(id));
            Assert.Equal(("Exampletown", 49.28023, "Hall", "Org"), (changed.DeviceLocation.City, changed.DeviceLocation.DeviceGeoPosition.Latitude, changed.DeviceOrgUnit.Name, changed.DeviceOrganization.Name));
            Assert.Equal(("Pumps", false, "Fan 2"), (Assert.Single(changed.DeviceGroups).Name, changed.Active, changed.DeviceName));

            Assert.True((await devices.deleteDeviceAsync(id)).IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await devices.getDeviceDetailAsync(id)).StatusCode);
        }

        [Fact]
        public async Task BrowsesOrganizationsOrgUnitsAndGroups()
        {
            await using var cloud = await Cloud.StartAsync();
            var devices = cloud.Client.deviceController.Value;

            var organizations = await Cloud.Read<OrganizationOverviewPage>(await devices.getOrganizations("1"));
            Assert.Equal("Org", Assert.Single(organizations.content).Name);
            var plant = await Cloud.Read<DeviceOrganizationUnit>(await devices.getOrganizationUnit("2"));
            Assert.True(plant.arrowFurtherLevelIsVisible);
            var ancestors = await Cloud.Read<DeviceOrganizationUnit[]>(await devices.getOrgUnitAncestors("3"));
            Assert.Equal(new[] { "Org", "Plant" }, ancestors.Select(u => u.Name));
            var branch = await Cloud.Read<PageWithTotalInfo<DeviceOrganizationUnit>>(await devices.getOrgUnitNextBranch("2"));
            Assert.False(Assert.Single(branch.Content, u => u.Name == "Hall").arrowFurtherLevelIsVisible);
            var groups = await Cloud.Read<DeviceGroupsOverview>(await devices.getDeviceGroups("1"));
            Assert.Equal(new[] { "Fans", "Pumps" }, groups.content.Select(g => g.Name));
        }
    }
}

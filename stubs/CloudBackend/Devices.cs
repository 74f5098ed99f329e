// Stand-in for the cloud service (see CloudBackendServer.cs): devices, gateways and their
// connection data, organizations, org units and groups, and commands sent to devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using DranoDor.IoT.ModelHandlers.DeviceCommands;
using DranoDor.IoT.ModelHandlers.DeviceNotifications;

namespace CloudBackend
{
    public partial class CloudBackendServer
    {
        private static readonly string[] DeviceFields = { "deviceId", "deviceName", "description", "active", "gatewayPassword", "mobileCommEndpoint", "productVariantId", "devicePhotoUrl", "deviceParameters", "deviceLocation", "inheritLocationFromGateway" };
        private static readonly string[] PhotoTypes = { ".png", ".jpg", ".jpeg", ".gif" };

        private readonly List<JObject> _devices = new();
        private readonly Dictionary<int, byte[]> _photos = new();

        private JObject Device(string id) => _devices.FirstOrDefault(d => (string)d["id"] == id);

        private JObject ByDeviceId(string deviceId) => _devices.FirstOrDefault(d => (string)d["deviceId"] == deviceId);

        private JObject Unit(int id) => OrgUnits.FirstOrDefault(u => (int)u["id"] == id);

        private void MapDevices()
        {
            Map("POST", "devices/commendpoint", c => Create(c.Json, true));
            Map("POST", "devices", c => Create(c.Json, false));
            Map("GET", "devices/overview", c => Page(Filter(_devices, c)));
            Map("GET", "devices/byDeviceId/", c => ByDeviceId(c.Q("deviceId")));
            Map("GET", "devices/unassigned", c => _devices.FirstOrDefault(d => (string)d["deviceId"] == c.Q("deviceId") && !d["deviceOrgUnit"].HasValues));
            Map("GET", "devices/commendpoint/*/overview", c => Page(Filter(_devices.Where(d => (bool)d["commEndpoint"]), c)));
            Map("POST", "devices/commendpoint/*/connectiondata", c => ConnectionData(ByDeviceId(c.Args[0]), c.Body), anonymous: true);
            Map("POST", "devices/*/command/*", c => Command(c));
            Map("POST", "devices/*/notification/*", c => Notify(c));

            Map("GET", "devices/organizations/overview", c => Page(OrgUnits.Where(u => (int)u["parentId"] == 0)));
            Map("GET", "devices/organizations/orgUnits/*", c => UnitView(Unit(int.Parse(c.Args[0]))));
            Map("GET", "devices/organizations/orgUnits/*/ancestors", c => Ancestors(int.Parse(c.Args[0])));
            Map("GET", "devices/organizations/orgUnits/*/nextbranch", c => Page(OrgUnits.Where(u => (string)u["parentId"] == c.Args[0] && Matches(u, "orgUnitType", c.Q("orgUnitType"))).Select(UnitView)));
            Map("GET", "devices/groups/overview", c => Page(Groups));

            Map("GET", "devices/*", c => Device(c.Args[0]));
            Map("DELETE", "devices/*", c => Device(c.Args[0]) is JObject d && _devices.Remove(d) ? new JObject() : null);
            Map("POST", "devices/*", c => Change(c, (d, b) =>
            {
                d["deviceName"] = b["name"];
                foreach (var field in new[] { "description", "gatewayPassword", "mobileCommEndpoint" })
                {
                    d[field] = b[field] ?? d[field];
                }
            }));
            Map("POST", "devices/*/activate", c => Change(c, (d, b) => d["active"] = bool.Parse(c.Q("active"))));
            Map("POST", "devices/*/replace", c => ByDeviceId(c.Q("deviceId")) != null ? new Reply(409) : Change(c, (d, b) => d["deviceId"] = c.Q("deviceId")));
            Map("POST", "devices/*/updateVisibleGroupAssignments", c => Change(c, (d, b) => d["deviceGroups"] = GroupsOf(b)));
            Map("POST", "devices/*/location", c => Change(c, (d, b) =>
            {
                d["inheritLocationFromGateway"] = b["inheritLocationFromGateway"];
                ((JObject)b).Remove("inheritLocationFromGateway");
                d["deviceLocation"] = b;
            }));
            Map("DELETE", "devices/*/location", c => Change(c, (d, b) => d["deviceLocation"] = null));
            Map("POST", "devices/*/assignToOrgUnit", c => Unit((int)c.Json["toOrgUnit"]) == null ? new Reply(404) : Change(c, (d, b) => SetOrgUnit(d, (int)b["toOrgUnit"])));
            Map("POST", "devices/*/photo", c => Photo(c));
            Map("GET", "devices/*/photo", c => _photos.TryGetValue(int.Parse(c.Args[0]), out var photo) ? photo : null);
        }

        /// <summary>
        /// Registers a device or gateway from a create command or a device record.
        /// </summary>
        private object Create(JToken body, bool commEndpoint)
        {
            string deviceId = (string)body["deviceId"];
            if (string.IsNullOrEmpty(deviceId))
            {
                return new Reply(422, new JObject { ["key"] = "deviceId.empty", ["message"] = "deviceId must not be empty" });
            }
            if (ByDeviceId(deviceId) != null)
            {
                return new Reply(409);
            }
            var device = new JObject
            {
                ["id"] = NextId(_devices),
                ["commEndpoint"] = commEndpoint,
                ["registrationDate"] = DateTime.UtcNow.ToString("o"),
                ["accessKey"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray())
            };
            device["idCommEndpoint"] = commEndpoint ? device["id"] : 0;
            foreach (var field in DeviceFields.Where(f => body[f] != null))
            {
                device[field] = body[field];
            }
            var variant = _variants.FirstOrDefault(v => v["id"].Equals(body["productVariantId"]));
            device["productVariant"] = variant == null ? null : VariantView(variant);
            var unit = body["deviceOrgUnit"] ?? body["deviceOrgUnitId"];
            SetOrgUnit(device, (int?)(unit is JObject ? unit["id"] : unit) ?? 0);
            device["deviceGroups"] = GroupsOf(body["groupIds"] ?? new JArray(body["deviceGroups"]?.Select(g => g["id"]) ?? new JToken[0]));
            _devices.Add(device);
            return new Reply(201, device);
        }

        private object Change(Call c, Action<JObject, JToken> change)
        {
            var device = Device(c.Args[0]);
            if (device != null)
            {
                change(device, string.IsNullOrEmpty(c.Body) ? null : c.Json);
            }
            return device;
        }

        private IEnumerable<JObject> Filter(IEnumerable<JObject> devices, Call c)
        {
            return devices.Where(d => Matches(d, "active", c.Q("active")) && Matches(d, "deviceId", c.Q("deviceId"))
                && ((string)d["deviceName"] ?? "").Contains(c.Q("deviceName"), StringComparison.OrdinalIgnoreCase)
                && (c.Q("productVariantName") == "" || _variants.Any(v => v["id"].Equals(d["productVariantId"]) && Matches(v, "name", c.Q("productVariantName")))));
        }

        /// <summary>
        /// Sets the device's unit and the organization at the top of that unit's tree.
        /// </summary>
        private void SetOrgUnit(JObject device, int unitId)
        {
            var ancestors = Ancestors(unitId);
            device["deviceOrgUnit"] = Unit(unitId)?.DeepClone();
            device["deviceOrganization"] = unitId == 0 ? null : (ancestors.FirstOrDefault() ?? device["deviceOrgUnit"])?.DeepClone();
        }

        /// <summary>
        /// The units above the given one, the organization first.
        /// </summary>
        private JArray Ancestors(int unitId)
        {
            var chain = new List<JObject>();
            for (var unit = Unit(Unit(unitId)?.Value<int>("parentId") ?? 0); unit != null; unit = Unit((int)unit["parentId"]))
            {
                chain.Insert(0, unit);
            }
            return new JArray(chain.Select(u => u.DeepClone()));
        }

        private JObject UnitView(JObject unit)
        {
            var view = (JObject)unit?.DeepClone();
            view?.Add("hasChildren", OrgUnits.Any(u => u["parentId"].Equals(unit["id"])));
            return view;
        }

        private JArray GroupsOf(JToken ids)
        {
            return new JArray(Groups.Where(g => ids.Any(id => id.Equals(g["id"]))).Select(g => g.DeepClone()));
        }

        /// <summary>
        /// Hands a gateway its IoT hub connection string when its password matches.
        /// </summary>
        private object ConnectionData(JObject gateway, string password)
        {
            if (gateway == null)
            {
                return null;
            }
            if (password.StartsWith("\""))
            {
                password = (string)JToken.Parse(password);
            }
            if (password != (string)gateway["gatewayPassword"])
            {
                return new Reply(401);
            }
            string port = HubPort == 0 ? "" : ";Port=" + HubPort;
            return new JObject
            {
                ["primary"] = $"HostName={HubHostName}{port};DeviceId={gateway["deviceId"]};SharedAccessKey={gateway["accessKey"]}",
                ["secondary"] = null,
                ["configUrl"] = null
            };
        }

        private object Command(Call c)
        {
            var handler = c.Args[1] switch
            {
                "restart" => new DeviceCommandHandler(DEVICE_COMMAND_TYPES.DEVICE_RESTART),
                "sendstatistic" => new DeviceCommandHandler(DEVICE_COMMAND_TYPES.REQUEST_STATISTIC),
                "sendtelemetry" => new DeviceCommandHandler(DEVICE_COMMAND_TYPES.REQUEST_TELEMETRY),
                _ => null
            };
            if (handler == null || ByDeviceId(c.Args[0]) == null)
            {
                return null;
            }
            if (c.Args[1] == "sendtelemetry")
            {
                handler.Value.DeviceCommand.Duration = int.Parse(c.Q("duration"));
                handler.Value.DeviceCommand.Interval = int.Parse(c.Q("interval"));
            }
            handler.setDevice(c.Args[0]);
            Send(c.Args[0], handler.getJson());
            return new JObject();
        }

        private object Notify(Call c)
        {
            var handler = c.Args[1] switch
            {
                "newconfig" => new DeviceNotificationHandler(DEVICE_NOTIFICATION_TYPES.NEW_CONFIGURATION_AVAILABLE),
                "newfirmware" => new DeviceNotificationHandler(DEVICE_NOTIFICATION_TYPES.NEW_FIRMWARE_AVAILABLE),
                _ => null
            };
            if (handler == null || ByDeviceId(c.Args[0]) == null)
            {
                return null;
            }
            handler.setDevice(c.Args[0]);
            var json = JObject.Parse(handler.getJson());
            if (c.Q("url") != "")
            {
                json["deviceNotification"]["url"] = c.Q("url");
            }
            Send(c.Args[0], json.ToString());
            return new JObject();
        }

        /// <summary>
        /// Keeps an uploaded picture and points the device's photo URL at it.
        /// </summary>
        private object Photo(Call c)
        {
            var device = Device(c.Args[0]);
            if (device == null || c.File == null || !PhotoTypes.Contains(Path.GetExtension(c.File.FileName).ToLowerInvariant()))
            {
                return device == null ? null : new Reply(400);
            }
            using var bytes = new MemoryStream();
            c.File.CopyTo(bytes);
            _photos[(int)device["id"]] = bytes.ToArray();
            device["devicePhotoUrl"] = $"{Url}/devices/{device["id"]}/photo";
            return new JObject { ["url"] = device["devicePhotoUrl"] };
        }
    }
}

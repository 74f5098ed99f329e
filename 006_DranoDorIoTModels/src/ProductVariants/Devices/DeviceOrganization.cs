using Newtonsoft.Json;
using DranoDor.IoT.Models.Shared;
using DranoDor.IoT.Models.User;

namespace DranoDor.IoT.Models.ProductVariants.Devices
{
    /// <summary>
    /// The organization a device belongs to; the same record as a user's organization.
    /// </summary>
    public class DeviceOrganization : Organisation
    {
    }

    /// <summary>
    /// A unit in an organization's tree, the same record as a user's org unit.
    /// </summary>
    public class DeviceOrganizationUnit : UserOrgUnit
    {
        /// <summary>
        /// True when the unit has sub-units, so the tree view shows an arrow to the next level.
        /// </summary>
        [JsonProperty("hasChildren")]
        public bool arrowFurtherLevelIsVisible { get; set; }
    }

    public class DeviceGroupBase
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// One page of organizations, read only for its content.
    /// </summary>
    public class OrganizationOverviewPage
    {
        public DeviceOrganization[] content { get; set; }
    }

    /// <summary>
    /// One page of device groups, read only for its content.
    /// </summary>
    public class DeviceGroupsOverview
    {
        public DeviceGroupBase[] content { get; set; }
    }
}

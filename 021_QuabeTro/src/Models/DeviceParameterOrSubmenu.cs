/*
 * List entry holding either a device parameter or a submenu, together with its ID and position
 * index.
 */
using System;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro.Models
{
    public class DeviceParameterOrSubmenu
    {
        public Guid Id { get; set; }
        public int PositionIndex { get; set; }
        public DeviceParameterItem Parameter { get; set; }
        public DeviceMenuItem Submenu { get; set; }
    }
}

using System.Collections.Generic;
using System;

namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// A menu node holding its own parameters plus nested sub-menus, to any depth.
    /// </summary>
    public class DeviceMenuItem:Base
    {
        /// <summary>
        /// The enum default 0 is not a defined MENU_TYPE, so the initializer sets MENU.
        /// </summary>
        public MENU_TYPE MenuType { get; set; } = MENU_TYPE.MENU;

        /// <summary>
        /// Both lists start empty because the register walk in DeviceMenuFunctions iterates them
        /// without a null check.
        /// </summary>
        public DeviceMenuItem()
        {
            Parameters = new List<DeviceParameterItem>();
            SubMenus = new List<DeviceMenuItem>();
        }

        public DeviceMenuItem(Guid name, Guid description)
            :this()
        {
            Name = name;
            Description = description;
        }

        public DeviceMenuItem(Guid id, Guid name, Guid description)
            :this(name,description)
        {
            ID = id;
        }

        public Guid ID { get; set; }
        /// <summary>
        /// Text id for menu name.
        /// </summary>
        public Guid Name { get; set; }
        /// <summary>
        /// Text id for menu description.
        /// </summary>
        public Guid Description { get; set; }

        public List<DeviceParameterItem> Parameters { get; set; }

        public List<DeviceMenuItem> SubMenus { get; set; }

        /// <summary>
        /// Collects Name, then Description when asked, then the ids of each parameter and each
        /// sub-menu, depth first. Duplicates are kept and null lists are skipped.
        /// </summary>
        public override List<Guid?> getTextIds(bool withDrescription)
        {
            List <Guid?> list = new List<Guid?>();

            list.Add(Name);
            if (withDrescription)
                list.Add(Description);

            if (Parameters != null)
            {
                foreach (DeviceParameterItem param in Parameters)
                {
                    list.AddRange(param.getTextIds(withDrescription).ToArray());
                }
            }

            if (SubMenus != null)
            {
                foreach (DeviceMenuItem sub in SubMenus)
                {
                    list.AddRange(sub.getTextIds(withDrescription).ToArray());
                }
            }

            return list;
        }

        /// <summary>
        /// Define whether a menu should show on the dashboard page
        /// </summary>
        public bool ShowOnDashboardTabPage { get; set; }
        /// <summary>
        /// Define whether a menu should show on the analysis page
        /// </summary>
        public bool ShowOnAnalysisTabPage { get; set; }
        /// <summary>
        /// Define whether a menu should show on the parameter page
        /// </summary>
        public bool ShowOnParameterTabPage { get; set; }
        /// <summary>
        /// Define whether a menu should be displayed in lower access levels
        /// </summary>
        public bool ShowOnLowerAccessLevel { get; set; }

        public int PositionIndex { get; set; }
        /// <summary>
        /// Holds metadata for all design based property's like background colors, icons, position, etc.
        /// </summary>
        public DesignProperty Design { get; set; }
        
    }
}

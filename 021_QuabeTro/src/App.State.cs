using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro
{
    /// <summary>
    /// The app-wide state the screens share: selected segments, the parameter tab's menu path,
    /// the menu texts, the settings keys and the screen size.
    /// </summary>
    public partial class App : Application
    {
        public static int currentStatisticSegment = 0;
        public static int currentErrorSegment = 0;
        public static int currentParameterSegment = 0;
        public static ObservableCollection<DeviceMenuItem> currentParameterTabNavigationDeviceMenus = new ObservableCollection<DeviceMenuItem>();
        public static string BelteMexMenuId = "BelteMexMainMenuTranslations";
        public static string ParameterTilesSettings = "ParameterTilesSettings";
        public static string ParameterVibilitySettings = "ParameterVisibilitySettings";

        public static Dictionary<string, Dictionary<Guid, string>> Translations = new Dictionary<string, Dictionary<Guid, string>>();
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }
    }
}

/*
 * Static helpers for walking the visual tree to an ancestor page, looking up product code names
 * and formatting Guids for display. They also run an action on the UI thread as an awaitable task,
 * extract bit ranges and set error bits from register values, and fetch the device location after
 * a permission check. No state is kept beyond the logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using QuabeTro.Extensions;
using DranoDor.DeviceMenu.Models;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NLog;

namespace QuabeTro.Helper

{
    public static class Tools
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public static string convertUnit(string unit)
        {
            return unit;
        }

        /// <summary>
        /// Starts at the element's parent, so the element itself never counts, and compares exact
        /// runtime types, so a subclass of T doesn't match. Throws when the root is reached without
        /// a match.
        /// </summary>
        public static T FindParentPage<T>(Element element)
        {
            Element parent = element.Parent;
            while (parent != null && parent.GetType() != typeof(T))
            {
                parent = parent.Parent;
            }
            if (parent == null)
            {
                throw new Exception(String.Format(
                    "FindParentPage: Parent {0} not found for element {1}", typeof(T), element));
            }
            return (T)(Object)parent;
        }

        /// <summary>
        /// A new dictionary is built on each call, with localized names read from AppResources at
        /// that moment; only "0100" uses fixed text.
        /// </summary>
        public static Dictionary<string, string> getProductsDict()
        {
            var dict = new Dictionary<string, string>(){
                { "0032", QuabeTro.LanguageResources.AppResources.ECblueOld },
                { "0100", "ECblue" },
                { "0101", QuabeTro.LanguageResources.AppResources.ECblue2nd },
                { "0200", QuabeTro.LanguageResources.AppResources.IcontrolBasic },
                { "0201", QuabeTro.LanguageResources.AppResources.FcontrolBasic },
                { "0202", QuabeTro.LanguageResources.AppResources.IcontrolBasicMCOS },
                { "0203", QuabeTro.LanguageResources.AppResources.FcontrolBasicMCOS },
                { "0300", QuabeTro.LanguageResources.AppResources.PMcontrolGeneral },
                { "0301", QuabeTro.LanguageResources.AppResources.PMcontrolBasic }
            };

            return dict ;
        }

        /// <summary>
        /// On Android, returns the last Guid group uppercased with a colon after every two
        /// characters, e.g. "AA:BB:CC:DD:EE:FF"; elsewhere, returns the full Guid text.
        /// </summary>
        public static String convertGuid(Guid guid)
        {
            string colorStr;
            if (Device.RuntimePlatform == "Android")
            {
                colorStr = guid.ToString().Split('-').Last();
                colorStr = colorStr.ToUpper();
                for (int n = 2; n < colorStr.Length; n += 3)
                {
                    colorStr = colorStr.Insert(n, ":");
                }
            }
            else
            {
                colorStr = guid.ToString();
            }
            return colorStr;
        }

        /// <summary>
        /// Lets callers await work posted to the main thread. The task completes after the action
        /// runs, or faults with the action's exception.
        /// </summary>
        public static Task BeginInvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<object>();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action.Invoke();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }


        /// <summary>
        /// Keeps bits bitStart through bitStop and shifts them down, so 171 with bits 4 to 7 gives
        /// (171 &amp; 240) / 16 = 10.
        /// </summary>
        public static int getBitRangeValue(int registerValue, int bitStart, int bitStop)
        {
            int mask = 0;
            for (int i = bitStart; i <= bitStop; i++)
            {
                mask += (int)Math.Pow(2, i);
            }
            return (int)((registerValue & mask) / Math.Pow(2, bitStart));
        }
        /// <summary>
        /// bitNumber counts from 1, so bitNumber 1 tests the lowest bit.
        /// </summary>
        private static bool resolveBitState(int value, int bitNumber)
        {
            return ((value & 1 << (bitNumber - 1)) != 0);
        }


        /// <summary>
        /// Only the low 16 bits are used. On little-endian platforms, BitArray index i is bit i of
        /// the value, so 5 yields the texts for "ERROR_BIT_0" and "ERROR_BIT_2". A set bit without
        /// a resource entry adds null.
        /// </summary>
        public static List<string> getDeviceErrorText(int bitValue)
        {
            List<string> activeErrorBits = new List<string>();
            BitArray arrby = new BitArray(BitConverter.GetBytes((ushort)bitValue));
            for (int i = 0; i < arrby.Length; i++)
            {
                if (arrby[i])
                {
                    logger.Debug("Bit " + i.ToString() + " : " + arrby[i]);
                    string errorStr = QuabeTro.LanguageResources.AppResources.ResourceManager.GetString("ERROR_BIT_" + i.ToString(), new System.Globalization.CultureInfo(GlobalSettings.Instance.CurrentLanguage));
                    activeErrorBits.Add(errorStr);
                    logger.Debug(errorStr);
                }
            }
            return activeErrorBits;
        }

        /// <summary>
        /// Same as getDeviceErrorText, but reads keys with the "ERROR_BIT2_" prefix.
        /// </summary>
        public static List<string> getDeviceError2Text(int bitValue)
        {
            List<string> activeErrorBits = new List<string>();
            BitArray arrby = new BitArray(BitConverter.GetBytes((ushort)bitValue));
            for (int i = 0; i < arrby.Length; i++)
            {
                if (arrby[i])
                {
                    logger.Debug("Bit " + i.ToString() + " : " + arrby[i]);
                    string errorStr = QuabeTro.LanguageResources.AppResources.ResourceManager.GetString("ERROR_BIT2_" + i.ToString(), new System.Globalization.CultureInfo(GlobalSettings.Instance.CurrentLanguage));
                    activeErrorBits.Add(errorStr);
                    logger.Debug(errorStr);
                }
            }
            return activeErrorBits;
        }

        /// <summary>
        /// Returns null when location permission is not granted after asking.
        /// </summary>
        public static async Task<Xamarin.Essentials.Location> GetLocationAsync()
        {
            var status = await CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());
            if (status != PermissionStatus.Granted) return null;
            var location = await Geolocation.GetLocationAsync();
            return location;
        }

        /// <summary>
        /// Requests only when the current status is not Granted, and returns the final status
        /// without showing any dialog.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
           where T : Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }
            return status;
        }

        /// <summary>
        /// Parses the enum member name ignoring case; Enum.Parse throws for text that names no
        /// member.
        /// </summary>
        public static T ToEnum<T>(this String value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}

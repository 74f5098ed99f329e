/*
 * Loads device menu definitions, their text entries and tile icon settings from JSON resources
 * embedded in the assembly, filling a fresh model object from each resource with Json.NET's
 * PopulateObject. Menus are looked up by product code. When a code has no menu resource of its
 * own, it is sent to a substitute menu through getAlternativeProductCode, and that result is then
 * stamped with the requested code and an image name from getImageStringForProductCode. Text
 * entries are filtered by menu id only after every matching resource has been parsed.
 * SetTileIconSettingsDataAsync passes its parsed settings to PersistenceManager, which stores them
 * in the application properties.
 */
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using DranoDor.DeviceMenu.Models;
using Splat;
using QuabeTro.Models;
using QuabeTro.Pages;

namespace QuabeTro.Services
{
    public class BelteMexLoadMenuManager : IEnableLogger
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public string urlToCloud = "";
        /// <summary>
        /// Shared by every parse in this class. TypeNameHandling.All makes Json.NET honour type
        /// names written in the JSON, so a resource can pick the concrete runtime type of its
        /// nested objects. Indented only affects writing, not reading.
        /// </summary>
        JsonSerializerSettings deserializeSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            Formatting = Newtonsoft.Json.Formatting.Indented,
        };

        /// <summary>
        /// Reads and parses every embedded resource starting with "QuabeTro.DeviceMenu.TEXT" and
        /// keeps each one whose MenuId matches. The result can hold several entries, or none.
        /// </summary>
        public List<DeviceMenuText> GetDeviceMenuTexts(Guid menuId)
        {
            var assembly = typeof(BelteMexLoadMenuManager).GetTypeInfo().Assembly;
            var specCultureMenuText = new List<DeviceMenuText>();

            // Every TEXT resource is read and fully parsed before its MenuId is compared, so a
            // non-matching file costs a full parse and is then dropped.
            foreach(var res in GetType().GetTypeInfo().Assembly.GetManifestResourceNames())
            {
                if (res.StartsWith("QuabeTro.DeviceMenu.TEXT"))
                {
                    using (var myResStream = assembly.GetManifestResourceStream(res))
                    {
                        using (var reader = new System.IO.StreamReader(myResStream))
                        {
                            var result = reader.ReadToEnd();
                            this.Log().Debug("JSON Deserialized langueageue coccde: " + res);
                            // A new object per resource, so values from one file never carry over
                            // into the next entry.
                            var deviceMenuText = new DeviceMenuText();

                            JsonConvert.PopulateObject(result, deviceMenuText, deserializeSettings);
                            if (deviceMenuText.MenuId == menuId)
                            {
                                specCultureMenuText.Add(deviceMenuText);
                            }
                        }
                    }
                }

            }
            return specCultureMenuText;
        }
        /// <summary>
        /// Loads the embedded resource "QuabeTro.DeviceMenu.MENU_&lt;code&gt;.json", for example
        /// "0201" gives MENU_0201.json. A direct hit is returned exactly as stored in the JSON.
        /// </summary>
        public DeviceMenuMainItem GetDeviceMainMenuItem(string productCode)
        {
            var assembly = typeof(BelteMexLoadMenuManager).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream("QuabeTro.DeviceMenu.MENU_" + productCode + ".json");
            // The substitute is tried only when MENU_<code>.json is absent. For example, a missing
            // MENU_0201.json leads to MENU_0203.json, and an unlisted code such as "0999" leads to
            // MENU_0100.json.
            if (stream == null)
            {
                logger.Error("There doesn't exist a MENU JSON with productCode: " + productCode + " taking alternative productCode");
                stream = assembly.GetManifestResourceStream("QuabeTro.DeviceMenu.MENU_" + getAlternativeProductCode(productCode) + ".json");
                var mMenuItem = new DeviceMenuMainItem();

               if(stream != null)
                {
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        JsonConvert.PopulateObject(result, mMenuItem, deserializeSettings);
                        // The substitute menu is relabelled with the requested code and gets the
                        // image chosen for that code, overwriting whatever the substitute JSON
                        // held for these two properties.
                        mMenuItem.DeviceProductCode = productCode;
                        mMenuItem.ProductImage = getImageStringForProductCode(productCode);

                        return mMenuItem;
                    }
                }
            }
            // Reached on a direct hit, and also when the substitute resource is missing too. In
            // that second case stream is still null and the StreamReader constructor throws
            // ArgumentNullException to the caller.
            var menuItem = new DeviceMenuMainItem();
            using (var reader = new System.IO.StreamReader(stream))
            {
                var result = reader.ReadToEnd();
                JsonConvert.PopulateObject(result, menuItem, deserializeSettings);
            }
            return menuItem;
        }

        /// <summary>
        /// Maps a product code to the code whose menu resource stands in for it, rebuilding the
        /// table on every call. For example, "0204" gives "0202" and "0150" gives "0100". A null
        /// code makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private string getAlternativeProductCode(string productCode)
        {
            var MenuAlternatives = new Dictionary<string, string>();
            MenuAlternatives.Add("0032", "0100");
            MenuAlternatives.Add("0300", "0100");
            MenuAlternatives.Add("0301", "0100");
            MenuAlternatives.Add("0302", "0100");
            MenuAlternatives.Add("0303", "0100");

            MenuAlternatives.Add("0232", "0203");
            MenuAlternatives.Add("0200", "0202");
            MenuAlternatives.Add("0204", "0202");
            MenuAlternatives.Add("0201", "0203");
            MenuAlternatives.Add("0205", "0203");

            if (MenuAlternatives.ContainsKey(productCode))
            {
                return MenuAlternatives[productCode];
            }
            else
                return "0100";
            
        }

        /// <summary>
        /// Exact table matches win over the prefix rules. "0302" hits the table and gives
        /// "Fcontrol_basic_2nd", while "0203" is not listed but starts with "02" and gets the same
        /// name. Every other unlisted code, whatever its prefix, ends up with "ecblue".
        /// </summary>
        private string getImageStringForProductCode(string productCode)
        {
            var MenuAlternatives = new Dictionary<string, string>();
            MenuAlternatives.Add("0032", "ecblue");
            MenuAlternatives.Add("0200", "Icontrol_basic");
            MenuAlternatives.Add("0201", "Fcontrol_basic");
            MenuAlternatives.Add("0300", "Fcontrol_basic");
            MenuAlternatives.Add("0301", "Fcontrol_basic");
            MenuAlternatives.Add("0302", "Fcontrol_basic_2nd");
            MenuAlternatives.Add("0303", "Fcontrol_basic_2nd");
            MenuAlternatives.Add("0204", "Icontrol_basic_2nd");
            MenuAlternatives.Add("0205", "Fcontrol_basic_2nd");


            if (MenuAlternatives.ContainsKey(productCode))
            {
                return MenuAlternatives[productCode];
            }
            if (productCode.StartsWith("02"))
            {
                return "Fcontrol_basic_2nd";
            }
            if (productCode.StartsWith("03"))
            {
                return "ecblue";
            }
            if (productCode.StartsWith("01"))
            {
                return "ecblue";
            }

            return "ecblue";
        }
       /// <summary>
       /// The save finishes before the returned task completes. Any failure inside
       /// SetParameterTilesSettings is only logged there, so it never surfaces here.
       /// </summary>
       public async Task SetTileIconSettingsDataAsync()
        {
            var assembly = typeof(BelteMexLoadMenuManager).GetTypeInfo().Assembly;
            var streamTile = assembly.GetManifestResourceStream("QuabeTro.DeviceMenu.TileIconSettings.json");

            using (var readerTile = new System.IO.StreamReader(streamTile))
            {
                var resultTile = readerTile.ReadToEnd();
                var parameterTilesWithIcon = new ParameterTilesWithIcon();
                JsonConvert.PopulateObject(resultTile, parameterTilesWithIcon, deserializeSettings);

                await PersistenceManager.SetParameterTilesSettings(parameterTilesWithIcon);
            }
        }
    }   
}

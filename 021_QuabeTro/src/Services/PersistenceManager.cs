/*
 * Static helpers that keep app data as strings in the Xamarin.Forms Application.Current.Properties
 * dictionary: the device list JSON, the parameter tile settings JSON and the user's language
 * choice. Getters return an empty list or null when the key is absent or reading fails. Setters
 * write the value and then call SavePropertiesAsync. Failures are caught and logged rather than
 * thrown.
 */
using System;

using QuabeTro.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using DranoDor.ModbusBase;
using DranoDor.IoT.Models;
using NLog;
using Splat;

namespace QuabeTro.Services
{
    public class PersistenceManager : IEnableLogger
    {
        private static IFullLogger logger = Locator.Current.GetService<IFullLogger>();
        /// <summary>
        /// Returns a new settings object on each call. These settings write no $type metadata and
        /// omit null members. MissingMemberHandling.Error only takes effect on reads, and in this
        /// file the settings are used only for writing tile settings.
        /// </summary>
        public static JsonSerializerSettings GetSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.Indented,
                MissingMemberHandling = MissingMemberHandling.Error
            };
        }

        public static List<IBelteMex> GetMyDevicesList()
        {
            try
            {
                var myMappedDevices = new List<IBelteMex>();
                if (Application.Current.Properties.ContainsKey("myDevicesJSON"))
                {
                    var jsonString = Application.Current.Properties["myDevicesJSON"].ToString();
                    var settings = new JsonSerializerSettings();
                    // IBelteMex is an interface, so Json.NET needs this converter to choose a
                    // concrete type for each element.
                    settings.Converters.Add(new BelteMexJsonConverter());
                    // A stored value of JSON null would deserialize to null here, so the
                    // empty-list fallback covers only a missing key and exceptions.
                    var myDevices = JsonConvert.DeserializeObject<List<IBelteMex>>(jsonString, settings);
                    return myDevices;
                }
                return new List<IBelteMex>();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception occured when getting DeviceList");
                return new List<IBelteMex>();
            }
        }

        public static ParameterTilesWithIcon GetParameterTilesSettings()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey(App.ParameterTilesSettings))
                {
                    // Read back with default settings rather than GetSerializerSettings, so JSON
                    // members without a matching property are ignored instead of raising an error.
                    var tile = JsonConvert.DeserializeObject<ParameterTilesWithIcon>(Application.Current.Properties[App.ParameterTilesSettings].ToString());
                    return tile;
                }

                return null;

            }
            catch (Exception ex)
            {
                logger.Debug("Could not GetParameterTilesSettings");
                return null;
            }
        }

        public async static Task SetParameterTilesSettings(ParameterTilesWithIcon parameterTilesSettings)
        {
            try
            {
                // The whole object is replaced under one key. Because exceptions are swallowed,
                // callers such as BelteMexLoadMenuManager cannot tell whether the save succeeded.
                var parameterTilesSettingsString = JsonConvert.SerializeObject(parameterTilesSettings, PersistenceManager.GetSerializerSettings());
                Application.Current.Properties[App.ParameterTilesSettings] = parameterTilesSettingsString;
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                logger.Debug("Could not SetParameterTilesSettings");
            }
        }

     public static string getUserChangedLanguageInfo()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey("userChangedLanguageInfo"))
                {
                    // Returns whatever setUserChangedLanguageInfo stored, as a string. Null means
                    // no choice was saved or the read failed.
                    return Application.Current.Properties["userChangedLanguageInfo"].ToString();
                }
                return null;
            }
            catch(Exception ex)
            {
                logger.Debug("Could not GetUserChangedLanguageInfo");
                return null;
            }
        }
    public async static Task setUserChangedLanguageInfo(string userLanguage)
        {
            try
            {
                // Overwrites any earlier choice and persists it immediately.
                Application.Current.Properties["userChangedLanguageInfo"] = userLanguage;
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                logger.Debug("Could not SetUserChangedLanguageInfo");
            }
        }

    }
}

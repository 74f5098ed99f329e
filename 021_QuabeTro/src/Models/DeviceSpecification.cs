/*
 * Describes one entry on a device's settings or info page. It can also build a device
 * identification entry from a byte-keyed dictionary of identification strings, turning the values
 * into localized label lines in Description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuabeTro.LanguageResources;
using Xamarin.Forms;

namespace QuabeTro.Models
{
    public class DeviceSpecification
    {
        /// <summary>
        /// Values are used by position, in the dictionary's enumeration order. With more than two
        /// entries, Title becomes the first value and the first key picks a block: 0x00 gives
        /// vendor, product code and revision, while 0x03 with at least four values gives URL,
        /// product, model and application names. Five or more entries also append a drawing-number
        /// block, so both blocks can appear. Example: keys 0, 1, 2 with values V, P, R give Title V
        /// and the lines VendorName: V, ProductCode: P, MajorMinorRevision: R. With two or fewer
        /// entries, Title and Description stay null.
        /// </summary>
        public DeviceSpecification(Dictionary<byte, string> objectGroupDict)
        {
            this.SpecificationType = DeviceSpecificationType.DeviceIdentification;
            if (objectGroupDict != null)
            {
                var arr = objectGroupDict.Values.ToArray();
                if (objectGroupDict != null && objectGroupDict.Count > 0)
                {
                    if (objectGroupDict.Count > 2)
                    {
                        Title = arr[0];
                        if (objectGroupDict.First().Key.Equals(0x00))
                        {
                            this.Description = this.Description 
                                + AppResources.VendorName + ": " + arr[0] + "\n"
                                + AppResources.ProductCode + ": " + arr[1] + "\n"
                                + AppResources.MajorMinorRevision + ": " + arr[2] + "\n";
                        }
                        else if (objectGroupDict.First().Key.Equals(0x03) && arr.Length > 3)
                        {
                            this.Description = this.Description
                                + AppResources.VendorURL + ": " + arr[0] + "\n"
                                + AppResources.ProductName + ": " + arr[1] + "\n"
                                + AppResources.ModelName + ": " + arr[2] + "\n"
                                + AppResources.UserApplicationName + ": " + arr[3] + "\n";
                        }
                    }
                    if (objectGroupDict.Count >= 5)
                    {
                        this.Description = this.Description
                            + arr[0] + "\n"
                            + AppResources.DrawingNumber + ": " + arr[1] + "\n"
                            + AppResources.Version + ": " + arr[2] + "\n"
                            + AppResources.ProductCode + ": " + arr[3] + "\n"
                            + AppResources.BuildDate + ": " + arr[4] + "\n";
                    }
                }
            }
        }

        public DeviceSpecification()
        {
            
        }

        public string LanguageCode { get; set; }

        public DeviceSpecificationType SpecificationType { get; set; }

        public ImageSource ImageItem { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public ImageSource Icon { get; set; }

        /// <summary>
        /// Title is the first member, so an instance made with the parameterless constructor
        /// reports Title as its specification type.
        /// </summary>
        public enum DeviceSpecificationType
        {
            Title,
            AdvertisedTitle,
            ModbusAddress,
            MacAddress,
            ProductCode,
            SerialNumber,
            ConnectionType,
            IP,
            Port,
            SSID,
            GatewayType,
            DeviceType,
            CreationDate,
            Firmware,
            BLEVersion,
            DeviceIdentification,
            Advanced,
            ProductionData,
            Encryption,
            General
        }
    }
}

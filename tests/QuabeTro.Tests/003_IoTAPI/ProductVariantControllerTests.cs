using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DranoDor.IoT.Models.ProductVariants;
using DranoDor.IoT.Models.ProductVariants.Devices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuabeTro.Tests.IoTAPI
{
    public class ProductVariantControllerTests
    {
        [Fact]
        public async Task CreatesVariantWithSensorsGroupsAndTranslations()
        {
            var container = new ProductVariantContainer("Fan controller", "QuabeTro", true);
            container.setupCategories("Fans", "Controllers", "EC", true);
            container.addDisplayName("en", "Fan controller");
            // With only a display name the container still counts as incomplete: getJson throws
            // until a description is added.
            var missingDescription = Assert.ThrowsAny<Exception>(() => container.getJson());
            // The exception type is checked by name only, so renaming that type breaks this test.
            Assert.Equal("ProductVariantIncompleteException", missingDescription.GetType().Name);
            container.addDescription("en", "EC fan controller");
            var group = new ProductVariantSensorGroup("motor");
            group.addSensoric(new ProductVariantSensor("current"));
            container.addSensoric(new ProductVariantSensor("speed") { MeasurementUnit = "rpm" });
            container.addSensoric(group);

            using var azurite = new Azurite();
            await using var cloud = await Cloud.StartAsync();
            cloud.Backend.ReadBlob = name => azurite.Container.GetBlockBlobReference(name).DownloadTextAsync().Result;
            var variants = cloud.Client.productVariantController.Value;
            variants.StorageConnectionString = azurite.ConnectionString;
            await variants.uploadToBlobAsync(new MemoryStream(Encoding.UTF8.GetBytes(container.getJson())), "fan.json", "application/json");
            Assert.Equal(HttpStatusCode.Created, (await variants.createProductVariantByJsonDefAsync("fan.json")).StatusCode);

            var listed = await Cloud.Read<ProductVariantOverview>(await variants.getProductVariantOverviewAsync(true));
            // Exactly one listed variant may have the part number given to the container; a
            // leftover duplicate fails here.
            string id = Assert.Single(listed.ProductVariants, v => v.PartNumber == "QuabeTro").Id.ToString();
            var sensor = await Cloud.Read<JObject>(await variants.createSensorAsync(id, Cloud.Json(new ProductVariantSensor("temperature"))));
            var motor = await Cloud.Read<JObject>(await variants.createSensorGroupAsync(id, Cloud.Json(new ProductVariantSensorGroup("fan"))));
            // The same German list is used for the sensor, the sensor group and the variant
            // itself.
            var german = new[] { new ProductVariantDescription("de", "Temperatur") };
            Assert.True((await variants.changeSensorTranslationAsync(id, (string)sensor["id"], "displayName", Cloud.Json(german))).IsSuccessStatusCode);
            Assert.True((await variants.changeSensorGroupTranslationAsync(id, (string)motor["id"], "displayName", Cloud.Json(german))).IsSuccessStatusCode);
            Assert.True((await variants.changeTranslationAsync(id, "displayName", Cloud.Json(german))).IsSuccessStatusCode);

            var translation = await Cloud.Read<List<ProductVariantDescription>>(await variants.getSensorTranslationAsync(id, (string)sensor["id"], "displayName"));
            Assert.Equal("Temperatur", Assert.Single(translation).Value);
            var variant = await Cloud.Read<JObject>(await variants.getProductVariantAsync(id));
            // Sensors from the definition come first; a sensor created later is appended after
            // them.
            Assert.Equal(new[] { "speed", "temperature" }, variant["sensors"].Select(s => (string)s["name"]));
            Assert.Equal("current", (string)variant["sensorGroups"][0]["sensoric"][0]["sensor"]["name"]);
            // Group 0 is "motor" from the definition, and group 1 is "fan", created and translated
            // above.
            Assert.Equal("Temperatur", (string)variant["sensorGroups"][1]["displayName"][0]["value"]);
        }

        [Fact]
        public async Task UploadsDevicePhotoAndProductIcon()
        {
            using var azurite = new Azurite();
            await using var cloud = await Cloud.StartAsync();
            var fan = await DeviceControllerTests.RegisterAsync(cloud);
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The text file next to it must be refused with 400.
            File.WriteAllBytes(Path.Combine(folder, "fan.png"), new byte[] { 137, 80, 78, 71 });
            File.WriteAllText(Path.Combine(folder, "fan.txt"), "no picture");

            var devices = cloud.Client.deviceController.Value;
            var upload = await devices.uploadDevicePhoto(fan.Id.ToString(), File.OpenRead(Path.Combine(folder, "fan.png")));
            string url = (await Cloud.Read<Dictionary<string, string>>(upload))["url"];
            var refused = await devices.uploadDevicePhoto(fan.Id.ToString(), File.OpenRead(Path.Combine(folder, "fan.txt")));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // Both uploads are done, so the local files are no longer needed.
            Directory.Delete(folder, true);
            // The refused upload must leave the URL from the first upload in place.
            Assert.Equal(url, (await Cloud.Read<Device>(await devices.getDeviceDetailAsync(fan.Id.ToString()))).DevicePhotoUrl);

            var variants = cloud.Client.productVariantController.Value;
            variants.StorageConnectionString = azurite.ConnectionString;
            await variants.uploadToBlobAsync(new MemoryStream(new byte[] { 137, 80, 78, 71 }), "icons/fan.png", "image/png");
            var icon = azurite.Container.GetBlockBlobReference("icons/fan.png");
            await icon.FetchAttributesAsync();
            // The blob keeps the content type it was uploaded with and all four bytes.
            Assert.Equal(("image/png", 4L), (icon.Properties.ContentType, icon.Properties.Length));
        }
    }
}

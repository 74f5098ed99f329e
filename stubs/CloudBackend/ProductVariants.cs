// Stand-in for the cloud service (see CloudBackendServer.cs): product variants defined by a JSON
// file in blob storage, their sensors, sensor groups and translations.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudBackend
{
    public partial class CloudBackendServer
    {
        /// <summary>
        /// The variant field each change sets, named as the action's query parameter.
        /// </summary>
        private static readonly Dictionary<string, string> VariantChanges = new()
        {
            ["activate"] = "active",
            ["changeIconUrl"] = "iconUrl",
            ["changePartNumber"] = "partNumber",
            ["markAsCe"] = "isCommunicationEndpoint",
            ["rename"] = "name"
        };

        private readonly List<JObject> _variants = new();

        private JObject Variant(string id) => _variants.FirstOrDefault(v => (string)v["id"] == id);

        /// <summary>
        /// The sensors or sensor groups of a variant, as named by the path.
        /// </summary>
        private JArray Parts(Call c) => Variant(c.Args[0])?[c.Args[1] == "sensorgroups" ? "sensorGroups" : c.Args[1]] as JArray;

        private JToken Part(Call c) => Parts(c)?.FirstOrDefault(p => (string)p["id"] == c.Args[2]);

        private void MapProductVariants()
        {
            Map("GET", "products/variants/overview", c => Page(_variants.Where(v => Matches(v, "active", c.Q("isActive")) && Matches(v, "partNumber", c.Q("partNumber"))
                && Matches(v, "name", c.Q("name")) && Matches(v, "isCommunicationEndpoint", c.Q("isCommunicationEndpoint"))).Select(VariantView)));
            Map("POST", "products/variants/jsondef", c => CreateVariant(c.Body));
            Map("GET", "products/variants/*", c => Variant(c.Args[0]));
            Map("DELETE", "products/variants/*", c => Variant(c.Args[0]) is JObject v && _variants.Remove(v) ? new JObject() : null);
            Map("POST", "products/variants/*/*", c => ChangeVariant(c, Variant(c.Args[0])));
            Map("GET", "products/variants/*/translations/*", c => Variant(c.Args[0])?[c.Args[1]]);
            Map("POST", "products/variants/*/translations/*", c => Variant(c.Args[0]) is JObject v ? v[c.Args[1]] = c.Json : null);
            Map("POST", "products/variants/*/*/changeViewOrder", c => Parts(c) is JArray parts ? SetViewOrder(parts, c.Json) : null);
            Map("POST", "products/variants/*/*/*", c => Part(c) is JObject p ? Merge(p, c.Json) : null);
            Map("DELETE", "products/variants/*/*/*", c => Part(c) is JToken p && Parts(c).Remove(p) ? new JObject() : null);
            Map("GET", "products/variants/*/*/*/translations/*", c => Part(c)?[c.Args[3]]);
            Map("POST", "products/variants/*/*/*/translations/*", c => Part(c) is JObject p ? p[c.Args[3]] = c.Json : null);
        }

        /// <summary>
        /// Creates a variant from the ProductVariantContainer JSON stored under the given blob name.
        /// </summary>
        private object CreateVariant(string blobName)
        {
            string json = ReadBlob?.Invoke(blobName);
            if (json == null)
            {
                return new Reply(400, new JObject { ["message"] = "No product variant definition " + blobName });
            }
            var definition = (JObject)JObject.Parse(json)["ProductVariant"];
            if (_variants.Any(v => v["partNumber"].Equals(definition["partNumber"])))
            {
                return new Reply(409);
            }
            var variant = new JObject { ["id"] = NextId(_variants), ["active"] = true, ["sensors"] = new JArray(), ["sensorGroups"] = new JArray() };
            foreach (var property in definition.Properties().Where(p => p.Name != "sensoric"))
            {
                variant[property.Name] = property.Value;
            }
            foreach (var sensoric in definition["sensoric"])
            {
                AddPart(variant[sensoric["sensor"] != null ? "sensors" : "sensorGroups"], sensoric["sensor"] ?? sensoric["sensorGroup"]);
            }
            _variants.Add(variant);
            return new Reply(201, variant);
        }

        private object ChangeVariant(Call c, JObject variant)
        {
            if (variant == null)
            {
                return null;
            }
            switch (c.Args[1])
            {
                case "sensor":
                    return new Reply(201, AddPart(variant["sensors"], c.Json));
                case "sensorgroup":
                    return new Reply(201, AddPart(variant["sensorGroups"], c.Json));
                case "copy":
                    var copy = (JObject)variant.DeepClone();
                    copy["id"] = NextId(_variants);
                    _variants.Add(copy);
                    return new Reply(201, copy);
            }
            if (!VariantChanges.TryGetValue(c.Args[1], out string field))
            {
                return null;
            }
            variant[field] = field == "active" || field == "isCommunicationEndpoint" ? bool.Parse(c.Q(field)) : c.Q(field);
            return variant;
        }

        /// <summary>
        /// A variant as listed, with its first display name as text.
        /// </summary>
        private static JObject VariantView(JObject variant)
        {
            var view = new JObject { ["displayName"] = variant["displayName"]?.FirstOrDefault()?["value"] };
            foreach (var field in new[] { "id", "name", "partNumber", "active", "isCommunicationEndpoint" })
            {
                view[field] = variant[field];
            }
            return view;
        }

        private static JToken AddPart(JToken parts, JToken part)
        {
            part["id"] = NextId(parts);
            ((JArray)parts).Add(part);
            return part;
        }

        private static JToken Merge(JObject part, JToken changes)
        {
            part.Merge(changes, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return part;
        }

        /// <summary>
        /// Orders the parts as the given list of their ids.
        /// </summary>
        private static JToken SetViewOrder(JArray parts, JToken ids)
        {
            foreach (var part in parts)
            {
                part["viewOrder"] = ids.Select(id => (string)id).ToList().IndexOf((string)part["id"]);
            }
            return parts;
        }
    }
}

using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DranoDor.DeviceMenu.Converter
{
    public partial class DeviceMenuEmbeddedConverter
    {
        /// <summary>
        /// Walks the whole object tree: drops the ID, MenuId and Description properties when asked,
        /// and swaps every text id found in the dictionary for its int, both as a value (DeviceName,
        /// Name, Description, ...) and as a property name (the keys of DeviceMenuText.Texts).
        /// </summary>
        private void ChangeChildren(JObject o)
        {
            foreach (JProperty p in o.Properties().ToList())
            {
                Guid key;
                if ((_removeIdProperty && p.Name == "ID") || (_removeMenuIdProperty && p.Name == "MenuId") || (_removeDescription && p.Name == "Description"))
                    p.Remove();
                else if (Guid.TryParse(p.Name, out key) && _dicTextIdInt.ContainsKey(key))
                    p.Replace(new JProperty(_dicTextIdInt[key].ToString(), p.Value));
                else
                    ChangeChildren(p.Value);
            }
        }

        private void ChangeChildren(JToken t)
        {
            if (t is JObject o)
                ChangeChildren(o);
            else if (t is JArray a)
                foreach (JToken child in a.ToList())
                    ChangeChildren(child);
            else if (t.Type == JTokenType.Guid && _dicTextIdInt.ContainsKey((Guid)t))
                t.Replace(_dicTextIdInt[(Guid)t]);
        }
    }
}

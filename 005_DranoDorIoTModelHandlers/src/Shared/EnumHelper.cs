/*
 * Converts between enum members and their Description text in both directions, using reflection.
 * Members without the attribute fall back to their own name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace DranoDor.IoT.ModelHandlers.Shared
{
    public static class EnumHelper
    {
        public static string getDescription(System.Enum en)
        {

            // A value with no named member, such as (DEVICE_COMMAND_TYPES)7, finds no member and
            // comes back as "7".
            var enumInfo = en.GetType().GetMember(en.ToString());

            if (enumInfo != null && enumInfo.Length > 0)
            {
                // typeof(Description) resolves to this namespace's attribute, not
                // System.ComponentModel.DescriptionAttribute.
                var attrs = enumInfo[0].GetCustomAttributes(typeof(Description), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((Description)attrs[0]).Text;
                }
            }

            return en.ToString();
        }

        public static T getValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }

            // The first field whose text matches wins, and the comparison is case-sensitive. A
            // decorated member matches only by its text, so "TELEMETRY" is not found in
            // DEVICE_MESSAGE_TYPES, while "telemetry" is.
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(Description)) is Description attribute)
                {
                    if (attribute.Text == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
                else
                {
                    if (field.Name == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
            }
            // Thrown when no member matches, including for a null description.
            throw new ArgumentException("Not found.", nameof(description));
        }
    }
}

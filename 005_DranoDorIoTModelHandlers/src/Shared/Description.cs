/*
 * Attribute that attaches a text label to an enum member; EnumHelper reads it in both directions.
 */
using System;

namespace DranoDor.IoT.ModelHandlers.Shared
{
    public class Description : Attribute
    {
        public string Text;
        public Description(string text) { 
            Text = text;
        }
    }
}

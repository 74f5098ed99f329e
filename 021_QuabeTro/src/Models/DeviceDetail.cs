/*
 * Describes one editable detail row: title and value, input type, choices or list items, mandatory
 * and changeable flags, and a string callback. The changeable flag defaults to true.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace QuabeTro.Models
{
    public class DeviceDetail
    {
        public Image Image { get; set; }
        public InputType InputType { get; set; }
        public bool IsChangeable { get; set; } = true;
        public string[] Choices { get; set; }
        public IEnumerable ListItems { get; set; }
        public bool IsMandatory { get; set; }
        public string Property { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }

        public Action<string> Callback { get; set; }
    }
}

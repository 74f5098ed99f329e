/*
 * Generic list row with an ID, title, subtitle, two images and a Type held in TargetType.
 */
using System;
using Xamarin.Forms;

namespace QuabeTro.Models
{
    public class ListItemWithIcon
    {
        public string Id { get; set; }
        public ImageSource ImageItem { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public ImageSource Icon { get; set; }
        public Type TargetType { get; set; }
    }
}

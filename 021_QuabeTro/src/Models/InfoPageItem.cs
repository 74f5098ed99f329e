/*
 * One info page row with a title, an icon image and an arrow image.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace QuabeTro.Models
{
    public class InfoPageItem
    {
        public string Title { get; set; }
        public ImageSource Icon { get; set; }
        public ImageSource Arrow { get; set; }

    }
}

/*
 * Plain data holder for one special tile: titles, a display value and a raw value, background
 * colour and a dot index.
 */
using Xamarin.Forms;

namespace QuabeTro.Controls
{
    public class SpecialTileDetails
    {
        public string SubmenuTitle { get; set; }
        public string ParameterTitle { get; set; }
        public string CarouselValue { get; set; }
        public string RawValue { get; set; }
        public Color Background { get; set; }
        public int DotIndexSpecialTile { get; set; }
    }
}

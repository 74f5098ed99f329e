/*
 * Legend settings for a plot with left and right series: titles, show flags and checkbox colors,
 * using System.Drawing colors rather than Xamarin.Forms ones.
 */
using System.Drawing;

namespace QuabeTro.Models
{
    public class PlotModelLegendItem
    {
        public string LegendTitleLeft { get; set; }
        public string LegendTitleRight { get; set; }

        public bool ShowSeriesLeft { get; set; }
        public bool ShowSeriesRight { get; set; }

        public Color CheckBoxColorLeft { get; set; }
        public Color CheckBoxColorRight { get; set; }

        public PlotModelLegendItem()
        {
        }
    }
}

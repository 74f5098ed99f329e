/*
 * Draws column-chart labels as readable durations instead of raw numbers. Each bar value is read
 * as seconds and split into day, hour, minute and second parts. The text is then placed according
 * to the series' LabelPlacement, following the base ColumnSeries rules. SecondsColumnItem is an
 * item type that adds no behaviour.
 */
using System;
using System.Text;
using OxyPlot;
using OxyPlot.Series;

namespace QuabeTro.ViewModels
{
    public class SecondsColumnSeries : ColumnSeries
    {
        public SecondsColumnSeries()
        {

        }

        /// <summary>
        /// Renders a label.
        /// </summary>
        /// <param name="rc">The render context.</param>
        /// <param name="clippingRect">The clipping rectangle.</param>
        /// <param name="rect">The rectangle of the column.</param>
        /// <param name="value">The column value.</param>
        /// <param name="i">The index of the item.</param>
        protected override void RenderLabel(IRenderContext rc, OxyRect clippingRect, OxyRect rect, double value, int i)
        {
            // use item.ToString() to format the current item.
            var text = StringHelper.Format(this.ActualCulture, this.LabelFormatString,
                this.GetItem(this.ValidItemsIndexInversion[i]), value);


            StringBuilder sb = new StringBuilder();
            // The value is read as a number of seconds; for example, 93784 gives 1 day, 2 hours, 3
            // minutes and 4 seconds.
            TimeSpan t = TimeSpan.FromSeconds(value);

            // Zero parts are left out, so 93784 becomes "01d 02h 03m 04s", 120 becomes "02m " with
            // a trailing space, and 0 yields an empty label.
            if (t.Days != 0) sb.AppendFormat("{0:D2}d ", t.Days);
            if (t.Hours != 0) sb.AppendFormat("{0:D2}h ", t.Hours);
            if (t.Minutes != 0) sb.AppendFormat("{0:D2}m ", t.Minutes);
            if (t.Seconds != 0) sb.AppendFormat("{0:D2}s", t.Seconds);

            text = sb.ToString();


            ScreenPoint point;
            VerticalAlignment ver;
            // Inside, Middle and Base anchor the label within the bar. The default case puts it
            // just outside the bar end: below the bar for negative values and above it otherwise.
            switch (LabelPlacement)
            {
                case LabelPlacement.Inside:
                    point = new ScreenPoint((rect.Left + rect.Right) / 2, rect.Top + LabelMargin);
                    ver = VerticalAlignment.Top;
                    break;
                case LabelPlacement.Middle:
                    point = new ScreenPoint((rect.Left + rect.Right) / 2, (rect.Bottom + rect.Top) / 2);
                    ver = VerticalAlignment.Middle;
                    break;
                case LabelPlacement.Base:
                    point = new ScreenPoint((rect.Left + rect.Right) / 2, rect.Bottom - LabelMargin);
                    ver = VerticalAlignment.Bottom;
                    break;
                default:
                    if (value < 0)
                    {
                        point = new ScreenPoint((rect.Left + rect.Right) / 2, rect.Bottom + LabelMargin);
                        ver = VerticalAlignment.Top;
                    }
                    else
                    {
                        point = new ScreenPoint((rect.Left + rect.Right) / 2, rect.Top - LabelMargin);
                        ver = VerticalAlignment.Bottom;
                    }
                    break;
            }

            // The text is clipped to the plot area and centred horizontally on the bar.
            rc.DrawClippedText(clippingRect, point, text, this.ActualTextColor, this.ActualFont, this.ActualFontSize, this.ActualFontWeight,
             0, HorizontalAlignment.Center, ver);
        }
    }
    public class SecondsColumnItem : ColumnItem
    {
        public SecondsColumnItem()
        {

        }
    }
}

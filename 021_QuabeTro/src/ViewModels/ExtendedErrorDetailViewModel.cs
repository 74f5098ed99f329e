/*
 * Turns one logged protocol entry into chart data for a detail page, with the entry's name as the
 * header. For each entry item, its sample values become chart points: the x value is the sample's
 * index, the y value is the sample itself, and the label is the elapsed time written out as text.
 * The chart, styling and maximum-y properties are reactive, so the view is notified when they are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;
using C1.Xamarin.Forms.Chart;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using DranoDor.LorneNix.Standard.Protocol;

namespace QuabeTro.ViewModels
{
    public partial class ExtendedErrorDetailViewModel : BaseViewModel
    {
        public List<ChartSeries> Series;
        private clsProtocolDataEntry _protocolDataEntry;

        [Reactive]
        public partial ChartStyle SeriesStyle { get; set; }

        [Reactive]
        public partial FlexChart Chart { get; set; }

        [Reactive]
        public partial ChartStyle LegendTitleStyle { get; set; }

        [Reactive]
        public partial ChartStyle LegendStyle { get; set; }

        [Reactive]
        public partial ChartStyle ChartAxisStyle { get; set; }

        [Reactive]
        public partial string Header { get; set; }

        [Reactive]
        public partial double MaxYValue { get; set; }

        /// <summary>
        /// One point series per logged quantity of the entry, over the seconds of its samples;
        /// the page shows five series, so missing ones stay empty.
        /// </summary>
        public ExtendedErrorDetailViewModel(clsProtocolDataEntry protocolDataEntry, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("ExtendedErrorDetail", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _protocolDataEntry = protocolDataEntry;
            Header = protocolDataEntry?.Name;
            // A null entry or a null item list falls back to an empty list, so all five series end
            // up with no name and no data source.
            var items = protocolDataEntry?.Entrys ?? new List<clsProtocolEntryItem>();
            Series = new List<ChartSeries>();
            for (int i = 0; i < 5; i++)
            {
                // Items after the fifth are never charted.
                var item = i < items.Count ? items[i] : null;
                // Each label is index times the item's sample time, in seconds; with a sample time
                // of 30, point 5 gets 150 seconds and shows as "02m 30s".
                Series.Add(new ChartSeries
                {
                    SeriesName = item?.Name,
                    Binding = nameof(Values.YValues),
                    ItemsSource = item?.Values?.Select((value, index) => new Values
                    {
                        XValues = index,
                        YValues = value,
                        XValuesFormatted = secondsToHumanReadable(index * item.SampleTime)
                    }).ToList()
                });
            }
        }

        /// <summary>
        /// Only the non-zero parts are written, each as two digits. For example, 3600 gives "01h "
        /// and 90061 gives "01d 01h ", a line break, then "01m 01s". Zero gives an empty string, so
        /// the first point has no label.
        /// </summary>
        private string secondsToHumanReadable(int seconds)
        {
            StringBuilder result = new StringBuilder();
            var ts = TimeSpan.FromSeconds(seconds);

            if (ts.Days != 0)
            {
                result.AppendFormat("{0:D2}d ", ts.Days);
            }
            if (ts.Hours != 0)
            {
                result.AppendFormat("{0:D2}h ", ts.Hours);
            }
            if (ts.Minutes != 0)
            {
                // The break only happens when days are shown, which keeps the label from getting
                // too wide.
                if (ts.Days != 0)
                    result.AppendLine();

                result.AppendFormat("{0:D2}m ", ts.Minutes);
                
            }
            
            if (ts.Seconds != 0)
            {
                result.AppendFormat("{0:D2}s", ts.Seconds);
                
            }
            return result.ToString();
        }
    }
}

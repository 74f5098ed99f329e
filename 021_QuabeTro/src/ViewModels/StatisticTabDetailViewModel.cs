/*
 * Builds the detail view for one operation-data entry. The constructor stores the entry, then
 * derives two things from the entry's item list: a filtered list for the list view and a series of
 * Values points for the chart. It then makes exactly one of the two views visible. MaxYValue is
 * collected while the chart points are built and is then enlarged to leave room above the highest
 * bar.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;

using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;

using QuabeTro.Models;
using QuabeTro.LanguageResources;
using C1.Xamarin.Forms.Chart;
using DranoDor.LorneNix.Standard.OperationData;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// Klasse für die Detailseite einer Statistik
    /// </summary>
    public partial class StatisticTabDetailViewModel : BaseViewModel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        // Anzuzeigende Liste
        [Reactive]
        public partial ObservableCollection<clsOperationDataEntryItem> StatisticDetailList { get; set; }

        /// <summary>
        /// Stellt Entry zur Anzeige bereit
        /// </summary>
        public clsOperationDataEntry Entry { get; private set; }
        private List<string> _yValuesFormatted;
        private List<string> _xValuesFormatted;
        [Reactive]
        public partial List<Values> Data { get; set; }
        [Reactive]
        public partial ChartStyle SeriesStyle { get; set; }

        [Reactive]
        public partial bool ChartViewIsVisible { get; set; }
        [Reactive]
        public partial bool StatisticListVisible { get; set; }

        [Reactive]
        public partial ChartStyle ChartSeriesStyle { get; set; }

        [Reactive]
        public partial string Header { get; set; }

        /// <summary>
        /// Starts at 0 and is only raised, so when no item value is above 0 it stays 0, including
        /// after the 1.1 scaling.
        /// </summary>
        [Reactive]
        public partial double MaxYValue { get; set; }


        /// <summary>
        /// Shows the entry's items as a chart when they hold value ranges, else as a list.
        /// </summary>
        public StatisticTabDetailViewModel(clsOperationDataEntry entry, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.StatisticDetails, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Entry = entry;
            // Data is assigned before the null check. With a null entry the view therefore gets an
            // empty series, while Header and StatisticDetailList stay unset.
            Data = new List<Values>();
            if (entry == null)
            {
                return;
            }
            Header = entry.Description;
            StatisticDetailList = getOperationDataListView(entry.UserData);
            // This call appends to Data, so it relies on the list created above, and it sets
            // MaxYValue as a side effect.
            getOperationDataChartView(entry.UserData);
            // The chart is chosen if any item has a range bound other than 0. NaN bounds also
            // count, because NaN != 0 is true. If every item has RangeOf and RangeUp equal to 0,
            // the list view is shown instead.
            ChartViewIsVisible = entry.UserData.Any(item => item.RangeOf != 0 || item.RangeUp != 0);
            StatisticListVisible = !ChartViewIsVisible;
        }

        /// <summary>
        /// Erstellt eine neue ObservableCollection,
        /// die clsOperationDataEntryItems sind,
        /// welche gültige Statistiken enthalten,
        /// also für die Listenansicht
        /// </summary>
        /// <param name="operationDataEntryItemsList"></param>
        /// <returns></returns>
        private ObservableCollection<clsOperationDataEntryItem> getOperationDataListView(List<clsOperationDataEntryItem> operationDataEntryItemsList)
        {
            ObservableCollection<clsOperationDataEntryItem> output = new ObservableCollection<clsOperationDataEntryItem>();

            // Items keep their original order. Only items whose Value is exactly 0.0 are left out.
            foreach (clsOperationDataEntryItem operationDataEntryItem in operationDataEntryItemsList)
            {
                // Überprüfe jede OperationDataEntryItem
                // auch für leere Listen, gerade bei einer Schnellstatistik nach der Inbetriebnahme
                // möglich. Zeige in Hochgeschwindigkeitsstatistiken nur Bereiche an, in denen laut Hochgeschwindigkeitsstatistik Zeit verbracht wurde

                if (operationDataEntryItem.Value != 0.0)
                {
                    // Only an empty Description triggers the lookup; a null Description does not.
                    if (operationDataEntryItem.Description == "")
                    {
                        // The lookup writes the resolved name back into the item's own
                        // IoTSensorName. That same item object is also referenced by the chart
                        // points, so the change is visible there too.
                        logger.Debug("Statistic Description is missing, searching for IoTSensorname: " + operationDataEntryItem.IoTSensorName);
                        // Description ist leer, daher den Sensornamen über die Ressourcen auflösen

                        operationDataEntryItem.IoTSensorName = Resources[operationDataEntryItem.IoTSensorName];
                    }
                    output.Add(operationDataEntryItem);
                }
            }

            return output;
        }

        /// <summary>
        /// Füllt Data mit den Werten der clsOperationDataEntryItems
        /// und deren formatierten Bereichen,
        /// also für die Diagrammansicht
        /// </summary>
        /// <param name="operationDataEntryItemsList"></param>
        private void getOperationDataChartView(List<clsOperationDataEntryItem> operationDataEntryItemsList)
        {

            // Unlike the list, every item becomes a point here, including zero-value ones. Each
            // point's X is its index in the list.
            for (int i = 0; i < operationDataEntryItemsList.Count(); i++)
            {
                clsOperationDataEntryItem entry = operationDataEntryItemsList[i];
                var range = new StringBuilder();

                
                // 1. bis x
                if (double.IsNaN(entry.RangeOf))
                {
                    // A NaN lower bound gives an open-ended label below the upper bound. For
                    // example, RangeUp 10 and RangeUnit "h" give the LessThan text followed by "10
                    // h". If both bounds are NaN, this branch still wins.
                    range.Append(AppResources.LessThan);
                    range.Append(" ");
                    range.Append(entry.RangeUp);
                    range.Append(" ");
                    range.Append(entry.RangeUnit);
                }
                // x+
                else if (double.IsNaN(entry.RangeUp))
                {
                    // A NaN upper bound gives an open-ended label above the lower bound. For
                    // example, RangeOf 50 gives the GreaterThan text followed by "50" and the
                    // unit.
                    range.Append(AppResources.GreaterThan);
                    range.Append(" ");
                    range.Append(entry.RangeOf);
                    range.Append(" ");
                    range.Append(entry.RangeUnit);
                }
                // von x bis x
                else
                {
                    // With both bounds present the label repeats the unit on each side. For
                    // example, 5 and 10 in "h" give "5 h", the Until text, then "10 h".
                    range.Append(entry.RangeOf);
                    range.Append(" ");
                    range.Append(entry.RangeUnit);
                    range.Append(" ");
                    range.Append(AppResources.Until);
                    range.Append(" ");
                    range.Append(entry.RangeUp);
                    range.Append(" ");
                    range.Append(entry.RangeUnit);
                }
                Values values = new Values();
                values.operationDataEntryItem = entry;
                values.YValues = operationDataEntryItemsList[i].Value; ;
                values.XValues = i;
                values.XValuesFormatted = range.ToString();
                // Tracks the running maximum. For example, values 3, 12 and 7 leave MaxYValue at
                // 12 after the loop.
                if (MaxYValue < operationDataEntryItemsList[i].Value)
                {
                    MaxYValue = operationDataEntryItemsList[i].Value;
                }
                Data.Add(values);

            }
            // Adds 10 % headroom, so the maximum of 12 from the example above becomes 13.2. This
            // runs once, after all items have been seen.
            MaxYValue = MaxYValue * 1.1;
        }
    }

    /// <summary>
    /// One chart point: the source item, its index as X, its value as Y, and the range label built
    /// by getOperationDataChartView. The chart code shown here never sets YValuesFormatted.
    /// </summary>
    public class Values
    {
        public clsOperationDataEntryItem operationDataEntryItem { get; set; }
        public double XValues { get; set; }
        public double YValues { get; set; }

        public string XValuesFormatted { get; set; }
        public string YValuesFormatted { get; set; }
    }
}

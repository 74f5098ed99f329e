/*
 * Shows a view model's statistic series as a FlexChart alongside a list, turning durations in
 * seconds into day, hour, minute and second text. The constructor attaches the chart's data label
 * and tooltip handlers and sets a load animation. On each activation it binds view model
 * properties to the chart, its series, the Y axis and the list; those bindings are disposed on
 * deactivation, and handleDeactivation then runs. The label, tooltip and axis handlers truncate
 * their numeric value to int and pass it through secondsToHumanReadable, choosing one-line or
 * multi-line text.
 */
using System;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ReactiveUI;
using ReactiveUI.XamForms;
using C1.Xamarin.Forms.Chart;
using C1.Xamarin.Forms.Core;
using QuabeTro.Converters;
using QuabeTro.ViewModels;
using System.Text;
using System.Reactive.Disposables;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticTabDetailPage : ReactiveContentPage<StatisticTabDetailViewModel>
    {
        public StatisticTabDetailPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);

            chart.DataLabel.Position = C1.Xamarin.Forms.Chart.ChartLabelPosition.Bottom;
            // Attached in the constructor, these handlers are added once per page instance rather
            // than once per activation.
            chart.DataLabelsLoading += chart_DataLabelsLoading;
            chart.ToolTipLoading += chart_ToolTipLoading;
            chart.IsClippedToBounds = false;
            // Every binding is tied to the activation's disposable, so it lives only while the
            // page is active. Data is bound one way, while the other properties use two-way Bind.
            this.WhenActivated(disposable =>
            {
                
                this.OneWayBind(ViewModel, x => x.Data, x => x.chart.ItemsSource).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.ChartViewIsVisible, x => x.chart.IsVisible).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Header, x => x.chartSeries.SeriesName).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Header, x => x.chart.Header).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.ChartSeriesStyle, x => x.chartSeries.Style).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.MaxYValue, x => x.axisY.Max).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.StatisticListVisible, x => x.StatisticListView.IsVisible).DisposeWith(disposable);

                // Because this is disposed together with the bindings, handleDeactivation runs as
                // part of deactivation.
                Disposable.Create(() =>
                {
                    this.handleDeactivation();
                }).DisposeWith(disposable);
            });
            Animation(chart);
        }

        private void axisY_LabelLoading(object sender, AxisLabelLoadingEventArgs e)
        {
            Label customLabel = new Xamarin.Forms.Label();
            // The int cast drops any fraction, so 90.7 becomes 90 and the label shows "01m 30s".
            customLabel.Text = secondsToHumanReadable((int)e.Value, false, false);
            e.Label = customLabel;
        }

        private void chart_ToolTipLoading(object sender, ChartTooltipLoadingEventArgs e)
        {
            var contentView = new StackLayout();

            contentView.BackgroundColor = Color.Green;
            var customLabel = new Xamarin.Forms.Label();
            // Uses the multi-line format, so a value with hours and minutes is split over two
            // lines in the tooltip.
            customLabel.Text = secondsToHumanReadable((int)e.HitTestInfo.Point.Y, false, false);
            contentView.Children.Add(customLabel);
            e.view = contentView;
        }

        /// <summary>
        /// Each unit is written only when it is nonzero, as two digits with its suffix. For
        /// example, 3725 gives "01h " and then "02m 05s", separated by a line break unless oneLine
        /// is set. With oneLine set, it gives "01h 02m 05s".
        /// </summary>
        private string secondsToHumanReadable(int seconds, bool oneLine, bool showZeros)
        {
            var strBuilder = new StringBuilder();
            TimeSpan t = TimeSpan.FromSeconds(seconds);

            if (t.Days != 0)
            {
                strBuilder.AppendFormat("{0:D2}d ", t.Days);
            }
            if (t.Hours != 0)
            {
                strBuilder.AppendFormat("{0:D2}h ", t.Hours);
            }
            // The line break is added only when a day or hour part is followed by a minute or
            // second part, so a value such as "02h " never ends with an empty line.
            if (t.Hours > 0 || t.Days > 0)
            {
                if (t.Minutes > 0 || t.Seconds > 0)
                {
                    if(!oneLine)
                    strBuilder.AppendLine();
                }
            }
            if (t.Minutes != 0)
            { 
                strBuilder.AppendFormat("{0:D2}m ", t.Minutes);
            }
            if (t.Seconds != 0)
            {
                strBuilder.AppendFormat("{0:D2}s", t.Seconds);
            }
            // Without showZeros, zero seconds produces an empty string; with it, the result is
            // "0s".
            if (showZeros) {
                if (t.Days == 0 && t.Hours == 0 && t.Minutes == 0 && t.Seconds == 0) {
                    strBuilder.AppendFormat("0s");
                }
            }
            return strBuilder.ToString();
        
        }

        private void chart_DataLabelsLoading(object sender, DataLabelLoadingEventArgs e)
        {
            var customLabel = new Xamarin.Forms.Label();
            customLabel.Rotation = 90;
            // The application resources must contain a Color under this key, otherwise the lookup
            // or the cast fails.
            customLabel.TextColor = (Color)Application.Current.Resources["ZAmagenta"];
            customLabel.VerticalTextAlignment = TextAlignment.Center;
            customLabel.HorizontalTextAlignment = TextAlignment.Center;
            customLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            customLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            customLabel.MaxLines = 1;
            // One-line output with zeros shown, because the rotated label is limited to a single
            // line and must not be empty.
            customLabel.Text = secondsToHumanReadable((int)e.DataPoint.DataY, true, true);
            customLabel.LineBreakMode = LineBreakMode.NoWrap;
            customLabel.LineHeight = 25;

            var contentView = new ContentView() { 
                
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 200,
                Margin = 0,
                Padding = 0,
                IsClippedToBounds = false,
                BackgroundColor = Color.Transparent,
            };
            contentView.Content = customLabel;

            e.View = contentView;
        }

        public static void Animation(FlexChart chart)
        {
            // Every load of the chart animates linearly over 3000 ms.
            chart.LoadAnimation = new C1Animation()
            {
                Duration = new TimeSpan(0, 0, 0, 0, 3000),
                Easing = C1Easing.Linear,
            };
        }

        public static void Zoom(FlexChart chart)
        {
            // Adds a behaviour that lets the chart be zoomed along both axes. Because the method
            // is static, it can be applied to any FlexChart.
            chart.Behaviors.Add(new C1.Xamarin.Forms.Chart.Interaction.ZoomBehavior()
            {
                 ZoomMode = C1.Xamarin.Forms.Chart.Interaction.GestureMode.Xy,
            });
        }

        void handleDeactivation()
        {
        }
    }
}

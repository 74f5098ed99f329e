/*
 * Displays a FlexChart with five series whose binding, name and items source stay in two-way sync
 * with the view model's Series list while the page is active. On each activation the page hands
 * its chart control to the view model, binds the series and registers a deactivation hook, and all
 * of these are released together when the page deactivates. The constructor also enables the iOS
 * safe area and sets a load animation and gesture zoom once per page instance.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using C1.Xamarin.Forms.Chart;
using C1.Xamarin.Forms.Core;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtendedErrorDetailPage : ReactiveContentPage<ExtendedErrorDetailViewModel>
    {
        public ExtendedErrorDetailPage()
        {
            // This must run first, because it creates the chart and chartSeries fields that the
            // bindings and the Animation and Zoom calls below use.
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            this.WhenActivated(disposable =>
            {
                // Binding the chart instance to the view model lets the view model reach the FlexChart
                // created by the XAML.
                this.WhenAnyValue(x => x.chart).BindTo(ViewModel, x => x.Chart).DisposeWith(disposable);

                // Series index n maps to chartSeries(n+1), so the view model's Series must hold at
                // least five entries.
                this.Bind(ViewModel, x => x.Series[0].Binding, x => x.chartSeries1.Binding).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[0].SeriesName, x => x.chartSeries1.SeriesName).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[0].ItemsSource, x => x.chartSeries1.ItemsSource).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.Series[1].Binding, x => x.chartSeries2.Binding).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[1].SeriesName, x => x.chartSeries2.SeriesName).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[1].ItemsSource, x => x.chartSeries2.ItemsSource).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.Series[2].Binding, x => x.chartSeries3.Binding).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[2].SeriesName, x => x.chartSeries3.SeriesName).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[2].ItemsSource, x => x.chartSeries3.ItemsSource).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.Series[3].Binding, x => x.chartSeries4.Binding).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[3].SeriesName, x => x.chartSeries4.SeriesName).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[3].ItemsSource, x => x.chartSeries4.ItemsSource).DisposeWith(disposable);

                this.Bind(ViewModel, x => x.Series[4].Binding, x => x.chartSeries5.Binding).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[4].SeriesName, x => x.chartSeries5.SeriesName).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Series[4].ItemsSource, x => x.chartSeries5.ItemsSource).DisposeWith(disposable);

                // Disposing the activation's disposables runs handleDeactivation, after or
                // alongside the binding teardown.
                Disposable.Create(() => handleDeactivation()).DisposeWith(disposable);
            });


            // These run in the constructor rather than on activation, so repeated activations
            // don't stack extra zoom behaviors.
            Animation(chart);
            Zoom(chart);
        }

        public static void Animation(FlexChart chart)
        {
            // TimeSpan(0, 0, 3) is three seconds of linear easing for the chart's load animation.
            var animation = new C1Animation()
            {
                Duration = new TimeSpan(0, 0, 3),
                Easing = C1Easing.Linear
            };
            chart.LoadAnimation = animation;
        }

        public static void Zoom(FlexChart chart)
        {
            var zoom = new C1.Xamarin.Forms.Chart.Interaction.ZoomBehavior()
            {
                ZoomMode = C1.Xamarin.Forms.Chart.Interaction.GestureMode.Both
            };
            // Add appends, so each call to Zoom attaches one more ZoomBehavior to the same chart.
            chart.Behaviors.Add(zoom);
        }

        /// <summary>
        /// Runs on every deactivation; with an empty body it adds nothing beyond the binding
        /// disposal.
        /// </summary>
        private void handleDeactivation()
        {
        }
    }
}

/*
 * Shows a device error log page whose controls are wired to a DeviceErrorLogViewModel through
 * ReactiveUI bindings. Each time the page is activated, it runs the view model's InitCommand once,
 * binds the buttons, text and selectors, and starts a 15-second polling timer. All of these
 * subscriptions are collected in one disposable set, so they end when the page deactivates and are
 * rebuilt on the next activation.
 */
using C1.Xamarin.Forms.Chart;
using Plugin.InputKit.Shared.Controls;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DranoDor.IoT.Gateway.Objects;
using QuabeTro.Controls;
using QuabeTro.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoDor.IoT.Gateway.Messages;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceErrorLogTabPage : ReactiveContentPage<DeviceErrorLogViewModel>, ITabbedPageTab
    {
        public DeviceErrorLogTabPage()
        {
            // The lambda runs on each activation rather than in the constructor, so the named
            // controls created by InitializeComponent already exist when it binds to them.
            this.WhenActivated(disposables =>
            {
                Observable.Return(System.Reactive.Unit.Default)
                    .InvokeCommand(this.ViewModel, vm => vm.InitCommand)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.GetLogCommand, v => v.refresh)
                    .DisposeWith(disposables);
                // Both buttons run the same GetLogCommand, and both are enabled or disabled
                // together by AlowRefresh.
                this.BindCommand(this.ViewModel, vm => vm.GetLogCommand, v => v.get500)
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.ShareIotUplinkCommand, v => v.shareIotUplink)
                    .DisposeWith(disposables);

                this.OneWayBind(this.ViewModel, vm => vm.ErrorLogText, v => v.Error_log.HtmlText)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AlowRefresh, v => v.refresh.IsEnabled)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.AlowRefresh, v => v.get500.IsEnabled)
                    .DisposeWith(disposables);
                // These two bindings are one-way, so changing either picker's selection does not
                // write back to JsonNum or FilterNum.
                this.OneWayBind(this.ViewModel, vm => vm.JsonNum, v => v._pgBinding.SelectedIndex)
                    .DisposeWith(disposables);
                this.OneWayBind(this.ViewModel, vm => vm.FilterNum, v => v._pgBindingSource.SelectedIndex)
                   .DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.FilterData, v => v.errorToFind.Text)
                    .DisposeWith(disposables);
                this.Bind(this.ViewModel, vm => vm.AutoRefresh, v => v.auto_refresh.IsToggled)
                    .DisposeWith(disposables);

                // Ticks arrive on a background scheduler and are moved to the main thread before
                // any controls are read.
                Observable.Interval(TimeSpan.FromSeconds(15))
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(time => {
                        // The toggle is two-way bound to AutoRefresh, so this check follows the
                        // view model's value; if no command is bound, the tick does nothing.
                        if (this.auto_refresh.IsToggled)
                            this.refresh.Command?.Execute(null);
                    })
                    .DisposeWith(disposables);
            });

            this.Title = "ashListParams";
            this.InitializeComponent();
        }
    }
}

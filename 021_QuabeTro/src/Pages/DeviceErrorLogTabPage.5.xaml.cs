/*
 * Shows a device error log. On each activation it binds the filter text both ways, turns FilterOn
 * on when that text is non-empty, fetches the log, fills the list and follows the layout's header
 * name.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
  using DranoDor.IoT.API;
  using static QuabeTro.ViewModels.DeviceErrorLogViewModel;

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class DeviceErrorLogTabPage : ReactiveContentPage<DeviceErrorLogViewModel>, ITabbedPageTab
  {
    public DeviceErrorLogTabPage()
    {
      InitializeComponent();
      CreateGrid();
      this.WhenActivated(d =>
      {
        handleViewModel();

        d(this.Bind(ViewModel, vm => vm.Filter, v => v.filter.Text));

        d(this.OneWayBind(ViewModel, vm => vm.Filter,
          v => v.FilterOn.On, f => !string.IsNullOrEmpty(f)));

        // Execute returns a cold observable, so the fetch only runs once Subscribe is called, and
        // passing it to d stops it when the page deactivates.
        d(ViewModel.GetLogForIpAddress.Execute()
        .Subscribe());

        this.OneWayBind(ViewModel, vm => vm.DevErrorLog, v => v.ListLogging.ItemsSource);

        d(ViewModel.DeviceSettings.Layout.WhenAnyValue(l => l.HeaderName).BindTo(this, v => v.HeaderName));
      });
    }
  }
}

/*
 * Wires the notification settings screen to its view model with ReactiveUI bindings once the page
 * is activated. The switch, hub name entry, connection string editor and hub picker selection are
 * two-way bound. The extended settings visibility and the picker's items are one-way bound. The
 * two buttons run the register and unregister commands, and a change of picker index runs a
 * further command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Disposables;
using ReactiveUI.XamForms;
using QuabeTro.ViewModels;
using ReactiveUI;
using QuabeTro.LanguageResources;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : ReactiveContentPage<NotificationSettingsViewModel>
    {
        public NotificationSettingsPage()
        {
            InitializeComponent();
            // The block runs on each activation of the page, so the label text and all bindings
            // are set up again every time.
            this.WhenActivated(disposables =>
            {
                NotificationLabel.Text = AppResources.NotificationsDescription;

                // This is a two-way binding, so toggling the switch writes NotificationsEnabled
                // back to the view model.
                this.Bind(ViewModel,
                      vm => vm.NotificationsEnabled,
                      v => v.NotificationSwitch.IsToggled);

                this.OneWayBind(ViewModel,
                   vm => vm.ExtendedOptionsEnabled,
                   v => v.ExtendedNotificationSettings.IsVisible);

                this.Bind(ViewModel,
                    vm => vm.NotificationHubName,
                    v => v.EntryNotificationHubName.Text);

                this.Bind(ViewModel,
                    vm => vm.ConnectionString,
                    v => v.EditorConnectionString.Text);

                // Enabled state comes from the view model, which decides when these inputs can be
                // edited.
                this.Bind(ViewModel,
                    vm => vm.IsEditorConnectionStringEnabled,
                    v => v.EditorConnectionString.IsEnabled);

                this.Bind(ViewModel,
                    vm => vm.IsEntryNotificationHubEnabled,
                    v => v.EntryNotificationHubName.IsEnabled);

                this.OneWayBind(ViewModel,
                    vm => vm.HubPickerItems,
                    v => v.HubPicker.ItemsSource);

                this.Bind(ViewModel,
                   vm => vm.SelectedItem,
                   v => v.HubPicker.SelectedItem);

                this.BindCommand(ViewModel,
                    vm => vm.RegisterForRemoteNotificationsCommand, v => v.ButtonRegister);
                this.BindCommand(ViewModel,
                    vm => vm.UnregisterRemoteNotificationsCommand, v => v.ButtonUnregister);

                // Each SelectedIndexChanged event is passed as the command parameter, and the
                // subscription ends with the activation's disposables.
                this.HubPicker.Events().SelectedIndexChanged
                      .InvokeCommand(ViewModel.SelectedIndexChangedCommand)
                      .DisposeWith(disposables);

            });
        }
    }
}

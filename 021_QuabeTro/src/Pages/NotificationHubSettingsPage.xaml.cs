/*
 * Connects the notification hub settings page's controls to its view model each time the page is
 * activated. Text fields, enabled flags and the hub picker's selection are bound both ways, and
 * the picker's item list flows one way from the view model. Two buttons run view model commands,
 * and a picker selection change also runs a command.
 */
using System;
using System.Reactive;
using System.Runtime.CompilerServices;

using ReactiveUI;
using ReactiveUI.XamForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHubSettingsPage : ReactiveContentPage<NotificationHubSettingsViewModel>
    {
        public NotificationHubSettingsPage()
        {
            InitializeComponent();
            // The block runs on every activation of the page, so the bindings are set up again
            // each time it is shown.
            this.WhenActivated((Action<IDisposable> disposables) =>
            {
                // Two-way bindings: text typed into these fields reaches the view model.
                this.Bind(ViewModel, vm => vm.NotificationHubName, v => v.EntryNotificationHubName.Text);
                this.Bind(ViewModel, vm => vm.ConnectionString, v => v.EditorConnectionString.Text);
                // Enabled flags are bound as well, so the view model decides when these fields can
                // be edited.
                this.Bind(ViewModel, vm => vm.IsEditorConnectionStringEnabled, v => v.EditorConnectionString.IsEnabled);
                this.Bind(ViewModel, vm => vm.IsEntryNotificationHubEnabled, v => v.EntryNotificationHubName.IsEnabled);
                this.OneWayBind(ViewModel, vm => vm.HubPickerItems, v => v.HubPicker.ItemsSource);
                this.BindCommand(ViewModel, vm => vm.RegisterForRemoteNotificationsCommand, v => v.ButtonRegister);
                this.BindCommand(ViewModel, vm => vm.UnregisterRemoteNotificationsCommand, v => v.ButtonUnregister);
                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.HubPicker.SelectedItem);
                // Each picker selection change runs the view model's command. The subscription is
                // passed to disposables, so it ends when the page is deactivated.
                disposables(HubPicker.Events().SelectedIndexChanged.InvokeCommand(ViewModel.SelectedIndexChangedCommand));
            });
        }
    }
}

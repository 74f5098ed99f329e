/*
 * Connects the notification history page to its view model each time the page activates: one-way
 * bindings feed the notification list, the empty-list label text and the delete button's enabled
 * state into controls, and tapped rows run a selection command.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHistoryPage
    {
        public NotificationHistoryPage()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(this.ViewModel, vm => vm.Notifications, v => v.NotificationsListView.ItemsSource);

                this.OneWayBind(this.ViewModel, vm => vm.ListIsEmptyLabel, v => v.ListIsEmptyLabel.Text);

                this.OneWayBind(this.ViewModel, vm => vm.DeleteButtonEnabled,
                    v => v.deleteToolbarButton.IsEnabled);

                // The tapped item is read as a cell view model and its notification becomes the
                // command parameter; the subscription ends when the activation's disposable is
                // disposed.
                this.NotificationsListView
                    .Events()
                    .ItemTapped
                    .Select(x => (x.Item as NotificationCellViewModel).Notification)
                    .InvokeCommand(this.ViewModel.NotificationItemSelectedCommand)
                    .DisposeWith(disposable);
            });
        }
    }
}

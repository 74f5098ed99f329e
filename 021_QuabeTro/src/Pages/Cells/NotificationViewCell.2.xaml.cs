/*
 * Displays one notification in a list cell by one-way binding its view model's type, read state,
 * title, description and sent time onto named XAML elements. Bindings are created inside the
 * activation block, so they exist only while the cell is active. A separate subscription, made
 * once in the constructor, passes each non-null view model to PopulateFromViewModel.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

using ReactiveUI;
using ReactiveUI.XamForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationViewCell : ReactiveViewCell<NotificationCellViewModel>
    {
        public NotificationViewCell()
            : base()
        {
            InitializeComponent();

            // Everything added to disposables is released when the cell deactivates, so a
            // deactivated cell keeps no subscriptions to a view model.
            this.WhenActivated(
                disposables =>
                {
                    // Any NotificationType value not listed falls to the discard arm and gets the
                    // same blue as Info.
                    this.OneWayBind(
                        this.ViewModel,
                        x => x.NotificationType,
                        x => x.NotificationTypeBar.Color,
                        type => type switch
                        {
                            NotificationType.Error => Color.Red,
                            NotificationType.Warning => Color.Yellow,
                            NotificationType.Info => Color.Blue,
                            _ => Color.Blue
                        })
                        .DisposeWith(disposables);

                    // Unread notifications get the light hex background and read ones turn dim
                    // gray, so read items stand out as darker.
                    this.OneWayBind(
                        this.ViewModel,
                        x => x.Read,
                        x => x.CellFrame.BackgroundColor,
                        read => !read ? Color.FromHex("#f5f7fb") : Color.DimGray)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                        this.ViewModel,
                        x => x.Title,
                        x => x.Title.Text)
                        .DisposeWith(disposables);

                    this.OneWayBind(
                        this.ViewModel,
                        x => x.Description,
                        x => x.Description.Text)
                        .DisposeWith(disposables);

                    // SentTime feeds two labels; this one uses the full month name, a two-digit
                    // day and a four-digit year.
                    this.OneWayBind(
                        this.ViewModel,
                        x => x.SentTime,
                        x => x.SentDate.Text,
                        dateTime =>
                        {
                            var format = "MMMM dd, yyyy";
                            return dateTime.ToString(format);
                        })
                        .DisposeWith(disposables);

                    this.OneWayBind(
                        this.ViewModel,
                        x => x.SentTime,
                        x => x.SentTime.Text,
                        dateTime =>
                        {
                            // HH is the 24-hour clock, so a quarter past two in the afternoon
                            // shows as 14:15:00.
                            var format = "HH:mm:ss";
                            return dateTime.ToString(format);
                        })
                        .DisposeWith(disposables);
                });

            // The Where filter means PopulateFromViewModel never receives null, including when a
            // cell's view model is cleared.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Do(PopulateFromViewModel)
                .Subscribe();
        }

        private void PopulateFromViewModel(NotificationCellViewModel viewModel)
        {
        }
    }
}

/*
 * Shows a statistic row: while active, the view model's group type fills the left label and its
 * icon fills the image, and each non-null view model assignment also sets a fixed icon.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticViewCell : ReactiveViewCell<StatisticCellViewModel>
    {
        public StatisticViewCell()
        {
            InitializeComponent();

            // These bindings exist only while the cell is activated and are disposed on
            // deactivation.
            this.WhenActivated(disposables => {
                this.OneWayBind(ViewModel, x => x.UserDataGroupType, x => x.labelLeft.Text).DisposeWith(disposables);
                this.OneWayBind(ViewModel, x => x.ImageSourceIcon, x => x.ImageIcon.Source).DisposeWith(disposables);
            });

            // This subscription is not tied to activation, so it fires on every non-null view
            // model assignment.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null).Do(PopulateFromViewModel).Subscribe();
        }

        void PopulateFromViewModel(StatisticCellViewModel viewModel)
        {
            // The icon binding also writes this property, so whichever runs last wins.
            ImageIcon.Source = "list_blue.png";
        }
    }
}

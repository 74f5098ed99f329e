/*
 * Shows a main-menu entry by keeping the cell's title label in sync with its view model's Title
 * while the cell is active, and copying the view model's icon into the image each time a view
 * model is assigned.
 */
using System;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuCell
    {
        public MainMenuCell()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Two-way binding, undone when the cell deactivates.
                this.Bind(ViewModel, x => x.Title, x => x.TitleLabel.Text).DisposeWith(disposables);
            });

            // Null view models are skipped, and the icon is read only once per assignment, so
            // later Icon changes are not shown.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Do(PopulateFromViewModel)
                .Subscribe();
        }

        private void PopulateFromViewModel(MainMenuCellViewModel viewModel)
        {
            IconImage.Source = viewModel.Icon;
        }
    }
}

/*
 * Binds the profile page to its ProfileViewModel while the page is active: the title both ways,
 * the profile list one way, and list taps to the view model's selection command.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using ReactiveUI;
using QuabeTro.ViewModels;
using QuabeTro.Models;

namespace QuabeTro.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ReactiveContentPage<ProfileViewModel> {
		private IDisposable _listViewItemTapped = null;
		public ProfilePage() {
			InitializeComponent();

			// Sets the back button title to empty on pages pushed from this one.
			NavigationPage.SetBackButtonTitle(this, String.Empty);

			this.WhenActivated(disposables => {
				this.Bind(ViewModel, vm => vm.Title, v => v.Title).DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.ProfileData, v => v.ListViewProfile.ItemsSource).DisposeWith(disposables);
				// Any tapped item that is not a ListItemWithIcon reaches the command as null.
				_listViewItemTapped = ListViewProfile.Events().ItemTapped
									.Select(args => args.Item as ListItemWithIcon)
									.InvokeCommand(ViewModel.ListItemSelectedCommand)
									.DisposeWith(disposables);

				Disposable.Create(() => {
					this._listViewItemTapped.Dispose();
				});
			});
		}
	}
}

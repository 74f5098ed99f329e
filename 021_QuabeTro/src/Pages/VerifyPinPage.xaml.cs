/*
 * Shows a PIN check page, running its view model's PIN-completed command from the OK button or
 * from the entry's Completed event, and showing the encryption switch area only when the view
 * model says so. When hidden, it awaits the view model's disappearing hook.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.XamForms;
using QuabeTro.Behaviors;
using QuabeTro.Controls;
using QuabeTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyPinPage : ReactiveContentPage<VerifyPinViewModel>
    {
        public VerifyPinPage()
        {
            InitializeComponent();

            // Everything registered here is disposed on deactivation, so bindings don't pile up
            // when the page reappears.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.IsEncryptionSwitchVisible, v => v.EncryptionSwitchStackLayout.IsVisible).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.pinEntryCompletedCommand, v => v.OkButton).DisposeWith(disposables);
                PinEntry.Events().Completed.InvokeCommand(ViewModel.pinEntryCompletedCommand).DisposeWith(disposables);
            });
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // The page can disappear without a view model assigned, and then there is nothing to
            // notify.
            if (ViewModel != null)
            {
                await ViewModel.onDisappearingAsync();
            }
        }
    }
}

namespace QuabeTro.Pages
{
    using System;
    using Acr.UserDialogs;
    using MvvmHelpers;
    using ReactiveUI;
    using ReactiveUI.XamForms;
    using Rg.Plugins.Popup.Services;
    using Splat;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using QuabeTro.ViewModels;
    using QuabeTro.Pages;

    public partial class MainPage : ReactiveMasterDetailPage<MainViewModel>
    {
        /// <summary>
        /// Set on every activation; each later activation overwrites it, and the subscription it
        /// holds is also disposed with the activation's disposables.
        /// </summary>
        IDisposable _listViewItemTapped;

        /// <summary>
        /// Gets a value indicating whether this instance is activated.
        /// </summary>
        /// <value><c>true</c> if this instance is activated; otherwise, <c>false</c>.</value>
        public bool IsActivated { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:QuabeTro.Pages.MainPage"/> class.
        /// </summary>
        /// <param name="viewModel">View model.</param>
        public MainPage(MainViewModel viewModel)
        {
            ViewModel = viewModel;

            InitializeComponent();

            ViewHost.PoppedToRoot += ViewHost_PoppedToRoot;

            // See https://forums.xamarin.com/discussion/83568/xamarin-forms-2-3-3-regressions-broken-master-page-icon-image-on-ios-11
            if (Device.RuntimePlatform == "iOS")
                Master.IconImageSource = (FileImageSource)FileImageSource.FromFile("hamburger_icon.png");
        

            // Runs on every activation, so bindings and subscriptions are rebuilt each time and
            // released through the disposable when the page deactivates.
            this.WhenActivated((CompositeDisposable disposable) => {
            
                // Guards one-time work; activation can repeat, but the notice check should run
                // only on the first.
                if (IsActivated == false)
                {
                    IsActivated = true;

                    // The notice is shown only while no "Initialized" key exists in the persisted
                    // application properties.
                    if (!Application.Current.Properties.ContainsKey("Initialized"))
                    {
                        // Pushing a popup is deferred to the main thread so it happens after
                        // activation completes.
                        Device.BeginInvokeOnMainThread(async () => {
                            await PopupNavigation.Instance.PushAsync(new DataProtectionPopupPage(), true).ConfigureAwait(false);
                        });
                    }
                }

                // Side menu
                this.OneWayBind(ViewModel, vm => vm.MainMenuItems, v => v.MenuListView.ItemsSource)
                .DisposeWith(disposable);

                _listViewItemTapped =
                 // This is an Observable.FromEventPattern off ListView's
                 // ItemTapped event. It will automatically Dispose of the
                 // Event Handler when the last subscriber Disposes of the
                 // subscription.
                 MenuListView.Events().ItemTapped
                     // First thing to do is to turn the `EventArgs` into the
                     // thing it was poking out - in this case it's a property
                     // named "Item", which is the Model that was tapped
                     .Select(args => args.Item as MainMenuCellViewModel)
                     .InvokeCommand(ViewModel.MainMenuSelectedCommand)
                     .DisposeWith(disposable);

                    // Closes the side menu once a section is picked; null selections are skipped
                    // so clearing the selection does not close it.
                    this.WhenAnyValue(x => x.ViewModel.SelectedMainMenuItem)
                    .Where(x => x != null)
                    .Subscribe(_ => {
                        this.MenuListView.SelectedItem = null;
                        if (this.CanChangeIsPresented)
                            this.IsPresented = false;})
                    .DisposeWith(disposable);


                // Two-way, so opening the menu by swipe or hamburger also updates the view model;
                // in split mode the page keeps its value, as IsPresented can't change there.
                this.Bind(ViewModel, vm => vm.IsPresented, v => v.IsPresented,
                    isPresented => this.CanChangeIsPresented ? isPresented : this.IsPresented, isPresented => isPresented);

            });

            // Keeps the menu beside the content in portrait, not just in landscape.
            MasterBehavior = MasterBehavior.SplitOnPortrait;
        }


        void ViewHost_PoppedToRoot(object sender, NavigationEventArgs e)
        {
            Master.IconImageSource = (FileImageSource)FileImageSource.FromFile("hamburger_icon.png");
        }


        /// <summary>
        /// async void: exceptions from the handler are not returned to the caller.
        /// </summary>
        public async void RemoteMessageRecieved(RemoteNotification remoteNotification)
        {
            var vm = ViewModel;
            if (vm != null)
                await vm.RemoteMessageReceivedAsync(remoteNotification);
        }
    }
}

/*
 * Registers the app's views, view models and services with Splat's global locator so that
 * ReactiveUI and the rest of the app can resolve them by type. The constructor runs three
 * registration passes: view models, views, then services. Views are registered as the IViewFor<T>
 * of their view model, which is how ReactiveUI's view locator pairs a page or cell with a view
 * model. View models and pages get transient factories, so each resolve builds a new object.
 * Services are lazy singletons, built once on first resolve and then shared.
 */
using NLog;
using Splat;
using Splat.NLog;
using System.Linq.Expressions;
using DranoDor.IoT.API;
using QuabeTro.Pages;
using QuabeTro.Pages.Cells;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.ViewModels;

namespace QuabeTro
{
    public class AppBootstrapper
    {
        /// <summary>
        /// Registration only stores factories and builds no objects, so the three passes can run in
        /// any order without any dependency being created early. Calling the constructor a second
        /// time adds duplicate view and view-model entries; a single-service lookup then returns
        /// the newest one, which is built the same way.
        /// </summary>
        public AppBootstrapper()
        {
            // View models go first, but nothing is built here; a view model's factory runs only
            // when something resolves it after the constructor returns.
            registerViewModels();
            registerViews();
            registerServices();
        }

        /// <summary>
        /// Static, so every instance shares it; GetCurrentClassLogger names the logger after this
        /// class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps each view model type to the page or cell that displays it. ReactiveUI's view
        /// locator asks for IViewFor&lt;T&gt; with the view model's type T. Because Register
        /// creates a transient, every lookup builds a fresh page. A view model with no entry here
        /// has no view to resolve.
        /// </summary>
        private void registerViews()
        {
            // The tabbed device page and the five tab pages below it are registered separately, so
            // each tab's view model resolves its own page.
            Locator.CurrentMutable.Register(() => { return new TabbedDevicePage(); }, typeof(ReactiveUI.IViewFor<TabbedDeviceViewModel>));

            Locator.CurrentMutable.Register(() => { return new DashboardTabPage(); }, typeof(ReactiveUI.IViewFor<DashboardViewModel>));
            Locator.CurrentMutable.Register(() => { return new AnalyzeTabPage(); }, typeof(ReactiveUI.IViewFor<AnalyzeTabViewModel>));
            Locator.CurrentMutable.Register(() => { return new StatisticTabPage(); }, typeof(ReactiveUI.IViewFor<StatisticTabViewModel>));
            Locator.CurrentMutable.Register(() => { return new DeviceErrorLogTabPage(); }, typeof(ReactiveUI.IViewFor<DeviceErrorLogViewModel>));
            Locator.CurrentMutable.Register(() => { return new ParameterTabPage(); }, typeof(ReactiveUI.IViewFor<ParameterTabViewModel>));

            Locator.CurrentMutable.Register(() => { return new HomePage(); }, typeof(ReactiveUI.IViewFor<HomeViewModel>));
            Locator.CurrentMutable.Register(() => { return new MyDevicesPage(); }, typeof(ReactiveUI.IViewFor<MyDevicesViewModel>));
            Locator.CurrentMutable.Register(() => { return new AppSettingsPage(); }, typeof(ReactiveUI.IViewFor<AppSettingsViewModel>));
            Locator.CurrentMutable.Register(() => { return new LoginPage(); }, typeof(ReactiveUI.IViewFor<LoginViewModel>));
            Locator.CurrentMutable.Register(() => { return new ProfilePage(); }, typeof(ReactiveUI.IViewFor<ProfileViewModel>));
            Locator.CurrentMutable.Register(() => { return new PersonalDataPage(); }, typeof(ReactiveUI.IViewFor<PersonalDataViewModel>));
            Locator.CurrentMutable.Register(() => { return new OrganisationPage(); }, typeof(ReactiveUI.IViewFor<OrganisationViewModel>));
            Locator.CurrentMutable.Register(() => { return new GatewayBasicSettingsPage(); }, typeof(ReactiveUI.IViewFor<GatewayBasicSettingsViewModel>));
            Locator.CurrentMutable.Register(() => { return new GatewayConnectedDevicesPage(); }, typeof(ReactiveUI.IViewFor<GatewayConnectedDevicesViewModel>));
            Locator.CurrentMutable.Register(() => { return new GatewayDirectDeviceConfigPage(); }, typeof(ReactiveUI.IViewFor<GatewayDirectDeviceConfigViewModel>));
            Locator.CurrentMutable.Register(() => { return new IoTDeviceGeneralSettingsPage(); }, typeof(ReactiveUI.IViewFor<IoTDeviceGeneralSettingsViewModel>));
            Locator.CurrentMutable.Register(() => { return new GatewayAddDevicePage(); }, typeof(ReactiveUI.IViewFor<GatewayAddDeviceViewModel>));
            Locator.CurrentMutable.Register(() => { return new DeviceLocationPage(); }, typeof(ReactiveUI.IViewFor<DeviceLocationViewModel>));
            Locator.CurrentMutable.Register(() => { return new AboutPopupPage(); }, typeof(ReactiveUI.IViewFor<AboutPopupViewModel>));
            Locator.CurrentMutable.Register(() => { return new DataProtectionPopupPage(); }, typeof(ReactiveUI.IViewFor<DataProtectionPopupViewModel>));
            Locator.CurrentMutable.Register(() => { return new ChooseConnectionTypePopupPage(); }, typeof(ReactiveUI.IViewFor<ChooseConnectionTypeViewModel>));
            Locator.CurrentMutable.Register(() => { return new ManualPage(); }, typeof(ReactiveUI.IViewFor<ManualViewModel>));
            Locator.CurrentMutable.Register(() => { return new ManualWebViewPage(); }, typeof(ReactiveUI.IViewFor<ManualWebViewViewModel>));
            Locator.CurrentMutable.Register(() => { return new TermsOfUsePage(); }, typeof(ReactiveUI.IViewFor<TermsOfUseViewModel>));
            Locator.CurrentMutable.Register(() => { return new LanguageChangePage(); }, typeof(ReactiveUI.IViewFor<LanguageChangeViewModel>));
            Locator.CurrentMutable.Register(() => { return new LicensesPage(); }, typeof(ReactiveUI.IViewFor<LicensesViewModel>));
            Locator.CurrentMutable.Register(() => { return new ChangeMetricsPage(); }, typeof(ReactiveUI.IViewFor<ChangeMetricsViewModel>));
            Locator.CurrentMutable.Register(() => { return new NotificationSettingsPage(); }, typeof(ReactiveUI.IViewFor<NotificationSettingsViewModel>));
            Locator.CurrentMutable.Register(() => { return new NotificationHistoryPage(); }, typeof(ReactiveUI.IViewFor<NotificationHistoryViewModel>));
            Locator.CurrentMutable.Register(() => { return new DeviceListPage(); }, typeof(ReactiveUI.IViewFor<DeviceListViewModel>));
            Locator.CurrentMutable.Register(() => { return new ParameterChangePage(); }, typeof(ReactiveUI.IViewFor<ParameterChangeViewModel>));
            Locator.CurrentMutable.Register(() => { return new GraphPage(); }, typeof(ReactiveUI.IViewFor<GraphViewModel>));
            Locator.CurrentMutable.Register(() => { return new DeviceSettingsPage(); }, typeof(ReactiveUI.IViewFor<DeviceSettingsViewModel>));
            Locator.CurrentMutable.Register(() => { return new ScanBarcodePage(); }, typeof(ReactiveUI.IViewFor<ScanBarcodeViewModel>));
            Locator.CurrentMutable.Register(() => { return new VerifyPinPage(); }, typeof(ReactiveUI.IViewFor<VerifyPinViewModel>));
            Locator.CurrentMutable.Register(() => { return new MbMasterMgmtPage(); }, typeof(ReactiveUI.IViewFor<MbMasterMgmtViewModel>));
            Locator.CurrentMutable.Register(() => { return new LoadedParameterMenuPage(); }, typeof(ReactiveUI.IViewFor<LoadedParameterMenuViewModel>));
            Locator.CurrentMutable.Register(() => { return new LoadedParameterSettingsPage(); }, typeof(ReactiveUI.IViewFor<LoadedParameterSettingsViewModel>));
            Locator.CurrentMutable.Register(() => { return new ParameterSaveAndLoadPage(); }, typeof(ReactiveUI.IViewFor<ParameterSaveAndLoadViewModel>));
            Locator.CurrentMutable.Register(() => { return new PINentryPage(); }, typeof(ReactiveUI.IViewFor<PINentryViewModel>));
            Locator.CurrentMutable.Register(() => { return new StatisticTabDetailPage(); }, typeof(ReactiveUI.IViewFor<StatisticTabDetailViewModel>));
            Locator.CurrentMutable.Register(() => { return new ExtendedErrorDetailPage(); }, typeof(ReactiveUI.IViewFor<ExtendedErrorDetailViewModel>));


            // CELL VIEW REGISTRATION
            Locator.CurrentMutable.Register(() => { return new MainMenuCell(); }, typeof(ReactiveUI.IViewFor<MainMenuCellViewModel>));
            Locator.CurrentMutable.Register(() => { return new BelteMexCellView(); }, typeof(ReactiveUI.IViewFor<BelteMexCellViewModel>));
            // Both cell views are registered for IViewFor<BelteMexCellViewModel>. With Splat's
            // Register, a single-service lookup returns the last registration, so this Wi-Fi cell
            // is what a plain resolve yields; the Bluetooth-style cell above is reachable only
            // through GetServices.
            Locator.CurrentMutable.Register(() => { return new ZAwiFiDeviceCellView(); }, typeof(ReactiveUI.IViewFor<BelteMexCellViewModel>));
            // Cell views are registered the same way as pages, so a list that resolves a cell for
            // an item's view model gets a new cell for each lookup.
            Locator.CurrentMutable.Register(() => { return new ExtendedErrorLogCellView(); }, typeof(ReactiveUI.IViewFor<ExtendedErrorLogCellViewModel>));
            Locator.CurrentMutable.Register(() => { return new NotificationViewCell(); }, typeof(ReactiveUI.IViewFor<NotificationCellViewModel>));
            Locator.CurrentMutable.Register(() => { return new IoTDeviceDetailsCell(); }, typeof(ReactiveUI.IViewFor<IoTDeviceDetailsCellViewModel>));
            // Although it is in the cell group, this entry registers a page for its view model in
            // the same way as the pages above.
            Locator.CurrentMutable.Register(() => { return new GatewaySelectionPage(); }, typeof(ReactiveUI.IViewFor<GatewaySelectionViewModel>));
        }


        /// <summary>
        /// Public, so it can be called apart from the constructor; the HasRegistration guard below
        /// keeps a second call from replacing the user database entry, but the other entries get
        /// re-registered.
        /// </summary>
        public void registerServices()
        {
            // Routes Splat's own logging to NLog, so log output from Splat and ReactiveUI goes
            // through the NLog configuration.
            Locator.CurrentMutable.UseNLogWithWrappingFullLogger();
            // Registered under its concrete type, so callers must resolve ZaCloudClient itself;
            // the client is built on first resolve and that same instance is returned after that.
            Locator.CurrentMutable.RegisterLazySingleton(() => new ZaCloudClient(), typeof(ZaCloudClient));
            // A LiteDBService<User> registered before this point is kept and this default is
            // skipped. For example, an entry registered before the constructor runs wins over
            // UserLiteDBService.
            if (!Locator.CurrentMutable.HasRegistration(typeof(LiteDBService<QuabeTro.Models.User>)))
            {
                // Registered under the generic base type, so consumers ask for LiteDBService<User>
                // and get this subclass.
                Locator.CurrentMutable.RegisterLazySingleton(() => new UserLiteDBService(), typeof(LiteDBService<QuabeTro.Models.User>));
            }
            // The devices database of earlier versions, read once by the start's migration.
            Locator.CurrentMutable.RegisterLazySingleton(() => new BelteMexLiteDBService(), typeof(LiteDBService<QuabeTro.Models.IBelteMex>));
            // Registered under the interface, so only lookups of IIdentityService find it; a
            // lookup of the concrete IdentityService type finds nothing here.
            Locator.CurrentMutable.RegisterLazySingleton(() => new IdentityService(), typeof(IIdentityService));
        }

        /// <summary>
        /// Each factory passes null for every reference argument and builds a new view model on
        /// every resolve. Most view models are registered under their own concrete type, so a
        /// caller resolves them by that type.
        /// </summary>
        public void registerViewModels()
        {
            // CreateMainMenuViewModel builds the same object directly without going through this
            // entry.
            Locator.CurrentMutable.Register(() => new MainViewModel(null, null, null), typeof(MainViewModel));

            Locator.CurrentMutable.Register(() => new ManualViewModel(null, null, null), typeof(ManualViewModel));
            Locator.CurrentMutable.Register(() => new AboutPopupViewModel(null, null, null), typeof(AboutPopupViewModel));
            Locator.CurrentMutable.Register(() => new DataProtectionPopupViewModel(null, null, null), typeof(DataProtectionPopupViewModel));
            Locator.CurrentMutable.Register(() => new ParameterSaveAndLoadViewModel(null, null, null, null), typeof(ParameterSaveAndLoadViewModel));
            Locator.CurrentMutable.Register(() => new LoadedParameterSettingsViewModel(null, null, null, null, null), typeof(LoadedParameterSettingsViewModel));
            Locator.CurrentMutable.Register(() => new TermsOfUseViewModel(null, null, null), typeof(TermsOfUseViewModel));
            Locator.CurrentMutable.Register(() => new ManualWebViewViewModel(null, null, null, null), typeof(ManualWebViewViewModel));
            Locator.CurrentMutable.Register(() => new GraphViewModel(null, null, null, null), typeof(GraphViewModel));
            Locator.CurrentMutable.Register(() => new DeviceListViewModel(null, null, null), typeof(DeviceListViewModel));
            // This is the only factory that passes a non-null argument: it passes
            // ConnectionTechnology.Bluetooth as the second argument, so every
            // DeviceSettingsViewModel resolved from the locator is created with that value.
            Locator.CurrentMutable.Register(() => new DeviceSettingsViewModel(null, QuabeTro.Models.ConnectionTechnology.Bluetooth, null, null, null), typeof(DeviceSettingsViewModel));
            Locator.CurrentMutable.Register(() => new LanguageChangeViewModel(null, null, null), typeof(LanguageChangeViewModel));
            Locator.CurrentMutable.Register(() => new LicensesViewModel(null, null, null), typeof(LicensesViewModel));
            Locator.CurrentMutable.Register(() => new ChangeMetricsViewModel(null, null, null), typeof(ChangeMetricsViewModel));
            Locator.CurrentMutable.Register(() => new StatisticTabDetailViewModel(null, null, null, null), typeof(StatisticTabDetailViewModel));
            // ExtendedErrorDetailViewModel takes a single argument, unlike the others, which take
            // three to five.
            Locator.CurrentMutable.Register(() => new ExtendedErrorDetailViewModel(null), typeof(ExtendedErrorDetailViewModel));
            Locator.CurrentMutable.Register(() => new MbMasterMgmtViewModel(null, null, null, null), typeof(MbMasterMgmtViewModel));


            // These three are registered under IRoutableViewModel with a contract equal to the
            // type's full name. A caller must ask for IRoutableViewModel with that exact string,
            // for example typeof(HomeViewModel).FullName. A lookup by the concrete type
            // HomeViewModel, or one with no contract, does not find them.
            Locator.CurrentMutable.Register(() => new HomeViewModel(null, null, null), typeof(ReactiveUI.IRoutableViewModel), typeof(HomeViewModel).FullName);
            Locator.CurrentMutable.Register(() => new AppSettingsViewModel(null, null, null), typeof(ReactiveUI.IRoutableViewModel), typeof(AppSettingsViewModel).FullName);
            Locator.CurrentMutable.Register(() => new MyDevicesViewModel(null, null, null, null), typeof(ReactiveUI.IRoutableViewModel), typeof(MyDevicesViewModel).FullName);
            // From here on, registration by concrete type resumes, so these view models are not
            // reachable through the IRoutableViewModel contracts above.
            Locator.CurrentMutable.Register(() => new NotificationSettingsViewModel(null, null, null), typeof(NotificationSettingsViewModel));
            Locator.CurrentMutable.Register(() => new LoginViewModel(null, null, null), typeof(LoginViewModel));
            Locator.CurrentMutable.Register(() => new ProfileViewModel(null, null, null), typeof(ProfileViewModel));
            Locator.CurrentMutable.Register(() => new PersonalDataViewModel(null, null, null), typeof(PersonalDataViewModel));
            Locator.CurrentMutable.Register(() => new OrganisationViewModel(null, null, null), typeof(OrganisationViewModel));
            Locator.CurrentMutable.Register(() => new GatewayBasicSettingsViewModel(null, null, null, null), typeof(GatewayBasicSettingsViewModel));
            Locator.CurrentMutable.Register(() => new GatewayConnectedDevicesViewModel(null, null, null), typeof(GatewayConnectedDevicesViewModel));
            Locator.CurrentMutable.Register(() => new GatewayDirectDeviceConfigViewModel(null, null, null), typeof(GatewayDirectDeviceConfigViewModel));
            Locator.CurrentMutable.Register(() => new GatewayAddDeviceViewModel(null, null, null), typeof(GatewayAddDeviceViewModel));
            Locator.CurrentMutable.Register(() => new DeviceLocationViewModel(null, null, null), typeof(DeviceLocationViewModel));
            Locator.CurrentMutable.Register(() => new GatewaySelectionViewModel(null, null, null), typeof(GatewaySelectionViewModel));
        }



        /// <summary>
        /// Calls the constructor directly with three nulls, the same as the locator entry for
        /// MainViewModel, so the result does not depend on whether the locator has been set up.
        /// </summary>
        public MainViewModel CreateMainMenuViewModel()
        {
            return new MainViewModel(null, null, null);
        }


    }
}

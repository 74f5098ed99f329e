/*
 * Starts the app and configures it for one backend. The constructor sets up NLog, makes sure a
 * default user record exists in the user database, fills GlobalSettings with the backend endpoints
 * and credentials, starts App Center, and then builds the main page, handing it any launching
 * notification. OnStart restores the saved language, refreshes the theme and main menu, and then,
 * on a background thread, runs a one-time data migration followed by tile-icon setup. OnResume
 * refreshes the theme and menu again. These steps share state through GlobalSettings.Instance,
 * Application.Current.Properties and the user database, and several of them rely on MainPage being
 * a MainPage instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using ReactiveUI;
using SkiaSharp;
using Splat;
using Splat.NLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Services;
using QuabeTro.Pages;
using QuabeTro.Models;
using ZXing.Mobile;
using QuabeTro.Controls;
using System.Runtime.CompilerServices;
using QuabeTro.Services.Database;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using DranoDor.DeviceMenu.Models;
using QuabeTro.ViewModels;
using Acr.UserDialogs;
using ReactiveUI.XamForms;
using NLog.Config;
using NLog.Targets;
using NLog;
using QuabeTro.Messages;
using NLog.Layouts;
using DranoDor.IoT.API;
using System.Reactive.Disposables;
using Plugin.Media.Abstractions;

namespace QuabeTro
{
    public partial class App : Application, IEnableLogger
    {
        /// <summary>
        /// Process-wide state that any page can read or change; each index starts at 0, and nothing
        /// in this class changes them.
        /// </summary>
        public static int currentStatisticSegment = 0;
        public static int currentErrorSegment = 0;
        public static int currentParameterSegment = 0;
        /// <summary>
        /// One static collection is shared by every reader, so changes made in one place are
        /// visible everywhere.
        /// </summary>
        public static ObservableCollection<DeviceMenuItem> currentParameterTabNavigationDeviceMenus = new ObservableCollection<DeviceMenuItem>();
        /// <summary>
        /// These keys are mutable static fields, not constants, so any code can reassign them.
        /// </summary>
        public static string BelteMexMenuId = "BelteMexMainMenuTranslations";
        public static string ParameterTilesSettings = "ParameterTilesSettings";
        public static string ParameterVibilitySettings = "ParameterVisibilitySettings";

        /// <summary>
        /// Maps a string key to a table of Guid-keyed strings. It starts empty, and nothing in this
        /// class fills it.
        /// </summary>
        public static Dictionary<string, Dictionary<Guid, string>> Translations = new Dictionary<string, Dictionary<Guid, string>>();
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Both values default to 0 until other code assigns them.
        /// </summary>
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        /// <summary>
        /// The order matters: logging is configured first so that failures in the later steps reach
        /// its targets, and MainPage is assigned last.
        /// </summary>
        public App(string notificationId = null)
        {
            // Its CreateMainMenuViewModel supplies the view model the main page is built with.
            AppBootstrapper bootstrapper = new AppBootstrapper();

            InitializeComponent();

            InitLogger();

            InitUserDB();

            setAzureEnvironment();
            MainPage mainpage = new MainPage(bootstrapper.CreateMainMenuViewModel());

            // The notification that started the app is received under its id; an empty string
            // still counts as passed.
            if (notificationId != null)
            {
                // Only the id is forwarded; the data dictionary is empty, so handlers cannot read
                // any payload here.
                mainpage.RemoteMessageRecieved(new RemoteNotification { NotificationId = notificationId, Data = new Dictionary<string, string>() });
            }
           
            // setCurrentLanguage, OnStart and OnResume cast Application.Current.MainPage to
            // MainPage, so the root page has to stay of this type.
            MainPage = mainpage;
        }

        /// <summary>
        /// Ensures that user Id 0 exists, the record the migration later upserts devices into, with
        /// the default title-ascending sorting. Any failure is logged and reported, and start-up
        /// continues.
        /// </summary>
        private void InitUserDB()
        {
            try
            {
                // The "as" cast yields null when the registered service is a different
                // LiteDBService<User>, and the resulting NullReferenceException is caught below.
                UserLiteDBService _userDBService = Locator.Current.GetService<LiteDBService<User>>() as UserLiteDBService;
                if (_userDBService.GetUser(0) == null)
                {
                    _userDBService.CreateItem(new User { Id = 0, MyDevicesListSorting = MyDevicesViewModel.MyDevicesListSorting.TitleAscending });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error initializing User Database");
                Crashes.TrackError(ex);               
            }
        }

        /// <summary>
        /// Sends Debug and higher to the debugger and Warn and higher to a rolling UTF-8 file, then
        /// lets App Center crash reports carry that file. When no IDirectory implementation is
        /// registered, the method returns before LogManager.Configuration is assigned, so no target
        /// at all is configured.
        /// </summary>
        private void InitLogger()
        {
            try
            {
                NLog.Config.LoggingConfiguration config = new NLog.Config.LoggingConfiguration();

                // Each entry shows a timestamp, the upper-case level, the calling method with its
                // line number, any exception and then the message.
                var layout = @"${date:format=dd\.MM\.yyyy\-HH\:mm\:ss} | ${level:uppercase=true} | ${callsite:className=false:fileName=false:includeSourcePath=false:methodName=true}() Line ${callsite-linenumber} ${exception:format=tostring} | ${message}\n";

                NLog.Targets.DebuggerTarget debugger = new NLog.Targets.DebuggerTarget();

                config.AddTarget("debugger", debugger);

                debugger.Layout = layout;

                var fileTarget = new NLog.Targets.FileTarget();

                // Flushes after every write and keeps the file open, so a crash report attachment
                // sees every entry written so far.
                fileTarget.AutoFlush = true;

                var direcory = DependencyService.Get<IDirectory>();

                if (direcory == null)
                {
                    return;
                }

                // The value from GetLogsDir is used directly as the file name, both here and in
                // the crash attachments below.
                var filename = direcory.GetLogsDir();

                fileTarget.FileName = filename;

                fileTarget.KeepFileOpen = true;

                fileTarget.Encoding = System.Text.Encoding.UTF8;

                // When the file grows past 1,000,000 bytes it is archived, and at most 4 archives
                // are kept.
                fileTarget.MaxArchiveFiles = 4;

                fileTarget.ArchiveAboveSize = 1000000;

                fileTarget.Layout = layout;

                config.AddTarget("file", fileTarget);

                // Step 4. Define rules

                LoggingRule debugrule = new LoggingRule("*", NLog.LogLevel.Debug, debugger);

                config.LoggingRules.Add(debugrule);

                // Only Warn, Error and Fatal reach the file; Trace, Debug and Info stay in the
                // debugger.
                LoggingRule rule = new LoggingRule("*", NLog.LogLevel.Warn, fileTarget);

                config.LoggingRules.Add(rule);

                // Step 5. Activate the configuration

                LogManager.Configuration = config;

                // Under the rules above, the Trace message goes nowhere, Debug and Info reach only
                // the debugger, and Warn, Error and Fatal reach both targets.
                logger.Trace("trace log message");

                // Example usage
                this.Log().Debug("debug log message");

                logger.Info("info log message");

                logger.Warn("warn log message");

                logger.Error("error log message");

                logger.Fatal("fatal log message");

                // Runs when a crash report is sent. The first attachment contains the log path as
                // text, and the second contains the log file's bytes, read at that moment.
                Crashes.GetErrorAttachments = (ErrorReport report) =>
                {
                    var attachments = new ErrorAttachmentLog[]
                    {
                        ErrorAttachmentLog.AttachmentWithText("QuabeTro Error Log", filename),
                        ErrorAttachmentLog.AttachmentWithBinary(System.IO.File.ReadAllBytes(filename), "QuabeTroLog.txt", "text")
                    };
                    return attachments;
                };
            }
            catch (Exception ex)
            {
                // Only App Center reports this failure; NLog may not be configured yet.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Restores the saved language, rebuilds the main menu whether or not a language was saved,
        /// and starts the login check without waiting for it.
        /// </summary>
        private void setCurrentLanguage()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey("CurrentLanguage"))
                {
                    GlobalSettings.Instance.CurrentLanguage = (string)Application.Current.Properties["CurrentLanguage"];
                    // SetLocale is queued to the main thread, so it may run after the
                    // CultureChangedMessage below has already been sent.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<ILocalize>().SetLocale(new CultureInfo(GlobalSettings.Instance.CurrentLanguage));
                    });

                    MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage",
                    new CultureChangedMessage(GlobalSettings.Instance.CurrentLanguage));
                }

                // Rebuilt here so the menu picks up the language that was just set.
                var mainVM = ((MainPage)Application.Current.MainPage).ViewModel;
                mainVM.setupMainMenuItems();

                // The check is not awaited. The method returns before it finishes, and the catch
                // below sees only synchronous failures.
                Task.Run(async () =>
                {
                    await mainVM.checkIfLoggedIn();
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                logger.Error(ex,"Couldn't set language");
            }
        }

        /// <summary>
        /// Writes fixed endpoints and credentials into GlobalSettings for the environment that
        /// IotHub names. IotHub is assigned "prod" just before the switch, so only the prod branch
        /// runs unless that assignment changes.
        /// </summary>
        private void setAzureEnvironment()
        {

            try
            {
                // The device the IoT test page sends as, the same in every environment.
                GlobalSettings.Instance.IoTTestDeviceConnectionString = "HostName=iothub.example;DeviceId=QuabeTro;SharedAccessKey=<SHARED_ACCESS_KEY>";
                // The device IoTDeviceGeneralSettingsViewModel's send goes out as, the same in every environment.
                GlobalSettings.Instance.IoTDeviceConnectionString = "HostName=iot-hub.example;DeviceId=<device-id>;SharedAccessKey=<shared-access-key>";
                // Selects the switch branch below. The value is also kept in GlobalSettings for
                // other readers.
                GlobalSettings.Instance.IotHub = "prod";
                //App Center for XAMARIN only
                AppCenter.Start("ios=<APPCENTER_IOS_APP_SECRET>;android=<APPCENTER_ANDROID_APP_SECRET>",
                      typeof(Analytics), typeof(Crashes));

                switch (GlobalSettings.Instance.IotHub)
                {
                    case "dev":
                        // dev and dev2 share the tenant, client and resource, and differ only in
                        // the management URLs and the notification hub.
                        GlobalSettings.Instance.Tenant = "<TENANT_ID_DEV>";
                        GlobalSettings.Instance.ClientId = "<CLIENT_ID_DEV>";
                        GlobalSettings.Instance.ClientSecret = "<CLIENT_SECRET_NONPROD>";
                        GlobalSettings.Instance.Resource = "https://tenant-dev.example/iot-backend-dev";
                        GlobalSettings.Instance.UserManagementURL = "https://usermanagement-dev.example";
                        GlobalSettings.Instance.DeviceManagementURL = "https://devicemanagement-dev.example";
                        GlobalSettings.Instance.NotificationHubName = "notificationhub-dev";
                        GlobalSettings.Instance.NotificationHubConnectionString = "Endpoint=sb://nh-namespace-dev.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<NOTIFICATION_HUB_KEY_DEV>";
                        break;
                    case "dev2":
                        GlobalSettings.Instance.Tenant = "<TENANT_ID_DEV>";
                        GlobalSettings.Instance.ClientId = "<CLIENT_ID_DEV>";
                        GlobalSettings.Instance.ClientSecret = "<CLIENT_SECRET_NONPROD>";
                        GlobalSettings.Instance.Resource = "https://tenant-dev.example/iot-backend-dev";
                        GlobalSettings.Instance.UserManagementURL = "https://usermanagement-dev2.example";
                        GlobalSettings.Instance.DeviceManagementURL = "https://devicemanagement-dev2.example";
                        GlobalSettings.Instance.NotificationHubName = "notificationhub-dev2";
                        GlobalSettings.Instance.NotificationHubConnectionString = "Endpoint=sb://nh-namespace-dev2.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<NOTIFICATION_HUB_KEY_DEV2_TEST>";
                        break;
                    case "test":
                        GlobalSettings.Instance.Tenant = "<TENANT_ID_TEST>";
                        GlobalSettings.Instance.ClientId = "<CLIENT_ID_TEST>";
                        GlobalSettings.Instance.ClientSecret = "<CLIENT_SECRET_NONPROD>";
                        GlobalSettings.Instance.Resource = "https://tenant-test.example/iot-backend-test";
                        GlobalSettings.Instance.UserManagementURL = "https://usermanagement-test.example";
                        GlobalSettings.Instance.DeviceManagementURL = "https://devicemanagement-test.example";
                        GlobalSettings.Instance.NotificationHubName = "notificationhub-test";
                        GlobalSettings.Instance.NotificationHubConnectionString = "Endpoint=sb://nh-namespace-test.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<NOTIFICATION_HUB_KEY_DEV2_TEST>";

                        break;
                    case "prod":
                        GlobalSettings.Instance.Tenant = "<TENANT_ID_PROD>";
                        GlobalSettings.Instance.ClientId = "<CLIENT_ID_PROD>";
                        GlobalSettings.Instance.ClientSecret = "<CLIENT_SECRET_PROD>";
                        GlobalSettings.Instance.Resource = "https://tenant.example/iot-backend";
                        GlobalSettings.Instance.UserManagementURL = "https://usermanagement-prod.example";
                        GlobalSettings.Instance.DeviceManagementURL = "https://devicemanagement-prod.example";
                        GlobalSettings.Instance.NotificationHubName = "notificationhub-prod";
                        GlobalSettings.Instance.NotificationHubConnectionString = "Endpoint=sb://nh-namespace-prod.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<NOTIFICATION_HUB_KEY_PROD>";
                        break;
                    // Sets only the URLs and the notification hub; Tenant, ClientId, ClientSecret
                    // and Resource keep whatever values they already had.
                    case "esdTest":
                        GlobalSettings.Instance.UserManagementURL = "https://usermanagement-dev2.example";
                        GlobalSettings.Instance.DeviceManagementURL = "https://devicemanagement-dev2.example";
                        GlobalSettings.Instance.NotificationHubName = "ESDNotificationHub";
                        GlobalSettings.Instance.NotificationHubConnectionString = "Endpoint=sb://nh-namespace-esdtest.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<NOTIFICATION_HUB_KEY_ESDTEST>";
                        break;
                    // An unrecognised IotHub value leaves every setting unchanged.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex,"Exception setting azure environment");
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The language is set first, because it rebuilds the menu. The theme and a second menu
        /// rebuild follow on the main thread. The migration and tile setup then run in sequence off
        /// the UI thread, and the try covers the whole awaited sequence.
        /// </summary>
        protected override async void OnStart()
        {
           
            try
            {
                setCurrentLanguage();

                Device.BeginInvokeOnMainThread(() =>
                {
                    var value = Application.Current.RequestedTheme;
                    GlobalSettings.Instance.CurrentTheme = value;
                    var mainVM = ((MainPage)Application.Current.MainPage).ViewModel;
                    mainVM.setupMainMenuItems();
                });

                // The migration finishes before tile setup begins, so tile setup sees data already
                // moved into the user database.
                await Task.Run(async () =>
                {
                    await migrationTo2_1_1().ConfigureAwait(false);
                    await InitTileSettingsAsync().ConfigureAwait(false);
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex,"Exception in OnStart");
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Init BelteMexLoadMenuManager and call SetTileIconSettingsDataAsync to init the tile icon settings
        /// </summary>
        private async Task InitTileSettingsAsync()
        {
            try
            {
                // Failures are logged and reported, not rethrown, so OnStart carries on after a
                // tile-settings error.
                var loadMenuManager = new BelteMexLoadMenuManager();
                
                await loadMenuManager.SetTileIconSettingsDataAsync();
               
            }
            catch (Exception ex)
            {
                logger.Error(ex, "exception initializing tile settings");
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Runs at most once, keyed on the "Migration1" property. It moves devices from the older
        /// myDevicesJSON property and from a separate device database into user 0, carries sorting,
        /// unit and language settings into GlobalSettings, and then applies the language.
        /// </summary>
        private async Task migrationTo2_1_1()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey("Migration1")) return;

                // The flag is set before any work, so a failure part-way through is not retried
                // during this run.
                Application.Current.Properties.Add("Migration1", "true");

                UserLiteDBService _userDBService = Locator.Current.GetService<LiteDBService<User>>() as UserLiteDBService;

                if (Application.Current.Properties.ContainsKey("myDevicesJSON"))
                {
                    this.Log().Debug("App Properties Conain Key myDevicesJSON");
                    var devicesList = PersistenceManager.GetMyDevicesList();
                    foreach (var device in devicesList)
                    {
                        // Every device goes to user Id 0, the record that InitUserDB creates.
                        _userDBService.upsert(0, device);
                    }
                    // Removed and saved straight away, so a later failure still does not re-import
                    // these devices.
                    Application.Current.Properties.Remove("myDevicesJSON");
                    await Current.SavePropertiesAsync();
                }

                // When that database file is absent, the method returns here, which also skips the
                // settings carry-over, the save and the culture update below.
                if (!File.Exists(DependencyService.Get<IDirectory>().GetDatabasePath("54dff18a-7529-4fec-a937-9718df7a3a2f")))
                {
                    return;
                }
                var _deviceDBService = Locator.Current.GetService<LiteDBService<IBelteMex>>() as BelteMexLiteDBService;
                var allBelteMexs = _deviceDBService.ReadAllItems();

                // Each device is upserted into user 0 before it is deleted from the device
                // database.
                foreach (var device in allBelteMexs)
                {
                    _userDBService.upsert(0, device);
                    _deviceDBService.DeleteItem(device);
                }

                _deviceDBService.DeleteDatabase();
                _userDBService.DeleteDatabase();

                if (Application.Current.Properties.ContainsKey("MyDevicesListSorting"))
                {
                    GlobalSettings.Instance.MyDevicesListSorting = (MyDevicesViewModel.MyDevicesListSorting)Application.Current.Properties["MyDevicesListSorting"];
                    // Only the sorting key is removed. SystemOfUnits and CurrentLanguage stay, and
                    // setCurrentLanguage reads CurrentLanguage again on later starts.
                    Application.Current.Properties.Remove("MyDevicesListSorting");
                }

                if (Application.Current.Properties.ContainsKey("SystemOfUnits"))
                {
                    GlobalSettings.Instance.MeasurementSystem = (string)Application.Current.Properties["SystemOfUnits"];
                }
                if (Application.Current.Properties.ContainsKey("CurrentLanguage"))
                {
                    GlobalSettings.Instance.CurrentLanguage = (string)Application.Current.Properties["CurrentLanguage"];
                }
                // Persists the flag and the removals made above.
                await Current.SavePropertiesAsync();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<ILocalize>().SetLocale(new CultureInfo(GlobalSettings.Instance.CurrentLanguage));
                });

                // Notifies subscribers of the migrated language in the same way setCurrentLanguage
                // does.
                MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage",
                new CultureChangedMessage(GlobalSettings.Instance.CurrentLanguage));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception migrating to 2.1.1.");
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Only logs; nothing is saved or released when the app sleeps.
        /// </summary>
        protected override void OnSleep()
        {
            this.Log().Debug("On Sleep");
        }

        /// <summary>
        /// Re-reads the system theme, which may have changed while the app was in the background,
        /// and rebuilds the menu to match.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                // The try covers only the queuing; an exception thrown inside the lambda happens
                // later and is not caught here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var value = Application.Current.RequestedTheme;
                    GlobalSettings.Instance.CurrentTheme = value;
                    var mainVM = ((MainPage)Application.Current.MainPage).ViewModel;
                    mainVM.setupMainMenuItems();
                });
            }
            catch (Exception ex)
            {
                logger.Error("Couldnt set CurrentTheme");
                Crashes.TrackError(ex);

            }
            this.Log().Debug("On Resume");
        }
    }
}

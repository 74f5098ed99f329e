using System;
using System.IO;
using System.Linq;
using System.Text;
using NLog;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using ReactiveUI.XamForms;
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace QuabeTro.Host
{
    /// <summary>
    /// Does what a phone does for the app: installs the platform, registers the platform services, creates the app,
    /// points its settings at this machine, starts it and shows its main page; at the end the app goes to sleep and
    /// the process lets go of its files.
    /// </summary>
    public static class PhoneHost
    {
        /// <summary>Installs the platform stand-in on a fresh process state, with the app's data in dataFolder.</summary>
        public static void Install(string dataFolder)
        {
            // A fresh service locator, as a new process has; ReactiveUI registers itself in it again.
            Locator.SetLocator(new ModernDependencyResolver());
            HeadlessPlatform.Init(dataFolder);
            XamFormsRegistrations.Register();
            // The phone's screen in device-independent units, which a phone head hands to the app.
            App.ScreenWidth = 411;
            App.ScreenHeight = 731;

            DependencyService.RegisterSingleton<IDirectory>(new HostDirectory(HeadlessPlatform.DataDirectory));
            DependencyService.RegisterSingleton<ILocalize>(new HostLocalize());
            DependencyService.RegisterSingleton<IMobileDeviceManager>(new HostMobileDeviceManager());
            DependencyService.RegisterSingleton<IAppSettingsService>(new HostAppSettingsService());
            DependencyService.RegisterSingleton<IKeyboardHelper>(new HostKeyboardHelper());
            DependencyService.RegisterSingleton<IBackgroundService>(new HostBackgroundService());
            DependencyService.RegisterSingleton<IPushNotificationService>(new HostPushNotificationService());
        }

        /// <summary>
        /// Creates the app, points its settings at this machine, starts it and shows its main page, then runs what
        /// that queued for the main thread.
        /// </summary>
        public static App Start(string dataFolder, string notificationId = null)
        {
            Install(dataFolder);
            var app = new App(notificationId);
            ApplySettings();
            app.SendStart();
            app.MainPage.SendAppearing();
            HeadlessPlatform.RunPending();
            return app;
        }

        /// <summary>
        /// The cloud stand-in's address (QUABETRO_BACKEND_URL, user and device management) in place of the code's own.
        /// </summary>
        public static void ApplySettings()
        {
            var settings = GlobalSettings.Instance;
            var backend = Setting("QUABETRO_BACKEND_URL", "http://127.0.0.1:5080");
            settings.UserManagementURL = backend;
            settings.DeviceManagementURL = backend;
        }

        /// <summary>The app goes to sleep (its settings are saved) and, as at the end of its process, lets go of
        /// its popups, database and log file.</summary>
        public static void Stop(App app)
        {
            app.SendSleep();
            foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                PopupNavigation.Instance.RemovePageAsync(popup, false);
            HeadlessPlatform.RunPending();
            (Locator.Current.GetService<LiteDBService<Models.User>>() as IDisposable)?.Dispose();
            LogManager.Configuration = null;
        }

        /// <summary>The page that shows: its title, the side menu's items and a popup over it.</summary>
        public static string Describe(App app)
        {
            var text = new StringBuilder();
            var shown = app.MainPage;
            if (shown is MainPage mainPage)
            {
                text.AppendLine("Side menu: " + string.Join(" | ", mainPage.ViewModel.MainMenuItems.Select(item => item.Title)));
                shown = (mainPage.Detail as NavigationPage)?.CurrentPage ?? mainPage.Detail;
            }
            text.Insert(0, "Page: " + shown?.GetType().Name + " \"" + shown?.Title + "\"" + Environment.NewLine);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                text.AppendLine("Popup: " + popup.GetType().Name);
            return text.ToString();
        }

        private static string Setting(string name, string fallback) =>
            Environment.GetEnvironmentVariable(name) is string value && value.Length > 0 ? value : fallback;
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using QuabeTro.Host;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services.Database;
using QuabeTro.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>Tests that start the app share the platform, so they run one at a time.</summary>
    [CollectionDefinition("App")]
    public class AppCollection { }

    /// <summary>
    /// The app started by the host's own setup (PhoneHost) in a data folder of its own. A test answers the dialogs
    /// before they are asked (Answer), runs the main-thread queue until something shows (PumpUntil), taps side-menu
    /// items (TapMenu) and restarts the app in the same folder (Restart); Dispose stops it.
    /// </summary>
    public sealed class StartedApp : IDisposable
    {
        private StartedApp(string dataFolder, string notificationId = null)
        {
            // The app's async void handlers run on the app's own queue, as on a phone; the test runner does not wait for them.
            SynchronizationContext.SetSynchronizationContext(null);
            DataFolder = dataFolder;
            App = PhoneHost.Start(dataFolder, notificationId);
        }

        public string DataFolder { get; }

        public QuabeTro.App App { get; }

        public MainPage MainPage => (MainPage)App.MainPage;

        public RoutingState Router => MainPage.ViewModel.Router;

        /// <summary>The page in the main page's detail, under the side menu.</summary>
        public Page Shown => ((NavigationPage)MainPage.Detail).CurrentPage;

        public ListView Menu => MainPage.FindByName<ListView>("MenuListView");

        public List<string> MenuTitles => Menu.ItemsSource?.Cast<MainMenuCellViewModel>().Select(item => item.Title).ToList();

        public static StartedApp Start() => new StartedApp(Directory.CreateTempSubdirectory("quabetro").FullName);

        /// <summary>Stops this app and starts it again in the same data folder, as after a restart of the phone app
        /// (by a tap on the notification of that id, if one is given).</summary>
        public StartedApp Restart(string notificationId = null)
        {
            Dispose();
            // A new process starts with nobody signed in and no gateway chosen in memory.
            GlobalSettings.Instance.CurrentUser = null;
            GlobalSettings.Instance.AuthResponseMsg = null;
            GlobalSettings.Instance.GatewayId = null;
            return new StartedApp(DataFolder, notificationId);
        }

        public void Answer(params object[] answers)
        {
            foreach (var answer in answers)
                UserDialogs.Answers.Enqueue(answer);
        }

        /// <summary>Runs the main-thread queue until the condition holds (fails after 10 s).</summary>
        public void PumpUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (HeadlessPlatform.RunPending() > 0 || !condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the app did not get there in time; dialogs shown: " + string.Join(" // ", UserDialogs.Shown));
                Thread.Sleep(10);
            }
        }

        public void TapMenu(string title)
        {
            Menu.NotifyRowTapped(MenuTitles.IndexOf(title), null);
        }

        /// <summary>The app's database of users and their devices.</summary>
        public static UserLiteDBService Users => (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

        /// <summary>A connected device is let go of as the app does it, then the app stops.</summary>
        public void Dispose()
        {
            if (Router.NavigationStack.OfType<TabbedDeviceViewModel>().FirstOrDefault() is TabbedDeviceViewModel tabbed)
            {
                var disconnected = tabbed.DisconnectAsync();
                PumpUntil(() => disconnected.IsCompleted);
            }
            PhoneHost.Stop(App);
        }
    }
}

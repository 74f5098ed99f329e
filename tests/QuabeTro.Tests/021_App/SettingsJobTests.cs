using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using Acr.UserDialogs;
using QuabeTro.Controls;
using QuabeTro.LanguageResources;
using QuabeTro.Pages;
using QuabeTro.ViewModels;
using Rg.Plugins.Popup.Services;
using ViewMarkdown.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    /// <summary>Settings and information: language, units, terms of use, licences (J11-J14), and leaving Home (J18).</summary>
    [Collection("App")]
    public class SettingsJobTests
    {
        /// <summary>Settings (the side menu's third item), then the row of its list: 0 language, 1 units, 2 terms of use, 3 licences.</summary>
        private static T OpenSetting<T>(StartedApp app, int row) where T : Page
        {
            app.PumpUntil(() => app.MenuTitles != null);
            app.Menu.NotifyRowTapped(2, null);
            app.PumpUntil(() => app.Shown is AppSettingsPage settings && settings.ViewModel.InfoCollection != null);
            app.Shown.FindByName<ListView>("ListView").NotifyRowTapped(row, null);
            app.PumpUntil(() => app.Shown is T);
            return (T)app.Shown;
        }

        [Fact]
        public void TheLanguageChangesTextsAndCultureAndStaysAfterARestart()
        {
            var cultures = (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            try
            {
                var app = StartedApp.Start();
                var languages = OpenSetting<LanguageChangePage>(app, 0);
                app.PumpUntil(() => !languages.ViewModel.init);
                ((ListView)languages.Content).NotifyRowTapped(0, null);
                app.PumpUntil(() => app.MenuTitles.Contains("Meine Geräte"));
                Assert.Equal(("de-DE", "Sprache wählen", "Deutsch"), (AppResources.Culture.Name, languages.Title, languages.ViewModel.Resources["German"]));
                Assert.Contains("Toast: " + AppResources.LanguageChanged + ": ", UserDialogs.Shown);

                using var restarted = app.Restart();
                restarted.PumpUntil(() => restarted.MenuTitles?.Contains("Meine Geräte") == true && CultureInfo.CurrentUICulture.Name == "de-DE");
                languages = OpenSetting<LanguageChangePage>(restarted, 0);
                restarted.PumpUntil(() => !languages.ViewModel.init);
                Assert.Equal("de-DE", languages.ViewModel.SelectedLanguageItem.Id);
                ((ListView)languages.Content).NotifyRowTapped(1, null);
                restarted.PumpUntil(() => restarted.MenuTitles.SequenceEqual(new[] { "Home", "My devices", "Settings" }));
                Assert.Equal("en-US", AppResources.Culture.Name);
            }
            finally
            {
                (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = cultures;
            }
        }

        [Fact]
        public void AfterTheSwitchToUsUnitsTheAnalysisTabShowsTemperaturesInFahrenheit()
        {
            using var app = StartedApp.Start();
            var units = OpenSetting<ChangeMetricsPage>(app, 1);
            app.PumpUntil(() => !units.ViewModel.init);
            ((ListView)units.Content).NotifyRowTapped(1, null);
            Assert.Equal("US", GlobalSettings.Instance.MeasurementSystem);

            // A simulator added from Home and tapped in My devices; its analysis tab holds the fan's three temperatures.
            var tabs = DeviceTabsJobTests.Connect(app);
            tabs.CurrentPage = tabs.Children[1];
            var grid = tabs.CurrentPage.FindByName<CustomGrid>("GrdView");
            string[] Units() => grid.Children.OfType<Grid>().SelectMany(tile => tile.Children).OfType<Label>()
                .Select(label => label.Text?.Split(' ').Last()).Where(unit => unit == "°F" || unit == "°C").ToArray();
            app.PumpUntil(() => Units().Length == 3);
            Assert.Equal(new[] { "°F", "°F", "°F" }, Units());
        }

        [Fact]
        public void TheTermsOfUseShowTheDocumentOfTheCurrentLanguage()
        {
            using var app = StartedApp.Start();
            foreach (var (language, title) in new[] { ("en-US", "Terms of use"), ("de-DE", "Nutzungsbedingungen") })
            {
                GlobalSettings.Instance.CurrentLanguage = language;
                var terms = OpenSetting<TermsOfUsePage>(app, 2);
                // The phone's web view opens the file of that name shipped beside the app.
                string document = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, ((CustomWebView)terms.Content).Uri), Encoding.Latin1);
                Assert.StartsWith("%PDF-", document);
                Assert.Contains(title, document);
            }
            GlobalSettings.Instance.CurrentLanguage = "en-US";
            AppResources.Culture = new CultureInfo("en-US");
        }

        [Fact]
        public void TheLicencesShowTheTextOfEachPackageUnderItsName()
        {
            using var app = StartedApp.Start();
            var licences = OpenSetting<LicensesPage>(app, 3);

            string text = ((MarkdownView)licences.Content).Markdown;
            Assert.Contains("## Newtonsoft.Json\nMIT License\n", text);
            Assert.Contains("## NLog\nBSD 3-Clause License\n", text);
            Assert.Contains("## ZXing.Net\nApache License 2.0\n", text);
            Assert.Equal(11, text.Split("\n***\n").Length - 1);
        }

        [Fact]
        public void TheProductionHubPickedAfterAPresetIsTypedInAndRegistered()
        {
            using var app = StartedApp.Start();
            app.PumpUntil(() => app.MenuTitles != null);
            var page = new NotificationHubSettingsPage { ViewModel = new NotificationHubSettingsViewModel() };
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => app.MainPage.Detail.Navigation.PushAsync(page));
            app.PumpUntil(() => app.Shown == page);
            page.FindByName<Picker>("HubPicker").SelectedItem = "production";
            app.PumpUntil(() => page.FindByName<Entry>("EntryNotificationHubName").IsEnabled);
            Assert.Equal(("", ""), (page.ViewModel.NotificationHubName, page.ViewModel.ConnectionString));

            // Register with the fields still empty is refused; filled in, the hub is registered.
            UserDialogs.Shown.Clear();
            page.FindByName<Button>("ButtonRegister").SendClicked();
            app.PumpUntil(() => UserDialogs.Shown.Any(shown => shown.StartsWith("Alert: ")));
            page.FindByName<Entry>("EntryNotificationHubName").Text = "production-hub";
            page.FindByName<Editor>("EditorConnectionString").Text = "Endpoint=sb://production.example/";
            page.FindByName<Button>("ButtonRegister").SendClicked();
            app.PumpUntil(() => QuabeTro.Host.HostPushNotificationService.Registrations.ContainsValue(("production-hub", "Endpoint=sb://production.example/")));
            Assert.DoesNotContain(("", ""), QuabeTro.Host.HostPushNotificationService.Registrations.Values);
        }

        [Fact]
        public void BackOnHomeAsksBeforeTheAppClosesAndCancelKeepsItOpen()
        {
            // The confirmed branch closes the process through System.Diagnostics.Process, not through the platform: only
            // the question and the cancelled answer are tried here (no answer is queued, so the question is cancelled).
            using var app = StartedApp.Start();
            app.PumpUntil(() => app.Shown is HomePage);
            UserDialogs.Shown.Clear();

            Assert.True(app.MainPage.SendBackButtonPressed());
            app.PumpUntil(() => UserDialogs.Shown.Contains("Confirm: Exit: Close the app?"));
            Assert.IsType<HomePage>(app.Shown);
        }
    }
}

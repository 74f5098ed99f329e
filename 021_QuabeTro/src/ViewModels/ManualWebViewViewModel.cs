/*
 * Loads one manual page as HTML from resources embedded in this assembly and exposes it as a web
 * view source. The constructor picks the resource from the current language and the page Id, using
 * a separate ios folder on iOS. It reads the whole resource and sets WebViewSource, so the page
 * content is ready as soon as the view model exists.
 */
using System;
using Xamarin.Forms;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using NLog;
using System.Reflection;
using System.IO;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using QuabeTro.Models;

namespace QuabeTro.ViewModels
{
    public partial class ManualWebViewViewModel : BaseViewModel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        [Reactive] public partial HtmlWebViewSource WebViewSource { get; set; }

        /// <summary>
        /// The item is required, because its Title and Id are read without a null check.
        /// </summary>
        public ManualWebViewViewModel(ListItemWithIcon listItemWithIcon = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(listItemWithIcon.Title, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = listItemWithIcon.Title;

            var parentAssembly = typeof(ManualWebViewViewModel).GetTypeInfo().Assembly;
            // Builds the embedded resource name from the first two letters of the current language
            // plus the page Id, e.g. "de-DE" and "eman_ble.html" give
            // "QuabeTro.Manual.de.eman_ble.html". The language string needs at least two
            // characters.
            var path = "QuabeTro.Manual." + GlobalSettings.Instance.CurrentLanguage.Substring(0,2) + "." + listItemWithIcon.Id;
            // On iOS the name gets an extra "ios" segment, e.g.
            // "QuabeTro.Manual.de.ios.eman_ble.html".
            if (Device.RuntimePlatform == "iOS")
            {
                path = "QuabeTro.Manual." + GlobalSettings.Instance.CurrentLanguage.Substring(0, 2) + ".ios." + listItemWithIcon.Id;
            }
            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws, so a missing language or page fails here.
            using (var stream = new StreamReader(parentAssembly.GetManifestResourceStream(path)))
            {
               
                string downloadedString = stream.ReadToEnd();

                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                htmlSource.Html = downloadedString;

                WebViewSource = htmlSource;
            }
        }

        /// <summary>
        /// Adds nothing to the base initialisation.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await base.InitializeAsync(navigationData);
        }
    }
}

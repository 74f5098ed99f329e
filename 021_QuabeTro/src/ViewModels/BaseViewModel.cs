/*
 * Base for the app's routable view models. The title becomes the URL path segment. The screen and
 * schedulers fall back to the locator's IScreen and RxApp's schedulers when none are passed, so
 * tests can inject their own. Each construction loads localized resources for the current language
 * and sets the shared AppResources culture. IsBusy and Title are reactive partial properties
 * implemented by the ReactiveUI source generator.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using System;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using QuabeTro.LanguageResources;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public partial class BaseViewModel : ReactiveUI.ReactiveObject, IRoutableViewModel, IActivatableViewModel
    {
        public LocalizedResource Resources { get; private set; }

        public string UrlPathSegment { get; }

        public IScreen HostScreen { get; }

        protected IScheduler MainThreadScheduler { get; }

        protected IScheduler TaskPoolScheduler { get; }

        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public BaseViewModel(string title, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
        {
            UrlPathSegment = title;
            HostScreen = hostScreen ?? Locator.Current.GetService<IScreen>();
            MainThreadScheduler = mainThreadScheduler ?? RxApp.MainThreadScheduler;
            TaskPoolScheduler = taskPoolScheduler ?? RxApp.TaskpoolScheduler;
            Resources = new LocalizedResource(typeof(AppResources), GlobalSettings.Instance.CurrentLanguage);
            //Set Culture info
            AppResources.Culture = new CultureInfo(GlobalSettings.Instance.CurrentLanguage);

        }

        public virtual Task InitializeAsync(object navigationData)
        {
            // Returns an already completed task, so overrides that await the base continue without
            // delay.
            return Task.FromResult(false);
        }

        [Reactive]
        public partial bool IsBusy { get; set; }

        [Reactive]
        public partial string Title { get; set; }
    }
}

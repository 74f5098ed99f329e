/*
 * Backs the About page. The route segment "About" comes from the base constructor, and
 * InitializeAsync replaces the title before running the base initialization. OnAppearing does
 * nothing.
 */
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using QuabeTro.Services;
using Splat;

namespace QuabeTro.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {

        public AboutViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) 
            : base("About", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
        }

        public override async Task InitializeAsync(object navigationData)
        {
            Title = "Über ElbeVex";

            await base.InitializeAsync(navigationData);
        }

        internal void OnAppearing()
        {
        }
    }

}

/*
 * Backs a page titled with the localized data-protection resource string, with no behaviour beyond
 * the base view model's.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;

using ReactiveUI;

using QuabeTro.LanguageResources;

namespace QuabeTro.ViewModels
{
    public class DataProtectionViewModel : BaseViewModel
    {
        public DataProtectionViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base(AppResources.DataProtection, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
        }
        public override async Task InitializeAsync(object navigationData)
        {
            // The resource is read again at navigation time, not only in the constructor, and the
            // title is assigned before base initialization runs.
            Title = AppResources.DataProtection;
            await base.InitializeAsync(navigationData);
        }
    }
}

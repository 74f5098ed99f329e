/*
 * Backs the licenses page; it only passes the localized Licenses text to the base class and sets
 * Title from the same resource.
 */
using QuabeTro.LanguageResources;
using System.Reactive.Concurrency;
using QuabeTro.Models;
using QuabeTro.Services;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeTro.ViewModels
{
    public class LicensesViewModel : BaseViewModel
    {

        public LicensesViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null): base(AppResources.Licenses, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            Title = AppResources.Licenses;

        }


    }
}

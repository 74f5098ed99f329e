/*
 * Gives the organisation screen the app-wide current user from GlobalSettings, read once in the
 * constructor, with the screen title taken from AppResources.Organisation.
 */
using System.Reactive.Concurrency;
using ReactiveUI;
using QuabeTro.Models;
using QuabeTro.Services.Database;

namespace QuabeTro.ViewModels
{
    public class OrganisationViewModel : BaseViewModel
    {
        private UserLiteDBService _userDBService;
        public User CurrentUser { get; set; }

        public OrganisationViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
        : base(LanguageResources.AppResources.Organisation, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            CurrentUser = GlobalSettings.Instance.CurrentUser;
        }

    }
}

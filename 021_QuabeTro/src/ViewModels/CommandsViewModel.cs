using System.Reactive.Concurrency;
using ReactiveUI;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// Page model of CommandsPage, which shows only its title.
    /// </summary>
    public class CommandsViewModel : BaseViewModel
    {
        public CommandsViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Commands", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = "Commands";
        }
    }
}

using System.Reactive.Concurrency;
using ReactiveUI;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// Page model of ConfigurationPage, which shows only its title.
    /// </summary>
    public class ConfigurationViewModel : BaseViewModel
    {
        public ConfigurationViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Configuration", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = "Configuration";
        }
    }
}

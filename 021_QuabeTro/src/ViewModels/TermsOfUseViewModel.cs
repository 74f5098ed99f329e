/*
 * View model for a terms-of-use page: the base class gets the localized terms-of-use title, and
 * the page asks for a German or English PDF name depending on the current app language.
 */
using System;
using Xamarin.Forms;
using ReactiveUI;
using System.Threading.Tasks;
using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using System.Reactive.Concurrency;


namespace QuabeTro.ViewModels
{
    public class TermsOfUseViewModel : BaseViewModel
    {
        public TermsOfUseViewModel(IScheduler mainThreadScheduler = null,
                               IScheduler taskPoolScheduler = null,
                               IScreen hostScreen = null)
            : base(AppResources.TermsOfUse, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
        }


        public string TermsOfUseFileName
        {
            get 
            {
                // Any language code starting with "de" (for example "de" or "de-AT") gets the
                // German file; all other languages get the English one.
                if (GlobalSettings.Instance.CurrentLanguage.StartsWith("de"))
                {
                    return "ElbeVex_App_Nutzungsbedingungen_10-2018_DE_de.pdf";
                }
                else
                {
                    return "ElbeVex_App_Terms_of_use_10-2018_DE_en.pdf";
                }
                 
            } 
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // The `as` cast gives a null title if the navigation data is not a string.
            Title = navigationData as string;
            await base.InitializeAsync(navigationData);
        }

    }
}

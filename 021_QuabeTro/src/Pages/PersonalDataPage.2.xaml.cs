/*
 * Keeps the page background image in step with the DarkMode flag of AppState, choosing the dark or
 * light hint image each time the flag changes, on top of the page's compiled XAML layout.
 */
using System.Linq;
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;
using ReactiveUI.XamForms;
using Acr.UserDialogs;

using QuabeTro.Controls;
using QuabeTro.ViewModels;

using LiteDB;
using ReactiveUI.Fody.Helpers;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalDataPage : ReactiveContentPage<PersonalDataViewModel>
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="PersonalDataPage"/>-Klasse.
        /// </summary>
        public PersonalDataPage()
        {
            // The XAML is loaded first so the binding below writes BackgroundImageSource last.
            // WhenAnyValue also emits the current flag at once, so the page starts with the
            // correct image.
            InitializeComponent();

            // registriere Änderung des Grafikmodus für Hinweisbild
            this.
                WhenAnyValue(x => x.AppState.DarkMode).
                Select(x => x ? ImageSource.FromFile("private_data_dark.png") : ImageSource.FromFile("private_data_light.png")).
                BindTo(this, x => x.BackgroundImageSource);
        }
    }
}

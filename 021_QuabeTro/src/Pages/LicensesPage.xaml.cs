/*
 * Builds the licenses page by joining every embedded resource of this assembly whose name ends in
 * ".md" into one Markdown text and showing it in a MarkdownView that fills the page. Each resource
 * adds a heading cut from its resource name, then its contents, then a horizontal rule.
 */
using System.IO;
using System.Reflection;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesPage : ReactiveContentPage<LicensesViewModel>
    {
        public LicensesPage()
        {
            this.InitializeComponent();
            Title = LanguageResources.AppResources.Licenses;
            string comleteLicenseString = "";
            Assembly assembly = typeof(LicensesPage).GetTypeInfo().Assembly;
            foreach (string resourceID in GetType().GetTypeInfo().Assembly.GetManifestResourceNames())
            {
                if (resourceID.EndsWith(".md"))
                {
                    using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(resourceID)))
                    {
                        // Drops a fixed 21-character prefix; a resource name shorter than 21
                        // characters makes Remove throw.
                        string resName = resourceID.Remove(0, 21);
                        // Strips the trailing ".md" that the check above guarantees.
                        resName = resName.Remove(resName.Length - 3, 3);
                        // Sections appear in the order the assembly lists its resource names.
                        comleteLicenseString += "## " + resName + "\n" + sr.ReadToEnd() + "\n***\n";
                    }
                }
            }
            Content = new ViewMarkdown.Forms.Plugin.Abstractions.MarkdownView
            {
                Markdown = comleteLicenseString,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
    }
}

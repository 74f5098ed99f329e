/*
 * Builds the row template for the statistics list, one cell per bound item: the item's icon, a
 * label showing its group type, and a right arrow. The label's text color switches between the
 * light and dark theme by looking up two color resources through FindResource.
 */
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;
using QuabeTro.Controls;
using QuabeTro.Pages.Popup;
using QuabeTro.Pages.Settings;
using QuabeTro.Resources;
using QuabeTro.Services;
using QuabeTro.ViewModels;
using QuabeTro.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Threading.Tasks;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticTabPage : ReactiveContentPage<StatisticTabViewModel>, ISecondaryMenuSupport, ITabbedPageTab
    {
        private DataTemplate CreateStatisticCellTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var statisticImage = new Image
                {
                    StyleId = "StatisticImage"
                };
                // Binding paths are plain strings, so a renamed property on the item shows nothing
                // instead of failing to compile.
                statisticImage.SetBinding(Image.SourceProperty, "ImageSourceStatisticIcon");

                var labelLeft = new Label
                {
                    StyleId = "labelLeft",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                labelLeft.SetBinding(Label.TextProperty, "UserDataGroupType");
                // The first value is used in the light theme and the second in the dark theme; if
                // a key is found nowhere, null is passed.
                labelLeft.SetOnAppTheme<object>(Label.TextColorProperty, FindResource("Dark"), FindResource("WhiteColor"));

                var textLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 2d
                };
                textLayout.Children.Add(labelLeft);

                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrow_right.png")
                };

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10d),
                    Spacing = 10d
                };
                rowLayout.Children.Add(statisticImage);
                rowLayout.Children.Add(textLayout);
                rowLayout.Children.Add(arrowImage);

                return new ViewCell
                {
                    View = rowLayout
                };
            });
        }

        /// <summary>
        /// Looks in the page's own resources first, so a page key overrides an application key with
        /// the same name, and returns null when neither has it.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}

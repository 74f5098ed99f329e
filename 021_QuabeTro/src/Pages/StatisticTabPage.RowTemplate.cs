/*
 * Builds the row template for the statistics list and resolves the theme colours it uses. Each row
 * is a horizontal ViewCell holding a bound icon, a bound label and a fixed arrow image. FindColor
 * looks up the label's light and dark colours in the page resources first, then in the application
 * resources.
 */
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Controls;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticTabPage : ReactiveUI.XamForms.ReactiveContentPage<StatisticTabViewModel>, ISecondaryMenuSupport, ITabbedPageTab
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The factory lambda runs once for each cell the list creates, so every row gets its own
        /// views. The string binding paths resolve against that row's item as its BindingContext.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var statisticImage = new Image
                {
                    StyleId = "StatisticImage"
                };
                statisticImage.SetBinding(Image.SourceProperty, "ImageSourceStatisticIcon");

                var labelLeft = new Label
                {
                    StyleId = "labelLeft"
                };
                labelLeft.SetBinding(Label.TextProperty, "UserDataGroupType");
                // The first colour applies in the light theme and the second in the dark theme. So
                // light mode uses the "Dark" resource and dark mode uses "WhiteColor".
                labelLeft.SetAppThemeColor(Label.TextColorProperty, FindColor("Dark"), FindColor("WhiteColor"));
                labelLeft.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(10),
                        Spacing = 10,
                        Children =
                        {
                            statisticImage,
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.Center,
                                Spacing = 2,
                                Children =
                                {
                                    labelLeft
                                }
                            },
                            new Image
                            {
                                Source = "arrow_right.png"
                            }
                        }
                    }
                };
            });
        }

        private Color FindColor(string key)
        {
            // When both levels define a key, the page resource wins. A value that is not a Color
            // counts as missing, so the lookup falls through.
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color pageColor)
            {
                return pageColor;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue) && appValue is Color appColor)
            {
                return appColor;
            }

            // If neither level yields a Color, the zero-initialised Color struct is returned
            // instead of throwing.
            return default(Color);
        }
    }
}

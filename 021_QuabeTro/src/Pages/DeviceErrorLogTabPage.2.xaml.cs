/*
 * Builds the error-log tab page. Its nested template class creates one list row per error in code:
 * an icon, title and info text side by side, and a number on the right. Each label's text is bound
 * by name to the row item's Title, Info and Number, and its color follows the app's light or dark
 * theme.
 */
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoDor.MBDeviceSimulator.Moxa.IoLogik;
using DranoDor.ModbusBase;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceErrorLogTabPage : ReactiveUI.XamForms.ReactiveContentPage<DeviceErrorLogViewModel>, ITabbedPageTab
    {
        public DeviceErrorLogTabPage()
        {
            // Loads the XAML-defined layout; this must run before any named element of it is used.
            InitializeComponent();
        }

        private sealed class ErrorItemTemplate
        {
            /// <summary>
            /// Returns a new ViewCell on every call, so each row gets its own views.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var errorIcon = new Image
                {
                    Source = ImageSource.FromFile("error.png"),
                    HorizontalOptions = LayoutOptions.Start
                };

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Font = Font.SystemFontOfSize(NamedSize.Medium)
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                SetThemeTextColor(titleLabel);

                var infoLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                };
                infoLabel.SetBinding(Label.TextProperty, "Info");
                SetThemeTextColor(infoLabel);

                var textLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                textLayout.Children.Add(titleLabel);
                textLayout.Children.Add(infoLabel);

                // NoWrap and end alignment keep the number on one line at the right edge, while
                // the text block expands to fill the remaining width.
                var numberLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                numberLabel.SetBinding(Label.TextProperty, "Number");
                SetThemeTextColor(numberLabel);

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10),
                    Spacing = 10
                };
                rowLayout.Children.Add(errorIcon);
                rowLayout.Children.Add(textLayout);
                rowLayout.Children.Add(numberLabel);

                return new ViewCell { View = rowLayout };
            }

            private static void SetThemeTextColor(Label label)
            {
                // Application.Current and its resources must exist when a label is styled; the
                // indexer throws if "Dark" or "WhiteColor" is missing.
                var resources = Application.Current.Resources;
                // The first value applies in the light theme and the second in the dark theme, so
                // light mode shows "Dark" and dark mode shows "WhiteColor".
                label.SetOnAppTheme<object>(Label.TextColorProperty, resources["Dark"], resources["WhiteColor"]);
            }
        }
    }
}

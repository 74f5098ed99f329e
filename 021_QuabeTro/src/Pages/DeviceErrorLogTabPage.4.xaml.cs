/*
 * Provides a tab page for a device error log that is created once and then reused through a static
 * field, with a view model built from a logger and a data reader. CreateInstance builds the page,
 * creates its view model and sets that view model as the binding context.
 * CreateErrorLogItemTemplate builds the row layout for one log entry in code and binds its images
 * and labels to properties of that entry. FindResource supplies the theme colors and the value
 * converter, looking in page resources first and then application resources.
 */
namespace QuabeTro.Pages
{
    using ReactiveUI;
    using ReactiveUI.XamForms;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using QuabeTro.ViewModels;
    using QuabeTro.Services.Logging;
    using QuabeTro.Services.SQLite;
    using QuabeTro.Pages.Popup;

    /// <summary>
    /// Partial class of <see cref="DeviceErrorLogTabPage"/>.
    /// </summary>
    /// <seealso cref="ReactiveUI.XamForms.ReactiveContentPage{ViewModels.DeviceErrorLogViewModel}" />
    /// <seealso cref="ViewModels.ITabbedPageTab" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceErrorLogTabPage : ReactiveContentPage<DeviceErrorLogViewModel>, ITabbedPageTab
    {
        /// <summary>
        /// Static, so it is shared by every call to CreateInstance and holds the single page that
        /// is handed out.
        /// </summary>
        private static DeviceErrorLogTabPage instance = null;
        ILogger<DeviceErrorLogViewModel> logger;
        IDataReader dataReader;

        /// <summary>Erstellt eine Instanz der <see cref="DeviceErrorLogTabPage" /> Klasse.</summary>
        public DeviceErrorLogTabPage()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Creates the instance of this <see cref="DeviceErrorLogTabPage"/>.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="dataReader">DataReader for getting data from local DB.</param>
        public static DeviceErrorLogTabPage CreateInstance(ILogger<DeviceErrorLogViewModel> logger, IDataReader dataReader)
        {
            // A new page is built only when none exists or the existing one has lost its view
            // model. Otherwise the existing page is returned, and the logger and data reader
            // passed in are ignored.
            if (DeviceErrorLogTabPage.instance == null || DeviceErrorLogTabPage.instance.ViewModel == null)
            {
                var statusTabPage = new DeviceErrorLogTabPage();
                DeviceErrorLogTabPage.instance = statusTabPage;

                var vm = new DeviceErrorLogViewModel(logger, dataReader);
                DeviceErrorLogTabPage.instance.ViewModel = vm;
                DeviceErrorLogTabPage.instance.logger = logger;
                DeviceErrorLogTabPage.instance.dataReader = dataReader;

                // The same view model is also set as the binding context, so bindings declared
                // without an explicit source resolve against it.
                DeviceErrorLogTabPage.instance.BindingContext = vm;
            }

            return DeviceErrorLogTabPage.instance;
        }

        /// <summary>
        /// Creates the template for one entry of the error log list.
        /// </summary>
        /// <returns>The data template building a <see cref="ViewCell"/> per entry.</returns>
        private DataTemplate CreateErrorLogItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls.
            return new DataTemplate(() =>
            {
                var errorImage = new Image { StyleId = "ErrorImage" };
                errorImage.SetBinding(Image.SourceProperty, new Binding("ErrorImage"));

                var headlineLabel = new Label
                {
                    StyleId = "ErrorWarningHeadline",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                };
                headlineLabel.SetBinding(Label.TextProperty, new Binding("ErrorWarningHeadline"));
                // The first value is used in the light theme and the second in the dark theme.
                // Both colors come from resource keys, so a missing key yields null here.
                headlineLabel.SetOnAppTheme(Label.TextColorProperty, this.FindResource("Dark"), this.FindResource("WhiteColor"));

                var codeLabel = new Label
                {
                    StyleId = "Code",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                codeLabel.SetOnAppTheme(Label.TextColorProperty, this.FindResource("ZAgrayDark"), this.FindResource("ZAgraylight"));

                var operatingSecondsLabel = new Label
                {
                    StyleId = "OperatingSecounds",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                // If the converter resource is missing or is not an IValueConverter, the as cast
                // yields null and the seconds value is bound without conversion.
                operatingSecondsLabel.SetBinding(Label.TextProperty, new Binding("OperatingSecounds", converter: this.FindResource("secondsConverter") as IValueConverter));
                operatingSecondsLabel.SetOnAppTheme(Label.TextColorProperty, this.FindResource("ZAgrayDark"), this.FindResource("ZAgraylight"));

                var textStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 2,
                };
                textStack.Children.Add(headlineLabel);
                textStack.Children.Add(codeLabel);
                textStack.Children.Add(operatingSecondsLabel);

                var inOrOutImage = new Image { StyleId = "InOrOut" };
                inOrOutImage.SetBinding(Image.SourceProperty, new Binding("InOrOut"));

                // This image is fixed for every row and not bound to the entry.
                var arrowImage = new Image { Source = ImageSource.FromFile("arrow_right.png") };

                // Children are added in this order: error image, text stack, in/out image, arrow.
                // The text stack uses StartAndExpand, so it takes the leftover width and pushes
                // the two right-hand images to the end of the row.
                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10),
                    Spacing = 10,
                };
                rowStack.Children.Add(errorImage);
                rowStack.Children.Add(textStack);
                rowStack.Children.Add(inOrOutImage);
                rowStack.Children.Add(arrowImage);

                return new ViewCell { View = rowStack };
            });
        }

        /// <summary>
        /// Looks up a resource in the page resources first, then in the application resources.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The resource, or <c>null</c> if none was found.</returns>
        private object FindResource(string key)
        {
            object value;
            // Page resources are checked first, so a page-level key overrides an application-level
            // key with the same name.
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // The null-conditional operator covers the case where no Application is current.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Returns null when neither dictionary has the key, and callers pass that null on
            // unchanged.
            return null;
        }

    }
}

/*
 * Builds a list cell's content in code from its view model: a heading row, with a device image for
 * one specific heading, followed by one labelled input row per entry in DeviceDetails. The
 * constructor waits for the first non-null ViewModel and builds the layout exactly once from it.
 * Each input reports user edits back through the view model's DeviceValueChangedSubject as
 * DeviceValueChangedEventArgs holding the detail's Property, its IsChangeable flag and the new
 * text. Rows are added to the XAML-declared ContentStack on the main thread, after the heading
 * row, which is added directly.
 */
using System;
using Device = Xamarin.Forms.Device;
using System.Linq;
using Xamarin.Forms;
using ReactiveUI;
using Splat;
using System.Reactive.Linq;
using ReactiveUI.XamForms;
using QuabeTro.ViewModels;
using QuabeTro.Models;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using DranoDor.IoT.Models.ProductVariants.Devices;
using System.Threading.Tasks;

namespace QuabeTro.Pages.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IoTDeviceDetailsCell: ReactiveViewCell<IoTDeviceDetailsCellViewModel>, IEnableLogger
    {
        /// <summary>
        /// Set to true once the layout has been built from the view model; the view model's own
        /// populated flag is set at the same moment.
        /// </summary>
        bool populated = false;

        /// <summary>
        /// Wires up one-time population and clears any context actions, so the cell shows no swipe
        /// or long-press menu.
        /// </summary>
        public IoTDeviceDetailsCell()
        {
            InitializeComponent();

            ContextActions?.Clear();

            // Take(1) means only the first non-null ViewModel builds the layout; assigning a
            // different ViewModel later leaves the rows from the first one in place.
            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Take(1)
                .Subscribe(viewmodel =>
                {
                    this.Log().Debug(this.ViewModel.Heading + " Cell Not popuplated, populating...");
                    this.populateFromViewModel(this.ViewModel);
                    this.populated = true;
                    this.ViewModel.populated = true;
                });

            // Activation can happen many times for a reused cell, so context actions are cleared
            // again each time, but only when some are present.
            this.WhenActivated(disposables =>
            {
                if (this.ContextActions!=null && this.ContextActions.Count!=0)
                    this.ContextActions?.Clear();

            });
        }

        /// <summary>
        /// Appends controls to ContentStack and never removes any, so calling it a second time
        /// would add a second heading and duplicate every detail row.
        /// </summary>
        private void populateFromViewModel(IoTDeviceDetailsCellViewModel viewModel) 
        {
            // This local shares its name with the XAML element; inside this method the bare name
            // means the new heading row and this.ContentStack means the page's container.
            var ContentStack = new StackLayout();
            ContentStack.Orientation = StackOrientation.Horizontal;
            ContentStack.IsClippedToBounds = true;
            ContentStack.Margin = new Thickness(3, 2.5, 3, 2.5);

            var HeadingLabel = new Label();

            HeadingLabel.Text = viewModel.Heading;

            HeadingLabel.HorizontalOptions = LayoutOptions.StartAndExpand;

            HeadingLabel.VerticalOptions = LayoutOptions.End;
            HeadingLabel.FontAttributes = FontAttributes.Bold;
            HeadingLabel.FontSize = 22;
            // Reads a shared application resource by key and casts it to Color, so the key has to
            // exist and hold a Color for the cell to build.
            HeadingLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ZAblue"];

            ContentStack.Children.Add(HeadingLabel);
            // Only a heading that matches this exact string gets the device image; any other
            // heading shows the label alone.
            if (viewModel.Heading == "Device Details")
            {
                var headingImage = new Xamarin.Forms.Image();
                headingImage.Source = viewModel.DeviceImage;

                headingImage.Aspect = Aspect.AspectFit;
                headingImage.WidthRequest = 72;
                headingImage.HeightRequest = 72;
                headingImage.HorizontalOptions = LayoutOptions.End;

                // WhenAnyValue emits the current DeviceImage immediately and then each later
                // change, and each value is applied on the UI thread.
                viewModel.WhenAnyValue(x => x.DeviceImage).Subscribe((source) =>
                {
                    Device.BeginInvokeOnMainThread(() => 
                    { 
                        // Clearing first forces a property change even when the same source object
                        // arrives again, so the image is reloaded instead of the assignment being
                        // ignored.
                        headingImage.Source = null;
                        headingImage.Source = source;
                    });
                });
                ContentStack.Children.Add(headingImage);
            }


            // The heading row is added synchronously, before any queued row below can run, so it
            // always ends up above the detail rows.
            this.ContentStack.Children.Add(ContentStack);
            if (Device.RuntimePlatform == "iOS")
                this.Framebox.HeightRequest = 400;
            this.Log().Debug(" Populate from " + viewModel.Heading);
            foreach (var detail in viewModel.DeviceDetails) 
            {
                var detailStack = new StackLayout();

                detailStack.Orientation = StackOrientation.Vertical;
                detailStack.Margin = new Thickness(0, 2.5);
                detailStack.Padding = 0;
                detailStack.Spacing = 0;

                // Only the four handled input types produce a row; for any other value the
                // prepared detailStack is never added.
                switch (detail.InputType)
                {
                    case InputType.Entry:
                        var detailTitleLabel2 = new Label();

                        detailTitleLabel2.Text = detail.Title;
                        if (detail.IsMandatory)
                        {
                            // Mandatory fields are marked by appending " *" to the title, and the
                            // marked title is also reused as the placeholder further down.
                            detailTitleLabel2.Text += " *";
                        }

                        if (Device.RuntimePlatform == "Android")
                        {
                            // The negative bottom margin on Android pulls the entry up against its
                            // label; iOS keeps a zero gap, and other platforms keep the default
                            // margin.
                            detailTitleLabel2.Margin = new Thickness(4, 0, 5, -8);
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            detailTitleLabel2.Margin = new Thickness(4, 0, 5, 0);
                        }

                        var detailValueEntry2 = new Entry();
                        detailValueEntry2.Margin = 0;
                        
                        // Subscribed before Text is assigned below, so setting a non-empty
                        // detail.Value also publishes a change event, read-only fields included.
                        detailValueEntry2
                            .Events()
                            .TextChanged
                            .Select(args => args.NewTextValue)
                            .Subscribe(text =>
                            {
                               viewModel.DeviceValueChangedSubject?.OnNext(new DeviceValueChangedEventArgs()
                               {
                                   Changeable = detail.IsChangeable,
                                   DeviceProperty = detail.Property,
                                   Value = text
                               });
                            });
                        if (detail.IsChangeable)
                        {
                            detailValueEntry2
                            .Events()
                            .TextChanged
                            .Select(args => args.NewTextValue)
                            .Subscribe(text =>
                            {
                                viewModel.DeviceValueChangedSubject?.OnNext(new DeviceValueChangedEventArgs()
                                {
                                    Changeable = detail.IsChangeable,
                                    DeviceProperty = detail.Property,
                                    Value = text
                                });
                            });
                        }
                        else
                        {
                            // Non-changeable entries stay visible with their value but cannot be
                            // edited.
                            detailValueEntry2.IsReadOnly = true;
                            
                            
                        }
                        // An empty or null value shows the title as a placeholder; otherwise the
                        // current value is shown as text.
                        if (string.IsNullOrEmpty(detail.Value))
                            detailValueEntry2.Placeholder = detailTitleLabel2.Text;
                        else
                            detailValueEntry2.Text = detail.Value;
                        
                        
                        

                        // The row is assembled inside the main-thread callback, so the label and
                        // entry are attached together as one unit.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            detailStack.Children.Add(detailTitleLabel2);
                            detailStack.Children.Add(detailValueEntry2);
                            this.ContentStack.Children.Add(detailStack);
                        });
                        break;
                    case InputType.Password:
                        var detailTitleLabel = new Label();

                        detailTitleLabel.Text = detail.Title;
                        if (detail.IsMandatory)
                        {
                            detailTitleLabel.Text += " *";
                        }

                        if (Device.RuntimePlatform == "Android")
                        {
                            detailTitleLabel.Margin = new Thickness(4, 0, 5, -8);
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            detailTitleLabel.Margin = new Thickness(4, 0, 5, 0);
                        }
                        // The password row follows the same pattern as the entry row, but it only
                        // publishes changes when the detail is changeable and it masks its text.
                        var passwordValueEntry = new Entry();
                        passwordValueEntry.Margin = new Thickness(0, 5);
                        if (detail.IsChangeable)
                        {
                            passwordValueEntry
                            .Events()
                            .TextChanged
                            .Select(args => args.NewTextValue)
                            .Subscribe(text =>
                            {
                                viewModel.DeviceValueChangedSubject?.OnNext(new DeviceValueChangedEventArgs()
                                {
                                    Changeable = detail.IsChangeable,
                                    DeviceProperty = detail.Property,
                                    Value = text
                                });
                            });
                        }
                        else
                        {
                            passwordValueEntry.IsReadOnly = true;
                        }
                        // Text is set after the changeable subscription, so a non-empty stored
                        // value is published once when the row is built.
                        if (string.IsNullOrEmpty(detail.Value))
                            passwordValueEntry.Placeholder = detailTitleLabel.Text;
                        else
                            passwordValueEntry.Text = detail.Value;
                        
                        passwordValueEntry.IsPassword = true;
                        
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            detailStack.Children.Add(detailTitleLabel);
                            detailStack.Children.Add(passwordValueEntry);
                            this.ContentStack.Children.Add(detailStack);
                        });
                        break;
                    case InputType.Picker:

                        var pickerTitleLabel = new Label();

                        pickerTitleLabel.Text = detail.Title;
                        if (detail.IsMandatory)
                        {
                            pickerTitleLabel.Text += " *";
                        }

                        if (Device.RuntimePlatform == "Android")
                        {
                            pickerTitleLabel.Margin = new Thickness(4, 0, 5, -8);
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            pickerTitleLabel.Margin = new Thickness(4, 0, 5, 0);
                        }

                        var picker = new Picker();
                        // SelectedItem is set before the SelectedIndexChanged subscription exists,
                        // so the starting value is not published; only later user selections are.
                        picker.ItemsSource = detail.Choices;
                        picker.SelectedItem = detail.Value;
                        picker.Margin = new Thickness(0, 5);

                        Observable
                        .FromEventPattern(
                            x => picker.SelectedIndexChanged += x,
                            x => picker.SelectedIndexChanged -= x)
                        .Subscribe(args =>
                        {
                            // The selected item is cast to string, so Choices is expected to hold
                            // strings; a cleared selection publishes a null Value.
                            viewModel.DeviceValueChangedSubject?.OnNext(new DeviceValueChangedEventArgs()
                            {
                                Changeable = detail.IsChangeable,
                                DeviceProperty = detail.Property,
                                Value = (string)picker.SelectedItem
                            });
                        });
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            detailStack.Children.Add(pickerTitleLabel);
                            detailStack.Children.Add(picker);
                            this.ContentStack.Children.Add(detailStack);
                        });
                        break;

                    case InputType.TreeView:
                        // The button starts without text and only shows a name after a unit has
                        // been chosen in the popup.
                        var treeViewButton = new Button();

                        // Callback handed to the popup: it shows the chosen unit's name on the
                        // button and publishes that name as the new value. IsChangeable is passed
                        // along as it is and is not checked here.
                        Action<DeviceOrganizationUnit> action = (orgUnit =>
                        {
                            treeViewButton.Text = orgUnit.Name;
                            viewModel.DeviceValueChangedSubject?.OnNext(new DeviceValueChangedEventArgs()
                            {
                                Changeable = detail.IsChangeable,
                                DeviceProperty = detail.Property,
                                Value = orgUnit.Name
                            });
                        });

                        // The popup is pushed on the UI thread when the button is tapped; detail.Value
                        // is handed over as the starting selection.
                        treeViewButton.Clicked += async (sender, args) =>
                          {
                              try
                              {
                                  await PopupNavigation.Instance.PushAsync(new TreeViewPopupPage(detail.Value, action), true);
                              }
                              catch (Exception ex)
                              {
                                  // Catching here keeps a failed push from escaping the async void
                                  // handler; the error is only logged and the button stays usable.
                                  this.Log().ErrorException("Tree view popup failed", ex);
                              }
                          };

                        // Unlike the other input types, the tree-view row has no title label; it
                        // contains only the button.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            detailStack.Children.Add(treeViewButton);
                            this.ContentStack.Children.Add(detailStack);
                        });


                        break;
                }

            }
        }
    }
}

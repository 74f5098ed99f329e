/*
 * Builds an IoT device's settings page in code and keeps the view model's Device in step with what
 * the user edits. The constructor replaces the page content with a scroll view around one stack
 * layout. On activation, the page watches the view model's DeviceDetails property and rebuilds
 * that layout each time it gets a non-null value, turning each group into a tile of fields. Each
 * field gets an Entry, password Entry, Picker, org-unit selector or tag list according to its
 * InputType. Edits go back through the group's DeviceValueChangedSubject, a per-field callback or
 * direct writes to ViewModel.Device, and the Save button's enabled state and icon follow
 * IsSafeButtonEnabled, which is recomputed from IsMandatorySet after most edits. Tapping the
 * device image uploads a new photo, and tag cells built by CreateTagCell remove their group from
 * both group lists.
 */
using Acr.UserDialogs;
using InputType = QuabeTro.Models.InputType;
using Device = Xamarin.Forms.Device;
using ReactiveUI.XamForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Splat;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using DranoDor.IoT.Models.ProductVariants.Devices;
using QuabeTro.Models;
using QuabeTro.ViewModels;
using QuabeTro.BrateVik;
using DeviceManagement = QuabeTro.BrateVik.DeviceManagement;
using Application = Xamarin.Forms.Application;
using Entry = Xamarin.Forms.Entry;
using Picker = Xamarin.Forms.Picker;
using ScrollView = Xamarin.Forms.ScrollView;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IoTDeviceGeneralSettingsPage : ReactiveContentPage<IoTDeviceGeneralSettingsViewModel>, IEnableLogger
    {
        public List<DeviceGroupBase> DeviceGroups = new List<DeviceGroupBase>();
        /// <summary>
        /// Shared dialog service, used below for toasts and for the loading indicator shown while a
        /// photo uploads.
        /// </summary>
        private IUserDialogs _userDialogs = UserDialogs.Instance;

        public IoTDeviceGeneralSettingsPage()
        {
            // Loads the XAML part of the page, which supplies SaveButton for the bindings made on
            // activation; the Content assigned just after replaces whatever content the XAML set.
            InitializeComponent();

            // contentStackLayout is the single root that every DeviceDetails update clears and
            // refills.
            var scrollView = new ScrollView();
            var contentStackLayout = new StackLayout();
            scrollView.Content = contentStackLayout;
            Content = scrollView;
            // The root background is chosen once here from the app's stored theme and is not
            // re-read later in this class.
            if (GlobalSettings.Instance.CurrentTheme == OSAppTheme.Light)
            {
                contentStackLayout.BackgroundColor = Color.White;
            }
            else
            {
                contentStackLayout.BackgroundColor= Color.Black;
            }

            // Subscriptions added to disposables are released when the page deactivates, and this
            // block runs again on the next activation.
            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel, vm => vm.Title, v => v.Title);

                // The subscription is kept in a field so the Disposable.Create below can release
                // it. WhenAnyValue emits the current DeviceDetails at once and again each time the
                // property is reassigned, but not when items are added to the same collection. If
                // ViewModel is null at activation, no subscription is made and the field stays
                // null.
                _deviceDetailsObservable = this.ViewModel?
                    .WhenAnyValue(x => x.DeviceDetails)
                    .Subscribe(collection =>
                {
                    // A null value leaves the previously built tiles on screen.
                    if (collection != null)
                    {
                        // Clearing first makes a new DeviceDetails value replace the old tiles
                        // instead of appending to them.
                        contentStackLayout.Children.Clear();
                        // Wrapping rows let several fixed-width tiles sit side by side on wide
                        // screens and stack on narrow ones.
                        var flexTiles = new FlexLayout();
                        flexTiles.Wrap = FlexWrap.Wrap;
                        flexTiles.Direction = FlexDirection.Row;
                        flexTiles.JustifyContent = FlexJustify.Start;
                        flexTiles.AlignContent = FlexAlignContent.Start;
                        flexTiles.AlignItems = FlexAlignItems.Start;
                        flexTiles.Padding = new Thickness(2.5);
                        foreach (var item in collection)
                        {
                            // Each group's tile is built in a queued main-thread action. The
                            // action is async so a Tag field can await the group fetch. Because
                            // the tile is added to flexTiles only at the end of its action, a
                            // group with a Tag field is appended after the fetch completes, which
                            // can be after groups that follow it in the collection.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var tile = new Frame
                                {
                                    HasShadow = true,
                                    CornerRadius = 0,
                                    Padding = new Thickness(0),
                                    Margin = new Thickness(10),
                                    BackgroundColor = Color.FromHex("#f5f7fb"),
                                };

                                var contentStack = new StackLayout
                                {
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(10),
                                };

                                // Both theme branches cast an application resource to Color, so
                                // ZAgraylight and ZAgrayDark must exist as Color resources or the
                                // cast throws.
                                contentStack.BackgroundColor = Color.FromHex("#f5f7fb");
                                if (GlobalSettings.Instance.CurrentTheme == OSAppTheme.Light)
                                {
                                   contentStack.BackgroundColor = (Color)Application.Current.Resources["ZAgraylight"];
                                }
                                else
                                {

                                    contentStack.BackgroundColor = (Color)Application.Current.Resources["ZAgrayDark"];
                                }

                                // A fixed width of 500 decides how many tiles fit in one row of
                                // the wrapping flexTiles.
                                contentStack.WidthRequest = 500;

                                // A local copy of the group that the event lambdas below capture.
                                var deviceDetail = item;
                                var tileStack = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    IsClippedToBounds = true,
                                    Margin = new Thickness(3,2.5),
                                };
                                var tileTitle = new Label
                                {
                                    Text = deviceDetail.Heading,
                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                    VerticalOptions = LayoutOptions.End,
                                    FontAttributes = FontAttributes.Bold,
                                    FontSize = 22,
                                    TextColor = (Color)Application.Current.Resources["ZAblue"]
                                };

                                tileStack.Children.Add(tileTitle);
                                // Only the group whose heading equals the localized DeviceDetails
                                // text gets the tappable device image. The match is on displayed
                                // text, so the heading must come from the same language resource.
                                if (deviceDetail.Heading == LanguageResources.AppResources.DeviceDetails)
                                {
                                    // DeviceImage is stored on the page because imageSelectedAsync
                                    // reads and replaces its Source. The device's saved photo URL
                                    // takes precedence over the group's own image when it is
                                    // non-null.
                                    DeviceImage = new Image
                                    {
                                        Source = ViewModel.Device?.DevicePhotoUrl ?? deviceDetail.DeviceImage,
                                        Aspect = Aspect.AspectFit,
                                        WidthRequest = 72,
                                        HeightRequest = 72,
                                        HorizontalOptions = LayoutOptions.End,
                                        GestureRecognizers =
                                        {
                                            new TapGestureRecognizer
                                            {
                                                Command = new Command(async () => await imageSelectedAsync())
                                            }
                                        }
                                    };
                                    
                                    // Applies the group's DeviceImage whenever that property
                                    // changes; WhenAnyValue also emits the current value as soon
                                    // as it subscribes.
                                    deviceDetail.WhenAnyValue(x => x.DeviceImage)
                                        .Subscribe(source =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // Setting null first forces the Image to reload even
                                                // when the new source equals the current one, since
                                                // assigning an equal value to a bindable property
                                                // raises no change.
                                                DeviceImage.Source = null;
                                                DeviceImage.Source = source;
                                            });
                                        });
                                    
                                    
                                    
                                    tileStack.Children.Add(DeviceImage);
                                }
                                

                                // The heading row goes in first so it sits above every field row
                                // of the tile.
                                contentStack.Children.Add(tileStack);
                                if (Device.RuntimePlatform == "iOS" )
                                {
                                    tile.HeightRequest =  deviceDetail.DeviceDetails.Count * 80 + 45;
                                }

                                this.Log().Debug(
                                    $" Populate from {deviceDetail.Heading}");
                                // Each field becomes one vertical detailStack: the title label
                                // first, then the input control chosen by the switch below.
                                foreach (var detail in deviceDetail.DeviceDetails)
                                {
                                    var detailStack = new StackLayout
                                    {
                                        Orientation = StackOrientation.Vertical,
                                        Margin = new Thickness(0,2.5),
                                        Padding = new Thickness(0),
                                        Spacing = 0,
                                        IsClippedToBounds = true,
                                    };
                                    var detailTitleLabel = new Label()
                                    {
                                        Text = detail.Title,
                                    };

                                    // The label colour follows the OS theme live (black in light,
                                    // white in dark), unlike the tile backgrounds, which read the
                                    // stored theme once.
                                    detailTitleLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                                    // Mandatory fields get " *" appended. Empty entries then reuse
                                    // this marked text as their placeholder.
                                    if (detail.IsMandatory)
                                    {
                                        detailTitleLabel.Text += " *";
                                    }

                                    // A negative bottom margin on Android pulls the input up
                                    // toward its label; iOS uses no offset.
                                    if (Device.RuntimePlatform == "Android")
                                    {
                                        detailTitleLabel.Margin = new Thickness(4, 0, 5, -8);
                                    }
                                    else if (Device.RuntimePlatform == "iOS")
                                    {
                                        detailTitleLabel.Margin =  new Thickness(4, 0, 5, -0);
                                    }

                                    // Queued main-thread actions run in order, so the title is
                                    // added before the control that each case queues after it.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        detailStack.Children.Add(detailTitleLabel);
                                    });

                                    
                                    // For an InputType not handled here, only the title label is
                                    // built, and detailStack is never added to the tile.
                                    switch (detail.InputType)
                                    {
                                        case InputType.Entry:
                                            var detailValueEntry = new Entry()
                                            {
                                                Margin = new Thickness(0),
                                            };
                                            // Every text change pushes the field's Property and
                                            // the new text into the group's subject; a null
                                            // subject drops the event. The subscription exists
                                            // before Text is set below, so assigning the initial
                                            // value also emits it once.
                                            Observable.FromEventPattern<EventHandler<TextChangedEventArgs>, TextChangedEventArgs>(
                                                    handler => detailValueEntry.TextChanged += handler,
                                                    handler => detailValueEntry.TextChanged -= handler)
                                                .Select(args => args.EventArgs.NewTextValue)
                                                .Subscribe((text) => deviceDetail.DeviceValueChangedSubject?.OnNext(
                                                    new DeviceValueChangedEventArgs
                                                    {
                                                        Changeable = detail.IsChangeable, DeviceProperty = detail.Property,
                                                        Value = text
                                                    }));
                                            if (detail.IsChangeable)
                                            {
                                                Observable.FromEventPattern<EventHandler<TextChangedEventArgs>, TextChangedEventArgs>(
                                                        handler => detailValueEntry.TextChanged += handler,
                                                        handler => detailValueEntry.TextChanged -= handler)
                                                    .Select(args => args.EventArgs.NewTextValue)
                                                    .Subscribe((text) => deviceDetail.DeviceValueChangedSubject?.OnNext(
                                                        new DeviceValueChangedEventArgs
                                                        {
                                                            Changeable = detail.IsChangeable, DeviceProperty = detail.Property,
                                                            Value = text
                                                        }));
                                            }
                                            else
                                            {
                                                // Fields that are not changeable still show their
                                                // value but cannot be typed into.
                                                detailValueEntry.IsReadOnly = true;
                                            }
                                            // A null or empty value shows the field title,
                                            // asterisk included, as a hint instead of text.
                                            if (string.IsNullOrEmpty(detail.Value))
                                            {
                                                detailValueEntry.Placeholder = detailTitleLabel.Text;
                                            }
                                            else
                                            {
                                                detailValueEntry.Text = detail.Value;
                                            }
                                            // The control and its detailStack are attached in one
                                            // queued action, after the title label queued earlier.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                detailStack.Children.Add(detailValueEntry);
                                                contentStack.Children.Add(detailStack);
                                            });
                                            break;
                                        // Same as Entry but masked. Changes are only forwarded
                                        // when the field is changeable, and that subscription also
                                        // fires once when the initial Text is assigned.
                                        case InputType.Password:
                                            var passwordValueEntry = new Entry()
                                            {
                                                Margin = new Thickness(0, 5)
                                            };
                                            if (detail.IsChangeable)
                                            {
                                                Observable.FromEventPattern<EventHandler<TextChangedEventArgs>, TextChangedEventArgs>(
                                                        handler => passwordValueEntry.TextChanged += handler,
                                                        handler => passwordValueEntry.TextChanged -= handler)
                                                    .Select(args => args.EventArgs.NewTextValue)
                                                    .Subscribe((text) => deviceDetail.DeviceValueChangedSubject?.OnNext(
                                                        new DeviceValueChangedEventArgs
                                                        {
                                                            Changeable = detail.IsChangeable, DeviceProperty = detail.Property,
                                                            Value = text
                                                        }));
                                            }
                                            else
                                            {
                                                passwordValueEntry.IsReadOnly = true;
                                            }
                                            if (string.IsNullOrEmpty(detail.Value))
                                            {
                                                passwordValueEntry.Placeholder = detailTitleLabel.Text;
                                            }
                                            else
                                            {
                                                passwordValueEntry.Text = detail.Value;
                                            }
                                            // Masking is set after the text, so any existing value
                                            // is hidden as well.
                                            passwordValueEntry.IsPassword = true;

                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                detailStack.Children.Add(passwordValueEntry);
                                                contentStack.Children.Add(detailStack);
                                            });
                                            break;
                                        case InputType.Picker:
                                            // The picker lists the field's Choices and starts on
                                            // its current Value.
                                            var picker = new Picker
                                            {
                                                ItemsSource = detail.Choices,
                                                SelectedItem = detail.Value,
                                                Margin = new Thickness(0, 5),
                                            };
                                            // On iOS the selection is committed only when the
                                            // picker closes, not on each scroll of the wheel.
                                            picker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
                                            // WhenAnyValue emits the starting selection once on
                                            // subscription, then each committed change.
                                            picker.WhenAnyValue(x => x.SelectedItem).Subscribe(selectedItem =>
                                            {
                                                // A per-field Callback replaces the subject route.
                                                // Both routes cast SelectedItem to string, so
                                                // Choices must hold strings or null, or the cast
                                                // throws.
                                                if (detail.Callback != null)
                                                {
                                                    detail.Callback((string)picker.SelectedItem);
                                                }
                                                else
                                                {
                                                    deviceDetail.DeviceValueChangedSubject?.OnNext(
                                                        new DeviceValueChangedEventArgs
                                                        {
                                                            Changeable = detail.IsChangeable, DeviceProperty = detail.Property,
                                                            Value = (string)picker.SelectedItem
                                                        });
                                                }

                                                // Any selection can fill or clear a mandatory field,
                                                // so Save availability is recomputed after each one.
                                                ViewModel.IsSafeButtonEnabled = ViewModel.IsMandatorySet();
                                            });
                                            
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                detailStack.Children.Add(picker);
                                                contentStack.Children.Add(detailStack);
                                            });
                                            break;
                                        // Shows the device's org unit in a read-only-looking
                                        // entry. Tapping the row opens a tree popup for the
                                        // device's organization, and the optional X clears the
                                        // unit.
                                        case InputType.TreeView:
                                            var treeViewStack = new StackLayout()
                                            {
                                                Orientation = StackOrientation.Horizontal, 
                                            };
                                            var selectedBranchStack = new StackLayout()
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                Margin = new Thickness(0,5),
                                            };
                                            var selectedBranchEntry = new Entry
                                            {
                                                Text = ViewModel.Device?.DeviceOrgUnit?.Name
                                            };
                                            selectedBranchStack.HorizontalOptions = LayoutOptions.FillAndExpand;
                                            selectedBranchEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                                            // InputTransparent lets taps fall through to the row's
                                            // gesture recognizer instead of focusing the entry for
                                            // typing.
                                            selectedBranchEntry.InputTransparent = true;
                                            var treeViewTapGestureSelectedBranch = new TapGestureRecognizer();
                                            selectedBranchStack.GestureRecognizers.Add(treeViewTapGestureSelectedBranch);
                                            selectedBranchStack.Children.Add(selectedBranchEntry);
                                            treeViewTapGestureSelectedBranch.Events().Tapped.Subscribe(async args =>
                                            {
                                                // Without an organization there is no tree to pick
                                                // from, so the tap does nothing.
                                                if (ViewModel.Device.DeviceOrganization != null)
                                                {
                                                    await PopupNavigation.Instance.PushAsync(new TreeViewPopupPage(
                                                        ViewModel.Device.DeviceOrganization.Id.ToString(),
                                                        orgUnit =>
                                                        {
                                                            // A null result from the popup leaves the current
                                                            // unit and entry unchanged.
                                                            if (orgUnit != null)
                                                            {
                                                                selectedBranchEntry.Text = orgUnit.Name;
                                                                ViewModel.Device.DeviceOrgUnit = orgUnit;
                                                                // DeviceOrgChanged records that the org unit was
                                                                // edited, next to the new unit stored on Device.
                                                                ViewModel.DeviceOrgChanged = true;
                                                                ViewModel.IsSafeButtonEnabled =
                                                                    ViewModel.IsMandatorySet();
                                                            }
                                                        }));
                                                }
                                            });
                                            var clearSelectedBranchStackLayout = new StackLayout
                                            {
                                                HorizontalOptions = LayoutOptions.End,
                                                VerticalOptions = LayoutOptions.Center,
                                            };
                                            // The X label ignores input so the tap is handled by
                                            // the surrounding stack's recognizer.
                                            var clearSelectedBranchLabel = new Label()
                                            {
                                                Text = "X",
                                                InputTransparent = true,
                                            };
                                            clearSelectedBranchLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                                            var clearSelectedBranchTapGesture = new TapGestureRecognizer();
                                            // Clearing removes the unit from Device and empties
                                            // the entry, then re-checks mandatory fields.
                                            clearSelectedBranchTapGesture.Events().Tapped.Subscribe(args =>
                                            {
                                                ViewModel.Device.DeviceOrgUnit = null;
                                                selectedBranchEntry.Text = "";
                                                ViewModel.IsSafeButtonEnabled = ViewModel.IsMandatorySet();
                                            });
                                            clearSelectedBranchStackLayout.GestureRecognizers.Add(clearSelectedBranchTapGesture);
                                            clearSelectedBranchStackLayout.Children.Add(clearSelectedBranchLabel);
                                            treeViewStack.Children.Add(selectedBranchStack);
                                            // The clear button is only offered when the field is
                                            // changeable.
                                            if (detail.IsChangeable)
                                            {
                                                treeViewStack.Children.Add(clearSelectedBranchStackLayout);
                                            }

                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                detailStack.Children.Add(treeViewStack);
                                                contentStack.Children.Add(detailStack);
                                            });
                                            break;
                                        // Shows the device's groups as chips in a wrapping layout,
                                        // with a picker below it to add another group by name.
                                        case InputType.Tag:
                                            var flexLayout = new FlexLayout
                                            {
                                                Margin = new Thickness(0, 10,0,0),
                                                Wrap = FlexWrap.Wrap,
                                                Direction = FlexDirection.Row,
                                                JustifyContent = FlexJustify.Start,
                                                AlignContent = FlexAlignContent.Start,
                                                AlignItems = FlexAlignItems.Start,
                                                Padding = new Thickness(2.5)
                                            };
                                            // A fresh observable copy of Device.DeviceGroups backs
                                            // the chips. Adding or removing from it updates the
                                            // layout, but Device.DeviceGroups must be changed
                                            // separately; the picker handler and CreateTagCell
                                            // both change the two lists together.
                                            if (ViewModel.Device.DeviceGroups != null)
                                            {
                                                ViewModel.DeviceGroups = new ObservableCollection<DeviceGroupBase>(ViewModel.Device.DeviceGroups);
                                            }
                                            else
                                            {
                                                ViewModel.DeviceGroups = new ObservableCollection<DeviceGroupBase>();
                                            }

                                            // The chip layout is bound to this collection, so each
                                            // group in it gets one cell from CreateTagCell with
                                            // that group as its BindingContext.
                                            BindableLayout.SetItemsSource(flexLayout, ViewModel.DeviceGroups);

                                            var dataTemplate = new DataTemplate(CreateTagCell);

                                            BindableLayout.SetItemTemplate(flexLayout, dataTemplate);
                                            var picker2 = new Picker();
                                            // As with the plain picker, iOS commits the choice
                                            // only when the picker is dismissed.
                                            picker2.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
                                            picker2.ItemsSource = detail.Choices;
                                            picker2.SelectedItem = detail.Value;

                                            DeviceManagement deviceC = new DeviceManagement();
                                            // This await suspends the tile builder until the
                                            // current user's groups arrive, so the rest of this
                                            // tile is built later on resumption.
                                            var devices = await deviceC.getDeviceGroups(GlobalSettings.Instance.CurrentUser.Id.ToString(), true);
                                            DeviceGroupBase[] deviceGroups = devices;
                                            picker2.WhenAnyValue(x => x.SelectedItem).Subscribe(selectedItem =>
                                            {
                                                // Device.DeviceGroups may be null; it is created
                                                // here so the Add below has a list to add to.
                                                if (ViewModel.Device.DeviceGroups == null)
                                                {
                                                    ViewModel.Device.DeviceGroups = new List<DeviceGroupBase>();
                                                }

                                                // Picker items are names; the first fetched group
                                                // with a matching name is the one added.
                                                var selectedDeviceGroup = deviceGroups.Where(x => x.Name == (string)picker2.SelectedItem).FirstOrDefault();


                                                // A null selection, or a name absent from the
                                                // fetched groups, adds nothing.
                                                if (selectedItem != null && selectedDeviceGroup != null)
                                                {
                                                    // Both lists change on the main thread because
                                                    // ViewModel.DeviceGroups drives the bound chip
                                                    // layout.
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        ViewModel.Device.DeviceGroups.Add(selectedDeviceGroup);
                                                        ViewModel.DeviceGroups.Add(selectedDeviceGroup);
                                                        ViewModel.DeviceGroupsChanged = true;
                                                        ViewModel.IsSafeButtonEnabled = ViewModel.IsMandatorySet();
                                                    });

                                                }
                                            });
                                            picker2.Margin = new Thickness(0,5);

                                            // The chips go above the picker so added groups appear
                                            // above the control used to pick them.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                detailStack.Children.Add(flexLayout);
                                                detailStack.Children.Add(picker2);
                                                contentStack.Children.Add(detailStack);
                                            });
                                            break;
                                    }

                                    
                                    // Non-changeable fields ignore all touches. For pickers and
                                    // tag lists this is the only thing that blocks edits, since
                                    // only entries are made read-only.
                                    if (!detail.IsChangeable)
                                    {
                                        detailStack.InputTransparent = true;
                                    }
                                }

                                // The group's stack becomes one tile in the wrapping layout once
                                // its action finishes.
                                flexTiles.Children.Add(contentStack);
                            });
                        }

                        // flexTiles is attached at once, before any queued tile action runs, so
                        // tiles show up as each action adds them.
                        contentStackLayout.Children.Add(flexTiles);
                        // This action is queued after every tile builder, so it runs after their
                        // synchronous parts, including the pickers' first emissions. Save
                        // therefore starts disabled until the user makes a change.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewModel.IsSafeButtonEnabled = false;
                        });
                    }
                });
                // Wraps the stored subscription so that deactivation disposes it along with the
                // other bindings.
                Disposable.Create(() => _deviceDetailsObservable?.Dispose())
                    .DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disposables);
                // Two-way binding keeps the button's enabled state and IsSafeButtonEnabled the
                // same in both directions.
                this.Bind(ViewModel, vm => vm.IsSafeButtonEnabled, v => v.SaveButton.IsEnabled);
                // The icon mirrors the enabled flag: the white image when Save is allowed and the
                // gray one otherwise.
                this.OneWayBind(ViewModel, vm => vm.IsSafeButtonEnabled, v => v.SaveButton.IconImageSource, isEnabled => isEnabled ? ImageSource.FromFile("save_white.png") : ImageSource.FromFile("save_gray.png"));
            });
        }

        /// <summary>
        /// Opens an image popup seeded with the current picture. The popup's callback uploads the
        /// chosen file as the photo of the user's mobile gateway device, then shows the returned
        /// URL and stores it on Device. Nothing happens when no gateway id is set.
        /// </summary>
        private async Task imageSelectedAsync()
        {
            if (GlobalSettings.Instance.GatewayId == null)
            {
                return;
            }

            await PopupNavigation.Instance.PushAsync(new ImagePopupPage(async mediaFile =>
            {
                // The upload runs only when the device both has a camera and supports picking
                // photos; otherwise the callback does nothing.
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsPickPhotoSupported)
                {
                    var deviceManagement = new DeviceManagement();
                    var gatewayDeviceId = GlobalSettings.Instance.CurrentUser.MobileGateway.Id;
                    // An Id of 0 counts as not yet resolved, so the gateway is looked up by its
                    // DeviceId and that record's Id is used for the upload instead.
                    if (gatewayDeviceId == 0)
                    {
                        var gatewayDevice = await deviceManagement.getDeviceByDeviceIdAsync(GlobalSettings
                            .Instance.CurrentUser.MobileGateway.DeviceId);
                        gatewayDeviceId = gatewayDevice.Id;
                    }

                    // With no file, the callback hides any loading indicator, shows an
                    // invalid-file toast and returns without closing the popup.
                    if (mediaFile == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        _userDialogs.Toast(LanguageResources.AppResources.FileInvalid);
                        return;
                    }


                    // The file stream stays open and the loading indicator stays visible only for
                    // the length of the upload.
                    using (var stream = mediaFile.GetStream())
                    {
                        using (this._userDialogs.Loading())
                        {
                            var response = await deviceManagement.uploadDevicePhoto(gatewayDeviceId.ToString(), stream);

                            // The popup is closed once the upload returns, whether it succeeded or
                            // failed.
                            await PopupNavigation.Instance.PopAsync();
                            if (response.Result)
                            {
                                _userDialogs.Toast(LanguageResources.AppResources.ImageUploadSuccess);
                                // On success the Response must be a string dictionary with a "url"
                                // key. If the URL is not absolute, the success toast still shows
                                // but the image stays unchanged.
                                if (Uri.TryCreate(((Dictionary<string, string>) response.Response)["url"], UriKind.Absolute, out Uri uri))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        DeviceImage.Source = ImageSource.FromUri(uri);
                                        // Storing the URL on Device makes later tile rebuilds show
                                        // this photo, because the image source prefers
                                        // DevicePhotoUrl.
                                        ViewModel.Device.DevicePhotoUrl = uri.ToString();
                                    });
                                }
                            }
                            else
                            {
                                // On failure the Response is read as a string: the server's
                                // message is shown if present, otherwise a generic failure text.
                                if (string.IsNullOrEmpty((string) response.Response))
                                {
                                    _userDialogs.Toast(LanguageResources.AppResources.ImageUploadFailed);
                                }
                                else
                                {
                                    _userDialogs.Toast((string)response.Response);
                                }
                            }
                        }
                    }
                }
            }, DeviceImage.Source));
        }

        /// <summary>
        /// Null until the details tile is built; imageSelectedAsync reads its Source when opening
        /// the popup.
        /// </summary>
        public Image DeviceImage { get; private set; }
        private IDisposable _deviceDetailsObservable;

        /// <summary>
        /// Builds one tag chip for the bound group: an icon, the group name and an X. Tapping the X
        /// removes the group with that name from both Device.DeviceGroups and the bound observable
        /// copy.
        /// </summary>
        private object CreateTagCell()
        {
            var contentView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            FlexLayout.SetAlignSelf(contentView, FlexAlignSelf.Start);
            var tagNameImage = new Image
            {
                Source = ImageSource.FromFile("device_hub.png"),
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(10,0,0,0),
            };
            var nameLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
            };
            // Black in both themes because the chip background is always light gray.
            nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.Black);

            // The name comes from the cell's BindingContext, the DeviceGroupBase that
            // BindableLayout assigns to this cell.
            nameLabel.SetBinding(Label.TextProperty, nameof(DeviceGroupBase.Name));

            nameLabel.VerticalOptions = LayoutOptions.Center;
            nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            nameLabel.LineBreakMode = LineBreakMode.WordWrap;

            var recognizerStack = new StackLayout();
            recognizerStack.HorizontalOptions = LayoutOptions.End;
            // The X sits in its own stack at the end of the row so the whole stack, not just the
            // glyph, takes the tap.
            recognizerStack.VerticalOptions = LayoutOptions.Center;

            var recognizerLabel = new Label()
            {
                Text = "X",
                InputTransparent = true,
            };
            recognizerLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.Black);
            recognizerStack.Margin = new Thickness(0,0, 10,0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Events().Tapped.Subscribe(args =>
            {
                // The group is found by the label's displayed name, so with duplicate names the
                // first matching entry is removed.
                var groupToDelete = ViewModel.Device.DeviceGroups.Where(x => x.Name == nameLabel.Text).FirstOrDefault();
                // Removal happens on the main thread because the bound layout reacts to changes in
                // ViewModel.DeviceGroups.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.Device.DeviceGroups.Remove(groupToDelete);
                    ViewModel.DeviceGroups.Remove(groupToDelete);
                });
                // Marks the groups as edited and re-checks mandatory fields so Save reflects the
                // removal.
                ViewModel.DeviceGroupsChanged = true;
                ViewModel.IsSafeButtonEnabled = ViewModel.IsMandatorySet();
            });
            
            
            recognizerStack.GestureRecognizers.Add(tapGestureRecognizer);
            recognizerStack.Children.Add(recognizerLabel);
            contentView.Children.Add(tagNameImage);
            contentView.Children.Add(nameLabel);
            contentView.Children.Add(recognizerStack);

        
            

            // A height of 30 with corner radius 15 and zero frame padding makes the chip's ends
            // fully round, since 15 is half of 30.
            contentView.HeightRequest = 30;
            
            var tagFrame = new Frame
            {
                CornerRadius = 15,
                Margin = 2.5,
            };
            tagFrame.Padding = 0;
            tagFrame.BackgroundColor = Color.LightGray;
            tagFrame.Content = contentView;
            return tagFrame;
        }
    }
}

/*
 * Shows and edits one IoT device, either this phone acting as a mobile gateway or an attached end
 * device, and creates or updates it on the server through DeviceManagement. On activation the
 * constructor picks the device: one passed in, the stored gateway looked up by GatewayId, or an
 * end device looked up by serial number. When the lookup finds nothing, it builds a new local
 * Device. It then builds sections of cell view models that all share one subject. Edits pushed
 * into that subject are written into Device by reflection and set change flags that enable Save.
 * SaveCommand then either creates the device or sends only the changed parts and clears the flags,
 * and a nested JSON converter flattens nested product variant and organisation unit objects to
 * their ids before reading a Device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Media.Abstractions;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.BrateVik;
using DranoDor.IoT.API;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.API.RequestMessages;
using DranoDor.IoT.Models.ProductVariants.Devices;
using DranoDor.IoT.Models.Shared;

#nullable enable
namespace QuabeTro.ViewModels;

/// <summary>
/// All loading waits for view activation, so nothing is fetched at construction. IsCommEndpoint
/// selects gateway or end-device behaviour for building cells, checking required fields and saving.
/// </summary>
public class IoTDeviceGeneralSettingsViewModel : BaseViewModel
{
    private DranoDor.IoT.API.Controller.BaseController? _baseController;

    private DranoDor.IoT.API.Controller.DeviceController? _deviceController;

    private QuabeTro.Services.IIdentityService? _identityService;

    private DranoDor.IoT.API.RequestMessages.AuthRequestMessage? _authRequest;

    /// <summary>
    /// Serial number of the end device. It is replaced by production data or a register signature
    /// when it comes in empty.
    /// </summary>
    private string? _serialNumber;

    /// <summary>
    /// Shared NLog logger, used only by fillFromTextFields. The other methods log through Splat.
    /// </summary>
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Created in the constructor. Every device lookup, create and update in this class goes
    /// through this one instance.
    /// </summary>
    private QuabeTro.BrateVik.DeviceManagement _deviceManagement;

    private DranoDor.IoT.API.ZaCloudClient _zaCloudClient;

    private int _pointCount = 3;

    private DranoDor.IoT.API.Controller.ProductVariantController _productVariantController;

    /// <summary>
    /// Set only on the constructor's end-device path when a belteMex is given. createDevice's
    /// end-device branch attaches the new device to it and stores it.
    /// </summary>
    private QuabeTro.Models.IBelteMex _belteMex;

    private DranoDor.IoT.Models.ProductVariants.Devices.Device _device;

    private System.Collections.ObjectModel.ObservableCollection<IoTDeviceDetailsCellViewModel> _deviceDetails;

    private bool _isActivityIndicatorRunning;

    private bool _isSendTelemetryDataButtonEnabled;

    private string _createDeviceButtonText;

    private bool _isSafeButtonEnabled;

    private bool _deviceOrgSelected;

    /// <summary>
    /// Static, so every instance of this view model shows dialogs through the same IUserDialogs.
    /// </summary>
    private static Acr.UserDialogs.IUserDialogs _userDialogs = Acr.UserDialogs.UserDialogs.Instance;

    /// <summary>
    /// Resolved once per instance from the Splat locator. The cast throws InvalidCastException if
    /// the registered LiteDBService&lt;User&gt; is not a UserLiteDBService.
    /// </summary>
    private QuabeTro.Services.Database.UserLiteDBService _userDBService = (QuabeTro.Services.Database.UserLiteDBService)Splat.DependencyResolverMixins.GetService<QuabeTro.Services.Database.LiteDBService<QuabeTro.Models.User>>(Splat.Locator.Current);

    /// <summary>
    /// One channel shared by every cell view model built here. Cells push edits into it, and the
    /// subscription made on activation applies them to Device. It is readonly, so all cells and
    /// that subscription keep the same instance.
    /// </summary>
    private readonly System.Reactive.Subjects.Subject<DeviceValueChangedEventArgs> _deviceValueChangedSubject = new System.Reactive.Subjects.Subject<DeviceValueChangedEventArgs>();

    /// <summary>
    /// Only stores arguments and creates commands. When device is not null, it takes precedence
    /// over isCommEndpoint and belteMex once activation runs.
    /// </summary>
    public IoTDeviceGeneralSettingsViewModel(bool isCommEndpoint, DranoDor.IoT.Models.ProductVariants.Devices.Device? device = null, QuabeTro.Models.IBelteMex? belteMex = null, System.Reactive.Concurrency.IScheduler? mainThreadScheduler = null, System.Reactive.Concurrency.IScheduler? taskPoolScheduler = null, ReactiveUI.IScreen? hostScreen = null) : 
            base("IoTDevice", mainThreadScheduler, taskPoolScheduler, hostScreen)
    {

        #nullable disable
        IsCommEndpoint = isCommEndpoint;
        // Save always runs through saveImpl, which chooses between updating and creating at
        // execution time.
        SaveCommand = ReactiveUI.ReactiveCommand.CreateFromObservable(saveImpl);
        ListItemSelected = ReactiveUI.ReactiveCommand.CreateFromObservable<IoTDeviceDetailsCellViewModel, System.Threading.Tasks.Task>((gatewayOption) => ListItemSelectedImpl(gatewayOption));
        CurrentUser = GlobalSettings.Instance.CurrentUser;
        // Must exist before activation, because every setup path and cell builder below calls it.
        _deviceManagement = new QuabeTro.BrateVik.DeviceManagement();
        // The handler is an async lambda cast to Action, so WhenActivated does not wait for it.
        // Everything after the first await runs after activation has returned.
        ReactiveUI.ViewForMixins.WhenActivated(this, (System.Action<System.Reactive.Disposables.CompositeDisposable>)(async (disposables) =>
        {
            // Debug aid: logs each section heading whenever DeviceDetails is replaced by a
            // non-empty collection. Null or empty collections are filtered out, and changes made
            // inside an existing collection do not fire this.
            System.ObservableExtensions.Subscribe(System.Reactive.Linq.Observable.Where(ReactiveUI.WhenAnyMixin.WhenAnyValue<IoTDeviceGeneralSettingsViewModel, System.Collections.ObjectModel.ObservableCollection<IoTDeviceDetailsCellViewModel>>(this, (x) => x.DeviceDetails), (d) => d is not null && !Acr.Collections.EnumerableExtensions.IsEmpty<IoTDeviceDetailsCellViewModel>(d)), (deviceDetails) =>
            {
                foreach (IoTDeviceDetailsCellViewModel deviceDetail in deviceDetails)
                {
                    Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("Item Name: " + deviceDetail.Heading);
                }
            });
            // A device supplied by the caller is shown as is. The early return also skips the
            // DeviceValueChanged subscription below, so on this path cell edits are not written
            // into Device.
            if (device is not null)
            {
                Device = device;
                DeviceDetails = await getDeviceDetailsAsync();
                return;
            }
            // Gateway setup loads or prepares the phone's gateway. Otherwise the end device is
            // resolved from belteMex.
            if (IsCommEndpoint)
            {
                await setupAsGatewayAsync();
            }
            else
            {
                Title = "Device General IoT Settings";
                if (belteMex is not null)
                {
                    _belteMex = belteMex;
                    await setupEndDevice(belteMex);
                }
            }
            // Runs after setup so the cell builders read the Device just assigned. Assigning
            // DeviceDetails on the main thread raises its change notification there.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => DeviceDetails = await getDeviceDetailsAsync());
            // Applies each cell edit to Device. Example: DeviceProperty "DeviceLocation.City" with
            // Value "Berlin" writes DeviceLocation.City. If the required fields are present, it
            // also sets LocationHasChanged and enables Save.
            this.DeviceValueChanged.Subscribe<DeviceValueChangedEventArgs>(async (deviceValueChanged) =>
            {
                // Edits from cells marked not changeable are dropped before any reflection or
                // logging.
                if (!deviceValueChanged.Changeable)
                {
                    return;
                }
                try
                {
                    PropertyInfo propertyInfo;
                    if (deviceValueChanged.DeviceProperty.StartsWith("DeviceLocation"))
                    {
                        // "DeviceLocation." is 15 characters, so this strips the prefix. For
                        // example, "DeviceLocation.Zip" becomes "Zip", which is then looked up on
                        // the DeviceLocation object.
                        string text = deviceValueChanged.DeviceProperty.Substring(15);
                        propertyInfo = Device.DeviceLocation.GetType().GetProperty(text, BindingFlags.Instance | BindingFlags.Public);
                        if (propertyInfo != null && propertyInfo.CanWrite)
                        {
                            object value = propertyInfo.GetValue(Device.DeviceLocation);
                            // Only a real change is written. Comparing the current value's string
                            // form with the new string means re-sending the same text sets no flag
                            // and does not enable Save.
                            if (value is null || value.ToString() != deviceValueChanged.Value)
                            {
                                // SetValue is given a string. A property of another type makes
                                // SetValue throw, and the catch below logs that.
                                propertyInfo.SetValue(Device.DeviceLocation, deviceValueChanged.Value);
                                // The value is already written to Device even when this check
                                // fails. The change flag and Save stay off until a later edit
                                // passes, because IsMandatorySet itself turns Save off on failure.
                                if (IsMandatorySet())
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => LocationHasChanged = IsSafeButtonEnabled = true);
                            }
                        }
                    }
                    else
                    {
                        // Any other name is looked up directly on Device. Dotted names that do not
                        // start with DeviceLocation, such as DeviceOrganization.Name, match no
                        // property and change nothing here.
                        propertyInfo = Device.GetType().GetProperty(deviceValueChanged.DeviceProperty, BindingFlags.Instance | BindingFlags.Public);
                        if (propertyInfo != null && propertyInfo.CanWrite)
                        {
                            object value = propertyInfo.GetValue(Device);
                            if (value is null || value.ToString() != deviceValueChanged.Value)
                            {
                                propertyInfo.SetValue(Device, deviceValueChanged.Value);
                                if (IsMandatorySet())
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => DeviceCoreHasChanged = IsSafeButtonEnabled = true);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Logged and not rethrown, so later edits are still handled.
                    Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("Exception setting deviceProperty: " + deviceValueChanged.DeviceProperty);
                }
                Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("Device Property Changed: " + deviceValueChanged.DeviceProperty);
                Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("Device Value: " + deviceValueChanged.Value);
            });
        }));
        #nullable restore
    }

    /// <summary>
    /// Observable.Start runs saveLamda on its default scheduler and emits the Task it returns. The
    /// command therefore finishes once the save has started, not when it has ended.
    /// </summary>
    private System.IObservable<System.Threading.Tasks.Task> saveImpl()
    {
        #nullable disable
        return System.Reactive.Linq.Observable.Start(saveLamda);

        async System.Threading.Tasks.Task saveLamda()
        {

            #nullable enable
            // saveLamda runs off the UI thread, so hiding the keyboard is posted to the main
            // thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Xamarin.Forms.DependencyService.Get<QuabeTro.Services.IKeyboardHelper>().HideKeyboard());
            // IsEditing is set true only for a gateway that exists on the server, found at setup
            // or just created. End devices therefore always go to createDevice.
            if (IsEditing)
            {
                await updateDeviceAsync();
            }
            else
            {
                await createDevice();
            }
        }
    }

    /// <summary>
    /// Sends only the parts whose flags are set, each as its own call, and collects one line per
    /// part for a single alert. Example: with only LocationHasChanged set and the call succeeding,
    /// the alert text is a line break followed by DeviceLocationUpdated. With no flag set, the
    /// alert shows empty text.
    /// </summary>
    private async System.Threading.Tasks.Task updateDeviceAsync()
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            // DeviceCoreHasChanged is set by edits to properties directly on Device, such as
            // DeviceName or GatewayPassword.
            if (DeviceCoreHasChanged)
            {
                if (await _deviceManagement.updateDevice(Device))
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceCoreUpdated);
                }
                else
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceUpdateFailed);
                }
            }
            if (LocationHasChanged)
            {
                if (await _deviceManagement.updateDeviceLocation(Device))
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceLocationUpdated);
                }
                else
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceLocationUpdateFailed);
                }
            }
            // DeviceOrgChanged and DeviceGroupsChanged have internal setters and are never set
            // true in this class. Here they are only read, and cleared below.
            if (DeviceOrgChanged)
            {
                if (await _deviceManagement.assignToOrgUnit(Device))
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceOrgUpdated);
                }
                else
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceOrgUpdateFailed);
                }
            }
            if (DeviceGroupsChanged)
            {
                if (await _deviceManagement.updateVisibleGroupAssignments(Device))
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceGroupsUpdated);
                }
                else
                {
                    sb.AppendLine();
                    sb.Append(QuabeTro.LanguageResources.AppResources.DeviceGroupsUpdateFailed);
                }
            }
            // All four flags are cleared whether each call succeeded or failed. A failed part is
            // therefore sent again only after another edit sets its flag.
            DeviceGroupsChanged = (DeviceCoreHasChanged = (LocationHasChanged = (DeviceOrgChanged = false)));

            #nullable restore
            await _userDialogs.AlertAsync(sb.ToString(), null, QuabeTro.LanguageResources.AppResources.OK, default(System.Nullable<System.Threading.CancellationToken>));
        }
        catch (System.Exception ex)
        {
            // An exception skips both the flag reset and the alert, so the flags stay set for the
            // next save.
            Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug(ex, "Exception when updating Device");
        }

        #nullable disable
        // Runs after success and after an exception alike, so Save is always off once an update
        // attempt ends.
        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => IsSafeButtonEnabled = false);
    }

    /// <summary>
    /// The private setter raises change notification only when the whole Device is replaced. Field
    /// edits made through reflection in the edit subscription raise none.
    /// </summary>
    public DranoDor.IoT.Models.ProductVariants.Devices.Device Device
    {
        get => _device;
        private set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, DranoDor.IoT.Models.ProductVariants.Devices.Device>(this, ref this._device, value, nameof(Device));
    }

    /// <summary>
    /// Public setter. Replacing the collection, not editing it, is what the activation debug
    /// logging observes.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<IoTDeviceDetailsCellViewModel> DeviceDetails
    {
        get => _deviceDetails;
        set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, System.Collections.ObjectModel.ObservableCollection<IoTDeviceDetailsCellViewModel>>(this, ref this._deviceDetails, value, nameof(DeviceDetails));
    }

    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Threading.Tasks.Task> SaveCommand { get; set; }

    public bool IsActivityIndicatorRunning
    {
        get => _isActivityIndicatorRunning;
        set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, bool>(this, ref this._isActivityIndicatorRunning, value, nameof(IsActivityIndicatorRunning));
    }

    public bool IsSendTelemetryDataButtonEnabled
    {
        get => _isSendTelemetryDataButtonEnabled;
        set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, bool>(this, ref this._isSendTelemetryDataButtonEnabled, value, nameof(IsSendTelemetryDataButtonEnabled));
    }

    public ReactiveUI.ReactiveCommand<IoTDeviceDetailsCellViewModel, System.Threading.Tasks.Task> ListItemSelected { get; internal set; }

    public QuabeTro.Models.User CurrentUser { get; private set; }

    public bool IsCommEndpoint { get; set; }

    public string CreateDeviceButtonText
    {
        get => _createDeviceButtonText;
        set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, string>(this, ref this._createDeviceButtonText, value, nameof(CreateDeviceButtonText));
    }

    /// <summary>
    /// Exposes the subject only as an observable, so subscribers can read edits but cannot push
    /// them. Each access wraps the same subject again.
    /// </summary>
    public System.IObservable<DeviceValueChangedEventArgs> DeviceValueChanged => System.Reactive.Linq.Observable.AsObservable<DeviceValueChangedEventArgs>(_deviceValueChangedSubject);

    public bool IsSafeButtonEnabled
    {
        get => _isSafeButtonEnabled;
        set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, bool>(this, ref this._isSafeButtonEnabled, value, nameof(IsSafeButtonEnabled));
    }

    public bool DeviceOrgSelected
    {
        get => _deviceOrgSelected;
        set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged<IoTDeviceGeneralSettingsViewModel, bool>(this, ref this._deviceOrgSelected, value, nameof(DeviceOrgSelected));
    }

    /// <summary>
    /// Set only inside this class. It decides between update and create on save, and between the
    /// short and the full gateway layout.
    /// </summary>
    public bool IsEditing { get; private set; }

    /// <summary>
    /// LocationHasChanged and DeviceCoreHasChanged are plain auto-properties without change
    /// notification. They are set by the edit subscription and cleared after each save.
    /// </summary>
    public bool LocationHasChanged { get; private set; }

    public bool DeviceCoreHasChanged { get; private set; }

    public ObservableCollection<DranoDor.IoT.Models.ProductVariants.Devices.DeviceGroupBase> DeviceGroups { get; set; }

    public bool DeviceOrgChanged { get; internal set; }

    public bool DeviceGroupsChanged { get; internal set; }

    /// <summary>
    /// Read-only view used for end devices. Location fields show null when DeviceLocation is not
    /// set.
    /// </summary>
    private ObservableCollection<IoTDeviceDetailsCellViewModel> getDeviceDetailsCollection(DranoDor.IoT.Models.ProductVariants.Devices.Device device)
    {
        #nullable restore
        // Builds five sections in fixed order: device details, technical details, product details,
        // location and building. No field sets a Property name, so the edit subscription would
        // have nothing to map them to.
        ObservableCollection<IoTDeviceDetailsCellViewModel> result = new ObservableCollection<IoTDeviceDetailsCellViewModel>();
        // Only this first section is given the device photo URL.
        IoTDeviceDetailsCellViewModel ioTDeviceDetailsCellViewModel = new IoTDeviceDetailsCellViewModel(new List<DeviceDetail> { new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Name,
            Value = device.DeviceName,
            IsChangeable = false
        }, new DeviceDetail
        {
            Title = "ID",
            Value = device.DeviceId.ToString(),
            IsChangeable = false
        }, new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Description,
            Value = device.Description,
            IsChangeable = false
        } }, QuabeTro.LanguageResources.AppResources.DeviceDetails, _deviceValueChangedSubject, device.DevicePhotoUrl);
        result.Add(ioTDeviceDetailsCellViewModel);
        List<DeviceDetail> list = new List<DeviceDetail>();
        string value = "";
        // TryParse uses the current culture and returns false for null. An unparseable date leaves
        // an empty string, and a parsed one is re-formatted with the current culture's default
        // pattern.
        if (DateTime.TryParse(Device.registrationDate, out var result2))
        {
            value = result2.ToString();
        }
        list.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.RegistrationDate,
            Value = value,
            IsChangeable = false
        });
        list.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.FirmwareVersion,
            Value = device.FirmwareVersion,
            IsChangeable = false
        });
        string value2 = "";
        if (DateTime.TryParse(Device.FirmwareInstallDate, out result2))
        {
            value2 = result2.ToString();
        }
        list.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.InstallationDate,
            Value = value2,
            IsChangeable = false
        });
        IoTDeviceDetailsCellViewModel item = new IoTDeviceDetailsCellViewModel(list, QuabeTro.LanguageResources.AppResources.TechnicalDetails, _deviceValueChangedSubject);
        result.Add(item);
        List<DeviceDetail> list2 = new List<DeviceDetail>();
        // The ?. operators leave these values null when the device carries no product detail or
        // variant.
        list2.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.ProductDetails,
            Value = device.DeviceDetailProduct?.DisplayName,
            IsChangeable = false
        });
        list2.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Section,
            Value = device.DeviceDetailProduct?.ProductFieldDisplayName,
            IsChangeable = false
        });
        list2.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.ProductType,
            Value = device.DeviceDetailProduct?.ProductTypeDisplayName,
            IsChangeable = false
        });
        list2.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.ProductVariant,
            Value = device.ProductVariant?.DisplayName,
            IsChangeable = false
        });
        IoTDeviceDetailsCellViewModel item2 = new IoTDeviceDetailsCellViewModel(list2, QuabeTro.LanguageResources.AppResources.ProductDetails, _deviceValueChangedSubject);
        result.Add(item2);
        List<DeviceDetail> list3 = new List<DeviceDetail>();
        // Two-letter region codes from every specific culture, skipping neutral ones and the
        // invariant culture, which has an empty name. Distinct removes repeats; for example, en-US
        // and es-US both map to "US" and appear once.
        IEnumerable<string> choices = (from x in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures)
            where !x.IsNeutralCulture && x.Name.Length > 0
            select new RegionInfo(x.Name).TwoLetterISORegionName).Distinct();
        // Gets a picker with region choices but stays not changeable, so edits from it are dropped
        // by the subscription.
        list3.Add(new DeviceDetail
        {
            InputType = QuabeTro.Models.InputType.Picker,
            Choices = choices.ToArray(),
            Title = QuabeTro.LanguageResources.AppResources.Country,
            Value = device.DeviceLocation?.Country,
            IsChangeable = false
        });
        list3.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.City,
            Value = device.DeviceLocation?.City,
            IsChangeable = false
        });
        list3.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Zip,
            Value = device.DeviceLocation?.Zip,
            IsChangeable = false
        });
        list3.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Address,
            Value = device.DeviceLocation?.Address,
            IsChangeable = false
        });
        // Location and building values use ?. so a device without DeviceLocation shows empty cells
        // instead of throwing.
        IoTDeviceDetailsCellViewModel item3 = new IoTDeviceDetailsCellViewModel(list3, QuabeTro.LanguageResources.AppResources.Location, _deviceValueChangedSubject);
        result.Add(item3);
        IoTDeviceDetailsCellViewModel item4 = new IoTDeviceDetailsCellViewModel(new List<DeviceDetail>
        {
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Building,
                Value = device.DeviceLocation?.Building,
                IsChangeable = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Floor,
                Value = device.DeviceLocation?.Floor,
                IsChangeable = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Room,
                Value = device.DeviceLocation?.Room,
                IsChangeable = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.AdditionalInfo,
                Value = device.DeviceLocation?.AdditionalInfo,
                IsChangeable = false
            }
        }, QuabeTro.LanguageResources.AppResources.Building, _deviceValueChangedSubject);
        result.Add(item4);
        return result;
    }

    /// <summary>
    /// Sections: device details, technical details only when isEditing, customer (organisation,
    /// organisation unit, groups), gateway password, location and building. Two server calls, for
    /// organisations and groups, make this async, unlike the end-device builder.
    /// </summary>
    private async System.Threading.Tasks.Task<ObservableCollection<IoTDeviceDetailsCellViewModel>> getGatewayDeviceDetailsCollectionAsync(bool isEditing = false)
    {
        ObservableCollection<IoTDeviceDetailsCellViewModel> asGateway = new ObservableCollection<IoTDeviceDetailsCellViewModel>();
        // Each Property string is what the edit subscription resolves by reflection, so renaming
        // one breaks the mapping to Device.
        IoTDeviceDetailsCellViewModel item = new IoTDeviceDetailsCellViewModel(new List<DeviceDetail>
        {
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Name,
                Value = Device.DeviceName?.ToString(),
                Property = "DeviceName",
                IsMandatory = false
            },
            new DeviceDetail
            {
                Title = "ID",
                Value = Device.DeviceId.ToString(),
                Property = "DeviceId",
                IsChangeable = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Description,
                Value = Device.Description?.ToString(),
                Property = "Description",
                IsMandatory = false,
                IsChangeable = true
            }
        }, QuabeTro.LanguageResources.AppResources.DeviceDetails, _deviceValueChangedSubject, Device.DevicePhotoUrl);
        asGateway.Add(item);
        // Registration and firmware data are shown only for a gateway that already exists on the
        // server.
        if (isEditing)
        {
            List<DeviceDetail> list = new List<DeviceDetail>();
            string value = "";
            if (DateTime.TryParse(Device.registrationDate, out var result))
            {
                value = result.ToString();
            }
            list.Add(new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.RegistrationDate,
                Value = value,
                Property = "registrationDate",
                IsMandatory = false,
                IsChangeable = false
            });
            list.Add(new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.FirmwareVersion,
                Value = Device.FirmwareVersion?.ToString(),
                Property = "FirmwareVersion",
                IsMandatory = false,
                IsChangeable = false
            });
            string value2 = "";
            if (DateTime.TryParse(Device.FirmwareInstallDate, out result))
            {
                value2 = result.ToString();
            }
            list.Add(new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.InstallationDate,
                Value = value2,
                Property = "FirmwareInstallDate",
                IsMandatory = false,
                IsChangeable = false
            });
            IoTDeviceDetailsCellViewModel item2 = new IoTDeviceDetailsCellViewModel(list, QuabeTro.LanguageResources.AppResources.TechnicalDetails, _deviceValueChangedSubject);
            asGateway.Add(item2);
        }
        // Organisations are fetched for the current user. A null or empty result leaves an empty
        // choice array.
        DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganization[] deviceOrganizations = await _deviceManagement.getOrganizations(GlobalSettings.Instance.CurrentUser.Id.ToString());
        string[] orgs = new string[0];
        if (deviceOrganizations != null && deviceOrganizations.Count() != 0)
        {
            DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganization[] array = deviceOrganizations;
            orgs = array.Select((DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganization devOrgUnits) => devOrgUnits.Name).ToArray();
        }
        DranoDor.IoT.Models.ProductVariants.Devices.DeviceGroupBase[] deviceGroups = await _deviceManagement.getDeviceGroups(GlobalSettings.Instance.CurrentUser.Id.ToString(), true);
        // A null result from getDeviceGroups leaves the Groups cell with null Choices instead of
        // an empty array.
        string[] value3 = deviceGroups?.Select((DranoDor.IoT.Models.ProductVariants.Devices.DeviceGroupBase x) => x.Name).ToArray();
        List<DeviceDetail> list2 = new List<DeviceDetail>();
        list2.Add(new DeviceDetail
        {
            Callback = delegate(string pickedString)
            {
                if (!string.IsNullOrEmpty(pickedString))
                {
                    DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganization deviceOrganization = deviceOrganizations?.Where((DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganization devOrgUnits) => devOrgUnits.Name == pickedString).FirstOrDefault();
                    if (deviceOrganization != null)
                    {
                        Device.DeviceOrganization = deviceOrganization;
                    }
                }
            },
            Title = QuabeTro.LanguageResources.AppResources.Organisation,
            InputType = QuabeTro.Models.InputType.Picker,
            Choices = orgs,
            Value = (Device.DeviceOrganization?.Name ?? GlobalSettings.Instance.CurrentUser?.IoTuser?.Organization?.Name),
            Property = "DeviceOrganization.Name",
            IsMandatory = false,
            IsChangeable = true
        });
        list2.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.OrganisationUnit,
            Value = Device.DeviceOrganization?.Id.ToString(),
            InputType = QuabeTro.Models.InputType.TreeView,
            Property = "DeviceOrgUnit.Name",
            IsMandatory = false,
            IsChangeable = true
        });
        // No Value is set, so the Groups cell starts without preselected groups.
        list2.Add(new DeviceDetail
        {
            InputType = QuabeTro.Models.InputType.Tag,
            Choices = value3,
            Title = QuabeTro.LanguageResources.AppResources.Groups,
            Property = "DeviceGroups",
            IsMandatory = false,
            IsChangeable = true
        });
        IoTDeviceDetailsCellViewModel item3 = new IoTDeviceDetailsCellViewModel(list2, QuabeTro.LanguageResources.AppResources.Customer, _deviceValueChangedSubject);
        asGateway.Add(item3);
        IoTDeviceDetailsCellViewModel item4 = new IoTDeviceDetailsCellViewModel(new List<DeviceDetail>
        {
            new DeviceDetail
            {
                // The only field in this class marked IsMandatory. It matches the password check
                // in IsMandatorySet.
                InputType = QuabeTro.Models.InputType.Password,
                Title = QuabeTro.LanguageResources.AppResources.GatewayPassword,
                Value = Device?.GatewayPassword?.ToString(),
                Property = "GatewayPassword",
                IsMandatory = true,
                IsChangeable = true
            }
        }, QuabeTro.LanguageResources.AppResources.Gateway, _deviceValueChangedSubject);
        asGateway.Add(item4);
        List<DeviceDetail> list3 = new List<DeviceDetail>();
        IEnumerable<string> choices = (from x in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures)
            where !x.IsNeutralCulture && x.Name.Length > 0
            select new RegionInfo(x.Name).TwoLetterISORegionName).Distinct();
        list3.Add(new DeviceDetail
        {
            Callback = delegate(string pickedCountry)
            {
                // Writes the picked country straight into DeviceLocation, outside the
                // subject-based edit path.
                if (!string.IsNullOrEmpty(pickedCountry))
                {
                    Device.DeviceLocation.Country = pickedCountry;
                }
            },
            InputType = QuabeTro.Models.InputType.Picker,
            Choices = choices.ToArray(),
            Value = (Device.DeviceLocation?.Country ?? GlobalSettings.Instance.CurrentUser?.IoTuser?.Profile?.Country),
            Property = "DeviceLocation.Country",
            Title = QuabeTro.LanguageResources.AppResources.Country,
            IsChangeable = true
        });
        list3.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.City,
            Value = Device.DeviceLocation?.City,
            Property = "DeviceLocation.City",
            IsMandatory = false,
            IsChangeable = true
        });
        list3.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Zip,
            Value = Device.DeviceLocation?.Zip,
            Property = "DeviceLocation.Zip",
            IsMandatory = false
        });
        list3.Add(new DeviceDetail
        {
            Title = QuabeTro.LanguageResources.AppResources.Address,
            Value = Device.DeviceLocation?.Address,
            Property = "DeviceLocation.Address",
            IsMandatory = false
        });
        IoTDeviceDetailsCellViewModel item5 = new IoTDeviceDetailsCellViewModel(list3, QuabeTro.LanguageResources.AppResources.Location, _deviceValueChangedSubject);
        asGateway.Add(item5);
        IoTDeviceDetailsCellViewModel item6 = new IoTDeviceDetailsCellViewModel(new List<DeviceDetail>
        {
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Building,
                Value = Device.DeviceLocation?.Building,
                Property = "DeviceLocation.Building",
                IsMandatory = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Floor,
                Value = Device.DeviceLocation?.Floor,
                Property = "DeviceLocation.Floor",
                IsMandatory = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.Room,
                Value = Device.DeviceLocation?.Room,
                Property = "DeviceLocation.Room",
                IsMandatory = false
            },
            new DeviceDetail
            {
                Title = QuabeTro.LanguageResources.AppResources.AdditionalInfo,
                Value = Device.DeviceLocation?.AdditionalInfo,
                Property = "DeviceLocation.AdditionalInfo",
                IsMandatory = false
            }
        }, QuabeTro.LanguageResources.AppResources.Building, _deviceValueChangedSubject);
        asGateway.Add(item6);
        return asGateway;
    }

    /// <summary>
    /// Loads the gateway stored under GlobalSettings.GatewayId for editing. If none is found, it
    /// prepares a new local Device for the create path.
    /// </summary>
    public async System.Threading.Tasks.Task setupAsGatewayAsync()
    {
        CreateDeviceButtonText = QuabeTro.LanguageResources.AppResources.CreateNewMobileGateway;
        string gatewayId = GlobalSettings.Instance.GatewayId;
        IsSafeButtonEnabled = false;
        // A null GatewayId skips the lookup and goes straight to the create branch.
        DranoDor.IoT.Models.ProductVariants.Devices.Device gateway = gatewayId != null ? await _deviceManagement.getDeviceByDeviceIdAsync(gatewayId) : null;
        if (gateway != null)
        {
            // The found gateway is stored on the global user and on CurrentUser, and CurrentUser
            // is persisted.
            GlobalSettings.Instance.CurrentUser.MobileGateway = gateway;
            Title = gateway.DeviceName;
            IsEditing = true;
            Device = gateway;
            CurrentUser.MobileGateway = gateway;
            _userDBService.UpdateItem(CurrentUser);
        }
        else
        {
            Title = QuabeTro.LanguageResources.AppResources.CreateNewGateway;
            IsEditing = false;
            // A new random Guid string becomes the device id of the new gateway.
            Device = new DranoDor.IoT.Models.ProductVariants.Devices.Device(Guid.NewGuid().ToString(), true, 11, "")
            {
                MobileCommEndpoint = true
            };
            Device.Description = "QuabeTroGtw";
            // The platform's device name becomes the default gateway name. The description uses a
            // fixed text.
            Device.DeviceName = Xamarin.Essentials.DeviceInfo.Name;
            // Only set when both the current user and its IoTuser exist.
            if (GlobalSettings.Instance.CurrentUser != null && GlobalSettings.Instance.CurrentUser.IoTuser != null)
            {
                Device.DeviceOrgUnitId = GlobalSettings.Instance.CurrentUser.IoTuser.Organization.Id;
            }
            DranoDor.IoT.Models.ProductVariants.Devices.DeviceDetailProductVariant[] array = await _deviceManagement.getProductVariantsAsync(true);
            // The product variant is matched by the part number "QuabeTro". The fixed Id 27 is
            // used only when the variant list is null or has no such entry.
            int? num = (array?.Where((DranoDor.IoT.Models.ProductVariants.Devices.DeviceDetailProductVariant x) => x.PartNumber == "QuabeTro")?.FirstOrDefault())?.Id;
            Device.ProductVariantId = num ?? 27;
            // Address fields are prefilled from the user's profile. The geo position uses fixed
            // literal coordinates.
            Device.DeviceLocation = new DranoDor.IoT.Models.ProductVariants.Devices.DeviceLocation
            {
                AdditionalInfo = "",
                Address = GlobalSettings.Instance.CurrentUser?.IoTuser?.Profile?.Address,
                Building = "",
                City = GlobalSettings.Instance.CurrentUser?.IoTuser?.Profile?.City,
                Country = GlobalSettings.Instance.CurrentUser?.IoTuser?.Profile?.Country,
                DeviceGeoPosition = new DranoDor.IoT.Models.ProductVariants.Devices.DeviceGeoPosition(9.684, 49.28023),
                Floor = "",
                Room = "",
                State = GlobalSettings.Instance.CurrentUser?.IoTuser?.Profile?.State,
                Zip = GlobalSettings.Instance.CurrentUser?.IoTuser?.Profile?.Zip
            };
        }
    }

    /// <summary>
    /// Looks up the end device by the belteMex serial number and attaches it when found. Otherwise
    /// it builds a new local Device with a resolved id and fixed location values.
    /// </summary>
    public async System.Threading.Tasks.Task setupEndDevice(QuabeTro.Models.IBelteMex belteMex)
    {
        _serialNumber = belteMex.SerialNumber;
        #nullable restore
        // The lookup uses the serial number as given, before any fallback for an empty one.
        DranoDor.IoT.Models.ProductVariants.Devices.Device device = await _deviceManagement.getDeviceByDeviceIdAsync(_serialNumber);

        #nullable disable
        if (device != null)
        {
            Device = device;
            belteMex.IoTDevice = device;
            // Stores the belteMex under the current user's id so the link to the found device
            // persists.
            _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, belteMex);
        }
        else
        {
            // The DeviceId given here is overwritten below after the serial-number fallback.
            Device = new DranoDor.IoT.Models.ProductVariants.Devices.Device(_serialNumber, true, 11, "")
            {
                MobileCommEndpoint = true
            };

            #nullable restore
            Device.Description = belteMex.Title;
            // An empty serial number is replaced by the production data serial number. If that is
            // unavailable, it is replaced by a signature built from input registers.
            if (string.IsNullOrEmpty(_serialNumber))
            {
                DranoDor.LorneNix.Standard.FileData.clsFileProductionData productionData = await belteMex.getDeviceService().getProductionData();
                if (productionData != null)
                {
                    _serialNumber = productionData.SerialNumber;
                }
                else
                {
                    _serialNumber = getDeviceSignature(belteMex.DataStore.InputRegisters);
                }
            }
            Device.DeviceId = _serialNumber;
            // A CyleRo with a non-null Alias uses that alias. Any other belteMex, or a null Alias,
            // falls back to Title.
            Device.DeviceName = (belteMex as QuabeTro.Models.CyleRo)?.Alias ?? belteMex.Title;
            // The new end device gets fixed literal location values, not values from the user's
            // profile.
            Device.DeviceLocation = new DranoDor.IoT.Models.ProductVariants.Devices.DeviceLocation
            {
                AdditionalInfo = "",
                Address = "Example Street 1",
                Building = "Zentrale",
                City = "Exampletown",
                Country = "DE",
                DeviceGeoPosition = new DranoDor.IoT.Models.ProductVariants.Devices.DeviceGeoPosition(9.684, 49.28023),
                Floor = "1",
                Room = "ESD",
                State = "DE",
                Zip = "12345"
            };
        }
    }

    private System.IObservable<System.Threading.Tasks.Task> ListItemSelectedImpl(IoTDeviceDetailsCellViewModel gatewayOption)
    {
        return System.Reactive.Linq.Observable.Start(innerLamda);
        async System.Threading.Tasks.Task innerLamda()
        {
        }
    }

    /// <summary>
    /// Opens the image popup with the current photo URL, or null when there is none. Whatever media
    /// file is picked is uploaded for this Device.
    /// </summary>
    public async System.Threading.Tasks.Task pickDeviceImageAsync()
    {
        #nullable restore
        string imageSource = null;
        if (Device.DevicePhotoUrl != null)
        {
            imageSource = Device.DevicePhotoUrl;
        }
        await PopupNavigation.Instance.PushAsync(new QuabeTro.Pages.ImagePopupPage(async delegate(MediaFile mediaFile)
        {

            #nullable enable
            // Uploads the picked file's stream for the Device that is current when the pick
            // happens.
            await _deviceManagement.uploadDevicePhoto(Device, mediaFile.GetStream());
        }, imageSource));
    }

    /// <summary>
    /// Copies each cell's Value back into Device by its Property name, as strings, across all
    /// sections in order.
    /// </summary>
    private void fillFromTextFields()
    {
        try
        {
            foreach (IoTDeviceDetailsCellViewModel item in DeviceDetails)
            {
                foreach (DeviceDetail deviceDetail in item.DeviceDetails)
                {
                    Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("gatewayOption: " + deviceDetail.Title + " added");
                    switch (deviceDetail.Property)
                    {
                    // Organisation unit cells are skipped and leave Device unchanged.
                    case "DeviceOrgUnit":
                    {
                        break;
                    }
                    case "ProductVariantId":
                    {
                        // A failed parse sets the result to 0, so a non-numeric value writes
                        // ProductVariantId 0.
                        int.TryParse(deviceDetail.Value, out var result2);
                        Device.ProductVariantId = result2;
                        break;
                    }
                    default:
                    {
                        // Any other property is set by reflection with the string value. A
                        // non-string property type throws, and the catch below logs it.
                        PropertyInfo propertyInfo = Device.GetType().GetProperty(deviceDetail.Property, BindingFlags.Instance | BindingFlags.Public);
                        if (null != propertyInfo && propertyInfo.CanWrite)
                        {
                            propertyInfo.SetValue(Device, deviceDetail.Value);
                            break;
                        }
                        // Reached when the property does not exist or is read-only. Only a log
                        // line results.
                        Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("Property '" + deviceDetail.Property + "' does not exist");
                        break;
                    }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // An exception from any field ends the whole copy, so later fields are left untouched.
            logger.Debug(exception, "Error filling Textfield: ");
        }
        logger.Debug("Fill from Textfields completed");
    }

    /// <summary>
    /// Setter as well as check: on failure it turns off the Save button as a side effect. Password
    /// (gateways only) and country are the only required fields, and an empty country string still passes.
    /// </summary>
    public bool IsMandatorySet()
    {
        if (IsCommEndpoint && string.IsNullOrEmpty(Device.GatewayPassword))
        {
            IsSafeButtonEnabled = false;
            return false;
        }
        // The ?. operator makes a missing DeviceLocation count as a missing country.
        if (Device.DeviceLocation?.Country == null)
        {
            IsSafeButtonEnabled = false;
            return false;
        }
        // Success does not enable Save here. Callers decide that.
        return true;
    }

    public async System.Threading.Tasks.Task<ObservableCollection<IoTDeviceDetailsCellViewModel>> getDeviceDetailsAsync()
    {
        #nullable disable
        // The end-device cells are built synchronously. Gateway cells need the awaited
        // organisation and group lookups.
        return !IsCommEndpoint ? getEndDeviceDetailsAsync() : await getGatewayDeviceDetailsAsync();
    }

    private ObservableCollection<IoTDeviceDetailsCellViewModel> getEndDeviceDetailsAsync()
    {
        #nullable restore
        return getDeviceDetailsCollection(Device);
    }

    /// <summary>
    /// Chooses the full layout with technical details only when IsEditing is set.
    /// </summary>
    private async System.Threading.Tasks.Task<ObservableCollection<IoTDeviceDetailsCellViewModel>> getGatewayDeviceDetailsAsync()
    {
        if (IsEditing)
        {
            return await getGatewayDeviceDetailsCollectionAsync(isEditing: true);
        }
        return await getGatewayDeviceDetailsCollectionAsync();
    }

    /// <summary>
    /// Returns a readable stream positioned at the start of the text, written by StreamWriter's
    /// default UTF-8 encoding.
    /// </summary>
    public static Stream GenerateStreamFromString(string s)
    {
        MemoryStream memoryStream = new MemoryStream();
        // The writer is not disposed, because disposing it would also close the returned
        // MemoryStream.
        StreamWriter streamWriter = new StreamWriter(memoryStream);
        streamWriter.Write(s);
        streamWriter.Flush();
        // Rewinds the stream so a reader starts at the first byte, not at the end of the written
        // text.
        memoryStream.Position = 0L;
        return memoryStream;
    }

    /// <summary>
    /// Creates the device on the server after the required-field check. The gateway and end-device
    /// paths use different calls and follow-up steps. Save is turned off in every outcome.
    /// </summary>
    public async System.Threading.Tasks.Task createDevice()
    {
        try
        {
            // On failure, IsMandatorySet has already turned Save off, and the user is told to fill
            // in all fields.
            if (IsMandatorySet())
            {
                bool result = false;
                if (IsCommEndpoint)
                {
                    (bool, ResponseError) tuple = await _deviceManagement.createGatewayAsync(Device);

                    #nullable restore
                    result = tuple.Item1;
                    ResponseError item = tuple.Item2;
                    if (result)
                    {
                        Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("Response from Device Creation was successfull");
                        Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug("To get the database id we have to get the device again");
                        // GatewayId is stored before the refetch, so the next gateway setup finds
                        // this gateway even if the refetch returns nothing.
                        GlobalSettings.Instance.GatewayId = Device.DeviceId;
                        // When the refetch returns nothing, the local Device is kept and used for
                        // CurrentUser below.
                        DranoDor.IoT.Models.ProductVariants.Devices.Device deviceByDeviceIdAsync = await _deviceManagement.getDeviceByDeviceIdAsync(Device.DeviceId);
                        if (deviceByDeviceIdAsync != null)
                        {
                            Device = deviceByDeviceIdAsync;
                        }

                        #nullable disable
                        CurrentUser.MobileGateway = Device;
                        _userDBService.UpdateItem(CurrentUser);
                        _userDialogs.Toast(QuabeTro.LanguageResources.AppResources.MobileGatewayCreated);
                        // Posted to the main thread, so the flag reset that follows may run before
                        // this block. The block empties the old collection, then replaces it with
                        // the editing layout.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async delegate
                        {
                            _userDialogs.ShowLoading();
                            DeviceDetails.Clear();
                            DeviceDetails = await getGatewayDeviceDetailsCollectionAsync(isEditing: true);
                            // From now on saves go through updateDeviceAsync instead of creating
                            // again.
                            IsEditing = true;
                            IsSafeButtonEnabled = false;

                            #nullable restore
                            Title = Device.DeviceName;
                            _userDialogs.HideLoading();
                        });
                        DeviceGroupsChanged = (DeviceCoreHasChanged = (LocationHasChanged = (DeviceOrgChanged = false)));
                    }
                    else
                    {
                        // Shows the server's error message for the failed gateway creation.
                        await _userDialogs.AlertAsync(item.Message, QuabeTro.LanguageResources.AppResources.FailureCreatingDevice);
                    }
                }
                else
                {
                    // End devices are created with the locally built Device. On success it is
                    // attached to the stored belteMex and persisted for the current user.
                    result = await _deviceManagement.createEndDevice(Device);
                    if (result)
                    {
                        await _userDialogs.AlertAsync(QuabeTro.LanguageResources.AppResources.DeviceCreatedSuccessfully);
                        _belteMex.IoTDevice = Device;
                        _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                        _userDBService.UpdateItem(CurrentUser);
                    }
                    else
                    {
                        await _userDialogs.AlertAsync(QuabeTro.LanguageResources.AppResources.FailureCreatingDevice);
                    }
                }
            }
            else
            {
                await _userDialogs.AlertAsync(QuabeTro.LanguageResources.AppResources.AllFieldsNeedToBeFilledOut);
            }
        }
        catch (Exception ex)
        {
            // Any exception in either path is logged and reported with the same generic failure
            // alert.
            Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug(ex, "Exception creating device");
            await _userDialogs.AlertAsync(QuabeTro.LanguageResources.AppResources.FailureCreatingDevice);
        }

        #nullable disable
        // Runs after every outcome, so Save stays off until a new edit passes IsMandatorySet.
        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => IsSafeButtonEnabled = false);
    }

    /// <summary>
    /// Concatenates input registers 3 to 8 in ascending order as hex, skipping missing keys.
    /// Example: {3:10, 4:255, 6:300} gives "0A" + "FF" + "12C" = "0AFF12C". An empty dictionary
    /// gives an empty string.
    /// </summary>
    public static string getDeviceSignature(ConcurrentDictionary<int, int> InputRegister)
    {
        string text = "";
        for (int i = 3; i <= 8; i++)
        {
            if (InputRegister.ContainsKey(i))
            {
                // X2 is a minimum width, so values above 255 produce more than two digits, and the
                // parts are not fixed width.
                text += InputRegister[i].ToString("X2");
            }
        }
        return text;
    }

    /// <summary>
    /// async void: exceptions are logged here and not passed on to the caller. A new
    /// DeviceClient is created for each message.
    /// </summary>
    public async void sendDeviceToCloudMessagesAsync(Message message)
    {
        try
        {
            // Sends only when Wi-Fi or cellular is reported. Otherwise the user gets an alert and
            // the message is not sent.
            if (CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi) || CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.Cellular))
            {
                // The using block disposes the client after the send completes, including when the
                // send throws.
                using (DeviceClient deviceClient = DeviceClient.CreateFromConnectionString(GlobalSettings.Instance.IoTDeviceConnectionString))
                {
                    await deviceClient.SendEventAsync(message);
                }
            }
            else
            {
                await _userDialogs.AlertAsync(QuabeTro.LanguageResources.AppResources.NoInternetConnection, null, null, default(System.Nullable<System.Threading.CancellationToken>));
            }
        }
        catch (Exception ex)
        {
            Splat.LogHost.Log<IoTDeviceGeneralSettingsViewModel>(this).Debug(ex, "Exception when sending Data to IoT Hub");
        }
    }

    /// <summary>
    /// Reads a Device from JSON whose productVariant and deviceOrgUnit are nested objects by
    /// reducing each to its Id first. Writing is left to the serializer's default handling.
    /// </summary>
    public class IoTDeviceJsonConverter : JsonConverter
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DranoDor.IoT.Models.ProductVariants.Devices.Device);
        }

        /// <summary>
        /// With CanWrite false, the serializer writes Device without this converter. WriteJson is
        /// reached only when called directly.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanRead => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole object first, so the nested properties can be rewritten before the
            // final conversion.
            JObject jObject = JObject.Load(reader);
            if (jObject.ContainsKey("productVariant"))
            {
                DranoDor.IoT.Models.ProductVariants.Devices.DeviceDetailProductVariant productVariant = jObject["productVariant"].ToObject<DranoDor.IoT.Models.ProductVariants.Devices.DeviceDetailProductVariant>();
                // The nested object is replaced by its Id. For example, a productVariant object
                // whose Id is 5 becomes the number 5 before Device is read.
                jObject["productVariant"] = productVariant.Id;
            }
            if (jObject.ContainsKey("deviceOrgUnit"))
            {
                DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganizationUnit deviceOrgUnit = jObject["deviceOrgUnit"].ToObject<DranoDor.IoT.Models.ProductVariants.Devices.DeviceOrganizationUnit>();
                jObject["deviceOrgUnit"] = deviceOrgUnit.Id;
            }
            // ToObject without a serializer argument uses default settings, not the serializer
            // passed into ReadJson.
            return jObject.ToObject<DranoDor.IoT.Models.ProductVariants.Devices.Device>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("This class is not intended to be used for serialization.");
        }
    }

    public delegate void ImageSelectedDelegate();
}

/*
 * Drives the notification history screen. It reads the current user's notifications from the user
 * LiteDB service, wraps each in a NotificationCellViewModel, and publishes them through reactive
 * properties that also set the delete-all button state and the empty-list label. Each change
 * (marking read, deleting one, deleting all) writes to the database first and then updates the
 * bound state. Construction writes two sample notifications, and each activation reloads the list.
 * Selecting an item marks it read and, when online, offers navigation to the related device's
 * settings view.
 */
namespace QuabeTro.ViewModels
{
    using Acr.Collections;
    using System.Reactive.Linq;
    using Acr.UserDialogs;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    
    using LanguageResources;
    using Models;
    using Services.Database;
    using Splat;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;
    using QuabeTro.BrateVik;
    using ReactiveUI;
    using ReactiveUI.SourceGenerators;

    public partial class NotificationHistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Set to a new DeviceManagement each time the user confirms showing a device, and used
        /// only for the device lookup.
        /// </summary>
        private DeviceManagement _deviceManagement;

        [Reactive]
        public partial bool DeleteButtonEnabled { get; set; }

        [Reactive]
        public partial string ListIsEmptyLabel { get; set; }

        IUserDialogs _userDialogs = Acr.UserDialogs.UserDialogs.Instance;
        /// <summary>
        /// Resolved as a field initialiser, so it is available before the constructor body runs its
        /// seeding call. The cast requires the registered LiteDBService&lt;User&gt; to be a
        /// UserLiteDBService.
        /// </summary>
        UserLiteDBService _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

        /// <summary>
        /// The optional schedulers and host screen go to BaseViewModel. The HostScreen and
        /// MainThreadScheduler it provides are used later for navigation.
        /// </summary>
        public NotificationHistoryViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
           : base("Notification History", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Stores the two sample notifications for the current user on every construction, so
            // they are in the store before the first load.
            notificationsMockup();
            // The selection command passes the raw RemoteNotification, not a cell view model, to
            // the selection handler.
            NotificationItemSelectedCommand = ReactiveCommand.Create<RemoteNotification>(async (remoteNotification) => await notificationItemSelectedAsync(remoteNotification));
            // Each activation re-reads the store, so the list reflects what the database holds at
            // that moment.
            this.WhenActivated(async (CompositeDisposable disposables) =>
            {
                UpdateNotifications();
            });
        }

        /// <summary>
        /// Loads the current user's notifications and applies the result on the main thread,
        /// because these setters drive bound UI. A null result, an empty result and a non-empty
        /// result each lead to different UI state.
        /// </summary>
        void UpdateNotifications()
        {
            var notifications = _userDBService.GetNotifications(GlobalSettings.Instance.CurrentUser.Id);
            if(notifications != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // For an empty result, the delete-all button is disabled and the empty label
                    // is shown. The Notifications property is not assigned in this branch.
                    if (notifications.IsEmpty())
                    {
                        DeleteButtonEnabled = false;
                        ListIsEmptyLabel = AppResources.NoNotifications;
                    }
                    else
                    {
                        DeleteButtonEnabled = true;
                        // Replacing the whole collection makes the reactive setter raise a change,
                        // so the list rebinds. Rows are ordered by the declared values of
                        // NotificationType. LINQ OrderBy is stable, so rows of the same type keep
                        // the order the store returned.
                        Notifications = new ObservableCollection<NotificationCellViewModel>(notifications.Select(x => new NotificationCellViewModel(x)).OrderBy(x => x.NotificationType));
                        ListIsEmptyLabel = "";
                    }
                });    
            }
            else
            {
                // A null result only sets the label, and DeleteButtonEnabled keeps its previous
                // value.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ListIsEmptyLabel = AppResources.NoNotifications;
                });
            }
        }

        /// <summary>
        /// Builds two sample notifications, one with alertType warning and one with error. Each
        /// carries a deviceId, so the selection path can look a device up. Both are upserted for
        /// the current user.
        /// </summary>
        void notificationsMockup()
        {
            var data1 = new Dictionary<string, string>();
            data1.Add("alertType", "warning");
            data1.Add("id", "50");
            data1.Add("deviceId", "FF365D55530343543284325");
            var notification1 = new RemoteNotification
            {
                Data = data1,
                Active = true,
                Body = "Device 12345678/123 has changed to status 'WARNING' for the following reason: THRESHOLD VIOLOATION.",
                NotificationId = "1",
                Read = false,
                SentTime = DateTime.Now,
                Title = "Notification of status change to 'WARNING'"
            };
            _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, notification1);

            var data2 = new Dictionary<string, string>();
            data2.Add("alertType", "error");
            data2.Add("id", "47");
            data2.Add("deviceId", "2_Nokia-6-1");
            var notification2 = new RemoteNotification
            {
                Data = data2,
                Active = true,
                Body = "Device 12345678/123 has changed to status 'ERROR' for the following reason: THRESHOLD VIOLOATION.",
                NotificationId = "2",
                Read = false,
                SentTime = DateTime.Now,
                Title = "Notification of status change to 'ERROR'"
            };
            _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, notification2);
        }

        [Reactive]
        public partial ObservableCollection<NotificationCellViewModel> Notifications { get; set; }
        /// <summary>
        /// Builds a new Command on each read of the property. The command parameter must be a
        /// NotificationCellViewModel.
        /// </summary>
        public Command OnDeleteCommand { get => new Command<NotificationCellViewModel>((NotificationCellViewModel sender) => { OnDelete(sender); }); }
        public Command DeleteToolBarButton_ClickedCommand => new Command(async () => { await DeleteToolBarButton_ClickedAsync(); });

        /// <summary>
        /// Asks for confirmation, then removes all stored notifications for the user before
        /// clearing the bound list on the main thread. If the user cancels, nothing changes.
        /// </summary>
        async Task DeleteToolBarButton_ClickedAsync()
        {
            var result = await _userDialogs.ConfirmAsync(LanguageResources.AppResources.DeleteAllNotifications, null, LanguageResources.AppResources.OK, LanguageResources.AppResources.Cancel);
            if (result == true)
            {
                _userDBService.RemoveAllNotifications(GlobalSettings.Instance.CurrentUser.Id);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Notifications.Clear();
                    DeleteButtonEnabled = false;
                    ListIsEmptyLabel = AppResources.NoNotifications;
                });
            }
        }

        /// <summary>
        /// Builds a new Command on each read of the property. The command parameter must be the
        /// row's NotificationCellViewModel.
        /// </summary>
        public Command MarkAsReadCommand { get => new Command<NotificationCellViewModel>((NotificationCellViewModel sender) => { MarkAsRead(sender); }); }
        /// <summary>
        /// Sets the alert as read; calling it on a read alert leaves it read.
        /// </summary>
        void MarkAsRead(NotificationCellViewModel sender)
        {
            var notification = sender.Notification;
            if (notification != null)
            {
                // Mutates the RemoteNotification instance shared with the cell, persists it with
                // upsert, and then reloads the whole list, which rebuilds every cell view model.
                notification.Read = true;
                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, notification);
                UpdateNotifications();
            }
        }


        /// <summary>
        /// Assigned in the constructor. Its parameter is the RemoteNotification of the selected
        /// row.
        /// </summary>
        public ReactiveCommand<RemoteNotification, System.Reactive.Unit> NotificationItemSelectedCommand { get; set; }

        /// <summary>
        /// Deletes one notification after confirmation. The row leaves the bound list only when the
        /// store reports success. On failure a toast appears and the list stays unchanged. A cell
        /// whose Notification is null does nothing.
        /// </summary>
        private async void OnDelete(NotificationCellViewModel sender)
        {
            var resultTemp = await _userDialogs.ConfirmAsync(LanguageResources.AppResources.DeleteNotificationQuestion, null, LanguageResources.AppResources.OK, LanguageResources.AppResources.Cancel);
            if (resultTemp == true)
            {
                var notification = sender.Notification;
                if (notification != null)
                {
                    if (_userDBService.RemoveNotification(GlobalSettings.Instance.CurrentUser.Id, notification))
                    {
                        // Remove matches by reference, because NotificationCellViewModel does not
                        // override Equals. The sender must therefore be an instance from the
                        // current collection; an instance from before a reload will not match.
                        Notifications.Remove(sender);
                        _userDialogs.Toast(LanguageResources.AppResources.NotificationDeleted);
                    }
                    else
                    {
                        _userDialogs.Toast(LanguageResources.AppResources.CouldntDeleteNotification);
                    }
                }
            }
        }

        async Task notificationItemSelectedAsync(RemoteNotification remoteNotification)
        {
            // Wraps the raw notification in a throwaway cell view model only to reuse MarkAsRead;
            // selecting an already read alert therefore leaves it read.
            MarkAsRead(new NotificationCellViewModel(remoteNotification));

            // Offline, the alert is still marked read but no dialog appears.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The result is true when the user picks "Show Device". Cancelling returns early,
                // and the alert stays marked as read.
                var deleteResult = await _userDialogs.ConfirmAsync(remoteNotification.Body, remoteNotification.Title, "Show Device", LanguageResources.AppResources.Cancel);
                if (deleteResult == false)
                {
                    return;
                }
                else
                {
                    // A user Id of 0 is treated as no logged-in user.
                    if(GlobalSettings.Instance.CurrentUser.Id != 0)
                    {
                        _deviceManagement = new DeviceManagement();
                        // An empty Data produces the "empty or invalid" alert. A non-empty Data
                        // without a deviceId key ends with no message.
                        if (remoteNotification.Data.Count != 0)
                        {
                            if (remoteNotification.Data.ContainsKey("deviceId"))
                            {
                                string deviceId = remoteNotification.Data["deviceId"];
                                // Looks the device up by the deviceId string from the payload. If
                                // nothing is found, the alert names deviceName when the payload
                                // has one, and otherwise only the id.
                                var device = await _deviceManagement.getDeviceByDeviceIdAsync(deviceId);
                                if (device != null)
                                {
                                    // A device whose Id equals its IdCommEndpoint is treated as
                                    // the master device. This flag is passed to the settings view
                                    // model.
                                    bool isMasterDevice = device.Id == device.IdCommEndpoint;
                                    var deviceModel = device;
                                    var deviceOverview = new IoTDeviceGeneralSettingsViewModel(isMasterDevice, deviceModel);
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        // Navigation runs on the main thread. Subscribe is
                                        // required because the observable returned by
                                        // ReactiveCommand.Execute does not run the command until
                                        // it is subscribed to.
                                        HostScreen.Router.Navigate.Execute(deviceOverview).ObserveOn(MainThreadScheduler).Subscribe();
                                    });
                                }
                                else if (remoteNotification.Data.ContainsKey("deviceName"))
                                {
                                    await _userDialogs.AlertAsync("Device " + remoteNotification.Data["deviceName"] + " with id: " + deviceId + " not found");
                                }
                                else
                                {
                                    await _userDialogs.AlertAsync("Device with id: " + deviceId + " not found");
                                }
                            }
                        }
                        else
                        {
                            await _userDialogs.AlertAsync("Data Array is empty or invalid");
                        }
                    }
                    else
                    {
                        await _userDialogs.AlertAsync("User has to be logged in to show device details");
                    }
                }
            }
        }
    }
}

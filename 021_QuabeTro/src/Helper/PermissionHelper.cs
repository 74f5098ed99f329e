/*
 * Asks the platform for storage read, storage write, camera or location-when-in-use permission and
 * reports whether it ends up granted. The storage and camera methods share one pattern: an already
 * denied permission is not requested again. Instead, a dialog offers to open the app's settings
 * page and the method returns false. Other statuses that are not granted trigger a system request.
 * The location method requests directly whenever the permission is not granted, with no dialog.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeTro.LanguageResources;
namespace QuabeTro.Helper
{
    public static class PermissionHelper
    {
        public static async Task<bool> getStorageReadPermissionAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            if (status != PermissionStatus.Granted)
            {
                // False is returned whether or not the user chose to open settings; the status is
                // not checked again here.
                if (status == PermissionStatus.Denied)
                {
                    if (await UserDialogs.Instance.ConfirmAsync
                        (AppResources.GoToSettingsToGrantPermissionsQuestion,
                        AppResources.StoragePermissionNeededMessage,
                        AppResources.OK, AppResources.Cancel))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                    return false;
                }
                // Reached for statuses other than Granted and Denied, such as Unknown; the outcome
                // of the system prompt decides the result.
                status = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
           
            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> getStorageWritePermissionAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (status != PermissionStatus.Granted)
            {
                if (status == PermissionStatus.Denied)
                {
                    // Same flow as the read check, but the dialog shows the
                    // StoragePermissionNeeded message.
                    if (await UserDialogs.Instance.ConfirmAsync
                        (AppResources.GoToSettingsToGrantPermissionsQuestion,
                        AppResources.StoragePermissionNeeded,
                        AppResources.OK, AppResources.Cancel))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                    return false;
                }
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }

            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> getCameraPermissionAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                if (status == PermissionStatus.Denied)
                {
                    // Same flow, with the CameraPermissionNeeded message in the settings dialog.
                    if (await UserDialogs.Instance.ConfirmAsync
                        (AppResources.GoToSettingsToGrantPermissionsQuestion,
                        AppResources.CameraPermissionNeeded,
                        AppResources.OK, AppResources.Cancel))
                    {
                        AppInfo.ShowSettingsUI();
                    }
                    return false;
                }
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> getLocationPermissionAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            // Unlike the other methods, a denied status is requested again rather than answered
            // with a settings dialog.
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            return status == PermissionStatus.Granted;
        }
    }
}

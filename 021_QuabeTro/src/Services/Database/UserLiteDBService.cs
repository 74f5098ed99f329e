using System;
using System.Collections.Generic;
using System.Linq;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Services.Database
{
    /// <summary>
    /// The users, and per user the devices, received notifications and parameter settings.
    /// User 0 is the local user, the one who is not signed in.
    /// </summary>
    public class UserLiteDBService : LiteDBService<User>
    {
        private readonly object padlock = new object();

        public User FindById(int id) => _collection.FindById(id);

        public User GetUser(int id) => FindById(id);

        public User GetUser(string email) => _collection.FindOne(user => user.Email == email);

        public IEnumerable<IBelteMex> GetDevices(int userId) => FindById(userId)?.Devices ?? new List<IBelteMex>();

        public IBelteMex GetDevice(int userId, Guid id) => GetDevices(userId).FirstOrDefault(device => device.ID == id);

        public void AddDevice(int userId, IBelteMex device) => Change(userId, user => user.Devices.Add(device));

        public void RemoveDevice(int userId, IBelteMex device) => Change(userId, user => user.Devices.RemoveAll(d => d.ID == device.ID));

        /// <summary>
        /// Replaces the user's device of the same ID in its place, or adds the device.
        /// </summary>
        public void upsert(int userId, IBelteMex device) => Change(userId, user => Upsert(user.Devices, device, d => d.ID == device.ID));

        public void upsert(int userId, RemoteNotification notification) =>
            Change(userId, user => Upsert(user.Notifications, notification, n => n.NotificationId == notification.NotificationId));

        public void upsert(int userId, DeviceParameterItem parameterItem) =>
            Change(userId, user => Upsert(user.ParameterSettings, parameterItem, p => p.ID == parameterItem.ID));

        public IEnumerable<RemoteNotification> GetNotifications(int userId) => FindById(userId)?.Notifications ?? new List<RemoteNotification>();

        /// <summary>
        /// False when the user holds no notification of that NotificationId.
        /// </summary>
        public bool RemoveNotification(int userId, RemoteNotification notification)
        {
            var removed = false;
            Change(userId, user => removed = user.Notifications.RemoveAll(n => n.NotificationId == notification.NotificationId) > 0);
            return removed;
        }

        public void RemoveAllNotifications(int userId) => Change(userId, user => user.Notifications.Clear());

        public DeviceParameterItem GetParameterItem(int userId, Guid id) => FindById(userId)?.ParameterSettings?.FirstOrDefault(p => p.ID == id);

        public MyDevicesViewModel.MyDevicesListSorting GetMyDevicesListSorting(int userId) => FindById(userId)?.MyDevicesListSorting ?? default;

        /// <summary>
        /// Reads the user, applies the change and writes the user back, one change at a time.
        /// Nothing happens for an unknown user.
        /// </summary>
        internal void Change(int userId, Action<User> change)
        {
            lock (padlock)
            {
                var user = FindById(userId);
                if (user == null)
                {
                    return;
                }
                user.Devices = user.Devices ?? new List<IBelteMex>();
                user.Notifications = user.Notifications ?? new List<RemoteNotification>();
                user.ParameterSettings = user.ParameterSettings ?? new List<DeviceParameterItem>();
                change(user);
                UpdateItem(user);
            }
        }

        private static void Upsert<T>(List<T> items, T item, Predicate<T> same)
        {
            var index = items.FindIndex(same);
            if (index < 0)
            {
                items.Add(item);
            }
            else
            {
                items[index] = item;
            }
        }
    }
}

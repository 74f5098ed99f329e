// Stand-in for Plugin.SecureStorage: the synchronous key store the app calls, kept in the Xamarin.Essentials
// stand-in's secure storage file.
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
        bool DeleteKey(string key);
        bool HasKey(string key);
    }
}

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new EssentialsSecureStorage();

        sealed class EssentialsSecureStorage : ISecureStorage
        {
            public string GetValue(string key, string defaultValue = null) =>
                Xamarin.Essentials.SecureStorage.GetAsync(key).Result ?? defaultValue;

            public bool SetValue(string key, string value)
            {
                Xamarin.Essentials.SecureStorage.SetAsync(key, value).Wait();
                return true;
            }

            public bool DeleteKey(string key) => Xamarin.Essentials.SecureStorage.Remove(key);

            public bool HasKey(string key) => Xamarin.Essentials.SecureStorage.GetAsync(key).Result != null;
        }
    }
}

using System.Globalization;

namespace QuabeTro
{
    /// <summary>
    /// Sets the UI culture of the platform (DependencyService).
    /// </summary>
    public interface ILocalize
    {
        void SetLocale(CultureInfo culture);
    }
}

using Xamarin.Forms;

namespace QuabeTro.Controls
{
    /// <summary>
    /// The PIN entry; each platform's renderer draws it (the line through LineColorBehavior).
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}

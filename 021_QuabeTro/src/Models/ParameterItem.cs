using Xamarin.Forms;

namespace QuabeTro.Models
{
    /// <summary>
    /// Display row for a setting, holding its current value as text and an edit image.
    /// </summary>
    class ParameterItem
    {
        public ParameterItem()
        {
        }

        /// <summary>
        /// Title des Devices (Bzw Name)
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Aktueller Parameter
        /// </summary>
        public string CurrentValue { get; set; }

        /// <summary>
        /// Editcode für die jeweilige Einstellung
        /// </summary>
        public ImageSource Edit { get; set; }
    }
}

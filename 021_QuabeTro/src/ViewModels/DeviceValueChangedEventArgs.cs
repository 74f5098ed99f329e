/*
 * Bundles a device property name, its value as text and an editable flag.
 */
namespace QuabeTro.ViewModels
{
    public class DeviceValueChangedEventArgs
    {
        public string DeviceProperty { get; set; }
        public string Value { get; set; }
        public bool Changeable { get; set; }
    }
}

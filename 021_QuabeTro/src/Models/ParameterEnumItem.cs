/*
 * Pairs a display name with its integer value for an enumerated parameter.
 */
namespace QuabeTro.Models
{
    public class ParameterEnumItem
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}

/*
 * Empty class with only a parameterless constructor and no members.
 */
namespace QuabeTro.Models
{
    class ZAMqttDevice
    {
        public ZAMqttDevice()
        {

        }

    }
}

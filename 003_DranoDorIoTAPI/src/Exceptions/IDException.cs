namespace DranoDor.IoT.API.Exceptions
{
}

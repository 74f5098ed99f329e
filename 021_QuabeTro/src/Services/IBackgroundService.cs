namespace QuabeTro.Services
{
    /// <summary>
    /// Runs the device service's parameter polling as the platform's background work
    /// (DependencyService).
    /// </summary>
    public interface IBackgroundService
    {
        void Start(DeviceService deviceService);
        void Stop();
    }
}

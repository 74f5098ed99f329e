namespace QuabeTro.Services
{
    /// <summary>
    /// The phone's on-screen keyboard (DependencyService).
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}

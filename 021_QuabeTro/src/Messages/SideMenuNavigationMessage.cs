/*
 * Carries the side menu item to navigate to.
 */
namespace QuabeTro.Messages
{
    public class SideMenuNavigationMessage
    {
        /// <summary>
        /// Public field, left unset by the constructor, so the sender must assign it.
        /// </summary>
        public SideMenuNavigationItem NavigateTo;

        public SideMenuNavigationMessage()
        {
        }
    }
}

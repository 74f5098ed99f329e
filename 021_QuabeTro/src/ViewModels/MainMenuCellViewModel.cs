using QuabeTro.Models;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// One side menu entry: the icon row with the Tag the menu switches on.
    /// </summary>
    public class MainMenuCellViewModel : ListItemWithIcon
    {
        public int Tag { get; set; }
    }
}

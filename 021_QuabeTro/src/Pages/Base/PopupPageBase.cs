using QuabeTro.Pages.Base;

namespace QuabeTro.ViewModels.Base
{
    /// <summary>
    /// The popup view base under the name the gateway and tree popups use.
    /// </summary>
    public abstract class PopupPageBase<TViewModel> : BasePopupPage<TViewModel>
        where TViewModel : class
    {
    }
}

// Stand-in for ReactiveUI.XamForms: the page and cell base classes with a bindable ViewModel that follows
// BindingContext (and back), as the app's XAML and code-behind use them. As on a phone, the tab chosen appears and the
// one left disappears; the detail of the master-detail page appears and disappears with it.
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    static class ViewModelBinding
    {
        public static BindableProperty Create<TView, TViewModel>() =>
            BindableProperty.Create("ViewModel", typeof(TViewModel), typeof(TView), null, BindingMode.OneWay,
                propertyChanged: (view, oldValue, newValue) => view.BindingContext = newValue);
    }

    public class ReactiveContentPage<TViewModel> : ContentPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelBinding.Create<ReactiveContentPage<TViewModel>, TViewModel>();
        public ReactiveContentPage() => XamFormsRegistrations.EnsureActivation();
        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }
        protected override void OnBindingContextChanged() { base.OnBindingContextChanged(); ViewModel = BindingContext as TViewModel; }
    }

    public class ReactiveViewCell<TViewModel> : ViewCell, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelBinding.Create<ReactiveViewCell<TViewModel>, TViewModel>();
        public ReactiveViewCell() => XamFormsRegistrations.EnsureActivation();
        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }
        protected override void OnBindingContextChanged() { base.OnBindingContextChanged(); ViewModel = BindingContext as TViewModel; }
    }

    public class ReactiveTabbedPage<TViewModel> : TabbedPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelBinding.Create<ReactiveTabbedPage<TViewModel>, TViewModel>();
        public ReactiveTabbedPage() => XamFormsRegistrations.EnsureActivation();
        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }
        protected override void OnBindingContextChanged() { base.OnBindingContextChanged(); ViewModel = BindingContext as TViewModel; }
        bool shown;
        protected override void OnAppearing() { shown = true; base.OnAppearing(); }
        protected override void OnDisappearing() { shown = false; base.OnDisappearing(); }
        protected override void OnPropertyChanging(string propertyName = null)
        {
            if (shown && propertyName == nameof(CurrentPage)) ((IPageController)CurrentPage)?.SendDisappearing();
            base.OnPropertyChanging(propertyName);
        }
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            if (shown) ((IPageController)CurrentPage)?.SendAppearing();
        }
    }

#pragma warning disable CS0618 // MasterDetailPage is what the app's MainPage derives from
    public class ReactiveMasterDetailPage<TViewModel> : MasterDetailPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = ViewModelBinding.Create<ReactiveMasterDetailPage<TViewModel>, TViewModel>();
        public ReactiveMasterDetailPage() => XamFormsRegistrations.EnsureActivation();
        public TViewModel ViewModel { get => (TViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (TViewModel)value; }
        protected override void OnBindingContextChanged() { base.OnBindingContextChanged(); ViewModel = BindingContext as TViewModel; }
        protected override void OnAppearing() { base.OnAppearing(); ((IPageController)Detail)?.SendAppearing(); }
        protected override void OnDisappearing() { ((IPageController)Detail)?.SendDisappearing(); base.OnDisappearing(); }
    }
#pragma warning restore CS0618
}

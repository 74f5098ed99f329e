/*
 * Base class for ReactiveUI-bound popup pages that keeps a typed ViewModel and the page's
 * BindingContext in step in both directions.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using ReactiveUI;

namespace QuabeTro.Pages.Base
{
    public abstract class BasePopupPage<TViewModel> : PopupPage, IViewFor<TViewModel>, IViewFor, IActivatableView
    where TViewModel : class
    {
        protected BasePopupPage()
        {
        }
        /// <summary>
        /// Changing this property runs OnViewModelChanged, which copies the new value into
        /// BindingContext.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
           BindableProperty.Create(
               nameof(ViewModel),
               typeof(TViewModel),
               typeof(IViewFor<TViewModel>),
               null,
               BindingMode.OneWay, null, OnViewModelChanged);
        public TViewModel ViewModel
        {
            get { return (TViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        /// <summary>
        /// A BindingContext that is not a TViewModel sets ViewModel to null; the round trip stops
        /// because the bindable property raises no change for an equal value.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }

        private static void OnViewModelChanged(BindableObject bindableObject, object oldValue, object newValue)
        { 
            bindableObject.BindingContext = newValue;
        }
        /// <summary>
        /// Untyped access for ReactiveUI; assigning a value of another type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel {
            get { return ViewModel; }
            set { ViewModel = (TViewModel)value; }
        }

        /// <summary>
        /// Subclasses add their subscriptions here; nothing in this class disposes the collection,
        /// so subclasses decide when that happens.
        /// </summary>
        protected readonly CompositeDisposable SubscriptionDisposables = new CompositeDisposable();

    }
}

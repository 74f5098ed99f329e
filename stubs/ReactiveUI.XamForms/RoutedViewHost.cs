// Stand-in for ReactiveUI.XamForms.RoutedViewHost: a NavigationPage whose pages follow the router of the IScreen
// registered in Splat's locator (views found through ViewLocator); a page popped by the user is popped from the router.
// As a phone's renderer does, the page that comes to the top appears and the one it covers or replaces disappears.
using System;
using System.Linq;
using System.Threading.Tasks;
using Splat;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    public class RoutedViewHost : NavigationPage, IActivatableView
    {
        public RoutedViewHost()
        {
            XamFormsRegistrations.EnsureActivation();
            Router = (Locator.Current.GetService<IScreen>() ?? throw new InvalidOperationException("No IScreen is registered")).Router;
            Router.NavigationStack.CollectionChanged += (s, e) => Sync();
            Popped += (s, e) =>
            {
                var stack = Router.NavigationStack;
                if (stack.Count > 0 && (e.Page as IViewFor)?.ViewModel == stack[stack.Count - 1])
                    stack.RemoveAt(stack.Count - 1);
            };
            Sync();
        }

        public RoutingState Router { get; }

        bool shown;

        protected override void OnAppearing() { shown = true; base.OnAppearing(); }

        protected override void OnDisappearing() { shown = false; base.OnDisappearing(); }

        protected override void OnPropertyChanging(string propertyName = null)
        {
            if (shown && propertyName == nameof(CurrentPage)) ((IPageController)CurrentPage)?.SendDisappearing();
            base.OnPropertyChanging(propertyName);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (shown && propertyName == nameof(CurrentPage)) ((IPageController)CurrentPage)?.SendAppearing();
        }

        void Sync() => SyncAsync().ContinueWith(t => RxApp.DefaultExceptionHandler.OnNext(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

        async Task SyncAsync()
        {
            var viewModels = Router.NavigationStack.ToList();
            var pages = Navigation.NavigationStack.ToList();
            int common = 0;
            while (common < viewModels.Count && common < pages.Count && (pages[common] as IViewFor)?.ViewModel == viewModels[common])
                common++;
            foreach (var viewModel in viewModels.Skip(common))
            {
                var view = ViewLocator.Current.ResolveView(viewModel) ?? throw new InvalidOperationException("No view for " + viewModel.GetType());
                view.ViewModel = viewModel;
                await PushAsync((Page)view, false);
            }
            foreach (var stale in pages.Skip(common).Reverse())
            {
                if (Navigation.NavigationStack.Count <= 1) break;
                if (CurrentPage == stale) await PopAsync(false);
                else Navigation.RemovePage(stale);
            }
        }
    }
}

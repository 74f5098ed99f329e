// Stand-in for Rg.Plugins.Popup: PopupPage, its scale animation settings (kept, not played), and PopupNavigation,
// a popup stack over the app's pages. A pushed page is parented to the application and appears; a popped one
// disappears; the animation callbacks run in the order the real popups call them.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation { }

    public enum MoveAnimationOptions { Center }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), new ScaleAnimation());

        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

        /// <summary>Returns whether a click on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        internal async Task AppearAsync()
        {
            OnAppearingAnimationBegin();
            await OnAppearingAnimationBeginAsync();
            ((IPageController)this).SendAppearing();
            OnAppearingAnimationEnd();
            await OnAppearingAnimationEndAsync();
        }

        internal async Task DisappearAsync()
        {
            OnDisappearingAnimationBegin();
            await OnDisappearingAnimationBeginAsync();
            ((IPageController)this).SendDisappearing();
            OnDisappearingAnimationEnd();
            await OnDisappearingAnimationEndAsync();
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        sealed class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

            /// <summary>
            /// animate is ignored and the animation callbacks run at once; Rg.Plugins.Popup plays
            /// Animation when it is true.
            /// </summary>
            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                stack.Add(page);
                page.Parent = Application.Current;
                await page.AppearAsync();
            }

            /// <summary>
            /// An empty stack completes with nothing done in this stub, whereas Rg.Plugins.Popup
            /// throws.
            /// </summary>
            public Task PopAsync(bool animate = true) =>
                stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(stack[stack.Count - 1], animate);

            public async Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                // A page not on the stack is ignored in this stub, whereas Rg.Plugins.Popup throws
                // for one.
                if (!stack.Remove(page)) return;
                await page.DisappearAsync();
                page.Parent = null;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) =>
            Services.PopupNavigation.Instance.PopAsync(animate);
    }
}

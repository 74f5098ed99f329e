// Stand-in for the platform registrations of ReactiveUI.XamForms: view activation from Appearing/Disappearing, and
// the main-thread scheduler through Device.BeginInvokeOnMainThread. ReactiveUI 20 keeps its registration interface
// internal, so the host calls Register() where a phone's ReactiveUI would find these itself.
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Splat;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    public static class XamFormsRegistrations
    {
        public static void Register()
        {
            EnsureActivation();
            RxApp.MainThreadScheduler = new MainThreadScheduler();
        }

        internal static void EnsureActivation()
        {
            if (!Locator.Current.GetServices<IActivationForViewFetcher>().OfType<ActivationForViewFetcher>().Any())
                Locator.CurrentMutable.Register(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        }
    }

    class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) =>
            typeof(Page).IsAssignableFrom(view) || typeof(Cell).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view) => view switch
        {
            Page page => Events(h => page.Appearing += h, h => page.Appearing -= h, h => page.Disappearing += h, h => page.Disappearing -= h),
            Cell cell => Events(h => cell.Appearing += h, h => cell.Appearing -= h, h => cell.Disappearing += h, h => cell.Disappearing -= h),
            _ => Observable.Empty<bool>(),
        };

        static IObservable<bool> Events(Action<EventHandler> addOn, Action<EventHandler> removeOn, Action<EventHandler> addOff, Action<EventHandler> removeOff) =>
            Observable.Merge(
                Observable.FromEvent<EventHandler, bool>(h => (s, e) => h(true), addOn, removeOn),
                Observable.FromEvent<EventHandler, bool>(h => (s, e) => h(false), addOff, removeOff))
            .DistinctUntilChanged();
    }

    class MainThreadScheduler : LocalScheduler
    {
        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var result = new SingleAssignmentDisposable();
            void Run() { if (!result.IsDisposed) result.Disposable = action(this, state); }
            if (dueTime <= TimeSpan.Zero) Device.BeginInvokeOnMainThread(Run);
            else Device.StartTimer(dueTime, () => { Run(); return false; });
            return result;
        }
    }
}

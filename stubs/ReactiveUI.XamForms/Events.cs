// Stand-in for ReactiveUI.Events.XamForms: the .Events() extensions the app uses, each event as an observable.
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Xamarin.Forms
{
    public static class EventsMixin
    {
        public static RxListViewEvents Events(this ListView item) => new RxListViewEvents(item);
        public static RxEntryEvents Events(this Entry item) => new RxEntryEvents(item);
        public static RxSearchBarEvents Events(this SearchBar item) => new RxSearchBarEvents(item);
        public static RxPickerEvents Events(this Picker item) => new RxPickerEvents(item);
        public static RxTapGestureRecognizerEvents Events(this TapGestureRecognizer item) => new RxTapGestureRecognizerEvents(item);
        public static RxPageEvents Events(this Page item) => new RxPageEvents(item);

        internal static IObservable<T> From<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove) =>
            Observable.FromEvent<EventHandler<T>, T>(h => (s, e) => h(e), add, remove);

        internal static IObservable<EventArgs> From(Action<EventHandler> add, Action<EventHandler> remove) =>
            Observable.FromEvent<EventHandler, EventArgs>(h => (s, e) => h(e), add, remove);
    }

    public class RxListViewEvents
    {
        readonly ListView item;
        public RxListViewEvents(ListView item) => this.item = item;
        public IObservable<ItemTappedEventArgs> ItemTapped => EventsMixin.From<ItemTappedEventArgs>(h => item.ItemTapped += h, h => item.ItemTapped -= h);
    }

    public class RxEntryEvents
    {
        readonly Entry item;
        public RxEntryEvents(Entry item) => this.item = item;
        public IObservable<TextChangedEventArgs> TextChanged => EventsMixin.From<TextChangedEventArgs>(h => item.TextChanged += h, h => item.TextChanged -= h);
        public IObservable<EventArgs> Completed => EventsMixin.From(h => item.Completed += h, h => item.Completed -= h);
    }

    public class RxSearchBarEvents
    {
        readonly SearchBar item;
        public RxSearchBarEvents(SearchBar item) => this.item = item;
        public IObservable<TextChangedEventArgs> TextChanged => EventsMixin.From<TextChangedEventArgs>(h => item.TextChanged += h, h => item.TextChanged -= h);
    }

    public class RxPickerEvents
    {
        readonly Picker item;
        public RxPickerEvents(Picker item) => this.item = item;
        public IObservable<EventArgs> SelectedIndexChanged => EventsMixin.From(h => item.SelectedIndexChanged += h, h => item.SelectedIndexChanged -= h);
    }

    public class RxTapGestureRecognizerEvents
    {
        readonly TapGestureRecognizer item;
        public RxTapGestureRecognizerEvents(TapGestureRecognizer item) => this.item = item;
        public IObservable<EventArgs> Tapped => EventsMixin.From(h => item.Tapped += h, h => item.Tapped -= h);
    }

    public class RxPageEvents
    {
        readonly Page item;
        public RxPageEvents(Page item) => this.item = item;
        public IObservable<EventArgs> Appearing => EventsMixin.From(h => item.Appearing += h, h => item.Appearing -= h);
    }
}

// Stand-in for PanCardView (CardsView): a carousel that shows the card of SelectedIndex made from ItemTemplate,
// and an indicators control that keeps its SelectedIndex; nothing slides or is drawn.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselView),
            propertyChanged: (view, oldValue, newValue) => ((CarouselView)view).ShowCard());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView),
            propertyChanged: (view, oldValue, newValue) => ((CarouselView)view).ShowCard());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (view, oldValue, newValue) => ((CarouselView)view).ShowCard());

        View card;

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int ItemsCount => ItemsSource?.Count ?? 0;

        void ShowCard()
        {
            if (card != null) Children.Remove(card);
            card = null;
            if (ItemTemplate == null || SelectedIndex < 0 || SelectedIndex >= ItemsCount) return;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(ItemsSource[SelectedIndex], this) : ItemTemplate;
            card = (View)template.CreateContent();
            card.BindingContext = ItemsSource[SelectedIndex];
            Children.Insert(0, card);
        }
    }
}

namespace PanCardView.Controls
{
    public class IndicatorsControl : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(IndicatorsControl), 0, BindingMode.TwoWay);

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    }
}

/*
 * Builds, in code, the list cell for one parameter: an icon, a title and a pair of eye images
 * driven by the bound item's Visibility value. Theme-dependent values come from
 * FindStaticResource, which looks in the page's resources before the application's and throws when
 * neither holds the key.
 */
using System.Collections.Generic;
using System.Reactive.Linq;

using ReactiveUI.XamForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ParameterChangePage : ReactiveContentPage<ParameterChangeViewModel>
  {
    public ParameterChangePage()
      {
      }

    private DataTemplate CreateParameterTemplate()
    {
      // The factory runs once per cell, so each row gets its own set of controls and bindings.
      return new DataTemplate(CreateParameterCell);
    }

    private ViewCell CreateParameterCell()
    {
      var icon = new Image { Scale = 1.3 };
      icon.SetBinding(Image.SourceProperty, "Icon");

      var title = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        Font = Font.SystemFontOfSize(NamedSize.Medium)
      };
      title.SetBinding(Label.TextProperty, "Title");
      // Both colours are fetched when the cell is built, so a missing key throws
      // KeyNotFoundException here.
      title.SetOnAppTheme<object>(Label.TextColorProperty, FindStaticResource("Dark"), FindStaticResource("WhiteColor"));

      var titleRow = new StackLayout { Orientation = StackOrientation.Horizontal };
      titleRow.Children.Add(title);

      // Expanding takes the row's spare width, which pushes the two eye images to the right end.
      var titleColumn = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
      titleColumn.Children.Add(titleRow);

      var visibleImage = new Image
      {
        Margin = new Thickness(0, 0, 5, 0),
        Scale = 1.2
      };
      visibleImage.SetOnAppTheme<ImageSource>(Image.SourceProperty, "visible.png", "visible_gold.png");
      // Shown only while the item's Visibility is true.
      visibleImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Visibility", BindingMode.TwoWay));

      var hiddenImage = new Image
      {
        Margin = new Thickness(0, 0, 5, 0),
        Scale = 1.2
      };
      hiddenImage.SetOnAppTheme<ImageSource>(Image.SourceProperty, "unvisible.png", "unvisible.png");
      // The same Visibility value reaches this image through the "booleanConverter" resource
      // rather than directly.
      hiddenImage.SetBinding(VisualElement.IsVisibleProperty,
        new Binding("Visibility", BindingMode.TwoWay, (IValueConverter)FindStaticResource("booleanConverter")));

      var row = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Padding = new Thickness(10),
        Spacing = 10
      };
      row.Children.Add(icon);
      row.Children.Add(titleColumn);
      row.Children.Add(visibleImage);
      row.Children.Add(hiddenImage);

      return new ViewCell { View = row };
    }

    private object FindStaticResource(string key)
    {
      // Page resources win over application resources that have the same key.
      if (Resources != null && Resources.TryGetValue(key, out var value))
        return value;
      if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        return value;
      throw new KeyNotFoundException($"Resource '{key}' not found.");
    }
  }
}

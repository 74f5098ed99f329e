using System.Collections.Generic;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages {
    public partial class DeviceErrorLogTabPage : ReactiveContentPage<DeviceErrorLogViewModel>, ITabbedPageTab {
        private sealed partial class ErrorLogCellTemplate {
            internal object LoadDataTemplate() {
                var row = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10),
                    Spacing = 10
                };

                var errorImage = new Image { StyleId = "ErrorImage" };
                errorImage.SetBinding(Image.SourceProperty, "ErrorImage");
                row.Children.Add(errorImage);

                var texts = new StackLayout {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 2
                };

                var errorWarningHeadline = new Label { StyleId = "ErrorWarningHeadline" };
                errorWarningHeadline.SetBinding(Label.TextProperty, "ErrorWarningHeadline");
                errorWarningHeadline.SetOnAppTheme(Label.TextColorProperty, FindResource("Dark"), FindResource("WhiteColor"));
                errorWarningHeadline.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                errorWarningHeadline.FontAttributes = FontAttributes.Bold;
                texts.Children.Add(errorWarningHeadline);

                var code = new Label { StyleId = "Code" };
                code.SetBinding(Label.TextProperty, "Code");
                code.SetOnAppTheme(Label.TextColorProperty, FindResource("ZalroRenDark"), FindResource("ZAgraylight"));
                code.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                texts.Children.Add(code);

                var operatingSecounds = new Label { StyleId = "OperatingSecounds" };
                operatingSecounds.SetBinding(Label.TextProperty, new Binding("OperatingSecounds", converter: (IValueConverter)FindResource("secondsConverter")));
                operatingSecounds.SetOnAppTheme(Label.TextColorProperty, FindResource("ZalroRenDark"), FindResource("ZAgraylight"));
                operatingSecounds.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                texts.Children.Add(operatingSecounds);

                row.Children.Add(texts);

                var inOrOut = new Image { StyleId = "InOrOut" };
                inOrOut.SetBinding(Image.SourceProperty, "InOrOut");
                row.Children.Add(inOrOut);

                var arrow = new Image { Source = ImageSource.FromFile("arrow_right.png") };
                row.Children.Add(arrow);

                var cell = new ViewCell();
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("ErrorImage", errorImage);
                ((INameScope)nameScope).RegisterName("ErrorWarningHeadline", errorWarningHeadline);
                ((INameScope)nameScope).RegisterName("Code", code);
                ((INameScope)nameScope).RegisterName("OperatingSecounds", operatingSecounds);
                ((INameScope)nameScope).RegisterName("InOrOut", inOrOut);

                cell.View = row;
                return cell;
            }

            private object FindResource(string key) {
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value)) {
                        return value;
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue)) {
                    return appValue;
                }
                throw new KeyNotFoundException($"Resource \"{key}\" not found.");
            }
        }
    }
}

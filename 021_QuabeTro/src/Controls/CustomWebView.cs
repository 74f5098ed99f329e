/*
 * Extends WebView with a bindable string Uri property, one-way and null by default. Nothing in
 * this class reads the value.
 */
using Xamarin.Forms;

namespace QuabeTro.Controls
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}

// Stand-in for ViewMarkdown.Forms.Plugin's MarkdownView: the markdown is shown as plain text in a label, not
// rendered.
using Xamarin.Forms;

namespace ViewMarkdown.Forms.Plugin.Abstractions
{
    public class MarkdownView : ContentView
    {
        public static readonly BindableProperty MarkdownProperty = BindableProperty.Create(nameof(Markdown), typeof(string), typeof(MarkdownView),
            propertyChanged: (view, oldValue, newValue) => ((MarkdownView)view).Content = new Label { Text = (string)newValue });

        public string Markdown { get => (string)GetValue(MarkdownProperty); set => SetValue(MarkdownProperty, value); }
    }
}

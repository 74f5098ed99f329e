// Stand-in for Plugin.InputKit's CheckBox: a bindable IsChecked that raises CheckChanged when it changes; the box
// is not drawn.
using System;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    public class CheckBox : ContentView
    {
        /// <summary>
        /// Only Material exists in this stub; InputKit's CheckType has further box styles.
        /// </summary>
        public enum CheckType { Material }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false,
            BindingMode.TwoWay, propertyChanged: (box, oldValue, newValue) => ((CheckBox)box).CheckChanged?.Invoke(box, EventArgs.Empty));
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CheckBox), Color.Default);
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(CheckType), typeof(CheckBox), CheckType.Material);

        public event EventHandler CheckChanged;

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public CheckType Type { get => (CheckType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
    }
}

using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace QuabeTro.Models
{
    /// <summary>
    /// State, colours and width of one segment of a segmented control.
    /// </summary>
    public class SegementedStackItem
    {
        [Reactive]
        public bool IsActive { get; set; }
        [Reactive]
        public Color FrameBackgroundColor { get; set; }
        [Reactive]
        public Color LabelTextColor { get; set; }
        [Reactive]
        public Color FrameBorderColor { get; set; }
        [Reactive]
        public float FrameWidth { get; set; }
        [Reactive]
        public string LabelText { get; set; }
    }
}

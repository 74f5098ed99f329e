/*
 * State of one segment in a segmented control: its active flag, colors, frame width and label
 * text.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;

namespace QuabeTro.Models
{
    public partial class SegementedStackItem : ReactiveObject
    {
        /// <summary>
        /// The ReactiveUI source generator implements these partial properties so that each change
        /// raises a ReactiveObject notification.
        /// </summary>
        [Reactive]
        public partial bool IsActive { get; set; }
        [Reactive]
        public partial Color FrameBackgroundColor { get; set; }
        [Reactive]
        public partial Color LabelTextColor { get; set; }
        [Reactive]
        public partial Color FrameBorderColor { get; set; }
        [Reactive]
        public partial float FrameWidth { get; set; }
        [Reactive]
        public partial string LabelText { get; set; }
    }
}

using System.Collections.Generic;
using QuabeTro.Models;
using Xunit;

namespace QuabeTro.Tests.App
{
    public class ReactivePropertyTests
    {
        [Fact]
        public void ReactivePropertyRaisesPropertyChangedOncePerChange()
        {
            var segment = new SegementedStackItem();
            var changed = new List<string>();
            segment.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            segment.IsActive = true;
            segment.IsActive = true;
            segment.LabelText = "Bluetooth";

            Assert.Equal(new[] { nameof(SegementedStackItem.IsActive), nameof(SegementedStackItem.LabelText) }, changed);
            Assert.True(segment.IsActive);
        }
    }
}

using System.Collections.Generic;
using QuabeTro.ViewModels;
using Xunit;

namespace QuabeTro.Tests.App
{
    public class ReactivePropertyTests
    {
        [Fact]
        public void ReactivePropertyRaisesPropertyChangedOncePerChange()
        {
            var viewModel = new LicensesViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            viewModel.IsBusy = true;
            viewModel.IsBusy = true;
            viewModel.Title = "Third-party licenses";

            Assert.Equal(new[] { nameof(LicensesViewModel.IsBusy), nameof(LicensesViewModel.Title) }, changed);
            Assert.True(viewModel.IsBusy);
        }
    }
}

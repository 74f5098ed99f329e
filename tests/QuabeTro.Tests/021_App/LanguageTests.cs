using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using QuabeTro.Services;
using Xamarin.Forms;
using Xunit;

namespace QuabeTro.Tests.App
{
    [Collection("App")]
    public class LanguageTests
    {
        [Fact]
        public void TextResourcesFollowTheLanguageSwitch()
        {
            var resources = new LocalizedResource(typeof(AppResources), "en-US");
            Assert.Equal("German", resources["German"]);

            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage("de-DE"));

            Assert.Equal("Deutsch", resources["German"]);
            Assert.Equal("Meine Geräte", AppResources.MyDevices);

            MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage("en-US"));
            Assert.Equal("My devices", AppResources.MyDevices);
        }
    }
}

// The language files shipped beside the program, read through ResourceStringHelper.
using IxveTor.UI;
using Xunit;

namespace IxveTor.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void EnglishLoadsAndAnUnknownLanguageFallsBackToIt()
        {
            // The list maps display names to culture codes.
            Assert.Equal("en-US", ResourceStringHelper.LoadLanguageList()["English"]);

            ResourceStringHelper.SetLanguage("en-US");
            // The result is 0 for English and positive for the unknown code, yet both give the
            // English text for a known key.
            Assert.Equal(0, ResourceStringHelper.LoadAllResourceStrings());
            Assert.Equal("Full Screen", ResourceStringHelper.GetResourceString("FullScreen"));
            // A key with no string comes back as the key itself.
            Assert.Equal("NoSuchKey", ResourceStringHelper.GetResourceString("NoSuchKey"));

            ResourceStringHelper.SetLanguage("xx-XX");
            Assert.True(ResourceStringHelper.LoadAllResourceStrings() > 0);
            Assert.Equal("Full Screen", ResourceStringHelper.GetResourceString("FullScreen"));
        }
    }
}

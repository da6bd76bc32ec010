using Xunit;

namespace vStock.Tests
{
    /// <summary>The about page through the phone: name, version, feedback and the back key.</summary>
    public class AboutTests
    {
        [Fact]
        public void AboutShowsTheVersionAndFeedbackComposesTheMail()
        {
            var phone = TestData.Phone();
            phone.Run("tap btnSalta");
            phone.Run("menu");
            Assert.Contains("== About \nvStock\nVersion 25\n", phone.Run("tap About").Replace("\r", ""));   // the manifest's versionCode
            Assert.Contains("e-mail to feedback@mail.example - subject: PersonalStock FeedBack", phone.Run("tap btnFeedback"));
            Assert.DoesNotContain("toast", phone.Run("back"));
            Assert.DoesNotContain("closed", phone.Run("back"));
            Assert.StartsWith("== About", phone.Run("screen"));
        }
    }
}

/*
 * Checks that a login with a too-short mobile raises an alert and that answering it removes the
 * alert from the screen.
 */
using Xunit;

namespace MiviFen.Tests
{
    public class PhoneTests
    {
        [Fact]
        public void ShortMobileNumberOnLoginShowsTheAlertAndAnswerClosesIt()
        {
            using var t = new Harness();
            Assert.Contains("LoginPage", t.Phone.Screen());
            var screen = t.Run("type usernameTxt 123");
            screen = t.Run("tap Login");
            Assert.Contains("Mobile Number is Incorrect", screen);
            screen = t.Run("answer Ok");
            Assert.DoesNotContain("ALERT", screen);
        }
    }
}

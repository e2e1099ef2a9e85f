/*
 * Starts the app with no stored sign-in, checks that it opens on LoginPage, then signs in as a
 * user the backend gives no licence, so the app shows that message and stays on LoginPage.
 */
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests
{
    /// <summary>The app's start on the device stand-in, as a user meets it.</summary>
    public class StartTests
    {
        [Fact]
        public void WithoutStoredSignIn_StartsOnLogin_AndSigningInEndsInNoLicence()
        {
            using var device = new DeviceSession();

            var screen = device.Start();
            Assert.Contains("page: LoginPage", screen);

            device.Send("type entryLogin amuster");
            device.Send("type entryPassword Bau2024!");
            screen = device.Wait("You have no license for this app.");
            Assert.Contains("page: LoginPage", screen);
        }
    }
}

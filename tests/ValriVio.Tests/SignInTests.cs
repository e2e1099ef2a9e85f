/*
 * Sign-in tests run against a local backend whose data files and request log the test can read and
 * change. They cover the password-reset page, the login form's empty-field checks, the server
 * version gate before the licence check, and renewal of a REST session the backend has forgotten.
 * Each test checks both what the app shows (toasts, page stack, messages) and which requests
 * reached the backend.
 */
using System.IO;
using System.Text.RegularExpressions;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests
{
    /// <summary>The sign-in path and its rules, through the app as joined, as a user meets them.</summary>
    public class SignInTests
    {
        [Fact]
        public void RestorePassword_EmptyCaught_UnknownRefusedPageStays_KnownClosesWithServerMessage()
        {
            using var device = new DeviceSession();
            device.Start();
            device.Send("tap Forgot your password?");
            var output = device.Send("tap Reset password");
            Assert.Contains("toast: \"Please enter your email address.\"", output);
            // The empty field is caught in the app, so no reset request reaches the backend.
            Assert.DoesNotContain("PWResetRequest", device.BackendLog);

            device.Send("type entryLogin nobody@musterbau.example");
            output = device.Wait("The password could not be reset: No account was found for this user name or e-mail address.");
            // After an unknown user is refused, the reset page stays on top of LoginPage.
            Assert.Contains("page: LoginPage > RestorePasswordPage", output);

            device.Send("type entryLogin amuster");
            // For a known user the page closes back to LoginPage and shows a masked address. The
            // reset log holds one tab-separated line: a first non-blank field, the login, "email"
            // and the full address.
            Assert.Contains("page: LoginPage\n", device.Wait("An e-mail with a link to reset the password has been sent to a***@musterbau.example."));
            Assert.Matches("^\\S+\tamuster\temail\tanna.muster@musterbau.example\n$", File.ReadAllText(device.BackendFolder + "/password-resets.log"));
        }

        [Fact]
        public void LogIn_EmptyFieldsCaughtBeforeAnyRequest_WrongPasswordRefusedWithoutLicenceRequest()
        {
            using var device = new DeviceSession();
            device.Start();
            Assert.Contains("toast: \"Please enter your login.\"", device.Send("tap buttonLogIn"));
            device.Send("type entryLogin amuster");
            Assert.Contains("toast: \"Please enter your password.\"", device.Send("tap buttonLogIn"));
            // Neither empty-field case posts a login request.
            Assert.DoesNotContain("/authentication/login", device.BackendLog);

            // This password differs from the Bau2024! used for a successful sign-in elsewhere;
            // after the refused login, no licence request follows.
            device.Send("type entryPassword Bau2023!");
            Assert.Contains("page: LoginPage\n", device.Wait("Cannot log in: Wrong user name or password."));
            Assert.Contains("POST /authentication/login", device.BackendLog);
            Assert.DoesNotContain("Licenseinfos", device.BackendLog);
        }

        [Theory]
        [InlineData("20.2.100", "The ValriVio version on the server is too old for this app.")]
        [InlineData("20.1.500", "The ValriVio version on the server is too old for this app.")]
        [InlineData("20.2.177", "You have no license for this app.")]
        public void ServerVersion_BelowTwentyTwoBuild177Refused_OtherwiseOnToLicenceCheck(string version, string message)
        {
            using var device = new DeviceSession();
            var server = device.BackendFolder + "/server.json";
            // Replaces the server's version in server.json, and the backend restart is needed for
            // it to take effect. 20.1.500 is refused as too old even though 500 is above 177, so
            // the whole version is compared, not only the build.
            File.WriteAllText(server, File.ReadAllText(server).Replace("\"21.0.0\"", "\"" + version + "\""));
            device.RestartBackend();
            device.Start();
            device.Send("type entryLogin amuster");
            device.Send("type entryPassword Bau2024!");
            device.Wait("Cannot log in: " + message);
            Assert.Contains("GET /webapi/version", device.BackendLog);
            // Licence information is requested only for 20.2.177, the one version that passes the
            // gate.
            Assert.Equal(version == "20.2.177", device.BackendLog.Contains("Licenseinfos"));
        }

        [Fact]
        public void RestApiSessionForgottenByBackend_IsRenewed_AndTheListLoadsFreshData()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            device.Start();
            device.Send("tap Addresses");
            device.Wait("Weber Jonas");

            // The backend restarts (forgetting every session) and a contact is renamed there, which only a fresh
            // load shows (a failed one falls back to the cached list); pull to refresh.
            device.RestartBackend();
            var file = device.BackendFolder + "/domains/MUSTERBAU/tables/qadress.aqbez.json";
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"Jonas\"", "\"Jonah\""));
            device.Send("refresh");
            Assert.DoesNotContain("toast:", device.Wait("Weber Jonah"));
            // Two GetSessionID calls are expected: one for the first session and one for the
            // renewal after the restart. No toast means the refresh did not fail.
            Assert.Equal(2, Regex.Matches(device.BackendLog, "/GetSessionID").Count);
        }
    }
}

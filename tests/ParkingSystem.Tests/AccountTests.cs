/*
 * Drives the portal's password flows end to end. NewOperator sets up a fresh account through the
 * Admin, and MailCode posts the forgotten-password form and pulls the code back out of the mail
 * log. Each test then checks the page's message and, through LogsIn, which password actually signs
 * in.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Forgotten password (code by e-mail), reset with the code, change password. Each test signs
    /// up its own operator through the Admin's forms (a site, the user and the allocation), reads
    /// the mailed password and code from the SMTP server's log and works through the portal's forms.
    /// </summary>
    public class AccountTests
    {
        /// <summary>An active operator with a site, made through the Admin's forms, and his mailed password.</summary>
        static async Task<(string Email, string Password)> NewOperator()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("acct");
            var email = name + "@test.local";
            var site = await SitesUsers.AddSite(admin, name + " site");
            await SitesUsers.Allocate(admin, await SitesUsers.AddUser(admin, name), site);
            // The password is looked up only after the allocation, which the ApiSite fixture also
            // names as the mail that carries it.
            return (email, Portal.MailedPassword(email));
        }

        static async Task<bool> LogsIn(string email, string password)
        {
            var html = await new Portal().LogIn(email, password);
            // A successful login is judged by the log-out link appearing in the returned page.
            return html.Contains("/UserLogin/LogOut");
        }

        /// <summary>The code in the last mail the SMTP server logged for this address.</summary>
        static string MailedCode(string email)
        {
            var codes = Regex.Matches(Portal.MailLog(), "Your Signin EmailId is: " + Regex.Escape(email) + "<br />Your Code string:([A-Z]{8})");
            Assert.NotEmpty(codes);
            // codes[^1] takes the last match, so after several requests for one address the newest
            // code is used; Assert.NotEmpty has already failed the test if no mail matched.
            return codes[^1].Groups[1].Value;
        }

        static async Task<string> MailCode(string email)
        {
            var html = await new Portal().Post("UserLogin/ForgetPassword", ("Email", email));
            Assert.Contains("Email Send For Forget Password", html);
            return MailedCode(email);
        }

        [Fact]
        public async Task ForgottenPasswordIsResetWithTheMailedCode()
        {
            var (email, oldPassword) = await NewOperator();
            var code = await MailCode(email);

            var html = await new Portal().Post("UserLogin/ResetPassword",
                ("Email", email), ("Code", code.ToLowerInvariant()), ("Password", "Reset#1"), ("ConfirmPassword", "Reset#1"));
            Assert.Contains("Password Change Successfully", html);

            Assert.True(await LogsIn(email, "Reset#1"));
            Assert.False(await LogsIn(email, oldPassword));
        }

        [Fact]
        public async Task ResetWithAWrongCodeOrUnequalPasswordsKeepsThePassword()
        {
            var (email, password) = await NewOperator();
            var code = await MailCode(email);
            var portal = new Portal();

            var html = await portal.Post("UserLogin/ResetPassword",
                ("Email", email), ("Code", code == "AAAAAAAA" ? "BBBBBBBB" : "AAAAAAAA"), ("Password", "Wrong#1"), ("ConfirmPassword", "Wrong#1"));
            Assert.Contains("Code String Not Match!Check Email", html);

            html = await portal.Post("UserLogin/ResetPassword",
                ("Email", email), ("Code", code), ("Password", "Reset#1"), ("ConfirmPassword", "Other#1"));
            Assert.Contains("Password and Confirm Password do not match.", html);

            // Neither refused reset may change anything, so the original password must still work.
            Assert.True(await LogsIn(email, password));
        }

        [Fact]
        public async Task SignedInUserChangesPassword()
        {
            var (email, password) = await NewOperator();
            var portal = new Portal();
            await portal.LogIn(email, password);

            Assert.Contains("User Old Password Not Match",
                await portal.Post("UserLogin/ChangePassword", ("OldPassword", "not-" + password), ("ConfirmPassword", "Changed#1")));
            Assert.Contains("User Change Password Successfully",
                await portal.Post("UserLogin/ChangePassword", ("OldPassword", password), ("ConfirmPassword", "Changed#1")));

            Assert.True(await LogsIn(email, "Changed#1"));
            Assert.False(await LogsIn(email, password));
        }

        [Theory]
        [InlineData("UserLogin/Index")]
        [InlineData("UserLogin/ChangePassword")]
        [InlineData("UserLogin/Clear")]
        public async Task AccountPagesSendAnonymousVisitorsToLogIn(string path)
        {
            var portal = new Portal();
            var html = await portal.Get(path);
            // A fresh Portal has not logged in, so each of these paths must answer with the log-in
            // page.
            Assert.Contains("<h2>Log In</h2>", html);
        }
    }
}

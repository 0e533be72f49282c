using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Forgotten password (code by e-mail), reset with the code, change password. Each test signs
    /// up its own operator (a site, the user and the allocation, written to the database), reads
    /// the mailed code from the SMTP server's log and works through the portal's forms.
    /// </summary>
    public class AccountTests
    {
        static readonly string Root = FindRoot();

        static string FindRoot()
        {
            var env = Environment.GetEnvironmentVariable("REPO_ROOT");
            if (!string.IsNullOrEmpty(env)) return env;
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "db", "schema.sql"))) dir = dir.Parent;
            return dir.FullName;
        }

        static void Sql(string sql)
        {
            var start = new ProcessStartInfo("mariadb", "--no-defaults -uroot -S " + Path.Combine(Root, ".run", "mysql.sock") + " ParkingSystem")
            {
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
            using var process = Process.Start(start);
            process.StandardInput.Write(sql);
            process.StandardInput.Close();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, error);
        }

        /// <summary>An active operator with a site, who can log in with the returned password.</summary>
        static (string Email, string Password) NewOperator()
        {
            var name = Portal.Unique("acct");
            var email = name + "@test.local";
            var password = "Pw" + name;
            Sql($@"INSERT INTO Site (Site_Name, CreatedBy) VALUES ('{name} site', 'AccountTests');
                   SET @site = LAST_INSERT_ID();
                   INSERT INTO Employee (User_Name, Email_ID, UserLogInID, Password, User_Type, Birth_Date, CreatedBy)
                   VALUES ('{name}', '{email}', '{email}', '{password}', 'Operator', '1990-01-01', 'AccountTests');
                   INSERT INTO SiteAllocation (User_ID, Site_ID, CreatedBy) VALUES (LAST_INSERT_ID(), @site, 'AccountTests');");
            return (email, password);
        }

        static async Task<bool> LogsIn(string email, string password)
        {
            var html = await new Portal().LogIn(email, password);
            return html.Contains("/UserLogin/LogOut");
        }

        /// <summary>The code in the last mail the SMTP server logged for this address.</summary>
        static string MailedCode(string email)
        {
            var log = File.ReadAllText(Path.Combine(Root, ".run", "smtp.log"));
            var codes = Regex.Matches(log, "Your Signin EmailId is: " + Regex.Escape(email) + "<br />Your Code string:([A-Z]{8})");
            Assert.NotEmpty(codes);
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
            var (email, oldPassword) = NewOperator();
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
            var (email, password) = NewOperator();
            var code = await MailCode(email);
            var portal = new Portal();

            var html = await portal.Post("UserLogin/ResetPassword",
                ("Email", email), ("Code", code == "AAAAAAAA" ? "BBBBBBBB" : "AAAAAAAA"), ("Password", "Wrong#1"), ("ConfirmPassword", "Wrong#1"));
            Assert.Contains("Code String Not Match!Check Email", html);

            html = await portal.Post("UserLogin/ResetPassword",
                ("Email", email), ("Code", code), ("Password", "Reset#1"), ("ConfirmPassword", "Other#1"));
            Assert.Contains("Password and Confirm Password do not match.", html);

            Assert.True(await LogsIn(email, password));
        }

        [Fact]
        public async Task SignedInUserChangesPassword()
        {
            var (email, password) = NewOperator();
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
            Assert.Contains("<h2>Log In</h2>", html);
        }
    }
}

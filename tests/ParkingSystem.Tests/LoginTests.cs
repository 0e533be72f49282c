using Xunit;

namespace ParkingSystem.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task AdminLogsInToHomeAndOut()
        {
            var portal = await Portal.Admin();
            Assert.Equal("/", portal.LastPath);
            Assert.Contains("Signed in as Admin", await portal.Get("Home/Index"));
            Assert.Contains("<h2>Sites</h2>", await portal.Get("Site"));

            await portal.Get("UserLogin/LogOut");
            await portal.Get("Home/Index");
            Assert.Equal("/UserLogin/LogIn", portal.LastPath);
        }

        [Fact]
        public async Task WrongPasswordStaysOnLoginWithMessage()
        {
            var portal = new Portal();
            var html = await portal.LogIn(Portal.AdminEmail, "wrong-password");
            Assert.Contains("Please Check User Name Or Password", html);
            await portal.Get("Home/Index");
            Assert.Equal("/UserLogin/LogIn", portal.LastPath);
        }

        [Fact]
        public async Task FailedSaveIsStoredInTheErrorLog()
        {
            var portal = await Portal.Admin();
            var since = Convert.ToDateTime(Database.Scalar("SELECT NOW(3)"));
            var name = Portal.Unique("errsite");
            await portal.Post("Site/AddSite", SitesUsers.SiteForm(name, ("StartDate", "not-a-date")));
            var logged = Database.Scalar("SELECT COUNT(*) FROM ErrorLog WHERE CreatedDate >= @since AND CreatedBy = @user AND Method LIKE '%AddSite%'" +
                " AND ErrorLine > 0 AND ErrorPath LIKE '%SiteController.cs'",
                ("@since", since), ("@user", "Administrator"));
            Assert.True(Convert.ToInt32(logged) > 0);
            Assert.Null(Database.Scalar("SELECT Site_ID FROM Site WHERE Site_Name = @name", ("@name", name)));
        }

        [Theory]
        [InlineData("Home/About", "Your application description page.")]
        [InlineData("Home/Contact", "Your contact page.")]
        public async Task HomePagesRender(string path, string message)
        {
            var portal = await Portal.Admin();
            Assert.Contains(message, await portal.Get(path));
        }
    }
}

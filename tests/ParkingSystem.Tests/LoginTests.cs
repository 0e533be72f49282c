using Xunit;

namespace ParkingSystem.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task AdminLogsInToHomeAndOut()
        {
            var portal = await Portal.Admin();
            Assert.Equal("/Home/Index", portal.LastPath);
            Assert.Contains("Signed in as Admin", await portal.Get("Home/Index"));

            await portal.Get("UserLogin/LogOut");
            await portal.Get("Home/Index");
            Assert.Equal("/", portal.LastPath);
        }

        [Fact]
        public async Task WrongPasswordStaysOnLoginWithMessage()
        {
            var portal = new Portal();
            var html = await portal.LogIn(Portal.AdminEmail, "wrong-password");
            Assert.Contains("Please Check User Name Or Password", html);
            await portal.Get("Home/Index");
            Assert.Equal("/", portal.LastPath);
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

/*
 * Checks that both the portal root and the log-in path answer OK with the Email and Password
 * fields, from a fresh session that has not logged in.
 */
using Xunit;

namespace ParkingSystem.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("UserLogin/LogIn")]
        public async Task LoginPageRendersItsForm(string path)
        {
            var portal = new Portal();
            var html = await portal.Get(path);
            Assert.Equal(System.Net.HttpStatusCode.OK, portal.LastStatus);
            Assert.Contains("name=\"Email\"", html);
            Assert.Contains("name=\"Password\"", html);
        }
    }
}

/*
 * Drives the parking portal over HTTP and checks the behaviour around sign-in: the Admin landing
 * page, log-out, a wrong password, a failed save written to the ErrorLog table, and requests made
 * without a live session. Each test builds its own Portal. Portal.Admin() gives one that is
 * already signed in, and new Portal() gives one with no session at all. Results are checked
 * against the returned page text, against LastPath (the path the portal ended on) and against
 * LastStatus, and the error-log test also queries the database directly through Database.Scalar.
 */
using Xunit;

namespace ParkingSystem.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task AdminLogsInToHomeAndOut()
        {
            // Signing in as Admin is expected to leave the portal on the site root, so LastPath is
            // "/" rather than the home controller path.
            var portal = await Portal.Admin();
            Assert.Equal("/", portal.LastPath);
            Assert.Contains("Signed in as Admin", await portal.Get("Home/Index"));
            Assert.Contains("<h2>Sites</h2>", await portal.Get("Site"));

            // After log-out, asking for the home page must end on the log-in page. This shows the
            // session really ended, not just that the log-out request returned something.
            await portal.Get("UserLogin/LogOut");
            await portal.Get("Home/Index");
            Assert.Equal("/UserLogin/LogIn", portal.LastPath);
        }

        [Fact]
        public async Task WrongPasswordStaysOnLoginWithMessage()
        {
            var portal = new Portal();
            // LogIn returns the page that came back, so the failure message is read straight from
            // it. The request that follows proves that no session was created.
            var html = await portal.LogIn(Portal.AdminEmail, "wrong-password");
            Assert.Contains("Please Check User Name Or Password", html);
            await portal.Get("Home/Index");
            Assert.Equal("/UserLogin/LogIn", portal.LastPath);
        }

        [Fact]
        public async Task FailedSaveIsStoredInTheErrorLog()
        {
            var portal = await Portal.Admin();
            // The lower bound is read from the database clock with millisecond precision (NOW(3)),
            // so rows left by earlier runs are excluded and CreatedDate is compared on the
            // database's own time.
            var since = Convert.ToDateTime(Database.Scalar("SELECT NOW(3)"));
            var name = Portal.Unique("errsite");
            // "not-a-date" as StartDate makes the save fail, and that failure is what should reach
            // the error log.
            await portal.Post("Site/AddSite", SitesUsers.SiteForm(name, ("StartDate", "not-a-date")));
            // A matching row must be written by Administrator, name a method containing AddSite,
            // carry a positive line number and a path ending in SiteController.cs. A row missing
            // any of these does not count.
            var logged = Database.Scalar("SELECT COUNT(*) FROM ErrorLog WHERE CreatedDate >= @since AND CreatedBy = @user AND Method LIKE '%AddSite%'" +
                " AND ErrorLine > 0 AND ErrorPath LIKE '%SiteController.cs'",
                ("@since", since), ("@user", "Administrator"));
            Assert.True(Convert.ToInt32(logged) > 0);
            // The failed save must not leave a site behind, so the lookup by the unique name must
            // return no value.
            Assert.Null(Database.Scalar("SELECT Site_ID FROM Site WHERE Site_Name = @name", ("@name", name)));
        }

        /// <summary>A form posted or a page asked for after the session has ended goes to the log-in page.</summary>
        [Theory]
        [InlineData("POST", "Customer/AddCustomer")]
        [InlineData("POST", "Device/AddDevice")]
        [InlineData("POST", "Device/EditDevice/1")]
        [InlineData("POST", "Employee/AddEmployee")]
        [InlineData("POST", "Employee/EditEmployee/1")]
        [InlineData("POST", "Inventory/AddInventory")]
        [InlineData("POST", "Inventory/EditInventory/1")]
        [InlineData("POST", "Inventory/Distribution/1")]
        [InlineData("POST", "Penlaty/AddPenalty")]
        [InlineData("POST", "Rate/AddRate")]
        [InlineData("POST", "Rate/EditRate/1")]
        [InlineData("POST", "SettingPass/AddPass")]
        [InlineData("POST", "SettingPass/EditPass/1")]
        [InlineData("POST", "Site/AddSite")]
        [InlineData("POST", "Site/EditSite/1")]
        [InlineData("POST", "Tax/AddTax")]
        [InlineData("POST", "Tax/EditTax/1")]
        [InlineData("POST", "UserLogin/ChangePassword")]
        [InlineData("POST", "VehicleType/AddVehicleType")]
        [InlineData("POST", "VehicleType/EditVehicleType/1")]
        [InlineData("GET", "Employee/Clear")]
        [InlineData("GET", "Employee/ClearEdit")]
        [InlineData("GET", "Inventory/Clear")]
        [InlineData("GET", "Penlaty/Clear")]
        [InlineData("GET", "Penlaty/ClearEdit")]
        [InlineData("GET", "Rate/Clear")]
        [InlineData("GET", "Rate/ClearEdit")]
        [InlineData("GET", "SettingPass/Clear")]
        [InlineData("GET", "SettingPass/ClearEdit")]
        [InlineData("GET", "Tax/Clear")]
        [InlineData("GET", "Tax/ClearEdit")]
        [InlineData("GET", "VehicleType/Clear")]
        [InlineData("GET", "VehicleType/ClearEdit")]
        [InlineData("GET", "Inventory/ClearDistribute")]
        public async Task ExpiredSessionIsSentToLogIn(string method, string path)
        {
            // A fresh Portal has never signed in, which stands in for a session that has ended.
            var portal = new Portal();
            if (method == "GET") await portal.Get(path); else await portal.Post(path);
            // The status is expected to be OK and the final path the log-in page. The request
            // therefore ends on a page that renders, not on an error.
            Assert.Equal(System.Net.HttpStatusCode.OK, portal.LastStatus);
            Assert.Equal("/UserLogin/LogIn", portal.LastPath);
        }

        [Fact]
        public async Task DeleteWithTheFormsTokenAfterTheSessionEndedIsSentToLogIn()
        {
            var portal = await Portal.Admin();
            // The token is taken while still signed in and reused after log-out. The delete then
            // carries a valid-looking form token, so what sends it to log-in is the missing
            // session.
            var token = Portal.Token(await portal.Get("Location/ViewState"));
            await portal.Get("UserLogin/LogOut");
            foreach (var path in new[] { "Tax/DeleteTax/1", "Penlaty/DeletePenalty/1", "VehicleType/DeleteVehicleType/1" })
            {
                await portal.Post(path, ("__RequestVerificationToken", token));
                Assert.Equal("/UserLogin/LogIn", portal.LastPath);
            }
        }

        [Theory]
        [InlineData("Home/About", "Your application description page.")]
        [InlineData("Home/Contact", "Your contact page.")]
        public async Task HomePagesRender(string path, string message)
        {
            // Each page is opened as the signed-in Admin, and the page is expected to contain its
            // fixed text.
            var portal = await Portal.Admin();
            Assert.Contains(message, await portal.Get(path));
        }
    }
}

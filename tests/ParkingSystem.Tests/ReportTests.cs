/*
 * Checks the vehicle report, the activity logs and the report pages against the running portal.
 * Most tests start from CustomerSetup.Make and one customer entry made with s.Enter, then read the
 * results as s.Admin, as s.User, or as a Manager that ManagerOf builds with the SitesUsers
 * helpers. Assertions match either raw HTML or the tag-stripped text from CustomerSetup.Text. The
 * mail test reads the SMTP server's log file, so it needs the same repository root as the running
 * server.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Vehicle report (all, searched, partial, total, mail), activity logs and the display-only
    /// report pages, over a customer entry each test makes through the portal.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Read again at each use, in local time and in the yyyy-MM-dd form that the search's Date
        /// field is posted with.
        /// </summary>
        static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        [Fact]
        public async Task VehicleReportListsTheEntryAllAndSearchedWithItsTotal()
        {
            var s = await CustomerSetup.Make();
            var vehicle = s.Vehicle(1);
            Assert.Contains("Customer Details Save Successfully", await s.Enter(vehicle));
            // The row every listing must contain: site, vehicle number, vehicle type and a
            // FlatRate cell, adjacent and in this order, so a change in column order or cell
            // markup breaks all three checks.
            var row = "<td>" + s.Site + "</td><td>" + vehicle + "</td><td>" + s.VehicleType + "</td><td>FlatRate</td>";

            Assert.Contains(row, await s.Admin.Get("VehicleReport/ViewVehicleReport"));

            // The full search filters by site, type and today's date with an empty vehicle number,
            // while the partial search below uses site and vehicle number with empty type and
            // date. Both must find the entry, so an empty field must not exclude it.
            var searched = await s.Admin.Post("VehicleReport/SearchVehicleReport",
                ("SiteName", s.Site), ("Vehicle_Type", s.VehicleType), ("Vehicle_Number", ""), ("Date", Today));
            Assert.Contains(row, searched);
            // Compared on tag-stripped text, so the label and the amount may sit in separate
            // elements; the amount must still print with exactly two decimals.
            Assert.Contains("Total Amount: 40.00", CustomerSetup.Text(searched));

            var partial = await s.Admin.Post("VehicleReport/SearchPartialVehicleReport",
                ("SiteName", s.Site), ("Vehicle_Type", ""), ("Vehicle_Number", vehicle), ("Date", ""));
            Assert.Contains(row, partial);
            Assert.Contains("Total Amount: 40.00", CustomerSetup.Text(partial));
            // The partial report page is also reachable by GET, with the site name escaped into
            // the query; only the vehicle type is required on it.
            Assert.Contains(s.VehicleType, await s.Admin.Get("VehicleReport/PartialVehicleReport?Sitename=" + Uri.EscapeDataString(s.Site)));
        }

        [Fact]
        public async Task SearchWithNoMatchShowsNoVehicles()
        {
            var s = await CustomerSetup.Make();
            Assert.Contains("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));

            // Only the date differs from the entry's day: 2001-01-01 precedes anything this test
            // makes, so the site's entries must all drop out and the empty-list message show.
            var html = await s.Admin.Post("VehicleReport/SearchVehicleReport",
                ("SiteName", s.Site), ("Vehicle_Type", ""), ("Vehicle_Number", ""), ("Date", "2001-01-01"));
            Assert.Contains("No vehicles found.", html);
            Assert.DoesNotContain(s.Vehicle(1), html);
        }

        [Fact]
        public async Task ReportMailReachesTheSmtpServer()
        {
            var s = await CustomerSetup.Make();
            var vehicle = s.Vehicle(1);
            Assert.Contains("Customer Details Save Successfully", await s.Enter(vehicle));
            // The recipient embeds the setup's unique name, so this test's mail can be told apart
            // from other runs' mail in the shared log.
            var to = "report" + s.Name + "@test.local";

            Assert.Contains("Vehicle Report Mail Sent Successfully",
                await s.Admin.Post("VehicleReport/SendEmail", ("Email", to), ("SiteName", s.Site)));
            var mail = Portal.MailLog();
            // LastIndexOf takes the most recent mail to this recipient; the vehicle cell is then
            // searched from there to the log's end.
            var start = mail.LastIndexOf("To: " + to);
            Assert.True(start >= 0, "no mail to " + to);
            Assert.Contains("<td>" + vehicle + "</td>", mail.Substring(start));
        }

        [Fact]
        public async Task ActivityLogsListTheWritesForAdminAndTheSitesManager()
        {
            var s = await CustomerSetup.Make();
            Assert.Contains("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));
            // The log text expected for the customer entry, with the vehicle number in brackets.
            var entry = "Customer Ravi Kumar (" + s.Vehicle(1) + ")";

            var admin = CustomerSetup.Text(await s.Admin.Get("Logs/ViewLogActivity"));
            Assert.Contains(entry, admin);
            // The \s+ gaps let the operation, user name, Operator designation and site name be
            // separated by any whitespace once tags are stripped.
            Assert.Matches("Insert\\s+" + Regex.Escape(s.Name) + "\\s+Operator\\s+" + Regex.Escape(s.Site), admin);
            Assert.Contains("Site: " + s.Site, admin);

            var manager = await ManagerOf(s);
            Assert.Contains(entry, CustomerSetup.Text(await manager.Get("Logs/ViewLogActivityManger")));

            // The log-in form coming back, found by its Password field, shows that s.User was not
            // shown the Admin log page.
            Assert.Contains("name=\"Password\"", await s.User.Get("Logs/ViewLogActivity"));
        }

        /// <summary>A new Manager allocated to the setup's site, logged in.</summary>
        static async Task<Portal> ManagerOf(CustomerSetup s)
        {
            // The email follows UserForm's name + "@test.local" rule. The password can only be
            // read after Allocate, because the welcome mail is sent on allocation.
            var name = Portal.Unique("mgr");
            var email = name + "@test.local";
            await SitesUsers.Allocate(s.Admin, await SitesUsers.AddUser(s.Admin, name, "Manager"), s.SiteId);
            var portal = await SitesUsers.LogIn(email, Portal.MailedPassword(email));
            Assert.NotNull(portal);
            return portal;
        }

        [Fact]
        public async Task ReportPagesRenderTheirLists()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("rep");
            await SitesUsers.AddSite(admin, name + " site");
            Assert.Contains("VehicleType Details Save Successfully", await admin.Post("VehicleType/AddVehicleType", ("Vehicles_Type", name + " car")));

            // Each entry names a page and whether it must list the new site and the new vehicle
            // type as li items; a false flag leaves only the status and heading checks.
            var pages = new (string Path, bool Sites, bool Types)[]
            {
                ("Report/ViewVehicleReport", false, true), ("Report/ViewSiteReport", true, false), ("Report/ViewUserReport", true, false),
                ("Report/ViewSaleReport", true, false), ("Report/ViewReceiptReport", true, false), ("DailyReport/ViewDailyReport", true, true),
                ("RateAndChargesReport/ViewRateAndChargesReport", true, true), ("ReceiptReport/ViewReceiptReport", true, true),
                ("Receipt_In_Out/ViewReceiptIn", false, true), ("Receipt_In_Out/ViewReceiptOut", false, true),
                ("Sale_Penalty/AddSalePenalty", false, true), ("Sale_Penalty/ViewSalePenalty", false, false),
            };
            foreach (var page in pages)
            {
                var html = await admin.Get(page.Path);
                // The page path is the failure message, so a failing assertion names the page.
                Assert.True(admin.LastStatus == System.Net.HttpStatusCode.OK, page.Path);
                Assert.Contains("<h2>", html);
                // With the flag false the condition holds at once; with it true the exact li text
                // must appear.
                Assert.True(!page.Sites || html.Contains("<li>" + name + " site</li>"), page.Path + " lists the sites");
                Assert.True(!page.Types || html.Contains("<li>" + name + " car</li>"), page.Path + " lists the vehicle types");
            }
        }
    }
}

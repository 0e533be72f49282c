/*
 * Gives the site and user tests their shared steps, and tests sites through the Admin and a
 * Manager. SiteForm and UserForm build a valid form and apply changes by field name. AddSite and
 * AddUser post the form, check the success message and read the new id back from the list page.
 * Allocate links a user to sites, which sends the welcome mail holding the password, so it must
 * come before LogIn as that user. Each test makes sites and users with names from Portal.Unique,
 * so it finds its own rows among earlier runs' rows.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Steps shared by the site and user tests: adding sites and users through the Admin's
    /// forms, allocating sites, logging in (the mailed password: Portal.MailedPassword).
    /// </summary>
    static class SitesUsers
    {
        /// <summary>
        /// Changes overwrite default fields or add new ones, such as EndDate and Status for the
        /// edit form; for a key given twice, the last value wins.
        /// </summary>
        public static (string, string)[] SiteForm(string name, params (string, string)[] changes)
        {
            var fields = new Dictionary<string, string>
            {
                ["Site_Name"] = name,
                ["Site_Type"] = "FlatRate",
                ["SiteContactNumber"] = "9876543210",
                ["GSTNumber"] = "22AAAAA0000A1Z5",
                ["Address"] = "1 Main Road",
                ["Description"] = "test site",
                ["StartDate"] = "01/31/2024"
            };
            // Indexer assignment, not Add, so a change to a default key replaces its value instead
            // of throwing.
            foreach (var (key, value) in changes) fields[key] = value;
            return fields.Select(f => (f.Key, f.Value)).ToArray();
        }

        public static (string, string)[] UserForm(string name, params (string, string)[] changes)
        {
            var fields = new Dictionary<string, string>
            {
                ["User_Name"] = name,
                ["Email_Id"] = name + "@test.local",
                ["Mobile_No"] = "9123456780",
                ["Designation"] = "Operator",
                ["Document"] = "DOC-" + name,
                ["Emp_Birth_Date"] = "05/06/1990",
                ["Gender"] = "Female",
                ["Address"] = "2 Side Street",
                ["Description"] = "test user"
            };
            foreach (var (key, value) in changes) fields[key] = value;
            return fields.Select(f => (f.Key, f.Value)).ToArray();
        }

        /// <summary>The id in the first cell of the table row whose second cell is the name.</summary>
        public static int IdOf(string html, string name)
        {
            // The name is escaped so its characters match literally, \s* allows whitespace between
            // the cells, and only the first matching row counts.
            var match = Regex.Match(html, @"<td>(\d+)</td>\s*<td>" + Regex.Escape(name) + "</td>");
            Assert.True(match.Success, name + " is not listed");
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>The table row (of any list) that holds the text.</summary>
        public static string RowWith(string html, string text)
        {
            // Singleline lets . cross line breaks, and the lazy .*? stops at the first </tr>, so
            // each match is one row. Rows are tested by substring, so the first row containing the
            // text anywhere is returned.
            var row = Regex.Matches(html, @"<tr>.*?</tr>", RegexOptions.Singleline).Select(m => m.Value).FirstOrDefault(r => r.Contains(text));
            Assert.True(row != null, text + " is not listed");
            return row;
        }

        public static async Task<int> AddSite(Portal admin, string name, params (string, string)[] changes)
        {
            var html = await admin.Post("Site/AddSite", SiteForm(name, changes));
            Assert.Contains("Site Details Save Successfully", html);
            // The add response is only checked for its message; the id is read from the site list.
            return IdOf(await admin.Get("Site/ViewSite"), name);
        }

        public static async Task<int> AddUser(Portal admin, string name, string designation = "Operator")
        {
            var html = await admin.Post("Employee/AddEmployee", UserForm(name, ("Designation", designation)));
            Assert.Contains("User Details Save Successfully", html);
            return IdOf(await admin.Get("Employee/ViewEmployee"), name);
        }

        public static async Task Allocate(Portal admin, int userId, params int[] siteIds)
        {
            var fields = new List<(string, string)> { ("User_ID", userId.ToString()) };
            // Each site id is sent as its own Name field, the form-encoded way to post a list; for
            // example, ids 4 and 7 give Name=4 and Name=7 after User_ID.
            fields.AddRange(siteIds.Select(id => ("Name", id.ToString())));
            // The action answers with a JSON string, and its exact quoted text is required.
            Assert.Equal("\"UserAllocationSite\"", await admin.Post("Employee/AllocateEmpSite", fields.ToArray()));
        }

        /// <summary>Logs in; null when the log-in page came back instead of the home page.</summary>
        public static async Task<Portal> LogIn(string email, string password)
        {
            var portal = new Portal();
            var html = await portal.LogIn(email, password);
            // A failed log-in comes back as the log-in page after redirects, so success is judged
            // by a log-out link in the page.
            return html.Contains("/UserLogin/LogOut") ? portal : null;
        }
    }

    /// <summary>
    /// Sites: add, list (Admin and Manager), edit, delete, the site report, and the rules of the
    /// site form. Each test makes its own sites and users.
    /// </summary>
    public class SiteTests
    {
        [Fact]
        public async Task AddedSiteIsListedWithTheCounts()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("Site");
            await SitesUsers.AddSite(admin, name);

            // The counts line must be present whatever the totals, since other tests and runs add
            // sites to the same list.
            var html = await admin.Get("Site/ViewSite");
            var row = SitesUsers.RowWith(html, name);
            // The GST number, start date and Active status all come from SiteForm's defaults.
            Assert.Contains("22AAAAA0000A1Z5", row);
            Assert.Contains("01/31/2024", row);
            Assert.Contains("Active", row);
            Assert.Matches(@"Total: \d+ &nbsp; Active: \d+ &nbsp; Inactive: \d+", html);
        }

        [Fact]
        public async Task EditedSiteIsSavedAndListed()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("Site");
            var id = await SitesUsers.AddSite(admin, name);

            // The edit form must be prefilled with the saved name and start date.
            var form = await admin.Get("Site/EditSite/" + id);
            Assert.Contains("value=\"" + name + "\"", form);
            Assert.Contains("value=\"01/31/2024\"", form);

            // Posts the whole form again, renamed with an x, with a new type, contact and end
            // date, and Status False, which the list must then show as Inactive.
            await admin.Post("Site/EditSite/" + id, SitesUsers.SiteForm(name + "x",
                ("Site_Type", "ProRate"), ("SiteContactNumber", "9000000001"), ("EndDate", "12/31/2030"), ("Status", "False")));
            // LastPath after redirects shows the save went back to the site list instead of
            // redisplaying the form.
            Assert.Equal("/Site/ViewSite", admin.LastPath);
            var row = SitesUsers.RowWith(await admin.Get("Site/ViewSite"), name + "x");
            Assert.Contains("ProRate", row);
            Assert.Contains("9000000001", row);
            Assert.Contains("12/31/2030", row);
            Assert.Contains("Inactive", row);
        }

        [Fact]
        public async Task DeletedSiteIsInactiveAndLeavesTheSiteReport()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("Site");
            var id = await SitesUsers.AddSite(admin, name);

            // A GET and a tokenless POST to the delete path must leave the site active; only
            // Submit, which uses the list form's own token, deactivates it.
            await admin.WithoutToken("Site/DeleteSite/" + id);
            var list = await admin.Get("Site/ViewSite");
            Assert.DoesNotContain("Inactive", SitesUsers.RowWith(list, name));
            await admin.Submit(list, "Site/DeleteSite/" + id);
            Assert.Equal("/Site/ViewSite", admin.LastPath);
            Assert.Contains("Inactive", SitesUsers.RowWith(await admin.Get("Site/ViewSite"), name));
            // After deletion the site stays in the Admin list as Inactive but is absent from the
            // site report.
            Assert.DoesNotContain(name, await admin.Get("SiteReport/ViewSiteReport"));
        }

        [Fact]
        public async Task ManagerListsOnlyTheSitesAllocatedToHim()
        {
            var admin = await Portal.Admin();
            var mine = Portal.Unique("Site");
            var other = Portal.Unique("Site");
            var mineId = await SitesUsers.AddSite(admin, mine);
            await SitesUsers.AddSite(admin, other);
            var managerName = Portal.Unique("mgr");
            var managerId = await SitesUsers.AddUser(admin, managerName, "Manager");
            // Only the first site is allocated, so the second must not appear in the Manager's
            // list.
            await SitesUsers.Allocate(admin, managerId, mineId);

            var email = managerName + "@test.local";
            var manager = await SitesUsers.LogIn(email, Portal.MailedPassword(email));
            Assert.NotNull(manager);
            var html = await manager.Get("Site/ViewSiteManger");
            Assert.Contains(mine, html);
            Assert.DoesNotContain(other, html);
            // The counts in the Manager's view cover his one allocated site only.
            Assert.Contains("Total: 1 &nbsp; Active: 1 &nbsp; Inactive: 0", html);

            // The Admin's site list gives a Manager the log-in form instead.
            Assert.Contains("name=\"Password\"", await manager.Get("Site/ViewSite"));
        }

        [Fact]
        public async Task DuplicateSiteNameIsRejected()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("Site");
            await SitesUsers.AddSite(admin, name);

            // Only the GST number differs from the first site, so the rejection rests on the
            // repeated name.
            var html = await admin.Post("Site/AddSite", SitesUsers.SiteForm(name, ("GSTNumber", "27BBBBB1111B1Z6")));
            Assert.Contains("Site Details Details already Available", html);
        }

        /// <summary>
        /// Each case overrides one field of an otherwise valid form and names the message expected:
        /// the type placeholder, a GST number differing from the valid default in one character,
        /// and a five-digit contact number.
        /// </summary>
        [Theory]
        [InlineData("Site_Type", "Select Site Type", "Please Select Site Type")]
        [InlineData("GSTNumber", "22AAAAA0000A1X5", "Invalid GST Number.")]
        [InlineData("SiteContactNumber", "98765", "Invalid Contact Number.")]
        public async Task SiteFormRejects(string field, string value, string message)
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("Site");

            var html = await admin.Post("Site/AddSite", SitesUsers.SiteForm(name, (field, value)));
            Assert.Contains(message, html);
            // The unique name must be absent from the list, so the rejected form saved nothing.
            Assert.DoesNotContain(name, await admin.Get("Site/ViewSite"));
        }

        [Fact]
        public async Task EndDateBeforeStartDateIsRejected()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("Site");
            var id = await SitesUsers.AddSite(admin, name);

            // The end date is posted earlier than SiteForm's start date of 01/31/2024.
            var html = await admin.Post("Site/EditSite/" + id, SitesUsers.SiteForm(name, ("EndDate", "01/01/2024"), ("Status", "True")));
            Assert.Contains("Invalid Date!!!End date should be greater than Start date", html);
            // The site's row must not show the rejected end date.
            Assert.DoesNotContain("01/01/2024", SitesUsers.RowWith(await admin.Get("Site/ViewSite"), name));
        }
    }
}

/*
 * Tests users through the Admin's pages and JSON actions, with the SitesUsers helpers adding sites
 * and users and allocating them. A user can log in only with the password read from the welcome
 * mail that allocation sends. Several tests keep that password and try it again after a delete or
 * a de-assignment, expecting LogIn to return null. The Manager tests put the Manager and other
 * users on separate sites and check that the Manager's views hold only the users of his own site.
 */
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Users: add, list (Admin and Manager), edit, delete; allocating a user to sites (welcome
    /// mail with the password, log-in), de-assigning one site or all; the rules of the user form.
    /// Each test makes its own sites and users (helpers in SiteTests.cs).
    /// </summary>
    public class UserTests
    {
        [Fact]
        public async Task AddedUserIsListedWithTheCounts()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("user");
            // The designation is passed through to UserForm, so Supervisor must appear in the
            // listed row.
            await SitesUsers.AddUser(admin, name, "Supervisor");

            var html = await admin.Get("Employee/ViewEmployee");
            // Rows are found by email, which UserForm derives from the unique name.
            var row = SitesUsers.RowWith(html, name + "@test.local");
            Assert.Contains("Supervisor", row);
            Assert.Contains("05/06/1990", row);
            Assert.Contains("Active", row);
            Assert.Matches(@"Total: \d+ &nbsp; Active: \d+ &nbsp; Inactive: \d+", html);
        }

        [Fact]
        public async Task EditedUserIsSavedAndListed()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("user");
            var id = await SitesUsers.AddUser(admin, name);

            var form = await admin.Get("Employee/EditEmployee/" + id);
            Assert.Contains("value=\"" + name + "@test.local\"", form);
            Assert.Contains("value=\"05/06/1990\"", form);

            // Changes mobile, designation and birth date and sets Status False, which the list
            // must show as Inactive.
            await admin.Post("Employee/EditEmployee/" + id, SitesUsers.UserForm(name,
                ("Mobile_No", "9000000002"), ("Designation", "Manager"), ("Emp_Birth_Date", "12/24/1985"), ("Status", "False")));
            // LastPath after redirects shows the save returned to the user list.
            Assert.Equal("/Employee/ViewEmployee", admin.LastPath);
            var row = SitesUsers.RowWith(await admin.Get("Employee/ViewEmployee"), name + "@test.local");
            Assert.Contains("9000000002", row);
            Assert.Contains("Manager", row);
            Assert.Contains("12/24/1985", row);
            Assert.Contains("Inactive", row);
        }

        [Fact]
        public async Task DeletedUserIsInactiveAndCannotLogIn()
        {
            var admin = await Portal.Admin();
            var site = await SitesUsers.AddSite(admin, Portal.Unique("Site"));
            var name = Portal.Unique("user");
            var id = await SitesUsers.AddUser(admin, name);
            await SitesUsers.Allocate(admin, id, site);
            var email = name + "@test.local";
            // The password is taken before the delete, so the refused log-in afterwards is due to
            // the delete, not to a wrong password.
            var password = Portal.MailedPassword(email);

            // A tokenless GET and POST must leave the user active; only Submit with the list
            // form's token deactivates it.
            await admin.WithoutToken("Employee/DeleteEmployee/" + id);
            var list = await admin.Get("Employee/ViewEmployee");
            Assert.DoesNotContain("Inactive", SitesUsers.RowWith(list, email));
            await admin.Submit(list, "Employee/DeleteEmployee/" + id);
            Assert.Equal("/Employee/ViewEmployee", admin.LastPath);
            Assert.Contains("Inactive", SitesUsers.RowWith(await admin.Get("Employee/ViewEmployee"), email));
            Assert.Null(await SitesUsers.LogIn(email, password));
        }

        [Fact]
        public async Task AllocatedUserLogsInWithTheMailedPasswordAndSeesHisSite()
        {
            var admin = await Portal.Admin();
            var siteName = Portal.Unique("Site");
            var site = await SitesUsers.AddSite(admin, siteName);
            var name = Portal.Unique("user");
            var id = await SitesUsers.AddUser(admin, name);
            var email = name + "@test.local";

            // GetbyID answers with JSON, checked for the user's name and the default Operator user
            // type.
            var user = await admin.Post("Employee/GetbyID", ("ID", id.ToString()));
            Assert.Contains("\"User_Name\":\"" + name + "\"", user);
            Assert.Contains("\"Usertype\":\"Operator\"", user);

            await SitesUsers.Allocate(admin, id, site);
            // The allocation list row holding the user's email must name the allocated site.
            Assert.Contains(siteName, SitesUsers.RowWith(await admin.Get("Employee/UserAllocationSite"), email));
            // BindAllotedsite answers with JSON objects whose Name is the site name.
            Assert.Contains("\"Name\":\"" + siteName + "\"", await admin.Get("Employee/BindAllotedsite?ID=" + id));
            // The welcome mail must carry the designation and the site name as well as the
            // password.
            var mail = Portal.WelcomeMail(email);
            Assert.Contains("Your Designation is: Operator", mail);
            Assert.Contains(siteName, mail);

            var password = Portal.MailedPassword(email);
            var operatorUser = await SitesUsers.LogIn(email, password);
            Assert.NotNull(operatorUser);
            // The home page shows the logged-in user as name, then designation and site in
            // brackets.
            Assert.Contains(name + " (Operator, " + siteName + ")", await operatorUser.Get("Home/Index"));

            // The same site again saves nothing, so no new password is mailed.
            await SitesUsers.Allocate(admin, id, site);
            Assert.Equal(password, Portal.MailedPassword(email));
        }

        [Fact]
        public async Task UserIsDeAssignedFromOneSiteThenFromAll()
        {
            var admin = await Portal.Admin();
            var first = Portal.Unique("Site");
            var second = Portal.Unique("Site");
            var firstId = await SitesUsers.AddSite(admin, first);
            var secondId = await SitesUsers.AddSite(admin, second);
            var name = Portal.Unique("user");
            var id = await SitesUsers.AddUser(admin, name);
            var email = name + "@test.local";
            await SitesUsers.Allocate(admin, id, firstId, secondId);
            var password = Portal.MailedPassword(email);

            // User and site ids go in the query. Submit compares this path with each form's action
            // after HTML decoding, so an &amp; in the markup still matches.
            var deAssign = "Employee/DeAssignEmployee?UserId=" + id + "&Siteid=" + firstId;
            await admin.WithoutToken(deAssign);
            // After the tokenless attempt, the first site is still allocated.
            Assert.Contains(first, await admin.Get("Employee/BindAllotedsite?ID=" + id));
            await admin.Submit(await admin.Get("Employee/UserAllocationSite"), deAssign);
            Assert.Equal("/Employee/UserAllocationSite", admin.LastPath);
            var allocated = await admin.Get("Employee/BindAllotedsite?ID=" + id);
            // After Submit, only the second site remains allocated.
            Assert.DoesNotContain(first, allocated);
            Assert.Contains(second, allocated);
            var list = await admin.Get("Employee/UserAllocationSite");
            Assert.Contains("Inactive", SitesUsers.RowWith(list, first));
            Assert.Contains("Active", SitesUsers.RowWith(list, second));
            // With one site left, the mailed password still logs in.
            Assert.NotNull(await SitesUsers.LogIn(email, password));

            // The de-assign-all form's action carries the user id and SiteId=0; the path must
            // match it exactly.
            await admin.Submit(await admin.Get("Employee/UserAllocationSite"), "Employee/DeAssignEmployeeAll?UserId=" + id + "&SiteId=0");
            // With every allocation removed, the JSON list is empty and the log-in is refused.
            Assert.Equal("[]", await admin.Get("Employee/BindAllotedsite?ID=" + id));
            Assert.Null(await SitesUsers.LogIn(email, password));
        }

        [Fact]
        public async Task ManagerListsTheUsersOfHisSitesOnly()
        {
            var admin = await Portal.Admin();
            var mine = await SitesUsers.AddSite(admin, Portal.Unique("Site"));
            var other = await SitesUsers.AddSite(admin, Portal.Unique("Site"));
            var managerName = Portal.Unique("mgr");
            var managerId = await SitesUsers.AddUser(admin, managerName, "Manager");
            var colleague = Portal.Unique("user");
            var stranger = Portal.Unique("user");
            await SitesUsers.Allocate(admin, await SitesUsers.AddUser(admin, colleague), mine);
            await SitesUsers.Allocate(admin, await SitesUsers.AddUser(admin, stranger), other);
            // The Manager is allocated to the same site as the colleague, so two users belong to
            // his site and the stranger belongs only to the other.
            await SitesUsers.Allocate(admin, managerId, mine);

            var email = managerName + "@test.local";
            var manager = await SitesUsers.LogIn(email, Portal.MailedPassword(email));
            Assert.NotNull(manager);
            var html = await manager.Get("Employee/ViewEmployeeManager");
            Assert.Contains(colleague, html);
            Assert.DoesNotContain(stranger, html);
            // Both users on his site, the colleague and the Manager himself, are counted as
            // active.
            Assert.Contains("Total: 2 &nbsp; Active: 2 &nbsp; Inactive: 0", html);

            // GetRecord lists the users of the Manager's own site. For the other site it must
            // return the message instead of the stranger.
            Assert.Contains(colleague, await manager.Get("Employee/GetRecord?SiteID1=" + mine));
            var foreign = await manager.Get("Employee/GetRecord?SiteID1=" + other);
            Assert.DoesNotContain(stranger, foreign);
            Assert.Contains("Only a manager can list the users of his sites.", foreign);
        }

        [Fact]
        public async Task DuplicateEmailIsRejected()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("user");
            await SitesUsers.AddUser(admin, name);

            // A new name but the first user's email, so the rejection rests on the repeated email.
            var html = await admin.Post("Employee/AddEmployee", SitesUsers.UserForm(name + "b", ("Email_Id", name + "@test.local")));
            Assert.Contains("User Details Details already Available", html);
            // The second name must not be listed, so nothing was saved.
            Assert.DoesNotContain(name + "b", await admin.Get("Employee/ViewEmployee"));
        }

        [Fact]
        public async Task DesignationPlaceholderIsRejectedOnAddAndEdit()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("user");

            // The designation placeholder is rejected on add, and nothing is saved, which lets the
            // same name be added properly below.
            var html = await admin.Post("Employee/AddEmployee", SitesUsers.UserForm(name, ("Designation", "Select Designation")));
            Assert.Contains("Please Select User Designation", html);
            Assert.DoesNotContain(name, await admin.Get("Employee/ViewEmployee"));

            var id = await SitesUsers.AddUser(admin, name);
            // The same placeholder on edit must be rejected, leaving the saved designation,
            // Operator, in the user's row.
            html = await admin.Post("Employee/EditEmployee/" + id, SitesUsers.UserForm(name, ("Designation", "Select Designation"), ("Status", "True")));
            Assert.Contains("Please Select User Designation", html);
            Assert.Contains("Operator", SitesUsers.RowWith(await admin.Get("Employee/ViewEmployee"), name + "@test.local"));
        }
    }
}

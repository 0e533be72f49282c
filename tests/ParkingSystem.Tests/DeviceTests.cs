/*
 * Exercises the device pages and device-to-user allocation over HTTP through a Portal session,
 * reading results back from the returned HTML or JSON with regular expressions. Static helpers
 * build the add form, create a device and recover its id from the list page, pick a table row by
 * cell text, and post an allocation; InventoryTests reuses Message, Row and NewDevice. Each test
 * signs in as admin and creates its own site, user and devices first. Allocation needs these in a
 * fixed order: a site, a user allocated to that site, and a device registered there.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Devices (Device/*) and their allocation to users at sites (Employee/DeviceEmpAllocation and
    /// the JSON actions its script calls, Employee/ViewAllocationDevice, Employee/DeAllocateDevice).
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Returns the trimmed text of the first paragraph with class "message", or null when the
        /// page has none, so a missing message fails the Assert.Equal against the expected text.
        /// </summary>
        internal static string Message(string html)
        {
            var m = Regex.Match(html, "<p class=\"message\">([^<]*)</p>");
            return m.Success ? m.Groups[1].Value.Trim() : null;
        }

        /// <summary>
        /// Builds the add/edit field list for a device; the serial number and identification number
        /// are derived from the IMEI, so IMEI "123" gives "SN123" and "U123".
        /// </summary>
        internal static (string, string)[] DeviceForm(string site, string imei, string name = "Handheld")
        {
            return new[] { ("SiteName", site), ("DeviceName", name), ("ModelName", "HX-1"), ("SerialNumber", "SN" + imei),
                ("UniqueIdentificationNo", "U" + imei), ("Companyname", "Acme"), ("Device_IMEI", imei),
                ("MobileNumber", "9876543210"), ("SIM1number", "8991"), ("Description", "test device") };
        }

        /// <summary>Adds a device at the site and returns its IMEI and id.</summary>
        internal static async Task<(string Imei, string Id)> NewDevice(Portal portal, string site, string name = "Handheld")
        {
            var imei = Portal.Unique("IMEI");
            // The add page reports success only through its message paragraph and does not return
            // the id, so the id is read back from the list by IMEI.
            Assert.Equal("Device Details Save Successfully", Message(await portal.Post("Device/AddDevice", DeviceForm(site, imei, name))));
            var id = await DeviceId(portal, imei);
            Assert.NotNull(id);
            return (imei, id);
        }

        /// <summary>
        /// Finds the list row whose fourth cell equals the IMEI exactly and returns the number in
        /// its first cell; the two cells in between may hold any text without tags. Returns null
        /// when no row matches, which the delete test uses to confirm removal.
        /// </summary>
        static async Task<string> DeviceId(Portal portal, string imei)
        {
            var m = Regex.Match(await portal.Get("Device/ViewDevice"), @"<td>(\d+)</td><td>[^<]*</td><td>[^<]*</td><td>" + Regex.Escape(imei) + "</td>");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// Returns the inner HTML of the first table row holding a cell whose whole text is the
        /// given value. The negative lookahead keeps the match inside one row, and Singleline lets
        /// it span newlines. With no matching row the group value is an empty string, so a
        /// following Assert.Contains fails.
        /// </summary>
        internal static string Row(string html, string cell)
        {
            return Regex.Match(html, @"<tr>((?:(?!</tr>).)*<td>" + Regex.Escape(cell) + "</td>(?:(?!</tr>).)*)</tr>", RegexOptions.Singleline).Groups[1].Value;
        }

        /// <summary>Allocates the device at the site to the user; the answer's message.</summary>
        internal static async Task<string> Allocate(Portal portal, string site, string deviceId, int userId)
        {
            // The action answers with a JSON string literal, so deserializing it yields the bare
            // message, such as "Device Allocated Successfully".
            return JsonSerializer.Deserialize<string>(await portal.Post("Employee/DeviceAllocate", ("Site", site), ("Deviceid", deviceId), ("Userid", userId.ToString())));
        }

        [Fact]
        public async Task DeviceIsAddedListedEditedAndDeleted()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            await SitesUsers.AddSite(portal, site);
            var (imei, id) = await NewDevice(portal, site);

            var list = await portal.Get("Device/ViewDevice");
            var row = Row(list, imei);
            Assert.Contains("<td>" + site + "</td>", row);
            Assert.Contains("<td>Active</td>", row);
            Assert.Contains("/Device/EditDevice/" + id, row);
            // The three counts are taken in page order, total first, and must satisfy total =
            // active + inactive, e.g. 12 = 9 + 3.
            var counts = Regex.Match(list, @"class=""total"">(\d+)<.*class=""active"">(\d+)<.*class=""inactive"">(\d+)<", RegexOptions.Singleline);
            Assert.Equal(int.Parse(counts.Groups[1].Value), int.Parse(counts.Groups[2].Value) + int.Parse(counts.Groups[3].Value));

            var edit = await portal.Get("Device/EditDevice/" + id);
            Assert.Contains("value=\"" + imei + "\"", edit);
            // Status "False" is appended to the same form fields, and the list should then show
            // the device as Inactive.
            var form = DeviceForm(site, imei, "Renamed handheld").Append(("Status", "False")).ToArray();
            list = await portal.Post("Device/EditDevice/" + id, form);
            Assert.Equal("/Device/ViewDevice", portal.LastPath);
            row = Row(list, imei);
            Assert.Contains("<td>Renamed handheld</td>", row);
            Assert.Contains("<td>Inactive</td>", row);

            // A delete sent through WithoutToken must leave the device listed; only the one sent
            // by Submit from the list page removes it, after which DeviceId no longer finds the
            // IMEI.
            await portal.WithoutToken("Device/DeleteDevice/" + id);
            Assert.NotNull(await DeviceId(portal, imei));
            await portal.Submit(await portal.Get("Device/ViewDevice"), "Device/DeleteDevice/" + id);
            Assert.Equal("/Device/ViewDevice", portal.LastPath);
            Assert.Null(await DeviceId(portal, imei));
        }

        [Fact]
        public async Task AddDeviceRejectsThePlaceholderSiteAndADuplicateImei()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            await SitesUsers.AddSite(portal, site);
            var (imei, _) = await NewDevice(portal, site);

            // The site drop-down's placeholder text is refused as a site, and a second add reusing
            // a saved IMEI is refused with its own message.
            Assert.Equal("Please Select Site and Type For Device Allocation",
                Message(await portal.Post("Device/AddDevice", DeviceForm("Please Select Site", Portal.Unique("IMEI")))));
            Assert.Equal("Device Details Details already Available",
                Message(await portal.Post("Device/AddDevice", DeviceForm(site, imei))));
        }

        [Fact]
        public async Task DeviceIsAllocatedToAUserAtASiteAndDeallocated()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            var siteId = await SitesUsers.AddSite(portal, site);
            var userId = await SitesUsers.AddUser(portal, Portal.Unique("devop"));
            await SitesUsers.Allocate(portal, userId, siteId);
            var (imei, deviceId) = await NewDevice(portal, site);

            // What the allocation page's script asks for.
            Assert.Contains("\"User_ID\":" + userId, await portal.Post("Employee/GetbyEmpID", ("ID", userId.ToString())));
            // The sites offered for the user are the ones allocated to them, and the site's device
            // list includes the new device while it is free.
            Assert.Contains("\"ID\":" + siteId + ",\"Name\":\"" + site + "\"",
                await portal.Get("Employee/BindAllotedsite?ID=" + userId));
            Assert.Contains("\"DeviceID\":" + deviceId + ",\"DeviceNumber\":\"" + imei + "\"",
                await portal.Post("Employee/BindDeviceBySite", ("Sitename", site)));

            Assert.Equal("Device Allocated Successfully", await Allocate(portal, site, deviceId, userId));
            // Once allocated, the device drops out of the site's list of devices; it comes back
            // after de-allocation at the end of the test.
            Assert.DoesNotContain("\"DeviceID\":" + deviceId + ",", await portal.Post("Employee/BindDeviceBySite", ("Sitename", site)));

            var row = Row(await portal.Get("Employee/ViewAllocationDevice"), imei);
            Assert.Contains("<td>Allocated</td>", row);
            // The de-allocation link carries user, site and device ids as query values. Sent
            // through WithoutToken it changes nothing; only the Submit from the allocation list
            // marks the row De-allocated.
            var link = "Employee/DeAllocateDevice?empid=" + userId + "&Siteid1=" + siteId + "&deviceid1=" + deviceId;
            await portal.WithoutToken(link);
            Assert.Contains("<td>Allocated</td>", Row(await portal.Get("Employee/ViewAllocationDevice"), imei));

            var list = await portal.Submit(await portal.Get("Employee/ViewAllocationDevice"), link);
            Assert.Equal("/Employee/ViewAllocationDevice", portal.LastPath);
            row = Row(list, imei);
            Assert.Contains("<td>De-allocated</td>", row);
            // After de-allocation the row no longer offers a DeAllocateDevice link.
            Assert.DoesNotContain("DeAllocateDevice", row);
            Assert.Contains("\"DeviceID\":" + deviceId + ",", await portal.Post("Employee/BindDeviceBySite", ("Sitename", site)));
        }

        [Fact]
        public async Task ManagerCannotListOrDeAllocateTheDevicesOfAnotherSite()
        {
            var admin = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            var siteId = await SitesUsers.AddSite(admin, site);
            var userId = await SitesUsers.AddUser(admin, Portal.Unique("devop"));
            await SitesUsers.Allocate(admin, userId, siteId);
            var (imei, deviceId) = await NewDevice(admin, site);
            Assert.Equal("Device Allocated Successfully", await Allocate(admin, site, deviceId, userId));
            var managerName = Portal.Unique("devmgr");
            // The manager is allocated to a second, separate site, then signs in with the password
            // Portal.MailedPassword reads for their address.
            await SitesUsers.Allocate(admin, await SitesUsers.AddUser(admin, managerName, "Manager"), await SitesUsers.AddSite(admin, Portal.Unique("DevSite")));
            var manager = await SitesUsers.LogIn(managerName + "@test.local", Portal.MailedPassword(managerName + "@test.local"));

            // For the first site, the manager's record list must not show the device. A
            // de-allocation the manager posts from a page they can open must leave the allocation
            // in place, as the admin's list confirms.
            Assert.DoesNotContain(imei, await manager.Get("Device/GetRecord?SiteID1=" + siteId));
            await manager.PostFrom("Location/ViewState", $"Employee/DeAllocateDevice?empid={userId}&Siteid1={siteId}&deviceid1={deviceId}");
            Assert.Contains("<td>Allocated</td>", Row(await admin.Get("Employee/ViewAllocationDevice"), imei));
        }

        [Fact]
        public async Task AllocationAsksForADeviceAndRefusesASecondDeviceAtTheSameSite()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            var siteId = await SitesUsers.AddSite(portal, site);
            var userId = await SitesUsers.AddUser(portal, Portal.Unique("devop"));
            await SitesUsers.Allocate(portal, userId, siteId);
            var (_, first) = await NewDevice(portal, site);
            var (_, second) = await NewDevice(portal, site);

            // Device id "0" counts as no selection and is refused. A user holding one device at a
            // site is refused a second there until the first is de-allocated, after which the
            // second is accepted.
            Assert.Equal("Select Device", await Allocate(portal, site, "0", userId));
            Assert.Equal("Device Allocated Successfully", await Allocate(portal, site, first, userId));
            Assert.Equal("Device Assigned Already To User", await Allocate(portal, site, second, userId));

            await portal.Submit(await portal.Get("Employee/ViewAllocationDevice"), $"Employee/DeAllocateDevice?empid={userId}&Siteid1={siteId}&deviceid1={first}");
            Assert.Equal("Device Allocated Successfully", await Allocate(portal, site, second, userId));
        }
    }
}

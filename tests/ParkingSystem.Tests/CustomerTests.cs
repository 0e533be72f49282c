/*
 * Builds, through the portal's Admin forms, everything one operator needs to enter a customer,
 * then checks that entry end to end. Make sets up the site, rate, user and device and logs the
 * operator in. Enter posts the customer form with the values the rate lookup returns. Search reads
 * the Admin's vehicle report, so each test judges a save by whether the number shows up there.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// What a customer entry needs, made through the portal's forms as the Admin would: a flat-rate
    /// site with a vehicle type and its rate (40.00), an operator allocated to the site (password
    /// read from the welcome mail in the SMTP log) and a device allocated to the operator.
    /// The site, user and device steps are those of SitesUsers and DeviceTests.
    /// </summary>
    public class CustomerSetup
    {
        /// <summary>
        /// Admin and User are separate Portal clients, each with its own cookie session; the
        /// operator's actions go through User.
        /// </summary>
        public Portal Admin, User;
        public string Name, Site, VehicleType, Email;
        public int SiteId;

        /// <summary>A vehicle number of this setup (18 characters; the column holds 20).</summary>
        public string Vehicle(int n) => "K" + n + Regex.Replace(Name, "\\D", "");

        /// <summary>The page's text with its white space collapsed.</summary>
        public static string Text(string html) => Regex.Replace(Portal.Text(html), "\\s+", " ");

        static void Saved(string html, string message) => Assert.Contains(message, html);

        public static async Task<CustomerSetup> Make(string designation = "Operator")
        {
            // Name is the prefix plus 16 digits, so every site, type, user and device name below
            // is new even against a kept database; Vehicle(1) is then "K1" followed by those 16
            // digits.
            var s = new CustomerSetup { Admin = await Portal.Admin(), Name = Portal.Unique("cust") };
            s.Site = s.Name + " site";
            s.VehicleType = s.Name + " car";
            s.Email = s.Name + "@test.local";
            var admin = s.Admin;

            // Order matters: the rate names the site and vehicle type, the allocation names the
            // user and site, and the device allocation names both.
            s.SiteId = await SitesUsers.AddSite(admin, s.Site);
            Saved(await admin.Post("VehicleType/AddVehicleType", ("Vehicles_Type", s.VehicleType)), "VehicleType Details Save Successfully");
            Saved(await admin.Post("Rate/AddRate", ("SiteName", s.Site), ("SiteType", "FlatRate"), ("Vehicle_Type", s.VehicleType),
                ("RateAmounts", "40"), ("FreeMinute", "10")), "Flat Rate Details Save Successfully");
            var userId = await SitesUsers.AddUser(admin, s.Name, designation);
            await SitesUsers.Allocate(admin, userId, s.SiteId);

            // Without this device the customer form refuses the entry, as
            // OperatorWithoutDeviceCannotEnterCustomer shows.
            var (_, deviceId) = await DeviceTests.NewDevice(admin, s.Site, s.Name + " dev");
            Assert.Equal("Device Allocated Successfully", await DeviceTests.Allocate(admin, s.Site, deviceId, userId));

            // The password can only be read now, because the welcome mail is sent when the user is
            // allocated to the site.
            s.User = await SitesUsers.LogIn(s.Email, Portal.MailedPassword(s.Email));
            Assert.NotNull(s.User);
            return s;
        }

        /// <summary>The customer form as the page posts it, with the rate the page looks up.</summary>
        public async Task<string> Enter(string vehicleNumber, string custType = "Walk-in", string customerName = "Ravi Kumar")
        {
            var rate = await User.Post("Customer/GetRateDetails", ("VehicleType1", VehicleType));
            // Pulls a string field out of the rate lookup's JSON; a missing key yields an empty
            // string, which the form then posts as is.
            string Field(string key) => Regex.Match(rate, "\"" + key + "\":\"([^\"]*)\"").Groups[1].Value;
            return await User.Post("Customer/AddCustomer", ("CustType", custType), ("CustomerName", customerName), ("Email", "ravi@test.local"),
                ("MobileNumber", "9876543210"), ("Gender", "Male"), ("Address", "3 Park Lane"), ("Vehicle_Type", VehicleType),
                ("VehicleNumber", vehicleNumber), ("ParkingAmount", Field("ParkingAmount")), ("RateID", Field("RateID")), ("InTime", Field("InTime")));
        }

        /// <summary>The Admin's vehicle-report search for one vehicle number.</summary>
        public Task<string> Search(string vehicleNumber) =>
            Admin.Post("VehicleReport/SearchVehicleReport", ("SiteName", Site), ("Vehicle_Type", ""), ("Vehicle_Number", vehicleNumber), ("Date", ""));
    }

    public class CustomerTests
    {
        [Fact]
        public async Task OperatorWithDeviceEntersCustomerAtTheVehicleTypesRate()
        {
            var s = await CustomerSetup.Make();

            var page = CustomerSetup.Text(await s.User.Get("Customer/AddCustomer"));
            Assert.Contains("Site: " + s.Site + " (FlatRate)", page);
            Assert.Contains("Device: " + s.Name + " dev", page);

            var rate = await s.User.Post("Customer/GetRateDetails", ("VehicleType1", s.VehicleType));
            Assert.Contains("\"ParkingAmount\":\"40.00\"", rate);
            // InTime is a one-hour window of clock times, such as 09:15-10:15.
            Assert.Matches("\"InTime\":\"\\d\\d:\\d\\d-\\d\\d:\\d\\d\"", rate);

            Assert.Contains("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));
            Assert.Contains("40.00", await s.Search(s.Vehicle(1)));
        }

        [Fact]
        public async Task OperatorWithoutDeviceCannotEnterCustomer()
        {
            var s = await CustomerSetup.Make();
            var list = await s.Admin.Get("Employee/ViewAllocationDevice");
            // Takes the de-allocation form's action from the operator's row and decodes it,
            // because Submit compares it with decoded actions.
            var deAllocate = Regex.Match(DeviceTests.Row(list, s.Email), "action=\"/([^\"]*)\"").Groups[1].Value;
            await s.Admin.Submit(list, System.Net.WebUtility.HtmlDecode(deAllocate));

            Assert.Contains("No Device Allocated To You At This Site", await s.Enter(s.Vehicle(1)));
            Assert.DoesNotContain("<td>" + s.Vehicle(1) + "</td>", await s.Search(s.Vehicle(1)));
        }

        [Fact]
        public async Task VehicleStillParkedPlaceholderOrIncompleteFormIsNotSaved()
        {
            var s = await CustomerSetup.Make();
            Assert.Contains("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));
            // A second entry of a number still parked is refused.
            Assert.Contains("Customer Details Details already Available", await s.Enter(s.Vehicle(1)));

            Assert.Contains("Please Select Customer Type", await s.Enter(s.Vehicle(2), custType: "Select Customer Type"));
            Assert.Contains("Enter Customer Name.", await s.Enter(s.Vehicle(3), customerName: ""));

            // Searches by the 16 digits that every vehicle number of this setup shares; of
            // Vehicle(1) to Vehicle(3) only the first was saved, so exactly one row must match.
            var report = await s.Search(s.Vehicle(0).Substring(2));
            Assert.Single(Regex.Matches(report, "<td>K\\d" + s.Vehicle(0).Substring(2) + "</td>"));
        }
    }
}

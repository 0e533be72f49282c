using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// What a customer entry needs, made through the portal's forms as the Admin would: a flat-rate
    /// site with a vehicle type and its rate (40.00), an operator allocated to the site (password
    /// read from the welcome mail in the SMTP log) and, if asked, a device allocated to the operator.
    /// </summary>
    public class CustomerSetup
    {
        public Portal Admin, User;
        public string Name, Site, VehicleType, Email;

        /// <summary>A vehicle number of this setup (18 characters; the column holds 20).</summary>
        public string Vehicle(int n) => "K" + n + Regex.Replace(Name, "\\D", "");

        static readonly string SmtpLog = FindSmtpLog();

        static string FindSmtpLog()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "db", "schema.sql"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, ".run", "smtp.log");
        }

        public static string Mail() => File.ReadAllText(SmtpLog);

        /// <summary>The page's text with its white space collapsed.</summary>
        public static string Text(string html) => Regex.Replace(Portal.Text(html), "\\s+", " ");

        static void Saved(string html, string message) => Assert.Contains(message, html);

        public static async Task<CustomerSetup> Make(string designation = "Operator", bool device = true)
        {
            var s = new CustomerSetup { Admin = await Portal.Admin(), Name = Portal.Unique("cust") };
            s.Site = s.Name + " site";
            s.VehicleType = s.Name + " car";
            s.Email = s.Name + "@test.local";
            var admin = s.Admin;

            Saved(await admin.Post("Site/AddSite", ("Site_Name", s.Site), ("Site_Type", "FlatRate"), ("SiteContactNumber", "9876543210"),
                ("GSTNumber", "29ABCDE1234F1Z5"), ("Address", "1 Main Road"), ("StartDate", "01/01/2026")), "Site Details Save Successfully");
            Saved(await admin.Post("VehicleType/AddVehicleType", ("Vehicles_Type", s.VehicleType)), "VehicleType Details Save Successfully");
            Saved(await admin.Post("Rate/AddRate", ("SiteName", s.Site), ("SiteType", "FlatRate"), ("Vehicle_Type", s.VehicleType),
                ("RateAmounts", "40"), ("FreeMinute", "10")), "Flat Rate Details Save Successfully");
            Saved(await admin.Post("Employee/AddEmployee", ("User_Name", s.Name), ("Email_Id", s.Email), ("Mobile_No", "9876543210"),
                ("Designation", designation), ("Emp_Birth_Date", "01/01/1990"), ("Gender", "Male"), ("Address", "2 Side Street")), "User Details Save Successfully");

            var userId = Regex.Match(await admin.Get("Employee/ViewEmployee"), "<td>" + Regex.Escape(s.Name) + "</td>[\\s\\S]*?EditEmployee/(\\d+)").Groups[1].Value;
            var siteId = Regex.Match(await admin.Get("Employee/UserAllocationSite"), "value=\"(\\d+)\" /> " + Regex.Escape(s.Site) + "<").Groups[1].Value;
            Assert.Contains("UserAllocationSite", await admin.Post("Employee/AllocateEmpSite", ("User_ID", userId), ("Name", siteId)));

            if (device)
            {
                var imei = "IMEI" + s.Name;
                Saved(await admin.Post("Device/AddDevice", ("SiteName", s.Site), ("DeviceName", s.Name + " dev"), ("ModelName", "M1"),
                    ("SerialNumber", "SN" + s.Name), ("Device_IMEI", imei), ("MobileNumber", "9876543210")), "Device Details Save Successfully");
                var deviceId = Regex.Match(await admin.Post("Employee/BindDeviceBySite", ("Sitename", s.Site)), "\"DeviceID\":(\\d+),\"DeviceNumber\":\"" + imei + "\"").Groups[1].Value;
                Assert.Contains("Device Allocated Successfully", await admin.Post("Employee/DeviceAllocate", ("Site", s.Site), ("Deviceid", deviceId), ("Userid", userId)));
            }

            var password = Regex.Match(Mail(), "Your Login Id  is: " + Regex.Escape(s.Email) + "<br /><br />Your Password is: (\\S+) ").Groups[1].Value;
            s.User = new Portal();
            Assert.Contains("/UserLogin/LogOut", await s.User.LogIn(s.Email, password));
            return s;
        }

        /// <summary>The customer form as the page posts it, with the rate the page looks up.</summary>
        public async Task<string> Enter(string vehicleNumber, string custType = "Walk-in", string customerName = "Ravi Kumar")
        {
            var rate = await User.Post("Customer/GetRateDetails", ("VehicleType1", VehicleType));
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
            Assert.Matches("\"InTime\":\"\\d\\d:\\d\\d-\\d\\d:\\d\\d\"", rate);

            Assert.Contains("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));
            Assert.Contains("40.00", await s.Search(s.Vehicle(1)));
        }

        [Fact]
        public async Task VehicleStillParkedPlaceholderOrIncompleteFormIsNotSaved()
        {
            var s = await CustomerSetup.Make();
            Assert.Contains("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));
            Assert.Contains("Customer Details Details already Available", await s.Enter(s.Vehicle(1)));

            Assert.Contains("Please Select Customer Type", await s.Enter(s.Vehicle(2), custType: "Select Customer Type"));
            Assert.Contains("Enter Customer Name.", await s.Enter(s.Vehicle(3), customerName: ""));

            var report = await s.Search(s.Vehicle(0).Substring(2));
            Assert.Single(Regex.Matches(report, "<td>K\\d" + s.Vehicle(0).Substring(2) + "</td>"));
        }

        [Fact]
        public async Task OperatorWithoutDeviceCannotEnterCustomer()
        {
            var s = await CustomerSetup.Make(device: false);

            Assert.Contains("Device: No device allocated", CustomerSetup.Text(await s.User.Get("Customer/AddCustomer")));
            Assert.DoesNotContain("Customer Details Save Successfully", await s.Enter(s.Vehicle(1)));
            Assert.Contains("No vehicles found.", await s.Search(s.Vehicle(1)));
        }
    }
}

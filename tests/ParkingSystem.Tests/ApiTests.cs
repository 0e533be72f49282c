/*
 * Tests the handheld app's JSON API against one shared site. ApiSite is an xUnit class fixture
 * that builds the site once through the Admin's forms and is handed to ApiTests in its
 * constructor, so every test shares its rates, penalty, pass and receipt prefix. Call posts form
 * fields and parses the reply, and small helpers read its ShResult, Message and Data parts. Most
 * tests first call LogIn and append their own fields to the list it returns. Because the site
 * persists across tests, each test uses fresh vehicle numbers from Portal.Unique, and the count
 * test compares before and after values rather than absolute numbers.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// What the handheld app finds at a site: made once through the portal as the Admin would
    /// (site, operator with the site and a device allocated, two vehicle types with pro-rates,
    /// a penalty, a pass, a receipt prefix). The operator's password comes from the allocation
    /// mail in the SMTP server's log.
    /// </summary>
    public class ApiSite : IAsyncLifetime
    {
        /// <summary>
        /// Filled by InitializeAsync; ids are held as strings because they are sent as form fields
        /// and compared with text read from the JSON answers.
        /// </summary>
        public string Name, SiteName, SiteId, Email, Password, Imei, UserId, DeviceId;
        /// <summary>
        /// The tests call Single() on the penalty and pass lists, which relies on this site having
        /// exactly one penalty and one pass.
        /// </summary>
        public string Car, Bike, Penalty = "NoParking", Pass = "Monthly", Prefix;

        public async Task InitializeAsync()
        {
            Name = Portal.Unique("api");
            SiteName = Name + " site";
            Email = Name + "@test.local";
            Car = Name + "car";
            Bike = Name + "bike";
            // Receipt, penalty and pass numbers must start with this prefix; the penalty tests
            // expect it followed by PN and the pass tests by PS.
            Prefix = "R" + Name;
            var admin = await Portal.Admin();

            // The site is ProRate, matching the SiteType posted with each rate below.
            var siteId = await SitesUsers.AddSite(admin, SiteName, ("Site_Type", "ProRate"));
            var userId = await SitesUsers.AddUser(admin, Name);
            await SitesUsers.Allocate(admin, userId, siteId);
            (SiteId, UserId) = (siteId.ToString(), userId.ToString());
            // Read after the allocation, whose mail carries the operator's password.
            Password = Portal.MailedPassword(Email);
            (Imei, DeviceId) = await DeviceTests.NewDevice(admin, SiteName);
            // loginCustomer needs this IMEI to be allocated to the operator on this site;
            // LoginFailsForWrongPasswordOrUnallocatedDevice shows that another IMEI is refused.
            Assert.Equal("Device Allocated Successfully", await DeviceTests.Allocate(admin, SiteName, DeviceId, userId));

            // The car pays from the first minute, the bike parks an hour free.
            foreach (var (type, free) in new[] { (Car, "0"), (Bike, "60") })
            {
                // Each type gets RateAmounts 30 and ExtraHourCharges 20, which the tests read back
                // as rate "30.00" and SubsequentRate "20.00"; FreeMinute is 0 for the car and 60
                // for the bike.
                Assert.Contains("VehicleType Details Save Successfully",
                    await admin.Post("VehicleType/AddVehicleType", ("Vehicles_Type", type), ("Description", "api")));
                Assert.Contains("ProRate Details Save Successfully", await admin.Post("Rate/AddRate", ("SiteName", SiteName),
                    ("Vehicle_Type", type), ("SiteType", "ProRate"), ("RateAmounts", "30"), ("FreeMinute", free),
                    ("ExtraHourCharges", "20"), ("NightCharge", "5"), ("StartTime", "10:00 PM - 06:00 AM")));
            }
            // Charges of 150 come back as "150.00" from both getPenaltyTypes and penaltyDetails.
            Assert.Contains("Penlaty Details Save Successfully", await admin.Post("Penlaty/AddPenalty", ("PenaltyName", Penalty),
                ("SiteName", SiteName), ("Charges", "150"), ("Reason", "blocking"), ("Description", "api")));
            // The car type's id is read from the data-id attribute next to its name on the AddPass
            // page and posted as VehicesTypes_ID.
            var carId = Regex.Match(await admin.Get("SettingPass/AddPass"), "value=\"" + Regex.Escape(Car) + "\" data-id=\"(\\d+)\"").Groups[1].Value;
            // Monthly validity is what the tests read back as passValiditydays "30"; the amount
            // 500 comes back as "500.00".
            Assert.Contains("Pass Details Save Successfully", await admin.Post("SettingPass/AddPass", ("Pass_Name", Pass),
                ("SiteNames", SiteName), ("Vehicle_Type", Car), ("VehicesTypes_ID", carId), ("Pass_Validity", "Monthly"), ("Amount", "500")));
            Assert.Contains("Receipt Initial Details Save Successfully",
                await admin.PostFrom("ReceiptNo/ViewReceiptNum", "ReceiptNo/AddDetails", ("SiteName", SiteName), ("ReceiptNumbers", Prefix)));
        }

        /// <summary>
        /// Nothing is removed afterwards; the site and its data stay in the database.
        /// </summary>
        public Task DisposeAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// The handheld app's JSON API (/AppServerCall/…): form posts as the app sends them, the
    /// APIMainData answer read back.
    /// </summary>
    public class ApiTests : IClassFixture<ApiSite>
    {
        readonly ApiSite site;
        /// <summary>
        /// xUnit creates a new ApiTests instance for every test, so each test gets its own Portal
        /// and no session state carries over.
        /// </summary>
        readonly Portal app = new Portal();

        public ApiTests(ApiSite site)
        {
            this.site = site;
        }

        async Task<JsonElement> Call(string action, params (string, string)[] fields)
        {
            var json = await app.Post("AppServerCall/" + action, fields);
            // Throws if the reply is not JSON, so an HTML error page fails the test at this point.
            return JsonDocument.Parse(json).RootElement;
        }

        static int Result(JsonElement answer) => answer.GetProperty("ShResult").GetInt32();
        static string Message(JsonElement answer) => answer.GetProperty("Message").GetString();
        /// <summary>
        /// JsonElement.ToString gives a string's value without quotes and any other value's raw
        /// text, so ids compare equal whether the API sends them as numbers or as strings.
        /// </summary>
        static string Data(JsonElement answer, string name) => answer.GetProperty("Data").GetProperty(name).ToString();
        static JsonElement[] List(JsonElement answer, string name) => answer.GetProperty("Data").GetProperty(name).EnumerateArray().ToArray();

        /// <summary>Logs the operator in on the allocated device; the fields every later request sends.</summary>
        async Task<List<(string, string)>> LogIn()
        {
            var answer = await Call("loginCustomer", ("imei", site.Imei), ("emailID", site.Email), ("password", site.Password));
            Assert.Equal(200, Result(answer));
            // Callers concatenate this list with their own fields; the token is taken from the
            // answer's top-level Token property.
            return new List<(string, string)> { ("imei", site.Imei), ("emailID", site.Email), ("password", site.Password),
                ("token", answer.GetProperty("Token").GetString()), ("siteId", site.SiteId), ("deviceId", site.DeviceId), ("userId", site.UserId) };
        }

        async Task<string> RateId(List<(string, string)> session, string vehicleType)
        {
            var types = await Call("getVehicleTypes", session.ToArray());
            // First throws if the site has no rate for the vehicle type.
            return List(types, "list").First(t => t.GetProperty("vehType").GetString() == vehicleType).GetProperty("rateId").GetString();
        }

        async Task<JsonElement> VehicleIn(List<(string, string)> session, string vehicleType, string vehNo)
        {
            // Each entry first makes an extra getVehicleTypes call to find the rate id, then sends
            // rate 30 and isPrepaid 0.
            return await Call("vehicleInRequest", session.Concat(new[] { ("rateId", await RateId(session, vehicleType)),
                ("vehNo", vehNo), ("rate", "30"), ("vehType", vehicleType), ("isPrepaid", "0") }).ToArray());
        }

        async Task<JsonElement> VehicleOut(List<(string, string)> session, string vehNo)
        {
            return await Call("vehicleOutRequest", session.Concat(new[] { ("vehNo", vehNo), ("isPrepaid", "0") }).ToArray());
        }

        async Task<string> VehicleReport()
        {
            // Signs the Admin in afresh on every call and returns the report page's HTML.
            return await (await Portal.Admin()).Get("VehicleReport/ViewVehicleReport");
        }

        [Fact]
        public async Task TimeCheckAnswersTheDefaultEnvelope()
        {
            // Sent with no fields at all; the expected answer is the default envelope, 500 with
            // "Please try again".
            var answer = await Call("timeCheck");
            Assert.Equal(500, Result(answer));
            Assert.Equal("Please try again", Message(answer));
        }

        [Fact]
        public async Task VerifyCustomerTellsKnownFromUnknownEmails()
        {
            var answer = await Call("VerifyCustomer", ("imei", site.Imei), ("emailID", site.Email));
            Assert.Equal(200, Result(answer));
            Assert.Equal("App user exists", Message(answer));

            answer = await Call("VerifyCustomer", ("imei", site.Imei), ("emailID", "nobody-" + site.Email));
            // An unknown address is answered with 201, not an error code.
            Assert.Equal(201, Result(answer));
            Assert.StartsWith("App user not exists", Message(answer));
        }

        [Fact]
        public async Task LoginReturnsTokenSiteAndDevice()
        {
            var answer = await Call("loginCustomer", ("imei", site.Imei), ("emailID", site.Email), ("password", site.Password));
            Assert.Equal(200, Result(answer));
            Assert.Equal("App user exists", Message(answer));
            Assert.False(string.IsNullOrEmpty(answer.GetProperty("Token").GetString()));
            // The token appears twice, at top level and inside Data, and both copies must agree.
            Assert.Equal(answer.GetProperty("Token").GetString(), Data(answer, "token"));
            Assert.Equal(site.SiteId, Data(answer, "siteId"));
            Assert.Equal(site.DeviceId, Data(answer, "deviceId"));
            Assert.Equal(site.UserId, Data(answer, "userId"));
        }

        [Fact]
        public async Task LoginFailsForWrongPasswordOrUnallocatedDevice()
        {
            var answer = await Call("loginCustomer", ("imei", site.Imei), ("emailID", site.Email), ("password", "x" + site.Password));
            Assert.Equal(500, Result(answer));
            Assert.Equal("Login failed, please check password and email id.", Message(answer));

            // An unallocated IMEI gets a different message from a wrong password, so the two
            // failures can be told apart.
            answer = await Call("loginCustomer", ("imei", "other" + site.Imei), ("emailID", site.Email), ("password", site.Password));
            Assert.Equal(500, Result(answer));
            Assert.Equal("Site details or device details not matched.", Message(answer));
        }

        [Fact]
        public async Task LogoutEndsTheSession()
        {
            var session = await LogIn();
            var answer = await Call("logoutCustomer", session.ToArray());
            Assert.Equal(200, Result(answer));
            Assert.Equal("Details available", Message(answer));

            // After logout, the same token and fields are refused with the login-failed message.
            answer = await Call("getVehicleTypes", session.ToArray());
            Assert.Equal("Login failed, please check password and email id.", Message(answer));
        }

        [Fact]
        public async Task GetVehicleTypesListsTheSiteRates()
        {
            var answer = await Call("getVehicleTypes", (await LogIn()).ToArray());
            Assert.Equal(200, Result(answer));
            var car = List(answer, "list").Single(t => t.GetProperty("vehType").GetString() == site.Car);
            // The figures set by ApiSite come back formatted: 30 as "30.00", free minutes "0",
            // extra-hour charge 20 as "20.00".
            Assert.Equal("30.00", car.GetProperty("rate").GetString());
            Assert.Equal("0", car.GetProperty("freeMinutes").GetString());
            Assert.Equal("20.00", car.GetProperty("SubsequentRate").GetString());
        }

        [Fact]
        public async Task VehicleInOpensATransactionTheVehicleReportLists()
        {
            var vehNo = Portal.Unique("KA");
            var answer = await VehicleIn(await LogIn(), site.Car, vehNo);
            Assert.Equal(200, Result(answer));
            Assert.Equal("In request generated", Message(answer));
            Assert.StartsWith(site.Prefix, Data(answer, "receiptNumber"));
            Assert.Equal(site.SiteName, Data(answer, "siteName"));
            // A vehicle without a pass gets "-" as its start date; compare
            // PassIsIssuedAndNotAgainWhileValid, where it is today's date.
            Assert.Equal("-", Data(answer, "startdate"));
            Assert.Contains(vehNo, await VehicleReport());
        }

        [Fact]
        public async Task VehicleOutClosesTheTransactionWithItsAmount()
        {
            var session = await LogIn();
            var vehNo = Portal.Unique("KA");
            await VehicleIn(session, site.Car, vehNo);
            var answer = await VehicleOut(session, vehNo);
            Assert.Equal(200, Result(answer));
            Assert.Equal("Out request generated", Message(answer));
            Assert.NotEqual("", Data(answer, "outTime"));
            // The car has 0 free minutes, so leaving at once costs the first-period 30.00.
            Assert.Equal("30.00", Data(answer, "rate"));
            // The vehicle's report row must show its number, two cells that may be empty, two that
            // must not be, and then 30.00.
            Assert.Matches(vehNo + @"</td><td>[^<]*</td><td>[^<]*</td><td>[^<]+</td><td>[^<]+</td><td>30.00<", await VehicleReport());

            answer = await VehicleOut(session, vehNo);
            // The transaction is already closed, so a second out request finds nothing to charge.
            Assert.Equal("Parking rate details not found.", Message(answer));
        }

        [Fact]
        public async Task VehicleOutQRClosesTheTransactionOfTheReceipt()
        {
            var session = await LogIn();
            var vehNo = Portal.Unique("KA");
            var receipt = Data(await VehicleIn(session, site.Car, vehNo), "receiptNumber");
            // Closes the transaction by its receipt number instead of by vehicle number; the
            // answer must still give the right vehicle, type and amount.
            var answer = await Call("vehicleOutQRRequest", session.Concat(new[] { ("ReceiptNo", receipt), ("isPrepaid", "0") }).ToArray());
            Assert.Equal(200, Result(answer));
            Assert.Equal(vehNo, Data(answer, "vehNo"));
            Assert.Equal(site.Car, Data(answer, "vehType"));
            Assert.Equal("30.00", Data(answer, "rate"));
        }

        [Fact]
        public async Task OutAmountIsChargedOnlyPastTheFreeMinutes()
        {
            var session = await LogIn();
            var bike = Portal.Unique("KB");
            // In and out happen within seconds, well inside the bike's 60 free minutes, so the
            // amount must be "0.00".
            await VehicleIn(session, site.Bike, bike);
            // The bike's stay is within its 60 free minutes.
            Assert.Equal("0.00", Data(await VehicleOut(session, bike), "rate"));
        }

        [Fact]
        public async Task GetRequestsFindsParkedVehiclesOfTheSite()
        {
            var session = await LogIn();
            var vehNo = Portal.Unique("KA");
            await VehicleIn(session, site.Car, vehNo);
            var answer = await Call("getRequests", session.Concat(new[] { ("type", "in"), ("search", vehNo) }).ToArray());
            Assert.Equal(200, Result(answer));
            // Single() works because the vehicle number is unique to this test.
            Assert.Equal(vehNo, List(answer, "list").Single().GetProperty("vehNo").GetString());

            await VehicleOut(session, vehNo);
            answer = await Call("getRequests", session.Concat(new[] { ("type", "in"), ("search", vehNo) }).ToArray());
            // Once the vehicle is out, searching the parked ("in") vehicles finds nothing and
            // returns the not-found message.
            Assert.Equal("Parking rate details not found.", Message(answer));
        }

        [Fact]
        public async Task GetReprintFindsTheReceipt()
        {
            var session = await LogIn();
            var vehNo = Portal.Unique("KA");
            var receipt = Data(await VehicleIn(session, site.Car, vehNo), "receiptNumber");
            var answer = await Call("getReprint", session.Concat(new[] { ("search", vehNo) }).ToArray());
            Assert.Equal(200, Result(answer));
            // Single() works because only one receipt has this unique vehicle number.
            var row = List(answer, "Reprintlist").Single();
            Assert.Equal(receipt, row.GetProperty("receiptNumber").GetString());
            Assert.Equal(site.SiteName, row.GetProperty("siteName").GetString());
        }

        [Fact]
        public async Task GetPenaltyTypesListsTheSitePenalties()
        {
            var answer = await Call("getPenaltyTypes", (await LogIn()).ToArray());
            Assert.Equal(200, Result(answer));
            // Single() works because ApiSite creates exactly one penalty for the site.
            var penalty = List(answer, "penaltylist").Single();
            Assert.Equal(site.Penalty, penalty.GetProperty("penaltyType").GetString());
            Assert.Equal("150.00", penalty.GetProperty("penaltyrate").GetString());
        }

        [Fact]
        public async Task PenaltyIsIssuedOnceAndUnknownTypesAreRefused()
        {
            var session = await LogIn();
            // The same field array is posted twice, so the second call must be refused as a
            // duplicate.
            var fields = session.Concat(new[] { ("vehNo", Portal.Unique("KA")), ("penaltyType", site.Penalty), ("no_of_time", "1") }).ToArray();
            var answer = await Call("penaltyDetails", fields);
            Assert.Equal(200, Result(answer));
            Assert.Equal("Penalty request generated", Message(answer));
            Assert.Equal("150.00", Data(answer, "penaltyrate"));
            // Penalty numbers are the receipt prefix followed by PN.
            Assert.StartsWith(site.Prefix + "PN", Data(answer, "PenaltyNumber"));

            Assert.Equal("Penalty details already exist.", Message(await Call("penaltyDetails", fields)));
            Assert.Equal("Penalty rate details not found.", Message(await Call("penaltyDetails",
                session.Concat(new[] { ("vehNo", Portal.Unique("KA")), ("penaltyType", "Unknown"), ("no_of_time", "1") }).ToArray())));
        }

        [Fact]
        public async Task GetPassTypesListsTheSitePasses()
        {
            var answer = await Call("getPassTypes", (await LogIn()).ToArray());
            Assert.Equal(200, Result(answer));
            var pass = List(answer, "passlist").Single();
            Assert.Equal(site.Pass, pass.GetProperty("passType").GetString());
            Assert.Equal(site.Car, pass.GetProperty("vehicleType").GetString());
            Assert.Equal("500.00", pass.GetProperty("passAmonut").GetString());
            // A Monthly pass is reported as 30 days.
            Assert.Equal("30", pass.GetProperty("passValiditydays").GetString());
        }

        [Fact]
        public async Task PassIsIssuedAndNotAgainWhileValid()
        {
            var session = await LogIn();
            var vehNo = Portal.Unique("KA");
            // The same fields are posted twice; the start date is sent as yyyy-MM-dd.
            var fields = session.Concat(new[] { ("vehNo", vehNo), ("passType", site.Pass), ("startdate", DateTime.Today.ToString("yyyy-MM-dd")),
                ("vehicleType", site.Car), ("personName", "Holder"), ("companyName", "Co"), ("designation", "Staff"),
                ("contactno", "9876543210"), ("personemailID", "holder@test.local") }).ToArray();
            var answer = await Call("passDetails", fields);
            Assert.Equal(200, Result(answer));
            Assert.Equal("Pass request generated", Message(answer));
            Assert.Equal("500.00", Data(answer, "passAmonut"));
            Assert.StartsWith(site.Prefix + "PS", Data(answer, "PassNumber"));

            answer = await Call("passDetails", fields);
            // Thirty days counted from today, including today, end on today plus 29 days; for a
            // pass starting the 1st, that is the 30th.
            Assert.Equal("Pass Not Expired Yet Expired Date:" + DateTime.Today.AddDays(29).ToString("yyyy-MM-dd"), Message(answer));

            // The pass holder is printed on the vehicle's parking receipt.
            answer = await VehicleIn(session, site.Car, vehNo);
            // The in request for the pass holder's vehicle carries the holder's name and the pass
            // start date, now in dd/MM/yyyy form.
            Assert.Equal("Holder", Data(answer, "passholderName"));
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), Data(answer, "startdate"));
        }

        [Fact]
        public async Task UserDetailsReportListsTheOperatorsReceipts()
        {
            var session = await LogIn();
            var vehNo = Portal.Unique("KA");
            await VehicleIn(session, site.Car, vehNo);
            var answer = await Call("getUserDetailsReport", session.ToArray());
            Assert.Equal(200, Result(answer));
            // Contains rather than Single, because other tests add their own receipts for the same
            // operator.
            Assert.Contains(List(answer, "Userlist"), r => r.GetProperty("vehNo").GetString() == vehNo);
        }

        [Theory]
        [InlineData("getUserDetailsCountReport", "UserSalelist")]
        [InlineData("getSiteDetailsCountReport", "SaleCountlist")]
        public async Task CountReportsCountVehiclesInAndOutWithTheirAmount(string action, string list)
        {
            var session = await LogIn();
            // Reads the car's row from the report, or zeros when the call does not return 200 or
            // has no car row yet.
            async Task<(int, int, decimal)> Counts()
            {
                var answer = await Call(action, session.ToArray());
                // default(JsonElement) has ValueKind Undefined, which is how a missing row is
                // detected below.
                var row = Result(answer) == 200
                    ? List(answer, list).FirstOrDefault(r => r.GetProperty("vehType").GetString() == site.Car) : default;
                // Counts and amounts arrive as strings; the amount is parsed with the invariant
                // culture so its decimal point reads the same on any machine.
                return row.ValueKind == JsonValueKind.Undefined ? (0, 0, 0m) : (int.Parse(row.GetProperty("inCount").GetString()),
                    int.Parse(row.GetProperty("outCount").GetString()),
                    decimal.Parse(row.GetProperty("totalAmount").GetString(), System.Globalization.CultureInfo.InvariantCulture));
            }
            var before = await Counts();
            var gone = Portal.Unique("KA");
            await VehicleIn(session, site.Car, Portal.Unique("KA"));
            await VehicleIn(session, site.Car, gone);
            await VehicleOut(session, gone);
            var after = await Counts();
            // Two vehicles in and one out at 30 raise in by 2, out by 1 and the amount by 30.
            // xUnit runs the tests of one class one after another, so no other test in this class
            // changes the counts in between.
            Assert.Equal((before.Item1 + 2, before.Item2 + 1, before.Item3 + 30m), after);
        }

        [Fact]
        public async Task MissingParameterAnswersParametersMissing()
        {
            var session = await LogIn();
            // Only rateId is added to the session fields, leaving the other in-request fields
            // missing; the expected answer is 400 with "Invalid login parameters." even though the
            // login itself is valid.
            var answer = await Call("vehicleInRequest", session.Concat(new[] { ("rateId", "1") }).ToArray());
            Assert.Equal(400, Result(answer));
            Assert.Equal("Invalid login parameters.", Message(answer));
        }
    }
}

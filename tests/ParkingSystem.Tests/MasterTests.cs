/*
 * Exercises the master-data screens (vehicle types, flat and pro-rate rates, taxes, penalties,
 * passes, personal-pass pages and receipt-number series) through the same HTTP Portal the log-in
 * tests use. Helpers create a uniquely named site or vehicle type and read values back from
 * returned HTML or JSON with regular expressions. Most tests add a record, find its id in the list
 * page, open and post the edit form, then delete. Each delete is tried first without a form token,
 * which must leave the record in place, and then from the list page, which must remove it.
 * Duplicate saves and placeholder selections are checked last against the messages the portal
 * returns.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Masters: vehicle types, rates (flat and pro-rate), taxes, penalties, passes, personal-pass
    /// pages and receipt numbering, as the Admin (and a Manager for the rate list), then the
    /// duplicate and placeholder rules. Each test makes its own sites and vehicle types.
    /// </summary>
    public class MasterTests
    {
        /// <summary>
        /// Creates a site of the given type under a unique name and returns that name. Later tests
        /// refer to the site by name, because the forms post the name itself.
        /// </summary>
        static async Task<string> AddSite(Portal admin, string siteType)
        {
            var name = Portal.Unique("MsSite");
            Assert.Contains("Site Details Save Successfully", await admin.Post("Site/AddSite", SitesUsers.SiteForm(name, ("Site_Type", siteType))));
            return name;
        }

        /// <summary>A new vehicle type and the id the pass form carries for it.</summary>
        static async Task<(string, string)> AddVehicleType(Portal admin)
        {
            var name = Portal.Unique("MsCar");
            Assert.Contains("VehicleType Details Save Successfully", await admin.Post("VehicleType/AddVehicleType", ("Vehicles_Type", name), ("Description", "test")));
            // The pass form lists vehicle types as elements carrying data-id="N" followed by the
            // name. The regex pairs the escaped name with its id, so a new type "MsCar…" with
            // data-id="7" yields (name, "7").
            return (name, Regex.Match(await admin.Get("SettingPass/AddPass"), "data-id=\"(\\d+)\" *>" + Regex.Escape(name) + "<").Groups[1].Value);
        }

        /// <summary>The value the form field shows.</summary>
        static string ValueOf(string html, string field)
        {
            // Matches the tag whose name attribute is the field and takes its value attribute,
            // which must come after name in the same tag. Entities such as &amp; are decoded. When
            // nothing matches, Groups[1].Value is an empty string, not null.
            return WebUtility.HtmlDecode(Regex.Match(html, "name=\"" + field + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        }

        static async Task<string> SiteType(Portal portal, string site)
        {
            // Rate/GetSiteType answers with JSON, and the word after "SiteType": is returned. An
            // unknown site therefore gives an empty string.
            return Regex.Match(await portal.Post("Rate/GetSiteType", ("Sitename1", site)), "\"SiteType\":\"(\\w+)\"").Groups[1].Value;
        }

        [Fact]
        public async Task VehicleTypeIsAddedListedEditedAndDeleted()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("MsCar");
            Assert.Contains("VehicleType Details Save Successfully", await admin.Post("VehicleType/AddVehicleType", ("Vehicles_Type", name), ("Description", "four wheels")));
            // The list page is the only place the new record's id shows up, so it is read back
            // from there by name.
            var id = SitesUsers.IdOf(await admin.Get("VehicleType/ViewVehicleType"), name).ToString();

            Assert.Equal(name, ValueOf(await admin.Get("VehicleType/EditVehicleType/" + id), "Vehicles_Type"));
            // Posting the edit is expected to redirect to the list, which is returned already
            // showing the renamed row with the same id.
            var list = await admin.Post("VehicleType/EditVehicleType/" + id, ("Vehicles_Type", name + "x"), ("Description", "changed"));
            Assert.Equal("/VehicleType/ViewVehicleType", admin.LastPath);
            Assert.Equal(id, SitesUsers.IdOf(list, name + "x").ToString());
            Assert.Contains("changed", list);

            // A delete posted without a form token must not remove the row. The following list
            // must still show the name.
            await admin.WithoutToken("VehicleType/DeleteVehicleType/" + id);
            list = await admin.Get("VehicleType/ViewVehicleType");
            Assert.Contains(name, list);
            // Submit posts the delete from the list page it is given, and the page it returns no
            // longer holds the type.
            list = await admin.Submit(list, "VehicleType/DeleteVehicleType/" + id);
            Assert.DoesNotContain(name, list);
        }

        [Fact]
        public async Task FlatRateIsAddedListedEditedAndDeleted()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "FlatRate");
            var (car, _) = await AddVehicleType(admin);
            // The add form must offer the new site as an option whose value is the site name,
            // which is the value posted as SiteName.
            Assert.Contains("<option value=\"" + site + "\">", await admin.Get("Rate/AddRate"));
            Assert.Equal("FlatRate", await SiteType(admin, site));

            var html = await admin.Post("Rate/AddRate", ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "FlatRate"), ("RateAmounts", "20.50"), ("FreeMinute", "10"));
            Assert.Contains("Flat Rate Details Save Successfully", html);
            var id = SitesUsers.IdOf(await admin.Get("Rate/ViewRate"), site).ToString();
            // Amounts are listed with two decimals and free minutes as a whole number, so 20.50
            // stays 20.50.
            Assert.Contains("<td>" + car + "</td><td>FlatRate</td><td>20.50</td><td>10</td>", await admin.Get("Rate/ViewRate"));

            var edit = await admin.Get("Rate/EditRate/" + id);
            Assert.Equal("FlatRate", ValueOf(edit, "SiteType"));
            Assert.Equal("20.50", ValueOf(edit, "RateAmounts"));
            // Posting Status "False" shows the row as Inactive. The amount 25 is then listed as
            // 25.00.
            var list = await admin.Post("Rate/EditRate/" + id, ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "FlatRate"), ("RateAmounts", "25"), ("FreeMinute", "5"), ("Status", "False"));
            Assert.Equal("/Rate/ViewRate", admin.LastPath);
            Assert.Contains("<td>" + car + "</td><td>FlatRate</td><td>25.00</td><td>5</td>", list);
            Assert.Contains("Inactive", SitesUsers.RowWith(list, site));

            await admin.WithoutToken("Rate/DeleteRate/" + id);
            list = await admin.Get("Rate/ViewRate");
            Assert.Contains(site, list);
            list = await admin.Submit(list, "Rate/DeleteRate/" + id);
            Assert.DoesNotContain(site, list);
        }

        [Fact]
        public async Task ProRateKeepsItsNightChargeTimesAndTakesNewOnes()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "ProRate");
            var (car, _) = await AddVehicleType(admin);
            Assert.Equal("ProRate", await SiteType(admin, site));

            var html = await admin.Post("Rate/AddRate", ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "ProRate"), ("RateAmounts", "30"), ("FreeMinute", "15"),
                ("ExtraHourCharges", "5"), ("NightCharge", "50"), ("StartTime", "10:00 PM - 06:00 AM"));
            Assert.Contains("ProRate Details Save Successfully", html);
            var list = await admin.Get("Rate/ViewRate");
            var id = SitesUsers.IdOf(list, site).ToString();
            Assert.Contains("<td>5.00</td><td>50.00</td><td>10:00 PM</td><td>06:00 AM</td>", SitesUsers.RowWith(list, site));

            // The edit form posts the stored times back as they came; only the amount changes.
            var edit = await admin.Get("Rate/EditRate/" + id);
            // The edit form's own SiteType, StartTime and EndTime values are posted back
            // unchanged. Only the amounts differ, so the listed window must stay 10:00 PM to 06:00
            // AM.
            list = await admin.Post("Rate/EditRate/" + id, ("SiteName", site), ("Vehicle_Type", car), ("SiteType", ValueOf(edit, "SiteType")), ("RateAmounts", "35"),
                ("FreeMinute", "15"), ("ExtraHourCharges", "6"), ("NightCharge", "55"), ("Status", "True"),
                ("StartTime", ValueOf(edit, "StartTime")), ("EndTime", ValueOf(edit, "EndTime")));
            Assert.Equal("/Rate/ViewRate", admin.LastPath);
            var row = SitesUsers.RowWith(list, site);
            Assert.Contains("<td>35.00</td><td>15</td>", row);
            Assert.Contains("<td>6.00</td><td>55.00</td><td>10:00 PM</td><td>06:00 AM</td>", row);

            // A new range typed into the start field replaces both times.
            list = await admin.Post("Rate/EditRate/" + id, ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "ProRate"), ("RateAmounts", "35"),
                ("FreeMinute", "15"), ("NightCharge", "55"), ("Status", "True"), ("StartTime", "09:30:00 PM - 07:00:00 AM"));
            Assert.Contains("<td>09:30 PM</td><td>07:00 AM</td>", SitesUsers.RowWith(list, site));

            // The rate is removed through the list page so the site drops out of the rate list.
            Assert.DoesNotContain(site, await admin.Submit(await admin.Get("Rate/ViewRate"), "Rate/DeleteRate/" + id));
        }

        [Fact]
        public async Task ManagerListsTheRatesOfHisOwnSiteOnly()
        {
            var admin = await Portal.Admin();
            var mine = await AddSite(admin, "FlatRate");
            var other = await AddSite(admin, "FlatRate");
            var (car, _) = await AddVehicleType(admin);
            // Both sites get the same flat rate for the same vehicle type. The manager's list can
            // then differ only by site.
            foreach (var site in new[] { mine, other })
            {
                Assert.Contains("Flat Rate Details Save Successfully", await admin.Post("Rate/AddRate", ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "FlatRate"), ("RateAmounts", "10"), ("FreeMinute", "0")));
            }
            var sites = await admin.Get("Site/ViewSite");
            // The manager is allocated only to mine, by the id read from the site list.
            var manager = await ManagerOf(admin, SitesUsers.IdOf(sites, mine));

            var list = await manager.Get("Rate/ViewRate");
            // The manager sees rates for his site only, and the list carries no DeleteRate link
            // for him.
            Assert.Contains("<td>" + mine + "</td>", list);
            Assert.DoesNotContain(other, list);
            Assert.DoesNotContain("DeleteRate", list);
            // GetRateDetails takes a site id. The manager's own id returns his rate, and the other
            // site's id returns nothing naming that site.
            Assert.Contains("<td>" + mine + "</td>", await manager.Get("Rate/GetRateDetails?SiteID1=" + SitesUsers.IdOf(sites, mine)));
            Assert.DoesNotContain(other, await manager.Get("Rate/GetRateDetails?SiteID1=" + SitesUsers.IdOf(sites, other)));
        }

        /// <summary>A new manager allocated to the site, logged in.</summary>
        static async Task<Portal> ManagerOf(Portal admin, int siteId)
        {
            var managerName = Portal.Unique("MsMgr");
            // AddUser creates the manager, and Allocate ties him to the site before he signs in.
            await SitesUsers.Allocate(admin, await SitesUsers.AddUser(admin, managerName, "Manager"), siteId);
            // The password is the one mailed to the new account. LogIn is expected to give null
            // when sign-in fails, hence the check.
            var manager = await SitesUsers.LogIn(managerName + "@test.local", Portal.MailedPassword(managerName + "@test.local"));
            Assert.NotNull(manager);
            return manager;
        }

        [Fact]
        public async Task ManagerCannotOpenChangeOrDeleteThePenaltiesAndPassesOfAnotherSite()
        {
            var admin = await Portal.Admin();
            var mine = await AddSite(admin, "FlatRate");
            var other = await AddSite(admin, "FlatRate");
            var (car, carId) = await AddVehicleType(admin);
            var penalty = Portal.Unique("MsPen");
            var pass = Portal.Unique("MsPass");
            // The penalty and pass belong to the other site, so the manager allocated to mine has
            // no right to them.
            Assert.Contains("Penlaty Details Save Successfully", await admin.Post("Penlaty/AddPenalty", ("PenaltyName", penalty), ("SiteName", other), ("Charges", "100"), ("Reason", "r"), ("Description", "d")));
            Assert.Contains("Pass Details Save Successfully", await admin.Post("SettingPass/AddPass", ("Pass_Name", pass), ("SiteNames", other), ("Vehicle_Type", car), ("VehicesTypes_ID", carId), ("Pass_Validity", "Monthly"), ("Amount", "500")));
            var penaltyId = SitesUsers.IdOf(await admin.Get("Penlaty/ViewPenalty"), penalty).ToString();
            var passId = SitesUsers.IdOf(await admin.Get("SettingPass/ViewPass"), pass).ToString();
            var manager = await ManagerOf(admin, SitesUsers.IdOf(await admin.Get("Site/ViewSite"), mine));

            // Opening another site's records must not show their names in the edit form.
            Assert.DoesNotContain(penalty, await manager.Get("Penlaty/EditPenalty/" + penaltyId));
            Assert.DoesNotContain(pass, await manager.Get("SettingPass/EditPass/" + passId));
            // Each edit and delete is attempted as the manager. PostFrom first opens the named
            // page and posts from it.
            await manager.Post("Penlaty/EditPenalty/" + penaltyId, ("PenaltyName", penalty + "x"), ("SiteName", mine), ("Charges", "1"), ("Reason", "r"));
            await manager.Post("SettingPass/EditPass/" + passId, ("Pass_Name", pass + "x"), ("SiteNames", mine), ("Vehicle_Type", car), ("Pass_Validity", "Monthly"), ("Amount", "1"));
            await manager.PostFrom("Location/ViewState", "Penlaty/DeletePenalty/" + penaltyId);
            await manager.PostFrom("Location/ViewState", "SettingPass/DeletePass/" + passId);
            // The admin lists must still show the original names under the other site. This proves
            // that none of the manager's edits or deletes took effect.
            Assert.Contains("<td>" + penalty + "</td><td>" + other + "</td>", await admin.Get("Penlaty/ViewPenalty"));
            Assert.Contains("<td>" + pass + "</td><td>" + other + "</td>", await admin.Get("SettingPass/ViewPass"));
        }

        [Fact]
        public async Task TaxIsAddedListedEditedAndDeleted()
        {
            var admin = await Portal.Admin();
            var name = Portal.Unique("MsTax");
            // An amount of 18.5 is stored and listed with four decimals as 18.5000, and the edit
            // form shows the same text.
            Assert.Contains("Tax Details Save Successfully", await admin.Post("Tax/AddTax", ("Tax_Name", name), ("Amount", "18.5"), ("Description", "gst")));
            var list = await admin.Get("Tax/ViewTax");
            var id = SitesUsers.IdOf(list, name).ToString();
            Assert.Contains("<td>18.5000</td><td>gst</td>", SitesUsers.RowWith(list, name));

            Assert.Equal("18.5000", ValueOf(await admin.Get("Tax/EditTax/" + id), "Amount"));
            // The edit renames the tax and changes amount and description. The list then shows 12
            // as 12.0000 on the renamed row.
            list = await admin.Post("Tax/EditTax/" + id, ("Tax_Name", name + "x"), ("Amount", "12"), ("Description", "cess"));
            Assert.Equal("/Tax/ViewTax", admin.LastPath);
            Assert.Contains("<td>12.0000</td><td>cess</td>", SitesUsers.RowWith(list, name + "x"));

            await admin.WithoutToken("Tax/DeleteTax/" + id);
            list = await admin.Get("Tax/ViewTax");
            Assert.Contains(name, list);
            Assert.DoesNotContain(name, await admin.Submit(list, "Tax/DeleteTax/" + id));
        }

        [Fact]
        public async Task PenaltyIsAddedListedEditedAndDeleted()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "FlatRate");
            var moved = await AddSite(admin, "FlatRate");
            var name = Portal.Unique("MsPen");
            Assert.Contains("<option value=\"" + site + "\">", await admin.Get("Penlaty/AddPenalty"));
            // The penalty is saved against site, listed with charges 100.00, then moved to the
            // second site by the edit.
            Assert.Contains("Penlaty Details Save Successfully", await admin.Post("Penlaty/AddPenalty", ("PenaltyName", name), ("SiteName", site), ("Charges", "100"), ("Reason", "no helmet"), ("Description", "d")));
            var list = await admin.Get("Penlaty/ViewPenalty");
            var id = SitesUsers.IdOf(list, name).ToString();
            Assert.Contains("<td>" + site + "</td><td>100.00</td><td>no helmet</td>", SitesUsers.RowWith(list, name));

            Assert.Equal("100.00", ValueOf(await admin.Get("Penlaty/EditPenalty/" + id), "Charges"));
            // The edit posts no Description. The row is found by its new name and must show the
            // moved site and charges 150.00.
            list = await admin.Post("Penlaty/EditPenalty/" + id, ("PenaltyName", name + "x"), ("SiteName", moved), ("Charges", "150"), ("Reason", "wrong lane"));
            Assert.Equal("/Penlaty/ViewPenalty", admin.LastPath);
            Assert.Contains("<td>" + moved + "</td><td>150.00</td><td>wrong lane</td>", SitesUsers.RowWith(list, name + "x"));

            await admin.WithoutToken("Penlaty/DeletePenalty/" + id);
            list = await admin.Get("Penlaty/ViewPenalty");
            Assert.Contains(name, list);
            Assert.DoesNotContain(name, await admin.Submit(list, "Penlaty/DeletePenalty/" + id));
        }

        [Fact]
        public async Task PassIsAddedListedEditedAndDeleted()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "FlatRate");
            var (car, carId) = await AddVehicleType(admin);
            var name = Portal.Unique("MsPass");
            // VehicesTypes_ID carries the id read from the pass form, alongside the type's name in
            // Vehicle_Type.
            var html = await admin.Post("SettingPass/AddPass", ("Pass_Name", name), ("SiteNames", site), ("Vehicle_Type", car), ("VehicesTypes_ID", carId), ("Pass_Validity", "Monthly"), ("Amount", "500"));
            Assert.Contains("Pass Details Save Successfully", html);
            var list = await admin.Get("SettingPass/ViewPass");
            var id = SitesUsers.IdOf(list, name).ToString();
            // The listed period is derived from the validity and not posted: 30 for Monthly here,
            // 90 for Quarterly after the edit.
            Assert.Contains("<td>" + site + "</td><td>" + car + "</td><td>Monthly</td><td>30</td><td>500.00</td>", SitesUsers.RowWith(list, name));

            Assert.Equal("500.00", ValueOf(await admin.Get("SettingPass/EditPass/" + id), "Amount"));
            list = await admin.Post("SettingPass/EditPass/" + id, ("Pass_Name", name + "x"), ("SiteNames", site), ("Vehicle_Type", car), ("Pass_Validity", "Quarterly"), ("Amount", "1200"));
            Assert.Equal("/SettingPass/ViewPass", admin.LastPath);
            Assert.Contains("<td>Quarterly</td><td>90</td><td>1200.00</td>", SitesUsers.RowWith(list, name + "x"));

            await admin.WithoutToken("SettingPass/DeletePass/" + id);
            list = await admin.Get("SettingPass/ViewPass");
            Assert.Contains(name, list);
            Assert.DoesNotContain(name, await admin.Submit(list, "SettingPass/DeletePass/" + id));
        }

        [Fact]
        public async Task PersonalPassPagesRenderWithTheVehicleTypes()
        {
            var admin = await Portal.Admin();
            var (car, _) = await AddVehicleType(admin);
            // Both personal-pass pages must load with status OK and offer the new vehicle type by
            // name.
            foreach (var page in new[] { "PersonalPass/ViewPersonalPass", "PersonalPass/AddPersonalPass" })
            {
                var html = await admin.Get(page);
                Assert.Equal(HttpStatusCode.OK, admin.LastStatus);
                Assert.Contains("<option value=\"" + car + "\">", html);
            }
        }

        [Fact]
        public async Task ReceiptNumberSeriesIsAddedListedEditedAndDeleted()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "FlatRate");
            var moved = await AddSite(admin, "FlatRate");
            var prefix = Portal.Unique("R");
            // BindSite returns JSON listing sites by name, and the new site must be among them.
            Assert.Contains("\"SiteName\":\"" + site + "\"", await admin.Post("ReceiptNo/BindSite"));

            // Receipt actions answer with a JSON string, so the expected text includes the
            // surrounding quotes. PostFrom posts from the receipt list page.
            Assert.Equal("\"Receipt Initial Details Save Successfully\"", await admin.PostFrom("ReceiptNo/ViewReceiptNum", "ReceiptNo/AddDetails", ("ReceiptNumbers", prefix), ("SiteName", site)));
            var id = SitesUsers.IdOf(await admin.Get("ReceiptNo/ViewReceiptNum"), prefix).ToString();
            // GetDetails returns the stored record as JSON for the id found in the list.
            var record = await admin.Post("ReceiptNo/GetDetails", ("ID", id));
            Assert.Contains("\"ReceiptNumbers\":\"" + prefix + "\"", record);
            Assert.Contains("\"SiteName\":\"" + site + "\"", record);

            // The update changes both the prefix and the site, and the list must show the new
            // pair.
            Assert.Equal("\"Receipt Initial Details Update Successfully\"", await admin.PostFrom("ReceiptNo/ViewReceiptNum", "ReceiptNo/UpdateDetails", ("ReceiptNo_ID", id), ("ReceiptNumbers", prefix + "X"), ("SiteName", moved)));
            Assert.Contains("<td>" + prefix + "X</td><td>" + moved + "</td>", await admin.Get("ReceiptNo/ViewReceiptNum"));

            // A delete posted without a form token must leave the series listed. The same delete
            // posted from the list page then reports success and removes it.
            await admin.WithoutToken("ReceiptNo/DeleteDetails", ("ID", id));
            Assert.Contains(prefix, await admin.Get("ReceiptNo/ViewReceiptNum"));
            Assert.Equal("\"Receipt Initial Details Deleted Successfully\"", await admin.PostFrom("ReceiptNo/ViewReceiptNum", "ReceiptNo/DeleteDetails", ("ID", id)));
            Assert.DoesNotContain(prefix, await admin.Get("ReceiptNo/ViewReceiptNum"));
        }

        [Fact]
        public async Task SavingAMasterTwiceReportsItAlreadyAvailable()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "FlatRate");
            var (car, carId) = await AddVehicleType(admin);
            var tax = Portal.Unique("MsTax");
            var penalty = Portal.Unique("MsPen");
            var pass = Portal.Unique("MsPass");
            // Each entry holds the save path, the message expected on a second save and the fields
            // posted both times.
            var saves = new (string, string, (string, string)[])[]
            {
                ("VehicleType/AddVehicleType", "VehicleType Details Details already Available", new[] { ("Vehicles_Type", car) }),
                ("Rate/AddRate", "Flat Rate Details Details already Available", new[] { ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "FlatRate"), ("RateAmounts", "10"), ("FreeMinute", "0") }),
                ("Tax/AddTax", "Tax Details Details already Available", new[] { ("Tax_Name", tax), ("Amount", "5") }),
                ("Penlaty/AddPenalty", "Penlaty Details Details already Available", new[] { ("PenaltyName", penalty), ("SiteName", site), ("Charges", "100"), ("Reason", "r") }),
                ("SettingPass/AddPass", "Pass Details Details already Available", new[] { ("Pass_Name", pass), ("SiteNames", site), ("Vehicle_Type", car), ("VehicesTypes_ID", carId), ("Pass_Validity", "Yearly"), ("Amount", "900") }),
            };
            foreach (var (path, duplicate, fields) in saves)
            {
                // The vehicle type already exists from AddVehicleType, so its first post is
                // already the duplicate. Every other master is saved once and then posted again.
                if (path != "VehicleType/AddVehicleType")
                {
                    Assert.Contains(" Save Successfully", await admin.Post(path, fields));
                }
                Assert.Contains(duplicate, await admin.Post(path, fields));
            }
            // After the duplicate attempt, the rate list must hold exactly one cell for the site.
            Assert.Single(Regex.Matches(await admin.Get("Rate/ViewRate"), "<td>" + Regex.Escape(site) + "</td>"));

            // A site keeps one receipt-number series: the second one is not saved.
            Assert.Equal("\"Receipt Initial Details Save Successfully\"", await admin.PostFrom("ReceiptNo/ViewReceiptNum", "ReceiptNo/AddDetails", ("ReceiptNumbers", "A" + tax), ("SiteName", site)));
            // The reply to the second series is not checked. Only the list below decides that it
            // was not saved.
            await admin.PostFrom("ReceiptNo/ViewReceiptNum", "ReceiptNo/AddDetails", ("ReceiptNumbers", "B" + tax), ("SiteName", site));
            var receipts = await admin.Get("ReceiptNo/ViewReceiptNum");
            Assert.Contains("A" + tax, receipts);
            Assert.DoesNotContain("B" + tax, receipts);
        }

        [Fact]
        public async Task PlaceholdersAreRejectedWithTheirMessages()
        {
            var admin = await Portal.Admin();
            var site = await AddSite(admin, "FlatRate");
            var (car, carId) = await AddVehicleType(admin);
            var name = Portal.Unique("MsPh");
            // Each case posts a placeholder in place of a real site, vehicle type or validity,
            // together with the exact message the form must show.
            var cases = new (string, string, (string, string)[])[]
            {
                ("Rate/AddRate", "Please Select Site", new[] { ("SiteName", "Please Select Site"), ("Vehicle_Type", car), ("SiteType", "FlatRate"), ("RateAmounts", "10"), ("FreeMinute", "0") }),
                ("Rate/AddRate", "Please Select Vehicle_Type", new[] { ("SiteName", site), ("Vehicle_Type", "Please Select Vehicle_Type"), ("SiteType", "FlatRate"), ("RateAmounts", "10"), ("FreeMinute", "0") }),
                ("Penlaty/AddPenalty", "Please Select Site For Pass", new[] { ("PenaltyName", name), ("SiteName", "Please Select Site"), ("Charges", "100"), ("Reason", "r") }),
                ("SettingPass/AddPass", "Please Select Site For Pass", new[] { ("Pass_Name", name), ("SiteNames", "Please Select Site"), ("Vehicle_Type", car), ("VehicesTypes_ID", carId), ("Pass_Validity", "Monthly"), ("Amount", "1") }),
                ("SettingPass/AddPass", "Please Select Vehicle Type For Pass", new[] { ("Pass_Name", name), ("SiteNames", site), ("Vehicle_Type", "Select Vehicle Type"), ("VehicesTypes_ID", "0"), ("Pass_Validity", "Monthly"), ("Amount", "1") }),
                ("SettingPass/AddPass", "Please Select Validity For Pass", new[] { ("Pass_Name", name), ("SiteNames", site), ("Vehicle_Type", car), ("VehicesTypes_ID", carId), ("Pass_Validity", "Select Pass Validity"), ("Amount", "1") }),
            };
            foreach (var (path, message, fields) in cases)
            {
                // The message must appear inside the form's message paragraph, not just anywhere
                // on the page.
                Assert.Contains("<p class=\"message\">" + message + "</p>", await admin.Post(path, fields));
            }
            // A rate form with no amount comes back with its drop-downs filled.
            Assert.Contains("value=\"" + site + "\">", await admin.Post("Rate/AddRate", ("SiteName", site), ("Vehicle_Type", car), ("SiteType", "FlatRate")));
            // None of the rejected posts may leave a record: the site has no rate, and the unique
            // name appears in no penalty or pass.
            Assert.DoesNotContain(site, await admin.Get("Rate/ViewRate"));
            Assert.DoesNotContain(name, await admin.Get("Penlaty/ViewPenalty"));
            Assert.DoesNotContain(name, await admin.Get("SettingPass/ViewPass"));
        }
    }
}

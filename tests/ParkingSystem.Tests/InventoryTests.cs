/*
 * Checks inventory items, their distribution to sites and device scrapping through a Portal
 * session, reading per-item counts back from the inventory list. Stock returns five numbers in the
 * order quantity, in stock, on field, scrap, total. The tests compare these with exact arrays and
 * check that quantity equals in stock plus on field plus scrap. Distribute posts the item's
 * quantity alongside the amount to send, and Link lifts the paths of row actions so they can be
 * followed. Sites and devices come from SitesUsers.AddSite and DeviceTests.NewDevice.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// Inventory items (Inventory/*), their distribution to sites and the scrapping of devices: the
    /// quantities in stock, on field and scrapped always add up to the item's quantity.
    /// </summary>
    public class InventoryTests
    {
        /// <summary>Adds an item through Inventory/AddInventory and returns its name and id.</summary>
        static async Task<(string Name, string Id)> NewItem(Portal portal, int quantity)
        {
            var name = Portal.Unique("Handhelds");
            var html = await portal.Post("Inventory/AddInventory", ("InventoryName", name), ("ModelName", "HX-1"),
                ("Companyname", "Acme"), ("Quantity", quantity.ToString()), ("Description", "test stock"));
            Assert.Equal("Device Inventory Details Save Successfully", DeviceTests.Message(html));
            // The id is the number in the cell just before the cell holding the item name; a
            // failed match gives an empty string, which the NotEqual check catches.
            var id = Regex.Match(await portal.Get("Inventory/ViewInventory"), @"<td>(\d+)</td><td>" + Regex.Escape(name) + "</td>").Groups[1].Value;
            Assert.NotEqual("", id);
            return (name, id);
        }

        /// <summary>Quantity, in stock, on field, scrap and total of the item as Inventory/ViewInventory shows them.</summary>
        static async Task<int[]> Stock(Portal portal, string name)
        {
            // From the item's name cell, the lazy .*? skips to the nearest run of five classed
            // cells, so the counts come from that item's row. Each pattern accepts a minus sign,
            // so a negative count is parsed rather than skipped. Groups 1 to 5 are returned as
            // integers.
            var m = Regex.Match(await portal.Get("Inventory/ViewInventory"), "<td>" + Regex.Escape(name) +
                @"</td>.*?class=""quantity"">(-?\d+)</td><td class=""instock"">(-?\d+)</td><td class=""onfield"">(-?\d+)</td><td class=""scrap"">(-?\d+)</td><td class=""total"">(-?\d+)</td>",
                RegexOptions.Singleline);
            Assert.True(m.Success, "item not listed: " + name);
            return Enumerable.Range(1, 5).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
        }

        static Task<string> Distribute(Portal portal, string id, string site, int quantity, int itemQuantity)
        {
            // The amount to send goes as DistriQuanty and the item's full quantity as Quantity,
            // the same value the distribution page carries (10 for a 10-unit item).
            return portal.Post("Inventory/Distribution/" + id, ("SiteName", site), ("Quantity", itemQuantity.ToString()), ("DistriQuanty", quantity.ToString()));
        }

        static string Link(string row, string action)
        {
            // Returns the first href or action path in the row that contains the action name,
            // without its leading slash and with &amp; turned back into &, ready for Get, Submit
            // or WithoutToken. Returns an empty string when nothing matches.
            return Regex.Match(row, "(?:href|action)=\"/([^\"]*" + action + "[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
        }

        [Fact]
        public async Task InventoryItemIsAddedListedEditedAndDeleted()
        {
            var portal = await Portal.Admin();
            var (name, id) = await NewItem(portal, 10);
            // A new item starts with everything in stock: 10 units read 10, 10, 0, 0, 10. Adding
            // the same name again is refused.
            Assert.Equal(new[] { 10, 10, 0, 0, 10 }, await Stock(portal, name));
            Assert.Equal("Device Inventory Details Details already Available", DeviceTests.Message(await portal.Post("Inventory/AddInventory",
                ("InventoryName", name), ("ModelName", "HX-2"), ("Companyname", "Acme"), ("Quantity", "5"))));

            Assert.Contains("value=\"" + name + "\"", await portal.Get("Inventory/EditInventory/" + id));
            await portal.Post("Inventory/EditInventory/" + id, ("InventoryName", name), ("ModelName", "HX-2"), ("Companyname", "Acme"),
                ("Quantity", "12"), ("Description", "more stock"), ("Status", "True"));
            Assert.Equal("/Inventory/ViewInventory", portal.LastPath);
            // Raising the quantity to 12 with nothing distributed raises in stock to 12 as well.
            Assert.Equal(new[] { 12, 12, 0, 0, 12 }, await Stock(portal, name));

            // A delete sent through WithoutToken leaves the item listed; only the Submit from the
            // list page removes it.
            await portal.WithoutToken("Inventory/DeleteInventory/" + id);
            Assert.Contains("<td>" + name + "</td>", await portal.Get("Inventory/ViewInventory"));
            await portal.Submit(await portal.Get("Inventory/ViewInventory"), "Inventory/DeleteInventory/" + id);
            Assert.Equal("/Inventory/ViewInventory", portal.LastPath);
            Assert.DoesNotContain("<td>" + name + "</td>", await portal.Get("Inventory/ViewInventory"));
        }

        [Fact]
        public async Task StockIsDistributedToASiteScrappedAndTakenBackWithTotalsThatAgree()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            await SitesUsers.AddSite(portal, site);
            var (imei, deviceId) = await DeviceTests.NewDevice(portal, site);
            var (name, id) = await NewItem(portal, 10);

            var page = await portal.Get("Inventory/Distribution/" + id);
            Assert.Contains("name=\"Quantity\" value=\"10\"", page);
            // The first distribution to a site saves and the second updates by adding to it: 4
            // then 2 puts 6 on field and leaves 10 − 6 = 4 in stock.
            Assert.Equal("Distribution Details Save Successfully", DeviceTests.Message(await Distribute(portal, id, site, 4, 10)));
            Assert.Equal("Distribution Details  Update Successfully", DeviceTests.Message(await Distribute(portal, id, site, 2, 10)));
            Assert.Equal(new[] { 10, 4, 6, 0, 10 }, await Stock(portal, name));
            page = await portal.Get("Inventory/Distribution/" + id);
            Assert.Contains("class=\"distributed\">6<", page);
            Assert.Contains("<td>" + site + "</td><td class=\"siteqty\">6</td>", page);

            var row = DeviceTests.Row(await portal.Get("Inventory/ViewDistribution"), name);
            Assert.Contains("class=\"siteqty\">6<", row);
            var scrapPage = await portal.Get(Link(row, "AddScrap"));
            Assert.Contains("<option value=\"" + deviceId + "\">", scrapPage);
            // The scrap form's hidden inputs are posted back as they stand, with the chosen device
            // and a reason added.
            var hidden = Regex.Matches(scrapPage, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\"")
                .Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();
            hidden.Add(("DeviceName", deviceId));
            hidden.Add(("ReasonScrap", "screen broken"));
            Assert.Equal("Device Added Scrap Successfully", DeviceTests.Message(await portal.Post("Inventory/AddScrap", hidden.ToArray())));

            var stock = await Stock(portal, name);
            // Scrapping one device moves one unit from on field to scrap, so 4 + 5 + 1 still makes
            // 10. The site shows 5 with 1 scrapped, and the device is listed Inactive.
            Assert.Equal(new[] { 10, 4, 5, 1, 10 }, stock);
            Assert.Equal(stock[0], stock[1] + stock[2] + stock[3]);
            row = DeviceTests.Row(await portal.Get("Inventory/ViewDistribution"), name);
            Assert.Contains("class=\"siteqty\">5</td><td class=\"scrap\">1<", row);
            Assert.Contains("<td>Inactive</td>", DeviceTests.Row(await portal.Get("Device/ViewDevice"), imei));

            page = await portal.Get("Inventory/Distribution/" + id);
            // The distribution page still shows 6 distributed after the scrap.
            Assert.Contains("class=\"distributed\">6<", page);
            // Deleting the site's distribution through WithoutToken changes no counts. Submitted
            // from the page, it returns the site's 5 to stock, giving 4 + 5 = 9 in stock, while
            // the scrapped 1 stays.
            await portal.WithoutToken(Link(DeviceTests.Row(page, site), "Delete"));
            Assert.Equal(new[] { 10, 4, 5, 1, 10 }, await Stock(portal, name));
            await portal.Submit(page, Link(DeviceTests.Row(page, site), "Delete"));
            Assert.Equal("/Inventory/ViewInventory", portal.LastPath);
            Assert.Equal(new[] { 10, 9, 0, 1, 10 }, await Stock(portal, name));

            // ClearDistribute ends on the inventory list.
            await portal.Get("Inventory/ClearDistribute");
            Assert.Equal("/Inventory/ViewInventory", portal.LastPath);
        }

        [Fact]
        public async Task SiteHoldingFortyEightUnitsKeepsThemWhenMoreAreDistributed()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            await SitesUsers.AddSite(portal, site);
            var (_, id) = await NewItem(portal, 60);
            Assert.Equal("Distribution Details Save Successfully", DeviceTests.Message(await Distribute(portal, id, site, 48, 60)));
            Assert.Equal("Distribution Details  Update Successfully", DeviceTests.Message(await Distribute(portal, id, site, 2, 60)));
            // Distributing 48 and then 2 more leaves the site holding 50, not 2.
            Assert.Contains("<td>" + site + "</td><td class=\"siteqty\">50</td>", await portal.Get("Inventory/Distribution/" + id));
        }

        [Fact]
        public async Task DistributionAndScrapRefuseWhatCannotBeDone()
        {
            var portal = await Portal.Admin();
            var site = Portal.Unique("DevSite");
            await SitesUsers.AddSite(portal, site);
            var (name, id) = await NewItem(portal, 5);

            // The site placeholder is refused, and asking for 6 of a 5-unit item is refused with
            // the counts unchanged.
            Assert.Equal("Please Select Site For Device Allocation", DeviceTests.Message(await Distribute(portal, id, "Please Select Site", 1, 5)));
            Assert.Equal("Check Distribution  In Stock/ OUT OF STOCK", DeviceTests.Message(await Distribute(portal, id, site, 6, 5)));
            Assert.Equal(new[] { 5, 5, 0, 0, 5 }, await Stock(portal, name));

            Assert.Equal("Distribution Details Save Successfully", DeviceTests.Message(await Distribute(portal, id, site, 5, 5)));
            // Once all 5 units are on field, even 1 more is refused as out of stock.
            Assert.Equal("Distribution Out Of Stock", DeviceTests.Message(await Distribute(portal, id, site, 1, 5)));
            Assert.Equal(new[] { 5, 0, 5, 0, 5 }, await Stock(portal, name));

            var scrap = await portal.Post("Inventory/AddScrap", ("InventoryName", name), ("SiteName", site), ("ModelName", "HX-1"),
                ("Companyname", "Acme"), ("Quantity", "5"), ("Instock", "0"), ("Onfield", "5"), ("Total", "5"),
                ("DeviceName", "Please Select Device"), ("ReasonScrap", "lost"));
            // A scrap posted with the device placeholder is refused and moves no units.
            Assert.Equal("Please Select Device For Scrap", DeviceTests.Message(scrap));
            Assert.Equal(new[] { 5, 0, 5, 0, 5 }, await Stock(portal, name));
        }
    }
}

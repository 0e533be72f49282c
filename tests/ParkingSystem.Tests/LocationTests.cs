/*
 * Drives the state, district, city and area actions the way the location pages' script does: each
 * request is posted from the Location/ViewState page and answered with JSON, often a single
 * message string. WithState, WithDistrict and WithCity build the hierarchy one level at a time,
 * each calling the one before on a fresh admin session. They do it in order because a district
 * needs its state, a city its district, and an area all three. RowId reads list pages back to find
 * ids and to confirm that renames and deletes took effect.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ParkingSystem.Tests
{
    /// <summary>
    /// States, districts, cities and areas, as the Location pages drive them: list pages plus the
    /// JSON actions their script calls (each answers with a message string).
    /// </summary>
    public class LocationTests
    {
        /// <summary>
        /// Posts through PostFrom with Location/ViewState as the page it comes from and requires
        /// status 200 before returning the raw body, so a failing action stops the test here rather
        /// than at a later parse.
        /// </summary>
        static async Task<string> Json(Portal portal, string action, params (string, string)[] fields)
        {
            var body = await portal.PostFrom("Location/ViewState", "Location/" + action, fields);
            Assert.Equal(System.Net.HttpStatusCode.OK, portal.LastStatus);
            return body;
        }

        static async Task<string> Message(Portal portal, string action, params (string, string)[] fields)
        {
            // Deserializes the body as a JSON string literal, so "\"State Details Save
            // Successfully\"" becomes the bare message; a body that is not a JSON string throws.
            return JsonSerializer.Deserialize<string>(await Json(portal, action, fields));
        }

        /// <summary>The id in the list row whose second cell is the name, or null.</summary>
        static async Task<string> RowId(Portal portal, string page, string name)
        {
            var html = await portal.Get("Location/" + page);
            // Allows whitespace between the id cell and the name cell; the name is escaped so it
            // matches literally.
            var m = Regex.Match(html, @"<td>(\d+)</td>\s*<td>" + Regex.Escape(name) + "</td>");
            return m.Success ? m.Groups[1].Value : null;
        }

        static async Task<(Portal, string State)> WithState()
        {
            var portal = await Portal.Admin();
            var state = Portal.Unique("State");
            Assert.Equal("State Details Save Successfully", await Message(portal, "Add", ("State_Name", state)));
            return (portal, state);
        }

        static async Task<(Portal, string State, string District)> WithDistrict()
        {
            var (portal, state) = await WithState();
            var district = Portal.Unique("District");
            Assert.Equal("District Details Save Successfully",
                await Message(portal, "AddDistrict", ("District_Name", district), ("State_Name", state)));
            return (portal, state, district);
        }

        static async Task<(Portal, string State, string District, string City)> WithCity()
        {
            var (portal, state, district) = await WithDistrict();
            var city = Portal.Unique("City");
            Assert.Equal("City Details Save Successfully",
                await Message(portal, "AddCity", ("City_Name", city), ("District_Name", district)));
            return (portal, state, district, city);
        }

        [Fact]
        public async Task StateIsAddedListedEditedAndDeleted()
        {
            var (portal, state) = await WithState();
            var id = await RowId(portal, "ViewState", state);
            Assert.NotNull(id);

            var record = await Json(portal, "GetbyID", ("ID", id));
            Assert.Contains("\"State_Name\":\"" + state + "\"", record);

            var renamed = Portal.Unique("State");
            Assert.Equal("State Details Update Successfully",
                await Message(portal, "Update", ("State_ID", id), ("State_Name", renamed)));
            // The rename keeps the same id.
            Assert.Equal(id, await RowId(portal, "ViewState", renamed));

            // Delete and Update sent through WithoutToken must not touch the row, which stays
            // under the renamed name. Only the Delete sent through Message removes it.
            await portal.WithoutToken("Location/Delete", ("ID", id));
            await portal.WithoutToken("Location/Update", ("State_ID", id), ("State_Name", state));
            Assert.Equal(id, await RowId(portal, "ViewState", renamed));
            Assert.Equal("State Details Deleted Successfully", await Message(portal, "Delete", ("ID", id)));
            Assert.Null(await RowId(portal, "ViewState", renamed));
        }

        [Fact]
        public async Task DistrictIsAddedListedOfferedForItsStateEditedAndDeleted()
        {
            var (portal, state, district) = await WithDistrict();
            var id = await RowId(portal, "ViewDistrict", district);
            Assert.NotNull(id);
            // The state name is looked for in the page text returned by Portal.Text rather than in
            // the markup.
            Assert.Contains(state, Portal.Text(await portal.Get("Location/ViewDistrict")));
            Assert.Contains("\"District_Name\":\"" + district + "\"", await Json(portal, "BindDistrictArea", ("StateName", state)));
            Assert.Contains("\"State_Name\":\"" + state + "\"", await Json(portal, "BindState"));

            var renamed = Portal.Unique("District");
            Assert.Equal("District Details Update Successfully",
                await Message(portal, "UpdateDistrict", ("District_ID", id), ("District_Name", renamed), ("State_Name", state)));
            Assert.Contains("\"District_Name\":\"" + renamed + "\"", await Json(portal, "GetDistrictDetails", ("ID", id)));

            Assert.Equal("District Details Deleted Successfully", await Message(portal, "DeleteDistrict", ("ID", id)));
            Assert.Null(await RowId(portal, "ViewDistrict", renamed));
            // Once its only district is deleted, the state's district list is an empty JSON array.
            Assert.Equal("[]", await Json(portal, "BindDistrictArea", ("StateName", state)));
        }

        [Fact]
        public async Task CityIsAddedListedEditedAndDeleted()
        {
            var (portal, _, district, city) = await WithCity();
            var id = await RowId(portal, "ViewCity", city);
            Assert.NotNull(id);
            Assert.Contains("\"City_Name\":\"" + city + "\"", await Json(portal, "BindCityArea", ("DistrictName", district)));
            Assert.Contains("\"District_Name\":\"" + district + "\"", await Json(portal, "BindDistrict"));

            var renamed = Portal.Unique("City");
            Assert.Equal("City Details Update Successfully",
                await Message(portal, "UpdateCity", ("City_ID", id), ("City_Name", renamed), ("District_Name", district)));
            Assert.Contains("\"District_Name\":\"" + district + "\"", await Json(portal, "GetCityDetails", ("ID", id)));
            Assert.Equal(id, await RowId(portal, "ViewCity", renamed));

            Assert.Equal("City Details Deleted Successfully", await Message(portal, "DeleteCity", ("ID", id)));
            Assert.Null(await RowId(portal, "ViewCity", renamed));
        }

        [Fact]
        public async Task AreaIsAddedListedEditedAndDeleted()
        {
            var (portal, state, district, city) = await WithCity();
            var area = Portal.Unique("Area");
            Assert.Equal("Area Details Save Successfully", await Message(portal, "AddArea",
                ("Address", area), ("State_Name", state), ("District_Name", district), ("City_Name", city)));
            var id = await RowId(portal, "ViewArea", area);
            Assert.NotNull(id);
            var row = Portal.Text(await portal.Get("Location/ViewArea"));
            // The area row's text must hold area, city, district and state in that order,
            // separated only by whitespace.
            Assert.Matches(Regex.Escape(area) + @"\s+" + Regex.Escape(city) + @"\s+" + Regex.Escape(district) + @"\s+" + Regex.Escape(state), row);

            var renamed = Portal.Unique("Area");
            Assert.Equal("Area Details Update Successfully", await Message(portal, "UpdateArea",
                ("Area_ID", id), ("Address", renamed), ("State_Name", state), ("District_Name", district), ("City_Name", city)));
            Assert.Contains("\"Address\":\"" + renamed + "\"", await Json(portal, "GetAreaDetails", ("ID", id)));

            Assert.Equal("Area Details Deleted Successfully", await Message(portal, "DeleteArea", ("ID", id)));
            Assert.Null(await RowId(portal, "ViewArea", renamed));
        }

        [Fact]
        public async Task PlaceholderLeftSelectedSavesNothing()
        {
            var (portal, state, district, _) = await WithCity();
            var name = Portal.Unique("Left");
            // Each "Please Select" placeholder is refused with its own message, and the name then
            // appears on none of the three list pages.
            Assert.Equal("Select State", await Message(portal, "AddDistrict", ("District_Name", name), ("State_Name", "Please Select State")));
            Assert.Equal("Select District", await Message(portal, "AddCity", ("City_Name", name), ("District_Name", "Please Select District")));
            Assert.Equal("Check Selected State/District/City", await Message(portal, "AddArea",
                ("Address", name), ("State_Name", state), ("District_Name", district), ("City_Name", "Please Select City")));
            foreach (var page in new[] { "ViewDistrict", "ViewCity", "ViewArea" })
                Assert.DoesNotContain(name, await portal.Get("Location/" + page));
        }

        [Fact]
        public async Task DuplicateNameIsNotSaved()
        {
            var (portal, state, district) = await WithDistrict();
            // Json returns raw JSON, so the success message is compared with its quotes; the
            // answer only has to be something other than success.
            Assert.NotEqual("\"State Details Save Successfully\"", await Json(portal, "Add", ("State_Name", state)));
            Assert.NotEqual("\"District Details Save Successfully\"",
                await Json(portal, "AddDistrict", ("District_Name", district), ("State_Name", state)));

            var html = await portal.Get("Location/ViewState");
            // The state name fills exactly one cell on the list page, and the district occurs once
            // in the state's district list.
            Assert.Single(Regex.Matches(html, "<td>" + Regex.Escape(state) + "</td>"));
            Assert.Single(Regex.Matches(await Json(portal, "BindDistrictArea", ("StateName", state)), Regex.Escape(district)));
        }
    }
}

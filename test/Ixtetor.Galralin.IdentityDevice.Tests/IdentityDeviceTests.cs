/*
 * Runs end-to-end HTTP tests against the host built by WebApplicationFactory, and each test gets
 * its own SQLite database file. Every request goes through Call, which prefixes /api/app/, signs
 * in through the X-User header and asserts the status code. Get, Names and Create build on Call to
 * read a field, pull out names and make devices. The tests cover several areas: devices updated
 * under a concurrency stamp, list filtering, sorting and paging, and Excel exports guarded by a
 * download token. They also cover device activations seeded straight into the DbContext, and
 * settings that fall back to their defaults.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ixtetor.Galralin.IdentityDevice.Devices;
using Ixtetor.Galralin.IdentityDevice.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;
using Xunit;
using static System.Net.HttpStatusCode;

namespace Ixtetor.Galralin.IdentityDevice.Tests;

public class IdentityDeviceTests
{
    /// <summary>
    /// The tests expect this user id to resolve to the user named admin, as the activations test
    /// asserts. Devices created without a userId belong to this user.
    /// </summary>
    private const string Admin = "3a0f0c6e-0000-4000-8000-000000000001";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own host and its own
    /// database file, named by a fresh Guid.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory = new WebApplicationFactory<Program>()
        .WithWebHostBuilder(x => x.UseSetting("ConnectionStrings:Default", $"Data Source={Guid.NewGuid()}.db"));

    /// <summary>
    /// Fails the test unless the response status matches. An empty user matches no configured user,
    /// and the tests expect that to answer 401. A new client is created for each call.
    /// </summary>
    private async Task<HttpContent> Call(string method, string url, object body = null, HttpStatusCode status = OK, string user = "admin")
    {
        var request = new HttpRequestMessage(new HttpMethod(method), "/api/app/" + url) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-User", user);
        var response = await _factory.CreateClient().SendAsync(request);
        Assert.Equal(status, response.StatusCode);
        return response.Content;
    }

    /// <summary>
    /// With a field name, returns that top-level JSON property as text. A string comes back without
    /// quotes and a number as its digits, so totalCount gives "1".
    /// </summary>
    private async Task<string> Get(string url, string field = null)
    {
        var json = await (await Call("GET", url)).ReadAsStringAsync();
        return field == null ? json : JsonDocument.Parse(json).RootElement.GetProperty(field).ToString();
    }

    /// <summary>
    /// Collects every "name" value in order, such as Alpha,Beta. The quote required before name
    /// keeps keys like userName or deviceName from matching, and \w+ stops at the first non-word
    /// character.
    /// </summary>
    private static string Names(string json) => string.Join(",", Regex.Matches(json, "\"name\":\"(\\w+)").Select(x => x.Groups[1].Value));

    /// <summary>
    /// Takes the first Guid-shaped run of the create response as the new device id. The tests
    /// therefore rely on the device id appearing before any other Guid in that JSON, such as
    /// userId.
    /// </summary>
    private async Task<string> Create(string name, bool isActive = true, string userId = Admin) =>
        Regex.Match(await (await Call("POST", "devices/create", new { userId, name, isActive, apnToken = "apn-" + name })).ReadAsStringAsync(), "[-0-9a-f]{36}").Value;

    [Fact]
    public async Task Device_is_created_updated_under_its_stamp_activated_set_main_and_deleted()
    {
        var id = await Create("Phone");
        var other = await Create("Watch");
        // The stamp is read once and reused below on purpose. The first update changes the stamp,
        // so the second update, sent with the old stamp, must fail with 409.
        var stamp = await Get("devices/get/" + id, "concurrencyStamp");
        await Call("PUT", "devices/update/" + id, new { name = "Tablet", concurrencyStamp = stamp });
        await Call("PUT", "devices/update/" + id, new { name = "Old", concurrencyStamp = stamp }, Conflict);
        await Call("POST", "devices/activate/" + id);
        await Call("POST", "devices/deactivate/" + other);
        // Making other main and then id checks that marking one device as main clears the flag on
        // the device that had it before.
        await Call("POST", "devices/setMain/" + other);
        await Call("POST", "devices/setMain/" + id);
        Assert.Matches("Tablet.*\"isActive\":true,\"isMain\":true", await Get("devices/get/" + id));
        Assert.Contains("\"isActive\":false,\"isMain\":false", await Get("devices/get/" + other));
        // The reader user is signed in but is expected to lack the delete permission, so the
        // answer is 403, not 401.
        await Call("DELETE", "devices/delete/" + id, status: Forbidden, user: "reader");
        await Call("DELETE", "devices/delete/" + id);
        await Call("GET", "devices/get/" + id, status: NotFound);
        await Call("GET", "devices/getList", status: Unauthorized, user: "");
    }

    [Fact]
    public async Task Device_lists_filter_sort_page_and_count_and_users_are_looked_up()
    {
        await Create("Beta", false);
        // since and until bracket only Alpha's creation. The round-trip format keeps fractional
        // seconds and the offset, and escaping stops a + in the offset from becoming a space in
        // the query.
        var since = Uri.EscapeDataString(DateTime.Now.ToString("o"));
        await Create("Alpha");
        var until = Uri.EscapeDataString(DateTime.Now.ToString("o"));
        await Create("Gamma", true, "3a0f0c6e-0000-4000-8000-000000000002");
        // An unsorted list is expected newest first, Gamma then Alpha then Beta. Each item carries
        // its owner's userName, and Gamma belongs to the second user, reader.
        Assert.Matches("^{\"totalCount\":3,.*\"userName\":\"reader\".*Gamma.*Alpha.*Beta", await Get("devices/getList"));
        Assert.Equal("Alpha", Names(await Get("devices/getList?isActive=true&userId=" + Admin)));
        Assert.Equal("Alpha", Names(await Get("devices/getList?filterText=lph")));
        Assert.Equal("Alpha", Names(await Get($"devices/getList?fromDate={since}&toDate={until}")));
        // Sorted by name, skipping one and taking one gives Beta, while totalCount still counts
        // all 3. The tail [^{]*}]}$ checks that Beta's item is the last one.
        Assert.Matches("^{\"totalCount\":3,.*\"name\":\"Beta\"[^{]*}]}$", await Get("devices/getList?sorting=Name&skipCount=1&maxResultCount=1"));
        Assert.Contains("\"apnToken\":\"apn-Gamma\"", await Get("devices/getFullInfoList?filterText=Gam"));
        // The lookup pages the configured users: 2 in total, only 1 returned, and Administrator is
        // the first.
        Assert.Matches("^{\"totalCount\":2,.*\"Administrator\"", await Get("devices/getUserLookup?maxResultCount=1"));
        Assert.Matches("^{\"totalCount\":1,.*\"Reader\"", await Get("deviceActivations/getUserLookup?filter=read"));
    }

    [Fact]
    public async Task Devices_export_to_excel_with_a_download_token()
    {
        await Create("Alpha");
        await Create("Beta");
        await Create("Pi");
        await Call("GET", "devices/getListAsExcelFile?downloadToken=wrong", status: Forbidden);
        // The token is fetched as admin, but the export is sent with no user, so the token alone
        // must grant access. filterText=a keeps Alpha and Beta and drops Pi, and sorting by Name
        // fixes their order.
        var file = await Call("GET", $"devices/getListAsExcelFile?filterText=a&sorting=Name&downloadToken={await Get("devices/getDownloadToken", "token")}", user: "");
        Assert.Equal("Devices.xlsx", file.Headers.ContentDisposition.FileName);
        Assert.Equal("Alpha,Beta", string.Join(",", (await file.ReadAsStreamAsync()).Query<DeviceExcelDto>().Select(x => x.Name)));
    }

    [Fact]
    public async Task Device_activations_are_listed_read_exported_and_deleted()
    {
        // Activations are seeded directly through a scoped DbContext. The second activation has
        // only default values, so status=Done leaves it out, but the export still includes it, for
        // 2 rows.
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IdentityDeviceDbContext>();
            db.AddRange(new DeviceActivation { UserId = Guid.Parse(Admin), DeviceName = "Phone", Status = "Done" }, new DeviceActivation());
            await db.SaveChangesAsync();
        }
        var list = await Get("deviceActivations/getList?status=Done");
        Assert.Matches("^{\"totalCount\":1,.*\"userName\":\"admin\"", list);
        var id = Regex.Match(list, "[-0-9a-f]{36}").Value;
        Assert.Equal("Phone", await Get("deviceActivations/get/" + id, "deviceName"));
        var file = await Call("GET", "deviceActivations/getListAsExcelFile?downloadToken=" + await Get("deviceActivations/getDownloadToken", "token"));
        Assert.Equal(2, (await file.ReadAsStreamAsync()).Query<DeviceActivationExcelDto>().Count());
        await Call("DELETE", "deviceActivations/delete/" + id);
        // After the Done row is deleted, only the default row remains.
        Assert.Equal("1", await Get("deviceActivations/getList", "totalCount"));
    }

    [Fact]
    public async Task Settings_read_defaults_then_stored_values_and_a_cleared_value_reads_its_default()
    {
        // With nothing stored, the defaults show: 20 devices and five minutes. TimeSpan values
        // travel as hh:mm:ss strings.
        Assert.Matches("\"maxDeviceCount\":20,.*\"activationLifespan\":\"00:05:00\"", await Get("deviceSettings/get"));
        await Call("PUT", "deviceSettings/update", new { maxDeviceCount = 7, activationLifespan = "00:09:00" });
        Assert.Matches("\"maxDeviceCount\":7,.*\"activationLifespan\":\"00:09:00\"", await Get("deviceSettings/get"));
        // Leaving activationLifespan out must clear the stored value. The next read shows the
        // 00:05:00 default, not the 00:09:00 set before.
        await Call("PUT", "deviceSettings/update", new { maxDeviceCount = 7 });
        Assert.Contains("\"activationLifespan\":\"00:05:00\"", await Get("deviceSettings/get"));
    }
}

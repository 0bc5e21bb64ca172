/*
 * Runs the RIS API in memory and drives it with clients whose identity and permissions travel in
 * headers. Call unwraps ResultDto bodies to their data or message, so most assertions read a
 * payload or a failure text directly. Tests filter by their own fresh user and patient ids because
 * the host and database are shared.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Melteria.Ris.Tests;

/// <summary>
/// xUnit builds one factory for the class but a new instance per test, so User and Patient change
/// per test while host and database stay shared.
/// </summary>
public class RisApiTests(WebApplicationFactory<Program> api) : IClassFixture<WebApplicationFactory<Program>>
{
    static readonly string S1 = Id(11), S2 = Id(12), C1 = Id(21), C2 = Id(22), M1 = Id(41), M2 = Id(42);
    readonly Guid User = Guid.NewGuid(), Patient = Guid.NewGuid();

    /// <summary>
    /// Runs before the factory first builds its host, so the Default connection string points at a
    /// new empty temp file. The double underscore is how environment variables spell
    /// ConnectionStrings:Default.
    /// </summary>
    static RisApiTests() => Environment.SetEnvironmentVariable("ConnectionStrings__Default", $"Data Source={Path.GetTempFileName()}");

    /// <summary>
    /// Id(11) gives 00000000-0000-0000-0000-000000000011.
    /// </summary>
    static string Id(int number) => $"00000000-0000-0000-0000-{number:D12}";

    /// <summary>
    /// By default the header lists the Policy of every [Authorize] on public methods in
    /// RisController's assembly. Client("") sends one empty permission claim, which is signed in
    /// with no permission. The name header repeats the user id, which GetUserBalance?userName=
    /// relies on.
    /// </summary>
    HttpClient Client(string permissions = null)
    {
        var client = api.CreateClient();
        client.DefaultRequestHeaders.Add("X-User-Id", $"{User}");
        client.DefaultRequestHeaders.Add("X-User-Name", $"{User}");
        client.DefaultRequestHeaders.Add("X-Permissions", permissions ?? string.Join(",", typeof(RisController).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods()).SelectMany(m => m.GetCustomAttributes<AuthorizeAttribute>()).Select(a => a.Policy)));
        return client;
    }

    /// <summary>
    /// Only a body with both message and isSuccess counts as a ResultDto, giving data on success or
    /// the message on failure. Anything else comes back whole. HttpContent is sent as is, and other
    /// bodies as JSON.
    /// </summary>
    async Task<JsonNode> Call(string method, string url, object body = null)
    {
        var response = await Client().SendAsync(new(new(method), "api/ris/" + url) { Content = body as HttpContent ?? JsonContent.Create(body) });
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        return json is JsonObject o && o.ContainsKey("message") && o["isSuccess"] is { } ok ? (bool)ok ? o["data"] : o["message"] : json;
    }

    static object Line(string service, string plan, int quantity = 1) => new { ServiceId = service, CoveragePlanId = plan, Quantity = quantity };

    Task<JsonNode> Order(params object[] lines) => Call("POST", "order", new { PatientId = Patient, Services = lines });

    /// <summary>
    /// Services alternate by position: Reserve(M1, M2, M2) sends (S1, M1), (S2, M2), (S1, M2).
    /// </summary>
    Task<JsonNode> Reserve(params string[] modalities) => Call("POST", "reservation",
        new { PatientId = Patient, Date = "2026-03-02", Services = modalities.Select((m, i) => new { ServiceId = i % 2 == 0 ? S1 : S2, ModalityId = m }) });

    [Fact]
    public async Task Preferences_are_one_row_per_user()
    {
        var client = Client("");
        await client.PostAsJsonAsync("api/ris/settings/SetRisUserPreferences", new { BranchId = M1 });
        // BranchId is left out, so it binds as null and overwrites the first value.
        await client.PostAsJsonAsync("api/ris/settings/SetRisUserPreferences", new { ModalityGroupId = M1 });
        // A fresh scope is needed because AddDbContext registers the context as scoped.
        var row = api.Services.CreateScope().ServiceProvider.GetRequiredService<RisDbContext>().UserPreferences.Find(User);
        Assert.Equal((null, Guid.Parse(M1)), (row.BranchId, row.ModalityGroupId));
    }

    [Fact]
    public async Task Access_needs_sign_in_and_permission()
    {
        // Without X-User-Id the handler gives NoResult, so the challenge answers 401. A
        // Ris.Order-only client is signed in but is expected to miss the list's policy, giving
        // 403.
        Assert.Equal(401, (int)(await api.CreateClient().GetAsync("api/ris/reservation/GetList")).StatusCode);
        Assert.Equal(403, (int)(await Client("Ris.Order").GetAsync("api/ris/reservation/GetList")).StatusCode);
    }

    [Fact]
    public async Task Booking_makes_a_reservation_per_modality()
    {
        Assert.Equal(2, (await Reserve(M1, M2, M2)).AsArray().Count);
        Assert.Contains("service", (string)await Reserve());
    }

    [Fact]
    public async Task Reservations_are_rescheduled_and_deleted()
    {
        var id = (await Reserve(M1))[0]["id"];
        Assert.Equal("2026-03-05T00:00:00", (string)(await Call("PUT", $"reservation/Reschedule?id={id}&newDate=2026-03-05"))["date"]);
        await Call("DELETE", $"reservation/{id}");
        Assert.Contains("not found", (string)await Call("GET", $"reservation/{id}"));
    }

    [Fact]
    public async Task Confirmation_keeps_the_chosen_services()
    {
        var id = (await Reserve(M1))[0]["id"];
        var other = (await Reserve(M2, M2))[0]["id"];
        await Call("PUT", $"reservation/ChangeManyStatus?ids={other}", new[] { S2 });
        var map = $"reservation/GetPatientReservedServicesInSameBranchIdsForConfirmation?patientId={Patient}&reservationId={id}";
        Assert.Equal($"{{\"{other}\":[\"{S2}\"]}}", (await Call("GET", map)).ToJsonString());
        Assert.Contains("malformed", (string)await Call("PUT", "reservation/ChangeManyStatus?ids=x", new Guid[0]));
    }

    [Fact]
    public async Task An_order_marks_its_reservation_arrived()
    {
        var id = (await Reserve(M1))[0]["id"];
        await Call("POST", "order", new { ReservationId = id, Services = new[] { Line(S1, C1) } });
        Assert.Equal(2, (int)(await Call("GET", $"reservation/{id}"))["status"]);
        // Indexing ["message"] relies on Call returning the whole object, which happens only for a
        // body that has message but no isSuccess.
        Assert.Contains("No price", (string)(await Order(Line(S2, C2)))["message"]);
    }

    [Fact]
    public async Task Prices_follow_the_discount_rules()
    {
        Assert.Equal(370m, (decimal)(await Call("POST", "order/CalculateLineItem", Line(S1, C2, 2)))["netAmount"]);
        Assert.Equal(297m, (decimal)(await Call("POST", "order/CalculateOrder?extraDiscount=10&IsPercentageDiscount=true", new[] { Line(S1, C1, 2), Line(S2, C1) }))["netAmount"]);
    }

    [Fact]
    public async Task New_services_are_added_once()
    {
        var id = (await Order(Line(S1, C1, 2)))["orderId"];
        Assert.Equal(320m, (decimal)(await Call("PUT", $"order/AddOrderServices?id={id}", new { ExtraDiscount = 10, Services = new[] { Line(S1, C1), Line(S2, C1) } }))["netAmount"]);
    }

    [Fact]
    public async Task Cancelling_an_order_cancels_its_lines()
    {
        Assert.Equal(3, (int)(await Call("PUT", $"order/Cancel?id={(await Order(Line(S1, C1)))["orderId"]}", new { }))["services"][0]["status"]);
    }

    [Fact]
    public async Task Technicians_and_export_see_authorized_lines()
    {
        var line = (await Order(Line(S1, C1), Line(S2, C1)))["services"][1]["id"];
        await Call("PUT", $"orderService/Authorize?id={line}");
        Assert.Single((await Call("GET", $"order/TechnicianOrdersFilteredDetailsQuery?PatientId={Patient}"))["items"].AsArray());
        // The export is fetched as raw text, not through Call, and searched for the authorized
        // line's CSV row.
        Assert.Contains($"{line},{S2},Ordered,False,True,,60", await Client().GetStringAsync($"api/ris/order/ExportServiceDir?PatientId={Patient}"));
    }

    [Fact]
    public async Task A_new_line_is_priced_into_its_order()
    {
        var id = (await Order(Line(S1, C1, 2)))["orderId"];
        var line = await Call("POST", "orderService", new { OrderId = id, ServiceId = S1, CoveragePlanId = C2, Quantity = 1 });
        Assert.Equal(455m, (decimal)(await Call("GET", $"order/{id}"))["netAmount"]);
        Assert.Equal(370m, (decimal)(await Call("PUT", $"orderService/{line["id"]}", Line(S1, C2, 2)))["netAmount"]);
    }

    [Fact]
    public async Task A_procedure_ends_once_started()
    {
        var id = (await Order(Line(S1, C2)))["services"][0]["id"];
        Assert.Contains("not been started", (string)await Call("PUT", $"orderService/UpdateOrderServiceEndProcedure?id={id}"));
        await Call("PUT", $"orderService/UpdateOrderServiceStartProcedure?id={id}");
        Assert.True((bool)await Call("PUT", $"orderService/UpdateOrderServiceEndProcedure?id={id}"));
        // The user id serves as an order-line id that no line has, which reaches the not-found
        // branch.
        Assert.Contains("not found", (string)await Call("PUT", $"orderService/Authorize?id={User}"));
    }

    [Fact]
    public async Task Money_goes_to_the_order_and_the_shift()
    {
        var id = (await Order(Line(S1, C1, 2)))["orderId"];
        Assert.Equal(170m, (decimal)(await Call("PUT", "order/CollectMoney", new { OrderId = id, Amount = 100 }))["remainingAmount"]);
        // A missing userId binds as Guid.Empty, so GetUserBalanceAsync matches by user name, which
        // here equals the user id.
        Assert.Equal(100m, (decimal)await Call("GET", $"userShift/GetUserBalance?userName={User}"));
        Assert.Contains("zero", (string)await Call("PUT", "order/CollectMoney", new { OrderId = id }));
        await Call("PUT", $"order/Cancel?id={id}", new { });
        Assert.Contains("cancelled", (string)await Call("PUT", "order/CollectMoney", new { OrderId = id, Amount = 1 }));
        var end = $"userShift/EndShift?userShiftId={(await Call("GET", $"userShift/GetList?UserId={User}"))["items"][0]["id"]}";
        await Call("PUT", end);
        // EndShiftAsync rejects a shift that is no longer open, so the second call gets the
        // already-ended message.
        Assert.Contains("ended", (string)await Call("PUT", end));
    }

    [Fact]
    public async Task A_refund_is_paid_from_the_shift()
    {
        // Form fields go in as ready HttpContent, so Call sends them without JSON encoding.
        Task<JsonNode> Refund(string form) => Call("POST", "patientRefund/Refund", new StringContent(form, null, "application/x-www-form-urlencoded"));
        var refund = $"reasonId={(await Call("POST", "patientRefund/CreateRefund", new { Name = "x" }))["id"]}&amount=";
        await Refund(refund + 30);
        Assert.Equal(-30m, (decimal)await Call("GET", $"userShift/GetUserBalance?userId={User}"));
        Assert.Contains("zero", (string)await Refund(refund + 0));
        Assert.Contains("name", (string)await Call("POST", "patientRefund/CreateRefund", new { }));
        Assert.Contains("not found", (string)await Refund($"amount=1&reasonId={User}"));
    }

    [Fact]
    public async Task Charts_count_what_is_not_cancelled()
    {
        var input = new { BranchId = Id(32), Date = "2026-04-06", Services = new[] { new { ServiceId = S1, CoveragePlanId = C1, Quantity = 1, ModalityId = M2 } } };
        // The same input is reserved once and ordered twice, and one order is then cancelled, so
        // the figures are expected to count only what stayed.
        await Call("POST", "reservation", input);
        await Call("POST", "order", input);
        await Call("PUT", $"order/Cancel?id={(await Call("POST", "order", input))["orderId"]}", new { });
        Assert.Equal(135m, (decimal)(await Call("GET", $"dashboard/GetTargetsList?date={DateTime.Now:s}&branchIds={Id(32)}"))[0]["achieved"]);
        Assert.Equal(1, (int)(await Call("GET", $"dashboard/GetUtilizationList?date=2026-04-06&modalityGroupId={Id(51)}"))[1]["reserved"]);
        // The other tests reserve outside this From..To range, so only this reservation is
        // expected in the count.
        Assert.Equal(1, (int)(await Call("GET", "dashboard/GetUtilizationHeatMapList?From=2026-04-01&To=2026-04-30"))[0]["count"]);
    }
}

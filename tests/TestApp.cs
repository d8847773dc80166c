/*
 * Starts the web program for tests against a throwaway SQLite file in the temp folder. It builds
 * HTTP clients that name the user and roles in X-User and X-Roles headers, and sends requests
 * whose results come back as a status code plus parsed JSON. Run and CreatePlan reach the
 * program's own services directly, each call in a fresh scope. Dispose clears the SQLite pools
 * before deleting the file.
 */
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Tests;

// The program as it starts, on a SQLite database of its own.
public class TestApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new Guid for each factory gives it its own database file, so tests in different factories
    /// see none of each other's data.
    /// </summary>
    private readonly string database = Path.Combine(Path.GetTempPath(), $"plans-test-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("ConnectionStrings:Plans", $"Data Source={database}");

    public HttpClient Client(string user = "bob", string roles = null)
    {
        var client = CreateClient();
        // Passing null for user sends no X-User header at all.
        if (user != null) client.DefaultRequestHeaders.Add("X-User", user);
        if (roles != null) client.DefaultRequestHeaders.Add("X-Roles", roles);
        return client;
    }

    public HttpClient Admin() => Client("alice", "Admin");

    public static async Task<(int Status, JToken Body)> Send(HttpClient client, HttpMethod method, string url, object body = null, params (string Name, string Value)[] headers)
    {
        var request = new HttpRequestMessage(method, url);
        // A string body is sent as it is, so a test can post raw or malformed JSON; any other
        // object is serialized with Newtonsoft.
        if (body != null) request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        foreach (var (name, value) in headers) request.Headers.Add(name, value);
        var response = await client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // An empty response body gives a null body instead of a parse error.
        return ((int)response.StatusCode, text.Length > 0 ? JToken.Parse(text) : null);
    }

    // Runs a call of the program's own services in a scope of its own, as one request would.
    public async Task<TResult> Run<TService, TResult>(Func<TService, Task<TResult>> call)
    {
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task<Guid> CreatePlan(string name, decimal monthlyPrice)
    {
        var plan = new SubscriptionPlan { PlanName = name, PlanCode = name, MonthlyPrice = monthlyPrice };
        return (await Run<PlanService, ServiceUtility.Models.ServiceResult<Guid>>(s => s.CreateAsync(plan))).Data;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled SQLite connections can keep the file open, so the pools are cleared before the
        // delete.
        SqliteConnection.ClearAllPools();
        File.Delete(database);
    }
}

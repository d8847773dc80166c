/*
 * End-to-end tests of the plan and plan-feature HTTP routes. xUnit builds a new class instance for
 * each test, so each test gets its own TestApp, which Dispose releases. Requests go through Send,
 * and the tests check the status code and the JSON result's succeeded, data and errors fields.
 * Features are posted with their kind and their plan in the featureType and planId headers. Where
 * a value is not in any answer, the test reads the stored entity from EntityDatabaseContext in a
 * new scope.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using DataContext.EF.Library;
using static LANBERO.Subscriptions.Plans.Tests.TestApp;

namespace LANBERO.Subscriptions.Plans.Tests;

public class PlansTests : IDisposable
{
    private readonly TestApp app = new();
    /// <summary>
    /// The admin client is made once per test in the constructor and used for every request that
    /// must pass the admin check.
    /// </summary>
    private readonly HttpClient admin;

    public PlansTests() => admin = app.Admin();

    public void Dispose() => app.Dispose();

    /// <summary>
    /// Body for creating a plan. The refusal test also sends it to the patch and feature routes,
    /// where only the status code matters.
    /// </summary>
    private static readonly object Basic = new { PlanName = "Basic", Description = "Starter", PlanCode = "BAS", MonthlyPrice = 9.5m, IsPublic = true, IsRecommended = false };

    /// <summary>
    /// Single throws unless exactly one plan is listed, so this helper needs an empty store. The
    /// listed id must equal the Guid the create answered in data.
    /// </summary>
    private async Task<JToken> CreateAndList()
    {
        var created = await Send(admin, HttpMethod.Post, "/api/plans", Basic);
        Assert.Equal(200, created.Status);
        Assert.True((bool)created.Body["succeeded"]);
        var listed = (await Send(admin, HttpMethod.Get, "/api/plans")).Body["data"].Single();
        Assert.Equal((Guid)created.Body["data"], (Guid)listed["id"]);
        return listed;
    }

    /// <summary>
    /// The feature's kind and plan travel as headers, not in the body; the body holds only that
    /// kind's own fields.
    /// </summary>
    private async Task<(int Status, JToken Body)> AddFeature(Guid planId, string featureType, object feature)
        => await Send(admin, HttpMethod.Post, "/api/plansfeature", feature, ("featureType", featureType), ("planId", planId.ToString()));

    [Fact]
    public async Task AdminCreatesPlanAndSeesItListed()
    {
        var plan = await CreateAndList();

        Assert.Equal("Basic", (string)plan["planName"]);
        Assert.Equal("Starter", (string)plan["description"]);
        Assert.Equal(9.5m, (decimal)plan["monthlyPrice"]);
    }

    [Fact]
    public async Task CreatePlanWithNullBodyAnswersNoInformationProvided()
    {
        // With the text null as the body, the test expects 400 and a first error coded UI-Error
        // and described as No information provided.
        var (status, body) = await Send(admin, HttpMethod.Post, "/api/plans", "null");

        Assert.Equal(400, status);
        Assert.Equal("UI-Error", (string)body["errors"][0]["code"]);
        Assert.Equal("No information provided", (string)body["errors"][0]["description"]);
    }

    [Fact]
    public async Task PlansAreListedTwentyAPage()
    {
        for (var i = 0; i < 21; i++) await app.CreatePlan($"Plan{i}", i);

        // The 21 plans give page 1 twenty entries and page 2 the last one, so pages count from 1
        // and hold 20 each.
        Assert.Equal(20, (await Send(admin, HttpMethod.Get, "/api/plans?page=1")).Body["data"].Count());
        Assert.Single((await Send(admin, HttpMethod.Get, "/api/plans?page=2")).Body["data"]);
    }

    [Fact]
    public async Task ReadPlanShowsItsFeaturesOfEachKind()
    {
        var planId = await app.CreatePlan("Pro", 20);
        // One feature of each kind: Limits carries MaximumLimit and Access carries AccessLevel.
        await AddFeature(planId, "Limits", new { FeatureTitle = "Projects", Resource = "projects", MaximumLimit = 3 });
        await AddFeature(planId, "Access", new { FeatureTitle = "Reports", Resource = "reports", AccessLevel = "Full" });

        var (status, body) = await Send(admin, HttpMethod.Get, $"/api/plans/{planId}");

        Assert.Equal(200, status);
        var features = body["data"]["features"];
        // Features are told apart by featureType.name, and each kind's own field comes back on the
        // same object. Single fails if a kind appears twice or not at all.
        Assert.Equal(3, (int)features.Single(f => (string)f["featureType"]["name"] == "Limits")["maximumLimit"]);
        Assert.Equal("Full", (string)features.Single(f => (string)f["featureType"]["name"] == "Access")["accessLevel"]);
    }

    [Fact]
    public async Task ReadUnknownPlanAnswersAFailedResult()
    {
        var (status, body) = await Send(admin, HttpMethod.Get, $"/api/plans/{Guid.NewGuid()}");

        // An unknown id is not an HTTP error: the answer is 200, and the failure shows only as
        // succeeded false and null data.
        Assert.Equal(200, status);
        Assert.False((bool)body["succeeded"]);
        Assert.Equal(JTokenType.Null, body["data"].Type);
    }

    [Fact]
    public async Task PatchPlanChangesItRaisesVersionAndStampsRowNum()
    {
        var planId = await app.CreatePlan("Basic", 10);
        // Version 0 is the new plan's version, so the patch is accepted and the stored version
        // goes to 1.
        var patch = new { PlanName = "Basic+", Description = "More", MonthlyPrice = 12m, IsPublic = true, IsRecommended = true, Version = 0 };

        var (_, body) = await Send(admin, HttpMethod.Patch, $"/api/plans/{planId}", patch);

        Assert.True((bool)body["data"]);
        var plan = (await Send(admin, HttpMethod.Get, $"/api/plans/{planId}")).Body["data"];
        Assert.Equal("Basic+", (string)plan["planName"]);
        Assert.Equal(12m, (decimal)plan["monthlyPrice"]);
        Assert.Equal(1, (int)plan["version"]);
        // RowNum is not part of the answer, so it is read from the stored entity. SingleAsync
        // works because this test stored only one plan.
        using var scope = app.Services.CreateScope();
        var stored = await scope.ServiceProvider.GetRequiredService<EntityDatabaseContext>().Set<SQL.Entities.SubscriptionPlan>().SingleAsync();
        Assert.NotNull(stored.RowNum);
    }

    [Fact]
    public async Task PatchPlanWithStaleVersionChangesNothing()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Send(admin, HttpMethod.Patch, $"/api/plans/{planId}", new { PlanName = "First", MonthlyPrice = 10m, Version = 0 });

        // Version 0 is stale after the first patch lifted it to 1. The answer fails with data
        // false, and the read-back shows the first patch's name and version 1, so none of the
        // second patch was kept.
        var (_, body) = await Send(admin, HttpMethod.Patch, $"/api/plans/{planId}", new { PlanName = "Stale", MonthlyPrice = 10m, Version = 0 });

        Assert.False((bool)body["succeeded"]);
        Assert.False((bool)body["data"]);
        var plan = (await Send(admin, HttpMethod.Get, $"/api/plans/{planId}")).Body["data"];
        Assert.Equal("First", (string)plan["planName"]);
        Assert.Equal(1, (int)plan["version"]);
    }

    [Fact]
    public async Task FeatureIsStoredForTheHeaderPlanUnderItsKind()
    {
        var planId = await app.CreatePlan("Pro", 20);

        var (status, body) = await AddFeature(planId, "Limits", new { FeatureTitle = "Projects", Resource = "projects", MaximumLimit = 3 });

        Assert.Equal(200, status);
        Assert.True((bool)body["succeeded"]);
        // GET /api/plansfeature/{planId} lists one plan's features. The stored feature takes its
        // planId and its kind from the headers.
        var stored = (await Send(admin, HttpMethod.Get, $"/api/plansfeature/{planId}")).Body["data"].Single();
        Assert.Equal(planId, (Guid)stored["planId"]);
        Assert.Equal("Limits", (string)stored["featureType"]["name"]);
        Assert.Equal(3, (int)stored["maximumLimit"]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Unknown")]
    public async Task FeatureWithoutAKnownTypeIsRefused(string featureType)
    {
        var planId = await app.CreatePlan("Pro", 20);
        // With null the featureType header is left out; with Unknown it names no kind. planId is
        // sent either way, and besides the 400 nothing may be stored.
        var headers = featureType == null ? new[] { ("planId", planId.ToString()) } : new[] { ("featureType", featureType), ("planId", planId.ToString()) };

        var (status, _) = await Send(admin, HttpMethod.Post, "/api/plansfeature", new { FeatureTitle = "X", Resource = "x" }, headers);

        Assert.Equal(400, status);
        Assert.Empty((await Send(admin, HttpMethod.Get, $"/api/plansfeature/{planId}")).Body["data"]);
    }

    [Fact]
    public async Task FeaturesAreListedByResource()
    {
        var planId = await app.CreatePlan("Pro", 20);
        await AddFeature(planId, "Access", new { FeatureTitle = "Z", Resource = "zeta", AccessLevel = "Full" });
        await AddFeature(planId, "Limits", new { FeatureTitle = "A", Resource = "alpha", MaximumLimit = 1 });

        var features = (await Send(admin, HttpMethod.Get, $"/api/plansfeature/{planId}")).Body["data"];

        // Zeta was added first, yet alpha is listed first, so the list is ordered by resource and
        // not by insertion. Index 1 is therefore the Access feature.
        Assert.Equal(new[] { "alpha", "zeta" }, features.Select(f => (string)f["resource"]));
        Assert.Equal("Full", (string)features[1]["accessLevel"]);
    }

    [Fact]
    public async Task PatchFeatureUpdatesItsFieldsWithTheCurrentVersion()
    {
        var planId = await app.CreatePlan("Pro", 20);
        // POST /api/plansfeature answers the stored feature as an object in data, so its id is
        // read from data.id.
        var id = (Guid)(await AddFeature(planId, "Limits", new { FeatureTitle = "Projects", Resource = "projects", MaximumLimit = 3 })).Body["data"]["id"];
        (string, string)[] headers = [("featureType", "Limits"), ("planId", planId.ToString())];

        // Both patches send version 0. The first matches and lifts the version to 1, which makes
        // the second stale, and the final read shows the limit still at 10.
        var (_, body) = await Send(admin, HttpMethod.Patch, $"/api/plansfeature/{id}", new { FeatureTitle = "Projects+", Resource = "projects", MaximumLimit = 10, Version = 0 }, headers);
        var (_, stale) = await Send(admin, HttpMethod.Patch, $"/api/plansfeature/{id}", new { FeatureTitle = "Stale", Resource = "projects", MaximumLimit = 99, Version = 0 }, headers);

        // The feature patch answers the updated feature in data, whereas the plan patch answers a
        // bool.
        Assert.Equal(10, (int)body["data"]["maximumLimit"]);
        Assert.Equal("Projects+", (string)body["data"]["featureTitle"]);
        Assert.Equal(1, (int)body["data"]["version"]);
        Assert.False((bool)stale["succeeded"]);
        Assert.Equal(10, (int)(await Send(admin, HttpMethod.Get, $"/api/plansfeature/{planId}")).Body["data"].Single()["maximumLimit"]);
    }

    [Fact]
    public async Task DeletedFeatureIsGoneFromTheList()
    {
        var planId = await app.CreatePlan("Pro", 20);
        var id = (Guid)(await AddFeature(planId, "Access", new { FeatureTitle = "Reports", Resource = "reports", AccessLevel = "Full" })).Body["data"]["id"];

        var (_, body) = await Send(admin, HttpMethod.Delete, $"/api/plansfeature/{id}");

        Assert.True((bool)body["data"]);
        Assert.Empty((await Send(admin, HttpMethod.Get, $"/api/plansfeature/{planId}")).Body["data"]);
    }

    [Fact]
    public async Task CallersWhoAreNotAdminsAreRefused()
    {
        var planId = await app.CreatePlan("Pro", 20);
        // Two non-admin callers: one with no user, and one signed in with only the User role.
        foreach (var client in new[] { app.Client(user: null), app.Client("bob", "User") })
        {
            // Every route answers 401 except reading one plan, where these callers get 400.
            Assert.Equal(401, (await Send(client, HttpMethod.Get, "/api/plans")).Status);
            Assert.Equal(400, (await Send(client, HttpMethod.Get, $"/api/plans/{planId}")).Status);
            Assert.Equal(401, (await Send(client, HttpMethod.Post, "/api/plans", Basic)).Status);
            Assert.Equal(401, (await Send(client, HttpMethod.Patch, $"/api/plans/{planId}", Basic)).Status);
            Assert.Equal(401, (await Send(client, HttpMethod.Get, $"/api/plansfeature/{planId}")).Status);
            Assert.Equal(401, (await Send(client, HttpMethod.Post, "/api/plansfeature", Basic, ("featureType", "Access"))).Status);
            Assert.Equal(401, (await Send(client, HttpMethod.Delete, $"/api/plansfeature/{planId}")).Status);
        }
        // The admin still sees only the plan made at the start, so the refused POST stored no
        // plan.
        Assert.Single((await Send(admin, HttpMethod.Get, "/api/plans")).Body["data"]);
    }
}

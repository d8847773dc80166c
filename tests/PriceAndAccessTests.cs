/*
 * Unit tests of ContractPriceCalculation on contracts built in memory, and tests of
 * FeatureService.VerifyAccess. The access tests use one plan, created through the API, with an
 * Access feature on reports and a Limits feature on projects with a maximum of 3. Each price case
 * pins a worked number: yearly is twelve months less ten percent, a plan change charges the new
 * price less the unused credit but never below zero, and the account balance is the unused share
 * of the current term.
 */
using LANBERO.Subscriptions.Plans.Contexts;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.Providers.Helpers;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using static LANBERO.Subscriptions.Plans.Tests.TestApp;

namespace LANBERO.Subscriptions.Plans.Tests;

public class PriceTests
{
    /// <summary>
    /// A contract whose only term is also its current term. Both share the plan, fee and billing
    /// type, and renewal falls at the term's end.
    /// </summary>
    private static Contract WithTerm(Guid planId, decimal fee, BillingTypeId billingType, DateTimeOffset start, DateTimeOffset end)
    {
        var term = new ContractTerm { PlanId = planId, SubscriptionFee = fee, BillingTypeId = billingType, StartDate = start, EndDate = end };
        return new Contract { PlanId = planId, SubscriptionFee = fee, BillingTypeId = billingType, NextRenewDate = end, ContractTerms = [term], CurrentTerm = term };
    }

    [Fact]
    public void YearlyPriceIsTwelveMonthsLessTenPercent()
    {
        // Yearly at 10 a month: 10 × 12 = 120, less 10% = 108.
        Assert.Equal(108m, ContractPriceCalculation.CalculateBillDue(Guid.NewGuid(), 10m, BillingTypeId.Yearly).Price);
        Assert.Equal(10m, ContractPriceCalculation.CalculateBillDue(Guid.NewGuid(), 10m, BillingTypeId.Monthly).Price);
    }

    [Fact]
    public void PlanChangeChargesTheDifferenceNeverBelowZero()
    {
        var now = DateTimeOffset.UtcNow;
        var contract = WithTerm(Guid.NewGuid(), 10m, BillingTypeId.Monthly, now, now.AddMonths(1));

        // The term starts now and ends in a month, so the credit is the 10 fee. A plan at 30 costs
        // 30 − 10 = 20; a plan at 5 gives −5, which is raised to 0.
        Assert.Equal(20m, ContractPriceCalculation.CalculateBillDue(Guid.NewGuid(), 30m, BillingTypeId.Monthly, contract).Price);
        Assert.Equal(0m, ContractPriceCalculation.CalculateBillDue(Guid.NewGuid(), 5m, BillingTypeId.Monthly, contract).Price);
        // The same plan and cycle costs 0; the same plan moved to yearly costs 108 − 10 = 98.
        Assert.Equal(0m, ContractPriceCalculation.CalculateBillDue(contract.PlanId, 10m, BillingTypeId.Monthly, contract).Price);
        Assert.Equal(98m, ContractPriceCalculation.CalculateBillDue(contract.PlanId, 10m, BillingTypeId.Yearly, contract).Price);
    }

    [Fact]
    public void ContractAccountIsTheUnusedShareOfTheCurrentTerm()
    {
        var now = DateTimeOffset.UtcNow;

        // A yearly term is priced 108 over 100 days with 50 left: 108 × 50 / 100 = 54. A term that
        // ended 10 days ago, a contract without terms, and null all give 0.
        Assert.Equal(54m, ContractPriceCalculation.GetContractAccount(WithTerm(Guid.NewGuid(), 10m, BillingTypeId.Yearly, now.AddDays(-50), now.AddDays(50))).Balance);
        Assert.Equal(0m, ContractPriceCalculation.GetContractAccount(WithTerm(Guid.NewGuid(), 10m, BillingTypeId.Monthly, now.AddDays(-40), now.AddDays(-10))).Balance);
        Assert.Equal(0m, ContractPriceCalculation.GetContractAccount(new Contract()).Balance);
        Assert.Equal(0m, ContractPriceCalculation.GetContractAccount(null).Balance);
    }

    [Fact]
    public void ConvertToCents()
    {
        Assert.Equal(1050, ContractPriceCalculation.ConvertToCents(10.5m));
        Assert.Equal(10800, ContractPriceCalculation.ConvertToCents(108m));
        Assert.Equal(0, ContractPriceCalculation.ConvertToCents(0m));
    }
}

public class FeatureAccessTests : IDisposable
{
    private readonly TestApp app = new();
    /// <summary>
    /// Stays empty until the first Verify call, which creates the plan and both features once per
    /// test.
    /// </summary>
    private Guid planId;

    public void Dispose() => app.Dispose();

    private async Task<bool> Verify(ResourceLeaseContext context)
    {
        if (planId == Guid.Empty)
        {
            planId = await app.CreatePlan("Pro", 20);
            var admin = app.Admin();
            await Send(admin, HttpMethod.Post, "/api/plansfeature", new { FeatureTitle = "Reports", Resource = "reports", AccessLevel = "Full" }, ("featureType", "Access"), ("planId", planId.ToString()));
            await Send(admin, HttpMethod.Post, "/api/plansfeature", new { FeatureTitle = "Projects", Resource = "projects", MaximumLimit = 3 }, ("featureType", "Limits"), ("planId", planId.ToString()));
        }
        // A null context is passed on as it is, so the last test can check that VerifyAccess
        // refuses it.
        if (context != null) context.PlanId = planId;
        return await app.Run<FeatureService, bool>(s => s.VerifyAccess(context));
    }

    [Fact]
    public async Task AccessFeatureGrantsAccess()
    {
        Assert.True(await Verify(new ResourceLeaseContext { Resource = "reports" }));
    }

    [Fact]
    public async Task LimitsFeatureGrantsAccessWhileTheCountIsUnderTheMaximum()
    {
        // With a maximum of 3, count 2 passes and count 3 does not. A plain ResourceLeaseContext
        // has no count and is refused on a Limits resource.
        Assert.True(await Verify(new ResourceLimitLeaseContext { Resource = "projects", CurrentCount = 2 }));
        Assert.False(await Verify(new ResourceLimitLeaseContext { Resource = "projects", CurrentCount = 3 }));
        Assert.False(await Verify(new ResourceLeaseContext { Resource = "projects" }));
    }

    [Fact]
    public async Task UnknownResourceOrNoContextIsRefused()
    {
        Assert.False(await Verify(new ResourceLeaseContext { Resource = "unknown" }));
        Assert.False(await Verify(null));
    }
}

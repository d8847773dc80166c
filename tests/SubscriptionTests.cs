/*
 * Tests of the subscription flow. Orders are placed through ContractPurchaseService and paid
 * through the provider route /payments/sessions/{id}/complete. The tests also cover the
 * /api/contract and /api/invoice routes, and the contract provider's cancel, restore and
 * undo-change paths. Services run through app.Run, and Stored reads rows back from a new context,
 * so it sees only what was saved. An order's ContractId is also its payment session id, and
 * completing that session turns the order into an active contract with one term.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using DataContext.EF.Library;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.Providers.Services;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;
using ServiceUtility.Models;
using static LANBERO.Subscriptions.Plans.Tests.TestApp;

namespace LANBERO.Subscriptions.Plans.Tests;

public class SubscriptionTests : IDisposable
{
    private readonly TestApp app = new();

    public void Dispose() => app.Dispose();

    /// <summary>
    /// current is the contract being replaced; it is null for a first subscription.
    /// </summary>
    private Task<PaymentSessionViewModel> PlaceOrder(Guid planId, BillingTypeId billingType, Contract current = null)
        => app.Run<ContractPurchaseService, PaymentSessionViewModel>(s => s.PlaceOrder(planId, billingType, current));

    /// <summary>
    /// The contract that BillingServiceProvider.GetForUpdate finds, or null. It finds none once the
    /// contract is pending cancellation, as the provider cancel test shows.
    /// </summary>
    private Task<Contract> Current() => app.Run<BillingServiceProvider, Contract>(async s => (await s.GetForUpdate()).Data);

    // Calls a service with a contract that one of BillingServiceProvider's getters found in the same scope.
    private Task<TResult> With<TService, TResult>(Func<BillingServiceProvider, Task<ServiceResult<Contract>>> find, Func<TService, Contract, Task<TResult>> call)
        => app.Run<IServiceProvider, TResult>(async sp => await call(sp.GetRequiredService<TService>(), (await find(sp.GetRequiredService<BillingServiceProvider>())).Data));

    /// <summary>
    /// Places an order and completes its session over HTTP with the order's ContractId, which the
    /// stored contract later carries too.
    /// </summary>
    private async Task<string> Subscribe(Guid planId, BillingTypeId billingType = BillingTypeId.Monthly)
    {
        var order = await PlaceOrder(planId, billingType);
        Assert.Equal(200, (await Send(app.Client(), HttpMethod.Post, $"/payments/sessions/{order.ContractId}/complete")).Status);
        return order.ContractId;
    }

    /// <summary>
    /// Reads every row of T from a new scope; include adds navigations, as it does for a contract's
    /// balances.
    /// </summary>
    private async Task<List<T>> Stored<T>(Func<IQueryable<T>, IQueryable<T>> include = null) where T : class
    {
        using var scope = app.Services.CreateScope();
        var set = scope.ServiceProvider.GetRequiredService<EntityDatabaseContext>().Set<T>();
        return await (include?.Invoke(set) ?? set).ToListAsync();
    }

    [Fact]
    public async Task SignedInUserSubscribesToAPlan()
    {
        var planId = await app.CreatePlan("Basic", 10);

        // With BillingTypeId 2, the test expects renewal one year after the start.
        var (status, body) = await Send(app.Client(), HttpMethod.Post, "/api/contract", new { PlanId = planId, BillingTypeId = 2, SubscriptionFee = 10m });

        Assert.Equal(200, status);
        Assert.True((bool)body["succeeded"]);
        var contract = (await Stored<Contract>()).Single();
        Assert.Equal(contract.Id, (Guid)body["data"]);
        Assert.StartsWith("PLN", contract.ContractId);
        // Posting a contract leaves it waiting for payment; only completing a session makes a
        // contract Active.
        Assert.Equal(ContractStatusId.PaymentRequired, contract.ContractStatusId);
        Assert.True(DateTimeOffset.UtcNow - contract.StartDate.Value < TimeSpan.FromMinutes(1));
        Assert.Equal(contract.StartDate.Value.AddYears(1), contract.NextRenewDate);
    }

    [Fact]
    public async Task SubscribeRefusesANullBodyAndCallersNotSignedIn()
    {
        var (status, body) = await Send(app.Client(), HttpMethod.Post, "/api/contract", "null");
        Assert.Equal(400, status);
        Assert.Equal("No information provided", (string)body["errors"][0]["description"]);

        Assert.Equal(401, (await Send(app.Client(user: null), HttpMethod.Post, "/api/contract", new { BillingTypeId = 1 })).Status);
        Assert.Empty(await Stored<Contract>());
    }

    [Fact]
    public async Task AddContractWorksOutThePriceDue()
    {
        var planId = await app.CreatePlan("Basic", 10);
        var model = new ContractViewModel { PlanId = planId, BillingTypeId = BillingTypeId.Yearly, SubscriptionFee = 10m, StartDate = DateTimeOffset.UtcNow, NextRenewDate = DateTimeOffset.UtcNow.AddYears(1) };

        // AddContract answers the payment session directly. At 10 a month on yearly billing it
        // charges 108, and the stored contract carries the session's ContractId.
        var result = await app.Run<IContractServiceProvider, ServiceResult<PaymentSessionViewModel>>(s => s.AddContract(model));

        Assert.True(result.Succeeded);
        Assert.Equal(108m, result.Data.PriceToCharge);
        Assert.Equal(result.Data.ContractId, (await Stored<Contract>()).Single().ContractId);
    }

    [Fact]
    public async Task AdminListsContractsNewestFirstWithPlanAndCurrentTerm()
    {
        var basic = await app.CreatePlan("Basic", 10);
        await Subscribe(basic);
        // A second contract is posted but never paid, so it has no current term.
        await Send(app.Client(), HttpMethod.Post, "/api/contract", new { PlanId = basic, BillingTypeId = 1, SubscriptionFee = 10m });

        var (status, body) = await Send(app.Admin(), HttpMethod.Get, "/api/contract?page=1");

        Assert.Equal(200, status);
        var contracts = body["data"];
        Assert.Equal(2, contracts.Count());
        // Newest first: the unpaid contract comes first, with a null current term but its plan
        // included. The paid one comes second, Active, with its current term's plan included.
        Assert.Equal(JTokenType.Null, contracts[0]["currentTerm"].Type);
        Assert.Equal("Basic", (string)contracts[0]["plan"]["planName"]);
        Assert.Equal((int)ContractStatusId.Active, (int)contracts[1]["contractStatusId"]);
        Assert.Equal("Basic", (string)contracts[1]["currentTerm"]["plan"]["planName"]);
        // The default client is not admin and gets 401 on the list.
        Assert.Equal(401, (await Send(app.Client(), HttpMethod.Get, "/api/contract")).Status);
    }

    [Fact]
    public async Task AdminReadsOneContract()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Subscribe(planId);
        var contract = (await Stored<Contract>()).Single();

        // The contract is read by its Guid Id, not by its PLN code. The default client gets 400
        // here, not 401.
        var (status, body) = await Send(app.Admin(), HttpMethod.Get, $"/api/contract/{contract.Id}");

        Assert.Equal(200, status);
        Assert.Equal(contract.ContractId, (await Stored<Contract>()).Single(c => c.Id == (Guid)body["data"]["id"]).ContractId);
        Assert.Equal(planId, (Guid)body["data"]["planId"]);
        Assert.Equal(400, (await Send(app.Client(), HttpMethod.Get, $"/api/contract/{contract.Id}")).Status);
    }

    [Fact]
    public async Task InvoicesListTheCompletedOrders()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Subscribe(planId);
        // A second order is placed but never paid. Only the completed one is listed, at the
        // monthly 10 and with status Paid.
        await PlaceOrder(planId, BillingTypeId.Yearly);

        var (status, body) = await Send(app.Client(), HttpMethod.Get, "/api/invoice");

        Assert.Equal(200, status);
        var invoice = body["data"].Single();
        Assert.Equal("Basic", (string)invoice["planTitle"]);
        Assert.Equal(10m, (decimal)invoice["invoiceAmount"]);
        Assert.Equal("Paid", (string)invoice["status"]);
        var one = (await Send(app.Client(), HttpMethod.Get, $"/api/invoice/{invoice["id"]}")).Body["data"];
        Assert.Equal((string)invoice["contractId"], (string)one["contractId"]);
        Assert.Equal(401, (await Send(app.Client(user: null), HttpMethod.Get, "/api/invoice")).Status);
    }

    [Fact]
    public async Task SessionDetailsAnswerTheAmountInCents()
    {
        var planId = await app.CreatePlan("Basic", 10);
        var order = await PlaceOrder(planId, BillingTypeId.Yearly);

        var (status, body) = await Send(app.Client(), HttpMethod.Get, $"/payments/sessions/{order.ContractId}");

        Assert.Equal(200, status);
        // Yearly at 10 a month is 108, which the session shows as 10800 cents.
        Assert.Equal(10800, (long)body["amount"]);
    }

    [Fact]
    public async Task CompletedPaymentCreatesAnActiveContractForTheOrder()
    {
        var planId = await app.CreatePlan("Basic", 10);

        var sessionId = await Subscribe(planId);

        // Exactly one order, one contract and one term exist after completion, so Single on each
        // reads the rows this payment made.
        var order = (await Stored<ContractOrder>()).Single();
        var contract = (await Stored<Contract>()).Single();
        var term = (await Stored<ContractTerm>()).Single();
        Assert.Equal(ContractStatusId.PaymentMade, order.StatusId);
        Assert.NotNull(order.CompletedDate);
        Assert.Equal(contract.Id, order.OrderContractId);
        Assert.Equal(sessionId, contract.ContractId);
        Assert.Equal(ContractStatusId.Active, contract.ContractStatusId);
        Assert.True(contract.AutoRenew);
        Assert.Equal(contract.Id, term.ContractId);
        Assert.Equal(contract.NextRenewDate, term.EndDate);
    }

    [Fact]
    public async Task PlanChangeCreditsTheCurrentTermAndEndsIt()
    {
        var basic = await app.CreatePlan("Basic", 10);
        var pro = await app.CreatePlan("Pro", 30);
        await Subscribe(basic);
        var old = await Current();

        // Basic was paid for a month just now, so almost all of it is unused. The credit falls
        // between 9.9 and 10, which allows for the time the test takes, and Pro costs 30 less that
        // credit.
        var change = await PlaceOrder(pro, BillingTypeId.Monthly, old);
        var order = await app.Run<ContractPurchaseService, ContractOrder>(s => s.GetOrder(change.ContractId));
        Assert.InRange(order.AvailableCredit, 9.9m, 10m);
        Assert.Equal(30m - order.AvailableCredit, order.AmountToPay);
        await Send(app.Client(), HttpMethod.Post, $"/payments/sessions/{change.ContractId}/complete");

        var contracts = await Stored<Contract>();
        var ended = contracts.Single(c => c.Id == old.Id);
        // Once the change is paid, the old contract no longer renews and its term is cut short
        // before its renewal date. A balance of the same credit is booked against it and can be
        // reached through contractBalances, and the current contract is now the Pro one.
        Assert.False(ended.AutoRenew);
        Assert.Equal(ContractStatusId.Active, contracts.Single(c => c.Id != old.Id).ContractStatusId);
        Assert.True((await Stored<ContractTerm>()).Single(t => t.ContractId == old.Id).EndDate < ended.NextRenewDate);
        var balance = (await Stored<ContractBalance>()).Single();
        Assert.Equal(old.Id, balance.ContractId);
        Assert.Equal(order.AvailableCredit, balance.Amount);
        Assert.Equal(balance.Id, (await Stored<Contract>(q => q.Include(c => c.contractBalances))).Single(c => c.Id == old.Id).contractBalances.Single().Id);
        Assert.Equal(pro, (await Current()).PlanId);
    }

    [Fact]
    public async Task OrderForTheSamePlanAndCycleCostsNothing()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Subscribe(planId);

        // The same plan and cycle costs 0. Moving the same plan to yearly costs 108 less a credit
        // of at most 10, so more than 0.
        var same = await PlaceOrder(planId, BillingTypeId.Monthly, await Current());
        var yearly = await PlaceOrder(planId, BillingTypeId.Yearly, await Current());

        var orders = await Stored<ContractOrder>();
        Assert.Equal(0m, orders.Single(o => o.ContractId == same.ContractId).AmountToPay);
        Assert.True(orders.Single(o => o.ContractId == yearly.ContractId).AmountToPay > 0);
    }

    [Fact]
    public async Task PlaceOrderForAnUnknownPlanThrows()
    {
        // ThrowsAsync matches the exact type, so the unknown plan must raise a plain Exception,
        // and no order may be stored.
        await Assert.ThrowsAsync<Exception>(() => PlaceOrder(Guid.NewGuid(), BillingTypeId.Monthly));
        Assert.Empty(await Stored<ContractOrder>());
    }

    [Fact]
    public async Task CalculatePriceAnswersTheOrdersMonthlyCharge()
    {
        var planId = await app.CreatePlan("Basic", 10);
        var order = await PlaceOrder(planId, BillingTypeId.Yearly);

        // CalculatePrice answers the plan's monthly charge: 10, even for a yearly order. An
        // unknown code throws.
        Assert.Equal(10m, await app.Run<ContractPurchaseService, decimal>(s => s.CalculatePrice(order.ContractId)));
        await Assert.ThrowsAsync<Exception>(() => app.Run<ContractPurchaseService, decimal>(s => s.CalculatePrice("PLN-NONE")));
    }

    [Fact]
    public async Task PurchaseServiceCancelsAndRestoresRenewal()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Subscribe(planId);

        // With finds and changes the contract in the same scope. Cancelling turns auto-renew off,
        // restoring turns it back on, and no term is added.
        var cancelled = await With<ContractPurchaseService, ServiceResult<bool>>(b => b.GetForUpdate(), (s, contract) => s.CancelContract(contract));
        Assert.True(cancelled.Data);
        Assert.False((await Current()).AutoRenew);

        var restored = await With<ContractPurchaseService, ServiceResult<bool>>(b => b.GetForUpdate(), (s, contract) => s.RestoreContract(contract));
        Assert.True(restored.Data);
        Assert.True((await Current()).AutoRenew);
        Assert.Single(await Stored<ContractTerm>());
    }

    [Fact]
    public async Task PurchaseServiceDoesNotRestoreExpiredOrLapsedContracts()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Subscribe(planId);
        var expired = await Current();
        // The status and date are set only on the objects in hand and are not saved by the test.
        // Restoring fails for an Expired status, a past renewal date, or no contract.
        expired.ContractStatusId = ContractStatusId.Expired;
        var lapsed = await Current();
        lapsed.NextRenewDate = DateTimeOffset.UtcNow.AddDays(-1);

        foreach (var contract in new[] { expired, lapsed, null })
        {
            Assert.False((await app.Run<ContractPurchaseService, ServiceResult<bool>>(s => s.RestoreContract(contract))).Succeeded);
        }
    }

    [Fact]
    public async Task ProviderCancelsRestoresAndFetchesTheContract()
    {
        var planId = await app.CreatePlan("Basic", 10);
        await Subscribe(planId);

        // The provider's cancel takes the contract's current version. Afterwards FetchContract
        // shows PendingCancellation, and Current finds no contract.
        var cancel = await With<ContractServiceProviderBase<Contract>, ServiceResult<bool>>(b => b.GetForCancelling(),
            (s, contract) => s.CancelContract(new ContractViewModel { Version = contract.Version }, contract));
        Assert.True(cancel.Data);
        var fetched = await app.Run<ContractServiceProviderBase<Contract>, ServiceResult<ContractViewModel>>(async s => await s.FetchContract((await Stored<Contract>()).Single().Id));
        Assert.Equal(ContractStatusId.PendingCancellation, fetched.Data.ContractStatusId);
        Assert.Null(await Current());

        // GetForRestore finds the pending contract. Restoring makes it Active and auto-renewing
        // again, with a current term.
        var restore = await With<ContractServiceProviderBase<Contract>, ServiceResult<bool>>(b => b.GetForRestore(),
            (s, contract) => s.RestoreContract(new ContractViewModel { Version = contract.Version, BillingTypeId = contract.BillingTypeId }, contract));
        Assert.True(restore.Data);
        var active = await Current();
        Assert.Equal(ContractStatusId.Active, active.ContractStatusId);
        Assert.True(active.AutoRenew);
        Assert.NotNull(active.CurrentTerm);
    }

    [Fact]
    public async Task ProviderRestoreAddsATermWhereThereIsNone()
    {
        var planId = await app.CreatePlan("Basic", 10);
        // A contract that was posted but never paid has no term; restoring it creates one that
        // ends at the renewal date.
        await Send(app.Client(), HttpMethod.Post, "/api/contract", new { PlanId = planId, BillingTypeId = 1, SubscriptionFee = 10m });

        var restore = await With<ContractServiceProviderBase<Contract>, ServiceResult<bool>>(b => b.Get(),
            (s, contract) => s.RestoreContract(new ContractViewModel { Version = contract.Version, BillingTypeId = contract.BillingTypeId }, contract));

        Assert.True(restore.Data);
        var active = await Current();
        Assert.Equal(ContractStatusId.Active, active.ContractStatusId);
        Assert.Equal(active.NextRenewDate, active.CurrentTerm.EndDate);
    }

    [Fact]
    public async Task ProviderCancelContractChangesPutsTheCurrentTermsPlanBack()
    {
        var basic = await app.CreatePlan("Basic", 10);
        var pro = await app.CreatePlan("Pro", 30);
        await Subscribe(basic);
        // The patch moves only PlanId to Pro, while the current term still names Basic.
        var change = new Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<Contract>();
        change.Replace(x => x.PlanId, pro);
        Assert.True((await With<ContractService, ServiceResult<bool>>(b => b.GetForUpdate(), (s, contract) => s.PatchAsync(contract, change))).Data);
        Assert.Equal(pro, (await Current()).PlanId);

        // Undoing the change puts back the current term's plan, Basic, and leaves the contract
        // with its single term.
        var result = await With<ContractServiceProviderBase<Contract>, ServiceResult<bool>>(b => b.Get(),
            (s, contract) => s.CancelContractChanges(new ContractViewModel { Version = contract.Version }, contract));

        Assert.True(result.Data);
        var contract = await Current();
        Assert.Equal(basic, contract.PlanId);
        Assert.Single(contract.ContractTerms);
    }
}

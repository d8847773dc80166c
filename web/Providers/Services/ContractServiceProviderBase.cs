/*
 * Turns contract view models into stored contracts and moves existing contracts between states by
 * building JSON Patch documents that a ContractServiceBase applies. Subclasses supply HandleAdd
 * and HandleUpdate for type-specific adjustments, and AddContract calls HandleAdd just before the
 * record is created. Each state change in this class includes a test on Version, so a patch built
 * from a stale model fails instead of overwriting newer data. RestoreContract alone opens a
 * transaction, may also create a ContractTerm through ContractTermService, and commits only after
 * its patch succeeds.
 */
using DataContext.Shared.Library.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.Providers.Helpers;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;
using Utilities;

namespace LANBERO.Subscriptions.Plans.Providers.Services;

/// <summary>
/// The mapper returns a plain Contract, so AddContract casts it to T before creating it, which
/// requires the mapped object to be a T.
/// </summary>
public abstract class ContractServiceProviderBase<T> 
    where T : Contract
{
    private readonly ContractServiceBase<T> contractService;
    private readonly ContractTermService contractTermService;
    private readonly IContractViewModelMapper contractViewModelMapper;

    public ContractServiceProviderBase(
        ContractServiceBase<T> contractService,
        ContractTermService contractTermService,
        IContractViewModelMapper contractViewModelMapper
    )
    {
        this.contractService = contractService ?? throw new ArgumentNullException(nameof(contractService));
        this.contractTermService = contractTermService ?? throw new ArgumentNullException(nameof(contractTermService));
        this.contractViewModelMapper = contractViewModelMapper ?? throw new ArgumentNullException(nameof(contractViewModelMapper));
    }

    /// <summary>
    /// A new contract always starts at PaymentRequired with a generated ID. The caller gets that ID
    /// and the price to charge so it can start payment. Data is filled in even when creation fails,
    /// while Succeeded and Errors come from the create result.
    /// </summary>
    public async Task<ServiceResult<PaymentSessionViewModel>> AddContract(ContractViewModel model)
    {
        ServiceResult<PaymentSessionViewModel> serviceResult = new ServiceResult<PaymentSessionViewModel>
        {
            Data = new PaymentSessionViewModel()
        };

        Contract contract = contractViewModelMapper.Map(model);

        contract.ContractId = CodeGeneratorUtility.GetCode("PLN", 14);

        contract.ContractStatusId = ContractStatusId.PaymentRequired;
        // The price comes from the model's plan, fee and billing type plus the mapped contract,
        // and only its Price is returned.
        var priceData = ContractPriceCalculation.CalculateBillDue(model.PlanId, model.SubscriptionFee, model.BillingTypeId, contract);

        HandleAdd(contract);
        var createResponse = await contractService.CreateAsync((T)contract);

        serviceResult.Data.ContractId = contract.ContractId;
        serviceResult.Data.PriceToCharge = priceData.Price;

        serviceResult.Succeeded = createResponse.Succeeded;
        serviceResult.Errors = createResponse.Errors;

        return serviceResult;
    }

    protected abstract void HandleAdd(Contract contract);

    protected abstract void HandleUpdate(Contract contract);

    /// <summary>
    /// There are three cases. With no current term, a term from StartDate to NextRenewDate is
    /// built, so both must have values or Value throws. With a current term and PaymentRequired
    /// status, the current term is closed now and a new one runs from now to NextRenewDate. With a
    /// current term and any other status, only the status fields are patched.
    /// </summary>
    public async Task<ServiceResult<bool>> RestoreContract(ContractViewModel model, T contract)
    {
        ServiceResult<bool> serviceResult = new ServiceResult<bool>();

        JsonPatchDocument<T> patch = new JsonPatchDocument<T>();

        var transaction = await contractService.GetTransaction();

        // The current term is attached to the contract's term list so the patched contract carries
        // it. The ContractTerms[0] path below addresses whichever term is first in that list.
        if (contract.CurrentTerm != null) contract.ContractTerms.Add(contract.CurrentTerm);
        if(contract.CurrentTerm == null)
        {
            contract.ContractTerms.Add(new ContractTerm
            {
                Contract = contract,
                PlanId = contract.PlanId,
                SubscriptionFee = contract.SubscriptionFee,
                StartDate = contract.StartDate.Value,
                EndDate = contract.NextRenewDate.Value,
                BillingTypeId = model.BillingTypeId,
            });
        }
        else if(contract.ContractStatusId == ContractStatusId.PaymentRequired)
        {
            ServiceResult<Guid> addChangeResponse = new ServiceResult<Guid>();
            DateTimeOffset now = DateTimeOffset.UtcNow;
            
            ContractTerm term = new ContractTerm
            {
                Contract = contract,
                PlanId = contract.PlanId,
                SubscriptionFee = contract.SubscriptionFee,
                StartDate = now,
                EndDate = contract.NextRenewDate.Value,
                BillingTypeId = model.BillingTypeId,
            };

            // The first listed term ends at the same instant the new one starts, so the terms do
            // not overlap. For example, if now is 10:00, the old term ends at 10:00 and the new
            // one runs from 10:00 to NextRenewDate.
            patch.Replace(x => x.ContractTerms[0].EndDate, now);

            addChangeResponse = await contractTermService.CreateAsync(term);

            // On failure the errors are copied and then an exception is thrown, so the caller
            // never receives serviceResult and the transaction is not committed.
            if (!addChangeResponse.Succeeded)
            {
                serviceResult.Succeeded = addChangeResponse.Succeeded;
                serviceResult.Errors = addChangeResponse.Errors;

                throw new Exception("Unable to add new contract term");
            }
        }

        patch.Replace(x => x.ContractStatusId, ContractStatusId.Active);
        patch.Replace(x => x.AutoRenew, true);
        // Under JSON Patch test semantics, the whole patch fails if the stored Version differs
        // from the model's.
        patch.Test(x => x.Version, model.Version);

        var patchResponse = await contractService.PatchAsync(contract, patch);

        serviceResult = patchResponse;

        // If the patch fails, the transaction is left uncommitted.
        if(serviceResult.Succeeded)
        {
            await transaction.CommitAsync();
        }

        return serviceResult;
    }

    /// <summary>
    /// Reverts the plan, billing type and fee to those of the current term and reactivates the
    /// contract with auto-renew on. CurrentTerm must not be null because it is dereferenced.
    /// </summary>
    public async Task<ServiceResult<bool>> CancelContractChanges(ContractViewModel model, T contract)
    {
        JsonPatchDocument<T> patch = new JsonPatchDocument<T>();

        contract.ContractTerms.Add(contract.CurrentTerm);

        patch.Replace(x => x.PlanId, contract.CurrentTerm.PlanId);
        patch.Replace(x => x.BillingTypeId, contract.CurrentTerm.BillingTypeId);
        patch.Replace(x => x.SubscriptionFee, contract.CurrentTerm.SubscriptionFee);
        patch.Replace(x => x.ContractStatusId, ContractStatusId.Active);
        patch.Replace(x => x.AutoRenew, true);
        patch.Test(x => x.Version, model.Version);

        var patchResponse = await contractService.PatchAsync(contract, patch);

        return patchResponse;
    }

    /// <summary>
    /// Does not end the contract at once. It marks the contract PendingCancellation and turns
    /// auto-renew off, leaving the terms untouched.
    /// </summary>
    public async Task<ServiceResult<bool>> CancelContract(ContractViewModel model, T contract)
    {
        JsonPatchDocument<T> patch = new JsonPatchDocument<T>();

        contract.ContractTerms.Add(contract.CurrentTerm);

        patch.Replace(x => x.ContractStatusId, ContractStatusId.PendingCancellation);
        patch.Replace(x => x.AutoRenew, false);
        patch.Test(x => x.Version, model.Version);

        var patchResponse = await contractService.PatchAsync(contract, patch);

        return patchResponse;
    }

    /// <summary>
    /// Looks up the contract by Id and converts the lookup result by passing the mapper's Map to
    /// CloneFrom.
    /// </summary>
    public async Task<ServiceResult<ContractViewModel>> FetchContract(Guid id)
    {
        var response = await contractService.GetAsync(x => x.Id == id);

        return response.CloneFrom(contractViewModelMapper.Map);
    }
}

/*
 * Specializes ContractServiceProviderBase for Contract, handing it the contract service, term
 * service and view-model mapper, and keeps its own null-checked references to them. The base's add
 * and update hooks are overridden with empty bodies, so this class adds no Contract-specific step
 * to either.
 */
using LANBERO.Subscriptions.Plans.Services;
using ServiceUtility.Models;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using System;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Helpers;

namespace LANBERO.Subscriptions.Plans.Providers.Services;

public class ContractServiceProvider : ContractServiceProviderBase<Contract>, IContractServiceProvider
{
    private readonly ContractService contractService;
    private readonly ContractTermService contractTermService;
    private readonly IContractViewModelMapper contractViewModelMapper;




    /// <summary>
    /// The base constructor receives the raw arguments before the null checks below run.
    /// </summary>
    public ContractServiceProvider(
        ContractService contractService,
        ContractTermService contractTermService,
        IContractViewModelMapper contractViewModelMapper
    )
        :base(contractService, contractTermService, contractViewModelMapper)
    {
        this.contractService = contractService ?? throw new ArgumentNullException(nameof(contractService));
        this.contractTermService = contractTermService ?? throw new ArgumentNullException(nameof(contractTermService));
        this.contractViewModelMapper = contractViewModelMapper ?? throw new ArgumentNullException(nameof(contractViewModelMapper));
    }

    /// <summary>
    /// Left empty, so an added contract gets no extra handling here.
    /// </summary>
    protected override void HandleAdd(Contract contract)
    {
        
    }

    /// <summary>
    /// Left empty, so an updated contract gets no extra handling here.
    /// </summary>
    protected override void HandleUpdate(Contract contract)
    {
        
    }
}

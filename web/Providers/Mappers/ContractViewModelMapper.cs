/*
 * Converts between the Contract entity and ContractViewModel. The current term and the plan are
 * passed to the injected term and plan mappers, so nested objects map the same way as elsewhere.
 * The view direction fills a supplied view or a new one, and the entity direction builds a new
 * Contract from scalar fields.
 */
using System;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;
using Utilities;

namespace LANBERO.Subscriptions.Plans.Providers.Mappers
{
    public class ContractViewModelMapper : IContractViewModelMapper
    {
        private readonly IContractTermViewModelMapper _contractTermViewModelMapper;
        private readonly IPlanViewModelMapper _planViewModelMapper;

        public ContractViewModelMapper(IContractTermViewModelMapper contractTermViewModelMapper,
                                       IPlanViewModelMapper planViewModelMapper)
        {
            this._contractTermViewModelMapper = contractTermViewModelMapper;
            this._planViewModelMapper = planViewModelMapper;
        }

        public ContractViewModel Map(Contract model, ContractViewModel view)
        {
            if (view is null) view = new ContractViewModel();

            // The view is created before the null check, so a null model yields an empty view
            // rather than null.
            if (model is null) return view;

            view.AutoRenew = model.AutoRenew;
            view.BillingTypeId = model.BillingTypeId;
            view.ContractStatusId = model.ContractStatusId;
            view.Id = model.Id;
            view.NextRenewDate = model.NextRenewDate;
            view.PlanId = model.PlanId;
            view.StartDate = model.StartDate;
            view.SubscriptionFee = model.SubscriptionFee;
            view.Version = model.Version;

            // Filled only when the loaded contract carries a current term, such as one set by the
            // join context; otherwise the view's existing CurrentTerm is left as is.
            if (model.CurrentTerm != null)
                view.CurrentTerm = _contractTermViewModelMapper.Map(model.CurrentTerm, view.CurrentTerm);

            if (model.Plan != null)
                view.Plan = _planViewModelMapper.Map(model.Plan, view.Plan);

            return view;
        }

        public ContractViewModel Map(Contract model) => Map(model, null);

        public Contract Map(ContractViewModel view)
        {
            // Id and Version are not copied back, unlike in the view direction. The current term
            // and plan are also not carried over.
            var model = new Contract
            {
                BillingTypeId = view.BillingTypeId,
                NextRenewDate = view.NextRenewDate,
                AutoRenew = view.AutoRenew,
                ContractStatusId = view.ContractStatusId,
                PlanId = view.PlanId,
                StartDate = view.StartDate,
                SubscriptionFee = view.SubscriptionFee,
            };

            return model;
        }
    }
}

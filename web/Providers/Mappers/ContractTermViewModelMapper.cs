/*
 * Copies contract-term fields between the ContractTerm entity and its view model in both
 * directions. The nested plan is delegated to the injected plan mapper. Mapping to a view fills a
 * supplied view or a new one, while mapping back always builds a new entity.
 */
using System;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;
using Utilities;

namespace LANBERO.Subscriptions.Plans.Providers.Mappers
{
    public class ContractTermViewModelMapper : IContractTermViewModelMapper
    {
        private readonly IPlanViewModelMapper _planViewModelMapper;

        public ContractTermViewModelMapper(IPlanViewModelMapper planViewModelMapper)
        {
            this._planViewModelMapper = planViewModelMapper;
        }

        /// <summary>
        /// Overwrites the scalar fields of the given view. A reused view therefore keeps its
        /// unmapped members and, when the model has no plan, its previous Plan.
        /// </summary>
        public ContractTermViewModel Map(ContractTerm model, ContractTermViewModel view)
        {
            if (view is null)
            {
                view = new ContractTermViewModel();
            }

            view.EndDate = model.EndDate;
            view.Id = model.Id;
            view.PlanId = model.PlanId;
            view.StartDate = model.StartDate;
            view.SubscriptionFee = model.SubscriptionFee;
            view.Version = model.Version;
            view.BillingTypeId = model.BillingTypeId;

            if (model.Plan != null)
                view.Plan = _planViewModelMapper.Map(model.Plan, view.Plan);

            return view;
        }

        public ContractTermViewModel Map(ContractTerm model) => Map(model, null);

        /// <summary>
        /// The reverse direction copies scalar fields only and does not set Plan on the new entity.
        /// </summary>
        public ContractTerm Map(ContractTermViewModel view)
        {
            var model = new ContractTerm
            {
                EndDate = view.EndDate,
                Id = view.Id,
                PlanId = view.PlanId,
                StartDate = view.StartDate,
                SubscriptionFee = view.SubscriptionFee,
                Version = view.Version,
                BillingTypeId = view.BillingTypeId,
            };

            return model;
        }
    }
}

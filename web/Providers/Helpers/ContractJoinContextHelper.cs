/*
 * Builds a join context that attaches each contract's current term and plan to a contract query.
 * The inner query pairs every ContractTerm with its SubscriptionPlan by PlanId. It keeps only
 * terms whose EndDate equals their contract's NextRenewDate. The join then matches those pairs to
 * contracts by Id, and the result selector copies the term and plan onto the contract.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DataContext.EF.Library.Models;
using DataContext.Shared.Library.CRUD;
using Microsoft.EntityFrameworkCore;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Providers.Helpers
{
    public class ContractJoinContextHelper
    {
        public static JoinContextBase<T> JoinContext<T>(ContractServiceBase<T> contractService)
            where T : Contract
        {
            var setCurrentTerm = (T output, JoinResult input) =>
            {
                // When the joined row has no term, the contract is returned unchanged.
                if (input.Term != null)
                {
                    output.CurrentTerm = input.Term;
                    output.CurrentTerm.Plan = input.Plan;
                    // TotalTerms is counted from ContractTerms before the next line clears that
                    // collection, so these two steps must stay in this order.
                    output.TotalTerms = output.ContractTerms.Count();
                    output.ContractTerms.Clear();
                }

                return output;
            };


            return new JoinContext<T, JoinResult, Guid, JoinResult>
            {
                OuterSelector = x => x.Id,
                InnerSelector = x => x.Term.ContractId,
                ResultSelector = setCurrentTerm,
                InnerList = from term in contractService.GetDbSet<ContractTerm>()
                            join plan in contractService.GetDbSet<SubscriptionPlan>() on term.PlanId equals plan.Id
                            where term.EndDate == term.Contract.NextRenewDate
                            select new JoinResult
                            {
                                Term = term,
                                Plan = plan,
                            },
                Joinselector = x => x,
            };
        }
        private class JoinResult
        {
            public ContractTerm Term { get; set; }
            public SubscriptionPlan Plan { get; set; }
        }
    }
}

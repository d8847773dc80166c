/*
 * Drives a subscription purchase in two phases. PlaceOrder prices a plan and stores a
 * ContractOrder that is awaiting payment. ConfirmPayment later finds that order by its generated
 * code and marks it paid. It then closes any current contract and creates the new contract and its
 * term, plus a balance record when credit was carried over. RestoreContract and CancelContract
 * only switch AutoRenew, through JSON patches guarded by a Version test. After a successful write,
 * notifications go through Execute, which swallows their failures so they cannot undo a purchase.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.EntityFrameworkCore;
using ServiceUtility.Models;
using System;
using System.Threading.Tasks;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.Helpers;
using LANBERO.Subscriptions.Plans.Providers.Helpers;
using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.ViewModels;
using Utilities;

namespace LANBERO.Subscriptions.Plans.Services
{
    /// <summary>
    /// Service to handle contract purchase process (place order and then confirm payment...)
    /// </summary>
    public class ContractPurchaseService
    {
        /// <summary>
        /// Every data store is reached through these injected generic repositories; none is
        /// reassigned after construction.
        /// </summary>
        readonly Data.SQL.Service.RepositoryBase<SubscriptionPlan> planRepo;
        readonly Data.SQL.Service.RepositoryBase<ContractOrder> orderRepo;
        readonly Data.SQL.Service.RepositoryBase<Contract> contractRepo;
        readonly Data.SQL.Service.RepositoryBase<ContractTerm> contractTermRepo;
        readonly Data.SQL.Service.RepositoryBase<ContractBalance> contractBalanceRepo;
        readonly IContractBuilder contractBuilder;
        readonly ISubscriptionNotifications subscriptionNotifications;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="planRepo"></param>
        /// <param name="orderRepo"></param>
        /// <param name="contractRepo"></param>
        /// <param name="contractTermRepo"></param>
        /// <param name="contractBalanceRepo"></param>
        /// <param name="contractBuilder"></param>
        /// <param name="subscriptionNotifications"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ContractPurchaseService(
            Data.SQL.Service.RepositoryBase<SubscriptionPlan> planRepo,
            Data.SQL.Service.RepositoryBase<ContractOrder> orderRepo,
            Data.SQL.Service.RepositoryBase<Contract> contractRepo,
            Data.SQL.Service.RepositoryBase<ContractTerm> contractTermRepo,
            Data.SQL.Service.RepositoryBase<ContractBalance> contractBalanceRepo,
            IContractBuilder contractBuilder,
            ISubscriptionNotifications subscriptionNotifications)
        {
            // Every dependency is required: a null argument throws ArgumentNullException naming
            // that parameter, so the methods below never test these fields for null.
            this.planRepo = planRepo ?? throw new ArgumentNullException(nameof(planRepo));
            this.orderRepo = orderRepo ?? throw new ArgumentNullException(nameof(orderRepo));
            this.contractRepo = contractRepo ?? throw new ArgumentNullException(nameof(contractRepo));
            this.contractTermRepo = contractTermRepo ?? throw new ArgumentNullException(nameof(contractTermRepo));
            this.contractBalanceRepo = contractBalanceRepo ?? throw new ArgumentNullException(nameof(contractBalanceRepo));
            this.contractBuilder = contractBuilder ?? throw new ArgumentNullException(nameof(contractBuilder));
            this.subscriptionNotifications = subscriptionNotifications ?? throw new ArgumentNullException(nameof(subscriptionNotifications));
        }

        /// <summary>
        /// Retrieves an order
        /// </summary>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public async Task<ContractOrder> GetOrder(string contractId)
        {
            // Looks the order up by its generated ContractId code, the value PlaceOrder returns to
            // the caller, not by a database key.
            return (await this.orderRepo.GetAsync(x => x.ContractId == contractId)).Data;
        }

        /// <summary>
        /// Convert the order's monthly price into the actual charge within the selected billing cycle
        /// </summary>
        /// <param name="contractId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<decimal> CalculatePrice(string contractId, Contract? currentContract = null)
        {
            // Includes the Plan navigation so the order's plan is loaded in the same query.
            var result = await this.orderRepo.GetAsync(x => x.ContractId == contractId, q => q.Include(x => x.Plan));
            if (!result.Succeeded)
            {
                throw new Exception("Order doesn't exist");
            }
            var order = result.Data;
            ContractPriceCalculation.CalculateBillDue(order.PlanId, order.MonthlyCharge, order.BillingTypeId, currentContract);
            // MonthlyCharge is the plan's MonthlyPrice as captured by PlaceOrder, so a later
            // change to the plan's price does not alter it.
            return order.MonthlyCharge;
        }

        /// <summary>
        /// Restores a contract that was set to cancel
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        public async Task<ServiceResult<bool>> RestoreContract(Contract contract)
        {
            // Invalid input returns a fresh ServiceResult<bool> instead of throwing, so callers
            // must inspect the result rather than expect an exception.
            if (contract == null || contract.CurrentTerm == null)
            {
                return new ServiceResult<bool>();
            }

            // An expired contract cannot be restored, even if its renew date is still ahead.
            if (contract.ContractStatusId == ContractStatusId.Expired)
            {
                return new ServiceResult<bool>();
            }
            // Restoring is only allowed before the renewal point. With no renew date, or one
            // already in the past, the term has lapsed and nothing is patched.
            if (!contract.NextRenewDate.HasValue || contract.NextRenewDate.Value < DateTimeOffset.UtcNow)
            {
                return new ServiceResult<bool>();
            }
            var contractPatch = new JsonPatchDocument<Contract>();
            contractPatch.Replace(x => x.AutoRenew, true);
            // Under JSON Patch rules a failed test aborts the whole patch. AutoRenew therefore
            // changes only if the stored Version still equals the one the caller read, and a
            // concurrent edit is not silently overwritten.
            contractPatch.Test(x => x.Version, contract.Version);
            var result = await this.contractRepo.PatchAsync(contract, contractPatch);
            // The notification is sent only when the patch reported that it applied.
            if (result.Data)
            {
                // Execute blocks until the notification finishes or fails, so this method returns
                // only after that attempt.
                Execute(async () =>
                {
                    await subscriptionNotifications.SubscriptionRestored();
                });
            }

            return result;
        }

        /// <summary>
        /// Cancels a contract
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        public async Task<ServiceResult<bool>> CancelContract(Contract contract)
        {
            // Unlike RestoreContract, there is no status or date check here. Cancelling only turns
            // AutoRenew off and leaves status and dates unchanged.
            if (contract == null || contract.CurrentTerm == null)
            {
                return new ServiceResult<bool>();
            }
            var contractPatch = new JsonPatchDocument<Contract>();
            contractPatch.Replace(x => x.AutoRenew, false);
            // Same optimistic Version guard as in RestoreContract.
            contractPatch.Test(x => x.Version, contract.Version);
            var result = await this.contractRepo.PatchAsync(contract, contractPatch);
            if (result.Data)
            {
                Execute(async () =>
                {
                    await subscriptionNotifications.SubscriptionCancelled();
                });
            }
            return result;
        }

        /// <summary>
        /// Places and order for a new contract (could be a renewal, a subscription change, or a new contract)
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="billingCycle"></param>
        /// <param name="contract">The current contract, if any; its balance is credited against the new price.</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<PaymentSessionViewModel> PlaceOrder(Guid planId, BillingTypeId billingCycle,
            Contract? contract)
        {
            var result = new PaymentSessionViewModel();

            var getPlan = await this.planRepo.GetAsync(x => x.Id == planId);
                
            if (!getPlan.Succeeded)
            {
                // A missing plan is reported by throwing, not through a result object.
                throw new Exception("Plan not available at this moment");
            }
            // Converts the plan's monthly price into the full charge for the chosen billing cycle.
            var priceToCharge = ContractPriceCalculation.GetPrice(billingCycle, getPlan.Data.MonthlyPrice);
            // Derives the account, whose Balance is the credit available from the current
            // contract; contract may be null here.
            var account = ContractPriceCalculation.GetContractAccount(contract);
            if (contract != null)
            {
                // Choosing the same plan and cycle as the current contract costs nothing now.
                if (contract.PlanId == planId && contract.BillingTypeId == billingCycle)
                {
                    priceToCharge = 0;
                }
                else
                {
                    // The credit is subtracted and the result floored at zero. With a price of 30
                    // and a balance of 12 the order asks for 18. With a balance of 40 it asks for
                    // 0, since 30 minus 40 is below zero.
                    var amountToCharge = priceToCharge - account.Balance;
                    priceToCharge = amountToCharge < 0 ? 0 : amountToCharge;
                }
            }

            // The order gets a 30-minute expiry window. Its generated ContractId code is how
            // GetOrder, CalculatePrice and ConfirmPayment find it later. The credit-adjusted
            // amount is stored as AmountToPay and the full credit as AvailableCredit.
            var order = new ContractOrder
            {
                BillingTypeId = billingCycle,
                OrderDate = DateTimeOffset.UtcNow,
                ContractId = CodeGeneratorUtility.GetCode("PLN",14,true, 4),
                MonthlyCharge = getPlan.Data.MonthlyPrice,
                PlanId = planId,
                StatusId = ContractStatusId.AwaitingPayment,
                ExpiresOn = DateTimeOffset.UtcNow.AddMinutes(30),
                AvailableCredit = account.Balance,
                AmountToPay = priceToCharge
            };

            var addOrderResult = await this.orderRepo.CreateAsync(order);
            if (!addOrderResult.Succeeded)
            {
                throw new Exception("unable to place order");
            }
            result.ContractId = order.ContractId;
            // The session reports the plan's monthly price; the credit-adjusted amount lives only
            // on the order.
            result.PriceToCharge = getPlan.Data.MonthlyPrice;
            return result;
        }

        /// <summary>
        /// Confirm that payment was made / processed by the external Payment Service.
        /// </summary>
        /// <param name="contractId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<PaymentSessionViewModel> ConfirmPayment(string contractId, Contract? currentContract = null)
        {
            var result = new PaymentSessionViewModel();
            var newOrderResult = await this.orderRepo.GetAsync(x => x.ContractId == contractId);
            if(!newOrderResult.Succeeded)
            {
                throw new Exception("Order doesn't exist");
            }
            var order = newOrderResult.Data;
            // This patch document is reused for the final order update and is cleared before that
            // reuse.
            var orderPatch = new JsonPatchDocument<ContractOrder>();
            //
            // Depends on whether payment provider (stripe, paypal, etc..) confirms payment... and not manually providing a valid payment token
            //
            var transaction = await this.orderRepo.GetTransaction();

            // Only an order still awaiting payment is stamped as paid. An order past that status
            // skips this block, and the rest of the method still runs.
            if (order.StatusId == ContractStatusId.AwaitingPayment)
            {
                orderPatch.Replace(x => x.CompletedDate, DateTimeOffset.UtcNow);
                orderPatch.Replace(x => x.StatusId, ContractStatusId.PaymentMade);
                orderPatch.Test(x => x.Version, order.Version);

                var orderUpdateResult = await this.orderRepo.PatchAsync(order, orderPatch);
                if (!orderUpdateResult.Succeeded)
                {
                    throw new Exception("Unable to complete order");
                }
            }
            // Credit recorded on the order becomes a ContractBalance on the current contract,
            // expiring when its current term ends. This reads currentContract, so the caller must
            // pass the current contract whenever the order carries credit.
            if (order.AvailableCredit > 0)
            {
                await this.contractBalanceRepo.CreateAsync(new ContractBalance
                {
                    Amount = order.AvailableCredit,
                    ExpiresOn = currentContract.CurrentTerm.EndDate,
                    IsActive = true,
                    ContractId = currentContract!.Id
                });
            }

            /// This is the part where we try to disable the ability to change plans or anything that depends on having an active contract, which changes a flow to actually see the order through completion...
            /// 1) cancel current subscription
            /// 2) create new subscription
            /// 3) update order to reference new contract id
            var helper = new PlanChangeHelper();

            // The renewal date is computed from the current contract before that contract is
            // patched below.
            var nextRenewDate = helper.GetRenewalDate(currentContract, order.BillingTypeId);
            // The old contract is closed rather than deleted: auto-renew is turned off, its status
            // set to PaymentMade and its first term's end date moved to now, all behind a Version
            // test.
            if (currentContract != null)
            {
                var currentContractPatch = new JsonPatchDocument<Contract>();
                currentContractPatch.Replace(x => x.AutoRenew, false);
                currentContractPatch.Replace(x=>x.ContractStatusId, ContractStatusId.PaymentMade);
                // The path targets index 0 of ContractTerms, the first term in that collection.
                currentContractPatch.Replace(x => x.ContractTerms[0].EndDate, DateTimeOffset.UtcNow);
                currentContractPatch.Test(x => x.Version, currentContract.Version);

                var currentContractUpdateResult = await this.contractRepo.PatchAsync(
                    currentContract,
                    currentContractPatch
                     );
                if (!currentContractUpdateResult.Succeeded)
                {
                    throw new Exception("Unable to complete order");
                }
            }
            //Create new subscription... new contract and new contract term...

            var contract = this.contractBuilder.BuildContract();
                // The new contract reuses the order's code as its ContractId, which ties the two
                // records together, and keeps the monthly charge as its fee.
                contract.AutoRenew = true;
                contract.BillingTypeId = order.BillingTypeId;
                contract.ContractId = order.ContractId;
                contract.ContractStatusId = ContractStatusId.Active;
                contract.NextRenewDate = nextRenewDate;
                contract.PlanId = order.PlanId;
                contract.StartDate = DateTimeOffset.UtcNow;
                contract.SubscriptionFee = order.MonthlyCharge;

            // After creation the new contract has the database Id that the order is linked to
            // below.
            var newContractResponse = await this.contractRepo.CreateAsync(
                contract
                );
            if (!newContractResponse.Succeeded)
            {
                throw new Exception("Unable to complete order");
            }

            // The term spans the same period as the new contract, from its start date to its first
            // renewal date.
            var newTerm = new ContractTerm
            {
                Contract = contract,
                PlanId = contract.PlanId,
                SubscriptionFee =contract.SubscriptionFee,
                StartDate = contract.StartDate.Value,
                EndDate = contract.NextRenewDate.Value,
                BillingTypeId = contract.BillingTypeId
            };

            var newTermResponse = await this.contractTermRepo.CreateAsync(
                 newTerm
                );
            if (!newTermResponse.Succeeded)
            {
                throw new Exception("Unable to complete order");
            }

            // The in-memory order is updated too, so it matches the patch being sent.
            order.OrderContractId = contract.Id;
            // Clearing the earlier operations stops the status and completion replacements from
            // being applied a second time; only the link to the new contract is written.
            orderPatch.Operations.Clear();
            orderPatch.Replace(x => x.OrderContractId, contract.Id);
            orderPatch.Test(x => x.Version, order.Version);

            var orderUpdateResult2 = await this.orderRepo.PatchAsync(order, orderPatch);
            if (!orderUpdateResult2.Succeeded)
            {
                throw new Exception("Unable to complete order");
            }
            // The caller gets back the order code it passed in, not the new contract's database
            // Id.
            result.ContractId = contractId;
            result.PriceToCharge = order.MonthlyCharge;

            // The commit comes only after every write above has succeeded; any earlier throw
            // leaves the transaction uncommitted.
            await transaction.CommitAsync();
            // A purchase with no prior contract is announced as a new subscription, and one that
            // replaced a contract as a change.
            if (currentContract == null)
            {
                Execute(async () =>
                {
                    await subscriptionNotifications.SubscriptionCreated();
                });
            }
            else
            {
                Execute(async () =>
                {
                    await subscriptionNotifications.SubscriptionChanged();
                });
            }
            return result;
        }

        /// <summary>
        /// Runs the notification on the thread pool and catches every exception it raises, so a
        /// notification failure never surfaces to the purchase flow.
        /// </summary>
        static void Execute(Func<Task> notificationWork)
        {
            var task = Task.Run(async () =>
            {
                try
                {
                    //Notification Service is its own component (e.g. a different code base)... there would be no connection (and that's ok)!
                    //exceptions in subscription purchase shouldn't fail because we couldn't notify the CU2A... because it belongs to another service!
                    await notificationWork();
                }
                catch { /*ignore, knowing too much is a bad thing... and you never can know enough :) */ }
            });
            // Wait blocks the calling thread until the attempt ends. Because the lambda catches
            // everything, Wait does not rethrow errors from notificationWork.
            task.Wait();
        }
    }
}

using System;
using LANBERO.Subscriptions.Plans.Enums;
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.Helpers
{
    /// <summary>
    /// Dates of a plan change.
    /// </summary>
    public class PlanChangeHelper
    {
        /// <summary>
        /// The renewal date of a contract that starts now: one billing cycle on.
        /// </summary>
        public DateTimeOffset GetRenewalDate(Contract contract, BillingTypeId billingType)
        {
            // Counts from the current UTC time. Any type other than Yearly adds one month, and
            // AddMonths clamps to the month end, so 31 January gives the last day of February.
            var now = DateTimeOffset.UtcNow;
            return billingType == BillingTypeId.Yearly ? now.AddYears(1) : now.AddMonths(1);
        }
    }
}

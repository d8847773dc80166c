using System;

namespace LANBERO.Subscriptions.Plans.Contexts
{
    /// <summary>
    /// A subscriber's request to access a resource of a plan.
    /// </summary>
    public class ResourceLeaseContext
    {
        public Guid PlanId { get; set; }
        public string Resource { get; set; }
    }

    /// <summary>
    /// A request to access a counted resource, with the count already used.
    /// </summary>
    public class ResourceLimitLeaseContext : ResourceLeaseContext
    {
        /// <summary>
        /// Only a plain value set by the caller. PlanId and Resource come from the base class.
        /// </summary>
        public int CurrentCount { get; set; }
    }
}

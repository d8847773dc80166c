/*
 * Plan data exchanged with clients: name, code, description, monthly price, public and recommended
 * flags and a Version. Features starts as an empty list, so it is not null on a new instance, and
 * its items are typed only as object.
 */
using System;
using System.Collections.Generic;

namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class PlanViewModel
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public string PlanName { get; set; }
        public string Description { get; set; }
        public string PlanCode { get; set; }
        public decimal MonthlyPrice { get; set; }
        public bool IsPublic { get; set; }
        public bool IsRecommended { get; set; }

        // AccessConfigViewModel and LimitConfigViewModel items
        public List<object> Features { get; set; } = new List<object>();
    }
}

/*
 * A limit-type plan feature for clients; MaximumLimit is nullable, so a feature may carry no
 * maximum.
 */
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class LimitConfigViewModel
    {
        public string FeatureTitle { get; set; }
        public FeatureEnumaration FeatureType { get; set; }
        public string Resource { get; set; }
        public int? MaximumLimit { get; set; }
    }
}

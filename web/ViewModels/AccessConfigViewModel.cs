/*
 * Carries an access-type plan feature to clients: its title, type, resource and access level as
 * text.
 */
using LANBERO.Subscriptions.Plans.SQL.Entities;

namespace LANBERO.Subscriptions.Plans.ViewModels
{
    public class AccessConfigViewModel
    {
        public string FeatureTitle { get; set; }
        public FeatureEnumaration FeatureType { get; set; }
        public string Resource { get; set; }
        public string AccessLevel { get; set; }
    }
}

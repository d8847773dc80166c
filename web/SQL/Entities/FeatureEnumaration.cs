/*
 * Types a plan feature as Limits or Access, each a subclass carrying its name as text.
 */
namespace LANBERO.Subscriptions.Plans.SQL.Entities
{
    public abstract class FeatureEnumaration
    {
        protected FeatureEnumaration(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Any name but exactly Limits, null included, gives an AccessFeature; each call makes a
        /// new instance.
        /// </summary>
        public static FeatureEnumaration FromName(string name) => name == "Limits" ? new LimitFeature() : new AccessFeature();
    }

    public class LimitFeature : FeatureEnumaration
    {
        public LimitFeature() : base("Limits") { }
    }

    public class AccessFeature : FeatureEnumaration
    {
        public AccessFeature() : base("Access") { }
    }
}

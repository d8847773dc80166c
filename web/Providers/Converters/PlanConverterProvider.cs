/*
 * Plan converter provider whose behavior all comes from BaseConverterProvider, adding nothing of
 * its own.
 */
using LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces;
using LANBERO.Domain.Service.Providers.Converters;

namespace LANBERO.Subscriptions.Plans.Providers.Converters
{
    public class PlanConverterProvider : BaseConverterProvider, IPlanConverter
    {
    }
}

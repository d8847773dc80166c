/*
 * Supplies the Newtonsoft JSON converters used when handling contract view models.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces
{
    public interface IContractViewModelConverter
    {
        IList<JsonConverter> GetConverters();
    }
}

// Stand-in for LANBERO.Domain.Service: reads a controller's JSON body into a model, with the converters a provider gives.
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LANBERO.Domain.Service.Extensions
{
    public static class ControllerBaseExtensions
    {
        public static T GetModel<T>(this ControllerBase controller, object body, IList<JsonConverter> converters = null)
            => body is null ? default : JToken.FromObject(body).ToObject<T>(JsonSerializer.Create(new JsonSerializerSettings { Converters = converters ?? [] }));
    }
}

namespace LANBERO.Domain.Service.Providers.Converters
{
    public class BaseConverterProvider
    {
        public virtual IList<JsonConverter> GetConverters() => [];
    }
}

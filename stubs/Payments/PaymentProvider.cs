// Stand-in for the LANBERO.Payments provider (a billing service, not rebuilt): the session details it reads and
// its two HTTP calls into the program's IPaymentSessionService. Nothing is paid until the provider's call
// /payments/sessions/{sessionId}/complete says so.
using LANBERO.Payments.Contexts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace LANBERO.Payments.Contexts
{
    public class PaymentIdentityContext
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public long Amount { get; set; }
    }

    public class StripePaymentContext : PaymentIdentityContext
    {
    }
}

namespace LANBERO.Payments.Providers.Services.Interfaces
{
    public interface IPaymentSessionService
    {
        Task<PaymentIdentityContext> GetSessionDetails(string sessionId);

        Task CompletePayment(string sessionId);
    }

    public static class PaymentProviderEndpoints
    {
        public static void MapPaymentProvider(this IEndpointRouteBuilder app)
        {
            app.MapGet("/payments/sessions/{sessionId}", (string sessionId, IPaymentSessionService service) => service.GetSessionDetails(sessionId));
            app.MapPost("/payments/sessions/{sessionId}/complete", async (string sessionId, IPaymentSessionService service) =>
            {
                await service.CompletePayment(sessionId);
                return Results.Ok();
            });
        }
    }
}

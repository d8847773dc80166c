/*
 * Configures and starts the web host. Requests pass header authentication, then reach controllers
 * whose services share one database context per request, while mappers and converters live for the
 * whole app. The SQLite schema is created once before any request is served.
 */
using Data.SQL.Service;
using DataContext.EF.Library;
using DataContext.EF.Library.Interfaces;
using LANBERO.Payments.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Converters;
using LANBERO.Subscriptions.Plans.Providers.Converters.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Mappers;
using LANBERO.Subscriptions.Plans.Providers.Mappers.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.Services;
using LANBERO.Subscriptions.Plans.Providers.Services.Interfaces;
using LANBERO.Subscriptions.Plans.Providers.UserSession;
using LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces;
using LANBERO.Subscriptions.Plans.Services;
using LANBERO.Subscriptions.Plans.Services.Interfaces;
using LANBERO.Subscriptions.Plans.SQL.Entities;
using LANBERO.Subscriptions.Plans.SQL.Interceptors;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Notifications;
using SignIn;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// A body of null reaches the controllers, which answer it themselves.
services.AddControllers(options => options.AllowEmptyInputInBodyModelBinding = true).AddNewtonsoftJson();
services.AddHttpContextAccessor();
// The header handler's scheme name is passed as the default scheme, so it authenticates every
// request.
services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);

// This is a static value, so it is assigned before the first context is built during the schema
// creation below.
EntityDatabaseContext.ConfigurationAssembly = typeof(PlanInterceptor).Assembly;
services.AddDbContext<EntityDatabaseContext>((provider, options) => options
    .UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("Plans"))
    .AddInterceptors(new PlanInterceptor()));
// These are open generic types, so each entity type gets its own instance per request scope.
services.AddScoped(typeof(IUnitOfWork<>), typeof(UnitOfWork<>));
services.AddScoped(typeof(RepositoryBase<>));

services.AddScoped<PlanService>();
services.AddScoped<ContractService>();
services.AddScoped<ContractTermService>();
services.AddScoped<InvoiceService>();
services.AddScoped<FeatureService>();
services.AddScoped<ContractPurchaseService>();
services.AddScoped<BillingServiceProvider>();
// The interface here and the base class below resolve the same scoped object as the concrete
// class, so all three share one instance per request.
services.AddScoped<IBillingServiceProvider>(provider => provider.GetRequiredService<BillingServiceProvider>());
services.AddScoped<ContractServiceProvider>();
services.AddScoped<IContractServiceProvider>(provider => provider.GetRequiredService<ContractServiceProvider>());
services.AddScoped<ContractServiceProviderBase<Contract>>(provider => provider.GetRequiredService<ContractServiceProvider>());
services.AddScoped<IPaymentSessionService, PaymentSessionService>();

// These are created once for the app, so they can't take scoped dependencies such as the database
// context.
services.AddSingleton<IPlanViewModelMapper, PlanViewModelMapper>();
services.AddSingleton<IContractTermViewModelMapper, ContractTermViewModelMapper>();
services.AddSingleton<IContractViewModelMapper, ContractViewModelMapper>();
services.AddSingleton<IContractViewModelConverter, ContractViewModelConverterProvider>();
services.AddSingleton<IPlanConverter, PlanConverterProvider>();
services.AddSingleton<IContractBuilder, ContractBuilder>();
services.AddSingleton<IInvoiceFilterService, InvoiceFilterService>();
services.AddSingleton<ISubscriptionNotifications, LoggingSubscriptionNotifications>();
services.AddSingleton<ISessionAuthorization, SessionAuthorization>();

var app = builder.Build();

// The context is scoped, so a temporary scope resolves it and disposes it afterwards.
// EnsureCreated changes nothing if the database already exists.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<EntityDatabaseContext>().Database.EnsureCreated();
}

// This runs before the mapped endpoints, so the header identity is set when controllers and
// payment endpoints handle a request.
app.UseAuthentication();
app.MapControllers();
app.MapPaymentProvider();

app.Run();

// Stand-in for the notification service (another component, not rebuilt): logs each subscription event.
// It implements the program's own ISubscriptionNotifications, so the web project compiles this file.
using LANBERO.Subscriptions.Plans.Services.Interfaces;

namespace Notifications;

public class LoggingSubscriptionNotifications : ISubscriptionNotifications
{
    private readonly ILogger<LoggingSubscriptionNotifications> logger;

    public LoggingSubscriptionNotifications(ILogger<LoggingSubscriptionNotifications> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task SubscriptionCreated() => Log(nameof(SubscriptionCreated));

    public Task SubscriptionChanged() => Log(nameof(SubscriptionChanged));

    public Task SubscriptionCancelled() => Log(nameof(SubscriptionCancelled));

    public Task SubscriptionRestored() => Log(nameof(SubscriptionRestored));

    private Task Log(string subscriptionEvent)
    {
        logger.LogInformation("Subscription notification: {Event}", subscriptionEvent);
        return Task.CompletedTask;
    }
}

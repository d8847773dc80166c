/*
 * Answers permission questions from the ClaimsPrincipal of the current HTTP request: managing
 * plans needs the Admin role, and subscribing needs any authenticated identity.
 */
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using LANBERO.Subscriptions.Plans.Providers.UserSession.Interfaces;

namespace LANBERO.Subscriptions.Plans.Providers.UserSession
{
    /// <summary>
    /// Authorizes the signed-in user of the current request: Admins manage plans, any signed-in user subscribes.
    /// </summary>
    public class SessionAuthorization : ISessionAuthorization
    {
        private readonly IHttpContextAccessor httpContextAccessor;

        public SessionAuthorization(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        /// <summary>
        /// Null when there is no current request; both checks then return false through their ==
        /// true comparisons.
        /// </summary>
        private ClaimsPrincipal User => httpContextAccessor.HttpContext?.User;

        public bool CanManagePlans() => User?.IsInRole("Admin") == true;

        public bool CanSubscribe() => User?.Identity?.IsAuthenticated == true;
    }
}

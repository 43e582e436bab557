/*
 * The subscriptions a tenant holds, one entry for each of two products. Each has its own active
 * flag and optional end date.
 */
namespace Ralvaza.Open311.Models
{
    using System;

    public class TenantSubscriptionsInfo
    {
        public PrinetorCitySubscription PrinetorCitySubscription { get; set; }

        public Web311Subscription Web311Subscription { get; set; }
    }

    /// <summary>
    /// A mobile app subscription with a URL scheme and an application id for each store platform.
    /// </summary>
    public class PrinetorCitySubscription
    {
        public bool Active { get; set; }

        public DateTimeOffset? ActiveUntil { get; set; }

        public string UrlScheme { get; set; }

        public string AndroidApplicationId { get; set; }

        public string IosApplicationId { get; set; }
    }

    /// <summary>
    /// A web subscription with its URL.
    /// </summary>
    public class Web311Subscription
    {
        public bool Active { get; set; }

        public DateTimeOffset? ActiveUntil { get; set; }

        public string Url { get; set; }
    }
}

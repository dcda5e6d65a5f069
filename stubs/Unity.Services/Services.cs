// Stand-in for Unity Gaming Services (Unity.Services.Core, Unity.Services.Analytics): no service is reachable here, so initialisation fails and events are dropped.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public class InitializationOptions { }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException(string message) : base(message) { }
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options = null) => Task.FromException(new ServicesInitializationException("Unity Services are not reachable from here."));
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        /// <summary>
        /// These setters return the options unchanged and drop the given value, where the real
        /// extensions store it in the options.
        /// </summary>
        public static Core.InitializationOptions SetEnvironmentName(this Core.InitializationOptions options, string environmentName) => options;
    }
}

namespace Unity.Services.Core.Analytics
{
    public static class AnalyticsOptionsExtensions
    {
        public static Core.InitializationOptions SetAnalyticsUserId(this Core.InitializationOptions options, string id) => options;
    }
}

namespace Unity.Services.Analytics
{
    public class ConsentCheckException : Exception
    {
        public ConsentCheckException(string message) : base(message) { }
    }

    // Without a service, no consent is asked for and nothing is sent.
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public bool OptedOut { get; private set; }

        public Task<List<string>> CheckForRequiredConsents() => Task.FromResult(new List<string>());

        public void ProvideOptInConsent(string identifier, bool consent) { }

        public void OptOut() => OptedOut = true;

        public void CustomData(string eventName, IDictionary<string, object> eventParams) { }
    }
}

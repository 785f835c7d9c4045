// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): a plain crash/analytics service
// that keeps what it is given in memory and sends nothing anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static IReadOnlyList<Type> Services { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services = services;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static List<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors { get; } =
            new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (TrackedErrors)
            {
                TrackedErrors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
            }
        }
    }
}

/*
 * Static helpers over Android's shared CookieManager that log cookies for a URL and detect a login
 * cookie. Both methods return early on a blank URL.
 */
using Android.Webkit;
using MobiHybrid.Shared;

namespace MobiHybrid.Droid
{
    public static class CookieUtil
    {
        static readonly string _loginCookieName = "LoginToken=";

        public static void Dump(string url, string location)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                AppContext.Logger.Info("CookieUtil", "Can't dump cookies, no last page url provided (this may be normal)");
                return;
            }


            // Only the location label is logged; no cookie content is read here.
            AppContext.Logger.Info("CookieUtil", $"{location} Dump - cookieString: ");
        }


        public static bool HasLoginCookie(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }
            AppContext.Logger.Trace("CookieUtil", "hasLoginCookie");

            // GetCookie returns every cookie for the URL as one "name=value; name=value" string,
            // or null when there are none.
            string cookieString = CookieManager.Instance.GetCookie(url);
            AppContext.Logger.Info("CookieUtil:haslogin:cookieString", cookieString == null ? "none" : "present");

            // This is a plain substring match on the name plus '='. For example, "a=1;
            // LoginToken=xyz" returns true.
            bool foundCookie = cookieString != null && cookieString.Contains(CookieUtil._loginCookieName);
            AppContext.Logger.Info("CookieUtil:LoginCookieFound", foundCookie.ToString());
            return foundCookie;
        }

    }
}

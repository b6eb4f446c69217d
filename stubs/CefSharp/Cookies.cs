// Stand-in for the CefSharp host (Chromium): the cookie store members DalmeLio calls. Cookies are
// kept in memory only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CefSharp
{
    public class Cookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        public bool Secure { get; set; }

        public bool HttpOnly { get; set; }

        public DateTime? Expires { get; set; }
    }

    public interface ICookieManager
    {
        List<Cookie> GetAllCookies();

        bool SetCookie(string url, Cookie cookie);

        bool FlushStore(ICompletionCallback callback);
    }

    public class CookieManager : ICookieManager
    {
        private readonly List<Cookie> _cookies = new List<Cookie>();

        public List<Cookie> GetAllCookies()
        {
            lock (_cookies)
                return _cookies.ToList();
        }

        /// <summary>
        /// The url argument is ignored, so a cookie with a bad or empty URL is still stored and
        /// true is returned; CEF refuses an invalid URL with false.
        /// </summary>
        public bool SetCookie(string url, Cookie cookie)
        {
            if (cookie == null)
                return false;
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                _cookies.Add(cookie);
            }
            return true;
        }

        public bool FlushStore(ICompletionCallback callback)
        {
            callback?.OnComplete();
            return true;
        }
    }

    public static class AsyncExtensions
    {
        public static Task<List<Cookie>> VisitAllCookiesAsync(this ICookieManager cookieManager)
        {
            return Task.FromResult(cookieManager.GetAllCookies());
        }

        public static Task<bool> SetCookieAsync(this ICookieManager cookieManager, string url, Cookie cookie)
        {
            return Task.FromResult(cookieManager.SetCookie(url, cookie));
        }
    }
}

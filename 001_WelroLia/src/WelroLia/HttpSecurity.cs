using System;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Http;


namespace WelroLia
{
    /// <summary>
    /// Class handles the Http Security
    /// </summary>
    public static class HttpSecurity
    {
        /// <summary>
        /// Native urlmon entry point that sets process-wide session options for the embedded
        /// browser.
        /// </summary>
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer,
        int dwBufferLength, int dwReserved);


        /// <summary>
        /// Option identifier that makes UrlMkSetSessionOption replace the user agent string.
        /// </summary>
        private const int URLMON_OPTION_USERAGENT = 0x10000001;
        
        /// <summary>
        /// Set the user agent
        /// </summary>
        public static void SetUserAgent()
        {
             // A new GUID on every call means an agent stored by an earlier run no longer passes
             // Authorized.
             DorlabexRegistry.SetUserAgent(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Change user agent to random number.
        /// Reason for this is to allow a new session when the application is restarted
        /// </summary>
        public static void ChangeUserAgent()
        {
            var agent = DorlabexRegistry.GetUserAgent();
            // Reads the agent back from the registry so the browser sends exactly the value
            // Authorized compares against.
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, agent, agent.Length, 0);
        }
        
        /// <summary>
        /// Check that the request comes from the application's browser session
        /// </summary>
        /// <param name="httpContext">the http context</param>
        /// <returns>true if the request carries the session user agent</returns>
        public static bool Authorized(HttpContext httpContext)
        {
            if (httpContext == null)
                return false;
            var agent = DorlabexRegistry.GetUserAgent();
            // An empty or missing stored agent rejects every request, so a request without a
            // User-Agent header cannot match an unset value.
            if (string.IsNullOrEmpty(agent))
                return false;
            string requestAgent = httpContext.Request.Headers["User-Agent"];
            // Ordinal, case-sensitive comparison; a missing header gives null and fails.
            return string.Equals(agent, requestAgent, StringComparison.Ordinal);
        }

    }
}

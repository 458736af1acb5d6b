/*
 * Sends customer feedback by requesting a feedback page, with the feedback fields as its query
 * string, and reports whether the server answered. CustomerFeedback.ToString builds the escaped
 * query from its non-empty fields. SendCustomerFeedback appends that query to the configured base
 * address, logs the full URL and calls PingWebServer. The result is true when a response arrives
 * or the server answers 404, and false on any other error. For https, a certificate check that
 * also requires a matching subject is added for the call and removed afterwards.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ToolFrameworkPackage;

namespace WelroLia
{
    static class HpHelpAndSupportClient
    {
        /// <summary>
        /// The base address comes from the current settings or the built-in default, and is read
        /// once when the class is first used.
        /// </summary>
        static readonly string baseUri = Settings.Current.HelpAndSupportUrl ?? "https://support.example/helpandsupport";

        private const string recordLogname = "Device Diagnostics";
        private const string recordNotificationSource = "Notification";

        public static bool SendCustomerFeedback(CustomerFeedback parameters)
        {
            string paraString = parameters.ToString();
            // An empty query gives the bare page URL with no '?'.
            string paraQueryString = string.IsNullOrEmpty(paraString) ? "" : "?" + paraString;
            string uri = baseUri + "/CustomerFeedback.html" + paraQueryString;
            EventLogger log = new EventLogger(recordLogname);            
            log.Information(recordNotificationSource, 414, "Customer Feedback ping", uri);
            return PingWebServer(uri);
        }

        private static bool PingWebServer(string uri)
        {
            // WebRequest.Create throws for a malformed URI, and because that happens before the
            // try, the exception reaches the caller.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            if (uri.StartsWith("https"))
            {
                // The check is only registered for https, and the same test in finally removes it.
                ServicePointManager.ServerCertificateValidationCallback += ValidateSSLCertificate;
            }
            request.KeepAlive = false;
            request.Proxy = WebRequest.DefaultWebProxy;
            // The timeout is 10 000 ms, and KeepAlive false closes the connection after the call.
            request.Timeout = 10000;
            WebResponse response = null;
            try
            {
                response = request.GetResponse();
                return true;
            }
            catch (WebException wex)
            {
                // A 404 still shows that the server was reached, so it counts as success. Other
                // HTTP errors fall through to false.
                if (wex.Response != null && wex.Response is HttpWebResponse && ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.NotFound)
                {
                    return true;
                }
            }
            catch
            {
                // Something went wrong
                // or the user's proxy server requires authentication to connect
                // or the user is not connected to the internet
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (uri.StartsWith("https"))
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ValidateSSLCertificate;
                }
            }
            return false;
        }

        private static bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // Besides a clean chain, the subject must contain one of the listed name
                // fragments, compared in lower case. Any exception also rejects the certificate.
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    return false;
                }

                X509Certificate2 cert = new X509Certificate2(certificate);
                string name = cert.Subject;

                if (name.ToLowerInvariant().Contains("example-corp") ||
                    name.ToLowerInvariant().Contains("o=example corp") ||
                    name.ToLowerInvariant().Contains(".corp.example") ||
                    name.ToLowerInvariant().Contains(".vendor.example") ||
                    name.ToLowerInvariant().Contains(".cloud.example"))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }

    public class CustomerFeedback
    {
        public string SessionId;
        public string UUID;
        public string Dordalio;
        public string LP;
        public string OS;
        public string Pn;
        public string Pl;
        public string Pname;
        public string Mfr;
        public string Cc;
        public string Lc;
        public string MainR;
        public string SubR;
        public string Reason;
        public string Context;
        public string Comments;
        public string Fusion;
        public string cf;
        public string appVer;
        public string subcontext;
        public string Send;
        public string Dt;
        public string end;

        public override string ToString()
        {
            // Parameters come out in a fixed order as name=value, with each value escaped by
            // Uri.EscapeDataString and null or empty fields left out. For example, SessionId "a b"
            // and OS "10" give "SessionId=a%20b&OS=10".
            System.Collections.Generic.List<string> strs = new System.Collections.Generic.List<string>();
            AddParameter(strs, "SessionId", SessionId);
            AddParameter(strs, "UUID", UUID);
            AddParameter(strs, "Dordalio", Dordalio);
            AddParameter(strs, "LP", LP);
            AddParameter(strs, "OS", OS);
            AddParameter(strs, "Pn", Pn);
            AddParameter(strs, "Pl", Pl);
            AddParameter(strs, "Pname", Pname);
            AddParameter(strs, "Mfr", Mfr);
            AddParameter(strs, "Cc", Cc);
            AddParameter(strs, "Lc", Lc);
            AddParameter(strs, "MainR", MainR);
            AddParameter(strs, "SubR", SubR);
            AddParameter(strs, "Reason", Reason);
            AddParameter(strs, "Context", Context);
            AddParameter(strs, "Comments", Comments);
            AddParameter(strs, "Fusion", Fusion);
            AddParameter(strs, "appVer", appVer);
            AddParameter(strs, "subcontext", subcontext);
            return string.Join("&", strs);
        }

        private static void AddParameter(System.Collections.Generic.List<string> str, string parameterName, string parameter)
        {
            // Only the value is escaped; the parameter name is added as written.
            if (!string.IsNullOrEmpty(parameter))
                str.Add(parameterName + "=" + Uri.EscapeDataString(parameter));
        }
    }
}

/*
 * Asks a remote service for the section URLs that match a test failure. GetSectionUrls fills a
 * request with fixed use-case fields, the failure id and system details, plus, for battery
 * metadata, the CT number of the first failing battery. EasClient then posts the request once as
 * JSON and deserialises the reply. A null reply or a missing sections list yields null; otherwise
 * each section's url is returned lazily in reply order. EasClient writes each request body and
 * each failed post to the event log.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ToolFrameworkPackage;

namespace WelroLia
{
    public class CommodityTracking
    {
        /// <summary>
        /// The endpoint comes from the current settings when one is set, or else from the built-in
        /// default. As a static readonly field it is read once, when the class is first used, so
        /// later settings changes are not seen.
        /// </summary>
        public static readonly string EASURL = Settings.Current.CommodityTrackingUrl ?? "https://eas-api.example/v1/GetNextPage";

        public static IEnumerable<string> GetSectionUrls(string failureID, SystemInfo systemInfo, JObject metadata)
        {
            // Language and country come from the current culture, so en-US gives LanguageCode
            // "en-US" and userCountryCode "US". For a neutral or invariant culture the RegionInfo
            // constructor throws, and nothing here catches it.
            var reqObj = new CommodityTrackingRequest()
            {
                Session = 0,
                UseCase = "WINDIAG",
                Context = "FailureId",
                FromPage = "INI",
                BackNav = false,
                LanguageCode = CultureInfo.CurrentCulture.Name,
                UserState = "A",
                CallingSessionId = null,
                EntryGroup = new CommodityTrackingEntryGroup()
                {
                    failureId = failureID,
                    productNo = systemInfo.Product,
                    userCountryCode = new RegionInfo(CultureInfo.CurrentCulture.LCID).TwoLetterISORegionName,
                    origin = "Windiag",
                    diagVersion = GetDiagVersion(systemInfo),
                    OSversion = systemInfo.SystemInformation.ServiceVersion.ToString(),
                    OSBuild = systemInfo.SystemInformation.BuildVersion,
                    BCTNumber = GetCtNumber(metadata)
                }
            };

            // A retry count of 1 means a single attempt.
            var result = EasClient.TryPost<CommodityTrackingResponse>(1, EASURL, reqObj);
            // The null-conditional check covers both a failed call and a reply without sections.
            if (result?.sections == null)
            {
                return null;
            }

            return result.sections.Select(s => s.url);
        }
        /// <summary>
        /// Joins Major, Minor and PatchLevel with dots, so 2, 5 and 13 give "2.5.13".
        /// </summary>
        private static string GetDiagVersion(SystemInfo systemInfo)
        {
            var appVersion = systemInfo.ApplicationVersion;
            return ($"{appVersion.Major}.{appVersion.Minor}.{appVersion.PatchLevel}");
        }
        /// <summary>
        /// Returns a CT number only for failed battery metadata. Null metadata, other metadata and
        /// parse errors all return empty.
        /// </summary>
        private static string GetCtNumber(JObject metadata)
        {
            if (metadata == null)
            {
                return string.Empty;
            }

            var json = metadata.ToString(Formatting.None);
            if (string.IsNullOrEmpty(json))
            {
                return string.Empty;
            }

            // The type check is a plain substring search of the serialised JSON for the battery
            // metadata type name.
            if (json.Contains("WelroLia.BatteryMetaData"))
            {
                try
                {
                    var batteryResultsObject = FromJson<SureCheck.Models.BatteryMetaDataModel>(json);
                    if (batteryResultsObject == null)
                    {
                        return string.Empty;
                    }

                    if (batteryResultsObject.IsTestPassed)
                    {
                        return string.Empty;
                    }

                    // Batteries are checked in the order primary, second, third, and the first
                    // whose result string doesn't start with "OK" (in any case) supplies the CT
                    // number. A null result string throws and lands in the catch, which returns
                    // empty.
                    if (!batteryResultsObject.Primary_TestresultString.StartsWith("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return batteryResultsObject.Primary_BatteryCTNumber;
                    }
                    else if (!batteryResultsObject.Second_TestresultString.StartsWith("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return batteryResultsObject.Second_BatteryCTNumber;
                    }
                    else if (!batteryResultsObject.Third_TestresultString.StartsWith("OK", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return batteryResultsObject.Third_BatteryCTNumber;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }
        static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
    class EasClient
    {
        const string x_api_key = "YOUR_API_KEY";

        /// <summary>
        /// Posts until a non-null body arrives or the attempts run out. A null body waits 2 seconds
        /// before looping, even after the last attempt, and running out returns default(T).
        /// </summary>
        public static T TryPost<T>(int retries, string requestUri, object data)
        {
            string json = null;

            // The value counts attempts: 3 runs the loop with 3, 2 and 1.
            while (retries-- > 0)
            {
                json = Post(requestUri, data);
                if (json == null)
                {
                    System.Threading.Tasks.Task.Delay(2000).Wait();
                    continue;
                }

                return FromJson<T>(json);
            }

            return default(T);
        }
        private static string Post(string requestUri, object data)
        {
            try
            {
                // A new HttpClient with a 20-second timeout is created for each call and disposed
                // after it.
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    // These ServicePointManager settings are process-wide. The callback added here
                    // is removed in finally, so repeated calls don't pile up handlers.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateSSLCertificate;

                    System.Net.Http.StringContent content = AsJson(data);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    content.Headers.Add("x-api-key", x_api_key);

                    EventLogger log = new EventLogger(recordLogname);
                    // The body is read back only so that it can be logged.
                    var str = content.ReadAsStringAsync().Result;
                    log.Information(recordNotificationSource, 413, "Commodity Tracking POST", requestUri, str);

                    var response = client.PostAsync(requestUri, content).Result;
                    // Any status other than 200 OK returns null, which lets TryPost try again.
                    if (response == null || response.StatusCode != System.Net.HttpStatusCode.OK || response.Content == null)
                    {
                        log.Warning(recordNotificationSource, 413, "Commodity Tracking POST error - rsp null", requestUri, str);
                        return null;
                    }

                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                EventLogger log = new EventLogger(recordLogname);
                log.Warning(recordNotificationSource, 413, "Commodity Tracking POST exception", ex.Message);
                // An exception returns an empty string rather than null, so TryPost passes it to
                // FromJson instead of retrying.
                return string.Empty;
            }
            finally
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ValidateSSLCertificate;
            }
        }
        static bool ValidateSSLCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the platform reported no policy errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        private static System.Net.Http.StringContent AsJson(object o) => new System.Net.Http.StringContent(JsonConvert.SerializeObject(o), Encoding.UTF8, "application/json");
        static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        private const string recordLogname = "Device Diagnostics";
        private const string recordNotificationSource = "Notification";
    }

    /// <summary>
    /// Json.NET serialises these property names exactly as written, so they set the request's field
    /// names and casing.
    /// </summary>
    public class CommodityTrackingRequest
    {
        public int Session { get; set; }
        public string UseCase { get; set; }
        public string Context { get; set; }
        public string FromPage { get; set; }
        public bool BackNav { get; set; }
        public string LanguageCode { get; set; }
        public string UserState { get; set; }
        public string CallingSessionId { get; set; }
        public CommodityTrackingEntryGroup EntryGroup { get; set; }
    }
    public class CommodityTrackingEntryGroup
    {
        public string failureId { get; set; }
        public string productNo { get; set; }
        public string userCountryCode { get; set; }
        public string origin { get; set; }
        public string diagVersion { get; set; }
        public string OSversion { get; set; }
        public string OSBuild { get; set; }
        public string BCTNumber { get; set; }
    }
    /// <summary>
    /// GetSectionUrls reads only sections and each section's url.
    /// </summary>
    public class CommodityTrackingResponse
    {
        public string Session { get; set; }
        public string Sequence { get; set; }
        public string Status { get; set; }
        public string ToPage { get; set; }
        public IEnumerable<CommodityTrackingSection> sections { get; set; }
    }
    public class CommodityTrackingSection
    {
        public string cid { get; set; }
        public bool createCase { get; set; }
        public string title { get; set; }
        public string url { get; set; }
    }
}

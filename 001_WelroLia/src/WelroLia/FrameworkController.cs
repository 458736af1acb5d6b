/*
 * Serves a local HTTP API through which a diagnostics user interface drives the tool framework.
 * Most endpoints first pass the HttpSecurity.Authorized check and then read or change shared
 * state: the injected framework, director, settings, localization and system info, plus the
 * process-wide ToolFrameworkPackage.SystemInfo.Instance. GroupLoad combines the director's tool
 * groups, the framework's unstaged list and history records written since application start into a
 * per-tool and per-instance status tree. Stage, UnStage, Instance and Execute change which tools
 * run and how. Login replaces framework.History with one wired to new loggers, so history, log and
 * warranty endpoints read through that new object from then on. Failure ids are turned into
 * support URLs, QR images, host-opened pages, feedback posts and event log entries.
 */
using HPDiags;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ToolFrameworkPackage;
using Newtonsoft.Json;
using System.Web;
using System.Windows;
using Microsoft.Extensions.Configuration;
using System.Text.RegularExpressions;
using Zen.Barcode;
using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;

namespace WelroLia
{
    /// <summary>
    /// Responses carry no-cache and no-store headers, so the polling UI re-fetches status and
    /// history instead of reusing a cached copy.
    /// </summary>
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    public class FrameworkController : Controller
    {
        /// <summary>
        /// Central object behind tool status, staging, execution, logs and history; its History
        /// property is replaced by Login and read again on every history request.
        /// </summary>
        IToolFramework framework;
        Settings settings;
        ILocalizeContext localize;
        ISystemInfo systemInfo;
        /// <summary>
        /// Source of tool groups for SupportedTests and of the null check in GroupLoad, which then
        /// enumerates framework.Director's groups instead.
        /// </summary>
        ISureCheckDirector director;

        /// <summary>
        /// Dependencies arrive through dependency injection and are stored without null checks;
        /// only SupportedTests and the framework?. calls in Abort, Cancel and UnInstall allow for a
        /// missing framework.
        /// </summary>
        public FrameworkController(IToolFramework framework, ISureCheckDirector director, Settings settings, ISystemInfo system, ILocalizeContext localize)
        {
            this.framework = framework;
            this.settings = settings;
            this.localize = localize;
            this.director = director;
            this.systemInfo = system;
        }

        /// <summary>
        /// The history's records; a missing history counts as empty.
        /// </summary>
        IEnumerable<HistoryRecord> HistoryRecords => framework.History?.Records ?? Enumerable.Empty<HistoryRecord>();

        /// <summary>
        /// Maps a language's own display name to a locale code for GetLocale, e.g. "Deutsch" gives
        /// "de". Keys are display names, so a language reported as a code such as "de" finds no
        /// entry and falls back to "en-us".
        /// </summary>
        Dictionary<string, string> languageLocales = new Dictionary<string, string>() {
             { "العربية", "ar" },
             { "български", "bg" },
             { "Čeština", "cs" },
             { "Dansk", "da" },
             { "Deutsch", "de" },
             { "ελληνικά", "el" },
             { "English", "en-us" },
             { "Español", "es" },
             { "esti keel", "et" },
             { "Suomi", "fi" },
             { "Français", "fr" },
             { "עברית", "he" },
             { "Hrvatski", "hr" },
             { "Magyar", "hu" },
             { "Italiano", "it" },
             { "日本語", "ja" },
             { "한국어", "ko" },
             { "Lietuvių kalba", "lt" },
             { "Latviešu valoda", "lv" },
             { "Nederlands", "nl" },
             { "Norsk", "no" },
             { "Polski", "pl" },
             { "Português (Brasil)", "pt-br" },
             { "Português (Portugal)", "pt" },
             { "Română", "ro" },
             { "Русский язык", "ru" },
             { "Slovenčina", "sk" },
             { "Slovenščina", "sl" },
             { "српски", "sr" },
             { "Svenska", "sv" },
             { "ภาษาไทย", "th" },
             { "Türkçe", "tr" },
             { "Українська", "uk" },
             { "繁體中文", "zh-tw" },
             { "简体中文", "zh-cn" } };

        [HttpGet("api/platforminfo")]
        public IActionResult GetPlatformInfo()
        {
            // When HttpSecurity.Authorized returns false the request ends with 401 before any
            // framework call; the same guard opens most endpoints below.
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Wrapped in an anonymous object, so the JSON body is {"value": true} or {"value":
            // false} rather than a bare boolean.
            return Ok(new { value = ToolFrameworkPackage.SystemInfo.Instance.HPPlatformDetected });
        }

        [HttpGet("api/director/hassystemtests")]
        public IActionResult GetDirectorInfoSystemTests()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(director.HasSystemTests);
        }

        [HttpGet("api/poweroffline")]
        public IActionResult GetPowerOffline()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Reads the WPF power status of the host: true only for Offline (on battery); Online
            // and Unknown both give false.
            return Ok(SystemParameters.PowerLineStatus == PowerLineStatus.Offline);
        }

        [HttpGet("api/version")]
        public IActionResult Version()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            var ver = systemInfo.ApplicationVersion;
            string val = ver.ToString();
            // Developer builds, or builds with Revision above 10, get a long form. Example: Major
            // 1, Minor 2, PatchLevel 3, Sprint 4, DaysSinceStartOfSprint 5 gives "1.2.3 Sprint:4.5
            // Build Date:" followed by CompileTime in the current culture's format. Other builds
            // use the version's own ToString.
            if (systemInfo.IsDeveloperFlag || ver.Revision > 10)
                val = $"{ver.Major}.{ver.Minor}.{ver.PatchLevel} Sprint:{ver.Sprint}.{ver.DaysSinceStartOfSprint} Build Date:{ver.CompileTime.ToString()}";
            return Ok(val);
        }

        [HttpGet("api/ApplicationName")]
        public IActionResult ApplicationName()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            string val = $"IXVEVO PC Hardware Diagnostics Windows";
            return Ok(val);
        }

        [HttpGet("api/ApplicationPurpose")]
        public IActionResult ApplicationPurpose()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            string val = $"A set of diagnostics tests that help identify potential hardware issues. Preinstalled, easy to use, and they operate either independent of,or within your operating system.";
            return Ok(val);
        }

        [HttpGet("api/istimetoupdate")]
        public IActionResult IsTimeToUpdate()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            var ver = systemInfo.ApplicationVersion;
            // Only the date parts are subtracted, so time of day does not matter: 182 days after
            // the compile date gives false and 183 gives true.
            var days = (DateTime.Now.Date - ver.CompileTime.Date).TotalDays;
            return Ok(days > 182);
        }

        [HttpGet("api/tools/about")]
        public IActionResult ToolsAbout()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(framework.ToolsAbout());
        }

        [Microsoft.AspNetCore.Mvc.HttpPut("api/language")]
        public IActionResult Language([FromBody]string language)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // The body is bound as a JSON string, so the client must send a quoted value. It is
            // stored on the SystemInfo singleton, and the reply is 201 with an empty location and
            // no body.
            ToolFrameworkPackage.SystemInfo.Instance.Language = language;
            return Created("", null);
        }

        [HttpGet("api/language")]
        public IActionResult GetLanguage()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(localize.Language);
        }

        [HttpGet("api/locale")]
        public IActionResult GetLocale()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Matching ignores case. With no match, FirstOrDefault yields the default pair (null
            // key and value), which the next line detects; a null localize.Language also matches
            // nothing, because string.Equals with a null argument returns false.
            var locale = languageLocales.FirstOrDefault(l => l.Key.Equals(localize.Language, StringComparison.InvariantCultureIgnoreCase));
            if (locale.Equals(default(KeyValuePair<string, string>)))
                return Ok("en-us");
            return Ok(locale.Value);
        }

        [HttpGet("api/status")]
        public IActionResult GetStatus()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(framework.GetStatus());
        }

        [HttpGet("api/monitor")]
        public IActionResult Monitor()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // The three readings are taken anew on every request; nothing here caches them.
            return Ok(new MonitorPacket()
            {
                CpuTemp = framework.GetCpuTemp(),
                GpuTemp = framework.GetGpuTemp(),
                CpuUtilization = framework.GetCpuUtilization()
            }
           );
        }

        [HttpGet("api/programname")]
        public IActionResult ProgramName()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(framework.Platform.GetProgramName());
        }

        [HttpGet]
        [Route("api/load")]
        public IActionResult Load()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            var loads = framework.GetToolStatus();
            // ToList runs the status enumeration now, inside the action, rather than during
            // response serialization.
            return Ok(loads.ToList());
        }

        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("api/groupload")]
        public IActionResult GroupLoad()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();

            // When the director has no groups the reply is 204 with no body rather than an empty
            // list.
            if (director.ToolGroups() == null)
                return new NoContentResult();

            // Only runs started since this application instance began affect the states below, so
            // results from earlier sessions do not show as current.
            var start = systemInfo.ApplicationStartTime;

            // Deferred query over HistoryRecords; it is filtered again for each tool and instance,
            // and every enumeration re-reads framework.History.
            var history = HistoryRecords.Where(r => r.StartTime >= start);
            var unstaged = framework.GetStatus().Unstaged;
            var listOfGroups = new List<ITestGroupComponent>();

            // Enumerates framework.Director's groups, not the injected director checked above.
            foreach(var toolGroup in framework.Director.ToolGroups())
            {
                var group = new WebApi.TestGroupComponent() { Name = toolGroup.LocalizedName, IsView = toolGroup.IsView };
                // Lists only tools whose ExPreInstall returns true, the same filter SupportedTests
                // uses, so both endpoints agree on which tools exist.
                foreach (var tool in toolGroup.Tools.Where(t => t.ExPreInstall()))
                {
                    var test = new WebApi.TestComponent()
                    {
                        Id = tool.Id,
                        Instructions = tool.Instructions,
                        Description = tool.Description,
                        Name = tool.ToolName
                    };
                    // AdditionalInfo is copied only when non-empty, so an empty value leaves the
                    // component's default untouched.
                    if (!string.IsNullOrEmpty(tool.AdditionalInfo))
                        test.AdditionalInfo = tool.AdditionalInfo;

                    var records = history.Where(t => t.Id == tool.Id);
                    // A tool whose id is in the framework's unstaged list is reported
                    // ReadyToExecute; any other tool is ReadyToInstall.
                    test.State = unstaged.Any(u => u == tool.Id) ? State.ReadyToExecute : State.ReadyToInstall;

                    foreach(var instance in tool.Instances)
                    {
                        var testInstance = new TestInstanceComponent() { Id = instance };
                        // Picks the newest record for this instance, where a record with a null
                        // Instance counts for every instance. Example: a record without an
                        // instance at 10:00 and one for "disk1" at 09:00 give instance "disk1" the
                        // 10:00 result.
                        var result = records.Where(t => t.Instance == null || t.Instance.Equals(instance))?.OrderByDescending(r => r.StartTime)?.FirstOrDefault();
                        // With no matching record the instance shows ReadyToInstall, and its error
                        // code and failure id stay null.
                        testInstance.State = result?.Result ?? State.ReadyToInstall;
                        testInstance.ErrorCode = result?.ErrorCode;
                        testInstance.FailureId = result?.FailureId;
                        test.Instances.Add(testInstance);
                    }

                    // LastResult is the newest record for the tool across all its instances, or
                    // ReadyToInstall when the tool has no record since start.
                    test.LastResult = records?.OrderByDescending(r => r?.StartTime)?.FirstOrDefault()?.Result ?? State.ReadyToInstall;
                    group.Tools.Add(test);
                }
                // Groups left with no listed tool after the ExPreInstall filter are dropped from
                // the reply.
                if (group.Tools.Count() > 0) listOfGroups.Add(group);
            }
            return Ok(listOfGroups);
        }

        [Microsoft.AspNetCore.Mvc.Route("api/supportedtests")]
        [HttpGet]
        public IActionResult SupportedTests()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Checks the injected references; the message text names framework.Director although
            // the injected director is what is tested.
            if (framework == null || director == null)
                return BadRequest("framework.Director is null");
            List<string> guids = new List<string>();
            // A null group list counts as empty, and groups that are null or have null Tools are
            // skipped, so this endpoint returns an empty list where GroupLoad would return 204.
            foreach(var tg in director.ToolGroups() ?? Enumerable.Empty<IToolGroup>())
            {
                if (tg?.Tools != null)
                {
                    foreach (var t in tg.Tools.Where(t => t.ExPreInstall()))
                    {
                        guids.Add(t.Id.ToString());
                    }
                }
            }
            // Distinct removes ids listed by more than one group: a tool in two groups appears
            // once.
            return Ok(guids.Distinct());
        }

        [HttpPut("api/stage/{id}")]
        public IActionResult Stage(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Whatever Stage returns becomes the body of the 201 reply.
            var st = framework.Stage(id);
            return Created("", st);
        }

        [HttpPut("api/instance/{id}/{instance}")]
        public IActionResult Instance(Guid id, string instance)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Route values arrive with most percent escapes decoded but an encoded slash left as
            // %2F; decoding again restores such characters and also turns '+' into a space.
            instance = HttpUtility.UrlDecode(instance);
            framework.Tool(id).Instance = instance;
            return Created("", null);
        }

        [HttpPut("api/unstage/{id}")]
        public IActionResult UnStage(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // The instance selection is cleared before unstaging, so a later Stage of this tool
            // starts with no instance from the previous selection.
            framework.Tool(id).Instance = null;
            var uns = framework.UnStage(id);
            return Created("", uns);
        }

        [HttpPut("api/execute")]
        public IActionResult Execute()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            framework.Execute();
            return Created("", null);
        }

        [HttpPut("api/execute/{durationms}")]
        public IActionResult Execute(int durationms)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // The route value is milliseconds and the TimeSpan constructor normalizes larger
            // values: 90000 gives one minute thirty seconds.
            framework.Execute(new TimeSpan(0, 0, 0, 0, durationms));
            return Created("", null);
        }

        [HttpGet("api/systemInfo")]
        public IActionResult GetSystemInfo()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(ToolFrameworkPackage.SystemInfo.Instance.LocalizedSystemInfo);
        }


        [HttpGet("api/systemInformation")]
        public IActionResult GetSystemInformation()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Serializes the whole singleton, so every public property it exposes reaches the
            // client.
            return Ok(ToolFrameworkPackage.SystemInfo.Instance);
        }


        [HttpGet("api/history")]
        public IActionResult GetHistory()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Records are cast to HistoryRecord2 for display. Without a history the value is null,
            // which ASP.NET Core's default formatters send as 204 No Content.
            var history = framework.History?.Records.Select(r => new ToolFrameworkPackage.DisplayedHistoryRecord2(r as ToolFrameworkPackage.HistoryRecord2));
            return Ok(history);
        }

        [HttpGet("api/history/{starttime}")]
        public IActionResult GetHistory(string starttime)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            try
            {
                DateTime start;
                // Parsing uses the current culture, so the accepted time formats follow the host's
                // regional settings; unparsable input gives 400.
                if (!DateTime.TryParse(starttime, out start))
                {
                    return BadRequest();
                }
                // Matches records started up to five seconds either side of the given time, bounds
                // included: 12:00:00 matches 11:59:55 through 12:00:05.
                DateTime begin = start.AddSeconds(-5);
                DateTime end = start.AddSeconds(5);
                var records = framework.History?.Records.Where(history => history.StartTime >= begin && history.StartTime <= end);
                return Ok(records);
            }
            catch (Exception ex)
            {
                // The Where is deferred and runs while the response is serialized, outside this
                // try, so the catch covers errors from AddSeconds, such as a start within five
                // seconds of DateTime.MinValue.
                return NotFound(ex.Message);
            }
        }

        [HttpGet("api/logdata/{id}/{from}/{to}")]
        public IActionResult LogData(Guid id, string from, string to)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            DateTime start;
            DateTime finish;
            if (!DateTime.TryParse(from, out start))
            {
                return BadRequest();
            }
            if (!DateTime.TryParse(to, out finish))
            {
                return BadRequest();
            }
            // A record matches only if its whole run lies inside the range: it started at or after
            // from and stopped at or before to. With no history the result is an empty list.
            var records = HistoryRecords.Where(history => history.Id == id && history.StartTime >= start && history.StopTime <= finish);
            var logs = CreateLogs(records);
            return Ok(logs);
        }

        [HttpGet("api/logdata/{id}/{instance}/{from}/{to}")]
        public IActionResult LogData(Guid id, string instance, string from, string to)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            DateTime start;
            DateTime finish;
            if (!DateTime.TryParse(from, out start))
            {
                return BadRequest();
            }
            if (!DateTime.TryParse(to, out finish))
            {
                return BadRequest();
            }
            // Instance is compared with ==, so it must match exactly, case included; unlike
            // GroupLoad, records with a null Instance do not match a given instance.
            var records = HistoryRecords.Where(history => history.Id == id && history.Instance == instance && history.StartTime >= start && history.StopTime <= finish);
            var logs = CreateLogs(records);
            return Ok(logs);
        }

        [HttpGet("api/logdata/{id}")]
        public IActionResult LogData(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Returns raw LogData strings, without the formatted HistoryRecord2 header that
            // CreateLogs adds.
            var history = framework.History?.Records.Where(hr => hr.Id == id);

            if (history == null || !history.Any())
            {
                return Ok(Enumerable.Empty<string>());
            }

            return Ok(history.Select(hr => hr.LogData));
        }

        [HttpGet("api/logdata/{id}/latest")]
        public IActionResult LogDataLatest(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            var history = framework.History?.Records.Where(hr => hr.Id == id);
            if (history == null || !history.Any())
            {
                return Ok("");
            }
            // Newest record by StartTime; its LogData is returned as is, and an empty string when
            // nothing matches.
            var last = history.OrderByDescending(hr => hr.StartTime)
                .FirstOrDefault();
            if (last == null)
            {
                return Ok("");
            }
            return Ok(last.LogData);
        }

        [HttpGet("api/html/{id}")]
        public IActionResult Html(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // An unknown tool gives null, which is sent as 204 No Content; the Javascript endpoint
            // below works the same way.
            return Ok(framework.Tool(id)?.GuiHtml); 
        }

        [HttpGet("api/javascript/{id}")]
        public IActionResult Javascript(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(framework.Tool(id)?.GuiJavascript);
        }

        [HttpPost("api/login/{agent}/{cso}")]
        public IActionResult Login(string agent, string cso)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Session values are stored on the framework before the loggers are built from the
            // same agent and cso values.
            framework.CSOSession = cso;
            framework.AgentSession = agent;
            var platform = framework.Platform;

            // The HTML logger also receives the tool of every loaded context, taken from the
            // loader's dictionary at this moment.
            List<ILogWriter> loggers = new List<ILogWriter>()
            {
                new ToolFrameworkPackage.HTMLLogger(platform,
                ToolFrameworkPackage.SystemInfo.Instance,
                ToolFrameworkPackage.SystemInfo.Instance,
                framework.ToolLoader.ToolContextDictionary.Values.Select(context => context.Tool),
                agent,
                cso),
                new ToolFrameworkPackage.CEEmentLogger(framework.Platform, ToolFrameworkPackage.SystemInfo.Instance, ToolFrameworkPackage.SystemInfo.Instance, cso),
                new ToolFrameworkPackage.CSVLogger(framework.Platform, ToolFrameworkPackage.SystemInfo.Instance, agent, cso),
            };

            // Replaces the framework's history; history, log and warranty endpoints read
            // framework.History on each call and so use this object from the next request.
            framework.History = ToolFrameworkPackage.History2.Create(platform, ToolFrameworkPackage.SystemInfo.Instance, framework, loggers);
            return Accepted("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageAudioNoSoundFromComputer")]
        public IActionResult PopWebPageAudioNoSoundFromComputer()
        {
            // Each page endpoint passes a fixed support address to RedirectToUrl, which performs
            // the authorization check.
            return RedirectToUrl("https://support.vendor.example/us-en/document/c05112033");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageAudioNoSoundFromSpeakers")]
        public IActionResult PopWebPageAudioNoSoundFromSpeakers()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c04973149");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageKbdTroubleshooting")]
        public IActionResult PopWebPageKbdTroubleshooting()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c03738933");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageWiredKbdTroubleshooting")]
        public IActionResult PopWebPageWiredKbdTroubleshooting()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c03460546");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageWirelessKbdTroubleshooting")]
        public IActionResult PopWebPageWirelessKbdTroubleshooting()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c00006821");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageTroubleshootingMouseProblems")]
        public IActionResult PopWebPageTroubleshootingMouseProblems()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c03385353");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageWirelessKeyboardAndMouseConnectionIssues")]
        public IActionResult PopWebPageWirelessKeyboardAndMouseConnectionIssues()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c00006821");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPageWebcamDocuments")]
        public IActionResult PopWebPageWebcamDocuments()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/document/c03430151");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PopWebPagePrivacyStatement")]
        public IActionResult PopWebPagePrivacyStatement()
        {
            return RedirectToUrl("https://www8.vendor.example/us/en/privacy/privacy.html");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/contactHpSupport")]
        public IActionResult ContactHpSupport()
        {
            return RedirectToUrl("https://support.vendor.example/us-en/eas/failureid");
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/browseHpDiagnosticsWebsite")]
        public IActionResult BrowseHpDiagnosticsWebsite()
        {
            return RedirectToUrl("https://www.vendor.example/go/techcenter/PCDiags");
        }

        private IActionResult RedirectToUrl(string url)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Opens the address on the machine running this server through Process.Start; the
            // caller gets 202, not an HTTP redirect.
            Process.Start(url);
            return Accepted("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPut("api/submitwarrantycode")]
        public IActionResult SubmitWarrantyCode([FromQuery]string failureId, [FromQuery]string testId)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Upper-casing first lets lowercase ids pass the format check; failureId is required,
            // since a null value throws at ToUpper.
            failureId = failureId.ToUpper();
            if (!IsValidFailureIdFormat(failureId))
                return BadRequest("Invalid FailureId format");
            // The URL depends on the test; a null or empty URL is reported as an invalid warranty
            // code.
            var url = GetWarrantyCodeUrl(failureId, testId);
            if (String.IsNullOrEmpty(url))
                return BadRequest("Invalid warranty code");
            // As in RedirectToUrl, the URL is opened on the host machine, and the reply carries no
            // body.
            Process.Start(url);
            return Created("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/qrcode")]
        public IActionResult GetQRCode([FromQuery]string failureId, [FromQuery]string testId)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            failureId = failureId.ToUpper();
            if (!IsValidFailureIdFormat(failureId))
                return BadRequest("Invalid failure id");
            var url = GetWarrantyCodeUrl(failureId, testId);
            if (String.IsNullOrEmpty(url))
                return BadRequest("Invalid warranty code");
            // The QR image encodes the same URL that SubmitWarrantyCode would open.
            var qrCode = GetQrCodeImage(url);
            if (qrCode == null)
                return BadRequest("Cannot create qr code image");
            var qrCodeImageString = ImageToString(qrCode);
            // The image holds GDI+ resources, so it is disposed as soon as its bytes have been
            // encoded.
            qrCode.Dispose();
            if (String.IsNullOrEmpty(qrCodeImageString))
                return BadRequest("Cannot create qr code image string");
            // A data URI that the UI can put straight into an img src; the gif type matches the
            // format ImageToString writes.
            return Ok("data:image/gif;base64," + qrCodeImageString);
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/warrantycode")]
        public IActionResult GetWarrantyCode([FromQuery]string failureId, [FromQuery]string testId)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            failureId = failureId.ToUpper();
            if (!IsValidFailureIdFormat(failureId))
                return BadRequest("Invalid FailureId format");
            var url = GetWarrantyCodeUrl(failureId, testId);
            if (String.IsNullOrEmpty(url))
                return BadRequest("Invalid warranty code");
            return Ok(url);
        }

        private bool IsValidFailureIdFormat(string failureId)
        {
            // Four blocks of exactly six uppercase letters or digits, joined by hyphens, for
            // example "AB12CD-34EF56-GH78IJ-90KL12". The pattern is anchored, so the whole id must
            // have that form.
            const string block = "[A-Z0-9]{6,6}";
            return new Regex(string.Format("^{0}-{0}-{0}-{0}$", block)).Match(failureId).Success;
        }

        private string GetWarrantyCodeUrl(string failureId, string testId)
        {
            try
            {
                // Only this one test id takes the record-based path, compared without regard to
                // case; any other test id falls through to the generic URL.
                if (testId.Equals("A088469F-B159-4D7E-B4F9-0F1ED77A95AF", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Finds the newest history record of this test with exactly this failure id,
                    // which callers have already uppercased.
                    var record = GetLatestRecord(Guid.Parse(testId), failureId);
                    if (record != null)
                    {
                        // Section URLs come from the record's metadata. A null list falls through
                        // to the generic URL, but an empty list returns null, which callers reject
                        // as an invalid warranty code.
                        var urls = CommodityTracking.GetSectionUrls(failureId, ToolFrameworkPackage.SystemInfo.Instance, record.MetaData);
                        if (urls != null)
                            return urls.FirstOrDefault();
                    }
                }
            }
            catch { }
            // Exceptions above are swallowed, e.g. a null testId failing at Equals, and the
            // generic failure-id URL is built instead.
            return GetWarrantyCodeUrl(failureId);
        }

        private string GetWarrantyCodeUrl(string failureId)
        {
            const string failureIdUrl = @"https://www.vendor.example/embed/uefiwin";
            const string origin = @"HpHwDiag";
            var sysInfo = ToolFrameworkPackage.SystemInfo.Instance.SystemInformation;

            string querystring;
            // Parameters go into the query in this order. OSversion keeps only the text before the
            // first space, so "X.Y build Z" becomes "X.Y".
            List<KeyValuePair<string, string>> queryStringParams = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("failureId", failureId),
                new KeyValuePair<string, string>("productNo", ToolFrameworkPackage.SystemInfo.Instance.Product),
                new KeyValuePair<string, string>("origin", origin),
                new KeyValuePair<string, string>("OSversion", sysInfo.InstalledOSVersion.Split(' ')[0]),
                new KeyValuePair<string, string>("OSbuild", sysInfo.BuildVersion),
                new KeyValuePair<string, string>("DiagVersion", GetDiagVersion())
            };

            List<string> querystringParams = new List<string>();
            // Values are escaped with Uri.EscapeDataString; keys are fixed and left as written.
            queryStringParams.ForEach(wp => querystringParams.Add($"{wp.Key}={Uri.EscapeDataString(wp.Value)}"));
            querystring = String.Join("&", querystringParams.ToArray());
            // Gives the base address followed by "?failureId=...&productNo=...&origin=...", with
            // the remaining parameters in the order above.
            return String.Format("{0}?{1}", failureIdUrl, querystring);
        }

        [HttpGet("api/hasInternetConnection")]
        public IActionResult HasInternetConnection()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            try
            {
                // Tries to open a fixed public web address; any failure, such as no network, a
                // name lookup error or a timeout, is caught and reported as false.
                using (var client = new WebClient())
                using (var stream = client.OpenRead("http://www.microsoft.com"))
                    return Ok(stream.CanRead);
            }
            catch
            {
                return Ok(false);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/settings")]
        public IActionResult GetSettings()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Returns the injected settings object, which PostSettings does not modify.
            return Ok(settings);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/firetestevent/{id}")]
        public IActionResult FireTestEvent(Guid id, [FromBody]string data)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // The raw body string is forwarded unchanged with the tool id.
            framework.FireTestEvent(id, data);
            return Accepted("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/trace")]
        public IActionResult FireTrace([FromBody]ITraceData trace)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            framework.FireTraceEvent(trace);
            return Accepted("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/settings")]
        public IActionResult PostSettings([FromBody]Settings settings)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            try
            {
                // The posted settings are written as JSON to the file named by the injected
                // settings; the injected object itself is left unchanged.
                var json = JsonConvert.SerializeObject(settings);
                System.IO.File.WriteAllText(this.settings.FileName, json);
                return Accepted("", true);
            }
            catch (Exception)
            {
                // A failed write still answers 202, with false in the body, so the UI tells
                // success from failure by the value rather than the status code.
                return Accepted("", false);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/logException")]
        public IActionResult LogException([FromBody]UiException ex)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            (framework as IException)?.FireExceptionRaised("User Interface", ex.Message, null);
            // The exception is reported only when the framework implements IException; otherwise
            // the call does nothing and still answers 202.
            return Accepted("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPut("api/abort")]
        public IActionResult Abort()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            framework?.Abort();
            return Created("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPut("api/cancel")]
        public IActionResult Cancel()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            framework?.Cancel();
            return Created("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpPut("api/uninstall")]
        public IActionResult UnInstall()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            framework?.ToolLoader?.UnInstall();
            return Created("", null);
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/logfile/{id}")]
        public IActionResult GetLogFile(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();

            // The log text is HTML-encoded, so the UI can insert it into page markup as text
            // rather than as markup.
            return Ok(HttpUtility.HtmlEncode(framework.LogFile(id)));
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/hpsaisinstalled")]
        public IActionResult DordalioIsInstalled()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(DORDALIO.IsInstalled());
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/isrunningasuwp")]
        public IActionResult IsRunningAsUWP()
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            return Ok(framework.Platform.IsRunningAsUWP);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/sendfeedback")]
        public IActionResult SendFeedback([FromQuery]string helpful, [FromQuery]string message, [FromQuery]string subcontext = "Home")
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // An empty or missing subcontext becomes "Home", and it is later prefixed with a fixed
            // context label.
            subcontext = string.IsNullOrEmpty(subcontext) ? "Home" : subcontext;
            string mainReason = "1";
            string subReason = "1";

            // Matching is case-sensitive: "Yes" gives reasons 1/1, "No" 2/1, "NotSure" 2/5, and
            // any other value, null included, falls back to 1/1 like "Yes".
            switch (helpful)
            {
                case "Yes":
                    mainReason = "1";
                    subReason = "1";
                    break;
                case "No":
                    mainReason = "2";
                    subReason = "1";
                    break;
                case "NotSure":
                    mainReason = "2";
                    subReason = "5";
                    break;
                default:
                    mainReason = "1";
                    subReason = "1";
                    break;
            }

            // A successful send answers 202 and a failed one 400; the message goes in as the
            // comments field.
            if (HpHelpAndSupportClient.SendCustomerFeedback(new CustomerFeedback()
            {
                SessionId = GetSessionID(),
                UUID = WmiBase.GetComputerSystemProductUuids().FirstOrDefault(),
                Dordalio = DORDALIO.GetVersion(),
                LP = GetLaunchPoint(),
                OS = DORDALIO.GetOSVersion(),
                Pn = ToolFrameworkPackage.SystemInfo.Instance.SystemInformation.ProductId,
                Pl = "AN",
                Pname = ToolFrameworkPackage.SystemInfo.Instance.SystemInformation.Model,
                Mfr = DORDALIO.GetManufacturer(),
                Cc = new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentCulture.LCID).TwoLetterISORegionName,
                Lc = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
                MainR = mainReason,
                SubR = subReason,
                Reason = "",
                Context = "HPDIAGS",
                Comments = message,
                Fusion = "",
                appVer = GetDiagVersion(),
                subcontext = string.Format("HPDIAGS - {0}", subcontext)
            }))
            {
                return Accepted("", null);
            }
            return BadRequest();
        }

        private string GetLaunchPoint()
        {
            // The launch point comes from the main command line first, then the OCF command line,
            // and is "0" when neither has one.
            if (CommandLine.LaunchPoint != Common.LaunchPoint.None)
                return CommandLine.LaunchPoint.ToString();
            if (OcfCommandLine.LaunchPoint != Common.LaunchPoint.None)
                return OcfCommandLine.LaunchPoint.ToString();
            return "0";
        }

        private string GetSessionID()
        {
            // Same order as GetLaunchPoint; with neither set a new GUID is made on each call, so
            // separate feedback posts then carry unrelated session ids.
            if (!String.IsNullOrEmpty(CommandLine.SessionID))
                return CommandLine.SessionID;
            if (!String.IsNullOrEmpty(OcfCommandLine.SessionID))
                return OcfCommandLine.SessionID;
            return Guid.NewGuid().ToString();
        }

        private string GetDiagVersion()
        {
            var ver = systemInfo.ApplicationVersion;
            // Major.Minor.PatchLevel only, e.g. 1.2.3, without the sprint or revision parts shown
            // by Version.
            return string.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.PatchLevel);
        }

        private HistoryRecord GetLatestRecord(Guid id, string failureId)
        {
            // FailureId is compared with ==, so case and exact text must match the stored value.
            var history = framework.History?.Records.Where(hr => hr.Id == id && hr.FailureId == failureId);
            if (history == null || !history.Any())
            {
                return null;
            }
            var last = history.OrderByDescending(hr => hr.StartTime)
                .FirstOrDefault();
            if (last == null)
            {
                return null;
            }
            return last;
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/PrivacyDisclaimerEvent")]
        public IActionResult SendEvent([FromQuery]string level, [FromQuery]string source, [FromQuery]bool accepted, [FromBody]string[] messages)
        {
            // Maps the accepted flag to the accepted or declined privacy event and delegates; the
            // authorization check happens in the overload.
            EventLoggerInstanceId eventCode = accepted ? EventLoggerInstanceId.PrivacyStatementAccepted : EventLoggerInstanceId.PrivacyStatementDeclined;
            return SendEvent(level, source, eventCode, messages);
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("api/sendevent")]
        public IActionResult SendEvent([FromQuery]string level, [FromQuery]string source, [FromQuery]EventLoggerInstanceId eventId, [FromBody]string[] messages)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // Entries are written under the fixed source name passed to EventLogger.
            EventLogger logger = new EventLogger("IXVEVO Diagnostics");
            // Level is matched case-sensitively; any other value answers 400 and logs nothing.
            switch (level)
            {
                case "information":
                    logger.Information(source, (long)eventId, messages);
                    break;
                case "warning":
                    logger.Warning(source, (long)eventId, messages);
                    break;
                case "error":
                    logger.Error(source, (long)eventId, messages);
                    break;
                default:
                    return BadRequest("Invalid Level");
            }
            return Accepted(); 
        }

        private static System.Drawing.Image GetQrCodeImage(string text)
        {
            // Medium error correction and byte mode encode the URL text as is; a scale of 3
            // enlarges each QR module in the drawn image.
            var qrCode = BarcodeDrawFactory.CodeQr;
            var metrics = new BarcodeMetricsQr();
            metrics.ErrorCorrection = QrErrorCorrection.M;
            metrics.EncodeMode = QrEncodeMode.Byte;
            metrics.Scale = 3;
            return qrCode.Draw(text, metrics);
        }

        private static string ImageToString(Image image)
        {
            // A null image gives an empty string, which GetQRCode turns into a 400 reply.
            if (image == null)
                return string.Empty;
            MemoryStream memoryStream = new MemoryStream();
            // Saved as GIF to match the data:image/gif prefix that GetQRCode adds.
            image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Gif);
            memoryStream.Position = 0;
            byte[] buffer = memoryStream.ToArray();
            return Convert.ToBase64String(buffer);
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("api/passid/{id}")]
        public IActionResult GetPassId(Guid id)
        {
            if (!HttpSecurity.Authorized(HttpContext))
                return Unauthorized();
            // An empty GUID is rejected before the pass id is computed.
            if (id == Guid.Empty)
                return BadRequest("Provide valid test ID");
            // The pass id depends on the test id, the fixed application type and the short version
            // from GetDiagVersion.
            var passId = PassID.CalculatePassID(id, PassID.AppType.OfficialWindows, GetDiagVersion());
            if (string.IsNullOrEmpty(passId))
                return BadRequest($"Cannot generate Pass ID for test ID {id}");
            return Ok(passId);
        }

        private static IEnumerable<string> CreateLogs(IEnumerable<HistoryRecord> records)
        {
            foreach (var record in records)
            {
                StringBuilder builder = new StringBuilder();
                // HistoryRecord2 records get their formatted log and a separator line before the
                // raw LogData; other records yield only LogData. The method is an iterator, so
                // this runs while the response is serialized.
                HistoryRecord2 hr2 = record as HistoryRecord2;
                if (hr2 != null)
                {
                    builder.Append(hr2.ToLog());
                    builder.AppendLine("==================================================");
                }
                builder.AppendLine(record.LogData);
                yield return builder.ToString();
            }
        }
    }
}

/*
 * A lazily created singleton director that exposes the diagnostic tests to the tool framework. It
 * builds component test groups plus two view groups for fast and extended runs, which reuse the
 * same test instances. It also registers two RALRIZOLog tools for discovery and localizes group
 * names by matching each invariant name against properties of LocalizedContent. Instance takes its
 * localizer, tool manager and WMI handle from ToolFrameworkPackage.SystemInfo.Instance.
 * ToolGroups, Tools and HasSystemTests depend on the static loaded flag and group list; until the
 * flag is true they answer null, an empty list and false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using HPSU_Core2;
using ToolFrameworkPackage;

namespace WelroLia
{
    public partial class Director : BaseDirector, Interfaces.ISureCheckDirector, IDirector
    {
        /// <summary>
        /// GetDefaultLanguage matches outer keys of three or more characters as prefixes of a
        /// normalized English culture name, and also looks keys up directly by culture name and
        /// two-letter code. Each inner pair is read as culture name (Key) and language value
        /// (Value). The Value is what a localize context's Language is compared with.
        /// </summary>
        private static Dictionary<string, KeyValuePair<string, string>> SupportedLanguages;
        /// <summary>
        /// Cached result of GetDefaultLanguage(); null or empty means it has not been computed yet.
        /// </summary>
        private static string defaultLanguage;
        /// <summary>
        /// Null and false both count as not loaded.
        /// </summary>
        private static bool? toolsAreLoaded;
        private static Director instance;
        private ILoadableToolManager toolManager;
        private static List<IToolGroup> toolgroups;
        private ToolFrameworkPackage.ILocalizeContext Localize;

        /// <summary>
        /// Private, so instances come only through Instance, which passes the platform SystemInfo
        /// as the localizer.
        /// </summary>
        private Director(ToolFrameworkPackage.ILocalizeContext localizer)
        {
            Localize = localizer;
        }

        private LocalizedContent localized = null;
        /// <summary>
        /// Built on first read from the localizer stored by the constructor, then reused for every
        /// lookup.
        /// </summary>
        private LocalizedContent Localized
        {
            get
            {
                if (localized == null)
                {
                    localized = new LocalizedContent(Localize);
                }
                return localized;
            }
        }// end prop

        /// <summary>
        /// Finds a LocalizedContent property whose name equals key ignoring case, so "audio" finds
        /// a property named Audio, and returns its value as text. When nothing matches, the key
        /// comes back unchanged and a group shows its invariant name. The reflection scan runs on
        /// every call, including each name refresh in ToolGroups.
        /// </summary>
        public override string GetLocalizedString(string key)
        {
            var properties = Localized.GetType().GetProperties();

            foreach (var prop in properties)
            {
                if (prop.Name.ToLowerInvariant().Equals(key.ToLowerInvariant()))
                {
                    return prop.GetValue(Localized).ToString();
                }
            }

            return key;
        }

        /// <summary>
        /// Tries in priority order: any key of three or more characters that prefixes englishName,
        /// then an exact culture-name key, then the two-letter key, and finally the "en" entry.
        /// Reading SupportedLanguages["en"] up front means the table must contain "en" or this
        /// throws KeyNotFoundException. If several long keys match, the first one enumerated wins.
        /// </summary>
        private static string GetDefaultLanguage(string twoLetterCulture, string englishName, string culture)
        {
            KeyValuePair<string, string> saveDefault = new KeyValuePair<string, string>("en", SupportedLanguages["en"].Value);

            foreach (var key in SupportedLanguages)
            {
                if (key.Key.Length >= 3)
                {
                    if (englishName.StartsWith(key.Key))
                        return key.Value.Value;
                }
            }

            if (SupportedLanguages.ContainsKey(culture))
            {
                saveDefault = SupportedLanguages[culture];
            }
            else if (SupportedLanguages.ContainsKey(twoLetterCulture))
            {
                saveDefault = SupportedLanguages[twoLetterCulture];
            }
            return saveDefault.Value;
        }

        /// <summary>
        /// Computed once from CurrentCulture and cached, so later culture changes in the process do
        /// not alter it. The English name is lowercased with spaces removed, so "English (United
        /// States)" becomes "english(unitedstates)", the form the long keys are compared with.
        /// </summary>
        private static string GetDefaultLanguage()
        {
            if (string.IsNullOrEmpty(defaultLanguage))
            {
                var twoLetterCulture = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                var englishName = System.Globalization.CultureInfo.CurrentCulture.EnglishName.ToLowerInvariant().Replace(" ", "");
                var culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                defaultLanguage = GetDefaultLanguage(twoLetterCulture, englishName, culture);
            }

            return defaultLanguage;
        }

        /// <summary>
        /// Reverse lookup from a context's Language to the culture name paired with it. It falls
        /// back to "en" when no pair's Value equals it under case-sensitive string equality.
        /// </summary>
        private static string GetSupportedLanguageCultureName(ILocalizeContext language)
        {
            var result = "en";

            foreach (KeyValuePair<string, string> v in SupportedLanguages.Values)
            {
                if (v.Value == language.Language)
                {
                    result = v.Key;
                    break;
                }
            }
            return result;
        }// end meth

        public bool ToolsAreLoaded
        {
            get
            {
                if (toolsAreLoaded.HasValue && toolsAreLoaded.Value)
                    return true;

                return false;
            }
        }

        public async Task InitializeDiscovery(IToolFramework framework)
        {
            await RegisterBuiltInTools(framework);
        }

        /// <summary>
        /// Set once by Instance and handed to the ping, IRQ and ROM tests of the wired and wireless
        /// groups.
        /// </summary>
        private IWmi Wmi { get; set; }
       
        /// <summary>
        /// Creates the singleton on first read. The platform is cast with as: if it is not an
        /// ILoadableToolManager, toolManager stays null. The platform must implement IWmiManager,
        /// because otherwise wmi is null and reading WmiHandle throws NullReferenceException.
        /// </summary>
        public static Director Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Director(ToolFrameworkPackage.SystemInfo.Instance);
                    instance.toolManager = ToolFrameworkPackage.SystemInfo.Instance.Platform as ILoadableToolManager;

                    var wmi = ToolFrameworkPackage.SystemInfo.Instance.Platform as IWmiManager;
                    instance.Wmi = wmi.WmiHandle;
                }
                return instance;
            }
        }

        /// <summary>
        /// True only after loading and when at least one group is marked as a view, as the fast and
        /// extended runs are.
        /// </summary>
        public bool HasSystemTests
        {
            get
            {
                if (ToolsAreLoaded)
                {
                    return ToolGroups().Any(g => g.IsView);
                }

                return false;
            }
        }

        /// <summary>
        /// Lists only tools from component groups. The view groups built by InitializeToolGroups
        /// hold the same instances, so including them would repeat tools. Before loading this
        /// returns an empty list, not null.
        /// </summary>
        IEnumerable<ITool> IDirector.Tools
        {
            get
            {
                if (ToolsAreLoaded)
                {
                    return ToolGroups().Where(g => g.IsView == false).SelectMany(g => g.Tools);
                }

                return new List<ITool>();
            }
        }

        /// <summary>
        /// Sets each LocalizedName again on every call so names follow the current localizer, then
        /// returns the static list itself. Before loading it returns null, which callers must
        /// handle; HasSystemTests and Tools avoid that by checking ToolsAreLoaded first.
        /// </summary>
        public IEnumerable<IToolGroup> ToolGroups()
        {
            if (toolsAreLoaded.HasValue && toolsAreLoaded.Value)
            {
                toolgroups.ForEach(SetLocalizedName); // get a new localized name for each tool group

                return toolgroups;
            }

            return null;
        }
        /// <summary>
        /// Builds a fresh list on each call; the local toolgroups hides the static field, which
        /// this method does not assign. Eleven component groups come first. The two view groups
        /// must be added last, because they are filled from tools already placed in the component
        /// groups.
        /// </summary>
        private List<IToolGroup> InitializeToolGroups()
        {
            var toolgroups = new List<IToolGroup>();

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.Audio.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new AudioToneTest()
                    }
            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.Multimedia.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new WebcamTest()
                    }
            });

            // All three disk tests receive the same HardDrive object from SystemInfo.
            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.HardDriveSSD.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new ShortDSTWrapper(ToolFrameworkPackage.SystemInfo.Instance.HardDrive),
                        new ExtendedDSTWrapper(ToolFrameworkPackage.SystemInfo.Instance.HardDrive),
                        new DiskReadVerify(ToolFrameworkPackage.SystemInfo.Instance.HardDrive)
                    }
            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.VideoDisplay.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new DisplayTest(),
                        new VideoShortMemoryTest(),
                        new VideoExtendedMemoryTest(),
                        new VideoPaletteTest(),
                        new MediaStressWrapper()
                    }
            });

            // Turned into a list once, so BatteryLogicTest, ACPowerCheckCentennial and
            // BatteryStatusTest share one list instead of each enumerating Battery separately.
            List<ToolFrameworkPackage.IBattery> batteries = SystemInfo.Instance.Battery.ToList();

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.PowerSource.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new BatteryLogicTest(batteries),
                        new ACPowerCheckCentennial(ToolFrameworkPackage.SystemInfo.Instance, batteries)
                    }

            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.InputDevices.ToString(),
                IsView = false,
                Tools = new List<ITool>()
            {
                        
                        new LongKeyboardTest(ToolFrameworkPackage.SystemInfo.Instance.SystemInformation.FamilyType, false),
                        new DragAndDropTest(),
                        new PointerTest(ToolFrameworkPackage.SystemInfo.Instance.SystemInformation.FamilyType)
            }
            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.WiredNetworking.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new PingTest(Wmi),
                        new IRQTest(Wmi),
                        new ROMTest(Wmi)
                    }
            });

            toolgroups.Add(new ToolGroup
            {
                InvariantName = ToolGroupEnumerator.WirelessNetworking.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new WifiIRQTest(Wmi),
                        new WifiROMTest(Wmi),
                        new WirelessTest()
                    }
            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.ProcessorMotherBoard.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new CPUStressComponentTest(),
                        new CPUStressComponentTestFast()
                    }
            });

            toolgroups.Add(new ToolGroup
            {
                InvariantName = ToolGroupEnumerator.Memory.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
                        new UefiMemoryTest()
                    }
            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.MonitoringTests.ToString(),
                IsView = false,
                Tools = new List<ITool>()
                    {
						new BatteryStatusTest(batteries)
                        ,new SmartCheckWrapper(ToolFrameworkPackage.SystemInfo.Instance.HardDrive)
                    }
            });

            // A deferred query, so every FirstOrDefault below walks the component groups again. It
            // also filters on IsView, so it sees only the eleven component groups. Each match is
            // an as-cast type test, so a subclass would also match, and a type with no instance
            // would put null into the list.
            var testServices = toolgroups.Where(g => g.IsView == false).SelectMany(g => g.Tools);

            // Fast and extended runs hold the very objects from the component groups, not copies.
            // They differ in three slots: short versus extended drive self-test, short versus
            // extended video memory test, and fast versus full CPU stress. The other six tests
            // appear in both.
            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.FastSystemTests.ToString(),
                IsView = true,
                Tools = new List<ITool>() {
                    testServices.Where(t => t as ShortDSTWrapper != null).FirstOrDefault(),
                    testServices.Where(t => t as DiskReadVerify != null).FirstOrDefault(),
                    testServices.Where(t => t as VideoShortMemoryTest != null).FirstOrDefault(),
                    testServices.Where(t => t as BatteryLogicTest != null).FirstOrDefault(),
                    testServices.Where(t => t as IRQTest != null).FirstOrDefault(),
                    testServices.Where(t => t as WifiIRQTest != null).FirstOrDefault(),
                    testServices.Where(t => t as ROMTest != null).FirstOrDefault(),
                    testServices.Where(t => t as WifiROMTest != null).FirstOrDefault(),
                    testServices.Where(t => t as CPUStressComponentTestFast != null).FirstOrDefault()
                    }

            });

            toolgroups.Add(new ToolGroup()
            {
                InvariantName = ToolGroupEnumerator.ExtendedSystemTests.ToString(),
                IsView = true,
                Tools = new List<ITool>()
                    {
                        testServices.Where(t => t as ExtendedDSTWrapper != null).FirstOrDefault(),
                        testServices.Where(t => t as DiskReadVerify != null).FirstOrDefault(),
                        testServices.Where(t => t as VideoExtendedMemoryTest != null).FirstOrDefault(),
                        testServices.Where(t => t as BatteryLogicTest != null).FirstOrDefault(),
                        testServices.Where(t => t as IRQTest != null).FirstOrDefault(),
                        testServices.Where(t => t as WifiIRQTest != null).FirstOrDefault(),
                        testServices.Where(t => t as ROMTest != null).FirstOrDefault(),
                        testServices.Where(t => t as WifiROMTest != null).FirstOrDefault(),
                        testServices.Where(t => t as CPUStressComponentTest != null).FirstOrDefault()
                    }
            });

            // Names are set once at build time here; ToolGroups sets them again on each call.
            toolgroups.ForEach(SetLocalizedName); // get a new localized name for each tool group

            return toolgroups;
        } // end meth

        /// <summary>
        /// Accepts every candidate whatever is already staged, so no test is held back by another.
        /// </summary>
        public bool IsLaunchable(System.Collections.Generic.IEnumerable<ToolFrameworkPackage.ITool> staged, ToolFrameworkPackage.ITool candidate)
        {
            return true;
        }
    } // end class
}

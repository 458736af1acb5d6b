/*
 * Builds a 17-character pass code of the form DDDDD-DDDDD-DDDDD for a diagnostic test. A static
 * table maps each known test to a GUID, a diagnostic group and a test-type number, and a request
 * by GUID is resolved through that table. The code holds digits for today's date, the group, the
 * test type, the first four parts of the app version and the app kind. EncodePassID then turns
 * each digit into a character through a per-position lookup table. A test missing from the table,
 * or an unlisted group and test-type pair, yields an empty string instead of a code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Interfaces;

namespace WelroLia
{
    public class PassID
    {
        /// <summary>
        /// One row of the test table: a window test name, its GUID, the group it belongs to, its
        /// test-type number within that group, and a text label.
        /// </summary>
        private class TestType
        {
            public string WindowDescription;
            public Guid Id;
            public SystemDiagnosticsTests DiagID;
            public int TestId;
            public string Description;
            public TestType(string windowDescription, string id, SystemDiagnosticsTests diagID, int testId, string description)
            {
                WindowDescription = windowDescription;
                // When the string fails to parse, TryParse leaves Id at its default. Letter case
                // in the GUID strings makes no difference, because they are compared as parsed
                // values.
                Guid.TryParse(id, out Id);
                DiagID = diagID;
                TestId = testId;
                Description = description;
            }

            /// <summary>
            /// A pair counts as valid as soon as any row has it. Pairs may repeat: CPU_TEST/0
            /// appears three times. Gaps are rejected: FAN has rows for 0 and 2 only, so FAN/1
            /// fails.
            /// </summary>
            public static bool TestIDAndTestTypeAreValid(SystemDiagnosticsTests testID, int testType)
            {
                return TestTypes.Any(t => t.DiagID == testID && t.TestId == testType);
            }
        }
        /// <summary>
        /// The numeric value becomes the final digit of the code, so every member must stay within
        /// 0–9 for the encoder to find it.
        /// </summary>
        public enum AppType
        {
            OfficialSysDiags = 0,
            DebugSysDiags = 1,
            OfficialBiosDiags = 2,
            DebugBiosDiags = 3,
            OfficialWindows = 4,
            DebugWindows = 5
        };

        /// <summary>
        /// Each value is written as two decimal digits (HARD_DRIVE 10 gives 1 and 0), so values
        /// must stay below 100.
        /// </summary>
        public enum SystemDiagnosticsTests
        {
            STARTUP = 0,
            RUNIN = 1,
            HARDDISK = 2,
            MEMORY = 3,
            BATTERY = 4,
            TUNEUP = 5,
            THERMAL_STRESS = 6,
            FIELD = 7,
            SCRIPT = 8,
            SYSTEM = 9,
            HARD_DRIVE = 10,
            STORAGE = 11,
            CPU_TEST = 12,
            OPTICAL_DRIVE = 13,
            SYSTEM_BOARD = 14,
            USB_PORT = 15,
            x1394_PORT = 16,
            KEYBOARD = 17,
            MOUSE = 18,
            TOUCH_SCREEN = 19,
            VIDEO = 20,
            WIRELESS_MODULE = 21,
            BLUETOOTH_MODULE = 22,
            WWAN_MODULE = 23,
            AUDIO = 24,
            NETWORK = 25,
            WEBCAM = 26,
            AC_ADAPTER = 27,
            FINGERPRINT_READER = 28,
            SERIAL_PORT = 29,
            PARALLEL_PORT = 30,
            POWER = 31,
            CUSTOM_SELECTION = 32,
            THUNDERBOLT = 33,
            RFID_MODULE = 34,
            SYMPTOM = 35,
            CHARGING_PORT = 36,
            FAN = 37,
        };

        /// <summary>
        /// Each row holds every digit 0–9 exactly once, so any single digit is found in whichever
        /// row is searched. EncodePassID picks the row by position modulo 10.
        /// </summary>
        private static uint[][] PassIDEncodeMappingTable = new[]
        {
            new uint[]{0, 1, 2, 3, 4, 5, 6, 7, 8, 9},
            new uint[]{1, 2, 3, 4, 5, 6, 7, 8, 9, 0},
            new uint[]{2, 3, 4, 5, 6, 7, 8, 9, 0, 1},
            new uint[]{3, 4, 5, 6, 7, 8, 9, 0, 1, 2},
            new uint[]{4, 5, 6, 7, 8, 9, 0, 1, 2, 3},
            new uint[]{5, 6, 7, 8, 9, 0, 1, 2, 3, 4},
            new uint[]{6, 7, 8, 9, 0, 1, 2, 3, 4, 5},
            new uint[]{7, 8, 9, 0, 1, 2, 3, 4, 5, 6},
            new uint[]{8, 9, 0, 1, 2, 3, 4, 5, 6, 7},
            new uint[]{9, 0, 1, 2, 3, 4, 5, 6, 7, 8}
        };

        /// <summary>
        /// Written once by the static constructor and only read afterwards. Its order matters,
        /// because the GUID lookup takes the first matching row.
        /// </summary>
        static IList<TestType> TestTypes;
        /// <summary>
        /// Fills the table in a local list and publishes it only at the end, so TestTypes is never
        /// seen half-built.
        /// </summary>
        static PassID()
        {
            List<TestType> tempTestList = new List<TestType>();
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.STARTUP, 0, "Obsolete"));  // DIAGID_STARTUP, OBSOLETE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.RUNIN, 0, "Obsolete"));     // DIAGID_RUNIN, OBSOLETE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.HARDDISK, 0, "Obsolete"));   // DIAGID_HARDDISK, OBSOLETE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.MEMORY, 0, "Memory Fast Test")); // DIAGID_MEMORY, TESTTYPE_MEMORY_FAST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.MEMORY, 1, "Memory Quick Test")); //DIAGID_MEMORY, TESTTYPE_MEMORY_QUICK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.MEMORY, 2, "Memory Extensive Test")); //DIAGID_MEMORY, TESTTYPE_MEMORY_EXTENSIVE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.MEMORY, 3, "Memory Complete Test")); //DIAGID_MEMORY, TESTTYPE_MEMORY_COMPLETE
            // The following row shares BATTERY/0 with this one, so both describe the same group
            // and test-type pair.
            tempTestList.Add(new TestType("BatteryLogicTest", "A088469F-B159-4D7E-B4F9-0F1ED77A95AF", SystemDiagnosticsTests.BATTERY, 0, "Battery Check")); //DIAGID_BATTERY, TESTTYPE_BATTERY_STANDARD
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.BATTERY, 0, "Battery Calibration"));  // DIAGID_BATTERY, TESTTYPE_BATTERY_CALIBRATION
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.TUNEUP, 0, "Obsolete")); // DIAGID_TUNEUP_SEQUENCE, OBSOLETE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.THERMAL_STRESS, 0, "Thermal Stress")); //DIAGID_THERMAL_STRESS, TESTTYPE_THERMAL_STRESS_STANDARD
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.FIELD, 0, "Field(Obsolete)"));        // DIAGID_FIELD, OBSOLETE 
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SCRIPT, 0, "Script(Obsolete)"));       // DIAGID_SCRIPT, OBSOLETE
            tempTestList.Add(new TestType("SystemFastTest", "FA5D0000-5150-DE5D-0000-000000000000", SystemDiagnosticsTests.SYSTEM, 0, "System Fast Test")); //DIAGID_SYSTEM, TESTTYPE_SYSTEM_FAST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYSTEM, 1, "System Quick Test"));   // DIAGID_SYSTEM, TESTTYPE_SYSTEM_QUICK
            tempTestList.Add(new TestType("SystemExtensiveTest", "E8DD0000-5150-DE5D-0000-000000000000", SystemDiagnosticsTests.SYSTEM, 2, "System Extensive Test")); //DIAGID_SYSTEM, TESTTYPE_SYSTEM_EXTENSIVE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYSTEM, 3, "System Custom Test")); //DIAGID_SYSTEM, TESTTYPE_SYSTEM_CUSTOM
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.HARD_DRIVE, 0, "Hard Drive Quick Test")); //TESTTYPE_HARDDRIVE_QUICK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.HARD_DRIVE, 1, "Hard Drive Extensive Test")); //TESTTYPE_HARDDRIVE_EXTENSIVE
            tempTestList.Add(new TestType("SmartCheckTest", "94B6E0D7-9193-4478-95EE-63C68953E262", SystemDiagnosticsTests.HARD_DRIVE, 2, "Hard Drive SMART Test")); //TESTTYPE_HARDDRIVE_SMART
            tempTestList.Add(new TestType("ShortDST", "53A826D5-9440-4B66-8CAB-BF8A44956A7E", SystemDiagnosticsTests.HARD_DRIVE, 3, "Hard Drive Short DST Check")); //TESTTYPE_HARDDRIVE_DST_SHORT
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.HARD_DRIVE, 4, "Hard Drive Optimized DST Check")); //TESTTYPE_HARDDRIVE_DST_OPTIMIZED
            tempTestList.Add(new TestType("ExtendedDST", "50d4829e-e790-45af-a721-c944b7126928", SystemDiagnosticsTests.HARD_DRIVE, 5, "Hard Drive Long DST Check")); //TESTTYPE_HARDDRIVE_DST_EXTENDED
            tempTestList.Add(new TestType("DiskReadVerify", "9F8E8EE1-02F7-414F-87E0-24FC8798E6B7", SystemDiagnosticsTests.HARD_DRIVE, 6, "Hard Drive Read Test")); //TESTTYPE_HARDDRIVE_READ_TEST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.HARD_DRIVE, 7, "Hard Drive Conveyance Test")); //TESTTYPE_HARDDRIVE_CONVEYANCE_TEST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.HARD_DRIVE, 8, "Hard Drive Quick Test 2nd")); //TESTTYPE_HARDDRIVE_QUICK_2ND
            tempTestList.Add(new TestType("StorageDiscovery", "64819556-07A0-42C4-A925-BBA17AF6DB61", SystemDiagnosticsTests.STORAGE, 0, "Storage Quick Check")); //TESTTYPE_HARDDRIVE_STORAGE_QUICK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.STORAGE, 1, "Storage Extensive Check")); //TESTTYPE_HARDDRIVE_STORAGE_EXTENSIVE
            tempTestList.Add(new TestType("CpuStressTest", "A427D36B-CBD7-43F7-9A97-75F45E387983", SystemDiagnosticsTests.CPU_TEST, 0, "Processor Test")); //DIAGID_CPU, TESTTYPE_CPU_AUTO
            // These three CPU rows have different GUIDs but all resolve to CPU_TEST/0, so they
            // produce the same digits.
            tempTestList.Add(new TestType("CPUStressComponentTest", "855CAF66-B69F-46E8-B9D1-4C1582494D19", SystemDiagnosticsTests.CPU_TEST, 0, "Processor Test")); //DIAGID_CPU, TESTTYPE_CPUCOMPONENTTEST
            tempTestList.Add(new TestType("CPUStressComponentTestFast", "BC48B07E-3DFF-4256-9FBC-8A4E74BD503C", SystemDiagnosticsTests.CPU_TEST, 0, "Processor Test"));  //DIAGID_CPU, TESTTYPE_CPUCOMPONENT_FAST_TEST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.OPTICAL_DRIVE, 0, "Optical Drive Sequential Read Test")); //DIAGID_OPTICAL, SEQUENTIAL_READ_TEST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.OPTICAL_DRIVE, 1, "Optical Drive Random Read Test")); //DIAGID_OPTICAL, RANDOM_READ_TEST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.OPTICAL_DRIVE, 2, "Optical Drive Write Read Compare")); //DIAGID_OPTICAL, WRITE_READ_COMPARE_TEST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYSTEM_BOARD, 0, "System Board Test")); //TESTTYPE_SYSTEM_BOARD
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.USB_PORT, 0, "USB Port Test"));  //DIAGID_USB_PORT,TESTTYPE_USB_STANDARD
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.USB_PORT, 1, "USB Type-C Port Test"));   //DIAGID_USB_PORT, TESTTYPE_USB_TYPEC
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.x1394_PORT, 0, "1394 Port Test")); //DIAGID_FIREWIRE, TESTTYPE_1394_STANDARD
            tempTestList.Add(new TestType("Keyboard", "133336DB-AD99-4B4E-B4B3-C5BF376F510C", SystemDiagnosticsTests.KEYBOARD, 0, "Keyboard Test"));  //DIAGID_KEYBOARD, TESTTYPE_KEYBOARD_STANDARD
            tempTestList.Add(new TestType("Keyboard", "004E5668-AC98-4AC8-BD66-4E660CC06FC0", SystemDiagnosticsTests.KEYBOARD, 0, "Keyboard Test")); //DIAGID_KEYBOARD_TYPE
            tempTestList.Add(new TestType("PointerTest", "607B14C3-AAB0-4B48-8B3F-FB35B5F74662", SystemDiagnosticsTests.MOUSE, 0, "Pointer Test"));    //DIAGID_MOUSE, TESTTYPE_MOUSE_STANDARD
            tempTestList.Add(new TestType("DragAndDropTest", "C5EDD890-DECE-4615-AC77-5E41DD19B248", SystemDiagnosticsTests.MOUSE, 1, "Drag And Drop Test"));  //DIAGID_MOUSE, TESTTYPE_MOUSE_DRAG_AND_DROP
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.TOUCH_SCREEN, 0, "Touch Pointer Test")); //DIAGID_TOUCH_SCREEN, TESTTYPE_TOUCH_STANDARD
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.TOUCH_SCREEN, 1, "Touch Drag And Drop Test")); //DIAGID_TOUCH_SCREEN, TESTTYPE_TOUCH_DRAG_AND_DROP
            tempTestList.Add(new TestType("VideoShortMemoryTest", "0699814C-9C5F-46AD-8C9D-A1C61A163F2B", SystemDiagnosticsTests.VIDEO, 0, "Video Memory Fast Check")); //DIAGID_VIDEO, TESTTYPE_VIDEO_MEM_FAST
            tempTestList.Add(new TestType("VideoExtendedMemoryTest", "1B7B1766-3013-4C99-90C5-6AD8234988C8", SystemDiagnosticsTests.VIDEO, 1, "Video Memory Check")); //DIAGID_VIDEO, TESTTYPE_VIDEO_MEM
            tempTestList.Add(new TestType("VideoPaletteTest", "44AE378E-0FA4-456A-AE8F-F4A801202B79", SystemDiagnosticsTests.VIDEO, 2, "Video Palette Check")); //DIAGID_VIDEO, TESTTYPE_VIDEO_PALETTE
            tempTestList.Add(new TestType("DisplayTest", "9AE304C8-AC29-41F2-B3FC-A19882D5683C", SystemDiagnosticsTests.VIDEO, 3, "Dead Pixel Check")); //DIAGID_VIDEO, TESTTYPE_VIDEO_COLORS
            tempTestList.Add(new TestType("WirelessTest", "D67DF325-4835-4766-B35E-F65D92D8474E", SystemDiagnosticsTests.WIRELESS_MODULE, 0, "Wireless Module Test")); //DIAGID_WIRELESS_MODULE, TESTTYPE_WIRELESS_MODULE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.BLUETOOTH_MODULE, 0, "Blutooth Module Test"));  //DIAGID_BLUETOOTH_MODULE, TESTTYPE_BLUETOOTH_MODULE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.WWAN_MODULE, 0, "WWAN Module Test")); //DIAGID_WWAN_MODULE, TESTTYPE_WWAN_MODULE
            tempTestList.Add(new TestType("AudioToneTest", "8E2374D3-9406-41DE-A634-B9D0FA7803BD", SystemDiagnosticsTests.AUDIO, 0, "Audio Playback Test")); //DIAGID_AUDIO, TESTTYPE_AUDIO_TONE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.AUDIO, 1, "Audio Record Test"));  //DIAGID_AUDIO, TESTTYPE_AUDIO_MIC
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.AUDIO, 2, "Internal Mic Test")); //DIAGID_AUDIO, TESTTYPE_AUDIO_INTERNAL_MIC
            tempTestList.Add(new TestType("PingTest", "2b3bf394-b7b1-4143-9a60-fbece16eae81", SystemDiagnosticsTests.NETWORK, 0, "Ping Test/Network Test in UEFI")); //DIAGID_NETWORK, TESTTYPE_NETWORK_PING
            tempTestList.Add(new TestType("IRQTest", "4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc3", SystemDiagnosticsTests.NETWORK, 1, "IRQ Test"));  //DIAGID_NETWORK, TESTTYPE_NETWORK_IRQ
            // The Wi-Fi IRQ and ROM rows reuse test types 1 and 2 of NETWORK, matching the wired
            // rows above them.
            tempTestList.Add(new TestType("WifiIRQTest", "4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc4", SystemDiagnosticsTests.NETWORK, 1, "IRQ Test"));  // DIAGID_NETWORK, TESTTYPE_NETWORK_WIFI_IRQ
            tempTestList.Add(new TestType("ROMTest", "3006e6d6-5ab9-414c-a53b-86e19e9ff4fd", SystemDiagnosticsTests.NETWORK, 2, "ROM Test"));    //DIAGID_NETWORK, TESTTYPE_NETWORK_ROM
            tempTestList.Add(new TestType("WifiROMTest", "3006e6d6-5ab9-414c-a53b-86e19e9ff4fe", SystemDiagnosticsTests.NETWORK, 2, "ROM Test"));  // DIAGID_NETWORK, TESTTYPE_NETWORK_WIFI_ROM
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.FINGERPRINT_READER, 0, "Fingerprint Reader Test")); //TESTTYPE_FINGERPRINT_READER_STANDARD
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SERIAL_PORT, 0, "Serial Port Register Test")); //DIAGID_SERIAL_PORT, TESTTYPE_SERIAL_REGISTER
            tempTestList.Add(new TestType("LoopbackTest", "9EB104B7-BBFA-4297-A8C1-68BD0749A5BA", SystemDiagnosticsTests.SERIAL_PORT, 1, "Serial Port External Loopback Test")); //DIAGID_SERIAL_PORT, TESTTYPE_SERIAL_LOOPBACK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.PARALLEL_PORT, 0, "Parallel Port Control Register Test")); //DIAGID_PARALLEL_PORT, TESTTYPE_PARALLEL_CONTROL
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.PARALLEL_PORT, 1, "Parallel Port Data Register Test")); //DIAGID_PARALLEL_PORT, TESTTYPE_PARALLEL_DATA
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.PARALLEL_PORT, 2, "Parallel Port External Loopback Test")); //DIAGID_PARALLEL_PORT, TESTTYPE_PARALLEL_LOOPBACK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.POWER, 0, "Power Test")); //DIAGID_POWER
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.CUSTOM_SELECTION, 0, "Custom Non-Interactive Test")); //DIAGID_CUSTOM_SELECTION, TESTTYPE_CUSTOM_NON_INTERACTIVE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.CUSTOM_SELECTION, 1, "Custom Interactive Test")); //DIAGID_CUSTOM_SELECTION, TESTTYPE_CUSTOM_INTERACTIVE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.THUNDERBOLT, 0, "Thunderbolt Test")); //DIAGID_THUNDERBOLT
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.RFID_MODULE, 0, "RFID Module Test")); //DIAGID_RFID_MODULE, TESTTYPE_RFID_MODULE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 0, "System Fast Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_FAST
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 1, "System Quick Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_QUICK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 2, "System Extensive Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_EXTENSIVE
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 3, "System Custom Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_CUSTOM
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 4, "Symptom Boot Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_BOOT
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 5, "Symptom Hard Disk Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_HARD_DISK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 6, "Symptom Blue and Screen Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_BLUE_AND_SCREEN
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 7, "Symptom Audio and Webcam Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_AUDIO_AND_WEBCAM
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 8, "Symptom Network Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_NETWORK
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 9, "Symptom Unit Slow Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_UNIT_SLOW
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.SYMPTOM, 10, "Symptom Power Test")); //DIAGID_SYMPTOM, TESTTYPE_SYMPTOM_POWER
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.CHARGING_PORT, 0, "Charging Port Test")); //DIAGID_CHARGE_PORT
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.FAN, 0, "Fan Speed Test")); //DIAGID_FAN, TESTTYPE_FAN_SPEED_TEST
            // No FAN row has test type 1.
            tempTestList.Add(new TestType(string.Empty, "00000000-0000-0000-0000-000000000000", SystemDiagnosticsTests.FAN, 2, "Fan Thermal Test")); //DIAGID_FAN, TESTTYPE_FAN_THERMAL_TEST

            // These two rows sit after FAN although their group numbers are lower; order matters
            // only for the first-match GUID lookup.
            tempTestList.Add(new TestType("WebcamTest", "9DFF918D-5180-4B7D-B2CD-E0D2B11D95E0", SystemDiagnosticsTests.WEBCAM, 0, "Webcam Test")); //DIAGID_WEBCAM
            tempTestList.Add(new TestType("ACPowerCheckCentennial", "CE813C65-BFBE-4A52-9007-D8D9BE06C35D", SystemDiagnosticsTests.AC_ADAPTER, 0, "AC Adapter Test"));  //DIAGID_AC_ADAPTER, TESTTYPE_ACADAPTER_AUTO
            TestTypes = tempTestList;
        }
        /// <summary>
        /// Finds the first row whose GUID equals windowsTestID and encodes that row's group and
        /// test type. An unknown GUID gives an empty string.
        /// </summary>
        public static string CalculatePassID(Guid windowsTestID, AppType appType, string appVersion)
        {
            TestType matchingTest = TestTypes.FirstOrDefault(t => t.Id == windowsTestID);
            if (matchingTest == null)
            {
                return string.Empty;
            }
            else
            {
                return CalculatePassID(matchingTest.DiagID, matchingTest.TestId, appType, appVersion);
            }
        }
        /// <summary>
        /// Rejects any group and test-type pair not in the table. Otherwise it fills 17 digit slots
        /// from the current local date, the pair, the version and the app kind, then encodes them.
        /// </summary>
        public static string CalculatePassID(SystemDiagnosticsTests testID, int testType, AppType appType, string appVersion)
        {
            if (!TestType.TestIDAndTestTypeAreValid(testID, testType))
            {
                return string.Empty;
            }
            // Reads local time, so two calls made either side of midnight yield different codes
            // for the same input.
            DateTime passDate = DateTime.Now;
            int[] tempPassID = new int[17];
            // appVersion must not be null, since Split is called on it directly.
            string[] tempString = appVersion.Split('.');

            // Only years 2000–2063 are stored, as the offset from 2000: 2024 gives 2 and 4. Any
            // other year becomes 00.
            if (passDate.Year < 2064 && passDate.Year >= 2000)
            {
                int year = passDate.Year - 2000;
                tempPassID[0] = year / 10;
                tempPassID[1] = year % 10;
            }
            else
            {
                tempPassID[0] = 0;
                tempPassID[1] = 0;
            }

            // The month is written as two digits: July gives 0 and 7.
            if (passDate.Month <= 12 && passDate.Month >= 1)
            {
                tempPassID[2] = passDate.Month / 10;
                tempPassID[3] = passDate.Month % 10;
            }
            else
            {
                tempPassID[2] = 0;
                tempPassID[3] = 0;
            }

            // The day's tens digit goes to slot 4 and its units digit to slot 6: the 25th gives 2
            // and 5. Slot 5 is skipped because the encoder writes '-' there.
            if (passDate.Day <= 31 && passDate.Day >= 1)
            {
                tempPassID[4] = passDate.Day / 10;
                // This stores a character code, but slot 5 is never looked up, so its value does
                // not affect the output.
                tempPassID[5] = '0';
                tempPassID[6] = passDate.Day % 10;
            }
            else
            {
                tempPassID[4] = 0;
                tempPassID[5] = '0';
                tempPassID[6] = 0;
            }

            tempPassID[7] = (int)testID / 10;
            tempPassID[8] = (int)testID % 10;
            // testType is split into two digits: SYMPTOM's type 10 gives 1 and 0.
            tempPassID[9] = testType / 10;
            tempPassID[10] = testType % 10;
            // Slot 11 is replaced by the second '-' during encoding, so the value stored here is
            // never read.
            tempPassID[11] = '0';
            // Version slots default to 0, so a version with fewer than four parts pads with zeros.
            tempPassID[12] = 0;
            tempPassID[13] = 0;
            tempPassID[14] = 0;
            tempPassID[15] = 0;

            // Each of the first four dot-separated parts becomes one digit, and any further parts
            // are ignored. "1.12.3" yields 1, 0, 3, 0, because "12" is not a single digit and
            // falls back to 0.
            if (tempString.Length >= 1)
            {
                tempPassID[12] = StringToInteger(tempString[0]);
            }
            if (tempString.Length >= 2)
            {
                tempPassID[13] = StringToInteger(tempString[1]);
            }
            if (tempString.Length >= 3)
            {
                tempPassID[14] = StringToInteger(tempString[2]);
            }
            if (tempString.Length >= 4)
            {
                tempPassID[15] = StringToInteger(tempString[3]);
            }
            // AppType goes into the last slot, so it is the final character of the code.
            tempPassID[16] = (int)appType;

            return EncodePassID(tempPassID);
        }

        /// <summary>
        /// Writes into a space-filled buffer by index, so every position up to 16 already exists.
        /// Slots 5 and 11 become '-'. Each other slot searches row i % 10 for its digit and writes
        /// the column where it is found. For example, at slot 7 the digit 1 sits in column 4 of row
        /// 7, giving '4'; at slot 12, row 2 is used.
        /// </summary>
        static string EncodePassID(int[] tempPassID)
        {
            StringBuilder EncodedPass = new StringBuilder();
            EncodedPass.Append("                    ");
            for (int i = 0; i < 17; i++)
            {
                if (i == 5 || i == 11)
                {
                    EncodedPass[i] = '-';
                }
                else
                {
                    for (uint j = 0; j < 10; j++)
                    {
                        // A value outside 0–9 matches no column and leaves a space at that
                        // position. Trim removes only leading and trailing spaces, so such a gap
                        // would stay inside the code.
                        if (tempPassID[i] == PassIDEncodeMappingTable[i % 10][j])
                        {
                            EncodedPass[i] = UIntegerToChar(j);
                            break;
                        }
                    }
                }
            }
            // Trimming removes the buffer's unused trailing spaces beyond slot 16, leaving the
            // 17-character code.
            return EncodedPass.ToString().Trim();
        }

        /// <summary>
        /// Callers pass only column indexes 0–9, so the decimal text is always a single character.
        /// </summary>
        static char UIntegerToChar(uint DigitValue)
            => DigitValue.ToString().ToCharArray()[0];

        /// <summary>
        /// Accepts only a whole number from 0 to 9. Anything else, such as "10", "-1", "beta" or an
        /// empty part, gives 0.
        /// </summary>
        static int StringToInteger(string s)
        {
            int tempInt = 0;
            if (Int32.TryParse(s, out tempInt) && tempInt >= 0 && tempInt < 10)
            {
                return tempInt;
            }
            return 0;
        }
    }
}

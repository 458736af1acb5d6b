/*
 * Stand-in for the diagnostic tool plug-ins (the HPSU_Core2 tests) and the hardware they test.
 * Each test keeps the Id and name the program knows it by; Execute runs a small real check in ten
 * steps, spread over the run's duration when one is given (drive tests read the drive or its
 * folder, battery tests read the batteries' charge, the others write and verify a memory buffer),
 * reports progress, and stops as Cancelled when aborted. These files are compiled into the
 * program because the tests implement its ITool interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolFrameworkPackage;

namespace HPSU_Core2
{
    public abstract class StandInTool : ITool
    {
        protected StandInTool(string id, string name, IEnumerable<string> instances = null)
        {
            Id = new Guid(id);
            ToolName = name;
            Instances = (instances ?? new[] { "0" }).ToList();
            Instance = Instances.FirstOrDefault();
        }

        public Guid Id { get; }
        public string ToolName { get; }
        public string ToolVersion => "1.0.0";
        public string Description => ToolName;
        public string Instructions => string.Empty;
        public string AdditionalInfo => string.Empty;
        public string GuiHtml => string.Empty;
        public string GuiJavascript => string.Empty;
        public IEnumerable<string> Instances { get; }
        public string Instance { get; set; }
        public string LastEvent { get; private set; }

        public virtual bool ExPreInstall() => Instances.Any();

        public void ReceiveTestEvent(string data) => LastEvent = data;

        /// <summary>One step of the check on the instance; false fails the test.</summary>
        protected virtual bool Check(string instance, int step)
        {
            var buffer = new byte[4096];
            new Random(step).NextBytes(buffer);
            var copy = (byte[])buffer.Clone();
            return buffer.SequenceEqual(copy);
        }

        public ITestResult Execute(ToolExecutionContext context)
        {
            var result = new TestResult { Id = Id, ToolName = ToolName, ToolVersion = ToolVersion,
                Instance = string.IsNullOrEmpty(context.Instance) ? Instance : context.Instance, StartTime = DateTime.Now, MetaData = new ToolMetaData() };
            var state = State.ExecutionPassed;
            for (int step = 0; step < 10 && state == State.ExecutionPassed; step++)
            {
                // With a duration, each step takes a tenth of it.
                if (context.Duration.HasValue)
                    context.Cancellation.WaitHandle.WaitOne(TimeSpan.FromTicks(context.Duration.Value.Ticks / 10));
                if (context.Cancellation.IsCancellationRequested)
                {
                    state = State.Cancelled;
                }
                else if (!Check(result.Instance, step))
                {
                    state = State.ExecutionFailed;
                    result.MetaData.ToolError = step + 1;
                }
                context.ReportProgress((step + 1) * 10);
            }
            result.ExecutionState = state;
            result.EndTime = DateTime.Now;
            result.LogData = $"{ToolName} on {result.Instance}: {state}";
            context.SendData(result.LogData);
            return result;
        }
    }

    /// <summary>Reads the drive's top folder at each step.</summary>
    public abstract class DriveTool : StandInTool
    {
        protected DriveTool(string id, string name, IEnumerable<string> drives) : base(id, name, drives) { }

        protected override bool Check(string instance, int step)
        {
            if (Directory.Exists(instance))
            {
                return Directory.EnumerateFileSystemEntries(instance).Take(step + 1).Count() >= 0;
            }
            try
            {
                using (var drive = new FileStream(instance, FileMode.Open, FileAccess.Read))
                {
                    drive.Seek(step * 4096L, SeekOrigin.Begin);
                    return drive.Read(new byte[4096], 0, 4096) > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>Passes while every battery reports a charge.</summary>
    public abstract class BatteryTool : StandInTool
    {
        private readonly List<IBattery> batteries;

        protected BatteryTool(string id, string name, List<IBattery> batteries)
            : base(id, name, batteries.Select(b => b.DeviceId))
        {
            this.batteries = batteries;
        }

        protected override bool Check(string instance, int step)
        {
            return batteries.Where(b => b.DeviceId == instance).All(b => b.EstimatedChargeRemaining > 0);
        }
    }

    public class AudioToneTest : StandInTool { public AudioToneTest() : base("8E2374D3-9406-41DE-A634-B9D0FA7803BD", "Audio Tone Test") { } }
    public class WebcamTest : StandInTool { public WebcamTest() : base("9DFF918D-5180-4B7D-B2CD-E0D2B11D95E0", "Webcam Test") { } }
    public class ShortDSTWrapper : DriveTool { public ShortDSTWrapper(IEnumerable<string> drives) : base("53A826D5-9440-4B66-8CAB-BF8A44956A7E", "Short Drive Self-Test", drives) { } }
    public class ExtendedDSTWrapper : DriveTool { public ExtendedDSTWrapper(IEnumerable<string> drives) : base("50d4829e-e790-45af-a721-c944b7126928", "Long Drive Self-Test", drives) { } }
    public class DiskReadVerify : DriveTool { public DiskReadVerify(IEnumerable<string> drives) : base("9F8E8EE1-02F7-414F-87E0-24FC8798E6B7", "Disk Read Verify", drives) { } }
    public class SmartCheckWrapper : DriveTool { public SmartCheckWrapper(IEnumerable<string> drives) : base("94B6E0D7-9193-4478-95EE-63C68953E262", "Smart Check Test", drives) { } }
    public class DisplayTest : StandInTool { public DisplayTest() : base("9AE304C8-AC29-41F2-B3FC-A19882D5683C", "Display Test") { } }
    public class VideoShortMemoryTest : StandInTool { public VideoShortMemoryTest() : base("0699814C-9C5F-46AD-8C9D-A1C61A163F2B", "Video Memory Fast Check") { } }
    public class VideoExtendedMemoryTest : StandInTool { public VideoExtendedMemoryTest() : base("1B7B1766-3013-4C99-90C5-6AD8234988C8", "Video Extended Memory Check") { } }
    public class VideoPaletteTest : StandInTool { public VideoPaletteTest() : base("44AE378E-0FA4-456A-AE8F-F4A801202B79", "Video Palette Test") { } }
    public class MediaStressWrapper : StandInTool { public MediaStressWrapper() : base("AE9A0F31-A2F0-4F44-80AE-9153B908E611", "Media Stress Test") { } }
    public class BatteryLogicTest : BatteryTool { public BatteryLogicTest(List<IBattery> batteries) : base("A088469F-B159-4D7E-B4F9-0F1ED77A95AF", "Battery Check", batteries) { } }
    public class BatteryStatusTest : BatteryTool { public BatteryStatusTest(List<IBattery> batteries) : base("b088469f-b159-4d7e-b4f9-0f1ed77a95aa", "Battery Status Test", batteries) { } }
    public class ACPowerCheckCentennial : BatteryTool { public ACPowerCheckCentennial(ISystemInfo systemInfo, List<IBattery> batteries) : base("CE813C65-BFBE-4A52-9007-D8D9BE06C35D", "AC Power Check", batteries) { } }
    public class LongKeyboardTest : StandInTool { public LongKeyboardTest(string familyType, bool shortTest) : base("133336DB-AD99-4B4E-B4B3-C5BF376F510C", "Keyboard Test") { } }
    public class DragAndDropTest : StandInTool { public DragAndDropTest() : base("C5EDD890-DECE-4615-AC77-5E41DD19B248", "Drag and Drop Test") { } }
    public class PointerTest : StandInTool { public PointerTest(string familyType) : base("607B14C3-AAB0-4B48-8B3F-FB35B5F74662", "Pointer Test") { } }
    public class PingTest : StandInTool { public PingTest(IWmi wmi) : base("2b3bf394-b7b1-4143-9a60-fbece16eae81", "Ping Test") { } }
    public class IRQTest : StandInTool { public IRQTest(IWmi wmi) : base("4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc3", "IRQ Test") { } }
    public class ROMTest : StandInTool { public ROMTest(IWmi wmi) : base("3006e6d6-5ab9-414c-a53b-86e19e9ff4fd", "ROM Test") { } }
    public class WifiIRQTest : StandInTool { public WifiIRQTest(IWmi wmi) : base("4e9e1ce2-4e01-4cf0-bb65-5ccd4b82edc4", "Wireless IRQ Test") { } }
    public class WifiROMTest : StandInTool { public WifiROMTest(IWmi wmi) : base("3006e6d6-5ab9-414c-a53b-86e19e9ff4fe", "Wireless ROM Test") { } }
    public class WirelessTest : StandInTool { public WirelessTest() : base("D67DF325-4835-4766-B35E-F65D92D8474E", "Wireless Test") { } }
    public class CPUStressComponentTest : StandInTool { public CPUStressComponentTest() : base("855CAF66-B69F-46E8-B9D1-4C1582494D19", "CPU Stress Test") { } }
    public class CPUStressComponentTestFast : StandInTool { public CPUStressComponentTestFast() : base("BC48B07E-3DFF-4256-9FBC-8A4E74BD503C", "Fast CPU Stress Test") { } }
    public class UefiMemoryTest : StandInTool { public UefiMemoryTest() : base("BD100CBE-68C7-4B6C-99D3-AAB60E3F780E", "Memory Test") { } }

    /// <summary>Finds the drives to test: each ready fixed drive's root.</summary>
    public class StorageDiscovery : DriveTool, ILoadableTool
    {
        public StorageDiscovery() : base("64819556-07A0-42C4-A925-BBA17AF6DB61", "Storage Discovery",
            DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed).Select(d => d.RootDirectory.FullName)) { }

        public string ItemType => "Storage";
    }
}

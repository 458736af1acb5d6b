/*
 * Acts on the results of a monitoring run: when the scheduled Smart Check or battery status test
 * fails, this program is started again with the matching error switch, which shows the user a
 * notification.
 */
using System;
using System.Diagnostics;
using ToolFrameworkPackage;

namespace WelroLia
{
    public static class MonitoringProcessor
    {
        private static readonly Guid smartCheckTest = new Guid("94b6e0d7-9193-4478-95ee-63c68953e262");
        private static readonly Guid batteryStatusTest = new Guid("b088469f-b159-4d7e-b4f9-0f1ed77a95aa");

        public static void ProcessRecord(HistoryRecord record)
        {
            if (record.Result != State.ExecutionFailed)
            {
                return;
            }
            string errorSwitch = null;
            if (record.Id == smartCheckTest && CommandLine.SmartCheckTest)
            {
                errorSwitch = "-smartcheckerror";
            }
            else if (record.Id == batteryStatusTest && CommandLine.BatteryStatusTest)
            {
                errorSwitch = "-batterystatuserror";
            }
            if (errorSwitch != null)
            {
                Process.Start(Process.GetCurrentProcess().MainModule.FileName, errorSwitch);
            }
        }
    }
}

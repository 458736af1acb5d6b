using System;
using System.Reflection;
using Xunit;

namespace WelroLia.Tests
{
    /// <summary>Parses other command lines with CommandLine's own parsers.</summary>
    public class CommandLineTests
    {
        static object Call(string method, params object[] args) =>
            typeof(CommandLine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        static void Use(params string[] args)
        {
            var type = typeof(CommandLine);
            args[0] = (string)type.GetField("processName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            type.GetField("args", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, args);
            type.GetField("customProtocolParameters", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Call("GetCustomProtocolParameters"));
            CommandLine.Valid = (bool)Call("IsValid");
        }

        [Fact]
        public void EachSwitchTheProgramReadsIsValidAndSetAsDashOrLinkParameter()
        {
            foreach (var name in new[] { "abo", "bcf", "bhm1", "bhm2", "batterystatuserror", "batterystatustest",
                "smartcheckerror", "smartchecktest", "monitortests", "launchui" })
            {
                Use("program", "-" + name);
                Assert.True(CommandLine.Valid, name);
                Assert.True((bool)Call("GetBoolParameterValue", name), name);

                Use("program", $"dorlabex://{name}=false&launchpoint=2");
                Assert.False((bool)Call("GetBoolParameterValue", name), name);
                Assert.Equal(2, (int)Call("GetIntegerParameterValue", "launchpoint"));
            }
        }

        [Fact]
        public void ALinkSwitchSetsOnlyTheSwitchOfItsOwnName()
        {
            Use("program", "dorlabex://unregister");
            Assert.True((bool)Call("GetBoolParameterValue", "unregister"));
            Assert.False((bool)Call("GetBoolParameterValue", "register"));
        }

        [Fact]
        public void AnUnknownSwitchMakesTheCommandLineInvalidAndSetsNothing()
        {
            Use("program", "-abo", "-bogus");
            Assert.False(CommandLine.Valid);
            Assert.False((bool)Call("GetBoolParameterValue", "abo"));
        }
    }
}

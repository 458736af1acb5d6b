using ToolFrameworkPackage;
using WelroLia.Host;

namespace WelroLia.Tests
{
    /// <summary>The framework as the program starts it, shared by the tests.</summary>
    static class Started
    {
        public static readonly ToolFramework Framework = Program.CreateFramework(out Settings);
        public static readonly Settings Settings;
    }
}

/*
 * Holds string keys for startup check results, grouped by the comments below; as const fields,
 * their literals are compiled into each caller.
 */
namespace WelroLia
{
    public static class StartupEnvironment
    {
        // Environment keys for kernel checks
        public const string SystemSupportCheck = "systemSupportCheck";
        public const string IeCheck = "ieCheck";
        public const string AdminCheck = "adminCheck";

        // Environment key for libuv check
        public const string LibUvTampered = "libUvTampered";
    }
}

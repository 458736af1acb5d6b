/*
 * Lists state actions with explicit values 0 to 4, from Ignore through AutoCacheFlush.
 */
namespace WelroLia.Security
{
    // ReSharper disable InconsistentNaming

    internal enum StateAction : int
    {
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4,
    }
}

/*
 * Distinguishes Execute (0) from Install (1) as int-backed context values.
 */
namespace WelroLia.Security
{
    // ReSharper disable InconsistentNaming

    internal enum UIContext : int
    {
        Execute = 0,
        Install = 1,
    }
}

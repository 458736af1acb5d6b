/*
 * Implicit numbering gives None the value 0 and WholeChain the value 1.
 */
namespace WelroLia.Security
{
    // ReSharper disable InconsistentNaming
   
    internal enum RevocationCheckFlags : int
    {
        None,
        WholeChain
    }
}

/*
 * Numbering starts at 1: File 1, Catalog 2, Blob 3, Signer 4, Cert 5.
 */
namespace WelroLia.Security
{
    internal enum UnionChoice : int
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
}
